/*
 * Adds one death to the team of the player named by id when received. Clone copies the id
 * unchanged, because it names a player, not an object, so there is no layer to move.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Reports that a player has died. The payload is 4 bytes: the player id.
/// </summary>
public class appBattleEventData_PlayerDead : appBattleEventData.Request
{
	public int id;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.PLAYER_DEAD;
		}
	}

	public override int code
	{
		get
		{
			return 122;
		}
	}

	public override int count
	{
		get
		{
			return 4;
		}
	}

	public override string ToString()
	{
		return "PlayerDead:" + " id=" + this.id;
	}

	public override void OnEvent()
	{
		// Without a team manager the message is dropped.
		if (appTeamManager.instance == null)
		{
			return;
		}
		appTeamPlayer player = appTeamManager.instance.GetPlayer(this.id);
		// An unknown player, or a player with no team, also drops the message, so no count is
		// added.
		if (player == null || player.GetTeam() == null)
		{
			return;
		}
		player.GetTeam().AddDeadCount();
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_PlayerDead();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_PlayerDead
		{
			id = this.id
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		// Writes the 4-byte player id that Deserialize reads at offset n.
		ms.Write(BitConverter.GetBytes(this.id), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.id = BitConverter.ToInt32(bytes, n + 0);
		return this.count;
	}
}
