/*
 * Plain object that keeps a list of appToggle components and switches them. Toggles with GroupId 0
 * flip on their own. Toggles sharing a non-zero GroupId behave as a radio group in which switching
 * one turns the others off. The close flag lets switching the active toggle turn it off again.
 * Initialize collects the toggles under a root object, and the first one marked start-active is
 * switched on.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Ui/NGUIExt/appToggleGroupController")]
public class appToggleGroupController
{
	private appToggle m_StartActive;
	private List<appToggle> m_Toggles = new List<appToggle>();

	private bool m_EnableClose = false;

	public bool isMoving
	{
		get
		{
			foreach(appToggle a in m_Toggles)
			{
				if(a != null
				&& a.isMoving)
				{
					return true;
				}
			}
			return false;
		}
	}

	public void Initialize(GameObject root)
	{
		Clear();

		appToggle[] tg = root.GetComponentsInChildren<appToggle>();
		foreach(appToggle a in tg)
		{
			Add(a);
		}

		// Add has already set the start toggle active with init. Setting it back to false lets the
		// Set(true) inside Switch pass the unchanged-state check and open it.
		if(m_StartActive != null)
		{
			m_StartActive.Set(false, true);
		}
		Switch(m_StartActive);
	}

	public void Release()
	{
		Clear();
	}

	public void Switch(appToggle toggle)
	{
		if(toggle == null)
		{
			return;
		}

		// Example: a GroupId 0 toggle that is on turns off, and other toggles are untouched.
		if(toggle.GroupId == 0)
		{
			toggle.Set(!toggle.IsActivate);
		}
		else
		{
			foreach(appToggle a in m_Toggles)
			{
				if(a.GroupId == toggle.GroupId)
				{
					if(a == toggle)
					{
						// With the close flag set, switching the active toggle turns it off and
						// leaves the whole group off.
						if(m_EnableClose)
						{
							a.Set(!a.IsActivate);
						}
						else
						{
							a.Set(true);
						}
					}
					else
					{
						a.Set(false);
					}
				}
			}
		}
	}

	public void Close()
	{
		foreach(appToggle a in m_Toggles)
		{
			if(a != null)
			{
				a.Set(false);
			}
		}
	}

	public void Add(appToggle toggle)
	{
		if(!m_Toggles.Contains(toggle))
		{
			toggle.Parent = this;
			m_Toggles.Add(toggle);

			// Only the first start-active toggle added becomes the start toggle. Later ones start
			// inactive.
			bool isStart = toggle.IsStartActive && m_StartActive == null;
			if(isStart)
			{
				m_StartActive = toggle;
			}
			// init true forces the starting state to be applied, hiding every other toggle's
			// target.
			toggle.Set(isStart, true);
		}
	}

	public void Remove(appToggle toggle)
	{
		if(m_Toggles.Contains(toggle))
		{
			// The start toggle reference and the toggle's Parent are left unchanged.
			m_Toggles.Remove(toggle);
		}
	}

	public void Clear()
	{
		// m_StartActive is cleared too, so Initialize picks a new start toggle.
		m_StartActive = null;
		m_Toggles.Clear();
	}

	public void SetCloseFlag(bool activate)
	{
		m_EnableClose = activate;
	}
}
