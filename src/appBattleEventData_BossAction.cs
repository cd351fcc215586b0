/*
 * Carries one boss event between players as a 12-byte record of object index, event kind and a
 * float argument, and applies it when received. Serialize and Deserialize handle the three fields
 * in the same order, at offsets 0, 4 and 8. OnEvent splits the index into side, type and number
 * once. Each CallTeam callback then rebuilds an index from those parts and its team's object
 * layer. DIZZY and START handle the event themselves, and SYNC_ANGERVALUE does too. Every kind
 * except START and SYNC_ANGERVALUE ends at the boss character dispatch.
 */
using System;
using System.IO;
using UnityEngine;

public class appBattleEventData_BossAction : appBattleEventData.Request
{
	/// <summary>
	/// The kind travels as an int, so member order fixes the wire values: ATTACK is 0 and
	/// BERSERK_START is 5.
	/// </summary>
	public enum EventType
	{
		ATTACK,
		DIZZY,
		START,
		SYNC_ANGERVALUE,
		ANGER,
		BERSERK_START
	}

	public int index;

	public appBattleEventData_BossAction.EventType evType;

	/// <summary>
	/// Meaning depends on evType. It is the action number for ATTACK and the anger amount for
	/// SYNC_ANGERVALUE. For DIZZY it is compared with a fixed value.
	/// </summary>
	public float value;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.BOSS_ACTION;
		}
	}

	public override int code
	{
		get
		{
			return 127;
		}
	}

	public override int count
	{
		get
		{
			// Payload length in bytes: three 4-byte fields (index, evType, value).
			return 12;
		}
	}

	public override string ToString()
	{
		return "BossAction: eventType=" + this.evType + ", index=" + this.index + ", value=" + this.value;
	}

	public override void OnEvent()
	{
		if (this.index == appObject.INDEX_INVALID)
		{
			return;
		}
		appObjectLayer appObjectLayer = null;
		appObject.Side side = appObject.Side.NONE;
		appObject.Type type = appObject.Type.NONE;
		int n = 0;
		// The local layer is discarded. Only side, type and number are captured by the callbacks
		// below, so each team resolves the same boss in its own layer.
		appObjectUtil.GetIndex(this.index, out appObjectLayer, out side, out type, out n);
		if (this.evType == appBattleEventData_BossAction.EventType.DIZZY)
		{
			// With this value, index is overwritten with the index of a golem boss element in the
			// current area; if several match, the last in list order wins, and with none index
			// keeps its received value.
			if (this.value == 506f)
			{
				appStageSetting stageSetting = appTeamManager.localTeam.stageSetting;
				if (stageSetting != null)
				{
					appStageSetting.AreaInfo currentArea = stageSetting.GetCurrentArea();
					if (currentArea != null)
					{
						int count = currentArea.bossElements.Count;
						for (int i = 0; i < count; i++)
						{
							appCharaBossGolem appCharaBossGolem = currentArea.bossElements[i].GetOwner() as appCharaBossGolem;
							if (appCharaBossGolem != null)
							{
								this.index = currentArea.bossElements[i].GetIndex();
							}
						}
					}
				}
			}
			// DIZZY does not return here. Control continues to the final CallTeam, which still
			// uses the side, type and number decoded from the index as received, and calls
			// RequestSyncDizzy.
			appTeamManager.localTeam.AddCheckPointBossDizzy(this.index);
		}
		if (this.evType == appBattleEventData_BossAction.EventType.START)
		{
			// START keeps the largest anger seen among the matching boss elements and sends it
			// with BossSyncAngerValue. For example, anger 30 in one team and 45 in another sends
			// 45; with no match it sends 0.
			float angerMax = 0f;
			appTeamManager.instance.CallTeam(delegate(appTeam team)
			{
				appObjectLayer objectLayer = team.GetObjectLayer();
				int n2 = appObjectUtil.ConvIndex(objectLayer.index, side, type, n);
				appBossElement appBossElement = team.FindElement(n2) as appBossElement;
				if (appBossElement != null)
				{
					float anger = appBossElement.GetAnger();
					if (angerMax < anger)
					{
						angerMax = anger;
					}
				}
			});
			appBattleEvent.instance.BossSyncAngerValue(this.index, angerMax);
			return;
		}
		if (this.evType == appBattleEventData_BossAction.EventType.SYNC_ANGERVALUE)
		{
			appTeamManager.instance.CallTeam(delegate(appTeam team)
			{
				appObjectLayer objectLayer = team.GetObjectLayer();
				int n2 = appObjectUtil.ConvIndex(objectLayer.index, side, type, n);
				appBossElement appBossElement = team.FindElement(n2) as appBossElement;
				if (appBossElement != null)
				{
					// Raising only if bigger means a lower synced value never reduces a team's
					// existing anger.
					appBossElement.SetAngerValueIfBigger(this.value);
				}
			});
			return;
		}
		// Only ATTACK, ANGER, DIZZY and BERSERK_START reach this point. A team that is missing or
		// still loading is skipped, and only appCharaBoss objects react.
		appTeamManager.instance.CallTeam(delegate(appTeam o)
		{
			appObjectLayer objectLayer = o.GetObjectLayer();
			int index = appObjectUtil.ConvIndex(objectLayer.index, side, type, n);
			appObject appObject = appObjectUtil.FindMultiAlive(index);
			if (appObject != null)
			{
				appTeam team = appObject.GetTeam();
				if (team == null || team.IsLoad())
				{
					return;
				}
				appCharaBoss appCharaBoss = appObject as appCharaBoss;
				if (appCharaBoss != null)
				{
					switch (this.evType)
					{
					case appBattleEventData_BossAction.EventType.ATTACK:
					{
						appCharaBoss.bossElem.SetSyncActionRequested(true);
						// The float is truncated to an int, so 3.9 requests action 3.
						int action = (int)this.value;
						appCharaBoss.RequestSyncAction(action);
						break;
					}
					case appBattleEventData_BossAction.EventType.ANGER:
						appCharaBoss.RequestSyncAnger();
						break;
					case appBattleEventData_BossAction.EventType.DIZZY:
						appCharaBoss.RequestSyncDizzy();
						break;
					case appBattleEventData_BossAction.EventType.BERSERK_START:
						appCharaBoss.RequestSyncBerserk();
						break;
					}
				}
			}
		});
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_BossAction();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_BossAction
		{
			index = this.GetCloneIndex(playerId, this.index),
			evType = this.evType,
			value = this.value
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		ms.Write(BitConverter.GetBytes((int)this.evType), 0, 4);
		ms.Write(BitConverter.GetBytes(this.value), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n);
		this.evType = (appBattleEventData_BossAction.EventType)BitConverter.ToInt32(bytes, n + 4);
		this.value = BitConverter.ToSingle(bytes, n + 8);
		// Returns the fixed 12 so the caller can advance past this record.
		return this.count;
	}
}
