/*
 * Shows the backup panel and, on the backup button, sends a user backup request when a sign-in is
 * reported. Without a sign-in it logs, opens an error window and sends nothing. m_Request blocks a
 * second request while one is running. isDone turns true only after a successful reply, while
 * errors just clear the guard. Close pops the view and shows the home characters again.
 */
using UnityEngine;

/// <summary>
/// データのバックアップ (/user/backup; 送るアカウントはサインイン先から得る)
/// Without a signed-in account (appGooglePlayGamesUtility never signs in here) nothing is sent.
/// </summary>
public class appHomeOtherBackupView : sysViewBase
{
	public enum TouchEvent
	{
		BACKUP,		// バックアップする
		CLOSE,		// 閉じる
		MAX
	}

	private static readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_OtherBackup.prefab";
	private appUIButtonContainer m_BtnContainer = null;
	private appNetElm_UserBackup m_Request = null;
	private bool m_Done = false;	// バックアップ済み

	public appHomeOtherBackupView(string id) : base(id)
	{
	}

	public bool isDone { get { return m_Done; } }

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.BACKUP, OnBackup);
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
		m_BtnContainer.BindButtonToEvent("Btn_Backup", TouchEvent.BACKUP);
		m_BtnContainer.BindButtonToEvent("Close", TouchEvent.CLOSE);
	}

	private bool OnBackup(sysEventController.Message msg)
	{
		// A press while a backup call is pending does nothing, not even a sound.
		if (m_Request != null) return false;
		if (!appGooglePlayGamesUtility.Instance.IsSignin)
		{
			appDebugMenu.Log("backup > no signed-in account");
			appSystemWindow.CreateErrorOk("backup_signin", string.Empty, null);
			return false;
		}
		appNetElm_UserBackup.Request req = new appNetElm_UserBackup.Request();
		req.account_hash = string.Empty;
		m_Request = new appNetElm_UserBackup(req);
		// Once set, m_Done stays true for the rest of this view's life; a later error does not
		// reset it.
		m_Request.OnSuccess = (appNetworkElement elm) => { m_Done = true; m_Request = null; };
		m_Request.OnError = (appNetworkElement elm) => { m_Request = null; };
		appNetwork.instance.RequestAdd((sysNetworkElement)m_Request);
		appSoundManager.instance.PlaySE("btnNext");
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
