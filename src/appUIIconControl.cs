using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// アイコン並びの点灯管理 (ライフのハートなど)
/// Each slot under the root holds an "on" child and an "off" child; Update(n) lights the first n
/// slots and shows the off child in the rest.
/// </summary>
public class appUIIconControl
{
	private List<GameObject> m_Icons = new List<GameObject>();	// 点灯アイコン
	private List<GameObject> m_Blanks = new List<GameObject>();	// 消灯アイコン
	private int m_Max = 0;		// 表示数
	private int m_Num = -1;		// 点灯数

	public appUIIconControl()
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="root">スロットを含むルート</param>
	/// <param name="iconName">点灯アイコンの名前</param>
	/// <param name="blankName">消灯アイコンの名前</param>
	/// <param name="num">点灯数</param>
	/// <param name="max">表示数</param>
	public void Initialize(GameObject root, string iconName, string blankName, int num, int max)
	{
		m_Icons.Clear();
		m_Blanks.Clear();
		m_Max = max;
		m_Num = -1;
		if (root != null)
		{
			Transform[] all = root.GetComponentsInChildren<Transform>(true);
			for (int i = 0; i < all.Length; i++)
			{
				if (all[i].name == iconName) m_Icons.Add(all[i].gameObject);
				else if (all[i].name == blankName) m_Blanks.Add(all[i].gameObject);
			}
		}
		Update(num);
	}

	/// <summary>
	/// 解放
	/// </summary>
	public void Release()
	{
		m_Icons.Clear();
		m_Blanks.Clear();
	}

	/// <summary>
	/// 点灯数の更新
	/// </summary>
	public void Update(int num)
	{
		if (num == m_Num) return;
		m_Num = num;
		for (int i = 0; i < m_Icons.Count; i++)
		{
			if (m_Icons[i] != null) m_Icons[i].SetActive(i < num && i < m_Max);
		}
		for (int i = 0; i < m_Blanks.Count; i++)
		{
			if (m_Blanks[i] != null) m_Blanks[i].SetActive(i >= num && i < m_Max);
		}
	}

	/// <summary>
	/// 点灯数
	/// </summary>
	public int num { get { return m_Num; } }
}
