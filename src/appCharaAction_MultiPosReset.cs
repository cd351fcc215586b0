/*
 * Position reset for a character driven by received events. OnAction stores the received position
 * and GetResetPos returns it. The nested ExecuteMulti step, installed in the constructor in place
 * of the base step, moves the owner there through its move and attack points.
 */
using UnityEngine;

public class appCharaAction_MultiPosReset : appCharaAction_PosReset
{
	/*================================================================================
		list
	==================================================================================*/
	
	private Vector3 m_ResetPos;

	/*================================================================================
		Constructor/Destructor
	==================================================================================*/
	
	public appCharaAction_MultiPosReset( appChara owner ) : base( "posreset", appCharaAction.Type.POSRESET, owner )
	{
		m_PosReset = new ExecuteMulti();
		m_PosReset.SetAction( this );
		
		return;
	}
	
	/*================================================================================
		Interface methods
	==================================================================================*/

	public override void Update()
	{
		base.Update();
	}
	
	public override Vector3 GetResetPos()
	{
		return m_ResetPos;
	}

	public override void OnAction( object obj )
	{
		appBattleEventData_ObjectActionPosDirc pd = (appBattleEventData_ObjectActionPosDirc)obj;
		if( pd != null ){
			m_ResetPos = (Vector3)pd.pos;
		}
	}

	public override void OnBegin()
	{
		base.OnBegin();
	}

	public class ExecuteMulti : Execute
	{
		protected appCharaMultiPlayer m_OwnerMulti;

		public ExecuteMulti() : base()
		{
			return;
		}

		public override void SetAction( appCharaAction action )
		{
			m_Action = action;
			m_Owner = action.owner;
			m_OwnerMulti = action.ownerMulti;
		}

		public override void Update_On()
		{
			base.Update_On();
			m_OwnerMulti.SetMovePoint( m_Pos );
			m_OwnerMulti.SetAttackPoint( m_Pos );
			
			// The owner is placed at the stored move point, which SetMovePoint has already shifted
			// by the object layer offset, rather than at m_Pos itself.
			m_OwnerMulti.SetPos( m_OwnerMulti.GetMovePoint() );
		}
	}

	public override void OnEnd()
	{
		base.OnEnd();
	}
}
