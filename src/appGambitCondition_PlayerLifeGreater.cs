// 行動分岐条件 プレイヤーのライフの割合指定以上
[System.Serializable]
public class appGambitCondition_PlayerLifeGreater : appGambitCondition_Float
{
	// コンストラクタ
	public appGambitCondition_PlayerLifeGreater() : base() {}

	// 公開プロパティ
	public override bool enabled
	{
		get
		{
			appTeam team = m_Element.GetTeam() ;
			if ( team != null )
			{
				appTeamPlayer player = team.GetPlayerLeader() ;
				// m_fValue is a percentage. With a life max of 200 and m_fValue 30, the bar is
				// 200*30*0.01 = 60, so life 60 passes and 59 fails. A null team makes the
				// condition false.
				if ( player.GetLife() >= ( player.GetLifeMax() * m_fValue * 0.01f ) )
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
		return "プレイヤーのライフが " + m_fValue + "% 以上";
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
