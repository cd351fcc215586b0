//! Xの攻撃範囲に敵がいる
public class appGambitCondition_ObjectAttackRangeIn : appGambitCondition_Object
{
	//! 対象の視界（view）の範囲に反対側のキャラがいるか
	private bool IsEnemyInRange()
	{
		if (m_ObjectElement == null || m_ObjectElement.GetObjectLayer() == null) { return false; }
		appObject owner = m_ObjectElement.GetOwner();
		float range = owner != null ? owner.GetView() : m_ObjectElement.GetView();
		return appObjectUtil.IsObjectRangeX(m_ObjectElement.GetObjectLayer().GetCharaList(m_ObjectElement.GetReverseSide()), m_ObjectElement.GetPos(), range, (appObject p) => p.IsAlive());
	}

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			return IsEnemyInRange();
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xの攻撃範囲に敵がいる";
	}
	//-----------------------------------------------------------
}
