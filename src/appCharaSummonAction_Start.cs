/*
 * Entry action for summons, requested at the end of setup. It shows the hidden summon, plays
 * appear, and moves to NUT once that clip ends; the element becomes active only when this action
 * ends.
 */
using System;

public class appCharaSummonAction_Start : appCharaAction
{
    public appCharaSummonAction_Start(appChara owner)
        : base("roar", appCharaAction.Type.START, owner)
    {
    }

    public override bool Initialize(sysActionController controller)
    {
        if (!base.Initialize(controller)) return false;

        return true;
    }

    public override void Release()
    {
        base.Release();
    }

    public override void Update()
    {
        base.Update();

        // 完了後Nutに移ることで、有効になる
        if (m_Owner.IsAnimEnd() == true)
        {
            // Requested on every update after the clip ends, until NUT is accepted.
            m_Owner.RequestAction(appCharaAction.Type.NUT);
        }
    }

    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        return base.IsActionChangeTo(actionType);
    }

    public override bool IsActionChangeFrom(appCharaAction.Type actionType)
    {
        return base.IsActionChangeFrom(actionType);
    }

    #region Callback

    public override bool IsUpdatePause()
    {
        return false;
    }

    public override void OnBegin()
    {
        base.OnBegin();

        // 生成された時

        m_Owner.SetDisp(true);

        // アニメーションを再生.
        m_Owner.PlayAnim("appear");
    }

    public override void OnEnd()
    {
        base.OnEnd();

        // Until this runs, the element is inactive, and appCharaSummon.UpdateAi keeps its
        // operation at STOP.
        m_Owner.elementBase.SetActive(true);
    }

    #endregion
}
