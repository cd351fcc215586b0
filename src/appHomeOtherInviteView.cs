/*
 * Runs the friend-invitation flow as a window view driven by a phase field that StateMain_Main
 * advances once per frame. Each phase that opens a window or starts work does that once and then
 * moves to a waiting phase, and button handlers, network callbacks and system-window buttons later
 * set the next phase. The flow asks whether to make a friend and opens an external URL. It waits
 * for the app to resume with an invitation code, sends a join request to fetch the inviter, then
 * sends a friend request and shows the result. In post-tutorial mode some phases are saved to
 * player prefs so the flow can resume, and the home menu's input is blocked while the view exists.
 */
using System;
using UnityEngine;

public class appHomeOtherInviteView : appUIWindowViewBase
{
	public enum DispType
	{
		PostTutorial,
		OnMenu
	}

	public enum Phase
	{
		WaitSceneOpen,
		MakeFriend,
		WaitURLScheme,
		BeFriend,
		EnableLater,
		WaitWindowProc,
		ConnectInvitationJoin,
		WaitConnect,
		NotFoundInviter,
		WaitNotFoundInviter,
		SuccessBeFirstFriend,
		WaitSuccessBeFirstFriend,
		FailureBeFirstFriend,
		WaitFailureBeFirstFriend,
		End,
		PostEnd
	}

	public enum TouchEvent
	{
		CLOSE,
		MAKE_YES,
		MAKE_NO,
		BE_YES,
		BE_NO,
		LATER_OK,
		FRIEND_DESC,
		CONNECT_INVITATIONJOIN,
		MAX,
		NONE
	}

	public enum WINDOW_TYPE
	{
		MAKE_FRIEND,
		BE_FRIEND,
		ENABLE_LATER,
		MAX
	}

	/// <summary>
	/// Holds the UI widgets that show the inviter's summary on the BeFriend window.
	/// </summary>
	private class InviterIcon
	{
		private appUICharaDataIcon m_DataIcon;

		private appUILuckIcon m_LuckIcon;

		private UILabel m_Name;

		private UILabel m_Title;

		private UILabel m_Rank;

		private UILabel m_FriendCode;

		private UILabel m_LoginAt;

		private GameObject m_IsBeginer;

		private UILabel m_CrownNum;

		private UISprite m_CrownSprite;

		/// <summary>
		/// Finds each widget by child name under root; any child not found leaves its field null,
		/// and every setter below skips null widgets, so a prefab without an element still works.
		/// </summary>
		public InviterIcon(GameObject root)
		{
			GameObject gameObject = null;
			m_DataIcon = new appUICharaDataIcon(GameObjectUtil.FindChildAll(root, "Chara"), appUICharaDataIcon.IconType.LIST);
			appUICharaIcon charaIcon = m_DataIcon.charaIcon;
			if (charaIcon != null)
			{
				charaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty);
			}
			m_DataIcon.SetLevelLabel("LvLabel");
			m_DataIcon.SetLvMaxObject("Max");
			m_DataIcon.SetLvMaxWithTas("MaxRainbow");
			m_LuckIcon = new appUILuckIcon(GameObjectUtil.FindChildAll(root, "Luck"), false);
			if (m_LuckIcon != null)
			{
				m_LuckIcon.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "ExtLuck", "ExtLuckMax");
			}
			m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PlayerName");
			gameObject = GameObjectUtil.FindChildAll(root, "Title");
			if (gameObject != null)
			{
				m_Title = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, "Name");
			}
			gameObject = GameObjectUtil.FindChildAll(root, "RankObj");
			if (gameObject != null)
			{
				m_Rank = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, "Value");
			}
			gameObject = GameObjectUtil.FindChildAll(root, "IdObj");
			if (gameObject != null)
			{
				m_FriendCode = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, "Value");
			}
			gameObject = GameObjectUtil.FindChildAll(root, "LastPlay");
			if (gameObject != null)
			{
				m_LoginAt = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, "Value");
			}
			gameObject = GameObjectUtil.FindChildAll(root, "BeginnerIcon");
			if (gameObject != null)
			{
				m_IsBeginer = gameObject;
				// The beginner marker starts hidden and nothing in this class turns it back on.
				m_IsBeginer.SetActive(false);
			}
			gameObject = GameObjectUtil.FindChildAll(root, "Crown");
			if (gameObject != null)
			{
				m_CrownNum = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, "crownRankLabel");
				m_CrownSprite = GameObjectUtil.FindChildComponentAll<UISprite>(gameObject, "crownIcon");
			}
		}

		/// <summary>
		/// Ticks the character icon only until it reports it is set up, so calling this every frame
		/// costs nothing once the icon is ready.
		/// </summary>
		public void Update()
		{
			if (m_DataIcon != null && !m_DataIcon.isIconSetuped)
			{
				m_DataIcon.Update();
			}
		}

		public void Release()
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.Release();
			}
		}

		/// <summary>
		/// Fills every widget from one server summary; the login label shows the difference between
		/// now and login_at as elapsed-time text, and the title is cleared to an empty string.
		/// </summary>
		public void SetPlayerData(appNetworkElement.DataUserSummary data)
		{
			SetName(data.name);
			SetRank(data.rank);
			SetLoginAt(appUIUtil.ConvTimeAgoToString(appNetworkUtil.GetDifTime(data.login_at), false));
			SetFriendCode(data.friend_code);
			appNetworkElement.DataChara leader_user_char = data.leader_user_char;
			SetId(leader_user_char.char_id);
			SetLevel((int)leader_user_char.level, (int)leader_user_char.extend_hp, (int)leader_user_char.extend_attack, (int)leader_user_char.extend_speed);
			SetLuck(leader_user_char.luck, leader_user_char.bonus_luck, leader_user_char.extend_luck);
			SetTitle(string.Empty);
			SetCrown(data.crown_cnt);
		}

		private void SetId(int id)
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.SetCharaParamId(id, true);
			}
		}

		private void SetLevel(int value, float extHp, float extAtk, float extSpd)
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.SetLevel(value);
				m_DataIcon.CheckAndActivateLvMaxWithTas(extHp, extAtk, extSpd);
			}
		}

		private void SetName(string name)
		{
			if (m_Name != null)
			{
				m_Name.text = name;
			}
		}

		private void SetTitle(string title)
		{
			if (m_Title != null)
			{
				m_Title.text = title;
			}
		}

		private void SetRank(int value)
		{
			if (m_Rank != null)
			{
				m_Rank.text = value.ToString();
			}
		}

		private void SetFriendCode(long value)
		{
			if (m_FriendCode != null)
			{
				m_FriendCode.text = value.ToString();
			}
		}

		private void SetLuck(int luck, int bonus, int ext)
		{
			if (m_LuckIcon != null)
			{
				m_LuckIcon.SetLuckValue(luck, bonus, ext);
			}
		}

		private void SetLoginAt(string text)
		{
			if (m_LoginAt != null)
			{
				m_LoginAt.text = text;
			}
		}

		private void SetCrown(int crownNum)
		{
			appUIUtil.SetLabelText(m_CrownNum, crownNum.ToString());
			if (m_CrownSprite != null)
			{
				m_CrownSprite.spriteName = appUIUtil.GetCrownSpriteNameFromCrownNum(crownNum);
			}
		}
	}

	/// <summary>
	/// Prefab window names indexed by WINDOW_TYPE order, so MAKE_FRIEND (0) opens "MakeFriend" and
	/// ENABLE_LATER (2) opens "EnableLater".
	/// </summary>
	private string[] WINDOW_NAME = new string[3] { "MakeFriend", "BeFriend", "EnableLater" };

	private WINDOW_TYPE m_WindowType;

	/// <summary>
	/// Current step of the flow, read every frame by StateMain_Main and changed only through
	/// SetPhase.
	/// </summary>
	private Phase m_Phase = Phase.MakeFriend;

	/// <summary>
	/// Phase entered once the scene becomes idle, chosen in StateOpen_Begin.
	/// </summary>
	private Phase m_FirstPhase = Phase.MakeFriend;

	private DispType m_DispType = DispType.OnMenu;

	private InviterIcon m_InviterIcon;

	/// <summary>
	/// Set by SetResume while waiting for the URL scheme; MainProc_WaitURLScheme does nothing until
	/// it is true.
	/// </summary>
	private bool m_IsResume;

	public appHomeOtherInviteView(string id, DispType dispType)
		: base(id)
	{
		m_DispType = dispType;
		m_WindowType = WINDOW_TYPE.MAKE_FRIEND;
	}

	/// <summary>
	/// Takes the phase as an int, so it depends on enum order: values 14 (End) and 15 (PostEnd) and
	/// 4 (EnableLater) count as finished; for example a saved phase of 3 (BeFriend) returns false.
	/// </summary>
	public static bool IsCheckInviteEnd(int phase)
	{
		return phase >= 14 || phase == 4;
	}

	/// <summary>
	/// In post-tutorial mode it stores only MakeFriend, BeFriend, EnableLater and End; the waiting
	/// and result phases are never stored. In menu mode nothing is stored, and only a beginner
	/// returning to MakeFriend sets the reset flag.
	/// </summary>
	private void SaveInvitePhase(Phase phase)
	{
		if (m_DispType == DispType.PostTutorial)
		{
			if (phase == Phase.MakeFriend || phase == Phase.BeFriend || phase == Phase.EnableLater || phase == Phase.End)
			{
				appPlayerPrefs.SetInvitePhasePostTutorial((int)phase);
			}
		}
		else if (m_DispType == DispType.OnMenu && appPlayerPrefs.playerData.is_beginner && phase == Phase.MakeFriend)
		{
			appPlayerPrefs.isInvitePhaseReset = true;
		}
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// Touch handlers are registered before any window is activated, because SetupButton later
		// binds buttons to these event ids.
		SetupTouchEvent();
		// Extra state used while the first-friend description view is pushed on top of this one.
		m_State.AddState("friendDesc", StateFirstFriendDesc_Begin, StateFirstFriendDesc_Main);
		if (m_DispType == DispType.PostTutorial)
		{
			// Post-tutorial mode blocks home-menu input for the life of this view; Release turns
			// it back on.
			DisableInputHomeMain();
		}
	}

	private void EnableInputHomeMain()
	{
		sysViewLayer layer = viewController.GetLayer("homeMain");
		if (layer != null)
		{
			appCommonMenuView view = layer.GetView<appCommonMenuView>();
			if (view != null)
			{
				view.inputOuter = true;
			}
		}
	}

	private void DisableInputHomeMain()
	{
		sysViewLayer layer = viewController.GetLayer("homeMain");
		if (layer != null)
		{
			appCommonMenuView view = layer.GetView<appCommonMenuView>();
			if (view != null)
			{
				view.inputOuter = false;
			}
		}
	}

	/// <summary>
	/// Frees the inviter icon and button container, then unloads the two atlases loaded in
	/// StateLoad_Begin.
	/// </summary>
	public override void Release()
	{
		base.Release();
		if (m_InviterIcon != null)
		{
			m_InviterIcon.Release();
			m_InviterIcon = null;
		}
		if (m_BtnContainer != null)
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}
		appUIAtlasContainer.instance.Unload("atlas_banner");
		appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
		if (m_DispType == DispType.PostTutorial)
		{
			EnableInputHomeMain();
		}
	}

	/// <summary>
	/// Configures the window that was just activated; it needs a button container with a root
	/// object and returns early otherwise.
	/// </summary>
	private void SetupUI()
	{
		if (m_BtnContainer == null || m_BtnContainer.RootObject == null)
		{
			return;
		}
		if (m_WindowType == WINDOW_TYPE.MAKE_FRIEND)
		{
			GameObject gameObject = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Title");
			if (gameObject != null)
			{
				// The title bar is shown only when opened from the menu.
				gameObject.SetActive(m_DispType == DispType.OnMenu);
				UILabel uILabel = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, "Label");
				if (uILabel != null)
				{
					string id = "invite_android";
					uILabel.fontSize = 26;
					string @string = appMessageParam.GetString(appMessageParam.Category.UI, "Other", "Top", id);
					// Text is replaced only when the message table returns something, so the
					// prefab's own text stays if the lookup fails.
					if (!string.IsNullOrEmpty(@string))
					{
						uILabel.text = @string;
					}
				}
			}
			UILabel messageLabel = GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "Message");
			if (messageLabel != null)
			{
				string id2 = "desc_android";
				string message = appMessageParam.GetString(appMessageParam.Category.UI, "Invite", "MakeFriend", id2);
				if (!string.IsNullOrEmpty(message))
				{
					messageLabel.text = message;
				}
			}
			// The "middle_android" section is shown and "middle_ios" is hidden.
			GameObject middleIos = GameObjectUtil.FindChildAll(Window.current.gameObject, "middle_ios");
			GameObject middleAndroid = GameObjectUtil.FindChildAll(Window.current.gameObject, "middle_android");
			if (middleIos != null)
			{
				middleIos.SetActive(value: false);
			}
			if (middleAndroid != null)
			{
				middleAndroid.SetActive(value: true);
			}
			if (middleIos != null)
			{
				middleIos.SetActive(value: false);
			}
			if (middleAndroid != null)
			{
				middleAndroid.SetActive(value: true);
			}
			return;
		}
		if (m_WindowType == WINDOW_TYPE.BE_FRIEND)
		{
			GameObject player = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Player");
			// The inviter icon is built only the first time this window is set up and reused after
			// that.
			if (m_InviterIcon == null && player != null)
			{
				m_InviterIcon = new InviterIcon(player);
			}
			// Player data is shown only when the stored inviter has a valid server id; otherwise
			// the whole player panel is hidden.
			if (appNetworkUtil.IsValidServerId(appPlayerPrefs.invitePlayerData.id))
			{
				m_InviterIcon.SetPlayerData(appPlayerPrefs.invitePlayerData);
			}
			else if (player != null)
			{
				player.SetActive(value: false);
			}
			return;
		}
		if (m_WindowType == WINDOW_TYPE.ENABLE_LATER)
		{
			GameObject middleIos = GameObjectUtil.FindChildAll(Window.current.gameObject, "middle_ios");
			GameObject middleAndroid = GameObjectUtil.FindChildAll(Window.current.gameObject, "middle_android");
			if (middleIos != null)
			{
				middleIos.SetActive(value: false);
			}
			if (middleAndroid != null)
			{
				middleAndroid.SetActive(value: true);
			}
			if (middleIos != null)
			{
				middleIos.SetActive(value: false);
			}
			if (middleAndroid != null)
			{
				middleAndroid.SetActive(value: true);
			}
		}
	}

	/// <summary>
	/// Activates the prefab window for the current window type, then binds its buttons and fills
	/// its content; SetPhase must set m_WindowType before this is called.
	/// </summary>
	protected override NGUIWindowBase ActivateWindow()
	{
		NGUIWindowBase result = Window.Activate(WINDOW_NAME[(int)m_WindowType]);
		SetupButton();
		SetupUI();
		return result;
	}

	public override void UpdateEvent()
	{
		base.UpdateEvent();
	}

	public override void Update()
	{
		base.Update();
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// Shows an OK-only dialog for a missing inviter. The close button is hidden, so OK is the only
	/// way out, and it moves the flow to EnableLater (End in menu mode). If the dialog cannot be
	/// created it returns before input is disabled.
	/// </summary>
	private void OpenSystemWindowNotFoundInviter()
	{
		NGUIWindowBase nGUIWindowBase = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if (!(nGUIWindowBase != null))
		{
			return;
		}
		OnInputDisable();
		string okText = "OK";
		// The OK label falls back to "OK" when the local message table is not valid.
		if (appLocalMessageParam.isValid)
		{
			okText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
		}
		string title = string.Empty;
		string message = "招待者が見つかりません";
		// Title and message keep their built-in defaults when the message set is missing.
		appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Invite", "NotFound");
		if (messageSet != null)
		{
			title = messageSet.GetString("title");
			message = messageSet.GetString("desc");
		}
		appSystemWindow.SetTitleText(title);
		appSystemWindow.SetMessageText(message);
		nGUIWindowBase.valueList.SetField("ok", okText);
		// Closing destroys the system window and gives input back, balancing the disable above.
		nGUIWindowBase.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate
		{
			appSystemWindow.Destroy();
			OnInputEnable();
		});
		nGUIWindowBase.SetChildActive("Close", is_visible: false);
		nGUIWindowBase.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate
		{
			SetPhase(Phase.EnableLater);
			appSystemWindow.instance.Disactivate();
		});
	}

	/// <summary>
	/// Shows the success dialog; its OK moves the flow to End. Input is re-enabled whether or not
	/// the dialog was created.
	/// </summary>
	private void OpenSystemWindowSuccessBeFirstFriend()
	{
		NGUIWindowBase nGUIWindowBase = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if (nGUIWindowBase != null)
		{
			string okText = "OK";
			if (appLocalMessageParam.isValid)
			{
				okText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}
			string title = string.Empty;
			string message = "フレンド成立";
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Invite", "Success");
			if (messageSet != null)
			{
				title = messageSet.GetString("title");
				message = messageSet.GetString("desc");
			}
			appSystemWindow.SetTitleText(title);
			appSystemWindow.SetMessageText(message);
			nGUIWindowBase.valueList.SetField("ok", okText);
			nGUIWindowBase.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate
			{
				appSystemWindow.Destroy();
			});
			nGUIWindowBase.SetChildActive("Close", is_visible: false);
			nGUIWindowBase.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate
			{
				SetPhase(Phase.End);
				appSystemWindow.instance.Disactivate();
			});
		}
		OnInputEnable();
	}

	/// <summary>
	/// Shows the failure dialog; like the success dialog, OK moves to End and input is re-enabled
	/// even if creation failed.
	/// </summary>
	private void OpenSystemWindowFailureBeFirstFriend()
	{
		NGUIWindowBase nGUIWindowBase = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if (nGUIWindowBase != null)
		{
			string okText = "OK";
			if (appLocalMessageParam.isValid)
			{
				okText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}
			string title = string.Empty;
			string message = "初フレンドに鳴れませんでした";
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Invite", "Failure");
			if (messageSet != null)
			{
				title = messageSet.GetString("title");
				message = messageSet.GetString("desc");
			}
			appSystemWindow.SetTitleText(title);
			appSystemWindow.SetMessageText(message);
			nGUIWindowBase.valueList.SetField("ok", okText);
			nGUIWindowBase.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate
			{
				appSystemWindow.Destroy();
			});
			nGUIWindowBase.SetChildActive("Close", is_visible: false);
			nGUIWindowBase.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate
			{
				SetPhase(Phase.End);
				appSystemWindow.instance.Disactivate();
			});
		}
		OnInputEnable();
	}

	/// <summary>
	/// Success callback of the friend-establish request: stores the returned friend list and
	/// received requests when a response is present, then shows the success dialog on the next
	/// frame by setting its phase.
	/// </summary>
	private void OnEstablishSuccessFirstFriend(appNetworkElement elm)
	{
		appNetElm_FriendEstablish.Response response = elm.GetResponse<appNetElm_FriendEstablish.Response>();
		if (response != null)
		{
			appPlayerPrefs.SetBuddyFriend(response.friend_list, true);
			appPlayerPrefs.receivedFriendDatas = response.received_friend_request_list;
		}
		SetPhase(Phase.SuccessBeFirstFriend);
		CloseConnectingIcon();
		OnInputEnable();
	}

	private void OnEstablishErrorBeginFirstFriend()
	{
		CloseConnectingIcon();
	}

	/// <summary>
	/// Error callback of the friend-establish request. If the server reports that a request from
	/// this inviter was already received, a yes/no window is pushed, and its left button accepts
	/// that request. Any other error, or a missing response, leads to the failure dialog.
	/// </summary>
	private void OnEstablishErrorEndFirstFriend(appNetworkElement elm)
	{
		bool flag = false;
		if (elm != null)
		{
			appNetworkElement.ResponseCommon response = elm.GetResponse<appNetworkElement.ResponseCommon>();
			if (response != null && response.resultStatus == appNetwork.ResultStatus.FRIEND_ALREADY_RECEIVED)
			{
				appCommonWindowView appCommonWindowView = new appCommonWindowView("friendRequest", appCommonWindowView.WindowType.DOUBLE, false);
				if (appCommonWindowView != null)
				{
					appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Friend", "Search");
					if (messageSet != null)
					{
						appCommonWindowView.SetTitle(messageSet.GetString("isApplyTitle"));
						string text = messageSet.GetString("isApplyMsg");
						if (appNetworkUtil.IsValidServerId(appPlayerPrefs.invitePlayerData.id))
						{
							// The "<n>" placeholder is replaced with the inviter's name only when
							// the inviter id is valid.
							text = text.Replace("<n>", appPlayerPrefs.invitePlayerData.name);
						}
						appCommonWindowView.SetMessage(text);
					}
					appMessageParam.MessageSet messageSet2 = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
					if (messageSet2 != null)
					{
						appCommonWindowView.SetButtonLabel(messageSet2.GetString("yes"), 0);
						appCommonWindowView.SetButtonLabel(messageSet2.GetString("no "), 1);
					}
					appCommonWindowView.SetOnDoubleLeft(OnReceivedAccept);
					viewController.Push(appCommonWindowView.GetId(), appCommonWindowView);
					// Marks that the accept window was pushed, so the failure phase is skipped and
					// the phase stays at WaitConnect.
					flag = true;
				}
			}
		}
		OnInputEnable();
		if (!flag)
		{
			SetPhase(Phase.FailureBeFirstFriend);
		}
	}

	/// <summary>
	/// Sends an accept request for the inviter's id. Its callbacks mirror the establish request:
	/// success stores the friend lists and shows the success dialog, and error shows the failure
	/// dialog.
	/// </summary>
	private void OnReceivedAccept()
	{
		appNetElm_FriendAccept appNetElm_FriendAccept = new appNetElm_FriendAccept(new appNetElm_FriendAccept.Request
		{
			friend_id = appPlayerPrefs.invitePlayerData.id
		});
		if (appNetElm_FriendAccept != null)
		{
			appNetElm_FriendAccept.OnSuccess = delegate(appNetworkElement elm)
			{
				appNetElm_FriendAccept.Response response = elm.GetResponse<appNetElm_FriendAccept.Response>();
				if (response != null)
				{
					appPlayerPrefs.SetBuddyFriend(response.friend_list, true);
					appPlayerPrefs.receivedFriendDatas = response.received_friend_request_list;
				}
				SetPhase(Phase.SuccessBeFirstFriend);
				CloseConnectingIcon();
				OnInputEnable();
			};
			appNetElm_FriendAccept.OnErrBegin = delegate
			{
				CloseConnectingIcon();
			};
			appNetElm_FriendAccept.OnError = delegate
			{
				SetPhase(Phase.FailureBeFirstFriend);
				OnInputEnable();
			};
			appNetwork.instance.RequestAdd(appNetElm_FriendAccept);
			StartConnectingIcon();
			OnInputDisable();
		}
	}

	/// <summary>
	/// All phase changes go through here. It resets the state's time and proc, so a timeout
	/// measured by state.time starts from the phase change. In menu mode EnableLater is turned into
	/// End, so that window is never shown from the menu. Phases other than the three window phases
	/// leave m_WindowType as it was.
	/// </summary>
	private void SetPhase(Phase phase)
	{
		if (m_DispType == DispType.OnMenu && phase == Phase.EnableLater)
		{
			phase = Phase.End;
		}
		m_Phase = phase;
		m_State.time = 0f;
		m_State.proc = 0;
		SaveInvitePhase(m_Phase);
		if (m_Phase == Phase.MakeFriend)
		{
			m_WindowType = WINDOW_TYPE.MAKE_FRIEND;
		}
		else if (m_Phase == Phase.BeFriend)
		{
			m_WindowType = WINDOW_TYPE.BE_FRIEND;
		}
		else if (m_Phase == Phase.EnableLater)
		{
			m_WindowType = WINDOW_TYPE.ENABLE_LATER;
		}
	}

	/// <summary>
	/// Each handler is registered under group 0 with TouchEvent as the id; MAX sizes the table.
	/// </summary>
	private void SetupTouchEvent()
	{
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.CLOSE, OnTouchClose);
		touchEvent.SetProcess(0, TouchEvent.MAKE_YES, OnTouchMakeYes);
		touchEvent.SetProcess(0, TouchEvent.MAKE_NO, OnTouchMakeNo);
		touchEvent.SetProcess(0, TouchEvent.BE_YES, OnTouchBeYes);
		touchEvent.SetProcess(0, TouchEvent.BE_NO, OnTouchBeNo);
		touchEvent.SetProcess(0, TouchEvent.FRIEND_DESC, OnFriendDisc);
		touchEvent.SetProcess(0, TouchEvent.LATER_OK, OnLaterOk);
		touchEvent.SetProcess(0, TouchEvent.CONNECT_INVITATIONJOIN, OnConnectInvitationJoin);
	}

	/// <summary>
	/// Opens the redirect URL from the local message table and hides the window. It clears the
	/// resume flag so the wait phase only reacts to a resume that happens after this point. Input
	/// stays disabled until the wait phase ends.
	/// </summary>
	private bool OnTouchMakeYes(sysEventController.Message msg)
	{
		string redirectURL = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "URL", "base", "redirect");
		sysUtilPlugin.OpenURL(redirectURL);
		if (Window != null)
		{
			Window.Disactivate();
		}
		m_IsResume = false;
		SetPhase(Phase.WaitURLScheme);
		appSoundManager.instance.PlaySE("btnNext");
		OnInputDisable();
		return false;
	}

	/// <summary>
	/// Declining goes to EnableLater, which SetPhase turns into End in menu mode.
	/// </summary>
	private bool OnTouchMakeNo(sysEventController.Message msg)
	{
		if (Window != null)
		{
			Window.Disactivate();
		}
		SetPhase(Phase.EnableLater);
		appSoundManager.instance.PlaySE("btnBack");
		return false;
	}

	/// <summary>
	/// Sends the friend-establish request for the stored inviter id with a connecting indicator.
	/// The phase is set to WaitConnect even if the request object were null, and the callbacks
	/// above move the flow on.
	/// </summary>
	private bool OnTouchBeYes(sysEventController.Message msg)
	{
		if (Window != null)
		{
			Window.Disactivate();
		}
		appNetElm_FriendEstablish appNetElm_FriendEstablish = new appNetElm_FriendEstablish(new appNetElm_FriendEstablish.Request
		{
			friend_id = appPlayerPrefs.invitePlayerData.id
		});
		if (appNetElm_FriendEstablish != null)
		{
			appNetElm_FriendEstablish.OnSuccess = OnEstablishSuccessFirstFriend;
			appNetElm_FriendEstablish.OnErrBegin = OnEstablishErrorBeginFirstFriend;
			appNetElm_FriendEstablish.OnError = OnEstablishErrorEndFirstFriend;
			appNetwork.instance.RequestAdd(appNetElm_FriendEstablish);
			if (!NGUILoading.HasInstance())
			{
				NGUILoading.Create("connecting", back: true);
			}
			OnInputDisable();
		}
		SetPhase(Phase.WaitConnect);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnTouchBeNo(sysEventController.Message msg)
	{
		if (Window != null)
		{
			Window.Disactivate();
		}
		SetPhase(Phase.EnableLater);
		appSoundManager.instance.PlaySE("btnBack");
		return false;
	}

	private bool OnLaterOk(sysEventController.Message msg)
	{
		SetPhase(Phase.End);
		appSoundManager.instance.PlaySE("btnBack");
		return false;
	}

	/// <summary>
	/// Requests the inviter's data using the stored friend code. On success the inviter is saved
	/// and the BeFriend window follows; on error the not-found dialog follows. The phase is set to
	/// WaitConnect before the request is queued, so StateMain_Main calls this only once from the
	/// ConnectInvitationJoin phase.
	/// </summary>
	private bool OnConnectInvitationJoin(sysEventController.Message msg)
	{
		appNetElm_InvitationJoin appNetElm_InvitationJoin = new appNetElm_InvitationJoin(new appNetElm_InvitationJoin.Request
		{
			friend_code = appPlayerPrefs.GetInvitatePlayerFriendCode()
		});
		appNetElm_InvitationJoin.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		StartConnectingIcon();
		appNetElm_InvitationJoin.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_InvitationJoin.Response response = elm.GetResponse<appNetElm_InvitationJoin.Response>();
			if (response != null)
			{
				appPlayerPrefs.invitePlayerData = response.invite_user;
			}
			SetPhase(Phase.BeFriend);
			CloseConnectingIcon();
			OnInputEnable();
		};
		appNetElm_InvitationJoin.OnErrBegin = delegate
		{
			CloseConnectingIcon();
		};
		appNetElm_InvitationJoin.OnError = delegate
		{
			SetPhase(Phase.NotFoundInviter);
			OnInputEnable();
		};
		SetPhase(Phase.WaitConnect);
		appNetwork.instance.RequestAdd(appNetElm_InvitationJoin);
		return false;
	}

	/// <summary>
	/// Opens the description only from the "main" state, so repeated taps while it is open are
	/// ignored.
	/// </summary>
	private bool OnFriendDisc(sysEventController.Message msg)
	{
		if (m_State.GetCurrentStateName() != "main")
		{
			return false;
		}
		m_State.RequestState("friendDesc");
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	/// <summary>
	/// Binds the buttons that belong to the current window type; the BeFriend window has no close
	/// binding, and EnableLater has only its OK button.
	/// </summary>
	private void SetupButton()
	{
		if (m_BtnContainer == null)
		{
			return;
		}
		switch (m_WindowType)
		{
		case WINDOW_TYPE.MAKE_FRIEND:
			m_BtnContainer.BindButtonToEvent("btn_Return", TouchEvent.CLOSE);
			m_BtnContainer.BindButtonToEvent("btn_MakeYes", TouchEvent.MAKE_YES);
			m_BtnContainer.BindButtonToEvent("btn_MakeNo", TouchEvent.MAKE_NO);
			m_BtnContainer.BindButtonToEvent("ButtonBanner", TouchEvent.FRIEND_DESC);
			break;
		case WINDOW_TYPE.BE_FRIEND:
			m_BtnContainer.BindButtonToEvent("btn_BeYes", TouchEvent.BE_YES);
			m_BtnContainer.BindButtonToEvent("btn_BeNo", TouchEvent.BE_NO);
			break;
		case WINDOW_TYPE.ENABLE_LATER:
			m_BtnContainer.BindButtonToEvent("btn_LaterOk", TouchEvent.LATER_OK);
			break;
		}
	}

	/// <summary>
	/// Creates the indicator only if none exists, so nested requests share one indicator.
	/// </summary>
	private void StartConnectingIcon()
	{
		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("connecting", back: true);
		}
	}

	private void CloseConnectingIcon()
	{
		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
	}

	/// <summary>
	/// Starts the two atlas loads and the window prefab load; StateLoad_Main waits for the atlases
	/// before the base class handles the prefab request.
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		appUIAtlasContainer.instance.AtlasLoad("atlas_banner", true);
		appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);
		m_Requests.Add("otherInvite", appAsset.loader.LoadBuiltin(cache: true, "Prefabs/UI/Other/Panel_OtherInviteWindow.prefab"));
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		// proc 0 polls until the atlas container is idle, then proc 10 hands off to the base load
		// logic on each later frame.
		switch (state.proc)
		{
		case 0:
			if (!appUIAtlasContainer.instance.IsBusy())
			{
				state.proc = 10;
			}
			break;
		case 10:
			base.StateLoad_Main(state);
			break;
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);
		// The loaded prefab is attached only if the "otherInvite" request exists.
		sysAssetLoader.RequestInfo request = m_Requests.Get("otherInvite");
		if (request != null)
		{
			SetupLoadedWindowObject(request);
		}
	}

	/// <summary>
	/// Chooses the first phase. Menu mode always starts at MakeFriend. Post-tutorial mode resumes
	/// the saved phase, and any stored value from NotFoundInviter (8) to WaitFailureBeFirstFriend
	/// (13) becomes End. A stored WaitSceneOpen (0) keeps the MakeFriend default.
	/// </summary>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		Phase phase = Phase.MakeFriend;
		if (m_DispType == DispType.PostTutorial)
		{
			phase = (Phase)appPlayerPrefs.GetInvitePhasePostTutorial();
			if (Phase.NotFoundInviter <= phase && phase <= Phase.WaitFailureBeFirstFriend)
			{
				phase = Phase.End;
			}
		}
		if (phase != Phase.WaitSceneOpen)
		{
			m_FirstPhase = phase;
		}
		// A saved BeFriend starts at ConnectInvitationJoin, so the inviter's data is fetched again
		// with the stored friend code before that window is shown.
		if (phase == Phase.BeFriend)
		{
			m_FirstPhase = Phase.ConnectInvitationJoin;
		}
		state.RequestState("main");
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		base.StateOpen_End(state);
	}

	/// <summary>
	/// Main always starts by waiting for the scene to go idle before entering m_FirstPhase.
	/// </summary>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
		SetPhase(Phase.WaitSceneOpen);
		OnInputEnable();
	}

	/// <summary>
	/// Each action phase runs once and moves to a waiting phase straight away, so work such as
	/// activating a window or opening a dialog is not repeated on every frame.
	/// </summary>
	protected override void StateMain_Main(sysStateMachine state)
	{
		switch (m_Phase)
		{
		case Phase.WaitSceneOpen:
			if (sysSceneManager.instance.current.IsIdle())
			{
				SetPhase(m_FirstPhase);
			}
			break;
		case Phase.MakeFriend:
			ActivateWindow();
			SetPhase(Phase.WaitWindowProc);
			break;
		case Phase.WaitURLScheme:
			MainProc_WaitURLScheme(state);
			break;
		case Phase.BeFriend:
			ActivateWindow();
			SetPhase(Phase.WaitWindowProc);
			// The inviter icon is ticked on the same frame the BeFriend window is built and then
			// again in WaitWindowProc until it is set up.
			if (m_InviterIcon != null)
			{
				m_InviterIcon.Update();
			}
			break;
		case Phase.EnableLater:
			// Input is enabled here because the Make/Be handlers that lead to EnableLater, or the
			// not-found dialog, may have left it disabled.
			OnInputEnable();
			ActivateWindow();
			SetPhase(Phase.WaitWindowProc);
			break;
		case Phase.PostEnd:
			break;
		case Phase.WaitWindowProc:
			if (m_InviterIcon != null)
			{
				m_InviterIcon.Update();
			}
			break;
		case Phase.End:
			// Closes the view through the same handler as the close button, then parks in PostEnd
			// so the close is not repeated.
			OnTouchClose(null);
			SetPhase(Phase.PostEnd);
			break;
		case Phase.ConnectInvitationJoin:
			OnConnectInvitationJoin(null);
			break;
		case Phase.WaitNotFoundInviter:
		case Phase.WaitSuccessBeFirstFriend:
		case Phase.WaitFailureBeFirstFriend:
			break;
		case Phase.NotFoundInviter:
			OpenSystemWindowNotFoundInviter();
			SetPhase(Phase.WaitNotFoundInviter);
			break;
		case Phase.SuccessBeFirstFriend:
			OpenSystemWindowSuccessBeFirstFriend();
			SetPhase(Phase.WaitSuccessBeFirstFriend);
			// The player stops being a beginner once the success dialog opens.
			appPlayerPrefs.playerData.is_beginner = false;
			break;
		case Phase.FailureBeFirstFriend:
			OpenSystemWindowFailureBeFirstFriend();
			SetPhase(Phase.WaitFailureBeFirstFriend);
			break;
		case Phase.WaitConnect:
			break;
		}
	}

	protected override void StateMain_End(sysStateMachine state)
	{
		base.StateMain_End(state);
	}

	/// <summary>
	/// Called from outside this class when the app resumes; it releases MainProc_WaitURLScheme from
	/// its wait.
	/// </summary>
	public void SetResume()
	{
		appDebugMenu.LogWarning("invite view set resume");
		m_IsResume = true;
	}

	/// <summary>
	/// Runs every frame during WaitURLScheme with a loading indicator. After resume it reads
	/// "inviteProc": 1 means an invitation code is stored under "invitation", and it is copied into
	/// the invite data before both keys are deleted. Any value above 1 means not found. With no
	/// result, -1 by default, it waits until 15 seconds have passed since the phase was set.
	/// </summary>
	private void MainProc_WaitURLScheme(sysStateMachine state)
	{
		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("loading", back: false);
		}
		if (!m_IsResume)
		{
			return;
		}
		int @int = PlayerPrefs.GetInt("inviteProc", -1);
		if (@int == 1)
		{
			string key = "invitation";
			string @string = PlayerPrefs.GetString(key);
			appPlayerPrefs.SetInvitatePlayerFriendCode(@string);
			PlayerPrefs.DeleteKey(key);
			PlayerPrefs.DeleteKey("inviteProc");
			SetPhase(Phase.ConnectInvitationJoin);
		}
		else if (@int > 1)
		{
			PlayerPrefs.DeleteKey("inviteProc");
			SetPhase(Phase.NotFoundInviter);
		}
		else if (state.time > 15f)
		{
			SetPhase(Phase.NotFoundInviter);
		}
		// The loading indicator is removed only once the phase has left WaitURLScheme.
		if (m_Phase != Phase.WaitURLScheme && NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
	}

	private void StateFirstFriendDesc_Begin(sysStateMachine state)
	{
		// Pushes the description view on top of this one; the main state resumes once it is gone.
		viewController.Push("firstFriend", new appHomeFirstFriendDescriptionView("firstFriend"));
	}

	private void StateFirstFriendDesc_Main(sysStateMachine state)
	{
		// Goes back to "main" as soon as the current view is no longer the description view.
		if (!(viewController.GetCurrentView() is appHomeFirstFriendDescriptionView))
		{
			state.RequestState("main");
		}
	}
}
