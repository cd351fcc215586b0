/*
 * Describes a gambit condition that carries one string value; its own enabled always returns false
 * and UpdateValue does nothing, so code that overrides them supplies the actual check. Initialize
 * clears the string to null, and Copy takes it from another appGambitCondition_String. SetValue
 * and SetValueString overwrite it, and Encode and Decode round-trip it under "sv".
 */
using System.Collections;

// 行動分岐条件 文字列によって成立が変化するもの
[System.Serializable]
public class appGambitCondition_String : appGambitCondition
{
	protected string			m_sValue			= null ;

	/*
	 * コンストラクタ
	 */
	public appGambitCondition_String() : base() {}

	/*
	 * 公開メソッド
	 */

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			return false ;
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

		m_sValue			= null ;
	}
	public override void Copy( appGambitCondition src )
	{
		base.Copy( src ) ;

		appGambitCondition_String src2 = src as appGambitCondition_String ;
		if ( src2 != null )
		{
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
		
	}

	// 文字列で値指定
	public void SetValue( string value )
	{
		m_sValue = value ;
	}

	/*
	 * ギャンブルでの値設定
	 */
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

		// A missing "sv" decodes to null.
		m_sValue = MiniJSONUtil.GetSafeString( json , "sv" , null ) ;
	}
}
