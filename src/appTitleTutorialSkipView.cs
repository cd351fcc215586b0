/*
 * Asks through a yes/no system window, turns the answers into SKIP and PLAY touch events, and on
 * SKIP chains two network requests before popping the view.
 */
using UnityEngine;

/// <summary>
/// チュートリアルを飛ばすかの確認 (/user/set_first_char)
/// SKIP sends the first character (message value "user_char_id", else the leader), takes the quest statuses again
/// (the tutorial now cleared) and closes;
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

	/// <summary>
	/// Set while the skip request is pending and after it succeeds, so further SKIP presses do
	/// nothing; cleared only on error, so a failed request can be retried.
	/// </summary>
	private appNetElm_UserSetFirstChar m_Request = null;

	public appTitleTutorialSkipView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// MAX gives the number of event slots.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.SKIP, OnSkip);
		touchEvent.SetProcess(0, TouchEvent.PLAY, OnPlay);
	}

	// 確認ウィンドウ (はい: SKIP, いいえ: PLAY)
	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);
		// If the window cannot be created, no events are registered.
		if (window == null) return;
		appSystemWindow.SetTitleText(string.Empty);
		appSystemWindow.SetMessageText("チュートリアルをスキップしますか？");
		window.valueList.SetField("yes", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "yes"));
		window.valueList.SetField("no", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "no"));
		window.SetChildActive("Close", false);
		// The event is sent before Disactivate; the window is destroyed later, when EVENT_CLOSED
		// fires.
		window.AddEvent(NGUIWindowBase.EVENT_YES, (NGUIWindowBase.EventDesc desc) => { touchEvent.Send(TouchEvent.SKIP); appSystemWindow.instance.Disactivate(); });
		window.AddEvent(NGUIWindowBase.EVENT_NO, (NGUIWindowBase.EventDesc desc) => { touchEvent.Send(TouchEvent.PLAY); appSystemWindow.instance.Disactivate(); });
		window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => { appSystemWindow.Destroy(); });
	}

	private bool OnSkip(sysEventController.Message msg)
	{
		if (m_Request != null) return false;

		appNetElm_UserSetFirstChar.Request req = new appNetElm_UserSetFirstChar.Request();
		long id = msg.GetValueInt("user_char_id");
		// A missing or non-positive value falls back to the leader character.
		if (id <= 0) id = appPlayerPrefs.playerData.leader_user_char_id;
		req.user_char_id = id;
		m_Request = new appNetElm_UserSetFirstChar(req);
		m_Request.OnSuccess = (appNetworkElement elm) =>
		{
			// スキップでクリア済みになったチュートリアルを取り直す
			appNetElm_UserQuestStatuses statuses = new appNetElm_UserQuestStatuses();
			statuses.OnSuccess = (appNetworkElement res) =>
			{
				appNetElm_UserQuestStatuses.Response response = res.GetResponse<appNetElm_UserQuestStatuses.Response>();
				if (response != null) appEventParam.CreateStageClearGraph(response.user_quest_groups);
				// The view is popped only after the status request succeeds.
				viewController.Pop();
			};
			appNetwork.instance.RequestAdd((sysNetworkElement)statuses);
		};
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
