/*
 * Shows a career panel loaded from a prefab with two buttons. Return goes back through the base
 * view's handler, and Title closes this view and pushes the player-title view in its place.
 * Loading builds the button container and the open/close controller, then hides the root. Opening
 * shows the root and waits for the open animation before requesting main. Closing waits for the
 * close animation before going idle and hiding the root.
 */
using UnityEngine;

public class appHomeWartimeCareerView : sysViewBase
{
	/// <summary>
	/// MAX must stay last, because it sizes the touch-event table in Initialize.
	/// </summary>
	private enum TouchEvent
	{
		RETURN,
		TITLE,
		MAX
	}

	private static readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_WartimeCareer.prefab";

	private appUIButtonContainer m_BtnContainer;

	private appUiOpenCloseController m_OpenClose;

	public appHomeWartimeCareerView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		base.touchEvent.Initialize((int)TouchEvent.MAX);
		base.touchEvent.SetProcess(0, appHomeWartimeCareerView.TouchEvent.RETURN, new sysEventController.EventProcess(this.OnTouchReturn));
		base.touchEvent.SetProcess(0, appHomeWartimeCareerView.TouchEvent.TITLE, new sysEventController.EventProcess(this.OnChange));
	}

	private void Setup()
	{
		this.ObjectsSetup();
		this.BindEvent();
	}

	private void ObjectsSetup()
	{
	}

	private void BindEvent()
	{
		this.m_BtnContainer.BindButtonToEvent("Btn_Return", appHomeWartimeCareerView.TouchEvent.RETURN, "btnBack", 1f);
		// No sound is bound here because OnChange plays btnNext itself.
		this.m_BtnContainer.BindButtonToEvent("Btn_Title", appHomeWartimeCareerView.TouchEvent.TITLE, null, 0f);
	}

	public override void Release()
	{
		if (this.m_BtnContainer != null)
		{
			this.m_BtnContainer.Release();
			this.m_BtnContainer = null;
		}
		base.Release();
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		base.m_Requests.Add(base.GetId(), appAsset.loader.LoadBuiltin(true, appHomeWartimeCareerView.RESOURCE_PATH, null), false);
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysAssetLoader.RequestInfo requestInfo = base.m_Requests.Get(base.GetId());
		// The later states dereference the container and the controller, so they rely on this
		// request having been found.
		if (requestInfo != null)
		{
			this.m_BtnContainer = appUIUtil.SetupButtonContainer(requestInfo, base.GetId());
			this.m_OpenClose = new appUiOpenCloseController();
			this.m_OpenClose.Initialize(this.m_BtnContainer.RootObject);
			this.Setup();
			this.m_BtnContainer.RootObject.SetActive(false);
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		this.m_BtnContainer.RootObject.SetActive(true);
		this.m_OpenClose.Open();
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		if (this.m_OpenClose.IsOpened)
		{
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		this.m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		this.m_OpenClose.Close();
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		if (this.m_OpenClose.IsClosed)
		{
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		this.m_CloseEnd = true;
		this.m_BtnContainer.RootObject.SetActive(false);
	}

	private bool OnChange(sysEventController.Message msg)
	{
		// playerTitle serves both as the push key and as the new view's id.
		base.viewController.ClosePush("playerTitle", new appHomePlayerTitleView("playerTitle"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}
}
