/*
 * Necromancer boss. It registers attack, charge attack, undead calling, summoning, anger, air
 * movement, status and the necromancer death action, and it marks itself static. It also keeps a
 * short post-revive flag that Update clears one second after it is set.
 */
using System;
using UnityEngine;

[AddComponentMenu ("Scripts/Objects/Chara/Boss/appCharaBossNecromancer")]
public class appCharaBossNecromancer : appCharaBossActGrp
{
	public enum Type
	{
		CALL_UNDEAD			= 49,
		SUMMON				= 50,
	}

	#region アクションを設定する
	protected override void SetupAction()
	{
		base.SetupAction();
		if ( m_Action != null ) {
			m_Action.Add( (int)appBossAction.Type.ATTACK01, new appBossAction_Attack( this ) );
			m_Action.Add( (int)appBossAction.Type.CHARGE_ATTACK01, new appBossAction_ChargeAttack( this ) );
			m_Action.Add( (int)appCharaBossNecromancer.Type.CALL_UNDEAD, new appBossAction_CallUndead( this ) );
			m_Action.Add( (int)appCharaBossNecromancer.Type.SUMMON, new appBossAction_Summon( this ) );
			m_Action.Add( (int)appBossAction.Type.ANGER, new appBossAction_Anger( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR, new appBossAction_MoveAir( this ) );
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status( this ) );
			m_Action.Add( (int)appBossAction.Type.DEAD, new appNecroBossAction_Dead ( this ) );
		}

		m_FlagStatic = true;
	}
	#endregion


	//-----------------------------
	// 復活したか
	//-----------------------------
	const float AFTER_REVIVE_TIME = 1f;

	bool isAfterRevive = false;
	float reviveTimer = 0f;
	
	public bool IsAfterRevive
	{
		get { return isAfterRevive; }
		// Any assignment, even false, restarts the one-second timer.
		set {
			isAfterRevive = value;
			reviveTimer = AFTER_REVIVE_TIME;
		}
	}

	protected override void Update()
	{
		base.Update();

		// Counts down only while the timer is positive. When it reaches zero, the flag clears and
		// the timer stays at or below zero.
		if ( 0f < reviveTimer )
		{
			reviveTimer -= sysTimerManager.DeltaTime;
			if ( reviveTimer <= 0f ) {
				isAfterRevive = false;
			}
		}
	}
}
