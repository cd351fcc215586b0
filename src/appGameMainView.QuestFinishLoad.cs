/*
 * Builds the quest-finish request from the finished battle and handles its reply, then runs the
 * load phases that prepare a battle before it starts. RequestApiQuestFinish and CalcLuckBonus read
 * the shared appCommon.instance.battleInfo and the team manager's players. The load path lives in
 * StateLoad_Main, which runs each frame and branches on GetPhase(). It goes from quest lookup
 * through the prepare, adjust and start API phases, then stage data decoding, stage, gimmick,
 * character and UI loading. Inside a phase, state.proc counts its sub-steps. A resumed battle
 * skips the API phases and goes straight to stage data, and StateLoad_End restores its saved
 * player state.
 */
using UnityEngine;

public partial class appGameMainView : sysViewBase
{
	// ==============================================================
	// function
	// ==============================================================

	// バトル終了・リザルト情報取得処理
	protected void RequestApiQuestFinish(appNetElm_QuestFinish.Request.FinishStatus resultType)
	{
		appNetElm_QuestFinish.Request requestParam = new appNetElm_QuestFinish.Request();
		requestParam.user_quest_id			= appCommon.instance.battleInfo.userQuestId;
		requestParam.status					= resultType;
		requestParam.continue_cnt			= appCommon.instance.battleInfo.continueNum;
		// The reported crystal count sums the regular crystals and the crystals gained from
		// shards.
		requestParam.crystal_cnt			= appCommon.instance.battleInfo.crystalReg + appCommon.instance.battleInfo.crystalFromShardCntReg;
		requestParam.drop_items				= appCommon.instance.battleInfo.getItems;
		requestParam.clear_time				= (float)appCommon.instance.battleInfo.timer;

		appGameParam.BattleInfo.PlayerResult[] results = appCommon.instance.battleInfo.playerResults;
		// When there are no player results, finish_users, the contribution fields and parties stay
		// at their defaults.
		if (results != null && results.Length > 0)
		{
			System.Collections.Generic.List<appNetworkElement.DataSendFinishUser> finishUsers = new System.Collections.Generic.List<appNetworkElement.DataSendFinishUser>();
			long hostPlayerId = 0;
			// Defaults used if the local user is not among the results: rank 1 and zero
			// contribution.
			int contributeRank = 1;
			int contribute = 0;
			foreach (appGameParam.BattleInfo.PlayerResult result in results)
			{
				if (result == null)
				{
					continue;
				}

				appTeamPlayer player = appTeamManager.instance.GetPlayer(result.id);
				if (player != null)
				{
					if (player.isMasterClient)
					{
						hostPlayerId = player.GetUserId();
					}

					appStageParam.QuestData questData = appCommon.instance.battleInfo.questData;
					finishUsers.Add(new appNetworkElement.DataSendFinishUser(player.GetUserId(), player.GetContributeRank(questData)));

					// Only the entry whose user id matches the saved local user id supplies the
					// local rank and contribution.
					if (player.GetUserId() == appPlayerPrefs.GetUserId())
					{
						contributeRank = player.GetContributeRank(questData);
						contribute = player.GetContribute(questData);
					}
				}
			}

			if (finishUsers.Count > 0)
			{
				// Moves the host's entry to the front of the list. If the host is already first
				// (index 0) or was not found (-1), nothing is swapped; for example, host at index
				// 2 of 3 swaps with index 0.
				int hostUserIndex = finishUsers.FindIndex(
					(appNetworkElement.DataSendFinishUser o) =>
					{
						return o.user_id == hostPlayerId;
					});
				if (0 < hostUserIndex && hostUserIndex < finishUsers.Count)
				{
					appNetworkElement.DataSendFinishUser temp = finishUsers[0];
					finishUsers[0] = finishUsers[hostUserIndex];
					finishUsers[hostUserIndex] = temp;
				}
			}

			if (finishUsers.Count > 0)
			{
				requestParam.finish_users = finishUsers.ToArray();
			}

			requestParam.contribute_rank = contributeRank;
			// Contribution points are sent only in multiplayer; solo play always reports 0.
			if (appCommon.instance.battleInfo.isMultiPlay)
			{
				requestParam.contribute_point = contribute;
			}
			else
			{
				requestParam.contribute_point = 0;
			}

			System.Collections.Generic.List<appNetworkElement.DataSendParty> dataPartyInfo = GetPartyInfo();
			requestParam.parties = dataPartyInfo.ToArray();
		}

		appNetElm_QuestFinish param = new appNetElm_QuestFinish(requestParam);

		// Closes the loading indicator once the connection ends, whether it succeeded or failed.
		param.OnCnctEnd = () =>
		{
			if (NGUILoading.HasInstance())
			{
				NGUILoading.Destroy();
			}
		};

		// A maintenance-count mismatch is not treated as a failure. It sets
		// m_IsReceivedMaintenance and runs the success handler so the finish flow still completes.
		param.OnError = (appNetworkElement elm) =>
		{
			if (elm != null)
			{
				appNetworkElement.ResponseCommon res = param.GetResponse<appNetworkElement.ResponseCommon>();
				if (res != null)
				{
					if (res.resultStatus == appNetwork.ResultStatus.DIFFERENT_MAINTENANCE_COUNT)
					{
						m_IsReceivedMaintenance = true;

						// param.OnSuccess is read when the error occurs, not when this handler is
						// built, so it finds the handler assigned below.
						if (param.OnSuccess != null)
						{
							param.OnSuccess(elm);
						}
					}
				}
			}
		};

		param.OnSuccess = (appNetworkElement elm) =>
		{
			appNetElm_QuestFinish.Response res = param.GetResponse<appNetElm_QuestFinish.Response>();
			if (res != null)
			{
				// Copies the server's result data into the player prefs before SavePlayer persists
				// it.
				appPlayerPrefs.playerData = res.user;
				appPlayerPrefs.questExp = res.experience;
				appPlayerPrefs.buddyPoints = res.kizuna_points;
				appPlayerPrefs.shineResult = res.shine_result;
				appPlayerPrefs.gotBonus = res.got_bonuses;
				appPlayerPrefs.bestClearTime = res.best_clear_time;
				appPlayerPrefs.clearTime = res.clear_time;
				appPlayerPrefs.clearRank = res.speed_clear_rank;
				appPlayerPrefs.SetCharaData(res.user_chars);

				appPlayerPrefs.SavePlayer();

				bool isAutoMode = appCommon.instance.IsAutoMode();
				// The option file is saved only when the stored auto-play flag differs from the
				// current mode.
				if (appPlayerPrefs.isAutoPlay != isAutoMode)
				{
					appPlayerPrefs.isAutoPlay = isAutoMode;
					appPlayerPrefs.SaveOption();
				}

				if (resultType == appNetElm_QuestFinish.Request.FinishStatus.CLEAR)
				{
					if (appCommon.instance.IsTutorial() && appMAT.HasInstance)
					{
						appMAT.Instance.CallEvent(appMAT.CallEventType.TUTORIAL_COMPLETE);
					}

					//スピードハンター達成報酬表示のためにベストタイム更新
					appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
					// Reads the previous best time before SetStageClearData replaces the stored
					// clear data, so the speed-clear reward can compare old and new times.
					appStageParam.QuestData data = (battleInfo != null) ? battleInfo.questData : null;
					if (data != null)
					{
						appPlayerPrefs.bestClearTimePrev = appEventParam.GetClearTime(data.GetStageId(), data.GetIdToLong(), battleInfo.isMultiPlay);
					}

					appEventParam.SetStageClearData(res.user_quest_group);

					// The stage-clear event is sent only for solo play and only when
					// CheckEventStageClear accepts the quest.
					if (!appCommon.instance.battleInfo.isMultiPlay && appMAT.HasInstance && appMAT.Instance.CheckEventStageClear(appCommon.instance.battleInfo.questData))
					{
						appMAT.Instance.CallEventForStageCleared(appCommon.instance.battleInfo.questData);
					}
				}
			}

			SetPhase(Phase.END_WAIT);
			if (resultType == appNetElm_QuestFinish.Request.FinishStatus.CLEAR)
			{
				// Only a clear marks the local player as having called the finish API.
				appTeamManager.localPlayer.SetState(appTeamPlayer.State.CALL_FINISH_API);
			}
		};

		appNetwork.instance.RequestAdd(param);

		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("connecting", true);
		}

		SetPhase(Phase.END_API_WAIT);
	}

	// ラックボーナス算出
	protected bool CalcLuckBonus()
	{
		// Works out each player's share of luck-bonus crystals, creates a treasure box for each
		// result that has crystals or bonus items, and opens the luck-bonus display. It returns
		// true and sets END_CLOSE_LUCK_BONUS when at least one box was made. Otherwise it returns
		// false and sets END_TREASURE_ERASE; an empty player list or empty results also do this.
		System.Collections.Generic.List<appTeamPlayer> players = appTeamManager.instance.GetPlayerList();
		if (players == null || players.Count <= 0)
		{
			SetPhase(Phase.END_TREASURE_ERASE);
			return false;
		}
		int crystalShardMax = appCommon.instance.battleInfo.crystalShardMax;

		// プレイヤードロップ欠片
		System.Collections.Generic.Dictionary<int, int> crystalShardDrops = new System.Collections.Generic.Dictionary<int, int>();
		int  crystalSharedTotal = 0;
		for (int p = 0; p < players.Count; p++)
		{
			appTeamPlayer player = players[p];
			if (player == null) {
				continue;
			}
			appTeamPlayer.Desc desc = player.desc;
			if (desc != null)
			{
				// Each player's team luck becomes a shard count, keyed by player id and added to
				// the running total.
				int crystalShared = CalcLuckToSharedCrystal(desc.GetTeamLuck());
				crystalShardDrops.Add(player.GetId(), crystalShared);
				crystalSharedTotal += crystalShared;
			}
		}
		// When the summed shares fall short of crystalShardMax, the shortfall is spread one shard
		// per player in key order. Each player gains at most one: max 5, total 3 over three
		// players gives excess 2, so the first two keys get +1.
		if (crystalShardMax > crystalSharedTotal)
		{
			int excess = crystalShardMax - crystalSharedTotal;
			int update = 0;
			System.Collections.Generic.List<int> keys = new System.Collections.Generic.List<int>(crystalShardDrops.Keys);
			foreach (int key in keys)
			{
				int crystalShared = 0;
				if (crystalShardDrops.TryGetValue(key, out crystalShared))
				{
					crystalShardDrops[key] = crystalShared + 1;
					update += 1;
					if (update >= excess)
					{
						break;
					}
				}
			}
		}

		appGameParam.BattleInfo.PlayerResult[] results = appCommon.instance.battleInfo.playerResults;
		if (results == null || results.Length <= 0)
		{
			SetPhase(Phase.END_TREASURE_ERASE);
			return false;
		}

		// ドロップの宝箱生成
		int dropBoxMax = 0;
		// The index p of each result picks its box position through CalcTreasurePos, so a box's
		// position follows its player's place in the results.
		for (int p = 0; p < results.Length; p++)
		{
			appGameParam.BattleInfo.PlayerResult pr = results[p];
			if (pr == null) {
				continue;
			}
			appTeamPlayer player = appTeamManager.instance.GetPlayer(pr.id);
			if (player == null)
			{
				continue;
			}

			int crystalShared = 0;
			// Results whose player got no entry in the shard dictionary (for example, a null desc)
			// get no box.
			if (!crystalShardDrops.TryGetValue(player.GetId(), out crystalShared))
			{
				continue;
			}
			appGimmickTreasureBox box = null;
			Vector3 pos = CalcTreasurePos(p);

			// 共有クリスタル
			if (crystalShared > 0)
			{
				// A box is created lazily, the first time crystals or items need one, so each
				// result has at most one box and dropBoxMax counts the boxes made.
				if (box == null)
				{
					box = CreateTreasureBox(pos);
					dropBoxMax++;
				}
				if (box != null)
				{
					box.AddDropParamCrystalShared(crystalShared);
				}
			}

			// アイテム
			appNetworkElement.DataLuckBonus luckBonus;
			long userId = player.GetUserId();
			ExitGames.Client.Photon.LoadBalancing.Player netPlayer = player.GetNetworkPlayer();
			if (netPlayer != null)
			{
				// The network player's id, when there is one, replaces the local user id for the
				// luck-bonus lookup.
				userId = appPhotonUtil.GetUserId(netPlayer);
			}

			if (appCommon.instance.battleInfo.TryGetLuckBonus(userId, out luckBonus))
			{
				if (luckBonus.items != null && luckBonus.items.Length > 0)
				{
					if (box == null)
					{
						box = CreateTreasureBox(pos);
						dropBoxMax++;
					}
					if (box != null)
					{
						box.AddDropParamFromItemParam(luckBonus.items);
					}
				}
			}

			if (box != null)
			{
				// Only boxes that were actually created are marked to force the dummy crystal.
				box.IsForceDummyCrystal = true;
			}
		}

		// ラックボーナス表示
		if (dropBoxMax > 0)
		{
			// The display receives the final shard counts, including any shortfall shares added
			// above.
			OpenLuckBonus(crystalShardDrops, appTeamManager.instance.GetPlayerList());
			SetPhase(Phase.END_CLOSE_LUCK_BONUS);
			return true;
		}
		else
		{
			SetPhase(Phase.END_TREASURE_ERASE);
			return false;
		}
	}

	/// <summary>
	/// Reports whether a solo run without continues on a non-bonus quest beat m_RecordTime, and
	/// opens the new-record display if so. For example, a timer of 42.5 against a record of 50
	/// opens it and returns true.
	/// </summary>
	private bool CalcNewRecord()
	{
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
		if (battleInfo == null)
		{
			return false;
		}

		if (battleInfo.isMultiPlay)
		{//複数プレイの時は無効
			return false;
		}

		if (battleInfo.questData != null && battleInfo.questData.IsBonus())
		{//ボーナスステージは無効
			return false;
		}

		if (battleInfo.continueNum > 0)
		{//コンティニューしていたら無効
			return false;
		}

		appStageParam.QuestData quest = battleInfo.questData;
		if (quest == null)
		{
			return false;
		}

		appEventParam.ClearInfo.RecordTimes records = appEventParam.GetClearTimes(quest.GetStageId());
		bool newRecord = ((float)battleInfo.timer < m_RecordTime);
		if (newRecord)
		{
			// Counts as a first clear when there are no stored records or the record time is the
			// not-cleared value; the display gets the negation, meaning a previous record existed.
			bool isFirstClear = (records == null || appEventParam.ClearInfo.RecordTimes.IsNotClear(m_RecordTime));
			OpenNewRecord((float)battleInfo.timer, m_RecordTime, !isFirstClear);
			return true;
		}
		return false;
	}

	private void OpenSystemWindowOnMaintenance()
	{
		// Shows an OK-only dialog about new data, with a built-in fallback text when no localized
		// message exists. Both closing and confirming return to the title scene.
		NGUIWindowBase wnd = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if (wnd != null)
		{
			// OKボタン
			string textOk = "OK";
			if (appLocalMessageParam.isValid)
			{
				textOk = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}

			// 新しいデータの更新がありました
			string textTitle = string.Empty;
			string textDesc = "新しいデータの更新があります";
			appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.ERROR, "System", "exist_new_data");
			if(msgSet != null)
			{
				textTitle = msgSet.GetString("title");
				textDesc  = msgSet.GetString("desc");
			}
			appSystemWindow.SetTitleText(textTitle);
			appSystemWindow.SetMessageText(textDesc);

			wnd.valueList.SetField("ok", textOk);

			wnd.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
			{
				sysSceneManager.instance.current.PushScene("title");
				
				appSystemWindow.Destroy();
			});

			// The close button is hidden, so the user can only leave through OK.
			wnd.SetChildActive("Close", false);

			wnd.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate(NGUIWindowBase.EventDesc desc)
			{
				sysSceneManager.instance.current.PushScene("title");

				appSystemWindow.instance.Disactivate();
			});
		}
	}

	// バージョンアップダイアログを開く
	private void OpenSystemWindowOnVersionup()
	{
		// Same flow as the maintenance dialog, but uses the new-app message set and its own
		// fallback title and text.
		NGUIWindowBase wnd = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
		if (wnd != null)
		{
			// OKボタン
			string textOk = "OK";
			if (appLocalMessageParam.isValid)
			{
				textOk = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}

			// 新しいバージョンが公開されました
			string textTitle = "バージョンアップ";
			string textDesc = "新しいバージョンが公開されました。\nタイトルに戻ります";
			appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.ERROR, "System", "exist_new_app");
			if(msgSet != null)
			{
				textTitle = msgSet.GetString("title");
				textDesc  = msgSet.GetString("desc");
			}
			appSystemWindow.SetTitleText(textTitle);
			appSystemWindow.SetMessageText(textDesc);

			wnd.valueList.SetField("ok", textOk);

			wnd.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
			{
				sysSceneManager.instance.current.PushScene("title");

				appSystemWindow.Destroy();
			});

			wnd.SetChildActive("Close", false);

			wnd.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate(NGUIWindowBase.EventDesc desc)
			{
				sysSceneManager.instance.current.PushScene("title");

				appSystemWindow.instance.Disactivate();
			});
		}
	}

	// 天候変化ダイアログを開く
	private NGUIWindowBase OpenSystemWindowOnChangedWeather()
	{
		// Yes/no dialog for a weather change. Yes reloads the weather pattern and goes back to
		// START_API to retry the start request; No returns home. The window is returned so the
		// caller can keep it.
		NGUIWindowBase wnd = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);
		if (wnd != null)
		{
			appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.ERROR, "System", "error019");
			if (msgSet != null)
			{
				wnd.valueList.SetField("Title", msgSet.GetString("title"));
				wnd.valueList.SetField("Msg", msgSet.GetString("desc"));
			}

			wnd.SetChildActive("Close", false);

			wnd.AddEvent(NGUIWindowBase.EVENT_YES, delegate(NGUIWindowBase.EventDesc desc)
			{
				SetCurrentWeather();
				SetPhase(Phase.START_API);
				appSystemWindow.instance.Disactivate();
			});

			wnd.AddEvent(NGUIWindowBase.EVENT_NO, delegate(NGUIWindowBase.EventDesc desc)
			{
				PushSceneHome();
				appSystemWindow.instance.Disactivate();
			});
		}
		return wnd;
	}

	private void SetCurrentWeather()
	{
		// Resets the weather pattern to NONE, then sets the first open weather event found for the
		// quest's stage category. Categories other than the four listed, or no weather event,
		// leave it at NONE.
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
		if (battleInfo != null)
		{
			// The reset comes first so an earlier pattern does not survive when no weather event
			// is open now.
			battleInfo.SetWeatherPatternId(appCommonParam.WeatherPatternId.NONE);

			appStageParam.Data sub = battleInfo.questData.GetData();
			if (sub != null)
			{
				appEventParam.EventInfo ev = null;

				switch (sub.GetCategory())
				{
				case appCommonParam.StageCategory.NORMAL:
					ev = appEventParam.GetNormalValue( sub.GetIdToInt() );
					break;
				case appCommonParam.StageCategory.EVENT:
					ev = appEventParam.GetEventValue( sub.GetIdToInt() );
					break;
				case appCommonParam.StageCategory.TICKET:
					ev = appEventParam.GetTicketValue( sub.GetIdToInt() );
					break;
				case appCommonParam.StageCategory.HARD:
					ev = appEventParam.GetHardValue( sub.GetIdToInt() );
					break;
				}

				if (ev != null)
				{
					appEventParam.Data[] openEvents = ev.openEvents;
					if (openEvents != null && openEvents.Length > 0)
					{ // 天候のエフェクトタイプを登録
						appEventParam.Data eventData = System.Array.Find(openEvents, (appEventParam.Data o) => o.isTypeWeather == true);
						if (eventData != null)
						{
							appCommon.instance.battleInfo.SetWeatherPatternId(eventData.GetWeatherType());
						}
					}
				}
			}
		}
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		SetPhase(Phase.LOAD_INIT);
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;

		appStageParam.QuestData questData = appCommon.instance.battleInfo.questData;
		// questData is read before LOAD_INIT may replace it; when it is null, a fixed default map
		// path is used.
		string mapName = "map/stage_69000000";
		if (questData != null) {
			mapName = "map/stage_" + questData.GetStageId();
		}

		switch (GetPhase())
		{
			case Phase.LOAD_INIT:
				// On resume, the saved map id, player descriptors and battle state are restored
				// before the quest is looked up, so the lookup below uses the saved map.
				if (m_ResumeInfo.isValid)
				{
					appCommon.instance.valueList.SetField("map", m_ResumeInfo.map_id);

					appTeamManager.instance.CallPlayer((appTeamPlayer player) =>
					{
						player.desc = new appTeamPlayer.Desc(m_ResumeInfo.player_desc);
					});

					battleInfo.Resume(m_ResumeInfo);

					sysMonoSingleton<sysSecurityLog>.instance.StartResume(m_ResumeInfo);
				}

				// マップ
				string stepLabelValueMap = appCommon.instance.valueList.GetFieldString("map");
				// A map field picks the quest by map id and records that map; otherwise the quest
				// comes from the quest field and mapId is cleared.
				if (!string.IsNullOrEmpty(stepLabelValueMap))
				{
					battleInfo.questData = appStageParam.GetQuestDataFromMapId(stepLabelValueMap);
					battleInfo.mapId = stepLabelValueMap;
				}
				else
				{
					battleInfo.questData = appStageParam.GetQuestData(appCommon.instance.valueList.GetFieldString("quest"));
					battleInfo.mapId = null;
				}

				// ラウンド設定
				appGameParam.RoundPlay roundPlayInfo = appCommon.instance.roundPlay;
				if (roundPlayInfo.IsPlay())
				{
					roundPlayInfo.SetQuestData(battleInfo.questData);
				}

				// クエスト準備API通信
				if (m_ResumeInfo.isValid)
				{
					SetPhase(Phase.LOAD_STAGEDATA);
				}
				else
				{
					SetPhase(Phase.PREPARE_API);
				}
				break;
			case Phase.PREPARE_API:
				StateLoad_RequestApiQuestPrepare(state);
				break;
			case Phase.PREPARE_API_WAIT:
				// This phase only guards against missing quest data; nothing in this method moves
				// it forward.
				if (string.IsNullOrEmpty(battleInfo.mapId) && battleInfo.questData == null)
				{
					// クエストデータは必ずあるはずなのでなかったらエラー
					appDebugMenu.LogError("クエストデータが存在しません");
                    PushSceneHome();
					return;
				}
				break;
			case Phase.ADJUST_API:
				// The adjust-time request runs only when the client and server clocks need it;
				// either path ends in CHECK_NEXTDAY.
				if (appNetworkUtil.CheckAbsoluteTimeAndClientTime())
				{
					appNetElm_AdjustTime param = new appNetElm_AdjustTime();

					param.OnCnctEnd = () =>
					{
						appUIUtil.CloseConnectingIcon();

						SetPhase(Phase.CHECK_NEXTDAY);
					};

					SetPhase(Phase.ADJUST_API_WAIT);
					appUIUtil.StartConnectingIcon();
					appNetwork.instance.RequestAdd(param);
				}
				else
				{
					SetPhase(Phase.CHECK_NEXTDAY);
				}
				break;
			case Phase.ADJUST_API_WAIT:
				break;
			case Phase.CHECK_NEXTDAY:
				// If a new day has passed, the game returns to the title screen instead of
				// preparing the quest.
				if (appPlayerPrefs.IsPassNewDay(true))
				{
					sysSceneManager.instance.current.PushScene("title", true);
					SetPhase(Phase.NONE);
				}
				else
				{
					RequestApiQuestPrepare();
					SetPhase(Phase.PREPARE_API_WAIT);
				}
				break;
			case Phase.START_API:
				StateLoad_RequestApiQuestStart(state);
				break;
			case Phase.START_API_WAIT:
				break;
			case Phase.LOAD_STAGEDATA:
				switch (state.proc)
				{
					case 0:
						// バトル開始時の状態を保存
						if (!m_ResumeInfo.isValid)
						{
							appCommon.instance.battleInfo.TakeBackup();
						}

						// ステージ情報取得
						appTeamManager.instance.CallTeam((appTeam team) => {
							// Clears every team's resource before the map asset loads, so old data
							// is not left in place.
							team.SetResource(null);	// リソース初期化
						});
						appAsset.loader.Load(mapName);
						state.proc++;
						break;
					case 1:
						// This step repeats each frame until the loader is idle and the map's
						// loaded info is available.
						if (appAsset.loader.IsBusy()) {
							break;
						}
						sysAssetLoader.LoadedInfo info = appAsset.loader.GetLoadedInfo(mapName);
						if (info != null)
						{
							// Array-binary maps and JSON maps are decoded on a worker thread. If
							// no thread job is returned, the binary path leaves the resource null
							// and the JSON path uses whatever the thread object holds.
							if (appAsset.loader.GetFileTag(info) == ArrayUtil.TAG_ARRAYBIN)
							{
								sysDebugMenu.LogGreen("stage_map decode > array binary");
								m_ThreadJob = ArrayUtil.DictionaryDecodeThread("map", info.byteArray);
								if (m_ThreadJob == null)
								{
									appTeamManager.instance.CallTeam((appTeam team) => {
										team.SetResource(null);
									});
								}
							}
							else
							{
								sysDebugMenu.LogGreen("stage_map decode > json");
								MiniJSONUtil.ThreadObject threadObj = new MiniJSONUtil.ThreadObject();
								threadObj.text = appAsset.loader.GetText(info);
								if (!string.IsNullOrEmpty(threadObj.text))
								{
									m_ThreadJob = MiniJSONUtil.DecodeThread("map", threadObj);
									if (m_ThreadJob == null)
									{
										appTeamManager.instance.CallTeam((appTeam team) => {
											team.SetResource(threadObj.obj);
										});
									}
								}
							}
							// The asset is unloaded once its bytes or text have been handed off.
							appAsset.loader.Unload(info, true);
							state.proc++;
						}
						break;
					case 2:
						if (m_ThreadJob != null)
						{
							if (!m_ThreadJob.isEnd)
							{
								break;
							}
							// On a decode error, an error dialog leading to the title is shown if
							// none is open, and the map's download cache is removed so it is
							// fetched again. The step still advances, and LoadMap runs without the
							// decoded resource.
							if (!string.IsNullOrEmpty(m_ThreadJob.error))
							{
								string message = "exp param error > " + m_ThreadJob.error;
								if (!appSystemWindow.HasInstance())
								{
									appSystemWindow.CreateErrorOk("load_ok", string.Empty, () =>
									{
										sysSceneManager.instance.PushScene("title");
									});
								}
								appDebugMenu.LogError(message);
								appAsset.downloader.RemoveDownloadCache(System.IO.Path.GetFileNameWithoutExtension(mapName));
								// フェイルセーフで
								state.proc++;
								break;
							}

							// The job's work object shows which decoder ran: array results and
							// JSON objects are stored as the team resource.
							ArrayUtil.ThreadObject arrThreadObj = m_ThreadJob.work as ArrayUtil.ThreadObject;
							if (arrThreadObj != null)
							{
								appTeamManager.instance.CallTeam((appTeam team) => {
									team.SetResource(arrThreadObj.result);
								});
							}
							else
							{
								MiniJSONUtil.ThreadObject oldThreadObj = m_ThreadJob.work as MiniJSONUtil.ThreadObject;
								if (oldThreadObj != null)
								{
									appTeamManager.instance.CallTeam((appTeam team) => {
										team.SetResource(oldThreadObj.obj);
									});
								}
							}
							m_ThreadJob = null;
						}
						appTeamManager.instance.CallTeam((appTeam team) => {
							team.LoadMap(battleInfo.mapId);
						});
						// Jumps to step 100, where area maps load after the teams report loaded.
						state.proc = 100;
						break;
					case 3:
						break;
					case 100:
						// Once teams are loaded, the far stage is instantiated and area maps start
						// loading; step 101 waits again and then sets them up.
						if (appTeamManager.instance.IsLoaded()) {
							appTeamManager.localTeam.GetStageSetting().InstantiateStageFar();
							
							appTeamManager.instance.CallTeam((appTeam team) => { team.LoadAreaMap(); });
							state.proc++;
							break;
						}
						break;
					case 101:
						if(appTeamManager.instance.IsLoaded()){
							appTeamManager.instance.CallTeam((appTeam team) => { team.SetupAreaMap(); });
							SetPhase(Phase.LOAD_STAGE);
						}
						break;
				}
				break;
			case Phase.LOAD_STAGE:
				// Each load helper returns true while it still has work, and false when done so
				// the next phase begins.
				if (!StateLoad_Stage(state))
				{
					SetPhase(Phase.LOAD_GIMMICK);
				}
				break;
			case Phase.LOAD_GIMMICK:
				if (!StateLoad_Gimmick(state))
				{
					SetPhase(Phase.LOAD_CHARA);
				}
				break;
			case Phase.LOAD_CHARA:
				if (!StateLoad_Chara(state))
				{
					SetPhase(Phase.LOAD_UI);
				}
				break;
			case Phase.LOAD_UI:
				switch (state.proc)
				{
					case 0:
						// Requests the in-game, cut-in and tutorial panels together; the next step
						// waits until all of them finish.
						m_Requests.Add("ingame",	appAsset.loader.LoadBuiltin(true, "Prefabs/UI/InGame/Panel_GameMain.prefab"));
						m_Requests.Add ("cutin", appAsset.loader.LoadBuiltin (true, "Prefabs/UI/InGame/Panel_CutIn.prefab"));
						m_Requests.Add ("tutorial", appAsset.loader.LoadBuiltin (true, "Prefabs/UI/InGame/Panel_GameTutorial.prefab"));
						state.proc = TWEEN_ANGER_MAX;
						break;
					case 10:
						if (!m_Requests.IsBusy())
						{
							// ボタンコンテナ
							m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get("ingame"), GetId());
                            // The button container, cut-in and tutorial objects start inactive
                            // under the 2D anchor until the game shows them.
                            if(m_BtnContainer != null && m_BtnContainer.RootObject != null)
                            {
                                m_BtnContainer.RootObject.SetActive(false);
                            }
							sysAssetLoader.RequestInfo reqInfo = m_Requests.Get ("cutin");
							if (reqInfo != null) {
								m_CutinObject = Instantiate (reqInfo.unityObject) as GameObject;
								if (m_CutinObject != null) {
									NGUIUtil.ChangeParentNGUI (m_CutinObject.transform, appUIRootContainer.Anchor2D);
									m_CutinObject.SetActive (false);
								}
							}
							reqInfo = m_Requests.Get ("tutorial");
							if (reqInfo != null) {
								m_TutorialObject = Instantiate (reqInfo.unityObject) as GameObject;
								if (m_TutorialObject != null) {
									NGUIUtil.ChangeParentNGUI (m_TutorialObject.transform, appUIRootContainer.Anchor2D);
									m_TutorialObject.SetActive (false);
								}
							}

							SetPhase(Phase.LOAD_EXEC);
						}
						break;
				}
				break;
			case Phase.LOAD_EXEC:
				base.StateLoad_Main(state);
				break;
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		// Finishes battle setup. A resume that carries player parameters restores revive count,
		// life, per-member anger and team state; otherwise the revive count starts at the team
		// count. Buttons and UI are built afterwards.
		appCommon.instance.battleInfo.SetupPost();

		if (m_ResumeInfo.isValid && m_ResumeInfo.player_param)
		{
			appTeamManager.instance.SetReviveNum(m_ResumeInfo.battle_reviveNum);

			appTeamManager.localPlayer.SetLife(			m_ResumeInfo.player_life);

			if(m_ResumeInfo.player_angers != null && m_ResumeInfo.player_angers.Length > 0)
			{
				float[] angers = m_ResumeInfo.player_angers;
				int playerNum = appTeamManager.localPlayer.GetMemberCount();
				for (int i = 0; i < playerNum; i++)
				{
					appTeamPlayer.Member member = appTeamManager.localPlayer.GetMember(i);
					if (member != null)
					{
						// Anger values are applied by member index, so the saved array is read in
						// the same order as the members.
						member.GetElement().AddAnger(angers[i]);
					}
				}
			}

			appTeamManager.localTeam.Resume(m_ResumeInfo);
		}
		else
		{
			// クエスト開始時に蘇生が残っている回数をセットする
			appTeamManager.instance.SetReviveNum( appTeamManager.instance.GetTeamNum() );
		}

		SetupButton();
		SetupUI();

		// Passing true includes inactive children, so grids under the hidden button root are
		// repositioned too.
		UIGrid[] grids = m_BtnContainer.RootObject.GetComponentsInChildren<UIGrid>(true);
		foreach (UIGrid grid in grids)
		{
			grid.Reposition();
		}

		sysInputManager.SetShakeThreshold(appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "shake_threshold"));
	}

	protected virtual void StateLoad_RequestApiQuestPrepare(sysStateMachine state)
	{
		// A clock mismatch or a passed day sends the flow through ADJUST_API first; otherwise the
		// prepare request is sent at once.
		if (appNetworkUtil.CheckOnlyAbsoluteTimeAndClientTime() || appPlayerPrefs.IsPassNewDay(true))
		{
			SetPhase(Phase.ADJUST_API);
		}
		else
		{
			RequestApiQuestPrepare();
			SetPhase(Phase.PREPARE_API_WAIT);
		}
	}

	protected virtual void StateLoad_RequestApiQuestStart(sysStateMachine state)
	{
		RequestApiQuestStart();
		SetPhase(Phase.START_API_WAIT);
	}

	protected virtual bool StateLoad_Stage(sysStateMachine state)
	{
		// A resumed battle starts at its saved area index; a fresh start uses area 0.
		int currentArea = m_ResumeInfo.isValid ? m_ResumeInfo.map_area_num : 0;

		switch (state.proc)
		{
			case 0:
				state.proc = TWEEN_ANGER_MAX;
				break;
			case 10:
				// Waits each frame until the stage manager is valid, then fades in, starts music
				// and cache loading, and puts the camera on the current area.
				if (!appStageManager.instance.isValid)
				{
					break;
				}

				appGameScene gameScene = sysSceneManager.instance.current as appGameScene;
				if (gameScene != null)
				{
					gameScene.FadeIn();
					gameScene.PlayBGM();
					gameScene.CacheLoad();
				}

				// エリアの位置にカメラをセット
				appCameraOperator.instance.PushCamera(true, new appGameCameraFollow("follow"));
				appTeamManager.localTeam.GetStageSetting().UpdateCameraRange(currentArea);
				appTeamManager.localTeam.GetStageSetting().UpdateCameraZoom(currentArea, true);
				appTeamManager.localTeam.GetStageSetting().InitCamera(true, currentArea);	// リトライ等を考慮して無理やり移動させる

				// 袖の情報を更新
				appTeamManager.localTeam.GetStageSetting().UpdateAreaEnv(currentArea, true);

				state.proc = 100;
				state.time = 0f;

				break;
			case 100:
				bool loaded = true;
				appGameScene gameScene2 = sysSceneManager.instance.current as appGameScene;
				if (gameScene2 != null) {
					if (!gameScene2.IsCacheLoaded()) {
						loaded = false;
					}
				}

				// After one second the camera direction is applied even if the cache is still
				// loading; it is applied again once loading ends.
				if (state.time > 1f) {
					appTeamManager.localTeam.GetStageSetting().DirectionCamera(currentArea);
				}

				if (loaded)
				{
					appTeamManager.localTeam.GetStageSetting().DirectionCamera(currentArea);
					appTeamManager.instance.CallTeam((appTeam team) => {
						team.LoadAreaObject(currentArea);
					});
					state.proc = 110;
				}
				break;
			case 110:
				bool isLoadedTeam = true;
				appTeam[] teams = appTeamManager.instance.GetTeams();
				// Waits until every non-null team reports loaded and the stage manager is valid.
				for (int index = 0; index < teams.Length; index++)
				{
					if (teams[index] != null && !teams[index].IsLoaded())
					{
						isLoadedTeam = false;
						break;
					}
				}

				if(appStageManager.instance.isValid && isLoadedTeam)
				{
					// On resume, objects in every area before the current one get zero life, so
					// areas already passed are not played again.
					if (m_ResumeInfo.isValid)
					{	// エリア終了時へ移動
						appTeamManager.instance.CallTeam( (appTeam team) =>
						{	// 通過したエリアのオブジェクトの処理
							appStageSetting.AreaInfo[] infos = team.stageSetting.GetAreaInfos();
							if (infos != null) {
								for (int index = 0; index < currentArea; index++) {
									infos [index].CallElement ((appObjectElement element) => {
										element.SetLife (0f, true);
									});
								}
							}
						});
					}

					appTeamManager.instance.CallTeam((appTeam team) =>{
						appStageSetting stageSetting = team.stageSetting;
						stageSetting.SetCurrentAreaIndex( currentArea );
						stageSetting.UpdateWallPos();
					});
					appStageSetting.UpdateStageDisp(appTeamManager.localTeam.stageSetting.GetCurrentAreaIndex(), false);

					state.proc = 1000;
				}
				break;
			case 1000:
				// Step 1000 signals that stage loading is complete.
				return false;
		}

		return true;
	}

	protected virtual bool StateLoad_Gimmick(sysStateMachine state)
	{
		switch (state.proc)
		{
			case 0:
				state.proc = TWEEN_ANGER_MAX;
				break;
			case 10:
				// Gimmick loading waits only until the gimmick manager is valid; any unhandled
				// step counts as complete.
				if (!appGimmickManager.instance.isValid)
				{
					break;
				}

				return false;
			default:
				return false;
		}

		return true;
	}
}
