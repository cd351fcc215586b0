/*
 * Forces an object into death when the death message arrives. The payload is only the object
 * index, which Clone moves into the target player's layer.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Kills an object whose death was decided on another client. The payload is 4 bytes: index.
/// </summary>
public class appBattleEventData_ObjectDead : appBattleEventData.Request
{
	public int index;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.OBJECT_DEAD;
		}
	}

	public override int code
	{
		get
		{
			return 103;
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
		return "ObjectDead:" + " index=" + this.index;
	}

	public override void OnEvent()
	{
		if (this.index == appObject.INDEX_INVALID)
		{
			return;
		}
		// If the lookup finds no object for the index, the message is dropped.
		appObject obj = appObjectUtil.FindMultiAlive(this.index);
		if (obj == null)
		{
			return;
		}
		// The death is applied through SetForceDead, not by lowering life, so no damage is
		// involved.
		obj.SetForceDead(true);
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_ObjectDead();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_ObjectDead
		{
			index = this.GetCloneIndex(playerId, this.index)
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		// Writes the 4 bytes that Deserialize reads back at offset n.
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n + 0);
		return this.count;
	}
}
