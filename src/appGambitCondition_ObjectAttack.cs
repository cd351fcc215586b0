//! Xが攻撃
public class appGambitCondition_ObjectAttack : appGambitCondition_Object
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// True during the frame after the target reported an attack.
			return m_ObjectElement != null && m_ObjectElement.IsGambitEvent(Type.OBJECT_ATTACK);
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "Xが攻撃";
	}
	//-----------------------------------------------------------
}
