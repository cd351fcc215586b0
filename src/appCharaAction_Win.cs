/*
 * Victory action: on entry it clears all conditions and attack info, loops the ROAR animation, and
 * plays the win voice for the team leader on the default layer. Update adds nothing of its own, so
 * the pose lasts until another action is requested. PosReset refuses to start from this action.
 */
using System;
using UnityEngine;

/** キャラ：勝利アクション */
public class appCharaAction_Win : appCharaAction {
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
	public appCharaAction_Win( appChara owner ) : base( "win", Type.WIN, owner ) {}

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
		// There is no per-frame logic beyond the base update; the looping animation carries the
		// pose.
		base.Update();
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
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション中の更新可否判定<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool IsUpdatePause(){
		// Constant false, the same as in the start action.
		return( false );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション開始時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnBegin(){
		base.OnBegin();
		// Conditions are cleared first, so no status stays on the character during the victory
		// pose.
		m_Owner.condition.Clear();
		// The animation is set through the animation object with wrap mode Loop, rather than
		// through PlayAnim as in the other actions.
		m_Owner.animation.SetAnim( appCharaAnim.ROAR );
		m_Owner.animation.SetWrapMode( WrapMode.Loop );
		
		// The voice needs the default layer and a member that reports itself as leader. A missing
		// member skips the voice.
		if ( m_Owner.IsDefaultLayer() ){
			appTeamPlayer.Member member = m_Owner.GetMember();
			if ( member != null && member.IsLeader() ){
				m_Owner.PlayVOICE( appObject.Sound.VOICE_WIN );
			}
		}
		m_Owner.ClearAttackInfo();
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
