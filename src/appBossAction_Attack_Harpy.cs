/*
 * Extends the boss attack so the boss falls until it touches the floor and then plays its fire
 * animation. Later phases go to the base phase logic. The method returns true as the break flag
 * when the next phase is disabled or has no animation.
 */
using UnityEngine;

public class appBossAction_Attack_Harpy : appBossAction_Attack
{
	//----------------------------------------------------------------
	// public
	
	/** constructor */
	public appBossAction_Attack_Harpy( appChara owner ) :
		base( "attack", owner )
	{
	}

	public appBossAction_Attack_Harpy( string name, appChara owner ) :
		base( name, owner )
	{
	}

	protected override bool UpdatePhase()
	{
		bool breakFlag = false;

		switch ( phase ) {
			case Phase.Start:
				boss.SetFall( true );
				if ( IsEnablePhase( Phase.StartLoop ) && HaveAnim( Phase.StartLoop ) ) {
					ChangePhase( Phase.StartLoop );
					PlayAnim( Phase.StartLoop );
				} else {
					breakFlag = true;
				}
				break;
			case Phase.StartLoop:
				// StartLoop waits here on every update until the floor hit test reports contact.
				// Falling is switched off before the Fire phase is chosen.
				if ( boss.GetFloorHitResult().isHit == true ) {
					boss.SetFall( false );

					if ( IsEnablePhase( Phase.Fire ) && HaveAnim( Phase.Fire ) ) {
						ChangePhase( Phase.Fire );
						PlayAnim( Phase.Fire );
					} else {
						breakFlag = true;
					}
				}
				break;
			default:
				breakFlag = base.UpdatePhase();
				break;
		}

		return breakFlag;
	}
}
