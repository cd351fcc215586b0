/// <summary>
/// Plays the reaction to a status condition. OnBegin reads the condition type from the action's
/// work value and starts the SHOCK or DIZZY handling, Update steps that handling each frame, and
/// OnEnd undoes it. Both handlings watch the owner's condition list and request NUT once the
/// condition is gone; dizzy does so only after its end animation has finished. Other condition
/// types get only the base update and the operation-time reset.
/// </summary>
public class appCharaAction_ConditionDamage : appCharaAction
{
    /// <summary>
    /// Set from GetWork in OnBegin. IsActionChangeFrom refuses entry when the work value is null,
    /// so the cast always has a value.
    /// </summary>
    protected appCondition.Type m_ConditionType;
    /// <summary>
    /// Dizzy step: 0 waits for the start animation, 10 waits for the condition to clear, and 20
    /// waits for the end animation.
    /// </summary>
    protected int m_Phase;

    public appCharaAction_ConditionDamage(appChara owner) : base("condition_damage", Type.CONDITION_DAMAGE, owner)
    {
    }

    public override bool Initialize(sysActionController controller)
    {
        if ( !base.Initialize(controller) )
        {
            return false;
        }
        return true;
    }

    public override void Release()
    {
        base.Release();
    }

    public override void Update()
    {
        base.Update();

        switch (m_ConditionType)
        {
        case appCondition.Type.SHOCK: _Shock_Update(); break;
        case appCondition.Type.DIZZY: _Dizzy_Update(); break;
        }
    }

    /// <summary>
    /// Shock開始
    /// </summary>
    protected virtual void _Shock_Begin()
    {
        if (m_Owner.GetAnim() != appCharaAnim.DAMAGE)
        {
            m_Owner.PlayAnim(appCharaAnim.DAMAGE, 1.0f);
        }
        // The shaker is reset and locked before the new shake, which uses a random seed and moves
        // only along x, by 0.1.
        m_Owner.shaker.Reset();
        m_Owner.shaker.SetLock(true);
        m_Owner.shaker.ShakeX(sysShaker.Type.RANDOM, UnityEngine.Random.Range(-65535, 65535), 0.0f, new UnityEngine.Vector3(0.1f, 0, 0), 1.0f);

        if (m_Owner.isAlly)
        {
            // Only allies get the shader flag, and _Shock_End clears it for the same group.
            m_Owner.SetShaderValue("_palsy_switch", true);
        }
    }

    protected virtual void _Shock_Update()
    {
        // Shock lasts exactly as long as the condition: the first update without it requests NUT.
        if(!m_Owner.condition.HasType(m_ConditionType))
        {
            m_Owner.RequestAction(Type.NUT);
        }
    }

    /// <summary>
    /// Shock終了
    /// </summary>
    protected virtual void _Shock_End()
    {
        m_Owner.shaker.Reset();

        if (m_Owner.isAlly)
        {
            m_Owner.SetShaderValue("_palsy_switch", false);
        }
    }


    /// <summary>
    /// Dizzy開始
    /// </summary>
    protected virtual void _Dizzy_Begin()
    {
        if (m_Owner.HasAnim(appCharaAnim.DIZZY_START))
        {
            m_Owner.PlayAnim(appCharaAnim.DIZZY_START, 1.0f);
            m_Phase = 0;
        }
        else
        {
            // Without a start animation, the damage animation is used and step 0 is skipped, so in
            // this case the loop animation is never played.
            m_Owner.PlayAnim(appCharaAnim.DAMAGE, 1.0f);
            m_Phase = 10;
        }
    }

    protected virtual void _Dizzy_Update()
    {
        switch (m_Phase)
        {
        case 0:
            {
                if (m_Owner.IsAnimEnd())
                {
                    m_Owner.PlayAnim(appCharaAnim.DIZZY_LOOP, 1.0f);
                    m_Phase = 10;
                }
            }
            break;
        case 10:
            {
                // Step 10 keeps whatever animation is playing until the condition is removed, then
                // plays the end animation.
                if(!m_Owner.condition.HasType(m_ConditionType))
                {
                    m_Owner.PlayAnim(appCharaAnim.DIZZY_END, 1.0f);
                    m_Phase = 20;
                }
            }
            break;
        case 20:
            {
                if (m_Owner.IsAnimEnd())
                {
                    m_Owner.RequestAction(appBossAction.Type.NUT);
                }
            }
            break;
        }
    }

    /// <summary>
    /// Dizzy終了
    /// </summary>
    protected virtual void _Dizzy_End()
    {

    }
    //--------------------------------------------------------------------------
    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        if( base.IsActionChangeTo(actionType)==false )
        {
            return false;
        }
        return true;
    }

    public override bool IsActionChangeFrom(appCharaAction.Type actionType)
    {
        if( base.IsActionChangeFrom(actionType)==false )
        {
            return false;
        }

        // Entry is refused for these three types, and also whenever no work value is set.
        if (actionType == Type.BLOW
        ||  actionType == Type.DEAD
        ||  actionType == Type.START)
        {
            return false;
        }

        if( GetWork()==null )
        {
            return false;
        }
        
        return true;
    }
    
    public override bool IsUpdatePause()
    {
        return false;
    }
    
    //--------------------------------------------------------------------------
    public override void OnBegin()
    {
        base.OnBegin();
        m_ConditionType = (appCondition.Type)GetWork();

        switch (m_ConditionType)
        {
        case appCondition.Type.SHOCK: _Shock_Begin(); break;
        case appCondition.Type.DIZZY: _Dizzy_Begin(); break;
        }

        // Operation time is reset on every begin, whatever the condition type.
        m_Owner.ResetOperationTime();
    }
    
    public override void OnEnd()
    {
        base.OnEnd();
        switch (m_ConditionType)
        {
        case appCondition.Type.SHOCK: _Shock_End(); break;
        case appCondition.Type.DIZZY: _Dizzy_End(); break;
        }
    }
}
