/*
 * Charge attack action for summons. The charge phases run through the base action, and the owner
 * dies only after the finishing ch_attack_end clip ends.
 */
using System;
using UnityEngine;

//デフォルトの攻撃アクション
public class appCharaSummonAction_ChargeAttack : appCharaAction_ChargeAttack
{
    public appCharaSummonAction_ChargeAttack(string id, appChara owner)
        : base("chargeAttack", appCharaAction.Type.CHARGEATTACK, owner)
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

    public override bool UpdateOperation() { return false; }

    public override void Update()
    {
        // Checking the clip name keeps earlier charge clips from ending the summon; only the end
        // of ch_attack_end sets life to 0 and requests DEAD.
        if ( m_Owner.GetAnim() == "ch_attack_end" && m_Owner.IsAnimEnd() == true)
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
