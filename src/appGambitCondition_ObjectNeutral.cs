//! ニュートラルなら
public class appGambitCondition_ObjectNeutral : appGambitCondition_Object
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The result comes from the base isNeutral() alone; no target check is made here,
			// unlike the negated condition.
			return isNeutral();
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "ニュートラルなら";
	}
	//-----------------------------------------------------------
}
