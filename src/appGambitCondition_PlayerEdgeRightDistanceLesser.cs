// 行動分岐条件 エリア右端からプレイヤーまでの距離が指定未満
[System.Serializable]
public class appGambitCondition_PlayerEdgeRightDistanceLesser : appGambitCondition_Float
{
	// コンストラクタ
	public appGambitCondition_PlayerEdgeRightDistanceLesser() : base() {}

	// 公開メソッド

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			// The condition is false when the player leader has no GetObjectMostRight object.
			// Otherwise GetEdgeRightDinstance of it must be strictly below m_fValue, so an exactly
			// equal distance fails.
			appObjectElement rightObject = m_Element.GetTeam().GetPlayerLeader().GetObjectMostRight() ;
			if ( rightObject != null )
			{
				if ( GetEdgeRightDinstance( rightObject ) < m_fValue )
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
		return "右端とプレイヤーの距離の差が " + m_fValue + "m 未満" ;
	}
}
