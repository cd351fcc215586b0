/*
 * Hides the owner for DISPOFF and shows it for DISPON, changing only visibility, without the
 * invincibility, hit and effect steps of the appear command.
 */
using UnityEngine;

public class appGambitCommand_Disp : appGambitCommand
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
			if( m_Type == appGambitCommand.Type.DISPOFF )
			{
				owner.SetDisp( false );
			}
			else if( m_Type == appGambitCommand.Type.DISPON )
			{
				owner.SetDisp( true );
			}
		}
	}
};
