//! XのアクションNが始まったら
public class appGambitCondition_ObjectActionBegin : appGambitCondition_ObjectInt
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The target's owner must be a boss action-group object with an active interrupt
			// action group. The condition then compares that group's actId with m_iValue.
			bool flg = false;
	
			appObjectElement element = m_ObjectElement;
			if(element != null)
			{
				appCharaBossActGrp act = element.GetOwner() as appCharaBossActGrp;
				if( act )
				{
				sysActionGroupController.ActionGroupParam aParam = GetInterruptActGrp( act );
				if(aParam!=null) if(aParam.isActive == true)
				{
					sysActionGroup actGroup = aParam.currentActGrp;
						if(actGroup != null)
					{
							// The check is made on every call, so it stays true for as long as the
							// matching group is current, not just on the call where it started.
							// For example, with actId 4 and N of 4 the result is true.
							flg = actGroup.actId == m_iValue;
						}
					}
				}
			}
			return flg;
		}
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		// A value of 0 or less leaves the number out of the label, but enabled still compares
		// actId against that value.
		if( this.m_ObjectElement == this.GetElement() )
		{
			if( m_iValue > 0 )
			{
				return "自身のアクション" + m_iValue + "が始まったら";
			}
			else
			{
				return "自身のアクションが始まったら";
			}
		}
		else if( this.m_ObjectElement != null )
		{
			if( m_iValue > 0 )
			{
				return this.m_ObjectElement.GetName() + "のアクション" + m_iValue + "が始まったら";
			}
			else
			{
				return this.m_ObjectElement.GetName() + "のアクションが始まったら";
			}

		}
		
		return "XのアクションNが始まったら";
	}
	//-----------------------------------------------------------
}
