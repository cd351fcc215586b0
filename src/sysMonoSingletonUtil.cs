/*
 * Creates the GameObjects behind singletons and picks which subclass of a requested type to
 * instantiate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// シングルトンの生成補助
/// </summary>
public class sysMonoSingletonUtil {
	//------------------------------------------------------------------------------------------------------------
	//============================================================================================================
	/// <summary>
	/// Resources "Singleton/型名" のプレハブから生成する。プレハブが無ければ空のオブジェクトに
	/// コンポーネントを付けて生成する。生成物はシーンを跨いで残る。
	/// </summary>
	public static GameObject CreateObject( Type type ) {
		GameObject obj = null;
		GameObject prefab = Resources.Load( "Singleton/" + type.Name, typeof( GameObject ) ) as GameObject;
		if ( prefab != null ) {
			obj = UnityEngine.Object.Instantiate( prefab ) as GameObject;
		}
		if ( obj == null ) {
			obj = new GameObject( type.Name );
			obj.AddComponent( type );
		}
		// The name is reset because Instantiate gives the copy a "(Clone)" suffix, which would no
		// longer match the type name.
		obj.name = type.Name;
		UnityEngine.Object.DontDestroyOnLoad( obj );
		return obj;
	}

	/// <summary>
	/// 生成する型を決める。基底の型を要求された時は、それを継承した末端の型(アプリ側の実装)を使う
	/// </summary>
	public static Type GetCreateType( Type type ) {
		Type result = type;
		foreach ( Type t in type.Assembly.GetTypes() ) {
			if ( t.IsAbstract || t.IsGenericTypeDefinition || !type.IsAssignableFrom( t ) || t == type ) {
				continue;
			}
			// より末端の型を選ぶ
			if ( result.IsAssignableFrom( t ) ) {
				result = t;
			}
		}
		return result;
	}

}
//============================================================================================================
//end.
