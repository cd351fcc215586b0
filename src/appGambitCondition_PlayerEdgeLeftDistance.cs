// 行動分岐条件 エリア左端からプレイヤーまでの距離が指定以上
[System.Serializable]
public class appGambitCondition_PlayerEdgeLeftDistance : appGambitCondition_Float
{
	// コンストラクタ
	public appGambitCondition_PlayerEdgeLeftDistance() : base() {}

	// 公開メソッド

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			// The condition is false when the team's player leader has no GetObjectMostRight
			// object. Otherwise it is true once GetEdgeLeftDinstance of that object reaches
			// m_fValue, with equality counting.
			appObjectElement rightObject = m_Element.GetTeam().GetPlayerLeader().GetObjectMostRight() ;
			if ( rightObject != null )
			{
				if ( GetEdgeLeftDinstance( rightObject ) >= m_fValue )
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
		return "左端とプレイヤーの距離の差が " + m_fValue + "m 以上" ;
	}
}
