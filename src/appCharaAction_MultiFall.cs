/*
 * Applies a received position and facing to a character in the fall action, leaving the fall
 * itself to the base fall action.
 */
using UnityEngine;

public class appCharaAction_MultiFall : appCharaAction_Fall
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/
	
	public appCharaAction_MultiFall( appChara owner ) : base(owner)
	{
		m_OwnerMulti = owner as appCharaMultiPlayer;
	}
	
	/*================================================================================
		Interface methods
	==================================================================================*/
	
	public override void OnAction( object obj )
	{
		appBattleEventData_ObjectActionPosDirc pd = (appBattleEventData_ObjectActionPosDirc)obj;
		if( pd != null ){
			// Passing true also moves the element to the point at once, so the falling body jumps
			// to the received spot.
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
