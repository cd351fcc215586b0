using UnityEngine;

/// <summary>
/// The terrain side of a moving body: tests its moves against the terrain lines of its
/// controller (walls stop it short by its radius, floors catch it when it comes down).
/// </summary>
public class sysHitGeoReceiver
{
	// 床判定の始点を上げる量(坂を上る・床の上に立っている時用)
	private const float FLOOR_MARGIN = 0.3f;
	// 真下判定の始点を上げる量
	private const float FLOOR_DOWN_MARGIN = 0.01f;

	private sysHitController m_Controller = null;
	private sysHitObject.Category m_Category = sysHitObject.Category.PLAYER_BODY;
	private int m_Mask = 0;

	public sysHitGeoReceiver()
	{
	}

	public void Initialize(sysHitController controller)
	{
		m_Controller = controller;
	}

	public void Release()
	{
		m_Controller = null;
	}

	public void SetCategory(sysHitObject.Category cat)
	{
		m_Category = cat;
	}

	public void ClearMask()
	{
		m_Mask = 0;
	}

	public void AddMask(sysHitObject.Category cat)
	{
		m_Mask |= 1 << (int)cat;
	}

	public void AddMask(sysHitObject.Category[] cats)
	{
		if(cats == null) { return; }
		for(int i = 0; i < cats.Length; i++) { AddMask(cats[i]); }
	}

	/// <summary>
	/// 横移動：壁に当たれば止まる位置を intersection へ(当たらなければ to)
	/// </summary>
	public sysHitObject CheckWall(ref Vector3 intersection, Vector3 from, Vector3 to, float radius)
	{
		if(m_Controller == null)
		{
			intersection = to;
			return null;
		}
		return m_Controller.GeoCheckWall(m_Category, m_Mask, ref intersection, from, to, radius);
	}

	/// <summary>
	/// 縦移動：床を横切れば交点を intersection へ
	/// </summary>
	public sysHitObject CheckFloor(ref Vector3 intersection, Vector3 from, Vector3 to)
	{
		if(m_Controller == null)
		{
			return null;
		}
		Vector3 start = from;
		start.y += FLOOR_MARGIN;
		return m_Controller.GeoCheckFloor(m_Category, m_Mask, ref intersection, start, to);
	}

	/// <summary>
	/// 真下の床
	/// </summary>
	public sysHitObject CheckFloorDown(ref Vector3 intersection, Vector3 from, Vector3 to)
	{
		if(m_Controller == null)
		{
			return null;
		}
		Vector3 start = from;
		start.y += FLOOR_DOWN_MARGIN;
		return m_Controller.GeoCheckFloor(m_Category, m_Mask, ref intersection, start, to);
	}
}
