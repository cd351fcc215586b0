/*
 * Displays a gacha lineup's name and parsed description in a scrollable panel that one OK button
 * closes. SetLineupData must be called before loading ends, because Setup reads the name and
 * description from m_LineupData. After loading, the panel is shifted 3000 units along x and
 * activated off-screen so the grid and scroll view can lay out. It is then moved back and opened
 * with its animation.
 */
using UnityEngine;

public class appHomeGachaDetailView : sysViewBase
{
	private appUIButtonContainer m_BtnContainer;
	private appUiOpenCloseController m_OpenClose;
	private UILabel m_Title;
	private appNetworkElement.DataGachaLineup m_LineupData;

	private GameObject m_SelectMsgObj;
	private UIGrid m_GridRoot;
	private UIScrollView m_ScrollView;

	/// <summary>
	/// The panel's original local position, saved before the off-screen shift and restored at open
	/// step 10.
	/// </summary>
	private Vector3 m_PrePos = Vector3.zero;

	public appHomeGachaDetailView(string id) : base(id) { }

	private static readonly string PREFAB_NAME = "Prefabs/UI/Gacha/Panel_GachaDetail.prefab";

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)State.MAIN, TouchEvent.RETURN, OnTouchReturn);
	}

	private void Setup()
	{
		GameObject titleObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Title", true);
		if (titleObj != null)
		{
			m_Title = GameObjectUtil.FindChildComponentAll<UILabel>(titleObj, "Label", true);
		}

		m_BtnContainer.BindButtonToEvent("Btn_OK", TouchEvent.RETURN, "btnBack");

		if (m_Title != null)
		{
			m_Title.text = m_LineupData.name;
		}

		m_SelectMsgObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Window");
		if (m_SelectMsgObj != null)
		{
			UIGridArrange arrange = GameObjectUtil.FindChildComponentAll<UIGridArrange>(m_BtnContainer.RootObject, "grid", true);
			// The description is parsed into the "grid" arrangement only when it is non-empty and
			// the grid was found.
			if (arrange != null && !string.IsNullOrEmpty(m_LineupData.description))
			{
				appUiEventMessageParse.ParseExt(m_LineupData.description, arrange, true);
			}

			// The grid and its parent scroll view are looked up under "Window" so the open
			// sequence can reposition and reset them.
			m_GridRoot = m_SelectMsgObj.GetComponentInChildren<UIGrid>();
			if (m_GridRoot != null)
			{
				m_ScrollView = m_GridRoot.GetComponentInParent<UIScrollView>();
			}
		}
	}

	public override void Release()
	{
		if (m_BtnContainer != null)
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		base.Release();
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_NAME));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysAssetLoader.RequestInfo info = m_Requests.Get(GetId());
		if (info != null)
		{
			m_BtnContainer = appUIUtil.SetupButtonContainer(info, GetId());

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize(m_BtnContainer.RootObject);

			Setup();

			// Hidden and moved 3000 units right until the open sequence lays it out.
			m_BtnContainer.RootObject.SetActive(false);
			m_PrePos = m_BtnContainer.RootObject.transform.localPosition;
			Vector3 pos = m_PrePos;
			pos.x += 3000;
			m_BtnContainer.RootObject.transform.localPosition = pos;
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		m_BtnContainer.RootObject.SetActive(true);
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{

		switch (state.proc)
		{
			// Step 0 lets the shifted panel stay active for more than 0.2 seconds, then
			// repositions the grid and resets the scroll. Step 10 restores the position and hides
			// the panel, step 20 shows it again and starts the open animation, and step 30 waits
			// for completion. Each step runs on a separate frame.
			case 0:
				if (state.time > 0.2f)
				{
					if (m_GridRoot != null)
					{
						m_GridRoot.Reposition();
					}
					if (m_ScrollView != null)
					{
						m_ScrollView.ResetPosition();
					}

					state.proc = 10;
				}
				break;

			case 10:
				m_BtnContainer.RootObject.transform.localPosition = m_PrePos;
				m_BtnContainer.RootObject.SetActive(false);
				state.proc = 20;
				break;
			case 20:
				m_BtnContainer.RootObject.SetActive(true);
				m_OpenClose.Open();
				state.proc = 30;
				break;
			case 30:
				if (m_OpenClose.IsOpened)
				{
					state.RequestState("main");
					// Step 40 has no case, so nothing else happens here until the state change
					// takes effect.
					state.proc = 40;
				}
				break;
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		m_OpenClose.Close();
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		if (m_OpenClose.IsClosed)
		{
			m_State.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_BtnContainer.RootObject.SetActive(false);
		m_CloseEnd = true;
	}

	public void SetLineupData(appNetworkElement.DataGachaLineup lineup)
	{
		m_LineupData = lineup;
	}

	private enum TouchEvent
	{
		RETURN,
		MAX
	}
}
