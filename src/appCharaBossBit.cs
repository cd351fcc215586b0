/*
 * Boss part attached to a golem, built on the Gashadokuro boss. It swaps in its own air-movement
 * and death actions, never falls, and is marked OPTION_NOT_BOSS. Each frame it watches the golem
 * and removes itself about a second after the golem dies. Camera and boss-wall hooks are disabled.
 */
using UnityEngine;
using System;

[AddComponentMenu("Scripts/Objects/Chara/Boss/necromancer/appCharaBossBit")]
public class appCharaBossBit : appCharaBossGashadokuro
{
    //連結先のキャラ
    public appCharaBossGolem golem { get; set; }
    /// <summary>
    /// Seconds accumulated since the golem was first seen dead. It is never reset.
    /// </summary>
    float m_DeadCheckTime = 0f;

    /// <summary>
    /// Registers these after base.SetupAction so the bit-specific DEAD and MOVE_AIR actions are the
    /// ones in the table.
    /// </summary>
    protected override void SetupAction()
    {
        base.SetupAction();
        if (m_Action != null)
        {
            m_Action.Add((int)appBossAction.Type.MOVE_AIR, new appBossAction_MoveAirSpline(this));
            m_Action.Add((int)appBossAction.Type.DEAD, new appBossActionBit_Dead(this));
        }
        this.SetFall(false);
        this.bossElem.SetOption(appObjectElement.OPTION_NOT_BOSS);
        NoWeakPoint();
    }

    protected override void Update()
    {
        if (this.isInitialized == false || this.isPaused == true)
        {
            return;
        }
        base.Update();

        if (this.golem != null)
        {
            if (this.golem.IsDead() || this.golem.GetLife() <= 0f)
            {
                m_DeadCheckTime += sysTimerManager.DeltaTime;
                // After one second, the element is destroyed at once unless the bit's own death
                // action is running. In that case destruction waits until that action's timer
                // reaches one second.
                if (m_DeadCheckTime >= 1f)
                {
                    if (this.action.current is appBossActionBit_Dead)
                    {
                        if (this.action.current.GetTimer() >= 1f)
                        {
                           m_Element.Destroy();
                        }
                    }
                    else
                    {
                        m_Element.Destroy();
                    }
                }
            }
        }
    }

    protected override void OnDead()
    {
        this.ReleaseUiLifeGauge();

        sysMonoSingleton<sysSecurityLog>.instance.AddEnemyKillNum(this);

        // 撃破.
        this.m_Condition.Clear();
        this.SetDamageHitEnable(false);
        // A hidden bit fires the OBJECT_DEAD gambit and is destroyed at once. The lines after this
        // still run.
        if (!this.isEnableDisp)
        {
            // 横に配置（半フレーム、かつ、表示ＯＦＦ）状態ならば即消滅
            this.UpdateGambitForce(appGambitCondition.Type.OBJECT_DEAD);
            this.m_ElementBase.Destroy();
        }

        this.ReleaseUiAttackCount();
        this.m_CountDownEnabled = false;

        // 撃破時位置を記録する.
        this.m_DeadPos = GetPos();

        this.RequestDeadAction();
    }
	/// <summary>
	/// The camera and boss-wall hooks are empty, so a bit never moves the camera or builds a wall.
	/// </summary>
	public override void CameraPushFocus(){}
	public override void CameraPopFocus(){}
	public override void CameraPushDizzy() {}
	public override void CameraPopDizzy() {}
	public override void CameraPushAnger() {}
	public override void CameraPopAnger() {}
    protected override void CreateBossWall() {}
}
