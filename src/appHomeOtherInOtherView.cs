using UnityEngine;

/// <summary>
/// その他 の中の その他 (戦歴, サポート)
/// </summary>
public class appHomeOtherInOtherView : sysViewBase
{
	public enum TouchEvent
	{
		WARTIME_CAREER,	// 戦歴
		SUPPORT,		// サポート
		CLOSE,			// 閉じる
		MAX
	}

	public appHomeOtherInOtherView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.WARTIME_CAREER, OnWartimeCareer);
		touchEvent.SetProcess(0, TouchEvent.SUPPORT, OnSupport);
		touchEvent.SetProcess(0, TouchEvent.CLOSE, OnClose);
	}

	private bool OnWartimeCareer(sysEventController.Message msg)
	{
		viewController.ClosePush("wartimeCareer", new appHomeWartimeCareerView("wartimeCareer"));
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnSupport(sysEventController.Message msg)
	{
		viewController.ClosePush("otherSuport", new appHomeOtherSuportView("otherSuport"));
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
