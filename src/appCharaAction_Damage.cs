/// <summary>
/// A damage reaction that ends as soon as it can: on every update, after the base update, it
/// requests NUT. Entry is limited by IsActionChangeFrom, which refuses five action types and any
/// owner without a DAMAGE animation.
/// </summary>
public class appCharaAction_Damage : appCharaAction
{

    public appCharaAction_Damage(appChara owner) : base("damage", Type.DAMAGE, owner)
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

        {
            // Requested on every frame, so the action lasts only until a NUT request is accepted.
            m_Owner.RequestAction( Type.NUT );
        }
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

        if (actionType == Type.ANGER
        ||  actionType == Type.GUARD
        ||  actionType == Type.BLOW
        ||  actionType == Type.DEAD
        ||  actionType == Type.START)
        {
            return false;
        }

        // An owner that lacks the DAMAGE animation never enters this action.
        if( m_Owner.HasAnim( appCharaAnim.DAMAGE )==false )
        {
            return false;
        }

        return true;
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
