/*
 * Shows either the friend list or the received-request list, chosen by the mode given at
 * construction, and reloads it from the server each time the main state begins. RequestList keeps
 * only the array that matches the mode. Accept and refuse run only in request mode and unfriend
 * only in list mode; each goes through SendThenReload, which clears the busy request and reloads
 * the list on success. m_Request marks a call in flight, and the three actions skip while it is
 * set.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// フレンド一覧 / 申請一覧 (/friend/list で取り直し; 承認 /friend/accept, 拒否 /friend/refuse, 解除 /friend/unfriend)
/// The events act on the friend whose user id is the message value "friend_id" (0: the first in
/// the list).
/// </summary>
public class appHomeFriendListView : sysViewBase
{
	/// <summary>
	/// 表示する一覧
	/// </summary>
	public enum ViewMode
	{
		LIST = 0,		// フレンド一覧
		REQUEST,		// 届いた申請
	}

	public enum TouchEvent
	{
		ACCEPT,		// 承認
		REFUSE,		// 拒否
		UNFRIEND,	// フレンド解除
		CLOSE,		// 閉じる
		MAX
	}

	private ViewMode m_Mode;
	private List<appNetworkElement.DataFriend> m_Friends = new List<appNetworkElement.DataFriend>();
	private appNetworkElement m_Request = null;		// 通信中の要求

	private static readonly string RESOURCE_PATH = "Prefabs/UI/Friend/Panel_FriendList.prefab";
	private appUIButtonContainer m_BtnContainer = null;

	public appHomeFriendListView(string id, ViewMode mode) : base(id)
	{
		m_Mode = mode;
	}

	public ViewMode mode { get { return m_Mode; } }
	public List<appNetworkElement.DataFriend> friends { get { return m_Friends; } }
	/// <summary>
	/// True from Send until a success or error callback clears the request.
	/// </summary>
	public bool isBusy { get { return m_Request != null; } }

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.ACCEPT, OnAccept);
		touchEvent.SetProcess(0, TouchEvent.REFUSE, OnRefuse);
		touchEvent.SetProcess(0, TouchEvent.UNFRIEND, OnUnfriend);
		touchEvent.SetProcess(0, TouchEvent.CLOSE, OnClose);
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
		m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, RESOURCE_PATH));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get(GetId()), GetId());
		if (m_BtnContainer == null) return;
		m_BtnContainer.BindButtonToEvent("Btn_Accept", TouchEvent.ACCEPT);
		m_BtnContainer.BindButtonToEvent("Btn_Refuse", TouchEvent.REFUSE);
		m_BtnContainer.BindButtonToEvent("Btn_Unfriend", TouchEvent.UNFRIEND);
		m_BtnContainer.BindButtonToEvent("Close", TouchEvent.CLOSE);
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
		RequestList();
	}

	private void RequestList()
	{
		appNetElm_FriendList elm = new appNetElm_FriendList();
		elm.OnSuccess = (appNetworkElement e) =>
		{
			m_Request = null;
			// The list is rebuilt from scratch on each reply, so a reply with no parsed response
			// or no array leaves it empty.
			m_Friends.Clear();
			appNetElm_FriendList.Response resp = e.GetResponse<appNetElm_FriendList.Response>();
			if (resp != null)
			{
				appNetworkElement.DataFriend[] list = (m_Mode == ViewMode.LIST) ? resp.friend_list : resp.received_friend_request_list;
				if (list != null) m_Friends.AddRange(list);
			}
			appDebugMenu.Log("friend " + m_Mode + " > " + m_Friends.Count);
		};
		elm.OnError = (appNetworkElement e) => { m_Request = null; };
		Send(elm);
	}

	private void Send(appNetworkElement elm)
	{
		m_Request = elm;
		appNetwork.instance.RequestAdd((sysNetworkElement)elm);
	}

	private long GetTarget(sysEventController.Message msg)
	{
		long id = msg.GetValueInt("friend_id");
		// A missing or zero friend_id falls back to the first listed friend; with an empty list
		// the result stays 0 and callers send nothing.
		if (id == 0 && m_Friends.Count > 0) id = m_Friends[0].user_id;
		return id;
	}

	private void SendThenReload(appNetworkElement elm)
	{
		// Added with += so a success handler the caller set earlier still runs before the reload;
		// the error handler is replaced outright.
		elm.OnSuccess += (appNetworkElement e) => { m_Request = null; RequestList(); };
		elm.OnError = (appNetworkElement e) => { m_Request = null; };
		Send(elm);
		appSoundManager.instance.PlaySE("btnNext");
	}

	private bool OnAccept(sysEventController.Message msg)
	{
		if (m_Request != null || m_Mode != ViewMode.REQUEST) return false;
		long id = GetTarget(msg);
		if (id == 0) return false;
		appNetElm_FriendAccept.Request req = new appNetElm_FriendAccept.Request();
		req.friend_id = id;
		appNetElm_FriendAccept elm = new appNetElm_FriendAccept(req);
		// This must be assigned before SendThenReload, because a plain assignment made afterwards
		// would replace the reload handler.
		elm.OnSuccess = (appNetworkElement e) => { appPlayerPrefs.playerData.is_beginner = false; };	// a friend ends the beginner flag
		SendThenReload(elm);
		return false;
	}

	private bool OnRefuse(sysEventController.Message msg)
	{
		if (m_Request != null || m_Mode != ViewMode.REQUEST) return false;
		long id = GetTarget(msg);
		if (id == 0) return false;
		appNetElm_FriendRefuse.Request req = new appNetElm_FriendRefuse.Request();
		// Refuse takes an array of ids, but only the one target is sent.
		req.friend_ids = new long[] { id };
		SendThenReload(new appNetElm_FriendRefuse(req));
		return false;
	}

	private bool OnUnfriend(sysEventController.Message msg)
	{
		if (m_Request != null || m_Mode != ViewMode.LIST) return false;
		long id = GetTarget(msg);
		if (id == 0) return false;
		appNetElm_FriendUnfriend.Request req = new appNetElm_FriendUnfriend.Request();
		req.friend_id = id;
		SendThenReload(new appNetElm_FriendUnfriend(req));
		return false;
	}

	private bool OnClose(sysEventController.Message msg)
	{
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack");
		appHomeCharaManager.instance.SetDisp(true);
		return false;
	}
}
