/*
 * Start action, registered under the name "roar". It plays the ROAR animation, raises the
 * OBJECT_APPEAR gambit event when it begins, and hands over to idle once the animation finishes.
 * IsUpdatePause returns false here instead of deferring to the base class.
 */
using System;

/** キャラ：開始アクション */
public class appCharaAction_Start : appCharaAction {
	//=========================================================================
	// クラス定義.
	//=========================================================================
	//=========================================================================
	// 定数定義.
	//=========================================================================

	//=========================================================================
	// メンバ変数.
	//=========================================================================

	//=========================================================================
	// コンストラクタ/デストラクタ.
	//=========================================================================
	public appCharaAction_Start( appChara owner ) : base( "roar", Type.START, owner ) {}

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
		
		// When ROAR ends, the idle animation starts looping before NUT is requested, so the idle
		// pose shows on the same frame the request is made.
		if ( m_Owner.IsAnimEnd() ){
			m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f, true );
			m_Owner.RequestAction( appCharaAction.Type.NUT );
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
		// Any source that the base class allows may start this action.
		if ( ! base.IsActionChangeFrom( actionType ) ){ return( false ); }
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション中の更新可否判定<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool IsUpdatePause(){
		// This overrides the base check with a constant false.
		return( false );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション開始時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnBegin(){
		base.OnBegin();
		// ROAR plays with default arguments. The gambit event is raised once per start, from
		// OnBegin only.
		m_Owner.PlayAnim( appCharaAnim.ROAR );
		m_Owner.element.OnGambitEvent( appGambitCondition.Type.OBJECT_APPEAR );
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
