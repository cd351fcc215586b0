/*
 * Harpy death action. On begin it sets the static flag on either harpy boss class. Each update it
 * skips from the backward start phase to its end phase and, unless the boss escapes, destroys the
 * element once the dead animation has ended.
 */
using UnityEngine;

public class appBossAction_Dead_Harpy : appBossAction_Dead
{
	//----------------------------------------------------------------
	// public
	
	/** constructor */
	public appBossAction_Dead_Harpy( appChara owner ) :
		base( owner )
	{
	}


	/**
	 *	更新.
	 */
	override public void Update()
	{
		base.Update();

		// 今アニメーションが終わっているなら、アニメーション終了にしてしまおう.
		if ( m_Phase == PROC_ID.BACKWARD_START ) {
			m_Phase = PROC_ID.BACKWARD_END;
		}

			// 逃げるなら消滅しない.
		if ( m_IsEscape == false ) {
			// Destroy runs only while the dead animation itself is playing, so an earlier
			// animation that has ended does not remove the boss.
			if ( m_Owner.animation.GetAnim() == GetDeadAnimName() ) {
				if ( m_Owner.IsAnimEnd() == true ) {
					m_Owner.element.Destroy();
				}
			}
		}
	}


	/**
	 * 開始.
	 */
	public override void OnBegin()
	{
		appCharaBossHarpy owner = m_Owner as appCharaBossHarpy;
		if ( owner != null ) {
			owner.FlagStatic = true;
		}
		appCharaBossHarpySubsp subsp_owner = m_Owner as appCharaBossHarpySubsp;
		if ( subsp_owner != null ) {
			subsp_owner.FlagStatic = true;
		}

		base.OnBegin();
	}

}
