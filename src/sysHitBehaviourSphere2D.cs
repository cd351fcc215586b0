/*
 * Keeps a component's circles and forwards calls to each non-null one. Initialize only registers
 * the circles with the controller; EnableHit switches them on. Calc places all circles at one
 * position with unit scale.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Circles attached to an object (items): registered in a hit controller and moved with it.
/// </summary>
[AddComponentMenu("Scripts/System/Hit/sysHitBehaviourSphere2D")]
public class sysHitBehaviourSphere2D : MonoBehaviour
{
	[SerializeField] private List<sysHitObjectSphere2D> m_Hits = new List<sysHitObjectSphere2D>();

	/// <summary>
	/// 最初の円
	/// </summary>
	public sysHitObjectSphere2D hit
	{
		// Null when the list is empty.
		get { return (m_Hits.Count > 0) ? m_Hits[0] : null; }
	}

	public List<sysHitObjectSphere2D> hits { get { return m_Hits; } }

	public void AddHit(sysHitObjectSphere2D h)
	{
		if(h != null && !m_Hits.Contains(h))
		{
			m_Hits.Add(h);
		}
	}

	public void Initialize(sysHitController controller)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null)
			{
				m_Hits[i].Initialize(controller, m_Hits[i].name, null);
			}
		}
	}

	public void Release()
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].Release(); }
		}
	}

	public void EnableHit()
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null)
			{
				// Initialize here does not enable the circles, so this call turns each one on
				// before enabling its hits.
				m_Hits[i].SetEnable(true);
				m_Hits[i].EnableHit();
			}
		}
	}

	public void DisableHit()
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].DisableHit(); }
		}
	}

	public void Calc(Vector3 pos, bool force)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].Calc(pos, Vector3.one, force); }
		}
	}

	public void Calc(Vector3 pos, Quaternion rot, bool force)
	{
		for(int i = 0; i < m_Hits.Count; i++)
		{
			if(m_Hits[i] != null) { m_Hits[i].Calc(pos, rot, Vector3.one, force); }
		}
	}
}
