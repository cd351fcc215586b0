/*
 * Extends the window list so several keyed windows can be shown at once. Each successful Activate
 * records the key, window and background as a new entry in m_ActiveObjects. Update then drives
 * OnOpen and OnClose for every recorded entry instead of only the current one, and drops an entry
 * once its close has finished. Disactivate(key) and the per-key state queries look entries up in
 * that dictionary, so they only see windows activated through this class.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////
[AddComponentMenu("Scripts/System/NGUI/NGUIWindowListMulti")]
public class NGUIWindowListMulti : NGUIWindowList
{
	/// <summary>
	/// Keyed by the activation key; an entry stays here after Disactivate until Update sees it
	/// report closed.
	/// </summary>
	Dictionary<string, WindowObject> m_ActiveObjects = new Dictionary<string, WindowObject>();

	///////////////////////////////////////////////////////////////////////////
	public override void Initialize()
	{
		base.Initialize();
	}

	///////////////////////////////////////////////////////////////////////////
	public override void Release()
	{
		base.Release();
	}

	///////////////////////////////////////////////////////////////////////////
	protected override void Update()
	{
		if (m_ActiveObjects.Count > 0)
		{
			// Copied to an array so entries can be removed from the dictionary inside the loop.
			WindowObject[] objList = m_ActiveObjects.Values.ToArray();
			for (int i = 0; i < objList.Length; i++)
			{
				NGUIWindowBase curr = objList[i].obj;
				NGUIWindowBase bg = objList[i].background;

				bool isDelete = false;

				{
					if (curr != null)
					{
						if (curr.IsOpen())
						{
							curr.OnOpen();
						}
						else if (curr.IsClose())
						{
							curr.OnClose();
							// Removal is decided only in the close branch, once IsClosed reports
							// true after OnClose.
							isDelete = curr.IsClosed();
						}
					}

					if (bg != null)
					{
						if (bg.IsOpen())
						{
							bg.OnOpen();
						}
						else if (bg.IsClose())
						{
							bg.OnClose();
							isDelete = bg.IsClosed();
						}
					}
				}

				if (isDelete)
				{
					m_ActiveObjects.Remove(objList[i].key);
				}
			}
		}
	}

	///////////////////////////////////////////////////////////////////////////
	public override NGUIWindowBase Activate(string key, bool back)
	{
		// A key already recorded is reopened from its stored pair, even one still closing, and no
		// new entry is added.
		WindowObject active = GetActiveWindowObject(key);
		if (active != null)
		{
			m_Current = active.obj;
			m_CurrentBg = active.background;

			if (m_Current != null)
			{
				m_Current.Open();
			}
			if (back && m_CurrentBg != null)
			{
				m_CurrentBg.Open();
			}

			return m_Current;
		}

		// Cleared so that the base Activate, which does nothing while a window is current, always
		// performs the lookup and the opening.
		m_Current = null;
		base.Activate(key, back);

		// An unknown key with back true still records an entry holding only the fallback
		// background, provided that background is set.
		if (m_Current != null || m_CurrentBg != null)
		{
			WindowObject obj = new WindowObject();
			obj.key = key;
			obj.obj = m_Current;
			obj.background = m_CurrentBg;

			m_ActiveObjects.Add(key, obj);
		}

		return m_Current;
	}
	
	public override NGUIWindowBase Activate(string key)
	{
		return Activate(key, true);
	}

	///////////////////////////////////////////////////////////////////////////
	public NGUIWindowBase Disactivate(string key, bool back)
	{
		WindowObject active = GetActiveWindowObject(key);
		if (active != null)
		{
			// Points the current pair at the stored entry so the base Disactivate closes that
			// entry's window and background; afterwards m_Current is null while m_CurrentBg still
			// names that background.
			m_Current = active.obj;
			m_CurrentBg = active.background;

			return Disactivate(back);
		}

		return null;
	}

	public NGUIWindowBase Disactivate(string key)
	{
		return Disactivate(key, true);
	}

	///////////////////////////////////////////////////////////////////////////
	public WindowObject GetActiveWindowObject(string key)
	{
		WindowObject obj = null;
		if (m_ActiveObjects.TryGetValue(key, out obj))
		{
			return obj;
		}

		return null;
	}

	///////////////////////////////////////////////////////////////////////////
	public bool IsOpen(string key)
	{
		// The background's state is reported when there is one, otherwise the window's; an
		// unrecorded key counts as not open here, and IsClose and IsClosed below treat it as
		// closed.
		WindowObject active = GetActiveWindowObject(key);
		if (active != null)
		{
			if (active.background != null)
			{
				return active.background.IsOpen();
			}
			else if (active.obj != null)
			{
				return active.obj.IsOpen();
			}
		}

		return false;
	}

	public bool IsOpened(string key)
	{
		WindowObject active = GetActiveWindowObject(key);
		if (active != null)
		{
			if (active.background != null)
			{
				return active.background.IsOpened();
			}
			else if (active.obj != null)
			{
				return active.obj.IsOpened();
			}
		}

		return false;
	}

	public bool IsClose(string key)
	{
		WindowObject active = GetActiveWindowObject(key);
		if (active != null)
		{
			if (active.background != null)
			{
				return active.background.IsClose();
			}
			else if (active.obj != null)
			{
				return active.obj.IsClose();
			}
		}

		return true;
	}

	public bool IsClosed(string key)
	{
		WindowObject active = GetActiveWindowObject(key);
		if (active != null)
		{
			if (active.background != null)
			{
				return active.background.IsClosed();
			}
			else if (active.obj != null)
			{
				return active.obj.IsClosed();
			}
		}

		return true;
	}
}
