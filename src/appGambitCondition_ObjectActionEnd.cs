//! XのアクションＮが終ったら (action group of an appCharaBossActGrp)
public class appGambitCondition_ObjectActionEnd : appGambitCondition_ObjectInt
{
	private bool m_Running = false;

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			appObjectElement element = m_ObjectElement;
			if (element == null) { return false; }
			appCharaBossActGrp act = element.GetOwner() as appCharaBossActGrp;
			if (act == null) { return false; }
			sysActionGroupController.ActionGroupParam aParam = GetInterruptActGrp(act);
			if (aParam == null) { return false; }
			// While the group with the id runs, it is remembered; the condition fires once it is no
			// longer active.
			sysActionGroup actGroup = aParam.currentActGrp;
			if (aParam.isActive && actGroup != null && actGroup.actId == m_iValue)
			{
				m_Running = true;
				return false;
			}
			if (m_Running)
			{
				m_Running = false;
				return true;
			}
			return false;
		}
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "XのアクションＮが終ったら";
	}
	//-----------------------------------------------------------
}
