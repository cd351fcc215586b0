//! Xが出現(継続) / Xが出現(一度のみ)
public class appGambitCondition_ObjectAppear : appGambitCondition_Object
{
	/// <summary>
	/// Latches after the first sighting in OBJECT_APPEAR_ONEOF mode; the continuous mode never
	/// reads it.
	/// </summary>
	private bool m_Done = false;

	//! リセット
	public override void Reset()
	{
		base.Reset();
		m_Done = false;
	}

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The target counts as appeared only when it exists, has an owner, is alive, is
			// displayed and lacks the hide option.
			bool appear = m_ObjectElement != null && m_ObjectElement.hasOwner && m_ObjectElement.isAlive && m_ObjectElement.IsDisp() && !m_ObjectElement.IsOption(appObjectElement.OPTION_HIDE);
			if (m_Type == Type.OBJECT_APPEAR_ONEOF)
			{
				// Fires only on the first check that sees the target; Reset arms it again.
				if (m_Done) { return false; }
				if (appear) { m_Done = true; }
			}
			// In continuous mode this stays true on every check while the target appears.
			return appear;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return (m_Type == Type.OBJECT_APPEAR_ONEOF) ? "Xが出現(一度のみ)" : "Xが出現(継続)";
	}
	//-----------------------------------------------------------
}
