/*
 * Drives automatic title login as a phase machine that StateMain_Main steps through every frame.
 * StateMain_Begin picks the first phase from the stored UUID and migration flag. The action phases
 * send a touch event whose handler either pushes another view or starts a network request and
 * parks in ConnectWait. Request callbacks then move m_Phase to Login, ChangeMigrate,
 * CompleteMigrate or End, and End pops the view once.
 */
using UnityEngine;

public class appTitleLoginView : sysViewBase 
{
	private enum TouchEvent {
		NAME_ENTRY = 0,
		SIGNUP,
		LOGIN,
		CHANGE_MIGRATE,

		MAX,
	}

	/// <summary>
	/// ConnectWait, WaitWindow and EndPost do nothing in StateMain_Main; they hold until a callback
	/// or a dialog changes the phase.
	/// </summary>
	private enum Phase
	{
		NameEntry = 0,
		Signup,
		Login,
		ChangeMigrate,
		CompleteMigrate,
		End,
		EndPost,
		ConnectWait,
		WaitWindow,
	}

	private Phase m_Phase = Phase.NameEntry;

	
	public appTitleLoginView( string id ) : base( id )
	{}
	
	// 初期化時に一度だけ呼ばれる.
	public override void Initialize( sysViewController controller ) {
		//override.
		base.Initialize(controller);

		SetupUITouchEvent();
	}
	
	public override void Release() {
		//override.
		base.Release();
	}

	void SetupUITouchEvent()
	{
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.NAME_ENTRY, OnTouchNameEntry);
		touchEvent.SetProcess(0, TouchEvent.SIGNUP, OnTouchSignup);
		touchEvent.SetProcess(0, TouchEvent.LOGIN, OnTouchLogin);
		touchEvent.SetProcess(0, TouchEvent.CHANGE_MIGRATE, OnTouchChangeMigrate);
	}

	bool OnTouchNameEntry(sysEventController.Message msg)
	{
		// Signup is set before the player-make view is pushed, so when main runs again it either
		// signs up or moves to Login once a UUID exists.
		NGUILoading.DisactivateDestroy();
		
		SetPhase(Phase.Signup);
		viewController.Push("playerMake" , new appPlayerMakeView("playerMake"));

		return false;
	}



	bool OnTouchChangeMigrate(sysEventController.Message msg)
	{
		NGUILoading.DisactivateDestroy();
		
		// Phase is set back to Login so that once the migrate view is done, this view tries to log
		// in again.
		SetPhase(Phase.Login);
		viewController.Push("migrate" , new appTitleMigrateView("migrate",appTitleMigrateView.Phase.RetryConnect));

		return false;
	}



	bool OnTouchSignup(sysEventController.Message msg)
	{
		if(!NGUILoading.HasInstance())
			NGUILoading.Create("connecting", true);
		
		appPlayerPrefs.SetDispStartGiftOff();

		
		appNetElm_UserSignup.Request reqt = new appNetElm_UserSignup.Request();
		// The new UUID is kept in reqt so that the success callback stores the same value that was
		// sent.
		reqt.uuid = appPlayerPrefs.MakeUuid();
		reqt.name = appPlayerPrefs.playerData.name;
		appNetElm_UserSignup elm = new appNetElm_UserSignup(reqt);
        elm.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
        // The loading overlay is removed when an error starts and created again on retry.
        elm.OnErrBegin = () => { if (NGUILoading.HasInstance()) NGUILoading.Destroy(); };
		elm.AtRetry = () => { if(!NGUILoading.HasInstance()) NGUILoading.Create("connecting", true); };
		// Signup errors leave the phase at ConnectWait, so this view takes no further step by
		// itself.
		elm.OnError = (appNetworkElement elm_) => { return; };
		elm.OnSuccess = (appNetworkElement elm_) => {
			appNetElm_UserSignup.Response res_ = elm_.GetResponse<appNetElm_UserSignup.Response>();
			if(null != res_) {
				appPlayerPrefs.SetSignupData(ref res_.user, reqt.uuid);
				SetPhase(Phase.Login);

				//　サインアップ完了後にキャッシュ削除もしておく
				if(Caching.ready)
				{
					Caching.CleanCache();					
					// Free space is shown in MB; for example, 524288000 bytes divided by 1048576
					// gives "500.00 MB".
					sysDebugMenu.LogGreen("Cache free space > " + string.Format("{0:F2} MB",Caching.spaceFree / (float)(1024 * 1024)));
				}
			}
		};

		// ConnectWait stops StateMain_Main from sending the same event again while the request is
		// pending.
		SetPhase(Phase.ConnectWait);
		appNetwork.instance.RequestAdd(elm);

		return false;
	}

	bool OnTouchLogin(sysEventController.Message msg)
	{
		if(!NGUILoading.HasInstance())
			NGUILoading.Create("connecting", true);

		appNetElm_UserLogin elm = new appNetElm_UserLogin(new appNetElm_UserLogin.Request() { 
				uuid = appPlayerPrefs.GetUuid() ,
				device_token = SystemInfo.deviceUniqueIdentifier
		});
        elm.SetMaintenanceCountProc(appNetworkElement.MaintenanceCountProc.Update);
        elm.OnErrBegin = () => { if (NGUILoading.HasInstance()) NGUILoading.Destroy(); };
		elm.AtRetry = () => { if(!NGUILoading.HasInstance()) NGUILoading.Create("connecting", true); };
		elm.OnError = (appNetworkElement elm_) => {
			appNetworkElement.ResponseCommon res_ = elm_.GetResponse<appNetworkElement.ResponseCommon>();
			// Only the migrating status is handled; other errors leave the phase at ConnectWait.
			if(null != res_ && res_.resultStatus == appNetwork.ResultStatus.USER_MIGRATING){
				SetPhase(Phase.ChangeMigrate);
			}
		};		

		elm.OnSuccess = (appNetworkElement elm_) => {
			appNetElm_UserLogin.Response res_ = elm_.GetResponse<appNetElm_UserLogin.Response>();
			if(null != res_) {
				appPlayerPrefs.SetupAtLogin(ref res_);

				if(appPlayerPrefs.IsMigrating()) {
					SetPhase(Phase.CompleteMigrate);
				} 
				else{
					SetPhase(Phase.End);
				}
			}
		};

		SetPhase(Phase.ConnectWait);
		appNetwork.instance.RequestAdd(elm);

		return false;
	}

	void SetPhase(Phase phase)
	{
		// Each phase starts with a fresh state timer and step counter.
		m_State.time = 0.0f;
		m_State.proc = 0;
		m_Phase = phase;
	}

	void SetupUI()
	{

	}

	void OpenSystemWindowCompleteMigrated()
	{
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if(window != null)
		{
			// Input stays off while this dialog is shown and comes back only in the closed
			// handler.
			OnInputDisable();

			string okStr = string.Empty;
			
            // These fallback texts and the empty OK label are used when messages are unavailable
            // or the message set is missing.
            string titleStr = "アカウント存在しないエラー";
			string msgStr = "アカウントが存在しないようです。";

			if(appLocalMessageParam.isValid)
			{
				appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "MsgEnd");

				if(null != msgSet)
				{
					titleStr = msgSet.GetString("title");
					msgStr = msgSet.GetString("msg");
					okStr = msgSet.GetString("btn_game");
				}
			}

			appSystemWindow.SetTitleText(titleStr);
			appSystemWindow.SetMessageText(msgStr);
		
			window.valueList.SetField("ok" , okStr );

			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => 
				{
					appSystemWindow.Destroy();
					OnInputEnable();
				});

			window.SetChildActive("Close", false);
			

			// Setting End lets the next StateMain_Main pop this view.
			window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc)=>{
				SetPhase(Phase.End);
				appSystemWindow.instance.Disactivate();
			});
		

		}
	}

	//--------------------------------------------------------------------
	// カスタムコールバッ.
	//--------------------------------------------------------------------
	protected override void StateLoad_Begin( sysStateMachine state)
	{
	}

	protected override void StateLoad_End( sysStateMachine state)
	{
	}

	protected override void StateOpen_Begin( sysStateMachine state)
	{
	}

	protected override void StateOpen_Main( sysStateMachine state)
	{
		// This view has no open or close animation, so it moves straight on.
		state.RequestState( "main");
	}

	protected override void StateOpen_End( sysStateMachine state) {
		base.StateOpen_End( state);
	}
	
	protected override void StateClose_Begin( sysStateMachine state)
	{}

	protected override void StateClose_Main( sysStateMachine state)
	{
		state.RequestState( "idle");
	}

	protected override void StateClose_End( sysStateMachine state)
	{
		m_CloseEnd = true;
	}

	protected override void StateMain_Begin( sysStateMachine state)
	{
		base.StateMain_Begin(state);


		// A stored UUID with the migration flag set goes to the migrate flow; a stored UUID
		// without it logs in; no UUID starts name entry.
		if(appPlayerPrefs.IsValidUuid()) {
            // UUIDが設定されている
            if(appPlayerPrefs.IsMigrating()) {
				// 引き継ぎ中
				SetPhase(Phase.ChangeMigrate);
			} else {
				SetPhase(Phase.Login);
			}
		} else {
			// UUIDが設定されていない
			SetPhase(Phase.NameEntry);
		}


	}

	protected override void StateMain_Main( sysStateMachine state)
	{
		base.StateMain_Main(state);

		// After the player-make view has stored a UUID, signup is skipped and the view logs in.
		if(m_Phase == Phase.Signup && appPlayerPrefs.IsValidUuid())
		{
			SetPhase(Phase.Login);
		}

		// ConnectWait has no case, so it falls through and does nothing.
		switch(m_Phase)
		{
		case Phase.NameEntry:
			StateMain_NameEntry();
			break;
		case Phase.Signup:
			StateMain_Signup();
			break;
		case Phase.Login:
			StateMain_Login();
			break;
		case Phase.ChangeMigrate:
			StateMain_ChangeMigrate();
			break;
		case Phase.CompleteMigrate:
			// The dialog opens only once because the phase changes to WaitWindow at once;
			// EndMigrate is called in the same frame.
			OpenSystemWindowCompleteMigrated();
			SetPhase(Phase.WaitWindow);
			appPlayerPrefs.EndMigrate();
			break;
		case Phase.End:
			// EndPost is set before Pop so the view is popped only once.
			SetPhase(Phase.EndPost);
			viewController.Pop();
			break;
		case Phase.EndPost:
			break;
		case Phase.WaitWindow:
			break;
		}
	}

	protected void StateMain_NameEntry()
	{
		// Sending the event runs the same handler a touch would trigger.
		touchEvent.Send(TouchEvent.NAME_ENTRY);
	}

	protected void StateMain_Signup()
	{
		touchEvent.Send(TouchEvent.SIGNUP);
	}

	protected void StateMain_Login()
	{
		touchEvent.Send(TouchEvent.LOGIN);
	}

	protected void StateMain_ChangeMigrate()
	{
		touchEvent.Send(TouchEvent.CHANGE_MIGRATE);
	}
}
