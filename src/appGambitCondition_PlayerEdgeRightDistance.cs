// 行動分岐条件 エリア右端からプレイヤーまでの距離が指定以上
[System.Serializable]
public class appGambitCondition_PlayerEdgeRightDistance : appGambitCondition_Float
{
	// コンストラクタ
	public appGambitCondition_PlayerEdgeRightDistance() : base() {}

	// 公開メソッド

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			// The condition is false when the player leader has no GetObjectMostRight object.
			// Otherwise it is true once GetEdgeRightDinstance of that object reaches m_fValue,
			// with equality counting.
			appObjectElement rightObject = m_Element.GetTeam().GetPlayerLeader().GetObjectMostRight() ;
			if ( rightObject != null )
			{
				if ( GetEdgeRightDinstance( rightObject ) >= m_fValue )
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
		return "右端とプレイヤーの距離の差が " + m_fValue + "m 以上" ;
	}
}
