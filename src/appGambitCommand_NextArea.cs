/*
 * Loads the area after the element's current one through its stage settings, at most once per
 * instance.
 */
using UnityEngine;

public class appGambitCommand_NextArea : appGambitCommand
{
	/// <summary>
	/// Latch that stops Execute from loading again. Copy carries it over, so a copy of a command
	/// that already ran stays inert.
	/// </summary>
	bool	m_Executed;

	public appGambitCommand_NextArea() : base()
	{
	}

	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );

		appGambitCommand_NextArea	c = cmd as appGambitCommand_NextArea;
		if( c != null )
		{
			m_Executed	= c.m_Executed;
		}
	}

	public override void Execute( appObjectElement element )
	{
		if( m_Executed == false )
		{
			appStageSetting	stageSetting = element.GetStageSetting();
			stageSetting.LoadNextArea( element.GetAreaInfo().index );
			m_Executed	= true;
		}
	}
};
