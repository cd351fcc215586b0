/*
 * Keeps the boss in a motion until its animation ends, then requests the neutral action; all other
 * overrides defer to the base class.
 */
using UnityEngine;

/*---------------------------------------------------------*/
/*                     BossAction Motion                       */
/*---------------------------------------------------------*/

/**
 *  appBossAction_Motion
 */
public class appBossAction_Motion : appBossAction
{
	/*---------------------------------------------------------*/
	/* ** Function                                       */

	public appBossAction_Motion(appChara owner)
	: base("motion", appBossAction.Type.MOTION, owner)
	{
	}
	
	// Initialize
	public override bool Initialize( sysActionController controller )
	{
		// Fails only when the base initialization fails.
		if( !base.Initialize( controller ) == true )
		{
			return( false );
		}
		
		return( true );
	}
	
	// Release
	public override void Release()
	{
		base.Release();
	}
	
    // Update
	public override void Update()
	{
		base.Update();

        // The request is made on each update while the animation reports finished.
        if (m_Owner.IsAnimEnd())
        {
            boss.RequestActionNeutral();
        }
	}

	// actionへの遷移条件？
    public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		if( !base.IsActionChangeTo(actionType) )
		{
			return( false );
		}
		
		return( true );
	}

	// actionからの遷移条件？
    public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		if( !base.IsActionChangeFrom(actionType) )
		{
			return( false );
		}
		
		return( true );
	}

	// OnBeginが呼ばれる少し前に呼ばれる
	public override void OnBegin()
	{
		// 基底
		base.OnBegin();
	}

	// アクションが終了する時に呼ばれる
	public override void OnEnd()
	{
		base.OnEnd();
	}
}
