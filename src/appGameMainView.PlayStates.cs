/*
 * Runs the battle view's state handlers, which a sysStateMachine calls as Begin/Main/End hooks for
 * the character-load, open, close, start, main, game-clear, game-over and back-home states. Most
 * Main handlers step through the shared m_Phase value, set with SetPhase, and move to another
 * state with state.RequestState using names such as "start", "main", "gameclear", "continue",
 * "backhome", "gameover", "dead" and "idle". The usual flow is: characters are instantiated, Open
 * requests "start", the start phases wait for players to report LOADED or GAMING, play the boss
 * and start actions, then request "main". Main checks end conditions each frame and hands over to
 * the clear, continue, back-home or game-over handlers. Those handlers pause play, set the team
 * master state and finish with a quest-finish request. Fields such as m_ResumeInfo, m_IsClear,
 * m_IsGameOver and m_PaperStorm carry data between these handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------
// ゲーム本編画面
//----------------------------------------------------------------------
public partial class appGameMainView : sysViewBase
{
	//----------------------------------------------------------------------
	// Charaステートのロード処理.
	//----------------------------------------------------------------------
	protected virtual bool StateLoad_Chara( sysStateMachine state )
	{
		// When no default object layer exists, the handler returns false at once and state.proc is
		// left unchanged.
		if (appObjectLayer.defaultLayer == null)
			return false;

		// state.proc is a step counter. Step 0 sets up and instantiates once, and step 10 polls.
		// True is returned after step 0 and on each step-10 call until
		// appCharaManager.instance.isValid is true. False is returned then, and for any other step
		// value.
		switch (state.proc) {
		case 0:
			// Every player's groups are set up before any team instantiates its players, so
			// instantiation sees finished groups.
			appTeamManager.instance.CallPlayer(
				delegate(appTeamPlayer player) {
				player.SetupGroup ();
			});

			appTeamManager.instance.CallTeam(
				delegate(appTeam team) {
				team.InstantiatePlayer ();
			});
				
			// Moving to 10 makes the setup calls above run only once; later calls only poll the
			// character manager.
			state.proc = 10;
			break;
		case 10:
			if (appCharaManager.instance.isValid)
				return false;
			break;
		default:
			return false;
		}
		return true;
	}

	//----------------------------------------------------------------------
	// Openステートのビュー表示制御開始処理.
	//----------------------------------------------------------------------
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// The camera range is refreshed before the zoom, both from the local team's stage setting.
		appTeamManager.localTeam.GetStageSetting().UpdateCameraRange();
		appTeamManager.localTeam.GetStageSetting().UpdateCameraZoom(true);

		// チュートリアルだったら操作説明を追加
		if (appPlayerPrefs.IsTutorial()) {
			// The pause pushed under "tutorial" is captured by the button callback and popped only
			// when the button is pressed, so play stays paused while the tutorial window is up.
			sysPauseProc pause = sysPauseProc.Push("tutorial");
			m_TutorialView = new appCommonWindowView("tutorial", appCommonWindowView.WindowType.SINGLE, false);
			if (m_TutorialView != null) {
				appMessageParam.MessageSet ms = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.UI, "Tutorial", "Start");
				// If a message set is not found, the window keeps whatever title, message or
				// button label it had.
				if (ms!=null) {
					m_TutorialView.SetTitle(ms.GetString("title"));
					m_TutorialView.SetMessage(ms.GetString("message"));
				}
				appMessageParam.MessageSet mss = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
				if (mss!=null) {
					m_TutorialView.SetButtonLabel(mss.GetString("start"),0);
				}
				// This callback is the only route from the tutorial window into "start", because
				// StateOpen_Main returns early while m_TutorialView is set.
				m_TutorialView.SetOnSingle(delegate() { 
					sysPauseProc.Pop (pause);
					// ゲーム開始
					state.RequestState("start");
				});
				viewController.Push(m_TutorialView.GetId(), m_TutorialView);
			}
		}
	}
	
	//----------------------------------------------------------------------
	// Openステートのメイン処理.
	//----------------------------------------------------------------------
	protected override void StateOpen_Main( sysStateMachine state )
	{
			// チュートリアル操作説明なら押下でゲーム本編へ
			if (m_TutorialView!=null) {
				// With a tutorial window present, this runs every frame, only marking the open as
				// finished and waiting for the button callback to request "start".
				m_OpenEnd = true;
				return;
			}
		// Without a tutorial window, Open hands over to "start" on its first main update.
		state.RequestState("start");
	}

	//----------------------------------------------------------------------
	// Openステートのビュー表示制御終了処理.
	//----------------------------------------------------------------------
	protected override void StateOpen_End( sysStateMachine state )
	{
		// The fade tween is optional; when it exists it plays forward as Open ends, and m_OpenEnd
		// is set either way.
		if (m_FadeTween != null)
			m_FadeTween.PlayForward();
		
		m_OpenEnd = true;
	}

	//----------------------------------------------------------------------
	// Closeステートのビュー表示制御開始処理.
	//----------------------------------------------------------------------
	protected override void StateClose_Begin( sysStateMachine state )
	{
	}

	//----------------------------------------------------------------------
	// Closeステートのビュー表示制御メイン処理.
	//----------------------------------------------------------------------
	protected override void StateClose_Main( sysStateMachine state )
	{
		// Close does no work of its own and passes straight to "idle"; StateClose_End then marks
		// m_CloseEnd.
		state.RequestState("idle");
	}

	//----------------------------------------------------------------------
	// Closeステートのビュー表示制御終了処理.
	//----------------------------------------------------------------------
	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;
	}

	//----------------------------------------------------------------------
	// Mainステートの開始処理.
	//----------------------------------------------------------------------
	protected override void StateMain_Begin( sysStateMachine state )
	{
		// The base Begin runs first, before objects are unpaused and input is enabled.
		base.StateMain_Begin(state);

		// For every team, stage objects get both action and gambit pause cleared, while player
		// objects only get action pause cleared. This mirrors the pause that the game-over and
		// back-home handlers apply.
		appTeamManager.instance.CallTeam(
			delegate(appTeam team) {
			team.stageSetting.CallObject(
				delegate(appObject obj) {
					obj.SetActionPause(false);
					obj.SetGambitPause(false);
				}
			);

			team.CallPlayerObject(
				delegate(appObject obj) {
					obj.SetActionPause(false);
				}
			);
		});

		// Camera input is enabled here and disabled in StateMain_End, so it is active only during
		// the Main state.
		appCameraOperator.instance.InputEnable();
		// Two tween groups are played when found: the open-buttons group and the shared opened
		// group. A missing group is skipped.
		if (m_Tweens != null) {
			NGUITweenList.Group group = null;

			group = m_Tweens.GetGroup(TWEEN_OPEN_BUTTONS);
			if (group != null)
				group.Play(true);
			
			group = m_Tweens.GetGroup(appUiOpenCloseController.OPENED_TWEEN_GROUP_ID);
			if (group != null)
				group.Play(true);
		}
		
		// 初期パネルを選択フェーズに設定
		SetPhase(Phase.MAIN_SELECT);
		// The battle timer resumes here; the clear, game-over and back-home handlers set
		// isTimePause back to true.
		appCommon.instance.battleInfo.isTimePause = false;

		// Damage flashes are enabled only for the Main state and disabled again in StateMain_End.
		appDamageFlashController.Enable();
	}

	//----------------------------------------------------------------------
	// Mainステートのメイン処理.
	//----------------------------------------------------------------------
	protected override void StateMain_Main( sysStateMachine state )
	{
		//マルチプレイの場合、ステージ情報の時間はマスタープレイヤー上の情報
		//を参照することになるためここで適宜更新
		appCommon.instance.battleInfo.UpdateClearTarget();
		// ステージ情報の更新
		appCommon.instance.battleInfo.Update(false);

		// When the monitor has requested a transition, local operation and UI input are skipped
		// for this frame.
		if ( StateMain_Monitor() )
			return;

		appTeamManager.localPlayer.operation.Update();
		UiUpdateInput();
	}

	//----------------------------------------------------------------------
	// Mainステートの終了処理.
	//----------------------------------------------------------------------
	protected override void StateMain_End( sysStateMachine state )
	{
		// The base End runs before camera input, cheer UI and damage flashes are shut off.
		base.StateMain_End(state);

		appCameraOperator.instance.InputDisable();
		// The cheer controller may not exist, so it is disabled only when an instance is present.
		if (appUICheerController.instance != null)
			appUICheerController.instance.AllDisable();

		appDamageFlashController.Disable();
	}
	
	//----------------------------------------------------------------------
	// Mainステートの監視処理.
	//----------------------------------------------------------------------
	protected virtual bool StateMain_Monitor()
	{
		// The first three checks only hold off monitoring and never transition. After them, the
		// order sets priority: clear beats continue, back-home, game-over and dead. For example,
		// if the clear condition holds and the revive count is 0 on the same frame, only
		// "gameclear" is requested.
		if ( !isMainState )
			return false;
		
		//Costumeの読み込み中に処理を進めると処理が重複するのでビジー中は監視処理を抜ける.
		if ( appCommon.instance.task.isBusy )
			return false;

		// マルチモード＆通信エラー発生時は先に進めない
		if ( appTeamManager.localTeam != null && 
		     !appTeamManager.localTeam.IsLoaded() )
			return false;

		// クリア判定
		if ( IsGameClear() ) {
			// m_IsClear is set before the request so code running after the switch can tell a
			// clear from other endings.
			m_IsClear = true;
			state.RequestState("gameclear");

			return true;
		}

		// コンティニュー判定
		if ( appTeamManager.instance.GetReviveNum() <= 0 || 
		     appTeamManager.localPlayer.IsState( appTeamPlayer.State.CONTINUE ) ) {
			// "continue" is chosen when the revive count is zero or below, or when the local
			// player is already in CONTINUE.
			state.RequestState("continue");
			return true;
		}

		// 撤退判定
		if ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.BACKHOME ) ) {
			state.RequestState("backhome");
			return true;
		}

		// ゲームオーバー判定
		if ( appTeamManager.localPlayer.IsState( appTeamPlayer.State.GAMEOVER ) ||
		     appTeamManager.localPlayer.IsState( appTeamPlayer.State.RETIRE ) ) {
			state.RequestState("gameover");
			return true;
		}

		// IsGameOver leads to the separate "dead" state, not "gameover", which is kept for the
		// GAMEOVER and RETIRE player states.
		if ( IsGameOver() ) {
			state.RequestState("dead");
			return true;
		}
		
		// No end condition matched, so the caller goes on with normal input for this frame.
		return false;
	}

	//----------------------------------------------------------------------
	// ターゲット選択処理.
	//----------------------------------------------------------------------
	void StateMain_SelectTarget()
	{
		// While the camera is moving, all touches are ignored, including touch ends, so
		// m_IsDragging is not reset on those frames.
		sysCameraBase baseCamera = appCameraOperator.instance.GetCamera();
		if ( baseCamera != null && baseCamera.IsMove() ) {
			return;
		}

		if ( sysInputManager.IsTouch() ) {
			// For each touch, an ending touch taps only if no drag happened since the last end. A
			// moving touch drags and sets the flag. For example, move, move, end gives two
			// DragProc calls, no TapProc and a cleared flag. The flag is shared across all touch
			// indexes.
			for ( int i=0; i<sysInputManager.touchCount; i++ ) {
				sysInputManager.TouchInfo info = sysInputManager.GetTouchInfo( i );
				if ( info.isEnd ) {
					if ( !m_IsDragging ) {
						TapProc( info.pos );
					}
					m_IsDragging = false;
				} else if ( info.isMove ) {
					DragProc( info.pos );
					m_IsDragging = true;
				}
			}
		}
	}

	//----------------------------------------------------------------------
	// Loadingステートの開始処理.
	//----------------------------------------------------------------------
	protected virtual void StateStart_Begin( sysStateMachine state )
	{
		// The loading screen is deactivated and destroyed once its window raises the closed event.
		// If Disactivate returns null, no destroy hook is added.
		if (NGUILoading.HasInstance()) {
			NGUIWindowBase loading = NGUILoading.instance.Disactivate();
			if (loading != null) {
				loading.AddEvent(NGUIWindowBase.EVENT_CLOSED, e => {
					NGUILoading.Destroy();
				});
			}
		}
		
		// The camera is retargeted only when it is a follow camera and the local group has a top
		// member whose object is an appChara.
		if( appCameraOperator.instance.GetCamera() is appGameCameraFollow ) {
			appGameCameraFollow c = (appCameraOperator.instance.GetCamera() as appGameCameraFollow);
			// リーダーに追従所を切り替え
			appTeamPlayer.Member leader = appTeamManager.localPlayer.GetGroupTopMember();
			if (leader != null) {
				appChara chara = leader.GetObject() as appChara;
				if (chara!=null) {
					c.ChangeFollowTarget(chara, true, 0.2f);
				}
			}
		}
		
		// ゲーム開始報告（自身）
		appTeamManager.localPlayer.SetState( appTeamPlayer.State.LOADED );
		
		// マルチ時はロード状態を更新
		appTeamManager.instance.CallComPlayer( 
			delegate(appTeamPlayer player) {
				// Players reached through CallComPlayer are marked LOADED as well, so the
				// START_SETUP check, which needs LOADED or GAMING, does not wait on them.
				player.SetState( appTeamPlayer.State.LOADED );
			}
		);
		
		// マルチの場合は全員の準備が整うのを待つ
		SetPhase( Phase.START_WAIT );
	}
	
	//----------------------------------------------------------------------
	// Loadingステートのメイン処理.
	//----------------------------------------------------------------------
	protected virtual void StateStart_Main( sysStateMachine state )
	{
		// Phases run in order: START_WAIT, START_SETUP, START_SETUPED, START_BOSSACTION,
		// START_BOSSACTION_WAIT, START_ACTION, START_ACTION_WAIT, then "main".
		switch ( m_Phase ) {
		case Phase.START_WAIT:
			// Waits until the loading screen no longer exists and state.time has reached 1 second.
			if (NGUILoading.HasInstance())
				break;
			if (state.time < 1f)
				break;

			// When resuming, the battle info takes a backup before setup starts.
			if (m_ResumeInfo.isValid) {
				appCommon.instance.battleInfo.TakeBackup();
			}
			SetPhase(Phase.START_SETUP);
			break;

		case Phase.START_SETUP:
			// ゲーム開始報告
			bool next1 = true;
			// next1 starts true, and any player not in LOADED or GAMING clears it. The phase then
			// stays at START_SETUP and is checked again next frame. For example, with three
			// players and one still loading, nothing is activated.
			appTeamManager.instance.CallPlayer(
				delegate(appTeamPlayer player) {
					if( player.GetState() == appTeamPlayer.State.LOADED || player.GetState() == appTeamPlayer.State.GAMING ) {
						
					} else {
						next1 = false;
					}
				}
			);
			
			if( next1 ) {
				// 有効化
				appTeamManager.instance.CallPlayer( 
					delegate(appTeamPlayer player) {
						player.CallObject(
							delegate(appObject p) {
								// Objects not yet displayed get the generate effect and selection
								// first. Every object then gets control and display turned on.
								if ( !p.GetDisp() ) {
									p.CreateEffect_Ganerate();
									p.SelectOn( true );
								}
								
								p.SetCtrl( true );
								p.SetDisp( true );
							}
						);
					}
				);
				
				// Local and com players all move to GAMING, which the host's IsPlayerState check
				// in START_SETUPED looks for.
				appTeamManager.localPlayer.SetState( appTeamPlayer.State.GAMING );
				appTeamManager.instance.CallComPlayer(
					delegate(appTeamPlayer player) {
						player.SetState( appTeamPlayer.State.GAMING );
					}
				);
				
				SetPhase( Phase.START_SETUPED );
			}
			break;
			
		case Phase.START_SETUPED:
			// Once the master state is GAMING, the phase advances when StateStart_SetupOtherPlayer
			// returns false. An override returning true keeps the phase here.
			if( appTeamManager.instance.IsMasterState( appTeamManager.MasterState.GAMING ) ) {
				if( !StateStart_SetupOtherPlayer( state ) ) {
					SetPhase( Phase.START_BOSSACTION );
				}
			} else {
				// Before that, only the host promotes the master state, and only when the team
				// manager reports the GAMING player state.
				if( appCommon.instance.battleInfo.isHostPlayer ) {
					if( appTeamManager.instance.IsPlayerState( appTeamPlayer.State.GAMING ) ) {
						appTeamManager.instance.SetMasterState( appTeamManager.MasterState.GAMING );
					}
				}
			}
			break;

		// ボスのスポーンアクション開始
		case Phase.START_BOSSACTION:
			// On resume the boss direction starts at the saved map area; otherwise it starts at
			// area 0, for every team.
			if (m_ResumeInfo.isValid) {
				appTeamManager.instance.CallTeam(delegate(appTeam team) {
					team.stageSetting.DirectionBoss(m_ResumeInfo.map_area_num, true);
				});
			}
			else {
				appTeamManager.instance.CallTeam(delegate(appTeam team) {
					team.stageSetting.DirectionBoss(0, true);
				});
			}

			SetPhase(Phase.START_BOSSACTION_WAIT);
			break;

		// ボス演出待ち
		case Phase.START_BOSSACTION_WAIT:
			// Only the local team's stage direction is waited on before the start action.
			if (appTeamManager.localTeam.stageSetting.IsDirection())
				break;

			SetPhase(Phase.START_ACTION);
			break;

		case Phase.START_ACTION:
			
			// スタートアクション
			appTeamManager.instance.CallPlayerObject(
				delegate(appObject obj) {
					// Every player object is forced into the START action, and the "start" window
					// is pushed in the same frame.
					obj.RequestActionForce( appCharaAction.Type.START );
				}
			);
			{
				// start表示
				viewController.Push("start", new appGameWindowView("start", appGameWindowView.WINDOW_TYPE.START));
			}
			SetPhase( Phase.START_ACTION_WAIT );
			break;
		case Phase.START_ACTION_WAIT:
			// ここまでにゲーム開始報告を済ませているはずでやってないケースは
			// 通信失敗様アクションに失敗とかそう言うの見えてない場合なのでゲームは続けて良いと判断
			// GAMING状態でも動きだしていいかも
			if (m_ResumeInfo.isValid) {
				appTeamPlayer local = appTeamManager.localPlayer;
				local.SetupGameBonus();
				if (m_ResumeInfo.map_area_num == 0 && m_ResumeInfo.battle_continue == 0) {
					local.StartStageBonus();
				}
				local.StartWaveBonus();
			}
			else {
				appTeamPlayer local = appTeamManager.localPlayer;
				local.SetupGameBonus();
				// InGameでコンティニューしないのでこの場所でOK
				local.StartStageBonus();
				local.StartWaveBonus();
			}
			appTeamManager.instance.CallTeam(
				delegate(appTeam team) {
					// Ability actions are set up for every team after the bonuses.
					team.SetupAbilityAction();
				});

			// Single play only. At most one tutorial is chosen, checking dash attack, then jump
			// combo, then guard buff. A team with dash attack whose flag is already set never
			// reaches the jump-combo check.
			if ( !appCommon.instance.battleInfo.isMultiPlay )
			{
				if ( appTeamManager.localTeam.HasDashAttack() )
				{
					// The id is turned into a string to look up its stored flag, and the tutorial
					// starts only while that flag is unset.
					long tuto_id = 22410916;
					if ( !appPlayerPrefs.IsTutorialFlag( tuto_id.ToString() ) )
					{
						StartTutorial( tuto_id );
					}
				}
				else if ( appTeamManager.localTeam.HasJumpCombo() )
				{
					long tuto_id = 22410926;
					if ( !appPlayerPrefs.IsTutorialFlag( tuto_id.ToString() ) )
					{
						StartTutorial( tuto_id );
					}
				}
				else if ( appTeamManager.localTeam.HasGuardBuff() )
				{
					long tuto_id = 22410936;
					if ( !appPlayerPrefs.IsTutorialFlag( tuto_id.ToString() ) )
					{
						StartTutorial( tuto_id );
					}
				}
			}

			// In multiplay, CreateUiPlayerCount runs only for objects that the second delegate
			// accepts: appCharaPlayer objects that are leaders.
			if( appCommon.instance.battleInfo.isMultiPlay ) {
				// 一定時間ロード掛かる可能性を考慮して、ステージの生成完了を確認後プレイヤーカウント開始
				appTeamManager.instance.CallPlayerObject( 
					delegate (appObject obj) {
						obj.CreateUiPlayerCount();
					},
					delegate (appObject obj) {
						appCharaPlayer character = obj as appCharaPlayer;
						return character != null ? character.IsLeader() : false;
					}
				);
			}
			
			// "main" is requested after this single pass, so START_ACTION_WAIT's work runs once.
			state.RequestState("main");
			break;
		}
	}

	//----------------------------------------------------------------------
	// Loadingステートの終了処理.
	//----------------------------------------------------------------------
	protected virtual void StateStart_End( sysStateMachine state )
	{
		// The security log starts the quest with the map id and resume flag, then the first wave.
		// StateGameClear_Begin later ends the last wave.
		sysMonoSingleton<sysSecurityLog>.instance.StartQuest( appTeamManager.localTeam.stageSetting.GetMapId(), m_ResumeInfo.isValid );
		sysMonoSingleton<sysSecurityLog>.instance.StartWave( appTeamManager.localTeam.stageSetting.GetCurrentArea() );

		// Camera positions are registered for energy bombs and, when the manager exists, for
		// projectiles.
		appTeamManager.localTeam.RegistEnergyBombCameraPos();
		if( appProjectileManager.instance != null ) {
			appProjectileManager.instance.RegistCameraPos();
		}

		// Weather starts here and is turned off in StateGameClear_Begin.
		appTeamManager.localTeam.stageSetting.OnWeather();
	}

	// 他プレイヤーの状態確認
	protected virtual bool StateStart_SetupOtherPlayer( sysStateMachine state )
	{
		// In this class the method sets up the other players' UI and always returns false, so
		// START_SETUPED advances after one call.
		SetupOtherPlayerUI();
		
		return false;
	}

	// ゲームクリア開始処理
	protected virtual void StateGameClear_Begin( sysStateMachine state )
	{
		// The timer is paused, and the multiplay clear offset restarts at 0; StateGameClear_Main
		// accumulates it.
		appCommon.instance.battleInfo.isTimePause = true;
		m_TimeOffsetInMultiClear = 0f;

		// ビバークのために本編開始時の値を記憶
		// StateStart_Begin だとゲストが取れない（初期化されてからしばらくしてからしかデータがとれない。）
		appPlayerPrefs.prePlayerRank = appPlayerPrefs.playerData.rank;
		// Buddy points are saved only for non-local players whose friend data is found; others are
		// left out.
		appPlayerPrefs.prePlayerExp = appPlayerPrefs.playerData.experience;
		appPlayerPrefs.preBuddyPoint.Clear();
		List<appTeamPlayer> list = appTeamManager.instance.GetPlayerList();
		foreach (appTeamPlayer p in list) {
			if (p.isLocal == false) {
				long userId = p.GetUserId();
				appNetworkElement.DataFriend friend;
				if (appPlayerPrefs.TryGetFriendData(userId,out friend)) {
					appPlayerPrefs.preBuddyPoint.Add(userId, friend.buddy_point);
				}
			}
		}

		// ゲームクリアのスロー演出
		sysMonoSingleton<sysTimerManager>.instance.SetSlow( 4.0f, 0.25f );
		
		// 雑魚敵削除
		appTeamManager.instance.CallTeam( delegate(appTeam team) {
			// The slow started just above is later waited on through isActiveSlow in
			// END_SLOW_WAIT.
			appStageSetting.AreaInfo area = team.stageSetting.GetCurrentArea();
			if ( area != null ) {
				area.CallElement( delegate(appObjectElement o) {
					if ( o.isAlive ) {
						// Each living element in each team's current area is killed, with drops
						// disabled, so nothing appears, revives or vanishes after the clear.
						o.SetLife( 0f, true );
						// 宝箱 出現/復活/消滅の抑止
						// クリアなのにドロップしなかったとかテンパるんでしかたないのよ。
						o.SetOption( appObjectElement.OPTION_DROPDISABLE );
					}
				});
			}
		});

		// プレイヤーゲームクリア報告（自身）
		appTeamManager.localPlayer.SetState( appTeamPlayer.State.GAMECLEAR );
		
		// END_ANIM in StateGameClear_Main waits for this GAME_CLEAR master state before locking
		// actions.
		appTeamManager.instance.SetMasterState( appTeamManager.MasterState.GAME_CLEAR );

		// ステージ終了時は停止する
		appTeamManager.localPlayer.CallObject( delegate(appObject p) {
			// Local player objects stop taking hits and become invincible for float.MaxValue, so
			// nothing after the clear can hurt them.
			p.SetDamageHitEnable(false);
			p.SetInvin( float.MaxValue );	
		});
		// The last wave ends at the clear (the others end on the move to the next area).
		sysMonoSingleton<sysSecurityLog>.instance.EndWave( appTeamManager.localTeam.stageSetting.GetCurrentArea() );
		
		// Weather started in StateStart_End is turned off at the clear.
		appTeamManager.localTeam.stageSetting.OffWeather();

		// BGMフェードアウト
		appSoundManager.instance.FadeoutBGM(2.0f);

		// マルチプレイなら全員分の結果を集計
		if( appCommon.instance.battleInfo.isHostPlayer ) {
			// クリア時点のスコアを記録
			appStageSetting.AreaInfo area = appTeamManager.localTeam.stageSetting.GetLastAreaInfo();
			// Host only: each non-null player's score for the last area's index is fixed. If there
			// is no last area, no scores are fixed, but results are still computed.
			if( area != null ) {
				List<appTeamPlayer> joins = appTeamManager.instance.GetPlayerList();
				for( int i = 0, max = joins.Count; i < max; i++ ) {
					if (joins[i] != null)
						joins[i].SetFixedScore( area.index, joins[i].GetScore(area.index) );
				}
			}

			// Results are computed and sent to the others. END_ANIM waits until the local player's
			// result exists.
			appCommon.instance.battleInfo.Result();
			appBattleEvent.instance.Result( appBattleEvent.ReceiverGroup.OTHERS );
		}

		if( appCommon.instance.battleInfo.isMultiPlay ) {
			NGUITweenList.Group group = m_Tweens.GetGroup(TWEEN_TIME_FADE_OUT);
			if (group != null)
				group.Play(true);
		}

		// The clear sequence starts at END_ANIM.
		SetPhase( Phase.END_ANIM );
	}
	
	// ゲームクリアメイン処理
	protected virtual void StateGameClear_Main( sysStateMachine state )
	{	
		// ゲームクリアしたら蘇生不可
		if( appTeamManager.localPlayer.GetLife() == 0.0f ) {
			// 自キャラのリザルト計算を優先するため、他プレイヤーを瀕死にする前に蘇生
			appTeamManager.localPlayer.SendLifeMax();

			// While the local life is exactly 0.0, each frame restores full life, notifies the
			// others, revives the objects and makes them invincible.
			appBattleEvent.instance.PlayerRevive( appBattleEvent.ReceiverGroup.OTHERS );

			appTeamManager.localPlayer.CallObject(
				delegate (appObject p){
					p.OnRevive();
					p.SetInvin( float.MaxValue );	
				}
			);
		}

		UiUpdateInput();

		// The offset grows by the frame's delta time on every clear frame, but only in multiplay.
		if( appCommon.instance.battleInfo.isMultiPlay ) m_TimeOffsetInMultiClear += sysTimerManager.DeltaTime;

		// Main状態遷移
		switch( m_Phase ) {
		// Phases run END_ANIM, END_ANIM_WAIT, END_SLOW_WAIT, luck bonus, treasure, item, crystal,
		// jingle, direction, API, then result.
		case Phase.END_ANIM:
			// （倒すと動きを止めるため、クリアすると動く、ボスのための待ち時間）（暫定。走り抜けボスアクション）
			if (state.time < 0.5f)
				break;

			// resultを計算し終わった状態で処理を進める
			if( appCommon.instance.battleInfo.GetPlayerResult(appTeamManager.localPlayer.GetId()) == null ) {
				// The phase stays here until the local result exists and the master state is
				// GAME_CLEAR.
				appDebugMenu.Log("waiting result...");
			} else {
				// ロック
				if ( appTeamManager.instance.IsMasterState( appTeamManager.MasterState.GAME_CLEAR ) ) {
					// 全アクションに停止を掛ける（道中の雑魚移動、ボスの色々、あと、つられてギミック関係も停止をかけちゃう）
					appObjectLayer.CallAll(
						delegate (appObjectLayer layer) {
							// Every layer pauses actions, but only for objects whose element is
							// still alive.
							layer.SetActionPause(
								true,
								delegate(appObject p) {
								// 死んでいる雑魚は止める必要なし（あと、タイムオーバーした場合ゲームオーバー達も死んでいるので止めない。）
								return p.elementBase.isAlive;
								}
							);
						}
					);
					SetPhase( Phase.END_ANIM_WAIT );
				}
			}
			break;

		case Phase.END_ANIM_WAIT:
			{
				// The boss wait ends when there is no current boss element, or the owner is an
				// appCharaBoss with isDeadEnd, or the owner is not a boss and the element has no
				// game object. The boss is unpaused every frame so its ending can play.
				bool bossAnimEnd = false;
	
				// ボスのクリア演出中は抜けない
				appCharaElement bossElement = appTeamManager.localTeam.stageSetting.GetBossElementCurrent();
				if ( bossElement != null ) {
					appCharaBoss boss = bossElement.GetOwner() as appCharaBoss;
					if ( boss != null ) {
						// ポーズしたものを有効に戻す（この時点で全部止めているが、その状況で再生開始した
						boss.SetActionPause(false);
						if( boss.isDeadEnd ){
							bossAnimEnd = true;
						}
					} else { 
						// ボスが召喚を依頼するものもあるので再召喚される可能性を確認
						if( bossElement.GetGameObject() == null ) {
							bossAnimEnd = true;
						}
					}
				} else {
					
					// bossElement が存在していない なら、ボスはいないということなので演出はパスしないといけない
					bossAnimEnd = true;
				}
				
				if (bossAnimEnd) {
					// ボス演出が終了してからスローをかける。
					SetPhase( Phase.END_SLOW_WAIT );
				}
			}
			break;
			
		case Phase.END_SLOW_WAIT:
			// Luck bonus handling starts only after the slow motion begun at the clear has
			// finished.
			if (sysTimerManager.isActiveSlow == false) {
				SetPhase( Phase.END_OPEN_LUCK_BONUS );
			}
			break;

		// 運チェック
		case Phase.END_OPEN_LUCK_BONUS:
			// No SetPhase is called in this case, so it repeats every frame until the phase
			// changes outside this switch.
			CalcLuckBonus();
			CalcNewRecord();
			break;
		
		// 運チェック
		case Phase.END_CLOSE_LUCK_BONUS:
			// The luck bonus closes once state.time exceeds 2.0, before treasure handling.
			if( state.time > 2.0f ) {
				CloseLuckBonus();
				SetPhase( Phase.END_TREASURE_ERASE );
			}
			break;
			
		// 宝箱入手処理
		case Phase.END_TREASURE_ERASE:
		{
			appStageSetting ss = appTeamManager.localTeam.GetStageSetting();
			
			appStageSetting.AreaInfo area = ss.GetCurrentArea();
			if (area != null) {
				// Treasure boxes stay in the element list, so every box owner must be dead before
				// advancing. If there is no current area, the phase does not advance.
				bool next1 = true;
				area.CallElement(
					delegate(appObjectElement prop) {
						// 宝箱を出現リストから削除しない仕様なのでここでチェック
						appObject owner = prop.GetOwner();
						if ( owner != null && owner is appGimmickTreasureBox && !prop.isDead ) {
							next1 = false;
						}
					}
				);
				
				if( next1 )
					SetPhase( Phase.END_ITEM_CONPLETE );
			}
			break;
		}
			
		// アイテム獲得完了チェック
		case Phase.END_ITEM_CONPLETE:
			// The phase waits until the drop item manager reports it is no longer active.
			if( !appDropItemManager.instance.IsActive ) {
				SetPhase( Phase.END_CRYSTAL_CONPLETE );
			}
			break;
		
		// クリスタル獲得完了チェック
		case Phase.END_CRYSTAL_CONPLETE:
			// Advances once the direction item controller exists and reports inactive.
			if( m_DirectionItemConroller != null && !m_DirectionItemConroller.IsActive() ) {
				SetPhase( Phase.END_JINGLE );
			}
			break;

		// BGM再生
		// ジングルが一度止まらないとゲームオーバー曲がかからないので、単一の関数は使用しない様に変更
		case Phase.END_JINGLE:
			{
				// The end jingle depends on the quest's collabo type. The paper storm is created,
				// turned 180 degrees about the up axis and kept in m_PaperStorm for END_RESULT to
				// stop.
				appStageParam.QuestData data = appCommon.instance.battleInfo.questData;
				if( data != null ) {
					appSoundUtil.PlayBattleEndJingle( data.GetCollaboType() );
				}

				sysEffect eff = appUiEffectFactory.Create( "UI_paperstorm", Vector3.back * 10f );
				if (eff != null) {
					eff.SetRot(Vector3.up * 180f);
				}
				m_PaperStorm = eff;
				
				// カメラを切り替え
				appStageCameraResult cam = appCameraOperator.instance.GetCamera() as appStageCameraResult;
				// The result camera is pushed only if it is not current. A boss-focus camera is
				// popped first and the lens shift is locked before the push.
				if ( cam == null ) {
					// geo-bounceではLensShiftを固定できない
					if( appCameraOperator.instance.GetCamera<appStageCameraBossFocus>() != null ) {
						// 2.5Dボス撃破演出を連続呼出ししているとここはいるのでPopで抜けないように
						appCameraOperator.instance.PopCamera( false );
					}
					appCameraOperator.instance.LockLensShift();
					appCameraOperator.instance.PushCamera( false, new appStageCameraResult( "result" ) );
				}

				// 決めポーズ開始
				appTeamManager.instance.CallPlayerObject(
					delegate (appObject obj) {
						// Every player object gets its win flag, which starts the victory pose.
						obj.SetWinFlagOn();
					}
				);
				
				SetPhase( Phase.END_JINGLE_WAIT );
			}
			break;
		
		case Phase.END_JINGLE_WAIT:
			// Moves to the clear display once state.time reaches 5.0.
			if( state.time >= 5.0f ) {
				SetPhase( Phase.END_DIRECTION );
			}
			break;
			
		// ゲームクリア表示開始
		case Phase.END_DIRECTION:
			appGameWindowView gameWindowView = new appGameWindowView("clear", appGameWindowView.WINDOW_TYPE.GAMECLEAR);
			if (gameWindowView != null) {
				viewController.Push(gameWindowView.GetId(), gameWindowView);
			}

			SetPhase( Phase.END_DIRECTION_WAIT );
			break;
		
		// ゲームクリア表示終了
		case Phase.END_DIRECTION_WAIT:
			// Waits until the "btlClear" sound effect stops playing.
			if (appSoundManager.instance.IsPlaySE("btlClear") == false) {
				SetPhase( Phase.END_API );
			}
			break;

		// リクエスト送信開始
		case Phase.END_API:
			// m_IsResult is set and the backup cleared before the CLEAR finish request. No phase
			// is set here, so END_API_WAIT and END_WAIT rely on phase changes outside this switch.
			m_IsResult = true;
			appCommon.instance.battleInfo.ClearBackup();
			RequestApiQuestFinish( appNetElm_QuestFinish.Request.FinishStatus.CLEAR );
			break;
			
		// リクエスト送信中
		case Phase.END_API_WAIT:
			break;

		// リクエスト送信完了
		case Phase.END_WAIT:
			SetPhase( Phase.END_RESULT );
			break;
		
		// リザルト画面表示開始
		case Phase.END_RESULT:
		{
			// ペーパーストームを終了
			if( m_PaperStorm != null ) {
				// The paper storm stops, and it is also hidden when round play is active with
				// result skip enabled.
				m_PaperStorm.Stop();

				// ラウンドプレイ中かつリザルトスキップが有効
				appGameParam.RoundPlay roundPlay = appCommon.instance.roundPlay;
				if( roundPlay.IsPlay() && roundPlay.IsResultSkip() ) {
					m_PaperStorm.DrawDisable();
				}
			}

			appSoundManager.instance.StopAllSE();
			
			// リザルト表示
			appGameResultWindowView resultView = new appGameResultWindowView("result");
			// The result window is put in maintenance mode when a maintenance notice was received.
			if ( m_IsReceivedMaintenance )
				resultView.SetMaintenance();
			viewController.Push(
				"result",
				resultView
			);
			
			appTeamPlayer.Desc desc = appTeamManager.localPlayer.desc;
			if( desc != null ) {
				// For each valid member marked as a friend, the buddy is recorded as used. The
				// rental is added only when param.id parses as a long; ids that do not parse are
				// skipped.
				int max = desc.GetValidMemberCount();
				for( int i = 0; i < max; i++ ) {
					appTeamPlayer.Desc.Param param = desc.GetParam( i );
					if( param != null && param.isFriend ) {
						appPlayerPrefs.SetUsedBuddy(param.friend);
						long rentalUserId = 0x0;
						if (long.TryParse(param.id, out rentalUserId)) {
							appPlayerPrefs.AddRentalDataToCollection(rentalUserId);
						}
					}
				}
			}

			SetPhase( Phase.END_RESULT_WAIT );
			break;
		}
			
		// リザルト画面表示中
		case Phase.END_RESULT_WAIT:
			// The final clear phase does nothing; the result view drives what follows.
			break;
			
		}
	}
	
	// ゲームクリア終了処理
	protected virtual void StateGameClear_End( sysStateMachine state )
	{
	}
	
	// ゲームオーバー開始処理
	protected virtual void StateGameOver_Begin( sysStateMachine state )
	{
		// Game over flags the view and pauses the timer, then pauses actions and gambits the same
		// way StateMain_Begin unpauses them.
		m_IsGameOver = true;
		appCommon.instance.battleInfo.isTimePause = true;

		// ゲーム停止
		appTeamManager.instance.CallTeam(
			delegate(appTeam team) {
			team.stageSetting.CallObject(
				delegate(appObject obj) {
					obj.SetActionPause(true);
					obj.SetGambitPause(true);
				}
			);
			
			team.CallPlayerObject(
				delegate(appObject obj) {
					obj.SetActionPause(true);
				}
			);
		});

		appTeamManager.MasterState masterState = appTeamManager.MasterState.GAME_OVER;
		// RETIRE is sent as the master state when the local team has a retiring player; otherwise
		// GAME_OVER is sent.
		if( appTeamManager.localTeam.IsPlayerState( appTeamPlayer.State.RETIRE ) ) {
			masterState = appTeamManager.MasterState.RETIRE;
		}
		
		appTeamManager.instance.SetMasterState( masterState );
		
		// Game over skips the clear animation phases and starts at END_DIRECTION.
		SetPhase( Phase.END_DIRECTION );
	}
	
	// ゲームオーバーメイン処理
	protected virtual void StateGameOver_Main( sysStateMachine state )
	{
		// UI input keeps being processed in every game-over phase.
		UiUpdateInput();
		switch( m_Phase ) {
		// ゲームオーバー表示開始
		case Phase.END_DIRECTION:
			appDebugMenu.LogWarning("stop se all @ StateGameOver_Main");
			appSoundManager.instance.StopAllSE();
			viewController.Push("gameover", new appGameWindowView("gameover", appGameWindowView.WINDOW_TYPE.GAMEOVER));

			SetPhase( Phase.END_DIRECTION_WAIT );
			break;
			
		// ゲームオーバー表示終了
		case Phase.END_DIRECTION_WAIT:
			// Waits until the "gameover" layer is gone from the view controller.
			sysViewLayer layer = viewController.GetLayer("gameover");
			if( layer != null ) break;
			
			SetPhase( Phase.END_API );
			break;

		// リクエスト送信開始
		case Phase.END_API:
			// The backup is cleared before the GAMEOVER finish request; leaving END_API depends on
			// phase changes outside this switch.
			appCommon.instance.battleInfo.ClearBackup();
			RequestApiQuestFinish( appNetElm_QuestFinish.Request.FinishStatus.GAMEOVER );
			break;
		
		// リクエスト送信中
		case Phase.END_API_WAIT:
			break;
			
		// リクエスト送信完了
		case Phase.END_WAIT:
			// 試練
			if( appCommon.instance.roundPlay.IsPlay() ) {
				viewController.Push(
					"roundPlayResult",
					new appGameRoundPlayResultView(
						"roundPlayResult"
					)
				);
			} else {
					appTipsManager.ActivateRequestParam p = new appTipsManager.ActivateRequestParam();
					p.ActiveButtonClose = true;
					p.ActiveCollider = true;
					p.IsRandom = true;
					p.IsAutoChange = false;
					appTipsManager.CreateAndActive(appTipsParam.DispType.GAMEOVER, appTipsManager.TipsWindowType.BIG_WINDOW, p);
			}
			// Input is disabled before the tips phase, so only the tips window responds.
			OnInputDisable();
			SetPhase( Phase.END_TIPS );
			break;

		case Phase.END_TIPS:
			// Waits at least 0.5 state time and for the tips window to become inactive. With a
			// maintenance notice, the system window opens and the terminal END_RESULT_WAIT is
			// used; otherwise notifications are checked.
			if (state.time < 0.5f)
				break;
			if (!appTipsManager.Instance.IsInactive)
				break;

			if (m_IsReceivedMaintenance) {
				OpenSystemWindowOnMaintenance();
				SetPhase(appGameMainView.Phase.END_RESULT_WAIT);
			}
			else {
				SetPhase( Phase.END_CHECK_NOTIFY );
			}
			break;

		// ゲーム終了後 クリア表示アニメーション_開始
		// 必要ないのでスルー
		case Phase.END_ANIM:
			// END_ANIM passes straight to END_ANIM_WAIT, which does nothing during game over.
			SetPhase( Phase.END_ANIM_WAIT );
			break;
			
		// ゲーム終了後 クリア表示アニメーション_実行中
		// 必要ないのでスルー
		case Phase.END_ANIM_WAIT:
			break;

		// ゲーム終了後 リザルト画面表示_開始
		// 実装必要なもののリストに見つからないのでスルー
		case Phase.END_RESULT:
			break;

		// ゲーム終了後 リザルト画面表示_実行中
		// 必要ないのでスルー
		case Phase.END_RESULT_WAIT:
			break;

		case Phase.END_CHECK_NOTIFY:
			// お知らせ通知を促すAPIを呼び、終わったらホーム画面へ遷移する
			appNetElm_CheckNotify req = new appNetElm_CheckNotify();
			// On success, an Update status opens the version-up window. Otherwise the title scene
			// is pushed if a new day has passed, or home if not. A null element or response does
			// nothing further.
			req.OnSuccess = delegate(appNetworkElement elm) {
				if (elm != null) {
					appNetElm_CheckNotify.Response res = elm.GetResponse<appNetElm_CheckNotify.Response>();
					if (res != null) {
						// The status is compared against appNetElm_Version's status codes.
						if (res.status == appNetElm_Version.Response.StatusCode.Update) {
							// アップデートの場合はアップデートウィンドウを開く
							OpenSystemWindowOnVersionup();
						} else {
							// 日付データの状態を判定し次のシーンを変える
							// 日付データ読み込み完了済なので P_TITLE は呼び出してはならない
							if (appPlayerPrefs.IsPassNewDay(true)) {
								PushSceneTitle();
							} else {
								PushSceneHome();
							}
						}
					}
				}
			};
			// A failed check is not fatal; it picks title or home by the same new-day test.
			req.OnError = delegate(appNetworkElement elm) {
				// 強制では無いので失敗したら次に進む
				// 日付データ読み込み完了済なので P_TITLE は呼び出してはならない
				if (appPlayerPrefs.IsPassNewDay(true)) {
					PushSceneTitle();
				} else {
					PushSceneHome();
				}
			};
			// Connection end removes the "connecting" loading screen, which is created just below
			// only if none exists.
			req.OnCnctEnd = delegate() {
				if (NGUILoading.HasInstance())
					NGUILoading.Destroy();
			};
			if (NGUILoading.HasInstance() == false)
				NGUILoading.Create("connecting", true);
			appNetwork.instance.RequestAdd(req);
			// The wait phase does nothing; the scene push in the callbacks ends the flow.
			SetPhase(Phase.END_CHECK_NOTIFY_WAIT);
			break;

		case Phase.END_CHECK_NOTIFY_WAIT:
			break;
		}
	}
	
	// ゲームオーバー終了処理
	protected virtual void StateGameOver_End( sysStateMachine state )
	{
	}
	
	/// <summary>
	/// Back-home pauses the timer and all objects like game over, sets the BACKHOME master state
	/// and starts at END_API, skipping the display phases.
	/// </summary>
	protected virtual void StateBackHome_Begin( sysStateMachine state ) 
	{
		m_IsGameOver = true;
		appCommon.instance.battleInfo.isTimePause = true;

		// ゲーム停止
		appTeamManager.instance.CallTeam(
			delegate(appTeam team) {
				team.stageSetting.CallObject(
					delegate(appObject obj) {
						obj.SetActionPause(true);
						obj.SetGambitPause(true);
					}
				);
				
				team.CallPlayerObject(
					delegate(appObject obj) {
						obj.SetActionPause(true);
					}
				);
			}
		);

		appTeamManager.instance.SetMasterState( appTeamManager.MasterState.BACKHOME );
		
		SetPhase( Phase.END_API );

	}
}
