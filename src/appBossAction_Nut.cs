/*
 * Keeps a boss in its idle animation. It pauses the boss while the game waits for a continue or is
 * over, and requests the anger action once the boss is angry.
 */
using UnityEngine;

public class appBossAction_Nut : appBossAction
{
	public appBossAction_Nut(appChara owner) : base("nut", appBossAction.Type.NUT, owner)
	{
	}

	public override bool Initialize(sysActionController controller)
	{
		return base.Initialize(controller);
	}

	public override void Release()
	{
		base.Release();
	}

	public override void Update()
	{
		// While a continue is pending or the game is over, the owner's action is paused and the
		// base update is skipped.
		if (this.boss.GameMainView.IsGameContinue() || appGameMainView.IsGameOver())
		{
			if (!this.m_Owner.IsActionPause())
			{
				this.m_Owner.SetActionPause(true);
			}
			return;
		}
		base.Update();
		if (this.boss.isAnger)
		{
			this.boss.RequestAction(appBossAction.Type.ANGER);
		}
	}

	public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		return base.IsActionChangeTo(actionType);
	}

	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		return base.IsActionChangeFrom(actionType);
	}

	public override void OnBegin()
	{
		base.OnBegin();
		// Before the boss has appeared, the appear loop is used when present; afterwards NUT is
		// played only if it is not already playing, so it is not restarted.
		if (this.bossActGrp.IsAppeared())
		{
			if (this.m_Owner.GetAnim() != appCharaAnim.NUT)
			{
				this.m_Owner.PlayAnim(appCharaAnim.NUT, 1f);
			}
		}
		else
		{
			string anim = appCharaAnim.NUT;
			if (this.m_Owner.HasAnim("appear_loop"))
			{
				anim = "appear_loop";
			}
			this.m_Owner.PlayAnim(anim, 1f);
		}
	}

	public override void OnEnd()
	{
		base.OnEnd();
	}
}
