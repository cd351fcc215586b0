/*
 * Death action for the reviving boss. It plays the collapse animation, raises the object-dead
 * gambit condition, removes buffs on begin and on each update, and requests START when the
 * animation ends. On end it clears option state 1 and restores full life.
 */
using UnityEngine;

public class appGashaBossAction_Dead : appBossAction
{
	/**
	 * constructor
	 */
	public appGashaBossAction_Dead( appChara owner ) :
		base( "dead", appBossAction.Type.DEAD, owner )
	{
	}


	/**
	 *	更新.
	 */
	public override void Update()
	{
		base.Update();

		boss.OnDeadRemoveBuff();

			if ( m_Owner.IsAnimEnd() == true ) {
				m_Owner.RequestAction( appBossAction.Type.START );
			}
	}


	/**
	 *	オブジェクトのアップデートをストップする.
	 */
	public override bool IsUpdatePause()
	{
		// Returning false keeps the object updating during this action.
		return false;
	}


	/**
	 * 開始
	 */
	public override void OnBegin()
	{
		base.OnBegin();

		boss.OnDeadRemoveBuff();

		m_Owner.PlayAnim( "collapse" );
		m_Owner.UpdateGambitForce( appGambitCondition.Type.OBJECT_DEAD );
		m_Owner.element.gambit.ConditionReset();
	}

	/**
	 * 終了
	 */
	public override void OnEnd()
	{
		base.OnEnd();
		m_Owner.element.ResetOption( appObjectElement.OPTION_STATE_1 );
		m_Owner.SetLife( m_Owner.GetLifeMax(), true );
	}
}
