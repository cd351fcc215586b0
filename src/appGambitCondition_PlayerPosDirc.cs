// プレイヤーの位置を判定する条件
[System.Serializable]
public class appGambitCondition_PlayerPosDirc : appGambitCondition
{
	// コンストラクタ
	public appGambitCondition_PlayerPosDirc() : base() {}

	// 公開プロパティ
	public override bool enabled
	{
		get
		{
			// Only x positions are compared, against the object from GetObjectMostRight on the
			// team's player leader. With no such object, both directions are false.
			appObjectElement rightObject = m_Element.GetTeam().GetPlayerLeader().GetObjectMostRight() ;

			if ( rightObject != null )
			{
				// Any type other than PLAYER_POS_DIRC_LEFT is judged as the right case, and equal
				// x positions fail in both cases.
				if ( m_Type == appGambitCondition.Type.PLAYER_POS_DIRC_LEFT )
				{
					// 左判定
					if ( m_Element.GetPos().x > rightObject.GetPos().x )
					{
						// プレイヤーが自身の左側
						return true ;
					}
				}
				else
				{
					// 右判定
					if ( m_Element.GetPos().x < rightObject.GetPos().x )
					{
						// プレイヤーが自身の右側
						return true ;
					}
				}
			}

			return false ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		// Mirrors enabled: only PLAYER_POS_DIRC_LEFT gets the left text, and every other type gets
		// the right text.
		if ( m_Type == appGambitCondition.Type.PLAYER_POS_DIRC_LEFT )
		{
			return "プレイヤーが自身の左側" ;
		}

		// PLAYER_POS_DIRC_RIGHT で規定
		return "プレイヤーが自身の右側" ;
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
