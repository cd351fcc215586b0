/*
 * Applies a received position and facing to a character in the jump action; the jump motion itself
 * comes from the base jump action.
 */
using UnityEngine;

public class appCharaAction_MultiJump : appCharaAction_Jump
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/
	
	public appCharaAction_MultiJump( appChara owner ) : base( owner )
	{
		return;
	}
	
	/*================================================================================
		Interface methods
	==================================================================================*/
	
	public override void OnAction( object obj )
	{
		// A direct cast: a null event gives null and skips the update, while an object of another
		// type throws.
		appBattleEventData_ObjectActionPosDirc pd = (appBattleEventData_ObjectActionPosDirc)obj;
		if( pd != null ){
			m_OwnerMulti.SetMovePoint( (Vector3)pd.pos, true );
			m_OwnerMulti.SetAttackPoint( (Vector3)pd.pos );
			if( pd.isDircRight ){
				m_Owner.SetDispDircRight();
			} else {
				m_Owner.SetDispDircLeft();
			}
		}
	}
}
