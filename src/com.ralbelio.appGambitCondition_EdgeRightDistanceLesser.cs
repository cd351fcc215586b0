//! 右端との距離がN未満なら
public class appGambitCondition_EdgeRightDistanceLesser : appGambitCondition_ObjectFloat
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The test is strict, so for the same N it is the complement of EdgeRightDistance. At
			// a distance of exactly N this condition is false.
			if( GetEdgeRightDinstance() < m_fValue )	return true;

			return false;
		}
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "右端と距離の差が " + m_fValue + "m 未満";
	}
	//-----------------------------------------------------------
}
