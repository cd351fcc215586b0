/*
 * Drives one page of the home menu's "other" settings, chosen by the ViewMode given to the
 * constructor. The built-in window prefab is loaded, and the window keyed by WINDOW_KEYS for that
 * mode is activated. The nested helper classes fill their widgets from appPlayerPrefs, and
 * BindEvent routes the page's buttons to TouchEvent ids whose handlers write widget state back to
 * appPlayerPrefs, save it and close the view. Nickname changes go through a network request before
 * closing, while the screen-reverse and download flows run in their own state-machine states that
 * disable input on entry and re-enable it on exit. The decision handlers read widget state through
 * m_UI, which exists only after loading finished and Setup ran.
 */
using System.Collections.Generic;

using UnityEngine;

using XeSys;
using XeSys.Gfx;

/// <summary>
/// その他画面遷移ビュークラス
/// </summary>
public class appHomeOtherWindowView : appUIWindowViewBase
{
	/// <summary>
	/// Built in ObjectsSetup once loading is done. It stays null if the load request was not found,
	/// which is why Update and the input toggles check it.
	/// </summary>
	private UIOtherWindow m_UI;

	/// <summary>
	/// Indexed by (int)ViewMode, so its order must match the enum: SOUND is 0 → "Sound",
	/// DEFAULT_DECK is 8 → "DefaultDeck". A new mode needs a key at the same position, and MAX (9)
	/// has no entry, so using it as an index throws.
	/// </summary>
	private readonly string[] WINDOW_KEYS = new string[]{
		"Sound",
		"NickName",
		"Direction",
		"AutoLock",
		"SafeMode",
		"ScreenReverse",
		"Download",
		"StageSetting",
		"DefaultDeck"
	};

	/// <summary>
	/// モードタイプ
	/// </summary>
	public enum ViewMode
	{
		SOUND = 0,						// 音量変更
		NICK_NAME,						// ニックネーム変更
		DIRECTION,						// エフェクト演出
		AUTO_LOCK,						// 端末スリープ防止
		SAFE_MODE,						// ローエンド端末用モード
		SCREEN_REVERSE,					// 画面反転
		DOWNLOAD,						// ダウンロード
		STAGE_SETTING,					// ステージ設定
		DEFAULT_DECK,					// デフォルトデッキ設定
		MAX,
	}
	/// <summary>
	/// Set by the constructor; the MAX default only holds until then. It selects the window to
	/// activate, the widgets UIOtherWindow builds, the buttons BindEvent wires, and whether the
	/// nickname collider follows input enable and disable.
	/// </summary>
	private ViewMode m_Mode = ViewMode.MAX;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appHomeOtherWindowView(string id, ViewMode mode) : base(id) { m_Mode = mode; }

	/// <summary>
	/// リソースパス
	/// </summary>
	private static readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_OtherWindow.prefab";

	/// <summary>
	/// ウィンドウの起動
	/// </summary>
	protected override NGUIWindowBase ActivateWindow() { return Window.Activate(WINDOW_KEYS[(int)m_Mode]); }

	/// <summary>
	/// タッチイベント
	/// </summary>
	private enum TouchEvent
	{
		/// <summary> 終了 </summary>
		RETURN = 0,
		/// <summary> サウンド調整決定 </summary>
		SOUND_DECISION,
		/// <summary> ニックネーム決定 </summary>
		NICKNAME_DECISION,
		/// <summary> 演出設定決定 </summary>
		DIRECTION_DECISION,
		/// <summary> 端末スリープ防止設定決定 </summary>
		AUTOLOCK_DECISION,
		/// <summary> セーフモード設定決定 </summary>
		SAFE_MODE_DECISION,
		/// <summary> 画面方向設定決定 </summary>
		SCREEN_REVERSE_DECISION,
		/// <summary> 接続終了通知 </summary>
		CONNECT_END,
		/// <summary> ダウンロードサイズ確認 </summary>
		CHECK_DATA_SIZE,
		/// <summary> ダウンロード分割モード切り替え </summary>
		CHANGE_DOWNLOAD_SPLIT,
		/// <summary> ステージ設定決定 </summary>
		STAGE_SETTING_DECISION,
		/// <summary> デフォルトデッキ設定決定 </summary>
		DEFAULT_DECK_DECISION,
		/// <summary>
		/// Used as the handler count passed to touchEvent.Initialize, so new events must go before
		/// it.
		/// </summary>
		MAX,
	};

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		// Base initialization runs first. Handlers are then registered on touchEvent under these
		// ids, and BindEvent later binds buttons to the same ids.
		base.Initialize(controller);

		// タッチイベント初期化
		touchEvent.Initialize((int)TouchEvent.MAX);
		// 終了
		touchEvent.SetProcess(0, TouchEvent.RETURN, new sysEventController.EventProcess(OnTouchClose));
		touchEvent.SetProcess(0, TouchEvent.SOUND_DECISION, new sysEventController.EventProcess(OnSoundDecision));
		touchEvent.SetProcess(0, TouchEvent.NICKNAME_DECISION, new sysEventController.EventProcess(OnNickNameDecision));
		touchEvent.SetProcess(0, TouchEvent.DIRECTION_DECISION, new sysEventController.EventProcess(OnDirectionDecision));
		touchEvent.SetProcess(0, TouchEvent.AUTOLOCK_DECISION, new sysEventController.EventProcess(OnAutoLockDecision));
		touchEvent.SetProcess(0, TouchEvent.SAFE_MODE_DECISION, new sysEventController.EventProcess(OnSafeModeDesision));
		touchEvent.SetProcess(0, TouchEvent.SCREEN_REVERSE_DECISION, new sysEventController.EventProcess(OnScreenReverseDesision));
		touchEvent.SetProcess(0, TouchEvent.CHECK_DATA_SIZE, new sysEventController.EventProcess(OnCheckDownloadSize));
		touchEvent.SetProcess(0, TouchEvent.CHANGE_DOWNLOAD_SPLIT, new sysEventController.EventProcess(OnChangeDownloadMode));
		touchEvent.SetProcess(0, TouchEvent.STAGE_SETTING_DECISION, new sysEventController.EventProcess(OnStageSettingDecision));
		touchEvent.SetProcess(0, TouchEvent.DEFAULT_DECK_DECISION, new sysEventController.EventProcess(OnDefaultDeckDecision));
		// CONNECT_END has no button. It is sent from the nickname request's success callback, so
		// closing goes through the normal event path.
		touchEvent.SetProcess(0, TouchEvent.CONNECT_END, new sysEventController.EventProcess(OnConnectEnd));

		// ステート
		m_State.AddState("screenReverse", new sysStateMachine.StateMethod(StateScreenReverse_Begin), new sysStateMachine.StateMethod(StateScreenReverse_Main), new sysStateMachine.StateMethod(StateScreenReverse_End));
		// Both custom states are entered through m_State.RequestState with these names, and their
		// Begin/End pairs disable and re-enable input.
		m_State.AddState("download", new sysStateMachine.StateMethod(StateDownload_Begin), new sysStateMachine.StateMethod(StateDownload_Main), new sysStateMachine.StateMethod(StateDownload_End));
	}

	/// <summary>
	/// UIセットアップ
	/// </summary>
	private void Setup()
	{
		// Widgets must exist before binding. BindEvent reads the same activated window, and
		// ObjectsSetup also installs the nickname submit callback.
		ObjectsSetup();
		BindEvent();
	}

	/// <summary>
	/// オブジェクトセットアップ
	/// </summary>
	private void ObjectsSetup()
	{
		// UIクラス生成
		m_UI = new UIOtherWindow(m_BtnContainer.RootObject, m_Mode);
		// ニックネーム初期化
		if(m_UI.NickName != null)
		{
			// Prefills the field with the stored player name. The submit callback trims over-long
			// input, as OnNickNameSubmit shows.
			m_UI.NickName.SetValue(appPlayerPrefs.playerData.name);
			m_UI.NickName.SetOnSubmit(OnNickNameSubmit);
		}
		// ステージ設定
		UIStageSetting _stageSetting = m_UI.StageSetting;
		// Only the STAGE_SETTING mode builds this helper, so in other modes this block and the
		// deck block below are skipped.
		if(_stageSetting != null)
		{
			_stageSetting.SetSoloRenderLv(appPlayerPrefs.GetRenderLevel());
			_stageSetting.SetMultiRenderLv(appPlayerPrefs.GetRenderLevelMulti());
		}
		// デフォルトデッキ設定
		UIDefaultDeck _defaultDeck = m_UI.DefaultDeck;
		if(_defaultDeck != null)
		{
			// Passing the stored flag leaves exactly one of the Home/Record toggles on.
			_defaultDeck.SetDefaultIsRecord(appPlayerPrefs.isOpenDeckRecord);
		}
	}

	/// <summary>
	/// イベントをバインド
	/// </summary>
	private void BindEvent()
	{
		const bool isValidInput = true;

		NGUIWindowBase _window = null;
		UIButton _btn = null;

		// サウンド系
		if(m_Mode == ViewMode.SOUND)
		{
			_window = Window.GetWindow(WINDOW_KEYS[0]);
			if(_window != null)
			{
				// Each block looks up the button by name inside the mode's own window, and only
				// the block matching m_Mode runs. A missing window or button leaves that decision
				// unbound.
				_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_window.gameObject, "Btn_Decision", isValidInput);
				if (_btn != null) { m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.SOUND_DECISION, "btnNext"); }
			}
		}

		// ネーム変更系
		if(m_Mode == ViewMode.NICK_NAME)
		{
			_window = Window.GetWindow(WINDOW_KEYS[1]);
			if(_window != null)
			{
				_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_window.gameObject, "Btn_Decision", isValidInput);
				if (_btn != null) { m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.NICKNAME_DECISION, "btnNext"); }
			}
		}

		// 演出設定系
		if(m_Mode == ViewMode.DIRECTION)
		{
			_window = Window.GetWindow(WINDOW_KEYS[2]);
			if(_window != null)
			{
				_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_window.gameObject, "Btn_Decision", isValidInput);
				if (_btn != null) { m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.DIRECTION_DECISION, "btnNext"); }
			}
		}

		// 端末ロック防止
		if(m_Mode == ViewMode.AUTO_LOCK)
		{
			_window = Window.GetWindow(WINDOW_KEYS[3]);
			if(_window != null)
			{
				_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_window.gameObject, "Btn_Decision", isValidInput);
				if (_btn != null) { m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.AUTOLOCK_DECISION, "btnNext"); }
			}
		}
		
		// ローエンド端末用モード
		if(m_Mode == ViewMode.SAFE_MODE)
		{
			_window = Window.GetWindow(WINDOW_KEYS[4]);
			if(_window != null)
			{
				_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_window.gameObject, "Btn_Decision", isValidInput);
				if (_btn != null) { m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.SAFE_MODE_DECISION, "btnNext"); }
			}
		}
		
		// 画面反転
		if(m_Mode == ViewMode.SCREEN_REVERSE)
		{
			_window = Window.GetWindow(WINDOW_KEYS[5]);
			if(_window != null)
			{
				// This page binds its checkbox rather than a decision button. Each press goes to
				// OnScreenReverseDesision and toggles the setting in place without closing.
				_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_window.gameObject, "Checkbox_reverse", isValidInput);
				if (_btn != null) { m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.SCREEN_REVERSE_DECISION, "btnNext"); }
			}
		}

		// ダウンロード
		if(m_Mode == ViewMode.DOWNLOAD)
		{
			_window = Window.GetWindow(WINDOW_KEYS[6]);
			if(_window != null)
			{
				// The download page has two alternative groups, and exactly one is shown according
				// to appPlayerPrefs.isDownloadSplit at bind time.
				GameObject _splitObj = GameObjectUtil.FindChildAll(_window.gameObject, "SplitDownload", isValidInput);
				if(_splitObj != null)
				{
					_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_splitObj, "Btn_isCheck", isValidInput);
					if (_btn != null) { m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.CHECK_DATA_SIZE); }
					// Split mode shows the size-check button (CHECK_DATA_SIZE), and bundle mode
					// below shows the button that switches to split (CHANGE_DOWNLOAD_SPLIT). These
					// are bound without the extra name argument, and their handlers call PlaySE
					// themselves.
					_splitObj.SetActive(appPlayerPrefs.isDownloadSplit == true);
				}

				GameObject _bundleObj = GameObjectUtil.FindChildAll(_window.gameObject, "BundleDownload", isValidInput);
				if(_bundleObj != null)
				{
					_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_bundleObj, "Btn_Change", isValidInput);
					if (_btn != null) { m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.CHANGE_DOWNLOAD_SPLIT); }
					_bundleObj.SetActive(!appPlayerPrefs.isDownloadSplit);
				}
			}
		}

		// ステージ設定
		if(m_Mode == ViewMode.STAGE_SETTING)
		{
			_window = Window.GetWindow(WINDOW_KEYS[7]);
			if(_window != null)
			{
				_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_window.gameObject, "Btn_Decision", isValidInput);
				// Also bound without the extra name argument; OnStageSettingDecision and
				// OnDefaultDeckDecision play "btnNext" themselves.
				if(_btn != null){ m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.STAGE_SETTING_DECISION); }
			}
		}

		// デフォルトデッキ設定
		if(m_Mode == ViewMode.DEFAULT_DECK)
		{
			_window = Window.GetWindow(WINDOW_KEYS[8]);
			if(_window != null)
			{
				_btn = GameObjectUtil.FindChildComponentAll<UIButton>(_window.gameObject, "Btn_Decision", isValidInput);
				if(_btn != null){ m_BtnContainer.BindButtonToEvent(_btn, TouchEvent.DEFAULT_DECK_DECISION); }
			}
		}

		// リターン
		m_BtnContainer.BindButtonToEventArray("Btn_Return", TouchEvent.RETURN);
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		base.Update();

		// m_UI is null until StateLoad_End has run Setup, so the per-frame nickname work is
		// skipped during loading.
		if(m_UI != null)
		{
			m_UI.Update();
		}
	}

	/// <summary>
	/// ロード
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// Stores the request under this view's id so StateLoad_End can fetch it with the same key.
		m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, RESOURCE_PATH));
	}

	/// <summary>
	/// ロード完了待ち
	/// </summary>
	protected override void StateLoad_End(sysStateMachine state)
	{
		// When no request is found, the window object is never set up, m_UI stays null and no
		// buttons are bound. Input is still disabled below.
		sysAssetLoader.RequestInfo _requestInfo = m_Requests.Get(GetId());

		if(_requestInfo != null)
		{
			// The loaded object has to be attached before Setup, since ObjectsSetup builds the
			// widgets from m_BtnContainer.RootObject.
			SetupLoadedWindowObject(_requestInfo);
			Setup();
		}

		// ローディング中は選択できないように
		OnInputDisable();
	}

	/// <summary>
	/// オープン開始
	/// </summary>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		base.StateOpen_Begin(state);
	}

	/// <summary>
	/// 通常
	/// </summary>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
	}

	/// <summary>
	/// 終了
	/// </summary>
	protected override void StateMain_End(sysStateMachine state)
	{
		base.StateMain_End(state);
	}

	/// <summary>
	/// 画面反転ステート開始
	/// </summary>
	private void StateScreenReverse_Begin(sysStateMachine state)
	{
		// Blocks taps while the setting is flipped. StateScreenReverse_End re-enables input when
		// the state is left.
		OnInputDisable();
	}

	/// <summary>
	/// 画面反転ステート更新
	/// </summary>
	private void StateScreenReverse_Main(sysStateMachine state)
	{
		// Runs as a short step sequence over state.proc. Step 0 moves straight to 10, step 10
		// flips and saves the setting, and step 20 requests "main". Step 100 has no case, so
		// nothing runs again before the state changes.
		switch (state.proc)
		{
		case 0:
		{
			state.proc = 10;
		}
		break;
		
		case 10:
		{
			// Each visit inverts the stored flag, so two taps restore it. For example, true
			// becomes false and the check sprite is hidden.
			appPlayerPrefs.ScreenAutoRotate = !appPlayerPrefs.ScreenAutoRotate;
			appPlayerPrefs.SaveOption();
			
			UIScreenReverse _screenReverse = m_UI.ScreenReverse;
			if(_screenReverse != null)
			{
				_screenReverse.SetCheck(appPlayerPrefs.ScreenAutoRotate);
			}
			
			// state.time is reset but not read in this state.
			state.proc = 20;
			state.time = 0.0f;
		}
		break;
		
		case 20:
		{
			// Leaving through "main" triggers StateScreenReverse_End, which re-enables input.
			state.RequestState("main");
			state.proc = 100;
		}
		break;
		}
	}

	/// <summary>
	/// 画面反転終端
	/// </summary>
	private void StateScreenReverse_End(sysStateMachine state)
	{
		OnInputEnable();
	}

	/// <summary>
	/// ダウンロードステート開始
	/// </summary>
	private void StateDownload_Begin(sysStateMachine state)
	{
		// Input stays blocked for the whole download, and StateDownload_End restores it.
		OnInputDisable();
	}

	/// <summary>
	/// ダウンロードステート更新
	/// </summary>
	private void StateDownload_Main(sysStateMachine state)
	{
		// ダウンロード画面がない=ダウンロード完了
		appHomeDownloadView _download = m_ViewController.GetView<appHomeDownloadView>();

		// Called every frame while in this state. The download view pushed by OnBundleDownload
		// being gone from the view controller is taken as completion.
		if(_download == null)
		{
			// 成功時は一括に戻しておく
			appPlayerPrefs.isDownloadSplit = false;
			// After completion the split flag is cleared and saved, so the next time this page
			// opens the bundle group is shown.
			appPlayerPrefs.SaveOption();
			
			// 正常に完了モーダル
			appCommonWindowView _modalView = new appCommonWindowView("downloadEnd", appCommonWindowView.WindowType.SINGLE, false);
			if (_modalView != null)
			{
				string _titleMessage = "ダウンロード完了";
				string _bodyMessage = "ダウンロードが完了しました。";
				string _buttonLabel = "OK";

				appMessageParam.MessageSet _messageParam = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Other", "Download");
				if(_messageParam != null)
				{
					_titleMessage = _messageParam.GetString("doneTitle");
					_bodyMessage = _messageParam.GetString("doneMessage");
				}

				// The OK label always comes from the local common message set. The title and body
				// fall back to the literals above only when the UI message set is missing.
				_buttonLabel = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
				
				_modalView.SetTitle(_titleMessage);
				_modalView.SetMessage(_bodyMessage);
				_modalView.SetButtonLabel(_buttonLabel, 0);
				// Pressing OK on the completion modal calls OnClose, which also closes this
				// settings view.
				_modalView.SetOnSingle(OnClose);
				
				viewController.Push(_modalView.GetId(), _modalView);
			}

			// Requested once completion is detected, and the state change then stops this polling.
			state.RequestState("main");
		}
	}

	/// <summary>
	/// ダウンロードステート終端
	/// </summary>
	private void StateDownload_End(sysStateMachine state)
	{
		OnInputEnable();
	}

	/// <summary>
	/// 戻る
	/// </summary>
	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		// While the on-screen keyboard is up, the back action is ignored; otherwise the base
		// handler runs. Both paths return false.
		if (TouchScreenKeyboard.visible == true)
		{
			return false;
		}
		
		base.OnTouchReturn(msg);
		return false;
	}

	/// <summary>
	/// 音量調整決定
	/// </summary>
	private bool OnSoundDecision(sysEventController.Message msg)
	{
		if(m_UI != null)
		{
			// The sliders already wrote their values to appPlayerPrefs on every change (see
			// UISound), so this only saves them before closing.
			appPlayerPrefs.SaveOption();
		}

		return OnTouchClose(null);
	}

	/// <summary>
	/// ニックネーム決定
	/// </summary>
	private bool OnNickNameDecision(sysEventController.Message msg)
	{
		// Ignored while the keyboard is visible, and empty names are rejected below.
		// UINickName.Update also keeps the button disabled for blank input.
		if(TouchScreenKeyboard.visible == true)
		{
			return false;
		}
		
		string _newName = m_UI.NickName.GetValue();
		if(string.IsNullOrEmpty(_newName))
		{
			return false;
		}

		appNetElm_UserUpdate _elm = new appNetElm_UserUpdate(new appNetElm_UserUpdate.Request() { name = _newName });
		// Runs when the connection ends and restores the input that was disabled at the end of
		// this method.
		_elm.OnCnctEnd = 
		(
			()=>
			{
				OnInputEnable();
			}
		);
		// On a non-null response, the returned user replaces the stored player data and is saved.
		// The shared header is refreshed if present, and CONNECT_END is sent so OnConnectEnd
		// closes the view. A null response leaves the view open.
		_elm.OnSuccess = (appNetworkElement elm) =>
		{
			appNetElm_UserUpdate.Response _response = elm.GetResponse<appNetElm_UserUpdate.Response>();
			
			if(_response != null)
			{
				appPlayerPrefs.playerData = _response.user;
				appPlayerPrefs.SavePlayer();

				// 共通ヘッダーによる反映
				if(appCommonMenuView.instance != null)
				{
					appCommonMenuView.instance.InitializeParam();
				}

				touchEvent.Send(TouchEvent.CONNECT_END);
			}

		};
		appNetwork.instance.RequestAdd(_elm);

		// Disabled after queuing, so the name field and buttons cannot be used while the request
		// is in flight.
		OnInputDisable();
		return false;
	}

	/// <summary>
	/// 演出設定決定
	/// </summary>
	private bool OnDirectionDecision(sysEventController.Message msg)
	{
		UIDirection _direction = m_UI.Direction;
		if(_direction != null)
		{
			// The toggle means effects are shown, while the preference stores whether they are
			// cut, so the value is saved inverted. A checked box gives isCutDirection false,
			// matching how UIDirection set it.
			appPlayerPrefs.isCutDirection = !_direction.GetCheck();
			appPlayerPrefs.SaveOption();
		}

		return OnTouchClose(null);
	}

	/// <summary>
	/// 端末ロック防止決定
	/// </summary>
	private bool OnAutoLockDecision(sysEventController.Message msg)
	{
		UIAutoLock _autoLock = m_UI.AutoLock;
		if(_autoLock != null)
		{
			// Unlike the direction page, the toggle maps directly to the stored flag.
			appPlayerPrefs.isAutoLock = _autoLock.GetCheck();
			appPlayerPrefs.SaveOption();
		}

		return OnTouchClose(null);
	}

	/// <summary>
	/// ローエンド端末用モード決定
	/// </summary>
	private bool OnSafeModeDesision(sysEventController.Message msg)
	{
		UISafeMode _safeMode = m_UI.SafeMode;

		if(_safeMode != null)
		{
			bool _check = _safeMode.GetCheck();
			// Stored through SetSafeMode, the counterpart of the GetSafeMode reader used by
			// UISafeMode.
			appPlayerPrefs.SetSafeMode(_check);
			appPlayerPrefs.SaveOption();
		}

		return OnTouchClose(null);
	}

	/// <summary>
	/// 画面反転モード決定
	/// </summary>
	private bool OnScreenReverseDesision(sysEventController.Message msg)
	{
		UIScreenReverse _screenReverse = m_UI.ScreenReverse;

		// Only requests the state; the flip, save and check update happen in
		// StateScreenReverse_Main, and the view stays open.
		if(_screenReverse != null)
		{
			// ステートリクエスト
			m_State.RequestState("screenReverse");
		}
		return false;
	}

	/// <summary>
	/// ダウンロードサイズ確認
	/// </summary>
	private bool OnCheckDownloadSize(sysEventController.Message msg)
	{
		// SEを鳴らす
		appSoundManager.instance.PlaySE("btnNext");

		// Returns without a modal if the asset system or its downloader is unavailable, after the
		// sound has already played.
		if (appAsset.HasInstance() == false)
		{
			return false;
		}

		sysAssetDownloader _downloader = appAsset.instance.GetDownloader();
		if (_downloader == null)
		{
			return false;
		}

		// With nothing to re-download, the modal offers to switch back to bundle mode. Otherwise
		// it asks to download and quotes the estimated time.
		bool _hasReDownloadFile = _downloader.HasReDownloadFile();
		if (_hasReDownloadFile == false)
		{
			// 確認モーダル
			appCommonWindowView _modalView = new appCommonWindowView("changeModeConfirm", appCommonWindowView.WindowType.DOUBLE, false);
			if (_modalView != null)
			{
				string _titleMessage = "ダウンロードの必要なし";
				string _bodyMessage = "追加でダウンロードが必要なデータはありません。\n一括ダウンロードを有効にしますか？";
				string _buttonLabel1 = "はい";
				string _buttonLabel2 = "いいえ";

				appMessageParam.MessageSet _messageParam = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Other", "Download");
				if(_messageParam != null)
				{
					_titleMessage = _messageParam.GetString("noNeedTitle");
					_bodyMessage = _messageParam.GetString("noNeedMessage");
				}

				// The yes/no labels come from the local common set, while title and body come from
				// the UI set. Each pair keeps its literal fallback independently.
				appMessageParam.MessageSet _localMessageParam = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");

				if(_localMessageParam != null)
				{
					_buttonLabel1 = _localMessageParam.GetString("yes");
					_buttonLabel2 = _localMessageParam.GetString("no");
				}				
				_modalView.SetTitle(_titleMessage);
				_modalView.SetMessage(_bodyMessage);
				_modalView.SetButtonLabel(_buttonLabel1, 0);
				_modalView.SetButtonLabel(_buttonLabel2, 1);
				// Only the left button is given a handler here; it calls OnEnableBundleDownload.
				_modalView.SetOnDoubleLeft(OnEnableBundleDownload);				
				viewController.Push(_modalView.GetId(), _modalView);
			}			
			return false;
		}
		else
		{
			// 確認モーダル
			appCommonWindowView _modalView = new appCommonWindowView("downloadConfirm", appCommonWindowView.WindowType.DOUBLE, false);
			if (_modalView != null)
			{
				string _titleMessage = "データのダウンロード";
				string _bodyMessage = "データのダウンロードを行います。\n通信環境が良好な状態であれば\n<time>程度でダウンロードが可能です。\n※通信環境によってダウンロード時間は異なります。\n良好な通信状況でダウンロードを行ってください。";
				string _buttonLabel1 = "一括ダウンロード";
				string _buttonLabel2 = "キャンセル";

				appMessageParam.MessageSet _localMessageParam = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Other", "Download");
				if(_localMessageParam != null)
				{
					_titleMessage = _localMessageParam.GetString("doTitle");
					_bodyMessage = _localMessageParam.GetString("doMessage");
					_buttonLabel1 = _localMessageParam.GetString("do");
					_buttonLabel2 = _localMessageParam.GetString("return");
				}

				// 数値の差し替え
				string _time = GetDownloadTime(_downloader);
				// The body text carries a "<time>" placeholder, which is replaced with the
				// GetDownloadTime estimate, such as 2 minutes and 30 seconds.
				_bodyMessage = _bodyMessage.Replace("<time>", _time);
				
				_modalView.SetTitle(_titleMessage);
				_modalView.SetMessage(_bodyMessage);
				_modalView.SetButtonLabel(_buttonLabel1, 0);
				_modalView.SetButtonLabel(_buttonLabel2, 1);
				// Choosing the left button starts the download through OnBundleDownload.
				_modalView.SetOnDoubleLeft(OnBundleDownload);
				
				viewController.Push(_modalView.GetId(), _modalView);
			}			
			return false;
		}
	}

	/// <summary>
	/// 一括ダウンロード可能にする
	/// </summary>
	private void OnEnableBundleDownload()
	{
		// 一括ダウンロードON
		appPlayerPrefs.isDownloadSplit = false;
		// Clearing isDownloadSplit selects bundle mode. The OK on the confirmation modal then
		// closes this view via OnClose.
		appPlayerPrefs.SaveOption();
		
		// 完了モーダル
		appCommonWindowView _modalView = new appCommonWindowView("changeConfirm", appCommonWindowView.WindowType.SINGLE, false);
		
		if (_modalView != null)
		{
			string _titleMessage = "ダウンロード設定変更";
			string _bodyMessage = "一括ダウンロードを有効にしました。";
			string _buttonLabel = "OK";

			appMessageParam.MessageSet _messageParam = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Other", "Download");
			if(_messageParam != null)
			{
				_titleMessage = _messageParam.GetString("changeTitle");
				_bodyMessage = _messageParam.GetString("enableBundle");
			}
			
			_modalView.SetTitle(_titleMessage);
			_modalView.SetMessage(_bodyMessage);
			_modalView.SetButtonLabel(_buttonLabel, 0);
			_modalView.SetOnSingle(OnClose);
			viewController.Push(_modalView.GetId(), _modalView);
		}
	}

	/// <summary>
	/// 追加DLのボタンが押された
	/// </summary>
	private void OnBundleDownload()
	{
		// 画面遷移
		appHomeDownloadView _downloadView = new appHomeDownloadView("download");
		// The download view is pushed before the "download" state is requested. StateDownload_Main
		// treats that view's absence as completion, and StateDownload_Begin keeps input disabled
		// until then.
		viewController.Push("download", _downloadView);

		// SEを鳴らす
		appSoundManager.instance.PlaySE("btnNext");

		m_State.RequestState("download");
	}

	/// <summary>
	/// ダウンロードの分割モードへ
	/// </summary>
	private bool OnChangeDownloadMode(sysEventController.Message msg)
	{
		// SEを鳴らす
		appSoundManager.instance.PlaySE("btnNext");

		// 分割モード切り替え
		appPlayerPrefs.isDownloadSplit = true;
		// Sets split mode and saves it. The page's groups are not swapped here, and the modal's OK
		// closes the view through OnClose.
		appPlayerPrefs.SaveOption();

		// 完了モーダル
		appCommonWindowView _modalView = new appCommonWindowView("changeConfirm", appCommonWindowView.WindowType.SINGLE, false);
		
		if (_modalView != null)
		{
			string _titleMessage = "ダウンロード設定変更";
			string _bodyMessage = "分割ダウンロードを有効にしました。";
			string _buttonLabel = "OK";

			appMessageParam.MessageSet _messageParam = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Other", "Download");
			if(_messageParam != null)
			{
				_titleMessage = _messageParam.GetString("changeTitle");
				_bodyMessage = _messageParam.GetString("enableSplit");
			}
			
			_modalView.SetTitle(_titleMessage);
			_modalView.SetMessage(_bodyMessage);
			_modalView.SetButtonLabel(_buttonLabel, 0);
			_modalView.SetOnSingle(OnClose);
			viewController.Push(_modalView.GetId(), _modalView);
		}
		return false;
	}

	/// <summary>
	/// ステージ設定決定
	/// </summary>
	private bool OnStageSettingDecision(sysEventController.Message msg)
	{
		appSoundManager.instance.PlaySE("btnNext");

		UIStageSetting _stageSetting = m_UI.StageSetting;
		if(_stageSetting != null)
		{
			// A checked toggle means low: checked gives LOW, while unchecked or a missing toggle
			// gives HIGH. Solo and multi are stored separately, then saved once.
			appCommonParam.RenderLevel _renderLv = _stageSetting.isSoloRenderLvLow ? 
			appCommonParam.RenderLevel.LOW : appCommonParam.RenderLevel.HIGH;

			appPlayerPrefs.SetRenderLevel(_renderLv);

			_renderLv = _stageSetting.isMultiRenderLvLow ? 
			appCommonParam.RenderLevel.LOW : appCommonParam.RenderLevel.HIGH;

			appPlayerPrefs.SetRenderLevelMulti(_renderLv);

			appPlayerPrefs.SaveOption();
		}
		// This page and the default-deck page leave through OnTouchReturn rather than
		// OnTouchClose.
		return OnTouchReturn(null);
	}

	/// <summary>
	/// デフォルトデッキ設定決定
	/// </summary>
	private bool OnDefaultDeckDecision(sysEventController.Message msg)
	{
		appSoundManager.instance.PlaySE("btnNext");

		UIDefaultDeck _defaultDeck =  m_UI.DefaultDeck;
		if(_defaultDeck != null)
		{
			// The Record toggle's state becomes isOpenDeckRecord; the Home toggle is not read.
			appPlayerPrefs.isOpenDeckRecord = _defaultDeck.isRecordDegfault;
			appPlayerPrefs.SaveOption();
		}

		return OnTouchReturn(null);
	}

	
	/// <summary>
	/// モーダル専用の終了
	/// </summary>
	private void OnClose()
	{
		// Gives the modal callbacks a no-argument method, so closing from a modal follows the same
		// path as the close button.
		OnTouchClose(null);
	}
	
	/// <summary>
	/// 接続終了通知
	/// </summary>
	private bool OnConnectEnd(sysEventController.Message msg)
	{
		// Reached through touchEvent.Send(CONNECT_END) after a successful name update.
		return OnTouchClose(null);
	}

	/// <summary>
	/// ニックネーム入力完了コールバック
	/// </summary>
	private void OnNickNameSubmit(UIInputExt input)
	{
		string _value = input.value;
		// Input at or under the limit is left alone. Longer input is cut to its first
		// USER_NAME_LENGTH_MAX characters and written back; with a limit of 10, a 12-character
		// entry keeps characters 0–9.
		if(_value.Length <= appCommonParam.USER_NAME_LENGTH_MAX)
		{
			return;
		}

		_value = _value.Substring(0, appCommonParam.USER_NAME_LENGTH_MAX);
		input.value = _value;

		// 文字数オーバーのモーダルを表示
		sysViewBase _workViewBase = viewController.GetView("nameLimit");
		// If a "nameLimit" modal already exists, no second one is pushed, though the text was
		// still trimmed.
		if(_workViewBase != null)
		{	// 生成済み
			return;
		}

		// モーダル生成
		appCommonWindowView _modalView = new appCommonWindowView("nameLimit", appCommonWindowView.WindowType.SINGLE, false);
		
		// タイトル文
		string _titleMessage = string.Empty;
		
		// body文面取得
		string _bodyMessage = string.Empty;
		
		// ボタンメッセージ
		string _button = string.Empty;		
		
		// パラメータからモーダルメッセージ取得
		appMessageParam.MessageSet _messageParam = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Title", "PlayerMake");
		// Title and body stay empty if the local message set is missing, since there is no literal
		// fallback here. The modal gets no button callback.
		if (_messageParam != null)
		{
			_titleMessage = _messageParam.GetString("nameLimitTitle");
			_bodyMessage = _messageParam.GetString("nameLimitMsg");
		}
		
		_button = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
		
		// モーダル設定
		_modalView.SetTitle(_titleMessage);
		_modalView.SetMessage(_bodyMessage);
		_modalView.SetButtonLabel(_button, 0);
		
		// モーダルのイベントの設定
		viewController.Push(_modalView.GetId(), _modalView);
	}

	/// <summary>
	/// 有効化
	/// </summary>
	public override void OnInputEnable()
	{
		base.OnInputEnable();

		// Only the nickname page has a collider to follow the input state. It is switched together
		// with base input, so taps on the field are blocked during loading and the name request.
		if(m_Mode == ViewMode.NICK_NAME)
		{
			if(m_UI != null && m_UI.NickName != null)
			{
				m_UI.NickName.SetColliderEnable(true);
			}
		}
	}

	/// <summary>
	/// 無効化
	/// </summary>
	public override void OnInputDisable()
	{
		base.OnInputDisable();

		if(m_Mode == ViewMode.NICK_NAME)
		{
			if(m_UI != null && m_UI.NickName != null)
			{
				m_UI.NickName.SetColliderEnable(false);
			}
		}
	}

	/// <summary>
	/// ファイルダウンロードの概算時間を取得する
	/// </summary>
	private string GetDownloadTime(sysAssetDownloader downloader)
	{
		// Estimates the transfer time from the re-download size and the "download_speed" constant
		// in Mbps. The result is minutes and seconds with localized unit suffixes, and a null
		// downloader yields "0".
		if(downloader == null)
		{
			return "0";
		}

		long _totalSize = downloader.GetReDownloadSize();
		float _speed_bit = appCommonParam.GetConstFloat(appCommonParam.Category.SYSTEM, "download_speed"); // 単位はMBPS
		// 1 Mbps is 1,000,000 bits/s, and dividing by 8 gives 125,000 bytes/s.
		_speed_bit *= 125000.0f;	// 1Mbps ➔ 125000byte/sec

		// 秒
		int _timeSec = (int)(System.Math.Floor((_totalSize / _speed_bit)));
		// Worked example: a speed of 8 gives 1,000,000 bytes/s, so 150,000,000 bytes take 150 s,
		// which is 2 minutes and 30 seconds. Fractional seconds are floored away.
		int _second = _timeSec % 60;
		// 分
		int _minute = _timeSec >= 60 ? Mathf.FloorToInt(_timeSec / 60.0f) : 0;

		string _timeStr = string.Empty;
		// The minute part is omitted under 60 s, so 45 s gives only "45" plus the second suffix.
		// Zero seconds still gives "0" plus the suffix.
		if(_minute > 0)
		{
			_timeStr = _timeStr + _minute.ToString() + appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Time", "minute");
		}
		_timeStr = _timeStr + _second.ToString() + appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Time", "second");

		return _timeStr;
	}

	/// <summary>
	/// 各設定項目クラス
	/// </summary>
	private class UIOtherWindow
	{
		// クラス変数
		private UISound m_Sound;
		/// <summary>
		/// Only the field for the constructor's mode is set, and the others stay null, which is why
		/// callers null-check each accessor. DOWNLOAD has no case, so on that page all of them are
		/// null.
		/// </summary>
		private UINickName m_NickName;
		private UIDirection m_Direction;
		private UIAutoLock m_AutoLock;
		private UISafeMode m_SafeMode;
		private UIScreenReverse m_ScreenReverse;
		private UIStageSetting m_StageSetting;
		private UIDefaultDeck m_DefaultDeck;

		//UIGrid クエリキャッシュ
		private UIGrid[] m_Grids;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UIOtherWindow(GameObject root, ViewMode viewMode)
		{
			// With a null root nothing is built, including m_Grids.
			if(root != null)
			{
				switch(viewMode)
				{
				case ViewMode.SOUND:
				{
					GameObject _window = GameObjectUtil.FindChildAll(root, "SoundWindow", true);
					m_Sound = new UISound(_window);
				}
				break;

				case ViewMode.NICK_NAME:
				{
					GameObject _window = GameObjectUtil.FindChildAll(root, "NickNameWindow", true);
					m_NickName = new UINickName(_window);
				}
				break;

				case ViewMode.DIRECTION:
				{
					GameObject _window = GameObjectUtil.FindChildAll(root, "DirectionWindow", true);
					m_Direction = new UIDirection(_window);
				}
				break;

				case ViewMode.AUTO_LOCK:
				{
					GameObject _window = GameObjectUtil.FindChildAll(root, "AutoLockWindow", true);
					m_AutoLock = new UIAutoLock(_window);
				}
				break;

				case ViewMode.SAFE_MODE:
				{
					GameObject _window = GameObjectUtil.FindChildAll(root, "SafeModeWindow", true);
					m_SafeMode = new UISafeMode(_window);
				}
				break;

				case ViewMode.SCREEN_REVERSE:
				{
					GameObject _window = GameObjectUtil.FindChildAll(root, "ScreenReverseWindow", true);
					m_ScreenReverse = new UIScreenReverse(_window);
				}
				break;

				case ViewMode.STAGE_SETTING:
				{
					GameObject _window = GameObjectUtil.FindChildAll(root, "StageSettingWindow", true);
					m_StageSetting = new UIStageSetting(_window);
				}
				break;

				case ViewMode.DEFAULT_DECK:
				{
					GameObject _window = GameObjectUtil.FindChildAll(root, "DefaultDeckWindow", true);
					m_DefaultDeck = new UIDefaultDeck(_window);
				}
				break;
				}

				// The true argument includes inactive children, so grids in hidden sub-windows are
				// cached too.
				m_Grids = root.GetComponentsInChildren<UIGrid>(true);
			}
		}

		public UISound Sound { get { return m_Sound; } }
		public UINickName NickName { get { return m_NickName; } }
		public UIDirection Direction { get { return m_Direction; } }
		public UIAutoLock AutoLock { get { return m_AutoLock; } }
		public UISafeMode SafeMode { get { return m_SafeMode; } }
		public UIScreenReverse ScreenReverse { get { return m_ScreenReverse; } }
		public UIDefaultDeck DefaultDeck { get { return m_DefaultDeck; } }
		public UIStageSetting StageSetting { get { return m_StageSetting; } }

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			// Only the nickname page needs per-frame work, which keeps the decision button and
			// guide label in step with the text.
			if(m_NickName != null)
			{
				m_NickName.Update();
			}
		}

		/// <summary>
		/// Gridの再配置
		/// </summary>
		public void Reposition()
		{
			// Calls Reposition on each grid cached by the constructor.
			foreach(UIGrid _grid in m_Grids)
			{
				_grid.Reposition();
			}
		}
	}
	
	/// <summary>
	/// サウンド管理用クラス
	/// </summary>
	private class UISound
	{
		/// <summary>
		/// Both sliders start from the stored volumes and write back on every change. Volumes
		/// therefore take effect before the decision button is pressed, and OnSoundDecision only
		/// saves.
		/// </summary>
		private UISlider m_BGM;
		private UISlider m_SE;

		public UISound(GameObject root)
		{
			if(root != null)
			{
				// BGM
				GameObject _target = GameObjectUtil.FindChildAll(root, "BGM", true);
				if(_target != null)
				{
					// スライダー
					m_BGM = GameObjectUtil.FindChildComponentAll<UISlider>(_target, "Slider", true);
					if(m_BGM != null)
					{
						// 初期値設定
						m_BGM.value = appPlayerPrefs.GetBgmVolume();

						// コールバック設定
						m_BGM.onChange.Add(new EventDelegate(
							()=>
							{
								appPlayerPrefs.SetBgmVolume(m_BGM.value);
							}
						));
					}
				}

				// SE
				_target = GameObjectUtil.FindChildAll(root, "SE", true);
				if(_target != null)
				{
					// スライダー
					m_SE = GameObjectUtil.FindChildComponentAll<UISlider>(_target, "Slider", true);
					if(m_SE != null)
					{
						// 初期値設定
						m_SE.value = appPlayerPrefs.GetSeVolume();

						// コールバック設定
						m_SE.onChange.Add(new EventDelegate(
							()=>
							{
								appPlayerPrefs.SetSeVolume(m_SE.value);
							}
						));
					}
				}
			}
		}

		public float GetBGMVolume()
		{
			// Reports full volume (1.0) when the slider was not found.
			return m_BGM != null ? m_BGM.value : 1.0f;
		}
		
		public float GetSEVolume()
		{
			return m_SE != null ? m_SE.value : 1.0f;
		}
	}

	/// <summary>
	/// ニックネーム変更管理用クラス
	/// </summary>
	private class UINickName
	{
		/// <summary>
		/// m_Btn is the page's decision button, enabled or disabled here each frame. BindEvent
		/// separately binds the same button name to the touch event.
		/// </summary>
		private UIInputExt m_Input;
		private UIButton m_Btn;
		private GameObject m_Guide;
		private Collider2D m_Collider;

		public UINickName(GameObject root)
		{
			// 入力欄設定
			m_Input = GameObjectUtil.FindChildComponentAll<UIInputExt>(root, "Input", true);
			if(m_Input != null)
			{
				// Assigning a new list replaces any onChange handlers on the input, leaving
				// CheckName as the only one.
				List<EventDelegate> _changeEvs = new List<EventDelegate>();
				_changeEvs.Add(new EventDelegate(CheckName));
				m_Input.onChange = _changeEvs;
			}

			// ボタン設定
			m_Btn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_Decision", true);

			// ガイドラベル
			m_Guide = GameObjectUtil.FindChildAll(root, "GuideLabel", true);

			// 入力初期化用のコライダー
			m_Collider = m_Input != null ? m_Input.GetComponent<Collider2D>() : null;
		}

		/// <summary>
		/// 文字チェック
		/// </summary>
		public void CheckName()
		{
			if(m_Input == null)
			{
				return;
			}

			// Becomes true once the text has reached the input's characterLimit. The flag and text
			// go to appUIUtil.CheckJsonString, and its result is written back.
			bool _isMaxCharacter = false;
			if(string.IsNullOrEmpty(m_Input.value) == false)
			{
				_isMaxCharacter = m_Input.value.Length >= m_Input.characterLimit;
			}

			// 文字置き換え
			string _newName = appUIUtil.CheckJsonString(m_Input.value, _isMaxCharacter);
			m_Input.value = _newName;
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			if(m_Input != null && m_Btn != null)
			{
				// 入力文字が空白でないかチェック
				bool _isValidName = appUIUtil.CheckValidStringBlank(m_Input.value);
				// The button is enabled only for a name that passes CheckValidStringBlank, and it
				// is written only when the state differs.
				if(m_Btn.isEnabled != _isValidName)
				{
					m_Btn.isEnabled = _isValidName;
				}

				// ガイドラベルの表示
				if(m_Guide != null && m_Guide.activeSelf == _isValidName)
				{
					// The guide label works the other way: shown while the name is invalid and
					// hidden once it is valid. It is switched only when its current state is
					// wrong.
					m_Guide.SetActive(!_isValidName);
				}
			}
		}

		/// <summary>
		/// 名前の設定
		/// </summary>
		public void SetValue(string value)
		{
			if(m_Input != null)
			{
				m_Input.value = value;
				// 表示への反映
				m_Input.UpdateLabel();
			}
		}

		/// <summary>
		/// コライダーのオン・オフ
		/// </summary>
		public void SetColliderEnable(bool isEnable)
		{
			if(m_Collider != null)
			{
				m_Collider.enabled = isEnable;
			}
		}

		/// <summary>
		/// 送信イベントの登録
		/// </summary>
		public void SetOnSubmit(System.Action<UIInputExt> method)
		{
			if(m_Input != null)
			{
				List<EventDelegate> _submitEvs = new List<EventDelegate>();
				_submitEvs.Add(new EventDelegate(
					()=>
					{
						// The closure hands the input itself to the callback, which can then read
						// and rewrite its value, as OnNickNameSubmit does.
						method(m_Input);
					}
				));
				// Replaces any existing onSubmit handlers with this single one.
				m_Input.onSubmit = _submitEvs;
			}
		}

		/// <summary>
		/// UIからネームを取得
		/// </summary>
		public string GetValue()
		{
			// Returns an empty string when the input was not found, and OnNickNameDecision rejects
			// that.
			return m_Input != null ? m_Input.value : string.Empty;
		}
	}

	/// <summary>
	/// 演出設定変更管理用クラス
	/// </summary>
	private class UIDirection
	{ 
		private UIToggle m_Toggle;

		public UIDirection(GameObject root)
		{
			if(root != null)
			{
				m_Toggle = GameObjectUtil.FindChildComponentAll<UIToggle>(root, "CheckBox", true);
			}
			
			// 初期値設定
			if(m_Toggle != null)
			{
				// Checked means effects are shown, the inverse of isCutDirection;
				// OnDirectionDecision inverts again when saving.
				m_Toggle.value = (!appPlayerPrefs.isCutDirection);
			}
		}
		
		/// <summary>
		/// チェック状態を設定
		/// </summary>
		public void SetCheck(bool check)
		{
			if(m_Toggle != null)
			{
				m_Toggle.value = check;
			}
		}

		/// <summary>
		/// チェックが変更されたときのイベントデリゲートを設定
		/// </summary>
		public void SetOnCheck(EventDelegate ev)
		{
			if(m_Toggle != null)
			{
				m_Toggle.onChange.Add(ev);
			}
		}

		/// <summary>
		/// チェック状態を取得
		/// </summary>
		public bool GetCheck()
		{
			return m_Toggle != null ? m_Toggle.value : false;
		}
	}

	/// <summary>
	/// 端末スリープ防止機能変更管理用クラス
	/// </summary>
	private class UIAutoLock
	{ 
		private UIToggle m_Toggle; 

		public UIAutoLock(GameObject root)
		{
			if(root != null)
			{
				m_Toggle = GameObjectUtil.FindChildComponentAll<UIToggle>(root, "CheckBox", true);
			}
			
			// 初期値設定
			if(m_Toggle != null)
			{
				// Here the toggle mirrors isAutoLock directly.
				m_Toggle.value = appPlayerPrefs.isAutoLock;
			}
		}
		
		/// <summary>
		/// チェック状態を設定
		/// </summary>
		public void SetCheck(bool check)
		{
			if(m_Toggle != null)
			{
				m_Toggle.value = check;
			}
		}

		/// <summary>
		/// チェックが変更されたときのイベントデリゲートを設定
		/// </summary>
		public void SetOnCheck(EventDelegate ev)
		{
			if(m_Toggle != null)
			{
				m_Toggle.onChange.Add(ev);
			}
		}

		/// <summary>
		/// チェック状態を取得
		/// </summary>
		public bool GetCheck()
		{
			return m_Toggle != null ? m_Toggle.value : false;
		}
	}	

	/// <summary>
	/// セーフモード変更管理用クラス
	/// </summary>
	private class UISafeMode
	{ 
		private UIToggle m_Toggle; 

		public UISafeMode(GameObject root)
		{
			if(root != null)
			{
				m_Toggle = GameObjectUtil.FindChildComponentAll<UIToggle>(root, "CheckBox", true);
			}
			
			// 初期値設定
			if(m_Toggle != null)
			{
				// Reads through GetSafeMode, matching SetSafeMode in the save handler.
				m_Toggle.value = appPlayerPrefs.GetSafeMode();
			}
		}
		
		/// <summary>
		/// チェック状態を設定
		/// </summary>
		public void SetCheck(bool check)
		{
			if(m_Toggle != null)
			{
				m_Toggle.value = check;
			}
		}

		/// <summary>
		/// チェックが変更されたときのイベントデリゲートを設定
		/// </summary>
		public void SetOnCheck(EventDelegate ev)
		{
			if(m_Toggle != null)
			{
				m_Toggle.onChange.Add(ev);
			}
		}

		/// <summary>
		/// チェック状態を取得
		/// </summary>
		public bool GetCheck()
		{
			return m_Toggle != null ? m_Toggle.value : false;
		}
	}

	/// <summary>
	/// 画面反転変更管理用クラス
	/// </summary>
	private class UIScreenReverse
	{ 
		/// <summary>
		/// This page has no toggle: the check state is whether the sprite's GameObject is active.
		/// StateScreenReverse_Main sets it after flipping the preference.
		/// </summary>
		private UISprite m_Check; 

		public UIScreenReverse(GameObject root)
		{
			if(root != null)
			{
				m_Check = GameObjectUtil.FindChildComponentAll<UISprite>(root, "check", true);

				if(m_Check != null)
				{
					m_Check.gameObject.SetActive(appPlayerPrefs.ScreenAutoRotate);
				}
			}
			
		}
		
		/// <summary>
		/// チェック状態を設定
		/// </summary>
		public void SetCheck(bool check)
		{
			if(m_Check != null)
			{
				m_Check.gameObject.SetActive(check);
			}
		}

		/// <summary>
		/// チェック状態を取得
		/// </summary>
		public bool GetCheck()
		{
			if(m_Check != null)
			{
				// Uses activeSelf, the object's own flag, regardless of whether its parents are
				// visible.
				return m_Check.gameObject.activeSelf;
			}
			return false;
		}
	}	

	/// <summary>
	/// ステージ設定管理用クラス
	/// </summary>
	private class UIStageSetting
	{
		/// <summary>
		/// Each toggle lives under its own group object, and checked means the low render level.
		/// </summary>
		private UIToggle m_Solo;
		private UIToggle m_Multi;

		public UIStageSetting(GameObject root)
		{
			// Returning early leaves both toggles null, so both getters report false and the save
			// handler stores HIGH.
			if(root == null)
			{
				return;
			}
			// ソロ
			GameObject _obj = GameObjectUtil.FindChildAll(root, "SoloObj", true);
			
			if(_obj != null)
			{
				m_Solo = GameObjectUtil.FindChildComponentAll<UIToggle>(_obj, "CheckBox", true);
			}

			// マルチ
			_obj = GameObjectUtil.FindChildAll(root, "MultiObj", true);
			
			if(_obj != null)
			{
				m_Multi = GameObjectUtil.FindChildComponentAll<UIToggle>(_obj, "CheckBox", true);
			}
		}

		/// <summary>
		/// ソロのレンダー設定
		/// </summary>
		public bool isSoloRenderLvLow
		{
			get
			{
				return m_Solo != null ? m_Solo.value : false;
			}
		}

		/// <summary>
		/// マルチのレンダー設定
		/// </summary>
		public bool isMultiRenderLvLow
		{
			get
			{
				return m_Multi != null ? m_Multi.value : false;
			}
		}

		/// <summary>
		/// ソロのレンダー設定適用
		/// </summary>
		public void SetSoloRenderLv(appCommonParam.RenderLevel renderLv)
		{
			if(m_Solo != null)
			{
				// LOW gives a checked toggle; any other level leaves it unchecked.
				m_Solo.value = renderLv == appCommonParam.RenderLevel.LOW;
			}
		}

		/// <summary>
		/// マルチのレンダー設定適用
		/// </summary>
		public void SetMultiRenderLv(appCommonParam.RenderLevel renderLv)
		{
			if(m_Multi != null)
			{
				m_Multi.value = renderLv == appCommonParam.RenderLevel.LOW;
			}
		}
	}

	

	/// <summary>
	/// デフォルトデッキ設定管理用クラス
	/// </summary>
	private class UIDefaultDeck
	{
		/// <summary>
		/// The Home and Record toggles are set as a pair, so exactly one is checked after
		/// SetDefaultIsRecord.
		/// </summary>
		private UIToggle m_Home;
		private UIToggle m_Record;

		public UIDefaultDeck(GameObject root)
		{
			if(root != null)
			{
				GameObject _obj = GameObjectUtil.FindChildAll(root, "HomeDeckObj", true);
				m_Home = _obj != null ? GameObjectUtil.FindChildComponentAll<UIToggle>(_obj, "CheckBox", true) : null;

				_obj = GameObjectUtil.FindChildAll(root, "RecordDeckObj", true);
				m_Record = _obj != null ? GameObjectUtil.FindChildComponentAll<UIToggle>(_obj, "CheckBox", true) : null;
			}
			
		}

		/// <summary>
		/// ホームの編成が選択されているか
		/// </summary>
		public bool isHomeDefault
		{
			get
			{
				return m_Home != null ? m_Home.value : false;
			}
		}

		/// <summary>
		/// データ編成が選択されているか
		/// </summary>
		public bool isRecordDegfault
		{
			get
			{
				return m_Record != null ? m_Record.value : false;
			}
		}

		/// <summary>
		/// デフォルトがデータ編成
		/// </summary>
		public void SetDefaultIsRecord(bool isRecord)
		{
			const bool isInvert = true;
			if(m_Home != null)
			{
				m_Home.value = !isRecord;
			}
			
			if(m_Record != null)
			{
				// isInvert is the constant true, so this equals isRecord. True gives Record on and
				// Home off; false gives Record off and Home on.
				m_Record.value = isRecord == isInvert;
			}
		}

	}
}
