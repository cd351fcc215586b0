/*
 * Knockback action for a character driven by received events. OnAction reads an event for
 * position, facing, hit stop and knockback settings, starts the knockback helper and sets
 * m_EnableAction. Update steps the helper and requests NUT once it finishes. IsActionChangeFrom
 * answers false for guard, anger, blow, dead and start, when there is no DAMAGE animation, or
 * before any event has arrived.
 */
using UnityEngine;

public class appCharaAction_MultiNockback : appCharaAction
{
	/*================================================================================
		list
	==================================================================================*/
	
	protected bool m_EnableAction;
	protected appCharaAction_Nockback.Execute m_Nockback = new appCharaAction_Nockback.Execute();

	/*================================================================================
		Constructor/Destructor
	==================================================================================*/
	
	public appCharaAction_MultiNockback( appChara owner ) : base( "nockback", appCharaAction.Type.NOCKBACK, owner )
	{
		m_Nockback.SetOwner( owner );
		SetSame( true );
		m_OwnerMulti = owner as appCharaMultiPlayer;
		return;
	}
	
	/*================================================================================
		Interface methods
	==================================================================================*/

	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize(controller) ){
			return false;
		}
		return true;
	}

	public override void Release()
	{
		base.Release();
	}
	
	public override void Update()
	{
		base.Update();

		if( !m_Nockback.Update() ){
			m_Owner.RequestAction( appCharaAction.Type.NUT );
			return;
		}
	}

	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeTo( actionType ) ){
			return false;
		}
		return true;
	}
	
	public override bool IsActionChangeFrom( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeFrom( actionType ) ){
			return false;
		}
		if( actionType == appCharaAction.Type.GUARD ){
			return false;
		}
		if( actionType == appCharaAction.Type.ANGER
		||  actionType == appCharaAction.Type.BLOW
		||  actionType == appCharaAction.Type.DEAD
		||  actionType == appCharaAction.Type.START ){
			return false;
		}
		if( !m_Owner.HasAnim( appCharaAnim.DAMAGE ) ){
			return false;
		}
		if( !m_EnableAction ){
			return false;
		}
		return true;
	}
	
	public override void OnAction( object obj )
	{
		appBattleEventData_ObjectActionPosDirc pd = (appBattleEventData_ObjectActionPosDirc)obj;
		if( pd != null ){
			// Without the immediate flag only the target point moves; the element's position is
			// left as it is.
			m_OwnerMulti.SetMovePoint( (Vector3)pd.pos );
			m_OwnerMulti.SetAttackPoint( (Vector3)pd.pos );
			if( pd.isDircRight ){
				m_Owner.SetDispDircRight();
			} else {
				m_Owner.SetDispDircLeft();
			}

			// Slot 0 times 0.01 is the hit stop time, so 20 gives 0.2. Slot 1 is the knockback
			// mode, and slot 2 is the direction, with 1 meaning right and any other value left. An
			// array of one or two values sets only the hit stop.
			if( pd.work != null ){
				if( pd.work.Length >= 1 ){
					m_OwnerMulti.SetMultiHitStop( pd.work[ 0 ] * 0.01f );
				}
				if( pd.work.Length >= 3 ){
					m_Nockback.SetMode( (appCharaAction_Nockback.Execute.Mode)pd.work[ 1 ] );
					// SetDirc comes after Begin, so the received direction is applied once the
					// helper has started.
					m_Nockback.Begin();
					m_Nockback.SetDirc( pd.work[ 2 ] == 1 ? Vector3.right : Vector3.left );
				}
			}
		}

		m_EnableAction = true;
	}

	public override void OnBegin()
	{
		base.OnBegin();
		m_Owner.PlayAnim( appCharaAnim.DAMAGE, 1.0f );
		m_Owner.ResetOperationTime();
	}

	public override void OnEnd()
	{
		base.OnEnd();
		m_Nockback.End();
		m_EnableAction = false;
	}
}
