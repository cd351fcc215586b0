/*
 * Minotaur boss. It registers run, backstep, jump, recover, anger and status actions. It also
 * registers a generic attack under each of three ids from its own Type enum, the jump attack, the
 * tackle as a moving attack and the special as a charge attack. The animation event overrides only
 * forward to the base, and no boss wall is created.
 */
using System;
using UnityEngine;

[AddComponentMenu ("Scripts/Objects/Chara/Boss/appCharaBossMinotaur")]
public class appCharaBossMinotaur : appCharaBossActGrp
{
	/// <summary>
	/// These values are cast to int and share one action table with the appBossAction.Type keys.
	/// Each value registered below is a key in that table.
	/// </summary>
	public enum Type
	{
		SWINGUP				= 3,
		SWINGDOWN			= 4,
		THRUST				= 5,
		JUMP_ATK			= 39,
		SPECIAL				= 44,
		TACKLE				= 23,
		RECOVER				= 57,
	}

	#region アクションを設定する
	protected override void SetupAction()
	{
		base.SetupAction();
		if ( m_Action != null ) {
			m_Action.Add( (int)appBossAction.Type.RUN, new appBossAction_Run( this ) );
			m_Action.Add( (int)appBossAction.Type.BACKSTEP, new appBossAction_BackStep ( this ) );
			m_Action.Add( (int)appBossAction.Type.JUMP, new appBossAction_Jump ( this ) );
			// The three attack ids share the same action class, each as its own instance.
			m_Action.Add( (int)appCharaBossMinotaur.Type.SWINGUP, new appBossAction_Attack ( this ) );
			m_Action.Add( (int)appCharaBossMinotaur.Type.SWINGDOWN, new appBossAction_Attack ( this ) );
			m_Action.Add( (int)appCharaBossMinotaur.Type.THRUST, new appBossAction_Attack ( this ) );
			m_Action.Add( (int)appCharaBossMinotaur.Type.JUMP_ATK, new appBossAction_JumpAttack ( this ) );
			m_Action.Add( (int)appCharaBossMinotaur.Type.TACKLE, new appBossAction_MoveAttack ( this ) );
			m_Action.Add( (int)appCharaBossMinotaur.Type.RECOVER, new appBossAction_Recover ( this ) );
			m_Action.Add( (int)appCharaBossMinotaur.Type.SPECIAL, new appBossAction_ChargeAttack ( this ) );
			m_Action.Add( (int)appBossAction.Type.ANGER, new appBossAction_Anger ( this ) );
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status ( this ) );
		}
	}
	#endregion


	public override void OnAnimationEvent_Attack( sysAnimationEvent.Action action )
	{
		base.OnAnimationEvent_Attack( action );
	}

	public override void OnAnimationEvent_Effect( sysAnimationEvent.Action action )
	{
		base.OnAnimationEvent_Effect( action );
	}

	public override void OnAnimationEvent_Se( sysAnimationEvent.Action action )
	{
		base.OnAnimationEvent_Se( action );
	}

	//壁無し
	protected override void CreateBossWall()
	{
	}
}
