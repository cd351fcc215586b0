/*
 * Carries an energy bomb event as a 28-byte record: event kind, team index, start and end
 * positions, and a level. Only FIRE does anything when received. It looks up the team by index and
 * fires a bomb between the two positions at that level. ADD and SHARE still serialize fully and
 * get their own codes.
 */
using System;
using System.IO;
using UnityEngine;

public class appBattleEventData_EnergyBomb : appBattleEventData.Request
{
	public enum EventType
	{
		/// <summary>
		/// Wire values follow member order: ADD 0, FIRE 1, SHARE 2.
		/// </summary>
		ADD,
		FIRE,
		SHARE
	}

	public appBattleEventData_EnergyBomb.EventType evType;

	public int teamIndex;

	public Vector2 posS;

	public Vector2 posE;

	public int level;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.ENERGYBOMB;
		}
	}

	public override int code
	{
		get
		{
			// The code varies with the kind; a value outside the enum yields 0.
			switch (this.evType)
			{
			case appBattleEventData_EnergyBomb.EventType.ADD:
				return 118;
			case appBattleEventData_EnergyBomb.EventType.FIRE:
				return 119;
			case appBattleEventData_EnergyBomb.EventType.SHARE:
				return 120;
			default:
				return 0;
			}
		}
	}

	public override int count
	{
		get
		{
			// 28 bytes: evType, teamIndex, four position floats and level, each 4 bytes.
			return 28;
		}
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"EnergyBomb: eventType=",
			this.evType,
			", teamIndex=",
			this.teamIndex,
			", posS=",
			this.posS,
			", posE=",
			this.posE,
			", level=",
			this.level
		});
	}

	public override void OnEvent()
	{
		// ADD, SHARE and any unknown kind return without effect.
		switch (this.evType)
		{
		default:
			return;
		case appBattleEventData_EnergyBomb.EventType.FIRE:
		{
			appTeam team = appTeamManager.instance.GetTeam(this.teamIndex);
			if (team != null)
			{
				// An unknown team index skips the fire silently.
				team.FireEnergyBombMulti(this.posS, this.posE, this.level);
			}
			return;
		}
		}
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_EnergyBomb();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		// teamIndex is copied without remapping for the player.
		return new appBattleEventData_EnergyBomb
		{
			evType = this.evType,
			teamIndex = this.teamIndex,
			posS = this.posS,
			posE = this.posE,
			level = this.level
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes((int)this.evType), 0, 4);
		ms.Write(BitConverter.GetBytes(this.teamIndex), 0, 4);
		// Each Vector2 is written as two separate floats, x before y, matching offsets 8 to 20 on
		// read.
		ms.Write(BitConverter.GetBytes(this.posS.x), 0, 4);
		ms.Write(BitConverter.GetBytes(this.posS.y), 0, 4);
		ms.Write(BitConverter.GetBytes(this.posE.x), 0, 4);
		ms.Write(BitConverter.GetBytes(this.posE.y), 0, 4);
		ms.Write(BitConverter.GetBytes(this.level), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.evType = (appBattleEventData_EnergyBomb.EventType)BitConverter.ToInt32(bytes, n);
		this.teamIndex = BitConverter.ToInt32(bytes, n + 4);
		this.posS.x = BitConverter.ToSingle(bytes, n + 8);
		this.posS.y = BitConverter.ToSingle(bytes, n + 12);
		this.posE.x = BitConverter.ToSingle(bytes, n + 16);
		this.posE.y = BitConverter.ToSingle(bytes, n + 20);
		this.level = BitConverter.ToInt32(bytes, n + 24);
		return this.count;
	}
}
