/*
 * Makes sure one object named Bugsnag exists, creating it from a Resources prefab if none is
 * found, and rewrites the Bugsnag custom tab with the game version and a user id.
 */
using UnityEngine;

public static class appBugsnagSetup
{
	private static readonly string OBJECT_NAME = "Bugsnag";
	private static readonly string RESOURCES_PATH = "Prefabs/Bugsnag/Bugsnag";

	public static void CreateInstance()
	{
		GameObject obj = GameObject.Find( OBJECT_NAME );
		if( obj == null )
		{
			Object res = Resources.Load( RESOURCES_PATH );
			if( res != null )
			{
				obj = Object.Instantiate( res ) as GameObject;
				if( obj != null )
				{
					obj.name = OBJECT_NAME;
				}
			}
		}
	}

	public static void RefreshCustomTag( long id, string name )
	{
		if( Bugsnag.isValid )
		{
			// Clearing the tab first removes keys left over from an earlier call.
			Bugsnag.ClearTab( "custom" );
			Bugsnag.AddToTab( "custom", "version", appGameManager.VERSION );
			Bugsnag.AddToTab( "custom", "user_id", id.ToString() );
		}
	}
}
