/*
 * Holds a serialized table of keyed windows, each with an optional background of its own, plus a
 * fallback background, and lets Activate show at most one window at a time. Activate looks a key
 * up, keeps the window in m_Current and the chosen background in m_CurrentBg, and calls Open on
 * both. Disactivate closes them and clears m_Current. Update polls that pair each frame and calls
 * OnOpen or OnClose while they report an opening or closing phase. DisactivateAll, Enable and
 * Disable act on every listed window and the fallback background, not only on the current pair.
 */
using UnityEngine;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////
[AddComponentMenu("Scripts/System/NGUI/NGUIWindowList")]
public class NGUIWindowList : MonoBehaviour
{
	/// <summary>
	/// One inspector row: the lookup key, the window to show, and an optional background that takes
	/// precedence over the list's fallback background when the row is activated with a background.
	/// </summary>
	[System.Serializable]
	public class WindowObject
	{
		public string key;
		public NGUIWindowBase obj;
		public NGUIWindowBase background;
	}

	[SerializeField]
	private NGUIWindowBase m_Background;

	[SerializeField]
	private List<WindowObject> m_Objects = new List<WindowObject>();

	/// <summary>
	/// Set by Activate and cleared by Disactivate or DisactivateAll; while it is non-null, further
	/// Activate calls in this class do nothing and return it.
	/// </summary>
	protected NGUIWindowBase m_Current;
	/// <summary>
	/// Disactivate never clears it and only DisactivateAll does, so after a plain Disactivate it
	/// still points at the last background used.
	/// </summary>
	protected NGUIWindowBase m_CurrentBg;

	public List<WindowObject> list { get { return m_Objects; } }
	/// <summary>
	/// Returns a fresh array on each call, unlike list, which exposes the live list.
	/// </summary>
	public WindowObject[] objects { get { return m_Objects.ToArray(); } }
	public NGUIWindowBase current { get { return m_Current; } }
	public NGUIWindowBase background { get { return m_CurrentBg; } }
	public NGUIWindowBase backgroundDefault{ get { return m_Background; } }

	///////////////////////////////////////////////////////////////////////////
	private void Awake()
	{
		Initialize();
	}

	///////////////////////////////////////////////////////////////////////////
	public virtual void Initialize()
	{
	}

	///////////////////////////////////////////////////////////////////////////
	public virtual void Release()
	{
	}

	///////////////////////////////////////////////////////////////////////////
	protected virtual void Update()
	{
		// Polled every frame, so the window's OnOpen or OnClose runs for as long as it reports the
		// open or close phase; both calls are skipped once it reports neither.
		if (m_Current != null)
		{
			if (m_Current.IsOpen())
			{
				m_Current.OnOpen();
			}
			else if (m_Current.IsClose())
			{
				m_Current.OnClose();
			}
		}

		if (m_CurrentBg != null)
		{
			if (m_CurrentBg.IsOpen())
			{
				m_CurrentBg.OnOpen();
			}
			else if (m_CurrentBg.IsClose())
			{
				m_CurrentBg.OnClose();
			}
		}
	}

	///////////////////////////////////////////////////////////////////////////
	public virtual NGUIWindowBase Activate(string key, bool back)
	{
		// Only one window can be current; a second Activate while one is shown returns the shown
		// window without opening the new key.
		if (m_Current == null)
		{
			WindowObject obj;
			obj = GetWindowObject(key);
			if (obj != null)
			{
				m_Current = obj.obj;
				// Background choice: the row's own background if set, otherwise the fallback; with
				// back false, m_CurrentBg keeps its old value and is not opened below.
				if (back)
				{
					if (obj.background != null)
					{
						m_CurrentBg = obj.background;
					}
					else
					{
						m_CurrentBg = m_Background;
					}
				}
			}
			else if (back)
			{
				m_CurrentBg = m_Background;
			}

			if (m_Current != null)
			{
				m_Current.Open();
			}
			if (back && m_CurrentBg != null)
			{
				m_CurrentBg.Open();
			}
		}

		return m_Current;
	}

	public virtual NGUIWindowBase Activate(string key)
	{
		return Activate(key, true);
	}

	///////////////////////////////////////////////////////////////////////////
	public NGUIWindowBase Disactivate(bool back)
	{
		// Returns the window that was current, or null when none was, so callers can tell whether
		// a window was closed.
		NGUIWindowBase ret = m_Current;
		if (m_Current != null)
		{
			if (m_Current != null)
			{
				m_Current.Close();
			}
			m_Current = null;

			// The background is closed only when it reports open or opened, so one that is already
			// closing or closed is left alone.
			if (back && m_CurrentBg != null)
			{
				if (m_CurrentBg.IsOpen() || m_CurrentBg.IsOpened())
				{
					m_CurrentBg.Close();
				}
			}
		}
		else if (back && m_CurrentBg != null)
		{
			if (m_CurrentBg.IsOpen() || m_CurrentBg.IsOpened())
			{
				m_CurrentBg.Close();
			}
		}

		return ret;
	}
	public NGUIWindowBase Disactivate()
	{
		return Disactivate(true);
	}

	///////////////////////////////////////////////////////////////////////////
	public void DisactivateAll()
	{
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Objects[i].obj != null)
			{
				// Objects whose GameObject is active go through Close; inactive ones get
				// CloseImmidiate instead.
				if (m_Objects[i].obj.gameObject.activeSelf)
				{
					m_Objects[i].obj.Close();
				}
				else
				{
					m_Objects[i].obj.CloseImmidiate();
				}
			}

			if (m_Objects[i].background != null)
			{
				if (m_Objects[i].background.gameObject.activeSelf)
				{
					m_Objects[i].background.Close();
				}
				else
				{
					m_Objects[i].background.CloseImmidiate();
				}
			}
		}

		if (m_Background != null && m_Background.gameObject != null)
		{
			if (m_Background.gameObject.activeSelf)
			{
				m_Background.Close();
			}
			else
			{
				m_Background.CloseImmidiate();
			}			
		}

		// Both references are dropped so the next Activate can pick a new window.
		m_Current = null;
		m_CurrentBg = null;
	}

	///////////////////////////////////////////////////////////////////////////
	public void Enable()
	{
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Objects[i].obj != null)
			{
				m_Objects[i].obj.gameObject.SetActive(true);
			}

			if (m_Objects[i].background != null)
			{
				m_Objects[i].background.gameObject.SetActive(true);
			}
		}

		if (m_Background != null && m_Background.gameObject != null)
		{
			m_Background.gameObject.SetActive(true);
		}
	}

	public void Disable()
	{
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Objects[i].obj != null)
			{
				m_Objects[i].obj.gameObject.SetActive(false);
			}

			if (m_Objects[i].background != null)
			{
				m_Objects[i].background.gameObject.SetActive(false);
			}
		}

		if (m_Background != null && m_Background.gameObject != null)
		{
			m_Background.gameObject.SetActive(false);
		}
	}

	///////////////////////////////////////////////////////////////////////////
	public void Enable(int index)
	{
		// Only the upper bound is checked, so an index at or past the count does nothing; the
		// fallback background is switched together with the indexed row.
		if (index < m_Objects.Count)
		{
			if (m_Objects[index].obj != null)
			{
				m_Objects[index].obj.gameObject.SetActive(true);
			}

			if (m_Objects[index].background != null)
			{
				m_Objects[index].background.gameObject.SetActive(true);
			}

			if (m_Background != null && m_Background.gameObject != null)
			{
				m_Background.gameObject.SetActive(true);
			}
		}
	}

	public void Disable(int index)
	{
		if (index < m_Objects.Count)
		{
			if (m_Objects[index].obj != null)
			{
				m_Objects[index].obj.gameObject.SetActive(false);
			}

			if (m_Objects[index].background != null)
			{
				m_Objects[index].background.gameObject.SetActive(false);
			}

			if (m_Background != null && m_Background.gameObject != null)
			{
				m_Background.gameObject.SetActive(false);
			}
		}
	}

	///////////////////////////////////////////////////////////////////////////
	public virtual WindowObject GetWindowObject(string key)
	{
		WindowObject ret;
		// List.Find returns the first matching row, or null when no row has the key.
		ret = m_Objects.Find((obj) => obj.key == key);
		if (ret != null)
		{
			return ret;
		}

		return null;
	}

	public virtual WindowObject GetWindowObject(int index)
	{
		if (index < m_Objects.Count)
		{
			WindowObject ret;
			ret = m_Objects[index];
			if (ret != null)
			{
				return ret;
			}
		}

		return null;
	}

	///////////////////////////////////////////////////////////////////////////
	public virtual NGUIWindowBase GetWindow(string key)
	{
		WindowObject ret;
		ret = m_Objects.Find((obj) => obj.key == key);
		if (ret != null)
		{
			return ret.obj;
		}

		return null;
	}

	public virtual NGUIWindowBase GetWindowBackground(string key)
	{
		WindowObject ret;
		ret = m_Objects.Find((obj) => obj.key == key);
		if (ret != null)
		{
			return ret.background;
		}

		return null;
	}

	public virtual void SetWindowDefaultBackground(NGUIWindowBase value)
	{
		m_Background = value;
	}

	public virtual NGUIWindowBase GetWindowDefaultBackground()
	{
		return m_Background;
	}

	///////////////////////////////////////////////////////////////////////////
	public bool IsOpen()
	{
		for (int i = 0; i < m_Objects.Count; i++)
		{
			// True only when every listed window reports open, and true for an empty list; the
			// three checks below follow the same pattern.
			if (m_Objects[i].obj.IsOpen() == false)
			{
				return false;
			}
		}

		return true;
	}

	public bool IsOpened()
	{
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Objects[i].obj.IsOpened() == false)
			{
				return false;
			}
		}

		return true;
	}

	public bool IsClose()
	{
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Objects[i].obj.IsClose() == false)
			{
				return false;
			}
		}

		return true;
	}

	public bool IsClosed()
	{
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Objects[i].obj.IsClosed() == false)
			{
				return false;
			}
		}

		return true;
	}

	///////////////////////////////////////////////////////////////////////////
	public virtual void SendEvent(string key)
	{
	}
}
