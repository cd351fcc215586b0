/*
 * Death action for a boss part that is linked to a golem. When the golem is dead, the result
 * screen has begun, or the stage is in a direction sequence, it skips the base death sequence and
 * plays the "dead" animation directly. The alreadyDead flag then locks the action in place until
 * the animation ends and the element is destroyed. OnBegin zeroes the owner's life and removes its
 * weak point before the base death handling starts.
 */
using UnityEngine;

/// <summary>
/// ボス用行動：死亡.
/// </summary>
public class appBossActionBit_Dead : appGashaBossAction_Dead
{
    private const string DEAD_NAME = "dead";
    /// <summary>
    /// Set once the shortcut animation starts. After that, Update only waits for the animation to
    /// end and never runs the base sequence again.
    /// </summary>
    private bool alreadyDead = false;

    /// <summary>
    /// コンストラクタ.
    /// </summary>
    /// <param name="owner"> 行動者 </param>
    public appBossActionBit_Dead(appChara owner)
        : base(owner)
    {}

    /// <summary>
    /// 正常時の更新処理.
    /// </summary>
    public override void Update()
    {
        if (alreadyDead)
        {
            // Either end check ends the wait, so both looping and one-shot dead clips lead to
            // destruction. The return stops the base sequence on every frame of the wait.
            if (m_Owner.IsAnimEnd() || m_Owner.IsAnimLoopEnd())
            {
                m_Owner.element.Destroy();
            }
            return;
        }

        bool isDeadBeforeAnim = false;
           
        // 連結先のキャラが死んでいるか
        appCharaBossBit bit = m_Owner as appCharaBossBit;
        // The result-screen check is in the else branch, so it runs only when the owner is not a
        // bit or has no golem set.
        if (bit && bit.golem) {
            if (bit.golem.IsDead() || bit.golem.GetLife() <= 0f)
            {
                isDeadBeforeAnim = true;
            }
        }
        // リザルトが始まっていたら即死
        else if (this.boss != null && this.boss.GameMainView != null)
        {
            if (this.boss.GameMainView.IsGameClear() || this.boss.GameMainView.IsGameResult())
            {
                isDeadBeforeAnim = true;
            }
        }

        // ディレクションの最中にも演出を終了させる
        appStageSetting setting = m_Owner.elementBase.GetStageSetting();
        if (setting != null)
        {
            if (setting.IsDirection())
            {
                isDeadBeforeAnim = true;
            }
        }

        if (isDeadBeforeAnim)
        {
            m_Owner.PlayAnim(DEAD_NAME);
            alreadyDead = true;
            bit.NoWeakPoint();
        }
        else
        {
            // The base death sequence advances only while none of the three shortcut conditions
            // holds.
            base.Update();
        }
    }

    /// <summary>
    /// 指定の行動へ変更できるかのチェック.
    /// </summary>
    /// <param name="actionType"> 次の行動 </param>
    /// <ruturns>
    /// true  == 「指定の行動」へ変更できる状態.
    /// false == 「指定の行動」へ変更出来ない状態.
    /// </ruturns>
    public override bool IsActionChangeTo(appBossAction.Type actionType)
    {
        if (!base.IsActionChangeTo(actionType))
        {
            return false;
        }

        // 死亡演出済みなら変更しない
        if (alreadyDead)
        {
            // Once the shortcut animation has started, no change to another action is allowed.
            return false;
        }

        return true;
    }

    /// <summary>
    /// 指定の行動へ変更できるかのチェック.
    /// </summary>
    /// <param name="actionType"> 次の行動 </param>
    /// <ruturns>
    /// true  == 「指定の行動」へ変更できる状態.
    /// false == 「指定の行動」へ変更出来ない状態.
    /// </ruturns>
    public override bool IsActionChangeFrom(appBossAction.Type actionType)
    {
        if (!base.IsActionChangeFrom(actionType))
        {
            return false;
        }

        // Returns false when the owner has no current action, or when the current action is
        // already DEAD.
        if (m_Owner == null || m_Owner.action == null || m_Owner.action.current == null || m_Owner.action.current.type == (int)appBossAction.Type.DEAD)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 演出開始時のイベント
    /// </summary>
    public override void OnBegin()
    {
        appCharaBossBit bit = m_Owner as appCharaBossBit;
        if (bit != null)
        {
            // These run before base.OnBegin, so the base death handling starts with zero life and
            // no weak point.
            bit.SetLife(0, true);
            bit.FlagStatic = true;
            bit.NoWeakPoint();
        }
        base.OnBegin();
    }
}
