/*
 * Switches the owner between ground and air movement. MOVE_GROUND acts only when the owner is in
 * air mode, and any other type acts only when it is in ground mode.
 */
using UnityEngine;

public class appGambitCommand_MoveMode : appGambitCommand
{
	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );
	}

	public override void Execute( appObjectElement element )
	{
		appObject	owner = element.GetOwner();
		if( owner != null )
		{
			if( m_Type == appGambitCommand.Type.MOVE_GROUND )
			{
				if( owner.isAirMode == true )
				{
					owner.SetMoveModeGround();
				}
			}
			else
			{
				if( owner.isGroundMode == true )
				{
					owner.SetMoveModeAir();
				}
			}
		}
	}
};
