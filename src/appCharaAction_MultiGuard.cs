/*
 * Guard action for a character driven by received events. OnBegin plays the defence animation, and
 * each Update, unless the owner's action is paused, steps an optional knockback and then follows
 * received movement through MultiPlayer_UpdateMove with no animation name. OnEnd drops the
 * knockback, so a new guard starts without one.
 */
using UnityEngine;

public class appCharaAction_MultiGuard : appCharaAction
{
	/*================================================================================
		list
	==================================================================================*/
	

	private appCharaAction_Nockback.Execute m_Nockback;

	/*================================================================================
		Constructor/Destructor
	==================================================================================*/
	
	public appCharaAction_MultiGuard( appChara owner ) : base( "guard", appCharaAction.Type.GUARD, owner )
	{
		return;
	}
	
	/*================================================================================
		Interface methods
	==================================================================================*/

	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize(controller) ){
			return false;
		}

		return true;
	}

	public override void Release()
	{
		base.Release();
	}
	
	public override void Update()
	{
		base.Update();

		if( m_Owner.IsActionPause() ){
			return;
		}

		if( m_Nockback != null ){
			// Update returning false means the knockback is finished, so it is dropped and not
			// stepped again.
			if( !m_Nockback.Update() ){
				m_Nockback = null;
			}
		}

		MultiPlayer_UpdateMove( null );
	}

	public void Nockback( appCharaAction_Nockback.Execute.Mode mode )
	{
		// An ally with the guard knockback ability is left in place, and any knockback already
		// running carries on untouched.
		if( m_Owner.isAlly && m_Owner.ability.HasType( appAbility.Type.ACTION_GUARD_NOKCBACK ) ){
			// 仲間がノックバック抑制アビリティ持ってたらそのままにしとく
			return;
		}

		// A new instance replaces any running knockback, so a second hit restarts it in the given
		// mode.
		m_Nockback = new appCharaAction_Nockback.Execute();
		m_Nockback.SetOwner( m_Owner );
		m_Nockback.SetMode( mode );
		m_Nockback.Begin();
	}
	
	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeTo( actionType ) ){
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

	public override void OnBegin()
	{
		base.OnBegin();
		m_Owner.PlayAnim( appCharaAnim.DEFENCE, 1.0f );
	}

	public override void OnEnd()
	{
		base.OnEnd();
		m_Nockback = null;
	}
}
