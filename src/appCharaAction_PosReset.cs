/*
 * Position-reset action: it moves a non-leading group member straight to a reset position, shows
 * an appear effect, and then returns to idle. The nested Execute runs a small phase machine (NONE,
 * OFF, ON). The action starts it in OnBegin, steps it in Update and stops it in OnEnd, and the
 * target comes from GetResetPos on the owning action. The character is made invincible on every
 * Update while it runs, and SendAction broadcasts the move with the chosen target to the other
 * receivers.
 */
using System;
using UnityEngine;

/** キャラ：ポジションリセットアクション */
public class appCharaAction_PosReset : appCharaAction {
	//=========================================================================
	// クラス定義.
	//=========================================================================
	///*****************************************************************
	/// <summary>
	///	実行クラス.
	/// </summary>
	///*****************************************************************
	public class Execute {
		/// <summary>
		/// NONE means inactive. OFF waits one frame. ON performs the move and ends.
		/// </summary>
		protected enum Phase {
			NONE = 0,
			OFF,
			ON,
		}
		protected appCharaAction	m_Action = null;
		protected appChara 			m_Owner = null;
		protected Phase				m_Phase = Phase.NONE;
		
		protected Vector3			m_Pos = Vector3.zero;

		///----------------------------------------------------------
		/// <summary>
		///	コンストラクタ<br />
		/// </summary>
		///----------------------------------------------------------
		public Execute(){
		}
		
		/** 移動先指定 */
		public Vector3 pos {
			get { return( m_Pos ); }
		}

		///----------------------------------------------------------
		/// <summary>
		///	アクティブ判定
		/// </summary>
		///----------------------------------------------------------
		public bool isActive {
			get { return( m_Phase != Phase.NONE ); }
		}

		///----------------------------------------------------------
		/// <summary>
		///	制御クラスをセットします<br />
		/// </summary>
		///----------------------------------------------------------
		public virtual void SetAction( appCharaAction action ){
			// This must be called before Begin or Update, since both read m_Action and m_Owner.
			m_Action	= action;
			m_Owner		= action.owner;
		}

		///----------------------------------------------------------
		/// <summary>
		///	実行開始
		/// </summary>
		///----------------------------------------------------------
		public void Begin(){
			m_Phase = Phase.OFF;
			// 移動先座標取得.
			m_Pos = m_Action.GetResetPos();
			// 移動するかどうか、近い場合は移動しない.
			Vector3 pos = m_Owner.GetPos();
			// The distance is compared squared against 0.5 squared (0.25). Example: own position
			// (0,0,0) and target (0.4,0.2,0) give 0.2, which is under 0.25. The phase goes
			// straight back to NONE, and the first Update returns false without moving.
			float toDist = ( pos - m_Pos ).sqrMagnitude;
			if ( toDist < ( 0.5f * 0.5f ) ){
				End();
			}
		}

		///----------------------------------------------------------
		/// <summary>
		///	実行完了
		/// </summary>
		///----------------------------------------------------------
		public void End(){
			m_Phase = Phase.NONE;
		}
		
		///----------------------------------------------------------
		/// <summary>
		///	フレーム更新
		/// </summary>
		///----------------------------------------------------------
		public bool Update(){
			// アクション終了するまで無敵.
			m_Owner.SetInvin( 1 );
			
			// フェイズ別更新処理.
			switch( m_Phase ){
			// The return value means "keep running". It is true only on the frame that moves OFF
			// to ON. NONE and the ON frame return false, so the caller leaves the action right
			// after the move. Invincibility is set before the switch, so it also covers that final
			// frame.
			case Phase.NONE:
				return( false );
			case Phase.OFF:
				Update_Off();
				break;
			case Phase.ON:
				Update_On();
				return( false );
			}
			return( true );
		}
		
		///----------------------------------------------------------
		/// <summary>
		///	フレーム更新:OFF
		/// </summary>
		///----------------------------------------------------------
		public virtual void Update_Off(){
			// The OFF frame only advances the phase, so the teleport happens on the following
			// frame.
			m_Phase = Phase.ON;
		}
		
		///----------------------------------------------------------
		/// <summary>
		///	フレーム更新:ON
		/// </summary>
		///----------------------------------------------------------
		public virtual void Update_On(){
			// The position is set directly rather than through movement speed. The appear effect
			// is spawned only on the default layer.
			m_Owner.SetPos( m_Pos );
			if ( m_Owner.IsDefaultLayer() ){
				appEffectFactory.Create( "Eff_backstep_appear", m_Owner.GetPosDrawOffset() );
			}
			End();
		}
	}

	//=========================================================================
	// 定数定義.
	//=========================================================================

	//=========================================================================
	// メンバ変数.
	//=========================================================================
	protected Execute	m_PosReset = null;
	
	//=========================================================================
	// コンストラクタ/デストラクタ.
	//=========================================================================
	public appCharaAction_PosReset( appChara owner ) : base( "posreset", Type.POSRESET, owner ) {
		// Priority 1 is set, and only this constructor builds and binds the Execute helper.
		m_Priority  = 1;
		m_PosReset	= new Execute();
		m_PosReset.SetAction( this );
	}
	/// <summary>
	/// This constructor leaves m_PosReset null. Update then requests NUT on its first frame, and
	/// OnBegin and OnEnd skip the helper.
	/// </summary>
	public appCharaAction_PosReset( string name, Type actType, appChara owner ) : base( name, actType, owner ) {}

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
		
		if ( m_PosReset == null ){
			m_Owner.RequestAction( appCharaAction.Type.NUT );
			return;
		}
		
		// Update returns false once the move is done or was skipped as too close, and that hands
		// control back to idle.
		if ( ! m_PosReset.Update() ){
			// 終了遷移.
			m_Owner.RequestAction( appCharaAction.Type.NUT );
			return;
		}
	}

	///----------------------------------------------------------
	/// <summary>
	///	アクションに遷移できるかどうかをチェック.<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool IsActionChangeTo( appCharaAction.Type actionType ){
		if ( ! base.IsActionChangeTo( actionType ) ){ return( false ); }
		// FALL is refused as the next action while this reset is active.
		if ( actionType == Type.FALL ){ return( false ); }
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクションから遷移できるかどうかをチェック.<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool IsActionChangeFrom( appCharaAction.Type actionType ){
		if ( ! base.IsActionChangeFrom( actionType ) ){ return( false ); }
		// A reset cannot start from ANGER, DEAD, REVIVE, START or WIN.
		if ( actionType == Type.ANGER
					|| actionType == Type.DEAD
					|| actionType == Type.REVIVE
					|| actionType == Type.START
					|| actionType == Type.WIN
			){
			return( false );
		}
		
		// 移動位置チェック.
		appTeamPlayer player = m_Owner.GetPlayer();
		if ( player == null ){ return( false ); }
		int	posIndex = player.GetGroupPosIndex( m_Owner.element );
		// The group's index 0 slot never resets, and neither does a character without a player.
		if ( posIndex == 0 ){ return( false ); }
		
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション開始時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnBegin(){
		base.OnBegin();
		// Begin picks the target and may end at once if the character is already close. Attack
		// info and operation time are cleared afterwards in either case.
		if ( m_PosReset != null ){ m_PosReset.Begin(); }
		// 攻撃情報のクリア.
		m_Owner.ClearAttackInfo();
		// 操作情報のクリア.
		m_Owner.ResetOperationTime();
	}

	///----------------------------------------------------------
	/// <summary>
	///	アクション終了時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnEnd(){
		base.OnEnd();
		// Ending the helper returns its phase to NONE, so an interrupted reset cannot resume on a
		// later frame.
		if ( m_PosReset != null ){ m_PosReset.End(); }
	}

	///----------------------------------------------------------
	/// <summary>
	///	他枠へのアクション送信コール<br />
	/// </summary>
	///----------------------------------------------------------
	public override void SendAction(){
		// This sends to OTHERS the action type, the target converted by GetBaseObjectLayerPos, and
		// true when the display direction points toward +x.
		appBattleEvent.instance.ObjectActionPosDirc(
										appBattleEvent.ReceiverGroup.OTHERS,
										m_Owner.elementBase,
										(int)actionType,
										m_Owner.GetBaseObjectLayerPos( m_PosReset.pos ),
										(m_Owner.GetDispDirc().x > 0.0f) ? true : false,
										null
				);
	}

}
