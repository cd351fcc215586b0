//----------------------------------------------------------------
/*!
	@brief	姿勢・状態を変更するアクション
*/
public class appBossAction_Status : appBossAction
{
	public appBossAction_Status( appCharaBoss owner )
	: base( "status", appBossAction.Type.STATUS, owner )
	{
	
	}

	/// <summary>
	/// Lets subclasses reuse the flag handling under their own name and action type.
	/// </summary>
	public appBossAction_Status( string name, appBossAction.Type actType, appCharaBoss owner )
	: base( name, actType, owner )
	{
	
	}

	/// <summary>
	/// Sets or clears one of four state options on the owner, then requests neutral, even when
	/// there is no status parameter.
	/// </summary>
	public override void OnBegin()
	{
		base.OnBegin();
		
		appBossActionWorkInfo workInfo = this.GetWork() as appBossActionWorkInfo;
		if( workInfo != null ) {
			appBossActionWorkInfoParam.StatusParam param = workInfo.actParam as appBossActionWorkInfoParam.StatusParam;
			if( param != null ) {
				int[] flagOptionList = new int[]{
					appObjectElement.OPTION_STATE_1,
					appObjectElement.OPTION_STATE_2,
					appObjectElement.OPTION_STATE_3,
					appObjectElement.OPTION_STATE_4,
				};
				
				// flagId is 1-based: 1 selects OPTION_STATE_1 and 4 selects OPTION_STATE_4; any
				// other value throws IndexOutOfRangeException.
				int option = flagOptionList[ param.statusParam.flagId - 1 ];
			
				if( param.statusParam.flagOnOff ) {
					this.m_Owner.element.SetOption( option );
				}
				else {
					this.m_Owner.element.ResetOption( option );
				}

			}
		}
		
		// No Update override exists, so the entry-time flag change is all this action does before
		// the request.
		this.boss.RequestActionNeutral();
	}
};					

/*==============================================================================
	EOF
==============================================================================*/
