/*
 * Shows the first user from the friend-search results as a player card and lets the player send
 * that user a friend request. Loading first loads the character-icon atlas and then the panel
 * prefab. When loading ends, the view builds the button container, the open/close animator and the
 * nested card, and keeps the panel hidden until the open state. The request button sends a
 * friend-apply request for the stored target id, and success pushes a confirmation window that
 * rolls back to the search view. A FRIEND_ALREADY_RECEIVED error instead offers a window whose
 * button sends a friend-accept request, then returns to the friend top and pushes the friend list.
 */
using System;
using System.Text;

using UnityEngine;

public class appHomeFriendSearchResultView : sysViewBase
{
	/// <summary>
	/// Holds the instantiated panel root. It is assigned in StateLoad_End, which every later state
	/// and Setup rely on, and Release releases it and sets it to null.
	/// </summary>
	private appUIButtonContainer m_BtnContainer;
	private appUiOpenCloseController m_OpenClose;

	/// <summary>
	/// Stays null until StateLoad_End finds a "Player" child, so Update and Release both guard
	/// against null.
	/// </summary>
	private UIPlayer m_UIPlayer;

	/// <summary>
	/// Copied from the first search result in ObjectsSetup. It keeps its default of 0 when no
	/// result was found, and OnPrefer and OnReceivedAccept send whatever value it holds.
	/// </summary>
	private long m_TargetId;
	/// <summary>
	/// Kept after setup because OnError reads the user's name from it again to fill the
	/// already-received message.
	/// </summary>
	private appNetworkElement.DataUserSummary m_FoundUserSummary;

	private readonly string RESOURCE_PATH = "Prefabs/UI/Friend/Panel_FriendSearchResult.prefab";

	public appHomeFriendSearchResultView(string id) : base(id) { }

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// The table is sized by TouchEvent.MAX so that RETURN and PREFER index into it. Both
		// handlers are registered only for the MAIN state.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)State.MAIN, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess((int)State.MAIN, TouchEvent.PREFER, OnPrefer);
	}

	public override void Update()
	{
		base.Update();

		// The card does not exist while the prefab is still loading, so Update can run in every
		// state without it.
		if (m_UIPlayer != null)
		{
			m_UIPlayer.Update();
		}
	}

	private void Setup()
	{
		// Both steps read m_BtnContainer, so Setup may run only after StateLoad_End has assigned
		// it.
		ObjectsSetup();
		BindEvent();
	}

	private void ObjectsSetup()
	{
		GameObject playerObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Player", true);
		if (playerObj != null)
		{
			UIPlayer uiPlayer = new UIPlayer(playerObj);
			if (uiPlayer != null)
			{
				// Only the first entry is shown. With a null or empty list the labels keep their
				// prefab text, but the card is still stored.
				appNetworkElement.DataUserSummary[] foundUsers = appHomeParams.Instance.GetFoundFriends();
				if (foundUsers != null && foundUsers.Length > 0)
				{
					m_FoundUserSummary = foundUsers[0];
					m_TargetId = m_FoundUserSummary.id;

					uiPlayer.SetName(m_FoundUserSummary.name);
					uiPlayer.SetRank(m_FoundUserSummary.rank);
					// GetDifTime turns the login timestamp into an elapsed time, which is then
					// formatted as "time ago" text.
					uiPlayer.SetLoginAt(appUIUtil.ConvTimeAgoToString(appNetworkUtil.GetDifTime(m_FoundUserSummary.login_at), false));
					uiPlayer.SetCrown(m_FoundUserSummary.crown_cnt);

					appNetworkElement.DataChara charaData = m_FoundUserSummary.leader_user_char;

					uiPlayer.SetId(charaData.char_id);
					// The three extend stats are passed along so the card can decide whether to
					// show the "MaxRainbow" marker next to the level.
					uiPlayer.SetLevel((int)charaData.level, (int)charaData.extend_hp, (int)charaData.extend_attack, (int)charaData.extend_speed);
					uiPlayer.SetLuck(charaData.luck, charaData.bonus_luck, charaData.extend_luck);
					uiPlayer.SetTitle(string.Empty);
				}

				m_UIPlayer = uiPlayer;
			}
		}
	}

	private void BindEvent()
	{
		// Return and Cancel raise the same RETURN event with the back sound, so both close the
		// view.
		m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN, "btnBack");
		m_BtnContainer.BindButtonToEvent("Btn_Cancel", TouchEvent.RETURN, "btnBack");
		m_BtnContainer.BindButtonToEvent("Btn_Prefer", TouchEvent.PREFER);
	}

	/// <summary>
	/// Releases the container and the card before the base view, then unloads the atlas that
	/// StateLoad_Begin loaded, so each load is paired with an unload.
	/// </summary>
	public override void Release()
	{
		if (m_BtnContainer != null)
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		if (m_UIPlayer != null)
		{
			m_UIPlayer.Release();
			m_UIPlayer = null;
		}
		
		base.Release();

		appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The atlas request starts before the prefab request, and StateLoad_Main waits for it.
		appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		switch (state.proc)
		{
			// Step 0 polls each frame until the atlas container is not busy, queues the prefab
			// under this view's id and moves to step 10. From then on every frame goes to the base
			// StateLoad_Main.
			case 0:
				if (!appUIAtlasContainer.instance.IsBusy())
				{
					m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, RESOURCE_PATH));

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
		sysAssetLoader.RequestInfo info = m_Requests.Get(GetId());
		if (info != null)
		{
			m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get(GetId()), GetId());

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize(m_BtnContainer.RootObject);

			Setup();

			// The panel stays inactive after setup until StateOpen_Begin shows it.
			m_BtnContainer.RootObject.SetActive(false);
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		m_BtnContainer.RootObject.SetActive(true);
		m_OpenClose.Open();

		// Along with the open animation, the CONTENTS tween group plays forward when the prefab
		// defines one.
		NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup((int)appUiOpenCloseController.OpenCloseType.CONTENTS);
		if (group != null)
		{
			group.Play(true);
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Runs every frame and moves to "main" only after the open animation reports completion.
		if (m_OpenClose.IsOpened)
		{
			state.RequestState("main");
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
		// Moves to "idle" once the close animation has finished; StateClose_End then hides the
		// root.
		if (m_OpenClose.IsClosed)
		{
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
		m_BtnContainer.RootObject.SetActive(false);
	}

	private bool OnPrefer(sysEventController.Message msg)
	{
		// Sends a friend-apply request for m_TargetId. Input stays disabled until OnSuccess or
		// OnError enables it again, and a loading overlay is created only if none exists. Returns
		// false in every case.
		appNetElm_FriendApply elm = new appNetElm_FriendApply(new appNetElm_FriendApply.Request() { target_user_id = m_TargetId });
		if (elm != null)
		{
			elm.OnSuccess = OnSuccess;
			elm.OnErrBegin = OnErrorBegin;
			elm.OnError = OnError;

			appNetwork.instance.RequestAdd(elm);

			if (!NGUILoading.HasInstance())
			{
				NGUILoading.Create("connecting");
			}

			OnInputDisable();
			appSoundManager.instance.PlaySE("btnNext");
		}

		return false;
	}

	/// <summary>
	/// Used as the OK callback of the success window; it rolls the controller back to the
	/// "friendSearch" view.
	/// </summary>
	private void OnPreferEnd()
	{
		viewController.Rollback("friendSearch");
	}

	/// <summary>
	/// If the "Friend/Search" message set is missing, the window is still pushed, only without a
	/// title or message. The overlay is then removed and input enabled.
	/// </summary>
	private void OnSuccess(appNetworkElement elm)
	{
		appCommonWindowView window = new appCommonWindowView("friendRequest", appCommonWindowView.WindowType.SINGLE, false);
		if (window != null)
		{
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Friend", "Search");
			if (messageSet != null)
			{
				window.SetTitle(messageSet.GetString("applyTitle"));
				window.SetMessage(messageSet.GetString("applyMsg"));
			}

			string str = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			window.SetButtonLabel(str, 0);
			window.SetOnSingle(OnPreferEnd);
			viewController.Push(window.GetId(), window);
		}

		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}

		OnInputEnable();
	}

	/// <summary>
	/// Runs before OnError so that the overlay is gone before any error window appears.
	/// </summary>
	private void OnErrorBegin()
	{
		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
	}

	/// <summary>
	/// Only the FRIEND_ALREADY_RECEIVED status gets a window. Any other error, or a missing
	/// response, only enables input again.
	/// </summary>
	private void OnError(appNetworkElement elm)
	{
		appNetworkElement.ResponseCommon common = elm.GetResponse<appNetworkElement.ResponseCommon>();
		if (common != null && common.resultStatus == appNetwork.ResultStatus.FRIEND_ALREADY_RECEIVED)
		{
			appCommonWindowView window = new appCommonWindowView("friendRequest", appCommonWindowView.WindowType.SINGLE, false);
			if (window != null)
			{
				appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Friend", "Search");
				if (messageSet != null)
				{
					window.SetTitle(messageSet.GetString("isApplyTitle"));

					string str = messageSet.GetString("isApplyMsg");
					// Replaces the "<n>" placeholder in the message with the found user's name.
					str = str.Replace("<n>", m_FoundUserSummary.name);
					window.SetMessage(str);
				}

				appMessageParam.MessageSet baseParam = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
				if (baseParam != null)
				{
					window.SetButtonLabel(baseParam.GetString("ok"), 0);
				}

				// Choosing OK turns the existing incoming request into an accept instead of a new
				// apply.
				window.SetOnSingle(OnReceivedAccept);
				viewController.Push(window.GetId(), window);
			}
		}

		OnInputEnable();
	}

	private void OnReceivedAccept()
	{
		// Accepts the friendship using the same target id that the apply request used.
		appNetElm_FriendAccept elm = new appNetElm_FriendAccept(new appNetElm_FriendAccept.Request() { friend_id = m_TargetId });
		if (elm != null)
		{
			elm.OnSuccess = (appNetworkElement armElm) =>
				{
					appNetElm_FriendAccept.Response friendAccept = armElm.GetResponse<appNetElm_FriendAccept.Response>();
					if (friendAccept != null)
					{
						// Updates the locally stored friend list and received-request list from
						// the response before navigating.
						appPlayerPrefs.SetBuddyFriend(friendAccept.friend_list, true);
						appPlayerPrefs.receivedFriendDatas = friendAccept.received_friend_request_list;
					}

					// Rolls back to "friendTop" first, then closes it and pushes the friend list
					// in LIST mode.
					viewController.Rollback("friendTop");
					viewController.ClosePush("friendList", new appHomeFriendListView("friendList", appHomeFriendListView.ViewMode.LIST));

					if (NGUILoading.HasInstance())
					{
						NGUILoading.Destroy();
					}

					OnInputEnable();
				};

			elm.OnErrBegin = () =>
				{
					if (NGUILoading.HasInstance())
					{
						NGUILoading.Destroy();
					}
				};

			// An accept error only enables input again; the overlay was already removed by
			// OnErrBegin.
			elm.OnError = (appNetworkElement armElm) =>
				{
					OnInputEnable();
				};

			appNetwork.instance.RequestAdd(elm);

			if (!NGUILoading.HasInstance())
			{
				NGUILoading.Create("connecting");
			}

			OnInputDisable();
		}
	}

	private enum TouchEvent
	{
		RETURN,
		PREFER,
		MAX
	}

	/// <summary>
	/// Wraps the card's child widgets. Every setter checks its widget first, so a prefab that lacks
	/// a child just leaves that field blank.
	/// </summary>
	private class UIPlayer
	{
		private appUICharaDataIcon m_DataIcon;
		private appUILuckIcon m_LuckIcon;
		private UILabel m_Name;
		private UILabel m_Title;
		private UILabel m_Rank;
		private UILabel m_LoginAt;
		private UILabel m_CrownNum;
		private UISprite m_CrownSprite;

		public UIPlayer(GameObject root)
		{
			GameObject obj = null;

			// The character icon is built from the "Chara" child in LIST style and then pointed at
			// its named sub-objects.
			m_DataIcon = new appUICharaDataIcon(GameObjectUtil.FindChildAll(root, "Chara", true), appUICharaDataIcon.IconType.LIST);
			appUICharaIcon charaIcon = m_DataIcon.charaIcon;
			if (charaIcon != null)
			{
				charaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty);
			}
			m_DataIcon.SetLevelLabel("LvLabel");
			m_DataIcon.SetLvMaxObject("Max");
			m_DataIcon.SetLvMaxWithTas("MaxRainbow");

			m_LuckIcon = new appUILuckIcon(GameObjectUtil.FindChildAll(root, "Luck", true), false);
			if (m_LuckIcon != null)
			{
				m_LuckIcon.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "ExtLuck", "ExtLuckMax");
			}

			m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PlayerName", true);

			obj = GameObjectUtil.FindChildAll(root, "Title", true);
			if (obj != null)
			{
				m_Title = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "Name", true);
			}

			obj = GameObjectUtil.FindChildAll(root, "Rank", true);
			if (obj != null)
			{
				m_Rank = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "Value", true);
			}

			obj = GameObjectUtil.FindChildAll(root, "LastPlay", true);
			if (obj != null)
			{
				m_LoginAt = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "Value", true);
			}

			obj = GameObjectUtil.FindChildAll(root, "Crown", true);
			if (obj != null)
			{
				m_CrownNum = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "crownRankLabel");
				m_CrownSprite = GameObjectUtil.FindChildComponentAll<UISprite>(obj, "crownIcon");
			}

			// The beginner badge is hidden on every card this view builds.
			obj = GameObjectUtil.FindChildAll(root, "BeginnerIcon", true);
			if (obj != null)
			{
				obj.SetActive(false);
			}
		}

		public void Update()
		{
			if (m_DataIcon != null)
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

		public void SetId(int id)
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.SetCharaParamId(id, true);
			}
		}

		public void SetLevel(int value, float extHp, float extAtk, float extSpd)
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.SetLevel(value);
				m_DataIcon.CheckAndActivateLvMaxWithTas(extHp, extAtk, extSpd);
			}
		}

		public void SetName(string name)
		{
			if (m_Name != null)
			{
				m_Name.text = name;
			}
		}

		public void SetTitle(string title)
		{
			if (m_Title != null)
			{
				m_Title.text = title;
			}
		}

		public void SetRank(int value)
		{
			if (m_Rank != null)
			{
				m_Rank.text = value.ToString();
			}
		}

		public void SetLuck(int luck, int bonus, int ext)
		{
			if (m_LuckIcon != null)
			{
				m_LuckIcon.SetLuckValue(luck, bonus, ext);
			}
		}

		public void SetLoginAt(string text)
		{
			if (m_LoginAt != null)
			{
				m_LoginAt.text = text;
			}
		}

		/// <summary>
		/// The label is set through appUIUtil.SetLabelText without a null check, while the crown
		/// sprite name is chosen from the same count.
		/// </summary>
		public void SetCrown(int num)
		{
			appUIUtil.SetLabelText(m_CrownNum, num.ToString());

			if (m_CrownSprite != null)
			{
				m_CrownSprite.spriteName = appUIUtil.GetCrownSpriteNameFromCrownNum(num);
			}
		}

		/// <summary>
		/// Returns the data icon's friendId, or 0 when the icon is missing.
		/// </summary>
		public long GetId()
		{
			return (m_DataIcon != null) ? m_DataIcon.friendId : 0;
		}
	}
}
