/*
 * Adds a condition entry to a boss on every team, carried as a 28-byte record of object index,
 * sender, add mode, condition type and three floats. OnEvent splits the received index once into
 * side, type and number. Each CallTeam callback rebuilds the index against its team's object layer
 * and looks up the live object. It skips a team that is missing or still loading, and otherwise
 * adds the condition there.
 */
using System;
using System.IO;
using UnityEngine;

public class appBattleEventData_BossCondition : appBattleEventData.Request
{
	public int index;

	public int sender;

	public int mode;

	public int buf;

	public float time;

	public float interval;

	public float value;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.BOSS_CONDITION;
		}
	}

	public override int code
	{
		get
		{
			return 131;
		}
	}

	public override int count
	{
		get
		{
			// 28 bytes: four 4-byte ints (index, sender, mode, buf) followed by three 4-byte
			// floats (time, interval, value).
			return 28;
		}
	}

	public override string ToString()
	{
		// The printed type is the request type property; mode, buf, time and interval are not
		// shown.
		return string.Concat(new object[]
		{
			"BossCondition: index=",
			this.index,
			", sender=",
			this.sender,
			", type=",
			this.type,
			", value=",
			this.value
		});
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
		appObjectUtil.GetIndex(this.index, out appObjectLayer, out side, out type, out n);
		// The same boss exists once per team, so the index must be rebuilt from the decoded parts
		// for each team's layer rather than used as received.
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
				// mode and buf travel as raw ints and are cast back to appCondition.AddMode and
				// appCondition.Type here, so sender and receiver must share the enum numbering.
				appObject.condition.Add(this.sender, (appCondition.AddMode)this.mode, (appCondition.Type)this.buf, this.time, this.interval, this.value, null, true);
			}
		});
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_BossCondition();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_BossCondition
		{
			index = this.GetCloneIndex(playerId, this.index),
			sender = this.sender,
			mode = this.mode,
			buf = this.buf,
			time = this.time,
			interval = this.interval,
			value = this.value
		};
	}

	/// <summary>
	/// Write order must match the Deserialize offsets 0, 4, 8, 12, 16, 20 and 24.
	/// </summary>
	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		ms.Write(BitConverter.GetBytes((int)this.sender), 0, 4);
		ms.Write(BitConverter.GetBytes(this.mode), 0, 4);
		ms.Write(BitConverter.GetBytes(this.buf), 0, 4);
		ms.Write(BitConverter.GetBytes(this.time), 0, 4);
		ms.Write(BitConverter.GetBytes(this.interval), 0, 4);
		ms.Write(BitConverter.GetBytes(this.value), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n);
		this.sender = BitConverter.ToInt32(bytes, n + 4);
		this.mode = BitConverter.ToInt32(bytes, n + 8);
		this.buf = BitConverter.ToInt32(bytes, n + 12);
		this.time = BitConverter.ToSingle(bytes, n + 16);
		this.interval = BitConverter.ToSingle(bytes, n + 20);
		this.value = BitConverter.ToSingle(bytes, n + 24);
		return this.count;
	}
}
