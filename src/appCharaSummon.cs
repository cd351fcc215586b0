/*
 * Summoned boss-type character that starts hidden and cannot take damage hits but can deal attack
 * hits. Setup requests START, which shows it and plays appear, then moves to NUT. After 0.5 s in
 * NUT the AI issues ATTACK_1, and NUT turns that into an attack or charge attack. Those actions
 * set life to 0 when their animation ends and request DEAD, which removes the element.
 * LateUpdateTransform places it from draw depth, select-animation scale and shake offset, and
 * mirrors the hit box when facing left.
 */
using System;
using UnityEngine;

// サモンボス（弾着弾が主攻撃）
[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaSummon")]
public class appCharaSummon : appChara
{
    /// <summary>
    /// Seconds accumulated while the NUT action runs; UpdateAi compares it against 0.5.
    /// </summary>
    private float m_AttackInterval;

    #region Unity Override

    public override string ToString()
    {
        return "summon_" + GetId();
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Release()
    {
        base.Release();
    }

    protected override void Update()
    {
        if (isInitialized == false ||
            isPaused == true)
        {
            return;
        }

        base.Update();
    }

    protected override void LateUpdateTransform()
    {
        Vector3 pos = m_ElementBase.GetPos();
        Vector3 scl = GetDrawScl();

        // z is replaced with the draw depth before the local position is built.
        pos.z = GetDrawDepth();

        // The select-animation scale is applied only while that animation is still running.
        if (m_SelectAnim.isEndAnim == false)
        {
            scl = Vector3.Scale(m_SelectAnim.Scale, scl);
        }

        m_Transform.localPosition = pos + m_ElementBase.GetOffset() - m_Shaker.offset;
        m_Transform.localScale = scl;

        // Hitの左右を反転
        if (IsDispDircLeft())
        {
            m_HitBox.SetReverse(true);
        }
        else
        {
            m_HitBox.SetReverse(false);
        }

    }

    #endregion

    #region Virtual Method

    public override void InitializeParam()
    {
        base.InitializeParam();
    }

    public override void SetupParam()
    {
        base.SetupParam();
    }

    /// <summary>
    /// The base SetupAction is not called, so this summon has only these five actions; ATTACK and
    /// CHARGEATTACK are registered under explicit types.
    /// </summary>
    protected override void SetupAction()
    {
        if (m_Action != null)
        {
            m_Action.Add(new appCharaSummonAction_Nut(this));
            m_Action.Add(new appCharaSummonAction_Start(this));
            m_Action.Add(new appCharaSummonAction_Dead(this));

            m_Action.Add(appCharaAction.Type.ATTACK, new appCharaSummonAction_Attack("charge", this));
            m_Action.Add(appCharaAction.Type.CHARGEATTACK, new appCharaSummonAction_ChargeAttack("charge", this));
        }
    }

    // アクションの中断処理.
    protected override void InterruptAction()
    {

    }

    protected override void UpdateAi()
    {
        // 非アクティブ・非表示・スリープ中は操作を停止
        if( m_Element.IsActive() == false || isEnableDisp == false || m_Element.IsOption( appObjectElement.OPTION_SLEEP ) == true )
        {
            m_Element.SetOperationType( appObject.OperationType.STOP );
            return;
        }

        if( GetActionType() == (int)appCharaAction.Type.NUT )
        {
            // Accumulates only during NUT. Once over 0.5 s it sets attack id "default" and
            // ATTACK_1 each call, which NUT's Update turns into an attack action request.
            m_AttackInterval += sysTimerManager.DeltaTime;
            if( m_AttackInterval > 0.5f )
            {
                m_Element.SetAttackId( "default" );
                m_Element.SetOperationType( appObject.OperationType.ATTACK_1 );
                return;
            }
        }
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        appObjectData.AssetBase bs = m_Element.data.GetAsset();

        if( bs != null )
        {
            // Loads by the asset's file name under prefabs/boss/; with no asset, m_LoadRequest is
            // left as it was, and the base load begin is not called.
            m_LoadRequest = appAsset.loader.LoadBuiltinFile( true , "prefabs/boss/"+bs.GetFileName() , null );
        }
    }

    protected override void StateSetup_Begin(sysStateMachine state)
    {
        base.StateSetup_Begin(state);
    }

    protected override void StateSetup_End(sysStateMachine state)
    {
        base.StateSetup_End(state);

        // 生成されたら非表示にする
        SetDisp(false);

        // Cannot be hit, keeps its attack hits live and ignores walls; START is requested last,
        // after these settings are in place.
        SetDamageHitEnable(false);
        SetAttackHitEnable(true);
        SetHitCheckWall(false);

        RequestAction(appCharaAction.Type.START);
    }
    #endregion
}
