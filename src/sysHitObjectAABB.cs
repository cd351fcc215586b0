using System;
using UnityEngine;

/// <summary>
/// Axis aligned box: offset is its center, size its full width and height (scaled by the pose).
/// </summary>
[Serializable]
public class sysHitObjectAABB : sysHitObject
{
	public Vector3 size = Vector3.one;

	public sysHitObjectAABB()
	{
	}

	public override void SetSize(Vector3 s)
	{
		size = s;
		UpdateShape();
	}

	public Vector3 GetSize()
	{
		return size;
	}

	protected override Shape GetShape()
	{
		return Shape.BOX;
	}

	protected override Vector2 GetHalfSize()
	{
		return new Vector2(Mathf.Abs(size.x * m_Scl.x) * 0.5f, Mathf.Abs(size.y * m_Scl.y) * 0.5f);
	}
}
