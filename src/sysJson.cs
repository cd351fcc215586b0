/*
 * A mutable JSON tree node; m_Type decides which fields hold meaning: dictionary plus ordered key
 * list for objects, list for arrays, and the string, number or bool fields for the rest. Parse
 * reads text with the recursive ParseValue, which throws sysJsonException on malformed input.
 * Parse catches that, logs a warning and leaves the node NULL. Encode writes the tree back out,
 * giving object keys in insertion order from m_Keys. The getters convert loosely between types,
 * and a missing key yields a new detached NULL node instead of throwing. Adding to a NULL node
 * turns it into an array or object as needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// JSON の値(オブジェクト/配列/文字列/数値/真偽/null)。文字列から解析し、Encode/Print で文字列にする。
/// 無いキーの GetField は null 種別の値を返す。ベクトルと色は数値の配列で持つ。
/// </summary>
public class sysJson {
	//------------------------------------------------------------------------------------------------------------
	public enum Type {
		NULL,
		OBJECT,
		ARRAY,
		STRING,
		NUMBER,
		BOOL,
	}

	/// <summary>
	/// Records which setter made a number, so NumberToString prints integers exactly and floats at
	/// float precision.
	/// </summary>
	private enum NumberKind {
		INTEGER,
		FLOAT,
		DOUBLE,
	}

	private Type m_Type = Type.NULL;
	/// <summary>
	/// m_Dict gives lookup and m_Keys gives order. SetType creates both exactly when the type is
	/// OBJECT, and they must always hold the same key set.
	/// </summary>
	private Dictionary<string, sysJson> m_Dict = null;
	private List<string> m_Keys = null;
	private List<sysJson> m_List = null;
	private string m_String = null;
	/// <summary>
	/// Both the long and double fields are filled for every number, so l and n agree.
	/// </summary>
	private long m_Long = 0;
	private double m_Double = 0.0;
	private NumberKind m_NumberKind = NumberKind.INTEGER;
	private bool m_Bool = false;

	//============================================================================================================
	public sysJson() {
	}

	public sysJson( Type type ) {
		SetType( type );
	}

	/// <summary>
	/// JSON 文字列を解析して作る(解析できなければ null 種別)
	/// </summary>
	public sysJson( string text ) {
		// The bool from Parse is dropped; a failed parse just leaves this node NULL.
		Parse( text );
	}

	/// <summary>
	/// Makes a deep copy through CopyFrom; a null src gives a NULL node.
	/// </summary>
	public sysJson( sysJson src ) {
		if ( src != null ) {
			CopyFrom( src );
		}
	}

	public static sysJson CreateString( string value ) {
		sysJson j = new sysJson( Type.STRING );
		// A null value is stored as an empty string.
		j.m_String = value ?? string.Empty;
		return j;
	}

	public static sysJson CreateNumber( long value ) {
		sysJson j = new sysJson( Type.NUMBER );
		j.SetLong( value );
		return j;
	}

	public static sysJson CreateNumber( double value ) {
		sysJson j = new sysJson( Type.NUMBER );
		j.SetDouble( value );
		return j;
	}

	public static sysJson CreateNumber( float value ) {
		sysJson j = new sysJson( Type.NUMBER );
		j.SetFloat( value );
		return j;
	}

	public static sysJson CreateBool( bool value ) {
		sysJson j = new sysJson( Type.BOOL );
		j.m_Bool = value;
		return j;
	}

	//------------------------------------------------------------------------------------------------------------
	private void SetType( Type type ) {
		// Dropping the containers means a change of type discards all earlier children. m_String
		// is left alone unless the new type is STRING.
		m_Type = type;
		m_Dict = null;
		m_Keys = null;
		m_List = null;
		if ( type == Type.OBJECT ) {
			m_Dict = new Dictionary<string, sysJson>();
			m_Keys = new List<string>();
		} else if ( type == Type.ARRAY ) {
			m_List = new List<sysJson>();
		} else if ( type == Type.STRING ) {
			m_String = string.Empty;
		}
	}

	private void SetLong( long v ) {
		m_Long = v;
		m_Double = v;
		m_NumberKind = NumberKind.INTEGER;
	}

	private void SetDouble( double v ) {
		m_Double = v;
		// The cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
		m_Long = (long)v;
		m_NumberKind = NumberKind.DOUBLE;
	}

	private void SetFloat( float v ) {
		m_Double = v;
		m_Long = (long)v;
		m_NumberKind = NumberKind.FLOAT;
	}

	private void CopyFrom( sysJson src ) {
		// SetType allocates fresh containers first, so the copy never shares a list or dictionary
		// with src.
		SetType( src.m_Type );
		m_String = src.m_String;
		m_Long = src.m_Long;
		m_Double = src.m_Double;
		m_NumberKind = src.m_NumberKind;
		m_Bool = src.m_Bool;
		if ( src.m_Type == Type.OBJECT ) {
			for ( int i = 0; i < src.m_Keys.Count; ++i ) {
				string k = src.m_Keys[i];
				m_Keys.Add( k );
				// Each child goes through the copy constructor, making the copy deep at every
				// level.
				m_Dict[k] = new sysJson( src.m_Dict[k] );
			}
		} else if ( src.m_Type == Type.ARRAY ) {
			for ( int i = 0; i < src.m_List.Count; ++i ) {
				m_List.Add( new sysJson( src.m_List[i] ) );
			}
		}
	}

	// null 種別なら指定の種別にする
	private void Ensure( Type type ) {
		if ( m_Type != type ) {
			// A NULL node can become any type. An empty ARRAY can become an OBJECT, so a node
			// parsed from "[]" still accepts AddField. Any other mismatch keeps the type, and the
			// callers then do nothing.
			if ( m_Type == Type.NULL || ( type == Type.OBJECT && m_Type == Type.ARRAY && m_List.Count == 0 ) ) {
				SetType( type );
			}
		}
	}

	//------------------------------------------------------------------------------------------------------------
	public Type type { get { return m_Type; } }
	public bool isNull { get { return m_Type == Type.NULL; } }
	public bool isArray { get { return m_Type == Type.ARRAY; } }
	public bool isString { get { return m_Type == Type.STRING; } }
	public bool isBool { get { return m_Type == Type.BOOL; } }

	/// <summary>
	/// 文字列の値(文字列以外は文字列にしたもの)
	/// </summary>
	public string str {
		get {
			switch ( m_Type ) {
				case Type.STRING:	return m_String;
				case Type.NUMBER:	return NumberToString();
				case Type.BOOL:		return m_Bool ? "true" : "false";
				case Type.NULL:		return string.Empty;
			}
			// Objects and arrays give their compact JSON text here.
			return Encode( 0, 100, false );
		}
	}

	public long l {
		get {
			switch ( m_Type ) {
				// FLOAT and DOUBLE values are truncated toward zero.
				case Type.NUMBER:	return ( m_NumberKind == NumberKind.INTEGER ) ? m_Long : (long)m_Double;
				case Type.BOOL:		return m_Bool ? 1 : 0;
				case Type.STRING: {
					long v;
					// "42" gives 42, "3.9" fails as an integer and gives 3 through the double
					// fallback, and "abc" gives 0.
					if ( long.TryParse( m_String, NumberStyles.Integer, CultureInfo.InvariantCulture, out v ) ) { return v; }
					double d;
					if ( double.TryParse( m_String, NumberStyles.Float, CultureInfo.InvariantCulture, out d ) ) { return (long)d; }
					return 0;
				}
			}
			return 0;
		}
	}

	public int i { get { return (int)l; } }

	public double n {
		get {
			switch ( m_Type ) {
				// INTEGER numbers are read from m_Long so large values keep their exact long value
				// before widening.
				case Type.NUMBER:	return ( m_NumberKind == NumberKind.INTEGER ) ? m_Long : m_Double;
				case Type.BOOL:		return m_Bool ? 1.0 : 0.0;
				case Type.STRING: {
					double d;
					if ( double.TryParse( m_String, NumberStyles.Float, CultureInfo.InvariantCulture, out d ) ) { return d; }
					return 0.0;
				}
			}
			return 0.0;
		}
	}

	public float f { get { return (float)n; } }

	public bool b {
		get {
			switch ( m_Type ) {
				case Type.BOOL:		return m_Bool;
				case Type.NUMBER:	return n != 0.0;
				// Only the exact strings "true" and "1" count, so "TRUE" or "yes" give false.
				case Type.STRING:	return m_String == "true" || m_String == "1";
			}
			return false;
		}
	}

	/// <summary>
	/// 数値の配列 [x,y] を Vector2 として
	/// </summary>
	public Vector2 vct2 {
		get {
			// Missing elements stay 0, so [5] gives (5,0). Non-array nodes give zero.
			Vector2 v = Vector2.zero;
			if ( m_Type == Type.ARRAY ) {
				if ( m_List.Count > 0 ) { v.x = m_List[0].f; }
				if ( m_List.Count > 1 ) { v.y = m_List[1].f; }
			}
			return v;
		}
	}

	/// <summary>
	/// 数値の配列 [x,y,z] を Vector3 として
	/// </summary>
	public Vector3 vct3 {
		get {
			Vector3 v = Vector3.zero;
			if ( m_Type == Type.ARRAY ) {
				if ( m_List.Count > 0 ) { v.x = m_List[0].f; }
				if ( m_List.Count > 1 ) { v.y = m_List[1].f; }
				if ( m_List.Count > 2 ) { v.z = m_List[2].f; }
			}
			return v;
		}
	}

	/// <summary>
	/// 数値の配列 [r,g,b,a] を Color として
	/// </summary>
	public Color color {
		get {
			// Starts from white, so [1,0,0] gives red with alpha 1.
			Color c = Color.white;
			if ( m_Type == Type.ARRAY ) {
				if ( m_List.Count > 0 ) { c.r = m_List[0].f; }
				if ( m_List.Count > 1 ) { c.g = m_List[1].f; }
				if ( m_List.Count > 2 ) { c.b = m_List[2].f; }
				if ( m_List.Count > 3 ) { c.a = m_List[3].f; }
			}
			return c;
		}
	}

	/// <summary>
	/// オブジェクトの中身(キーの追加順)
	/// </summary>
	public Dictionary<string, sysJson> dict {
		get {
			if ( m_Type == Type.ARRAY ) {
				// 配列は添字("0","1",...)をキーにして並び順のまま (配列を dict で回す呼び出し元がある)
				Dictionary<string, sysJson> a = new Dictionary<string, sysJson>();
				// Each call builds a new Dictionary, but its values are the node's own children.
				for ( int k = 0; k < m_List.Count; ++k ) { a.Add( k.ToString(), m_List[k] ); }
				return a;
			}
			if ( m_Type != Type.OBJECT ) {
				return new Dictionary<string, sysJson>();
			}
			// 追加順に並べ直したもの
			Dictionary<string, sysJson> d = new Dictionary<string, sysJson>();
			// The returned Dictionary is new, so adding to it never adds keys to this node.
			for ( int k = 0; k < m_Keys.Count; ++k ) {
				d.Add( m_Keys[k], m_Dict[m_Keys[k]] );
			}
			return d;
		}
	}

	/// <summary>
	/// 配列の中身(オブジェクトなら値の並び)
	/// </summary>
	public List<sysJson> list {
		get {
			if ( m_Type == Type.ARRAY ) {
				// The array case returns the internal list, so changes to it change the node. The
				// object case returns a new list of the same child nodes.
				return m_List;
			}
			if ( m_Type == Type.OBJECT ) {
				List<sysJson> values = new List<sysJson>();
				for ( int k = 0; k < m_Keys.Count; ++k ) {
					values.Add( m_Dict[m_Keys[k]] );
				}
				return values;
			}
			return new List<sysJson>();
		}
	}

	/// <summary>
	/// オブジェクトのキー(追加順)
	/// </summary>
	public List<string> keys {
		get {
			if ( m_Type == Type.OBJECT ) {
				// A copy, so changing it does not touch the node's key order.
				return new List<string>( m_Keys );
			}
			return new List<string>();
		}
	}

	/// <summary>
	/// 要素数(オブジェクトはキー数, 配列は要素数, それ以外は 0)
	/// </summary>
	public int count {
		get {
			if ( m_Type == Type.OBJECT ) { return m_Keys.Count; }
			if ( m_Type == Type.ARRAY ) { return m_List.Count; }
			return 0;
		}
	}

	public int Count {
		get { return count; }
	}

	public sysJson[] ToArray() {
		return list.ToArray();
	}

	/// <summary>
	/// An out-of-range index, or a node that is not a container, gives a new detached NULL node.
	/// </summary>
	public sysJson this[int index] {
		get {
			if ( m_Type == Type.ARRAY && index >= 0 && index < m_List.Count ) {
				return m_List[index];
			}
			if ( m_Type == Type.OBJECT && index >= 0 && index < m_Keys.Count ) {
				return m_Dict[m_Keys[index]];
			}
			return new sysJson();
		}
		// The setter only replaces existing slots and cannot append. Null is stored as a NULL
		// node.
		set {
			if ( m_Type == Type.ARRAY && index >= 0 && index < m_List.Count ) {
				m_List[index] = value ?? new sysJson();
			} else if ( m_Type == Type.OBJECT && index >= 0 && index < m_Keys.Count ) {
				m_Dict[m_Keys[index]] = value ?? new sysJson();
			}
		}
	}

	public sysJson this[string key] {
		get { return GetField( key ); }
		set { SetField( key, value ); }
	}

	//------------------------------------------------------------------------------------------------------------
	// 配列へ追加
	public void Add( sysJson value ) {
		Ensure( Type.ARRAY );
		if ( m_Type == Type.ARRAY ) {
			// A null value is stored as a NULL node so the list never holds null.
			m_List.Add( value ?? new sysJson() );
		}
	}
	public void Add( string value )		{ Add( CreateString( value ) ); }
	/// <summary>
	/// An int is widened to long so it stays an INTEGER and prints without a decimal point.
	/// </summary>
	public void Add( int value )		{ Add( CreateNumber( (long)value ) ); }
	public void Add( long value )		{ Add( CreateNumber( value ) ); }
	public void Add( float value )		{ Add( CreateNumber( value ) ); }
	public void Add( double value )		{ Add( CreateNumber( value ) ); }
	public void Add( bool value )		{ Add( CreateBool( value ) ); }
	public void Add( Vector2 value )	{ Add( FromVector( value.x, value.y ) ); }
	public void Add( Vector3 value )	{ Add( FromVector( value.x, value.y, value.z ) ); }

	/// <summary>
	/// Vector and color parts are stored as FLOAT numbers, one per component.
	/// </summary>
	private static sysJson FromVector( params float[] values ) {
		sysJson j = new sysJson( Type.ARRAY );
		for ( int k = 0; k < values.Length; ++k ) {
			j.m_List.Add( CreateNumber( values[k] ) );
		}
		return j;
	}

	/// <summary>
	/// オブジェクトへ追加(同じキーは置き換え)
	/// </summary>
	public void AddField( string key, sysJson value ) {
		Ensure( Type.OBJECT );
		// A null key is ignored, as are nodes that Ensure could not make into an object.
		if ( m_Type != Type.OBJECT || key == null ) {
			return;
		}
		// A new key is appended to the order once. Re-adding an existing key replaces the value
		// but keeps its first position.
		if ( !m_Dict.ContainsKey( key ) ) {
			m_Keys.Add( key );
		}
		m_Dict[key] = value ?? new sysJson();
	}
	public void AddField( string key, string value )	{ AddField( key, CreateString( value ) ); }
	public void AddField( string key, int value )		{ AddField( key, CreateNumber( (long)value ) ); }
	public void AddField( string key, long value )		{ AddField( key, CreateNumber( value ) ); }
	public void AddField( string key, float value )		{ AddField( key, CreateNumber( value ) ); }
	public void AddField( string key, double value )	{ AddField( key, CreateNumber( value ) ); }
	public void AddField( string key, bool value )		{ AddField( key, CreateBool( value ) ); }
	public void AddField( string key, Vector2 value )	{ AddField( key, FromVector( value.x, value.y ) ); }
	public void AddField( string key, Vector3 value )	{ AddField( key, FromVector( value.x, value.y, value.z ) ); }
	public void AddField( string key, Color value )		{ AddField( key, FromVector( value.r, value.g, value.b, value.a ) ); }

	public void SetField( string key, sysJson value )	{ AddField( key, value ); }
	public void SetField( string key, string value )	{ AddField( key, value ); }
	public void SetField( string key, int value )		{ AddField( key, value ); }
	public void SetField( string key, long value )		{ AddField( key, value ); }
	public void SetField( string key, float value )		{ AddField( key, value ); }
	public void SetField( string key, bool value )		{ AddField( key, value ); }

	public void RemoveField( string key ) {
		// The key is taken out of m_Keys only when the dictionary really held it, keeping the two
		// in step.
		if ( m_Type == Type.OBJECT && key != null && m_Dict.Remove( key ) ) {
			m_Keys.Remove( key );
		}
	}

	public bool HasField( string key ) {
		return m_Type == Type.OBJECT && key != null && m_Dict.ContainsKey( key );
	}

	public void Clear() {
		if ( m_Type == Type.OBJECT ) {
			m_Dict.Clear();
			m_Keys.Clear();
		} else if ( m_Type == Type.ARRAY ) {
			m_List.Clear();
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// キーの値(無ければ null 種別の値)
	/// </summary>
	public sysJson GetField( string key ) {
		sysJson v;
		// A found child is returned itself, so editing it edits the tree. The detached node from a
		// miss is not linked to this object.
		if ( m_Type == Type.OBJECT && key != null && m_Dict.TryGetValue( key, out v ) ) {
			return v;
		}
		return new sysJson();
	}

	public sysJson GetFieldSafe( string key ) {
		return GetField( key );
	}

	public bool TryGetField( string key, out sysJson value ) {
		if ( m_Type == Type.OBJECT && key != null && m_Dict.TryGetValue( key, out value ) ) {
			return true;
		}
		value = null;
		return false;
	}

	public int GetFieldInt( string key ) { return GetFieldInt( key, 0 ); }
	public int GetFieldInt( string key, int defaultValue ) {
		sysJson v;
		// A key stored with a NULL value counts as missing and yields the default.
		return ( TryGetField( key, out v ) && !v.isNull ) ? v.i : defaultValue;
	}
	public int GetFieldIntSafe( string key ) { return GetFieldInt( key, 0 ); }

	public long GetFieldLong( string key ) { return GetFieldLong( key, 0L ); }
	public long GetFieldLong( string key, long defaultValue ) {
		sysJson v;
		return ( TryGetField( key, out v ) && !v.isNull ) ? v.l : defaultValue;
	}
	public long GetFieldLongSafe( string key ) { return GetFieldLong( key, 0L ); }

	public float GetFieldFloat( string key ) { return GetFieldFloat( key, 0.0f ); }
	public float GetFieldFloat( string key, float defaultValue ) {
		sysJson v;
		return ( TryGetField( key, out v ) && !v.isNull ) ? v.f : defaultValue;
	}
	public float GetFieldFloatSafe( string key ) { return GetFieldFloat( key, 0.0f ); }

	public bool GetFieldBool( string key ) { return GetFieldBool( key, false ); }
	public bool GetFieldBool( string key, bool defaultValue ) {
		sysJson v;
		return ( TryGetField( key, out v ) && !v.isNull ) ? v.b : defaultValue;
	}
	public bool GetFieldBoolSafe( string key ) { return GetFieldBool( key, false ); }

	public string GetFieldString( string key ) { return GetFieldString( key, string.Empty ); }
	public string GetFieldString( string key, string defaultValue ) {
		sysJson v;
		return ( TryGetField( key, out v ) && !v.isNull ) ? v.str : defaultValue;
	}
	public string GetFieldStringSafe( string key ) { return GetFieldString( key, string.Empty ); }

	public Vector2 GetFieldVector2( string key ) { return GetFieldVector2( key, Vector2.zero ); }
	public Vector2 GetFieldVector2( string key, Vector2 defaultValue ) {
		sysJson v;
		// The vector getters need an array value; any other type yields the default.
		return ( TryGetField( key, out v ) && v.isArray ) ? v.vct2 : defaultValue;
	}

	public Vector3 GetFieldVector3( string key ) { return GetFieldVector3( key, Vector3.zero ); }
	public Vector3 GetFieldVector3( string key, Vector3 defaultValue ) {
		sysJson v;
		return ( TryGetField( key, out v ) && v.isArray ) ? v.vct3 : defaultValue;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 文字列にする(整形なし)
	/// </summary>
	public string Print() {
		return Print( false );
	}

	/// <summary>
	/// 文字列にする(pretty で改行と字下げ)
	/// </summary>
	public string Print( bool pretty ) {
		// 100 is the depth past which nested values are printed as null.
		return Encode( 0, 100, pretty );
	}

	public override string ToString() {
		return Print( false );
	}

	/// <summary>
	/// 文字列にする。depth は今の深さ、maxDepth を超える入れ子は null にする
	/// </summary>
	public string Encode( int depth, int maxDepth, bool pretty ) {
		StringBuilder sb = new StringBuilder();
		Encode( sb, depth, maxDepth, pretty );
		return sb.ToString();
	}

	private void Encode( StringBuilder sb, int depth, int maxDepth, bool pretty ) {
		// With maxDepth 1, {"a":{"b":1}} prints as {"a":{"b":null}}: the root is depth 0, a is
		// depth 1, and b at depth 2 is past the limit.
		if ( depth > maxDepth ) {
			sb.Append( "null" );
			return;
		}
		switch ( m_Type ) {
			case Type.NULL:
				sb.Append( "null" );
				break;
			case Type.BOOL:
				sb.Append( m_Bool ? "true" : "false" );
				break;
			case Type.NUMBER:
				sb.Append( NumberToString() );
				break;
			case Type.STRING:
				Quote( sb, m_String );
				break;
			case Type.ARRAY:
				sb.Append( '[' );
				for ( int k = 0; k < m_List.Count; ++k ) {
					if ( k > 0 ) { sb.Append( ',' ); }
					// When pretty, each element goes on its own line, indented by depth+1 tabs.
					// The closing bracket sits at depth, and an empty container stays [] or {}.
					if ( pretty ) { NewLine( sb, depth + 1 ); }
					m_List[k].Encode( sb, depth + 1, maxDepth, pretty );
				}
				if ( pretty && m_List.Count > 0 ) { NewLine( sb, depth ); }
				sb.Append( ']' );
				break;
			case Type.OBJECT:
				sb.Append( '{' );
				for ( int k = 0; k < m_Keys.Count; ++k ) {
					if ( k > 0 ) { sb.Append( ',' ); }
					if ( pretty ) { NewLine( sb, depth + 1 ); }
					Quote( sb, m_Keys[k] );
					sb.Append( pretty ? ": " : ":" );
					m_Dict[m_Keys[k]].Encode( sb, depth + 1, maxDepth, pretty );
				}
				if ( pretty && m_Keys.Count > 0 ) { NewLine( sb, depth ); }
				sb.Append( '}' );
				break;
		}
	}

	private static void NewLine( StringBuilder sb, int depth ) {
		sb.Append( '\n' );
		sb.Append( '\t', depth );
	}

	private string NumberToString() {
		switch ( m_NumberKind ) {
			case NumberKind.INTEGER:
				return m_Long.ToString( CultureInfo.InvariantCulture );
			case NumberKind.FLOAT:
				// A FLOAT is printed through float "R" formatting, so 0.1f prints as 0.1 and not
				// as the longer text of its double widening.
				return DoubleToString( m_Double, ( (float)m_Double ).ToString( "R", CultureInfo.InvariantCulture ) );
			default:
				return DoubleToString( m_Double, m_Double.ToString( "R", CultureInfo.InvariantCulture ) );
		}
	}

	private static string DoubleToString( double v, string text ) {
		if ( double.IsNaN( v ) || double.IsInfinity( v ) ) {
			// JSON has no literal for NaN or infinity, so these print as 0.
			return "0";
		}
		return text;
	}

	private static void Quote( StringBuilder sb, string s ) {
		sb.Append( '"' );
		if ( s != null ) {
			for ( int k = 0; k < s.Length; ++k ) {
				char c = s[k];
				switch ( c ) {
					case '"':	sb.Append( "\\\"" ); break;
					case '\\':	sb.Append( "\\\\" ); break;
					case '\n':	sb.Append( "\\n" ); break;
					case '\r':	sb.Append( "\\r" ); break;
					case '\t':	sb.Append( "\\t" ); break;
					case '\b':	sb.Append( "\\b" ); break;
					case '\f':	sb.Append( "\\f" ); break;
					default:
						if ( c < ' ' ) {
							sb.Append( "\\u" ).Append( ( (int)c ).ToString( "x4" ) );
						} else {
							sb.Append( c );
						}
						break;
				}
			}
		}
		sb.Append( '"' );
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// JSON 文字列を解析してこの値にする。解析できなければ null 種別にして false
	/// </summary>
	public bool Parse( string text ) {
		// The node is reset first so a failed parse never leaves part of an earlier value.
		SetType( Type.NULL );
		if ( string.IsNullOrEmpty( text ) ) {
			return false;
		}
		try {
			int pos = 0;
			sysJson v = ParseValue( text, ref pos );
			SkipSpace( text, ref pos );
			// Anything but whitespace after the first value fails the parse, for example "1 2".
			if ( pos < text.Length ) {
				throw new sysJsonException( "sysJson : unexpected text at " + pos );
			}
			// The parsed node is not referenced anywhere else, so its containers are taken over
			// without copying.
			CopyRef( v );
			return true;
		} catch ( sysJsonException e ) {
			Debug.LogWarning( e.Message );
			SetType( Type.NULL );
			return false;
		}
	}

	// 中身を共有して受け取る(解析直後なので複製しない)
	private void CopyRef( sysJson v ) {
		m_Type = v.m_Type;
		m_Dict = v.m_Dict;
		m_Keys = v.m_Keys;
		m_List = v.m_List;
		m_String = v.m_String;
		m_Long = v.m_Long;
		m_Double = v.m_Double;
		m_NumberKind = v.m_NumberKind;
		m_Bool = v.m_Bool;
	}

	private static void SkipSpace( string s, ref int pos ) {
		// char.IsWhiteSpace accepts more characters than JSON's space, tab, CR and LF.
		while ( pos < s.Length && char.IsWhiteSpace( s[pos] ) ) {
			++pos;
		}
		// 先頭の BOM
		while ( pos < s.Length && s[pos] == '\uFEFF' ) {
			++pos;
			while ( pos < s.Length && char.IsWhiteSpace( s[pos] ) ) { ++pos; }
		}
	}

	private static sysJson ParseValue( string s, ref int pos ) {
		SkipSpace( s, ref pos );
		if ( pos >= s.Length ) {
			throw new sysJsonException( "sysJson : unexpected end" );
		}
		char c = s[pos];
		if ( c == '{' ) {
			++pos;
			sysJson obj = new sysJson( Type.OBJECT );
			SkipSpace( s, ref pos );
			// An empty object returns right away; otherwise each loop reads one key, a colon and a
			// value.
			if ( pos < s.Length && s[pos] == '}' ) { ++pos; return obj; }
			while ( true ) {
				SkipSpace( s, ref pos );
				if ( pos >= s.Length || s[pos] != '"' ) {
					throw new sysJsonException( "sysJson : key expected at " + pos );
				}
				string key = ParseString( s, ref pos );
				SkipSpace( s, ref pos );
				if ( pos >= s.Length || s[pos] != ':' ) {
					throw new sysJsonException( "sysJson : ':' expected at " + pos );
				}
				++pos;
				// Going through AddField means a duplicate key keeps its first position but takes
				// the last value.
				obj.AddField( key, ParseValue( s, ref pos ) );
				SkipSpace( s, ref pos );
				// After a comma the loop needs a quoted key, so a trailing comma such as {"a":1,}
				// throws.
				if ( pos < s.Length && s[pos] == ',' ) { ++pos; continue; }
				if ( pos < s.Length && s[pos] == '}' ) { ++pos; return obj; }
				throw new sysJsonException( "sysJson : ',' or '}' expected at " + pos );
			}
		}
		if ( c == '[' ) {
			++pos;
			sysJson arr = new sysJson( Type.ARRAY );
			SkipSpace( s, ref pos );
			if ( pos < s.Length && s[pos] == ']' ) { ++pos; return arr; }
			while ( true ) {
				// A trailing comma in an array reaches ParseNumber with no digits and throws
				// there.
				arr.m_List.Add( ParseValue( s, ref pos ) );
				SkipSpace( s, ref pos );
				if ( pos < s.Length && s[pos] == ',' ) { ++pos; continue; }
				if ( pos < s.Length && s[pos] == ']' ) { ++pos; return arr; }
				throw new sysJsonException( "sysJson : ',' or ']' expected at " + pos );
			}
		}
		if ( c == '"' ) {
			return CreateString( ParseString( s, ref pos ) );
		}
		// Literals are matched as a prefix, so text like "truex" matches true and then fails on
		// the leftover characters.
		if ( string.CompareOrdinal( s, pos, "true", 0, 4 ) == 0 ) { pos += 4; return CreateBool( true ); }
		if ( string.CompareOrdinal( s, pos, "false", 0, 5 ) == 0 ) { pos += 5; return CreateBool( false ); }
		if ( string.CompareOrdinal( s, pos, "null", 0, 4 ) == 0 ) { pos += 4; return new sysJson(); }
		return ParseNumber( s, ref pos );
	}

	private static string ParseString( string s, ref int pos ) {
		StringBuilder sb = new StringBuilder();
		// Skips the opening quote; callers call this only when s[pos] is '"'.
		++pos;
		while ( pos < s.Length ) {
			char c = s[pos++];
			if ( c == '"' ) {
				return sb.ToString();
			}
			if ( c != '\\' ) {
				sb.Append( c );
				continue;
			}
			if ( pos >= s.Length ) {
				// A backslash at the very end leaves the loop and is reported as an unterminated
				// string.
				break;
			}
			char e = s[pos++];
			switch ( e ) {
				case 'n':	sb.Append( '\n' ); break;
				case 'r':	sb.Append( '\r' ); break;
				case 't':	sb.Append( '\t' ); break;
				case 'b':	sb.Append( '\b' ); break;
				case 'f':	sb.Append( '\f' ); break;
				case 'u':
					if ( pos + 4 > s.Length ) {
						throw new sysJsonException( "sysJson : bad escape at " + pos );
					}
					// Exactly four characters are read as hex; non-hex text makes Convert.ToInt32
					// throw FormatException, which Parse does not catch.
					sb.Append( (char)Convert.ToInt32( s.Substring( pos, 4 ), 16 ) );
					pos += 4;
					break;
				// Any other escaped character is kept as itself, which covers \", \\ and \/.
				default:	sb.Append( e ); break;
			}
		}
		throw new sysJsonException( "sysJson : unterminated string" );
	}

	private static sysJson ParseNumber( string s, ref int pos ) {
		int start = pos;
		bool isFloat = false;
		while ( pos < s.Length ) {
			char c = s[pos];
			// The scan takes any run of digits, signs, dots and exponents, so text like "1-2" is
			// taken as one token and then rejected by TryParse.
			if ( ( c >= '0' && c <= '9' ) || c == '-' || c == '+' ) {
				++pos;
			} else if ( c == '.' || c == 'e' || c == 'E' ) {
				isFloat = true;
				++pos;
			} else {
				break;
			}
		}
		string text = s.Substring( start, pos - start );
		if ( text.Length == 0 ) {
			throw new sysJsonException( "sysJson : unexpected character at " + start );
		}
		// An integer too large for long, such as 9223372036854775808, fails TryParse and is read
		// as a double instead.
		if ( !isFloat ) {
			long v;
			if ( long.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v ) ) {
				return CreateNumber( v );
			}
		}
		double d;
		if ( double.TryParse( text, NumberStyles.Float, CultureInfo.InvariantCulture, out d ) ) {
			return CreateNumber( d );
		}
		// Text that is neither a valid integer nor a valid double, such as "1.2.3", ends the parse
		// here.
		throw new sysJsonException( "sysJson : bad number '" + text + "'" );
	}
}
//============================================================================================================
//end.
