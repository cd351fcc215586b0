/*
 * Death sequence for summons, run by its own state machine, which Update steps after the base
 * update. OnBegin turns off all hits and requests begin, which plays the death clip. main waits
 * for the clip to end, end destroys the element, and wait then holds hit stop at 1.
 */
using UnityEngine;
using System;

public class appCharaSummonAction_Dead : appCharaAction
{
    /// <summary>
    /// Owned by this action; Initialize must run before Update so that the states exist.
    /// </summary>
    private sysStateMachine m_State = new sysStateMachine();

    public appCharaSummonAction_Dead(appChara owner)
        : base("dead", appCharaAction.Type.DEAD, owner)
    {
    }

    public override bool Initialize(sysActionController controller)
    {
        if (!base.Initialize(controller))
        {
            return false;
        }

        m_State.AddState("idle", null, new sysStateMachine.StateMethod(this.StateIdle), null);
        m_State.AddState("begin", null, new sysStateMachine.StateMethod(this.StateBegin), null);
        m_State.AddState("main", null, new sysStateMachine.StateMethod(this.StateMain), null);
        m_State.AddState("end", null, new sysStateMachine.StateMethod(this.StateEnd), null);
        m_State.AddState("wait", null, new sysStateMachine.StateMethod(this.StateWait), null);
        // idle does nothing, so the sequence starts only when OnBegin requests begin.
        m_State.Reset("idle");

        return true;
    }

    public override void Release()
    {
        base.Release();
    }

    public override void Update()
    {
        base.Update();

        m_State.Update();
    }

    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        if (!base.IsActionChangeTo(actionType)) return false;

        return true;
    }

    public override bool IsActionChangeFrom(appCharaAction.Type actionType)
    {
        if (!base.IsActionChangeFrom(actionType)) return false;

        return true;
    }

    public override void OnBegin()
    {
        base.OnBegin();

        // 演出中は無敵
        m_Owner.SetBodyHitEnable(false);
        m_Owner.SetAttackHitEnable(false);
        m_Owner.SetDamageHitEnable(false);

        m_State.RequestState("begin");
    }

    public override void OnEnd()
    {
        base.OnEnd();
    }

    protected virtual void StateIdle(sysStateMachine state)
    {
    }

    protected virtual void StateBegin(sysStateMachine state)
    {
        // Unpauses the action, then plays the death clip at speed 1.0.
        m_Owner.SetActionPause(false);

        m_Owner.PlayAnim(appCharaAnim.DEAD, 1.0f);

        state.RequestState("main");
    }

    protected virtual void StateMain(sysStateMachine state)
    {
        if (m_Owner.IsAnimEnd() == true)
        {
            state.RequestState("end");
        }
    }

    protected virtual void StateEnd(sysStateMachine state)
    {
        m_Owner.element.Destroy();
        // Switches to wait immediately with Reset, so Destroy runs only once.
        state.Reset("wait");
    }

    protected virtual void StateWait(sysStateMachine state)
    {
        // Sets hit stop to 1 on every update after destruction.
        m_Owner.SetHitStop(1);
    }

}
