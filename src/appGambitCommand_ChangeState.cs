/*
 * Sets or clears one of four state option flags on the element itself rather than its owner. The
 * type picks both the flag and whether it turns on or off.
 */
using UnityEngine;

public class appGambitCommand_ChangeState : appGambitCommand
{
	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );
	}

	public override void Execute( appObjectElement element )
	{
		// The CO_CONTINUE and CO_WAIT_HERE rows also create this class, but no case matches them,
		// so Execute leaves the element as it is for those types.
		switch( m_Type )
		{
			case appGambitCommand.Type.STATE_1_ON:
				element.SetOption( appObjectElement.OPTION_STATE_1 );
				break;

			case appGambitCommand.Type.STATE_1_OFF:
				element.ResetOption( appObjectElement.OPTION_STATE_1 );
				break;
				
			case appGambitCommand.Type.STATE_2_ON:
				element.SetOption( appObjectElement.OPTION_STATE_2 );
				break;

			case appGambitCommand.Type.STATE_2_OFF:
				element.ResetOption( appObjectElement.OPTION_STATE_2 );
				break;

			case appGambitCommand.Type.STATE_3_ON:
				element.SetOption( appObjectElement.OPTION_STATE_3 );
				break;

			case appGambitCommand.Type.STATE_3_OFF:
				element.ResetOption( appObjectElement.OPTION_STATE_3 );
				break;

			case appGambitCommand.Type.STATE_4_ON:
				element.SetOption( appObjectElement.OPTION_STATE_4 );
				break;

			case appGambitCommand.Type.STATE_4_OFF:
				element.ResetOption( appObjectElement.OPTION_STATE_4 );
				break;
		}
	}
};
