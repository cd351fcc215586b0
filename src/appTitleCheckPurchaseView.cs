/*
 * Runs the purchase setup at the title without showing any UI. Load, open and close each request
 * their next state at once. In main, a phase machine initializes the purchase controller. It then
 * waits at least 0.3 seconds for the controller to stop being busy, requests product data, waits
 * for IsEnd and pops the view.
 */
using UnityEngine;


//----------------------------------------------------------
// タイトル
// 課金プラグイン等チェック
// appTitleCheckPurchaseView
//----------------------------------------------------------
public class appTitleCheckPurchaseView : sysViewBase {

	// ----------------------------------------------
	// Defines

	//! ボタンID(シーン固有で0からの通し番号)
	enum TouchEvent {
		MAX
	}

	//! シーケンスフェーズ
	enum Phase {
		/// <summary>
		/// Null has no case in StateMain_Main, so the default branch leaves the sequence idle after
		/// End.
		/// </summary>
		Null = -1,						//!< なし
		PluginInit = 0,					//!< プラグイン初期化
		ProductCheck,					//!< プロダクト確認
		CheckWait,						//!< 確認待機
		End,							//!< 終了
		Wait,							//!< 待機

		Num,
	}

	// ----------------------------------------------
	// Member
    Phase m_Phase = new Phase();
    /// <summary>
    /// m_Phase starts as new Phase(), which is 0 (PluginInit), so the sequence begins with plugin
    /// init.
    /// </summary>
    Phase m_PhaseNext = new Phase();                //!< 待機後の次フェーズ

	// ----------------------------------------------
	// Methods
	//! 生成
	public appTitleCheckPurchaseView(string id)
	:base(id) {
	}

	//! 初期化
	public override void Initialize(sysViewController controller) {
		base.Initialize(controller);
		SetupUITouchEvent();

	}

	//! 破棄
	public override void Release() {
		base.Release();
	}
	
	//! UIタッチイベント登録
	void SetupUITouchEvent() {
		touchEvent.Initialize((int)TouchEvent.MAX);
	}
	
	//! フェーズ設定
	void SetPhase(Phase phase) {
		SetPhase(phase, Phase.Null);
	}

	//! フェーズ設定
	void SetPhase(Phase phase, Phase next) {
		// Resets the state's time and proc so that Wait measures its 0.3 seconds from the start of
		// the phase.
		m_State.time = 0;
		m_State.proc = 0;
		m_Phase = phase;
		m_PhaseNext = next;
	}

	//! ロード ビュー画像
	protected override void StateLoad_Begin(sysStateMachine state) {
	}
	
	//! ロード ビュー画像 ロード完了
	protected override void StateLoad_Main(sysStateMachine state) {
		state.RequestState("idle");
	}
	
	//! ロード ビュー画像 後処理
	protected override void StateLoad_End(sysStateMachine state) {
    }

	//! オープン開始 コネクト
	protected override void StateOpen_Begin(sysStateMachine state) {
	}
	
	//! オープン メイン
	protected override void StateOpen_Main(sysStateMachine state) {
		state.RequestState("main");
	}

	//! オープン 後処理
	protected override void StateOpen_End(sysStateMachine state) {
		m_OpenEnd = true;
	}

	//! クローズ 開始
	protected override void StateClose_Begin(sysStateMachine state) {
	}
	
	//! クローズ メイン
	protected override void StateClose_Main(sysStateMachine state) {
		state.RequestState("idle");
	}

	//! クローズ 後処理
	protected override void StateClose_End(sysStateMachine state) {
		m_CloseEnd = true;
	}
	
	//! メイン画面 更新
	protected override void StateMain_Main(sysStateMachine state) {
		base.StateMain_Main(state);

		switch( m_Phase ) {
		case Phase.PluginInit:
			{
				appPurchaseController.Instance.Initialize();
				// Waits before product check. SetPhase stores ProductCheck in m_PhaseNext and Wait
				// moves to it.
				SetPhase(Phase.Wait, Phase.ProductCheck);
			}
			break;

		case Phase.ProductCheck:
			{
				appPurchaseController.Instance.RequestProductData();
				SetPhase(Phase.CheckWait);
			}
			break;
			
		case Phase.CheckWait:
			{
				if (appPurchaseController.Instance.IsEnd == true) {
					SetPhase(Phase.End);
				}
			}
			break;

		case Phase.End:
			viewController.Pop();
			// Switching to Null makes sure Pop is called only once.
			SetPhase(Phase.Null);
			break;

		case Phase.Wait:
			// Both conditions are needed: at least 0.3 seconds in Wait and the controller no
			// longer busy.
			if (state.time >= 0.3f) {
				if(appPurchaseController.Instance.IsBusy == false) {
					SetPhase(m_PhaseNext);
				}
			}
			break;

		default:
			break;
		}
	}
}
