//! Xとの高さN未満 (signed: X above this element)
public class appGambitCondition_ObjectPosLower : appGambitCondition_ObjectFloat
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// Strict complement of the at-least-height check when both elements exist. X at y=1
			// and this element at y=4 give -3, which passes a threshold of 0.
			return m_ObjectElement != null && m_Element != null && (m_ObjectElement.GetPos().y - m_Element.GetPos().y) < m_fValue;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xとの高さN未満";
	}
	//-----------------------------------------------------------
}
