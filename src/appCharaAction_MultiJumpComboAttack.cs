/*
 * Jump combo attack for a character driven by received events, built on the multiplayer attack
 * action with jump attacks and m_FlagSame set. Gravity is ignored from OnBegin to OnEnd, so the
 * body stays aloft while the attack runs. The attack uses the jump attack id and the combo damage
 * type. A missing motion makes PlayAttackAnm log an error and return false.
 */
using UnityEngine;

public class appCharaAction_MultiJumpComboAttack : appCharaAction_MultiAttack
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/

	public appCharaAction_MultiJumpComboAttack( appChara owner ) : base( "jmpComboAttack", appCharaAction.Type.JUMP_COMBO_ATTACK, owner )
	{
		m_FlagSame = true;
		m_EnableJumpAtk = true;
		return;
	}

	public appCharaAction_MultiJumpComboAttack( string name, appCharaAction.Type actType, appChara owner ) : base( name, actType, owner )
	{
		m_FlagSame = true;
		m_EnableJumpAtk = true;
		return;
	}
	
	/*================================================================================
		Interface methods
	==================================================================================*/
	
	public override void Update()
	{
		base.Update();
	}

	protected override appObject.DamageType GetDamageType()
	{
		return appObject.DamageType.JUMPCOMBO;
	}
	
	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeTo( actionType ) ){
			return false;
		}
		
		// A change to fall is refused while the current animation is still running, unless that
		// animation is NUT.
		if( actionType == appCharaAction.Type.FALL && m_Owner.GetAnim() != appCharaAnim.NUT && !m_Owner.IsAnimEnd() ){
			return false;
		}
		return true;
	}
	
	public override bool IsActionChangeFrom( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeFrom( actionType ) ){
			return false;
		}
		return true;
	}
	
	protected override string GetBaseAttackId()
	{
		return appObject.ATTACKID_JUMP;
	}

	protected override bool PlayAttackAnm( appObject.AttackParam attackParam, bool combo )
	{
		string anm = attackParam.param.anmName;
		if( !m_Owner.HasAnim( anm ) ){
			appDebugMenu.LogError( "攻撃モーションが存在しません > " + m_Owner.GetId() + ": anm=" + anm );
			return false;
		}
		
		m_Mode = Mode.ONEOF;
		m_Owner.ClearAttackCombo();
		m_Owner.PlayAnim( anm, attackParam.param.speed );
		
		// Called after PlayAnim, so the rate of 0.5 is set on the motion that has just started.
		m_Owner.SetAnimSpeedRate( 0.5f );
		
		return true;
	}

	public override void OnBegin()
	{
		base.OnBegin();
		// Gravity stays off until OnEnd turns it back on.
		m_Owner.SetIgnoreGrv( true );
	}

	public override void OnEnd()
	{
		base.OnEnd();
		m_Owner.SetIgnoreGrv( false );
	}
	
	public override void OnAction( object obj )
	{
		base.OnAction( obj );
	}
}
