/*
 * Delivers a value to one action of one object, using a 12-byte record: object index, action
 * number and an int value. OnEvent uses the same early exits as the plain action request. It then
 * fetches the action instance of that number and passes this whole request to it. The action reads
 * value itself. Nothing happens if the object has no action of that number.
 */
using System;
using System.IO;

public class appBattleEventData_ObjectActionEvent : appBattleEventData.Request
{
	public int index;

	public int actionType;

	/// <summary>
	/// Plain int whose meaning is left to the receiving action.
	/// </summary>
	public int value;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.OBJECT_ACTION_EVENT;
		}
	}

	public override int code
	{
		get
		{
			return 108;
		}
	}

	public override int count
	{
		get
		{
			// 12 bytes: three 4-byte ints.
			return 12;
		}
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"ObjectActionEvent: index=",
			this.index,
			", actionType=",
			this.actionType,
			" value=",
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
		if (!appObject.IsMultiReceive())
		{
			return;
		}
		sysActionBase action = appObject.GetAction(this.actionType);
		if (action != null)
		{
			// The action receives the request object itself, so it can read index, actionType and
			// value directly.
			action.OnEvent(this);
		}
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_ObjectActionEvent();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		return new appBattleEventData_ObjectActionEvent
		{
			index = this.GetCloneIndex(playerId, this.index),
			actionType = this.actionType,
			value = this.value
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes(this.index), 0, 4);
		ms.Write(BitConverter.GetBytes(this.actionType), 0, 4);
		ms.Write(BitConverter.GetBytes(this.value), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		this.index = BitConverter.ToInt32(bytes, n);
		this.actionType = BitConverter.ToInt32(bytes, n + 4);
		this.value = BitConverter.ToInt32(bytes, n + 8);
		return this.count;
	}
}
