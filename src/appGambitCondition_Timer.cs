/*
 * Describes a one-shot timer condition. Once the accumulated time reaches the limit, it latches
 * m_Enabled true and stays true until Reset clears it. If the reset time is above zero, reaching
 * the limit also calls m_Owner.CallReset with that time and this condition. The reset time is set
 * by SetValueReset, copied by Copy, and written as "reset" only when it is positive.
 */
using System.Collections;

// 行動分岐条件
[System.Serializable]
public class appGambitCondition_Timer : appGambitCondition_TimerBase
{
	private float				m_ResetTime			= 0f ;

	/*
	 * コンストラクタ
	 */
	public appGambitCondition_Timer() : base() {}

	/*
	 * 公開メソッド
	 */

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			// Time advances only while the condition is not yet latched, so it stops counting
			// after it fires.
			if ( m_Enabled == false )
			{
				UpdateTime() ;

				if ( m_Time >= m_fValue )
				{
					m_Enabled = true ;

					if ( m_ResetTime > 0f )
					{
						m_Owner.CallReset( m_ResetTime , this ) ;
					}
				}
			}

			return m_Enabled ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		return MakeString( " 秒間後" , m_ResetTime ) ;
	}

	// 値指定
	public override void SetValueReset( float value )
	{
		m_ResetTime = value ;
	}

	// コピー
	public override void Copy( appGambitCondition src )
	{
		base.Copy( src ) ;

		appGambitCondition_Timer src2 = src as appGambitCondition_Timer ;
		if ( src2 != null )
		{
			m_ResetTime = src2.m_ResetTime ;
		}
	}

	// エンコード
	public override sysJson Encode()
	{
		sysJson encode = base.Encode() ;
		if ( m_ResetTime > 0f )
		{
			encode.AddField( "reset" , m_ResetTime ) ;
		}
		return encode ;
	}
	// デコード
	public override void Decode( IDictionary json )
	{
		if ( json == null || json.Count == 0 )
		{
			return ;
		}

		base.Decode( json ) ;

		// A missing "reset" decodes to 0, so no CallReset is made.
		m_ResetTime = MiniJSONUtil.GetSafeFloat( json , "reset" , 0f ) ;
	}
}
