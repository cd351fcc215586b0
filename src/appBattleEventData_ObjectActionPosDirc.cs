/*
 * Forces an action on one object and hands it a position, a facing flag and an optional list of
 * ints. The record has a variable length. Sixteen bytes of index, action and position come first,
 * then one flag byte, then one count byte and four bytes per work entry. OnEvent runs the action's
 * OnAction with this request only when forcing the action succeeds. Deserialize limits the count
 * byte to what the buffer can hold.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class appBattleEventData_ObjectActionPosDirc : appBattleEventData.Request
{
	public int index;

	public int actionType;

	public Vector2 pos;

	public bool isDircRight;

	/// <summary>
	/// Optional extra ints for the action; null and empty mean the same on the wire.
	/// </summary>
	public int[] work;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.OBJECT_ACTION_POSDIRC;
		}
	}

	public override int code
	{
		get
		{
			return 107;
		}
	}

	public override int count
	{
		get
		{
			// 4 index + 4 actionType + 8 position + 1 flag + 1 count byte + 4 per work entry. For
			// example, three work entries give 18 + 12 = 30.
			return 4 + 4 + 4 + 4 + 1 + 1 + ((this.work != null) ? (this.work.Length * 4) : 0);
		}
	}

	public override string ToString()
	{
		string text = string.Concat(new object[]
		{
			"ObjectActionPosDirc: index=",
			this.index,
			", actionType=",
			this.actionType,
			", pos=",
			this.pos,
			", isDircRight=",
			this.isDircRight
		});
		if (this.work != null)
		{
			text += ", work=";
			for (int i = 0; i < this.work.Length; i++)
			{
				if (i > 0)
				{
					text += "-";
				}
				text += this.work[i];
			}
		}
		return text;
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
		if (!appObject.IsMultiReceive())
		{
			return;
		}
		// OnAction only runs when the forced action request succeeds; it receives this request and
		// reads pos, isDircRight and work from it.
		if (appObject.RequestActionForce(this.actionType))
		{
			sysActionBase action = appObject.GetAction(this.actionType);
			if (action != null)
			{
				action.OnAction(this);
			}
		}
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_ObjectActionPosDirc();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_ObjectActionPosDirc
		{
			index = this.GetCloneIndex(playerId, this.index),
			actionType = this.actionType,
			pos = this.pos,
			isDircRight = this.isDircRight,
			work = this.work
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		ms.Write(BitConverter.GetBytes(this.actionType), 0, 4);
		ms.Write(BitConverter.GetBytes(this.pos.x), 0, 4);
		ms.Write(BitConverter.GetBytes(this.pos.y), 0, 4);
		// BitConverter writes a bool as one byte, read back at offset 16.
		ms.Write(BitConverter.GetBytes(this.isDircRight), 0, 1);
		if (this.work == null || this.work.Length == 0)
		{
			// Null and empty work both write a zero count and no entries.
			ms.Write(BitConverter.GetBytes(0), 0, 1);
			return;
		}
		// Only the first of the length's four bytes is written, so the reader sees a one-byte
		// count from 0 to 255.
		ms.Write(BitConverter.GetBytes(this.work.Length), 0, 1);
		for (int i = 0; i < this.work.Length; i++)
		{
			ms.Write(BitConverter.GetBytes(this.work[i]), 0, 4);
		}
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n);
		this.actionType = BitConverter.ToInt32(bytes, n + 4);
		this.pos.x = BitConverter.ToSingle(bytes, n + 4 + 4);
		this.pos.y = BitConverter.ToSingle(bytes, n + 4 + 4 + 4);
		this.isDircRight = BitConverter.ToBoolean(bytes, n + 4 + 4 + 4 + 4);
		// Reads the count byte. It is capped at the number of whole ints left in the buffer after
		// this record's 18-byte header. For example, a 40-byte buffer at n 0 allows (40 - 18) / 4
		// = 5, so a count of 7 becomes 5.
		int num = (int)bytes[n + 4 + 4 + 4 + 4 + 1];
		int num2 = (bytes.Length - (n + 4 + 4 + 4 + 4 + 1 + 1)) / 4;
		if (num > num2)
		{
			num = num2;
		}
		if (num > 0)
		{
			// The work array is only replaced when at least one entry is read; otherwise work
			// keeps its previous value.
			this.work = new int[num];
			for (int i = 0; i < num; i++)
			{
				this.work[i] = BitConverter.ToInt32(bytes, n + 4 + 4 + 4 + 4 + 1 + 1 + i * 4);
			}
		}
		// Returns a length recomputed from work, so it equals the bytes read only when the count
		// needed no capping.
		return this.count;
	}
}
