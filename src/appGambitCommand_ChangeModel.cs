/*
 * Switches a living owner's model by type: MODEL_DEFAULT selects model 0, MODEL_A model 1 and
 * MODEL_B model 2. A dead or missing owner is left unchanged.
 */
using UnityEngine;

public class appGambitCommand_ChangeModel : appGambitCommand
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
			if( owner.IsAlive() == true )
			{
				if( m_Type == appGambitCommand.Type.MODEL_DEFAULT )
				{
					owner.ChangeModel( 0, true );
				}
				else if( m_Type == appGambitCommand.Type.MODEL_A )
				{
					owner.ChangeModel( 1, true );
				}
				else if( m_Type == appGambitCommand.Type.MODEL_B )
				{
					owner.ChangeModel( 2, true );
				}
			}
		}
	}
};
