//! Xが地上モード / Xが飛行モード
public class appGambitCondition_ObjectMoveMode : appGambitCondition_Object
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			if (m_ObjectElement == null) { return false; }
			// OBJECT_AIR checks isAirMode, and every other type checks isGroundMode, so the two
			// flags are read on their own, not as opposites.
			return (m_Type == Type.OBJECT_AIR) ? m_ObjectElement.isAirMode : m_ObjectElement.isGroundMode;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return (m_Type == Type.OBJECT_AIR) ? "Xが飛行モード" : "Xが地上モード";
	}
	//-----------------------------------------------------------
}
