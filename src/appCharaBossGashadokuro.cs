/*
 * Boss that lies as a corpse and revives. Its death action plays a collapse and returns to the
 * start action, which waits for a wake-up request from the ACTION_1 gambit event before reviving.
 * OnDead counts deaths against the element's revive number, where a negative number means no
 * limit, and registers the standard dead action only once that number is reached. Revive restores
 * hit checks, clears the dead flags and the multi-life record, and puts the boss back at the
 * position saved at setup. Suspend saves nothing, and the camera hooks do nothing.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu ("Scripts/Objects/Chara/Boss/necromancer/appCharaBossGashadokuro")]
public class appCharaBossGashadokuro : appCharaBossActGrp
{
	/// <summary>
	/// Set by RequestWakeup and read by the start action, which revives the boss once this is true.
	/// The start action clears it when it ends.
	/// </summary>
	private bool m_IsRequestWakeup;
	/// <summary>
	/// Number of times OnDead has run, compared against the element's revive number.
	/// </summary>
	private int m_ReviveCnt;
	public bool isRequestWakeup {
		get{
			return m_IsRequestWakeup;
		}
	}

	protected override void Awake () {
		base.Awake();
		m_IsRequestWakeup = false;
		m_ReviveCnt = 0;
	}

	protected override void SetupAction()
	{
		base.SetupAction();
		if ( m_Action != null ) {
			m_Action.Add( appBossAction.Type.START, new appGashaBossAction_Start( this ) );
			m_Action.Add( appBossAction.Type.DEAD, new appGashaBossAction_Dead( this ) );
			m_Action.Add( appBossAction.Type.CHARGE_ATTACK01, new appBossAction_ChargeAttack( this ) );
			m_Action.Add( appBossAction.Type.CHARGE_ATTACK02, new appBossAction_ChargeAttack( this ) );
			m_Action.Add( appBossAction.Type.CHARGE_ATTACK03, new appBossAction_ChargeAttack( this ) );
		}
	}

    public override bool RequestSyncAction(int actionType)
    {
        switch (actionType)
        {
        // A synced DEAD request plays the death action. Any other type sets life to zero and runs
        // the death handling directly.
        case (int)appBossAction.Type.DEAD:
            RequestAction(actionType);
            break;
        default:
            // リクエスト受けたときにはすでに死んでるので.
            SetLife(0.0f, true);
            m_FlagDead = true;
            OnDead();
            break;
        }

        return true;
    }

    public override void OnGambitEvent( appGambitCommand.Type gambitType )
    {
        switch ( gambitType ) {
        case appGambitCommand.Type.ACTION_1:
            RequestWakeup();
            break;
        default:
            base.OnGambitEvent( gambitType );
            break;
        }
    }

    /**
     * when life is 0
     */
    protected override void OnDead()
    {
        // With a revive number of 2, the deaths at counts 0 and 1 keep the reviving death action,
        // and the one at count 2 adds the standard dead action. A value of -1 never adds it.
        int maxReviveCnt = element.reviveNum;
        bool isDead = false;
        if ( maxReviveCnt < 0 ) {
            // -1:制限無し.
            isDead = false;
        } else {
            isDead = ( m_ReviveCnt >= maxReviveCnt );
        }

        if ( isDead ) {
            m_Action.Add( appCharaAction.Type.DEAD, new appBossAction_Dead ( this ) );
        }
        m_ReviveCnt++;

		ReleaseUiLifeGauge();

        base.OnDead();
    }

    // ダメージへの応答
	public override void OnDamageLifeDown( appObject.DamageMessageRegister msgReg, float damage )
    {
        base.OnDamageLifeDown( msgReg, damage );
    }

	public override void OnRevive() {
		SetHitCheckGeo(true);
		SetHitCheckFloor(true);

		m_FlagDeadReserve = false;
		m_FlagDead = false;
		m_FlagForceDead = false;
		m_FlagWin = false;
		// The multi-life record can be missing, so its dead flag is cleared only when the record
		// is found.
		appGameParam.MultiLife.Param mlp = appCommon.instance.battleInfo.GetMultiLife( m_ElementBase.GetAreaIndex(), m_ElementBase.GetGuid() );
		if(mlp != null)
			mlp.dead = false;

		SetLife( GetLifeMax(),true );
		ResetMove();
		// m_DeadPos is captured in StateSetup_End, so the revived boss returns to its setup
		// position.
		SetPos( m_DeadPos );
	}

	/// 死んだら起き上がらせる準備をします.
	public bool RequestWakeup()
	{
		// The request is accepted only while the current action's type is 2. Otherwise it returns
		// false and the flag is left unchanged.
		if (m_Action.current != null && 2 == m_Action.current.type) {
			m_IsRequestWakeup = true;
			return true;
		}
		return false;
	}

	public void ResetRequestWakeup()
	{
		m_IsRequestWakeup = false;
	}

	//トイの壁は無し
	protected override void CreateBossWall()
	{
	}

	// セットアップ終了
	protected override void StateSetup_End( sysStateMachine state )
	{
		base.StateSetup_End( state );
		// The position is saved before START is requested, so every later revive returns here.
		m_DeadPos = GetPos();

		RequestAction( appCharaAction.Type.START );
	}

#region Suspend/Resume

	// オブジェクトの中断
	public override void OnSuspend(System.Collections.IDictionary json)
	{
	}
	public override void OnSuspendOld( sysJson json )
	{
	}

	// オブジェクトの再開
	public override void OnResume(System.Collections.IDictionary json)
	{
		if( m_ElementBase==null ) return;
		appGameParam.MultiLife.Param mlp = appCommon.instance.battleInfo.GetMultiLife( m_ElementBase.GetAreaIndex(), m_ElementBase.GetGuid() );
		if(mlp != null)		// マルチターゲットリアルタイムプレイでは初期画面を復帰するためmtlpレコードが未作成が起こり得る
			mlp.dead = false;
		// Resume always sets full life, since suspend writes no state to restore.
		SetLife( GetLifeMax(),true );
	}

	public override void OnResume( sysJson json )
	{
		if( m_ElementBase==null ) return;
		appGameParam.MultiLife.Param mlp = appCommon.instance.battleInfo.GetMultiLife( m_ElementBase.GetAreaIndex(), m_ElementBase.GetGuid() );
		if(mlp != null)		// マルチターゲットリアルタイムプレイでは初期画面を復帰するためmtlpレコードが未作成が起こり得る
			mlp.dead = false;
		SetLife( GetLifeMax(),true );
	}
#endregion

#region カメラ焦点コントロール.
	/// <summary>
	/// All six camera hooks are empty, so this boss never pushes or pops camera focus.
	/// </summary>
	public override void CameraPushFocus() {
	}

	public override void CameraPopFocus(){
	}

	// めまい焦点.
	public override void CameraPushDizzy() {
	}

	public override void CameraPopDizzy(){
	}

	// カメラ.怒り感.
	public override void CameraPushAnger(){
	}

	public override void CameraPopAnger() {
	}
#endregion
}
