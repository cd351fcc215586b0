/*
 * Builds and runs a player-title panel. After the prefab loads, UIPlayerTitle wraps its objects
 * into a header with two tabs and two pages of numbered title entries, and the view binds buttons
 * to touch events. The Front and Rear handlers call UIPlayerTitle.SetType, which switches the
 * active page and forwards to UICurrentTitle to move the tab arrow. Page entries are found by
 * probing Title01, Title02 and so on until a name is missing. BindEvent uses the same probe to tag
 * each entry button with its page and zero-based index. Tapping an entry pushes a single-button
 * info window onto the view controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class appHomePlayerTitleView : sysViewBase
{
	/// <summary>
	/// Values index the touch-event table. MAX is the table size and must stay last so Initialize
	/// allocates one slot per handled event.
	/// </summary>
	private enum TouchEvent
	{
		RETURN,
		FRONT,
		REAR,
		TITLE,
		MAX
	}

	/// <summary>
	/// Owns the header and both pages and keeps m_Type in step with what is shown; SetType is the
	/// only method that changes that state.
	/// </summary>
	private class UIPlayerTitle
	{
		public enum ActiveType
		{
			FRONT,
			REAR,
			NONE
		}

		private appHomePlayerTitleView.UICurrentTitle m_Current;

		private appHomePlayerTitleView.UIPage m_Front;

		private appHomePlayerTitleView.UIPage m_Rear;

		/// <summary>
		/// Stays NONE until the first SetType call; ObjectsSetup sets FRONT right after
		/// construction.
		/// </summary>
		private appHomePlayerTitleView.UIPlayerTitle.ActiveType m_Type = appHomePlayerTitleView.UIPlayerTitle.ActiveType.NONE;

		public appHomePlayerTitleView.UIPlayerTitle.ActiveType Type
		{
			get
			{
				return this.m_Type;
			}
		}

		public appHomePlayerTitleView.UICurrentTitle Current
		{
			get
			{
				return this.m_Current;
			}
		}

		public appHomePlayerTitleView.UIPage Front
		{
			get
			{
				return this.m_Front;
			}
		}

		public appHomePlayerTitleView.UIPage Rear
		{
			get
			{
				return this.m_Rear;
			}
		}

		/// <summary>
		/// The Front and Rear pages are built only when a ScrollView child exists under root;
		/// otherwise both stay null and SetType skips them. The header is always constructed,
		/// because UICurrentTitle accepts a null root when Title is not found.
		/// </summary>
		public UIPlayerTitle(GameObject root)
		{
			this.m_Current = new appHomePlayerTitleView.UICurrentTitle(GameObjectUtil.FindChildAll(root, "Title", true));
			GameObject gameObject = GameObjectUtil.FindChildAll(root, "ScrollView", true);
			if (gameObject != null)
			{
				this.m_Front = new appHomePlayerTitleView.UIPage(GameObjectUtil.FindChildAll(root, "Front", true));
				this.m_Rear = new appHomePlayerTitleView.UIPage(GameObjectUtil.FindChildAll(root, "Rear", true));
			}
		}

		public void SetType(appHomePlayerTitleView.UIPlayerTitle.ActiveType type)
		{
			// NONE matches no case here, so the pages keep whatever activity they had, while the
			// header still hides both arrows.
			switch (type)
			{
			case appHomePlayerTitleView.UIPlayerTitle.ActiveType.FRONT:
				if (this.m_Front != null)
				{
					this.m_Front.Activate();
				}
				if (this.m_Rear != null)
				{
					this.m_Rear.Deactivate();
				}
				break;
			case appHomePlayerTitleView.UIPlayerTitle.ActiveType.REAR:
				if (this.m_Front != null)
				{
					this.m_Front.Deactivate();
				}
				if (this.m_Rear != null)
				{
					this.m_Rear.Activate();
				}
				break;
			}
			if (this.m_Current != null)
			{
				this.m_Current.SetType(type);
			}
			// Recorded last, so Type reflects the latest request even when some parts were missing
			// and were skipped.
			this.m_Type = type;
		}
	}

	/// <summary>
	/// Header holding the two tab buttons; each tab's Arrow child marks the selected page.
	/// </summary>
	private class UICurrentTitle
	{
		private appHomePlayerTitleView.UIItem m_Front;

		private appHomePlayerTitleView.UIItem m_Rear;

		private GameObject m_FrontArrow;

		private GameObject m_RearArrow;

		public appHomePlayerTitleView.UIItem Front
		{
			get
			{
				return this.m_Front;
			}
		}

		public appHomePlayerTitleView.UIItem Rear
		{
			get
			{
				return this.m_Rear;
			}
		}

		/// <summary>
		/// Each tab is optional. A missing Btn_Front or Btn_Rear leaves its item and arrow null,
		/// and every later use checks for null.
		/// </summary>
		public UICurrentTitle(GameObject root)
		{
			if (root != null)
			{
				GameObject gameObject = GameObjectUtil.FindChildAll(root, "Btn_Front", true);
				if (gameObject != null)
				{
					this.m_Front = new appHomePlayerTitleView.UIItem(gameObject);
					this.m_FrontArrow = GameObjectUtil.FindChildAll(gameObject, "Arrow", true);
				}
				gameObject = GameObjectUtil.FindChildAll(root, "Btn_Rear", true);
				if (gameObject != null)
				{
					this.m_Rear = new appHomePlayerTitleView.UIItem(gameObject);
					this.m_RearArrow = GameObjectUtil.FindChildAll(gameObject, "Arrow", true);
				}
			}
		}

		public void SetType(appHomePlayerTitleView.UIPlayerTitle.ActiveType type)
		{
			switch (type)
			{
			case appHomePlayerTitleView.UIPlayerTitle.ActiveType.FRONT:
				if (this.m_FrontArrow != null)
				{
					this.m_FrontArrow.SetActive(true);
				}
				if (this.m_RearArrow != null)
				{
					this.m_RearArrow.SetActive(false);
				}
				break;
			case appHomePlayerTitleView.UIPlayerTitle.ActiveType.REAR:
				if (this.m_FrontArrow != null)
				{
					this.m_FrontArrow.SetActive(false);
				}
				if (this.m_RearArrow != null)
				{
					this.m_RearArrow.SetActive(true);
				}
				break;
			// NONE hides both arrows, so no tab is marked.
			case appHomePlayerTitleView.UIPlayerTitle.ActiveType.NONE:
				if (this.m_FrontArrow != null)
				{
					this.m_FrontArrow.SetActive(false);
				}
				if (this.m_RearArrow != null)
				{
					this.m_RearArrow.SetActive(false);
				}
				break;
			}
		}
	}

	/// <summary>
	/// One page of title entries; its root is shown or hidden as a unit.
	/// </summary>
	private class UIPage
	{
		private GameObject m_Root;

		private appHomePlayerTitleView.UIItem[] m_Items;

		public UIPage(GameObject root)
		{
			this.m_Root = root;
			List<appHomePlayerTitleView.UIItem> list = new List<appHomePlayerTitleView.UIItem>();
			// Probes children named Title01, Title02, and so on in order, and stops at the first
			// missing name. With Title01 to Title03 present, the page gets 3 items. If Title02
			// were absent, only Title01 would be collected, even when Title03 exists. The array is
			// empty, not null, when Title01 is missing.
			int i = 1;
			GameObject gameObject = GameObjectUtil.FindChildAll(root, "Title" + i.ToString("00"), true);
			while (gameObject != null)
			{
				list.Add(new appHomePlayerTitleView.UIItem(gameObject));
				gameObject = GameObjectUtil.FindChildAll(root, "Title" + (++i).ToString("00"), true);
			}
			this.m_Items = list.ToArray();
		}

		public void Activate()
		{
			if (this.m_Root != null)
			{
				this.m_Root.SetActive(true);
			}
		}

		public void Deactivate()
		{
			if (this.m_Root != null)
			{
				this.m_Root.SetActive(false);
			}
		}

		public appHomePlayerTitleView.UIItem[] GetItems()
		{
			return this.m_Items;
		}
	}

	/// <summary>
	/// Wraps a Label child. With no label found, SetText does nothing and GetText returns an empty
	/// string.
	/// </summary>
	private class UIItem
	{
		private UILabel m_Label;

		public UIItem(GameObject root)
		{
			if (root != null)
			{
				this.m_Label = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Label", true);
			}
		}

		public void SetText(string text)
		{
			if (this.m_Label != null)
			{
				this.m_Label.text = text;
			}
		}

		public string GetText()
		{
			return (!(this.m_Label != null)) ? string.Empty : this.m_Label.text;
		}
	}

	private static readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_PlayerTitle.prefab";

	private appUIButtonContainer m_BtnContainer;

	private appUiOpenCloseController m_OpenClose;

	/// <summary>
	/// Created in ObjectsSetup. The tab and title handlers dereference it, so they rely on the load
	/// step having run.
	/// </summary>
	private appHomePlayerTitleView.UIPlayerTitle m_UI;

	public appHomePlayerTitleView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// Sizes the event table from MAX before any SetProcess call, so every enum value below MAX
		// has a slot.
		base.touchEvent.Initialize((int)TouchEvent.MAX);
		base.touchEvent.SetProcess(0, appHomePlayerTitleView.TouchEvent.RETURN, new sysEventController.EventProcess(this.OnTouchReturn));
		base.touchEvent.SetProcess(0, appHomePlayerTitleView.TouchEvent.FRONT, new sysEventController.EventProcess(this.OnFront));
		base.touchEvent.SetProcess(0, appHomePlayerTitleView.TouchEvent.REAR, new sysEventController.EventProcess(this.OnRear));
		base.touchEvent.SetProcess(0, appHomePlayerTitleView.TouchEvent.TITLE, new sysEventController.EventProcess(this.OnTitle));
	}

	/// <summary>
	/// Objects are built before BindEvent, which looks up the same buttons under the container
	/// root.
	/// </summary>
	private void Setup()
	{
		this.ObjectsSetup();
		this.BindEvent();
	}

	private void ObjectsSetup()
	{
		this.m_UI = new appHomePlayerTitleView.UIPlayerTitle(this.m_BtnContainer.RootObject);
		// Front is selected first, so the panel opens on the front page with its arrow shown.
		this.m_UI.SetType(appHomePlayerTitleView.UIPlayerTitle.ActiveType.FRONT);
		appHomePlayerTitleView.UIItem[] items = this.m_UI.Front.GetItems();
		// Gives each entry a fixed prefix plus a two-digit, one-based number, so the third front
		// item ends in 03.
		for (int i = 0; i < items.Length; i++)
		{
			items[i].SetText("前称号" + (i + 1).ToString("00"));
		}
		items = this.m_UI.Rear.GetItems();
		for (int j = 0; j < items.Length; j++)
		{
			items[j].SetText("後称号" + (j + 1).ToString("00"));
		}
	}

	private void BindEvent()
	{
		// Return plays btnBack through the container. The tab buttons pass no sound because
		// OnFront and OnRear play btnNext themselves.
		this.m_BtnContainer.BindButtonToEvent("Btn_Return", appHomePlayerTitleView.TouchEvent.RETURN, "btnBack", 1f);
		this.m_BtnContainer.BindButtonToEvent("Btn_Front", appHomePlayerTitleView.TouchEvent.FRONT, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("Btn_Rear", appHomePlayerTitleView.TouchEvent.REAR, null, 0f);
		GameObject gameObject = GameObjectUtil.FindChildAll(this.m_BtnContainer.RootObject, "Front", true);
		// Uses the same Title01-onward probe as UIPage, so the bound buttons line up with the page
		// items. Each message carries type 0 for the front page and index num - 1, so Title01
		// reports index 0.
		int num = 1;
		UIButton uIButton = GameObjectUtil.FindChildComponentAll<UIButton>(gameObject, "Title" + num.ToString("00"), true);
		while (uIButton != null)
		{
			UIButtonViewMessage uIButtonViewMessage = this.m_BtnContainer.BindButtonToEvent(uIButton, appHomePlayerTitleView.TouchEvent.TITLE, "btnNext", 1f);
			if (uIButtonViewMessage != null)
			{
				uIButtonViewMessage.values.SetField("type", 0);
				uIButtonViewMessage.values.SetField("index", num - 1);
			}
			uIButton = GameObjectUtil.FindChildComponentAll<UIButton>(gameObject, "Title" + (++num).ToString("00"), true);
		}
		// Same loop for the rear page, with type 1.
		gameObject = GameObjectUtil.FindChildAll(this.m_BtnContainer.RootObject, "Rear", true);
		num = 1;
		uIButton = GameObjectUtil.FindChildComponentAll<UIButton>(gameObject, "Title" + num.ToString("00"), true);
		while (uIButton != null)
		{
			UIButtonViewMessage uIButtonViewMessage2 = this.m_BtnContainer.BindButtonToEvent(uIButton, appHomePlayerTitleView.TouchEvent.TITLE, "btnNext", 1f);
			if (uIButtonViewMessage2 != null)
			{
				uIButtonViewMessage2.values.SetField("type", 1);
				uIButtonViewMessage2.values.SetField("index", num - 1);
			}
			uIButton = GameObjectUtil.FindChildComponentAll<UIButton>(gameObject, "Title" + (++num).ToString("00"), true);
		}
	}

	/// <summary>
	/// Releases the container before the base view. The null reset makes a repeated call skip the
	/// container.
	/// </summary>
	public override void Release()
	{
		if (this.m_BtnContainer != null)
		{
			this.m_BtnContainer.Release();
			this.m_BtnContainer = null;
		}
		base.Release();
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// Registers the prefab load under this view's id; StateLoad_End fetches it with the same
		// key.
		base.m_Requests.Add(base.GetId(), appAsset.loader.LoadBuiltin(true, appHomePlayerTitleView.RESOURCE_PATH, null), false);
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysAssetLoader.RequestInfo requestInfo = base.m_Requests.Get(base.GetId());
		// If no request is found, nothing is built. The open and close states dereference
		// m_BtnContainer and m_OpenClose, so they rely on this branch having run.
		if (requestInfo != null)
		{
			this.m_BtnContainer = appUIUtil.SetupButtonContainer(requestInfo, base.GetId());
			this.m_OpenClose = new appUiOpenCloseController();
			this.m_OpenClose.Initialize(this.m_BtnContainer.RootObject);
			this.Setup();
			// The root stays hidden until StateOpen_Begin shows it.
			this.m_BtnContainer.RootObject.SetActive(false);
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		this.m_BtnContainer.RootObject.SetActive(true);
		this.m_OpenClose.Open();
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Polled each tick until the open animation finishes, then requests the main state.
		if (this.m_OpenClose.IsOpened)
		{
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		this.m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		this.m_OpenClose.Close();
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Likewise waits for the close animation before going idle; StateClose_End then hides the
		// root.
		if (this.m_OpenClose.IsClosed)
		{
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		this.m_CloseEnd = true;
		this.m_BtnContainer.RootObject.SetActive(false);
	}

	private bool OnFront(sysEventController.Message msg)
	{
		this.m_UI.SetType(appHomePlayerTitleView.UIPlayerTitle.ActiveType.FRONT);
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnRear(sysEventController.Message msg)
	{
		this.m_UI.SetType(appHomePlayerTitleView.UIPlayerTitle.ActiveType.REAR);
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnTitle(sysEventController.Message msg)
	{
		sysValue sysValue;
		// Only the presence of index is checked. Neither type nor the index value changes the
		// window, which shows a fixed title, a fixed message and one OK button.
		if (msg.valueList.TryGetField("index", out sysValue))
		{
			appCommonWindowView appCommonWindowView = new appCommonWindowView("titleInfo", appCommonWindowView.WindowType.SINGLE, false);
			if (appCommonWindowView != null)
			{
				appCommonWindowView.SetTitle("称号獲得条件");
				appCommonWindowView.SetMessage("称号の獲得条件の詳細");
				appCommonWindowView.SetButtonLabel("OK", 0);
				base.viewController.Push(appCommonWindowView.GetId(), appCommonWindowView);
			}
		}
		return false;
	}
}
