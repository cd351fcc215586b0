/*
 * Sends one of three battle-progress events as a 16-byte record: kind, two ints and a float.
 * OnEvent dispatches on the kind to set a team's battle time, mark an area ready, or record a wave
 * clear. A wave clear also sets the team's battle time and the area's time, then asks for master
 * scores. NONE and unknown kinds do nothing.
 */
using System;
using System.IO;

public class appBattleEventData_GameEvent : appBattleEventData.Request
{
	public enum EventType
	{
		/// <summary>
		/// Wire values follow member order: NONE 0 through WAVE_CLEAR 3.
		/// </summary>
		NONE,
		SET_TIME,
		WAVE_START,
		WAVE_CLEAR
	}

	public appBattleEventData_GameEvent.EventType evType;

	/// <summary>
	/// i1 holds the team index for all three handled kinds; i2 is an area index where -1 means
	/// none; f1 is a time.
	/// </summary>
	public int i1;

	public int i2;

	public float f1;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.GAMEEVENT;
		}
	}

	public override int code
	{
		get
		{
			return 129;
		}
	}

	public override int count
	{
		get
		{
			return 16;
		}
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"GameEvent: evType=",
			this.evType,
			", i1=",
			this.i1,
			", i2=",
			this.i2,
			", f1=",
			this.f1
		});
	}

	public override void OnEvent()
	{
		switch (this.evType)
		{
		case appBattleEventData_GameEvent.EventType.SET_TIME:
			this.OnEvent_SetTime();
			return;
		case appBattleEventData_GameEvent.EventType.WAVE_START:
			this.OnEvent_WaveStart();
			return;
		case appBattleEventData_GameEvent.EventType.WAVE_CLEAR:
			this.OnEvent_WaveClear();
			return;
		default:
			return;
		}
	}

	private void OnEvent_SetTime()
	{
		appTeam team = appTeamManager.instance.GetTeam(this.i1);
		if (team != null)
		{
			team.SetBattleTime(this.f1);
		}
	}

	private void OnEvent_WaveStart()
	{
		appTeam team = appTeamManager.instance.GetTeam(this.i1);
		// WAVE_START with area -1 is ignored even when the team exists.
		if (team != null && this.i2 != -1)
		{
			team.SetAreaReady(this.i2);
		}
	}

	private void OnEvent_WaveClear()
	{
		appTeam team = appTeamManager.instance.GetTeam(this.i1);
		if (team != null)
		{
			team.SetBattleTime(this.f1);
			// The battle time is set even when there is no area, so f1 still applies with i2 -1.
			if (this.i2 != -1)
			{
				team.SetAreaTime(this.i2, this.f1);
			}
		}
		// Runs whether or not the team was found, and receives i2 even when it is -1.
		appBattleEvent.instance.MasterScore_HostOnly(this.i2);
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_GameEvent();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		appBattleEventData_GameEvent appBattleEventData_GameEvent = new appBattleEventData_GameEvent();
		// For the handled kinds i1 is a team index and is remapped through GetCloneTeam. Other
		// kinds copy i1 unchanged; evType, i2 and f1 are copied the same way in both branches.
		if (this.evType == appBattleEventData_GameEvent.EventType.SET_TIME || this.evType == appBattleEventData_GameEvent.EventType.WAVE_START || this.evType == appBattleEventData_GameEvent.EventType.WAVE_CLEAR)
		{
			appBattleEventData_GameEvent.evType = this.evType;
			appBattleEventData_GameEvent.i1 = this.GetCloneTeam(playerId, this.i1);
			appBattleEventData_GameEvent.i2 = this.i2;
			appBattleEventData_GameEvent.f1 = this.f1;
		}
		else
		{
			appBattleEventData_GameEvent.evType = this.evType;
			appBattleEventData_GameEvent.i1 = this.i1;
			appBattleEventData_GameEvent.i2 = this.i2;
			appBattleEventData_GameEvent.f1 = this.f1;
		}
		return appBattleEventData_GameEvent;
	}

	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes((int)this.evType), 0, 4);
		ms.Write(BitConverter.GetBytes(this.i1), 0, 4);
		ms.Write(BitConverter.GetBytes(this.i2), 0, 4);
		ms.Write(BitConverter.GetBytes(this.f1), 0, 4);
	}

	/// <summary>
	/// Offsets 0, 4, 8, 12 mirror the Serialize order.
	/// </summary>
	public override int Deserialize(byte[] bytes, int n)
	{
		this.evType = (appBattleEventData_GameEvent.EventType)BitConverter.ToInt32(bytes, n);
		this.i1 = BitConverter.ToInt32(bytes, n + 4);
		this.i2 = BitConverter.ToInt32(bytes, n + 8);
		this.f1 = BitConverter.ToSingle(bytes, n + 12);
		return this.count;
	}
}
