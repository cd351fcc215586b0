using System;
using UnityEngine;

/// <summary>
/// テロップ表示用.
/// 文字列が1から2行畳み掛けるように流れる演出を提供する.
/// </summary>
public class appUiTelop : MonoBehaviour
{
	// ラベルを流す速度[pixel/s].
	private const float DEFAULT_SCROLL_SPEED = 100f;

	// テキスト流し発動閾値.パネルに対するラベルのサイズの割合.
	private const float DEFAULT_SCROLL_THIRESHOLD = 0.9f;

	// テキスト流しがない場合に次の処理へ進むタイマー時間.
	private const float DEFAULT_TIMEOVER_THRESHOLD = 1f;

	/// <summary>
	/// Gets a value indicating whether this <see cref="appUiTelop"/> is active.
	/// </summary>
	/// <value><c>true</c> if is active; otherwise, <c>false</c>.</value>
	public bool isActive
	{
		get{ return gameObject.activeSelf; }
	}

	/// <summary>
	/// スクロール中かどうか.
	/// </summary>
	public bool isScroll
	{
		get{ return m_IsScroll; }
	}

	#region Inspector Members

	/// <summary>
	/// 流すための文字列の設定先ラベル.
	/// </summary>
	[SerializeField]
	UILabelExt m_TelopLabel;

	/// <summary>
	/// ラベルを流すパネル.
	/// </summary>
	[SerializeField]
	UIPanel m_MainPanel;

	/// <summary>
	/// ラベルを流す速度.
	/// </summary>
	[SerializeField]
	float m_ScrollSpeed = DEFAULT_SCROLL_SPEED;

	/// <summary>
	/// テキスト流し発動閾値.
	/// </summary>
	[SerializeField]
	float m_ScrollThreshold = DEFAULT_SCROLL_THIRESHOLD;

	/// <summary>
	/// 開く時のトゥウィーングループ.
	/// </summary>
	[SerializeField]
	int m_OpenTweenGroup = appUiOpenCloseController.OPEN_TWEEN_GROUP_ID;

	/// <summary>
	/// 閉じる時のトゥウィーングループ.
	/// </summary>
	[SerializeField]
	int m_CloseTweenGroup = appUiOpenCloseController.CLOSE_TWEEN_GROUP_ID;

	/// <summary>
	/// テキスト流しがない場合に次の処理へ進むタイマー時間.
	/// </summary>
	[SerializeField]
	float m_TimeOverThreshold = DEFAULT_TIMEOVER_THRESHOLD;

	/// <summary>
	/// 全てを開いた後に入る時間.
	/// </summary>
	[SerializeField]
	float m_OpenedWaitTime = DEFAULT_TIMEOVER_THRESHOLD;

	#endregion Inspector Members

	#region Object Members

	/// <summary>
	/// パネルのオープンクローズ.
	/// </summary>
	private appUiOpenCloseController m_OpenClose;

	/// <summary>
	/// 内部ステートマシン.
	/// </summary>
	private	sysStateMachine	m_State;

	/// <summary>
	/// ステート用の経過時間.
	/// </summary>
	float m_ElapsedTime;

	/// <summary>
	/// スクロールするかどうか.
	/// </summary>
	bool m_IsScroll = false;

	/// TimeOver用のコールバック.
	System.Action m_OnTimeOver;

	/// <summary>
	/// スクロール終了用のコールバック.
	/// </summary>
	System.Action m_OnScrollEnd;

	/// <summary>
	/// クローズ処理終了用のコールバック.
	/// </summary>
	System.Action m_OnClosed;

	#endregion

	#region Public Methods

	/// <summary>
	/// Raises the awake event.
	/// </summary>
	private void Awake()
	{
		if ( m_TelopLabel == null ) {
			m_TelopLabel = GetComponentInChildren<UILabelExt>();
			// Disabling the component stops Update, so the state machine never runs without a
			// label. Setup below still runs.
			if ( m_TelopLabel == null ) {
				enabled = false;
			}
		}

		if ( m_MainPanel == null ) {
			m_MainPanel = GetComponentInChildren<UIPanel>();
		}

		// 自身のセットアップ
		Setup();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	private void Update()
	{
		if ( m_State != null ) {
			m_State.Update();
		}
	}

	/// <summary>
	/// 開始状態更新.
	/// </summary>
	private void StateOpen_Begin(sysStateMachine state)
	{
		// 開始アニメーションを再生.
		m_OpenClose.Open(m_OpenTweenGroup);
	}

	/// <summary>
	/// 開始状態更新.
	/// </summary>
	private void StateOpen_Main(sysStateMachine state)
	{
		// 表示完了したら待機へ移行する.
		if (m_OpenClose.IsOpened ) {
			state.RequestState("openedWait");
		}
	}
	
	/// <summary>
	/// 開始後の待機状態更新.
	/// </summary>
	private void StateOpenedWait_Begin(sysStateMachine state)
	{

	}

	/// <summary>
	/// 開始後の待機状態更新.
	/// </summary>
	private void StateOpenedWait_Main(sysStateMachine state)
	{
		// Uses the state machine's own time, not m_ElapsedTime, which belongs to the main state.
		if ( state.time >= m_OpenedWaitTime ) {
			state.RequestState("main");
		}
	}

	/// <summary>
	/// メイン状態開始処理.
	/// </summary>
	/// <param name="state"></param>
	private void StateMain_Begin(sysStateMachine state)
	{
		m_ElapsedTime = 0f;
	}

	/// <summary>
	/// メイン状態更新.
	/// </summary>
	/// <param name="state"></param>
	private void StateMain_Main(sysStateMachine state)
	{
		m_ElapsedTime += sysTimerManager.DeltaTime;

		TextScroll();

		// The timeout runs only while no scroll is needed. m_ElapsedTime keeps growing during
		// scrolling, so when scrolling stops, m_OnTimeOver can fire at once.
		if ( m_IsScroll == false ) {
			if ( m_ElapsedTime >= m_TimeOverThreshold ) {
				if ( m_OnTimeOver != null ) {
					m_OnTimeOver();
				}
				// 時間が経ったら、リセットしておく.
				m_ElapsedTime = 0f;
			}
		}
	}

	/// <summary>
	/// メイン状態終了.
	/// </summary>
	/// <param name="state"></param>
	private void StateMain_End(sysStateMachine state)
	{
		// 共有してるから元に戻しておく.
		m_ElapsedTime = 0f;
	}

	/// <summary>
	/// 終了状態の開始.
	/// </summary>
	/// <param name="state">State.</param>
	private void StateClose_Begin(sysStateMachine state)
	{
		// 終了アニメションを再生.
		m_OpenClose.Close(m_CloseTweenGroup);
	}

	/// <summary>
	/// 終了状態の更新.
	/// </summary>
	/// <param name="state">State.</param>
	private void StateClose_Main(sysStateMachine state)
	{
		// 非表示完了したら再び開始へ移行する.
		if ( m_OpenClose.IsClosed ) {
			if ( m_OnClosed != null ) {
				m_OnClosed();
			}
			// ループするように変更.
			state.RequestState("open");
		}
	}

	/// <summary>
	/// 実際のセットアップ.
	/// </summary>
	private void Setup()
	{
		m_OpenClose = new appUiOpenCloseController();
		m_OpenClose.Initialize(gameObject);

		// ステート初期化.
		m_State = new sysStateMachine();

		// デリゲートでの登録.
		m_State.AddState("open", StateOpen_Begin, StateOpen_Main, null);
		m_State.AddState("openedWait", StateOpenedWait_Begin, StateOpenedWait_Main, null);
		m_State.AddState("main", StateMain_Begin, StateMain_Main, StateMain_End);
		m_State.AddState("close", StateClose_Begin, StateClose_Main, null);

		// 初期ステートの開始.
		m_State.Reset("open");
	}

	/// <summary>
	/// アクティブ状態を設定.
	/// </summary>
	/// <param name="isActive"></param>
	public void SetActive(bool isActive)
	{
		gameObject.SetActive(isActive);
	}

	/// <summary>
	/// 表示するテキストの設定.
	/// </summary>
	/// <param name="text"></param>
	public void SetText(string text)
	{
		if ( m_TelopLabel != null ) {
			m_TelopLabel.SetTagText(text);
		}
	}

	/// <summary>
	/// TimeOver時のコールバックを設定.
	/// </summary>
	/// <param name="method"></param>
	public void SetOnTimeOver(System.Action method)
	{
		this.m_OnTimeOver = method;
	}

	/// <summary>
	/// スクロール終了時のコールバックを設定.
	///
	/// スクロールが必要ない場合は、呼ばれない. 
	/// </summary>
	/// <param name="method"></param>
	public void SetOnScrollEnd(System.Action method)
	{
		this.m_OnScrollEnd = method;
	}

	/// <summary>
	/// クローズ終了時のコールバックを設定.
	/// </summary>
	/// <param name="method"></param>
	public void SetOnClosed(System.Action method)
	{
		this.m_OnClosed = method;
	}

	/// <summary>
	/// クローズのリクエスト.
	/// </summary>
	public void RequestClose()
	{
		// This can be called from any state, including mid-open. The close tween then starts from
		// the current display.
		m_State.RequestState("close");
	}
	#endregion

	#region Private Methods

	/// <summary>
	/// テキストの横スクロールを行う.
	/// </summary>
	private void TextScroll () {
		if ( m_TelopLabel == null ) {
			return;
		}
		if ( m_MainPanel == null ) {
			return;
		}

		int labelWidth = m_TelopLabel.width;

		Vector2 mainSize = m_MainPanel.GetViewSize();

		// スクロールが不要な場合は、一旦終了.
		if ( labelWidth <= mainSize.x * m_ScrollThreshold ) {
			// 原点に戻しておく.
			m_TelopLabel.transform.localPosition = Vector3.zero;
			m_IsScroll = false;
			return;
		}

		// ラベルが左端を抜けきったら、右端からループさせる.
		m_IsScroll = true;

		var pos = m_TelopLabel.transform.localPosition;
		pos.x -= m_ScrollSpeed * sysTimerManager.DeltaTime;

		// The label wraps only after its full width has passed the left edge, then restarts at the
		// view width. m_OnScrollEnd fires once per wrap.
		if ( pos.x < -labelWidth ) {
			pos.x = mainSize.x;

			// コールバックが設定されている場合は、呼ぶ.
			if ( m_OnScrollEnd != null ) {
				m_OnScrollEnd();
			}
		}

		m_TelopLabel.transform.localPosition = pos;
	}

	#endregion

	#region For Other Components

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// Only moves the label back to the origin. State, timers and m_IsScroll are left
		// unchanged.
		if ( m_TelopLabel != null ) {
			m_TelopLabel.transform.localPosition = Vector3.zero;
		}
	}

	#endregion For Other Components
}
