/*
 * Idle action for a character. Each frame it turns input into requests for other actions, and it
 * sends an ally that is standing still back toward its group slot. UpdateOperation tries guard,
 * backstep and jump first, then auto-attack or run, then attack, and stops at the first request
 * the owner accepts. Update asks for RUNRESET when the gap to the slot grows too large. OnBegin
 * resets hit stop, combo, jump and gravity state so that each return to idle starts from the same
 * baseline.
 */
using System;
using UnityEngine;

/** 待機アクション */
public class appCharaAction_Nut : appCharaAction {
	//=========================================================================
	// クラス定義.
	//=========================================================================
	//=========================================================================
	// 定数定義.
	//=========================================================================

	//=========================================================================
	// コンストラクタ/デストラクタ.
	//=========================================================================
	public appCharaAction_Nut( appChara owner ) : base( "nut", Type.NUT, owner ) {}

	//=========================================================================
	// 派生メソッド.
	//=========================================================================
	///----------------------------------------------------------
	/// <summary>
	///	初期化<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool Initialize( sysActionController controller ){
		if ( ! base.Initialize( controller ) ){ return false; }
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	破棄<br />
	/// </summary>
	///----------------------------------------------------------
	public override void Release(){
		base.Release();
	}

	///----------------------------------------------------------
	/// <summary>
	///	操作情報の更新<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool UpdateOperation(){
		// Each branch returns only when the owner accepts the request. A refused request falls
		// through to the checks below, so a guard that cannot start can still lead to a run or an
		// attack in the same frame.
		appObject.OperationType operationType = m_Owner.element.GetOperationType();
		
		if ( operationType == appObject.OperationType.GUARD ){
			if ( m_Owner.RequestAction( appCharaAction.Type.GUARD ) ){ return( true ); }
		} else if ( operationType == appObject.OperationType.BACKSTEP ){
			if ( m_Owner.RequestAction( appCharaAction.Type.BACKSTEP ) ){ return( true ); }
		} else if ( operationType == appObject.OperationType.JUMP ){
			if ( m_Owner.RequestAction( appCharaAction.Type.JUMP ) ){ return( true ); }
		}
		
		if ( operationType == appObject.OperationType.STOP
					|| operationType == appObject.OperationType.MOVE_RIGHT
			){
			// Auto-attack is tried before running. A character in auto-attack with STOP or
			// MOVE_RIGHT input therefore attacks instead of moving whenever an attack can start.
			if( m_Owner.IsAutoAttack() && m_Owner.RequestAttackAction() ){ return true; }
			if ( m_Owner.RequestAction( appCharaAction.Type.RUN ) ){ return( true ); }
		}
		
		// Attack input is honoured only on the ground or while waiting in the air. In any other
		// air state, attack input leaves the character idle.
		if ( m_Owner.isGroundMode
					|| ( m_Owner.isAirMode && m_Owner.isAirWait )
			){
			// 攻撃アクション要求.
			if ( appObjectUtil.IsAttack( operationType ) ){
				if ( m_Owner.RequestAttackAction() ){ return( true ); }
			}
		}
		
		return( false );
	}

	///----------------------------------------------------------
	/// <summary>
	///	フレーム更新<br />
	/// </summary>
	///----------------------------------------------------------
	public override void Update(){
		base.Update();
		appObject.OperationType operationType = m_Owner.element.GetOperationType();
		if ( operationType == appObject.OperationType.STOP
					&& m_Owner.isAlly
			){
			// 位置調整の開始.
			float slv = 3.0f;
			if ( !m_Owner.IsAttackTarget() )
			{
				slv = 0.2f;
			}
			float leaderPosX = m_Owner.GetPlayer().GetGroupPosX( m_Owner.element );
			float dt = leaderPosX - m_Owner.GetPos().x;
			// Both signs of dt use the same threshold, so the slot may lie on either side.
			// RunReset then stops once it is within 0.1 of the slot or has passed it.
			if ( 0.0f<=dt ){
				if ( Mathf.Abs(dt) > slv ){
					if ( m_Owner.RequestAction( appCharaAction.Type.RUNRESET ) ){ return; }
				}
			} else {
				if ( Mathf.Abs(dt) > slv ){
					if ( m_Owner.RequestAction( appCharaAction.Type.RUNRESET ) ){ return; }
				}
			}
		}
		
	}

	///----------------------------------------------------------
	/// <summary>
	///	アクションに遷移できるかどうかをチェック.<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool IsActionChangeTo( appCharaAction.Type actionType ){
		if ( ! base.IsActionChangeTo( actionType ) ){ return( false ); }
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクションから遷移できるかどうかをチェック.<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool IsActionChangeFrom( appCharaAction.Type actionType ){
		if ( ! base.IsActionChangeFrom( actionType ) ){ return( false ); }
		// Idle refuses to follow DEAD, on top of whatever the base class refuses.
		if ( actionType == Type.DEAD ){ return( false ); }
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション開始時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnBegin(){
		base.OnBegin();
		// ヒットストップのクリア.
		m_Owner.ClearHitStop();
		m_Owner.ClearAttackCombo();
		
		if ( m_Owner.isGroundMode ){
			// Animations start only when a different one is playing, so an idle or air loop that
			// is already running is not restarted on re-entry.
			if ( m_Owner.GetAnim() != appCharaAnim.NUT ){
				m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
			}
		} else {
			if ( m_Owner.GetAnim() != appCharaAnim.JUMP_AIR ){
				m_Owner.PlayAnim( appCharaAnim.JUMP_AIR, 1.0f );
			}
		}
		
		// The jump combo, gravity and the dash-attack flag are reset on every entry. Run therefore
		// has to set the dash flag again during a new run before a dash attack becomes possible.
		m_Owner.ResetJumpComboCount();
		m_Owner.SetIgnoreGrv( false );
		m_Owner.ResetGravity();
		m_Owner.SetDashAttack( false );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション終了時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnEnd(){
		base.OnEnd();
	}
}
