/*
 * Runs the crown screen of the home menu: it loads a prefab, builds nested UI helper classes over
 * it, and steps a state machine through list browsing, a server receive request, a bonus reveal
 * window, one reveal view per received unit, and a one-time tutorial window. Refresh turns the
 * cached crown count plus appPlayerPrefs and appCrownParam data into reward and achievement models
 * and hands them to the UICrownView sub-panels. OnReceive sends a network request; its success
 * callback writes the response into appPlayerPrefs, queues received unit ids and routes through
 * "connecting" into "rewardOpen". The two scrolling lists reuse a fixed pool of duplicated row
 * objects, moving rows between active and disabled lists as they enter or leave the visible area.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class appHomeCrownView : sysViewBase
{
	// とりあえずHomeに配置
	private readonly string RESOURCE_PATH = "Prefabs/UI/Home/Panel_Crown.prefab";
	/// <summary>
	/// Serves both as the tutorial flag key checked in StateOpen_Main and as the view id of the
	/// tutorial window pushed in StateTutorial_Begin.
	/// </summary>
	private readonly string TUTORIAL_KEY = "crownTutorial";

	// ボタンコールバック
	private enum TouchEvent
	{
		RETURN,
		REWARD,
		ACHIEVEMENT,
		RECEIVE,
		SHOW_STATUS_NEXT_REWARD,
		SHOW_STATUS_REWARD_LIST,
		SHOW_STATUS_IN_RECEIVED,
		BONUS_CLOSE,

		/// <summary>
		/// Sizes the touch event table in Initialize, so new events must be declared before it.
		/// </summary>
		MAX
	}

	/// <summary>
	/// Sub-steps of the "rewardOpen" state, kept in state.proc: wait for unit icons, pause 0.1
	/// seconds, start the open tween, then wait for it to finish and hand over to "rewardMain".
	/// </summary>
	private enum BonusOpenPhase
	{
		SETUP,
		CRUMPLE_PROVISION,
		OPEN,
		OPENED,
		END,
	}

	/// <summary>
	/// Sub-steps of the "unitDir" state, kept in state.proc; after ATLAS_LOAD the cycle
	/// UI_CLOSE_WAIT, WAIT_DIRECTION_END, UI_OPEN_WAIT repeats once for each queued unit.
	/// </summary>
	private enum UnitDirectionPhase
	{
		ATLAS_LOAD,
		UI_CLOSE_WAIT,
		WAIT_DIRECTION_END,
		UI_OPEN_WAIT,
	}

	private appUIButtonContainer m_BtnContainer;
	private appUiOpenCloseController m_OpenClose;
	private UICrownView m_UI;

	/// <summary>
	/// The list mode to show after the next listClose/listOpen swap; Refresh also passes it to
	/// SetAbleReceive, so the receive button follows this value rather than the mode currently on
	/// screen.
	/// </summary>
	private appHomeCrownView.UICrownView.Mode m_NextOpenMode = appHomeCrownView.UICrownView.Mode.ACHIEVEMENT;

	private int m_CrownNum;
	private CrownReward[] m_CrownRewards;
	private CrownAchievement[] m_CrownAchievementsProgress;
	/// <summary>
	/// Written as an out value by UINextReward.Setup during Refresh, and read by
	/// OnShowStatusNextReward to open that unit's status view.
	/// </summary>
	private int m_NextRewardCharaId = 0;

	/// <summary>
	/// Abilities as they stood before the last receive; OnReceiveSuccess compares it with the new
	/// server list to find what was gained, and only then does StateConnecting_End overwrite it.
	/// </summary>
	private appNetworkElement.DataCrownAbility[] m_ReceivedAbilities;

	/// <summary>
	/// Built in OnReceiveSuccess and read by StateRewardOpen_Begin to fill the bonus window.
	/// </summary>
	private CrownReceiveBonus m_ReceiveBonus;
	/// <summary>
	/// Controls whether the receive button is shown; OnReceiveSuccess sets it false and nothing in
	/// this class sets it back to true.
	/// </summary>
	private bool m_IsReceive;

	/// <summary>
	/// Target state that "connecting" moves to once the network is idle.
	/// </summary>
	private string m_NextState = string.Empty;
	/// <summary>
	/// Queue of unit ids from receives; "unitDir" shows index 0 and removes it only after its
	/// reveal view has closed.
	/// </summary>
	private List<int> m_ReceivedUnits = new List<int>();

	/// <summary>
	/// Caches crown count, abilities and the receive flag at construction; they are re-read only in
	/// StateConnecting_End, so between receives the screen shows these values.
	/// </summary>
	public appHomeCrownView( string id ) : base( id )
	{
		m_CrownNum			= appPlayerPrefs.playerData.crown_cnt;
		m_ReceivedAbilities = appPlayerPrefs.crown_ability;
		m_IsReceive			= appPlayerPrefs.IsReceiveCrown();
	}

	/// <summary>
	/// Used as a message key for the special unit ability, as the GameObject name searched in the
	/// bonus summary and reward window, and as the name prefix of duplicated unit rows.
	/// </summary>
	private static readonly string SPECIAL_UNIT_KEY = "SPECIAL_UNIT";

	// 報酬アイテムのユニット種別
	private const int GACHA_UNIT_ITEM_TYPE = 4;

	// 初期化
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// タッチ
		touchEvent.Initialize( (int)TouchEvent.MAX );
		// Every handler returns false; handlers that must not run mid-transition check the current
		// state name themselves, and input is also switched off around transitions.
		touchEvent.SetProcess( 0, TouchEvent.RETURN,					OnTouchReturn );
		touchEvent.SetProcess( 0, TouchEvent.REWARD,					OnRewardList );
		touchEvent.SetProcess( 0, TouchEvent.ACHIEVEMENT,				OnAchievementList );
		touchEvent.SetProcess( 0, TouchEvent.RECEIVE,					OnReceive );
		touchEvent.SetProcess( 0, TouchEvent.SHOW_STATUS_NEXT_REWARD,	OnShowStatusNextReward );
		touchEvent.SetProcess( 0, TouchEvent.SHOW_STATUS_REWARD_LIST,	OnShowStatusRewardList );
		touchEvent.SetProcess( 0, TouchEvent.SHOW_STATUS_IN_RECEIVED,	OnShowStatusInReceived );
		touchEvent.SetProcess( 0, TouchEvent.BONUS_CLOSE,				OnBonusClose );

		// 初期化ステート
		m_State.AddState( "setup",		null,						StateSetup_Main,		null);

		// １リスト表示チェンジ
		m_State.AddState("listOpen",	StateListOpen_Begin,		StateListOpen_Main,		StateListOpen_End  );
		// listClose hides the list, swaps the mode and calls Refresh while hidden, then hands over
		// to listOpen, which plays the open tween and enables input on leaving.
		m_State.AddState("listClose",	StateListClose_Begin,		StateListClose_Main,	StateListClose_End  );

		// 報酬画面と１リストがくっついているので強制規定チェックが利かないかも

		// ２報酬画面立ち上げ
		m_State.AddState( "rewardOpen",	StateRewardOpen_Begin,		StateRewardOpen_Main,	null );

		// ３報酬画面操作
		m_State.AddState( "rewardMain",	StateRewardMain_Begin,		StateRewardMain_Main,	StateRewardMain_End  );

		// ４報酬画面閉じ
		m_State.AddState( "rewardClose",	StateRewardClose_Begin,	StateRewardClose_Main,	null  );

		// Waits for the network to go idle, then moves to m_NextState; its End step reloads the
		// crown data and refreshes the screen.
		m_State.AddState( "connecting",	StateConnecting_Begin,		StateConnecting_Main,	StateConnecting_End );

		// おめでとうメッセージ閉じたあと
		m_State.AddState("unitDir", StateUnitDirection_Begin, StateUnitDirection_Main, StateUnitDirection_End);

		// チュートリアル
		m_State.AddState("tutorial", StateTutorial_Begin, StateTutorial_Main, StateTutorial_End);
	}

	// UIセットアップ
	private void UISetup( GameObject root )
	{
		// Constructing UICrownView also builds the pooled row objects that BindEvent later looks
		// up by name.
		m_UI = new UICrownView( root );
		m_UI.SetListMode( UICrownView.Mode.ACHIEVEMENT );
		m_UI.SetupPlayer( appPlayerPrefs.playerData );
		// Refresh needs m_UI to exist, so it must follow the constructor.
		Refresh();
	}

	private void BindEvent() 
	{
		m_BtnContainer.BindButtonToEvent( "Close", TouchEvent.RETURN );
		m_BtnContainer.BindButtonToEvent( "CrownRewardListTab",	TouchEvent.REWARD );
		m_BtnContainer.BindButtonToEvent( "CrownAcquisitionTab", TouchEvent.ACHIEVEMENT );
		m_BtnContainer.BindButtonToEvent( "btn_acquisition", TouchEvent.RECEIVE );
		m_BtnContainer.BindButtonToEvent( "btn_ok", TouchEvent.BONUS_CLOSE );

		// The hold button is null when the named object is missing, so hold registration is
		// guarded.
		var holdBtn = m_BtnContainer.BindHoldButtonToEvent( "Btn_BonusCharIcon", TouchEvent.SHOW_STATUS_NEXT_REWARD );
		if ( holdBtn != null )
		{
			holdBtn.SetHoldEvent( GetId(), TouchEvent.SHOW_STATUS_NEXT_REWARD );
		}

		// 報酬リスト
		GameObject rewardList = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "CrownRewardListView", true );
		if( rewardList != null )
		{
			// Pool rows are named in creation order across types: 20 TEXT rows CrownContent01 to
			// CrownContent20, then 12 ICON rows CrownContent21 to CrownContent32. Only icon rows
			// get hold events: i runs 20 to 31, looks up names 21 to 32, and stores i as "index",
			// which equals the pool row's itemIndex read back by GetCrownItemFromItemIndex.
			int start = appHomeCrownView.UICrownList.ITEM_MAX[ (int)UICrownItem.Type.TEXT ];

			// アイコンアイテム型
			{
				for( int i = start; i < ( start + appHomeCrownView.UICrownList.ITEM_MAX[ (int)UICrownItem.Type.ICON ] ); i++ )
				{
					GameObject obj		 = GameObjectUtil.FindChildAll( rewardList, "CrownContent" + (i + 1).ToString("00"), true );
					UIButton btn		 = obj != null ? obj.GetComponentInChildren<UIButton>( true ) : null;

					if ( btn == null )  continue;
					var hold = m_BtnContainer.BindHoldButtonToEvent( btn, TouchEvent.SHOW_STATUS_REWARD_LIST );

					if ( hold != null )
					{
						hold.SetHoldEvent( GetId(), TouchEvent.SHOW_STATUS_REWARD_LIST );
						hold.values.SetField( "index", i );
					}
				}
			}
		}

		// No unit rows have been duplicated yet at this point, so this binds the first CharIcon
		// found under the root; duplicated rows get their hold events in UINewBonus.Setup.
		var bonusHold = m_BtnContainer.BindHoldButtonToEvent( "CharIcon", TouchEvent.SHOW_STATUS_IN_RECEIVED );
		if ( bonusHold != null )
		{
			bonusHold.SetHoldEvent( GetId(), TouchEvent.SHOW_STATUS_IN_RECEIVED );
		}
	}

	// リリース
	public override void Release()
	{
		// Child UI is released before the button container that owns the root, and the base class
		// is released last.
		if ( m_UI != null )
		{
			m_UI.Release();
			m_UI = null;
		}

		if ( m_BtnContainer != null )
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		base.Release();
	}

	// 更新
	public override void Update()
	{
		base.Update();

		if ( m_UI != null )
		{
			m_UI.Update();
		}
	}

	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// The load request is keyed by this view's id, which StateLoad_End uses to fetch the
		// result.
		m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, RESOURCE_PATH ) );
	}

	protected override void StateLoad_Main( sysStateMachine state )
	{
		// Waits until every pending load request is finished before moving on to "setup".
		if ( m_Requests.IsBusy() == false )
		{
			state.RequestState( "setup" );
		}
	}

	protected override void StateLoad_End( sysStateMachine state )
	{
		// Everything that needs the loaded root is built here; if the request is missing, none of
		// it is created.
		sysAssetLoader.RequestInfo request = m_Requests.Get( GetId() );
		if ( request != null )
		{
			m_BtnContainer = appUIUtil.SetupButtonContainer( request, GetId() );

			// 開け閉め
			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );		

			// UIセットアップ
			UISetup( m_BtnContainer.RootObject );

			// Must follow UISetup, because the reward-list pool rows it binds are created by the
			// UICrownList constructor.
			BindEvent();

			// Resets the open tween group so the panel waits in its pre-open pose until
			// StateOpen_Begin plays it.
			var tweenGroup = m_OpenClose.TweenList.GetGroup( appUiOpenCloseController.OPEN_TWEEN_GROUP_ID );
			if(tweenGroup != null)
			{
				tweenGroup.Reset();
			}
		}
	}

	// セットアップ
	private void StateSetup_Main( sysStateMachine state )
	{
		// This state updates the UI itself so icon loading makes progress before the view goes
		// idle.
		m_UI.Update();

		// Only the next-reward chara icon is checked here.
		if ( m_UI.IsIconSetuped() )
		{
			state.RequestState( "idle" );
		}
	}

	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// 背景光
		appHomeMainView homeView = viewController.GetView<appHomeMainView>();
		if ( homeView != null )
		{
			homeView.SetBackgroundActive( true );
		}
		// The home background is switched on first so it is visible while the open tween plays.
		m_OpenClose.Open();
	}

	protected override void StateOpen_Main( sysStateMachine state )
	{
		if ( m_OpenClose.IsOpened == true )
		{
			// If the tutorial flag is not yet set, the tutorial window is shown first; that state
			// then moves to "main".
			string nextState = appPlayerPrefs.IsTutorialFlag(TUTORIAL_KEY) ? "main" : "tutorial";
			state.RequestState( nextState );
		}
	}

	protected override void StateOpen_End( sysStateMachine state )
	{
		m_OpenEnd = true;
		// Hides the home characters once the panel is fully open; OnTouchReturn and
		// StateUnitDirection_End show them again.
		appHomeCharaManager.instance.SetDisp( false );
	}

	protected override void StateClose_Begin( sysStateMachine state )
	{
		m_OpenClose.Close();
	}

	protected override void StateClose_Main( sysStateMachine state )
	{
		if ( m_OpenClose.IsClosed == true )
		{
			state.RequestState( "idle" );
		}
	}

	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;
	}

	private void StateListOpen_Begin( sysStateMachine state )
	{
		// Only a switch into reward mode can reposition the scroll.
		if( m_NextOpenMode == UICrownView.Mode.REWARD)
		{
			var rewardList = m_UI.crownRewardList;
			// isFirstOpen is set after the first jump, so later tab switches keep the user's
			// scroll position.
			if ( rewardList != null && ! rewardList.isFirstOpen )
			{
				// Rewards are sorted from highest to lowest requirement; for example with
				// requirements [30, 20, 10] and 15 crowns, the search returns the 20-crown reward
				// and the list scrolls to centre it.
				var notAchievement = GetNotAchieveRewardsFirst( m_CrownRewards );
				var pos = rewardList.GetPosInScrollView( notAchievement );

				rewardList.SetScrollPos( pos );
				rewardList.isFirstOpen = true;
			}
		}
		// Does nothing if the list is not fully closed; on the first entry from listClose the list
		// has already closed.
		m_UI.ListOpen();
	}

	private void StateListOpen_Main( sysStateMachine state )
	{
		if( m_UI.isListOpened )
		{
			state.RequestState( "main" );
		}
	}

	private void StateListOpen_End( sysStateMachine state )
	{
		OnInputEnable();
	}

	private void StateListClose_Begin( sysStateMachine state )
	{
		OnInputDisable();
		m_UI.ListClose();
	}
	private void StateListClose_Main( sysStateMachine state )
	{
		if( m_UI.isListClosed )
		{
			// The mode is switched while the list is hidden, and Refresh rebuilds both lists and
			// the receive button for it.
			m_UI.SetListMode( m_NextOpenMode );
			Refresh();

			state.RequestState( "listOpen" );
		}
	}
	private void StateListClose_End( sysStateMachine state )
	{
	}

	private void StateRewardOpen_Begin( sysStateMachine state )
	{
		// The bonus is filled before the state proc is reset, and Setup resets the tween groups so
		// the window opens from its start pose.
		var bonus = m_UI.newBonus;
		if ( bonus != null )
		{
			bonus.Setup( m_ReceiveBonus, GetNextRewardAtCrownNum( m_CrownNum ) );
		}

		state.proc = (int)BonusOpenPhase.SETUP;

		// The jingle plays when at least one new ability was gained; otherwise the plain crown
		// sound plays.
		string se = m_ReceiveBonus.isValidAbility ? "Jingle_result01" : "sCrownGet" ;
		appSoundManager.instance.PlaySE( se );
	}

	private void StateRewardOpen_Main( sysStateMachine state )
	{
		var bonus = m_UI.newBonus;
		switch( (BonusOpenPhase)state.proc )
		{
		case BonusOpenPhase.SETUP:
			// A missing bonus panel skips the icon wait.
			if( bonus == null || bonus.IsIconsSetuped() )
			{
				state.proc = (int) BonusOpenPhase.CRUMPLE_PROVISION;
				// state.time is reset on entering CRUMPLE_PROVISION, so the next phase begins 0.1
				// seconds later.
				state.time = 0.0f;
			}
			break;
		case BonusOpenPhase.CRUMPLE_PROVISION:
			if( state.time >= 0.1f )
			{
				state.proc = (int) BonusOpenPhase.OPEN;
			}
			break;
		case BonusOpenPhase.OPEN:
			// The open tween is started exactly once, because the phase advances in the same
			// frame.
			if( bonus != null )
			{
				bonus.Open();
			}
			state.proc = (int) BonusOpenPhase.OPENED;
			break;
		case BonusOpenPhase.OPENED:
			// OnOpen re-enables the reward scroll view that Open disabled; proc is set to END so
			// no branch runs while the state change is pending.
			if( bonus == null || bonus.isOpened )
			{
				bonus.OnOpen();
				state.RequestState( "rewardMain" );
				state.proc = (int) BonusOpenPhase.END;
			}
			break;
		}
	}

	private void StateRewardMain_Begin( sysStateMachine state )
	{
		// Input is on only while the reward window is fully shown; OnBonusClose also checks that
		// the state is "rewardMain".
		OnInputEnable();
	}

	private void StateRewardMain_Main( sysStateMachine state )
	{
	}

	private void StateRewardMain_End( sysStateMachine state )
	{
		OnInputDisable();
	}

	private void StateRewardClose_Begin( sysStateMachine state )
	{
		// Closes only if the bonus window is fully open.
		m_UI.NewBonusClose();	
	}
	private void StateRewardClose_Main( sysStateMachine state )
	{
		if( m_UI.isNewBonusClosed )
		{
			// Unit reveals come after the bonus window closes; with nothing queued the screen goes
			// straight back to "main".
			string nextState = ( m_ReceivedUnits != null && m_ReceivedUnits.Count > 0 ) ? "unitDir" : "main";
			state.RequestState( nextState );
		}
	}

	// 接続
	private void StateConnecting_Begin( sysStateMachine state )
	{
		OnInputDisable();
		// OnReceive normally creates the loading indicator and OnReceiveSuccess destroys it, so
		// this creates a new one for the connecting wait.
		if ( NGUILoading.HasInstance() == false )
		{
			NGUILoading.Create( "connecting" );
		}
	}

	private void StateConnecting_Main( sysStateMachine state )
	{
		// Moves on only after every queued network request has finished.
		if ( appNetwork.instance.IsConnecting == false )
		{
			state.RequestState( m_NextState );
		}
	}

	private void StateConnecting_End( sysStateMachine state )
	{
		// Runs after OnReceiveSuccess has stored the new player data, so the refreshed screen
		// shows the post-receive crown count; pastCrownCnt has already been captured from the old
		// value.
		m_CrownNum = appPlayerPrefs.playerData.crown_cnt;
		m_ReceivedAbilities = appPlayerPrefs.crown_ability;
		Refresh();

		if ( NGUILoading.HasInstance() )
		{
			NGUILoading.Destroy();
		}
	}

	private void StateUnitDirection_Begin(sysStateMachine state)
	{
		// With nothing queued, this returns to the previous state without closing the panel.
		if ( m_ReceivedUnits == null || m_ReceivedUnits.Count <= 0 )
		{
			state.RequestState( state.GetPrevStateName() );
			return;
		}

		// The main panel starts closing while the word atlas loads, so both waits can overlap.
		m_OpenClose.Close();
		// Starts at ATLAS_LOAD, so the reveal waits until the atlas load finishes.
		state.proc = (int)UnitDirectionPhase.ATLAS_LOAD;
		OnInputDisable();

		// StateUnitDirection_End builds the same atlas name to unload it, so the two must stay in
		// step.
		string langSuffix = "_ja";
		appUIAtlasContainer.instance.AtlasLoad( "atlas_word" + langSuffix, true );
	}

	private void StateUnitDirection_Main(sysStateMachine state)
	{
		switch( (UnitDirectionPhase)state.proc )
		{
		case UnitDirectionPhase.ATLAS_LOAD:
			if ( ! appUIAtlasContainer.instance.IsBusy() )
			{
				state.proc = (int)UnitDirectionPhase.UI_CLOSE_WAIT;
			}
			break;
		case UnitDirectionPhase.UI_CLOSE_WAIT:
			if( m_OpenClose.IsClosed )
			{
				// Always reveals the head of the queue, and only once the main panel is fully
				// closed.
				viewController.Push( "newUnit", new appNewUnitView( "newUnit", m_ReceivedUnits[ 0 ], appNewUnitView.ViewType.GACHA ) );
				state.proc = (int)UnitDirectionPhase.WAIT_DIRECTION_END;
			}
			break;
		case UnitDirectionPhase.WAIT_DIRECTION_END:
			// The reveal counts as finished when no appNewUnitView is left on the controller.
			appNewUnitView unitDir = viewController.GetView<appNewUnitView>();
			if( unitDir == null )
			{
				m_OpenClose.Open();
				// The unit is removed only after its view has closed, so the head of the queue
				// always matches the reveal on screen.
				m_ReceivedUnits.RemoveAt(0);
				state.proc = (int)UnitDirectionPhase.UI_OPEN_WAIT;
			}
			break;
		case UnitDirectionPhase.UI_OPEN_WAIT:
			if( m_OpenClose.IsOpened )
			{
				// With two queued units, the cycle closes, reveals, reopens, then closes again for
				// the second, and goes to "main" after the second reopen.
				if( m_ReceivedUnits.Count > 0 )
				{
					m_OpenClose.Close();
					state.proc = (int)UnitDirectionPhase.UI_CLOSE_WAIT;
				}
				else
				{
					state.RequestState( "main" );
				}
			}
			break;
		}
	}

	private void StateUnitDirection_End(sysStateMachine state)
	{
		// Shows the home characters again, guarded because the manager instance may not exist.
		if ( appHomeCharaManager.HasInstance )
		{
			appHomeCharaManager.instance.SetDisp( true );
		}

		string langSuffix = "_ja";
		// Releases the word atlas loaded in StateUnitDirection_Begin.
		appUIAtlasContainer.instance.Unload( "atlas_word" + langSuffix );
	}

	// チュートリアルメッセージ描画
	private void StateTutorial_Begin(sysStateMachine state)
	{
		// The window's view id is TUTORIAL_KEY, which is also the flag key saved in
		// StateTutorial_End.
		appCommonWindowView window = new appCommonWindowView(TUTORIAL_KEY, appCommonWindowView.WindowType.SINGLE, false);
		if (window != null)
		{
			// メッセージセットを取得
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI,
				"SupportWindow", "Crown");
			// If the message set is missing, the window opens with an empty title and message.
			string title = messageSet != null ? messageSet.GetString("title") : string.Empty;
			string message = messageSet != null ? messageSet.GetString("message") : string.Empty;

			// OK文字取得
			string okButtonLabel = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");

			window.SetTitle(title);
			window.SetMessage(message);
			window.SetButtonLabel(okButtonLabel, 0);

			viewController.Push(window.GetId(), window);
		}
	}

	private void StateTutorial_Main(sysStateMachine state)
	{
		// The tutorial ends once no common window is on the controller, that is, once the user has
		// closed it.
		appCommonWindowView window = viewController.GetView<appCommonWindowView>();

		if (window == null)
		{
			state.RequestState("main");
		}
	}

	private void StateTutorial_End(sysStateMachine state)
	{
		// フラグを立ててセーブ
		appPlayerPrefs.SetTutorialFlag(TUTORIAL_KEY, true);
		// The flag is set and saved on leaving the state, so the tutorial is shown only once.
		appPlayerPrefs.SaveTutorial();
	}

	#region OnClick
	// リーダーで戻る
	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		appSoundManager.instance.PlaySE("btnBack");

		// Shows the home characters again before the base class closes this view, undoing
		// StateOpen_End.
		appHomeCharaManager.instance.SetDisp( true );

		return base.OnTouchReturn( msg );
	}

	// 表示変更（報酬リスト）
	private bool OnRewardList( sysEventController.Message msg )
	{
		// Tab switches are ignored outside "main", which keeps them from interrupting a
		// transition.
		if( m_State.GetCurrentStateName() != "main" )
		{
			return false;
		}

		// Tapping the tab that is already active does nothing and plays no sound.
		if( m_UI.currentListMode == UICrownView.Mode.REWARD )
		{
			return false;
		}

		// The target mode is stored first, because StateListClose_Main reads it once the list has
		// closed.
		m_NextOpenMode = appHomeCrownView.UICrownView.Mode.REWARD;
		m_State.RequestState( "listClose" );
		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}

	// 表示変更（達成度リスト）
	private bool OnAchievementList( sysEventController.Message msg )
	{
		if ( m_State.GetCurrentStateName() != "main" )
		{
			return false;
		}

		if ( m_UI.currentListMode == UICrownView.Mode.ACHIEVEMENT )
		{
			return false;
		}

		m_NextOpenMode = appHomeCrownView.UICrownView.Mode.ACHIEVEMENT;
		m_State.RequestState( "listClose" );
		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}

	// 報酬受取
	private bool OnReceive( sysEventController.Message msg )
	{
		// Neither the state nor m_IsReceive is checked here; input stays off until
		// OnReceiveSuccess or OnReceiveError turns it back on.
		appNetElm_CrownReceive req = new appNetElm_CrownReceive();
		if ( req != null )
		{
			req.OnSuccess	= OnReceiveSuccess;
			req.OnError		= OnReceiveError;
			req.OnErrBegin	= OnReceiveErrorBegin;
		}

		appNetwork.instance.RequestAdd( req );

		// The indicator is destroyed by OnReceiveSuccess or by OnReceiveErrorBegin.
		if( NGUILoading.HasInstance() == false )
		{
			NGUILoading.Create( "connecting" );
		}

		OnInputDisable();
		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}


	private bool OnShowStatusNextReward( sysEventController.Message msg )
	{
		// Uses the chara id captured by the last Refresh.
		viewController.Push( "unitStatus", new appHomeUnitStatusView( "unitStatus", m_NextRewardCharaId, appHomeUnitStatusView.ViewMode.PARAM ) );
		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}

	private bool OnShowStatusRewardList( sysEventController.Message msg )
	{
		// The index is the pool itemIndex stored on the hold button in BindEvent.
		int index = msg.valueList.GetFieldInt( "index" );
	
		var rewardList = m_UI.crownRewardList;
		if ( rewardList == null )
		{
			return false;
		}

		// Searches only active rows, so a pool row that is not currently showing a reward returns
		// null and nothing opens.
		var item = rewardList.GetCrownItemFromItemIndex( index );
		if ( item == null )
		{
			return false;
		}
		
		viewController.Push( "unitStatus", new appHomeUnitStatusView( "unitStatus", item.charId, appHomeUnitStatusView.ViewMode.PARAM ) );
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnShowStatusInReceived( sysEventController.Message msg )
	{
		int index = msg.valueList.GetFieldInt( "index" );

		var bonus = m_UI.newBonus;
		if ( bonus == null )
		{
			return false;
		}

		// GetRewardUnitId returns 0 for an index out of range, and that is filtered by the server
		// id check.
		int unitId = bonus.GetRewardUnitId( index );
		if ( !appNetworkUtil.IsValidServerId( unitId ) )
		{
			return false;
		}

		viewController.Push( "unitStatus", new appHomeUnitStatusView( "unitStatus", unitId, appHomeUnitStatusView.ViewMode.PARAM ) );
		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}

	private bool OnBonusClose( sysEventController.Message msg )
	{
		// Only the fully opened reward window can be closed; taps during its open animation are
		// ignored.
		if ( m_State.GetCurrentStateName() != "rewardMain" )
		{
			return false;
		}

		state.RequestState( "rewardClose" );
		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}
	#endregion // OnClick

	private void OnReceiveSuccess( appNetworkElement elm )
	{
		// Stays null if the response cannot be read; the bonus is still built, with no items.
		appNetworkElement.DataItem[] dataItems = null;

		// 受取データの取得
		appNetElm_CrownReceive.Response res = elm.GetResponse<appNetElm_CrownReceive.Response>();
		if ( res != null )
		{
			dataItems = res.got_items;

			appPlayerPrefs.playerData				= res.user;
			appPlayerPrefs.crown_reward				= res.user_crown_rewards;	
			appPlayerPrefs.crown_achievement		= res.user_crown_achievements;
			appPlayerPrefs.crown_ability			= res.user_crown_abilities;
			// The difference is taken before SetCharaData replaces the stored characters, and its
			// result is passed to GotCharasAutoLock.
			appNetworkElement.DataChara[] unitdata	= appPlayerPrefs.GetDifferenceCharaData( res.user_chars );
			appPlayerPrefs.SetCharaData( res.user_chars );
			appPlayerPrefs.SavePlayer();

			GotCharasAutoLock(unitdata);
		}

		if ( NGUILoading.HasInstance() )
		{
			NGUILoading.Destroy();
		}

		// Input is turned on here, but StateConnecting_Begin turns it off again when the state
		// change below takes effect.
		OnInputEnable();

		// 報酬受取オブジェクトを生成
		m_ReceiveBonus						= new CrownReceiveBonus();
		m_ReceiveBonus.items				= dataItems;
		// Compared with the pre-receive snapshot, which StateConnecting_End has not yet replaced.
		m_ReceiveBonus.abilities			= CheckCrownAbilitiesDifference( m_ReceivedAbilities, appPlayerPrefs.crown_ability );
		// Still the old crown count, because m_CrownNum is re-read only in StateConnecting_End;
		// UINewBonus uses it for the gained count and the rank-up check.
		m_ReceiveBonus.pastCrownCnt			= m_CrownNum;

		if ( dataItems != null && dataItems.Length > 0 )
		{
			// Only unit-type items are queued for reveal; they are appended, so any ids still
			// queued are kept.
			appNetworkElement.DataItem[] units	= System.Array.FindAll( dataItems, o => { return o.item_type == GACHA_UNIT_ITEM_TYPE; } );
			for ( int i = 0 ; units != null && i < units.Length ; i++ )
			{
				m_ReceivedUnits.Add( units[ i ].item_id );
			}
			// This running total is what UICrownBonus shows as the special unit count.
			appPlayerPrefs.crownRewardUnitCnt += units.Length;
			appPlayerPrefs.SavePlayer();
		}

		// Routes through "connecting" so the screen reloads data before the bonus window opens.
		m_NextState = "rewardOpen";
		m_State.RequestState( "connecting" );
		m_IsReceive = false;
	}

	private void OnReceiveErrorBegin()
	{
		if ( NGUILoading.HasInstance() )
		{
			NGUILoading.Destroy();
		}
	}
	
	private void OnReceiveError( appNetworkElement elm )
	{
		OnInputEnable();
	}

	/// <summary>
	/// 描画データ連携.
	/// </summary>
	private void Refresh()
	{
		// データの登録
		m_CrownRewards				= GetCrownRewards( m_CrownNum );
		// Both models are rebuilt from scratch on every refresh, using the current m_CrownNum.
		m_CrownAchievementsProgress = GetCrownAchievements();

		// ランク表示
		UICrownRank crownRank = m_UI.crownRank;
		// Each panel is null-checked because its root may be missing from the prefab.
		if ( crownRank != null )
		{
			crownRank.Setup( m_CrownNum, appUIUtil.GetCrownRank( m_CrownNum ) );
		}

		// 次の報酬
		UINextReward nextReward = m_UI.nextReward;
		if ( nextReward != null )
		{
			appCrownParam.RewardData pastData	 = null;
			// For example with requirements 10, 20 and 30 and 15 crowns, currentData is the
			// 20-crown reward and pastData the 10-crown one.
			appCrownParam.RewardData currentData = GetNextReward( m_CrownNum, out pastData );

			// A null CrownReward, when no reward remains, makes the panel show its complete state.
			nextReward.Setup( FindCrownReward( m_CrownRewards, currentData ), pastData, m_CrownNum, out m_NextRewardCharaId );
		}

		// 全体ボーナス
		UICrownBonus crownBonus = m_UI.crownBonus;
		if ( crownBonus != null )
		{
			// The special unit count comes from appPlayerPrefs rather than from the ability list.
			crownBonus.Setup( m_ReceivedAbilities, appPlayerPrefs.crownRewardUnitCnt );
		}

		// 報酬リスト
		UICrownRewardList rewardListScroll = m_UI.crownRewardList;
		if ( rewardListScroll != null )
		{
			rewardListScroll.Setup( m_CrownRewards );
		}

		// 達成状況
		UICrownAchievementList achievementListScroll = m_UI.crownAchievementList;
		if ( achievementListScroll != null )
		{
			achievementListScroll.Setup( m_CrownAchievementsProgress );
		}

		// Uses m_NextOpenMode, so during a tab swap the button already reflects the mode about to
		// be shown.
		m_UI.SetAbleReceive( m_IsReceive, m_NextOpenMode );
	}

	// 達成状況データの取得
	private CrownAchievement[] GetCrownAchievements()
	{
		// Returns null only when there is no master data; if nothing qualifies, the result is an
		// empty array.
		appCrownParam.AchievementData[] datas = appCrownParam.GetAchievementDatas();
		if ( datas == null || datas.Length <= 0 ) return null;

		// ソート用データ保持
		var crownAchievements = new List<CrownAchievement>();

		// ソート順番指定
		System.Comparison<CrownAchievement> achiveSort = ( a, b ) =>
		{
			// Keys are compared in descending order: unachieved rows lose 10000 and received rows
			// lose 1000000. For example, achieved priority 5 (key 5) sorts before unachieved
			// priority 8 (key -9992).
			int aPriority = a.priority;
			int bPriority = b.priority;

			// 未達成の場合後ろ
			if ( a.isAchieved == false ) aPriority -= 10000;
			if ( b.isAchieved == false ) bPriority -= 10000;

			// 受け取り済みの場合はとても後ろ
			if ( a.isReceived == true ) aPriority -= 1000000;
			if ( b.isReceived == true ) bPriority -= 1000000;

			int compValue = bPriority.CompareTo( aPriority );
			if ( compValue != 0 ) return compValue;
			// Equal keys put the higher level first.
			return b.level.CompareTo( a.level );
		};

		// レベル表示フラグ
		bool[] isVisibleLevels = new bool[ (int)appCrownParam.ConditionType.MAX ];
		Array.ForEach( isVisibleLevels, o => o = false );

		// 各条件のレベル状況収集
		for ( int dataIndex = 0 ; dataIndex < datas.Length ; dataIndex++ )
		{
			// One data entry is one condition type; its condition values are the levels in order.
			appCrownParam.AchievementData data = datas[ dataIndex ];
			if ( data == null ) continue;

			appCrownParam.AchievementData.ConditionValues[] conditions = data.GetConditionValues();
			// An entry with no levels adds nothing.
			if ( conditions == null || conditions.Length <= 0 ) continue;

			for ( int conditionIndex = 0 ; conditionIndex < conditions.Length ; conditionIndex++ )
			{
				appCrownParam.AchievementData.ConditionValues condition = conditions[ conditionIndex ];
				if ( condition == null ) continue;

				CrownAchievement crownAchievement = new CrownAchievement();
				if ( crownAchievement != null )
				{
					// The flag array is indexed by condition type, so it is shared by every data
					// entry of that type.
					appCrownParam.ConditionType conditionType	= data.GetConditionType();

					// 前項が未達成の場合スルー
					if ( isVisibleLevels[ (int)conditionType ] == true ) continue;

					crownAchievement.conditionType			= conditionType;
					// Levels are 1-based positions within the entry's condition list.
					crownAchievement.level					= conditionIndex + 1;
					crownAchievement.priority				= data.GetDispPriority();

					// ユーザーからの値
					appNetworkElement.DataCrownAchievement	achievement			= appPlayerPrefs.GetCrownAchievementProgress( data );

					long									past				= achievement.past_value;					// 報酬受け取り時クラウン条件値
					// past is the server value saved when a reward was last received, and current
					// is the live value used for display.
					long									current				= appPlayerPrefs.GetCrownAchievementCurrentValue( data.GetConditionType() );	// 現状保持している条件値
					long									target				= condition.value;			// 目的値

					// 達成チェック
					bool isAchived = achievement.current_value >= target;
					// Whether a level is achieved depends on the server progress value, not on the
					// live value used for the numbers shown.
					crownAchievement.isAchieved = isAchived;

					// 達成判定
					if ( isAchived )
					{
						crownAchievement.currentValue= target;
					}
					else
					{
						// Unachieved rows show the live value clamped to 0..target; for example
						// target 50 and current 30 shows 30 with 20 remaining.
						crownAchievement.currentValue = current < 0 ? 0 : current > target ? target : current ;
					}

					crownAchievement.targetValue	= target;
					// remain uses the unclamped live value.
					crownAchievement.remain			= isAchived ? 0 : target - current;

					// 報酬は受け取り済みかチェック
					bool isReceived = false;
					// A level counts as received once the saved past value has reached its target.
					isReceived = past >= target;
					crownAchievement.isReceived = isReceived;

					// このレベルが未達成の場合、次のレベルの情報は収集しない
					if ( !isAchived )
					{
						// After the first unachieved level of a type, later levels of that type
						// are skipped, so at most one unachieved level per type is listed. For
						// example with targets 10, 50 and 100 and progress 30, level 2 is added
						// and level 3 is skipped.
						isVisibleLevels[ (int)conditionType ] = true;
					}

					// 報酬を受け取っていない場合のみデータ登録
					if ( !isReceived )
					{
						// Received levels are left out, so the list holds achieved-but-unclaimed
						// levels plus the next open level for each type.
						crownAchievements.Add( crownAchievement );
					}
				}
			}
			// ソート
			crownAchievements.Sort( achiveSort );
		}

		// The list is sorted after each data entry.
		return crownAchievements.ToArray();
	}

	private CrownReward[] GetCrownRewards( int crounNum )
	{
		// Returns null when there is no reward master data; otherwise one CrownReward per non-null
		// entry.
		appCrownParam.RewardData[] datas = appCrownParam.GetRewardDatas();
		if ( datas == null || datas.Length <= 0 ) return null;

		// ソート用
		var crownRewards				= new List<CrownReward>();

		// The stored delivery records are copied and sorted by crown_reward_id, the ascending
		// order the CrownStatusBinarySearch overloads expect.
		var deliveryRewardsTmp			= appPlayerPrefs.crown_reward;
		List<appNetworkElement.DataCrownReward> deliveryRewards = new List<appNetworkElement.DataCrownReward>();
	
		if( deliveryRewardsTmp != null && deliveryRewardsTmp.Length > 0)
		{
			deliveryRewards.AddRange( deliveryRewardsTmp );
			deliveryRewards.Sort( ( a, b ) =>
			{
				return a.crown_reward_id.CompareTo( b.crown_reward_id );
			} );
		}

		// Counts how many times each ability type has appeared so far in the master order.
		int[] unitCount = new int[ (int)appCrownParam.AbilityType.MAX ];
		Array.ForEach( unitCount, o => o = 1 );

		for ( int dataIndex = 0 ; dataIndex < datas.Length ; dataIndex++ )
		{
			appCrownParam.RewardData data = datas[ dataIndex ];
			if ( data == null ) continue;
			CrownReward crownReward		= new CrownReward();
			crownReward.master			= data;
			appCrownParam.AbilityType[] types		= data.GetAbilityTypes();
			// Rewards without ability types get an empty array, so callers can read Length without
			// a null check.
			int abilityNum			= types!= null && types.Length > 0 ? types.Length : 0;
			CrownAbility[] abilities	= new CrownAbility[ abilityNum ];
			for( int i = 0; types != null && i < types.Length; ++i )
			{
				CrownAbility ability = new CrownAbility();
				appCrownParam.AbilityType type = types[ i ];
				ability.type  = type;
				// Levels are given in master-data order, before sorting, so two rewards granting
				// GOLD_BONUS get consecutive levels of that ability.
				ability.level = ++unitCount[ (int)type ];
				abilities[ i ] = ability;
			}
			crownReward.abilities		= abilities;
			crownReward.items			= data.GetItems();
			// Achieved means the field m_CrownNum has reached the reward's required crown count.
			crownReward.isAchieved		= this.m_CrownNum >= data.GetRequireCrownCnt();

			// キャラクターIDが設定されたら表示をキャラクターに
			if( crownReward.items != null && crownReward.items.Length > 0 )
			{
				// typeがUnitのitemが見つからなかったら-1
				int index = System.Array.FindIndex(crownReward.items, o => { return o.item_type == GACHA_UNIT_ITEM_TYPE; });
				// 見つかった場合
				if ( index >= 0 )
				{
					// The first unit-type item decides the chara shown and switches the row to the
					// taller ICON layout; rewards without one stay TEXT rows.
					crownReward.charaId		= crownReward.items[index].item_id;
					crownReward.type		= appHomeCrownView.UICrownItem.Type.ICON;
				}
			}

			crownRewards.Add( crownReward );
		}

		// 生成したものをソートし返却
		// 必要カウント順
		if ( crownRewards.Count > 0 )
		{
			// Sorted from highest to lowest required crown count; GetNotAchieveRewardsFirst and
			// GetPosInScrollView rely on this order.
			System.Comparison<CrownReward> rewardSort = ( a, b ) =>
			{
				int aCrownNum	= a.master.GetRequireCrownCnt();
				return b.master.GetRequireCrownCnt().CompareTo( aCrownNum );
			};
			crownRewards.Sort( rewardSort );
		}

		return crownRewards.ToArray();
	}

	static public string GetCrownConditionName( appCrownParam.ConditionType type )
	{
		// The message key is the enum name of the condition type.
		return appMessageParam.GetString( appMessageParam.Category.UI, "Crown", "Condition", type.ToString() );
	}

	static public string GetCrownAbilityName( appCrownParam.AbilityType type )
	{
	    // SPECIAL_UNIT uses the shared SPECIAL_UNIT_KEY string; every other type uses its enum
	    // name.
	    string keyName = type == appCrownParam.AbilityType.SPECIAL_UNIT ? SPECIAL_UNIT_KEY : type.ToString();
		return appMessageParam.GetString( appMessageParam.Category.UI, "Crown", "Ability", keyName );
	}

	static public string GetCrownAbilityEffectTextFromLevel( appCrownParam.AbilityType type, int level )
	{
		// Ability levels are 1-based while the value table is read with a 0-based index, so level
		// 1 reads entry 0.
		int value = appCrownParam.GetAbilityLevelValue( type, level -1 );
		return GetCrownAbilityEffectTextFromValue( type, value );
	}

	static public string GetCrownAbilityEffectTextFromValue( appCrownParam.AbilityType type, int value )
	{
		string prefixStr = string.Empty;
		// These six types are shown with a leading "+"; for example GOLD_BONUS with value 10
		// becomes "+10" followed by its suffix text.
		switch( type )
		{
		case appCrownParam.AbilityType.STAMINA_EXT:
		case appCrownParam.AbilityType.EXP_BONUS:
		case appCrownParam.AbilityType.GOLD_BONUS:
		case appCrownParam.AbilityType.FRIEND_POINT_BONUS:
		case appCrownParam.AbilityType.GREAT_SUCCESS_BONUS:
		case appCrownParam.AbilityType.MULTI_GUEST_EXP:
			prefixStr = "+";
			break;
		}
		return prefixStr + GetCrownAbilityEffectTextFromValue( type.ToString(), value );
	}

	static public string GetCrownAbilityEffectTextFromValue( string type, int value )
	{
		// The suffix is looked up by type name; UICrownBonus calls this overload directly with
		// SPECIAL_UNIT_KEY, which gets no "+".
		string suffix	= appMessageParam.GetString( appMessageParam.Category.UI, "Crown", "Suffix", type );
		string effStr	= value.ToString();
        return effStr + suffix;
	}

	// 二分探索で報酬を見つけて返却
	private appNetworkElement.DataCrownReward CrownStatusBinarySearch( List<appNetworkElement.DataCrownReward> list, long key, int minIdx, int maxIdx )
	{
		// 検索結果無しで返却
		if( minIdx > maxIdx ) return new appNetworkElement.DataCrownReward();

		// minIdx and maxIdx are inclusive bounds, and the midpoint is computed without adding the
		// bounds together; for example ids [3, 7, 9] with key 7 are found at the first midpoint,
		// index 1.
		int curIdx = minIdx + ( maxIdx - minIdx ) / 2;
		// When nothing matches, a newly constructed default record is returned instead of null.
		if ( curIdx < 0 || curIdx >= list.Count ) return new appNetworkElement.DataCrownReward();

		appNetworkElement.DataCrownReward cur = list[ curIdx ];

		long curValue = cur.crown_reward_id;
		if(curValue > key)
		{
			return CrownStatusBinarySearch( list, key, minIdx, curIdx - 1 );
		}
		else if(curValue < key)
		{
			return CrownStatusBinarySearch( list, key, curIdx + 1, maxIdx );
		}
		return cur;
	}

	// 二分探索で報酬を見つけて返却
	private appNetworkElement.DataCrownReward CrownStatusBinarySearch(appNetworkElement.DataCrownReward[] array, long key, int minIdx, int maxIdx)
	{
		// 検索結果無しで返却
		if ( minIdx > maxIdx ) return new appNetworkElement.DataCrownReward();

		// Same search as the List overload, over an array sorted ascending by crown_reward_id.
		int curIdx = minIdx + (maxIdx - minIdx) / 2;
		if ( curIdx < 0 || curIdx >= array.Length ) return new appNetworkElement.DataCrownReward();

		appNetworkElement.DataCrownReward cur = array[curIdx];

		long curValue = cur.crown_reward_id;
		if ( curValue > key )
		{
			return CrownStatusBinarySearch(array, key, minIdx, curIdx - 1);
		}
		else if ( curValue < key )
		{
			return CrownStatusBinarySearch(array, key, curIdx + 1, maxIdx);
		}
		return cur;
	}

	/// <summary>
	/// 次の報酬を取得
	/// </summary>
	/// <returns>報酬を受け取っていない場合は次の報酬を返却、最後の報酬を受取済みの場合はnull</returns>
	private appCrownParam.RewardData GetNextReward( int crownNum, out appCrownParam.RewardData pastData )
	{
		pastData = null;
		// Returns null with pastData null when no reward master data exists.
		appCrownParam.RewardData[] dataList = appCrownParam.GetRewardDatas();
		if ( dataList == null || dataList.Length <= 0 ) return null;

		// クラウン数で昇順にソートし、クラウン数以上のものの先頭を返却
		System.Array.Sort( dataList, ( a, b ) =>
		{
			// The array from GetRewardDatas is sorted in place, ascending by required crown count.
			int aCount = a.GetRequireCrownCnt();
			int bCount = b.GetRequireCrownCnt();
			return aCount.CompareTo( bCount );
		} );

		// pastData ends as the last reward already reached and the first unreached reward is
		// returned; with 30 crowns and requirements 10, 20 and 30, pastData is the 30-crown reward
		// and null is returned.
		for(int i = 0; i < dataList.Length; i++)
		{
			if( dataList[i] == null ) continue;

			int curCount = dataList[i].GetRequireCrownCnt();
			if(curCount <= crownNum)
			{
				pastData = dataList[i];
			}
			else
			{
				return dataList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// 現在のクラウン数から次の報酬までの差分を取得.
	/// </summary>
	/// <param name="crownNum"></param>
	/// <returns></returns>
	private int GetNextRewardAtCrownNum( int crownNum )
	{
		appCrownParam.RewardData pastData = null;
		appCrownParam.RewardData nextData = GetNextReward( crownNum, out pastData );

		// For example, next requirement 20 with 15 crowns gives 5; 0 means no reward is left,
		// which makes UINewBonus show its "nextNone" message.
		return nextData != null ? nextData.GetRequireCrownCnt() - crownNum : 0;
	}

	private CrownReward FindCrownReward( CrownReward[] rewards, appCrownParam.RewardData data )
	{
		// Rewards are matched by master id, not by reference.
		if ( data == null ) return null;
		if ( rewards == null || rewards.Length <= 0 ) return null;

		long id = data.GetIdToLong();

		Predicate<CrownReward> pred = o =>
		{
			if ( o.master == null ) return false;
			return o.master.GetIdToLong() == id;
		};

		return System.Array.Find( rewards, pred );
	}

	/// <summary>
	/// 差分の生産
	/// </summary>
	/// <param name="oldAbilities"></param>
	/// <param name="newAbilities"></param>
	/// <returns></returns>
	private appNetworkElement.DataCrownAbility[] CheckCrownAbilitiesDifference( appNetworkElement.DataCrownAbility[] oldAbilities, appNetworkElement.DataCrownAbility[] newAbilities )
	{
		// With no previous abilities, every new ability counts as gained.
		if ( oldAbilities == null || oldAbilities.Length <= 0 )
		{
			return newAbilities;
		}

		// 変数をキャプチャさせて外に情報を持ち出さない!
		appCrownParam.AbilityType type = appCrownParam.AbilityType.NONE;
		// type and value are captured by the predicate and reset for each new ability before Find
		// runs.
		int value = 0;
		Predicate<appNetworkElement.DataCrownAbility> pred = o =>
		{
			if ( type != o.ability_type )	return false;
			return value <= o.ability_value;
		};

		var difAbilities = new List<appNetworkElement.DataCrownAbility>();
		// A new ability counts as gained unless an old one of the same type has a value at least
		// as large; for example old GOLD 5 and new GOLD 10 counts, new GOLD 5 does not.
		for ( int i = 0 ; i < newAbilities.Length ; i++  )
		{
			type			= newAbilities[ i ].ability_type;
			value			= newAbilities[ i ].ability_value;
			var oldAbility	= System.Array.Find( oldAbilities, pred );
			// A miss is detected by checking the matched entry's ability_type with IsValidServerId
			// rather than with a null check.
			if ( ! appNetworkUtil.IsValidServerId( (int)oldAbility.ability_type ) )
			{
				difAbilities.Add( newAbilities[ i ] );
			}
		}
		return difAbilities.ToArray();
	}

	/// <summary>
	/// 達成していない中でのクラウン価値が大きいモノを見つける
	/// </summary>
	private CrownReward GetNotAchieveRewardsFirst( CrownReward[] rewards )
	{
		// Searches from the end, which holds the lowest requirement, so the first unachieved
		// reward found is the nearest one still to be reached.
		if ( rewards == null ) return null;
		for( int i = rewards.Length -1 ; i >= 0 ; i-- )
		{
			if ( !rewards[ i ].isAchieved )
			{
				return rewards[ i ];
			}
		}
		return null;
	}

	/// <summary>
	/// サーバーから受け取ったキャラがautoロック対象であれば登録.
	/// </summary>
	private void GotCharasAutoLock(appNetworkElement.DataChara[] charas)
	{
		if (charas == null || charas.Length <= 0) return;
		// Nothing is locked unless the player has auto lock turned on.
		if (!appPlayerPrefs.isAutoLock) return;

		// The rarity threshold comes from the SYSTEM common constant "autolock"; characters at or
		// above it are added to the lock list.
		int rarityNum = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "autolock");
		for (int i = 0; i < charas.Length; ++i)
		{
			if (charas[i].param == null) continue;
			int rarity = charas[i].param.GetRarity();
			if (rarity >= rarityNum)
			{
				appPlayerPrefs.AddLockUnit(charas[i].id);
			}
		}
	}

	/* ----------------------------------------------
	 *   以下は構造体
	 * ----------------------------------------------
	 */
	#region struct
	private struct CrownAbilityObject
	{
		/// <summary>
		/// Used to order rows by sibling index: UICrownBonus sorts it by display priority, and
		/// UINewBonus stores a crown requirement in value.
		/// </summary>
		public GameObject obj;
		public appCrownParam.AbilityType type;
		public int value;
	}

	// 達成状況構造体
	private class CrownAchievement
	{
		public appCrownParam.ConditionType conditionType = appCrownParam.ConditionType.RANK;		// 条件の種類
		public long currentValue;																// 現在の値
		public long targetValue;																// 目標の値
		public long remain;																		// 目標までの残り
		public int level;																		// 条件のレベル
		public bool isAchieved;																	// 達成済み
		public bool isReceived;																	// 受け取り済み
		public int priority = 1;																// 表示順

		/// <summary>
		/// Combines priority and level into one key, for example priority 3 and level 2 give
		/// 3000002; the list pool sorts and searches rows by it.
		/// </summary>
		public long id { get { return priority * 1000000L + level; } }
	}

	// クラウンボーナス情報構造体
	private class CrownAbility
	{
		public int level;
		public appCrownParam.AbilityType type = appCrownParam.AbilityType.AUTO_LAPS;
	}

	// クラウン報酬情報構造体
	private class CrownReward
	{
		/// <summary>
		/// Pool rows for rewards use the master id as their key; a reward without master data gets
		/// 0.
		/// </summary>
		public long id { get { return master != null ? master.GetIdToLong() : 0; } }
		public appCrownParam.RewardData	master;		// マスターデータ
		public bool			isAchieved;				// 達成済み
		public CrownAbility[]	abilities;				// ボーナス.
		public appNetworkElement.DataItem[]	items;				// 報酬
		/// <summary>
		/// Set from the first unit-type item; 0 when the reward has none.
		/// </summary>
		public int			charaId = 0;
		public appHomeCrownView.UICrownItem.Type type = UICrownItem.Type.TEXT;
	}

	// クラウン受け取り構造体
	private class CrownReceiveBonus
	{
		public appNetworkElement.DataItem[]				items;					// 報酬情報
		public appNetworkElement.DataCrownAbility[]		abilities;				// ボーナス情報
		public int										pastCrownCnt;			// 報酬を受け取った時点でのクラウン数
		public int										nowCrownCnt;			// 現在クラウン数

		/// <summary>
		/// isValidAbility chooses the jingle in StateRewardOpen_Begin.
		/// </summary>
		public bool isValid				{ get { return isValidItem || isValidAbility;			} }
		public bool isValidItem			{ get { return items != null && items.Length > 0;		} }
		public bool isValidAbility		{ get { return abilities != null && abilities.Length > 0; } }
	}

	// リスト等を描画するView
	private class UICrownView
	{
		private const int TWEEN_LIST_OPEN = 20;
		private const int TWEEN_LIST_CLOSE = 21;

		// ルート
		private GameObject m_Root;

		// 現在のクラウンランク表示部
		private UICrownRank m_CrownRank;

		// 次の報酬表示
		private UINextReward m_NextReward;

		// 全体のボーナス一覧表示
		private UICrownBonus m_CrownBonus;

		// 報酬リスト描画
		private UICrownRewardList m_RewardList;

		// ユーザー情報の描画
		private UICrownAchievementList m_AchievementList;

		// 達成リストの開け閉め
		private appUiOpenCloseController m_ListOpenClose;

		// クラウン報酬展開
		private UINewBonus m_NewBonus;

		// ボタン
		// 報酬受け取りのボタンオブジェクトを保持してアクティブ制御する
		private GameObject m_ListRewardTab;
		/// <summary>
		/// These tab and button objects are toggled by SetListMode and SetAbleReceive; each may be
		/// null if missing from the prefab.
		/// </summary>
		private GameObject m_ListAchievementTab;
		private GameObject m_BtnReceive;
		private GameObject m_NotReceive;

		public enum Mode
		{
			REWARD,
			ACHIEVEMENT,
		}
		/// <summary>
		/// Starts as ACHIEVEMENT, matching the outer m_NextOpenMode, so the first reward tab tap
		/// counts as a change.
		/// </summary>
		private Mode m_CurrentMode = Mode.ACHIEVEMENT;

		public UICrownView( GameObject root )
		{
			m_Root				= root;
			m_CrownRank			= new UICrownRank( GameObjectUtil.FindChildAll( root, "CrownRank", true ) );
			m_NextReward		= new UINextReward( GameObjectUtil.FindChildAll( root, "NextCrownBonus", true ) );
			m_CrownBonus		= new UICrownBonus( GameObjectUtil.FindChildAll( root, "StatusSummary", true ) );
			m_RewardList		= new UICrownRewardList( GameObjectUtil.FindChildAll( root, "CrownRewardListView", true ) );
			m_AchievementList	= new UICrownAchievementList( GameObjectUtil.FindChildAll( root, "CrownAcquisitionView", true ) );
			m_NewBonus			= new UINewBonus( GameObjectUtil.FindChildAll( root, "ReleaseWindow", true ) );

			// Each tab's "TabActive" child is its highlight, shown only for the active mode.
			m_ListRewardTab			= GetObjetInChildren( GameObjectUtil.FindChildAll( root, "CrownRewardListTab", true ), "TabActive" );
			m_ListAchievementTab	= GetObjetInChildren( GameObjectUtil.FindChildAll( root, "CrownAcquisitionTab", true ), "TabActive" );
			m_BtnReceive			= GameObjectUtil.FindChildAll( root, "btn_acquisition", true );
			m_NotReceive			= GameObjectUtil.FindChildAll( root, "NotAcquisition", true );

			// 達成リストは開け閉め
			m_ListOpenClose = new appUiOpenCloseController();

			GameObject listRoot = GameObjectUtil.FindChildAll( root, "ListRoot", true );
			if ( listRoot != null )
			{
				m_ListOpenClose.Initialize( listRoot, true );
				// The list starts opening at construction, so the first tab switch finds it open
				// and ListClose can run.
				m_ListOpenClose.Open( TWEEN_LIST_OPEN );
			}
		}

		public UICrownRank crownRank
		{
			get { return m_CrownRank; }
		}
		public UINextReward nextReward
		{
			get { return m_NextReward; }
		}
		public UICrownBonus crownBonus
		{
			get { return m_CrownBonus; }
		}
		public UICrownRewardList crownRewardList
		{
			get { return m_RewardList; }
		}
		public UICrownAchievementList crownAchievementList
		{
			get { return m_AchievementList; }
		}
		public UINewBonus newBonus
		{
			get { return m_NewBonus; }
		}
		public Mode currentListMode
		{
			get { return m_CurrentMode; }
		}
		public bool isListOpened
		{
			get { return m_ListOpenClose.IsOpened; }
		}
		public bool isListClosed
		{
			get { return m_ListOpenClose.IsClosed; }
		}

		public bool isNewBonusOpened
		{
			// UINewBonus reports opened as true and closed as false when it has no open/close
			// controller.
			get { return m_NewBonus.isOpened; }
		}
		public bool isNewBonusClosed
		{
			get { return m_NewBonus.isClosed; }
		}

		private GameObject GetObjetInChildren( GameObject obj, string name )
		{
			return obj != null ? GameObjectUtil.FindChildAll( obj, name, true ) : null;
		}
		// リリース
		public void Release()
		{

			if ( m_NextReward != null )
			{
				m_NextReward.Release();
			}

			if ( m_RewardList != null )
			{
				m_RewardList.Release();
			}

			if ( m_AchievementList != null )
			{
				m_AchievementList.Release();
			}

			if ( m_NewBonus != null )
			{
				m_NewBonus.Release();
			}
		}

		// 更新
		public void Update()
		{
			if ( m_NextReward != null )
			{
				m_NextReward.Update();
			}

			if ( m_RewardList != null )
			{
				m_RewardList.Update();
			}

			if ( m_AchievementList != null )
			{
				m_AchievementList.Update();
			}

			if ( m_NewBonus != null )
			{
				m_NewBonus.Update();
			}
		}

		// プレイヤーのデータを登録
		public void SetupPlayer( appNetworkElement.DataUser player )
		{
			// Without a "UserDetail" object, no player fields are written.
			GameObject user = m_Root != null ? GameObjectUtil.FindChildAll( m_Root, "UserDetail", true ) : null;
			if ( user == null )
			{
				return;
			}

			UILabel name = GameObjectUtil.FindChildComponentAll<UILabel>( user, "PlayerName", true );
			if ( name != null )
			{
				name.text = player.name;
			}

			UILabel rank = GameObjectUtil.FindChildComponentAll<UILabel>( user, "Level", true );
			if ( rank != null )
			{
				rank.text =  player.rank.ToString();
			}

			UILabel code = GameObjectUtil.FindChildComponentAll<UILabel>( user, "UserIDValue", true );
			if ( code != null )
			{
				// The custom format pads to nine digits with grouping, for example 12345678 shows
				// as 012,345,678 in a culture that groups with commas.
				code.text = player.friend_code.ToString( "000,000,000" );
			}

		}

		// リストを設定
		public void SetListMode( Mode mode )
		{
			// Only one list root and one tab highlight are active at a time.
			if ( m_RewardList != null )
			{
				m_RewardList.SetActive( mode == Mode.REWARD );
			}

			if ( m_AchievementList != null )
			{
				m_AchievementList.SetActive( mode == Mode.ACHIEVEMENT );
			}

			if( m_ListRewardTab != null )
			{
				m_ListRewardTab.SetActive( mode == Mode.REWARD );
			}

			if( m_ListAchievementTab != null )
			{
				m_ListAchievementTab.SetActive( mode == Mode.ACHIEVEMENT );
			}

			// The mode is recorded last; OnRewardList and OnAchievementList compare against it to
			// ignore taps on the active tab.
			m_CurrentMode	= mode;
		}

		// 受け取り出来るかどうかをセット
		public void SetAbleReceive( bool isReceive, Mode mode )
		{
			// The receive button is shown only in achievement mode when receiving is allowed;
			// otherwise the "NotAcquisition" object is shown.
			isReceive = ( isReceive && mode == Mode.ACHIEVEMENT );
			if ( m_BtnReceive != null )
			{
				m_BtnReceive.SetActive( isReceive );
			}

			if ( m_NotReceive != null )
			{
				m_NotReceive.SetActive( !isReceive );
			}
		}

		// リスト開閉
		public void ListOpen()		{ if ( m_ListOpenClose.IsClosed )	{ m_ListOpenClose.Open( TWEEN_LIST_OPEN ); }	}
		/// <summary>
		/// The guards keep a repeated call from restarting a tween that is already running or done.
		/// </summary>
		public void ListClose()		{ if ( m_ListOpenClose.IsOpened )	{ m_ListOpenClose.Close( TWEEN_LIST_CLOSE ); }	}

		// 報酬開閉
		public void NewBonusOpen()	{ m_NewBonus.SetActive( true ); if ( m_NewBonus.isClosed ) { m_NewBonus.Open(); }}
		/// <summary>
		/// Closes only when fully opened, so StateRewardClose_Main waits for a tween started here.
		/// </summary>
		public void NewBonusClose() { if ( m_NewBonus.isOpened ) { m_NewBonus.Close(); } }

		// リストの更新
		public void Refresh()
		{
			// Reruns the visibility pass of both lists without changing their data.
			if ( m_RewardList != null )
			{
				m_RewardList.ListUpdate();
			}

			if ( m_AchievementList != null )
			{
				m_AchievementList.ListUpdate();
			}
		}

		// アイコン類が設定されたか
		public bool IsIconSetuped()
		{
			// Only the next-reward panel's chara icon is waited for; list and bonus icons are not.
			if ( m_NextReward!= null && !m_NextReward.IsIconSetuped() )			return false;
			return true;
		}
	}

	/// <summary>
	/// クラウンランクを描画する構造体.
	/// </summary>
	private class UICrownRank
	{
		UISprite m_CrownSpr;
		UILabel m_CrownNum;

		public UICrownRank( GameObject root )
		{
			if ( root != null )
			{
				m_CrownSpr = GameObjectUtil.FindChildComponentAll<UISprite>( root, "CrownSprite", true );
				m_CrownNum = GameObjectUtil.FindChildComponentAll<UILabel>( root, "CrownRankLabel", true );
			}
		}

		/// <summary>
		/// データの登録.
		/// </summary>
		/// <param name="crownNum"></param>
		/// <param name="rank"></param>
		public void Setup( int crownNum, int rank )
		{
			if ( m_CrownSpr != null )
			{
				// The sprite follows the rank, while the label shows the raw crown count.
				m_CrownSpr.spriteName = appUIUtil.GetCrownSpriteName( rank );
			}

			if ( m_CrownNum != null )
			{
				m_CrownNum.text = crownNum.ToString();
			}
		}
	}

	/// <summary>
	/// 次の報酬を描画する構造体.
	/// </summary>
	private class UINextReward
	{
		/// <summary>
		/// At most three rows can be shown; abilities fill rows first, then items, and anything
		/// beyond three is dropped.
		/// </summary>
		private const int	REWARD_MAX = 3;

		private struct Content
		{
			public GameObject	root;
			public UILabel		message;
			public UILabel		value;
		}
		private Content[] m_Contents	= new Content[ REWARD_MAX ];
		private appUICharaDataIcon	m_CharaIcon;

		private UISprite m_Gauge;
		private GameObject m_Complete;

		public UINextReward( GameObject root )
		{
			// With no root, every row and the icon stay null, and Setup skips the parts that need
			// them.
			if ( root == null ) return;

			for ( int i = 0 ; i < REWARD_MAX ; i++ )
			{
				// Rows are looked up as Item01, Item02 and Item03.
				GameObject obj = GameObjectUtil.FindChildAll( root, "Item" + ( i + 1 ).ToString( "00" ), true );
				if ( obj != null )
				{
					m_Contents[i].root		= obj;
					m_Contents[i].message	= GameObjectUtil.FindChildComponentAll<UILabel>( obj, "Message", true );
					m_Contents[i].value		= GameObjectUtil.FindChildComponentAll<UILabel>( obj, "Value", true );
				}
			}

			m_Gauge = GameObjectUtil.FindChildComponentAll<UISprite>( root, "NextCrownExpGauge", true );
			m_Complete = GameObjectUtil.FindChildAll( root, "Complete", true );

			m_CharaIcon = new appUICharaDataIcon( GameObjectUtil.FindChildAll( root, "Btn_BonusCharIcon", true ), appUICharaDataIcon.IconType.LIST );
			appUICharaIcon charIcon = m_CharaIcon.charaIcon;
			if ( charIcon != null )
			{
				charIcon.SetIconObjects( "Chara", "BG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
			}
		}

		// リリース
		public void Release()
		{
			if ( m_CharaIcon != null )
			{
				m_CharaIcon.Release();
			}
		}

		/// <summary>
		/// データの登録.
		/// </summary>
		/// <param name="reward"></param>
		public void Setup( CrownReward reward, appCrownParam.RewardData pastData, int currentCrownCnt, out int rewardCharaId )
		{
			// The out value is cleared first so the complete state also reports 0.
			rewardCharaId = 0;
			int cnt = 0;

			// 最大なら表示を切る
			if( reward == null )
			{
				// A null reward means every reward is reached, so rows and the icon are hidden,
				// the gauge is full and the complete mark is shown.
				for ( int i = 0 ; i < m_Contents.Length ; i++ )
				{
					GameObject obj = m_Contents[i].root;
					if ( obj != null )
					{
						obj.SetActive( false );
					}
				}
				if( m_CharaIcon != null )
				{
					m_CharaIcon.Deactivate();
				}

				if( m_Gauge != null )
				{
					m_Gauge.fillAmount = 1.0f;
				}

				if( m_Complete != null )
				{
					m_Complete.SetActive( true );
				}
				return;
			}

			if( m_Complete != null )
			{
				m_Complete.SetActive( false );
			}

			// 能力値の登録
			var abilities = reward.abilities;
			// For example two abilities fill rows 0 and 1, leaving only row 2 for items.
			for ( int i = 0 ; i < abilities.Length ; i++ )
			{
				if ( cnt >= m_Contents.Length ) break;

				UILabel name  = m_Contents[ cnt ].message;
				UILabel value = m_Contents[ cnt ].value;

				appUIUtil.SetLabelText( name  , appHomeCrownView.GetCrownAbilityName( abilities[ i ].type ) );
				appUIUtil.SetLabelText( value , appHomeCrownView.GetCrownAbilityEffectTextFromLevel( abilities[ i ].type, abilities[ i ].level ) );

				cnt++;
			}

			// アイテムの登録
			if( reward.master != null )
			{
				appNetworkElement.DataItem[] reItems = reward.master.GetItems();
				appNetworkElement.DataItem charData = new appNetworkElement.DataItem();
				var items = new List<appNetworkElement.DataItem>();
				for ( int i = 0 ; reItems != null && i < reItems.Length ; i++ )
				{
					// charData starts as a newly constructed item and is replaced only while its
					// item_id is not a valid server id, so the first unit item found is kept.
					if ( reItems[ i ].item_type == GACHA_UNIT_ITEM_TYPE && !appNetworkUtil.IsValidServerId( charData.item_id ) )
					{
						charData = reItems[ i ];
					}
					// Unit items are also listed as text rows, together with the other items.
					items.Add( reItems[ i ] );
				}


				// The out chara id is set only when the icon exists.
				if ( m_CharaIcon != null )
				{
					m_CharaIcon.SetActive( appNetworkUtil.IsValidServerId( charData.item_id ) );
					m_CharaIcon.SetCharaParamId( charData.item_id, true );

					rewardCharaId = charData.item_id;
				}

				for ( int i = 0 ; i < items.Count ; i++ )
				{
					if ( cnt >= m_Contents.Length ) break;

					// Items without parameter data are skipped and use no row.
					appParamData param = appUIUtil.GetItemParam( items[ i ] );
					if ( param == null ) continue;

					UILabel name	= m_Contents[ cnt ].message;
					UILabel value	= m_Contents[ cnt ].value;

					if ( name != null )
					{
						name.text = param.GetName();
					}
					
					if( value != null )
					{
						value.text = " x" + items[ i ].cnt.ToString();
					}

					cnt++;
				}
			}
			// Rows beyond the number filled are hidden, so rows from an earlier Setup do not
			// linger.
			for( int i = 0; i < m_Contents.Length; i++ )
			{
				GameObject obj	= m_Contents[ i ].root;
				if( obj != null )
				{
					obj.SetActive( i < cnt );
				}
			}

			if( m_Gauge != null )
			{
				// With no reward reached yet, the gauge measures from 0 crowns.
				int past = 0;
				if( pastData != null )
				{
					past = pastData.GetRequireCrownCnt();
				}

				int current	= reward.master != null ? reward.master.GetRequireCrownCnt() : 1;
				int gap		= currentCrownCnt - past;
				int gap2	= current - past;
				if( gap2 <= 0 )
				{
					m_Gauge.fillAmount = 1.0f;
				}
				else
				{
					// Fill is progress between the last reached and the next requirement; for
					// example past 10, next 20 and 15 crowns gives 5/10 = 0.5.
					m_Gauge.fillAmount = (float)gap/(float)gap2;
				}
			}
		}

		// 更新
		public void Update()
		{
			if ( m_CharaIcon != null )
			{
				m_CharaIcon.Update();
			}
		}

		// アイコン類の設定が終わった
		public bool IsIconSetuped()
		{
			if( m_CharaIcon == null ) return true;
			return m_CharaIcon.isIconSetuped;
		}
	}
	
	// 現在の能力値を描画する構造体.
	private class UICrownBonus
	{
		/// <summary>
		/// Indexed by ability type; a slot stays null when the prefab has no child named after that
		/// type.
		/// </summary>
		private UILabel[] m_AbilityValues		= new UILabel[ (int)appCrownParam.AbilityType.MAX ];
		private UILabel m_SpecialUnit;

		public UICrownBonus( GameObject root )
		{
			if( root == null )
			{
				return;
			}

			// 表示順の登録
			var objs = new List<CrownAbilityObject>();
			// Each ability row is found by its enum name and remembered for reordering.
			for ( int i = 0 ; i < (int)appCrownParam.AbilityType.MAX ; i++ )
			{
				GameObject abilityRoot	= GameObjectUtil.FindChildAll( root, ((appCrownParam.AbilityType)i).ToString(), true );
				if ( abilityRoot != null )
				{
					m_AbilityValues[ i ]			= GameObjectUtil.FindChildComponentAll<UILabel>( abilityRoot, "Value", true );
					appHomeCrownView.CrownAbilityObject obj = default( appHomeCrownView.CrownAbilityObject );
					obj.obj	=	abilityRoot;
					obj.type	=	(appCrownParam.AbilityType)i;
					objs.Add( obj );
				}
			}
			System.Comparison<CrownAbilityObject> sortFunc = ( a, b ) =>
			{
				appCrownParam.AbilityData aData = appCrownParam.GetAbilityData( a.type );
				appCrownParam.AbilityData bData = appCrownParam.GetAbilityData( b.type );
				if ( aData == null ) return int.MaxValue;
				if ( bData == null ) return -1;
				return bData.GetDispPriority().CompareTo( aData.GetDispPriority() );
			};
			// Rows are reordered by descending display priority by setting their sibling index, so
			// the prefab order does not matter.
			objs.Sort( sortFunc );
			for( int  i = 0; i < objs.Count; i++ )
			{
				GameObject obj = objs[ i ].obj;
				if( obj != null )
				{
					obj.transform.SetSiblingIndex( (int)i );
				}
			}
			// The special unit row is separate from the ability type rows and is filled from the
			// unit count.
			GameObject specialRoot = GameObjectUtil.FindChildAll( root, SPECIAL_UNIT_KEY, true );
			if ( specialRoot != null )
			{
				m_SpecialUnit = GameObjectUtil.FindChildComponentAll<UILabel>( specialRoot, "Value", true );
			}
		}

		// リストの内容を画面に反映
		public void Setup( appNetworkElement.DataCrownAbility[] abilities, int specialUnitCnt )
		{
			int[] values = new int[ (int)appCrownParam.AbilityType.MAX ];
			for ( int i = 0 ; i < values.Length ; i++ )
			{
				values[i] = 0;
			}

			// Each ability writes its value into its type's slot; if a type appears twice the
			// later value is kept.
			for( int i = 0; abilities != null && i < abilities.Length; i++ )
			{
				appCrownParam.AbilityType type = abilities[ i ].ability_type;
				values[ (int)type ] = abilities[ i ].ability_value;
			}

			string text = string.Empty;
			// Every type is written, so a type the player lacks shows 0 with its prefix and
			// suffix.
			for( int i = 0; i < values.Length; i++ )
			{
				text = appHomeCrownView.GetCrownAbilityEffectTextFromValue( (appCrownParam.AbilityType)i, values[ i ] );
				appUIUtil.SetLabelText( m_AbilityValues[ i ] , text );
			}

			// The special unit count goes through the string overload, so it gets a suffix but no
			// "+".
			text = appHomeCrownView.GetCrownAbilityEffectTextFromValue( SPECIAL_UNIT_KEY, specialUnitCnt );
			appUIUtil.SetLabelText( m_SpecialUnit, text );
		}

	}

	// 達成度や報酬を描画するための基礎構造体
	private class UICrownList
	{
		/// <summary>
		/// Pool sizes per row type: 20 TEXT rows and 12 ICON rows, indexed by UICrownItem.Type. A
		/// list cannot show more rows of a type at once than this.
		/// </summary>
		public static readonly int[]	ITEM_MAX = {20, 12 };

		// リストのルート
		private GameObject m_Root;

		// 表示項目数
		private int m_ValidItemNum;

		// ポジションを変更するオブジェクト
		UIScrollViewExt m_ScrollView;

		// リストを判定に使う
		appUIScrollLoopView m_ScrollLoop;

		// アイテム生成に使うオブジェクト
		UIGrid m_ScrollGrid;

		// グリッドのTransform　毎回取りに行かないように
		UnityEngine.Transform m_TransScrollGrid;

		// 格納先オブジェクト
		private GameObject m_DisableRoot;

		// 有効・無効アイテムのリスト
		private List<UICrownItem>		m_ActiveItemList	= new List<UICrownItem>();		// 表示しているアイテムのリスト
		/// <summary>
		/// A row is in exactly one of the two lists; ActivateItem and DeactivateItem move it
		/// between them.
		/// </summary>
		private List<UICrownItem>		m_DisableItemList	= new List<UICrownItem>();		// 非表示なアイテムのリスト

		/// <summary>
		/// Row heights per type are taken from each template's widget and used by the reward list
		/// to stack rows of different heights.
		/// </summary>
		private Vector2[]	m_ItemSize = new Vector2[ (int)UICrownItem.Type.MAX ];
		/// <summary>
		/// The panel's initial clip offset, kept so SetScrollPos can shift relative to it.
		/// </summary>
		private Vector3 m_StartOffset = Vector3.zero;
		
		public UICrownList( GameObject root )
		{
			if ( root == null ) return;

			m_Root = root;

			// 各種参照の取得
			GameObject scrollView = GameObjectUtil.FindChildAll( root, "ScrollView", true );
			if ( scrollView != null )
			{
				m_ScrollView	= scrollView.GetComponent<UIScrollViewExt>();
				m_ScrollLoop	= scrollView.GetComponent<appUIScrollLoopView>();
				m_ScrollGrid	= GameObjectUtil.FindChildComponentAll<UIGrid>( scrollView, "Grid", true );
				m_TransScrollGrid	= m_ScrollGrid != null ? m_ScrollGrid.gameObject.transform : null;
				m_DisableRoot	= GameObjectUtil.FindChildAll( scrollView, "DisableRoot", true );
				if(m_ScrollView != null && m_ScrollView.panel != null )
				{
					// The clip offset is read before any scrolling happens.
					m_StartOffset	= m_ScrollView.panel.clipOffset;
				}
			}

			if( m_ScrollView != null )
			{
				// Dragging reruns the visibility pass, so rows are activated and deactivated as
				// they scroll into view.
				m_ScrollView.onDrag = ListUpdate;
			}


			Initialize( scrollView, m_DisableRoot );

		}

		public int validItemNum
		{
			get { return m_ValidItemNum; }
			set { m_ValidItemNum = value; }
		}

		protected List<UICrownItem> activeItemList
		{
			get { return m_ActiveItemList; }
		}

		// 初期化
		private void Initialize( GameObject root, GameObject disableRoot )
		{
			// Without a scroll view, no pool rows are created and every later activation returns
			// null.
			if ( root == null ) return;

			int index = 0;
			// テキスト型と、アイコン型を最大数だけ生成し非表示オブジェクトリストに登録
			for ( int i = 0 ; i < (int)UICrownItem.Type.MAX ; i++ )
			{
				// Templates are named CrownContent_TEXT and CrownContent_ICON.
				GameObject original		 = GameObjectUtil.FindChildAll( root, "CrownContent_" + ((appHomeCrownView.UICrownItem.Type)i).ToString(), true );
				if ( original != null )
				{
					UIWidget widget		 = original.GetComponent<UIWidget>();
					if ( widget != null )
					{
						m_ItemSize[ i ]	 = widget.localSize;
					}

					UnityEngine.Transform parent = disableRoot!= null ? disableRoot.gameObject.transform : null;
					// Each template is duplicated up to its ITEM_MAX count.
					GameObject[] items	 = appUIUtil.DuplicateObject( original, ITEM_MAX[ i ] );

					for ( int j = 0 ; items != null && j < items.Length ; j++ )
					{
						UnityEngine.Transform trans = items[ j ] != null ? items[ j ].transform : null;
						if ( trans == null ) continue;

						// index runs across both types, so TEXT rows take the numbers first and
						// ICON rows follow; BindEvent depends on this naming.
						items[ j ].name			= "CrownContent" + (index +1).ToString( "00" );
						trans.parent			= parent;
						// Parked rows are spaced one unit apart under the disable root;
						// ConnectParent resets the position when a row is shown.
						trans.localPosition		= Vector3.down * index;
						trans.localRotation		= Quaternion.identity;
						trans.localScale		= Vector3.one;

						// The row's itemIndex equals the 0-based number used in its name.
						m_DisableItemList.Add( new UICrownItem( items[ j ], index++, (UICrownItem.Type)i ) );
					}
				}
			}
		}


		// リストの更新
		public virtual void ListUpdate()
		{
			// Without the loop view, the back widget is never resized.
			if ( m_ScrollLoop == null ) return;

			// The back widget is sized from validItemNum, which subclasses set before calling
			// this.
			SetBackWidgetSize( appUIUtil.GetBackWidgetSize( m_ValidItemNum, m_ScrollGrid ) );
		}

		// 更新
		public void Update()
		{
			for ( int i = 0 ; i < m_ActiveItemList.Count ; i++ )
			{
				m_ActiveItemList[ i ].Update();
			}
		}

		// リリース
		public void Release()
		{
			for ( int i = 0 ; i < m_ActiveItemList.Count ; i++ )
			{
				m_ActiveItemList[ i ].Release();
			}
			for ( int i = 0 ; i < m_DisableItemList.Count ; i++ )
			{
				m_DisableItemList[ i ].Release();
			}
			m_ActiveItemList.Clear();
			m_DisableItemList.Clear();
		}

		// ルートオブジェクトのアクティブ制御
		public void SetActive( bool isActive )
		{
			if ( m_Root != null )
			{
				m_Root.SetActive( isActive );
			}
		}

		// アイテムの配置間隔
		protected Vector3 GetGridCellSize()
		{
			return m_ScrollGrid != null ? new Vector3( m_ScrollGrid.cellWidth, m_ScrollGrid.cellHeight, 0 ) : Vector3.zero;
		}

		// アイテムの位置オフセット
		protected Vector3 GetPosOffset()
		{
			return m_TransScrollGrid != null ? m_TransScrollGrid.localPosition : Vector3.zero;
		}

		protected Vector3 GetPosInGrid( int index )
		{
			return appUIUtil.GetPosInGrid( index, m_ScrollGrid, 0 );
		}

		protected Vector2 GetItemSize( UICrownItem.Type type )
		{
			return m_ItemSize[(int)type];
		}

		// 描画対象判定
		protected bool IsVisible( Vector3 pos, Vector3 size )
		{
			// Without a loop view, nothing is considered visible, so no rows are ever activated.
			if ( m_ScrollLoop != null )
			{
				return m_ScrollLoop.IsVisible( pos, size );
			}

			return false;
		}

		// 無効アイテムのリストから使えるアイテムを探して有効化リストに移動させて返却
		protected UICrownItem ActivateItem( UICrownItem.Type type )
		{
			// Returns null when the pool has no free row of the requested type, and that data row
			// is then left unshown.
			if ( m_DisableItemList.Count <= 0 ) return null;

			UICrownItem item = m_DisableItemList.Find( o => o.type == type );
			if ( item == null ) return null;

			// Moving the row under the grid also resets its local transform; callers then set its
			// position.
			if ( m_TransScrollGrid != null )
			{
				item.ConnectParent( m_TransScrollGrid );
			}
			// The active list is left unsorted here; callers call SortActiveItems afterwards so
			// FindActiveItem can search it.
			m_DisableItemList.Remove( item );
			m_ActiveItemList.Add( item );

			return item;
		}

		// 表示リストから無効アイテムのリストへ移動させる
		protected bool DeactivateItem( UICrownItem item )
		{
			// Parks the row under the disable root and resets its colour; its label text stays
			// until its next Setup.
			if ( item == null ) return false;

			if ( m_DisableRoot != null )
			{
				item.ConnectParent( m_DisableRoot.transform );
			}
			item.Reset();

			m_ActiveItemList.Remove( item );
			m_DisableItemList.Add( item );

			return true;
		}

		// 表示アイテムをソート
		protected void SortActiveItems()
		{
			// Rows are kept ascending by id, which the binary search in FindActiveItem requires.
			if ( m_ActiveItemList.Count > 0 )
			{
				m_ActiveItemList.Sort( ( a, b ) =>
				{
					return a.id.CompareTo( b.id );
				} );
			}
		}

		// 表示されているアイテムから探す
		protected UICrownItem FindActiveItem( long id )
		{
			// The upper bound passed is Count, one past the end; the range check in BinarySearch
			// turns that index into a miss.
			return BinarySearch( m_ActiveItemList, id, 0, m_ActiveItemList.Count );
		}

		// 二分探索
		private UICrownItem BinarySearch( List<UICrownItem> list, long key, int minIdx, int maxIdx )
		{
			if ( minIdx > maxIdx ) return null;

			// For example with ids [5, 8, 12] and key 12, the first midpoint is index 1 (8), then
			// index 2 finds the match.
			int curIdx = minIdx + ( maxIdx - minIdx ) / 2;

			if ( curIdx < 0 || curIdx >= list.Count ) return null;

			UICrownItem cur = list[curIdx];
			if ( cur == null ) return null;

			long curValue = cur.id;

			if ( curValue > key )
			{
				return BinarySearch( list, key, minIdx, curIdx - 1 );
			}
			else if ( curValue < key )
			{
				return BinarySearch( list, key, curIdx + 1, maxIdx );
			}
			return cur;
		}

		// スクロールの制限
		protected bool RestrictWithinBounds()
		{
			if ( m_ScrollView != null )
			{
				// Returns true when the scroll position had to be clamped; the loop view is then
				// updated, and the list Setup methods rerun ListUpdate.
				bool isValidScrollVal = m_ScrollView.RestrictWithinBounds( true );
				if( isValidScrollVal )
				{
					m_ScrollLoop.Update();			// ループの判定
				}
				return isValidScrollVal;
			}

			return false;
		}

		// スクロールポジションの強制変更
		public void SetScrollPos( Vector3 pos )
		{
			if ( m_ScrollView != null )
			{
				// Moving the scroll view's transform and shifting the clip offset the opposite way
				// scrolls the content without moving it on screen.
				m_ScrollView.gameObject.transform.localPosition = pos;
				// For example a start offset of (0, -50) and a pos of (0, 200) give a clip offset
				// of (0, -250).
				m_ScrollView.panel.clipOffset = -pos + m_StartOffset;		// インスペクタで設定されたスクロール値を保持したままオフセットを設定する
				m_ScrollView.RestrictWithinBounds( true );
			}

			if ( m_ScrollLoop != null )
			{
				m_ScrollLoop.Update();
			}

			// A forced jump must rerun the visibility pass so rows for the new position are shown.
			ListUpdate();
		}

		public Vector2 GetScrollViewSize()
		{
			if ( m_ScrollView != null && m_ScrollView.panel != null )
			{
				return m_ScrollView.panel.GetViewSize();
			}

			return Vector2.zero;
		}

		// すべてのアイテムを無効化
		protected virtual void DisableAllItems()
		{
			// DeactivateItem removes the row from the active list, so taking index 0 each time
			// empties it.
			while ( m_ActiveItemList.Count > 0 )
			{
				DeactivateItem( m_ActiveItemList[0] );
			}
		}

		// 背景板を必要なサイズに変更
		protected void SetBackWidgetSize( Vector2 size )
		{
			// Resizes only when the size actually changes.
			if ( m_ScrollLoop != null && !m_ScrollLoop.IsEqualSize( size ) )
			{
				m_ScrollLoop.ResizeBackWidget( size );
			}
		}
		public UICrownItem GetCrownItemFromItemIndex( int itemIndex )
		{
			// Searches only active rows; a pool row that is parked returns null.
			return m_ActiveItemList.Find( o => o.itemIndex == itemIndex );
		}

	}

	// 達成状況リスト描画
	private class UICrownAchievementList : UICrownList
	{
		/// <summary>
		/// Data for the rows; null or empty shows the "Empty" object.
		/// </summary>
		private CrownAchievement[]				m_CrownDatas;			// 表示すべきアイテムリスト
		/// <summary>
		/// Ids of rows that currently have an active pool row; IsVisibled checks membership here.
		/// </summary>
		private List<long>						m_VisibleList		= new List<long>();
		/// <summary>
		/// Counts only the rows activated in the current pass, not every visible row.
		/// </summary>
		private int m_VisibleCount;
		private GameObject m_Empty;

		public UICrownAchievementList( GameObject root ) : base( root )
		{
			m_Empty = GameObjectUtil.FindChildAll( root, "Empty", true );
		}

		public override void ListUpdate()
		{
			// Reset each pass, so a pass that activates nothing always triggers the cleanup of
			// disappeared rows.
			m_VisibleCount = 0;
			if ( m_CrownDatas == null || m_CrownDatas.Length <= 0 )
			{
				if ( m_Empty != null && !m_Empty.activeSelf )
				{
					m_Empty.SetActive( true );
				}
				// The override also clears m_VisibleList and sets validItemNum to 0, so the base
				// call below shrinks the back widget.
				DisableAllItems();

				// 非表示にしたら親も強制更新
				base.ListUpdate();
				return;
			}
			else if ( m_Empty != null && m_Empty.activeSelf )
			{
				m_Empty.SetActive( false );
			}

			// Achievement rows all share the grid cell size, so positions come straight from the
			// grid index.
			Vector3 cellSize = GetGridCellSize();
			Vector3 offsetPos = GetPosOffset();

			for ( int i = 0 ; i < m_CrownDatas.Length ; i++ )
			{
				CrownAchievement crownData = m_CrownDatas[ i ];
				if ( crownData == null ) continue;

				Vector3 currentPos	= GetPosInGrid( i );

				// Visibility is tested against three cell sizes, which makes rows come into view a
				// little before they reach the viewport.
				bool isVisible		= IsVisible( currentPos + offsetPos, cellSize * 3 );	// 描画領域判定
				bool isVisibled		= IsVisibled( m_CrownDatas[ i ] );						// 現在の状態が表示状態かどうか

				// Each data row falls into one of three cases: unchanged (only repositioned if
				// shown), just became visible (a TEXT row is activated and filled), or just left
				// view (its row is parked).
				if ( isVisible == isVisibled )
				{
					// 違いが無い場合は表示されている場合のみ位置を調整
					if ( isVisible )
					{
						var data	= FindActiveItem( crownData.id );
						if ( data != null )
						{
							data.SetPos( currentPos );
						}
					}
				}
				else if ( isVisible )
				{
					// 有りますブルというなら出してやろう.

					// 有効アイテムから表示するアイテムを探す
					UICrownItem item = ActivateItem( UICrownItem.Type.TEXT );

					// If the TEXT pool is exhausted the row stays unshown but is still counted in
					// m_VisibleCount.
					if ( item != null )
					{
						item.Setup( crownData, UICrownItem.Mode.CONDITION );
						item.SetPos( currentPos );
						m_VisibleList.Add( item.id );
					}
					// Sorting after each activation keeps FindActiveItem valid for the rest of the
					// pass.
					SortActiveItems(); // 表示の途中で表示アイテムの順番を整える
					m_VisibleCount++;
				}
				else
				{
					// アウトオブ眼中.
					UICrownItem data = FindActiveItem(  crownData.id );
					if ( data != null )
					{
						m_VisibleList.Remove( data.id );
						DeactivateItem( data );
					}
					SortActiveItems(); // 表示の途中で表示アイテムの順番を整える
				}
			}

			// 非表示の物を無効アイテムリストに戻す
			if ( m_CrownDatas.Length != m_VisibleCount )
			{
				// Drops rows whose ids are no longer in the data, which matters when Setup
				// replaces the data.
				DisableDisappearItem( m_CrownDatas );
			}

			// The item count sizes the back widget in the base ListUpdate.
			validItemNum = m_CrownDatas.Length;
			base.ListUpdate();
		}

		// 表示アイテムのセットアップ.
		public void Setup( CrownAchievement[] achievements )
		{
			// Every row is parked first so each visible row is rebuilt from the new data.
			m_CrownDatas = achievements;

			// すべてのアイテムを無効化
			DisableAllItems();

			// リスとを更新して必要数数のオブジェクトを生成
			ListUpdate();

			// 一番下へスクロールしていた場合、再度レイアウトを変更. 結構効率悪い?
			bool isScrolledToBottom = RestrictWithinBounds();
			// If clamping moved the scroll, for example because the list got shorter, a second
			// pass lays rows out for the new position.
			if( isScrolledToBottom )
			{
				ListUpdate();
			}
		}

		// 表示中かどうか.
		private bool IsVisibled( CrownAchievement achievement )
		{
			// Membership is checked by id.
			return m_VisibleList.Contains( achievement.id );
		}

		// 表示物が描画リストの中に無い場合は非表示にする
		private void DisableDisappearItem( CrownAchievement[] datas )
		{
			var list = new List<CrownAchievement>();

			if ( datas != null && datas.Length > 0 )
			{
				list.AddRange( datas );
			}

			for ( int i = 0 ; i < m_VisibleList.Count ; i++ )
			{
				// Ids in m_VisibleList that still exist in the data are kept.
				CrownAchievement data = list.Find( o => o.id == m_VisibleList[i] );
				if ( data != null ) continue; // リストにある場合はスルー

				UICrownItem item = FindActiveItem( m_VisibleList[i] );
				if ( item != null )
				{
					m_VisibleList.Remove( item.id );
					DeactivateItem( item );
					// Steps back because the current id was just removed from m_VisibleList, so
					// the next id now sits at this index.
					i--;
				}
				SortActiveItems(); // 表示の途中で表示アイテムの順番を整える
			}
		}

		protected override void DisableAllItems()
		{
			base.DisableAllItems();
			m_VisibleList.Clear();
			// A zero count makes the next base ListUpdate shrink the back widget.
			validItemNum = 0;
		}
	}

	// 報酬リスト描画
	private class UICrownRewardList : UICrownList
	{
		/// <summary>
		/// Data is kept sorted by descending requirement, the order in which rows are stacked from
		/// the top.
		/// </summary>
		private CrownReward[] m_CrownDatas;
		private int m_VisibleCount;
		private List<long> m_VisibleList = new List<long>();			// 見えているアイテムのリスト

		/// <summary>
		/// Set by StateListOpen_Begin after the first automatic scroll to the nearest unreached
		/// reward.
		/// </summary>
		public bool isFirstOpen { get; set; }

		public UICrownRewardList( GameObject root ) : base( root )
		{

		}

		public override void ListUpdate()
		{
			// Reset each pass, so the cleanup of disappeared rows runs whenever this pass
			// activates fewer rows than there are data entries.
			m_VisibleCount = 0;

			// 領域サイズの計算変数
			Vector2 backWidgetSize = GetItemSize( UICrownItem.Type.TEXT );	// とりあえず幅だけ取る
			// Only the TEXT row width is used for the back widget; the vector is then reused as a
			// running offset that grows downward.
			float width = backWidgetSize.x;
			backWidgetSize	= Vector2.zero;

			if( m_CrownDatas != null && m_CrownDatas.Length > 0 )
			{
				// データ内回し
				Vector3 offsetPos = GetPosOffset();
				// Rows differ in height by type, so each row's position is the sum of the heights
				// above it rather than a grid index.
				for ( int i = 0 ; i < m_CrownDatas.Length ; i++ )
				{
					CrownReward crownData	= m_CrownDatas[ i ];
					if ( crownData == null || crownData.master == null ) continue;

					Vector2 itemSize		= GetItemSize( crownData.type );
					// For example TEXT rows of height 100 and an ICON row of 150 in that order sit
					// at y 0, -100 and -200, and the back widget ends 350 tall.
					Vector3 currentPos		= backWidgetSize;

					// Visibility is tested with a margin of three row sizes.
					bool isVisible			= IsVisible( currentPos + offsetPos, itemSize * 3 );	// 描画領域判定
					bool isVisibled			= IsVisibled( m_CrownDatas[ i ] );						// 現在の状態が表示状態かどうか

					if ( isVisible == isVisibled )
					{
						// 違いが無い場合は表示されている場合のみ位置を調整
						if ( isVisible )
						{
							UICrownItem item		= FindActiveItem( crownData.master.GetIdToLong() );
							if ( item != null )
							{
								item.SetPos( currentPos );
							}
						}

						backWidgetSize.y			-= itemSize.y;
					}
					else if ( isVisible )
					{
						// 有りますブルというなら出してやろう.

						// 有効アイテムから表示するアイテムを探す
						// 有効アイテムはタイプ別に複数個用意したので、dataを見て生成するアイテムを選ぶ
						UICrownItem item = ActivateItem( crownData.type );

						// The pool row matching the reward's type is taken, so ICON rewards need a
						// free ICON row.
						if ( item != null )
						{
							item.Setup( crownData, UICrownItem.Mode.EFFECT );
							item.SetPos( currentPos );
							backWidgetSize.y			-= itemSize.y;
							m_VisibleList.Add( item.id );
						}
						SortActiveItems(); // 表示の途中で表示アイテムの順番を整える
						m_VisibleCount++;
					}
					else
					{
						// アウトオブ眼中.
						UICrownItem data = FindActiveItem( crownData.master.GetIdToLong() );
						if ( data != null )
						{
							backWidgetSize.y			-= itemSize.y;
							m_VisibleList.Remove( data.id );
							DeactivateItem( data );
						}
						SortActiveItems(); // 表示の途中で表示アイテムの順番を整える
					}


				}

				// 非表示の物を無効アイテムリストに戻す
				if ( m_CrownDatas.Length != m_VisibleCount )
				{
					// Drops rows whose reward ids are no longer in the data.
					DisableDisappearItem( m_CrownDatas );
				}

				validItemNum = m_CrownDatas.Length;
			}
			// The accumulated offset is negative, so it is negated to get a positive height.
			Vector2 backSize = new Vector2( width, -backWidgetSize.y );
			SetBackWidgetSize( backSize );
		}

		// 表示アイテムのセットアップ.
		public void Setup( CrownReward[] rewards )
		{
			// Rows are not parked first: ids are stable master ids, so rows already shown keep
			// their pool objects.
			m_CrownDatas = rewards;
			ListUpdate();

			// 一番下へスクロールしていた場合、再度レイアウトを変更. 結構効率悪い?
			bool isScrolledToBottom = RestrictWithinBounds();
			if ( isScrolledToBottom )
			{
				ListUpdate();
			}

			// Every active row is filled again from the new data, so status changes such as
			// isAchieved after a receive show on rows that were already visible.
			for ( int i = 0; rewards != null && i < rewards.Length; i++ )
			{
				UICrownItem data = FindActiveItem( rewards[ i ].id );
				if ( data != null )
				{
					data.Setup( rewards[ i ], UICrownItem.Mode.EFFECT );
				}
			}
		}

		// 表示中かどうか.
		private bool IsVisibled( CrownReward reward )
		{
			// Membership is checked by the reward's master-based id.
			if ( reward == null ) return false;
			return m_VisibleList.Contains( reward.id );
		}

		// 表示物が描画リストの中に無い場合は非表示にする
		private void DisableDisappearItem( CrownReward[] datas )
		{
			var list = new List<CrownReward>();

			if ( datas != null && datas.Length > 0 )
			{
				list.AddRange( datas );
			}

			for ( int i = 0 ; i < m_VisibleList.Count ; i++ )
			{
				CrownReward data = list.Find( o => o.id == m_VisibleList[i] );
				if ( data != null ) continue; // リストにある場合はスルー

				UICrownItem item = FindActiveItem( m_VisibleList[i] );
				if ( item != null )
				{
					m_VisibleList.Remove( item.id );
					DeactivateItem( item );
					i--;
				}
				SortActiveItems(); // 表示の途中で表示アイテムの順番を整える
			}
		}

		/// <summary>
		/// Returns zero when the reward or the data is missing.
		/// </summary>
		public Vector3 GetPosInScrollView( CrownReward reward )
		{
			if ( reward == null ) return Vector3.zero;
			if ( m_CrownDatas == null ) return Vector3.zero;
			// The reward is matched with Equals, so it must be an object from the current
			// m_CrownDatas array.
			int index = System.Array.FindIndex( m_CrownDatas, o => { return reward.Equals( o ); } );
			if ( index < 0 ) return Vector3.zero;

			Vector3 returnPos = GetPosInGrid( 0 );
			// Heights are summed up to and including the target row; for example heights 100, 100
			// and 150 with index 1 add 200.
			for ( int i = 0 ; i <= index ; i++ )
			{
				Vector2 size = GetItemSize( m_CrownDatas[ i ].type );
				returnPos.y += size.y;
			}

			Vector2 viewSize = GetScrollViewSize();

			// Subtracting half the view height moves the target toward the middle; SetScrollPos
			// then clamps the result within bounds.
			returnPos.y += - viewSize.y * 0.5f;

			return returnPos;
		}
	}


	// 各報酬・達成状況の表示項目オブジェクト
	// とりあえず一つの構造体で作る. 条件・報酬の状態を見て必要な処理をする
	private class UICrownItem
	{
		/// <summary>
		/// EFFECT rows show rewards, and CONDITION rows show achievements with a "Lv:" value
		/// prefix.
		/// </summary>
		public enum Mode
		{
			EFFECT,
			CONDITION,
		}
		/// <summary>
		/// The TEXT and ICON values index ITEM_MAX and the row-size array; MAX is only a count.
		/// </summary>
		public enum Type
		{
			TEXT,
			ICON,
			MAX
		}

		/// <summary>
		/// Key used for sorting and searching the active rows; it is set only by Setup, so a new
		/// pool row has 0.
		/// </summary>
		protected long					m_Id;
		/// <summary>
		/// Fixed pool position set at construction, used by hold-button lookups.
		/// </summary>
		protected int					m_ItemIndex				= -1;
		protected Transform				m_Trans;
		protected UILabel				m_Value;
		protected UILabel				m_Message;
		protected UILabel				m_SubMessage;
		protected UILabel				m_Detail;
		protected UILabel				m_Remain;
		protected GameObject			m_Achieved;
		protected UISprite				m_Crown;
		protected Mode					m_Mode;
		protected Type					m_Type;

		// ヘッダー情報用
		protected UILabel				m_RewardName;
		protected UISprite				m_Progress;
		protected appUICharaDataIcon	m_CharaIcon;

		/// <summary>
		/// Every part is optional; missing children leave their field null, and the setters check
		/// for that.
		/// </summary>
		public UICrownItem( GameObject root, int index, Type type )
		{
			if ( root != null )
			{
				m_Trans			= root.gameObject.transform;
				m_Value			= GameObjectUtil.FindChildComponentAll<UILabel>( root, "Value", true );
				m_Message		= GameObjectUtil.FindChildComponentAll<UILabel>( root, "Message", true );
				m_SubMessage	= GameObjectUtil.FindChildComponentAll<UILabel>( root, "SubMessage", true );
				m_Detail		= GameObjectUtil.FindChildComponentAll<UILabel>( root, "Detail", true );
				m_Remain		= GameObjectUtil.FindChildComponentAll<UILabel>( root, "Remain", true );

				m_RewardName	= GameObjectUtil.FindChildComponentAll<UILabel>( root, "Name", true );

				// 達成時にアクティブにするオブジェクト
				m_Achieved		= GameObjectUtil.FindChildAll( root, "ActiveSprite", true );

				// ランク画像の取得
				m_Crown			= GameObjectUtil.FindChildComponentAll<UISprite>( root, "CrownSprite", true );

				// ゲージ
				m_Progress		= GameObjectUtil.FindChildComponentAll<UISprite>( root, "NextCrownExpGauge", true );

				// キャラアイコンがあったら生成
				GameObject  icon = GameObjectUtil.FindChildAll( root, "Btn_CharIcon", true );
				if ( icon != null )
				{
					m_CharaIcon		= new appUICharaDataIcon( icon, appUICharaDataIcon.IconType.LIST );
					appUICharaIcon charIcon = m_CharaIcon.charaIcon;
					if ( charIcon != null )
					{
						charIcon.SetIconObjects( "Chara", "BG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
					}
				}
			}
			// index and type are stored even if the root is null.
			m_ItemIndex = index;
			m_Type = type;
		}
		
		public long id
		{
			get{ return m_Id; }
		}
		public int itemIndex
		{
			get { return m_ItemIndex; }
		}
		public UICrownItem.Type type
		{
			get { return m_Type; }
		}
		/// <summary>
		/// Reads the id back from the chara icon, 0 when the row has no icon.
		/// </summary>
		public int charId
		{
			get
			{
				return m_CharaIcon != null ? m_CharaIcon.paramId : 0;
			}
		}
		public void Update()
		{
			if ( m_CharaIcon != null )
			{
				m_CharaIcon.Update();
			}
		}
		public void Release()
		{
			if( m_CharaIcon != null )
			{
				m_CharaIcon.Release();
			}
		}


		// データだけ書き換え
		public void Setup( long id, long value, int crownNum, string message, string detail, string remain, Mode mode, bool isAchieved, Color color, string name, float rate )
		{
			// The id is replaced on each Setup, so callers must re-sort the active rows after
			// filling one.
			m_Id			= id;

			// For example a CONDITION row for level 2 shows "Lv:2".
			string nest = GetValuePrefix( mode ) + value.ToString();
			appUIUtil.SetLabelText( m_Value			, nest );
			appUIUtil.SetLabelText( m_Message		, message );
			appUIUtil.SetLabelText( m_Detail		, detail );
			appUIUtil.SetLabelText( m_Remain		, remain );

			if ( m_Crown != null )
			{
				m_Crown.spriteName	= appUIUtil.GetCrownSpriteNameFromCrownNum( crownNum );		// ランク表示
			}

			if ( m_Achieved != null )
			{
				m_Achieved.SetActive( isAchieved );
			}

			appUIUtil.SetLabelText( m_RewardName	, name );

			if ( m_Progress != null )
			{
				// The fill rate is clamped to 0..1.
				m_Progress.fillAmount = Mathf.Clamp01( rate );
			}

			SetColor( color );

			// The mode is stored only after everything else is written.
			m_Mode			= mode;
		}

		/// <summary>
		/// A null achievement leaves the row unchanged.
		/// </summary>
		public void Setup( CrownAchievement achievement, Mode mode )
		{
			if ( achievement == null ) return;
			long id				= achievement.id;
			long value			= achievement.level;
			// The crown icon of an achievement row shows the player's current crown count.
			int crownNum		= appPlayerPrefs.playerData.crown_cnt;
			string nest			= GetCrownConditionName( achievement.conditionType ) ;

			string currentVal	= GetCurrentValueString( achievement );
			string remainVal	= GetRemainValueString( achievement );

			bool isAchieved		= achievement.isAchieved;

			Color color			= achievement.isAchieved ? Color.yellow : Color.white;

			// Fill rate is current over target; for example 30 of 50 fills 0.6.
			float rate			= (float)achievement.currentValue / (float)achievement.targetValue;

			Setup( id, value, crownNum, nest, currentVal, remainVal, mode, isAchieved, color, string.Empty, rate );

		}
		/// <summary>
		/// Rows without master data are left unchanged.
		/// </summary>
		public void Setup( CrownReward reward, Mode mode )
		{
			if ( reward == null ) return;
			appCrownParam.RewardData	master		= reward.master;
			if ( master == null ) return;
			long id					= master.GetIdToLong();
			// For reward rows, the value label and the crown icon both show the reward's required
			// crown count.
			long value				= master.GetRequireCrownCnt();
			int crownNum			= master.GetRequireCrownCnt();
			string abilityName		= GetAbilityNames( reward.abilities );
			string abilityDetail	= GetAbilityDetails( reward.abilities );

			bool isAchieved			= reward.isAchieved;

			Color color				= reward.isAchieved ? Color.yellow : Color.white;

			// Without a unit, the chara lookup fails and the name is empty.
			string rewardName		= GetRrewardName( reward.charaId );

			Setup( id, value, crownNum, abilityName, abilityDetail, string.Empty, mode, isAchieved, color, rewardName, 0 );

			// Applied after the text setup, so ICON rows load the reward's unit icon.
			SetCharaParamId( reward.charaId );
		}

		public void SetCharaParamId( int id )
		{
			if ( m_CharaIcon != null )
			{
				m_CharaIcon.SetCharaParamId( id, true );
			}
		}

		/// <summary>
		/// With no abilities, the NONE ability's name is shown.
		/// </summary>
		private string GetAbilityNames( CrownAbility[] abilities )
		{
			if ( abilities == null || abilities.Length <= 0 )
			{
				return appHomeCrownView.GetCrownAbilityName( appCrownParam.AbilityType.NONE );
			}
			// Each name is followed by a space.
			string retStr = string.Empty;
			for( int i = 0; i < abilities.Length; i++ )
			{
				retStr += appHomeCrownView.GetCrownAbilityName( abilities[ i ].type );
				if( i < abilities.Length )
				{
					retStr += " ";
				}
			}
			return retStr;
		}

		private string GetAbilityDetails( CrownAbility[] abilities )
		{
			// Effect texts are built in the same order as the names in GetAbilityNames.
			string retStr = string.Empty;
			for ( int i = 0 ; abilities != null && i < abilities.Length ; i++ )
			{
				retStr += appHomeCrownView.GetCrownAbilityEffectTextFromLevel( abilities[ i ].type, abilities[ i ].level );
				if ( i < abilities.Length )
				{
					retStr += " ";
				}
			}

			return retStr;
		}

		// 項目のValueに付ける文字列
		private string GetValuePrefix( Mode mode )
		{
			// Only CONDITION rows get a prefix; EFFECT rows show the bare number.
			switch( mode )
			{
			case Mode.CONDITION : return "Lv:";		// 達成状況では「Lv:」を付ける
			default				: break;
			}
			return string.Empty;
		}

		// 値をカンマ区切りで表示するかどうか
		private string GetAchievementValue( appCrownParam.ConditionType type, long value )
		{
			// GOLD and MULTI_POINT values use comma grouping; every other type shows the plain
			// number.
			if ( type == appCrownParam.ConditionType.GOLD ||type == appCrownParam.ConditionType.MULTI_POINT )
			{
				return appUIUtil.GetCommaValueString( value );
			}
			return value.ToString();
		}

		// データから現在の状態を示す文字列を生成
		private string GetCurrentValueString( CrownAchievement achievement )
		{
			// The text template is chosen by achieved state, then its <n>, <prefix> and <suffix>
			// placeholders are replaced.
			string	num		=	GetAchievementValue( achievement.conditionType, achievement.currentValue );
			string	key		= achievement.isAchieved ? "achievedValue" : "notAchievedValue";
			string	cond	= achievement.conditionType.ToString();
			appMessageParam.MessageArray msgArray	= appMessageParam.GetMessageArray( appMessageParam.Category.UI, "Crown" );
			string	str		= msgArray != null ? msgArray.GetString( "List", key ) : string.Empty;
			string prefix	= msgArray != null ? msgArray.GetString( "Prefix", cond ) : string.Empty;
			string suffix	= msgArray != null ? msgArray.GetString( "Suffix", cond ) : string.Empty;

			// If the message array is missing, str is empty and the replacements leave it empty.
			str				= str.Replace( "<n>"		, num );
			str				= str.Replace( "<prefix>"	, prefix );
			str				= str.Replace( "<suffix>"	, suffix );
			return				str;
		}

		// 残り値の表示
		private string GetRemainValueString( CrownAchievement achievement )
		{
			// Without messages, the raw remaining number is shown.
			appMessageParam.MessageArray msgArray	= appMessageParam.GetMessageArray( appMessageParam.Category.UI, "Crown" );
			if ( msgArray == null ) return achievement.remain.ToString();

			// Zero or less remaining shows the "max" text instead of a count.
			if ( achievement.remain <= 0 )
			{
				return msgArray.GetString( "List", "max" );
			}

			string	str		= msgArray.GetString( "List", "remain" );
			str				= str.Replace( "<n>", GetAchievementValue( achievement.conditionType, achievement.remain ) );
			str				= str.Replace( "<suffix>", msgArray.GetString( "Suffix", achievement.conditionType.ToString() ) );
			return str;
		}

		/// <summary>
		/// Unknown ids give an empty name.
		/// </summary>
		private string GetRrewardName( int id )
		{
			appCharaParam.Data data = appCharaParam.GetData( id );
			return data != null ? data.GetName() : string.Empty;
		}

		/// <summary>
		/// Resets the local transform on reparenting, so rows parked under the disable root go back
		/// to position zero.
		/// </summary>
		public void ConnectParent( Transform parent )
		{
			if ( m_Trans != null && parent != null )
			{
				m_Trans.parent			= parent;
				m_Trans.localPosition	= Vector3.zero;
				m_Trans.localRotation	= Quaternion.identity;
				m_Trans.localScale		= Vector3.one;
			}
		}

		/// <summary>
		/// Positions are local to the current parent, which is the grid while the row is active.
		/// </summary>
		public void SetPos( Vector3 pos )
		{
			if ( m_Trans != null )
			{
				m_Trans.localPosition	= pos;
			}
		}

		public void Reset()
		{
			
			// Only colours are reset; labels keep old text until the next Setup.
			SetColor( Color.white );
		}

		// 文字色を一括変更
		public void SetColor( Color color )
		{
			if( m_Value != null )
			{
				m_Value.color = color;
			}
			if( m_Message != null )
			{
				m_Message.color = color;
			}
			if( m_SubMessage != null )
			{
				m_SubMessage.color = color;
			}
			if( m_Detail != null )
			{
				m_Detail.color = color;
			}
			if( m_Remain != null )
			{
				m_Remain.color = color;
			}
			if( m_RewardName != null )
			{
				m_RewardName.color = color;
			}
		}
	}

	// クラウン報酬取得画面構造体ーー
	private class UINewBonus
	{
		/// <summary>
		/// Tween ids passed to the open/close controller for this window.
		/// </summary>
		private const int UNIT_COUNT_MAX = 8;
		private const int TWEEN_OPEN = 30;
		private const int TWEEN_CLOSE = 31;

		// ルートオブジェクト
		private GameObject m_Root;

		// クラウンアイコン画像
		private UICrownRank	m_Rank;

		// 獲得メッセージ表示
		private UILabelExt m_MsgSmall;
		private UILabelExt m_MsgLarge;

		// 次の報酬メッセージ
		private UILabelExt m_NextMessage;

		// ScrollViewRootオブジェクト（SetData時にスクロールビューの表示非表示に使用）
		private GameObject m_ScrollViewRoot;

		// 報酬スクロールビュー
		private UIScrollView m_ScrollView;

		// 報酬スクロールバー
		private GameObject m_ScrollBar;

		// クラウン
		private GameObject m_CrownRoot;

		// 能力値報酬
		private EffectReward[]	m_EffectRewards = new EffectReward[(int)appCrownParam.AbilityType.MAX];

		// ユニット報酬オリジナルの保存（複製して使用する）
		private GameObject m_UnitRewardOrigin;

		// ユニット報酬
		private List<UnitReward>	m_UnitRewards = new List<UnitReward>();

		// スクロールのdrag有効時じゃないと大元のviewがスクロールされる. そこを回避するため.
		private appUiOpenCloseController m_OpenClose;

		/// <summary>
		/// Every grid under the window, repositioned after Setup changes rows.
		/// </summary>
		private UIGrid[] m_Grids;

		/// <summary>
		/// With no root, the fields stay null; isOpened then reports true and isClosed false.
		/// </summary>
		public UINewBonus( GameObject root )
		{
			if ( root == null ) return;

			m_Root	= root;

			// クラウン画像
			GameObject crownRoot	= GameObjectUtil.FindChildAll( root, "CrownCongratsMsg", true );
			if ( crownRoot != null )
			{
				m_Rank				= new UICrownRank( GameObjectUtil.FindChildAll( crownRoot, "CrownObj", true ) );
				m_MsgSmall			= GameObjectUtil.FindChildComponentAll<UILabelExt>( crownRoot, "CrownMsgLabel_small", true );
				m_MsgLarge			= GameObjectUtil.FindChildComponentAll<UILabelExt>( crownRoot, "CrownMsgLabel_large", true );
			}

			m_NextMessage		= GameObjectUtil.FindChildComponentAll<UILabelExt>( root, "NextCrownLabel", true );

			// データがない場合にスクロールビューを非アクティブにしたい
			m_CrownRoot			= GameObjectUtil.FindChildAll( root, "CrownObj", true );

			// Ability rows are looked up by enum name under the scroll view; slots whose row is
			// missing stay default and Setup skips them.
			GameObject view		= GameObjectUtil.FindChildAll( root, "ScrollView", true );
			if ( view != null )
			{
				m_ScrollViewRoot = view;
				m_ScrollView = GameObjectUtil.FindChildComponentAll<UIScrollView>( view, "View", true );
				for ( int i = 0 ; i < (int)appCrownParam.AbilityType.MAX ; i++ )
				{
					GameObject effectRoot	= GameObjectUtil.FindChildAll( view, ((appCrownParam.AbilityType)i).ToString(), true );
					if( effectRoot != null )
					{
						EffectReward effect = new EffectReward();
						effect.root		= effectRoot;
						effect.name		= GameObjectUtil.FindChildComponentAll<UILabel>( effectRoot, "Message", true );
						effect.effect	= GameObjectUtil.FindChildComponentAll<UILabel>( effectRoot, "Value", true );
						GameObject crownIcon	= GameObjectUtil.FindChildAll( effectRoot, "iconCrown", true );
						if( crownIcon != null )
						{
							effect.crown		= GameObjectUtil.FindChildComponentAll<UISprite>( crownIcon, "iconSprite", true );
							effect.crownNum		= GameObjectUtil.FindChildComponentAll<UILabel>( crownIcon, "Label", true );
						}
						m_EffectRewards[ i ] = effect;
					}
				}
			}

			// Hidden together with the scroll view when no reward row is shown.
			m_ScrollBar			= GameObjectUtil.FindChildAll( root, "ScrollBar", true );
			m_UnitRewardOrigin	= GameObjectUtil.FindChildAll( root, SPECIAL_UNIT_KEY, true );
			// Collected after the duplicated unit rows' parent is known; includeInactive true
			// picks up grids that are hidden now.
			m_Grids				= root.GetComponentsInChildren<UIGrid>( true );

			// 開け閉め
			m_OpenClose = new appUiOpenCloseController();
			// Resetting the open tween group leaves the window in its pre-open pose until Open
			// plays it.
			m_OpenClose.Initialize( root, true );
			var openTweenGroup = m_OpenClose.TweenList.GetGroup( TWEEN_OPEN );
			if ( openTweenGroup != null )
			{
				openTweenGroup.Reset();
			}
		}

		public bool isOpened
		{
			// Without a controller, the window counts as open and never as closed.
			get { return m_OpenClose != null ? m_OpenClose.IsOpened : true; }
		}
		public bool isClosed
		{
			get { return m_OpenClose != null ? m_OpenClose.IsClosed : false; }
		}

		/// <summary>
		/// A null object gives an empty reward with a null root, which the caller skips.
		/// </summary>
		private UnitReward SetupUnitReward( GameObject obj )
		{
			// Missing parts stay null; the caller checks root and icon before use.
			if ( obj == null ) return new UnitReward();
			UnitReward reward = new UnitReward();
			reward.root				= obj;
			reward.crown			= GameObjectUtil.FindChildComponentAll<UISprite>( obj, "iconSprite", true );
			reward.crownNum			= GameObjectUtil.FindChildComponentAll<UILabel>( obj, "Label", true );
			GameObject icon= GameObjectUtil.FindChildAll( obj, "CharIcon", true )  ;
			appUICharaDataIcon dataIcon = icon != null ? ( new appUICharaDataIcon( icon, appUICharaDataIcon.IconType.LIST ) ) : null ;
			appUICharaIcon charaIcon = dataIcon != null ? dataIcon.charaIcon : null;
			if ( charaIcon != null )
			{
				charaIcon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
			}
			reward.icon = dataIcon;

			return reward;
		}

		// リリース
		public void Release()
		{
			// Only chara icons are released; the duplicated row objects are not destroyed here.
			for ( int i = 0 ; i < m_UnitRewards.Count ; i++ )
			{
				if ( m_UnitRewards[ i ].icon != null )
				{
					m_UnitRewards[ i ].icon.Release();
				}
			}
		}

		// 報酬セットアップ
		public void Setup( CrownReceiveBonus bonus, int needNextCnt )
		{
			// openで再生するtweenを初期化
			var closeTweenGroup = m_OpenClose.TweenList.GetGroup( TWEEN_CLOSE );
			// The close tween is reset so a second receive can close the window again.
			if ( closeTweenGroup != null )
			{
				closeTweenGroup.Reset();
			}

			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Crown", "Reward" );

			// Read after OnReceiveSuccess stored the server data, so this is the post-receive
			// count.
			int currentCrownNum		= appPlayerPrefs.playerData.crown_cnt;
			string message			= string.Empty;

			// For example past 12 and current 15 crowns count as a rank-up only if GetCrownRank
			// gives a higher rank for 15.
			int pastRank			= appUIUtil.GetCrownRank( bonus.pastCrownCnt );			// 受取前のランク
			int currentRank			= appUIUtil.GetCrownRank( currentCrownNum );			// 受取後のランク
			bool isUpGradeRank		= currentRank > pastRank;								// ランクアップしたか

			// The crown image is shown only on a rank-up.
			if ( m_CrownRoot != null )
			{
				m_CrownRoot.SetActive( isUpGradeRank );									// ランクアップの無い場合はクラウン画像は不要
			}

			// クラウン表示
			if ( m_Rank != null )
			{
				m_Rank.Setup( currentCrownNum, currentRank );
			}

			// 報酬取得時にスクロールが必要な状態であれば表示する. 0数で生成するとスクロールバーがめちゃくちゃになるので.
			bool isAchievedReward						= false;

			// エフェクト報酬を登録
			var effectList = new List<CrownAbilityObject>();
			// A null ability list is replaced by an empty array so Find below always has an array
			// to search.
			appNetworkElement.DataCrownAbility[] abilities	= bonus != null && bonus.abilities != null ? bonus.abilities : new appNetworkElement.DataCrownAbility[ 0 ];
			// The slot index is also the ability type, so each type's row is shown only if the
			// received abilities contain that type.
			for( int i = 0; m_EffectRewards != null && i < m_EffectRewards.Length; i++ )
			{
				// Find runs at once, so capturing the loop variable i is fine here.
				appNetworkElement.DataCrownAbility ability	= Array.Find( abilities, o => i == (int)o.ability_type );

				// A miss is detected by the found entry's type failing IsValidServerId.
				if ( !appNetworkUtil.IsValidServerId( (int)ability.ability_type ) )
				{
					if ( m_EffectRewards[ i ].root != null )
					{
						m_EffectRewards[ i ].root.SetActive( false );
					}
					continue;
				}
				else
				{
					if ( m_EffectRewards[ i ].root != null )
					{
						m_EffectRewards[ i ].root.SetActive( true );
					}
				}

				// Any shown ability row marks the window as having rewards, which keeps the scroll
				// view visible.
				isAchievedReward			= true;

				UILabel effectName			= m_EffectRewards[ i ].name;
				UILabel effectValue			= m_EffectRewards[ i ].effect;
				appCrownParam.AbilityType type				= ability.ability_type;
				appUIUtil.SetLabelText( effectName	, appHomeCrownView.GetCrownAbilityName( type ) );
				appUIUtil.SetLabelText( effectValue	, appHomeCrownView.GetCrownAbilityEffectTextFromValue( type, ability.ability_value ) );

				// The crown number on the row is the requirement of the reward granting this
				// ability, falling back to the current count when none is found.
				appCrownParam.RewardData data				= appUIUtil.GetCrownRewardFromAbility( type, currentCrownNum );
				int crownNum				= data != null ? data.GetRequireCrownCnt() : currentCrownNum;

				UILabel crown				= m_EffectRewards[ i ].crownNum;
				appUIUtil.SetLabelText( crown, crownNum.ToString() );

				UISprite icon				= m_EffectRewards[ i ].crown;
				if( icon != null )
				{
					icon.spriteName			= appUIUtil.GetCrownSpriteNameFromCrownNum( crownNum );		// ランク表示
				}

				// value holds the crown requirement so rows can be ordered by it.
				appHomeCrownView.CrownAbilityObject obj;
				obj.obj		= m_EffectRewards[i].root;
				obj.type	= type;
				obj.value	= crownNum;
				effectList.Add( obj );
			}

			// ソート 順番を整える
			System.Comparison<CrownAbilityObject> effectCompare = ( a, b ) =>
			{
				// Ability rows are ordered by descending crown requirement.
				return b.value.CompareTo( a.value );
			};
			effectList.Sort( effectCompare );
			// Sibling order is applied in sorted order, so the grids lay out the rows that way
			// after Reposition.
			for( int i = 0; i < effectList.Count; i++ )
			{
				GameObject obj = effectList[i].obj;
				if(obj != null)
				{
					obj.transform.SetSiblingIndex( i );
				}
			}
			// アイテム報酬を登録
			
			appNetworkElement.DataItem[] units		= new appNetworkElement.DataItem[ 0 ];

			// Only unit-type items become unit rows; other item types get no row in this window.
			if ( bonus.items != null && bonus.items.Length > 0 )
			{
				units	= System.Array.FindAll( bonus.items, o => { return o.item_type == GACHA_UNIT_ITEM_TYPE; } );
			}

			if ( units == null || units.Length <= 0 )
			{
				// 一人もいないなら隠す
				if ( m_UnitRewardOrigin != null )
				{
					m_UnitRewardOrigin.SetActive( false );
				}
			}
			else
			{
				// ユニット一人一人
				if ( m_UnitRewardOrigin != null )
				{
					GameObject[] objs	= appUIUtil.DuplicateObject( m_UnitRewardOrigin, units.Length );

					// Each duplicate is named SPECIAL_UNIT01, SPECIAL_UNIT02 and so on, under the
					// original's parent.
					for ( int i = 0 ; objs != null &&  i < objs.Length ; i++ )
					{
						appUIUtil.GameObjectInitialize( objs[ i ], m_UnitRewardOrigin.gameObject.transform.parent, SPECIAL_UNIT_KEY + ( i + 1 ).ToString( "00" ) );

						var reward		= SetupUnitReward( objs[ i ] );
						if ( reward.root == null ) continue;

						if ( reward.icon != null )
						{
							reward.icon.SetCharaParamId( units[ i ].item_id, true );
						}

						// The crown number comes from the reward that grants this unit, falling
						// back to the current count.
						appCrownParam.RewardData cro	= appUIUtil.GetCrownRewardFromItem( units[ i ], currentCrownNum );
						int crownNum= cro != null ? cro.GetRequireCrownCnt() : currentCrownNum;

						UILabel crown				= reward.crownNum;
						appUIUtil.SetLabelText( crown	, crownNum.ToString() );

						UISprite icon				= reward.crown;
						if ( icon != null )
						{
							icon.spriteName			= appUIUtil.GetCrownSpriteNameFromCrownNum( crownNum );		// ランク表示
						}

						// ユニットボタンにユニットスタータスを見れるために渡しておく
						reward.id					= units[ i ].item_id;
						reward.crownValue			= crownNum;

						isAchievedReward			= true;

						m_UnitRewards.Add( reward );
					}
				}

				// Sorted ascending by crown requirement before the hold indices are assigned, so
				// an index matches its position in m_UnitRewards.
				m_UnitRewards.Sort( ( a, b ) =>
				{
					return a.crownValue.CompareTo( b.crownValue );
				} );

				// キャラステータス展開
				for ( int i = 0 ; i < m_UnitRewards.Count ; i++ )
				{
					appUICharaDataIcon unit = m_UnitRewards[ i ].icon;
					if ( unit == null ) continue;
					// The hold event carries the row's index, which OnShowStatusInReceived reads
					// to find the unit.
					NGUIButtonHoldExtention hold = unit.rootObject.GetComponent<NGUIButtonHoldExtention>();
					if ( hold != null )
					{
						hold.SetHoldEvent( "crown", TouchEvent.SHOW_STATUS_IN_RECEIVED );
						hold.values.SetField( "index", i );
					}

				}

				// 能力値と同順になるようにする
				for ( int i = 0 ; i < m_UnitRewards.Count ; i++ )
				{
					// A unit row is placed just before the first ability row with a lower
					// requirement; for example ability values [30, 20, 10] and a unit at 25 give
					// index 1.
					int idx = -1;
					for ( int j = 0 ; j < effectList.Count ; j++ )
					{
						if ( m_UnitRewards[ i ].crownValue > effectList[ j ].value )
						{
							idx = j;
							break;
						}
					}
					if ( idx < 0 )
					{
						idx = effectList.Count;
					}

					// With no lower ability row, the unit goes after all the ability rows.
					m_UnitRewards[ i ].root.transform.SetSiblingIndex( idx );
				}
			}

			// With no ability or unit row, the scroll view and its bar are hidden.
			if ( m_ScrollViewRoot != null )
			{
				m_ScrollViewRoot.SetActive( isAchievedReward );										// 報酬を受け取ることがなかった場合はスクロールビューを非表示にする
			}
			if ( m_ScrollBar != null )
			{
				m_ScrollBar.SetActive( isAchievedReward );
			}

			// メッセージの登録
			message									= GetMessage( messageSet, currentCrownNum, bonus.pastCrownCnt, isAchievedReward, isUpGradeRank );
			// Both labels get the same text; which one is visible depends on whether any reward
			// rows are shown.
			appUIUtil.SetLabelText( m_MsgSmall		, message );
			appUIUtil.SetLabelText( m_MsgLarge		, message );
			if ( m_MsgSmall != null )
			{
				m_MsgSmall.gameObject.SetActive( isAchievedReward );				// クラウン演出出すならメッセージ切らない
			}
			if ( m_MsgLarge != null )
			{
				m_MsgLarge.gameObject.SetActive( !isAchievedReward );				// 報酬出さないならメッセージ若干変更するから切らない
			}

			// 次の報酬メッセージ.
			message									= string.Empty;
			// Without a message set, the next-reward label is cleared.
			if ( messageSet != null )
			{
				// needNextCnt comes from GetNextRewardAtCrownNum; 0 means no further reward
				// exists.
				if ( needNextCnt > 0 )
				{
					message								= messageSet.GetString( "nextReward" );
					message								= message.Replace( "<n>", needNextCnt.ToString() );
				}
				else
				{
					message								= messageSet.GetString( "nextNone" );
				}
			}
			appUIUtil.SetLabelText( m_NextMessage , message );
			// Grids are repositioned after every row change so the sibling order takes effect.
			Reposition();
			// The open tween is reset last so Open starts it from the pre-open pose.
			var group = m_OpenClose.TweenList.GetGroup( TWEEN_OPEN );
			if ( group != null )
			{
				group.Reset();
			}
		}

		// 報酬を受け取ったユーザーへのメッセージ.
		private string GetMessage( appMessageParam.MessageSet msgSet, int currentCnt, int pastCnt, bool isAchievedReward, bool isUpGrade )
		{
			// Returns an empty text when the message set is missing.
			if ( msgSet == null ) return string.Empty;
			string message											= msgSet.GetString( "getCrown" );				// クラウンを獲得しました
			// For example past 12 and now 15 fill <n1> with 3 and <n2> with 15.
			message													= message.Replace( "<n1>", ( currentCnt - pastCnt ).ToString() );
			message													= message.Replace( "<n2>", currentCnt.ToString() );
			// Extra lines are added for received rewards and for a rank-up, in that order.
			if ( isAchievedReward )	// 報酬が発生したか
			{
				message												+= "\n";
				message												+= msgSet.GetString( "getBonus" );				// クラウン報酬を受け取りました
			}
			if ( isUpGrade ) // ランクアップしたか
			{
				message												+= "\n";
				message												+= msgSet.GetString( "rankUp" );				// クラウンランクが上昇しました
			}
			return message;
		}

		public void Update()
		{
			// Updates unit icons so their loading makes progress; IsIconsSetuped waits on this.
			for(int i = 0; m_UnitRewards != null && i < m_UnitRewards.Count; i++ )
			{
				if ( m_UnitRewards[i].icon != null )
				{
					m_UnitRewards[ i ].icon.Update();
				}
			}
		}

		// 開く
		public void Open()
		{
			// Plays the open tween; the scroll view stays disabled until OnOpen.
			if ( m_OpenClose != null )
			{
				m_OpenClose.Open( TWEEN_OPEN );
			}
			if ( m_Root != null )
			{
				// The window's sound player, if present, is reset and enabled each time the window
				// opens.
				appUiSEPlayer se = m_Root.GetComponent<appUiSEPlayer>();
				if ( se != null )
				{
					se.Reset();
					se.SetEnable( true );
				}
			}

			// スクロールビューの範囲修正が済むまでスクロールができないように
			if ( m_ScrollView != null )
			{
				// Disabled so dragging cannot start before OnOpen fixes the bounds after the open
				// tween finishes.
				m_ScrollView.enabled = false;
			}
		}

		// 閉じる
		public void Close()					{ if ( m_OpenClose!= null	)	{ m_OpenClose.Close( TWEEN_CLOSE ); } }

		// スクロールビュー初期化時に1フレームお時間差が出る場合が発生
		public void OnOpen()
		{
			// Called from StateRewardOpen_Main once the window is open; it re-enables scrolling
			// and clamps the position.
			if ( m_ScrollView != null && m_ScrollView.panel != null)
			{
				m_ScrollView.enabled = true;
				m_ScrollView.RestrictWithinBounds( true );
			}
		}

		public void SetActive( bool isActive )
		{
			if ( m_Root != null )
			{
				m_Root.SetActive( isActive );
			}
		}

		public void Reposition()
		{
			for ( int i = 0 ; m_Grids != null && i < m_Grids.Length ; i++ )
			{
				m_Grids[ i ].Reposition();
			}
		}

		public int GetRewardUnitId( int index )
		{
			// Out-of-range indices give 0, which OnShowStatusInReceived rejects.
			if ( index >= 0 && index < m_UnitRewards.Count )
			{
				return m_UnitRewards[ index ].id;
			}
			return 0;
		}

		public bool IsIconsSetuped()
		{
			// Rows without an icon are ignored; with no unit rows this returns true at once.
			for( int i = 0; i < m_UnitRewards.Count; i++ )
			{
				if( m_UnitRewards[ i ].icon != null )
				{
					if( !m_UnitRewards[ i ].icon.isIconSetuped )
					{
						return false;
					}
				}
			}

			return true;
		}


		/// <summary>
		/// One slot per ability type; the UI references stay null when the prefab lacks that row.
		/// </summary>
		private struct EffectReward
		{
			public GameObject	root;
			public UISprite		crown;
			public UILabel		crownNum;
			public UILabel		name;
			public UILabel		effect;
		}

		/// <summary>
		/// A struct, so changes must be made before it is added to m_UnitRewards; copies read from
		/// the list do not write back.
		/// </summary>
		private struct UnitReward
		{
			public GameObject			root;
			public UISprite				crown;
			public UILabel				crownNum;
			public appUICharaDataIcon	icon;
			public int					id;
			public int					crownValue;
		}
	}
	#endregion
}
