/*
 * Holds the data for one boss attack action: its animation, attack parameter and collider names,
 * plus the flags for blending into chained actions. SetSerialInfo fills the blending fields from
 * the current and next action ids, ClearSerialInfo resets them, and Copy takes over all fields
 * from another instance.
 */
using UnityEngine;

public class appBossActionWorkInfo
{
	public string			anmName;
	public string			atkParamName;
	public string			atkColliderName;
	public bool				isOwnLerp;
	public bool				isNxtLerp;
	public string			lerpAnmName;
	public appBossAction_Attack.Phase	dstPhase;
	public bool				isSerial;
	public appBossActionWorkInfoParam.ParamBase	actParam;

	public void		SetSerialInfo(sysActionGroup.ActionInfo.ActionIdInfo current, sysActionGroup.ActionInfo.ActionIdInfo next, bool serial)
	{
		// A null current leaves the lerp name, phase, isOwnLerp and isSerial unchanged. isOwnLerp
		// comes from current's own serial flag, while isSerial takes the serial argument.
		if (current != null)
		{
			lerpAnmName		= current.lerpAnmName;
			dstPhase		= current.dstPhase;
			isOwnLerp		= current.isSerial;
			isSerial		= serial;
		}

		if (next != null)
		{
			isNxtLerp		= next.isSerial;
		}
	}

	public void		ClearSerialInfo()
	{
		isOwnLerp		= false;
		isNxtLerp		= false;
		lerpAnmName		= string.Empty;
		dstPhase		= appBossAction_Attack.Phase.Fire;
	}

	public void		Copy(appBossActionWorkInfo info)
	{
		anmName			= info.anmName;
		atkParamName	= info.atkParamName;
		atkColliderName	= info.atkColliderName;
		isOwnLerp		= info.isOwnLerp;
		isNxtLerp		= info.isNxtLerp;
		lerpAnmName		= info.lerpAnmName;
		dstPhase		= info.dstPhase;
		isSerial		= info.isSerial;
		actParam		= info.actParam;
	}
}
