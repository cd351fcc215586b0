/// <summary>
/// Plays a critical attack by reusing the inherited attack action and overriding only two values:
/// the damage type is CRITICAL and the base attack id is ATTACKID_CRITICAL.
/// </summary>
public class appCharaAction_Critical : appCharaAction_Attack
{
    //--------------------------------------------------------------------------
    public appCharaAction_Critical(appChara owner) : base("critical", Type.CRITICAL, owner)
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

    public override void Update()
    {
        base.Update();
    }

    protected override appObject.DamageType GetDamageType()
    {
        // Reports CRITICAL whenever the inherited attack code asks for the damage type.
        return appObject.DamageType.CRITICAL;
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

        // Adds no conditions beyond the base checks, so a critical can follow any action the base
        // allows.
        return true;
    }

    protected override string GetBaseAttackId()
    {
        // Returned without checking whether the owner has a param for this id.
        return appObject.ATTACKID_CRITICAL;
    }
    
    //--------------------------------------------------------------------------
    public override void OnBegin()
    {
        base.OnBegin();
    }
    
    public override void OnEnd()
    {
        base.OnEnd();
    }

}
