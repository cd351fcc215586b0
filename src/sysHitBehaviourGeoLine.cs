/*
 * Keeps a component's terrain lines and forwards each operation to every non-null line. One
 * Initialize sets up the lines already on the component as gimmicks with a fixed category and
 * mask. The other replaces the list with loaded lines and keeps each line's own category. Name
 * lookups and name-based enabling here compare names exactly.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Terrain lines of an object (the stage's areas, moving floors and walls of gimmicks):
/// registered in a hit controller and moved with the object.
/// </summary>
[AddComponentMenu("Scripts/System/Hit/sysHitBehaviourGeoLine")]
public class sysHitBehaviourGeoLine : MonoBehaviour
{
	[SerializeField] private List<sysHitObjectGeoLine> m_Hits = new List<sysHitObjectGeoLine>();

	public List<sysHitObjectGeoLine> hits { get { return m_Hits; } }

	/// <summary>
	/// 初期化：設定されている地形(ギミック)を登録
	/// </summary>
	public void Initialize(sysHitController controller)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			sysHitObjectGeoLine geo = m_Hits[i];
			if(geo == null)
			{
				continue;
			}
			geo.Initialize(controller, geo.name);
			geo.SetCategory(sysHitObject.Category.GIMMICK);
			geo.ClearMask();
			// The mask is cleared first so that only these four categories collide with the line,
			// whatever was set before.
			geo.AddMask(new sysHitObject.Category[]{ sysHitObject.Category.PLAYER_BODY, sysHitObject.Category.ENEMY_BODY, sysHitObject.Category.GIMMICK_BODY, sysHitObject.Category.PROJECTILE });
			geo.SetEnable(true);
		}
	}

	/// <summary>
	/// 初期化：読み込んだ地形(ステージ)を登録
	/// </summary>
	public void Initialize(sysHitController controller, sysHitObjectGeoLine[] geos)
	{
		// Lines from an earlier call are released and removed from the list before the loaded ones
		// replace them.
		Release();
		m_Hits.Clear();
		if(geos == null)
		{
			return;
		}
		for(int i = 0; i < geos.Length; i++)
		{
			sysHitObjectGeoLine geo = geos[i];
			if(geo == null)
			{
				continue;
			}
			// 読み込み時のカテゴリとマスクを使う
			sysHitObject.Category cat = geo.category;
			geo.Initialize(controller, geo.name);
			geo.SetCategory(cat);
			geo.SetEnable(true);
			m_Hits.Add(geo);
		}
	}

	public void Release()
	{
		// Lines stay in the list after Release; only the loaded-list Initialize clears it.
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].Release(); }
		}
	}

	public void SetElement(appObjectElement element)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].SetElement(element); }
		}
	}

	public sysHitObject GetHitObject(string name)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null && m_Hits[i].name == name)
			{
				return m_Hits[i];
			}
		}
		return null;
	}

	public void Calc(Vector3 pos, Vector3 scl, bool force)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].Calc(pos, scl, force); }
		}
	}

	public void ClearMove()
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].ClearMove(); }
		}
	}

	public void EnableHit()
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].EnableHit(); }
		}
	}

	public void DisableHit()
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].DisableHit(); }
		}
	}

	public void EnableHit(string name)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null && m_Hits[i].name == name) { m_Hits[i].EnableHit(); }
		}
	}

	public void DisableHit(string name)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null && m_Hits[i].name == name) { m_Hits[i].DisableHit(); }
		}
	}

	/// <summary>
	/// 乗っている物を運ぶか
	/// </summary>
	public void SetMoveHit(bool sw)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].SetMoveHit(sw); }
		}
	}

	/// <summary>
	/// 一時的に判定から外す(自分の地形判定中など)
	/// </summary>
	public void SetSleep(bool sw)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].SetSleep(sw); }
		}
	}
}
