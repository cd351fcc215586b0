//! ニュートラルでないなら
public class appGambitCondition_ObjectNotNeutral : appGambitCondition_Object
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// Not a plain negation: without a target element this is false regardless of
			// isNeutral().
			return m_ObjectElement != null && !isNeutral();
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "ニュートラルでないなら";
	}
	//-----------------------------------------------------------
}
