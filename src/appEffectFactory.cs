using UnityEngine;

/// <summary>
/// Creates 3D effects through appEffectController: at a position (with a direction), following
/// a transform, or as a child of a transform.
/// </summary>
public class appEffectFactory
{
	private static sysEffect CreateBase(string name)
	{
		if(appEffectController.instance == null)
		{
			return null;
		}
		return appEffectController.instance.Create(name);
	}

	/// <summary>
	/// 位置に生成
	/// </summary>
	public static sysEffect Create(string name, Vector3 pos)
	{
		sysEffect effect = CreateBase(name);
		if(effect != null)
		{
			effect.SetPos(pos);
		}
		return effect;
	}

	/// <summary>
	/// 位置に向きを指定して生成(dirc.x が負なら左向き)
	/// </summary>
	public static sysEffect Create(string name, Vector3 pos, Vector3 dirc)
	{
		sysEffect effect = Create(name, pos);
		if(effect != null && dirc.sqrMagnitude > 0f)
		{
			float rot = Mathf.Atan2(dirc.y, dirc.x) * Mathf.Rad2Deg;
			if(dirc.x < 0f)
			{
				effect.SetRot(new Vector3(0f, 180f, 180f - rot));
			}
			else
			{
				effect.SetRotZ(rot);
			}
		}
		return effect;
	}

	/// <summary>
	/// Transform に追従させて生成
	/// </summary>
	public static sysEffect Create(string name, Transform trans, bool syncPos)
	{
		return Create(name, trans, syncPos, false);
	}

	public static sysEffect Create(string name, Transform trans, bool syncPos, bool syncRot)
	{
		sysEffect effect = CreateBase(name);
		if(effect != null)
		{
			if(trans != null)
			{
				effect.Attach(trans, syncPos, syncRot);
			}
		}
		return effect;
	}

	/// <summary>
	/// Transform の子として生成(オフセットと Z 回転)
	/// </summary>
	public static sysEffect CreateChild(string name, Transform parent, Vector3 offset, float rot)
	{
		sysEffect effect = Create(name, parent, true, true);
		if(effect != null)
		{
			effect.SetOffset(offset);
			effect.SetRotZ(rot);
		}
		return effect;
	}
}
