// 行動分岐条件
[System.Serializable]
public class appGambitCondition_TimerRepeat : appGambitCondition_TimerBase
{
	/*
	 * コンストラクタ
	 */
	public appGambitCondition_TimerRepeat() : base() {}

	/*
	 * 公開メソッド
	 */

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			UpdateTime() ;

			// This passes on the read where the time reaches the limit and then restarts the count
			// from 0. With a limit of 2, it is true for one read roughly every 2 seconds.
			if ( m_Time >= m_fValue )
			{
				m_Time		= 0f ;

				m_Enabled	= true ;
			}
			else
			{
				m_Enabled	= false ;
			}

			return m_Enabled ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		return MakeString( " 秒間隔" , 0f ) ;
	}
}
