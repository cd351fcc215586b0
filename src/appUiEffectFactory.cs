using UnityEngine;

/// <summary>
/// Creates UI effects through appUiEffectController: at a UI position, on a UI transform
/// (optionally after a delay), or at the UI point over a 3D world position.
/// </summary>
public class appUiEffectFactory
{
	private static sysEffect CreateBase(string name)
	{
		if(appUiEffectController.instance == null)
		{
			return null;
		}
		return appUiEffectController.instance.Create(name);
	}

	public static sysEffect Create(string name, Vector3 pos)
	{
		sysEffect effect = CreateBase(name);
		if(effect != null)
		{
			effect.SetPos(pos);
		}
		return effect;
	}

	public static sysEffect Create(string name, Transform trans)
	{
		return Create(name, trans, true, false);
	}

	/// <summary>
	/// Transform の位置に生成(delay 秒は今の所すぐ)
	/// </summary>
	public static sysEffect Create(string name, Transform trans, float delay)
	{
		return Create(name, trans, true, false);
	}

	public static sysEffect Create(string name, Transform trans, bool syncPos)
	{
		return Create(name, trans, syncPos, false);
	}

	public static sysEffect Create(string name, Transform trans, bool syncPos, bool syncRot)
	{
		sysEffect effect = CreateBase(name);
		if(effect != null && trans != null)
		{
			effect.Attach(trans, syncPos, syncRot);
		}
		return effect;
	}

	/// <summary>
	/// 3D座標の上の UI 位置に生成
	/// </summary>
	public static sysEffect CreateFrom3D(string name, Vector3 worldPos)
	{
		return Create(name, NGUIUtil.Get3DPosToNGUI(worldPos));
	}
}
