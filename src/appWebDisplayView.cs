// Stand-in for the in-app web view (appWebDisplayView): no page is shown; the URL is logged and Close returns.
using UnityEngine;

/// <summary>
/// Webページ表示 (ページは開かずURLをログに出すだけ; 閉じるで戻る)
/// </summary>
public class appWebDisplayView : sysViewBase
{
	public enum TouchEvent
	{
		CLOSE,
		MAX
	}

	private string m_Url = string.Empty;	// 表示するURL

	public appWebDisplayView(string id) : base(id)
	{
	}

	public string url { get { return m_Url; } }

	/// <summary>
	/// 表示するURLの設定
	/// </summary>
	public void ChangeLoadUrl(string url)
	{
		m_Url = url ?? string.Empty;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.CLOSE, OnClose);
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
		appDebugMenu.Log("web display > " + m_Url);
		Debug.Log("web display > " + m_Url);
	}

	private bool OnClose(sysEventController.Message msg)
	{
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack");
		return false;
	}
}
