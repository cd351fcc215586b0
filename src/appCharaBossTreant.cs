/*
 * Gives the treant boss a minimal action table on top of the group base: normal and charge
 * attacks, anger, and status. It adds no movement actions of its own.
 */
using System;
using UnityEngine;

/**
 * 大木挿入ボスキャラクター.
 */
[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaBossTreant")]
public class appCharaBossTreant : appCharaBossActGrp
{
	protected override void SetupAction()
	{
		base.SetupAction();
		
		if( m_Action != null ) {
			m_Action.Add( (int)appCharaAction.Type.ATTACK, new appBossAction_Attack( this ) );
			m_Action.Add( appBossAction.Type.CHARGE_ATTACK01, new appBossAction_ChargeAttack( this ) );
			
			m_Action.Add( (int)appCharaAction.Type.ANGER, new appBossAction_Anger( this ) );
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status( this ) );
		}
	}
}
