//! Xの高さが地面からN以上
public class appGambitCondition_ObjectPosHigherGround : appGambitCondition_ObjectFloat
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The null check must come first, because GetGroundHeight reads m_ObjectElement
			// without checking it. A height of 0 passes a threshold of 0.
			return m_ObjectElement != null && GetGroundHeight() >= m_fValue;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xの高さが地面からN以上";
	}
	//-----------------------------------------------------------
}
