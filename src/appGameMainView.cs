/*
 * Runs the main in-game battle view. Initialize registers the state machine's states and touch
 * handlers, restores an interrupted quest when the "resume" flag is set, and picks the sleep and
 * auto-play mode. Starting a battle takes two requests in order. The prepare request stores the
 * user quest id and moves to START_API. The start request sends the quest id, host flag, weather
 * type and the parties built by GetPartyInfo, saves the reply into player prefs and moves to
 * LOAD_STAGEDATA. Taps choose the nearest enemy or gimmick hit as a SET_TARGET event, and drags
 * pass a world point to the drop item manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon;

public partial class appGameMainView : sysViewBase
{
	private const int TWEEN_MULTI_WAIT_LOOP = 2;
	private const int TWEEN_MULTI_WAIT_OPEN = 3;
	private const int TWEEN_MULTI_WAIT_CLOSE = 4;

	private const int TWEEN_ANGER_MAX = 10;
	private const int TWEEN_DAMAGE_SHAKE = 26;
	private const int TWEEN_LIFE_GAIN = 35;

	private const int TWEEN_OPEN_BUTTONS = 41;
	private const int TWEEN_CLOSE_BUTTONS = 42;
	private const int TWEEN_OPEN_LUCK_BONUS = 50;
	private const int TWEEN_CLOSE_LUCK_BONUS = 51;
	private const int TWEEN_OPEN_NEW_RECORD = 52;
	private const int TWEEN_CLOSE_NEW_RECORD = 53;
	private const int TWEEN_CRYSTAL_GET = 70;
	private const int TWEEN_MATERIAL_GET = 71;
	private const int TWEEN_COIN_GET = 72;

	private const int TWEEN_SWITCH_TIME_SPEED_S_OPEN = 80;
	private const int TWEEN_SWITCH_TIME_SPEED_S_CLOSE = 81;
	private const int TWEEN_SWITCH_TIME_SPEED_A_OPEN = 82;
	private const int TWEEN_SWITCH_TIME_SPEED_A_CLOSE = 83;
	private const int TWEEN_SWITCH_TIME_FASTEST_OPEN = 84;
	private const int TWEEN_SWITCH_TIME_FASTEST_CLOSE = 85;
	private const int TWEEN_TIME_FADE_OUT = 260;

	//! ボス怒り演出
	private const int TWEEN_BOSS_ANGER_FLASH = 300;
	/// <summary>
	/// Seconds copied into m_BossFlashTime by the constructor.
	/// </summary>
	private const float BOSS_FLASH_TIME = 0.5f;

	/// <summary>
	/// Changed through SetPhase, which also resets the shared state timer and step counter.
	/// </summary>
	protected Phase m_Phase;

	/// <summary>
	/// Stays at its default unless Initialize finds a saved quest while the "resume" flag is true.
	/// </summary>
	protected appStageSetting.ResumeInfo m_ResumeInfo;

	appUIButtonContainer m_BtnContainer;

	protected bool m_IsClear;
	protected bool m_IsGameOver;
	protected bool m_IsContinue;
	protected bool m_IsResult;

	bool m_IsDragging;

	GameObject m_CutinObject;
	GameObject m_TutorialObject;

	bool m_IsReceivedMaintenance;

	sysThreadManager.Job m_ThreadJob;

	appCommonWindowView m_TutorialView;

	UITweener m_FadeTween;

	sysEffect m_PaperStorm;
	float m_TimeOffsetInMultiClear;

	appUIPlayLog m_PlayLog;
	appUIPlayablePopup m_PlayablePopup;

	UILabel m_TimeLabel;
	UILabel m_JewelLabel;

	UIRewardSet m_CrystalSet;
	UIRewardSet m_MaterialSet;
	UIRewardSet m_CoinSet;

	int m_CrystalNumOnDisp;
	UISprite m_CrystalGauge;

	appUIIconControl m_LifeIconCtrl;
	appUIDoubleGauge m_PlayerGauge;
	appUIBossGauge m_EnemyGauge;

	List<GameObject> m_MultiGaugeList;
	List<GameObject> m_MultiBalloonList;
	Dictionary<Int32, appUIDoubleGauge> m_MultiPlayerGauge;

	appUIMultiSlider m_ProgressGauge;
	appUIFlickPanelIngame m_ArmyController;

	UIDamageAlert m_Alert;
	UIBossFlash m_BossFlash;
	float m_BossFlashTime;
	bool m_BossFlashSchedule;

	UIShakers m_Shakers;
	UIPowerUp m_PowerUp;
	UIDirectionItemController m_DirectionItemConroller;
	UIFullCrystalController m_CrystalController;

	appUICharaStatus[] m_CharaStatus;

	appUiOpenCloseController m_OpenClose;

	protected UIMultiWait m_MultiWait;

	NGUITweenList m_Tweens;

	bool m_CalledAngerAttack;

	GameObject m_BtnOnAuto;
	GameObject m_BtnOffAuto;

	TimeDispType m_TimeDispType;
	float m_RecordTime;
	float m_SpeedClearTimeS;
	bool m_IsTimeAutoShift;

	/// <summary>
	/// The volume registers start at -1, which ResumeSoundVolume reads as nothing saved.
	/// m_CharaStatus starts as an empty array rather than null.
	/// </summary>
	public appGameMainView( string id )
		: base( id )
	{
		m_CrystalSet = new UIRewardSet();
		m_MaterialSet = new UIRewardSet();
		m_CoinSet = new UIRewardSet();
		m_MultiGaugeList = new List<GameObject>();
		m_MultiBalloonList = new List<GameObject>();
		m_MultiPlayerGauge = new Dictionary<Int32, appUIDoubleGauge>();

		m_Alert = new UIDamageAlert();
		m_BossFlash = new UIBossFlash();
		m_BossFlashTime = BOSS_FLASH_TIME;

		m_Shakers = new UIShakers();
		m_CharaStatus = new appUICharaStatus[0];

		m_OpenClose = new appUiOpenCloseController();

		m_TimeDispType = TimeDispType.SPEED_CLEAR_S;
		m_RecordTime = 999.99f; // 初期値
		m_ResumeInfo = default( appStageSetting.ResumeInfo );

		m_RegisterBgmVolume = -1f;
		m_RegisterProjectileSEVolumeRate = -1f;

		// ランダムシード初期化
		sysRandom.globalSeed = UnityEngine.Random.Range( -0xFFFF, 0xFFFF );
		// Unity's integer Range excludes the upper bound, so the global seed falls in -65535 to
		// 65534. The app's generator is then seeded from sysRandom.newSeed, and the seed is
		// logged.
		appCommon.instance.Random.SetSeed( sysRandom.newSeed );
		UnityEngine.Debug.Log( "Random Seed > " + sysRandom.globalSeed );
	}

	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// Each state is registered under its name with begin, main and end callbacks.
		m_State.AddState( "start", StateStart_Begin, StateStart_Main, StateStart_End );
		m_State.AddState( "continue", StateContinue_Begin, StateContinue_Main, StateContinue_End );
		m_State.AddState( "gameclear", StateGameClear_Begin, StateGameClear_Main, StateGameClear_End );
		m_State.AddState( "gameover", StateGameOver_Begin, StateGameOver_Main, StateGameOver_End );
		m_State.AddState( "backhome", StateBackHome_Begin, StateBackHome_Main, StateBackHome_End );
		m_State.AddState( "dead", StateDead_Begin, StateDead_Main, StateDead_End );

		// The handler table is sized by TouchEvent.MAX. Here only EDIT and SET_TARGET get
		// handlers, and both of those return false.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( (int)TouchEvent.EDIT, (Enum)TouchEvent.EDIT, OnTouchEdit );
		touchEvent.SetProcess( (int)TouchEvent.SET_TARGET, (Enum)TouchEvent.SET_TARGET, OnTouchSetTarget );

		SetupUITouchEvent();

		appCommon.instance.battleInfo.Setup();

		// レジュームデータが設定されているときのみ有効
		if ( appCommon.instance.valueList.GetFieldBool( "resume" ) == true )
		{
			// 中断情報を取得する
			IDictionary quest = appPlayerPrefs.GetQuest();
			// GetQuest can return null. In that case m_ResumeInfo keeps its default, but the saved
			// quest is still cleared below.
			if ( quest != null )
			{
				m_ResumeInfo = appStageSetting.Resume( quest );
			}

			appPlayerPrefs.ClearQuest();
		}

		// In round play the device never sleeps, continues are set to zero and auto mode is turned
		// on whatever the auto-play preference says.
		if( appCommon.instance.roundPlay.IsPlay() )
		{
			// マルチ回周回プレイ中はスリープ禁止
			appGameManager.instance.SetSleep(sysGameManager.Sleep.NEVER_SLEEP);
			// 周回プレイではコンティニュー禁止
			appCommon.instance.roundPlay.SetContinueNum(0);
			// 周回プレイではオートで開始
			appCommon.instance.OnAutoMode();
		}
		else
		{
			// システム設定に従って設定
			appGameManager.instance.SetSleep( sysGameManager.Sleep.SYSTEM_SETTING );

			// 自動走行ONなら自動走行開始
			if ( appPlayerPrefs.isAutoPlay == true )
			{
				// Outside round play, auto mode is turned on only when the saved auto-play
				// preference is on.
				appCommon.instance.OnAutoMode();
			}
		}

		System.GC.Collect();
	}

	public override void Release()
	{
		// With the flag false, the next Initialize skips the resume block unless something sets
		// the flag again.
		appCommon.instance.valueList.SetField( "resume", false );

		ReleaseUI();

		// ロード完了前にメインのビューが切り替わったときに余っているPowerUpフラッシュ管理を消滅
		appUIPowerUpFlashController.Clear();

		base.Release();
	}

	public override void UpdateEvent()
	{
		// While the current layer takes no input, queued touches are cleared instead of updated,
		// so they are not handled later when input returns.
		if ( m_TouchEvent != null )
		{
			if ( viewController.GetCurrentLayer().isInput == false )
			{
				m_TouchEvent.Clear();
			}
			else
			{
				m_TouchEvent.Update();
			}
		}
	}

	public override void Update()
	{
		// m_BtnContainer being non-null is the sign that the UI exists. Before that, only the base
		// update runs.
		if ( m_BtnContainer != null )
		{
			UiUpdate();
		}
		base.Update();
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();

		// While in the main state, input and UI keep updating even when the view is updated as a
		// background view.
		if ( isMainState )
		{
			UiUpdateInput();
			UiUpdate();
		}
	}

	protected void SetPhase( Phase phase )
	{
		// Resetting time and proc starts the new phase at its first step with zero elapsed time.
		m_Phase = phase;
		m_State.time = 0.0f;
		m_State.proc = 0;
	}

	protected Phase GetPhase()
	{
		return m_Phase;
	}

	public void SetActive( bool isActive )
	{
		// Does nothing before the UI is built. The object is touched only when its active flag
		// really changes.
		if ( m_BtnContainer != null )
		{
			if ( m_BtnContainer.RootObject != null )
			{
				if ( m_BtnContainer.RootObject.activeSelf != isActive )
				{
					m_BtnContainer.RootObject.SetActive( isActive );
				}
			}
		}
	}

	// プレイログを登録
	public Guid CreatePlayLogAlly( int playerId, int charaId, float closeTime, string message )
	{
		// Returns Guid.Empty when no play log exists. A real id is the handle DeletePlayLogAlly
		// takes later.
		if ( m_PlayLog != null )
		{
			return m_PlayLog.CreatePlayLogAlly( playerId, charaId, closeTime, message );
		}

		return Guid.Empty;
	}

	// プレイログを削除
	public void DeletePlayLogAlly( Guid guid )
	{
		if ( m_PlayLog != null )
		{
			m_PlayLog.DeletePlayLogAlly( guid );
		}
	}

	// プレイログを登録
	public Guid CreatePlayLogBoss( float closeTime, string message )
	{
		if ( m_PlayLog != null )
		{
			return m_PlayLog.CreatePlayLogBoss( closeTime, message );
		}

		return Guid.Empty;
	}

	// プレイログを削除
	public void DeletePlayLogBoss( Guid guid )
	{
		if ( m_PlayLog != null )
		{
			m_PlayLog.DeletePlayLogBoss( guid );
		}
	}

	//! 画面暗転ポップアップを開く
	public void OpenPlayablePopup( string message )
	{
		// The one-argument overload passes -1 as needTime.
		OpenPlayablePopup( message, -1f );
	}
	public void OpenPlayablePopup( string message, float needTime )
	{
		if ( m_PlayablePopup != null )
		{
			m_PlayablePopup.SetMessage( message );
			m_PlayablePopup.Open( needTime );
		}
	}

	//! 画面暗転ポップアップを閉じる
	public void ClosePlayablePopup()
	{
		if ( m_PlayablePopup != null )
		{
			m_PlayablePopup.Close();
		}
	}

	private void PushSceneHome()
	{
		// The scene push comes first, then any saved volumes are restored.
		sysSceneManager.instance.current.PushScene( "home", true );
		ResumeSoundVolume();
	}

	private void PushSceneTitle()
	{
		sysSceneManager.instance.current.PushScene( "title", true );

		ResumeSoundVolume();
	}

	/// <summary>
	/// -1 in either field means no volume is saved to restore.
	/// </summary>
	float m_RegisterBgmVolume = -1f;
	float m_RegisterProjectileSEVolumeRate = -1f;
	private void ResumeSoundVolume()
	{
		// Only positive saved values are restored, so a saved 0 is left as it is. Each field goes
		// back to -1 afterwards, so a second call does nothing.
		if ( 0 < m_RegisterBgmVolume )
		{
			appSoundManager.instance.SetMasterVolumeBGM( m_RegisterBgmVolume );
			m_RegisterBgmVolume = -1;
		}
		if ( 0 < m_RegisterProjectileSEVolumeRate )
		{
			appProjectileManager.instance.SetVolumeRate( m_RegisterProjectileSEVolumeRate );
			m_RegisterProjectileSEVolumeRate = -1;
		}
	}

	public bool IsGameClear()
	{
		return appCommon.instance.IsBattleClear();
	}

	public static bool IsGameOver()
	{
		// A missing local player counts as not game over. The game is over only when the local
		// player's life is 0 or less.
		appTeamPlayer localPlayer = appTeamManager.localPlayer;
		if ( localPlayer != null )
		{
			if ( localPlayer.GetLife() <= 0 )
			{
				return true;
			}
		}

		return false;
	}

	public bool IsGameContinue()
	{
		return m_IsContinue;
	}

	public bool IsGameResult()
	{
		return m_IsResult;
	}

	public static bool IsGamePlay()
	{
		// True only when the top view layer's id is "gameMain". With no layer it returns false.
		sysViewLayer viewLayer = sysSceneManager.instance.current.viewController.GetCurrentLayer();
		if ( viewLayer != null )
		{
			return viewLayer.GetId() == "gameMain";
		}

		return false;
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();

		// The cheer controller may not exist, so it is checked before its UI is disabled.
		if ( appUICheerController.instance != null )
		{
			appUICheerController.instance.AllDisable();
		}
	}

	void OnCreateCheerProc()
	{
	}

	bool OnTouchEdit( sysEventController.Message msg )
	{
		return false;
	}

	bool OnTouchSetTarget( sysEventController.Message msg )
	{
		return false;
	}

	bool OnTouchSetEncourage( sysEventController.Message msg )
	{
		return false;
	}

	void TapProc( Vector2 touchPos )
	{
		sysHitController hitController = sysHitController.defaultController;
		if ( hitController == null )
		{
			return;
		}

		// Up to four hits are collected from the ray through the touch point, limited to enemy and
		// gimmick damage colliders.
		sysHitController.Result[] colliders = new sysHitController.Result[ 4 ];
		Ray ray = Camera.main.ScreenPointToRay( new Vector3( touchPos.x, touchPos.y, 0 ) );
		if ( hitController.HitChecks( new sysHitObject.Category[] { sysHitObject.Category.ENEMY_DAMAGE, sysHitObject.Category.GIMMICK_DAMAGE }, ray, ref colliders ) > 0 )
		{
			// The first loop finds the owner of the hit with the smallest z; the first non-null
			// hit always seeds it. For example, hits at z 5 and z 2 select the owner of the z 2
			// hit.
			appObject maxObject = null;//最も手前にいるOwner
			float minZ = Single.MaxValue;
			for ( int i = 0; i < colliders.Length; ++i )
			{
				if ( colliders[ i ] == null )
				{
					continue;
				}

				float z = colliders[ i ].obj.GetPos().z;
				if ( maxObject == null || z < minZ )
				{
					minZ = z;
					maxObject = appObjectUtil.GetOwner( colliders[ i ].obj );
				}
			}

			// minZ is reused here as a squared distance. Among hits whose object matches that
			// owner, the one whose intersection lies nearest its hit object's position wins.
			int index = 0;
			minZ = Single.MaxValue;
			for ( int i = 0; i < colliders.Length; ++i )
			{
				if ( colliders[ i ] == null || appObjectUtil.GetObject( colliders[ i ] ) != maxObject )
				{
					continue;
				}

				Vector3 v = colliders[ i ].result.intersection - colliders[ i ].obj.GetPos();
				if ( v.sqrMagnitude < minZ )
				{
					minZ = v.sqrMagnitude;
					index = i;
				}
			}

			// If no hit matched in the second loop, index stays 0 and slot 0 is the one sent.
			if ( colliders[ index ] != null )
			{
				// 近い物を返す
				sysHitObject obj = colliders[ index ].obj;
				if ( obj != null )
				{
					touchEvent.Send( TouchEvent.SET_TARGET, obj );
					return;
				}
			}
		}
	}

	void DragProc( Vector2 touchPos )
	{
		if ( Camera.main != null )
		{
			// The z passed to ScreenToWorldPoint is a distance from the camera. For example, a
			// camera at z -10 gives depth 10, which lands on the world plane z 0.
			Vector3 touchWorldPos = Camera.main.ScreenToWorldPoint( new Vector3( touchPos.x, touchPos.y, -Camera.main.transform.position.z ) );
			appDropItemManager.instance.CheckTouch( touchWorldPos );
		}
	}

	// Api to gather information of battle
	protected void RequestApiQuestPrepare()
	{
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;

		appNetElm_QuestPrepare.Request req = new appNetElm_QuestPrepare.Request();
		// uint.Parse throws if the quest id string isn't a non-negative number that fits in a
		// uint.
		req.quest_id = uint.Parse( battleInfo.questData.GetId() );

		appNetElm_QuestPrepare api = new appNetElm_QuestPrepare( req );
		// The error handler does nothing, so the phase stays where it was.
		api.OnError = ( appNetworkElement elm ) =>
		{
		};
		api.OnSuccess = ( appNetworkElement elm ) =>
		{
			appNetElm_QuestPrepare.Response res = api.GetResponse<appNetElm_QuestPrepare.Response>();
			if ( res != null )
			{
				battleInfo.SetUserQuestId( res.user_quest_id );
				// The host quest id is set to the same user_quest_id value.
				battleInfo.SetHostQuestId( res.user_quest_id );
				SetPhase( Phase.START_API );
			}

			// The local player's state is set even when the response is null, but the phase then
			// doesn't advance.
			appTeamManager.localPlayer.SetState( appTeamPlayer.State.CALL_PREPARE_API );
		};
		appNetwork.instance.RequestAdd( api );
	}

	// Api to Start battle
	protected void RequestApiQuestStart()
	{
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;

		appNetElm_QuestStart.Request req = new appNetElm_QuestStart.Request();
		req.user_quest_id = battleInfo.userQuestId;
		req.host_user_quest_id = battleInfo.hostQuestId;
		req.quest_id = (UInt32)battleInfo.questData.GetIdToLong();
		// In multiplayer the host flag comes from battleInfo. A solo battle always reports itself
		// as host.
		if ( appCommon.instance.valueList.GetFieldBool( "multi" ) == true )
		{
			req.is_host = appCommon.instance.battleInfo.isHostPlayer;
		}
		else{
			req.is_host = true;
		}

		// 経緯^゛-タ取っていない?場合、先に取っておく
		SetCurrentWeather();
		appCommonParam.WeatherPatternId weatherPatternId = battleInfo.GetWeatherPatternId();
		// If there is no weather pattern, the invalid weather id is sent. Otherwise the pattern's
		// type id is looked up through the stage data, and any missing step leaves the invalid id.
		if ( weatherPatternId == appCommonParam.WeatherPatternId.NONE )
		{
			// 経緯^は発生しないか?取得できない場合、IDは存在しない
			req.weather_type = appCommonParam.INVALID_WEATHER_ID;
		}
		else
		{
			// 存在する場合、タイプIDを送信対象とする
			int weatherTypeId = appCommonParam.INVALID_WEATHER_ID;
			if ( battleInfo.questData != null )
			{
				appStageParam.Data data = appStageParam.GetDataFromQuestId( battleInfo.questData.GetId() );
				if ( data != null )
				{
					appStageParam.Weather info = data.GetWeather( weatherPatternId );
					if ( info != null )
					{
						weatherTypeId = info.typeId;
					}
				}
			}

			appDebugMenu.LogWarning( "天候パターン:" + weatherPatternId + " タイプ:" + weatherTypeId );

			req.weather_type = weatherTypeId;
		}

		List<appNetworkElement.DataSendParty> parties = GetPartyInfo();
		req.parties = parties.ToArray();

		// auto_play reports round play, not the auto-play preference.
		req.auto_play = appCommon.instance.roundPlay.IsPlay();

		appNetElm_QuestStart api = new appNetElm_QuestStart( req );
		api.onCreateErrorWindowFunc = this.OpenSystemWindowOnChangedWeather;
		api.OnError = ( appNetworkElement elm ) =>
		{
		};
		api.OnSuccess = ( appNetworkElement elm ) =>
		{
			appNetElm_QuestStart.Response res = api.GetResponse<appNetElm_QuestStart.Response>();
			if ( res != null )
			{
				// The returned user data replaces the stored player data before the rank and
				// experience below are copied from it.
				appPlayerPrefs.playerData = res.user;

				// バトル継続情報を更新
				battleInfo.SetQuestStartResponse( res );

				// 使用バディ登録
				int teamCount = appTeamManager.localPlayer.desc.count;
				// Every friend unit in the local team is recorded as a used buddy.
				for ( int i = 0; i < teamCount; i++ )
				{
					appTeamPlayer.Desc.Param param = appTeamManager.localPlayer.desc.GetParam( i );
					if ( param != null && param.isFriend )
					{
						appPlayerPrefs.SetUsedBuddy( param.friend );
					}
				}

				// リザルト用情報を保存
				appPlayerPrefs.prePlayerRank = appPlayerPrefs.playerData.rank;
				appPlayerPrefs.prePlayerExp = appPlayerPrefs.playerData.experience;
				// The old entries are cleared first, so only buddy points of non-local players
				// found in the friend data for this battle remain.
				appPlayerPrefs.preBuddyPoint.Clear();

				List<appTeamPlayer> others = appTeamManager.instance.GetPlayerList();
				foreach ( appTeamPlayer other in others )
				{
					if ( !other.isLocal )
					{
						long id = other.GetUserId();
						appNetworkElement.DataFriend friend;
						if ( appPlayerPrefs.TryGetFriendData( id, out friend ) == true )
						{
							appPlayerPrefs.preBuddyPoint.Add( id, friend.buddy_point );
						}
					}
				}

				// 出撃経験ON
				appPlayerPrefs.AddGoneQuest( req.quest_id );

				// Saving runs after every prefs change above and before the phase moves to stage
				// loading.
				appPlayerPrefs.SavePlayer();

				SetPhase( Phase.LOAD_STAGEDATA );
			}

			// This runs even when the response is null, as in the prepare request.
			appTeamManager.localPlayer.SetState( appTeamPlayer.State.CALL_START_API );
		};
		appNetwork.instance.RequestAdd( api );
	}

	List<appNetworkElement.DataSendParty> GetPartyInfo()
	{
		// Builds one party per non-null player with at least one unit. The master client's party
		// is put first, and the others follow in player order.
		List<appNetworkElement.DataSendParty> parties = new List<appNetworkElement.DataSendParty>();

		appTeamPlayer[] players = appTeamManager.instance.GetPlayers();
		if ( players != null && players.Length > 0 )
		{
			// 特殊な条件があれば取得する
			bool isBeginnerEventQuest = false;
			{
				appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
				if ( battleInfo != null )
				{
					if ( battleInfo.questData != null )
					{
						appStageParam.Data questData = battleInfo.questData.GetData();
						if ( questData != null )
						{
							// In a beginner multi quest every unit is sent with user id 0, and own
							// non-friend units send their full param instead of only the data id.
							isBeginnerEventQuest = questData.GetType() == appCommonParam.StageType.BEGINNER_MULTI;
						}
					}
				}
			}

			int len = players.Length;
			for ( int i = 0; i < len; i++ )
			{
				appTeamPlayer player = players[ i ];
				if ( player == null )
				{
					continue;
				}

				int count = player.desc.count;
				if ( count <= 0 )
				{
					continue;
				}

				// UserからUserIDを取ると一緒に対象キャラも作られてしまうので内部でFriendかどうかを判定する処理を直前に入れる
				long userid = player.GetUserId();

				// ネットワークが存在する場合はマルチ参加なのでユーザーIDは実際の値になっているか?の確認を行うためにユーザーIDを取得し直す
				Player netPlayer = player.GetNetworkPlayer();
				if ( netPlayer != null )
				{
					// For networked players the id read from the network player replaces the one
					// from the team player.
					userid = appPhotonUtil.GetUserId( netPlayer );
				}

				appNetworkElement.DataSendParty party = new appNetworkElement.DataSendParty( userid );

				appNetworkElement.DataSendUserChara[] send_col = new appNetworkElement.DataSendUserChara[ count ];

				// isSelf compares against the local user id, which picks between the self and
				// other unit setters.
				bool isSelf = userid == appPlayerPrefs.GetUserId();
				int leader_index = 0;

				for ( int j = 0; j < player.desc.count; j++ )
				{
					appTeamPlayer.Desc.Param param = player.desc.GetParam( j );
					// A null param leaves its slot in send_col null.
					if ( param != null )
					{
						appNetworkElement.DataSendUserChara unit = new appNetworkElement.DataSendUserChara( isBeginnerEventQuest ? 0 : userid );
						if ( isSelf )
						{
							// 自身のユニット
							if ( param.isFriend )
							{
								int index = 0;
								// If param.id isn't numeric, TryParse leaves the index at 0.
								int.TryParse( param.id, out index );


								unit.SetSelfFriend( param.friend, index );
							}
							else if ( isBeginnerEventQuest )
							{
								unit.SetSelfUnit( param );
							}
							else
							{
								unit.SetSelfUnit( param.dataId );
							}
						}
						else
						{
							// 他人のユニット
							if ( param.isFriend )
							{
								int index = 0;
								int.TryParse( param.id, out index );

								unit.SetOtherFriend( param.friend, param.dataId, index );
							}
							else
							{
								int index = 0;
								int.TryParse( param.id, out index );
								unit.SetOtherUnit( param.dataId, index );
							}
						}

						if ( param.leader )
						{
							// If more than one unit is marked leader, the last one wins. With no
							// leader the index stays 0 and nothing moves.
							leader_index = j;
						}

						send_col[ j ] = unit;
					}
				}

				// リーダーが編成の先頭でなければ交換する
				if ( leader_index > 0 )
				{
					appNetworkElement.DataSendUserChara tmp = send_col[ 0 ];
					send_col[ 0 ] = send_col[ leader_index ];
					send_col[ leader_index ] = tmp;
				}

				party.user_chars = send_col;

				if ( player.isMasterClient )
				{
					// If more than one player reports being master client, the one inserted last
					// ends up first.
					parties.Insert( 0, party );	// マルチの時は先頭に追加
				}
				else
				{
					parties.Add( party );
				}
			}
		}

		return parties;
	}
}
