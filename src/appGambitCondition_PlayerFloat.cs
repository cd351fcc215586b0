/*
 * Describes a gambit condition that carries one float threshold; its own enabled always returns
 * false and UpdateValue does nothing, so code that overrides them decides how m_fValue is used.
 * Initialize resets the value to 0, and Copy takes it from another appGambitCondition_PlayerFloat.
 * SetValue and SetValueFloat both overwrite it, and Encode and Decode round-trip it under the "fv"
 * key.
 */
using System.Collections;

// 行動分岐条件 プレイヤー情報 + 指定値によって成立が変化するもの
[System.Serializable]
public class appGambitCondition_PlayerFloat : appGambitCondition
{
	protected float				m_fValue			= 0.0f ;

	/*
	 * コンストラクタ
	 */
	public appGambitCondition_PlayerFloat() : base() {}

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

		m_fValue = 0.0f ;
	}
	public override void Copy( appGambitCondition src )
	{
		base.Copy( src ) ;

		appGambitCondition_PlayerFloat src2 = src as appGambitCondition_PlayerFloat ;
		if ( src2 != null )
		{
			m_fValue		= src2.m_fValue ;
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

	// 設定
	public void SetValue( float value )
	{
		m_fValue = value ;
	}

	/*
	 * ギャンブルでの値設定
	 */
	// float値で値指定
	public override void SetValueFloat( float value )
	{
		m_fValue = value ;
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

		encode.AddField( "fv" , m_fValue ) ;

		return encode ;
	}

	// デコード
	public override void Decode( IDictionary json )
	{
		// Null or empty input skips base.Decode as well, leaving the current value in place.
		if ( json == null || json.Count == 0 )
		{
			return ;
		}

		base.Decode( json ) ;

		// A missing "fv" decodes to 1.0, not the 0 that Initialize sets.
		m_fValue = MiniJSONUtil.GetSafeFloat( json , "fv" , 1.0f ) ;
	}
}
