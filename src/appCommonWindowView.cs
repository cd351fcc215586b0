/*
 * Drives a shared pop-up window prefab in one of the layouts listed in WindowType. The layout is
 * chosen by using the WindowType value as an index into parallel tables of window keys and button
 * object names. Callers construct it and set the title, message, labels, icon data, sound timings
 * and callbacks before loading. StateLoad_Begin requests the atlases the layout needs, and
 * StateLoad_Main loads the prefab, builds labels, icons, buttons and banner, then waits for
 * character icons before going idle. A button press records its TouchEvent and closes the window,
 * and StateClose_End then runs the callback for that press unless the window was cancelled.
 */
using UnityEngine;
using System;

public class appCommonWindowView : appUIWindowViewBase
{	
	private static readonly string RESOURCE_PATH = "Prefabs/UI/Home/Panel_Window.prefab";	//リソースへのパスを指定

	public const int BEGINNER_MULTI_HOST_GROUP = 1;

	public const int BEGINNER_MULTI_GUEST_GROUP = 2;

	/// <summary>
	/// Window object keys indexed by (int)WindowType; BUTTON_OBJECT_KEY_TBL and
	/// CLOSE_BUTTON_OBJECT_KEY_TBL use the same index, so all three tables must keep the enum's
	/// order.
	/// </summary>
	protected readonly string[] WINDOW_KEYS = new string[]
	{
		"SingleButton",
		"DoubleButtons",
		"TripleButtons",
		"Icon",
		"Banner",
		"BeginMulti",
		"Caution",
		"RareItemGet"
	};

	/// <summary>
	/// Button object names per window type, left to right. ButtonSetup binds entry i to TouchEvent
	/// (offset + i), and _InitializeLabel makes one button label per entry.
	/// </summary>
	private readonly string[][] BUTTON_OBJECT_KEY_TBL = new string[][]
	{
		new string[] { "SingleButton" },
		new string[] { "DoubleButtonLeft", "DoubleButtonRight" },
		new string[] { "TripleButtonLeft", "TripleButtonCenter", "TripleButtonRight" },
		new string[] { "IconButtonLeft", "IconButtonRight" },
		new string[] { "BnSingleButton" },
		new string[] { "BgIconButtonLeft", "BgIconButtonRight" },
		new string[] { "CautionButton" },
		new string[] { "RareItemGetButton" }
	};

	/// <summary>
	/// Close button name per window type. An empty entry means ButtonSetup binds no RETURN event
	/// for that type.
	/// </summary>
	private readonly string[] CLOSE_BUTTON_OBJECT_KEY_TBL = new string[]
	{
		"SBWindowCloseButton",
		"DBWindowCloseButton",
		"TBWindowCloseButton",
		"IconWindowCloseButton",
		string.Empty,
		"BgIconWindowCloseBtn",
		"CaWindowCloseButton",
		string.Empty
	};

	private WindowType m_Type = WindowType.MAX;

	private bool m_IsDispClose = true;

	/// <summary>
	/// MAX means no button has been pressed yet. The first press stores its event here, and the
	/// handlers ignore every later press. No code here resets it to MAX.
	/// </summary>
	private TouchEvent m_EventIndex = TouchEvent.MAX;

	private bool m_TitleVisible = true;

	private LabelExt m_TitleLabel = new LabelExt("Title", false);

	private LabelExt m_MsgLabel = new LabelExt("Msg", false);

	private CharaParams[] m_CharaParams = new CharaParams[0];

	private CharaIconContainer[] m_CharaIcons = new CharaIconContainer[0];

	private appUICharaDataIcon.DispType m_CharaDispType = appUICharaDataIcon.DispType.MAX;

	private appNetworkElement.DataItem[] m_ItemParams = new appNetworkElement.DataItem[0];

	private appUIItemIcon[] m_ItemIcons = new appUIItemIcon[0];

	/// <summary>
	/// One SEParam array per SEParam.State (OPEN, MAIN, CLOSE), filled by SetSEParams and played by
	/// UpdateSE.
	/// </summary>
	private SEParam[][] m_SEParams = new SEParam[3][];

	/// <summary>
	/// Set by the first close/back touch. It blocks repeat cancels, and it makes StateClose_End
	/// skip every button callback.
	/// </summary>
	private bool m_IsCancel;

	private Action m_OnSingle;

	private Action m_OnDoubleLeft;

	private Action m_OnDoubleRight;

	private Action m_OnTripleLeft;

	private Action m_OnTripleCenter;

	private Action m_OnTripleRight;

	private LabelExt[] m_ButtonLabelTbl;

	private BannerParam m_BannerParam;

	private bool m_IsButtonSingle;

	/// <summary>
	/// The type must be below MAX, because it indexes the key tables directly; MAX would be past
	/// their end and throw.
	/// </summary>
	public appCommonWindowView(string id, WindowType type) : base(id)
	{
		this.m_Type = type;
		this.m_ValueListGroupId = -1;
		this._InitializeLabel(this.BUTTON_OBJECT_KEY_TBL[(int)this.m_Type]);
	}

	public appCommonWindowView(string id, WindowType type, bool isCloseDisp) : base(id)
	{
		this.m_Type = type;
		this.m_IsDispClose = isCloseDisp;
		this.m_ValueListGroupId = -1;
		this._InitializeLabel(this.BUTTON_OBJECT_KEY_TBL[(int)this.m_Type]);
	}

	public appCommonWindowView(string id, WindowType type, int valueGroupId, bool isCloseDisp) : base(id)
	{
		this.m_Type = type;
		this.m_IsDispClose = isCloseDisp;
		this.m_ValueListGroupId = valueGroupId;
		this._InitializeLabel(this.BUTTON_OBJECT_KEY_TBL[(int)this.m_Type]);
	}

	/// <summary>
	/// Position of the pressed button within its own group: the single button or a left button
	/// gives 0, DOUBLE_RIGHT (3) gives 3-2=1, and TRIPLE_RIGHT (6) gives 6-4=2. It also gives 0
	/// when nothing was pressed.
	/// </summary>
	public int touchedEventOffset
	{
		get
		{
			switch (this.m_EventIndex)
			{
			case TouchEvent.SINGLE:
				return 0;
			case TouchEvent.DOUBLE_LEFT:
			case TouchEvent.DOUBLE_RIGHT:
				return (int)this.m_EventIndex - 2;
			case TouchEvent.TRIPLE_LEFT:
			case TouchEvent.TRIPLE_CENTER:
			case TouchEvent.TRIPLE_RIGHT:
				return (int)this.m_EventIndex - 4;
			}
			return 0;
		}
	}

	/// <summary>
	/// Creates one LabelExt per button object name. The labels are only bound to scene objects
	/// later, in _SetupLabel, so SetButtonLabel can store text before the window loads.
	/// </summary>
	private void _InitializeLabel(string[] objNameTbl)
	{
		if (objNameTbl == null)
		{
			return;
		}
		if (objNameTbl.Length == 0)
		{
			return;
		}
		this.m_ButtonLabelTbl = new LabelExt[objNameTbl.Length];
		for (int i = 0; i < objNameTbl.Length; i++)
		{
			this.m_ButtonLabelTbl[i] = new LabelExt(objNameTbl[i], false);
		}
		return;
	}

	/// <summary>
	/// Binds the title, message, button labels and base-class labels to the objects in the loaded
	/// window. It needs Window.GetWindow to find the window, so it only works after the prefab is
	/// set up.
	/// </summary>
	private void _SetupLabel()
	{
		NGUIWindowBase window = Window.GetWindow(this.WINDOW_KEYS[(int)this.m_Type]);
		this.m_TitleLabel.SearchLabel(window);
		this.m_MsgLabel.SearchLabel(window);
		if (this.m_ButtonLabelTbl != null)
		{
			if (this.m_ButtonLabelTbl.Length > 0)
			{
				int i = 0;
				int count = this.m_ButtonLabelTbl.Length;
				while (i < count)
				{
					this.m_ButtonLabelTbl[i].SearchLabel(window);
					i++;
				}
			}
		}
		if (this.m_Labels.Count > 0)
		{
			int j = 0;
			int count = this.m_Labels.Count;
			while (j < count)
			{
				this.m_Labels[j].SearchLabel(window);
				j++;
			}
		}
		return;
	}

	protected override NGUIWindowBase ActivateWindow()
	{
		return Window.Activate(this.WINDOW_KEYS[(int)this.m_Type]);
	}

	/// <summary>
	/// Registers every TouchEvent handler in group 0; ButtonSetup later links the prefab's button
	/// objects to these events.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		this.touchEvent.Initialize((int)TouchEvent.MAX);
		this.touchEvent.SetProcess(0, TouchEvent.RETURN, new sysEventController.EventProcess(this.OnTouchClose));
		this.touchEvent.SetProcess(0, TouchEvent.SINGLE, new sysEventController.EventProcess(this.OnSingle));
		this.touchEvent.SetProcess(0, TouchEvent.DOUBLE_LEFT, new sysEventController.EventProcess(this.OnDoubleLeft));
		this.touchEvent.SetProcess(0, TouchEvent.DOUBLE_RIGHT, new sysEventController.EventProcess(this.OnDoubleRight));
		this.touchEvent.SetProcess(0, TouchEvent.TRIPLE_LEFT, new sysEventController.EventProcess(this.OnTripleLeft));
		this.touchEvent.SetProcess(0, TouchEvent.TRIPLE_CENTER, new sysEventController.EventProcess(this.OnTripleCenter));
		this.touchEvent.SetProcess(0, TouchEvent.TRIPLE_RIGHT, new sysEventController.EventProcess(this.OnTripleRight));
	}

	public override void Release()
	{
		// These two types requested this atlas in StateLoad_Begin, so it is unloaded here as well.
		if (this.m_Type == WindowType.ICON || this.m_Type == WindowType.BEGINNERMULTI)
		{
			appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
		}
		if (this.m_Labels.Count > 0)
		{
			this.m_Labels.Clear();
		}
		base.Release();
	}

	/// <summary>
	/// Forwards the per-frame update to each character icon's data icon.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (this.m_CharaIcons != null)
		{
			if (this.m_CharaIcons.Length > 0)
			{
				foreach (CharaIconContainer current in this.m_CharaIcons)
				{
					appUICharaDataIcon dataIcon = current.dataIcon;
					if (dataIcon != null)
					{
						dataIcon.Update();
					}
				}
			}
		}
		return;
	}

	/// <summary>
	/// Runs after the prefab is set up. A null or empty title (m_TitleVisible false) hides TitleBG,
	/// and the close button is shown or hidden from m_IsDispClose, so both must be set before
	/// loading.
	/// </summary>
	private void CompornentsSetup()
	{
		NGUIWindowBase window = Window.GetWindow(this.WINDOW_KEYS[(int)this.m_Type]);
		base.GroupSetup(window);
		this._SetupLabel();
		GameObject titleBG = window.valueList.GetFieldGameObject("TitleBG");
		if (titleBG != null)
		{
			if (titleBG.activeSelf != this.m_TitleVisible)
			{
				titleBG.SetActive(this.m_TitleVisible);
			}
		}
		GameObject closeButton = GameObjectUtil.FindChildAll(window.gameObject, this.CLOSE_BUTTON_OBJECT_KEY_TBL[(int)this.m_Type], true);
		if (closeButton != null)
		{
			closeButton.SetActive(this.m_IsDispClose);
		}
		return;
	}

	/// <summary>
	/// The offset is the TouchEvent of the layout's first button. For example, TRIPLE uses 4, so
	/// its three buttons map to TRIPLE_LEFT, TRIPLE_CENTER and TRIPLE_RIGHT, and ICON and
	/// BEGINNERMULTI use 2, so they reuse the DOUBLE events.
	/// </summary>
	private void ButtonSetup()
	{
		if (!string.IsNullOrEmpty(this.CLOSE_BUTTON_OBJECT_KEY_TBL[(int)this.m_Type]))
		{
			this.m_BtnContainer.BindButtonToEvent(this.CLOSE_BUTTON_OBJECT_KEY_TBL[(int)this.m_Type], TouchEvent.RETURN);
		}
		string[] buttonKeys = this.BUTTON_OBJECT_KEY_TBL[(int)this.m_Type];
		if (buttonKeys != null)
		{
			if (buttonKeys.Length > 0)
			{
				int eventOffset = 0;
				switch (this.m_Type)
				{
				case WindowType.SINGLE:
					eventOffset = 1;
					break;
				case WindowType.DOUBLE:
					eventOffset = 2;
					break;
				case WindowType.TRIPLE:
					eventOffset = 4;
					break;
				case WindowType.ICON:
					eventOffset = 2;
					break;
				case WindowType.BANNER:
					eventOffset = 1;
					break;
				case WindowType.BEGINNERMULTI:
					eventOffset = 2;
					break;
				case WindowType.CAUTION:
					eventOffset = 1;
					break;
				case WindowType.RARE_ITEM_GET:
					eventOffset = 1;
					break;
				}
				for (int i = 0; i < buttonKeys.Length; i++)
				{
					this.m_BtnContainer.BindButtonToEvent(buttonKeys[i], (TouchEvent)(eventOffset + i));
				}
			}
		}
		return;
	}

	/// <summary>
	/// Fills the window's "Grid" with one copy of the "CharaIcon" template per character and one
	/// copy of the "ItemIcon" template per item. A template with no data is deactivated instead. It
	/// then sizes the grid's widget to its children.
	/// </summary>
	protected virtual void InitializeIcon(CharaParams[] charParams, appNetworkElement.DataItem[] itemParams, bool isButtonSingle)
	{
		NGUIWindowBase window = Window.GetWindow(this.WINDOW_KEYS[(int)this.m_Type]);
		if (window == null)
		{
			return;
		}
		UIGrid grid = GameObjectUtil.FindChildComponentAll<UIGrid>(window.gameObject, "Grid", true);
		if (grid == null)
		{
			return;
		}
		GameObject charaIconBase = GameObjectUtil.FindChildAll(grid.gameObject, "CharaIcon", true);
		if (charaIconBase != null)
		{
			if (charParams != null && charParams.Length > 0)
			{
				this.m_CharaIcons = new CharaIconContainer[charParams.Length];
				GameObject[] charaObjects = appUIUtil.DuplicateObject(charaIconBase, charParams.Length);
				for (int i = 0; i < charaObjects.Length; i++)
				{
					appCommonWindowView.CharaIconContainer charaIconContainer = new appCommonWindowView.CharaIconContainer();
					// Copies are named CharaIcon01, CharaIcon02, and so on.
					charaObjects[i].name = "CharaIcon" + (i + 1).ToString("00");
					charaObjects[i].transform.localPosition = Vector3.right * (float)i;
					appUICharaDataIcon dataIcon = new appUICharaDataIcon(charaObjects[i], appUICharaDataIcon.IconType.LIST);
					if (dataIcon != null)
					{
						appUICharaIcon charaIcon = dataIcon.charaIcon;
						if (charaIcon != null)
						{
							charaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty);
						}
						dataIcon.SetLevelLabel("LvLabel");
						dataIcon.SetLvMaxObject("Max");
						dataIcon.SetLvMaxWithTas("MaxRainbow");
						// A null entry still gets an icon, set with character id 0. A valid server
						// id is shown by id; otherwise the icon is built from paramId and level.
						if (charParams[i] != null)
						{
							if (appNetworkUtil.IsValidServerId(charParams[i].sid))
							{
								dataIcon.SetCharaDataId(charParams[i].sid);
							}
							else
							{
								dataIcon.SetCharaParamId(charParams[i].paramId, charParams[i].level, true);
							}
						}
						else
						{
							dataIcon.SetCharaDataId(0L);
						}
						dataIcon.ChangeDispType(this.m_CharaDispType);
						charaIconContainer.dataIcon = dataIcon;
					}
					appUILuckIcon luckIcon = new appUILuckIcon(charaObjects[i], false);
					if (luckIcon != null)
					{
						luckIcon.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "ExtLuck", "ExtLuckMax");
						if (charParams[i] != null)
						{
							luckIcon.SetLuckValue(charParams[i].luck, charParams[i].bonusLuck, charParams[i].extLuck);
						}
						charaIconContainer.luckIcon = luckIcon;
					}
					this.m_CharaIcons[i] = charaIconContainer;
				}
			}
			else
			{
				charaIconBase.SetActive(false);
			}
		}
		// Resets the display type to LEVEL for all icons just built, replacing any type a caller
		// chose with SetCharaIconType before loading.
		this.SetCharaIconType(appUICharaDataIcon.DispType.LEVEL);
		GameObject itemIconBase = GameObjectUtil.FindChildAll(grid.gameObject, "ItemIcon", true);
		if (itemIconBase != null)
		{
			// Moves the item template to the last sibling position, after the character icons.
			itemIconBase.transform.SetSiblingIndex(itemIconBase.transform.parent.childCount);
			if (itemParams != null && itemParams.Length > 0)
			{
				this.m_ItemIcons = new appUIItemIcon[itemParams.Length];
				GameObject[] itemObjects = appUIUtil.DuplicateObject(itemIconBase, this.m_ItemIcons.Length);
				for (int j = 0; j < itemObjects.Length; j++)
				{
					itemObjects[j].name = "ItemIcon" + (j + 1).ToString("00");
					itemObjects[j].transform.localPosition = Vector3.right;
					appUIItemIcon itemIcon = new appUIItemIcon(itemObjects[j]);
					if (itemIcon != null)
					{
						itemIcon.SetMainSprite("Item");
						itemIcon.SetNumLabel("Num");
						itemIcon.SetNumPrefix("x ");
						itemIcon.SetId(itemParams[j].item_id);
						itemIcon.SetNum((long)itemParams[j].cnt);
						this.m_ItemIcons[j] = itemIcon;
					}
				}
			}
			else
			{
				itemIconBase.SetActive(false);
			}
		}
		// Positions the children first so the widget can then be sized from childCount. For
		// example, a horizontal grid with maxPerLine 0, 3 children and cellWidth 100 gets width
		// 300.
		grid.Reposition();
		UIWidget widget = grid.gameObject.GetComponent<UIWidget>();
		if (widget != null)
		{
			int childCount = grid.transform.childCount;
			if (grid.arrangement == UIGrid.Arrangement.Horizontal)
			{
				if (grid.maxPerLine == 0)
				{
					widget.width = (int)((float)childCount * grid.cellWidth);
				}
				else
				{
					widget.width = (int)((float)(childCount % grid.maxPerLine) * grid.cellWidth);
					widget.height = (int)((float)(childCount / grid.maxPerLine) * grid.cellHeight);
				}
			}
			else if (grid.arrangement == UIGrid.Arrangement.Vertical)
			{
				if (grid.maxPerLine == 0)
				{
					widget.height = (int)((float)childCount * grid.cellHeight);
				}
				else
				{
					widget.width = (int)((float)(childCount / grid.maxPerLine) * grid.cellWidth);
					widget.height = (int)((float)(childCount % grid.maxPerLine) * grid.cellHeight);
				}
			}
		}
		if (isButtonSingle)
		{
			GameObject rightButton = GameObjectUtil.FindChildAll(window.gameObject, "IconButtonRight", true);
			if (rightButton != null)
			{
				rightButton.SetActive(false);
			}
		}
		// Re-lays out every grid in the window, not only the icon grid.
		UIGrid[] grids = window.gameObject.GetComponentsInChildren<UIGrid>();
		for (int k = 0; grids != null && k < grids.Length; k++)
		{
			grids[k].Reposition();
		}
		if (isButtonSingle)
		{
			GameObject rightButton = GameObjectUtil.FindChildAll(window.gameObject, "IconButtonRight", true);
			if (rightButton != null)
			{
				rightButton.SetActive(false);
			}
		}
		return;
	}

	/// <summary>
	/// Duplicates the "Item" template under "ItemObj" once per item and fills each copy with its
	/// item data. It returns early and leaves m_ItemIcons unchanged when there are no items or a
	/// required object is missing.
	/// </summary>
	protected virtual void InitializeRareItemIcon(appNetworkElement.DataItem[] items)
	{
		if (items == null)
		{
			return;
		}
		if (items.Length <= 0)
		{
			return;
		}
		NGUIWindowBase window = Window.GetWindow(this.WINDOW_KEYS[(int)this.m_Type]);
		if (window == null)
		{
			return;
		}
		UIGrid grid = GameObjectUtil.FindChildComponentAll<UIGrid>(window.gameObject, "ItemObj", true);
		if (grid == null)
		{
			return;
		}
		GameObject itemBase = GameObjectUtil.FindChildAll(grid.gameObject, "Item", true);
		if (itemBase == null)
		{
			return;
		}
		this.m_ItemIcons = new appUIItemIcon[items.Length];
		GameObject[] itemObjects = appUIUtil.DuplicateObject(itemBase, items.Length);
		for (int i = 0; itemObjects != null && i < itemObjects.Length; i++)
		{
			appUIUtil.GameObjectInitialize(itemObjects[i], itemBase.transform.parent, "Item" + (i + 1).ToString("00"), Vector3.right * (float)i);
			appUIItemIcon itemIcon = new appUIItemIcon(itemObjects[i]);
			itemIcon.SetMainSprite("SpriteItem");
			itemIcon.SetNameLabel("LabelItem");
			itemIcon.SetItemData(items[i]);
			this.m_ItemIcons[i] = itemIcon;
			// Registers each copy's tweeners with the window's tween list so they play with the
			// window.
			UITweener[] tweeners = itemObjects[i].GetComponentsInChildren<UITweener>(true);
			for (int j = 0; tweeners != null && j < tweeners.Length; j++)
			{
				window.tweenList.AddTweener(tweeners[j]);
			}
		}
		grid.Reposition();
		return;
	}

	public void SetBannerParam(string atlas, string sprite)
	{
		this.m_BannerParam = new BannerParam(atlas, sprite);
	}

	/// <summary>
	/// Runs only for BANNER windows after load. It needs the atlas that StateLoad_Begin requested,
	/// and it logs an error and stops if that atlas has no TexInfo.
	/// </summary>
	public void BannerSetup()
	{
		if (this.m_BannerParam == null)
		{
			return;
		}
		if (!this.m_BannerParam.isValid)
		{
			return;
		}
		appUIAtlasContainer.TexInfo texInfo = appUIAtlasContainer.instance.GetTexInfo(this.m_BannerParam.atlas);
		if (texInfo == null)
		{
			appDebugMenu.LogError("load error on common window banner >> " + this.m_BannerParam.atlas);
			return;
		}
		NGUIWindowBase window = Window.GetWindow(this.WINDOW_KEYS[(int)this.m_Type]);
		if (window != null)
		{
			GameObject bannerObject = window.valueList.GetFieldGameObject("banner");
			if (bannerObject != null)
			{
				UISprite sprite = bannerObject.GetComponent<UISprite>();
				if (sprite != null)
				{
					sprite.atlas = texInfo.atlas;
					// The sprite name is applied only if the atlas contains that sprite; otherwise
					// the sprite keeps its prefab name.
					if (sprite.atlas.GetSprite(this.m_BannerParam.sprite) != null)
					{
						// Switching to a different name first guarantees the next assignment is a
						// change even when the name already matches.
						if (sprite.spriteName == this.m_BannerParam.sprite)
						{
							sprite.spriteName = "tmp";
						}
						sprite.spriteName = this.m_BannerParam.sprite;
						sprite.MarkAsChanged();
					}
				}
			}
		}
		return;
	}

	/// <summary>
	/// Plays the back sound and closes only once. Any later close touch returns false without
	/// calling the base.
	/// </summary>
	protected override bool OnTouchClose(sysEventController.Message msg)
	{
		if (!this.m_IsCancel)
		{
			appSoundManager.instance.PlaySE("btnBack");
			this.m_IsCancel = true;
			return base.OnTouchClose(msg);
		}
		return false;
	}

	/// <summary>
	/// All six button handlers follow the same pattern: accept only the first press, record it in
	/// m_EventIndex, then call OnTouchReturn(null); the callback runs later, in StateClose_End.
	/// </summary>
	private bool OnSingle(sysEventController.Message msg)
	{
		if (this.m_EventIndex != TouchEvent.MAX)
		{
			return false;
		}
		appSoundManager.instance.PlaySE("btnNext");
		this.m_EventIndex = TouchEvent.SINGLE;
		this.OnTouchReturn(null);
		return false;
	}

	private bool OnDoubleLeft(sysEventController.Message msg)
	{
		if (this.m_EventIndex != TouchEvent.MAX)
		{
			return false;
		}
		appSoundManager.instance.PlaySE("btnNext");
		this.m_EventIndex = TouchEvent.DOUBLE_LEFT;
		this.OnTouchReturn(null);
		return false;
	}

	private bool OnDoubleRight(sysEventController.Message msg)
	{
		if (this.m_EventIndex != TouchEvent.MAX)
		{
			return false;
		}
		appSoundManager.instance.PlaySE("btnNext");
		this.m_EventIndex = TouchEvent.DOUBLE_RIGHT;
		this.OnTouchReturn(null);
		return false;
	}

	private bool OnTripleLeft(sysEventController.Message msg)
	{
		if (this.m_EventIndex != TouchEvent.MAX)
		{
			return false;
		}
		appSoundManager.instance.PlaySE("btnNext");
		this.m_EventIndex = TouchEvent.TRIPLE_LEFT;
		this.OnTouchReturn(null);
		return false;
	}

	private bool OnTripleCenter(sysEventController.Message msg)
	{
		if (this.m_EventIndex != TouchEvent.MAX)
		{
			return false;
		}
		appSoundManager.instance.PlaySE("btnNext");
		this.m_EventIndex = TouchEvent.TRIPLE_CENTER;
		this.OnTouchReturn(null);
		return false;
	}

	private bool OnTripleRight(sysEventController.Message msg)
	{
		if (this.m_EventIndex != TouchEvent.MAX)
		{
			return false;
		}
		appSoundManager.instance.PlaySE("btnNext");
		this.m_EventIndex = TouchEvent.TRIPLE_RIGHT;
		this.OnTouchReturn(null);
		return false;
	}

	/// <summary>
	/// Starts the atlas loads before the prefab is requested. StateLoad_Main waits in proc 0 until
	/// the atlas container is no longer busy.
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		if (this.m_Type == WindowType.ICON || this.m_Type == WindowType.BEGINNERMULTI)
		{
			appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);
		}
		if (this.m_BannerParam != null && this.m_BannerParam.isValid)
		{
			appUIAtlasContainer.instance.AtlasLoad(this.m_BannerParam.atlas, true);
		}
	}

	/// <summary>
	/// Step 0 waits for the atlases, then requests the prefab. Step 10 waits for it and builds the
	/// window in order: components (which also sets up labels), then icons, then buttons, then the
	/// banner. Step 20 waits until every character icon reports it is set up, then requests "idle".
	/// </summary>
	protected override void StateLoad_Main(sysStateMachine state)
	{
		bool isSetuped = true;
		switch (state.proc)
		{
		case 0:
			if (!appUIAtlasContainer.instance.IsBusy())
			{
				this.m_Requests.Add("commonWindow", appAsset.loader.LoadBuiltin(true, RESOURCE_PATH, null));
				state.proc = 10;
			}
			break;
		case 10:
			if (this.m_Requests.IsLoaded())
			{
				sysAssetLoader.RequestInfo requestInfo = this.m_Requests.Get("commonWindow");
				if (requestInfo != null)
				{
					base.SetupLoadedWindowObject(requestInfo);
				}
				this.CompornentsSetup();
				switch (this.m_Type)
				{
				case WindowType.ICON:
				case WindowType.BEGINNERMULTI:
					this.InitializeIcon(this.m_CharaParams, this.m_ItemParams, this.m_IsButtonSingle);
					break;
				case WindowType.RARE_ITEM_GET:
					this.InitializeRareItemIcon(this.m_ItemParams);
					break;
				}
				this.ButtonSetup();
				if (this.m_Type == WindowType.BANNER)
				{
					this.BannerSetup();
				}
				state.proc = 20;
			}
			break;
		case 20:
		{
			bool allSetuped = true;
			// Character entries that are null do not hold up the switch to idle.
			if (this.m_CharaIcons != null)
			{
				for (int i = 0; i < this.m_CharaIcons.Length; i++)
				{
					if (this.m_CharaIcons[i] != null)
					{
						allSetuped &= (this.m_CharaIcons[i].dataIcon.isIconSetuped == isSetuped);
					}
				}
			}
			if (allSetuped)
			{
				state.RequestState("idle");
				state.proc = 100;
			}
			break;
		}
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// The open, main and close states each pass their elapsed time to UpdateSE to fire that
	/// state's timed sounds.
	/// </summary>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		base.StateOpen_Main(state);
		this.UpdateSE(SEParam.State.OPEN, state.time);
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		base.StateClose_Main(state);
		this.UpdateSE(SEParam.State.CLOSE, state.time);
	}

	/// <summary>
	/// Runs the callback for the recorded press when the close finishes; a cancelled window runs
	/// none.
	/// </summary>
	protected override void StateClose_End(sysStateMachine state)
	{
		base.StateClose_End(state);
		if (this.m_IsCancel)
		{
			return;
		}
		switch (this.m_Type)
		{
		// Types that bind SINGLE call m_OnSingle without checking m_EventIndex.
		case WindowType.SINGLE:
		case WindowType.BANNER:
		case WindowType.CAUTION:
		case WindowType.RARE_ITEM_GET:
			this.OnCloseInSingle();
			break;
		case WindowType.DOUBLE:
		case WindowType.ICON:
		case WindowType.BEGINNERMULTI:
			this.OnCloseInDouble();
			break;
		case WindowType.TRIPLE:
			this.OnCloseInTriple();
			break;
		}
	}

	private void OnCloseInSingle()
	{
		if (this.m_OnSingle != null)
		{
			this.m_OnSingle();
		}
	}

	/// <summary>
	/// ICON and BEGINNERMULTI windows also come here, because ButtonSetup binds their buttons to
	/// the DOUBLE events.
	/// </summary>
	private void OnCloseInDouble()
	{
		switch (this.m_EventIndex)
		{
		case TouchEvent.DOUBLE_LEFT:
			if (this.m_OnDoubleLeft != null)
			{
				this.m_OnDoubleLeft();
			}
			break;
		case TouchEvent.DOUBLE_RIGHT:
			if (this.m_OnDoubleRight != null)
			{
				this.m_OnDoubleRight();
			}
			break;
		}
	}

	private void OnCloseInTriple()
	{
		switch (this.m_EventIndex)
		{
		case TouchEvent.TRIPLE_LEFT:
			if (this.m_OnTripleLeft != null)
			{
				this.m_OnTripleLeft();
			}
			break;
		case TouchEvent.TRIPLE_CENTER:
			if (this.m_OnTripleCenter != null)
			{
				this.m_OnTripleCenter();
			}
			break;
		case TouchEvent.TRIPLE_RIGHT:
			if (this.m_OnTripleRight != null)
			{
				this.m_OnTripleRight();
			}
			break;
		}
	}

	protected override void StateMain_Main(sysStateMachine state)
	{
		base.StateMain_Main(state);
		this.UpdateSE(SEParam.State.MAIN, state.time);
	}

	/// <summary>
	/// The title and its background are hidden together when the title is null or empty.
	/// </summary>
	public void SetTitle(string title)
	{
		this.m_TitleVisible = !string.IsNullOrEmpty(title);
		this.m_TitleLabel.SetText(title);
	}

	public void SetMessage(string msg)
	{
		this.m_MsgLabel.SetText(msg);
	}

	/// <summary>
	/// Indexes match BUTTON_OBJECT_KEY_TBL for this window type. An out-of-range index does
	/// nothing; for example, index 2 on a DOUBLE window is ignored.
	/// </summary>
	public void SetButtonLabel(string msg, int index = 0)
	{
		if (this.m_ButtonLabelTbl == null)
		{
			return;
		}
		if (index < 0 || this.m_ButtonLabelTbl.Length <= index)
		{
			return;
		}
		if (this.m_ButtonLabelTbl[index] != null)
		{
			this.m_ButtonLabelTbl[index].SetText(msg);
		}
	}

	/// <summary>
	/// Null or empty input leaves the current parameters unchanged, and isButtonSingle is reset to
	/// false.
	/// </summary>
	public void SetCharaParams(appNetworkElement.DataChara[] charaDatas)
	{
		if (charaDatas == null)
		{
			return;
		}
		if (charaDatas.Length == 0)
		{
			return;
		}
		CharaParams[] paramList = new CharaParams[charaDatas.Length];
		for (int i = 0; i < charaDatas.Length; i++)
		{
			paramList[i] = new CharaParams(charaDatas[i]);
		}
		this.SetCharaParams(paramList);
	}

	public void SetCharaParams(CharaParams[] param)
	{
		this.SetCharaParams(param, false);
	}

	/// <summary>
	/// Only stored here; the icons are built from these values during loading, so this must be
	/// called before the window loads.
	/// </summary>
	public void SetCharaParams(CharaParams[] param, bool isButtonSingle)
	{
		this.m_CharaParams = param;
		this.m_IsButtonSingle = isButtonSingle;
	}

	/// <summary>
	/// Updates icons that already exist, and sets the type used for icons built later.
	/// </summary>
	public void SetCharaIconType(appUICharaDataIcon.DispType type)
	{
		this.m_CharaDispType = type;
		if (this.m_CharaIcons != null)
		{
			foreach (CharaIconContainer current in this.m_CharaIcons)
			{
				if (current != null)
				{
					current.dataIcon.ChangeDispType(this.m_CharaDispType);
				}
			}
		}
	}

	public void SetItemParams(appNetworkElement.DataSendBuildupItem[] param)
	{
		this.SetItemParams(param, false);
	}

	/// <summary>
	/// Turns each buildup item into a DataItem with the same id and count and a fixed item_type.
	/// param must not be null, since its Length is read directly.
	/// </summary>
	public void SetItemParams(appNetworkElement.DataSendBuildupItem[] param, bool isButtonSingle)
	{
		appNetworkElement.DataItem[] items = new appNetworkElement.DataItem[param.Length];
		for (int i = 0; i < items.Length; i++)
		{
			appNetworkElement.DataSendBuildupItem dataSendBuildupItem = param[i];
			items[i] = new appNetworkElement.DataItem
			{
				item_id = dataSendBuildupItem.item_id,
				item_type = 5,
				cnt = dataSendBuildupItem.cnt
			};
		}
		this.m_ItemParams = items;
		this.m_IsButtonSingle = isButtonSingle;
	}

	public void SetItemParams(appNetworkElement.DataItem[] items)
	{
		this.SetItemParams(items, false);
	}

	public void SetItemParams(appNetworkElement.DataItem[] items, bool isButtonSingle)
	{
		this.m_ItemParams = items;
		this.m_IsButtonSingle = isButtonSingle;
	}

	/// <summary>
	/// state must be OPEN, MAIN or CLOSE; the array has three slots.
	/// </summary>
	public void SetSEParams(SEParam[] se_params, SEParam.State state)
	{
		this.m_SEParams[(int)state] = se_params;
	}

	public void SetSEParam(SEParam se_param, SEParam.State state)
	{
		this.SetSEParams(new SEParam[]
		{
			se_param
		}, state);
	}

	public void SetOnSingle(Action action)
	{
		this.m_OnSingle = action;
	}

	public void SetOnDoubleLeft(Action action)
	{
		this.m_OnDoubleLeft = action;
	}

	public void SetOnDoubleRight(Action action)
	{
		this.m_OnDoubleRight = action;
	}

	public void SetOnTripleLeft(Action action)
	{
		this.m_OnTripleLeft = action;
	}

	public void SetOnTripleCenter(Action action)
	{
		this.m_OnTripleCenter = action;
	}

	public void SetOnTripleRight(Action action)
	{
		this.m_OnTripleRight = action;
	}

	/// <summary>
	/// Plays each sound once, on the first update where the state's elapsed time is past its time.
	/// For example, {key, 0.5f} on OPEN plays once open time passes 0.5 and is then marked as
	/// played.
	/// </summary>
	private void UpdateSE(SEParam.State state, float time)
	{
		SEParam[] seParams = this.m_SEParams[(int)state];
		for (int i = 0; seParams != null && i < seParams.Length; i++)
		{
			SEParam seParam = seParams[i];
			if (!seParam.isPlayed && time > seParam.time)
			{
				appSoundManager.instance.PlaySE(seParam.key);
				seParam.isPlayed = true;
			}
		}
	}

	/// <summary>
	/// Character data shown by an icon. With a valid server id the icon loads by sid; otherwise it
	/// uses paramId and level.
	/// </summary>
	public class CharaParams
	{
		public long sid;

		public int level = 1;

		public int paramId;

		public int luck;

		public int bonusLuck;

		public int extLuck;

		/// <summary>
		/// paramId stays 0 here, so this form is meant for entries shown by server id.
		/// </summary>
		public CharaParams(long in_sid, int in_lv, int in_luck, int in_bonusLuck, int in_extLuck)
		{
			this.sid = in_sid;
			this.level = in_lv;
			this.luck = in_luck;
			this.bonusLuck = in_bonusLuck;
			this.extLuck = in_extLuck;
		}

		public CharaParams(appNetworkElement.DataChara data)
		{
			this.sid = data.id;
			this.paramId = data.char_id;
			this.level = (int)data.level;
			this.luck = data.luck;
			this.bonusLuck = data.bonus_luck;
			this.extLuck = data.extend_luck;
		}

		/// <summary>
		/// Sum of the three luck values; for example, luck 10, bonus 5 and extended 3 give 18.
		/// </summary>
		public int totalLuck
		{
			get
			{
				return this.luck + this.bonusLuck + this.extLuck;
			}
		}
	}

	/// <summary>
	/// Keeps the per-character icon helpers so Update and SetCharaIconType can reach them after
	/// loading.
	/// </summary>
	private class CharaIconContainer
	{
		public appUICharaDataIcon dataIcon;

		public appUILuckIcon luckIcon;
	}

	private class BannerParam
	{
		private string m_Atlas;

		private string m_Sprite;

		public BannerParam(string atlas, string sprite)
		{
			this.m_Atlas = atlas;
			this.m_Sprite = sprite;
		}

		public string atlas
		{
			get
			{
				return this.m_Atlas;
			}
		}

		public string sprite
		{
			get
			{
				return this.m_Sprite;
			}
		}

		/// <summary>
		/// Only the atlas name is checked; an invalid banner skips both the atlas load and
		/// BannerSetup.
		/// </summary>
		public bool isValid
		{
			get
			{
				return !string.IsNullOrEmpty(this.m_Atlas);
			}
		}
	}

	/// <summary>
	/// The order must match WINDOW_KEYS and the button tables, and MAX is only a count.
	/// </summary>
	public enum WindowType
	{
		SINGLE,
		DOUBLE,
		TRIPLE,
		ICON,
		BANNER,
		BEGINNERMULTI,
		CAUTION,
		RARE_ITEM_GET,
		MAX
	}

	/// <summary>
	/// Index of a button label within its window type (SetButtonLabel): the single button or the
	/// left one is 0, the right one of two is 1.
	/// </summary>
	public enum ButtonIndex
	{
		SINGLE = 0,
		LEFT = 0,
		RIGHT = 1,
	}

	/// <summary>
	/// The order matters: ButtonSetup builds events as offset + index, and touchedEventOffset
	/// subtracts 2 or 4 from them. MAX is the "nothing pressed" value.
	/// </summary>
	private enum TouchEvent
	{
		RETURN,
		SINGLE,
		DOUBLE_LEFT,
		DOUBLE_RIGHT,
		TRIPLE_LEFT,
		TRIPLE_CENTER,
		TRIPLE_RIGHT,
		MAX
	}

	public class SEParam
	{
		public string key = string.Empty;

		public float time;

		/// <summary>
		/// Set by UpdateSE after the sound plays, and never cleared here, so reusing this SEParam
		/// plays nothing again.
		/// </summary>
		public bool isPlayed;

		public SEParam(string in_key, float in_time)
		{
			this.key = in_key;
			this.time = in_time;
		}

		/// <summary>
		/// Indexes m_SEParams; MAX is outside its three slots.
		/// </summary>
		public enum State
		{
			OPEN,
			MAIN,
			CLOSE,
			MAX
		}
	}
}
