/*
 * Shows the friend top menu: it loads a panel prefab, binds its buttons and banner to touch
 * events, and sends each touch to a handler that opens another friend view or closes this one.
 * Loading is a step machine that can first fetch the friend list over the network, then queues the
 * prefab load and hands over to the base class. Load end builds the button container, the
 * open/close animation, the badges and the banner root, and keeps the panel hidden. Opening waits
 * for the banner to load, animates the panel open and then requests "main". Closing animates it
 * shut and then requests "idle".
 */
using System;
using UnityEngine;

public class appFriendTopView : sysViewBase
{
	/// <summary>
	/// Each value is a slot in the touch event table, and MAX sets the table's size, so any new
	/// event must go before MAX.
	/// </summary>
	public enum TouchEvent
	{
		INVITE,
		SEARCH,
		FRIEND_LIST,
		REQUEST_LIST,
		BANNER,
		FIRST_FRIEND,
		CLOSE,
		MAX
	}

	/// <summary>
	/// Built in StateLoad_End from the loaded prefab; it is null before loading and after
	/// ReleaseFriend.
	/// </summary>
	private appUIButtonContainer m_BtnContainerFriend;

	private appUiOpenCloseController m_OpenClose;

	private appUIBadge m_BadgeList;

	private appUIBadge m_BadgeRequest;

	/// <summary>
	/// Created in Initialize, before any loading; once Release sets it to null, every banner step
	/// below is skipped.
	/// </summary>
	private appBannerController m_BannerCtrl;

	public appFriendTopView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		this.m_BannerCtrl = new appBannerController();
		this.m_BannerCtrl.enableSpriteSnap = true;
		this.m_BannerCtrl.Initialize(20);
		// Handlers are registered here at init, before StateLoad_End binds the prefab's buttons to
		// these same events.
		this.SetupTouchEventFriend();
	}

	public override void Release()
	{
		base.Release();
		if (this.m_BannerCtrl != null)
		{
			this.m_BannerCtrl.Release();
			this.m_BannerCtrl = null;
		}
		if (this.m_OpenClose != null)
		{
			this.m_OpenClose = null;
		}
		this.ReleaseFriend();
	}

	public void ReleaseFriend()
	{
		if (this.m_BtnContainerFriend != null)
		{
			this.m_BtnContainerFriend.Release();
			this.m_BtnContainerFriend = null;
		}
	}

	/// <summary>
	/// Every handler is registered under key 0U, and each one returns false.
	/// </summary>
	private void SetupTouchEventFriend()
	{
		this.touchEvent.Initialize((int)TouchEvent.MAX);
		this.touchEvent.SetProcess(0U, TouchEvent.INVITE, new sysEventController.EventProcess(this.OnInvite));
		this.touchEvent.SetProcess(0U, TouchEvent.SEARCH, new sysEventController.EventProcess(this.OnSearch));
		this.touchEvent.SetProcess(0U, TouchEvent.FRIEND_LIST, new sysEventController.EventProcess(this.OnFriendList));
		this.touchEvent.SetProcess(0U, TouchEvent.REQUEST_LIST, new sysEventController.EventProcess(this.OnRequestList));
		this.touchEvent.SetProcess(0U, TouchEvent.BANNER, new sysEventController.EventProcess(this.OnTouchBanner));
		this.touchEvent.SetProcess(0U, TouchEvent.FIRST_FRIEND, new sysEventController.EventProcess(this.OnFirstFriend));
		this.touchEvent.SetProcess(0U, TouchEvent.CLOSE, new sysEventController.EventProcess(this.OnClose));
	}

	/// <summary>
	/// Replaces this view with the invite view under a fixed id, then plays the forward sound; the
	/// search and list handlers below follow the same pattern.
	/// </summary>
	private bool OnInvite(sysEventController.Message msg)
	{
		this.viewController.ClosePush("friendInvite", new appHomeFriendInviteView("friendInvite"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnSearch(sysEventController.Message msg)
	{
		this.viewController.ClosePush("friendSearch", new appHomeFriendSearchView("friendSearch"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnFriendList(sysEventController.Message msg)
	{
		this.viewController.ClosePush("friendList", new appHomeFriendListView("friendList", appHomeFriendListView.ViewMode.LIST));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnRequestList(sysEventController.Message msg)
	{
		// The request list reuses the friend list view class in REQUEST mode, under its own id.
		this.viewController.ClosePush("friendRequest", new appHomeFriendListView("friendRequest", appHomeFriendListView.ViewMode.REQUEST));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	/// <summary>
	/// Shows the home character again, reversing the SetDisp(false) call in StateOpen_End.
	/// </summary>
	private bool OnClose(sysEventController.Message msg)
	{
		this.viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack", 1f);
		appHomeCharaManager.instance.SetDisp(true);
		return false;
	}

	/// <summary>
	/// The banner's current destination chooses the action: friendInvent reuses OnInvite,
	/// firstFriend reuses OnFirstFriend, and any other destination goes to the banner controller's
	/// IsPushed.
	/// </summary>
	private bool OnTouchBanner(sysEventController.Message msg)
	{
		if (this.m_BannerCtrl != null)
		{
			appBannerController.MoveDest currentParamMoveDest = this.m_BannerCtrl.GetCurrentParamMoveDest();
			if (currentParamMoveDest != appBannerController.MoveDest.friendInvent)
			{
				if (currentParamMoveDest != appBannerController.MoveDest.firstFriend)
				{
					this.m_BannerCtrl.IsPushed();
				}
				else
				{
					this.OnFirstFriend(msg);
				}
			}
			else
			{
				this.OnInvite(msg);
			}
		}
		return false;
	}

	private bool OnFirstFriend(sysEventController.Message msg)
	{
		// Uses Push rather than ClosePush and plays no sound of its own; a banner touch gets its
		// sound from the collider binding.
		this.viewController.Push("firstFriend", new appHomeFirstFriendDescriptionView("firstFriend"));
		return false;
	}

	private void SetupButtonFriend()
	{
		// These names must match child objects in the friend panel prefab, or the button has no
		// event.
		this.m_BtnContainerFriend.BindButtonToEvent("Close", TouchEvent.CLOSE);
		this.m_BtnContainerFriend.BindButtonToEvent("btn_invite", TouchEvent.INVITE);
		this.m_BtnContainerFriend.BindButtonToEvent("btn_search", TouchEvent.SEARCH);
		this.m_BtnContainerFriend.BindButtonToEvent("btn_list", TouchEvent.FRIEND_LIST);
		this.m_BtnContainerFriend.BindButtonToEvent("btn_request", TouchEvent.REQUEST_LIST);
		// The banner is bound as a 2D collider with its own sound, and it fires on click.
		this.m_BtnContainerFriend.BindCollider2DToEvent("BannerPanel", TouchEvent.BANNER, "btnNext", 1f, UIButtonViewMessage.Trigger.OnClick);
	}

	private void SetupUIFriend()
	{
		// Both badges must exist before BadgeRefresh runs, because BadgeRefresh skips any badge
		// that is still null.
		this.m_BadgeList = new appUIBadge(GameObjectUtil.FindChildAll(this.m_BtnContainerFriend.RootObject, "BadgeList", true));
		this.m_BadgeRequest = new appUIBadge(GameObjectUtil.FindChildAll(this.m_BtnContainerFriend.RootObject, "BadgeRequest", true));
		this.BadgeRefresh();
		// The banner root is set only if the prefab has a "Banner" child.
		GameObject gameObject = GameObjectUtil.FindChildAll(this.m_BtnContainerFriend.RootObject, "Banner");
		if (gameObject != null)
		{
			this.m_BannerCtrl.SetRootObject(gameObject);
		}
	}

	private void LoadResourceFriend()
	{
		// Stored under the key "cmnFriend", which CreateButtonContainerFriend reads back after
		// loading.
		this.m_Requests.Add("cmnFriend", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Home/CommonMenu/Panel_CommonFriend.prefab", null));
	}

	private void CreateButtonContainerFriend(GameObject rootObj)
	{
		this.m_BtnContainerFriend = appUIUtil.SetupButtonContainer(this.m_Requests.Get("cmnFriend"), this.GetId());
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		string jpResource = "_ja";
		appUIAtlasContainer.instance.AtlasLoad("atlas_word" + jpResource, true);
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		// Steps: 0 moves to 10. At 10 the friend API is called only if the flag is set, and the
		// flag is cleared so the next open does not fetch again. Step 20 waits until a network
		// callback sets 30. Step 30 queues the prefab load. Step 40 defers to the base class every
		// frame.
		switch (state.proc)
		{
		case 0:
			state.proc = 10;
			break;
		case 10:
			if (appPlayerPrefs.callFriendApi)
			{
				this.CallFriendListApi();
				appPlayerPrefs.callFriendApi = false;
				state.proc = 20;
			}
			else
			{
				state.proc = 30;
			}
			break;
		case 20:
			break;
		case 30:
			this.LoadResourceFriend();
			state.proc = 40;
			break;
		case 40:
			base.StateLoad_Main(state);
			break;
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);
		this.CreateButtonContainerFriend(null);
		this.m_OpenClose = new appUiOpenCloseController();
		// The open/close controller works on the loaded panel's root, so it can only be created
		// after the container.
		this.m_OpenClose.Initialize(this.m_BtnContainerFriend.RootObject);
		this.SetupButtonFriend();
		this.SetupUIFriend();
		sysViewLayer layer = this.viewController.GetLayer("homeMain");
		if (layer != null)
		{
			appHomeMainView view = layer.GetView<appHomeMainView>();
			if (view != null)
			{
				view.SetBackgroundActive(true);
			}
		}
		// The panel stays hidden until StateOpen_Main reaches step 10.
		this.m_BtnContainerFriend.RootObject.SetActive(false);
	}

	private void CallFriendListApi()
	{
		appNetElm_FriendList api = new appNetElm_FriendList();
		// The loading overlay is removed when the connection ends, whatever the result.
		api.OnCnctEnd = delegate()
		{
			if (NGUILoading.HasInstance())
			{
				NGUILoading.Destroy();
			}
		};
		api.OnError = delegate(appNetworkElement elm)
		{
			// An error still moves loading to step 30, so the view opens with whatever friend data
			// is already stored.
			this.state.proc = 30;
		};
		api.OnSuccess = delegate(appNetworkElement elm)
		{
			// A null response leaves the stored friend data as it was.
			appNetElm_FriendList.Response response = api.GetResponse<appNetElm_FriendList.Response>();
			if (response != null)
			{
				appPlayerPrefs.SetBuddyFriend(response.friend_list, true);
				appPlayerPrefs.receivedFriendDatas = response.received_friend_request_list;
			}
			this.state.proc = 30;
		};
		// An overlay is created only if none is showing, which pairs with the HasInstance check in
		// OnCnctEnd.
		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("connecting", true);
		}
		appNetwork.instance.RequestAdd(api);
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// Clears the previous banner atlas, selects the Friend banners in multi-banner mode and
		// starts loading them; the loading icon stays until step 0 of StateOpen_Main sees the load
		// finish.
		if (this.m_BannerCtrl != null)
		{
			this.m_BannerCtrl.UnloadAtlas();
			this.m_BannerCtrl.SetParam(appNetworkElement.DataBanner.DispId.Friend);
			this.m_BannerCtrl.SetSingleBanner(false);
			this.m_BannerCtrl.RequestLoad();
			appUIUtil.StartLoadingIcon();
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Step 0 waits for the banner; with no banner it moves on at once, and no icon needs
		// closing because StateOpen_Begin started none. Step 10 shows the panel and starts the
		// open animation. Step 20 updates the banner every frame until the animation ends, then
		// requests main, stops sprite updates and parks at 100.
		switch (state.proc)
		{
		case 0:
			if (this.m_BannerCtrl != null)
			{
				if (!this.m_BannerCtrl.IsLoadEnd())
				{
					break;
				}
				appUIUtil.CloseLoadingIcon();
			}
			state.proc = 10;
			break;
		case 10:
			if (this.m_BtnContainerFriend != null)
			{
				this.m_BtnContainerFriend.RootObject.SetActive(true);
			}
			if (this.m_OpenClose != null)
			{
				this.m_OpenClose.Open();
			}
			if (this.m_BannerCtrl != null)
			{
				this.m_BannerCtrl.Setup();
				this.m_BannerCtrl.SetUpdateSprite(true);
			}
			state.proc = 20;
			break;
		case 20:
			if (this.m_BannerCtrl != null)
			{
				this.m_BannerCtrl.Update();
			}
			if (this.m_OpenClose.IsOpened)
			{
				state.RequestState("main");
				this.m_BannerCtrl.SetUpdateSprite(false);
				state.proc = 100;
			}
			break;
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		base.StateOpen_End(state);
		// Input queued for this view's id is replayed as a touch event once the view is open, then
		// removed from the queue; input queued for other views is left alone.
		appHomeParams.HomeInputQueue topQueue = appHomeParams.Instance.GetTopQueue();
		if (topQueue != null && topQueue.viewName == this.GetId())
		{
			this.touchEvent.Send(topQueue.touchEvent);
			appHomeParams.Instance.DequeueInput();
		}
		appHomeCharaManager.instance.SetDisp(false);
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		this.m_OpenClose.Close();
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Checked every frame until the close animation finishes.
		if (this.m_OpenClose.IsClosed)
		{
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		this.m_CloseEnd = true;
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
	}

	protected override void StateMain_Main(sysStateMachine state)
	{
		base.StateMain_Main(state);
		// The banner keeps updating while the view is in the main state.
		if (this.m_BannerCtrl != null)
		{
			this.m_BannerCtrl.Update();
		}
	}

	protected override void StateMain_End(sysStateMachine state)
	{
		base.StateMain_End(state);
	}

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		// Refreshing on reactivation makes the badges show friend data that changed while another
		// view was active.
		this.BadgeRefresh();
	}

	/// <summary>
	/// The list badge shows how many friends carry the new flag, capped at 99 (0x63): for example,
	/// 120 new friends show 99, and none hides the badge. The request badge is only switched on or
	/// off, with no number.
	/// </summary>
	private void BadgeRefresh()
	{
		if (this.m_BadgeList != null)
		{
			appNetworkElement.DataFriend[] friends = appPlayerPrefs.GetFriends();
			if (friends != null)
			{
				friends = Array.FindAll<appNetworkElement.DataFriend>(friends, delegate(appNetworkElement.DataFriend f)
				{
					return appPlayerPrefs.IsFriendFlagNew(f.friend_user.id);
				});
				if (friends.Length > 0)
				{
					int num = Mathf.Clamp(friends.Length, 0, 0x63);
					this.m_BadgeList.Activate();
					this.m_BadgeList.SetNum(num);
				}
				else
				{
					this.m_BadgeList.Deactivate();
				}
			}
			else
			{
				this.m_BadgeList.Deactivate();
			}
		}
		if (this.m_BadgeRequest != null)
		{
			appNetworkElement.DataFriend[] receivedFriendDatas = appPlayerPrefs.receivedFriendDatas;
			if (receivedFriendDatas != null && receivedFriendDatas.Length > 0)
			{
				this.m_BadgeRequest.Activate();
			}
			else
			{
				this.m_BadgeRequest.Deactivate();
			}
		}
	}
}
