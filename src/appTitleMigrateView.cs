/*
 * Runs an account-migration screen as a phase machine that is stepped once per frame. It opens a
 * custom URL scheme and polls PlayerPrefs for the result written back. It then confirms with the
 * user and chains three network requests: signup, migration execute, and a repeated migration
 * check. StateMain_Main dispatches on m_Phase, and every transition goes through SetPhase, which
 * also resets the shared state machine's time and proc counters. The system-window helpers disable
 * input, wire buttons that set the next phase or request the separate migrateCancel state, and
 * re-enable input once the window closes.
 */
using UnityEngine;
using System;

/// <summary>
/// 移行画面.
/// </summary>
public class appTitleMigrateView : sysViewBase
{
    #region define

    // タッチイベント
    public enum TouchEvent
    {
        /// <summary>
        /// These values are the touch-event ids; CLOSE is 0, so the entries before MAX run from 0
        /// to 4.
        /// </summary>
        CLOSE                    = 0,
        START_INTENT                ,
        CONNECT_SIGNUP              ,
        CONNECT_MIGRATE_EXECUTE     ,
        CONNECT_MIGRATE_CHECK       ,
        /// <summary>
        /// MAX equals 5 and is the count passed to touchEvent.Initialize; NONE comes after it and
        /// so lies outside that initialized range.
        /// </summary>
        MAX                         ,
        NONE                        ,
    };

    /// <summary>
    /// These are the steps that StateMain_Main dispatches on. The window phases open one system
    /// window and switch at once to WaitSystemWindow, and the Connect phases queue one request and
    /// switch to WaitConnect.
    /// </summary>
    public enum Phase
    {
        StartIntent,
        WaitURLScheme,
        ConfirmMigrate,
        DispNoAccount,
        DispMigrated,
        DispDontGet,

        CompleteMigrate,    // 移行が完了した
        FailureMigrate,     // 移行が失敗した
        CriticalMigrate,    // 致命的

        ConnectError,

        RetryConnect,
        WaitSystemWindow,
        ConnectSignup,
        ConnectMigrateExecute,
        ConnectMigrateCheck,
        WaitConnect,
        WaitConnectCheck,

        End,                // 終了した
        PostEnd,

        None,
    }

    /// <summary>
    /// Each value is compared as a decimal string with the migRes key: Success is "1", NoUser "2"
    /// and Migrated "3". Any other value, including the empty string returned for a missing key,
    /// leads to DispDontGet.
    /// </summary>
    public enum ResultType
    {
        None,
        Success,
        NoUser,
        Migrated,
    }

    #endregion

    #region Private Classes

    #endregion

    #region Inspector

    #endregion

    #region private members
    /// <summary>
    /// OnTouchStartIntent opens this custom-scheme URL through sysUtilPlugin.OpenURL; the outcome
    /// comes back through PlayerPrefs, not through a return value.
    /// </summary>
    private const string URL = "blackknightstrikers-app://migrate/";
    /// <summary>
    /// Change this only through SetPhase, so that m_State.time and m_State.proc restart together
    /// with the new phase.
    /// </summary>
    private Phase       m_Phase             = Phase.None;
	/// <summary>
	/// Holds the UUID generated for the latest signup request, so that OnSignupSuccess can store it
	/// together with the user that the server returns.
	/// </summary>
	private string		m_UUID				= string.Empty;
    /// <summary>
    /// StateMain_Begin consumes this once; None means the flow starts at StartIntent.
    /// </summary>
    private Phase       m_StartPhase        = Phase.None;
    // 接続判定用の時間.
    private float       m_ConnectInterval   = 0.0f;
    /// <summary>
    /// Holds the real time at which the last Processing response arrived; WaitConnectCheck measures
    /// the interval from here.
    /// </summary>
    private float       m_ConnectStartTime  = 0.0f;
    // ボタンコンテナ.
    private appUIButtonContainer m_BtnContainer = null;
    // UI.
    private appUiOpenCloseController   m_OpenClose         = null;
    // テキスト.
    private float       m_DotElapse         = 0.0f;
    /// <summary>
    /// Counts the dots currently appended to the label text, cycling from 0 to 3.
    /// </summary>
    private int         m_DotNum            = 0;
    /// <summary>
    /// This is the message label found under the loaded prefab; when it is null, UpdateDot does
    /// nothing.
    /// </summary>
    private UILabel     m_Label             = null;
    /// <summary>
    /// Holds the localized base text that UpdateDot rebuilds the animated label from on every tick.
    /// </summary>
    private string      m_DefaultText       = string.Empty;

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// 引数付きコンストラクタ.
    /// </summary>
    public appTitleMigrateView(string id) : this(id, Phase.None)
    {
        
    }

    /// <summary>
    /// The one-argument constructor passes Phase.None here, which StateMain_Begin turns into
    /// StartIntent.
    /// </summary>
    public appTitleMigrateView(string id, Phase startPhase):base(id)
    {
        m_StartPhase = startPhase;
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        SetupTouchEvent();

        // Registers the cancel sequence as its own state; the window callbacks switch to it by
        // name with RequestState("migrateCancel").
        m_State.AddState("migrateCancel", StateMigrateCancel_Begin, StateMigrateCancel_Main, StateMigrateCancel_End);
    }

    /// <summary>
    /// 解放処理.
    /// </summary>
    public override void Release()
    {
        base.Release ();

        // The container is released after the base view and then set to null, so a second Release
        // call skips it.
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }
    }

    /// <summary>
    /// セットアップUI.
    /// </summary>
    private void SetupUI()
    {
        if (m_BtnContainer != null && m_BtnContainer.RootObject != null)
        {
            // Looks up the label and the caption by child name under the prefab root; either one
            // may be missing and is then left alone.
            m_Label = GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "Msg");
            m_DefaultText = appLocalMessageParam.GetString(appLocalMessageParam.Category.UI, "Migrate", "ProcMig", "msg");
            if (m_Label != null)
            {
                m_Label.text = m_DefaultText;
                // Sets a left pivot and moves the label by half its size, so a 400 by 100 label
                // ends up at (-200, -50). The dots appended by UpdateDot then grow to the right
                // while the start of the text stays put.
                m_Label.pivot = UIWidget.Pivot.Left;
                Vector3 pos = m_Label.transform.localPosition;
                pos.x = m_Label.localSize.x * -0.5f;
                pos.y = m_Label.localSize.y * -0.5f;

                m_Label.transform.localPosition = pos;
            }

            GameObject imgCaption = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Caption");
            if (imgCaption != null)
            {
                // Hides the caption image of the loaded panel on this screen.
                imgCaption.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 移行キャンセル.
    /// </summary>
    private void OnCancelMigrate()
    {
        // Shows the cancel notice used by the migrateCancel state. It sets no phase; the state
        // machine notices that it has closed by polling appSystemWindow.HasInstance.
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null)
        {
            string buttonOKText = string.Empty;
            if (appLocalMessageParam.isValid)
            {
                buttonOKText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
            }

            // A missing Migrate/Cancel set gives an empty title and message, and the OK label
            // stays empty when local messages are invalid.
            appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "Cancel");
            if (set != null)
            {
                appSystemWindow.SetTitleText(set.GetString("title"));
                appSystemWindow.SetMessageText(set.GetString("msg"));
            }
            else
            {
                appSystemWindow.SetTitleText(string.Empty);
                appSystemWindow.SetMessageText(string.Empty);
            }
            appSystemWindow.SetButtonText("ok", buttonOKText);

            // Closing destroys the singleton window, which is what step 20 of
            // StateMigrateCancel_Main waits for before it returns.
            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
            });

            // Hides the window's Close child, so the window can only be dismissed through its own
            // button.
            window.SetChildActive("Close", false);
            // Enter only deactivates the window and plays the button sound; the instance is
            // removed in the EVENT_CLOSED handler above.
            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.instance.Disactivate();
                appSoundManager.instance.PlaySE("btnNext", 1f);
            });
        }
    }

    #endregion

    #region Private Methods and Operators

    /// <summary>
    /// イベントの更新.
    /// </summary>
    public override void UpdateEvent()
    {
        base.UpdateEvent ();
    }
    
    /// <summary>
    /// 更新.
    /// </summary>
    public override void Update()
    {
        base.Update ();
    }

    /// <summary>
    /// 背景の更新.
    /// </summary>
    public override void UpdateBackground()
    {
        base.UpdateBackground ();
    }

    /// <summary>
    /// 確認.
    /// </summary>
    private void OpenSystemWindowConfirmMigrate()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);
        // Confirms the account read back from the URL scheme: Yes starts the signup request chain,
        // and No goes to the cancel sequence.
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            string btnNext = string.Empty;
            string btnCancel = string.Empty;
            // The built-in texts are used when local messages are invalid or the ConfMig set is
            // missing; the button labels then stay empty.
            string title = "移行確認";
            string msg = "こちらのアカウントを移行します。";
            if (appLocalMessageParam.isValid)
            {
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "ConfMig");
                if (set != null)
                {
                    title = set.GetString("title");
                    // Replaces <name> in the message with appPlayerPrefs.migrateUserName.
                    msg = set.GetString("msg").Replace("<name>", appPlayerPrefs.migrateUserName);
                    btnNext = set.GetString("btn_next");
                    btnCancel = set.GetString("btn_cancel");
                }
            }
            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg);

            // A YES/NO window takes its button labels through valueList fields instead of
            // SetButtonText.
            window.valueList.SetField("yes", btnNext);
            window.valueList.SetField("no",  btnCancel);

            // Each window helper pairs OnInputDisable on creation with OnInputEnable in this
            // handler, so input comes back only after the window is destroyed.
            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });

            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_YES, (NGUIWindowBase.EventDesc desc) => {
                // ConnectSignup waits in StateMain_Main until no system window exists, so the
                // signup request starts only after this window has gone.
                SetPhase(Phase.ConnectSignup);
                appSystemWindow.instance.Disactivate();
            });

            window.AddEvent(NGUIWindowBase.EVENT_NO, (NGUIWindowBase.EventDesc desc) => {
                m_State.RequestState("migrateCancel");
                appSystemWindow.instance.Disactivate();
            });

        }
    }

    /// <summary>
    /// Shows the resume prompt reached from Phase.RetryConnect, for a migration that was left
    /// partway through its requests.
    /// </summary>
    private void OpenSystemWindowCheckResume()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            string btnRetry = string.Empty;
            string title = "データ移行中";
            string msg = "再開します。";
            if (appLocalMessageParam.isValid)
            {
                // When the stored ID is numeric it is zero-padded and grouped: 12345 becomes
                // 000,012,345 and 123456789 becomes 123,456,789, using the current culture's group
                // separator. A non-numeric ID is inserted unchanged.
                string id = appPlayerPrefs.GetMigrateFid();
                long buf = 0;
                if (long.TryParse(id, out buf))
                {
                    id = buf.ToString("000,000,000");
                }
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "Migrating");
                if (set != null)
                {
                    title = set.GetString("title");
                    msg = set.GetString("msg").Replace("<id>", id);
                    msg = msg.Replace("<url>", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "URL", "base", "top"));
                    btnRetry = set.GetString("btn_retry");
                }
            }
            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg, true);
            appSystemWindow.SetButtonText("ok", btnRetry, 31);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });

            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) => {

                // Reopens the panel before resuming, because the error path of each request closes
                // it.
                OpenUI();

                // Resumes according to the value that GetMigratePhase returns: Execute reruns the
                // execute request and Check reruns the status check. Any other value leaves the
                // view in WaitSystemWindow.
                if (appPlayerPrefs.GetMigratePhase() == appPlayerPrefs.MigratePhase.Execute)
                {
                    SetPhase(Phase.ConnectMigrateExecute);
                }
                else if (appPlayerPrefs.GetMigratePhase() == appPlayerPrefs.MigratePhase.Check)
                {
                    SetPhase(Phase.ConnectMigrateCheck);
                }

                appSystemWindow.instance.Disactivate();
            });

        }
    }
    
    /// <summary>
    /// Shown when the URL scheme returns NoUser; its only button leads to the cancel sequence.
    /// </summary>
    private void OpenSystemWindowNoAccount()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            string buttonBack = string.Empty;
            string title = "アカウント取得エラー";
            string msg = "アカウントが存在しないようです。";
            if (appLocalMessageParam.isValid)
            {
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "ErrNoAcnt");
                if (set != null)
                {
                    title = set.GetString("title");
                    msg = set.GetString("msg");
                }
                // The back label is fetched even without a message set, while the title and
                // message then keep their built-in defaults.
                buttonBack = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "back");
            }

            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg);
            appSystemWindow.SetButtonText("ok", buttonBack);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });

            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) => {
                m_State.RequestState("migrateCancel");
                appSystemWindow.instance.Disactivate();
            });
        }
    }

    /// <summary>
    /// Shown when the URL scheme reports Migrated; like the no-account window, it ends in the
    /// cancel sequence.
    /// </summary>
    private void OpenSystemWindowMigrated()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            string buttonBack = string.Empty;
            string title = "既に移行済みです";
            string msg = "このまま、ゲームを続けられます。";
            if (appLocalMessageParam.isValid)
            {
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "NoMigrate");
                if (set != null)
                {
                    title = set.GetString("title");
                    msg = set.GetString("msg");
                }
                buttonBack = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "back");
            }

            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg);
            appSystemWindow.SetButtonText("ok", buttonBack);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });
            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) => {
                m_State.RequestState("migrateCancel");
                appSystemWindow.instance.Disactivate();
            });
           
        }
    }

    /// <summary>
    /// Shown when the URL scheme result is unknown, the flag reports an error, or the wait runs
    /// past its timeout.
    /// </summary>
    private void OpenSystemWindowDontGetToken()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            string buttonBack = string.Empty;
            string title = "情報を正常に取得できませんでした";
            string msg = "ブラナイから情報を正常に取得できませんでした。";
            if (appLocalMessageParam.isValid)
            {
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "DontGet");
                if (set != null)
                {
                    title = set.GetString("title");
                    // Replaces <id> with the local friend code padded to nine grouped digits, and
                    // <url> with the common top URL text.
                    msg = set.GetString("msg").Replace("<id>", appPlayerPrefs.GetFriendCode().ToString("000,000,000"));
                    msg = msg.Replace("<url>", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "URL", "base", "top"));
                }
                buttonBack = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "back");
            }

            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg, true);
            appSystemWindow.SetButtonText("ok", buttonBack);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });
            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) => {
                m_State.RequestState("migrateCancel");
                appSystemWindow.instance.Disactivate();
            });
           
        }
    }

    /// <summary>
    /// Opens the final success window after EndMigrate has been called in the CompleteMigrate
    /// phase.
    /// </summary>
    private void OpenSystemWindowCompleteMigrated()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            string buttonOK = string.Empty;
            string title = "移行完了";
            string msg = "移行成功しました。";
            if (appLocalMessageParam.isValid)
            {
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "MsgEnd");
                if (set != null)
                {
                    title = set.GetString("title");
                    msg = set.GetString("msg");
                    buttonOK = set.GetString("btn_game");
                }                
            }

            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg);
            appSystemWindow.SetButtonText("ok", buttonOK);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });
            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) => {
                // Enter fires the REGISTRATION event through appMAT, and Phase.End then closes the
                // panel and leaves through OnTouchReturn.
                appMAT.Instance.CallEvent(appMAT.CallEventType.REGISTRATION);
                SetPhase(Phase.End);
                appSystemWindow.instance.Disactivate();
            });
           
        }
    }

    /// <summary>
    /// For a Critical result, the only button discards the signup data and ends the view through
    /// Phase.End instead of the cancel sequence.
    /// </summary>
    private void OpenSystemWindowCriticalMigrated()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            string buttonRetry = string.Empty;
            string title = "アカウント存在しないエラー";
            string msg = "アカウントが存在しないようです。";
            if (appLocalMessageParam.isValid)
            {
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "Failed");
                if (set != null)
                {
                    title = set.GetString("title");
                    msg = set.GetString("msg").Replace("<id>", appPlayerPrefs.GetFriendCode().ToString("000,000,000"));
                    msg = msg.Replace("<url>", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "URL", "base", "top"));
                    buttonRetry = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
                }
            }

            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg, true);
            appSystemWindow.SetButtonText("ok", buttonRetry);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });
            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) => {
                appPlayerPrefs.ResetSignupData();
                SetPhase(Phase.End);
                appSystemWindow.instance.Disactivate();
            });

        }
    }

    /// <summary>
    /// A Failure result offers a choice. Yes, carrying the OK label, discards the signup data and
    /// cancels; No, carrying the retry label, sends the execute request again with the stored
    /// token.
    /// </summary>
    private void OpenSystemWindowFailureMigrated()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            // Unlike the other windows, both button labels here have built-in defaults, which a
            // found Retry set replaces.
            string buttonBack = "OK";
            string buttonRetry = "リトライ";
            string title = "致命的エラー";
            string msg = "リトライできない。";
            if (appLocalMessageParam.isValid)
            {
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "Retry");
                if (set != null)
                {
                    title = set.GetString("title");
                    msg = set.GetString("msg").Replace("<id>", appPlayerPrefs.GetFriendCode().ToString("000,000,000"));
                    msg = msg.Replace("<url>", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "URL", "base", "top"));
                    buttonBack = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
                    buttonRetry = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "retry");
                }
            }

            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg, true);

            window.valueList.SetField("yes", buttonBack);
            window.valueList.SetField("no", buttonRetry);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });
            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_YES, (NGUIWindowBase.EventDesc desc) => {
                appPlayerPrefs.ResetSignupData();
                m_State.RequestState("migrateCancel");
                appSystemWindow.instance.Disactivate();
            });
            window.AddEvent(NGUIWindowBase.EVENT_NO, (NGUIWindowBase.EventDesc desc) => {
                
                SetPhase(Phase.ConnectMigrateExecute);
                appSystemWindow.instance.Disactivate();
            });
        }
    }

    /// <summary>
    /// 通信エラー.
    /// </summary>
    private void OpenSystemWindowConnectError()
    {
        // システムウィンドウを生成
        NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
        // Uses the same texts as the DontGet window, with Enter leading to the cancel sequence.
        if (window != null)
        {
            // 入力を不可に
            OnInputDisable();

            string buttonBack = string.Empty;
            string title = "情報を正常に取得できませんでした";
            string msg = "ブラナイから情報を正常に取得できませんでした。";
            if (appLocalMessageParam.isValid)
            {
                appMessageParam.MessageSet set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Migrate", "DontGet");
                if (set != null)
                {
                    title = set.GetString("title");
                    msg = set.GetString("msg").Replace("<id>", appPlayerPrefs.GetFriendCode().ToString("000,000,000"));
                    msg = msg.Replace("<url>", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "URL", "base", "top"));
                }
                buttonBack = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "back");
            }

            appSystemWindow.SetTitleText(title);
            appSystemWindow.SetMessageText(msg, true);
            appSystemWindow.SetButtonText("ok", buttonBack);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
                appSystemWindow.Destroy();
                // 入力を許可
                OnInputEnable();
            });
            // 非表示
            window.SetChildActive("Close", false);

            window.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) => {
                m_State.RequestState("migrateCancel");
                appSystemWindow.instance.Disactivate();
            });           
        }
    }

    /// <summary>
    /// 仮ユーザー作成成功.
    /// </summary>
    private void OnSignupSuccess(appNetworkElement elm)
    {
        // レスポンスの取得
        appNetElm_UserSignup.Response resp = elm.GetResponse<appNetElm_UserSignup.Response>();
        // A null response still moves on to the execute request, but stores no signup data.
        if(resp != null)
        {
            // Saves the returned user together with the UUID that was sent in this request.
            appPlayerPrefs.SetSignupData(ref resp.user, m_UUID);
        }

        // 11.Api:：/migration/execute
        SetPhase(Phase.ConnectMigrateExecute);

        // Closes the connecting icon started in OnTouchSignup; the error-begin handler closes it
        // too.
        appUIUtil.CloseConnectingIcon();
        OnInputEnable();
    }

    /// <summary>
    /// 仮ユーザー作成エラー開始.
    /// </summary>
    private void OnSignupErrorBegin()
    {
        // On a request error the icon is closed and the panel hidden; the AtRetry callback set in
        // OnTouchSignup reopens the panel when the request is retried.
        appUIUtil.CloseConnectingIcon();
        CloseUI();
    }

    /// <summary>
    /// 仮ユーザー作成エラー終了.
    /// </summary>
    private void OnSignupErrorEnd(appNetworkElement elm)
    {
        // 入力を許可
        OnInputEnable();
    }

    /// <summary>
    /// 移行：実行成功.
    /// </summary>
    private void OnMigrateExecuteSuccess(appNetworkElement elm)
    {
        // 12.Api:：/migration/check
        SetPhase(Phase.ConnectMigrateCheck);

        // On execute success the flow goes straight to the status check; the response itself is
        // not read.
        appUIUtil.CloseConnectingIcon();
        OnInputEnable();

    }

    /// <summary>
    /// 移行：実行エラー開始.
    /// </summary>
    private void OnMigrateExecuteErrorBegin()
    {
        // Handles an execute error the same way as a signup error: the icon is closed and the
        // panel hidden.
        appUIUtil.CloseConnectingIcon();
        CloseUI();
    }

    /// <summary>
    /// 移行：実行エラー終了.
    /// </summary>
    private void OnMigrateExecuteErrorEnd(appNetworkElement elm)
    {
        // 入力を許可
        OnInputEnable();
    }

    /// <summary>
    /// Every phase change also sets m_State.time and m_State.proc to zero, so time-based checks
    /// such as the URL-scheme timeout count from the change.
    /// </summary>
    private void SetPhase(Phase phase)
    {
        m_Phase = phase;
        m_State.time = 0.0f;
        m_State.proc = 0;
    }

    #region TouchEvent

    /// <summary>
    /// タッチイベント設定.
    /// </summary>
    private void SetupTouchEvent()
    {
        // Sizes the touch table to TouchEvent.MAX, which is 5 and covers ids 0 to 4.
        touchEvent.Initialize((uint)TouchEvent.MAX);

        // プロセスイベント設定.
        touchEvent.SetProcess((uint)View.MAIN, TouchEvent.START_INTENT, OnTouchStartIntent);
        touchEvent.SetProcess((uint)View.MAIN, TouchEvent.CONNECT_SIGNUP, OnTouchSignup);
        touchEvent.SetProcess((uint)View.MAIN, TouchEvent.CONNECT_MIGRATE_EXECUTE, OnTouchMigrateExecute);
        touchEvent.SetProcess((uint)View.MAIN, TouchEvent.CONNECT_MIGRATE_CHECK, OnTouchMigrateCheck);
    }

    private bool OnTouchStartIntent(sysEventController.Message msg)
    {
        // Switching to WaitURLScheme right after opening the URL stops StateMain_Main from calling
        // this again on the next frame; input stays disabled while the wait lasts.
        sysUtilPlugin.OpenURL(URL);
        // スキーマの待機中.
        SetPhase(Phase.WaitURLScheme);
        OnInputDisable();
        return false;
    }

    /// <summary>
    /// サインアップ.
    /// </summary>
    private bool OnTouchSignup(sysEventController.Message msg)
    {
        appNetElm_UserSignup.Request request = new appNetElm_UserSignup.Request();
		// Makes a fresh UUID on each call to this method; m_UUID keeps it for the success handler.
		m_UUID = appPlayerPrefs.MakeUuid();
		request.uuid = m_UUID;
        request.name = "mig_tmp";

        appNetElm_UserSignup signup = new appNetElm_UserSignup(request);
        if(signup != null)
        {
            signup.OnSuccess = OnSignupSuccess;
            signup.OnErrBegin = OnSignupErrorBegin;
            signup.OnError = OnSignupErrorEnd;
            signup.AtRetry = () => {
                OpenUI();
            };

            // Queues the request; its callbacks later move the phase on from WaitConnect.
            appNetwork.instance.RequestAdd(signup);

            appUIUtil.StartConnectingIcon();
            // 入力を無効に
            OnInputDisable();
        }

        // 操作待ちへ
        SetPhase(Phase.WaitConnect);
        

        appSoundManager.instance.PlaySE("btnNext", 1f);
        return false;
    }

    /// <summary>
    /// 移行：実行.
    /// </summary>
    private bool OnTouchMigrateExecute(sysEventController.Message msg)
    {
        // 移行 実行
        // Api:migration
        appNetElm_MigrationExecute execute = new appNetElm_MigrationExecute(new appNetElm_MigrationExecute.Request(){
            uuid =       appPlayerPrefs.GetUuid(),
            token =      appPlayerPrefs.GetMigrateToken(),
        });

        // Sends the execute request with the UUID and migration token read from appPlayerPrefs.
        if (execute != null)
        {
            execute.OnSuccess = OnMigrateExecuteSuccess;
            execute.OnErrBegin = OnMigrateExecuteErrorBegin;
            execute.OnError = OnMigrateExecuteErrorEnd;

            appNetwork.instance.RequestAdd(execute);

            // 入力を無効に
            OnInputDisable();
        }

        // Marks the migration as started at the Execute step; OpenSystemWindowCheckResume branches
        // on GetMigratePhase to resume it.
        appPlayerPrefs.StartMigrate(appPlayerPrefs.MigratePhase.Execute);
        // 操作待ちへ
        SetPhase(Phase.WaitConnect);

        appSoundManager.instance.PlaySE("btnNext", 1f);
        return false;
    }

    /// <summary>
    /// 移行：確認.
    /// </summary>
    private bool OnTouchMigrateCheck(sysEventController.Message msg)
    {
        // Sends the status check with only the migration token, and the status in each response
        // chooses the next phase.
        appNetElm_MigrationCheck check = new appNetElm_MigrationCheck(new appNetElm_MigrationCheck.Request(){
            token =  appPlayerPrefs.GetMigrateToken(),
        });
        check.OnSuccess =   (appNetworkElement elm) => {
            appNetElm_MigrationCheck.Response resp = elm.GetResponse<appNetElm_MigrationCheck.Response>();
            if (resp != null)
            {
                // Success, Failure and Critical end the polling, and each result phase calls
                // EndMigrate before its window opens.
                if (resp.status == appNetElm_MigrationCheck.Response.Status.Success)
                {
                    // 終了
                    m_ConnectInterval = resp.interval;
                    SetPhase(Phase.CompleteMigrate);
                }
                else if (resp.status == appNetElm_MigrationCheck.Response.Status.Failure)
                {
                    // 致命的エラー：リトライ
                    SetPhase(Phase.FailureMigrate);
                    m_ConnectInterval = resp.interval;
                }
                else if (resp.status == appNetElm_MigrationCheck.Response.Status.Critical)
                {
                    // 致命的エラー
                    SetPhase(Phase.CriticalMigrate);
                    m_ConnectInterval = resp.interval;
                }
                else if (resp.status == appNetElm_MigrationCheck.Response.Status.Processing)
                {
                    // 移行中であるため待機
                    m_ConnectStartTime = Time.realtimeSinceStartup;
                    // For a Processing status, for example, an interval of 3 received at 100.0
                    // seconds of real time makes WaitConnectCheck send the next check once
                    // realtimeSinceStartup reaches 103.0.
                    m_ConnectInterval = resp.interval;
                    SetPhase(Phase.WaitConnectCheck);
                }
            }
            // Closes the icon and re-enables input for every response, whatever its status.
            appUIUtil.CloseConnectingIcon();
            // 入力を許可
            OnInputEnable();
        };
        // Handles errors the same way as the signup request: the icon and panel are closed, and
        // the panel is reopened if the request is retried.
        check.OnErrBegin = () => {
            appUIUtil.CloseConnectingIcon();
            CloseUI();
        };
        check.AtRetry = () => {
            OpenUI();
        };
        check.OnError = (appNetworkElement elm) => {
            // 入力を許可
            OnInputEnable();
        };

        // Records Check as the step in progress, and sets the phase to WaitConnect before queuing
        // the request so that StateMain_Main does not send it again.
        appPlayerPrefs.StartMigrate(appPlayerPrefs.MigratePhase.Check);
        // 操作待ちへ
        SetPhase(Phase.WaitConnect);

        appNetwork.instance.RequestAdd(check);
        return false;
    }
    #endregion

    #region setup
    private void SetupButton()
    {
    }
    #endregion


    #region  for UI
    /// <summary>
    /// Activates the loaded panel and plays its open transition unless it is already open. Both
    /// fields used here are created in StateLoad_End, so that step must have run first.
    /// </summary>
    private void OpenUI()
    {
        m_BtnContainer.RootObject.SetActive(true);

        if (!m_OpenClose.IsOpened)
        {
            m_OpenClose.Open();
        }
    }

    /// <summary>
    /// Plays the close transition unless the panel is already closed; the root object stays active.
    /// </summary>
    private void CloseUI()
    {
        if (!m_OpenClose.IsClosed)
        {
            m_OpenClose.Close();
        }
    }

    /// <summary>
    /// Each time at least one second of sysTimerManager.DeltaTime has built up, the dot count steps
    /// through 0, 1, 2, 3 and back to 0. The label therefore reads base, base., base.., base... in
    /// turn.
    /// </summary>
    private void UpdateDot()
    {
        if (m_Label != null)
        {
            m_DotElapse += sysTimerManager.DeltaTime;

            if (m_DotElapse >= 1.0f)
            {
                m_DotNum = (m_DotNum + 1) % 4;

                string s = m_DefaultText;
                for (int i = 0; i < m_DotNum; i++)
                {
                    s += ".";
                }
                m_Label.text = s;

                // Sets the elapsed time back to zero instead of subtracting one second, so any
                // time past the second is dropped.
                m_DotElapse = 0.0f;
            }
        }
    }
    #endregion

    #region StateMachine

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Queues the built-in prefab under the request key maintenance; StateLoad_End reads it
        // back by the same key.
        m_Requests.Add("maintenance", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Title/Panel_Maintenance.prefab"));
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        // 生成後に配置
        m_BtnContainer = appUIUtil.SetupButtonContainer(
            m_Requests.Get("maintenance"),
            GetId()
        );

        // 開閉コントローラ.
        m_OpenClose = new appUiOpenCloseController();
        // Gives the open/close controller the root of the container created just above.
        m_OpenClose.Initialize(m_BtnContainer.RootObject);

        // ボタン配置.
        SetupButton();
        // セットアップUI.
        SetupUI();

        // The panel starts hidden; OpenUI activates it when a request or the resume prompt needs
        // it.
        m_BtnContainer.RootObject.SetActive(false);
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // The open state has nothing to show, so it moves straight to main.
        state.RequestState("main");
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {

    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        base.StateOpen_End(state);
    }


    protected override void StateMain_Begin(sysStateMachine state)
    {
        base.StateMain_Begin(state);
    
        // Uses the constructor's start phase once and then clears it, so a later entry into main
        // starts at StartIntent.
        if (m_StartPhase != Phase.None)
        {
            SetPhase(m_StartPhase);
        }
        else
        {
            SetPhase(Phase.StartIntent);
        }
        m_StartPhase = Phase.None;

        // 入力を許可
        OnInputEnable();

        // Restarts the dot timer from zero on every entry into main.
        m_DotElapse = 0.0f;
    }

    protected override void StateMain_Main(sysStateMachine state)
    {
        // Dots animate on every frame, whatever the phase.
        UpdateDot();

        switch (m_Phase)
        {
            case Phase.StartIntent:
                {
                    // OnTouchStartIntent moves the phase to WaitURLScheme, so this case runs for a
                    // single frame.
                    OnTouchStartIntent(null);
                }
                break;

            case Phase.WaitURLScheme:
                {
                    // Polls on every frame until a result or the timeout changes the phase.
                    MainProc_WaitURLScheme(state);
                }
                break;

            case Phase.RetryConnect:
                {
                    // Each window phase switches to WaitSystemWindow before opening its window, so
                    // the window is created at most once; the window's buttons then set the next
                    // phase.
                    SetPhase(Phase.WaitSystemWindow);
                    OpenSystemWindowCheckResume();
                }
                break;

            case Phase.ConfirmMigrate:
                {
                    SetPhase(Phase.WaitSystemWindow);
                    OpenSystemWindowConfirmMigrate();
                }
                break;

            case Phase.DispNoAccount:
                {
                    SetPhase(Phase.WaitSystemWindow);
                    OpenSystemWindowNoAccount();
                }
                break;

            case Phase.DispMigrated:
                {
                    SetPhase(Phase.WaitSystemWindow);
                    OpenSystemWindowMigrated();
                }
                break;
            case Phase.DispDontGet:
                {
                    SetPhase(Phase.WaitSystemWindow);
                    OpenSystemWindowDontGetToken();
                }
                break;

            case Phase.CompleteMigrate:
                {
                    // ウィンドウが開いてる間は待機
                    if (appSystemWindow.HasInstance())
                    {
                        break;
                    }

                    // Success waits until no system window is open before it closes the panel and
                    // opens its window.
                    CloseUI();

                    appPlayerPrefs.EndMigrate();

                    SetPhase(Phase.WaitSystemWindow);
                    OpenSystemWindowCompleteMigrated();
                }
                break;

            case Phase.FailureMigrate:
                {
                    // Failure and Critical close the panel and call EndMigrate at once, without
                    // waiting for other windows.
                    CloseUI();

                    appPlayerPrefs.EndMigrate();

                    SetPhase(Phase.WaitSystemWindow);
                    OpenSystemWindowFailureMigrated();
                }
                break;

            case Phase.CriticalMigrate:
                { 
                    CloseUI();

                    appPlayerPrefs.EndMigrate();

                    SetPhase(Phase.WaitSystemWindow);
                    OpenSystemWindowCriticalMigrated();
                }
                break;

            case Phase.ConnectSignup:
                {
                    // ウィンドウが開いてる間は待機
                    if (appSystemWindow.HasInstance())
                    {
                        break;
                    }
                    // Reopens the panel so its animated message shows while the signup request
                    // runs.
                    OpenUI();

                    // アクセストークン取得.
                    OnTouchSignup(null);
                }
                break;

            case Phase.ConnectMigrateExecute:
                {
                    // ウィンドウが開いてる間は待機
                    if (appSystemWindow.HasInstance())
                    {
                        break;
                    }
                    // 11.Api:：/migration/execute
                    OnTouchMigrateExecute(null);
                }
                break;

            case Phase.ConnectMigrateCheck:
                {
                    // ウィンドウが開いてる間は待機
                    if (appSystemWindow.HasInstance())
                    {
                        break;
                    }
                    // 12.Api:：/migration/check
                    OnTouchMigrateCheck(null);
                }
                break;

            case Phase.WaitConnectCheck:
                {
                    // 接続間隔
                    float elapse = Time.realtimeSinceStartup - m_ConnectStartTime;
                    // Sends the next check once the interval from the last response has passed
                    // since that Processing response arrived.
                    if (elapse >= m_ConnectInterval)
                    {
                        SetPhase(Phase.ConnectMigrateCheck);
                    }
                }
                break;

            case Phase.End:
                {
                    CloseUI();
                    // Leaves the view through OnTouchReturn; PostEnd then stops later frames from
                    // calling it again.
                    OnTouchReturn(null);

                    SetPhase(Phase.PostEnd);
                }
                break;

            case Phase.PostEnd:
                break;
            // Both waiting phases idle here until a window callback or a network callback sets the
            // next phase.
            case Phase.WaitSystemWindow:
            case Phase.WaitConnect:
                // 操作待ち.
                break;
        }
    }

    protected override void StateMain_End(sysStateMachine state)
    {
        base.StateMain_End(state);
    }

    public void SetResume()
    {
        appDebugMenu.LogWarning("invite view set resume");
    }

    #region    // フェーズごとの通信処理

    /// <summary>
    /// Reads the return of the URL scheme from the PlayerPrefs key migrateProc. A missing key (-1)
    /// or 0 keeps waiting, 1 means the result keys are filled in, and any larger value is an error.
    /// </summary>
    private void MainProc_WaitURLScheme(sysStateMachine state)
    {
        // ロード中の表示
        if (!NGUILoading.HasInstance())
        {
            // Shows a loading overlay while waiting; it is created only once and destroyed as soon
            // as the phase leaves WaitURLScheme.
            NGUILoading.Create("loading", false);
        }

        // URLスキーマから戻っているかチェック
        int flg = PlayerPrefs.GetInt("migrateProc", -1);
        if(flg == 1)
        {
            // 情報を格納
            string token =  PlayerPrefs.GetString("token");
            string name =   WWW.UnEscapeURL( PlayerPrefs.GetString("username") );
            string resp =   PlayerPrefs.GetString("migRes");
            string fid =    PlayerPrefs.GetString("fid");
            // Hands the token, name and fid to appPlayerPrefs before the raw keys are deleted.
            appPlayerPrefs.SetMigrateInfo(token, name, fid);

            // 情報削除
            PlayerPrefs.DeleteKey("token");
            // Deletes all five keys, so a later wait does not act on an old result.
            PlayerPrefs.DeleteKey("username");
            PlayerPrefs.DeleteKey("migrateProc");
            PlayerPrefs.DeleteKey("migRes");
            PlayerPrefs.DeleteKey("fid");

            // For example, a migRes value of "2" equals ((int)ResultType.NoUser).ToString() and
            // selects DispNoAccount.
            if (resp == ((int)ResultType.Success).ToString())
            {
                SetPhase(Phase.ConfirmMigrate);
            }
            else if (resp == ((int)ResultType.NoUser).ToString())
            {
                SetPhase(Phase.DispNoAccount);
            }
            else if (resp == ((int)ResultType.Migrated).ToString())
            {
                SetPhase(Phase.DispMigrated);
            }
            else
            {
                SetPhase(Phase.DispDontGet);
            }
        }
        else if (flg > 1)
        {
            // On the error flag, only migrateProc is cleared before the cannot-get window is
            // shown.
            PlayerPrefs.DeleteKey("migrateProc");
            SetPhase(Phase.DispDontGet);
        }
        // タイムアウト
        else if(state.time > 10.0f)
        {
            // When no flag has appeared after state.time passes 10.0, counted from
            // SetPhase(WaitURLScheme), the return is treated as failed.
            SetPhase(Phase.DispDontGet);
        }

        // ロード終了
        if(m_Phase != Phase.WaitURLScheme)
        {
            if (NGUILoading.HasInstance())
            {
                NGUILoading.Destroy();
            }
        }
    }

    #endregion

    #region

    private void StateMigrateCancel_Begin(sysStateMachine state)
    {

    }

    private void StateMigrateCancel_Main(sysStateMachine state)
    {
        // Steps through the cancel sequence. Step 0 waits until the window that requested the
        // cancel is gone, step 10 opens the notice, and step 20 waits for the notice to close
        // before leaving. Step 30 has no case, so the state idles afterwards.
        switch (state.proc)
        {
            case 0:
                {
                    if (!appSystemWindow.HasInstance())
                    {
                        state.proc = 10;
                    }
                }
                break;
            case 10:
                {
                    OnCancelMigrate();
                    state.proc = 20;
                }
                break;
            case 20:
                {
                    if (!appSystemWindow.HasInstance())
                    {
                        // Returns only after the notice is destroyed, so the view never leaves
                        // with the window still open.
                        OnTouchReturn(null);
                        state.proc = 30;
                    }
                }
                break;
        }
    }

    private void StateMigrateCancel_End(sysStateMachine state)
    {

    }
    #endregion

    #endregion

    #endregion
}
