//! Xの高さがN以上(絶対座標; relative to the object layer)
public class appGambitCondition_ObjectPosHigherAbs : appGambitCondition_ObjectFloat
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// Uses only the target's y in object-layer coordinates and ignores this element;
			// equality passes, e.g. y 2 with threshold 2.
			return m_ObjectElement != null && m_ObjectElement.GetBaseObjectLayerPos().y >= m_fValue;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xの高さがN以上(絶対座標)";
	}
	//-----------------------------------------------------------
}
