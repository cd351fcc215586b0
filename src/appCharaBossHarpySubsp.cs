/*
 * Registers the same actions as the harpy boss and likewise creates no boss wall. The harpy death
 * action checks for this class separately so that it can set this class's static flag.
 */
using System;
using UnityEngine;

[AddComponentMenu ("Scripts/Objects/Chara/Boss/appCharaBossHarpySubsp")]
public class appCharaBossHarpySubsp : appCharaBossActGrp
{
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

		// The ignore-gravity option is reset and falling is disabled, matching the harpy boss.
		element.ResetOption( appObjectElement.OPTION_IGNOREGRV );
		SetFall( false );
	}

	//ハーピィ専用の壁無し
	protected override void CreateBossWall()
	{
	}
}
