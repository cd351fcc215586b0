/*
 * Applies a continue for the local side and carries no payload. OnEvent sets the local player back
 * to GAMING and revives each player object. It adds each player element's full maximum anger and
 * raises the shared rescue count by one. If the current area's first boss element is owned by an
 * appCharaBossActGrp, it then resets that boss's action group.
 */
using System;
using System.IO;

public class appBattleEventData_Continue : appBattleEventData.Request
{
	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.CONTINUE;
		}
	}

	public override int code
	{
		get
		{
			return 125;
		}
	}

	public override int count
	{
		get
		{
			// No payload: Serialize writes nothing and Deserialize consumes zero bytes.
			return 0;
		}
	}

	public override string ToString()
	{
		return "Continue: ";
	}

	public override void OnEvent()
	{
		appTeamManager.localPlayer.SetState(appTeamPlayer.State.GAMING);
		appTeamManager.instance.CallPlayerObject(delegate(appObject p)
		{
			p.OnRevive();
		});
		appTeamManager.instance.CallPlayerElement(delegate(appCharaElement p)
		{
			// Adds the maximum rather than setting it, so the result depends on how AddAnger
			// limits the total.
			p.AddAnger(p.param.GetAngerMax());
		});
		// Each processed continue event raises the rescue count by exactly one, so applying the
		// same event twice counts twice.
		appTeamManager.instance.SetRescueNum(appTeamManager.instance.GetRescueNum() + 1);
		appStageSetting stageSetting = appTeamManager.localTeam.stageSetting;
		if (stageSetting != null)
		{
			appStageSetting.AreaInfo currentArea = stageSetting.GetCurrentArea();
			// Only the first boss element of the current area is checked; the null and empty
			// checks guard the indexing.
			if (currentArea != null && currentArea.bossElements != null && currentArea.bossElements.Count > 0)
			{
				appBossElement appBossElement = currentArea.bossElements[0] as appBossElement;
				if (appBossElement != null)
				{
					appCharaBossActGrp appCharaBossActGrp = appBossElement.GetOwner() as appCharaBossActGrp;
					if (appCharaBossActGrp != null)
					{
						appCharaBossActGrp.ResetActionGroup();
					}
				}
			}
		}
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_Continue();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_Continue();
	}

	public override void Serialize(MemoryStream ms)
	{
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		return 0;
	}
}
