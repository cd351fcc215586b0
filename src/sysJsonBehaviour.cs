/*
 * Builds components from JSON dictionaries. AddComponent reads the "bhkey" string, and FindType
 * scans this assembly for a concrete sysJsonBehaviour subclass whose name fits the key.
 * AddComponent then adds that type to the GameObject and hands it the whole dictionary through
 * Import. Subclasses return their key from GetClassKey, and Export writes that key into a new
 * object.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// JSON から作る振る舞いの基底。"bhkey" のクラスキーで型を選んで付け、Import で中身を読む。
/// </summary>
public class sysJsonBehaviour : MonoBehaviour {
	//------------------------------------------------------------------------------------------------------------
	public const string CLASS_KEY = "bhkey";

	//============================================================================================================
	/// <summary>
	/// クラスキー(継承先で返す)
	/// </summary>
	public virtual string GetClassKey() {
		// FindType rejects an empty key, so an object exported with this base value cannot be
		// rebuilt through AddComponent.
		return string.Empty;
	}

	/// <summary>
	/// 読み込み(json が無ければ false)
	/// </summary>
	public virtual bool Import( IDictionary json ) {
		// Only reports whether a dictionary was given; overrides can call this first to reject
		// null.
		return json != null;
	}

	/// <summary>
	/// 書き出し(クラスキーだけ入れたオブジェクト)
	/// </summary>
	public virtual sysJson Export() {
		sysJson json = new sysJson( sysJson.Type.OBJECT );
		json.AddField( CLASS_KEY, GetClassKey() );
		return json;
	}

	public virtual void Clear() {
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// json の "bhkey" に合う振る舞いをオブジェクトに付けて読み込む(合う型が無ければ null)
	/// </summary>
	public static sysJsonBehaviour AddComponent( GameObject obj, IDictionary json ) {
		if ( obj == null || json == null ) {
			return null;
		}
		string key = MiniJSONUtil.GetSafeString( json, CLASS_KEY );
		Type type = FindType( key );
		if ( type == null ) {
			Debug.LogWarning( "sysJsonBehaviour : unknown class key > " + key );
			return null;
		}
		sysJsonBehaviour behaviour = obj.AddComponent( type ) as sysJsonBehaviour;
		if ( behaviour != null ) {
			// The result of Import is ignored, so a component that fails to read its data is still
			// attached and returned.
			behaviour.Import( json );
		}
		return behaviour;
	}

	// クラスキーに合う型("sys" + キー + "Behaviour" か "app" + キー + "Behaviour")
	private static Type FindType( string key ) {
		if ( string.IsNullOrEmpty( key ) ) {
			return null;
		}
		// With key "Foo", the names sysFooBehaviour, appFooBehaviour and Foo are all accepted, and
		// whichever the assembly lists first is returned.
		foreach ( Type t in typeof( sysJsonBehaviour ).Assembly.GetTypes() ) {
			if ( t.IsAbstract || !typeof( sysJsonBehaviour ).IsAssignableFrom( t ) ) {
				continue;
			}
			if ( t.Name == "sys" + key + "Behaviour" || t.Name == "app" + key + "Behaviour" || t.Name == key ) {
				return t;
			}
		}
		return null;
	}
}
//============================================================================================================
//end.
