using UnityEngine;

/// <summary>
/// バッジ (ボタンに付く件数表示)
/// Wraps the badge object: Activate/Deactivate show and hide it, and the number or text goes to its
/// label (the child named by SetLabel, else the first UILabel under it).
/// </summary>
public class appUIBadge
{
	private GameObject m_Root = null;	// バッジ本体
	private UILabel m_Label = null;		// 件数ラベル

	public appUIBadge(GameObject root)
	{
		m_Root = root;
		if (m_Root != null)
		{
			m_Label = m_Root.GetComponentInChildren<UILabel>(true);
		}
	}

	/// <summary>
	/// 表示中か
	/// </summary>
	public bool isActive
	{
		get { return m_Root != null && m_Root.activeSelf; }
	}

	/// <summary>
	/// 表示
	/// </summary>
	public void Activate()
	{
		if (m_Root != null) m_Root.SetActive(true);
	}

	/// <summary>
	/// 非表示
	/// </summary>
	public void Deactivate()
	{
		if (m_Root != null) m_Root.SetActive(false);
	}

	/// <summary>
	/// 件数を出すラベルを名前で指定
	/// </summary>
	public void SetLabel(string labelName)
	{
		if (m_Root == null) return;
		UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(m_Root, labelName, true);
		if (label != null) m_Label = label;
	}

	/// <summary>
	/// 件数を表示
	/// </summary>
	public void SetNum(int num)
	{
		SetString(num.ToString());
	}

	/// <summary>
	/// 文字列を表示
	/// </summary>
	public void SetString(string text)
	{
		if (m_Label != null) m_Label.text = text;
	}
}
