/*
 * Runs the later stages of a game result screen as state handlers: revealing reward items one by
 * one, the rank-up display, friend bond gauges, and the final move to the home or title scene.
 * Each *_Main handler switches on the shared m_Phase field and calls SetPhase to move on, so a
 * stage sits in a wait phase across calls until a tween, a pushed view, a timer or a callback lets
 * it continue. The reward reveal shares m_CurrentIndex, m_CurrentItem, m_Effects and
 * m_StageCompletes across its phases, and the friend stage queues items in m_Achievements. The
 * button handlers check that the matching window is open or in its end phase, then close the
 * window and request the next state once it has closed.
 */
using System;

using UnityEngine;

/// <summary>
/// ゲームリザルトウィンドウビュー.
/// </summary>
public partial class appGameResultWindowView : appUIWindowViewBase
{
	/// <summary>
	/// Walks the reward items in m_CurrentIndex order. An item first plays its crystal crush tween,
	/// then gets the crush effect and its revealed display. New characters go to a separate unit
	/// view, and items of rarity 5 or more open a pop-up first. After the last item it waits for
	/// coin animations, shows any stage-complete pop-ups, and enables the next button. Exceptions
	/// are only logged, so m_Phase keeps its value and the next call runs the same phase again.
	/// </summary>
	private void StateRewardDetail_Main(sysStateMachine state)
	{
		try {
			appGameResultWindowView.UIRewardDetailWindow rewardDetailWindow = m_UI.RewardDetailWindow;

			// タッチまたは自動プレイ中は演出を高速化
			if (!m_IsAnimHighSpeed && (sysInputManager.IsTouchDown() || appCommon.instance.roundPlay.IsPlay()))
			{
				ChangeAnimationHighSpeed(rewardDetailWindow.TweenList);
			}

			//--------------------------------------
			// メイン処理
			//--------------------------------------
			switch (m_Phase)
			{
			case appGameResultWindowView.Phase.REWARD_DETAILS_START:
				// ウィンドウが開くのを待つ
				if (Window.current != null && Window.current.IsOpened())
				{
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_OPEN);
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_OPEN:
				// Items are fetched again on each call, and m_CurrentIndex is the only progress
				// marker, so each branch below handles at most one step of one item per call.
				appGameResultWindowView.UIItem[] items = rewardDetailWindow.GetItems();

				// A null array counts as nothing to open. With 3 items, the reveal ends when the
				// index reaches 3.
				if (items == null || items.Length <= m_CurrentIndex)
				{
					// 全て開封済み
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_OPEN_END_WAIT);
				}
				else
				{
					appGameResultWindowView.UIItem item = items[m_CurrentIndex];

					if (item == null)
					{
						// An empty slot is skipped by moving the index on; the next call handles
						// the next slot.
						m_CurrentIndex++;
					}
					else if (!item.IsCrystalTweenStarted)
					{
						// A character counts as new only when IsFirstGet is true for its parameter
						// id. Such an item takes the unit-view path and never plays the crush
						// tween here.
						bool isNewChara = item.IsChara && appPlayerPrefs.IsFirstGet(item.CharaParamId);

						if (isNewChara)
						{
							// エフェクトを止める
							if (m_Effects != null)
							{
								// Effects from earlier items are stopped and hidden before the
								// unit view is pushed.
								foreach (sysEffect effect in m_Effects)
								{
									effect.Stop();
									effect.DrawDisable();
								}
							}

							// 新ユニット演出
							appNewUnitView newUnitView = new appNewUnitView("newUnit", item.CharaParamId, appNewUnitView.ViewType.RESULT);

							// Playing the close group from the start hides the result window.
							// NEW_UNIT_OPEN_WAIT polls the same group until none of its tweens is
							// enabled.
							UITweener[] closeTweens = Array.FindAll(m_TopTweens, o => o.tweenGroup == TWEEN_WINDOW_CLOSE);

							foreach (UITweener tween in closeTweens)
							{
								tween.ResetToBeginning();
								tween.PlayForward();
							}

							// Runs when the unit view closes. It forces the stored item straight
							// to its CHARA display, clears m_CurrentItem, replays the open group,
							// and moves to NEW_UNIT_CLOSE_WAIT. NEW_UNIT_WAIT has no exit of its
							// own, so this callback is the only way on from that phase.
							newUnitView.SetCloseCallback(delegate()
							{
								if (m_CurrentItem != null)
								{
									m_CurrentItem.SetPhaseForce(appGameResultWindowView.UIItem.Phase.CHARA);
								}
								m_CurrentItem = null;

								UITweener[] openTweens = Array.FindAll(m_TopTweens, o => o.tweenGroup == TWEEN_WINDOW_OPEN);

								foreach (UITweener tween in openTweens)
								{
									tween.ResetToBeginning();
									tween.PlayForward();
								}

								// 遷移待ち
								SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_NEW_UNIT_CLOSE_WAIT);
							});

							m_UI.RewardDetailWindow.OpenCristal(m_CurrentIndex, items.Length);
							// The item is stored before the index moves on, so the close callback
							// can still reach it. Because the index is already advanced, the
							// return to OPEN continues with the next item.
							m_CurrentItem = item;
							m_CurrentIndex++;

							// 遷移待ち
							SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_NEW_UNIT_OPEN_WAIT);

							appSoundManager.instance.PlaySE("btnNext");
							// SetPhase runs before the push, so the next call already sees the
							// open-wait phase.
							viewController.Push(newUnitView.GetId(), newUnitView);
						}
						else
						{
							// クリスタル破壊演出
							item.PlayTween(appGameResultWindowView.UIItem.TWEEN_CRYSTAL_CRUSH);
							// Setting the flag sends later calls to the tween-finished check below
							// instead of starting the crush tween again.
							item.IsCrystalTweenStarted = true;
							m_UI.RewardDetailWindow.OpenCristal(m_CurrentIndex, items.Length);
						}
					}
					else if (!item.IsPlayTween(appGameResultWindowView.UIItem.TWEEN_CRYSTAL_CRUSH))
					{
						// クリスタル破壊演出終了
						sysEffect crushEffect = appUiEffectFactory.Create("UI_Crystal_crush", item.Trans, 0f);

						if (crushEffect != null)
						{
							// Effects are collected here so the new-unit path and
							// StateRewardDetail_End can stop them later.
							m_Effects.Add(crushEffect);
						}

						appSoundManager.instance.PlaySE("crystalOpen");

						// The item switches to its character or item display only after the crush
						// tween has finished.
						item.SetPhase(item.IsChara ? appGameResultWindowView.UIItem.Phase.CHARA : appGameResultWindowView.UIItem.Phase.ITEM);

						bool isRareItem = false;

						if (item.IsItem)
						{
							appItemParam.EvolutionData evolutionData = appItemParam.GetEvolutionData(item.ItemId);

							if (evolutionData != null)
							{
								// The item is rare at rarity 5 or above; rarity 4 is not. With no
								// evolution data, the item is treated as not rare.
								isRareItem = evolutionData.GetRarity() >= 5;
							}

							if (isRareItem)
							{
								// レアアイテム演出
								m_DirRareItemId = item.ItemId;
								SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_RARE_ITEM_START);
							}
						}

						// A rare item keeps the current index here. RARE_ITEM_START (invalid item)
						// or RARE_ITEM_CLOSE_WAIT advances it, so each item moves the index
						// exactly once.
						if (!isRareItem)
						{
							m_CurrentIndex++;
						}
					}
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_OPEN_END_WAIT:
				// コイン演出終了待ち
				appGameResultWindowView.UIItem[] openedItems = rewardDetailWindow.GetItems();

				if (openedItems != null)
				{
					// Looks for any non-null item whose coin animation has not ended. Breaking out
					// leaves the phase unchanged, so the check repeats on the next call.
					appGameResultWindowView.UIItem playingItem = Array.Find(openedItems, o => o != null && !o.IsCoinEnd());

					if (playingItem != null)
					{
						break;
					}
				}

				// Stage-complete rewards are shown only after every coin animation has ended.
				if (m_StageCompletes != null && m_StageCompletes.Count > 0)
				{
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_STAGE_COMPLETE_START);
				}
				else
				{
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_END);
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_END:
				// 終了
				UIButton nextButton = m_BtnContainer.GetSearchButton("Btn_RewardDetailNext");

				if (nextButton != null)
				{
					// The next button is enabled only here, once the whole reveal, including
					// stage-complete pop-ups, is done.
					nextButton.isEnabled = true;
				}

				if (m_UI != null && m_UI.RewardDetailWindow != null)
				{
					m_UI.RewardDetailWindow.EndDirection();
				}

				// 遷移待ち
				SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_END_WAIT);
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_END_WAIT:
				// 自動プレイ中は次へ進む
				if (appCommon.instance.roundPlay.IsPlay() && state.time > 2f)
				{
					// In auto play, once state.time exceeds 2, this sends the same touch event the
					// next button uses.
					touchEvent.Send(appGameResultWindowView.TouchEvent.REWARD_DETAIL_NEXT);
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_NEW_UNIT_OPEN_WAIT:
				// ウィンドウを閉じる演出の終了待ち
				UITweener closingTween = Array.Find(m_TopTweens, o => o.tweenGroup == TWEEN_WINDOW_CLOSE && o.enabled);

				// Array.Find returns null once no close tween is enabled, meaning the hide
				// animation has finished.
				if (closingTween == null)
				{
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_NEW_UNIT_WAIT);
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_NEW_UNIT_WAIT:
				// Waits for the unit view's close callback, which sets the next phase.
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_NEW_UNIT_CLOSE_WAIT:
				// ウィンドウを開く演出の終了待ち
				UITweener openingTween = Array.Find(m_TopTweens, o => o.tweenGroup == TWEEN_WINDOW_OPEN && o.enabled);

				if (openingTween == null)
				{
					// When the window has finished reopening, the code waits for the one-second
					// delay below.
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_NEW_UNIT_AFTER_WAIT);
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_NEW_UNIT_AFTER_WAIT:
				if (state.time > 1f)
				{
					// Back to OPEN with the index already past the new character. state.time is
					// set to m_LastOpenTime after SetPhase has run.
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_OPEN);
					state.time = m_LastOpenTime;
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_RARE_ITEM_START:
				appNetworkElement.DataItem rareItem = default(appNetworkElement.DataItem);
				rareItem.item_id = m_DirRareItemId;
				// The rare pop-up is built from the item id alone, with a fixed item_type. If the
				// item is not valid, the pop-up is skipped and the phase returns to OPEN with the
				// index advanced, so the next item is handled.
				rareItem.item_type = 6;

				if (!IsValidItem(rareItem))
				{
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_OPEN);
					m_DirRareItemId = 0;
					m_CurrentIndex++;
				}
				else
				{
					appGameParam.RoundPlay rareRoundPlay = appCommon.instance.roundPlay;
					// A missing roundPlay counts as not in auto play.
					bool isRareRoundPlay = rareRoundPlay != null ? rareRoundPlay.IsPlay() : false;

					appItemParam.EvolutionData rareEvolutionData = appItemParam.GetEvolutionData(rareItem.item_id);
					// Without evolution data the name is empty, so the title is just the message
					// text.
					string itemName = rareEvolutionData != null ? rareEvolutionData.GetName() : string.Empty;
					string rareTitle = itemName + appMessageParam.GetString(appMessageParam.Category.UI, "GameResult", "ItemGet", "title");

					// The pop-up is pushed under the key "rareItemGet". RARE_ITEM_CLOSE_WAIT looks
					// up the same key to know when it has closed.
					viewController.Push("rareItemGet", new appCommonGetItemView("rareItemGet", rareItem, rareTitle, isRareRoundPlay, false));

					// 遷移待ち
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_RARE_ITEM_CLOSE_WAIT);
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_RARE_ITEM_CLOSE_WAIT:
				// レアアイテム演出終了待ち
				sysViewLayer rareLayer = viewController.GetLayer("rareItemGet");

				if (rareLayer != null)
				{
					// The layer is still present, so the pop-up is open; the phase stays and is
					// checked again next call.
					break;
				}

				SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_OPEN);
				m_DirRareItemId = 0;
				// The rare item id is cleared and the index moves past the rare item only after
				// its pop-up is gone.
				m_CurrentIndex++;
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_STAGE_COMPLETE_START:
				// ステージクリア報酬
				if (m_StageCompletes == null || m_StageCompletes.Count <= 0)
				{
					SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_END);
				}
				else
				{
					appNetworkElement.DataItem stageComplete = m_StageCompletes[0];

					// Entries with item_type 1 are shown without the validity check. Any other
					// invalid entry ends the sequence at END and leaves the remaining entries in
					// the list. For example, with [type 1, invalid, valid], the first is shown and
					// then the reveal ends.
					if (stageComplete.item_type != 1 && !IsValidItem(stageComplete))
					{
						SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_END);
					}
					else
					{
						appGameParam.RoundPlay stageRoundPlay = appCommon.instance.roundPlay;
						bool isStageRoundPlay = stageRoundPlay != null ? stageRoundPlay.IsPlay() : false;

						string stageTitle = appMessageParam.GetString(appMessageParam.Category.UI, "GameResult", "FirstClear", "title");

						// The phase moves to STAGE_COMPLETE_WAIT here, so the next entry waits for
						// this pop-up to close; the entry is removed right after the push so it
						// is shown only once.
						viewController.Push("stageComplete", new appCommonGetItemView("stageComplete", stageComplete, stageTitle, isStageRoundPlay, true));
						m_StageCompletes.RemoveAt(0);

						// 遷移待ち
						SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_STAGE_COMPLETE_WAIT);
					}
				}
				break;

			case appGameResultWindowView.Phase.REWARD_DETAILS_STAGE_COMPLETE_WAIT:
				// ステージクリア報酬演出終了待ち
				sysViewLayer stageLayer = viewController.GetLayer("stageComplete");

				// Once the pop-up layer is gone, the code loops back to START while entries
				// remain. Each pass removes one entry, so two entries take two passes.
				if (stageLayer == null)
				{
					if (m_StageCompletes != null && m_StageCompletes.Count > 0)
					{
						SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_STAGE_COMPLETE_START);
					}
					else
					{
						SetPhase(appGameResultWindowView.Phase.REWARD_DETAILS_END);
					}
				}
				break;
			}
		}
		catch (Exception e)
		{
			appDebugMenu.LogError(e.ToString());
		}
	}

	/// <summary>
	/// Leaving the reward stage turns input off and stops and hides every collected effect,
	/// including the crush effects added in the OPEN phase.
	/// </summary>
	private void StateRewardDetail_End(sysStateMachine state)
	{
		OnInputDisable();

		// エフェクトを止める
		if (m_Effects != null)
		{
			foreach (sysEffect effect in m_Effects)
			{
				effect.Stop();
				effect.DrawDisable();
			}
		}
	}

	/// <summary>
	/// Activates the rank-up window. It enables input now if the window is already open, or on its
	/// opened event otherwise. It starts the rank and loop tween groups and keeps the background
	/// button disabled until RANK_UP_END. It then sets callFriendApi and callBuddyApi to true.
	/// </summary>
	private void StateRankUp_Begin(sysStateMachine state)
	{
		ResetButtonSE();
		
		// ウィンドウをアクティブ化
		NGUIWindowBase window = Window.Activate(WINDOW_KEYS[3]);

		if (window != null)
		{
			if(window.IsOpened())
			{
				OnInputEnable();
			}
			else
			{
				// Input is turned on only when the window reports it has opened, so taps during
				// the opening animation are not taken.
				window.AddEvent(NGUIWindowBase.EVENT_OPENED, delegate(NGUIWindowBase.EventDesc desc)
				{
					OnInputEnable();
				});
			}

			NGUITweenList.Group group = window.tweenList.GetGroup(RANKUP_RANK);

			if (group != null)
			{
				group.Play(true, true);
			}

			group = window.tweenList.GetGroup(RANKUP_LOOP);
			
			if (group != null)
			{
				group.Play(true, true);
			}
		}

		UIButton button = m_BtnContainer.GetSearchButton("Btn_RankUpBg");

		if (button != null)
		{
			button.isEnabled = false;
		}

		appSoundManager.instance.PlaySE("statusUp5");

		// 遷移待ち
		SetPhase(appGameResultWindowView.Phase.RANK_UP_START);

		appPlayerPrefs.callFriendApi = true;
		appPlayerPrefs.callBuddyApi = true;
	}

	/// <summary>
	/// Plays the rank, stamina and friend-count tween groups in sequence. Each wait phase moves on
	/// when a touch is released in this call or when its group is no longer enabled. If a group is
	/// missing, only a touch advances that phase. Exceptions are logged and the phase is kept.
	/// </summary>
	private void StateRankUp_Main(sysStateMachine state)
	{
		try {
			//--------------------------------------
			// メイン処理
			//--------------------------------------
			NGUIWindowBase window = Window.GetWindow(WINDOW_KEYS[3]);

			if (window == null)
			{
				// Without the rank-up window, nothing runs and the phase stays unchanged.
				return;
			}

			NGUITweenList tweenList = window.tweenList;
			NGUITweenList.Group group = null;

			// Read once per call, so a single release can advance at most one wait phase per call.
			bool isTouchUp = sysInputManager.IsTouchUp();

			switch (m_Phase)
			{
			case appGameResultWindowView.Phase.RANK_UP_START:
				// ランクの表示
				group = tweenList.GetGroup(RANKUP_RANK);

				if (group != null)
				{
					group.Play(true, true);
				}
				
				// 遷移待ち
				SetPhase(appGameResultWindowView.Phase.RANK_UP_RANK_WAIT);
				break;
				
			case appGameResultWindowView.Phase.RANK_UP_RANK_WAIT:
				// ランク演出終了待ち
				group = tweenList.GetGroup(RANKUP_RANK);

				// A tap skips the rest of the rank animation: the stamina group starts even while
				// the rank group is still playing.
				if (isTouchUp || (group != null && !group.IsEnable()))
				{
					// ゲージの表示
					group = tweenList.GetGroup(RANKUP_STAMINA);

					if (group != null)
					{
						group.Play(true, true);
					}

					// 遷移待ち
					SetPhase(appGameResultWindowView.Phase.RANK_UP_STAMINA_WAIT);
				}
				break;
				
			case appGameResultWindowView.Phase.RANK_UP_STAMINA_WAIT:
				// スタミナ演出終了待ち
				group = tweenList.GetGroup(RANKUP_STAMINA);

				if (isTouchUp || (group != null && !group.IsEnable()))
				{
					// フレンド数の表示
					group = tweenList.GetGroup(RANKUP_FRIEND);

					if (group != null)
					{
						group.Play(true, true);
					}

					// 遷移待ち
					SetPhase(appGameResultWindowView.Phase.RANK_UP_FRIEND_WAIT);
				}
				break;

			case appGameResultWindowView.Phase.RANK_UP_FRIEND_WAIT:
				// フレンド数演出終了待ち
				group = tweenList.GetGroup(RANKUP_FRIEND);

				if (isTouchUp || (group != null && !group.IsEnable()))
				{
					// 遷移待ち
					SetPhase(appGameResultWindowView.Phase.RANK_UP_END);
				}
				break;
				
			case appGameResultWindowView.Phase.RANK_UP_END:
				// 終了
				UIButton button = m_BtnContainer.GetSearchButton("Btn_RankUpBg");

				if (button != null)
				{
					button.isEnabled = true;
				}

				// 遷移待ち
				SetPhase(appGameResultWindowView.Phase.RANK_UP_END_WAIT);
				break;
				
			case appGameResultWindowView.Phase.RANK_UP_END_WAIT:
				// 自動プレイ中は次へ進む
				if (appCommon.instance.roundPlay.IsPlay() && state.time > 2f)
				{
					// In auto play, the handler calls the next handler directly with a null
					// message once state.time passes 2.
					OnRankUpNext(null);
				}
				break;
			}
		}
		catch (Exception e)
		{
			appDebugMenu.LogError(e.ToString());
		}
	}
	
	private void StateRankUp_End(sysStateMachine state)
	{
		OnInputDisable();
	}

	/// <summary>
	/// Activates the friend window and sets up one bond gauge per active player. Each gauge
	/// animates from the recorded previous point to the current point. Gauges that cannot be set
	/// are hidden. The looping gauge sound and the disabled next button stay until the friend stage
	/// reaches FRIEND_END.
	/// </summary>
	private void StateFriend_Begin(sysStateMachine state)
	{
		try {
			ResetButtonSE();

			// ウィンドウをアクティブ化
			NGUIWindowBase window = Window.Activate(WINDOW_KEYS[4]);

			if (window != null)
			{
				if(window.IsOpened())
				{
					OnInputEnable();
				}
				else
				{
					window.AddEvent(NGUIWindowBase.EVENT_OPENED, delegate(NGUIWindowBase.EventDesc desc)
					{
						OnInputEnable();
					});
				}

				// Tween group 3 of the friend window is started along with the window.
				NGUITweenList.Group group = window.tweenList.GetGroup(3);

				if (group != null)
				{
					group.Play(true, true);
				}
			}

			// 絆ゲージの初期化
			for (int count = m_UI.FriendWindow.GetLength(), i = 0; i < count; i++)
			{
				appNetworkElement.DataKizunaPoint[] buddyPoints = appPlayerPrefs.buddyPoints;

				if (buddyPoints == null)
				{
					// When no bond points exist, the loop stops at once and no gauge is set or
					// hidden.
					break;
				}

				appGameResultWindowView.UIFriendWindow.UIPlayer player = m_UI.FriendWindow.GetPlayer(i);

				if (player == null || !player.IsActive)
				{
					continue;
				}

				appUIDoubleGauge gauge = player.Gauge;

				if (gauge == null)
				{
					continue;
				}

				bool isGaugeSet = false;

				if (i >= m_FriendDatas.Count)
				{
					// Players with no matching entry in m_FriendDatas are skipped, and their
					// gauges are left as they are.
					continue;
				}

				long friendId = m_FriendDatas[i].user_id;
				appNetworkElement.DataFriend friendData;

				// A gauge is animated only when the friend's data is known and a previous point
				// was recorded for that id.
				if (appPlayerPrefs.TryGetFriendData(friendId, out friendData) && appPlayerPrefs.preBuddyPoint.ContainsKey(friendId))
				{
					int prePoint = appPlayerPrefs.preBuddyPoint[friendId];
					appNetworkElement.DataKizunaPoint buddyPoint = Array.Find(buddyPoints, o => o.friend_user_id == friendId);

					// Array.Find yields the default element when nothing matches. The gauge is set
					// only when the found friend_user_id passes IsValidServerId.
					if (appNetworkUtil.IsValidServerId(buddyPoint.friend_user_id))
					{
						// The gauge starts at the previous point and is capped by the "kizuna_max"
						// constant. With a previous point of 40 and a current point of 55, it
						// moves from 40 to 55 over 2 seconds.
						gauge.InitValue(prePoint, 0f, appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "kizuna_max"));
						gauge.SetLerpType(appUIDoubleGauge.LERP_TYPE.TIME);
						gauge.LerpTime = 2f;
						gauge.SetValue((float)buddyPoint.point, true);
						isGaugeSet = true;
					}
				}

				if (!isGaugeSet)
				{
					// Hidden gauges are skipped by the activeSelf check in StateFriend_Main, so
					// they never hold up the wait.
					gauge.gameObject.SetActive(false);
				}
			}

			UIButton button = m_BtnContainer.GetSearchButton("Btn_FriendRequestNext");

			if (button != null)
			{
				button.isEnabled = false;
			}

			// 遷移待ち
			SetPhase(appGameResultWindowView.Phase.FRIEND_BONUS_WAIT);

			appSoundManager.instance.PlaySE("resultGauge", 1f, true);
		}
		catch (Exception e)
		{
			appDebugMenu.LogError(e.ToString());
		}
	}

	/// <summary>
	/// Waits until no visible gauge is still animating. As each gauge stops, the player's bond
	/// reward is marked and its item is queued. The queued items are then pushed one per call as
	/// pop-ups, and the next button is enabled. Exceptions are logged and the phase is kept.
	/// </summary>
	private void StateFriend_Main(sysStateMachine state)
	{
		try {
			// Starts true, and any gauge still animating clears it. With no visible gauges, the
			// phase moves on in the first call.
			bool isAllGaugeEnd = true;

			//--------------------------------------
			// メイン処理
			//--------------------------------------
			switch (m_Phase)
			{
			case appGameResultWindowView.Phase.FRIEND_BONUS_WAIT:
				// 絆ゲージ演出終了待ち
				for (int count = m_UI.FriendWindow.GetLength(), i = 0; i < count; i++)
				{
					appGameResultWindowView.UIFriendWindow.UIPlayer player = m_UI.FriendWindow.GetPlayer(i);

					if (player == null || !player.IsActive)
					{
						continue;
					}

					appUIDoubleGauge gauge = player.Gauge;

					if (gauge == null || !gauge.gameObject.activeSelf)
					{
						continue;
					}

					if (gauge.IsLerping)
					{
						isAllGaugeEnd = false;
					}
					else if (!player.IsActiveAchievment() && m_KizunaRewards != null)
					{
						appNetworkElement.DataGotBonusKizuna kizunaReward = m_KizunaRewards.Find(o => o.friend_user_id == player.FriendId);

						if (appNetworkUtil.IsValidServerId(kizunaReward.friend_user_id))
						{
							player.ActivateAchievment(true);

							// The Contains check keeps an item from being queued twice when two
							// players share the same reward item.
							if (!m_Achievements.Contains(kizunaReward.item))
							{
								m_Achievements.Add(kizunaReward.item);
							}
						}
					}
				}

				if (isAllGaugeEnd)
				{
					appSoundManager.instance.StopSE("resultGauge");

					// 遷移待ち
					SetPhase(appGameResultWindowView.Phase.FRIEND_ACHIEVEMENT);
				}
				break;

			case appGameResultWindowView.Phase.FRIEND_ACHIEVEMENT:
				// 絆報酬
				if (m_Achievements.Count > 0)
				{
					string title = appMessageParam.GetString(appMessageParam.Category.UI, "GameResult", "Kizuna", "title");
					// Each call pushes the first queued item and removes it. With 2 queued items,
					// the third call moves to FRIEND_END.
					viewController.Push("achievement", new appCommonGetItemView("achievement", m_Achievements[0], title));
					m_Achievements.RemoveAt(0);
				}
				else
				{
					SetPhase(appGameResultWindowView.Phase.FRIEND_END);
				}
				break;

			case appGameResultWindowView.Phase.FRIEND_END:
				// 終了
				appSoundManager.instance.StopSE("resultGauge");

				UIButton button = m_BtnContainer.GetSearchButton("Btn_FriendRequestNext");

				if (button != null)
				{
					button.isEnabled = true;
				}

				// 遷移待ち
				SetPhase(appGameResultWindowView.Phase.FRIEND_END_WAIT);
				break;

			case appGameResultWindowView.Phase.FRIEND_END_WAIT:
				// The friend stage stays here until the next button moves the state machine on.
				break;
			}
		}
		catch (Exception e)
		{
			appDebugMenu.LogError(e.ToString());
		}
	}

	private void StateFriend_End(sysStateMachine state)
	{
		OnInputDisable();
		// The gauge sound is stopped here too, in case the state is left before FRIEND_END.
		appSoundManager.instance.StopSE("resultGauge");
	}

	private void StateEnd_Begin(sysStateMachine state)
	{
		SetPhase(appGameResultWindowView.Phase.END);
	}

	/// <summary>
	/// END moves straight to TO_HOME. TO_HOME opens the maintenance window or sends a notify
	/// request. The wait phases do nothing, because the scene push comes from a window or network
	/// callback.
	/// </summary>
	private void StateEnd_Main(sysStateMachine state)
	{
		//--------------------------------------
		// メイン処理
		//--------------------------------------
		switch (m_Phase)
		{
		case appGameResultWindowView.Phase.END:
			SetPhase(appGameResultWindowView.Phase.TO_HOME);
			break;

		case appGameResultWindowView.Phase.TO_HOME:
			if (appPlayerPrefs.IsInvited())
			{
				// A stored invitation friend code is deleted before leaving for home.
				appPlayerPrefs.DeleteInvitatePlayerFriendCode();
			}

			if (m_IsReceivedMaintenance)
			{
				// メンテナンス通知
				OpenSystemWindowOnMaintenance();
				SetPhase(appGameResultWindowView.Phase.TO_HOME_WAIT);
			}
			else
			{
				SetPhase(appGameResultWindowView.Phase.TO_HOME_NOTIFY);
			}
			break;

		case appGameResultWindowView.Phase.TO_HOME_WAIT:
			break;

		case appGameResultWindowView.Phase.TO_HOME_NOTIFY:
			// 通知の確認
			appNetElm_CheckNotify checkNotify = new appNetElm_CheckNotify();

			// Status Update opens the version window; otherwise a passed new day goes to the
			// title, and anything else goes home. If the element or response is null, nothing is
			// pushed and the phase stays at TO_HOME_NOTIFY_WAIT.
			checkNotify.OnSuccess = delegate(appNetworkElement elm)
			{
				if (elm != null)
				{
					appNetElm_CheckNotify.Response response = elm.GetResponse<appNetElm_CheckNotify.Response>();

					if (response != null)
					{
						if (response.status == appNetElm_Version.Response.StatusCode.Update)
						{
							OpenSystemWindowOnVersionup();
						}
						else if (appPlayerPrefs.IsPassNewDay(true))
						{
							PushSceneTitle();
						}
						else
						{
							PushSceneHome();
						}
					}
				}
			};

			checkNotify.OnError = delegate(appNetworkElement elm)
			{
				// On error, the version check is skipped and only the new-day rule picks the title
				// or home.
				if (appPlayerPrefs.IsPassNewDay(true))
				{
					PushSceneTitle();
				}
				else
				{
					PushSceneHome();
				}
			};

			// The loading indicator is created before the request only if none exists, and it is
			// destroyed when the connection ends, whatever the result.
			checkNotify.OnCnctEnd = delegate()
			{
				if (NGUILoading.HasInstance())
				{
					NGUILoading.Destroy();
				}
			};

			if (!NGUILoading.HasInstance())
			{
				NGUILoading.Create("connecting", true);
			}

			appNetwork.instance.RequestAdd(checkNotify);

			// 遷移待ち
			SetPhase(appGameResultWindowView.Phase.TO_HOME_NOTIFY_WAIT);
			break;

		case appGameResultWindowView.Phase.TO_HOME_NOTIFY_WAIT:
			break;
		}
	}

	/// <summary>
	/// Shows a one-button system window. Its OK label comes from local messages when they are
	/// valid, and its title and text come from the "exist_new_data" message set, with built-in
	/// defaults. Both the closed and enter events pop the current view and push the title scene.
	/// The Close child is hidden, so OK is the only way out.
	/// </summary>
	private void OpenSystemWindowOnMaintenance()
	{
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);

		if (window != null)
		{
			string okText = "OK";

			if (appLocalMessageParam.isValid)
			{
				okText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}

			string title = string.Empty;
			string message = "新しいデータの更新があります";

			appMessageParam.MessageSet messageSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.ERROR, "System", "exist_new_data");

			if (messageSet != null)
			{
				title = messageSet.GetString("title");
				message = messageSet.GetString("desc");
			}

			appSystemWindow.SetTitleText(title);
			appSystemWindow.SetMessageText(message);

			window.valueList.SetField("ok", okText);

			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
			{
				viewController.Pop();
				PushSceneTitle();
				appSystemWindow.Destroy();
			});

			window.SetChildActive("Close", false);

			window.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate(NGUIWindowBase.EventDesc desc)
			{
				viewController.Pop();
				PushSceneTitle();
				appSystemWindow.instance.Disactivate();
			});
		}
	}

	/// <summary>
	/// Works like the maintenance window but uses the "exist_new_app" message set. Its events push
	/// the title scene without popping the current view first.
	/// </summary>
	private void OpenSystemWindowOnVersionup()
	{
		NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);

		if (window != null)
		{
			string okText = "OK";

			if (appLocalMessageParam.isValid)
			{
				okText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			}

			string title = "バージョンアップ";
			string message = "新しいバージョンが公開されました。\nタイトルに戻ります";

			appMessageParam.MessageSet messageSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.ERROR, "System", "exist_new_app");

			if (messageSet != null)
			{
				title = messageSet.GetString("title");
				message = messageSet.GetString("desc");
			}

			appSystemWindow.SetTitleText(title);
			appSystemWindow.SetMessageText(message);

			window.valueList.SetField("ok", okText);

			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
			{
				PushSceneTitle();
				appSystemWindow.Destroy();
			});

			window.SetChildActive("Close", false);

			window.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate(NGUIWindowBase.EventDesc desc)
			{
				PushSceneTitle();
				appSystemWindow.instance.Disactivate();
			});
		}
	}

    /// <summary>
    /// Toggles the multi-score details, but only in the "multiScore" state at MULTI_SCORE_END_WAIT,
    /// and picks the back or next sound to match. It returns false on every path.
    /// </summary>
    private bool OnScoreDetails(sysEventController.Message msg)
    {
        // ボタンイベント
        string action = m_State.GetCurrentStateName();

        if (action != "multiScore")
        {
            return false;
        }

        if (m_Phase != appGameResultWindowView.Phase.MULTI_SCORE_END_WAIT)
        {
            return false;
        }

		appGameResultWindowView.UIMultiScoreWindow multiScoreWindow = m_UI.MultiScoreWindow;

        if (multiScoreWindow != null)
        {
            if (multiScoreWindow.IsDetailsOpen)
            {
                PlayButtonSE("btnBack", true);
                multiScoreWindow.CloseDetails();
            }
            else
            {
                PlayButtonSE("btnNext", true);
                multiScoreWindow.OpenDetails();
            }
        }

        return false;
    }

    /// <summary>
    /// Works only in the same state and phase as the details toggle. It requests the "score" state
    /// after the window finishes closing, or at once when no window was deactivated. Unlike the
    /// handlers below, it accepts a null message.
    /// </summary>
    private bool OnMultiScoreNext(sysEventController.Message msg)
    {
        string action = m_State.GetCurrentStateName();

        if (action != "multiScore")
        {
            return false;
        }

        if (m_Phase != appGameResultWindowView.Phase.MULTI_SCORE_END_WAIT)
        {
            return false;
        }

		// 次へ進む
		PlayButtonSE("btnNext");

		// ウィンドウを非アクティブ化
		NGUIWindowBase window = Window.Disactivate(false);

		if (window != null)
        {
            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
            {
                m_State.RequestState("score");
            });
		}
		else
		{
            m_State.RequestState("score");
        }

        if (msg != null)
        {
            UnityEngine.GameObject goSender = msg.valueList.GetFieldGameObject("sender");
            UIButton uiButton = (goSender != null) ? goSender.GetComponent<UIButton>() : null;
            // ボタンを押させない
            if (uiButton != null)
            {
                uiButton.isEnabled = false;
            }
        }

        return false;
    }

    private bool OnScoreNext(sysEventController.Message msg)
    {
        NGUIWindowBase window = Window.GetWindow(WINDOW_KEYS[1]);

        // A press while the score window is still opening is ignored. A missing window does not
        // block the press.
        if (window != null && !window.IsOpened())
        {
            return false;
        }

		// 次へ進む
		PlayButtonSE("btnNext");

		// ウィンドウを非アクティブ化
		window = Window.Disactivate(false);

		if (window != null)
        {
            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
            {
                m_State.RequestState("rewardDetail");
            });
		}
		else
		{
            m_State.RequestState("rewardDetail");
        }

        // The sender button is disabled so that a second press cannot request the state again.
        UnityEngine.GameObject goSender = msg.valueList.GetFieldGameObject("sender");
        UIButton uiButton = (goSender != null) ? goSender.GetComponent<UIButton>() : null;
        // ボタンを押させない
        if (uiButton != null)
        {
            uiButton.isEnabled = false;
        }

        return false;
    }

    /// <summary>
    /// Starts the shine window's own sequence and disables the pressed button. It does not change
    /// the state.
    /// </summary>
    private bool OnChallengeShine(sysEventController.Message msg)
    {
		PlayButtonSE("btnNext");

		appGameResultWindowView.UIRewardShineWindow rewardShineWindow = m_UI.RewardShineWindow;

		if (rewardShineWindow != null)
		{
			rewardShineWindow.Start();
		}

        UnityEngine.GameObject goSender = msg.valueList.GetFieldGameObject("sender");
        UIButton uiButton = (goSender != null) ? goSender.GetComponent<UIButton>() : null;
        // ボタンを押させない
        if (uiButton != null)
        {
            uiButton.isEnabled = false;
        }

        return false;
    }

    /// <summary>
    /// Unlike the score and reward-detail handlers, this one does not check whether its window has
    /// finished opening.
    /// </summary>
    private bool OnRewardShineNext(sysEventController.Message msg)
    {
		// 次へ進む
		PlayButtonSE("btnNext");

		// ウィンドウを非アクティブ化
		NGUIWindowBase window = Window.Disactivate(false);

		if (window != null)
        {
            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
            {
                m_State.RequestState("rewardDetail");
            });
		}
		else
		{
            m_State.RequestState("rewardDetail");
        }

        UnityEngine.GameObject goSender = msg.valueList.GetFieldGameObject("sender");
        UIButton uiButton = (goSender != null) ? goSender.GetComponent<UIButton>() : null;
        // ボタンを押させない
        if (uiButton != null)
        {
            uiButton.isEnabled = false;
        }

        return false;
    }

    private bool OnRewardDetailNext(sysEventController.Message msg)
    {
        NGUIWindowBase window = Window.GetWindow(WINDOW_KEYS[2]);

        // Same guard as OnScoreNext, but for window key 2.
        if (window != null && !window.IsOpened())
        {
            return false;
        }

		// 次へ進む
		PlayButtonSE("btnNext");

		// ウィンドウを非アクティブ化
		window = Window.Disactivate(false);

		if (window != null)
        {
            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, OnRewardDetailNextOnCloseWindow);
		}
		else
		{
            // With no window to wait for, the close handler is called directly with a default
            // event description.
            OnRewardDetailNextOnCloseWindow(default(NGUIWindowBase.EventDesc));
        }

        UnityEngine.GameObject goSender = msg.valueList.GetFieldGameObject("sender");
        UIButton uiButton = (goSender != null) ? goSender.GetComponent<UIButton>() : null;
        // ボタンを押させない
        if (uiButton != null)
        {
            uiButton.isEnabled = false;
        }

        return false;
    }
}
