// 行動分岐条件
[System.Serializable]
public class appGambitCondition_TimerWhile : appGambitCondition_TimerBase
{
	/*
	 * コンストラクタ
	 */
	public appGambitCondition_TimerWhile() : base() {}

	/*
	 * 公開メソッド
	 */

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			UpdateTime() ;

			// True while the time is under the limit. The read that reaches the limit returns
			// false and restarts from 0, so the cycle repeats.
			if ( m_Time < m_fValue )
			{
				m_Enabled = true ;
			}
			else
			{
				m_Enabled	= false ;

				m_Time		= 0f ;
			}

			return m_Enabled ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		return MakeString( " 秒間ずっと" , 0f ) ;
	}
}
