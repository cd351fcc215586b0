/*
 * Shows and hides a target object, or the component's own object when no target is set. It uses
 * appUiOpenCloseController tweens when the tween list has a group and plain SetActive otherwise.
 * Awake builds the open/close controller, so Set and isMoving need Awake to have run. A group
 * controller becomes the parent through Add, and Awake adds the toggle to that parent again when
 * one is already set.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/NGUIExt/appToggle")]
public class appToggle : UIWidgetContainer
{
	private bool m_IsActivate = false;
	private appToggleGroupController m_Parent;

	private appUiOpenCloseController m_OpenClose;
	
	[SerializeField]
	protected int m_GroupId = 0;
	public bool m_StartActive = false;
	public GameObject m_TargetObj = null;

	public appToggleGroupController Parent
	{
		set { m_Parent = value; }
	}

	public bool IsStartActive { get { return m_StartActive; } }
	public int GroupId { get { return m_GroupId; } }
	public bool IsActivate { get { return m_IsActivate; } }

	public bool isMoving
	{
		get{ return m_OpenClose.IsOpening || m_OpenClose.IsClosing; }
	}

	void Awake()
	{
		m_OpenClose = new appUiOpenCloseController();
		m_OpenClose.Initialize((m_TargetObj != null) ? m_TargetObj : this.gameObject);
		// The target is activated when opening finishes and deactivated when closing finishes.
		m_OpenClose.OpenedEvent = () =>
		{
			if(m_TargetObj != null) m_TargetObj.SetActive(true);
		};
		m_OpenClose.ClosedEvent = () =>
		{
			if(m_TargetObj != null) m_TargetObj.SetActive(false);
		};

		if(m_Parent != null)
		{
			m_Parent.Add(this);
		}
	}

	void Start ()
	{

	}

	void Update ()
	{

	}

	public void Set(bool activate, bool init)
	{
		// With init true, the state is applied even when it has not changed.
		if(!init && m_IsActivate == activate)
		{
			return;
		}

		m_IsActivate = activate;
		
		if(m_OpenClose.TweenList.HasGroup)
		{
			if(m_IsActivate)
			{
				// The target is activated before the open tween starts.
				if(m_TargetObj != null) m_TargetObj.SetActive(true);
				m_OpenClose.Open();
			}
			else if(init)
			{
				// During init an inactive toggle hides its target at once and plays no close
				// tween.
				if(m_TargetObj != null) m_TargetObj.SetActive(false);
			}
			else
			{
				m_OpenClose.Close();
			}
		}
		else
		{
			// With no tween group, the target follows the state directly.
			if(m_TargetObj != null) m_TargetObj.SetActive(m_IsActivate);
		}
	}

	public void Set(bool activate)
	{
		Set(activate, false);
	}
}
