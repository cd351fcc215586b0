/*
 * Pages the player's mail in from the server and sends receive or delete status changes for it.
 * Entering the main state clears the list and the offset and reads the first page; each later read
 * asks from m_Offset and appends. A status change answers with a fresh mail list and player data,
 * which replace the local list, the saved mail data and the player. m_Busy is set while either
 * kind of call runs, and every button except close does nothing while it is set.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// メールボックス (/mail/list で一覧を取り, 受け取りと削除を /mail/set_statuses で送る)
/// Events RECEIVE and DELETE act on the mail whose id is the message value "mail_id", or on all
/// mails when it is 0; NEXT reads the next page.
/// </summary>
public class appHomeMailView : sysViewBase
{
	public enum TouchEvent
	{
		RECEIVE,	// 受け取る
		DELETE,		// 削除
		NEXT,		// 次のページ
		CLOSE,		// 閉じる
		MAX
	}

	private List<appNetworkElement.DataMail> m_Mails = new List<appNetworkElement.DataMail>();	// 一覧
	/// <summary>
	/// Number of mails read so far; it is sent as the next page's offset and reset to the list size
	/// after a status change.
	/// </summary>
	private int m_Offset = 0;			// 読み込み位置
	private bool m_Busy = false;		// 通信中

	private static readonly string RESOURCE_PATH = "Prefabs/UI/Home/Panel_Mail.prefab";
	private appUIButtonContainer m_BtnContainer = null;

	public appHomeMailView(string id) : base(id)
	{
	}

	/// <summary>
	/// 読み込んだメール
	/// </summary>
	public List<appNetworkElement.DataMail> mails { get { return m_Mails; } }

	/// <summary>
	/// 通信中
	/// </summary>
	public bool isBusy { get { return m_Busy; } }

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.RECEIVE, OnReceive);
		touchEvent.SetProcess(0, TouchEvent.DELETE, OnDelete);
		touchEvent.SetProcess(0, TouchEvent.NEXT, OnNext);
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
		m_BtnContainer.BindButtonToEvent("Btn_Receive", TouchEvent.RECEIVE);
		m_BtnContainer.BindButtonToEvent("Btn_Delete", TouchEvent.DELETE);
		m_BtnContainer.BindButtonToEvent("Btn_Next", TouchEvent.NEXT);
		m_BtnContainer.BindButtonToEvent("Close", TouchEvent.CLOSE);
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
		m_Mails.Clear();
		m_Offset = 0;
		RequestList();
	}

	private void RequestList()
	{
		appNetElm_MailList.Request req = new appNetElm_MailList.Request();
		req.offset = m_Offset;
		appNetElm_MailList elm = new appNetElm_MailList(req);
		m_Busy = true;
		elm.OnSuccess = (appNetworkElement e) =>
		{
			m_Busy = false;
			appNetElm_MailList.Response resp = elm.GetResponse<appNetElm_MailList.Response>();
			if (resp != null && resp.user_mails != null)
			{
				m_Mails.AddRange(resp.user_mails);
				// Example: a reply of 20 mails at offset 0 moves the offset to 20 and the next
				// read asks from there; an empty page leaves it unchanged.
				m_Offset += resp.user_mails.Length;
			}
			appDebugMenu.Log("mail > " + m_Mails.Count + " mails");
		};
		elm.OnError = (appNetworkElement e) => { m_Busy = false; };
		appNetwork.instance.RequestAdd((sysNetworkElement)elm);
	}

	private void RequestStatus(long mailId, appNetworkElement.DataMail.Status status)
	{
		List<long> ids = new List<long>();
		for (int i = 0; i < m_Mails.Count; i++)
		{
			// An id of 0 selects every loaded mail; otherwise only loaded mails with that id are
			// sent, so an id that is not in the list sends nothing.
			if (mailId == 0 || m_Mails[i].id == mailId) ids.Add(m_Mails[i].id);
		}
		// No match means no request is made and m_Busy stays false.
		if (ids.Count == 0) return;

		appNetElm_MailSet_Statuses.Request req = new appNetElm_MailSet_Statuses.Request();
		req.user_mail_ids = ids.ToArray();
		req.status = status;
		appNetElm_MailSet_Statuses elm = new appNetElm_MailSet_Statuses(req);
		m_Busy = true;
		elm.OnSuccess = (appNetworkElement e) =>
		{
			m_Busy = false;
			appNetElm_MailSet_Statuses.Response resp = elm.GetResponse<appNetElm_MailSet_Statuses.Response>();
			if (resp != null && resp.user_mails != null)
			{
				// The reply's list replaces what was loaded, so paging continues after the mails
				// it returns.
				m_Mails.Clear();
				m_Mails.AddRange(resp.user_mails);
				m_Offset = m_Mails.Count;
				appPlayerPrefs.mailDatas = resp.user_mails;
			}
			// The received items: orbs and coins shown from the user the answer returns.
			if (resp != null)
			{
				// Replaced whenever a response was parsed, even if it carried no mail list.
				appPlayerPrefs.playerData = resp.user;
				appPlayerPrefs.SavePlayer();
			}
			appDebugMenu.Log("mail > " + status + " > orbs " + appPlayerPrefs.playerData.totalMoney + ", coins " + appPlayerPrefs.playerData.coin);
		};
		elm.OnError = (appNetworkElement e) => { m_Busy = false; };
		appNetwork.instance.RequestAdd((sysNetworkElement)elm);
	}

	private bool OnReceive(sysEventController.Message msg)
	{
		if (m_Busy) return false;
		RequestStatus(msg.GetValueInt("mail_id"), appNetworkElement.DataMail.Status.RECEIVED);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnDelete(sysEventController.Message msg)
	{
		if (m_Busy) return false;
		RequestStatus(msg.GetValueInt("mail_id"), appNetworkElement.DataMail.Status.DELETED);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnNext(sysEventController.Message msg)
	{
		if (m_Busy) return false;
		// Reads the page at the current offset and, unlike the other buttons, plays no sound.
		RequestList();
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
