/*
 * Start action that keeps the boss as an undamageable corpse until it is woken. Begin plays the
 * corpse animation and raises the appear event. Update then waits for the wake-up request before
 * reviving, roaring and re-enabling hits, and requests NUT when the roar ends. Owners of another
 * class skip the wait, and ending clears the wake-up request.
 */
using UnityEngine;

public class appGashaBossAction_Start : appBossAction
{
	enum Phase {
		RequestWait = 0,
		Animation = 1,
		End = 2,
	}

	Phase m_Phase;
	appCharaBossGashadokuro m_OwnerUndead = null;


	/**
	 * constructor
	 */
	public appGashaBossAction_Start( appChara owner ) :
		base( "roar", appBossAction.Type.START, owner )
	{
	}


	/**
	 *	更新.
	 */
	public override void Update()
	{
		base.Update();

		switch ( m_Phase ) {
		case Phase.RequestWait:
			// An owner that is not the reviving boss class revives at once on the first update.
			if ( m_OwnerUndead == null || m_OwnerUndead.isRequestWakeup == true ) {
			} else {
				break;
			}

			m_Owner.SetRevive();
			m_Owner.PlayAnim( "roar" );
			m_Phase = Phase.Animation;
			m_Owner.SetDamageHitEnable( true );
			m_Owner.SetAttackHitEnable( true );
			break;
		case Phase.Animation:
			if ( m_Owner.IsAnimEnd() == true ) {
				m_Owner.RequestAction( appCharaAction.Type.NUT );
				m_Phase = Phase.End;
			}
			break;
		case Phase.End:
			break;
		}
	}

	public override void OnUpdate()
	{
		// OnUpdate advances the action timer itself and then calls Update.
		m_TimerPrev = m_Timer;
		m_Timer += sysTimerManager.DeltaTime;
		Update();
	}

	/**
	 * 開始
	 */
	public override void OnBegin()
	{
		base.OnBegin();

		m_Owner.element.OnGambitEvent( appGambitCondition.Type.OBJECT_APPEAR );
		m_OwnerUndead = m_Owner as appCharaBossGashadokuro;
		m_Phase = Phase.RequestWait;
		m_Owner.PlayAnim( "corpse" );
		m_Owner.SetDamageHitEnable(false);
	}

	/**
	 * 終了
	 */
	public override void OnEnd()
	{
		base.OnEnd();
		if ( m_OwnerUndead != null ) {
			m_OwnerUndead.ResetRequestWakeup();
		}
	}
}
