//! 右端からの距離
public class appGambitCondition_EdgeRightDistance : appGambitCondition_ObjectFloat
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// This uses the own element and an inclusive bound. For example, a distance of 8 with
			// m_fValue of 8 gives true.
			return GetEdgeRightDinstance() >= m_fValue;
		}
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "右端と距離の差が " + m_fValue + "m 以上";
	}
	//-----------------------------------------------------------
}
