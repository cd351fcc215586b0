using UnityEngine;

/// <summary>
/// The weak point mark of a damage box: whether the weak point is the active one, whether it is
/// shown, and the colour name given in the box's user data ("weak[name]").
/// </summary>
public class appUIWeakLabel
{
	private sysHitObject m_Attach = null;
	private bool m_Active = false;
	private bool m_Disp = false;
	private string m_ColorName = null;

	private appUIWeakLabel(sysHitObject attach)
	{
		m_Attach = attach;
		m_ColorName = ParseColorName(attach != null ? attach.GetUserData() : null);
	}

	/// <summary>
	/// 判定に付けて作成
	/// </summary>
	public static appUIWeakLabel Create(sysHitObject attach)
	{
		return new appUIWeakLabel(attach);
	}

	public static void Destroy(appUIWeakLabel label)
	{
		if(label != null)
		{
			label.m_Active = false;
			label.m_Disp = false;
			label.m_Attach = null;
		}
	}

	// "weak[name]" の name
	private static string ParseColorName(string userData)
	{
		if(string.IsNullOrEmpty(userData))
		{
			return null;
		}
		string[] list = userData.Split('|');
		for(int i = 0; i < list.Length; i++)
		{
			if(list[i].IndexOf("weak") == -1)
			{
				continue;
			}
			int s = list[i].IndexOf('[');
			int e = list[i].IndexOf(']');
			if(s != -1 && e > s)
			{
				return list[i].Substring(s + 1, e - s - 1);
			}
		}
		return null;
	}

	public sysHitObject GetAttachObject()
	{
		return m_Attach;
	}

	public string GetColorName()
	{
		return m_ColorName;
	}

	/// <summary>
	/// 有効な弱点か
	/// </summary>
	public void SetActive(bool sw)
	{
		m_Active = sw;
		m_Disp = sw;
	}

	public bool IsActive()
	{
		return m_Active;
	}

	public void SetDisp(bool sw)
	{
		m_Disp = sw;
	}

	public bool IsDisp()
	{
		return m_Disp;
	}

	/// <summary>
	/// 表示位置(判定の中心)
	/// </summary>
	public Vector3 GetPos()
	{
		return (m_Attach != null) ? m_Attach.GetPos() : Vector3.zero;
	}
}
