/*
 * Forces an action on one object, using an 8-byte record of object index and action number.
 * OnEvent stops early in three cases: the index is invalid, no live object has that index, or the
 * object reports it does not accept multiplayer input. Otherwise it forces the action. Clone
 * remaps the index for a given player.
 */
using System;
using System.IO;

public class appBattleEventData_ObjectAction : appBattleEventData.Request
{
	public int index;

	public int actionType;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.OBJECT_ACTION;
		}
	}

	public override int code
	{
		get
		{
			return 106;
		}
	}

	public override int count
	{
		get
		{
			return 8;
		}
	}

	public override string ToString()
	{
		return "ObjectAction: index=" + this.index + ", actionType=" + this.actionType;
	}

	public override void OnEvent()
	{
		// global:: makes the name resolve to the type, because a local variable named appObject is
		// declared in this method.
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
		// The return value is ignored here, unlike the position-and-direction variant, which
		// continues only on success.
		appObject.RequestActionForce(this.actionType);
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_ObjectAction();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_ObjectAction
		{
			index = this.GetCloneIndex(playerId, this.index),
			actionType = this.actionType
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		// Order must match Deserialize offsets 0 and 4.
		ms.Write(BitConverter.GetBytes(this.actionType), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n);
		this.actionType = BitConverter.ToInt32(bytes, n + 4);
		return this.count;
	}
}
