/*
 * Carries one hit of damage: a target index, an optional sender index and an amount. On receipt
 * the amount is subtracted from the target element's current life.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Applies damage dealt on another client. The payload is 12 bytes: index, sender index (-1 for none) and the damage.
/// </summary>
public class appBattleEventData_ObjectDamage : appBattleEventData.Request
{
	public int index;

	public int senderIndex;

	public float value;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.OBJECT_DAMAGE;
		}
	}

	public override int code
	{
		get
		{
			return 102;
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
		return "ObjectDamage:" + " index=" + this.index + " senderIndex=" + this.senderIndex + " value=" + this.value;
	}

	public override void OnEvent()
	{
		if (this.index == appObject.INDEX_INVALID)
		{
			return;
		}
		appObjectElement element = appObjectUtil.FindElement(this.index);
		// A missing or already dead target ignores the damage, so its life is not changed after
		// death.
		if (element == null || element.isDead)
		{
			return;
		}
		// A sender index of -1 means no sender. Any other value is looked up, and the result is
		// null if nothing is found.
		appObjectElement sender = this.senderIndex != -1 ? appObjectUtil.FindElement(this.senderIndex) : null;
		// The life goes down locally without being sent again.
		element.SetLife(sender, element.GetLife() - this.value, false);
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_ObjectDamage();
	}

	/// <summary>
	/// Only the target index moves to the clone player's layer. The sender index is copied as it
	/// is.
	/// </summary>
	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_ObjectDamage
		{
			index = this.GetCloneIndex(playerId, this.index),
			senderIndex = this.senderIndex,
			value = this.value
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		// The order must match Deserialize: index at offset 0, senderIndex at 4 and value at 8,
		// giving the 12 bytes that count reports.
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		ms.Write(BitConverter.GetBytes(this.senderIndex), 0, 4);
		ms.Write(BitConverter.GetBytes(this.value), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n + 0);
		this.senderIndex = BitConverter.ToInt32(bytes, n + 4);
		this.value = BitConverter.ToSingle(bytes, n + 8);
		return this.count;
	}
}
