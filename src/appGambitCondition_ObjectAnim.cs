//! XのアニメーションがNなら
public class appGambitCondition_ObjectAnim : appGambitCondition_ObjectString
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// False when there is no target element or no animation name to compare. Otherwise it
			// is true only while the owner's current animation equals m_sValue.
			if (m_ObjectElement == null || string.IsNullOrEmpty(m_sValue)) { return false; }
			appObject owner = m_ObjectElement.GetOwner();
			return owner != null && owner.GetAnim() == m_sValue;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "XのアニメーションがNなら";
	}
	//-----------------------------------------------------------
}
