using System;
using UnityEngine;

/// <summary>
/// Box turned about Z: size is its full width and height, rot its Euler angles (Z is used).
/// </summary>
[Serializable]
public class sysHitObjectOBB : sysHitObject
{
	public Vector3 size = Vector3.one;
	public Vector3 rot = Vector3.zero;

	public sysHitObjectOBB()
	{
	}

	public override void SetSize(Vector3 s)
	{
		size = s;
		UpdateShape();
	}

	public override void SetRot(Vector3 r)
	{
		rot = r;
		UpdateShape();
	}

	protected override Shape GetShape()
	{
		return Shape.BOX;
	}

	protected override Vector2 GetHalfSize()
	{
		return new Vector2(Mathf.Abs(size.x * m_Scl.x) * 0.5f, Mathf.Abs(size.y * m_Scl.y) * 0.5f);
	}

	protected override float GetAngle()
	{
		float z = rot.z + m_Rot.eulerAngles.z;
		if(m_Reverse)
		{
			z = -z;
		}
		return z * Mathf.Deg2Rad;
	}
}
