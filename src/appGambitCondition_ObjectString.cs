/*
 * Describes a gambit condition that names one object and one string; its own enabled always
 * returns false, so the check itself is left to code that overrides it. The object is held two
 * ways: m_ObjectElement is the current reference, and m_ObjectIndex is the index that UpdateValue
 * and Encode use to look the reference up again through FindAreaElement. Lookups by guid (SetGuid,
 * Decode) overwrite the index only when an element is found. Lookups by index (SetIndex,
 * SetValueIndex) store the index even when nothing matches. Encode and Decode round-trip the
 * object as "guid" and the string as "sv".
 */
using System.Collections;

// 行動分岐条件 指定オブジェクト + 文字列によって成立が変化するもの
[System.Serializable]
public class appGambitCondition_ObjectString : appGambitCondition
{
	protected appObjectElement	m_ObjectElement		= null;

	protected int				m_ObjectIndex		= 0;

	protected string			m_sValue			= null;

	/*
	 * コンストラクタ
	 */
	public appGambitCondition_ObjectString() : base() {}

	/*
	 * 公開メソッド
	 */

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			return false;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		return "テンプレート";
	}

	// 初期化
	public override void Initialize( appGambit gambit , appGambitCondition.Type type , appGambitCondition.TableInfo info )
	{
		base.Initialize( gambit , type , info ) ;

		// When GetElement returns null, m_ObjectIndex keeps whatever value it already had.
		m_ObjectElement		= GetElement() ;

		if ( m_ObjectElement != null )
		{
			m_ObjectIndex		= m_ObjectElement.GetIndex() ;
		}

		m_sValue			= null ;
	}
	public override void Copy( appGambitCondition src )
	{
		base.Copy( src ) ;

		appGambitCondition_ObjectString src2 = src as appGambitCondition_ObjectString ;
		if ( src2 != null )
		{
			// If the source still points at its own element, the copy points at this condition's
			// own element; otherwise it takes the source's element and index as they are.
			if ( src2.m_ObjectElement == src2.GetElement() )
			{
				// エリアにいるのでエリアにいるオブジェクト
				m_ObjectElement		= GetElement() ;
				m_ObjectIndex		= m_ObjectElement.GetIndex() ;
			}
			else
			{
				// エリア外にいるのでチームにいるオブジェクト
				m_ObjectElement		= src2.m_ObjectElement ;
				m_ObjectIndex		= src2.m_ObjectIndex ;
			}

			m_sValue			= src2.m_sValue ;
		}
	}
	public override void Release()
	{
		base.Release() ;
	}
	// 更新
	public override void UpdateValue()
	{
		// The reference follows whatever element currently sits at the stored index, and becomes
		// null when none does.
		m_ObjectElement = FindAreaElement( m_ObjectIndex ) ;
	}

	// オブジェクトを指定する
	public void SetGuid( string guid )
	{
		m_ObjectElement = FindAreaElement( guid ) ;

		if ( m_ObjectElement != null )
		{
			m_ObjectIndex		= m_ObjectElement.GetIndex() ;
		}
	}
	// オブジェクトを指定する
	public void SetIndex( int index )
	{
		m_ObjectElement		= FindAreaElement( index ) ;
		// The index is kept even when the lookup fails, so a later UpdateValue or Encode can find
		// the element.
		m_ObjectIndex		= index ;
	}

	// 文字列で値指定
	public void SetValue( string value )
	{
		m_sValue = value ;
	}

	/*
	 * ギャンブルでの値設定
	 */
	// オブジェクトで値指定
	public override void SetValueIndex( int index )
	{
		m_ObjectElement		= FindAreaElement( index ) ;
		m_ObjectIndex		= index ;
	}
	// 文字列で値指定
	public override void SetValueString( string value )
	{
		m_sValue = value ;
	}


	// エンコード
	public override sysJson Encode()
	{
		sysJson encode = base.Encode() ;

		if ( encode == null )
		{
			// 基本データを継承していない場合は作る
			encode = new sysJson( sysJson.Type.OBJECT ) ;
		}

		// With nothing at the index, no "guid" field is written, so a later Decode leaves the
		// index unchanged.
		m_ObjectElement = FindAreaElement( m_ObjectIndex ) ;
		if ( m_ObjectElement != null )
		{
			encode.AddField( "guid" , m_ObjectElement.GetGuid() ) ;
		}

		encode.AddField( "sv" , m_sValue ) ;

		return encode ;
	}

	// デコード
	public override void Decode( IDictionary json )
	{
		// A null or empty dictionary returns before base.Decode, so every field is left as it was.
		if ( json == null || json.Count == 0 )
		{
			return ;
		}

		base.Decode( json ) ;

		m_ObjectElement = FindAreaElement( MiniJSONUtil.GetSafeString( json , "guid" ) ) ;
		if ( m_ObjectElement != null )
		{
			m_ObjectIndex = m_ObjectElement.GetIndex() ;
		}

		m_sValue = MiniJSONUtil.GetSafeString( json , "sv" , null ) ;
	}
}
