/*
 * Shows a modal error window for a failed multiplayer session and reports which button closed it.
 * Initialize may drop the Photon connection, pauses everything and pushes a pause entry. When the
 * view opens, the error code picks the window: TIMEOUT gets a retry window with retry and back
 * buttons, and every other code gets an OK window. SetWindowMsg fills in the title and message
 * text. Each button handler stores its choice in m_Button and deactivates the window; when the
 * window closes, the view pops itself and destroys the window. Release undoes the pause and then
 * calls the close callback, which can read the choice through GetButton.
 */
using System;
using UnityEngine;

/// <summary>
/// マルチプレイエラー状態View
/// </summary>
public class appPhotonErrorView : sysViewBase
{
	/// <summary>
	/// Each code selects one title and message pair in SetWindowMsg; NONE falls through to the
	/// default text.
	/// </summary>
	public enum ErrorCode
	{
		NONE = 0,
		DISCONNECT_HOST,
		FAILED_ROOM_JOIN,
		FAILED_ROOM_NONE,
		FAILED_ROOM_CLOSE,
		FAILED_VERSION,
		FAILED,
		TIMEOUT,
	}

	private		enum	TouchEvent	:	int
	{
		RETURN = 0,
		TOGAME,
		MAX,
	}

	private	bool						m_Disconnect		= false;
	/// <summary>
	/// Default used when no code is supplied; the constructors overwrite it.
	/// </summary>
	private	ErrorCode					m_ErrorCode			= ErrorCode.FAILED;
	private	NGUIWindowBase				m_Window			= null;
	private	appSystemWindow.TouchEvent	m_Button			= appSystemWindow.TouchEvent.NONE;
	private	Action<appPhotonErrorView>	m_CloseCallback		= null;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appPhotonErrorView(string id, bool disconnect, ErrorCode code, Action<appPhotonErrorView> closeFunc) : base(id)
	{
		// Decides whether Initialize drops the Photon connection.
		m_Disconnect = disconnect;
		m_ErrorCode = code;
		m_CloseCallback = closeFunc;
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appPhotonErrorView(string id, ErrorCode code, Action<appPhotonErrorView> closeFunc) : base(id)
	{
		// This overload always disconnects.
		m_Disconnect = true;
		m_ErrorCode = code;
		m_CloseCallback = closeFunc;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// 接続を切る
		if (m_Disconnect && appPhotonManager.IsConnected())
		{
			appPhotonManager.instance.Disconnect();
		}

		// Paired with the PauseAll(false) and Pop in Release, so every shown error must be
		// released to resume the game.
		sysPauseProc.PauseAll(true);
		m_PauseProc = sysPauseProc.Push("error");

		// Two handler slots, sized by TouchEvent.MAX.
		touchEvent.Initialize((int)TouchEvent.MAX);

		touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.TOGAME, OnTouchToGame);
	}

	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
		base.Release();

		// The pause is lifted before the callback runs, so the callback runs unpaused and can read
		// m_Button through GetButton.
		sysPauseProc.Pop(m_PauseProc);
		m_PauseProc = sysPauseProc.Default;
		sysPauseProc.PauseAll(false);

		if (m_CloseCallback != null)
		{
			m_CloseCallback(this);
		}

		appSystemWindow.Destroy();
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// 背面描画
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// ボタン取得
	/// </summary>
	public appSystemWindow.TouchEvent GetButton()
	{
		// Stays NONE until a window button handler sets it.
		return m_Button;
	}

	/// <summary>
	/// エラーコード設定
	/// </summary>
	public void SetErrorCode(ErrorCode code)
	{
		m_ErrorCode = code;
	}

	/// <summary>
	/// ウィンドウメッセージ取得
	/// </summary>
	private void SetWindowMsg(NGUIWindowBase window, ErrorCode code)
	{
		// メッセージ
		appMessageParam.MessageSet msg = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "Multi");

		// The message set is looked up once, and each case writes the Title and Msg fields from
		// keys named after the code.
		switch (code)
		{
		case ErrorCode.DISCONNECT_HOST:
			window.valueList.SetField("Title", msg.GetString("errorTitleHost"));
			window.valueList.SetField("Msg", msg.GetString("errorMsgHost"));
			break;
		case ErrorCode.FAILED_ROOM_JOIN:
			window.valueList.SetField("Title", msg.GetString("errorTitleRoomJoin"));
			window.valueList.SetField("Msg", msg.GetString("errorMsgRoomJoin"));
			break;
		case ErrorCode.FAILED_ROOM_NONE:
			window.valueList.SetField("Title", msg.GetString("errorTitleRoomNone"));
			window.valueList.SetField("Msg", msg.GetString("errorMsgRoomNone"));
			break;
		case ErrorCode.FAILED_ROOM_CLOSE:
			window.valueList.SetField("Title", msg.GetString("errorTitleRoomClose"));
			window.valueList.SetField("Msg", msg.GetString("errorMsgRoomClose"));
			break;
		case ErrorCode.FAILED_VERSION:
			window.valueList.SetField("Title", msg.GetString("errorTitleVersion"));
			window.valueList.SetField("Msg", msg.GetString("errorMsgVersion"));
			break;
		case ErrorCode.FAILED:
			window.valueList.SetField("Title", msg.GetString("errorTitleDefault"));
			window.valueList.SetField("Msg", msg.GetString("errorMsgDefault"));
			break;
		case ErrorCode.TIMEOUT:
			window.valueList.SetField("Title", msg.GetString("errorTitleTimeout"));
			window.valueList.SetField("Msg", msg.GetString("errorMsgTimeout"));
			// Only the TIMEOUT case fills the totitle field; that code is the one that opens the
			// retry window.
			window.valueList.SetField("totitle", appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "tohome"));
			break;
		// NONE and any value not listed show the default text.
		default:
			window.valueList.SetField("Title", msg.GetString("errorTitleDefault"));
			window.valueList.SetField("Msg", msg.GetString("errorMsgDefault"));
			break;
		}
	}

	/// <summary>
	/// リターンタッチイベント
	/// </summary>
	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		return false;
	}

	/// <summary>
	/// ゲームへボタンタッチイベント
	/// </summary>
	protected	bool	OnTouchToGame(sysEventController.Message msg)
	{
		return	false;
	}

	/// <summary>
	/// ステート変更
	/// </summary>
	protected override void StateChange(sysStateMachine state)
	{
	}

	/// <summary>
	/// 読み込み
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// 読み込み
	/// </summary>
	protected override void StateLoad_Main(sysStateMachine state)
	{
		// Nothing needs loading, so the view goes straight to idle.
		state.RequestState("idle");
	}

	/// <summary>
	/// 読み込み完了後処理
	/// </summary>
	protected override void StateLoad_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// オープン
	/// </summary>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// A timeout offers a retry, so it uses the RETRY window type; the else branch uses an
		// OK-only window.
		if (m_ErrorCode == ErrorCode.TIMEOUT)
		{
			// システムウィンドウ
			m_Window = appSystemWindow.Create(appSystemWindow.TYPE.RETRY);

			if (m_Window != null)
			{
				// メッセージ設定
				SetWindowMsg(m_Window, m_ErrorCode);

				// 閉じたら呼び出す
				m_Window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
				{
					// When the window closes, the view pops itself off its controller and destroys
					// the system window.
					this.viewController.Pop();
					appSystemWindow.Destroy();
				});

				// どのボタンでも閉じる設定を解除する
				m_Window.SetChildActive("Close", false);

				//リトライボタン
				m_Window.AddEvent(NGUIWindowBase.EVENT_RETRY, delegate(NGUIWindowBase.EventDesc desc)
				{
					appPhotonErrorView view = desc.obj as appPhotonErrorView;
					// desc.obj is the view passed as the last AddEvent argument; presses are
					// ignored while that view is inactive, and a null or differently typed obj is
					// accepted.
					if (view == null || view.isActive)
					{
						// The choice is recorded before deactivating, so it is already set when
						// the closed event and Release follow.
						m_Button = appSystemWindow.TouchEvent.RETRY;
						appSystemWindow.instance.Disactivate();
					}
				}, this);

				//タイトルボタン
				m_Window.AddEvent(NGUIWindowBase.EVENT_BACK, delegate(NGUIWindowBase.EventDesc desc)
				{
					appPhotonErrorView view = desc.obj as appPhotonErrorView;
					if (view == null || view.isActive)
					{
						// The back button is reported as CLOSE.
						m_Button = appSystemWindow.TouchEvent.CLOSE;
						appSystemWindow.instance.Disactivate();
					}
				}, this);
			}
		}
		else
		{
			// システムウィンドウ
			m_Window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);

			if (m_Window != null)
			{
				// メッセージ設定
				SetWindowMsg(m_Window, m_ErrorCode);

				// 閉じたら呼び出す
				m_Window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
				{
					this.viewController.Pop();
					appSystemWindow.Destroy();
				});

				// どのボタンでも閉じる設定を解除する
				m_Window.SetChildActive("Close", false);

				// OKボタン
				m_Window.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate(NGUIWindowBase.EventDesc desc)
				{
					appPhotonErrorView view = desc.obj as appPhotonErrorView;
					if (view == null || view.isActive)
					{
						// The OK button is reported as OK.
						m_Button = appSystemWindow.TouchEvent.OK;
						appSystemWindow.instance.Disactivate();
					}
				}, this);
			}
		}
	}

	/// <summary>
	/// オープンメイン
	/// </summary>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Open finishes at once by moving to the main state.
		state.RequestState("main");
	}

	/// <summary>
	/// オープン完了後処理
	/// </summary>
	protected override void StateOpen_End(sysStateMachine state)
	{
		// Marks opening as finished for the view machinery.
		m_OpenEnd = true;
	}

	/// <summary>
	/// クローズ
	/// </summary>
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// クローズメイン
	/// </summary>
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Closing needs no work, so the view returns directly to idle.
		state.RequestState("idle");
	}

	/// <summary>
	/// クローズ完了後処理
	/// </summary>
	protected override void StateClose_End(sysStateMachine state)
	{
		// Marks closing as finished.
		m_CloseEnd = true;
	}

}
