/*
 * Holds the timing logic shared by the timer conditions. UpdateTime adds sysTimerManager.DeltaTime
 * to m_Time unless the element's owner reports an action pause, and the timer subclasses compare
 * m_Time with the limit m_fValue. When m_iValue is positive, a drop of m_Time below its previous
 * reading, such as after a restart from 0, redraws the limit. The new limit is m_originalLimit
 * plus a random extra between 0 and m_iValue, and m_randomSet is set. Before writing, Encode puts
 * m_originalLimit back into m_fValue, so the saved limit leaves out the random extra.
 */
using System.Collections;

// 行動分岐条件
[System.Serializable]
public class appGambitCondition_TimerBase : appGambitCondition_Float
{
	protected float				m_Time				= 0f ;

	/// <summary>
	/// Starting at 1.0, this makes the first update draw a limit whenever m_Time is still below 1.
	/// </summary>
	private float				m_lastTime			= 1.0f ;

	protected float				m_originalLimit		= 0f ;

	protected int				m_iValue			= 0 ;

	private bool				m_randomSet			= false ;

	/*
	 * コンストラクタ
	 */
	public appGambitCondition_TimerBase() : base() {}

	/*
	 * 公開メソッド
	 */

	// 時間を更新
	protected void UpdateTime()
	{
		// エリアポーズ時だけタイマー停止
		if ( GetElement().GetOwner().IsActionPause() == false )
		{
			m_Time += sysTimerManager.DeltaTime ;
		}

		if ( 0 < m_iValue )
		{
			if ( m_Time < m_lastTime )
			{
				// With a base limit of 5 and m_iValue 3, the new limit falls between 5 and 8.
				m_fValue = m_originalLimit + GetElement().Random.Range( 0f , (float)m_iValue ) ;
				m_randomSet = true ;
			}
			m_lastTime = m_Time ;
		}
	}

	// テキスト情報取得
	protected string MakeString( string org , float reset_time )
	{
		string str = m_fValue + org ;

		if ( reset_time > 0f )
		{
			str = str + "(" + reset_time + "秒でリセット)" ;
		}

		if ( m_iValue > 0 )
		{
			str = str + "(０～" + m_iValue + "秒ランダム加算)" ;
		}

		return str ;
	}

	// コピー
	public override void Copy( appGambitCondition src )
	{
		base.Copy( src ) ;

		appGambitCondition_TimerBase src2 = src as appGambitCondition_TimerBase ;
		if ( src2 != null )
		{
			m_iValue	= src2.m_iValue ;
			// If the source never drew a random limit, this object's m_fValue after base.Copy is
			// taken as the base limit.
			m_originalLimit	= src2.m_randomSet ? src2.m_originalLimit : m_fValue ;
		}
	}

	// リセット
	public override void Reset()
	{
		m_Time			= 0f ;

		m_Enabled		= false ;
	}

	// int値で値指定
	public override void SetValueInt( int value )
	{
		m_iValue = value ;
	}

	// エンコード
	public override sysJson Encode()
	{
		if ( m_randomSet )
		{
			m_fValue = m_originalLimit ;
		}

		sysJson encode = base.Encode() ;

		if ( encode == null )
		{
			// 基本データを継承していない場合は作る
			encode = new sysJson( sysJson.Type.OBJECT ) ;
		}
		if ( m_iValue > 0 )
		{
			encode.AddField( "random" , m_iValue ) ;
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

		m_iValue		= MiniJSONUtil.GetSafeInt( json , "random" , 0 ) ;

		// The decoded limit becomes the base that later random draws add to.
		m_originalLimit	= m_fValue ;
	}

}
