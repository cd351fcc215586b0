//! Xがダメージ
public class appGambitCondition_ObjectDamage : appGambitCondition_Object
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// No target element means false.
			if (m_ObjectElement == null) { return false; }
			// A recorded OBJECT_DAMAGE gambit event is enough on its own. Otherwise the owner is
			// asked whether it is sending damage, and a missing owner counts as false.
			if (m_ObjectElement.IsGambitEvent(Type.OBJECT_DAMAGE)) { return true; }
			appObject owner = m_ObjectElement.GetOwner();
			return owner != null && owner.IsSendDamage();
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xがダメージ";
	}
	//-----------------------------------------------------------
}
