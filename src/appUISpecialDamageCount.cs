/*
 * Gathers damage records from AddDamageRecord, shows their summed total on the child label and
 * follows the newest record's base position. Update refreshes this while records remain; once all
 * of them report IsDead, the list is emptied and the object is deactivated. CreateNew builds a new
 * instance through the UI root container instead of taking a cached one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Running total of the damage of a special attack over a target: it shows the sum of its damage
/// records at the records' base position and hides itself once every record is dead.
/// </summary>
[AddComponentMenu("Scripts/Ui/appUISpecialDamageCount")]
public class appUISpecialDamageCount : appUI3D
{
	private List<appObject.DamageRecord> m_Records = new List<appObject.DamageRecord>();
	private appObjectElement m_Owner = null;
	private int m_CharaParamId = -1;
	private UILabel m_Label = null;
	/// <summary>
	/// Last total written to the label; -1 forces the next UpdateDisp to write it.
	/// </summary>
	private int m_Disp = -1;

	public static string key
	{
		get { return "UISpecialDamageCount"; }
	}

	public static string loadPath
	{
		get { return "Prefabs/UI/GamePlay/" + key; }
	}

	public bool IsActive
	{
		get { return gameObject.activeSelf; }
	}

	public int charaParamId { get { return m_CharaParamId; } }

	/// <summary>
	/// 新規作成
	/// </summary>
	public static appUISpecialDamageCount CreateNew()
	{
		if(appUIRootContainer.instance == null)
		{
			return null;
		}
		GameObject obj = appUIRootContainer.instance.CreateNew(key);
		if(obj == null)
		{
			return null;
		}
		appUISpecialDamageCount component = obj.GetComponent<appUISpecialDamageCount>();
		if(component != null)
		{
			component.Initialize();
		}
		return component;
	}

	protected override void Awake()
	{
		base.Awake();
		NGUIUtil.ChangeParentNGUI(trans, appUIRootContainer.Anchor3D);
		m_Label = GetComponentInChildren<UILabel>();
	}

	public void SetCharaParamId(int id)
	{
		m_CharaParamId = id;
	}

	public void SetOwner(appObjectElement owner)
	{
		m_Owner = owner;
	}

	/// <summary>
	/// ダメージ記録を追加して表示
	/// </summary>
	public void AddDamageRecord(appObject.DamageRecord record)
	{
		if(record == null)
		{
			return;
		}
		// A record already held is not added again, so its damage is not counted twice.
		if(!m_Records.Contains(record))
		{
			m_Records.Add(record);
		}
		if(!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			Open();
		}
		m_Disp = -1;
		UpdateDisp();
	}

	private int GetTotal()
	{
		float total = 0f;
		for(int i = 0; i < m_Records.Count; i++)
		{
			total += m_Records[i].total;
		}
		// Sums as float and truncates once at the end: totals of 10.6 and 20.6 give 31, not 30.
		return (int)total;
	}

	private void UpdateDisp()
	{
		int total = GetTotal();
		if(total != m_Disp)
		{
			m_Disp = total;
			if(m_Label != null)
			{
				m_Label.text = total.ToString();
			}
		}
		if(m_Records.Count > 0)
		{
			// The position follows the most recently added record.
			Vector2 p = m_Records[m_Records.Count - 1].basePos;
			SetPos3D(new Vector3(p.x, p.y, 0f));
		}
	}

	void Update()
	{
		if(m_Records.Count == 0)
		{
			return;
		}
		UpdateDisp();

		bool dead = true;
		for(int i = 0; i < m_Records.Count; i++)
		{
			if(!m_Records[i].IsDead())
			{
				dead = false;
				break;
			}
		}
		if(dead)
		{
			m_Records.Clear();
			gameObject.SetActive(false);
		}
	}

	public override void Release()
	{
		m_Records.Clear();
		m_Owner = null;
		base.Release();
	}
}
