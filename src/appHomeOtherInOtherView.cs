/*
 * Shows a small menu panel whose two buttons lead to the war record view and the support view, and
 * whose close button returns. Initialize maps each TouchEvent to its handler, and StateLoad_End
 * binds the prefab's buttons to those events; if the button container cannot be set up, no button
 * is bound.
 */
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

	private static readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_OtherInOther.prefab";
	private appUIButtonContainer m_BtnContainer = null;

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
		m_BtnContainer.BindButtonToEvent("Btn_WartimeCareer", TouchEvent.WARTIME_CAREER);
		m_BtnContainer.BindButtonToEvent("Btn_Support", TouchEvent.SUPPORT);
		m_BtnContainer.BindButtonToEvent("Close", TouchEvent.CLOSE);
	}

	private bool OnWartimeCareer(sysEventController.Message msg)
	{
		// Each press builds a fresh view, passing it the same id string it is pushed under.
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
		// Pops back and turns the home characters on again.
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack");
		appHomeCharaManager.instance.SetDisp(true);
		return false;
	}
}
