/*
 * Builds and plays the score screens of the game result window. SetupContribute turns each
 * player's battle result into per-area placings and boss-damage percentages, storing them in
 * m_WaveRankList, m_BossScores and m_ContributeMax, which the multi-score phases later read.
 * Loading queues the window and home-background prefabs once atlas loading is idle, then
 * StateLoad_End sets up the window, buttons and saved party in that order. StateMain_Begin picks
 * the "multiScore" or "score" state. Each state's Main method advances m_Phase frame by frame on
 * timers and UI animation flags, and m_IsAnimHighSpeed shortens the waits.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// ゲームリザルトウインドウビュー
/// </summary>
public partial class appGameResultWindowView : appUIWindowViewBase
{
	/// <summary>
	/// コントリビュート値のセットアップ
	/// </summary>
	int SetupContribute(List<appTeamPlayer> plys)
	{
		// Without battle info, no area or boss data is built, and only the contribute rank at the
		// end is computed.
		appGameParam.BattleInfo battle_info = appCommon.instance.battleInfo;
		if(battle_info != null){
			List<int[]> scores = new List<int[]>();
			// Boss-area scores are summed per player at the same index as plys, and also into one
			// total used later for percentages.
			long[] wave_scores = new long[plys.Count];
			long total_wave_score = 0;
			for(int i=0; i<plys.Count; i++){
				// Players that are null or have no result add a row of -1 ranks, so row indexes
				// in scores match indexes in plys.
				if(plys[i] == null){
					scores.Add(CreateUnrankedAreaRanks());
					continue;
				}

				appGameParam.BattleInfo.PlayerResult result = battle_info.GetPlayerResult(plys[i].GetId());
				if(result == null){
					scores.Add(CreateUnrankedAreaRanks());
					continue;
				}

				appStageSetting.AreaInfo[] areas = appTeamManager.localTeam.GetAreaInfos();
				if(areas == null){
					continue;
				}

				// Boss areas add to the score sums and leave their slot in area_ranks at 0, while
				// other areas keep the rank from the result.
				appGameParam.BattleInfo.PlayerResult.AreaResult[] areaResults = result.areas;
				int[] area_ranks = new int[areas.Length];
				for(int j=0; areaResults != null && j < areaResults.Length; j++){
					if(areaResults[j] == null){
						area_ranks[j] = -1;
					}
					else if(areas[j] == null){
						area_ranks[j] = -1;
					}
					else if(areas[j].GetBossElement() != null){
						wave_scores[i] += (long)areaResults[j].score;
						total_wave_score += (long)areaResults[j].score;
					}
					else{
						area_ranks[j] = areaResults[j].rank;
					}
				}
				scores.Add(area_ranks);
			}

			m_WaveRankList.Clear();

			// The number of area columns comes from the first row, so every row is expected to
			// have the local team's area count.
			int len = ((scores != null) && (scores.Count > 0)) ? scores[0].Length : 0;
			for(int i=0; i<len; i++){
				// Each non-boss area becomes one WaveClearInfo holding every player's placing in
				// that area, in row order.
				appStageSetting.AreaInfo area_info = appTeamManager.localTeam.GetAreaInfo(i);
				if(area_info == null){
					continue;
				}
				if(area_info.GetBossElement() != null){
					continue;
				}
				int[] ranks = new int[scores.Count];
				for(int j=0; j<scores.Count; j++){
					ranks[j] = scores[j][i];
				}
				List<int> ranks_temp = new List<int>();
				ranks_temp.AddRange(ranks);	//ランクをソートするときに使うので一時的にコピー
				// A rank below zero is sorted as 100, so unranked players fall to the end.
				ranks_temp.Sort((int a, int b) => { return ((a < 0 ? 100 : a).CompareTo(b < 0 ? 100 : b)); });	//ランクはソートすると逆順になるので注意
				for(int j=0; j<ranks_temp.Count; j++){
					// Each rank is replaced by the 1-based position of its first match in the
					// sorted list, so tied players share a placing and the next placing is
					// skipped. Example: [2, -1, 1, 2] sorts to [1, 2, 2, -1] and becomes [2, 4, 1,
					// 2].
					ranks[j] = ranks_temp.FindIndex((int o) => { return o == ranks[j]; }) + 1;
				}
				m_WaveRankList.Add(new WaveClearInfo(i, ranks));
			}
			
			m_BossScores = new int[wave_scores.Length];
			for(int i=0; i<plys.Count; i++){
				// A player with a summed boss score of 10 or less gets 0. Otherwise the share of
				// the total is floored to a whole percent. Example: 300, 100 and 5 (total 405)
				// give 74, 24 and 0.
				if(wave_scores[i] > 10){
					wave_scores[i] = Mathf.FloorToInt((float)wave_scores[i] / total_wave_score * 100f);
				}
				else{
					wave_scores[i] = 0;
				}
				m_BossScores[i] = (int)wave_scores[i];
			}
		}

		appStageParam.QuestData quest_data = (battle_info != null) ? battle_info.questData : null;
		// The local player's rank is returned, and m_ContributeMax is filled by reference for use
		// as the gauge maximum. A null quest is passed when there is no battle info.
		return appTeamManager.localPlayer.GetContributeRank(quest_data, ref m_ContributeMax);
	}

	/// <summary>
	/// 結果なしプレイヤー用のエリアランク
	/// </summary>
	int[] CreateUnrankedAreaRanks()
	{
		// The -1 entries are sorted last by SetupContribute, and the row is empty when the team
		// has no area list.
		appStageSetting.AreaInfo[] areas = appTeamManager.localTeam.GetAreaInfos();
		int[] area_ranks = new int[(areas != null) ? areas.Length : 0];
		for(int j=0; j<area_ranks.Length; j++){
			area_ranks[j] = -1;
		}
		return area_ranks;
	}

	/// <summary>
	/// ボタンセットアップ
	/// </summary>
	void ButtonSetup()
	{
		// Each named button is bound to its touch event; the 1.0f argument is the same for every
		// binding here.
		m_BtnContainer.BindButtonToEvent("Btn_ResultMultiScoreNext", TouchEvent.MULTI_SCORE_NEXT, null, 1.0f);
		m_BtnContainer.BindButtonToEvent("Btn_ResultMultiScoreDetail", TouchEvent.SHOW_SOCRE_DETAILS, null, 1.0f);

		m_BtnContainer.BindButtonToEvent("Btn_ScoreBg", TouchEvent.SCORE_NEXT, null, 1.0f);

		m_BtnContainer.BindButtonToEvent("Btn_RewardDetailNext", TouchEvent.REWARD_DETAIL_NEXT, null, 1.0f);

		m_BtnContainer.BindButtonToEvent("Btn_RankUpBg", TouchEvent.RANK_UP_NEXT, null, 1.0f);

		m_BtnContainer.BindButtonToEvent("Btn_FriendRequestNext", TouchEvent.FRIEND_NEXT, null, 1.0f);

		GameObject char_root = null;
		UIButton btn = null;
		// Icons "FriendRequestCharaIcon01" and "02" get index 0 and 1 with isBuddy false. A
		// missing icon or button is skipped without affecting the other one.
		for(int i = 0; i < 2; i++){
			char_root = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "FriendRequestCharaIcon" + (i + 1).ToString("00"), true);
			if(char_root == null){
				continue;
			}

			btn = GameObjectUtil.FindChildComponentAll<UIButton>(char_root, "Btn_FriendRequest", true);
			if(btn == null){
				continue;
			}
			UIButtonViewMessage view_message = m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FRIEND_REQUEST);
			if(view_message != null){
				view_message.values.SetField("index", i);
				view_message.values.SetField("isBuddy", false);
			}
		}

		// The helper icon is told apart from the numbered ones by index -1 and isBuddy true.
		char_root = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "FriendRequestCharaIcon_Helper", true);
		if(char_root != null){
			btn = GameObjectUtil.FindChildComponentAll<UIButton>(char_root, "Btn_FriendRequest", true);
			if(btn != null){
				UIButtonViewMessage view_message = m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FRIEND_REQUEST);
				if(view_message != null){
					view_message.values.SetField("index", -1);
					view_message.values.SetField("isBuddy", true);
				}
			}
		}
	}

	void SaveTeamData()
	{
		// The sortie party is copied and then cleared, so a later call finds null and does not
		// store the deck again.
		appStageParam.QuestData data = appCommon.instance.battleInfo.questData;
		if(data != null)
		{
			//編成データをプレイヤーに保存する
			appPlayerPrefs.UserDeckParam party = appPlayerPrefs.sortieParty != null ? appPlayerPrefs.sortieParty.Copy() : null;
			
			appPlayerPrefs.sortieParty = null;

			if(party != null)
			{
				// The copy is stored under the current quest's id and the player data is saved
				// right away.
				appPlayerPrefs.deckData.ChangeDeck(data.GetId(),party);
				appPlayerPrefs.SavePlayer();
			}
		}
	}

	public void SetMaintenance()
	{
		m_IsReceivedMaintenance = true;
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The atlases are only requested here; StateLoad_Main waits until the atlas container is
		// no longer busy before loading prefabs.
		appUIAtlasContainer.instance.AtlasLoad("Atlas_Result", true);

		//レアリティマークの描画を最適化するから追加
		appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		try{
			// In proc 0, the window prefab (keyed by this view's id) and the "homeBG" prefab are
			// queued once atlas loading has finished. Proc 10 then hands every later frame to the
			// base loader.
			switch(state.proc){
				case 0:
					if(!appUIAtlasContainer.instance.IsBusy()){
						m_Requests.Add(this.GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_NAME));
						m_Requests.Add("homeBG", appAsset.loader.LoadBuiltin(true, PREFAB_HOMEBG));

						state.proc = 10;
					}
					break;
				case 10:
					base.StateLoad_Main(state);
					break;
			}
		}
		catch(Exception e){
			appDebugMenu.LogError(e.ToString());
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		try{
			// Setup runs only when the window prefab request exists, in a fixed order: window
			// object, UI, buttons, then saving the team. An exception stops the remaining steps
			// and is only logged.
			sysAssetLoader.RequestInfo req = m_Requests.Get(this.GetId());
			if(req != null){
				SetupLoadedWindowObject(req);
				UISetup();
				ButtonSetup();
				SaveTeamData();
			}
		}
		catch(Exception e){
			appDebugMenu.LogError(e.ToString());
		}
	}

	/// <summary>
	/// ステートメイン：開始
	/// </summary>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);

		//プレイヤー人数表示を解放
		if(appTeamManager.instance != null){
			// The player count display is released on every player object before any score screen
			// starts.
			appTeamManager.instance.CallPlayerObject((obj) => {
				obj.ReleaseUiPlayerCount();
			});
		}

		if(m_IsSkip){
			state.RequestState("end");
			return;
		}

		bool is_multi = appCommon.instance.valueList.GetFieldBool("multi");
		// The multi-score screen needs the "multi" flag and at least two valid players. Example:
		// the flag set with one valid player still goes to "score".
		string state_name = (is_multi && m_ValidPlayers.Count >= 2) ? "multiScore" : "score";
		state.RequestState(state_name);
	}

	/// <summary>
	/// ステートマルチスコア：開始
	/// </summary>
	void StateMultiScore_Begin(sysStateMachine state)
	{
		ResetButtonSE();

		// Input is enabled now if the window is already open; otherwise it waits for the opened
		// event. The window-in tween plays either way.
		NGUIWindowBase window = Window.Activate(appGameResultWindowView.WINDOW_KEYS[0]);
		if(window != null){
			if(window.IsOpened()){
				OnInputEnable();
			}
			else{
				window.AddEvent(NGUIWindowBase.EVENT_OPENED, (NGUIWindowBase.EventDesc desc) => {
					OnInputEnable();
				});
			}
			NGUITweenList.Group group = window.tweenList.GetGroup((int)appGameResultWindowView.UIMultiScoreWindow.UIID.WINDOW_IN);
			if(group != null){
				group.Play(true, true);
			}
		}

		m_IsAnimHighSpeed = false;

		// The wave loop is restarted from the first WaveClearInfo each time this state begins.
		m_WaveBonusIndex = 0;
		SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_START);
	}

	/// <summary>
	/// ステートマルチスコア：メイン
	/// </summary>
	void StateMultiScore_Main(sysStateMachine state)
	{
		try{
			float fTime_ = state.time;

			appGameResultWindowView.UIMultiScoreWindow ui_multi_score = m_UI.MultiScoreWindow;

			// A touch asks for high-speed animation only while it is not already on, and the
			// resulting rate is passed to the whole multi-score UI.
			if(sysInputManager.IsTouchDown() && !m_IsAnimHighSpeed){
				bool high_speed = ChangeAnimationHighSpeed(ui_multi_score.TweenList);
				float speed_rate = high_speed ? ANIM_HIGH_SPEED_RATE : 1.0f;
				ui_multi_score.SetSpeedRate(speed_rate);
			}

			switch(m_Phase){
				case appGameResultWindowView.Phase.MULTI_SCORE_START:
					SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_TEXT_IN);
					break;
				case appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_TEXT_IN:
				{
					appGameResultWindowView.UIMultiScoreWindow.UIRanking waveRanking = ui_multi_score.WaveRanking;
					if(waveRanking != null){
						if(waveRanking != null){
							int waveIndex = 0;
							int[] rank_ordered = new int[0];
							// When no wave entry exists at the current index, the title shows wave
							// 1 and the ranking is empty.
							if((m_WaveRankList != null) && (m_WaveBonusIndex < m_WaveRankList.Count)){
								WaveClearInfo waveClearInfo = m_WaveRankList[m_WaveBonusIndex];
								if(waveClearInfo != null){
									waveIndex = waveClearInfo.waveIndex;
									rank_ordered = waveClearInfo.playerRanks;
								}
							}
							string sTitle = appMessageParam.GetString(appMessageParam.Category.UI, "GameResult", "MultiScore", "waveCount");
							// "<n>" is replaced by the 1-based wave number. Example: waveIndex 2
							// shows "3".
							sTitle = sTitle.Replace("<n>", (waveIndex + 1).ToString());
							waveRanking.SetTitle(sTitle);
							waveRanking.SetRanking(rank_ordered);
							waveRanking.In();
						}
					}
					SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_TEXT_WAIT);
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_TEXT_WAIT:
				{
					appGameResultWindowView.UIMultiScoreWindow.UIRanking waveRanking = ui_multi_score.WaveRanking;
					if(waveRanking != null){
						// The opening sound plays once, after 0.2 seconds, and depends on the
						// local player's placing: first place plays "resultWindows01", any other
						// "resultWindows23".
						if(!waveRanking.isPlayedOpenSE && fTime_ > 0.2f){
							if((m_WaveRankList != null) && (m_WaveBonusIndex < m_WaveRankList.Count)){
								int[] ranks = (m_WaveRankList[m_WaveBonusIndex] != null) ?  m_WaveRankList[m_WaveBonusIndex].playerRanks : null;
								if(m_OwnIndex < ranks.Length){
									int rank = ranks[m_OwnIndex];
									string se_str = ((rank <= 1) ? "resultWindows01" : "resultWindows23");
									appSoundManager.instance.PlaySE(se_str);
									waveRanking.isPlayedOpenSE = true;
								}
							}
						}
						if(waveRanking.IsInEnd()){
							// Once the ranking has finished animating in, it stays for 1 second,
							// or 1 / ANIM_HIGH_SPEED_RATE in high-speed mode, before animating
							// out.
							float seconds = 1.0f;
							if(m_IsAnimHighSpeed){
								seconds /= ANIM_HIGH_SPEED_RATE;
							}
							if(fTime_ > seconds){
								waveRanking.Out();
								SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_TEXT_OUT);
							}
						}
					}
					else{
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_TEXT_OUT);
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_TEXT_OUT:
				{
					appGameResultWindowView.UIMultiScoreWindow.UIRanking waveRanking = ui_multi_score.WaveRanking;
					if((waveRanking == null) || waveRanking.IsOutEnd()){
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_BEGIN);
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_BEGIN:
				{
					// Only active UI players get bonuses, and index i of that filtered array is
					// used as the row index into the wave's placings.
					if(m_WaveBonusIndex < m_WaveRankList.Count){
						//有効プレイヤーのみでやる
						appGameResultWindowView.UIMultiScoreWindow.UIPlayer[] players = ui_multi_score.Players;
						players = Array.FindAll(players, delegate(appGameResultWindowView.UIMultiScoreWindow.UIPlayer o) { return o.IsActive; });

						for(int i = 0; (players != null) && (i < players.Length); i++){
							//投了者かどうかチェック
							appGameParam.BattleInfo battle_info = appCommon.instance.battleInfo;
							if(battle_info != null){
								appGameParam.BattleInfo.PlayerResult result = battle_info.GetPlayerResult(players[i].PlayerId);
								// With battle info present, a player who has no result gets no
								// wave bonus.
								if(result == null){
									continue;
								}
							}

							WaveClearInfo wave_clear_info = (m_WaveBonusIndex < m_WaveRankList.Count) ? m_WaveRankList[m_WaveBonusIndex] : null;
							int[] ranks = (wave_clear_info != null) ? wave_clear_info.playerRanks : null;
							if((ranks != null) && (i < ranks.Length)){
								int rank = ranks[i];
								int waveExtendNum = 0;
								appCommonParam.Category category = appCommonParam.Category.GAME;
								// Placings 1 to 3 map to the game constants "wave_first",
								// "wave_second" and "wave_third". Any other placing still starts
								// the gauge, but with 0.
								switch (rank)
								{
									case 1: waveExtendNum = appCommonParam.GetConstInt(category, "wave_first");  break;
									case 2: waveExtendNum = appCommonParam.GetConstInt(category, "wave_second"); break;
									case 3: waveExtendNum = appCommonParam.GetConstInt(category, "wave_third");  break;
								}
								players[i].StartAddExtend(waveExtendNum, m_ContributeMax);
							}
						}
						// The wave index advances once per wave, not per player. When every wave
						// is already used, this phase goes straight on to the gauge phase.
						m_WaveBonusIndex++;
					}
					SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_EXTEND);
					// The looping gauge sound started here is stopped when IsExtendEnd reports
					// that every gauge has finished.
					appSoundManager.instance.PlaySE("resultGauge", 1.0f, true);
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_EXTEND:
					if(ui_multi_score.IsExtendEnd()){
						appSoundManager.instance.StopSE("resultGauge");
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_WAIT);
					}
					break;
				case appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_WAIT:
				{
					float seconds = 1.5f;
					if(m_IsAnimHighSpeed){
						seconds = 0.75f;
					}
					if(fTime_ > seconds){
						//撃破ボーナスが終わっていなければ次のを表示する
						if(m_WaveBonusIndex >= m_WaveRankList.Count){
							SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE_TEXT_IN);
						}
						else{
							SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_WAVE_BONUS_TEXT_IN);
						}
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE_TEXT_IN:
				{
					appGameResultWindowView.UIMultiScoreWindow.UIRanking contribute = ui_multi_score.Contribute;
					if(contribute != null){
						// The contribution ranking is built from the boss-damage percentages
						// computed in SetupContribute.
						contribute.SetRanking(GetRankingFromContribute(m_StaringPlayers, m_BossScores));
						contribute.In();
						if(m_BossScores != null && m_OwnIndex < m_BossScores.Length){
							List<int> score_temp = new List<int>();
							score_temp.AddRange(m_BossScores);	//後で自分がどの順位で入っているかを調べるため一時的にコピー
							// Scores are sorted from highest to lowest and the local player's
							// 0-based position is looked up. A position of 0 or 1 plays
							// "resultWindows01". Example: [74, 24, 0] with own index 1 gives
							// position 1.
							score_temp.Sort((int a, int b) => { return (b - a); });
							int own_rank = score_temp.FindIndex((int o) => { return o == m_BossScores[m_OwnIndex]; });
							string se_str = ((own_rank <= 1) ? "resultWindows01" : "resultWindows23");
							appSoundManager.instance.PlaySE(se_str);
						}
					}
					SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE_TEXT_WAIT);
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE_TEXT_WAIT:
				{
					appGameResultWindowView.UIMultiScoreWindow.UIRanking contribute = ui_multi_score.Contribute;
					if((contribute == null) || contribute.IsInEnd()){
						float seconds = 1.0f;
						if(m_IsAnimHighSpeed){
							seconds = 0.5f;
						}
						if(fTime_ > seconds){
							if(contribute != null){ contribute.Out(); }
							SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE_TEXT_OUT);
						}
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE_TEXT_OUT:
				{
					appGameResultWindowView.UIMultiScoreWindow.UIRanking contribute = ui_multi_score.Contribute;
					if((contribute == null) || contribute.IsOutEnd()){
						appGameResultWindowView.UIMultiScoreWindow.UIPlayer[] players = ui_multi_score.Players;
						// Every UI player, active or not, gets the boss percentage at the same
						// index as its gauge extension.
						for(int i = 0; i < players.Length; i++){
							players[i].StartAddExtend(m_BossScores[i], m_ContributeMax);
						}
						ui_multi_score.StartContribute();
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE);
						appSoundManager.instance.PlaySE("resultGauge", 1.0f, true);
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE:
					if(ui_multi_score.IsExtendEnd()){
						appSoundManager.instance.StopSE("resultGauge");
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE_WAIT);
					}
					break;
				case appGameResultWindowView.Phase.MULTI_SCORE_CONTRIBUTE_WAIT:
				{
					float seconds = 1.5f;
					if(m_IsAnimHighSpeed){
						seconds /= ANIM_HIGH_SPEED_RATE;
					}
					if(fTime_ > seconds){
						//誰かが生存しているか
						bool is_alive = false;
						appGameParam.BattleInfo battle_info = appCommon.instance.battleInfo;
						if(battle_info != null){
							// The loop stops at the first valid player whose result shows dead at
							// 0 or below. Players without a result leave the flag unchanged.
							for(int i = 0; i < m_ValidPlayers.Count; i++){
								appGameParam.BattleInfo.PlayerResult result = battle_info.GetPlayerResult(m_ValidPlayers[i].GetId());
								if(result != null){
									is_alive = ((result.dead <= 0));
								}

								if(is_alive){
									break;
								}
							}
						}
						// The no-death section runs only when someone survived; otherwise the flow
						// goes straight to last attack.
						if(is_alive){
							SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH_TEXT_IN);
						}
						else{
							SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_TEXT_IN);
						}
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH_TEXT_IN:
				{
					appGameResultWindowView.UIMultiScoreWindow.UINoDeath noDeath = ui_multi_score.NoDeath;
					if(noDeath != null){
						noDeath.In();
						appSoundManager.instance.PlaySE("resultWindows01");
					}
					SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH_TEXT_WAIT);
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH_TEXT_WAIT:
				{
					appGameResultWindowView.UIMultiScoreWindow.UINoDeath noDeath = ui_multi_score.NoDeath;
					if((noDeath == null) || noDeath.IsInEnd()){
						float seconds = 1.0f;
						if(m_IsAnimHighSpeed){
							seconds = 0.5f;
						}
						if(fTime_ > seconds){
							if(noDeath != null){ noDeath.Out(); }
							SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH_TEXT_OUT);
						}
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH_TEXT_OUT:
				{
					appGameResultWindowView.UIMultiScoreWindow.UINoDeath noDeath = ui_multi_score.NoDeath;
					if((noDeath == null) || noDeath.IsOutEnd()){
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH);
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH:
				{
					appGameResultWindowView.UIMultiScoreWindow.UIPlayer[] players = ui_multi_score.Players;
					players = Array.FindAll(players, delegate(appGameResultWindowView.UIMultiScoreWindow.UIPlayer o) { return o.IsActive; });

					appGameParam.BattleInfo battle_info = appCommon.instance.battleInfo;
					if(battle_info != null){
						for(int i = 0; (players != null) && (i < players.Length); i++){
							appGameParam.BattleInfo.PlayerResult result = battle_info.GetPlayerResult(players[i].PlayerId);
							// A missing result counts as dead, so that player gets no no-death
							// bonus.
							bool is_dead = (result != null) ? (result.dead > 0) : true;
							if(!is_dead){
								//生存者にボーナスをつける
								appStageParam.QuestData quest_data = appCommon.instance.battleInfo.questData;
								if(quest_data != null){
									int no_death_bonus = quest_data.GetNoDeathBonus();
									players[i].StartAddExtend(no_death_bonus, m_ContributeMax);
								}
							}
						}
					}
					SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH_WAIT);
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_NO_DEATH_WAIT:
				{
					float seconds = 1.5f;
					if(m_IsAnimHighSpeed){
						seconds /= ANIM_HIGH_SPEED_RATE;
					}
					if(fTime_ > seconds){
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_TEXT_IN);
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_TEXT_IN:
				{
					appGameResultWindowView.UIMultiScoreWindow.UILastAttack lastAttack = ui_multi_score.LastAttack;
					if(lastAttack != null){
						lastAttack.In();
						//自分がラストアタックしたかどうかを調べる
						bool isOwnLastAttack = false;
						appGameResultWindowView.UIMultiScoreWindow.UIPlayer[] players = ui_multi_score.Players;
						for(int i = 0; (players != null) && (i < players.Length); i++){
							// The UI player whose id matches m_LastAttacker is marked. The
							// "resultWindows01" sound plays only when that is the local player's
							// index.
							if(players[i].PlayerId == m_LastAttacker){
								ui_multi_score.LastAttack.SetPlayer(i);
								isOwnLastAttack = (m_OwnIndex == i);
							}
						}
						string se_str = isOwnLastAttack ? "resultWindows01" : "resultWindows23";
						appSoundManager.instance.PlaySE(se_str);
					}
					SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_TEXT_WAIT);
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_TEXT_WAIT:
				{
					appGameResultWindowView.UIMultiScoreWindow.UILastAttack lastAttack = ui_multi_score.LastAttack;
					if((lastAttack == null) || lastAttack.IsInEnd()){
						float seconds = 1.0f;
						if(m_IsAnimHighSpeed){
							seconds /= ANIM_HIGH_SPEED_RATE;
						}
						if(fTime_ > seconds){
							if(lastAttack != null){ lastAttack.Out(); }
							SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_TEXT_OUT);
						}
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_TEXT_OUT:
				{
					appGameResultWindowView.UIMultiScoreWindow.UILastAttack baseUI = ui_multi_score.LastAttack;
					if((baseUI == null) || baseUI.IsOutEnd()){
						appGameResultWindowView.UIMultiScoreWindow.UIPlayer[] players = ui_multi_score.Players;
						for(int i = 0; (players != null) && (i < players.Length); i++){
							if(players[i].PlayerId == m_LastAttacker){
								// The "last_attack" game constant is added as a gauge extension
								// for the matching player only.
								players[i].StartAddExtend(appCommonParam.GetConstInt(appCommonParam.Category.GAME, "last_attack"), m_ContributeMax);
							}
						}
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK);
						appSoundManager.instance.PlaySE("resultGauge", 1.0f, true);
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK:
					if(ui_multi_score.IsExtendEnd()){
						appSoundManager.instance.StopSE("resultGauge");
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_WAIT);
					}
					break;
				case appGameResultWindowView.Phase.MULTI_SCORE_LAST_ATTACK_WAIT:
				{
					float seconds_ = 1.5f;
					if(m_IsAnimHighSpeed){
						seconds_ /= ANIM_HIGH_SPEED_RATE;
					}
					if(fTime_ > seconds_){
						int contribute_rank;
						// The final rank is fixed from the local index, the valid player count and
						// RANK_BONUS, and contribute_rank is returned through the out parameter.
						// It is then shown together with m_OwnRank, and the details panel gets the
						// same wave and contribution rankings used above.
						ui_multi_score.FixRank(m_OwnIndex, m_ValidPlayers.Count, RANK_BONUS, out contribute_rank);
						ui_multi_score.DispRank();
						ui_multi_score.DispScoreText(m_OwnRank, contribute_rank);
						ui_multi_score.SetupDetails(m_ValidPlayers, m_StaringPlayers, m_WaveRankList, 
							GetRankingFromContribute(m_StaringPlayers, m_BossScores), m_LastAttacker);
						string se_str = (m_OwnRank == 1) ? "Jingle_result01" : "Jingle_result23";
						appSoundManager.instance.PlaySE(se_str);
						SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_END);
					}
				}
				break;
				case appGameResultWindowView.Phase.MULTI_SCORE_END:
					ui_multi_score.AppearButtons();

					// Resetting the interval to 0 lets the first firework fire on the next frame
					// when the local player is ranked first.
					m_FireWorksIntv = 0f;

					SetPhase(appGameResultWindowView.Phase.MULTI_SCORE_END_WAIT);
					break;
				case appGameResultWindowView.Phase.MULTI_SCORE_END_WAIT:
				{
					if(m_OwnRank == 1 && state.time > m_FireWorksIntv)
					{
						if(m_FireWorksPivots == null)
						{
							m_FireWorksPivots = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "FireWorksPivots", true);
						}

						if(m_FireWorksPivots != null)
						{
							// A random pivot child is chosen. The integer Random.Range(1, 3) gives
							// a gap of 1 or 2 seconds. Resetting state.time makes the gap count
							// from this firework.
							int index = UnityEngine.Random.Range(0, m_FireWorksPivots.transform.childCount);
							Transform basePos = m_FireWorksPivots.transform.GetChild(index);
							if(basePos != null)
							{
								appUiEffectFactory.Create("UI_result_firework", basePos.transform, true);
								appSoundManager.instance.PlaySE("resultFireworks");

								m_FireWorksIntv = UnityEngine.Random.Range(1,3);


								state.time = 0f;
							}
						}
					}

					//送信してあるタッチイベントの種類がRESULT_NEXTだった時にそのデータを同時に送らないタイミングがあるので応急処置
					if(appCommon.instance.roundPlay.IsPlay()){
						this.touchEvent.Send(appGameResultWindowView.TouchEvent.MULTI_SCORE_NEXT);
					}
				}
				break;
			}
		}
		catch(Exception e){
			appDebugMenu.LogError(e.ToString());
		}
	}

	/// <summary>
	/// ステートマルチスコア：終了
	/// </summary>
	void StateMultiScore_End(sysStateMachine state)
	{
		OnInputDisable();
	}

	/// <summary>
	/// ステートスコア：開始
	/// </summary>
	void StateScore_Begin(sysStateMachine state)
	{
		ResetButtonSE();

		// The single score window uses the second window key and opens in the same way as the
		// multi-score window.
		NGUIWindowBase window = Window.Activate(appGameResultWindowView.WINDOW_KEYS[1]);
		if(window != null){
			if(window.IsOpened()){
				OnInputEnable();
			}
			else{
				window.AddEvent(NGUIWindowBase.EVENT_OPENED, (NGUIWindowBase.EventDesc desc) => {
					OnInputEnable();
				});
			}
			NGUITweenList.Group group = window.tweenList.GetGroup((int)appGameResultWindowView.UIScoreWindow.UIID.WINDOW_IN);
			if(group != null){
				group.Play(true, true);
			}
		}

		UIButton ScoreNextButton = m_BtnContainer.GetSearchButton("Btn_ScoreBg");
		if(ScoreNextButton != null){
			// The background Next button stays disabled until SCORE_END has waited at least one
			// second.
			ScoreNextButton.isEnabled = false;
		}

		m_IsAnimHighSpeed = false;

		SetPhase(appGameResultWindowView.Phase.SCORE_START);
	}

	/// <summary>
	/// ステートスコア：メイン
	/// </summary>
	void StateScore_Main(sysStateMachine state)
	{
		float fTime_ = state.time;

		switch(m_Phase){
			case appGameResultWindowView.Phase.SCORE_START:
                // Nothing is animated here; the phase only passes straight to the timed wait.
                SetPhase(appGameResultWindowView.Phase.SCORE_END);
				break;
			case appGameResultWindowView.Phase.SCORE_END:
			{
				if(fTime_ >= 1.0f){

					//Nextボタン有効化
					UIButton ScoreNextButton = m_BtnContainer.GetSearchButton("Btn_ScoreBg");
					if(ScoreNextButton != null){
						ScoreNextButton.isEnabled = true;
					}
					SetPhase(appGameResultWindowView.Phase.SCORE_END_WAIT);
				}
			}
			break;
			case appGameResultWindowView.Phase.SCORE_END_WAIT:
				//送信してあるタッチイベントの種類がRESULT_NEXTだった時にそのデータを同時に送らないタイミングがあるので応急処置
				if(appCommon.instance.roundPlay.IsPlay()){
					this.touchEvent.Send(appGameResultWindowView.TouchEvent.SCORE_NEXT);
				}
				break;
		}

	}

	/// <summary>
	/// ステートスコア：終了
	/// </summary>
	void StateScore_End(sysStateMachine state)
	{
		OnInputDisable();

		// Exceptions from switching to the home background are discarded, so ending the state
		// always finishes.
		if(m_IsUserHomeBG){
			try{
				ChangeBGHome();
			}
			catch(Exception){}
		}
	}
	/// <summary>
	/// ステート戦闘結果詳細：開始
	/// </summary>
	void StateRewardDetail_Begin(sysStateMachine state)
	{
		ResetButtonSE();

		// ウィンドウ表示
		NGUIWindowBase window = Window.Activate(appGameResultWindowView.WINDOW_KEYS[2]);
		if(window != null){
			if(window.IsOpened()){
				OnInputEnable();
			}
			else{
				window.AddEvent(NGUIWindowBase.EVENT_OPENED, (NGUIWindowBase.EventDesc desc) => {
					OnInputEnable();
				});
			}
			NGUITweenList.Group group = window.tweenList.GetGroup((int)appGameResultWindowView.UIRewardDetailWindow.UIID.WINDOW_IN);
			if(group != null){
				group.Play(true, true);
			}
		}

		// NEXTボタンを無効に
		UIButton rewardNextButton = m_BtnContainer.GetSearchButton("Btn_RewardDetailNext");
		if(rewardNextButton != null){
			rewardNextButton.isEnabled = false;
		}

		m_IsAnimHighSpeed = false;

		// An S speed-clear rank plays its own sound before the detail animations start.
		if(appPlayerPrefs.clearRank == appCommonParam.SpeedClearRank.S){
			appSoundManager.instance.PlaySE("sSRank");
		}

		// 各アニメーション実行開始
		SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_START);

		float bestClearTime = appPlayerPrefs.bestClearTime;
		bool isNewRecord = false;
		// A new record is checked only when a best time is stored (above 0), the battle is not
		// multiplayer and there were no continues.
		if(bestClearTime > 0.0f){
			appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
			if(battleInfo != null && !battleInfo.isMultiPlay && battleInfo.continueNum <= 0){
				float prevBestTime = appPlayerPrefs.bestClearTimePrev;
				// Times are compared in hundredths of a second, floored. Example: 83.456 against a
				// previous 84.0 gives 8345 and 8400, a difference of 55, so it is a new record.
				// Equal hundredths are not a record.
				int currentValue = Mathf.FloorToInt(bestClearTime * 100f);
				int prevValue = Mathf.FloorToInt(prevBestTime * 100f);
				int diff = prevValue - currentValue;
				isNewRecord = diff > 0;
			}
		}
		if (m_UI != null && m_UI.RewardDetailWindow != null)
		{
			m_UI.RewardDetailWindow.SetupNewRecord(isNewRecord);
			m_UI.RewardDetailWindow.BeginDirection();
		}
		// Setting the best time to -1 makes the check above fail on a later pass until a new time
		// is stored.
		appPlayerPrefs.bestClearTime = -1f;
	}
}
