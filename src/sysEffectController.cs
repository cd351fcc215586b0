using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates effect instances from prefabs found by name (registered prefabs first, then
/// Resources under the load folder) and keeps the live ones until they die or are released.
/// A name with no prefab still gives an empty effect that lives its default time.
/// </summary>
public class sysEffectController : MonoBehaviour
{
	// 3Dエフェクトのコントローラー(HasInstance 用)
	private static sysEffectController s_Instance = null;

	// 登録済みのプレハブ
	[SerializeField] protected List<GameObject> m_Prefabs = new List<GameObject>();
	// Resources から読む時のフォルダ
	[SerializeField] protected string m_LoadPath = "Effects/";

	private Dictionary<string, GameObject> m_PrefabTable = new Dictionary<string, GameObject>();
	private List<sysEffect> m_Effects = new List<sysEffect>();
	private Transform m_Root = null;

	public static bool HasInstance()
	{
		return s_Instance != null;
	}

	/// <summary>
	/// HasInstance の対象か(UI用は対象外)
	/// </summary>
	protected virtual bool isDefaultController { get { return true; } }

	public List<sysEffect> effects { get { return m_Effects; } }

	protected virtual void Awake()
	{
		if(isDefaultController)
		{
			s_Instance = this;
		}
	}

	protected virtual void OnDestroy()
	{
		if(s_Instance == this)
		{
			s_Instance = null;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public virtual void Initialize()
	{
		m_Root = transform;
		m_PrefabTable.Clear();
		for(int i = 0; i < m_Prefabs.Count; i++)
		{
			if(m_Prefabs[i] != null)
			{
				m_PrefabTable[m_Prefabs[i].name] = m_Prefabs[i];
			}
		}
	}

	/// <summary>
	/// 解放：全エフェクトを破棄
	/// </summary>
	public virtual void Release()
	{
		sysEffect[] list = m_Effects.ToArray();
		m_Effects.Clear();
		for(int i = 0; i < list.Length; i++)
		{
			if(list[i] != null)
			{
				list[i].Release();
			}
		}
	}

	/// <summary>
	/// プレハブの登録
	/// </summary>
	public void Register(string name, GameObject prefab)
	{
		if(!string.IsNullOrEmpty(name) && prefab != null)
		{
			m_PrefabTable[name] = prefab;
		}
	}

	protected GameObject FindPrefab(string name)
	{
		GameObject prefab;
		if(m_PrefabTable.TryGetValue(name, out prefab) && prefab != null)
		{
			return prefab;
		}
		prefab = Resources.Load(m_LoadPath + name, typeof(GameObject)) as GameObject;
		if(prefab != null)
		{
			m_PrefabTable[name] = prefab;
		}
		return prefab;
	}

	/// <summary>
	/// エフェクト生成
	/// </summary>
	public sysEffect Create(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}
		GameObject prefab = FindPrefab(name);
		GameObject obj = (prefab != null) ? (UnityEngine.Object.Instantiate(prefab) as GameObject) : new GameObject();
		if(obj == null)
		{
			return null;
		}
		obj.name = name;
		if(m_Root != null)
		{
			obj.transform.parent = m_Root;
		}
		sysEffect effect = obj.GetComponent<sysEffect>();
		if(effect == null)
		{
			effect = obj.AddComponent<sysEffect>();
		}
		effect.Setup(this);
		m_Effects.Add(effect);
		return effect;
	}

	/// <summary>
	/// エフェクトを解放
	/// </summary>
	public void ReleaseEffect(sysEffect effect)
	{
		if(effect != null)
		{
			effect.Release();
		}
	}

	/// <summary>
	/// 管理から外す(エフェクトから)
	/// </summary>
	public void Remove(sysEffect effect)
	{
		m_Effects.Remove(effect);
	}
}
