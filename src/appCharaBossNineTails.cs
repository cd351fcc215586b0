/*
 * Builds the nine-tails boss action table on top of the group base. It reuses the Harpy attack and
 * the shared charge, move, jump, movement, mode and status actions. It plugs in its own death and
 * condition-damage actions, which handle falling off walls and ceilings. It creates no boss wall.
 */
using UnityEngine;
using System;

[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaBossNineTails")]
public class appCharaBossNineTails : appCharaBossActGrp
{
	protected override void SetupAction()
	{
		base.SetupAction();

		// Registration is skipped when the base leaves the action table null.
		if( m_Action != null ) {
			// 攻撃
			m_Action.Add( (int)appCharaAction.Type.ATTACK, new appBossAction_Attack_Harpy( this ) );
			m_Action.Add( appBossAction.Type.CHARGE_ATTACK01, new appBossAction_ChargeAttack( this ) );
			m_Action.Add( appBossAction.Type.MOVE_ATTACK01, new appBossAction_MoveAttack( this ) );

			m_Action.Add( appBossAction.Type.JUMP, new appBossAction_Jump(this) );
			m_Action.Add( appBossAction.Type.JUMP_ATTACK01, new appBossAction_JumpAttack(this) );
			// Each of the five jump attack types gets its own JumpAttack instance, so none of them
			// share an action object.
			m_Action.Add( appBossAction.Type.JUMP_ATTACK02, new appBossAction_JumpAttack(this) );
			m_Action.Add( appBossAction.Type.JUMP_ATTACK03, new appBossAction_JumpAttack(this) );
			m_Action.Add( appBossAction.Type.JUMP_ATTACK04, new appBossAction_JumpAttack(this) );
			m_Action.Add( appBossAction.Type.JUMP_ATTACK05, new appBossAction_JumpAttack(this) );
			
			m_Action.Add( (int)appCharaAction.Type.ANGER, new appBossAction_Anger( this ) );
			m_Action.Add( (int)appCharaAction.Type.RUN, new appBossAction_Run( this ) );
			m_Action.Add( (int)appCharaAction.Type.BACKSTEP, new appBossAction_BackStep( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR_SPLINE, new appBossAction_MoveAirSpline( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR_TO_TARGET, new appBossAction_MoveAirToTarget( this ) );
			m_Action.Add( (int)appBossAction.Type.CHANGE_MODE, new appBossAction_ChangeMode(this) );
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status( this ) );
			// Death uses the nine-tails action, which makes the boss fall and land before its
			// death or escape animation.
			m_Action.Add( (int)appCharaAction.Type.DEAD, new appBossAction_DeadForNineTails( this ) );
			m_Action.Add( (int)appCharaAction.Type.CONDITION_DAMAGE, new appBossAction_ConditionDamageForNineTails(this) );
		}
	}
	/// <summary>
	/// Left empty, so this boss creates no wall.
	/// </summary>
	protected override void CreateBossWall ()
	{
		// 結界ではない
	}

}
