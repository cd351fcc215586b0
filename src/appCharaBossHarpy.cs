/*
 * Registers the harpy's actions: the falling attack that fires after landing, charge and moving
 * attacks, anger, spline air movement, status, the harpy death action and airborne condition
 * damage.
 */
using System;
using UnityEngine;

[AddComponentMenu ("Scripts/Objects/Chara/Boss/appCharaBossHarpy")]
public class appCharaBossHarpy : appCharaBossActGrp
{
	#region アクションを設定する
	protected override void SetupAction()
	{
		base.SetupAction();
		if ( m_Action != null ) {
			m_Action.Add( (int)appBossAction.Type.ATTACK01, new appBossAction_Attack_Harpy( this ) );
			m_Action.Add( (int)appBossAction.Type.CHARGE_ATTACK01, new appBossAction_ChargeAttack( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_ATTACK01, new appBossAction_MoveAttack( this ) );
			m_Action.Add( (int)appBossAction.Type.ANGER, new appBossAction_Anger( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR_SPLINE, new appBossAction_MoveAirSpline( this ) );
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status( this ) );
			m_Action.Add( (int)appBossAction.Type.DEAD, new appBossAction_Dead_Harpy ( this ) );
			m_Action.Add( (int)appBossAction.Type.CONDITION_DAMAGE, new appBossAction_ConditionDamageForAir( this ) );
		}

		// After registration, the ignore-gravity option is reset and falling is turned off. The
		// harpy attack turns falling on again during its opening.
		element.ResetOption( appObjectElement.OPTION_IGNOREGRV );
		SetFall( false );
	}
	#endregion


	//ハーピィ専用の壁無し
	protected override void CreateBossWall()
	{
	}

}
