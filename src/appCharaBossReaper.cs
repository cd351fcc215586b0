/*
 * Sets up the reaper boss: an air-moving action set and a static flag, so it does not drop. While
 * the dizzy condition holds, Update reopens the boss to damage before the base update. It
 * re-enables damage hits, sets weak point 0 and recomputes each damage hitbox at the current
 * position and scale. The berserk override restarts the action group when the boss is idle.
 */
using System;
using UnityEngine;

/**
 * リーパーボスキャラクター.
 */
[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaBossReaper")]
public class appCharaBossReaper : appCharaBossActGrp
{
	protected override void Update ()
	{
		// Nothing, not even the dizzy handling, runs before initialisation or while paused.
		if( !m_IsInitialized || m_IsPaused  ) {
			return;
		}

		// リーパー専用処理.
		if( m_Condition.HasType( appCondition.Type.DIZZY ) ) {
			element.ResetOption( appObjectElement.OPTION_DAMAGEHIT_DISABLE );
			ChangeWeakPoint( 0 );
			Vector3 pos = GetPos();
			Vector3 scl = GetDrawScl();
			// Each hitbox is recalculated here, so the reopened hit area matches this frame's
			// position and scale before base.Update runs.
			foreach( sysHitObject o in damageHit.hits ) {
				o.Calc( pos, scl, true );
			}
		}

		base.Update();
	}

	protected override void SetupAction()
	{
		base.SetupAction();
		
		if( m_Action != null ) {
			m_Action.Add( (int)appCharaAction.Type.ATTACK, new appBossAction_Attack( this ) );
			m_Action.Add( appBossAction.Type.CHARGE_ATTACK01, new appBossAction_ChargeAttack( this ) );

			m_Action.Add( (int)appCharaAction.Type.ANGER, new appBossAction_Anger( this ) );
			m_Action.Add( (int)appCharaAction.Type.MOVE_AIR, new appBossAction_MoveAir( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR_SPLINE, new appBossAction_MoveAirSpline( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR_TO_TARGET, new appBossAction_MoveAirToTarget( this ) );
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status( this ) );
			m_Action.Add( (int)appCharaAction.Type.DEAD, new appNecroBossAction_Dead( this ) );
			m_Action.Add( (int)appCharaAction.Type.RUN, new appBossAction_Run( this ) );
			m_Action.Add( (int)appCharaAction.Type.BACKSTEP, new appBossAction_BackStep( this ) );
			m_Action.Add( (int)appBossAction.Type.CHANGE_MODE, new appBossAction_ChangeMode(this) );
		}

		// 落下停止
		m_FlagStatic = true;
	}

	//狂乱状態にシンクロ.
	protected override void UpdateAiBerserk()
	{
		// threeBattleBeginの時、初めてここに来る際は行動タイプ指定が陽に指定されていないので
		// 再開後に何のアクションもせず怠けてしまう対策
		if( GetActionType() == (int)appCharaAction.Type.NUT && m_Condition.GetParam( appCondition.Type.PUNISHMENT ) == null )
		{
			// Applies only while the boss is idle (NUT) without a punishment condition. The action
			// group is reset and a berserk sync is forced, so the boss picks up an action again.
			// Base UpdateAiBerserk is not called.
			ResetActionGroup();
			m_ActionGroupControl.RequestForceSyncBerserk();
		}

	}
}
