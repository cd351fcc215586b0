/*
 * Changes the damage-hit option on the element itself. The flag is a disable option, so
 * DAMAGEHIT_ON clears it and DAMAGEHIT_OFF sets it.
 */
using UnityEngine;

public class appGambitCommand_ChangeOption : appGambitCommand
{
	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );
	}

	public override void Execute( appObjectElement element )
	{
		switch( m_Type )
		{
			case appGambitCommand.Type.DAMAGEHIT_ON:
				element.ResetOption( appObjectElement.OPTION_DAMAGEHIT_DISABLE );
				break;

			case appGambitCommand.Type.DAMAGEHIT_OFF:
				element.SetOption( appObjectElement.OPTION_DAMAGEHIT_DISABLE );
				break;
		}
	}
};
