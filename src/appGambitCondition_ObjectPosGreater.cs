//! Xとの距離N以上 (x distance from this element)
public class appGambitCondition_ObjectPosGreater : appGambitCondition_ObjectFloat
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// Compares horizontal separation only. X at x=5 and this element at x=2 give 3, which
			// passes a threshold of 3. Both elements must exist.
			return m_ObjectElement != null && m_Element != null && UnityEngine.Mathf.Abs(m_ObjectElement.GetPos().x - m_Element.GetPos().x) >= m_fValue;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xとの距離N以上";
	}
	//-----------------------------------------------------------
}
