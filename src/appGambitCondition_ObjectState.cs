//! XのステータスNがON / OFF (N is 1 to 4, OPTION_STATE_1..4)
public class appGambitCondition_ObjectState : appGambitCondition_ObjectInt
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			if (m_ObjectElement == null) { return false; }
			// Clamping maps any stored value onto the four flags: 0 or less selects
			// OPTION_STATE_1, 2 selects OPTION_STATE_2 and 7 selects OPTION_STATE_4.
			int index = UnityEngine.Mathf.Clamp(m_iValue, 1, 4) - 1;
			int[] states = { appObjectElement.OPTION_STATE_1, appObjectElement.OPTION_STATE_2, appObjectElement.OPTION_STATE_3, appObjectElement.OPTION_STATE_4 };
			bool on = m_ObjectElement.IsOption(states[index]);
			// OBJECT_STATE_OFF inverts the flag, and every other type reports it as is. A missing
			// target is false for both.
			return (m_Type == Type.OBJECT_STATE_OFF) ? !on : on;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return (m_Type == Type.OBJECT_STATE_OFF) ? ("XのステータスNがOFF") : ("XのステータスNがON");
	}
	//-----------------------------------------------------------
}
