/*
 * Holds the shared action set for the normal bosses; the bow, fist, lance, magic and sword bosses
 * derive from it unchanged. It adds run, backstep and jump actions, normal, jump and charge
 * attacks, anger, and status to the group base table.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/Objects/Chara/Boss/NormalBoss/appCharaBossNormalBase")]
public class appCharaBossNormalBase : appCharaBossActGrp
{
	// 行動タイプ.
	public enum Type
	{
		/// <summary>
		/// Reuses the generic attack type value, so the regular attack slot maps to
		/// appBossAction_Attack.
		/// </summary>
		NORMAL_ATTACK 	= (int)appCharaAction.Type.ATTACK,	// 攻撃.
		JUMP_ATK	 	= 39,	// 空中攻撃.
	}

	protected override void SetupAction()
	{
		base.SetupAction();

		// Nothing is registered when the base leaves the action table null.
		if( m_Action != null ) {
			m_Action.Add( appBossAction.Type.RUN, new appBossAction_Run( this ) );
			m_Action.Add( appBossAction.Type.BACKSTEP, new appBossAction_BackStep( this ) );
			m_Action.Add( appBossAction.Type.JUMP, new appBossAction_Jump( this ) );

			m_Action.Add( Type.NORMAL_ATTACK, new appBossAction_Attack( this ) );
			m_Action.Add( Type.JUMP_ATK, new appBossAction_JumpAttack( this ) );
			m_Action.Add( appBossAction.Type.CHARGE_ATTACK01, new appBossAction_ChargeAttack( this ) );

			m_Action.Add( appBossAction.Type.ANGER, new appBossAction_Anger( this ) );
			
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status( this ) );
		}
	}
}
