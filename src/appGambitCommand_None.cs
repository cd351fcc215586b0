/*
 * A command that does nothing. CreateCommand returns one, typed NONE, whenever it cannot resolve a
 * table row.
 */
using UnityEngine;

public class appGambitCommand_None : appGambitCommand
{
	public appGambitCommand_None() : base()
	{
	}

	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );
	}

	public override void Execute( appObjectElement element )
	{
	}
};
