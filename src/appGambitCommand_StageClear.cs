/*
 * Execute sets m_Executed to true on its first call and has no other effect. Copy carries the flag
 * to duplicates.
 */
using UnityEngine;

public class appGambitCommand_StageClear : appGambitCommand
{
	bool m_Executed;

	public appGambitCommand_StageClear() : base()
	{
	}

	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );

		appGambitCommand_StageClear	c = cmd as appGambitCommand_StageClear;
		if( c != null )
		{
			m_Executed	= c.m_Executed;
		}
	}

	public override void Execute( appObjectElement element )
	{
		if( m_Executed == false )
		{
			m_Executed	= true;
		}
	}
};
