/*
 * Shows the friend-invite panel and, when either send button is pressed, asks the server for
 * invitation text and a URL using the matching sender type. StateLoad_End binds the prefab's
 * buttons to the TouchEvent values, and those events run the handlers registered in Initialize. At
 * most one request is kept in m_Request; both success and error clear it, so a later press can ask
 * again. Closing pops the view and shows the home characters again.
 */
using UnityEngine;

/// <summary>
/// 友達招待 (/invitation/generate で招待文とURLを作る)
/// </summary>
public class appHomeFriendInviteView : sysViewBase
{
	public enum TouchEvent
	{
		LINE,		// LINEで送る
		MAIL,		// メールで送る
		CLOSE,		// 閉じる
		MAX
	}

	private appNetElm_InvitationGenerate m_Request = null;
	private string m_Url = string.Empty;		// 招待URL
	private string m_Message = string.Empty;	// 招待文

	private static readonly string RESOURCE_PATH = "Prefabs/UI/Friend/Panel_FriendInvite.prefab";
	private appUIButtonContainer m_BtnContainer = null;

	public appHomeFriendInviteView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.LINE, OnLine);
		touchEvent.SetProcess(0, TouchEvent.MAIL, OnMail);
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
		m_BtnContainer.BindButtonToEvent("Btn_Line", TouchEvent.LINE);
		m_BtnContainer.BindButtonToEvent("Btn_Mail", TouchEvent.MAIL);
		m_BtnContainer.BindButtonToEvent("Close", TouchEvent.CLOSE);
	}

	private void Generate(appNetElm_InvitationGenerate.Request.SenderType type)
	{
		// A press while a request is still running sends nothing, but the calling handler still
		// plays its button sound.
		if (m_Request != null) return;
		appNetElm_InvitationGenerate.Request req = new appNetElm_InvitationGenerate.Request();
		req.send_type = type;
		m_Request = new appNetElm_InvitationGenerate(req);
		m_Request.OnSuccess = (appNetworkElement elm) =>
		{
			appNetElm_InvitationGenerate.Response resp = elm.GetResponse<appNetElm_InvitationGenerate.Response>();
			if (resp != null)
			{
				// Missing fields become empty strings; when no response is parsed, the text from
				// an earlier answer is kept.
				m_Url = resp.invitation_url ?? string.Empty;
				m_Message = resp.invitation_message ?? string.Empty;
			}
			// Nothing is sent from here: the text is only logged.
			appDebugMenu.Log("invitation > " + m_Message + " " + m_Url);
			m_Request = null;
		};
		// Clearing the request on error lets the next press try again; the stored text is left
		// untouched.
		m_Request.OnError = (appNetworkElement elm) => { m_Request = null; };
		appNetwork.instance.RequestAdd((sysNetworkElement)m_Request);
	}

	private bool OnLine(sysEventController.Message msg)
	{
		Generate(appNetElm_InvitationGenerate.Request.SenderType.LINE);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnMail(sysEventController.Message msg)
	{
		Generate(appNetElm_InvitationGenerate.Request.SenderType.eMail);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnClose(sysEventController.Message msg)
	{
		// Pops this view, then turns the home characters back on.
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack");
		appHomeCharaManager.instance.SetDisp(true);
		return false;
	}
}
