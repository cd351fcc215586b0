/*
 * Revives the dead player objects of the local team, whatever the sending client. It carries no
 * fields, so count is 0, Serialize writes nothing and Deserialize consumes nothing.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Asks the receivers to revive the local player's characters. No payload.
/// </summary>
public class appBattleEventData_PlayerRevive : appBattleEventData.Request
{
	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.PLAYER_REVIVE;
		}
	}

	public override int code
	{
		get
		{
			return 123;
		}
	}

	public override int count
	{
		get
		{
			return 0;
		}
	}

	public override string ToString()
	{
		return "PlayerRevive";
	}

	public override void OnEvent()
	{
		// Without a local team there is nothing to revive.
		if (appTeamManager.localTeam == null)
		{
			return;
		}
		// For each player object that CallPlayerObject passes, only those reporting IsDead get
		// OnRevive, so living ones are left alone.
		appTeamManager.localTeam.CallPlayerObject(delegate(appObject obj)
		{
			if (obj.IsDead())
			{
				obj.OnRevive();
			}
		});
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_PlayerRevive();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_PlayerRevive
		{

		};
	}

	public override void Serialize(MemoryStream ms)
	{

	}

	public override int Deserialize(byte[] bytes, int n)
	{

		return this.count;
	}
}
