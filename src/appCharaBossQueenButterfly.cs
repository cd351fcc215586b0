/*
 * Sets up the queen butterfly as an airborne boss. Update skips all work until the boss is
 * initialised and while it is paused. SetupAction registers an appearance effect action and air
 * movement, attack and status actions, with the butterfly-specific death. It then clears the
 * ignore-gravity option and turns fall mode off. No boss wall is created.
 */
using System;
using UnityEngine;

/**
 * 女王蝶ボス.
 */
[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaBossQueenButterfly")]
public class appCharaBossQueenButterfly : appCharaBossActGrp
{
	protected override void Update ()
	{
		// Returning early keeps the base update, and with it the action updates, from running
		// before initialisation or during a pause.
		if( !m_IsInitialized || m_IsPaused ) {
			return;
		}
		
		base.Update();
	}

	protected override void SetupAction()
	{
		base.SetupAction();
		
		if( m_Action != null ) {
			// The start effect action is added without a type key, unlike the other entries, and
			// gets an effect name and a 1f value.
			m_Action.Add( new appBossAction_StartInEffect ( this, "Eff_qb_appear_butterfly", 1f ) );
			// 攻撃
			m_Action.Add( (int)appCharaAction.Type.ATTACK, new appBossAction_Attack_Harpy( this ) );
			m_Action.Add( appBossAction.Type.CHARGE_ATTACK01,  new appBossAction_ChargeAttack( this ) );
			m_Action.Add( appBossAction.Type.MOVE_ATTACK01,  new appBossAction_MoveAttack( this ) );
			m_Action.Add( (int)appCharaAction.Type.ANGER, new appBossAction_Anger( this ) );
			m_Action.Add( (int)appCharaAction.Type.MOVE_AIR, new appBossAction_MoveAir( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR_SPLINE, new appBossAction_MoveAirSpline( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR_TO_TARGET, new appBossAction_MoveAirToTarget( this ) );
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status( this ) );
			// The butterfly death action pins this boss in place and hides it after an escape.
			m_Action.Add( (int)appCharaAction.Type.DEAD, new appBossAction_DeadForQueenButterfly( this ) );
			m_Action.Add( (int)appCharaAction.Type.CONDITION_DAMAGE, new appBossAction_ConditionDamageForAir( this ) );
			m_Action.Add( (int)appCharaAction.Type.RUN, new appBossAction_Run( this ) );
			m_Action.Add( (int)appCharaAction.Type.BACKSTEP, new appBossAction_BackStep( this ) );
			m_Action.Add( (int)appBossAction.Type.CHANGE_MODE, new appBossAction_ChangeMode(this) );
		}

		// 重力
		element.ResetOption( appObjectElement.OPTION_IGNOREGRV );
		// 宙に浮く
		SetFall(false);
	}
	/// <summary>
	/// Left empty, so this boss creates no wall.
	/// </summary>
	protected override void CreateBossWall ()
	{
		// 結界ではない
	}
}
