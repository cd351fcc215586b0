/*
 * Waiting action for summons that keeps the NUT clip playing. Any attack-type operation on the
 * owner's element becomes a forced attack action: CHARGEATTACK when the current attack's
 * parameters have a positive charge time, ATTACK otherwise. appCharaSummon.UpdateAi sets that
 * operation after 0.5 s in this action.
 */
using System;
using UnityEngine;


// 魔力解放
public class appCharaSummonAction_Nut : appCharaAction
{
	

    public appCharaSummonAction_Nut(appChara owner)
        : base("nut", appCharaAction.Type.NUT, owner)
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

    public override void Update()
    {
        base.Update();

		appObject.OperationType operation = m_Owner.element.GetOperationType();
		if (appObjectUtil.IsAttack(operation) == true)
		{
			RequestAttack();
		}
    }

    protected void RequestAttack()
    {
        appObject.AttackParam attack_param = m_Owner.GetAttackParam(m_Owner.GetAttackId());
        if (attack_param != null)
        {
            // A charge time of exactly 0 uses the plain attack; with no attack parameter found,
            // nothing is requested.
            if (attack_param.param.chargeTime > 0)
            {
                m_Owner.RequestActionForce(appCharaAction.Type.CHARGEATTACK);
            }
            else
            {
                m_Owner.RequestActionForce(appCharaAction.Type.ATTACK);
            }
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

    public override void OnBegin()
    {
        base.OnBegin();

        // Avoids restarting the clip when NUT is entered while it is already playing.
        if ( m_Owner.GetAnim() != appCharaAnim.NUT )
        {
            m_Owner.PlayAnim(appCharaAnim.NUT,1.0f);
        }
    }

    public override void OnEnd()
    {
        base.OnEnd();
    }
}
