/// <summary>
/// Jump attack for a character driven by received events, built on the multiplayer attack action
/// with jump attacks enabled. Each Update first tries to force a fall once the floor is hit. It
/// then runs the base attack, turns gravity off once upward speed reaches zero, and pushes the body
/// forward in its facing during a forward jump. Attacks use the jump attack id and damage type and
/// play one motion with the combo cleared. OnEnd turns gravity back on and resets it.
/// </summary>
public class appCharaAction_MultiJumpAttack : appCharaAction_MultiAttack
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/

	public appCharaAction_MultiJumpAttack( appChara owner ) : base( "jmpAttack", appCharaAction.Type.JUMP_ATTACK, owner )
	{
		m_EnableJumpAtk = true;
	}

	public appCharaAction_MultiJumpAttack( string name, appCharaAction.Type actType, appChara owner ) : base( name, actType, owner )
	{
		m_EnableJumpAtk = true;
	}
	
	/*================================================================================
		Interface methods
	==================================================================================*/
	
	public override void Update()
	{
		// The attack stops here for this frame only when the floor is hit and the forced change to
		// fall succeeds.
		if( m_Owner.IsFloorHitResult() && m_Owner.RequestActionForce( appCharaAction.Type.FALL ) ){
			return;
		}
		base.Update();
		
		// 追加場所
		if( m_Owner.GetUpperSpeed() <= 0.0f ){
			m_Owner.SetIgnoreGrv( true );
		}
		if( m_Owner.IsForwardJump() ){
			m_Owner.SetMoveDirc( m_Owner.GetDispDirc() );
			m_Owner.SetFowardSpeed( m_Owner.GetForwardJumpPow() );
		}
	}

	protected override appObject.DamageType GetDamageType()
	{
		return appObject.DamageType.JUMP;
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
		return true;
	}

	public override void OnBegin()
	{
		base.OnBegin();
	}

	public override void OnEnd()
	{
		base.OnEnd();
		m_Owner.SetIgnoreGrv( false );
		m_Owner.ResetGravity();
	}
	
	public override void OnAction( object obj )
	{
		base.OnAction( obj );
	}
}
