//! Xが表示中 / Xが非表示中
public class appGambitCondition_ObjectDisp : appGambitCondition_Object
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			bool disp = m_ObjectElement != null && m_ObjectElement.IsDisp() && !m_ObjectElement.IsOption(appObjectElement.OPTION_HIDE);
			// OBJECT_DISPOFF is the negation, so a missing target counts as hidden.
			return (m_Type == Type.OBJECT_DISPOFF) ? !disp : disp;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return (m_Type == Type.OBJECT_DISPOFF) ? "Xが非表示中" : "Xが表示中";
	}
	//-----------------------------------------------------------
}
