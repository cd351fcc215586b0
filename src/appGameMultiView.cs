/*
 * Runs a multiplayer battle view on top of appGameMainView, steering its state machine from Photon
 * room state. The constructor seeds the game's random source from the room, and Initialize records
 * in battleInfo whether this client is the host. Update and UpdateBackground watch for a lost
 * connection or a room that has left play, and push one "disconnect" error view. m_Connected is
 * cleared before each push, so the view appears only once. The load, main, start, clear, continue
 * and dead state handlers ask the room's master state where to go next, and guests usually wait on
 * the host's progress.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;

public class appGameMultiView : appGameMainView
{
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appGameMultiView( string id ) : base( id )
	{
		// Every client in a room reads the same seed from the room. Without a Photon manager or a
		// room, a local int is drawn from Random.Range, whose upper bound is exclusive, so the
		// value is between -65535 and 65534.
		if ( appPhotonManager.HasInstance() ) {
			/* ルームからシードを取得する */
			Room room = appPhotonManager.instance.GetRoom();
			if ( room != null ) {
				sysRandom.globalSeed = appPhotonUtil.GetSeed( room );
			} else {
				sysRandom.globalSeed = UnityEngine.Random.Range( -65535, 65535 );
			}
		} else {
			sysRandom.globalSeed = UnityEngine.Random.Range( -65535, 65535 );
		}
		/* グローバルシードからゲーム内ランダムのシードを作成する */
		appCommon.instance.Random.SetSeed( sysRandom.newSeed );
		Debug.Log( "Random Seed > " + sysRandom.globalSeed );
	}

	/// <summary>
	/// ステートの初期化
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		// The base initialization runs first, so the multiplayer flags below overwrite whatever it
		// set.
		base.Initialize( controller );
		/* マルチプレイ状態にする */
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
		if (battleInfo != null) {
			battleInfo.isMultiPlay = true;
			if (appPhotonManager.HasInstance()) {
				// Only when IsRoomHost is true do the flag and hostPlayer come from the
				// master-client status and the team manager. Otherwise they are false and null.
				// With no Photon manager, both keep their previous values.
				if (appPhotonManager.IsRoomHost()) {
					battleInfo.isHostPlayer = appPhotonManager.instance.IsMasterClient();
					battleInfo.hostPlayer = appTeamManager.instance.GetRoomHostPlayer();
				} else {
					battleInfo.isHostPlayer	= false;
					battleInfo.hostPlayer	= null;
				}
			}
			/* プレイモードを更新する */
			battleInfo.SetupCrystalShardParam( appScoreParam.PlayType.MULTI, 1 );
		}
	}

	/// <summary>
	/// ステートの開放
	/// </summary>
	public override void Release()
	{
		/* フォトンマネージャの解放 */
		appPhotonManager.DestroyInstance();
		// The Photon manager is destroyed before the base view is released.
		base.Release();
	}

	/// <summary>
	/// Seconds between SendLife calls in StateMain_Monitor's MAIN_SELECT phase.
	/// </summary>
	static float LIFE_UPDATE_INTERVAL = 1f;

	/// <summary>
	/// ステートの更新
	/// </summary>
	public override void Update()
	{
		base.Update();
		// The m_Connected gate stops this check once a disconnect view has been pushed, or after
		// Disconnect or game over has cleared the flag.
		if ( m_Connected && appPhotonManager.HasInstance() && isActive ) {
			// A lost connection shows a FAILED error. Its callback destroys Photon only if a local
			// player exists, and only non-host players are sent home.
			if ( appPhotonManager.IsDisconnected() ) {
				/* 切断された */
				m_Connected = false;
				viewController.Push( "disconnect", new appPhotonErrorView(
					"disconnect",
					appPhotonErrorView.ErrorCode.FAILED,
					( view ) =>
					{
						if ( appTeamManager.localPlayer != null ) {
							/* フォトン切断 */
							appPhotonManager.DestroyInstance();
							if (!appCommon.instance.battleInfo.isHostPlayer) {
								/* ホーム画面に戻す */
								sysSceneManager.instance.current.PushScene("home");
							}
						}
					}
				));
			} else {
				/* ルーム情報がなくなっているかチェックする */
				Room room = appPhotonManager.instance.GetRoom();
				// A null room skips the check. For a non-host client, any master state other than
				// GAME_CLEAR pushes a DISCONNECT_HOST error that always leads home.
				if ( room != null ) {
					appTeamManager.MasterState state = appPhotonUtil.GetState( room );
					if ( state != appTeamManager.MasterState.GAME_CLEAR && !appPhotonManager.IsRoomHost() ) {
						m_Connected = false;
						viewController.Push( "disconnect", new appPhotonErrorView(
							"disconnect",
							appPhotonErrorView.ErrorCode.DISCONNECT_HOST,
							( view ) =>
							{
								/* フォトン切断 */
								appPhotonManager.DestroyInstance();
								/* ホーム画面に戻す */
								sysSceneManager.instance.current.PushScene("home");
							}
						));
					}
				}
			}
		}
	}

	/// <summary>
	/// 最前面状態でのみ動く更新
	/// </summary>
	public override void UpdateBackground()
	{
		// enabled is always true, so each "== enabled" below equals the tested boolean itself.
		const bool enabled = true;
		base.UpdateBackground();
		// While the pause window is on top in the main state, the clear target and the battle
		// timer still advance.
		if ( isMainState ) {
			/* メインステート中なら経過時間を更新しておく */
			appGameWindowView window = viewController.GetCurrentView<appGameWindowView>();
			if ( window != null && window.GetId() == "pause" ) {
				/* ポーズ中だけ進行 */
				appCommon.instance.battleInfo.UpdateClearTarget();
				appCommon.instance.battleInfo.Update( true );
			}
		}
		UiUpdate();
		// This repeats the connection check from Update. The return at the end means the pause
		// safety code below runs only when m_Connected is false, Photon is absent or the view is
		// inactive.
		if ( m_Connected && appPhotonManager.HasInstance() && isActive ) {
			if ( appPhotonManager.IsDisconnected() ) {
				/* 切断された */
				m_Connected = false;
				viewController.Push( "disconnect", new appPhotonErrorView(
					"disconnect",
					appPhotonErrorView.ErrorCode.FAILED,
					( view ) =>
					{
						if ( appTeamManager.localPlayer != null ) {
							/* フォトン切断 */
							appPhotonManager.DestroyInstance();
							if (!appCommon.instance.battleInfo.isHostPlayer) {
								/* ホーム画面に戻す */
								sysSceneManager.instance.current.PushScene("home");
							}
						}
					}
				));
			} else {
				/* ルーム情報がなくなっているかチェックする */
				Room room = appPhotonManager.instance.GetRoom();
				if ( room != null ) {
					appTeamManager.MasterState state = appPhotonUtil.GetState( room );
					if ( state != appTeamManager.MasterState.GAME_CLEAR && !appPhotonManager.IsRoomHost() ) {
						m_Connected = false;
						viewController.Push( "disconnect", new appPhotonErrorView(
							"disconnect",
							appPhotonErrorView.ErrorCode.DISCONNECT_HOST,
							( view ) =>
							{
								/* フォトン切断 */
								appPhotonManager.DestroyInstance();
								/* ホーム画面に戻す */
								sysSceneManager.instance.current.PushScene("home");
							}
						));
					}
				}
			}
			return;
		}
		/**
		 * ポーズ画面の安全対策
		 */
		sysViewLayer layer = viewController.GetLayer( "pause" );
		// Pause safety: the flag collects every end condition (clear, no revives left, back home,
		// game over or retire, and a room no longer GAMING). If any holds, the pause view is
		// closed.
		if ( layer != null ) {
			bool flag = false;
			flag |= ( IsGameClear() == enabled );
			flag |= ( appTeamManager.instance.GetReviveNum() <= 0 );
			flag |= appTeamManager.localPlayer.IsState( appTeamPlayer.State.BACKHOME );
			flag |= ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.GAMEOVER ) || appTeamManager.localPlayer.IsState( appTeamPlayer.State.RETIRE ) );
			flag |= ( appGameMainView.IsGameOver() == enabled );
			if ( appPhotonManager.HasInstance() ) {
				Room room = appPhotonManager.instance.GetRoom();
				if ( room != null ) {
					flag |= ( appPhotonUtil.GetState( room ) != appTeamManager.MasterState.GAMING );
				}
			}
			if ( flag ) {
				sysViewBase view = layer.GetView( "pause" );
				// The pause view is popped only when it is the current top window, checked by
				// reference. Otherwise the view stack is left alone.
				if ( view != null && (object)viewController.GetCurrentView<appGameWindowView>() == (object)view ) {
					viewController.Pop();
				}
			}
		}
	}


	/* ここからは内部処理 */

	/// <summary>
	/// 接続しているか
	/// </summary>
	private bool	m_Connected		= true;

	/// <summary>
	/// ライフを更新する間隔
	/// </summary>
	private float	m_LifeUpdateTime;

	/// <summary>
	/// 切断接続
	/// </summary>
	public void Disconnect()
	{
		// Only clears the flag, which stops further disconnect views. The Photon connection itself
		// is left untouched.
		m_Connected = false;
	}

	/// <summary>
	/// ロード終了時の処理
	/// </summary>
	protected override void StateLoad_End( sysStateMachine state )
	{
		// Once the base load has finished, this sends the local player's maximum life to the other
		// clients.
		base.StateLoad_End( state );
		/* 自分のライフを送る */
		appTeamManager.localPlayer.SendLifeMax();
	}

	/// <summary>
	/// ロード中のクエストセットアップリクエスト
	/// </summary>
	protected override void StateLoad_RequestApiQuestPrepare( sysStateMachine state )
	{
		// A guest returns without preparing until the host player has reached CALL_PREPARE_API, so
		// the request waits for a later call. A null hostPlayer also waits.
		if (!appCommon.instance.battleInfo.isHostPlayer) {
			appTeamPlayer hostPlayer = appCommon.instance.battleInfo.hostPlayer;
			if (hostPlayer == null ||
				hostPlayer.GetState() < appTeamPlayer.State.CALL_PREPARE_API) {
				return;
			}
		}
		base.StateLoad_RequestApiQuestPrepare( state );
	}

	/// <summary>
	/// ロード中のクエストスタートリクエスト
	/// </summary>
	protected override void StateLoad_RequestApiQuestStart( sysStateMachine state )
	{
		/**
		 * クエストIDはホストプレーヤーのを使用
		 */
		if (!appCommon.instance.battleInfo.isHostPlayer) {
			// A guest waits the same way until the host has reached CALL_START_API.
			appTeamPlayer hostPlayer = appCommon.instance.battleInfo.hostPlayer;
			if (hostPlayer == null ||
				hostPlayer.GetState() < appTeamPlayer.State.CALL_START_API) {
				return;
			}
			/* ホストプレーヤー情報がくるまで、リクエストしない */
			if ( appPhotonManager.HasInstance() ) {
				Room room = appPhotonManager.instance.GetRoom();
				if ( room != null ) {
					// The guest needs the host's quest id from the room. While the id is invalid
					// it keeps returning. After 30 seconds in this state it disconnects Photon and
					// moves to START_API_WAIT without sending a request.
					long questId = appPhotonUtil.GetQuestId( room );
					if ( !appNetworkUtil.IsValidServerId( questId ) ) {
						if ( state.time > 30f ) {
							appPhotonManager.instance.Disconnect();
							SetPhase( Phase.START_API_WAIT );
						}
						return;
					}
					// A valid host quest id is stored before the start request below.
					appCommon.instance.battleInfo.SetHostQuestId( questId );
				}
			}
		} else if ( appPhotonManager.HasInstance() ) {
			Room room = appPhotonManager.instance.GetRoom();
			if ( room != null ) {
				// The host writes its own userQuestId into the room for guests to read.
				appPhotonUtil.SetQuestId( room, appCommon.instance.battleInfo.userQuestId );
			}
		}
		// Reached by the host, by a guest with a valid quest id, or by a guest with no Photon
		// manager or no room.
		RequestApiQuestStart();
		SetPhase( Phase.START_API_WAIT );
	}

	/// <summary>
	/// バトル中の処理
	/// </summary>
	protected override bool StateMain_Monitor()
	{
		// The three early returns keep the monitor idle outside the main state, while a task is
		// busy, or before the local team has loaded.
		if ( !isMainState ) {
			/* すでにメインステート外 */
			return false;
		}
		if ( appCommon.instance.task.isBusy ) {
			/* タスク処理中なら何もしない */
			return false;
		}
		if ( appTeamManager.localTeam != null && !appTeamManager.localTeam.IsLoaded() ) {
			/* ロードできていないなら何もしない */
			return false;
		}
		if ( appPhotonManager.IsConnected() ) {
			/* フォトン接続済 */
			switch ( m_Phase ) {
				// In MAIN_SELECT the life is sent about once per second as deltaTime adds up.
				// Going to game over sets the timer to the interval, so the add below pushes it
				// past 1 and sends the life in the same frame. Example: 1 + 0.016 = 1.016 ≥ 1,
				// send, reset to 0.
				case Phase.MAIN_SELECT:
					if ( IsGameOver() ) {
						/* ゲームオーバーへ */
						SetPhase( Phase.MAIN_GAMEOVER );
						m_LifeUpdateTime = LIFE_UPDATE_INTERVAL;
					}
					m_LifeUpdateTime += UnityEngine.Time.deltaTime;
					if ( m_LifeUpdateTime >= LIFE_UPDATE_INTERVAL ) {
						m_LifeUpdateTime = 0f;
						/* 自分のライフを送る */
						appTeamManager.localPlayer.SendLife();
					}
					break;
				// MAIN_GAMEOVER is handled on the following call and requests the "dead" state.
				case Phase.MAIN_GAMEOVER:
					state.RequestState( "dead" );
					return true;
			}
			/* バックホーム中 */
			if ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.BACKHOME ) ) {
				state.RequestState( "backhome" );
				return true;
			}
			if ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.GAMEOVER ) ||
				 appTeamManager.localPlayer.IsState( appTeamPlayer.State.RETIRE ) ) {
				/* 戦線離脱 */
				state.RequestState( "gameover" );
				return true;
			}
			// The room's master state is checked in a fixed order: CONTINUE, RETIRE, GAME_OVER,
			// then GAME_CLEAR. RETIRE shows a DISCONNECT_HOST error instead of changing state.
			Room room = appPhotonManager.instance.GetRoom();
			if ( room != null ) {
				appTeamManager.MasterState masterState = appPhotonUtil.GetState( room );
				/* コンティニュー */
				if ( masterState == appTeamManager.MasterState.CONTINUE ) {
					state.RequestState( "continue" );
					return true;
				}
				/* リタイア処理 */
				if ( masterState == appTeamManager.MasterState.RETIRE ) {
					m_Connected = false;
					viewController.Push( "disconnect", new appPhotonErrorView(
						"disconnect",
						appPhotonErrorView.ErrorCode.DISCONNECT_HOST,
						( view ) =>
						{
							if ( appTeamManager.localPlayer != null ) {
								/* フォトン切断 */
								appPhotonManager.DestroyInstance();
								if (!appCommon.instance.battleInfo.isHostPlayer) {
									/* ホーム画面に戻す */
									sysSceneManager.instance.current.PushScene("home");
								}
							}
						}
					));
					return true;
				}
				/* GAME OVER */
				if ( masterState == appTeamManager.MasterState.GAME_OVER ) {
					state.RequestState( "gameover" );
					return true;
				}
				/* GAME CLEAR */
				if ( masterState == appTeamManager.MasterState.GAME_CLEAR ) {
					state.RequestState( "gameclear" );
					return true;
				}
				/* ホストプレーヤー以外は勝敗判定に入らない */
				if ( appPhotonManager.instance.IsMasterClient() ) {
					if ( base.StateMain_Monitor() ) {
						return true;
					}
				}
			} else {
				/* 親クラスの勝敗判定へ */
				if ( base.StateMain_Monitor() ) {
					return true;
				}
			}
		} else {
			/* 親クラスの勝敗判定へ */
			if ( base.StateMain_Monitor() ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// バトル開始前演出開始時の処理
	/// </summary>
	protected override void StateStart_Begin( sysStateMachine state )
	{
		base.StateStart_Begin( state );
		// The multiplayer waiting overlay is shown as the start sequence begins.
		if ( m_MultiWait != null ) {
			m_MultiWait.SetActive( true );
			m_MultiWait.Open();
		}
	}

	/// <summary>
	/// バトル開始前演出中の処理
	/// </summary>
	protected override void StateStart_Main( sysStateMachine state )
	{
		if ( m_MultiWait != null ) {
			m_MultiWait.Update( sysTimerManager.DeltaTime );
			// The multi-wait overlay closes once the start sequence has reached START_WAIT or
			// later.
			if ( m_MultiWait.isOpened && m_Phase >= Phase.START_WAIT ) {
				m_MultiWait.Close();
			}
		}
		base.StateStart_Main( state );
	}

	/// <summary>
	/// バトル開始前演出終了時の処理
	/// </summary>
	protected override void StateStart_End( sysStateMachine state )
	{
		base.StateStart_End( state );
		// If the overlay is still open when the start sequence ends, it is closed here.
		if ( m_MultiWait != null && !m_MultiWait.isClose ) {
			m_MultiWait.Close();
		}
	}

	/// <summary>
	/// ゲームクリア中の処理
	/// </summary>
	protected override void StateGameClear_Main( sysStateMachine state )
	{
		// In END_ANIM, after 30 seconds a DISCONNECT_HOST error is pushed and the base clear
		// handling is skipped for this call.
		if ( m_Phase == Phase.END_ANIM ) {
			/* アニメーション中 */
			if ( state.GetTime() > 30f ) {
				/* 30秒経っても終わらなければホームへ戻す */
				m_Connected = false;
				viewController.Push( "disconnect", new appPhotonErrorView(
					"disconnect",
					appPhotonErrorView.ErrorCode.DISCONNECT_HOST,
					( view ) =>
					{
						/* フォトン切断 */
						appPhotonManager.DestroyInstance();
						/* ホーム画面に戻す */
						sysSceneManager.instance.current.PushScene("home");
					}
				));
				return;
			}
		} else if ( m_Phase == Phase.END_ANIM_WAIT ) {
			/* 切断フラグ */
			m_Connected = false;
		} else if ( m_Phase == Phase.END_API ) {
			/**
			 * クエスト終了APIはホストプレーヤーの通信状態で判断する
			 */
			if (appPhotonManager.IsRoomHost() && !appCommon.instance.battleInfo.isHostPlayer) {
				appTeamPlayer hostPlayer = appCommon.instance.battleInfo.hostPlayer;
				if (hostPlayer != null &&
					hostPlayer.GetState() < appTeamPlayer.State.CALL_FINISH_API) {
					if ( m_MultiWait != null && !m_MultiWait.isOpen ) {
						m_MultiWait.SetActive( true );
						m_MultiWait.Open();
					}
					if ( state.GetTime() > 30f ) {
						m_Connected = true;
					}
					return;
				}
			}
			// Once the host has reached the finish API, or no wait applies, the overlay is closed
			// and base clear handling continues.
			if ( m_MultiWait != null && !m_MultiWait.isClose ) {
				m_MultiWait.Close();
			}
		}
		base.StateGameClear_Main( state );
	}

	/// <summary>
	/// ゲームオーバー開始時の処理
	/// </summary>
	protected override void StateGameOver_Begin( sysStateMachine state )
	{
		// Going offline stops Update and UpdateBackground from pushing disconnect views during
		// game over.
		base.StateGameOver_Begin( state );
		/* オフラインにしておく */
		m_Connected			= false;
	}

	/// <summary>
	/// コンティニュー開始時の処理
	/// </summary>
	protected override void StateContinue_Begin( sysStateMachine state )
	{
		base.StateContinue_Begin( state );
		// Connected non-master clients get a guest waiting window while the master decides whether
		// to continue.
		if ( appPhotonManager.IsConnected() && !appPhotonManager.instance.IsMasterClient() ) {
			viewController.Push( "guestWait", new appGameWindowView( "guestWait", appGameWindowView.WINDOW_TYPE.CONTINUE_GUEST ) );
		}
	}
	/// <summary>
	/// コンティニュー中の処理
	/// </summary>
	protected override void StateContinue_Main( sysStateMachine state )
	{
		// Only the master runs the base continue logic. Guests follow the room state: GAMING goes
		// back to main, GAME_OVER or RETIRE goes to gameover, and GAME_CLEAR goes to gameclear.
		if ( appPhotonManager.IsConnected() ) {
			if ( appPhotonManager.instance.IsMasterClient() ) {
				/* マスターの場合だけ動かす */
				base.StateContinue_Main( state );
			} else {
				/* ゲスト状態確認 */
				Room room = appPhotonManager.instance.GetRoom();
				if ( room != null ) {
					appTeamManager.MasterState masterState = appPhotonUtil.GetState( room );
					if ( masterState == appTeamManager.MasterState.GAMING ) {
						state.RequestState( "main" );
						return;
					}
					if ( 	masterState == appTeamManager.MasterState.GAME_OVER ||
							masterState == appTeamManager.MasterState.RETIRE
						) {
						state.RequestState( "gameover" );
						return;
					}
					if ( masterState == appTeamManager.MasterState.GAME_CLEAR ) {
						state.RequestState( "gameclear" );
						return;
					}
				}
			}
		} else {
			// With no Photon connection, only the host player runs the base continue logic.
			if ( appCommon.instance.battleInfo.isHostPlayer ) {
				/* フォトンがないならホストのみ動かす(本来このケースは無いが一応) */
				base.StateContinue_Main( state );
			}
		}
	}

	/// <summary>
	/// コンティニュー終了時の処理
	/// </summary>
	protected override void StateContinue_End( sysStateMachine state )
	{
		base.StateContinue_End( state );
	}

	/// <summary>
	/// ゲーム中の最終的なゲームオーバー開始処理
	/// </summary>
	protected override void StateDead_Begin( sysStateMachine state )
	{
		base.StateDead_Begin( state );
	}

	/// <summary>
	/// ゲーム中の最終的なゲームオーバー中の処理
	/// </summary>
	protected override void StateDead_Main( sysStateMachine state )
	{
		// The battle timer advances on every frame of this state.
		appCommon.instance.battleInfo.Update( true );
		// A disconnected client or the master uses the base dead handling. Other guests run the
		// phase logic below.
		if ( appPhotonManager.IsDisconnected() || appPhotonManager.instance.IsMasterClient() ) {
			base.StateDead_Main( state );
		} else {
			UiUpdateInput();
			switch ( m_Phase ) {
				case Phase.DEAD_WAIT:	/* クエスト失敗演出待ち */
					// In DEAD_WAIT, once the local player is DEAD, a cleared battle puts them back
					// to GAMING. Otherwise their death is sent to the master. Either way the phase
					// moves to DEAD_END.
					if ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.DEAD ) ) {
						if ( appCommon.instance.IsBattleClear() ) {
							/* オブジェクトクリア */
							appTeamManager.localPlayer.SetState( appTeamPlayer.State.GAMING );
						} else {
							/* プレーヤーの死亡通知 */
							appBattleEvent.instance.PlayerDead( appBattleEvent.ReceiverGroup.MASTER, appTeamManager.localPlayer.GetId() );
						}
						SetPhase( Phase.DEAD_END );
					}
					break;
				case Phase.DEAD_END:	/* クエスト失敗演出終了 */
					// The local player's state chooses the next state: continue, backhome,
					// gameover, or recovery when the battle is cleared or the player is GAMING.
					if ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.CONTINUE ) ) {
						state.RequestState( "continue" );
					} else if ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.BACKHOME ) ) {
						state.RequestState( "backhome" );
					} else if ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.GAMEOVER ) ||
								appTeamManager.localPlayer.IsState( appTeamPlayer.State.RETIRE )
							) {
						state.RequestState( "gameover" );
					} else if ( appCommon.instance.IsBattleClear() || appTeamManager.localPlayer.IsState( appTeamPlayer.State.GAMING ) ) {
						/* オブジェクトクリア */
						appTeamManager.localPlayer.SetState( appTeamPlayer.State.GAMING );
						// Recovery waits until more than 2 seconds in this state. It then restores
						// full life, sends ObjectRevive for each object to the other clients,
						// revives it locally and returns to main.
						if ( state.time > 2f ) {
							/* 自身を復活させて残りのオブジェクトも復活させる */
							appTeamManager.localPlayer.SendLifeMax();
							appTeamManager.localPlayer.CallObject( ( obj ) =>
							{
								appBattleEvent.instance.ObjectRevive( appBattleEvent.ReceiverGroup.OTHERS, obj.elementBase );
								obj.OnRevive();
							} );
							state.RequestState( "main" );
						}
					}
					// The room check runs even when a branch above has already requested a state
					// in this call.
					Room room = appPhotonManager.instance.GetRoom();
					if ( room != null ) {
						appTeamManager.MasterState masterState = appPhotonUtil.GetState( room );
						/* コンティニュー */
						if ( masterState == appTeamManager.MasterState.CONTINUE ) {
							state.RequestState( "continue" );
							return;
						}
						/* ゲームオーバー */
						if ( masterState == appTeamManager.MasterState.GAME_OVER ||
							 masterState == appTeamManager.MasterState.RETIRE
							) {
							state.RequestState( "gameover" );
							return;
						}
						/* GAME CLEAR */
						if ( masterState == appTeamManager.MasterState.GAME_CLEAR ) {
							state.RequestState( "gameclear" );
							return;
						}
					}
					break;
			}
		}
	}

	/// <summary>
	/// ゲーム中の最終的なゲームオーバー終了処理
	/// </summary>
	protected override void StateDead_End( sysStateMachine state )
	{
		base.StateDead_End( state );
	}
}
