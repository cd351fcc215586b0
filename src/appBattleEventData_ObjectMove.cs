/*
 * Moves an object that another client controls. The sender's position is carried relative to the
 * object layer, and each receiver adds the offset of its own local layer. Characters controlled by
 * another player are steered toward the point, and other objects are placed there directly.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Moves a remote-controlled object. The payload is 12 bytes: index and the position relative to the object layer.
/// </summary>
public class appBattleEventData_ObjectMove : appBattleEventData.Request
{
	public int index;

	public Vector2 pos;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.OBJECT_MOVE;
		}
	}

	public override int code
	{
		get
		{
			return 100;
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
		return "ObjectMove:" + " index=" + this.index + " pos=" + this.pos;
	}

	public override void OnEvent()
	{
		if (this.index == appObject.INDEX_INVALID)
		{
			return;
		}
		// An unknown index drops the message before the receive check.
		appObject obj = appObjectUtil.FindMultiAlive(this.index);
		if (obj == null)
		{
			return;
		}
		// Only objects driven by other clients follow the received position.
		if (!obj.IsMultiReceive())
		{
			return;
		}
		// The received position is relative to the layer, so the local layer offset is added back.
		// For example, pos (2,1) with offset (10,0,0) gives (12,1,0).
		Vector3 pos = new Vector3(this.pos.x, this.pos.y, 0f) + obj.GetObjectLayerOffset();
		// A multi-player character gets the point as a move target through SetMovePoint. Any other
		// object is moved at once through SetPos.
		appCharaMultiPlayer multi = obj as appCharaMultiPlayer;
		if (multi != null)
		{
			multi.SetMovePoint(pos);
		}
		else
		{
			obj.SetPos(pos);
		}
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_ObjectMove();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_ObjectMove
		{
			index = this.GetCloneIndex(playerId, this.index),
			pos = this.pos
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		// x and then y follow the index, matching the Deserialize offsets 4 and 8.
		ms.Write(BitConverter.GetBytes(this.pos.x), 0, 4);
		ms.Write(BitConverter.GetBytes(this.pos.y), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n + 0);
		this.pos = new Vector2(BitConverter.ToSingle(bytes, n + 4), BitConverter.ToSingle(bytes, n + 8));
		return this.count;
	}
}
