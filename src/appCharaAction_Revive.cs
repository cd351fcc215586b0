/*
 * Revive action: on start it plays the idle animation, a recovery sound and an effect at the draw
 * position, and it clears operation time. It then hands over to idle through a five-state machine.
 * Initialize registers the states and resets to idle, and Update ticks the machine after the base
 * update. Only the idle state has a body, and that body requests NUT. The other states stay empty
 * for subclasses to override.
 */
using System;

/** キャラ：出現アクション */
public class appCharaAction_Revive : appCharaAction {
	//=========================================================================
	// クラス定義.
	//=========================================================================
	//=========================================================================
	// 定数定義.
	//=========================================================================

	//=========================================================================
	// メンバ変数.
	//=========================================================================
	private sysStateMachine m_State = new sysStateMachine();

	//=========================================================================
	// コンストラクタ/デストラクタ.
	//=========================================================================
	public appCharaAction_Revive( appChara owner ) : base( "revive", Type.REVIVE, owner ) {}

	//=========================================================================
	// 派生メソッド.
	//=========================================================================
	///----------------------------------------------------------
	/// <summary>
	///	初期化<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool Initialize( sysActionController controller ){
		// States must be registered before Reset selects one. If the base initialization fails,
		// the machine stays empty and false is returned.
		if ( ! base.Initialize( controller ) ){ return false; }
		
		// ステート初期化.
		m_State.AddState( "idle" , null, new sysStateMachine.StateMethod( StateIdle  ), null );
		// Each state receives only its middle callback; the other two slots are passed as null.
		m_State.AddState( "begin", null, new sysStateMachine.StateMethod( StateBegin ), null );
		m_State.AddState( "main" , null, new sysStateMachine.StateMethod( StateMain  ), null );
		m_State.AddState( "end"  , null, new sysStateMachine.StateMethod( StateEnd   ), null );
		m_State.AddState( "wait" , null, new sysStateMachine.StateMethod( StateWait  ), null );
		// The machine starts in idle, the only state whose method does anything: it requests the
		// NUT action.
		m_State.Reset( "idle" );
		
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
		// The machine is ticked every frame after the base update. With idle current, this tick is
		// where the move to NUT is requested.
		m_State.Update();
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
		// Revive accepts any source that the base class allows.
		if ( ! base.IsActionChangeFrom( actionType ) ){ return( false ); }
		
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション開始時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnBegin(){
		base.OnBegin();
		// The idle animation plays at once, so the character already shows the idle pose when NUT
		// takes over.
		m_Owner.PlayAnim( appCharaAnim.NUT );
		// The sound and the effect fire once per start, from OnBegin, not on every frame.
		appSoundManager.instance.PlaySE( "recoverLife" );
		appEffectFactory.Create(
									"eff_towerclear",
									m_Owner.GetPosDrawOffset()
			);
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
	}

	///----------------------------------------------------------
	/// <summary>
	///	ステート:待機<br />
	/// </summary>
	///----------------------------------------------------------
	protected virtual void StateIdle( sysStateMachine state ){
		// 通常待機へ.
		m_Owner.RequestAction( appCharaAction.Type.NUT );
	}

	///----------------------------------------------------------
	/// <summary>
	///	ステート:開始<br />
	/// </summary>
	///----------------------------------------------------------
	protected virtual void StateBegin( sysStateMachine state ){
	}

	///----------------------------------------------------------
	/// <summary>
	///	ステート:処理<br />
	/// </summary>
	///----------------------------------------------------------
	protected virtual void StateMain( sysStateMachine state ){
	}

	///----------------------------------------------------------
	/// <summary>
	///	ステート:終了<br />
	/// </summary>
	///----------------------------------------------------------
	protected virtual void StateEnd( sysStateMachine state ){
	}

	///----------------------------------------------------------
	/// <summary>
	///	ステート:終了待ち<br />
	/// </summary>
	///----------------------------------------------------------
	protected virtual void StateWait( sysStateMachine state ){
	}

	///----------------------------------------------------------
	/// <summary>
	///	他枠へのアクション送信コール<br />
	/// </summary>
	///----------------------------------------------------------
	public override void SendAction(){}
	
}
