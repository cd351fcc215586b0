//! Xの高さが地面からN未満
public class appGambitCondition_ObjectPosLowerGround : appGambitCondition_ObjectFloat
{
	//! 足元の床からの高さ（床に立っていれば 0）
	private float GetGroundHeight()
	{
		appObject owner = m_ObjectElement.GetOwner();
		if (owner == null || owner.IsFloorHitResult()) { return 0f; }
		sysHitObject.Result floor = owner.GetFloorHitResult();
		if (object.ReferenceEquals(floor, null) || !floor.isHit) { return m_ObjectElement.GetBaseObjectLayerPos().y; }
		return m_ObjectElement.GetPos().y - floor.intersection.y;
	}

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			return m_ObjectElement != null && GetGroundHeight() < m_fValue;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xの高さが地面からN未満";
	}
	//-----------------------------------------------------------
}
