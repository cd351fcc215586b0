/*
 * Shows the maintenance screen and polls the server until maintenance ends, then hands control
 * back to the title. The main state runs numbered steps in state.proc. Step 0 requests
 * appNetElm_CheckMaintenance every CONNECT_INTERVAL and animates trailing dots on the message
 * label. A successful request moves to step 10 and closes the panel, step 20 shows an OK notice
 * once the panel is closed, and the notice's handlers move to step 40. Step 40 sends
 * MAINTENANCE_END, whose handler replaces this view with a new title root view.
 */
using UnityEngine;

/// <summary>
/// TitleMaintenanceView.
/// </summary>
public class appTitleMaintenanceView : sysViewBase
{
	/// <summary>
	/// Interval between maintenance checks, in the units returned by
	/// sysUtilPlugin.GetSystemClockElapse.
	/// </summary>
	private const int CONNECT_INTERVAL = 1800;

	// @UITouch.
	private enum TouchEvent
	{
		MAINTENANCE_END = 0,
		MAX
	}

	private appUIButtonContainer m_BtnContainer;    // ボタン
	private appUiOpenCloseController m_OpenClose = null;

	/// <summary>
	/// Seconds since the dots last changed; m_DotNum is the current dot count, cycling from 0 to 3.
	/// </summary>
	private float m_DotElapse = 0.0f;
	private int m_DotNum = 0;

	/// <summary>
	/// Clock reading at the last request; it is set in StartConnect and preset to -CONNECT_INTERVAL
	/// on entering main.
	/// </summary>
	private long m_ConnectSystemTime = 0;
	private appNetworkElement m_Api = null;	// メンテ中かをチェックするAPI.
	private UILabel m_Label = null;
	/// <summary>
	/// Holds the label's original text, so each dot update rebuilds from it instead of appending to
	/// the previous result.
	/// </summary>
	private string m_DefaultText = string.Empty;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public appTitleMaintenanceView(string id) : base(id)
	{
	}

	/// <summary>
	/// ビューの初期処理.
	/// </summary>
	/// <param name="controller">ビューコントローラのインスタンス.</param>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		this.SetupUITouchEvent();
	}

	/// <summary>
	/// Release this instance.
	/// </summary>
	public override void Release()
	{
		base.Release();

		if (this.m_BtnContainer != null)
		{
			this.m_BtnContainer.Release();
			this.m_BtnContainer = null;
		}
	}

	/// <summary>
	/// UIイベントの生成.
	/// </summary>
	private void SetupUITouchEvent()
	{
		this.touchEvent.Initialize((int)TouchEvent.MAX);

		this.touchEvent.SetProcess((int)ExternalEvent.TYPE.UI, TouchEvent.MAINTENANCE_END, this.OnTouchMaintenanceEnd);
	}

	/// <summary>
	/// Sets isMaintenance to false, pops this view and pushes a new appTitleRootView with the id
	/// titleRoot.
	/// </summary>
	private bool OnTouchMaintenanceEnd(sysEventController.Message msg)
	{
		// 起動時のバージョンチェックを行わないように.
		appPlayerPrefs.isMaintenance = false;

		// Titleへ.
		this.viewController.Pop();
		this.viewController.Push("titleRoot", new appTitleRootView("titleRoot"));

		return false;
	}

	/// <summary>
	/// ボタンの登録.
	/// </summary>
	private void SetupButton()
	{}

	/// <summary>
	/// UIの生成.
	/// </summary>
	private void SetupUI()
	{
		if (this.m_BtnContainer != null && this.m_BtnContainer.RootObject != null)
		{
			this.m_Label = GameObjectUtil.FindChildComponentAll<UILabel>(this.m_BtnContainer.RootObject, "Msg", true);
			// Read once during setup; the dot animation in StateMain_Main appends its dots to this
			// text.
			this.m_DefaultText = this.m_Label.text;

			// 過去共有の img の方が問題が少ないので、一旦 img を使用する.
			UI2DSprite sp = GameObjectUtil.FindChildComponentAll<UI2DSprite>(this.m_BtnContainer.RootObject, "sprite", true);

			if (sp != null)
			{
				sp.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// ロード ステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// アセット読込み.
		this.m_Requests.Add("maintenance", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Title/Panel_Maintenance.prefab", null));
	}

	/// <summary>
	/// ロード ステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateLoad_End(sysStateMachine state)
	{
		// ボタン.
		this.m_BtnContainer = appUIUtil.SetupButtonContainer(this.m_Requests.Get("maintenance"), this.GetId());

		// 開閉UI.
		this.m_OpenClose = new appUiOpenCloseController();
		// The panel is hidden at the end of loading, shown when the open state begins and hidden
		// again in StateClose_End.
		this.m_OpenClose.Initialize(this.m_BtnContainer.RootObject);

		// ボタン.
		this.SetupButton();

		// 見た目.
		this.SetupUI();

		// 表示OFF.
		this.m_BtnContainer.RootObject.SetActive(false);
	}

	/// <summary>
	/// オープンステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// 表示ON.
		this.m_BtnContainer.RootObject.SetActive(true);

		// 開く.
		this.m_OpenClose.Open();
	}

	/// <summary>
	/// オープンステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateOpen_Main(sysStateMachine state)
	{	
		// Main is requested as soon as the open animation finishes, with no extra wait.
		if (this.m_OpenClose.IsOpened == true)
		{
			// メインへ.
			state.RequestState("main");
		}
	}

	/// <summary>
	/// オープンステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateOpen_End(sysStateMachine state)
	{
		base.StateOpen_End(state);
	}

	/// <summary>
	/// クローズステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateClose_Begin(sysStateMachine state)
	{
		// Close is started only if the panel is not already closed, for example by the success
		// callback in StartConnect.
		if (this.m_OpenClose.IsClosed == false)
		{
			this.m_OpenClose.Close();
		}
	}

	/// <summary>
	/// クローズステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Goes idle only after the close animation has finished.
		if (this.m_OpenClose.IsClosed == true)
		{
			// 子StateをIDLEに.
			state.RequestState("idle");
		}
	}

	/// <summary>
	/// クローズステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateClose_End(sysStateMachine state)
	{
		// クローズ終了.
		this.m_CloseEnd = true;

		// 表示OFF.
		this.m_BtnContainer.RootObject.SetActive(false);
	}

	/// <summary>
	/// メインステートの初回コール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		// ボタン操作可能に.
		this.OnInputEnable();

		// The preset makes the first check start on the first main frame: for a clock reading of
		// 500, elapse is 500 - (-1800) = 2300, which is at least 1800.
		this.m_ConnectSystemTime = -CONNECT_INTERVAL;
		this.m_DotElapse = 0.0f;
	}

	/// <summary>
	/// メインステートのコール関数.
	/// </summary>
	/// <param name="state">実行しているstate.</param>
	protected override void StateMain_Main(sysStateMachine state)
	{
		base.StateMain_Main(state);

		switch (state.proc)
		{
			// データチェック.
			case 0:
				// app通信チェック.
				long elapse = sysUtilPlugin.GetSystemClockElapse() - this.m_ConnectSystemTime;

				// While in step 0, a new request starts each time the interval has passed since
				// the previous one, whether or not that one has answered; m_Api is replaced each
				// time.
				if (elapse >= CONNECT_INTERVAL)
				{
					// 通信開始.
					this.StartConnect();
				}

				// ドットアニメーション.
				if (this.m_Label != null)
				{
					this.m_DotElapse += sysTimerManager.DeltaTime;

					if (this.m_DotElapse >= 1.0f)
					{
						// Masking with 3 wraps the count, so 3 + 1 = 4 becomes 0 and the label
						// cycles from zero to three dots, changing once at least a second has
						// passed.
						this.m_DotNum = ((this.m_DotNum + 1) & 3);

						string tmp_dot = this.m_DefaultText;

						for (int i = 0; i < this.m_DotNum; i++)
						{
							tmp_dot += ".";
						}

						this.m_Label.text = tmp_dot;

						this.m_DotElapse = 0.0f;
					}
				}
				break;

			// メンテ終了後.
			case 10:
				// メンテ終了UIを閉じる、開くがまたいだらTitleRootに遷移.
				if (this.m_OpenClose.IsClosed == true)
				{
					state.proc = 20;
				}
				break;

			case 20:
				// メンテ終了したら
				NGUIWindowBase win = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);

				if (win != null)
				{
					// OK.
					string okText = string.Empty;

					if (appLocalMessageParam.isValid == true)
					{
						okText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");

						win.valueList.SetField("ok", okText);
					}

					// メッセージ.
					appMessageParam.MessageSet message_set = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Maintenance", "MsgEnd");

					if (message_set != null)
					{
						appSystemWindow.SetTitleText(string.Empty);
						appSystemWindow.SetMessageText(message_set.GetString("message"));
					}

					// @Window.
					win.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
						{
							// Closing the window also moves to step 40, so either closing it or
							// pressing OK leads back to the title.
							appSystemWindow.Destroy();
							state.proc = 40;
						});

					win.SetChildActive("Close", false);	// window内の何番目かではなくtransformの名前指定.

					// OK.
					win.AddEvent(NGUIWindowBase.EVENT_ENTER, (NGUIWindowBase.EventDesc desc) =>
						{
							appSystemWindow.instance.Disactivate();
							state.proc = 40;
						});
				}

				// Step 30 is set right after the window is built and only waits; the window's OK
				// or CLOSED handler moves on to step 40.
				state.proc = 30;
				break;

			// メンテOK.
			case 30:
				break;

			// TitleRootへ.
			case 40:
				// Step 40 sends MAINTENANCE_END, whose handler pops this view and pushes the title
				// root.
				this.touchEvent.Send(TouchEvent.MAINTENANCE_END);
				break;
		}
	}

	/// <summary>
	/// 通信リクエスト.
	/// </summary>
	private void StartConnect()
	{
		// api生成
		this.m_Api = new appNetElm_CheckMaintenance();

		// api通信成功時
		this.m_Api.OnSuccess = (appNetworkElement elm) =>
			{
				// 変更ステートへ.
				this.m_State.proc = 10;

				// UIを閉じる
				if (this.m_OpenClose != null)
				{
					// On success the step jumps to 10 and the panel starts closing; step 10 waits
					// for IsClosed before the notice is shown.
					this.m_OpenClose.Close();
				}
			};

		// 通信開始
		appNetwork.instance.RequestAdd(this.m_Api);

		// リクエストした時間
		this.m_ConnectSystemTime = sysUtilPlugin.GetSystemClockElapse();
	}
}
