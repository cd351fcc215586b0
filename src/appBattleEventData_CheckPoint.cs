/*
 * Records a checkpoint time on one team. The team is named by its index in the payload. The record
 * is 16 bytes: object index, team index, check kind and a float time. OnEvent looks the team up
 * directly and picks the team method from check. Values 1, 2, 3 and 6 record clear time, boss
 * appearance, boss escape and treasure; any other value does nothing.
 */
using System;
using System.IO;

public class appBattleEventData_CheckPoint : appBattleEventData.Request
{
	public int index;

	public int teamIndex;

	/// <summary>
	/// Check kind selecting which team record OnEvent updates, sent as a plain int.
	/// </summary>
	public int check;

	public float time;

	public string item;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.CHECKPOINT;
		}
	}

	public override int code
	{
		get
		{
			return 121;
		}
	}

	/// <summary>
	/// 16 bytes for every check value: four 4-byte fields.
	/// </summary>
	public override int count
	{
		get
		{
			if (this.check == 6)
			{
				return 16;
			}
			return 16;
		}
	}

	public override string ToString()
	{
		return "CheckPoint: index=" + this.index + ", type=" + this.check;
	}

	public override void OnEvent()
	{
		if (this.index == appObject.INDEX_INVALID)
		{
			return;
		}
		// An unknown team index yields no team and the event is dropped silently.
		appTeam team = appTeamManager.instance.GetTeam(this.teamIndex);
		if (team != null)
		{
			if (this.check == 1)
			{
				team.AddCheckPointClearTime(this.index, this.time);
			}
			else if (this.check == 2)
			{
				team.AddCheckPointBossAppear(this.index, this.time);
			}
			else if (this.check == 3)
			{
				team.AddCheckPointBossEscapeMulti_NotLocal(this.index, this.time);
			}
			else if (this.check == 6)
			{
				team.AddCheckPointTresure(this.index, this.time);
			}
		}
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_CheckPoint();
	}

	/// <summary>
	/// Only index is remapped for the player; teamIndex is copied as is.
	/// </summary>
	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_CheckPoint
		{
			index = this.GetCloneIndex(playerId, this.index),
			teamIndex = this.teamIndex,
			check = this.check,
			time = this.time,
			item = this.item
		};
	}

	/// <summary>
	/// Field order must match Deserialize offsets 0, 4, 8 and 12; item is not written.
	/// </summary>
	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		ms.Write(BitConverter.GetBytes(this.teamIndex), 0, 4);
		ms.Write(BitConverter.GetBytes(this.check), 0, 4);
		ms.Write(BitConverter.GetBytes(this.time), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n);
		this.teamIndex = BitConverter.ToInt32(bytes, n + 4);
		this.check = BitConverter.ToInt32(bytes, n + 8);
		this.time = BitConverter.ToSingle(bytes, n + 12);
		return this.count;
	}
}
