/// <summary>
/// Name-entry screen. It loads a prefab, binds Decide, Handoff and, under some conditions, Migrate
/// buttons to touch events, and on every Update keeps the Decide button enabled and the guide label
/// hidden only while the input passes appUIUtil.CheckValidStringBlank. Decide writes the typed name
/// into appPlayerPrefs, saves it and pops the view. Handoff asks yes or no in a system window: yes
/// replaces this view with a handoff view, while no enters the handoffCancel state, which waits for
/// that window to go, shows a notice, waits for the notice to close and returns to main. Migrate
/// opens either a caution slide window whose button sends DO_MIGRATE, or a notice, depending on
/// appPlayerPrefs.migrateState.
/// </summary>
public class appPlayerMakeView : sysViewBase {

    /// <summary>
    /// Event ids for the buttons and the slide window; MAX gives the count passed to
    /// touchEvent.Initialize.
    /// </summary>
    private enum TouchEvent {
		CREATE,
        HANDOFF,
        MIGRATE,
        DO_MIGRATE,
		MAX,
	};

	// -----------------------------------------------
	// member

	private appUIButtonContainer m_BtnContainer;         //!< ボタンコンテナ
	private appUiOpenCloseController m_OpenClose;
    private UIInputExt m_UiInput;
    private UIButton m_BtnDecision;
    private UnityEngine.GameObject m_Guide;
	/// <summary>
	/// Name taken from the input when Decide is pressed, then written to player data.
	/// </summary>
	private string m_Name = string.Empty;

	public appPlayerMakeView(string id) : base(id) {
    }
	public override void Initialize(sysViewController controller) {
		base.Initialize(controller);

		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.CREATE, OnTouchCreate);
        touchEvent.SetProcess(0, TouchEvent.HANDOFF, OnTouchHandoff);
        touchEvent.SetProcess(0, TouchEvent.MIGRATE, OnTouchMigrate);
        touchEvent.SetProcess(0, TouchEvent.DO_MIGRATE, OnTouchDoMigrate);

        // Extra state used only after the handoff question is answered with no.
        m_State.AddState("handoffCancel", new sysStateMachine.StateMethod(StateHandoffCancel_Begin), new sysStateMachine.StateMethod(StateHandoffCancel_Main), new sysStateMachine.StateMethod(StateHandoffCancel_End));
    }

	public override void Release() {
		base.Release();

		if (m_BtnContainer != null) {
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}
	}

	public override void Update() {
		base.Update();

        if (m_UiInput != null && m_BtnDecision != null)
        {
            // Both the button and the guide follow this one result, so the guide is visible
            // exactly when Decide is disabled.
            bool isValidStringBlank = appUIUtil.CheckValidStringBlank(m_UiInput.value);

            if (m_BtnDecision.isEnabled != isValidStringBlank)
            {
                m_BtnDecision.isEnabled = isValidStringBlank;
            }

            if (m_Guide != null)
            {
                // An active guide equal to the valid flag means the two are out of step; the guide
                // is only touched then.
                if (m_Guide.activeSelf == isValidStringBlank)
                {
                    m_Guide.SetActive(!isValidStringBlank);
                }
            }
        }
	}

    /// <summary>
    /// On submit, a name longer than USER_NAME_LENGTH_MAX is cut to that length and a one-button
    /// notice is pushed; with a limit of 8, a 10-character entry keeps its first 8 characters.
    /// </summary>
    private void OnNameSubmit(UIInputExt input)
    {
        string confirmedName = input.value;

        // Names at or under the limit are left unchanged and no window opens.
        if (confirmedName.Length <= appCommonParam.USER_NAME_LENGTH_MAX) { return; }
        confirmedName = confirmedName.Substring(0, appCommonParam.USER_NAME_LENGTH_MAX);
        input.value = confirmedName;

        // 名前を入力長さウィンドウが表示されているなら、
        // もう一つ開いたりしないように戻ってもう一度タッチ待ちへ
        sysViewBase prevInfo = viewController.GetView("nameLimit");
        // The name is still cut, but no second notice is pushed while a "nameLimit" view already
        // exists.
        if (prevInfo != null) { return; }

		appCommonWindowView info = new appCommonWindowView("nameLimit", appCommonWindowView.WindowType.SINGLE, false);
		string title = string.Empty;
        string message = string.Empty;
        string okMsg = string.Empty;
		// If the message set is missing, title and message stay empty while the OK label is still
		// fetched.
		appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "PlayerMake");
		if (msgSet != null) {
            title = msgSet.GetString("nameLimitTitle");
            message = msgSet.GetString("nameLimitMsg");
        }
        okMsg = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");

        info.SetTitle(title);
        info.SetMessage(message);
        info.SetButtonLabel(okMsg, 0);

        viewController.Push(info.GetId(), info);
    }

	/// <summary>
	/// Plays the sound first, then returns without saving or closing when there is no input field
	/// or its value is null or empty.
	/// </summary>
	private bool OnTouchCreate(sysEventController.Message msg) {
		appSoundManager.instance.PlaySE("btnNext");

        if (m_UiInput != null)
        {
            string wordName = m_UiInput.value;
            if (string.IsNullOrEmpty(wordName)) { return false; }
            
            m_Name = m_UiInput.value;
        }
        else {
            return false;
        }

        // プレイヤーデータに保存
        appPlayerPrefs.playerData.name = m_Name;
        appPlayerPrefs.SavePlayer();

        viewController.Pop();
		// Every touch handler in this class returns false.
		return false;
	}

    private bool OnTouchHandoff(sysEventController.Message msg)
    {
        appSoundManager.instance.PlaySE("btnNext");

        // If no window can be created, only the sound is played.
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);
		if (window != null)
		{
			string yesMsg = string.Empty;
			string noMsg = string.Empty;
			// Without valid local messages, the button labels stay empty.
			if (appLocalMessageParam.isValid == true)
			{
				yesMsg = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "yes");
				noMsg = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "no");
			}

			appMessageParam.MessageSet appCommon = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "Handoff");
			if (appCommon != null)
			{
				appSystemWindow.SetTitleText(appCommon.GetString("title"));
				appSystemWindow.SetMessageText(appCommon.GetString("message"));
			}
			else {
				appSystemWindow.SetTitleText(string.Empty);
				appSystemWindow.SetMessageText(string.Empty);
			}

			window.valueList.SetField("yes", yesMsg);
			window.valueList.SetField("no", noMsg);

			// The system window is destroyed on its closed event, which the later states rely on
			// through HasInstance.
			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
			{
				appSystemWindow.Destroy();
			});

			// The close child is hidden, so the window can only be left by yes or no.
			window.SetChildActive("Close", false);

			window.AddEvent(NGUIWindowBase.EVENT_YES, (NGUIWindowBase.EventDesc desc) =>
            {
                OnDoHandoff();
                
				appSystemWindow.instance.Disactivate();
				appSoundManager.instance.PlaySE("btnNext");
			});
			window.AddEvent(NGUIWindowBase.EVENT_NO, (NGUIWindowBase.EventDesc desc) =>
			{
                // Only a state is requested here: handoffCancel waits until this window no longer
                // exists before it opens the notice.
                m_State.RequestState("handoffCancel");

				appSystemWindow.instance.Disactivate();
				appSoundManager.instance.PlaySE("btnBack");
			});
		}

        return false;
    }

    private void OnDoHandoff() {
        // Closes this view and pushes the handoff view under the id "handoff".
        viewController.ClosePush("handoff", new appTitleHandoffView("handoff"));
    }

    /// <summary>
    /// One-button notice shown after a declined handoff; OK only deactivates the window, and the
    /// closed event then destroys it.
    /// </summary>
    private void OnCancelHandoff()
    {
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null)
        {
            string okMsg = string.Empty;
            if (appLocalMessageParam.isValid == true)
            {
                okMsg = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
            }

            appMessageParam.MessageSet appCommon = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "Handoff");
            if (appCommon != null)
            {
                appSystemWindow.SetTitleText(appCommon.GetString("cancelTitle"));
                appSystemWindow.SetMessageText(appCommon.GetString("cancelMsg"));
            }
            else
            {
                appSystemWindow.SetTitleText(string.Empty);
                appSystemWindow.SetMessageText(string.Empty);
            }

            window.valueList.SetField("ok", okMsg);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
            {
                appSystemWindow.Destroy();
            });

            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) =>
            {
                appSystemWindow.instance.Disactivate();
                appSoundManager.instance.PlaySE("btnNext");
            });
        }
    }

    private bool OnTouchMigrate(sysEventController.Message msg) {
        appSoundManager.instance.PlaySE("btnNext");

        // Valid shows the caution window and Deactive shows the notice; any other state plays only
        // the sound.
        if (appPlayerPrefs.migrateState == appPlayerPrefs.MigrateState.Valid) {
            CreateFirstCautionWindow();
        }
        else if (appPlayerPrefs.migrateState == appPlayerPrefs.MigrateState.Deactive) {
            CreateDeactivateWindow();
        }
        
        return false;
    }

    // 移行確認画面生成
    private bool OnTouchDoMigrate(sysEventController.Message msg) {

        // Sent by the caution window's button through touchEvent.
        OnDoMigrate();
        
        return false;
    }

    // 一回目の移行確認ウィンドウの作成
    private void CreateFirstCautionWindow() {
        appSlideWindowView window = new appSlideWindowView("slide", appSlideWindowView.WindowType.SINGLE);
        if (window != null) {
            window.SetMessageSet(appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "FirstCaut"));
            // The button goes through the touch event system, which runs OnTouchDoMigrate and then
            // OnDoMigrate.
            window.SetOnSingle(() => {
                touchEvent.Send(TouchEvent.DO_MIGRATE);
            });
        }
        
        viewController.Push("slide", window);
    }

    // 移行が不要なことへの通知ウィンドウを作成
    private void CreateDeactivateWindow() {
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null) {
            string okMsg = string.Empty;
            string title = string.Empty;
            string message = string.Empty;
            if (appLocalMessageParam.isValid == true) {
                // Title, message and OK label stay empty unless local messages are valid and this
                // set exists.
                appMessageParam.MessageSet appCommon = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "Invalid");
                if (appCommon != null) {
                    title = appCommon.GetString("title");
                    message = appCommon.GetString("msg");
                    // The "<url>" placeholder in the message is replaced by the top URL string
                    // from the common messages.
                    message = message.Replace("<url>", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "URL", "base", "top"));
                    okMsg = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
                }
            }

            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(message, true);
            
            window.valueList.SetField("ok", okMsg);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
            {
                appSystemWindow.Destroy();
            });

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) =>
            {
                appSystemWindow.instance.Disactivate();
                appSoundManager.instance.PlaySE("btnNext");
            });
        }
    }

    /// <summary>
    /// Pop comes first, while the slide window pushed by CreateFirstCautionWindow is on top;
    /// ClosePush then replaces this view with the migrate view.
    /// </summary>
    private void OnDoMigrate() {
        viewController.Pop();
        viewController.ClosePush("migrate", new appTitleMigrateView("migrate"));
    }

    private void SetupButton() {
		// Called only after loading; without a container no button is bound.
		if (m_BtnContainer == null) {
			return;
		}

        bool isValidOldKSFile = (sysUtilPlugin.IsExistOldBKS() == true);

        m_BtnContainer.BindButtonToEvent("btn_Decide", TouchEvent.CREATE);
        m_BtnContainer.BindButtonToEvent("btn_Handoff", TouchEvent.HANDOFF);

        // Migrate is bound only when IsExistOldBKS is true and the state is not Invalid; otherwise
        // the button's object is hidden, if it exists.
        if (isValidOldKSFile == true && appPlayerPrefs.migrateState != appPlayerPrefs.MigrateState.Invalid) {
            m_BtnContainer.BindButtonToEvent("btn_Migrate", TouchEvent.MIGRATE);
        }
        else {
            UIButton migrateButton = m_BtnContainer.GetSearchButton("btn_Migrate");
            if (migrateButton != null) {
                migrateButton.gameObject.SetActive(false);
            }
        }
    }

    private void SetupUI()
    {
        // Takes the first UIInputExt under the root.
        m_UiInput = m_BtnContainer.RootObject.GetComponentInChildren<UIInputExt>();

        if (m_UiInput != null)
        {
            // New lists replace any delegates the prefab already had: each change runs CheckName
            // and submit runs OnNameSubmit.
            m_UiInput.onChange = new System.Collections.Generic.List<EventDelegate> { new EventDelegate(this.CheckName) };
            m_UiInput.onSubmit = new System.Collections.Generic.List<EventDelegate> { new EventDelegate(() => { OnNameSubmit(m_UiInput); }) };
        }

        m_BtnDecision = m_BtnContainer.GetSearchButton("btn_Decide");
        m_Guide = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "label_Guide", true);
    }

    /// <summary>
    /// Runs on each input change, so the value it writes back must already be in its final form.
    /// </summary>
    public void CheckName()
    {
        if (m_UiInput == null) { return; }
        
        // An empty or null value counts as not full; otherwise full means the length has reached
        // the field's characterLimit.
        bool isFull = false;
        if (string.IsNullOrEmpty(m_UiInput.value) == false) {
            isFull = (m_UiInput.value.Length >= m_UiInput.characterLimit);
        }

        // 自動置き換え
        string repString = appUIUtil.CheckJsonString(m_UiInput.value, isFull);

        // 置き換え
        m_UiInput.value = repString;
    }
    
    protected override void StateChange(sysStateMachine state) {
	}

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Registered under "nameEntry", the key StateLoad_End reads.
        m_Requests.Add("nameEntry", appAsset.loader.LoadBuiltin("Prefabs/UI/Title/Panel_NameEntry.prefab", null));
	}

	protected override void StateLoad_End(sysStateMachine state) {
		m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get("nameEntry"), GetId());

		m_OpenClose = new appUiOpenCloseController();
		m_OpenClose.Initialize(m_BtnContainer.RootObject);

		// Buttons and input are wired while loading, and the root stays hidden until
		// StateOpen_Begin shows it.
		SetupButton();
		SetupUI();
		m_BtnContainer.RootObject.SetActive(false);
	}

    
    /// 表示開始
	protected override void StateOpen_Begin(sysStateMachine state) {
		m_BtnContainer.RootObject.SetActive(true);

		m_OpenClose.Open();
	}

    
    /// 表示開始が終了したか
	protected override void StateOpen_Main(sysStateMachine state) {
		if (m_OpenClose.IsOpened) {
			state.RequestState("main");
		}
	}

    
    /// 表示開始終了時
	protected override void StateOpen_End(sysStateMachine state) {
		m_OpenEnd = true;
	}
    
    /// 非表示開始
	protected override void StateClose_Begin(sysStateMachine state) {
		m_OpenClose.Close();
	}

    
    /// 非表示開始が終了したか
	protected override void StateClose_Main(sysStateMachine state) {
		if (m_OpenClose.IsClosed) {
			state.RequestState("idle");
		}
	}
	
    /// 非表示開始終了時
	protected override void StateClose_End(sysStateMachine state) {
		// Closing finishes by hiding the root that opening showed.
		m_CloseEnd = true;
		m_BtnContainer.RootObject.SetActive(false);
	}
	protected override void StateMain_Begin(sysStateMachine state) {
		base.StateMain_Begin(state);
	}
	
	protected override void StateMain_Main(sysStateMachine state) {
	}
    
    protected override void StateMain_End(sysStateMachine state) {
		base.StateMain_End(state);
	}

	private void StateHandoffCancel_Begin(sysStateMachine state) {
	}
	private void StateHandoffCancel_Main(sysStateMachine state) {
		// Steps by proc: 0 waits until the yes/no window no longer exists, 10 opens the notice,
		// and 20 waits for the notice to go and then returns to main.
		switch (state.proc)
		{
		case 0:
			// While the window still exists, proc stays 0 and the check repeats next frame.
			if (appSystemWindow.HasInstance() != true)
			{
				state.proc = 10;
			}
			else {
			}
			break;
		case 10:
			OnCancelHandoff();
			// Moving to 20 right after the call means the notice is created only once.
			state.proc = 20;
			break;
		case 20:
			// HasInstance turns false once the notice's closed event has destroyed it.
			if (appSystemWindow.HasInstance() != true)
			{
				state.RequestState("main");
			}
			else {
			}
			break;
		}
	}
	private void StateHandoffCancel_End(sysStateMachine state) {
	}
}
