using UnityEngine;

/// <summary>
/// チュートリアルを飛ばすかの確認 (/user/set_first_char)
/// SKIP sends the first character (message value "user_char_id", else the leader) and closes;
/// PLAY closes and the tutorial goes on.
/// </summary>
public class appTitleTutorialSkipView : sysViewBase
{
	public enum TouchEvent
	{
		SKIP,	// 飛ばす
		PLAY,	// チュートリアルを遊ぶ
		MAX
	}

	private appNetElm_UserSetFirstChar m_Request = null;

	public appTitleTutorialSkipView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.SKIP, OnSkip);
		touchEvent.SetProcess(0, TouchEvent.PLAY, OnPlay);
	}

	private bool OnSkip(sysEventController.Message msg)
	{
		if (m_Request != null) return false;

		appNetElm_UserSetFirstChar.Request req = new appNetElm_UserSetFirstChar.Request();
		long id = msg.GetValueInt("user_char_id");
		if (id <= 0) id = appPlayerPrefs.playerData.leader_user_char_id;
		req.user_char_id = id;
		m_Request = new appNetElm_UserSetFirstChar(req);
		m_Request.OnSuccess = (appNetworkElement elm) => { viewController.Pop(); };
		m_Request.OnError = (appNetworkElement elm) => { m_Request = null; };
		appNetwork.instance.RequestAdd((sysNetworkElement)m_Request);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnPlay(sysEventController.Message msg)
	{
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}
}
