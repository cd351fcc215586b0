/*
 * Holds a component's list of boxes and forwards each operation to every non-null box. Initialize
 * registers each box with the controller under its own name and enables it. Calc then places all
 * boxes at the given position and scale. Lookups match names exactly or by prefix.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The boxes set on a model (body, damage, attack ...), found by name. Initialize registers them
/// in a hit controller; Calc places them at the object's position and scale.
/// </summary>
[AddComponentMenu("Scripts/System/Hit/sysHitBehaviourAABB")]
public class sysHitBehaviourAABB : MonoBehaviour
{
	[SerializeField] private List<sysHitObjectAABB> m_Hits = new List<sysHitObjectAABB>();

	private sysHitController m_Controller = null;

	public List<sysHitObjectAABB> hits { get { return m_Hits; } }

	/// <summary>
	/// 初期化：全ての箱をコントローラーへ登録
	/// </summary>
	public void Initialize(sysHitController controller)
	{
		m_Controller = controller;
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null)
			{
				m_Hits[i].Initialize(controller, m_Hits[i].name, null);
				m_Hits[i].SetEnable(true);
			}
		}
	}

	public void Release()
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null)
			{
				m_Hits[i].Release();
			}
		}
		m_Controller = null;
	}

	/// <summary>
	/// 後から作った箱を追加
	/// </summary>
	public void AddDynaHit(sysHitObjectAABB hit)
	{
		// Only appends to the list. The box isn't registered with the controller here, so a box
		// added after Initialize is not set up by this method.
		if(hit != null && !m_Hits.Contains(hit))
		{
			m_Hits.Add(hit);
		}
	}

	public void SetElement(appObjectElement element)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].SetElement(element); }
		}
	}

	public void SetReverse(bool sw)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].SetReverse(sw); }
		}
	}

	/// <summary>
	/// 位置と拡縮を反映
	/// </summary>
	public void Calc(Vector3 pos, Vector3 scl, bool force)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].Calc(pos, scl, force); }
		}
	}

	// 名前が一致(または名前で始まる)
	private static bool IsName(sysHitObject hit, string name)
	{
		// Prefix match: "atk" selects "atk", "atk01" and "atk_02" alike, so EnableHit("atk")
		// affects all of them.
		return hit != null && hit.name != null && (hit.name == name || hit.name.StartsWith(name));
	}

	public TM GetHitObject<TM>(string name) where TM : sysHitObject
	{
		// An exact name wins over a prefix match. With boxes "atk01" then "atk",
		// GetHitObject("atk") returns "atk" even though "atk01" comes earlier. The cast goes
		// through sysHitObject so that it can convert to the type parameter.
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null && m_Hits[i].name == name && m_Hits[i] is TM)
			{
				return (TM)(sysHitObject)m_Hits[i];
			}
		}
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(IsName(m_Hits[i], name) && m_Hits[i] is TM)
			{
				return (TM)(sysHitObject)m_Hits[i];
			}
		}
		return null;
	}

	public TM[] GetHitObjects<TM>(string name) where TM : sysHitObject
	{
		List<TM> list = new List<TM>();
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(IsName(m_Hits[i], name) && m_Hits[i] is TM)
			{
				list.Add((TM)(sysHitObject)m_Hits[i]);
			}
		}
		return list.ToArray();
	}

	public void EnableHit(string name)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(IsName(m_Hits[i], name)) { m_Hits[i].EnableHit(); }
		}
	}

	public void DisableHit(string name)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(IsName(m_Hits[i], name)) { m_Hits[i].DisableHit(); }
		}
	}

	/// <summary>
	/// タッチ(レイ)が名前の箱に当たるか
	/// </summary>
	public bool IsTouch(string name, Ray ray)
	{
		sysHitObject.Result res = default(sysHitObject.Result);
		for(int i = 0; i < m_Hits.Count; i++)
		{
			// Only boxes currently enabled for hits are ray tested. The first hit ends the search,
			// and the hit result is discarded.
			if(IsName(m_Hits[i], name) && m_Hits[i].IsHitEnable() && m_Hits[i].RayTest(ray, ref res))
			{
				return true;
			}
		}
		return false;
	}
}
