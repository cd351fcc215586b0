/*
 * Asks through a yes/no system window whether to resume a stored quest. YES resumes it, and NO or
 * the back button discards it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// タイトルの確認ウィンドウ (中断したクエストの再開)
/// A YES/NO system window asks. YES resumes: valueList "resume" = true and "quest" = the stored
/// quest id, then the game scene. NO drops the stored quest and closes.
/// </summary>
public class appTitleWindowView : sysViewBase
{
	public enum WINDOW_TYPE
	{
		RESUME = 0,		// クエスト再開
	}

	public enum TouchEvent
	{
		YES,	// 再開する
		NO,		// 再開しない
		MAX
	}

	/// <summary>
	/// Stored only to be returned by windowType; it does not change the window.
	/// </summary>
	private WINDOW_TYPE m_Type;

	public appTitleWindowView(string id, WINDOW_TYPE type) : base(id)
	{
		m_Type = type;
	}

	public WINDOW_TYPE windowType { get { return m_Type; } }

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.YES, OnYes);
		touchEvent.SetProcess(0, TouchEvent.NO, OnNo);
	}

	// 確認ウィンドウ (はい: YES 再開する, いいえ: NO 再開しない)
	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);
		// If the window cannot be created, no events are registered.
		if (window == null) return;
		appSystemWindow.SetTitleText(string.Empty);
		appSystemWindow.SetMessageText("中断したクエストを再開しますか？");
		window.valueList.SetField("yes", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "yes"));
		window.valueList.SetField("no", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "no"));
		window.SetChildActive("Close", false);
		window.AddEvent(NGUIWindowBase.EVENT_YES, (NGUIWindowBase.EventDesc desc) => { touchEvent.Send(TouchEvent.YES); appSystemWindow.instance.Disactivate(); });
		window.AddEvent(NGUIWindowBase.EVENT_NO, (NGUIWindowBase.EventDesc desc) => { touchEvent.Send(TouchEvent.NO); appSystemWindow.instance.Disactivate(); });
		window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => { appSystemWindow.Destroy(); });
	}

	private bool OnYes(sysEventController.Message msg)
	{
		IDictionary quest = appPlayerPrefs.GetQuest();
		// With no stored quest, the view just closes and no scene is pushed.
		if (quest == null)
		{
			viewController.Pop();
			return false;
		}
		appCommon.instance.valueList.SetField("resume", true);
		// The quest id is stored as a string.
		appCommon.instance.valueList.SetField("quest", MiniJSONUtil.GetSafeLong(quest, "quest_id").ToString());
		appSoundManager.instance.PlaySE("btnNext");
		// The view is not popped here; the game scene is pushed instead.
		sysSceneManager.instance.current.PushScene("game");
		return false;
	}

	private bool OnNo(sysEventController.Message msg)
	{
		// ClearQuest runs before SaveSuspend, so the save is made without the quest.
		appPlayerPrefs.ClearQuest();
		appPlayerPrefs.SaveSuspend();
		appSoundManager.instance.PlaySE("btnBack");
		viewController.Pop();
		return false;
	}

	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		// Back is handled the same as NO, so the stored quest is discarded.
		return OnNo(msg);
	}
}
