/*
 * Runs the title screen's account handoff panel: the player types a numeric ID, and the view then
 * chains sign-in, restore, a yes/no confirmation and apply steps through its state machine. Each
 * added state starts an appGooglePlayGamesUtility call in its Begin method and polls IsBusy,
 * IsSignin or IsError in Main before requesting the next state. m_InputID carries the parsed ID
 * from OnDecision into the confirmation text and RestoreApply. Result dialogs end the flow, and
 * m_NextWindow delays the cancel dialog until the confirmation window has closed.
 */
using System;
using UnityEngine;

public class appTitleHandoffView : sysViewBase {
	/// <summary>
	/// MAX is not a button; it only sizes the touch event table in Initialize.
	/// </summary>
	private enum TouchEvent
	{
		CLOSE = 0,
		DECISION,

		MAX,
	}
	/// <summary>
	/// Names the dialog to open after the confirmation window closes; NULL means none, and
	/// SetNextOpenSystemWindow never stores NUM.
	/// </summary>
	private enum SystemWindowType
	{
		NULL = -1,
		BACKUP_CHECK = 0,
		SUCCESS,
		CANCEL,
		ERROR,

		NUM,
	}
	private readonly string PREFAB_NAME = "Prefabs/UI/Title/Panel_Handoff.prefab";
	private appUIButtonContainer	m_BtnContainer;
	private appUiOpenCloseController m_OpenClose;
	private UIButton m_NextButton;
	private UIInput m_UiInput;
	
	/// <summary>
	/// Stays -1 until OnDecision parses a non-negative ID.
	/// </summary>
	int m_InputID = -1;
	private SystemWindowType m_NextWindow = SystemWindowType.NULL;


	public appTitleHandoffView( string id ) : base( id ) {
	}

	public override void Initialize( sysViewController controller )
	{
		base.Initialize(controller);

		// Adds four states beside the base ones; the string names must match the RequestState
		// calls below.
		m_State.AddState("signin" , new sysStateMachine.StateMethod( this.StateSignin_Begin ), new sysStateMachine.StateMethod( this.StateSignin_Main ), new sysStateMachine.StateMethod( this.StateSignin_End ) );
		m_State.AddState("restore" , new sysStateMachine.StateMethod( this.StateRestore_Begin ), new sysStateMachine.StateMethod( this.StateRestore_Main ), new sysStateMachine.StateMethod( this.StateRestore_End ) );
		m_State.AddState("applywait" , new sysStateMachine.StateMethod( this.StateApplyWait_Begin ), new sysStateMachine.StateMethod( this.StateApplyWait_Main ), new sysStateMachine.StateMethod( this.StateApplyWait_End ) );
		m_State.AddState("apply" , new sysStateMachine.StateMethod( this.StateApply_Begin ), new sysStateMachine.StateMethod( this.StateApply_Main ), new sysStateMachine.StateMethod( this.StateApply_End ) );

		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.CLOSE, OnClose);
		touchEvent.SetProcess(0, TouchEvent.DECISION, OnDecision);
	}

	public override void Release() {
		if(null != m_BtnContainer) m_BtnContainer.Release();

		base.Release();
	}

	public override void Update()
	{
		base.Update();

		if(m_UiInput != null)
		{
			// Any non-empty text enables the button, including text that OnDecision later rejects,
			// so an enabled button does not mean the ID is valid.
			bool active = false;
			string str = m_UiInput.value;
			if(string.IsNullOrEmpty(str) == false)
			{
				active = true;
			}

			// 入力が有効な時だけボタンを押せるように
			if(m_NextButton != null && m_NextButton.isEnabled != active)
				m_NextButton.isEnabled = active;
		}
	}

	protected override void StateLoad_Begin( sysStateMachine state) {
		m_Requests.Add(this.GetId(),
					   appAsset.loader.LoadBuiltin(PREFAB_NAME)
					   );
	}

	protected override void StateLoad_End( sysStateMachine state) {
		sysAssetLoader.RequestInfo req = m_Requests.Get(this.GetId());
		if(req != null) {
			// The button container owns the root object that every later lookup and the open/close
			// animation use.
			m_BtnContainer = appUIUtil.SetupButtonContainer(req, this.GetId());

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );
            m_UiInput = m_BtnContainer.RootObject.GetComponentInChildren<UIInput>();
			// Because the number pad is only a keyboard hint, OnDecision still parses the text and
			// rejects it if parsing fails.
			m_UiInput.keyboardType = UIInput.KeyboardType.NumberPad;

			m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.CLOSE);
			m_BtnContainer.BindButtonToEvent("btn_Decide", TouchEvent.DECISION);
			// Finds the same decide button that is bound to DECISION, so Update can switch it on
			// and off.
			m_NextButton = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, "btn_Decide");

			// Hidden until StateOpen_Begin activates it and starts the open animation.
			m_BtnContainer.RootObject.SetActive(false);
			
		}
	}

	
	protected override void StateOpen_Begin( sysStateMachine state)
	{
		m_BtnContainer.RootObject.SetActive(true);
		m_OpenClose.Open();
	}

	protected override void StateOpen_Main( sysStateMachine state)
	{
		// Stays in the open state every frame until the animation reports it has finished.
		if(m_OpenClose.IsOpened) {
			state.RequestState( "main");
		}
	}

	protected override void StateOpen_End( sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	protected override void StateClose_Begin( sysStateMachine state)
	{
		m_OpenClose.Close();
	}

	protected override void StateClose_Main( sysStateMachine state)
	{
		if(m_OpenClose.IsClosed) {
			state.RequestState( "idle");
		}
	}

	protected override void StateClose_End( sysStateMachine state)
	{
		m_CloseEnd = true;
	}

	protected void StateSignin_Begin( sysStateMachine state)
	{
		appGooglePlayGamesUtility.Instance.Signin();
	}

	protected void StateSignin_Main( sysStateMachine state)
	{
		// Polling starts only after 0.1 of state time, so IsBusy is read only after the call made
		// in Begin has had time to start.
		if(m_State.time <= 0.1f)
			return;

		if(!appGooglePlayGamesUtility.Instance.IsBusy)
		{
			// If sign-in fails, the view returns to main and pops itself without showing an error
			// dialog.
			if(appGooglePlayGamesUtility.Instance.IsSignin)
			{
				m_State.RequestState("restore");
			}
			else
			{
				m_State.RequestState("main");
				OnEnd();
			}
		}
	}

	protected void StateSignin_End( sysStateMachine state)
	{
	}

	protected void StateRestore_Begin( sysStateMachine state)
	{
		appGooglePlayGamesUtility.Instance.Restore();
	}

	protected void StateRestore_Main( sysStateMachine state)
	{
		if(m_State.time <= 0.1f)
			return;

		if(!appGooglePlayGamesUtility.Instance.IsBusy)
		{
			// An error shows the error dialog and returns to main; without an error, the flow
			// waits for confirmation in applywait.
			if(appGooglePlayGamesUtility.Instance.IsError)
			{
				OnHandoffError();
				m_State.RequestState("main");
			}
			else
				m_State.RequestState("applywait");
		}
	}

	protected void StateRestore_End( sysStateMachine state)
	{
	}

	protected void StateApplyWait_Begin( sysStateMachine state)
	{
		// The confirmation dialog stays up while the state machine sits in applywait; only its yes
		// and no handlers leave that state.
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);
		if(window != null)
		{
			string yesStr = string.Empty;
			string noStr = string.Empty;
			// If localized messages are unavailable, both button labels stay empty.
			if(appLocalMessageParam.isValid)
			{
				yesStr = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "yes");
				noStr = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "no");
			}

			appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "Handoff");
			if(msgSet != null)
			{
				appSystemWindow.SetTitleText(msgSet.GetString("confirmTitle"));
				string msgStr = msgSet.GetString("confirmMsg");
				if(string.IsNullOrEmpty(msgStr))
				{
					msgStr = string.Empty;
				}
				else
				{
					// Fills the placeholders; with ID 123, the "<id>" placeholder becomes "123",
					// and the old account's name and rank fill the other two.
					msgStr = msgStr.Replace("<id>", m_InputID.ToString());
					msgStr = msgStr.Replace("<name>", appGooglePlayGamesUtility.Instance.OldUserName);
					msgStr = msgStr.Replace("<rank>", appGooglePlayGamesUtility.Instance.OldUserRank.ToString());
				}
				appSystemWindow.SetMessageText(msgStr);
			}
			else
			{
				appSystemWindow.SetTitleText(string.Empty);
				appSystemWindow.SetMessageText(string.Empty);
			}

			window.valueList.SetField("yes", yesStr);
			window.valueList.SetField("no", noStr);

			// The closed handler runs after the window is destroyed, so a cancel dialog queued by
			// the no handler opens only once this one is gone.
			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.Destroy();
					OnClosePostprocessHandoff();
				});

			window.SetChildActive("Close", false);

			// Yes leaves m_NextWindow at NULL, so the closed handler opens nothing more and apply
			// continues.
			window.AddEvent(NGUIWindowBase.EVENT_YES, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.instance.Disactivate();
					m_State.RequestState("apply");
				});

			// Queues the cancel dialog instead of opening it here, because this window is still
			// active.
			window.AddEvent(NGUIWindowBase.EVENT_NO, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.instance.Disactivate();
					m_State.RequestState("main");
					SetNextOpenSystemWindow(SystemWindowType.CANCEL);
				});
		}
	}

	protected void StateApplyWait_Main( sysStateMachine state)
	{
	}

	protected void StateApplyWait_End( sysStateMachine state)
	{
	}

	protected void StateApply_Begin( sysStateMachine state)
	{
		// Uses the ID that OnDecision validated, which is also the ID shown in the confirmation
		// message.
		appGooglePlayGamesUtility.Instance.RestoreApply(m_InputID);
	}

	protected void StateApply_Main( sysStateMachine state)
	{
		if(m_State.time <= 0.1f)
			return;

		if(!appGooglePlayGamesUtility.Instance.IsBusy)
		{
			// Either result dialog opens, and the view returns to main regardless; what happens
			// next depends on the player's choice in that dialog.
			if(appGooglePlayGamesUtility.Instance.IsError)
				OnHandoffError();
			else
				OnHandoffSuccess();
			m_State.RequestState("main");
		}
	}

	protected void StateApply_End( sysStateMachine state)
	{
	}

	bool OnClose(sysEventController.Message msg)
	{
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack", 1.0f);
		return false;
	}

	bool OnDecision(sysEventController.Message msg)
	{
		appSoundManager.instance.PlaySE("btnNext", 1.0f);

		// Reset first, so any early return leaves no ID from an earlier attempt.
		m_InputID = -1;
		if(m_UiInput != null)
		{
			string str = m_UiInput.value;
			if(string.IsNullOrEmpty(str))
			{
				OnHandoffError();
				return false;
			}

			// TryParse fails on non-digit text and on values outside the int range, for example
			// "3000000000", and both show the error dialog.
			if(int.TryParse(str, out m_InputID))
			{
				Debug.Log("ID -> " + m_InputID.ToString());
			}
			else
			{
				OnHandoffError();
				return false;
			}
		}

		// Catches parsed negatives such as "-5", and the case where there is no input field and
		// the ID is still -1.
		if(m_InputID < 0)
		{
			OnHandoffError();
			return false;
		}

		m_State.RequestState("signin");
		return false;
	}

	void SetNextOpenSystemWindow(SystemWindowType nextWindow)
	{
		// NUM is only a count, so it is treated the same as no dialog.
		if(nextWindow == SystemWindowType.NUM)
			nextWindow = SystemWindowType.NULL;

		m_NextWindow = nextWindow;
	}

	void OnClosePostprocessHandoff()
	{
		switch(m_NextWindow)
		{
		case SystemWindowType.SUCCESS:
			OnHandoffSuccess();
			break;
		case SystemWindowType.CANCEL:
			OnHandoffCancel();
			break;
		case SystemWindowType.ERROR:
			OnHandoffError();
			break;
		default:
			break;
		}

		// Cleared so that a later window close does not open the same dialog again.
		SetNextOpenSystemWindow(SystemWindowType.NULL);
	}

	void OnHandoffSuccess()
	{
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if(window != null)
		{
			string okStr = string.Empty;
			if(appLocalMessageParam.isValid)
			{
				okStr = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}

			appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "Handoff");
			if(msgSet != null)
			{
				appSystemWindow.SetTitleText(msgSet.GetString("successTitle"));
				string msgStr = msgSet.GetString("successMsg");
				// The friend code is padded to nine digits with group separators; under a culture
				// that uses commas, 12345678 is shown as "012,345,678".
				appSystemWindow.SetMessageText(msgStr.Replace("<code>", appPlayerPrefs.GetFriendCode().ToString("000,000,000")));
			}
			else
			{
				appSystemWindow.SetTitleText(string.Empty);
				appSystemWindow.SetMessageText(string.Empty);
			}

			window.valueList.SetField("ok", okStr);

			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.Destroy();
				});

			window.SetChildActive("Close", false);

			window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.instance.Disactivate();
					// Success goes back to the login view instead of just popping, unlike the
					// error and cancel dialogs.
					OnNext();
				});
		}
	}

	void OnHandoffError()
	{
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if(window != null)
		{
			string okStr = string.Empty;
			if(appLocalMessageParam.isValid)
			{
				okStr = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}

			appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "Handoff");
			if(msgSet != null)
			{
				appSystemWindow.SetTitleText(msgSet.GetString("errorTitle"));
				string msgStr = msgSet.GetString("errorMsg");
				appSystemWindow.SetMessageText(msgStr);
			}
			else
			{
				appSystemWindow.SetTitleText(string.Empty);
				appSystemWindow.SetMessageText(string.Empty);
			}

			window.valueList.SetField("ok", okStr);

			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.Destroy();
				});

			window.SetChildActive("Close", false);

			window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.instance.Disactivate();
					// Confirming the error dialog pops this view, so the player has to reopen it
					// to try again.
					OnEnd();
				});
		}
	}

	void OnHandoffCancel()
	{
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if(window != null)
		{
			string okStr = string.Empty;
			if(appLocalMessageParam.isValid)
			{
				okStr = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}

			appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "Handoff");
			if(msgSet != null)
			{
				appSystemWindow.SetTitleText(msgSet.GetString("cancelTitle"));
				string msgStr = msgSet.GetString("cancelMsg");
				appSystemWindow.SetMessageText(msgStr);
			}
			else
			{
				appSystemWindow.SetTitleText(string.Empty);
				appSystemWindow.SetMessageText(string.Empty);
			}

			window.valueList.SetField("ok", okStr);

			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.Destroy();
				});

			window.SetChildActive("Close", false);

			window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.instance.Disactivate();
					OnEnd();
				});
		}
	}

	void OnEnd()
	{
		viewController.Pop();
	}

	void OnNext()
	{
		// Rolls the view stack back to the view registered as "login".
		viewController.Rollback("login");
	}
}
