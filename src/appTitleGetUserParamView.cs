/// <summary>
/// Loads the player's server-side data as a chain of network requests, one per phase, and closes
/// the view once the last request succeeds. Each time the main state runs, StateMain_Main reads
/// m_Phase and sends the matching touch event. That event's handler sets ConnectWait, queues a
/// request and, on success, stores the response in appPlayerPrefs and related holders before
/// setting the next phase. ConnectWait and End have no case, so nothing is sent while a request is
/// pending or after the chain ends. From the starting phase the path is GetUserData, then
/// GetInformationList, then End, where the view is popped.
/// </summary>
public class appTitleGetUserParamView : sysViewBase
{
	/// <summary>
	/// Steps of the loading sequence. The first nine each map to one request, End marks completion,
	/// and ConnectWait keeps the view idle while a request is in flight. The order of members here
	/// does not set the run order, because each success callback names its own next phase.
	/// </summary>
	private enum Phase
	{
		GetCharaParam,
		GetFriendParam,
		GetMissionParam,
		GetQuestClearData,
		GetMailList,
		GetCollection,
		GetCrownStatus,
		GetUserData,
		GetInformationList,
		End,
		ConnectWait,
	}

	/// <summary>
	/// Event ids registered on touchEvent, one per request handler. MAX is not a real event; it
	/// gives the number of slots passed to Initialize, which is nine.
	/// </summary>
	private enum TouchEvent
	{
		GET_CHARA_PARAM,
		GET_FRIEND_PARAM,
		GET_MISSION_PARAM,
		GET_QUEST_CLEAR_DATA,
		GET_MAIL_LIST,
		GET_COLLECTION,
		GET_CROWN_STATUS,
		GET_USER_DATA,
		GET_INFORMATION_LIST,
		MAX
	}

	/// <summary>
	/// This starting value picks the combined request: GetUserData loads every user part in one
	/// call, and its success jumps straight to GetInformationList.
	/// </summary>
	private appTitleGetUserParamView.Phase m_Phase = appTitleGetUserParamView.Phase.GetUserData;

	public appTitleGetUserParamView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// Handlers must be registered before the main state starts sending events, or the first
		// Send from StateMain_Main would have nothing bound to it.
		this.SetupUITouchEvent();
		this.StartLoadingIcon();
	}

	public override void Release()
	{
		base.Release();
		this.CloseLoadingIcon();
	}

	private void StartLoadingIcon()
	{
	}

	private void CloseLoadingIcon()
	{
	}

	/// <summary>
	/// Binds each TouchEvent id to its request handler, so a Send from one of the StateMain_
	/// helpers runs the matching OnTouch method.
	/// </summary>
	private void SetupUITouchEvent()
	{
		// Sizes the event table to MAX, which gives nine entries, one for each id bound below.
		this.touchEvent.Initialize((int)TouchEvent.MAX);
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_CHARA_PARAM, new sysEventController.EventProcess(this.OnTouchGetCharaParam));
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_FRIEND_PARAM, new sysEventController.EventProcess(this.OnTouchGetFriendParam));
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_MISSION_PARAM, new sysEventController.EventProcess(this.OnTouchGetMissionParam));
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_QUEST_CLEAR_DATA, new sysEventController.EventProcess(this.OnTouchGetQuestClearData));
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_MAIL_LIST, new sysEventController.EventProcess(this.OnTouchGetMailList));
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_COLLECTION, new sysEventController.EventProcess(this.OnTouchGetCollection));
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_CROWN_STATUS, new sysEventController.EventProcess(this.OnTouchGetCrownStatus));
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_USER_DATA, new sysEventController.EventProcess(this.OnTouchGetUserData));
		this.touchEvent.SetProcess(0, appTitleGetUserParamView.TouchEvent.GET_INFORMATION_LIST, new sysEventController.EventProcess(this.OnTouchGetInformationList));
	}

	/// <summary>
	/// Requests the character list. On success it stores the characters, refreshes all character
	/// flags and saves the player, then moves to GetFriendParam.
	/// </summary>
	private bool OnTouchGetCharaParam(sysEventController.Message msg)
	{
		appNetElm_CharList appNetElm_CharList = new appNetElm_CharList();
		appNetElm_CharList.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		// On an error, closes the loading indicator and any open tips window.
		appNetElm_CharList.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		// On retry, opens a big GAMEOVER-type tips window with the next and previous buttons
		// enabled and random tips.
		appNetElm_CharList.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_CharList.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_CharList.Response response = elm.GetResponse<appNetElm_CharList.Response>();
			if (response != null)
			{
				appPlayerPrefs.SetCharaData(response.user_chars);
				appPlayerPrefs.UpdateCharaFlagAll();
				appPlayerPrefs.SavePlayer();
				// The phase advances only when a response was parsed. With a null response the
				// view stays in ConnectWait and no further request is sent from here, unlike the
				// other handlers, which advance regardless.
				this.SetPhase(appTitleGetUserParamView.Phase.GetFriendParam);
			}
		};
		// ConnectWait has no case in StateMain_Main, so this event is not sent again on later runs
		// while the request is pending. It is set before RequestAdd so that a success callback
		// setting the next phase does not get overwritten afterwards.
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_CharList);
		return false;
	}

	/// <summary>
	/// Requests the friend list together with the received friend requests and stores both. It
	/// moves on to GetMissionParam even when the response is null.
	/// </summary>
	private bool OnTouchGetFriendParam(sysEventController.Message msg)
	{
		appNetElm_FriendList appNetElm_FriendList = new appNetElm_FriendList();
		appNetElm_FriendList.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		appNetElm_FriendList.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		appNetElm_FriendList.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_FriendList.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_FriendList.Response response = elm.GetResponse<appNetElm_FriendList.Response>();
			if (response != null)
			{
				appPlayerPrefs.SetBuddyFriend(response.friend_list, false);
				appPlayerPrefs.receivedFriendDatas = response.received_friend_request_list;
			}
			this.SetPhase(appTitleGetUserParamView.Phase.GetMissionParam);
		};
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_FriendList);
		return false;
	}

	/// <summary>
	/// Requests achievements and mission progress, stores both, then moves to GetQuestClearData
	/// whether or not a response body arrived.
	/// </summary>
	private bool OnTouchGetMissionParam(sysEventController.Message msg)
	{
		appNetElm_AchievementList appNetElm_AchievementList = new appNetElm_AchievementList();
		appNetElm_AchievementList.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		appNetElm_AchievementList.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		appNetElm_AchievementList.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_AchievementList.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_AchievementList.Response response = elm.GetResponse<appNetElm_AchievementList.Response>();
			if (response != null)
			{
				appPlayerPrefs.SetAchievementDatas(response.user_achievements);
				appPlayerPrefs.SetAchievementProgressData(response.mission_progress);
			}
			this.SetPhase(appTitleGetUserParamView.Phase.GetQuestClearData);
		};
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_AchievementList);
		return false;
	}

	/// <summary>
	/// Requests the clear status for each quest group and builds the stage clear graph from it,
	/// then moves to GetMailList.
	/// </summary>
	private bool OnTouchGetQuestClearData(sysEventController.Message msg)
	{
		appNetElm_UserQuestStatuses appNetElm_UserQuestStatuses = new appNetElm_UserQuestStatuses();
		appNetElm_UserQuestStatuses.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		appNetElm_UserQuestStatuses.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		appNetElm_UserQuestStatuses.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_UserQuestStatuses.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_UserQuestStatuses.Response response = elm.GetResponse<appNetElm_UserQuestStatuses.Response>();
			if (response != null)
			{
				appEventParam.CreateStageClearGraph(response.user_quest_groups);
			}
			this.SetPhase(appTitleGetUserParamView.Phase.GetMailList);
		};
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_UserQuestStatuses);
		return false;
	}

	/// <summary>
	/// Requests the mailbox and replaces appPlayerPrefs.mailDatas with the returned mails, then
	/// moves to GetCollection.
	/// </summary>
	private bool OnTouchGetMailList(sysEventController.Message msg)
	{
		appNetElm_MailList.Request request = new appNetElm_MailList.Request();
		// Only the list at offset zero is requested. No follow-up request with a larger offset is
		// made in this view.
		request.offset = 0;
		appNetElm_MailList appNetElm_MailList = new appNetElm_MailList(request);
		appNetElm_MailList.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		appNetElm_MailList.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		appNetElm_MailList.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_MailList.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_MailList.Response response = elm.GetResponse<appNetElm_MailList.Response>();
			if (response != null)
			{
				appPlayerPrefs.mailDatas = response.user_mails;
			}
			this.SetPhase(appTitleGetUserParamView.Phase.GetCollection);
		};
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_MailList);
		return false;
	}

	/// <summary>
	/// Requests the character collection, stores it, then moves to GetCrownStatus.
	/// </summary>
	private bool OnTouchGetCollection(sysEventController.Message msg)
	{
		appNetElm_CharCollectionList appNetElm_CharCollectionList = new appNetElm_CharCollectionList();
		appNetElm_CharCollectionList.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		appNetElm_CharCollectionList.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		appNetElm_CharCollectionList.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_CharCollectionList.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_CharCollectionList.Response response = elm.GetResponse<appNetElm_CharCollectionList.Response>();
			if (response != null)
			{
				appPlayerPrefs.SetCollectionData(response.user_char_collections);
			}
			this.SetPhase(appTitleGetUserParamView.Phase.GetCrownStatus);
		};
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_CharCollectionList);
		return false;
	}

	/// <summary>
	/// Requests crown abilities, achievements and rewards. Its success skips GetUserData and goes
	/// to GetInformationList, which finishes the chain.
	/// </summary>
	private bool OnTouchGetCrownStatus(sysEventController.Message msg)
	{
		appNetElm_CrownStatus appNetElm_CrownStatus = new appNetElm_CrownStatus();
		appNetElm_CrownStatus.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		appNetElm_CrownStatus.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		appNetElm_CrownStatus.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_CrownStatus.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_CrownStatus.Response response = elm.GetResponse<appNetElm_CrownStatus.Response>();
			if (response != null)
			{
				appPlayerPrefs.crown_ability = response.user_crown_abilities;
				appPlayerPrefs.crown_achievement = response.user_crown_achievements;
				appPlayerPrefs.crown_reward = response.user_crown_rewards;
			}
			this.SetPhase(appTitleGetUserParamView.Phase.GetInformationList);
		};
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_CrownStatus);
		return false;
	}

	/// <summary>
	/// Fetches in one request everything the seven separate handlers fetch, and stores each part
	/// the same way they do. The view therefore needs two round trips, this one and the information
	/// list, instead of eight.
	/// </summary>
	private bool OnTouchGetUserData(sysEventController.Message msg)
	{
		appNetElm_UserDataGet appNetElm_UserDataGet = new appNetElm_UserDataGet();
		appNetElm_UserDataGet.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		appNetElm_UserDataGet.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		appNetElm_UserDataGet.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_UserDataGet.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_UserDataGet.Response response = elm.GetResponse<appNetElm_UserDataGet.Response>();
			if (response != null)
			{
				// Same order as the character handler: the data is set and the flags are refreshed
				// before SavePlayer, so the save happens after the flag update.
				appPlayerPrefs.SetCharaData(response.user_chars);
				appPlayerPrefs.UpdateCharaFlagAll();
				appPlayerPrefs.SavePlayer();
				appPlayerPrefs.SetBuddyFriend(response.friend_list, false);
				appPlayerPrefs.receivedFriendDatas = response.received_friend_request_list;
				appPlayerPrefs.SetAchievementDatas(response.user_achievements);
				appPlayerPrefs.SetAchievementProgressData(response.mission_progress);
				appEventParam.CreateStageClearGraph(response.user_quest_groups);
				appPlayerPrefs.mailDatas = response.user_mails;
				appPlayerPrefs.SetCollectionData(response.user_char_collections);
				appPlayerPrefs.crown_ability = response.user_crown_abilities;
				appPlayerPrefs.crown_achievement = response.user_crown_achievements;
				appPlayerPrefs.crown_reward = response.user_crown_rewards;
			}
			// Advances even on a null response. In that case storing is skipped and the
			// information list is still requested.
			this.SetPhase(appTitleGetUserParamView.Phase.GetInformationList);
		};
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_UserDataGet);
		return false;
	}

	/// <summary>
	/// Last step of the chain. It requests event messages, gacha lineups, shop items, game and
	/// stage events, the beginner bonus, home telops and banners for the player's platform, stores
	/// them, sets End and pops this view.
	/// </summary>
	private bool OnTouchGetInformationList(sysEventController.Message msg)
	{
		// The platform id from appPlayerPrefs is cast to int for the request body.
		appNetElm_InformationList appNetElm_InformationList = new appNetElm_InformationList(new appNetElm_InformationList.Request
		{
			platform_id = (int)appPlayerPrefs.GetPlatformId()
		});
		appNetElm_InformationList.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
		this.StartLoadingIcon();
		appNetElm_InformationList.OnErrBegin = delegate
		{
			this.CloseLoadingIcon();
			appTipsManager.CloseDeactivate();
		};
		appNetElm_InformationList.AtRetry = delegate
		{
			appTipsManager.ActivateRequestParam activateRequestParam = new appTipsManager.ActivateRequestParam();
			activateRequestParam.ActiveButtonNext = true;
			activateRequestParam.ActiveButtonPrev = true;
			activateRequestParam.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, activateRequestParam);
		};
		appNetElm_InformationList.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_InformationList.Response response = elm.GetResponse<appNetElm_InformationList.Response>();
			if (response != null)
			{
				appPlayerPrefs.eventMsgDatas = response.event_messages;
				appPlayerPrefs.gachaLineupDatas = response.gacha_lineups;
				appPlayerPrefs.shopItemDatas = response.shop_items;
				appPlayerPrefs.gameEventDatas = response.game_events;
				appPlayerPrefs.SetStageEventData(response.stage_events);
				appPlayerPrefs.SetBegginerBonusData(response.beginnerBonus);
				appPlayerPrefs.SetHomeTelops(response.home_telops);
				appBannerParam.Create(response.banners);
			}
			// End has no case in StateMain_Main, so nothing more is sent while Pop closes the
			// view.
			this.SetPhase(appTitleGetUserParamView.Phase.End);
			this.viewController.Pop();
		};
		this.SetPhase(appTitleGetUserParamView.Phase.ConnectWait);
		appNetwork.instance.RequestAdd(appNetElm_InformationList);
		return false;
	}

	/// <summary>
	/// Every phase change goes through this method. m_State comes from the base class, and its time
	/// and proc are zeroed so that each new phase starts from zero on both.
	/// </summary>
	private void SetPhase(appTitleGetUserParamView.Phase phase)
	{
		this.m_State.time = 0f;
		this.m_State.proc = 0;
		this.m_Phase = phase;
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// Switches straight to the main state, where StateMain_Main drives the request chain.
	/// </summary>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		state.RequestState("main");
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		base.StateOpen_End(state);
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Returns the state machine to idle during closing.
		state.RequestState("idle");
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		// Records that the close sequence has finished.
		this.m_CloseEnd = true;
	}

	/// <summary>
	/// Runs the base work, then dispatches on m_Phase to the helper that sends that phase's event.
	/// Example: with m_Phase at GetUserData, this sends GET_USER_DATA. OnTouchGetUserData then sets
	/// ConnectWait, so later runs fall through the switch until the success callback sets
	/// GetInformationList.
	/// </summary>
	protected override void StateMain_Main(sysStateMachine state)
	{
		base.StateMain_Main(state);
		switch (this.m_Phase)
		{
		case appTitleGetUserParamView.Phase.GetCharaParam:
			this.StateMain_GetCharaParam();
			break;
		case appTitleGetUserParamView.Phase.GetFriendParam:
			this.StateMain_GetFriendParam();
			break;
		case appTitleGetUserParamView.Phase.GetMissionParam:
			this.StateMain_GetMissionParam();
			break;
		case appTitleGetUserParamView.Phase.GetQuestClearData:
			this.StateMain_GetQuestClearData();
			break;
		case appTitleGetUserParamView.Phase.GetMailList:
			this.StateMain_GetMailData();
			break;
		case appTitleGetUserParamView.Phase.GetCollection:
			this.StateMain_GetCollection();
			break;
		case appTitleGetUserParamView.Phase.GetCrownStatus:
			this.StateMain_GetCrownStatus();
			break;
		case appTitleGetUserParamView.Phase.GetUserData:
			this.StateMain_GetUserData();
			break;
		case appTitleGetUserParamView.Phase.GetInformationList:
			this.StateMain_GetInformationData();
			break;
		}
	}

	/// <summary>
	/// Each helper below only sends one event. The work happens in the OnTouch handler bound to
	/// that id in SetupUITouchEvent.
	/// </summary>
	protected void StateMain_GetCharaParam()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_CHARA_PARAM);
	}

	protected void StateMain_GetFriendParam()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_FRIEND_PARAM);
	}

	protected void StateMain_GetMissionParam()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_MISSION_PARAM);
	}

	protected void StateMain_GetQuestClearData()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_QUEST_CLEAR_DATA);
	}

	protected void StateMain_GetMailData()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_MAIL_LIST);
	}

	protected void StateMain_GetCollection()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_COLLECTION);
	}

	protected void StateMain_GetCrownStatus()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_CROWN_STATUS);
	}

	protected void StateMain_GetUserData()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_USER_DATA);
	}

	protected void StateMain_GetInformationData()
	{
		this.touchEvent.Send(appTitleGetUserParamView.TouchEvent.GET_INFORMATION_LIST);
	}
}
