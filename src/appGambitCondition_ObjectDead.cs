//! Xが死亡
public class appGambitCondition_ObjectDead : appGambitCondition_Object
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// True only with a target element whose isDead flag is set, so a missing target is
			// never treated as dead.
			return m_ObjectElement != null && m_ObjectElement.isDead;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xが死亡";
	}
	//-----------------------------------------------------------
}
