/*
 * Runs the home screen: a phased load state brings in the deck characters, the icon and item
 * atlases and the UI prefabs, and then builds the panel, its buttons, badges and telop. After
 * loading, a state machine moves from open to main. In main, flicks rotate the shown unit and a
 * still long press opens deck selection. On entering main it may detour through the invite,
 * start-gift or round-result states, each of which returns to main once its pushed view is gone.
 * Deck changes are recorded in m_CurrentDesc and m_IsCharaLoadRequested; StateOpen_Begin checks
 * that flag and routes to charaload, which rebuilds the characters and clears it. Badges and the
 * rotating telop are refreshed on setup and again whenever the view becomes active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Home画面のメインView.
/// </summary>
public class appHomeMainView : sysViewBase
{
	#region TYPE_DEFINE

	/// <summary>
	/// 状態.
	/// </summary>
	protected enum Phase
	{
		NONE = 0,

		/// <summary>
		/// StateLoad_Main walks these phases in declared order. It leaves LOAD_CHARA when
		/// StateLoad_Chara returns false and leaves LOAD_ATLAS when the atlas container is no
		/// longer busy.
		/// </summary>
		LOAD_CHARA,
		LOAD_ATLAS,
		LOAD_UI,
	}

	/// <summary>
	/// UIイベント
	/// </summary>
	public enum TouchEvent
	{
		/// <summary>
		/// SetupUITouchEvent registers a handler for each value here except MAX. SetupButton binds
		/// buttons only to QUEST, INFO, MAIL, MISSION, MULTI_JOIN, CROWN, TELOP and UNIT_STATUS.
		/// UNIT_CHANGE_LEFT, UNIT_CHANGE_RIGHT and DECK_SELECT are sent from StateMain_Main.
		/// </summary>
		QUEST,            // クエスト
		INFO,             // お知らせ
		MAIL,             // メール
		MISSION,          // ミッション
		MULTI_JOIN,       // マルチ参加
		CROWN,            // クラウン
		UNIT_CHANGE_LEFT, // ユニット変更左
		UNIT_CHANGE_RIGHT,// ユニット変更右
		UNIT_STATUS,      // ユニットステータス
		DECK_SELECT,      // デッキ選択(長押し)
		TELOP,            // テロップ
		/// <summary>
		/// MAX has no handler; its value, 11, equals the number of entries before it.
		/// </summary>
		MAX,
	}

	/*
	 * オープン中の状態遷移
	 */
	private enum OpenProc : int
	{
		/// <summary>
		/// StateOpen_Main casts state.proc to this enum. WAIT lasts until the state time passes
		/// 0.1, OPEN lasts until the panel reports opened, and END idles.
		/// </summary>
		WAIT = 0,	// 待機
		OPEN,		// オープン開始
		END,		// 終了
	}

	/// <summary>
	/// ラウンド終了演出結果.
	/// </summary>
	private enum RoundPlayResult : int
	{
		/// <summary>
		/// StateMain_Begin stores the result as an int under "resType" in the state value list. The
		/// three roundResult handlers read it back, and StateRoundResult_End removes it.
		/// </summary>
		None = 0,		// 何もしない.
		PlayResult,		// 最終結果画面.
		Window,			// ウィンドウ.
	}

	#endregion // TYPE_DEFINE

	#region CONSTANTS

	/// <summary>
	/// ステート定数.
	/// </summary>
	private const int TWEEN_BACK_IN = 10;
	/// <summary>
	/// These are tween group ids for m_OpenClose and m_BackOpenClose. TWEEN_BACK_IN (10) is also
	/// reused as the second proc step in StateLoad_Main and StateLoad_Chara, where it only has to
	/// differ from 0.
	/// </summary>
	private const int TWEEN_BACK_OUT = 11;
	private const int TWEEN_STATUS_IN = 20;
	private const int TWEEN_STATUS_OUT = 21;

	/// <summary>
	/// ユニット右クリックの長押し判定閾値.
	/// </summary>
	private const float HOLD_SRESHOLD = 0.5f;

	/// <summary>
	/// テロップ流しの速度.
	/// </summary>
	private const float TELOP_SCROLL_SPEED = 100;

	#endregion // CONSTANTS

	#region VARIABLES

	/// <summary>
	/// 現在の状態
	/// </summary>
	protected Phase m_Phase = Phase.NONE;

	/// <summary>
	/// Comes from the "Anchor_Center" child. StateOpen_Begin activates it unless the unit top is
	/// flagged to open at home, and StateClose_End deactivates it.
	/// </summary>
	private GameObject m_ActiveRoot;
	/// <summary>
	/// Built from the "Unit_Status" child in SetupUI. It is ticked from Update and given the member
	/// id of the slot currently in front.
	/// </summary>
	private appUiHomeCharaInfo m_CharaInfo;
	/// <summary>
	/// Added to the "flickCollider" child at runtime. StateMain_Main polls it each frame, and its
	/// name excludes its own collider from the long-press hit test.
	/// </summary>
	private appUIFlickPanelHome m_Flick;
	/// <summary>
	/// Enabled while a valid unit is in front and disabled when the front slot is empty, so the
	/// status panel can only be tapped while it shows a unit.
	/// </summary>
	private BoxCollider2D m_StatusCollider;
	/// <summary>
	/// Created in StateLoad_End from the "home" prefab request. SetupUI reads its RootObject
	/// directly, so SetupUI must run after it is set.
	/// </summary>
	private appUIButtonContainer m_BtnContainer;
	/// <summary>
	/// Drives the whole panel's open and close tweens and also holds the TWEEN_STATUS_IN and
	/// TWEEN_STATUS_OUT groups for the status panel.
	/// </summary>
	private appUiOpenCloseController m_OpenClose;
	/// <summary>
	/// Drives only the "BG" child. SetBackgroundActive opens and closes it with the TWEEN_BACK_*
	/// groups.
	/// </summary>
	private appUiOpenCloseController m_BackOpenClose;
	/// <summary>
	/// Active only between StateInvite_Begin and StateInvite_End.
	/// </summary>
	private GameObject m_OverlapCollider;
	private appUIBadge m_MailBadge = null;
	private appUIBadge m_MissionBadge = null;
	private appUIBadge m_CrownBadge = null;
	private UISprite m_CrownSprite = null;
	private UILabel m_CrownCnt = null;
	/// <summary>
	/// A plain GameObject rather than a badge, so RefreshBadges toggles it on and off without a
	/// number.
	/// </summary>
	private GameObject m_TasQuestBadge = null;
	/// <summary>
	/// Starts true and records which status tween last played. The rotate handlers and
	/// StateOpen_Begin play a tween only when the front slot's validity flips this value.
	/// </summary>
	private bool m_IsStatusOpen = true;
	/// <summary>
	/// Holds the deck currently shown, or null when the deck has no valid member. Refresh compares
	/// it slot by slot against a new deck to skip reloads.
	/// </summary>
	private appPlayerPrefs.UserDeckParam m_CurrentDesc;
	/// <summary>
	/// Instantiated once in SetupUI, parented under the 2D anchor and hidden. It is then handed to
	/// every tutorial view this class pushes.
	/// </summary>
	private GameObject m_TutorialObject;

	/// <summary>
	/// Adds up DeltaTime while the tracked finger stays still over only the flick collider, and is
	/// reset on any frame that fails that test.
	/// </summary>
	private float m_HoldElapsedTime;
	/// <summary>
	/// Holds the uniqid of the finger being timed; -1 means no finger is tracked yet, so touch 0 is
	/// taken next.
	/// </summary>
	private int m_HoldFingerId = -1;

	// テロップ.
	private appUiTelop m_Telop;
	/// <summary>
	/// Starts as an empty array rather than null, so the Length reads in OnTelopChange and
	/// OnActiveEnable work before SetupTelop runs. GetValidTelops never returns null, which keeps
	/// it non-null afterwards.
	/// </summary>
	private appNetworkElement.DataTelop[] m_TelopDatas = new appNetworkElement.DataTelop[0];
	/// <summary>
	/// Index of the telop on screen. OnTelopChange advances it and it wraps to 0.
	/// </summary>
	private int m_TelopCurrentIndex;
	/// <summary>
	/// Yields the type's default value when the index is past the end instead of indexing out of
	/// range.
	/// </summary>
	private appNetworkElement.DataTelop currentTelop { get { return m_TelopDatas != null && m_TelopCurrentIndex < m_TelopDatas.Length ? m_TelopDatas[m_TelopCurrentIndex] : default(appNetworkElement.DataTelop); } }

	/// <summary>
	/// デバッグ.
	/// </summary>
	private bool m_DebugGyro = false;

	/// <summary>
	/// Set by both refresh methods, read by StateOpen_Begin and StateLoad_Chara, and cleared only
	/// in StateCharaLoad_End.
	/// </summary>
	private bool m_IsCharaLoadRequested = false;

	#endregion // VARIABLES

	#region PROPERTY
	/// <summary>
	/// 背景が開かれているか.
	/// </summary>
	public bool isBackOpened { get { return m_BackOpenClose != null ? m_BackOpenClose.IsOpened : true; } }

	/// <summary>
	/// 背景が閉じられているか.
	/// </summary>
	public bool isBackClosed { get { return m_BackOpenClose != null ? m_BackOpenClose.IsClosed : true; } }

	#endregion // PROPERTY

	#region PUBLIC_METHOD

	/// <summary>
	/// メインとなるキャラクターを再読み込みする.
	/// </summary>
	public void RefreshCurrentDeckCharaLoad()
	{
		// Uses the deck stored in player prefs, so any deck change goes through the comparison
		// below.
		RefreshCurrentDeckCharaLoad( appPlayerPrefs.CurrentDeck );
	}
	/// <summary>
	/// メインとなるキャラクターを再読み込みする.
	/// </summary>
	public void RefreshCurrentDeckCharaLoad( appPlayerPrefs.UserDeckParam playerDesc )
	{
		// An empty or memberless deck clears the shown deck but still requests a load.
		// StateCharaLoad_Main then hides the info panel.
		if(playerDesc == null || playerDesc.GetValidMemberCount() == 0) {
			m_CurrentDesc = null;
			m_IsCharaLoadRequested = true;
			return;
		}
		// Decks match only if the counts are equal and every slot's id is equal. With ?. a null
		// slot matches another null slot. For example, [10,20,null] against [10,20,null] returns
		// early with no reload, while [10,20,30] against [10,21,30] differs at index 1 and goes
		// on.
		if(m_CurrentDesc != null && m_CurrentDesc.GetValidMemberCount()> 0) {
			bool isSame = m_CurrentDesc.count == playerDesc.count;
			for(int i0=0; isSame && i0<m_CurrentDesc.count; ++i0) {
				if(m_CurrentDesc[i0]?.id != playerDesc[i0]?.id) isSame = false;
			}
			if(isSame) {
				return;
			}
		}
		m_CurrentDesc = playerDesc;
		// Repositions the characters before the status panel is set to the new deck's first slot.
		appHomeCharaManager.instance.PositionReset();
		if(m_CurrentDesc != null && m_CurrentDesc.count > 0) {
			m_CharaInfo.Setup( m_CurrentDesc[0].id );
		}
		// Does not load here. StateOpen_Begin sees the flag on the next open and switches to the
		// charaload state.
		m_IsCharaLoadRequested = true;
	}
	/// <summary>
	/// Skips the same-deck comparison, the position reset and the status setup; it only swaps the
	/// deck and raises the load flag.
	/// </summary>
	public void RefreshCurrentDeckCharaLoadForce( appPlayerPrefs.UserDeckParam playerDesc )
	{
		if(playerDesc == null || playerDesc.GetValidMemberCount() == 0) {
			m_CurrentDesc = null;
			m_IsCharaLoadRequested = true;
			return;
		}
		m_CurrentDesc = playerDesc;
		m_IsCharaLoadRequested = true;
	}
	/// <summary>
	/// HomeMainViewを取得.
	/// </summary>
	public static appHomeMainView GetHomeMainView()
	{
		// Returns null when there is no current scene, no "homeMain" layer, or no view of this
		// type in that layer.
		sysScene scene = sysSceneManager.instance.current;
		if( scene != null ) {
			sysViewLayer layer = scene.viewController.GetLayer( "homeMain" );
			if( layer != null ) {
				return layer.GetView<appHomeMainView>();
			}
		}
		return null;
	}

	#endregion // PUBLIC_METHOD

	#region PROTECTED_METHOD
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appHomeMainView(string id) : base(id)
	{
		// Paired with appHomeParams.Release in Release.
		appHomeParams.Create(this);
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// These four states sit beside the base ones, and the names given here are the ones passed
		// to RequestState throughout this class.
		m_State.AddState("charaload", StateCharaLoad_Begin, StateCharaLoad_Main, StateCharaLoad_End);
		m_State.AddState("invite", StateInvite_Begin, StateInvite_Main, StateInvite_End);
		m_State.AddState("startGift", StateStartGift_Begin, StateStartGift_Main, StateStartGift_End);
		m_State.AddState("roundResult", StateRoundResult_Begin, StateRoundResult_Main, StateRoundResult_End);

		// Handlers are registered here, before any button exists. Buttons are bound to these
		// events later in StateLoad_End.
		SetupUITouchEvent();
	}

	/// <summary>
	/// 破棄.
	/// </summary>
	public override void Release()
	{
		// Params are released before the base view, and the two atlases loaded in StateLoad_Begin
		// are unloaded afterwards.
		appHomeParams.Release();

		base.Release();

		appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
		appUIAtlasContainer.instance.Unload("atlas_item");
	}

	/// <summary>
	/// 更新.
	/// </summary>
	public override void UpdateEvent()
	{
		base.UpdateEvent();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	public override void Update()
	{
		base.Update();

		// m_CharaInfo stays null until SetupUI finds "Unit_Status".
		if(m_CharaInfo != null) {
			m_CharaInfo.Update();
		}
	}

	/// <summary>
	/// 背景更新.
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// 現在の状態を設定.
	/// </summary>
	protected void SetPhase(Phase phase)
	{
		m_Phase = phase;

		// Zeroing time and proc makes each phase start its own proc switch at step 0. The LOAD_UI
		// switch and StateLoad_Chara both depend on this.
		m_State.time = 0;
		m_State.proc = 0;
	}

	/// <summary>
	/// 現在の状態を取得.
	/// </summary>
	protected Phase GetPhase()
	{
		return m_Phase;
	}

	/// <summary>
	/// 背景の表示.
	/// </summary>
	public void SetBackgroundActive(bool active)
	{
		// Before StateLoad_End creates the controller, this call does nothing.
		if(m_BackOpenClose == null) {
			return;
		}

		if(active) {
			// Starts a tween only when the background is not already in that state, so repeated
			// calls do not restart it.
			if(!m_BackOpenClose.IsOpen) {
				m_BackOpenClose.Open(TWEEN_BACK_IN);
			}
		} else {
			if(!m_BackOpenClose.IsClose) {
				m_BackOpenClose.Close(TWEEN_BACK_OUT);
			}
		}
	}

	#endregion // PROTECTED_METHOD

	#region INITIALIZE

	/// <summary>
	/// テロップの初期化.
	/// </summary>
	private void SetupTelop()
	{
		// Filters the prefs telops down to valid ones. The current index is kept if still in
		// range, otherwise it drops to 0; for example, index 3 with only 2 valid telops becomes 0.
		m_TelopDatas = GetValidTelops(appPlayerPrefs.homeTelops);
		if(m_Telop != null) {
			if(m_TelopDatas == null || m_TelopDatas.Length <= 0) {
				m_Telop.SetActive(false);
			} else {
				m_Telop.SetActive(true);
				m_TelopCurrentIndex = m_TelopCurrentIndex >= m_TelopDatas.Length ? 0 : m_TelopCurrentIndex;
				m_Telop.SetText(GetTelopMessage(m_TelopDatas[m_TelopCurrentIndex]));
				// Both time-over and scroll-end go to OnTelopEnd, which decides whether to close.
				// Closing then calls OnTelopChange, which moves to the next text.
				m_Telop.SetOnTimeOver(OnTelopEnd);
				m_Telop.SetOnScrollEnd(OnTelopEnd);
				m_Telop.SetOnClosed(OnTelopChange);
			}
		}
	}

	/// <summary>
	/// UIイベント初期化.
	/// </summary>
	private void SetupUITouchEvent()
	{
		touchEvent.Initialize(TWEEN_BACK_OUT);
		// Every handler is registered at process 0, and every handler returns false.
		touchEvent.SetProcess(
			0,
			TouchEvent.QUEST,
			OnTouchQuest
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.INFO,
			OnTouchInfo
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.MAIL,
			OnTouchMail
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.MISSION,
			OnTouchMission
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.MULTI_JOIN,
			OnMultiJoin
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.CROWN,
			OnCrown
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.TELOP,
			OnTelop
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.UNIT_CHANGE_LEFT,
			OnTouchUnitChangeLeft
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.UNIT_CHANGE_RIGHT,
			OnTouchUnitChangeRight
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.DECK_SELECT,
			OnDeckSelect
		);
		touchEvent.SetProcess(
			0,
			TouchEvent.UNIT_STATUS,
			OnUnitStatus
		);
	}

	/// <summary>
	/// クエストタッチイベント
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnTouchQuest(sysEventController.Message msg)
	{
		// The transition is requested before the sound plays.
		ChangeToQuest();
		appSoundManager.instance.PlaySE("btnNext", 1f);

		return false;
	}

	/// <summary>
	/// クエストに遷移する.
	/// </summary>
	public void ChangeToQuest()
	{
		// IsQuest is set before the quest top view is created.
		appHomeParams.Instance.IsQuest = true;
		viewController.ClosePush("questTop", new appHomeQuestTopView("questTop"));
	}

	/// <summary>
	/// ニュースタッチイベント
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnTouchInfo(sysEventController.Message msg)
	{
		// Closes the common menu toggle first. The info view is pushed on top without closing this
		// view, and it receives this view's id.
		CloseToggle();
		viewController.Push("info", new appInfomationView("info", GetId()));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	/// <summary>
	/// メールタッチイベント
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnTouchMail(sysEventController.Message msg)
	{
		CloseToggle();
		viewController.ClosePush("mail", new appHomeMailView("mail"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	/// <summary>
	/// ミッションタッチイベント
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnTouchMission(sysEventController.Message msg)
	{
		viewController.ClosePush("mission", new appHomeMissionView("mission"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	/// <summary>
	/// マルチ参加タッチイベント.
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnMultiJoin(sysEventController.Message msg)
	{
		// The sound plays even when the box check stops the join.
		appSoundManager.instance.PlaySE("btnNext", 1f);

		// BOX超過時の警告表示判定.
		if( CheckBoxOver() ) {
			// CheckBoxOver has already pushed the overflow window, so the join does not continue.
			return false;
		}

		// These flags and value-list fields are set before the deck select view is built, in guest
		// multi mode with recording off.
		appHomeParams.Instance.IsQuest = true;
		appHomeParams.Instance.IsDeckInHistory = false;
		appCommon.instance.valueList.SetField("multi", true);
		appCommon.instance.valueList.SetField("multi_rec", false);
		viewController.ClosePush("deckSelect", new appHomeDeckSelectView("deckSelect", appHomeDeckSelectView.ViewType.QUEST_MULTI_GUEST));
		return false;
	}

	/// <summary>
	/// クラウンタッチイベント
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnCrown(sysEventController.Message msg)
	{
		appSoundManager.instance.PlaySE("btnNext", 1f);
		viewController.ClosePush("crown", new appHomeCrownView("crown"));
		return false;
	}

	/// <summary>
	/// ユニット右タッチイベント
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnTouchUnitChangeRight(sysEventController.Message msg)
	{
		// With no deck shown, flicks do nothing.
		if(m_CurrentDesc == null) {
			return false;
		}

		// Rotates first and then reads rotateId, so the status panel reflects the slot now in
		// front.
		appHomeCharaManager.instance.RotateRight();
		int rotateId = appHomeCharaManager.instance.rotateId;

		// A front slot that is in range and non-null shows the status panel; any other slot hides
		// it. For example, if slot 2 of a 3-slot deck is empty, rotating to it plays the OUT tween
		// and disables the collider.
		if(m_CurrentDesc != null && 0 <= rotateId && rotateId < m_CurrentDesc.count && m_CurrentDesc[rotateId] != null) {
			// 開いていない場合.
			if(!m_IsStatusOpen) {
				// Resets and stops the OUT group before playing IN, so the two status tweens do
				// not run at once.
				NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_OUT);
				if(group != null)
				{
					group.Reset();
					group.Stop();
				}
				group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_IN);
				if(group != null) {
					group.Play(true, true);
				}
			}
			m_CharaInfo.Setup(m_CurrentDesc[rotateId].id);
			if(m_StatusCollider != null) {
				m_StatusCollider.enabled = true;
			}
			m_IsStatusOpen = true;
			// 開いていなかった時の処理.
		} else {
			// 開いている時の処理.
			if(m_IsStatusOpen) {
				// The same guard in reverse: IN is stopped before OUT plays.
				NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_IN);
				if(group != null)
				{
					group.Reset();
					group.Stop();
				}
				group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_OUT);
				if(group != null) {
					group.Play(true, true);
				}
			}
			if(m_StatusCollider != null) {
				m_StatusCollider.enabled = false;
			}
			m_IsStatusOpen = false;
		}

		return false;
	}

	/// <summary>
	/// ユニット左タッチイベント
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnTouchUnitChangeLeft(sysEventController.Message msg)
	{
		// Mirrors the right-flick handler after rotating left.
		if(m_CurrentDesc == null) {
			return false;
		}

		appHomeCharaManager.instance.RotateLeft();
		int rotateId = appHomeCharaManager.instance.rotateId;

		if(m_CurrentDesc != null && 0 <= rotateId && rotateId < m_CurrentDesc.count && m_CurrentDesc[rotateId] != null) {
			// 開いていない場合.
			if(!m_IsStatusOpen) {
				NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_OUT);
				if(group != null)
				{
					group.Reset();
					group.Stop();
				}
				group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_IN);
				if(group != null) {
					group.Play(true, true);
				}
			}
			m_CharaInfo.Setup(m_CurrentDesc[rotateId].id);
			if(m_StatusCollider != null) {
				m_StatusCollider.enabled = true;
			}
			m_IsStatusOpen = true;
			// 開いていなかった時の処理.
		} else {
			// 開いている時の処理.
			if(m_IsStatusOpen) {
				NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_IN);
				if(group != null)
				{
					group.Reset();
					group.Stop();
				}
				group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_OUT);
				if(group != null) {
					group.Play(true, true);
				}
			}
			if(m_StatusCollider != null) {
				m_StatusCollider.enabled = false;
			}
			m_IsStatusOpen = false;
		}

		return false;
	}

	/// <summary>
	/// ユニットステータスタッチイベント、ミッション
	/// </summary>
	/// <param name="msg">メッセージ</param>
	private bool OnUnitStatus(sysEventController.Message msg)
	{
		// Fired by the status hold button. A valid front slot pushes that unit's status view in
		// DATA mode; an empty slot only plays the back sound.
		int rotateId = appHomeCharaManager.instance.rotateId;
		if(m_CurrentDesc != null && 0 <= rotateId && rotateId < m_CurrentDesc.count  && m_CurrentDesc[rotateId] != null) {
			appHomeUnitStatusView unitStatusView = new appHomeUnitStatusView("unitStatus", m_CurrentDesc[rotateId].id, appHomeUnitStatusView.ViewMode.DATA);
			viewController.Push(unitStatusView.GetId(), unitStatusView);
		} else {
			appSoundManager.instance.PlaySE("btnBack");
		}
		// Clears the flick state so the press is not also read as a flick on the next main frame.
		if( m_Flick != null ) {
			m_Flick.Clear();
		}
		return false;
	}

	/// <summary>
	/// デッキ選択UIイベント(長押し)
	/// </summary>
	private bool OnDeckSelect(sysEventController.Message msg)
	{
		// Marks the next deck select as non-multi before opening it in organize mode.
		appCommon.instance.valueList.SetField("multi", false);
		viewController.ClosePush("deckSelect", new appHomeDeckSelectView("deckSelect", appHomeDeckSelectView.ViewType.ORGANIZE));

		return false;
	}

	/// <summary>
	/// テロップのタッチイベント.
	/// </summary>
	private bool OnTelop( sysEventController.Message msg )
	{
		// Ignores telop taps unless the view is in its main state.
		if( !isMainState ) return false;
		// Dispatches on the current telop's destination type. Types not listed here only play the
		// sound.
		switch( currentTelop.dest_type ) {
		case appNetworkElement.DataTelop.DestType.Home:
			OnTelop_Home();
			break;
		case appNetworkElement.DataTelop.DestType.Shop:
			OnTelop_Shop();
			break;
		case appNetworkElement.DataTelop.DestType.Quest:
			OnTelop_Quest();
			break;
		case appNetworkElement.DataTelop.DestType.Event:
			OnTelop_Event();
			break;
		case appNetworkElement.DataTelop.DestType.Mission:
			OnTelop_Mission();
			break;
		case appNetworkElement.DataTelop.DestType.Friend:
			OnTelop_Friend();
			break;
		case appNetworkElement.DataTelop.DestType.Gacha:
			OnTelop_Gacha();
			break;
		case appNetworkElement.DataTelop.DestType.BuyOrb:
			OnTelop_BuyOrb();
			break;
		case appNetworkElement.DataTelop.DestType.FriendInvite:
			OnTelop_FriendInvite();
			break;
		case appNetworkElement.DataTelop.DestType.FirstFriend:
			OnTelop_FirstFriend();
			break;
		case appNetworkElement.DataTelop.DestType.LastestQuest:
			OnTelop_LastestQuest();
			break;
		}
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// テロップのタッチイベント - ホーム.
	/// </summary>
	private void OnTelop_Home()
	{
		// ここに来ることはない理論上は.
	}

	/// <summary>
	/// テロップのタッチイベント - ショップ.
	/// </summary>
	private void OnTelop_Shop()
	{
		// Does nothing when no common menu view is found.
		appCommonMenuView commonMenuView = viewController.GetView<appCommonMenuView>();
		if( commonMenuView != null ) {
			commonMenuView.ChangeToShop();
		}
	}

	/// <summary>
	/// テロップのタッチイベント - クエスト.
	/// </summary>
	private void OnTelop_Quest()
	{
		ChangeToQuest();
	}

	/// <summary>
	/// テロップのタッチイベント - イベント(とクリア).
	/// </summary>
	private void OnTelop_Event()
	{
		// Queues inputs on appHomeParams for the questTop and questList views, the second carrying
		// the telop's dest_val, and then moves to the quest top.
		appHomeParams.Instance.EnqueueInput("questTop", 2);
		appHomeParams.Instance.EnqueueInput("questList", 1, string.Empty, currentTelop.dest_val);
		ChangeToQuest();
	}

	/// <summary>
	/// テロップのタッチイベント - ミッション.
	/// </summary>
	private void OnTelop_Mission()
	{
		OnTouchMission( null );
	}

	/// <summary>
	/// テロップのタッチイベント - フレンド.
	/// </summary>
	private void OnTelop_Friend()
	{
		appCommonMenuView commonMenuView = viewController.GetView<appCommonMenuView>();
		if( commonMenuView != null ) {
			commonMenuView.ChangeToFriend();
		}
	}

	/// <summary>
	/// テロップのタッチイベント - ガチャ.
	/// </summary>
	private void OnTelop_Gacha()
	{
		appCommonMenuView commonMenuView = viewController.GetView<appCommonMenuView>();
		if( commonMenuView != null ) {
			commonMenuView.ChangetoGacha();
		}
	}

	/// <summary>
	/// テロップのタッチイベント - ショップのオーブ購入へ遷移.
	/// </summary>
	private void OnTelop_BuyOrb()
	{
		appCommonMenuView commonMenuView = viewController.GetView<appCommonMenuView>();
		if( commonMenuView != null ) {
			commonMenuView.ChangeToShop();
			// Queues shop index 0 only when the menu view was found and the shop was opened.
			appHomeParams.Instance.EnqueueInput( "shopTop", 0 ); // ショップの0はオーブ購入画面のインデックス.
		}
	}

	/// <summary>
	/// フレンド招待ページへのテロップのタッチイベント.
	/// </summary>
	private void OnTelop_FriendInvite()
	{
		// Goes through the menu's static instance rather than a view lookup, then queues friendTop
		// index 0.
		appCommonMenuView.instance.ChangeToFriend();
		appHomeParams.Instance.EnqueueInput( "friendTop", 0 );
	}

	/// <summary>
	/// 初めてのフレンドページへのテロップのタッチイベント.
	/// </summary>
	private void OnTelop_FirstFriend()
	{
		appCommonMenuView.instance.ChangeToFriend();
		appHomeParams.Instance.EnqueueInput( "friendTop", 5 ); // 「初めての、FP獲得」のインデックス.
	}

	/// <summary>
	/// 最新クエストへのテロップのタッチイベント.
	/// </summary>
	private void OnTelop_LastestQuest()
	{
		// Uses the main view registered in appHomeParams rather than this instance, and then
		// queues questTop with the latest quest id.
		appHomeParams.mainView.ChangeToQuest();
		appHomeParams.Instance.EnqueueInput( "questTop", 1, string.Empty, appEventParam.GetLatestQuestId() );
	}

	#endregion // INITIALIZE

	#region OBJECT

	/// <summary>
	/// ボタンセットアップ.
	/// </summary>
	private void SetupButton()
	{
		// With no container, no buttons are bound.
		if(m_BtnContainer == null) {
			return;
		}

		m_BtnContainer.BindButtonToEvent("btn_quest", TouchEvent.QUEST);
		m_BtnContainer.BindButtonToEvent("btn_info", TouchEvent.INFO);
		m_BtnContainer.BindButtonToEvent("btn_mail", TouchEvent.MAIL);
		m_BtnContainer.BindButtonToEvent("btn_mission", TouchEvent.MISSION);
		m_BtnContainer.BindButtonToEvent("btn_multi", TouchEvent.MULTI_JOIN);
		m_BtnContainer.BindButtonToEvent("btn_crown", TouchEvent.CROWN);
		m_BtnContainer.BindButtonToEvent("btn_telop", TouchEvent.TELOP);

		// UNIT_STATUS is bound as a hold button, and that button's hold event is also pointed at
		// this view's id with the same event.
		NGUIButtonHoldExtention status = m_BtnContainer.BindHoldButtonToEvent("btn_Status", TouchEvent.UNIT_STATUS);
		if(status != null) {
			status.SetHoldEvent(GetId(), TouchEvent.UNIT_STATUS);
		}
	}

	/// <summary>
	/// UIをセットアップ.
	/// </summary>
	private void SetupUI()
	{
		// Reads m_BtnContainer.RootObject directly, so this must run after StateLoad_End has
		// created the container.
		m_ActiveRoot = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Anchor_Center", true);

		GameObject go = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Unit_Status");
		if(go != null) {
			m_CharaInfo = new appUiHomeCharaInfo(go);
			m_StatusCollider = go.GetComponent<BoxCollider2D>();
		}

		go = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "flickCollider");
		if(go != null) {
			// The component is added at runtime and must be initialized before StateMain_Main
			// polls it.
			m_Flick = go.AddComponent<appUIFlickPanelHome>();
			m_Flick.Initialize();
		}

		// The background starts closed every time the UI is set up.
		SetBackgroundActive(false);

		m_MailBadge = new appUIBadge( GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "BadgeMail", true ) );
		m_MissionBadge = new appUIBadge( GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "BadgeMission", true ) );
		m_CrownBadge = new appUIBadge( GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "BadgeCrown", true ) );
		m_CrownSprite = GameObjectUtil.FindChildComponentAll<UISprite>( m_BtnContainer.RootObject, "CrownSpr", true );
		m_CrownCnt = GameObjectUtil.FindChildComponentAll<UILabel>( m_BtnContainer.RootObject, "CrownCnt", true );
		m_TasQuestBadge = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "BadgeQuest", true );
		// Refreshes right after the badges are found, so counts are shown before the view opens.
		RefreshBadges();

		// This is the request queued in LOAD_UI step 0. If it is absent, m_TutorialObject stays
		// null.
		sysAssetLoader.RequestInfo tutorial = m_Requests.Get("tutorial");
		if(tutorial != null) {
			m_TutorialObject = UnityEngine.Object.Instantiate(tutorial.unityObject) as GameObject;
			if(m_TutorialObject != null) {
				NGUIUtil.ChangeParentNGUI(m_TutorialObject.transform, appUIRootContainer.Anchor2D);
				m_TutorialObject.SetActive(false);
			}
		}
		// テロップ.
		m_Telop = GameObjectUtil.FindChildComponentAll<appUiTelop>( m_BtnContainer.RootObject, "Telop", true );
		// Must follow the m_Telop lookup, because SetupTelop does nothing to the display when
		// m_Telop is null.
		SetupTelop();
	}

	/// <summary>
	/// 右のトグルを閉じる.
	/// </summary>
	private void CloseToggle()
	{
		// Only the menu in the current layer is closed.
		sysViewLayer layer = viewController.GetCurrentLayer();
		appCommonMenuView commonMenu = layer.GetView<appCommonMenuView>();
		if(commonMenu != null) {
			commonMenu.CloseToggle();
		}
	}

	/// <summary>
	/// バッジのリフレッシュ.
	/// </summary>
	private void RefreshBadges()
	{
		// お知らせ(仮で未読数表示).
		if( m_MailBadge != null ) {
			// Zero hides the badge. Larger counts are clamped to 1..99, so 150 shows as 99.
			int cnt = appPlayerPrefs.GetNotReadMailNum();
			if( cnt > 0 ) {
				cnt = Mathf.Clamp( cnt, 1, 99 );

				m_MailBadge.Activate();
				m_MailBadge.SetNum( cnt );
			} else {
				m_MailBadge.Deactivate();
			}
		}

		// ミッション.
		if( m_MissionBadge != null ) {
			// Counts mission entries that the player can act on.
			int numCanReceive = 0;

			// 達成.
			List<appNetworkElement.DataAchievement> achievementsList = new List<appNetworkElement.DataAchievement>();
			if( appPlayerPrefs.achievement != null ) {
				// Copied into a list so that List.Find can be used per mission.
				achievementsList.AddRange( appPlayerPrefs.achievement );
			}

			Dictionary<int, appAchievementParam.Data> missionDict = appAchievementParam.GetDatas();
			if( missionDict != null ) {
				foreach( KeyValuePair<int, appAchievementParam.Data> pair in missionDict ) {
					long key = pair.Key;
					appAchievementParam.Data missionParam = pair.Value;

					// ミッションパラメータなら.
					if( !missionParam.isMission ) {
						// Entries that are not missions are skipped.
						continue;
					}

					// 子の場合（親進捗情報が有効な場合、子は必ず存在するはず.
					if( appNetworkUtil.IsValidServerId( missionParam.parentId ) ) {
						// A child mission counts only if its parent has progress. A found entry
						// with an invalid server id is treated as no progress.
						appNetworkElement.DataAchievement parentAchievementData = achievementsList.Find( o => o.achievement_id == missionParam.parentId );
						if( !appNetworkUtil.IsValidServerId( parentAchievementData.achievement_id ) ) {
							// 親の進捗がない場合は子を数えない.
							continue;
						}
					}
					// Looks up this mission's own progress the same way.
					appNetworkElement.DataAchievement achievementData = achievementsList.Find( o => o.achievement_id == missionParam.id );

					// 未達成（子のみ.
					if( !appNetworkUtil.IsValidServerId( achievementData.achievement_id ) ) {
						// With no progress, the mission is skipped if it was already read while
						// unachieved or if disclosure rules hide it; otherwise it counts.
						if( appPlayerPrefs.IsMissionReadInNotAchieved( key ) ) {
							continue;
						}
						if( !appHomeMissionView.IsDispByDisclosure( missionParam, achievementData ) ) {
							continue;
						}
						numCanReceive++;
						continue;
					}

					// 達成、未受取.
					if( achievementData.state == 0 ) {
						// Entries that have progress count only when state is 0; any other state
						// adds nothing.
						numCanReceive++;
					}
				}
			}
			if( numCanReceive <= 0 ) {
				m_MissionBadge.Deactivate();
			} else {
				// Clamped to at most 99, so 120 receivable missions show as 99.
				numCanReceive = Mathf.Clamp( numCanReceive, 0, 99 );
				m_MissionBadge.Activate();
				m_MissionBadge.SetNum( numCanReceive );
			}
		}

		// クラウン.
		if( m_CrownBadge != null ) {
			bool isRecvable = appPlayerPrefs.IsReceiveCrown();
			if( isRecvable ) {
				m_CrownBadge.Activate();
				// The crown badge shows "!" instead of a number.
				m_CrownBadge.SetString( "!" );
			} else {
				m_CrownBadge.Deactivate();
			}
		}
		// The crown count label and sprite are updated from the count whether or not the badge is
		// shown.
		int cnt2 = appPlayerPrefs.playerData.crown_cnt;
		appUIUtil.SetLabelText( m_CrownCnt, cnt2.ToString() );
		if( m_CrownSprite != null ) {
			m_CrownSprite.spriteName = appUIUtil.GetCrownSpriteNameFromCrownNum( cnt2 );
		}

		// タス連クエスト.
		if( m_TasQuestBadge != null ) {
			// Shown exactly when IsTasQuestOpen returns true.
			m_TasQuestBadge.SetActive( appUIUtil.IsTasQuestOpen() );
		}
	}

	#endregion // OBJECT

	#region PUBLIC

	/// <summary>
	/// UIをオープン開始する.
	/// </summary>
	public void OpenUI()
	{
		// Opens this panel, then the common header and footer found as "commonInfo" in the
		// homeMain layer.
		if(m_OpenClose != null) {
			m_OpenClose.Open();
		}

		// 共通ヘッダ・フッタは
		// そこから「ステータス」には行かないので、
		// ここでオープンしておく.
		sysViewLayer layer = viewController.GetLayer( "homeMain" );
		if( layer != null ) {
			appCommonMenuView commonMenuView = layer.GetView("commonInfo") as appCommonMenuView;
			if( commonMenuView != null ) {
				commonMenuView.OpenUI();
			}
		}
	}

	/// <summary>
	/// UIをクローズ開始する.
	/// </summary>
	public void CloseUI()
	{
		// Mirrors OpenUI for closing.
		if(m_OpenClose != null) {
			m_OpenClose.Close();
		}

		// 共通ヘッダ・フッタも
		// ここでクローズしておく.
		sysViewLayer layer = viewController.GetLayer( "homeMain" );
		if( layer != null ) {
			appCommonMenuView commonMenuView = layer.GetView("commonInfo") as appCommonMenuView;
			if( commonMenuView != null ) {
				commonMenuView.CloseUI();
			}
		}
	}

	/// <summary>
	/// チュートリアルを開始.
	/// </summary>
	public void StartTutorial(long gimmickId)
	{
		// Pushes a tutorial only when the current layer has none, so repeated calls do not stack
		// tutorial views.
		appGameTutorialView tutorialView = viewController.GetCurrentLayer().GetView<appGameTutorialView>();
		if(tutorialView == null) {
			viewController.Push("tutorial", new appGameTutorialView("tutorial", m_TutorialObject, gimmickId));
		}
	}
	public void StartTutorial(appGameTutorialView.TutorialUISet[] uiSetArray)
	{
		appGameTutorialView tutorialView = viewController.GetCurrentLayer().GetView<appGameTutorialView>();
		if(tutorialView == null) {
			// Same guard; this overload builds the tutorial from UI sets instead of a gimmick id.
			viewController.Push("tutorial", new appGameTutorialView("tutorial", m_TutorialObject, uiSetArray));
		}
	}

	public void EndTutorial()
	{
		// Pops only when a tutorial view exists in the current layer.
		appGameTutorialView tutorialView = viewController.GetCurrentLayer().GetView<appGameTutorialView>();
		if(tutorialView != null) {
			viewController.Pop();
		}
	}

	public bool IsEndTutorial()
	{
		// True once no tutorial view remains in the current layer.
		appGameTutorialView tutorialView = viewController.GetCurrentLayer().GetView<appGameTutorialView>();
		if(tutorialView == null) {
			return true;
		}
		return false;
	}

	#endregion // PUBLIC

	#region STATE

	/// <summary>
	/// 状態変更処理.
	/// </summary>
	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// Loading starts at LOAD_CHARA, and the atlas loads begin now, so they run while the
		// characters load.
		SetPhase(Phase.LOAD_CHARA);

		appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);
		appUIAtlasContainer.instance.AtlasLoadBuiltin("atlas_item");
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		switch(GetPhase()) {
		case Phase.LOAD_CHARA:
			// StateLoad_Chara returns true while it is still working.
			if(!StateLoad_Chara(state)) {
				SetPhase(Phase.LOAD_ATLAS);
			}
			break;

		case Phase.LOAD_ATLAS:
			if(!appUIAtlasContainer.instance.IsBusy()) {
				SetPhase(Phase.LOAD_UI);
			}
			break;

		case Phase.LOAD_UI:
			switch(state.proc) {
			case 0:
				// Step 0 queues both prefab requests once and jumps to step TWEEN_BACK_IN, where
				// the base load main runs every frame.
				m_Requests.Add("home", appAsset.loader.BlockLoadBuiltin(true, "Prefabs/UI/Home/Panel_Home_Bottom.prefab", null));
				m_Requests.Add("tutorial", appAsset.loader.BlockLoadBuiltin(true, "Prefabs/UI/InGame/Panel_GameTutorial.prefab", null));

				state.proc = TWEEN_BACK_IN;
				break;

			case TWEEN_BACK_IN:
				base.StateLoad_Main(state);
				break;
			}
			break;
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);

		// Tips are closed when loading ends.
		appTipsManager.CloseDeactivate();

		// ホームのカメラにCHARAのレイヤーマスクをかける.
		for(int i0=0, i1=UICamera.list.size; i0<i1; ++i0) {
			UICamera cam = UICamera.list[i0];
			if(cam != null && cam.name == "HomeCamera") {
				// Adds the CHARA layer bit to each camera named "HomeCamera". For layer 8 that is
				// 1<<8 = 256. If NameToLayer returns -1, the &31 turns it into bit 31.
				cam.cachedCamera.cullingMask |= (1 << (LayerMask.NameToLayer("CHARA") & 31));
			}
		}

		// ボタンコンテナ.
		m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get("home"), GetId());

		// オープンクローズコントローラ.
		m_OpenClose = new appUiOpenCloseController();
		// The whole root becomes the open/close target, and only the "BG" child gets the
		// background controller.
		m_OpenClose.Initialize(m_BtnContainer.RootObject);

		m_BackOpenClose = new appUiOpenCloseController();
		m_BackOpenClose.Initialize(GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "BG", true), true);

		m_OverlapCollider = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "OverlapCollider", true);
		if(m_OverlapCollider != null) {
			// Kept hidden until the invite state shows it.
			m_OverlapCollider.SetActive(false);
		}

		// Rewinds the open tween group so it plays from its start when StateOpen_Main calls Open.
		NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(appUiOpenCloseController.OPEN_TWEEN_GROUP_ID);
		if(group != null) {
			group.Reset();
		}

		// Buttons are bound before SetupUI, and both need m_BtnContainer from above.
		SetupButton();
		SetupUI();
	}

	protected virtual bool StateLoad_Chara(sysStateMachine state)
	{
		switch(state.proc) {
		case 0:
			// Takes the prefs deck only when none is set and no load is pending. A pending request
			// with a null deck means the deck was cleared on purpose, so it is not refilled.
			if(m_CurrentDesc == null && !m_IsCharaLoadRequested) {
				m_CurrentDesc = appPlayerPrefs.CurrentDeck;
			}
			if(m_CurrentDesc != null) {
				for(int i0 = 0; i0 < m_CurrentDesc.count; ++i0) {
					appPlayerPrefs.UserDeckParam.MemberParam member = m_CurrentDesc.GetParam(i0);
					if(member != null && member.isValid) {
						// Each valid member is created at its own slot index. Invalid or null
						// members leave their slot empty.
						appHomeCharaManager.instance.CreateHomeTop(i0, member, this);
					}
				}
			}
			state.proc = TWEEN_BACK_IN;
			break;
		case TWEEN_BACK_IN:
			// Waits, returning true, until the character manager reports valid.
			if(!appHomeCharaManager.instance.isValid) {
				break;
			}
			return false;
		default:
			// Any other step counts as finished.
			return false;
		}
		return true;
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// A pending load diverts to charaload, which requests open again when done. Its End clears
		// the flag, so the next entry here takes the else branch.
		if(m_IsCharaLoadRequested) {
			m_State.RequestState("charaload");
			return;
		} else {
			// デッキのステータス更新
			int rotateId = appHomeCharaManager.instance.rotateId;

			// Same front-slot test as the rotate handlers, but the collider is not toggled and the
			// hide branch does not stop the IN group first.
			if(m_CurrentDesc != null && 0 <= rotateId && rotateId < m_CurrentDesc.count && m_CurrentDesc[rotateId] != null) {
				// 開いていない場合.
				if(!m_IsStatusOpen) {
					NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_OUT);
					if(group != null)
					{
						group.Reset();
						group.Stop();
					}
					group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_IN);
					if(group != null) {
						group.Play(true, true);
					}
				}
				m_CharaInfo.Setup(m_CurrentDesc[rotateId].id);
				m_IsStatusOpen = true;
				// 開いていなかった時の処理.
			} else {
				// 開いている時の処理.
				if(m_IsStatusOpen) {
					NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_STATUS_OUT);
					if(group != null) {
						group.Play(true, true);
					}
				}
				m_IsStatusOpen = false;
			}
		}
		// ※なぜかobjをOnにしてノイズが走る時があるのでこれ以下ではSetActiveしない

		// 共通ヘッダ・フッタのバッジを更新しておく.
		appCommonMenuView commonMenuView = viewController.GetView("commonInfo") as appCommonMenuView;
		if( commonMenuView != null ) {
			// Refreshes the header and footer badges on every open that reaches this point.
			commonMenuView.BadgeRefresh();
		}

		// When the unit top is flagged to open at home, the active root is left as it is.
		if(appPlayerPrefs.isOpenUnitTopAtHome) {
			return;
		}
		if(m_ActiveRoot != null && !m_ActiveRoot.activeSelf)
		{
			m_ActiveRoot.SetActive(true);
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		switch((OpenProc)state.proc) {
		case OpenProc.WAIT:
			// Waits just over 0.1 of state time before starting the open tween.
			if(state.time > 0.1f) {
				m_OpenClose.Open();
				state.proc = (int)OpenProc.OPEN;
			}
			break;
		case OpenProc.OPEN:
			if(m_OpenClose.IsOpened) {
				// Main is requested once, and END then idles until the state changes.
				state.RequestState("main");
				state.proc = (int)OpenProc.END;
			}
			break;
		case OpenProc.END:
			break;
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		base.StateOpen_End(state);
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		m_OpenClose.Close();
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		if(m_OpenClose.IsClosed) {
			// Idle is requested once the close tween reports closed; StateClose_End then hides the
			// root.
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;

		if(m_ActiveRoot != null && m_ActiveRoot.activeSelf)
		{
			m_ActiveRoot.SetActive(false);
		}
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);

		// Hold tracking restarts each time main is entered.
		m_HoldFingerId = -1;
		m_HoldElapsedTime = 0.0f;

		// 招待状確認をチェック.
		if( !appHomeOtherInviteView.IsCheckInviteEnd( appPlayerPrefs.GetInvitePhasePostTutorial() ) ) {
			// Checks run in order: invite, start gift, round result. Each detour ends by
			// requesting main, so this method runs again and the next check applies.
			state.RequestState( "invite" );
			return;
		}
		if( !appPlayerPrefs.IsDispStartGift() ) {
			state.RequestState( "startGift" );
			return;
		}

		RoundPlayResult roundResult = CheckRoundPlayResult();
		if( roundResult != RoundPlayResult.None ) {
			// Stores the result type for the roundResult handlers before switching to that state.
			state.valueList.AddField( "resType", (int)roundResult );
			state.RequestState( "roundResult" );
			return;
		}
	}

	protected override void StateMain_Main(sysStateMachine state)
	{
		// Until the character manager is valid, neither the base main nor the input handling below
		// runs.
		if(!appHomeCharaManager.instance.isValid) {
			return;
		}

		base.StateMain_Main(state);

		// フリック走査.
		if( m_Flick != null ) {
			// A changed flick sends one rotate event. Right wins if both flags are set, and the
			// flick state is cleared afterwards.
			if( m_Flick.IsChanged ) {
				if( m_Flick.IsRightOn ) {
					touchEvent.Send(TouchEvent.UNIT_CHANGE_RIGHT);
				} else if( m_Flick.IsLeftOn ) {
					touchEvent.Send(TouchEvent.UNIT_CHANGE_LEFT);
				}
				m_Flick.Clear();
			}
		}

		// ユニット長押し判定.
		bool isHolding = false;
		// Hold timing needs both a current touch and the flick component.
		if( sysInputManager.IsTouch() && m_Flick != null ) {
			// タッチ情報.
			sysInputManager.TouchInfo touchInfo = null;
			// With no tracked finger, touch 0 is used; after that the same finger is followed by
			// its uniqid.
			if( m_HoldFingerId < 0 ) {
				touchInfo = sysInputManager.GetTouchInfo(0);
			} else {
				touchInfo = sysInputManager.GetTouchInfoFromUniqid( m_HoldFingerId );
			}

			// 一致する情報がない、指が動いている、いずれかの場合は処理しない.
			if( touchInfo != null && !touchInfo.isMove ) {
				// 更新.
				m_HoldFingerId = touchInfo.uniqid;
				// タッチ位置のコライダを取得.
				Camera currentCamera = UICamera.currentCamera;
				if( currentCamera != null ) {
					// Collects every 2D collider under the touch. The press counts only when all
					// hits are the flick collider, matched by name, so a touch on any button stops
					// the timer.
					Collider2D[] col2Ds = Physics2D.OverlapPointAll( currentCamera.ScreenToWorldPoint(touchInfo.pos) );
					if( col2Ds == null || col2Ds.Length <= 0 ) {
						isHolding = false;
					} else {
						// フリックコライダ以外があるか取得.
						Collider2D col = Array.Find(
							col2Ds,
							o => o.name != m_Flick.name
						);
						// フリックコライダのみなら計測.
						if( col == null ) {
							// 経過時間を加算して判定開始.
							m_HoldElapsedTime += sysTimerManager.DeltaTime;
							// Time is accumulated only on qualifying frames.
							isHolding = true;
						}
					}
				}
			}
		}
		// 離上時に値を破棄.
		if( !isHolding ) {
			// Any frame that does not qualify resets the timer, so the press must be continuous.
			// At 0.016 per frame, reaching 0.5 takes about 32 straight frames.
			m_HoldFingerId = -1;
			m_HoldElapsedTime = 0.0f;
		}
		// 判定閾値を超えたら処理..
		if( m_HoldElapsedTime >= HOLD_SRESHOLD ) {
			// After firing, the timer restarts from zero, so a still press would fire again after
			// another full threshold while this state runs.
			touchEvent.Send( TouchEvent.DECK_SELECT );
			appSoundManager.instance.PlaySE( "btnNext", 1f );
			m_HoldFingerId = -1;
			m_HoldElapsedTime = 0.0f;
		}
	}

	protected override void StateMain_End(sysStateMachine state)
	{
		base.StateMain_End(state);
	}

	protected virtual void StateCharaLoad_Begin(sysStateMachine state)
	{
		// Characters are cleared and input is disabled until StateCharaLoad_End.
		appHomeCharaManager.instance.Reset();
		OnInputDisable();
	}

	protected virtual void StateCharaLoad_Main(sysStateMachine state)
	{
		// With no deck, the info panel is hidden and open is requested. StateLoad_Chara still runs
		// this frame, skipping its member loop.
		if(m_CurrentDesc == null) {
			if(m_CharaInfo != null) {
				m_CharaInfo.SetActive(false);
			}
			state.RequestState("open");
		}

		// When the load finishes, the info panel is shown with the unit in the front slot.
		if(!StateLoad_Chara(state)) {
			if(m_CharaInfo != null) {
				m_CharaInfo.SetActive(true);
				if(m_CurrentDesc != null && m_CurrentDesc.count > 0) {
					int rotateId = appHomeCharaManager.instance.rotateId;
					if( m_CurrentDesc[rotateId] != null ) {
						m_CharaInfo.Setup(m_CurrentDesc[rotateId].id);
					}
				}

			}
			state.RequestState("open");
		}
	}

	protected virtual void StateCharaLoad_End(sysStateMachine state)
	{
		OnInputEnable();
		// Clearing the flag lets the next StateOpen_Begin update the status instead of reloading.
		m_IsCharaLoadRequested = false;
	}

	private void StateInvite_Begin(sysStateMachine state)
	{
		// The invite view replaces this one through ClosePush, and the overlap collider stays
		// active until this state ends.
		appHomeOtherInviteView otherInviteView = new appHomeOtherInviteView( "invite", appHomeOtherInviteView.DispType.PostTutorial );
		if( otherInviteView != null ) {
			viewController.ClosePush( otherInviteView.GetId(), otherInviteView );
		}

		if( m_OverlapCollider != null ) {
			m_OverlapCollider.SetActive( true );
		}
	}
	private void StateInvite_Main( sysStateMachine state )
	{
		// Waits until the invite view is gone, then goes to startGift if the gift has not been
		// shown, else to main.
		appHomeOtherInviteView otherInviteView = viewController.GetView<appHomeOtherInviteView>();
		if( otherInviteView == null ) {
			// スタートギフトへ.
			if( !appPlayerPrefs.IsDispStartGift() ) {
				state.RequestState( "startGift" );
			} else {
				state.RequestState( "main" );
			}
		}
	}
	private void StateInvite_End( sysStateMachine state )
	{
		if( m_OverlapCollider != null ) {
			m_OverlapCollider.SetActive( false );
		}
	}

	private void StateStartGift_Begin( sysStateMachine state )
	{
		// A banner window is built from the HomeTop/StartGift message set; without that set it is
		// pushed with no texts.
		appCommonWindowView commonWindowView = new appCommonWindowView(
			"startPresent",
			appCommonWindowView.WindowType.BANNER,
			false
		);
		if( commonWindowView != null ) {
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(
				appMessageParam.Category.UI,
				"HomeTop",
				"StartGift"
			);
			if( messageSet != null ) {
				commonWindowView.SetTitle( messageSet.GetString( "title" ) );
				commonWindowView.SetMessage( messageSet.GetString( "message" ) );
				commonWindowView.AddLabelParam( "Gift", messageSet.GetString( "gifts" ), true );
				commonWindowView.SetButtonLabel( appMessageParam.GetString(
						appMessageParam.Category.UI,
						"Common",
						"Button",
						"ok"
				), 0 );
				commonWindowView.SetBannerParam( messageSet.GetString( "atlas" ), messageSet.GetString( "img" ) );
			}
			viewController.Push( commonWindowView.GetId(), commonWindowView );
		}

		// The flag is set when the window is pushed, not when it is dismissed.
		appPlayerPrefs.SetDispStartGiftOn();
	}
	private void StateStartGift_Main( sysStateMachine state )
	{
		// Returns to main once no common window view remains.
		appCommonWindowView commonWindowView = viewController.GetView<appCommonWindowView>();
		if( commonWindowView == null ) {
			state.RequestState( "main" );
		}
	}
	private void StateStartGift_End( sysStateMachine state )
	{

	}

	/// <summary>
	/// ラウンド終了演出チェック.
	/// </summary>
	/// <returns>演出状態.</returns>
	private RoundPlayResult CheckRoundPlayResult()
	{
		// サーバー接続失敗していたら最終結果画面.
		if( appCommon.instance.roundPlay.GetResult() == appGameParam.RoundPlay.Result.FAILED_CONNECT ) {
			// A failed connection takes precedence over a pending play flag.
			return RoundPlayResult.PlayResult;
		}
		else if( appPlayerPrefs.roundPlayParams.isPlay ) {
			return RoundPlayResult.Window;
		}

		return RoundPlayResult.None;
	}

	/// <summary>
	/// ラウンド終了演出(最終結果を見なかった時、エラーウィンドウ表示).
	/// </summary>
	private void StateRoundResult_Begin(sysStateMachine state)
	{
		// Pushするやつ.
		RoundPlayResult resType = (RoundPlayResult)state.valueList.GetFieldInt("resType");
		// None builds no view, so StateRoundResult_Main finds nothing and requests main on its
		// first frame.
		sysViewBase view = null;
		if( resType == RoundPlayResult.PlayResult ) {
            view = new appGameRoundPlayResultView("roundPlayResult");
		}
		else if( resType == RoundPlayResult.Window ) {
			appCommonWindowView window = new appCommonWindowView("roundPlayError", appCommonWindowView.WindowType.SINGLE, false);
			if (window != null)
			{
				appMessageParam.MessageSet messageSet0 =
					appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "LapEnd");
				if (messageSet0 != null)
				{
					window.SetTitle(messageSet0.GetString("title"));
					window.SetMessage(messageSet0.GetString("message"));
					window.SetButtonLabel(appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Button", "ok"), 0);
				}
			}
			view = window;
		}
		if( view != null ) {
			// The chosen view replaces this one through ClosePush.
			viewController.ClosePush( view.GetId(), view );
		}
	}
	private void StateRoundResult_Main(sysStateMachine state)
	{
		// Pushされたやつのメインまで待機.
		RoundPlayResult resType = (RoundPlayResult)state.valueList.GetFieldInt("resType");
		sysViewBase view = null;
		if( resType == RoundPlayResult.PlayResult ) {
			// Waits while a view of the matching type still exists.
			view = viewController.GetView<appGameRoundPlayResultView>();
		}
		else if( resType == RoundPlayResult.Window ) {
			view = viewController.GetView<appCommonWindowView>();
		}
		if( view == null ) {
			state.RequestState( "main" );
		}
	}
	private void StateRoundResult_End(sysStateMachine state)
	{
		// 終了処理.
		RoundPlayResult resType = (RoundPlayResult)state.valueList.GetFieldInt("resType");
		// Only the Window case clears the play flag and saves. A failed-connection result stays as
		// it is in the round-play state.
		if( resType == RoundPlayResult.Window ) {
			// OKで終了する動作の時.
			appPlayerPrefs.roundPlayParams.isPlay = false;
			appPlayerPrefs.SaveOption();
		}
		state.valueList.RemoveField("resType");
	}

	#endregion // STATE

	#region Override UNITY_CYCLE

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();

		// On reactivation the menu is forced back to home, badges and telop are refreshed, the
		// background is closed and any leftover flick is cleared.
		appCommonMenuView commonMenuView = appCommonMenuView.GetCommonMenuView();
		if( commonMenuView != null ) {
			commonMenuView.ChangeToHomeForce();
		}

		RefreshBadges();
		SetupTelop();
		SetBackgroundActive( false );
		if( m_Flick != null ) {
			m_Flick.Clear();
		}

		m_TelopDatas = GetValidTelops( m_TelopDatas );
		// Clamps the index after re-filtering; for example, index 2 with one valid telop left
		// becomes 0.
		m_TelopCurrentIndex = m_TelopCurrentIndex >= m_TelopDatas.Length ? 0 : m_TelopCurrentIndex;
	}

	#endregion // Override UNITY_CYCLE

	#region TELOP
	/// <summary>
	/// テロップの一区切りが終わった時のコールバック.
	/// </summary>
	private void OnTelopEnd()
	{
		// *1クリックでキッチリ変化するために、
		// スクロールしている時のみ閉じる命令を送る.
		if( m_Telop != null ) {
			// Closes only when there are two or more telops or the current one scrolls. A single
			// text that fits stays on screen instead of cycling back to itself.
			bool isClosing =
				(
					m_TelopDatas != null &&
					m_TelopDatas.Length >= 2
				) ||
				m_Telop.isScroll
			;
			if( isClosing ) {
				m_Telop.RequestClose();
			}
		}
	}

	/// <summary>
	/// テロップが変更される時のコールバック.
	/// </summary>
	private void OnTelopChange()
	{
		if( m_Telop == null ) return;
		// With no telops left, the bar is hidden instead of showing stale text.
		m_Telop.Reset();
		if( m_TelopDatas.Length <= 0 ) {
			m_Telop.SetActive( false );
			return;
		}
		// Advances with wraparound: with 3 telops the index goes 0, 1, 2, 0.
		m_TelopCurrentIndex = m_TelopCurrentIndex >= m_TelopDatas.Length-1 ? 0 : m_TelopCurrentIndex+1;
		m_Telop.SetText( GetTelopMessage( currentTelop ) );
	}
	#endregion // TELOP

	#region BOX_OVER

	/// <summary>
	/// BOXがあふれた場合の警告ウィンドウ表示.
	/// </summary>
	/// <returns>表示したかどうか.</returns>
	private bool CheckBoxOver()
	{
		// No overflow returns false, and the caller continues.
		if( !appUIUtil.IsBoxOver() ) {
			return false;
		}

		// Every overflow pushes this three-button window and returns true, even if the message set
		// is missing.
		appCommonWindowView commonWindow = new appCommonWindowView(
			"boxOver",
			appCommonWindowView.WindowType.TRIPLE,
			true
		);
		if( commonWindow != null ) {
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(
				appMessageParam.Category.UI,
				"Common",
				"BoxLimit"
			);
			if( messageSet != null ) {
				commonWindow.SetTitle( messageSet.GetString("title") );
				commonWindow.SetMessage( messageSet.GetString("message") );
				commonWindow.SetButtonLabel( messageSet.GetString("extend"), 0 );
				commonWindow.SetButtonLabel( messageSet.GetString("composite"), 1 );
				commonWindow.SetButtonLabel( messageSet.GetString("sell"), 2 );
				commonWindow.SetOnTripleLeft( OnExtend );
				commonWindow.SetOnTripleCenter( OnComposite );
				commonWindow.SetOnTripleRight( OnSell );
			}
			viewController.Push( commonWindow.GetId(), commonWindow );
		}
		return true;
	}
	private void OnExtend()
	{
		// Pops back to homeMain before opening the shop, so the views stacked above are removed.
		viewController.Rollback( "homeMain" );
		viewController.Push( "shopTop", new appShopTopView( "shopTop" ) );
	}
	private void OnComposite()
	{
		// HomeMain以下をPopして開く.
		viewController.Rollback( "homeMain" );
		// Opens the unit top first, then the composite selection screen on top of it.
		viewController.Push( "unitTop", new appUnitTopView( "unitTop" ) );
		// 合成選択動作ウィンドウ.
		appHomeUnitListView selectComposite = new appHomeUnitListView( // 「合成」を選ぶ画面(ウィンドウではない)
			"selectComposite",
			appHomeUnitListView.WindowType.COMPOSITE
		);
		if( selectComposite != null ) {
			viewController.ClosePush( selectComposite.GetId(), selectComposite );
		}
		// 黒幕表示.
		sysViewLayer layer = viewController.GetLayer("homeMain");
		// The home view is found through its layer and its background opened behind the new
		// screens.
		if( layer != null ) {
			appHomeMainView mainView = layer.GetView<appHomeMainView>();
			if( mainView != null ) {
				mainView.SetBackgroundActive( true );
			}
		}
	}
	private void OnSell()
	{
		// HomeMain以下をPopして開く.
		viewController.Rollback( "homeMain" );
		// Same sequence as OnComposite, but in sale mode.
		viewController.Push( "unitTop", new appUnitTopView( "unitTop" ) );
		// 売却選択ウィンドウ.
		appHomeUnitListView selectComposite = new appHomeUnitListView( // 「売却」を選ぶ画面(ウィンドウではない)
			"unitSale",
			appHomeUnitListView.WindowType.SALE
		);
		if( selectComposite != null ) {
			viewController.ClosePush( selectComposite.GetId(), selectComposite );
		}
		// 黒幕表示.
		sysViewLayer layer = viewController.GetLayer("homeMain");
		if( layer != null ) {
			appHomeMainView mainView = layer.GetView<appHomeMainView>();
			if( mainView != null ) {
				mainView.SetBackgroundActive( true );
			}
		}
	}

	#endregion // BOX_OVER

	#region TELOP_METHOD

	/// <summary>
	/// 有効なテロップを取得する.
	/// </summary>
	private appNetworkElement.DataTelop[] GetValidTelops( appNetworkElement.DataTelop[] telops )
	{
		// Never returns null: null or empty input gives a new empty array, and otherwise only
		// telops with isValid are kept.
		if( telops == null || telops.Length <= 0 ) {
			return new appNetworkElement.DataTelop[0];
		}
		return Array.FindAll(
			telops,
			o => o.isValid
		);
	}
	/// <summary>
	/// テロップの文章を取得する.
	/// </summary>
	private string GetTelopMessage( appNetworkElement.DataTelop telop )
	{
		// Normal and any unlisted type return the raw message. Kame and Maintenance build their
		// text from message templates.
		switch( telop.type_id ) {
		case appNetworkElement.DataTelop.TypeId.Normal:
			return telop.message;
		case appNetworkElement.DataTelop.TypeId.Kame:
			return GetKameQuestTelopString();
		case appNetworkElement.DataTelop.TypeId.Maintenance:
			return GetNearMaintenanceString();
		}
		return telop.message;
	}
	/// <summary>
	/// 現在実行中のクエストから「カメプレ」が現在から1.5日以内に開催が始まるクエストを取得し、
	/// 「<quest>で300体攻略中」の文字列に<quest>を抜法した状態で返す.
	/// </summary>
	private string GetKameQuestTelopString()
	{
		List<appEventParam.Data> kames = GetKameQuestDatasForTelop();

		// 開始時間順に並び替え.
		Comparison<appEventParam.Data> timeComp = (a, b) => a.GetStartAt().CompareTo(b.GetStartAt());
		// Sorted by start time, so the event starting soonest is used. Starts of 500 and 300 put
		// 300 first.
		kames.Sort( timeComp );

		// 先頭から必要情報を抜き取り.
		appEventParam.Data eventParam = kames.Count > 0 ? kames[0] : null;
		// With no matching event, the quest name and the time range both become empty strings.
		appStageParam.Data stageParam = eventParam != null ? appStageParam.GetData( (int)eventParam.GetStageId() ) : null;

		// 文字列にする.
		string telopString = appMessageParam.GetString(
			appMessageParam.Category.UI,
			"HomeTop",
			"Telop", "kameQuest"
		);
		string questString = stageParam != null ? stageParam.GetName() : string.Empty;
		string timeString = string.Empty;
		if( eventParam != null ) {
			string timeStringStart = appUIUtil.ConvDateStringTime(eventParam.GetStartAt());
			string timeStringEnd = appUIUtil.ConvDateStringTime(eventParam.GetEndAt());
			timeString = timeStringStart + "～" + timeStringEnd;
		}

		// 置換える.
		telopString = telopString.Replace( "<quest>", questString );
		// Replaces every occurrence of each placeholder in the template.
		telopString = telopString.Replace( "<time>", timeString );

		// 返す.
		return telopString;
	}
	private string GetNearMaintenanceString()
	{
		string telopString = appMessageParam.GetString(
			appMessageParam.Category.UI,
			"HomeTop",
			"Telop", "maintenance"
		);
		// The next maintenance time from prefs fills the <time> placeholder.
		string timeString = appUIUtil.ConvDateStringYearMonthTime(appPlayerPrefs.nextMaintenanceTime);
		telopString = telopString.Replace("<time>", timeString);

		return telopString;
	}
	/// <summary>
	/// テロップ用に一番開始が近いカメプレのデータを取得する.
	/// </summary>
	private List<appEventParam.Data> GetKameQuestDatasForTelop()
	{
		// Times are compared in the same units as GetStartAt; the threshold of 129600 equals 1.5 ×
		// 86400 seconds.
		long nowTime = appNetworkElement.GetCurrentTime();
		List<appEventParam.Data> kames = new List<appEventParam.Data>();
		Dictionary<long, appEventParam.EventInfo> eventDatas = appEventParam.eventDatas;
		if( eventDatas == null ) {
			return kames;
		}

		// イベント情報グループを総回り.
		foreach( KeyValuePair<long, appEventParam.EventInfo> pair in eventDatas ) {
			appEventParam.EventInfo eventInfo = pair.Value;
			if( eventInfo == null ) {
				continue;
			}

			// The event key doubles as the stage id; keys with no stage data are skipped.
			appStageParam.Data eventStageParam = appStageParam.GetData((int)pair.Key);
			if( eventStageParam == null ) {
				continue;
			}
			// Only the four kame stage types go on to the date check.
			switch( eventStageParam.GetType() ) {
			case appCommonParam.StageType.KAME_FORECAST:
			case appCommonParam.StageType.KAME:
			case appCommonParam.StageType.RARE_KAME_FORECAST:
			case appCommonParam.StageType.RARE_KAME:
				break;
			default:
				continue;
			}

			// 条件.
			// ・公開されている.
			// ・終了していない.
			// ・開催開始が現在から1.5日以内.
			Predicate<appEventParam.Data> cond = (o) => {
				if( !o.isTypeOpen ) {
					return false;
				}
				if( nowTime >= o.GetEndAt() ) {
					return false;
				}
				// A start 100000 ahead passes (≤129600) and one 200000 ahead fails. An already
				// started event gives a negative diff and passes as long as it has not ended.
				long diff = o.GetStartAt() - nowTime;
				long threshold = 129600; // 1.5日.
				if( diff > threshold ) {
					return false;
				}
				return true;
			};

			// 該当を検索して、あれば「カメプレ」扱い.
			List<appEventParam.Data> gvg = eventInfo.datas.FindAll(cond);
			// なければ次へ.
			if( gvg == null || gvg.Count <= 0 ) {
				continue;
			}
			// あれば、「カメプレ」配列に加える.
			kames.AddRange( gvg );
		}

		return kames;
	}

	#endregion // TELOP_METHOD
}
