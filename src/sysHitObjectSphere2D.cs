using System;
using UnityEngine;

/// <summary>
/// Circle in the XY plane: offset is its center, radius scaled by the pose's X scale.
/// </summary>
[Serializable]
public class sysHitObjectSphere2D : sysHitObject
{
	public float radius = 0.5f;

	public sysHitObjectSphere2D()
	{
	}

	public override void SetRadius(float r)
	{
		radius = r;
		UpdateShape();
	}

	protected override Shape GetShape()
	{
		return Shape.CIRCLE;
	}

	protected override float GetRadius()
	{
		return Mathf.Abs(radius * m_Scl.x);
	}
}
