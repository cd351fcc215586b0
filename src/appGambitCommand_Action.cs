/*
 * Shared by many table rows, including the attack, movement and numbered action rows. Execute
 * passes the command's type to the owner's OnGambitEvent, or does nothing without an owner.
 */
using UnityEngine;

public class appGambitCommand_Action : appGambitCommand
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
			owner.OnGambitEvent( m_Type );
		}
	}
};
