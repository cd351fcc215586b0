// 行動分岐条件 プレイヤーのライフの割合指定未満
[System.Serializable]
public class appGambitCondition_PlayerLifeLess : appGambitCondition_Float
{
	// コンストラクタ
	public appGambitCondition_PlayerLifeLess() : base() {}

	// 公開プロパティ
	public override bool enabled
	{
		get
		{
			appTeam team = m_Element.GetTeam() ;
			if ( team != null )
			{
				appTeamPlayer player = team.GetPlayerLeader() ;
				// This is a strict comparison against m_fValue percent of max life. With a max of
				// 200 and m_fValue 30, the bar is 60, so life 59 passes and exactly 60 fails. A
				// null team gives false.
				if ( player.GetLife() < ( player.GetLifeMax() * m_fValue * 0.01f ) )
				{
					return true ;
				}
			}
			return false ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		return "プレイヤーのライフが " + m_fValue + "% 未満";
	}

	// 初期化
	public override void Initialize( appGambit gambit , appGambitCondition.Type type , appGambitCondition.TableInfo info )
	{
		base.Initialize( gambit , type , info ) ;
	}
	public override void Release()
	{
		base.Release() ;
	}
}
