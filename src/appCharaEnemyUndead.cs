/*
 * Enemy that lies as a corpse until woken and can come back after dying. After state setup it
 * records its position and enters the START action, which waits for a wake request. Death runs the
 * Undead dead action and then START again, until the revive limit registers the ordinary dead
 * action. OnRevive restores hit checks, clears the death flags, refills life and moves back to the
 * recorded position.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Objects/Enemy/appCharaEnemyUndead")]
public class appCharaEnemyUndead : appCharaEnemy
{
	//==============================
	// プロパティ
	
	//----- start -----
	public bool isRequestWakeup{ get{ return m_IsRequestWakeup; } }
	//----- end -----

	//==============================
	// メンバ

	private bool m_IsRequestWakeup;
	/// <summary>
	/// Number of deaths so far; compared with element.reviveNum in OnDead.
	/// </summary>
	private int m_ReviveCnt;
	
	//==============================
	// 関数

	//--------------------
	// MonoBehaviourの処理
	protected override void Awake()
	{
		base.Awake();
		
		m_IsRequestWakeup = false;
		
		m_ReviveCnt = 0;
	}
	
	//--------------------
	// 解放
	public override void Release()
	{
		base.Release();
	}

	//--------------------
	// 更新
	protected override void Update()
	{
		if( false == isInitialized || isPaused ){ return; }
		base.Update();
	}
	
	//--------------------
	// 体力設定
	public override void SetLife( float life, bool force )
	{
		base.SetLife( life, force );
	}

	//--------------------
	// アクション生成
	protected override void SetupAction()
	{
		base.SetupAction();
		
		if( m_Action != null )
		{
			m_Action.Add( new appCharaEnemyUndeadAction_Start( this ) );
			m_Action.Add( new appCharaEnemyUndeadAction_Dead( this ) );
		}
	}
	
	//--------------------
	// Gambit通知
	public override void OnGambitEvent( appGambitCommand.Type gambitType )
	{
		switch( gambitType )
		{
		// ACTION_1 is only a wake request; all other commands go through the base AI mapping.
		case appGambitCommand.Type.ACTION_1:	// 起動
			RequestWakeup();
			break;
		default:
			base.OnGambitEvent( gambitType );
			break;
		};
	}

	//--------------------
	// 死亡
	protected override void OnDead()
	{
		int reviveNum = element.reviveNum;
		bool isRevive = false;
		// A negative reviveNum allows unlimited revives. Example with reviveNum 2: the first two
		// deaths (count 0 and 1) revive, and the third (count 2) registers the standard dead
		// action before base.OnDead runs.
		if( reviveNum < 0 ){
			isRevive = true;
		} else {
			isRevive = m_ReviveCnt < reviveNum;
		}

		if( !isRevive ){
			m_Action.Add( appCharaAction.Type.DEAD, new appCharaAction_Dead( this ) );
		}

		m_ReviveCnt++;

		base.OnDead();
	}
	
	//--------------------
	// ダメージ通知
	public override void OnDamageLifeDown( appObject.DamageMessageRegister msgReg, float damage )
	{
		base.OnDamageLifeDown( msgReg, damage );
	}

	//--------------------
	// 復活時通知
	public override void OnRevive()
	{
		// データ再設定
		SetDamageHitEnable( true );
		SetHitCheckGeo( true );
		SetHitCheckFloor( true );
		
		// Clears the reserve, dead, forced-dead and win flags left by the death.
		m_FlagDeadReserve	= false;
		m_FlagDead			= false;
		m_FlagForceDead		= false;
		m_FlagWin			= false;
		
		// 体力回復
		SetLife( GetLifeMax(), true );
		
		// 移動を初期化
		ResetMove();
		
		// 位置を戻す
		SetPos( m_DeadPos );
	}
	
	//--------------------
	// 起動リクエスト
	public bool RequestWakeup()
	{
		// Accepted only while the DEAD action is current; the flag then stays set into START until
		// that action ends.
		if( m_Action.current.type == (int)appCharaAction.Type.DEAD )
		{
			m_IsRequestWakeup = true;
			return true;
		}
		return false;
	}
	
	//--------------------
	// 起動リクエスト解除
	public void ResetRequestWakeup()
	{
		m_IsRequestWakeup = false;
	}

	//--------------------
	// ステート開始時セットアップ
	protected override void StateSetup_Begin( sysStateMachine state )
	{
		base.StateSetup_Begin( state );
	}

	//--------------------
	// ステート終了時セットアップ
	protected override void StateSetup_End( sysStateMachine state )
	{
		base.StateSetup_End( state );

		// The position at the end of setup becomes the point OnRevive returns to.
		m_DeadPos = GetPos();
		RequestAction( appCharaAction.Type.START );
	}
}
