/// <summary>
/// Runs the guard counter attack through the inherited attack flow. It changes only two things:
/// which attack id is used, and when the action may start. It can follow only a GUARD and reads no
/// operation input while it runs.
/// </summary>
public class appCharaAction_Counter : appCharaAction_Attack
{
    //--------------------------------------------------------------------------
    public appCharaAction_Counter(appChara owner) : base("counter", Type.COUNTER, owner)
    {
    }

    //--------------------------------------------------------------------------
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

    /// <summary>
    /// 操作受付
    /// </summary>
    public override bool UpdateOperation()
    {
        // Returning false for every input means no operation is handled here while the counter
        // plays.
        return false;
    }

    public override void Update()
    {
        base.Update();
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

        // ガード以外受け付けない
        if( actionType!= Type.GUARD )
        {
            // Any type other than GUARD is refused, even after the base checks pass.
            return false;
        }

        return true;
    }
    
    protected override string GetBaseAttackId()
    {
        return appObject.ATTACKID_GUARD_COUNTER;
    }

    protected override string GetAttackId()
    {
        // Returns the guard counter id unchanged; a null id passes through as null.
        string id = GetBaseAttackId();
        if(id == null)
        {
            return null;
        }
        return id;
    }

    //--------------------------------------------------------------------------
    public override void OnBegin()
    {
        base.OnBegin();

        // Operation time is reset after the base begin has run.
        m_Owner.ResetOperationTime();
    }
    
    public override void OnEnd()
    {
        base.OnEnd();
    }
}
