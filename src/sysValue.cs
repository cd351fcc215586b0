/*
 * Holds one named value whose kind is chosen by type, and only the slot that matches type carries
 * meaning. Export writes it as {key, type, group, value}, and the sysJson and IDictionary
 * constructors read that shape back through ImportValue. The UILabel and UIButton kinds keep only
 * a GameObject. boundLabel finds the label on it, the v_int, v_float and v_string setters write
 * through to that label, and the v_string getter reads from it. Reset clears every slot except the
 * ones the current type uses.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 名前付きの型付きの値(sysValueList の要素)。UILabel / UIButton の型は UI の GameObject を持ち、
/// 文字列や数値を設定するとそのラベルに書き込み、文字列の取得はラベルの文字列を返す。
/// </summary>
[System.Serializable]
public class sysValue {
	//------------------------------------------------------------------------------------------------------------
	public enum Type {
		/// <summary>
		/// Export stores these as their int values and the JSON constructors cast the int back, so
		/// reordering or inserting members changes what saved data means.
		/// </summary>
		None = 0,
		Bool,
		Int,
		Float,
		String,
		Vector2,
		Vector3,
		Vector4,
		GameObject,
		UILabel,
		UIButton,
	}

	// 名前
	public string key = string.Empty;
	// 型
	public Type type = Type.None;
	// グループ(0 は共通)
	public int group = 0;

	// 値
	public bool			m_Bool = false;
	public int			m_Int = 0;
	public float		m_Float = 0.0f;
	public string		m_String = string.Empty;
	public Vector2		m_Vector2 = Vector2.zero;
	public Vector3		m_Vector3 = Vector3.zero;
	public Vector4		m_Vector4 = Vector4.zero;
	public GameObject	m_GameObject = null;

	//============================================================================================================
	public sysValue() {
	}

	public sysValue( Type type, string key ) {
		this.type = type;
		this.key = key;
	}

	/// <summary>
	/// Copies field by field: the vectors are structs and are copied, while the GameObject
	/// reference is shared with src.
	/// </summary>
	public sysValue( sysValue src ) {
		key				= src.key;
		type			= src.type;
		group			= src.group;
		m_Bool			= src.m_Bool;
		m_Int			= src.m_Int;
		m_Float			= src.m_Float;
		m_String		= src.m_String;
		m_Vector2		= src.m_Vector2;
		m_Vector3		= src.m_Vector3;
		m_Vector4		= src.m_Vector4;
		m_GameObject	= src.m_GameObject;
	}

	/// <summary>
	/// Each typed constructor sets type to match its overload and leaves group at 0.
	/// </summary>
	public sysValue( string key, bool value )		{ this.key = key; type = Type.Bool;		m_Bool = value; }
	public sysValue( string key, int value )		{ this.key = key; type = Type.Int;		m_Int = value; }
	public sysValue( string key, float value )		{ this.key = key; type = Type.Float;	m_Float = value; }
	public sysValue( string key, string value )		{ this.key = key; type = Type.String;	m_String = value; }
	public sysValue( string key, Vector2 value )	{ this.key = key; type = Type.Vector2;	m_Vector2 = value; }
	public sysValue( string key, Vector3 value )	{ this.key = key; type = Type.Vector3;	m_Vector3 = value; }
	public sysValue( string key, Vector4 value )	{ this.key = key; type = Type.Vector4;	m_Vector4 = value; }
	public sysValue( string key, GameObject value )	{ this.key = key; type = Type.GameObject; m_GameObject = value; }

	/// <summary>
	/// Only the label's GameObject is stored. A null label still gives type UILabel with no object,
	/// so boundLabel returns null and the setters only update the fields.
	/// </summary>
	public sysValue( string key, UILabel value ) {
		this.key = key;
		type = Type.UILabel;
		m_GameObject = ( value != null ) ? value.gameObject : null;
	}

	public sysValue( string key, UIButton value ) {
		this.key = key;
		type = Type.UIButton;
		m_GameObject = ( value != null ) ? value.gameObject : null;
	}

	/// <summary>
	/// Export() の形から作る
	/// </summary>
	public sysValue( sysJson json ) {
		// A null json leaves the defaults: empty key, type None, group 0.
		if ( json == null ) {
			return;
		}
		key		= json.GetFieldString( "key" );
		// The int is cast without a range check. A value with no case in ImportValue, such as
		// None, GameObject, UILabel, UIButton or an unknown number, leaves every value slot at its
		// default.
		type	= (Type)json.GetFieldInt( "type" );
		group	= json.GetFieldInt( "group" );
		ImportValue( json.GetField( "value" ) );
	}

	/// <summary>
	/// Export() の形(MiniJSON の辞書)から作る
	/// </summary>
	public sysValue( IDictionary json ) {
		if ( json == null ) {
			return;
		}
		key		= MiniJSONUtil.GetSafeString( json, "key" );
		type	= (Type)MiniJSONUtil.GetSafeInt( json, "type" );
		group	= MiniJSONUtil.GetSafeInt( json, "group" );
		object value = json.Contains( "value" ) ? json["value"] : null;
		// The dictionary's value is serialized back to text and parsed as sysJson, so both
		// constructors share ImportValue.
		ImportValue( new sysJson( MiniJSON.Json.Serialize( value ) ) );
	}

	/// <summary>
	/// Switches on type, so the caller must assign type before calling this.
	/// </summary>
	private void ImportValue( sysJson v ) {
		switch ( type ) {
			case Type.Bool:		m_Bool = v.b; break;
			case Type.Int:		m_Int = v.i; break;
			case Type.Float:	m_Float = v.f; break;
			case Type.String:	m_String = v.str; break;
			case Type.Vector2:	m_Vector2 = v.vct2; break;
			case Type.Vector3:	m_Vector3 = v.vct3; break;
			// Components are read by index, and missing ones stay zero: a stored [1, 2] becomes
			// (1, 2, 0, 0). Export always writes four.
			case Type.Vector4: {
				Vector4 w = Vector4.zero;
				if ( v.count > 0 ) { w.x = v[0].f; }
				if ( v.count > 1 ) { w.y = v[1].f; }
				if ( v.count > 2 ) { w.z = v[2].f; }
				if ( v.count > 3 ) { w.w = v[3].f; }
				m_Vector4 = w;
				break;
			}
		}
	}

	//------------------------------------------------------------------------------------------------------------
	// 結び付いたラベル(UILabel 型はその物, UIButton 型は子のラベル)
	private UILabel boundLabel {
		// For UIButton, the true argument makes GetComponentInChildren also search inactive
		// children, and the first label found is used. Any type other than the two UI kinds has no
		// label.
		get {
			if ( m_GameObject == null ) {
				return null;
			}
			if ( type == Type.UILabel ) {
				return m_GameObject.GetComponent<UILabel>();
			}
			if ( type == Type.UIButton ) {
				return m_GameObject.GetComponentInChildren<UILabel>( true );
			}
			return null;
		}
	}

	public bool v_bool {
		get { return m_Bool; }
		set { m_Bool = value; }
	}

	public int v_int {
		get { return m_Int; }
		set {
			// The field is always updated; the label text is written only when a label is bound.
			m_Int = value;
			UILabel label = boundLabel;
			if ( label != null ) {
				label.text = value.ToString();
			}
		}
	}

	public float v_float {
		get { return m_Float; }
		set {
			m_Float = value;
			UILabel label = boundLabel;
			if ( label != null ) {
				label.text = value.ToString();
			}
		}
	}

	public string v_string {
		// When a label is bound, its current text wins over m_String, so text changed on the label
		// directly is what callers see.
		get {
			UILabel label = boundLabel;
			if ( label != null ) {
				return label.text;
			}
			return m_String;
		}
		set {
			m_String = value;
			UILabel label = boundLabel;
			if ( label != null ) {
				label.text = value;
			}
		}
	}

	public Vector2 v_Vector2 {
		get { return m_Vector2; }
		set { m_Vector2 = value; }
	}

	public Vector3 v_Vector3 {
		get { return m_Vector3; }
		set { m_Vector3 = value; }
	}

	public Vector4 v_Vector4 {
		get { return m_Vector4; }
		set { m_Vector4 = value; }
	}

	public GameObject v_GameObject {
		get { return m_GameObject; }
		set { m_GameObject = value; }
	}

	public UILabel v_UILabel {
		// Reads the component from the stored object whatever type is, so this can return a label
		// even when type is GameObject.
		get { return ( m_GameObject != null ) ? m_GameObject.GetComponent<UILabel>() : null; }
		// Type is set only while it is still None. Assigning a label to an Int value keeps type
		// Int, and boundLabel then ignores the label.
		set {
			m_GameObject = ( value != null ) ? value.gameObject : null;
			if ( type == Type.None ) {
				type = Type.UILabel;
			}
		}
	}

	public UIButton v_UIButton {
		// Unlike boundLabel, this looks on the object itself, not in its children.
		get { return ( m_GameObject != null ) ? m_GameObject.GetComponent<UIButton>() : null; }
		set {
			m_GameObject = ( value != null ) ? value.gameObject : null;
			if ( type == Type.None ) {
				type = Type.UIButton;
			}
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 値を初期値に戻す(キー・型・グループと UI の結び付きは残す)
	/// </summary>
	public void Reset() {
		// The owners call this from Awake (NGUIButtonHoldExtention, UIButtonViewMessage, NGUIWindowBase),
		// which runs only when an object bound while inactive is first activated: the values set at
		// binding (e.g. a list icon's "iconId") must survive it, so only the unused slots are cleared.
		if ( type != Type.Bool ) m_Bool = false;
		if ( type != Type.Int ) m_Int = 0;
		if ( type != Type.Float ) m_Float = 0.0f;
		if ( type != Type.Vector2 ) m_Vector2 = Vector2.zero;
		if ( type != Type.Vector3 ) m_Vector3 = Vector3.zero;
		if ( type != Type.Vector4 ) m_Vector4 = Vector4.zero;
		if ( type != Type.String ) {
			m_String = string.Empty;
		}
		// The object slot is kept for all three kinds that carry one. With type None, every slot
		// is cleared; with type Int and m_Int 5, m_Int stays 5 and all else is zeroed.
		if ( type != Type.GameObject && type != Type.UILabel && type != Type.UIButton ) {
			m_GameObject = null;
		}
	}

	/// <summary>
	/// JSON にする({key, type, group, value}。オブジェクトの参照は書かない)
	/// </summary>
	public sysJson Export() {
		sysJson json = new sysJson( sysJson.Type.OBJECT );
		// A null key is written as an empty string so the field always exists.
		json.AddField( "key", key ?? string.Empty );
		json.AddField( "type", (int)type );
		json.AddField( "group", group );
		// None, GameObject, UILabel and UIButton get no value field, so importing them restores
		// the type with no object bound.
		switch ( type ) {
			case Type.Bool:		json.AddField( "value", m_Bool ); break;
			case Type.Int:		json.AddField( "value", m_Int ); break;
			case Type.Float:	json.AddField( "value", m_Float ); break;
			case Type.String:	json.AddField( "value", m_String ?? string.Empty ); break;
			case Type.Vector2:	json.AddField( "value", m_Vector2 ); break;
			case Type.Vector3:	json.AddField( "value", m_Vector3 ); break;
			case Type.Vector4: {
				// Written as a four-element array, which is the shape ImportValue reads by index.
				sysJson v = new sysJson( sysJson.Type.ARRAY );
				v.Add( m_Vector4.x );
				v.Add( m_Vector4.y );
				v.Add( m_Vector4.z );
				v.Add( m_Vector4.w );
				json.AddField( "value", v );
				break;
			}
		}
		return json;
	}
}
//============================================================================================================
//end.
