/*
 * Drives the title screen as a view state machine. The load state builds the title panel, fills in
 * the version and friend-code labels and binds two buttons. The open state plays the open
 * animation with a timed sound schedule and moves to main 0.8 seconds after the panel is fully
 * open, while closing goes to idle at once. Tapping the title label pops this view. The
 * cache-clear button runs three extra states: a Yes/No confirmation, the clearing itself with a
 * loading indicator, and an OK notice, each leading back to main. The clearing and end states poll
 * appSystemWindow.HasInstance before moving on, because both windows go through the same shared
 * system window.
 */
using UnityEngine;

/// <summary>
/// TitleMainView.
/// </summary>
public class appTitleMainView : sysViewBase
{
	/// <summary>
	/// Compared with the open state's timer after that timer is reset on the panel becoming fully
	/// open; StateOpen_Main requests main once the timer passes this value.
	/// </summary>
	private const float OPENED_WAIT_TIME = 0.8f;	// 開ききってから次に遷移するまで待つ時間

	/// <summary>
	/// 開く処理の進行サブステート.
	/// </summary>
	private enum OpenPhase
	{
		/// <summary>
		/// Sub-steps kept in state.proc during the open state: first wait for the open animation,
		/// then wait OPENED_WAIT_TIME before moving to main.
		/// </summary>
		OPEN_WAIT = 0,
		OPENED_WAIT
	}

	// @UITouch.
	private enum TouchEvent
	{
		/// <summary>
		/// Indices into touchEvent's handler table; MAX is the table size given to Initialize and
		/// is not bound to any button.
		/// </summary>
		TOCHECK = 0,
		CACH_CLEAR,
		MAX
	}

	/// <summary>
	/// SEパラメータ.
	/// </summary>
	private class SEParams
	{
		/// <summary>
		/// Time in seconds on the open state's timer at which CheckSE plays se_key; isCalled marks
		/// an entry as already played.
		/// </summary>
		public float elapsedTime = 0.0f;
		public string se_key = string.Empty;
		public bool isCalled = false;

		public SEParams(float time, string key)
		{
			this.elapsedTime = time;
			this.se_key = key;
		}
	}

	// SEリスト.
	private System.Collections.Generic.List<SEParams> m_SEList = new System.Collections.Generic.List<SEParams>();

	// SEパラメータのテーブル.
	private readonly SEParams[] SE_PARAM_TABLE = new SEParams[]
	{
		new SEParams(0.0f, "sTitle01"),
		new SEParams(0.65f, "sTitle03"),
		new SEParams(0.9f, "sTitle04"),
		new SEParams(1.3f, "sTitle05"),
	};

	/// <summary>
	/// Created in StateLoad_End from the loaded Title prefab; its RootObject is the panel under
	/// which the labels, the collider and the open/close controller are looked up.
	/// </summary>
	private appUIButtonContainer m_BtnContainer;    // ボタン
	private appUiOpenCloseController m_OpenClose = null;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public appTitleMainView(string id) : base(id)
	{
	}

	/// <summary>
	/// ビューの初期処理.
	/// </summary>
	/// <param name="controller">ビューコントローラのインスタンス.</param>
	public override void Initialize(sysViewController controller)
	{
		// After the base setup, both touch events get their handlers and three cache-clear states
		// are registered with (int)State.MAIN; they are entered only by name through RequestState.
		base.Initialize(controller);

		// @UITouch.
		this.touchEvent.Initialize((int)TouchEvent.MAX);
		this.touchEvent.SetProcess((int)ExternalEvent.TYPE.UI, TouchEvent.TOCHECK, this.OnTouchToCheckVersion);
		this.touchEvent.SetProcess((int)ExternalEvent.TYPE.UI, TouchEvent.CACH_CLEAR, this.OnCachClear);

		// キャッシュクリアー確認.
		this.m_State.AddState((int)State.MAIN, "cachClearConfirm", this.StateCachClearConfirm_Begin, this.StateCachClearConfirm_Main, null);

		// キャッシュクリアー.
		this.m_State.AddState((int)State.MAIN, "cachClearing", this.StateCachClearing_Begin, this.StateCachClearing_Main, this.StateCachClearing_End);

		// キャッシュクリアー終了.
		this.m_State.AddState((int)State.MAIN, "cachClearEnd", this.StateCachClearEnd_Begin, this.StateCachClearEnd_Main, null);
	}

	/// <summary>
	/// Release this instance.
	/// </summary>
	public override void Release()
	{
		base.Release();

		this.m_BtnContainer.Release();
		this.m_BtnContainer = null;
	}

	/// <summary>
	/// SEイベントの生成.
	/// </summary>
	/// <param name="root">ルートオブジェクト.</param>
	private void SetupSEEvent(GameObject root)
	{
		// Copies the fixed table into the working list and orders it by time; CheckSE scans every
		// entry on each call, so the order only decides which of several due sounds starts first
		// within one call.
		this.m_SEList.AddRange(this.SE_PARAM_TABLE);

		// 時間順に並び替えておく.
		this.m_SEList.Sort(
			(SEParams a, SEParams b) =>
			{
				return a.elapsedTime.CompareTo(b.elapsedTime);
			}
		);
	}

	/// <summary>
	/// キャッシュクリアー確認UI.
	/// </summary>
	private void OnCachClearConfirm()
	{
		// Builds the Yes/No confirmation; every text stays an empty string when localized messages
		// are not valid or a message set is missing, so the window is still shown. Title and
		// message go through appSystemWindow's static setters, while the button labels go into the
		// window's valueList.
		NGUIWindowBase win = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);

		if (win != null)
		{
			// メッセージ.
			string title = string.Empty;
			string msg = string.Empty;
			// YES/NO.
			string yesText = string.Empty;
			string noText = string.Empty;

			if (appLocalMessageParam.isValid == true)
			{
				appMessageParam.MessageSet message_set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "CachClear");

				if (message_set != null)
				{
					title = message_set.GetString("confirmTitle");
					msg = message_set.GetString("confirmMsg");
					msg = appUiEventMessageParse.Parse(msg);
				}

				message_set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");

				if (message_set != null)
				{
					yesText = message_set.GetString("yes");
					noText = message_set.GetString("no");
				}
			}

			appSystemWindow.SetTitleText(title);
			appSystemWindow.SetMessageText(msg);

			win.valueList.SetField("yes", yesText);
			win.valueList.SetField("no", noText);

			// @Window.
			win.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
				{
					// The window is destroyed only in the CLOSED handler; the Yes and No handlers
					// just deactivate it and request the next state.
					appSystemWindow.Destroy();
				});

			win.SetChildActive("Close", false); // window内の何番目かではなくtransformの名前指定.

			// はい.
			win.AddEvent(NGUIWindowBase.EVENT_YES, (NGUIWindowBase.EventDesc desc) =>
				{
					// Yes requests cachClearing while the window may still exist, which is why
					// StateCachClearing_Main waits for HasInstance to turn false before it
					// finishes.
					appSystemWindow.instance.Disactivate();

					// キャッシュクリアーへ遷移.
					this.m_State.RequestState("cachClearing");
				});

			// いいえ.
			win.AddEvent(NGUIWindowBase.EVENT_NO, (NGUIWindowBase.EventDesc desc) =>
				{
					// No returns to main without touching the cache.
					appSystemWindow.instance.Disactivate();

					// メインステートへ.
					this.m_State.RequestState("main");
				});
		}
	}

	/// <summary>
	/// キャッシュクリアー処理終了UI.
	/// </summary>
	private void OnCachClearEnd()
	{
		// Same window pattern as the confirmation but with a single OK button; the OK label is
		// read with one GetString call instead of through a message set.
		NGUIWindowBase win = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);

		if (win != null)
		{
			// メッセージ.
			string title = string.Empty;
			string msg = string.Empty;
			// OK.
			string okText = string.Empty;

			if (appLocalMessageParam.isValid == true)
			{
				appMessageParam.MessageSet message_set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "CachClear");

				if (message_set != null)
				{
					title = message_set.GetString("endTitle");
					msg = message_set.GetString("endMsg");
					msg = appUiEventMessageParse.Parse(msg);
				}

				okText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}

			appSystemWindow.SetTitleText(title);
			appSystemWindow.SetMessageText(msg);

			win.valueList.SetField("ok", okText);

			// @Window.
			win.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
				{
					appSystemWindow.Destroy();
				});

			win.SetChildActive("Close", false); // window内の何番目かではなくtransformの名前指定.

			// OK.
			win.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) =>
				{
					// Main is requested both here, when OK is pressed, and by
					// StateCachClearEnd_Main once the window no longer exists.
					appSystemWindow.instance.Disactivate();

					// メインステートへ.
					this.m_State.RequestState("main");
				});
		}
	}

	/// <summary>
	/// Handler for TapLabel: pops this view from the view controller and plays the button sound.
	/// </summary>
	private bool OnTouchToCheckVersion(sysEventController.Message msg)
	{
		// 前画面に戻る.
		this.viewController.Pop();

		appSoundManager.instance.PlaySE("btnNext", 1.0f);
		return false;
	}

	// キャッシュクリアー.
	private bool OnCachClear(sysEventController.Message msg)
	{
		// システムウインドウが生成済みなら、出来ないようにしておく.
		if (appSystemWindow.HasInstance() == true)
		{
			// While any system window exists, a cache-clear tap is ignored, so a second
			// confirmation is never stacked on an open window.
			return false;
		}

		// キャッシュクリアー確認.
		this.m_State.RequestState("cachClearConfirm");

		appSoundManager.instance.PlaySE("btnNext", 1.0f);
		return false;
	}

	#region StateMachine.
	/// <summary>
	/// 変更ステートの初回コール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateChange(sysStateMachine state)
	{ }

	/// <summary>
	/// ロード ステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// アセット読込み.
		this.m_Requests.Add("Title", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Title/Panel_Title.prefab", null));
	}

	/// <summary>
	/// ロード ステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateLoad_End(sysStateMachine state)
	{
		// ボタン.
		this.m_BtnContainer = appUIUtil.SetupButtonContainer(this.m_Requests.Get("Title"), this.GetId());

		// 開閉UI.
		this.m_OpenClose = new appUiOpenCloseController();
		// m_OpenClose has to exist before the open state, since StateOpen_Begin and StateOpen_Main
		// call it.
		this.m_OpenClose.Initialize(this.m_BtnContainer.RootObject, true);

		// バージョン.
		{ 
			// Both labels are optional: if the prefab lacks one, that label is simply left
			// untouched.
			UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(this.m_BtnContainer.RootObject, "version_label", true);

			if (label != null)
			{
				label.text = "VER." + sysUtilPlugin.GetBundleVersion("1.0.0");
			}
		}

		// フレンドコード.
		{
			UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(this.m_BtnContainer.RootObject, "friendcode_label", true);

			if (label != null)
			{
				// The custom format pads to nine digits with the current culture's group
				// separator, so a friend code of 12345678 shows as "ID:012,345,678" when that
				// separator is a comma.
				label.text = "ID:" + appPlayerPrefs.GetFriendCode().ToString("000,000,000");
			}
		}

		// 新しいボタンの登録方法.
		this.m_BtnContainer.BindButtonToEvent("TapLabel", TouchEvent.TOCHECK);
		// Button names in the prefab are mapped to the TouchEvent indices whose handlers were set
		// in Initialize.
		this.m_BtnContainer.BindButtonToEvent("Btn_cacheClear", TouchEvent.CACH_CLEAR);

		// SE.
		this.SetupSEEvent(this.m_BtnContainer.RootObject);

		// TapLabel のBoxCollider2Dの設定変更.
		BoxCollider2D col2d = GameObjectUtil.FindChildComponentAll<BoxCollider2D>(this.m_BtnContainer.RootObject, "TapLabel", true);

		if (col2d != null)
		{
			// Moves TapLabel's 2D collider up by 280 and enlarges it to 1500 by 1500, so taps well
			// outside the label's own area still trigger TOCHECK.
			col2d.offset = new Vector2(0.0f, 280.0f);
			col2d.size = new Vector2(1500.0f, 1500.0f);
		}
	}

	/// <summary>
	/// オープンステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// Starts the open animation, resets the sub-step, plays any sound due at time zero and
		// enables input right away, so the buttons respond while the panel is still opening.
		this.m_OpenClose.Open();

		state.proc = (int)OpenPhase.OPEN_WAIT;

		// 時間経過とSE.
		this.CheckSE(0.0f);

		// このタイミングから操作可能に.
		this.OnInputEnable();
	}

	/// <summary>
	/// オープンステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// 時間経過とSE.
		this.CheckSE(state.time);

		// CheckSE runs every frame of the open state with state.time. Because that timer is reset
		// to zero when the panel becomes fully open, any entry not yet played is timed from that
		// point. For example, if opening takes 0.5 s, sTitle03 (0.65) has not played yet and
		// sounds 0.65 s after the panel is open.
		switch ((OpenPhase)state.proc)
		{
			// 開ききるのを待つ.
			case OpenPhase.OPEN_WAIT:
				if (this.m_OpenClose.IsOpened == true)
				{
					state.proc = (int)OpenPhase.OPENED_WAIT;
					state.time = 0.0f;
				}
				break;

			// 開ききった後に一定時間待つ.
			case OpenPhase.OPENED_WAIT:
				if (state.time > OPENED_WAIT_TIME)
				{
					state.RequestState("main");
				}
				break;
		}
	}

	/// <summary>
	/// オープンステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateOpen_End(sysStateMachine state)
	{
		// オープン終了.
		this.m_OpenEnd = true;

		// BGM再生(再生中でなければ).
		if (appSoundManager.instance.IsPlayBGM("title") == false)
		{
			// The title BGM is started only if it is not already playing, so an already running
			// title track is not restarted.
			appSoundManager.instance.PlayBGM("title");
		}
	}

	/// <summary>
	/// クローズステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// クローズステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateClose_Main(sysStateMachine state)
	{
		// 子ステートをIDLEにする.
		state.RequestState("idle");
	}

	/// <summary>
	/// クローズステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateClose_End(sysStateMachine state)
	{
		// クローズ終了.
		this.m_CloseEnd = true;
	}

	/// <summary>
	/// メインステートの初回コール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateMain_Begin (sysStateMachine state)
	{
		base.StateMain_Begin (state);
	}

	/// <summary>
	/// メインステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateMain_Main (sysStateMachine state)
	{
	}

	/// <summary>
	/// メインステートの終了時のコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateMain_End (sysStateMachine state)
	{
		base.StateMain_End (state);
	}

	/// <summary>
	/// キャッシュクリアー確認 ステートの初回コール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	private void StateCachClearConfirm_Begin(sysStateMachine state)
	{
		// キャッシュクリアー下地生成.
		this.OnCachClearConfirm();
	}

	/// <summary>
	/// キャッシュクリアー確認 ステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	private void StateCachClearConfirm_Main(sysStateMachine state)
	{
		// Yesが押された場合は、StateCachClearing_Begin(OnCachClearConfirm内の登録処理より実行).
		// noが押された場合は、処理は無し.
	}

	/// <summary>
	/// キャッシュクリアー ステートの初回コール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	private void StateCachClearing_Begin(sysStateMachine state)
	{
		// キャッシュをクリアー.
		Caching.CleanCache();

		// ローディング演出生成.
		if (NGUILoading.HasInstance() == false)
		{
			// The cache is cleared in one call on entering the state; a loading indicator is
			// created only if none exists, and StateCachClearing_End removes it when the state is
			// left.
			NGUILoading.Create("loading", false);
		}
	}

	/// <summary>
	/// キャッシュクリアー ステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	private void StateCachClearing_Main(sysStateMachine state)
	{
		// システムウインドウが生成済みなら、何もしない.
		if (appSystemWindow.HasInstance() == true)
		{
			// Waits while the confirmation window still exists, then moves to cachClearEnd once
			// Caching.ready is true, so the OK notice is only created after the confirmation
			// window is gone.
			return;
		}

		// キャッシュクリアー完了チェック.
		if (Caching.ready == true)
		{
			state.RequestState("cachClearEnd");
		}
	}

	/// <summary>
	/// キャッシュクリアー ステートの終了時のコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	private void StateCachClearing_End(sysStateMachine state)
	{
		// ローディング演出削除.
		if (NGUILoading.HasInstance() == true)
		{
			NGUILoading.Destroy();
		}
	}

	/// <summary>
	/// キャッシュクリアー終了 ステートの初回コール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	private void StateCachClearEnd_Begin(sysStateMachine state)
	{
		// キャッシュクリアー終了下地生成.
		this.OnCachClearEnd();
	}

	/// <summary>
	/// キャッシュクリアー終了 ステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	private void StateCachClearEnd_Main(sysStateMachine state)
	{
		// システムウインドウが無くなったらメインへ.
		if (appSystemWindow.HasInstance() == false)
		{
			// Leaves the end state once the OK window has been destroyed.
			state.RequestState("main");
		}
	}
	#endregion StateMachine.

	// タイムごとにSE再生をチェック.
	private void CheckSE(float elapsedTime)
	{
		// Plays every unplayed entry whose time is at or below elapsedTime. With elapsedTime 1.0
		// and nothing played yet, sTitle01, sTitle03 and sTitle04 would all start in the same call
		// while sTitle05 waits. isCalled is never cleared, so each entry plays at most once per
		// instance.
		for (int i = 0; i < this.m_SEList.Count; i++)
		{
			if (this.m_SEList[i].isCalled == true)
			{
				continue;
			}

			if (this.m_SEList[i].elapsedTime <= elapsedTime)
			{
				appSoundManager.instance.PlaySE(this.m_SEList[i].se_key, 1.0f);
				this.m_SEList[i].isCalled = true;
			}
		}
	}
}
