/*
 * Plain attack action for summons. It ignores operations, and once the attack animation ends it
 * sets the owner's life to 0 and requests DEAD, so a summon attacks once and then dies.
 */
using System;
using UnityEngine;

//デフォルトの攻撃アクション
public class appCharaSummonAction_Attack : appCharaAction_Attack
{
    public appCharaSummonAction_Attack(string id, appChara owner)
        : base("attack", appCharaAction.Type.ATTACK, owner)
    {
    }

    public override bool Initialize( sysActionController controller)
    {
        if (!base.Initialize(controller)) return false;

        return true;
    }

    public override void Release()
    {
        base.Release();
    }

    /// <summary>
    /// Always false: this action does not react to operations.
    /// </summary>
    public override bool UpdateOperation() { return false; }

    public override void Update()
    {
        // If DEAD is accepted, the base update is skipped this frame; otherwise the base update
        // still runs with life already at 0.
        if (m_Owner.IsAnimEnd() == true)
        {
            m_Owner.SetLife(0,true);

            // 死亡する
            if (m_Owner.RequestAction(appCharaAction.Type.DEAD))
            {
                return;
            }
        }

        base.Update();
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
    }

    public override void OnEnd()
    {
        base.OnEnd();
    }
}
