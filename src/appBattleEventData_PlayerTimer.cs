/*
 * Carries only its type and code. Count is 0, Serialize writes nothing, Deserialize reads nothing
 * and OnEvent changes nothing locally.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Revive timer tick from another client. No payload; nothing to apply locally.
/// </summary>
public class appBattleEventData_PlayerTimer : appBattleEventData.Request
{
	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.PLAYER_TIMER;
		}
	}

	public override int code
	{
		get
		{
			return 124;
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
		return "PlayerTimer:";
	}

	public override void OnEvent()
	{
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_PlayerTimer();
	}

	/// <summary>
	/// Clone returns a new empty instance, not this one.
	/// </summary>
	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_PlayerTimer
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
