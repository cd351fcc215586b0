/*
 * Created by the weak-point rows and the NO_WEAKPOINT row; Execute has no body.
 */
using UnityEngine;

public class appGambitCommand_ChangeWeakPoint : appGambitCommand
{
	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );
	}

	public override void Execute( appObjectElement element )
	{
	}
};
