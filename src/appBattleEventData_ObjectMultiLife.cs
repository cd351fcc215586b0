/*
 * Sets an element's shared life to an absolute value and passes the attacker as a player id.
 * Receivers take the sender's value directly, unlike the damage event, which subtracts an amount
 * from the local life.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Sets the shared (multi-life) life of an object to an absolute value. The payload is 12 bytes: index, attacker player id and the life.
/// </summary>
public class appBattleEventData_ObjectMultiLife : appBattleEventData.Request
{
	public int index;

	public int attacker;

	public float value;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.OBJECT_MULTILIFE;
		}
	}

	public override int code
	{
		get
		{
			return 113;
		}
	}

	public override int count
	{
		get
		{
			return 12;
		}
	}

	public override string ToString()
	{
		return "ObjectMultiLife:" + " index=" + this.index + " attacker=" + this.attacker + " value=" + this.value;
	}

	public override void OnEvent()
	{
		if (this.index == appObject.INDEX_INVALID)
		{
			return;
		}
		// Unlike the damage event, dead elements are not skipped here. Only a missing element
		// drops the message.
		appObjectElement element = appObjectUtil.FindElement(this.index);
		if (element == null)
		{
			return;
		}
		// The life is replaced with the received value, not reduced by it. For example, value 40
		// sets the life to 40 whatever it was locally.
		element.SetLife(this.attacker, this.value, false);
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_ObjectMultiLife();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		// Clone moves only the element index. The attacker id stays as it was sent.
		return new appBattleEventData_ObjectMultiLife
		{
			index = this.GetCloneIndex(playerId, this.index),
			attacker = this.attacker,
			value = this.value
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		// The layout is index, attacker and value at offsets 0, 4 and 8, read back in the same
		// order by Deserialize.
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		ms.Write(BitConverter.GetBytes(this.attacker), 0, 4);
		ms.Write(BitConverter.GetBytes(this.value), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n + 0);
		this.attacker = BitConverter.ToInt32(bytes, n + 4);
		this.value = BitConverter.ToSingle(bytes, n + 8);
		return this.count;
	}
}
