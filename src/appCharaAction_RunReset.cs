/*
 * Short repositioning run for a character standing away from its group slot. It runs toward the
 * slot at plain move speed and returns to idle on arrival or overshoot. OnBegin records which side
 * the slot was on. Update moves toward the slot each frame and stops when within 0.1 of it or once
 * it lies on the other side, so the run never turns back. A wall, a missing floor or, for allies,
 * guard, backstep or jump input ends it early.
 */
using System;
using UnityEngine;

/// <summary>
/// アクション：ランリセット.
/// </summary>
public class appCharaAction_RunReset : appCharaAction {
	//=========================================================================
	// 定義.
	//=========================================================================
	private enum MoveDirc {
		/// <summary>
		/// RIGHT or LEFT is the side the slot was on when the action began. NONE holds only before
		/// the first start.
		/// </summary>
		NONE	= 0,
		RIGHT,
		LEFT,
	}

	//=========================================================================
	// 定数定義.
	//=========================================================================

	//=========================================================================
	// メンバ変数.
	//=========================================================================
	private MoveDirc	m_MoveDirc	= MoveDirc.NONE;

	//=========================================================================
	// コンストラクタ/デストラクタ.
	//=========================================================================
	public appCharaAction_RunReset( appChara owner ) : base( "runreset", Type.RUNRESET, owner ) {}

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
	///	フレーム更新<br />
	/// </summary>
	///----------------------------------------------------------
	public override void Update(){
		base.Update();
		appObject.OperationType operationType = m_Owner.element.GetOperationType();

		// A wall hit ends the reset in idle before any input is read.
		if ( m_Owner.IsWallHitResult() ){
			// 待機.
			m_Owner.RequestAction( appCharaAction.Type.NUT );
			return;
		}
		
		if ( m_Owner.isAlly ){
			// Only allies read guard, backstep and jump input here. The request is made and the
			// frame ends whether or not it is accepted.
			if ( operationType == appObject.OperationType.GUARD ){
				// 守り.
				m_Owner.RequestAction( appCharaAction.Type.GUARD );
				return;
			} else if ( appObjectUtil.IsBackStep( operationType ) ){
				m_Owner.RequestAction( appCharaAction.Type.BACKSTEP );
				return;
			} else if ( operationType == appObject.OperationType.JUMP ){
				m_Owner.RequestAction( appCharaAction.Type.JUMP );
				return;
			}
		}
		
		if ( ! m_Owner.IsFloorHitResult() ){
			// 待機.
			m_Owner.RequestAction( appCharaAction.Type.NUT );
			return;
		}
		
		// Speed is the plain move speed with no catch-up factor and no 1.9 multiplier, unlike Run.
		float speed = 1f;
		float spd = m_Owner.GetMoveSpeed() * speed;
		// アニメーション再生速度を移動速度から設定. ※アニメーション再生速度を変えないと意味無いので変える.
		m_Owner.SetAnimSpeedFromMoveSpeed( spd );
		// 前進速度.
		m_Owner.SetFowardSpeed( spd );
		
		// 位置調整の開始.
		float leaderPosX = m_Owner.GetPlayer().GetGroupPosX( m_Owner.element );
		float dt = leaderPosX - m_Owner.GetPos().x;
		// Example: the run started RIGHT with the slot 2 to the right. When dt falls to 0.05 it is
		// within 0.1 and the run stops. If a frame jumps past to dt -0.3, the stored RIGHT
		// direction stops it as well. On stopping, allies face right and others face left before
		// NUT is requested.
		if ( 0.0f<=dt ){
			if ( Mathf.Abs(dt) < 0.1f || m_MoveDirc == MoveDirc.LEFT ){
				if(m_Owner.isAlly) { m_Owner.SetDispDircRight(); } 
				else { m_Owner.SetDispDircLeft(); }
				m_Owner.RequestAction( appCharaAction.Type.NUT );
				return;
			}
			m_Owner.SetDispDircRight();
		} else {
			if ( Mathf.Abs(dt) < 0.1f || m_MoveDirc == MoveDirc.RIGHT ){
				if(m_Owner.isAlly) { m_Owner.SetDispDircRight(); } 
				else { m_Owner.SetDispDircLeft(); }
				m_Owner.RequestAction( appCharaAction.Type.NUT );
				return;
			}
			m_Owner.SetDispDircLeft();
		}
		m_Owner.SetMoveDirc( m_Owner.GetDispDirc() );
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
		// The run refuses to start without a floor, on a STOP_MOVE floor, or with a wall within
		// 1.25 body radii toward the slot. When dt is exactly 0, the probe checks to the left.
		if ( ! base.IsActionChangeFrom( actionType ) ){ return( false ); }
		
		// 足場がないのは不正.
		if ( ! m_Owner.IsFloorHitResult() ){ return( false ); }
		
		// 強制停止.
		if ( m_Owner.GetFloorHitResult().line.IsAttr( sysHitObject.GeoLine.Attr.STOP_MOVE ) ){ return( false ); }
		
		float bodySize = m_Owner.GetBodyRadius();
		
		// 位置調整の開始.
		float leaderPosX = m_Owner.GetPlayer().GetGroupPosX( m_Owner.element );
		float dt = leaderPosX - m_Owner.GetPos().x;
		if ( 0.0f<dt ){
			bodySize *= 1.25f;
		} else {
			bodySize *= -1.25f;
		}
		if ( m_Owner.CheckHitWall( bodySize ) != null ){ return( false ); }
		
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション開始時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnBegin(){
		base.OnBegin();
		
		// 移動方向記憶.
		float leaderPosX = m_Owner.GetPlayer().GetGroupPosX( m_Owner.element );
		// When leaderPosX equals the own x, LEFT is recorded.
		if ( leaderPosX > m_Owner.GetPos().x ){
			m_MoveDirc = MoveDirc.RIGHT;
		} else {
			m_MoveDirc = MoveDirc.LEFT;
		}
		
		// On the ground the looping RUN animation plays, and in the air JUMP_AIR plays. Operation
		// hold time is cleared on every entry.
		if ( m_Owner.isGroundMode ){
			if ( m_Owner.GetAnim() != appCharaAnim.RUN ){
				m_Owner.PlayAnim( appCharaAnim.RUN, 1.0f, true );	// ループ.
			}
		} else {
			if ( m_Owner.GetAnim() != appCharaAnim.JUMP_AIR ){
				m_Owner.PlayAnim( appCharaAnim.JUMP_AIR, 1.0f );
			}
		}

		// 入力時間のクリア.
		m_Owner.ResetOperationHoldTime();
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
