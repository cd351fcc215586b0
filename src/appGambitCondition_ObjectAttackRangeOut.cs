//! Xの攻撃範囲に敵がいない
public class appGambitCondition_ObjectAttackRangeOut : appGambitCondition_Object
{
	//! 対象の攻撃判定に反対側のキャラが当たっているか
	private bool IsEnemyInRange()
	{
		// A missing element or owner yields null, so the check below reads as no enemy in range.
		appObject owner = m_ObjectElement != null ? m_ObjectElement.GetOwner() : null;
		return owner != null && owner.IsAttackTarget();
	}

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// A target element is required: without one the condition is false, even though
			// IsEnemyInRange would also report no enemy.
			return m_ObjectElement != null && !IsEnemyInRange();
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xの攻撃範囲に敵がいない";
	}
	//-----------------------------------------------------------
}
