/*
 * Adds a condition entry to one object, using a 28-byte record: object index, sender, add mode,
 * condition type, time, interval and value. OnEvent uses the received index directly, with no
 * per-team rebuild and no team-loading check. It finds the live object and adds the condition to
 * it. Clone remaps the index for a given player.
 */
using System;
using System.IO;

public class appBattleEventData_ObjectCondition : appBattleEventData.Request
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
			return appBattleEventData.Type.OBJECT_CONDITION;
		}
	}

	public override int code
	{
		get
		{
			return 112;
		}
	}

	public override int count
	{
		get
		{
			// 28 bytes: four 4-byte ints then three 4-byte floats.
			return 28;
		}
	}

	public override string ToString()
	{
		// The printed type is the request type property, not buf or mode.
		return string.Concat(new object[]
		{
			"ObjectCondition: index=",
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
		if (this.index == global::appObject.INDEX_INVALID)
		{
			return;
		}
		appObject appObject = appObjectUtil.FindMultiAlive(this.index);
		if (appObject == null)
		{
			return;
		}
		// mode and buf are cast back to appCondition.AddMode and appCondition.Type, so both sides
		// must share those enum numberings. The remaining arguments are passed as fixed null and
		// true.
		appObject.condition.Add(this.sender, (appCondition.AddMode)this.mode, (appCondition.Type)this.buf, this.time, this.interval, this.value, null, true);
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_ObjectCondition();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_ObjectCondition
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
	/// Write order must match Deserialize offsets 0 through 24 in steps of 4.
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
		// Returns the fixed 28 so the caller can advance to the next record.
		return this.count;
	}
}
