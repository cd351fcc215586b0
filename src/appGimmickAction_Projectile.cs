/*
 * Launcher attack for a gimmick. OnBegin resolves an attack id: the element's own id, else the
 * launcher default, then remapped through the special param. It loads the attack data, or falls
 * back to NUT when there is none, and sets attack info, interval and timer. Update waits out the
 * interval, starts the attack animation, and when that ends requests NUT and counts a shot.
 * IsActionChangeFrom runs the same id resolution to refuse entry when no attack data exists. OnEnd
 * raises the attack gambit event again and removes the super armor granted in OnBegin.
 */
using UnityEngine;
using System;

using Star;

public class appGimmickAction_Projectile : appGimmickAction
{

    protected appGimmickParam.Data.Launcher m_Launcher;
    protected appSpecialParam.Attack m_SpecialParam;
    protected appObject.AttackParam m_AttackParam;
    protected float m_AttackTime;
    protected float m_AttackInterval;
    protected AttackPhase m_AtkPhase;
    /// <summary>
    /// Divides the wait and multiplies the animation speed: speed 2 with interval 3 waits 1.5.
    /// OnBegin resets it to 1.
    /// </summary>
    protected float m_AttackSpeed = 1f;
    /// <summary>
    /// True when no attack animation was found, so ATTACK finishes on its next frame and OnAttack
    /// is called from Update.
    /// </summary>
    protected bool m_DontHaveAnm = true;
    
    public appGimmickAction_Projectile(appGimmick owner) :
        base("action", Type.ACTION, owner) {
    }

    public override bool Initialize(sysActionController controller)
    {
        if (!base.Initialize(controller))
        {
            return false;
        }

        return true;
    }

    public override void Release() { base.Release(); }

    public override void Update()
    {
        base.Update();

        m_AttackTime += sysTimerManager.DeltaTime;
        m_Owner.UpdateAttackCount();

		switch (m_AtkPhase) {
            case AttackPhase.ATTACK:
                // The phase ends when the animation ends, or at once when there is no animation.
                bool anm = m_DontHaveAnm || m_Owner.IsAnimEnd();
                
               
                if (anm) {
                    m_AtkPhase = AttackPhase.WAIT;

                    // After a shot the elapsed attack count is reset, NUT is requested and the
                    // element's fire count is raised.
                    m_Owner.ResetAttackCountElapse();
                    m_Owner.RequestAction( appCharaAction.Type.NUT );

                    m_Owner.element.AddFireNum();

                    if(m_DontHaveAnm)
                    {
                        m_Owner.OnAttack();
                    }
                }
                
                break;
            case AttackPhase.WAIT:
                // Elapsed time is measured from OnBegin, since m_AttackTime is only reset there.
                if (m_AttackTime >= m_AttackInterval * (1f / m_AttackSpeed)) {
                    SetStartAnimation();

                    m_AtkPhase = AttackPhase.ATTACK;
                }

                break;
        }
    }

    /// <summary>
    /// Plays the attack animation from the attack param at its own speed scaled by m_AttackSpeed,
    /// or marks that none exists.
    /// </summary>
    virtual protected void SetStartAnimation()
    {
        m_DontHaveAnm = false;
        if (m_Owner.HasAnim(m_AttackParam.param.anmName))
        {
            m_Owner.PlayAnim(m_AttackParam.param.anmName, m_AttackParam.param.speed * m_AttackSpeed );
        }
        else
        {
            m_DontHaveAnm = true;
        }
    }

    /// <summary>
    /// Returns the time of the ATTACK event for anmName. It searches actions first, then
    /// actions_begin, then actions_end, and only moves to the next list while the result is still
    /// 0. Within a list the last ATTACK entry wins. The result is 0 with no event behaviour, no
    /// param or no ATTACK entry.
    /// </summary>
    protected float GetAttackEventFrame(float fps, string anmName)
    {
        float at = 0;

        sysAnimationEventBehaviour evtbehaviour = m_Owner.gameObject.GetComponentInChildren<sysAnimationEventBehaviour>();
        if (evtbehaviour != null && evtbehaviour.animationEvent != null ) {
            sysAnimationEvent.Param prm = evtbehaviour.animationEvent.GetParam( anmName );
            if (prm != null) {
                foreach( sysAnimationEvent.Action act in prm.actions ){
                    if( act.type == sysAnimationEvent.ActionType.ATTACK ){
                        at = act.GetTime(fps);
                    }
                }
                
                // begin欄で見る.
                if( at == 0 )
                {
                    foreach (sysAnimationEvent.Action act in prm.actions_begin)
                    {
                        if (act.type == sysAnimationEvent.ActionType.ATTACK)
                        {
                            at = act.GetTime(fps);
                        }
                    }
                }

                // end欄で見る.
                if (at == 0)
                {
                    foreach (sysAnimationEvent.Action act in prm.actions_end)
                    {
                        if (act.type == sysAnimationEvent.ActionType.ATTACK)
                        {
                            at = act.GetTime(fps);
                        }
                    }
                }
            }
        }

        return at;
    }

    public override bool IsActionChangeTo(Type actionType)
    {
        return base.IsActionChangeTo(actionType);
    }

    /// <summary>
    /// Entry is refused when there is no launcher or when the resolved id, built the same way as in
    /// OnBegin, has no attack param.
    /// </summary>
    public override bool IsActionChangeFrom(Type actionType)
    {
        if (!base.IsActionChangeFrom(actionType))
        {
            return false;
        }

        appGimmickParam.Data.Launcher launcher = m_Owner.element.launcher;
        if (launcher == null)
        {
            appDebugMenu.LogWarning("発射台パラメータが存在しません > " + m_Owner.GetId());
            return false;
        }

        string atkId = m_Owner.element.GetAttackId();

        if (string.IsNullOrEmpty(atkId))
        {
            atkId = launcher.GetAtkId();
        }

        appSpecialParam sp = m_Owner.GetSpecialParam();
        if (sp != null)
        {
            appSpecialParam.Attack atk = sp.GetAttack(atkId);
            if (atk != null)
            {
                atkId = atk.attackId;
            }
        }

        if (m_Owner.GetAttackParam(atkId) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Interval plus the ATTACK event time of the "fire" animation: interval 2 with the event at
    /// 0.5 gives 2.5. The caller passes 1/frameRate as the fps argument.
    /// </summary>
    virtual public float CalcAttackInterval()
    {
        float time = m_AttackInterval;

        if (m_Owner.animation != null)
        {
            string anmName = "fire";
           AnimationState a = m_Owner.animation.GetStateFromName(anmName);
           if (a != null)
           {
                time += GetAttackEventFrame(1.0f / a.clip.frameRate, anmName);
           }
        }

        return time;
    }

    public override void OnBegin()
    {
        base.OnBegin();

        appSpecialParam sp = m_Owner.GetSpecialParam();

        m_AttackSpeed = 1f;
        m_SpecialParam = null;

        m_Launcher = m_Owner.element.launcher;

        string atkId = m_Owner.element.GetAttackId();
		
		if (string.IsNullOrEmpty(atkId))
		{
            atkId = m_Launcher.GetAtkId();
        }

        if (sp != null)
        {
            m_SpecialParam = sp.GetAttack(atkId);
            if (m_SpecialParam != null)
            {
                atkId = m_SpecialParam.attackId;
            }
        }

        // Without attack data the action asks for NUT and skips all setup, leaving phase and timer
        // as they were.
        m_AttackParam = m_Owner.GetAttackParam(atkId);
        if (m_AttackParam == null)
        {
            // 弾が存在しないので攻撃しない.
            m_Owner.RequestAction(appCharaAction.Type.NUT);
            return;
        }

        appAttackHit atkHit = m_Owner.attackHit != null ? m_Owner.attackHit : null;

        // Both branches read the same interval; they differ only in whether the special attack
        // param is passed to SetAttackInfo.
        if (sp != null)
        {
            m_AttackInterval = m_AttackParam.param.interval;

            m_Owner.ClearAttackInfo();
            m_Owner.SetAttackInfo(appObject.DamageType.NORMAL, m_SpecialParam, m_AttackParam, atkHit);
        }
        else
        {
            m_AttackInterval = m_AttackParam.param.interval;

            m_Owner.ClearAttackInfo();
            m_Owner.SetAttackInfo(appObject.DamageType.NORMAL, m_AttackParam, atkHit);
        }

        m_Owner.element.OnGambitEvent(appGambitCondition.Type.OBJECT_ATTACK);

        m_AtkPhase = AttackPhase.WAIT;

        m_AttackTime = 0f;

        if (!string.IsNullOrEmpty(m_Launcher.GetEffectBegin()))
        {
            appEffectFactory.Create(m_Launcher.GetEffectBegin(), m_Owner.GetPosDrawOffset());
        }

        m_Owner.SetupAttackCount(m_Owner.element.GetAttackId());

        // Super armor lasts for the whole action and is removed in OnEnd.
        if (m_Owner.ability != null)
        {
            m_Owner.ability.Add(appAbility.Type.ACTION_SUPERARMOR);
        }
    }

    public override void OnEnd()
    {
        base.OnEnd();
        m_Owner.element.OnGambitEvent(appGambitCondition.Type.OBJECT_ATTACK);

        // Bomb gimmicks are flagged once their projectile action has ended.
        appGimmickBomb bomb = m_Owner as appGimmickBomb;
        if(bomb != null)
        {
            bomb.isProjectileEnd = true;
        }

        if (m_Owner.ability != null)
        {
            m_Owner.ability.Remove(appAbility.Type.ACTION_SUPERARMOR);
        }
    }

    /// <summary>
    /// WAIT counts toward the interval; ATTACK waits for the attack animation.
    /// </summary>
    protected enum AttackPhase {
        WAIT,
        ATTACK
    }
}
