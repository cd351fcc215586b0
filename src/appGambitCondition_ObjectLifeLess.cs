//! XのライフN未満 (percent of the maximum)
public class appGambitCondition_ObjectLifeLess : appGambitCondition_ObjectFloat
{
	/// <summary>
	/// Same percentage as the at-least check, e.g. 30 of 120 gives 25. A non-positive maximum
	/// yields 0.
	/// </summary>
	private float GetLifeRate()
	{
		float max = m_ObjectElement.GetLifeMax();
		return max > 0f ? m_ObjectElement.GetLife() / max * 100f : 0f;
	}

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// A target with a zero maximum reads as 0 percent and passes any positive threshold.
			return m_ObjectElement != null && GetLifeRate() < m_fValue;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "XのライフN未満";
	}
	//-----------------------------------------------------------
}
