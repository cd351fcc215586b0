/*
 * Handles the battle HUD of the main game view. It reacts to touch and button events from the
 * event controller, and each frame it refreshes the labels, gauges, damage alert and character
 * status popups. UiUpdate and UiUpdateInput are the per-frame entry points. The second turns the
 * army controller's gesture flags into leader operations or energy-bomb touch events. Anger
 * requests and cutins share the m_CalledAngerAttack flag: a successful request sets it, and
 * starting or ending a cutin clears it. Cutin and tutorial views are pushed only when none is
 * present and popped only when one is on the current layer.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class appGameMainView : sysViewBase
{
	//================================================================
	// contoroller event set.
	//================================================================
	private bool OnTouchAngerAttack(sysEventController.Message msg)
	{
		// ゲームポーズ中.
		if (appCommon.instance.battleInfo.isPause)
		{
			// Pause blocks anger requests. Like the other early exits in this handler it returns
			// true, while the normal path returns false.
			return true;
		}

		// ローカルの演出ステージ.
		if (appTeamManager.localTeam.stageSetting.IsDirection())
		{
			return true;
		}

		// No new anger request is accepted while a cutin view is still on the current layer.
		if (IsEndCutin() == false)
		{
			return true;
		}

		// After a request has succeeded, further taps are refused while any member of any
		// local-team player is in the ANGER action, is requesting it, or is frozen. StartCutin and
		// EndCutin clear the flag again.
		if(m_CalledAngerAttack)
		{
			// 全キャラがアンガーで動作中or発動リクエスト中.
			appTeam team = appTeamManager.localTeam;
			appTeamPlayer[] players = team != null ? team.GetPlayers() : null;
			if(players != null)
			{
				foreach(appTeamPlayer p in players)
				{
					if(p == null)
					{
						continue;
					}

					int memCnt = p.GetMemberCount();
					for(int i = 0; i < memCnt; i++)
					{
						appTeamPlayer.Member mem = p.GetMember(i);
						appObject obj = mem != null ? mem.GetObject() : null;

						if(obj == null)
						{
							continue;
						}

						if(obj.IsAction(appCharaAction.Type.ANGER))
						{
							return true;
						}

						if(obj.IsActionRequest(appCharaAction.Type.ANGER))
						{
							return true;
						}

						if(obj.condition.GetParam(appCondition.Type.FREEZE) != null)
						{
							return true;
						}
					}
				}
			}
		}

		// The message's integer is the index of the tapped member of the local player. A missing
		// member, a dead element, no special parameter or no owner object all fall through to
		// return false without any request.
		int memberIdx = msg.v_int;
		appTeamPlayer.Member member = appTeamManager.localPlayer.GetMember(memberIdx);
		if(member != null)
		{
			appCharaElement element = member.GetElement();
			if(element != null)
			{
				if(element.isAlive)
				{
					appSpecialParam sp = element.GetSpecialParam();
					if(sp != null)
					{
						appObject obj = element.GetOwner();
						if(obj != null)
						{
							if(obj.condition.GetParam(appCondition.Type.FREEZE) != null)
							{
								return true;
							}

							// アンガー発動リクエストができるのか？.
							if(obj.RequestAction(appCharaAction.Type.ANGER))
							{
								// The flag is set only when RequestAction accepts the request, so
								// a refused request leaves later taps unblocked.
								m_CalledAngerAttack = true;
							}
						}
					}
				}
			}
		}

		return false;
	}

	public bool OnBossAppear(sysEventController.Message msg)
	{
		// In single play the boss appearance hides the stage progress gauge. In multiplay that
		// gauge is left to UpdateProgressGauges, which hides it once every counted team has a
		// boss.
		bool isMulti = appCommon.instance.battleInfo.isMultiPlay;

		if(!isMulti)
		{
			if(m_ProgressGauge != null)
			{
				m_ProgressGauge.SetActive(false);
			}
		}

		if(m_EnemyGauge != null)
		{
			// Bossを探す.
			appStageSetting setting = appTeamManager.localTeam.GetStageSetting();
			if(setting != null)
			{
				// A null message counts as local. A local appearance binds the enemy gauge to the
				// current boss only while it is alive; otherwise the gauge is bound to the element
				// returned by GetBossElementFinalTarget(true).
				bool isLocal = msg != null ? msg.valueList.GetFieldBool("isLocal") : true;
				if(isLocal)
				{
					appBossElement boss = setting.GetBossElementCurrent() as appBossElement;
					if(boss != null && boss.isAlive)
					{
						m_EnemyGauge.Setup(boss);
					}
				}
				else
				{
					m_EnemyGauge.Setup(setting.GetBossElementFinalTarget(true));
				}
			}
		}

		// マルチゲーム.
		if(isMulti)
		{
			// ゲージ用のグリッドを再Reposition.
			UIGrid[] grids = m_BtnContainer.RootObject.GetComponentsInChildren<UIGrid>(true);
			// Every UIGrid under the button root, inactive ones included because of the true
			// argument, is laid out again after the gauge setup.
			foreach(UIGrid g in grids)
			{
				g.Reposition();
			}
		}
		return false;
	}

	public bool OnWaveMoveEnd_BossNone(sysEventController.Message msg)
	{
		// The progress gauge is shown exactly when the enemy gauge is cleared: always in single
		// play, and in multiplay only when the enemy gauge is not tracking the final target boss.
		// With no enemy gauge the flag stays true and the progress gauge is hidden.
		bool isActEneryGauge = true;

		if(m_EnemyGauge != null)
		{
			if(!appCommon.instance.battleInfo.isMultiPlay||
				!m_EnemyGauge.IsFinalTargetBoss())
			{
				m_EnemyGauge.Setup(null);

				isActEneryGauge = false;
			}
		}
		if(m_ProgressGauge != null)
		{
			m_ProgressGauge.SetActive(!isActEneryGauge);
		}

		return false;
	}

	public bool OnDispTapIcon(sysEventController.Message msg)
	{
		if(m_ArmyController != null)
		{
			// Spawns a touch-position marker at the army controller's current touch point. This
			// handler always returns true.
			appUITouchPos.Create(m_ArmyController.CurrentTouchPos);
		}

		return true;
	}

	private bool OnEnergyBomb(sysEventController.Message msg)
	{
		// ローカルの演出ステージ.
		if (appTeamManager.localTeam.stageSetting.IsDirection())
		{
			return true;
		}

		// The handler checks the controller's flick flag itself before firing, rather than relying
		// on the event alone.
		if (m_ArmyController.isInputEnergyBomb)
		{
			appTeamManager.localTeam.FireEnergyBomb();
		}

		return false;
	}

	private bool OnEnergyBombTouch(sysEventController.Message msg)
	{
		// ローカルの演出ステージ.
		if (appTeamManager.localTeam.stageSetting.IsDirection())
		{
			return true;
		}

		// Only the Start phase of the energy-bomb input calls TouchEnergyBomb; other phases are
		// ignored.
		if (m_ArmyController.getInputEBPhase == appUIFlickPanelIngame.BBInputPhase.Start)
		{
			appTeamManager.localTeam.TouchEnergyBomb();
		}

		return false;
	}

	private bool OnTouchAutoMode(sysEventController.Message msg)
	{
		// The buttons are synced from the state read back after the toggle, not from the branch
		// that was taken.
		appSoundManager.instance.PlaySE("btnNext");

		if(appCommon.instance.IsAutoMode())
		{
			appCommon.instance.OffAutoMode();
		}
		else
		{
			appCommon.instance.OnAutoMode();
		}
		SetAutoModeButtons(appCommon.instance.IsAutoMode());

		return false;
	}

	private bool OnTouchSwitchTimeDisp(sysEventController.Message msg)
	{
		if(m_Tweens == null)
		{
			return false;
		}

		// マルチプレイで記録を出さないゲームは切り替え無効.
		if (appCommon.instance.battleInfo.isMultiPlay)
		{
			return false;
		}

		#region Tween実行中なら抜ける.
		// While the open tween of the current display is still playing the tap is ignored, which
		// keeps the open and close animations from being started over each other.
		NGUITweenList.Group group = m_Tweens.GetGroup(GetTimeOpenTween(m_TimeDispType));
		if(group != null)
		{
			if(group.IsEnable())
			{
				return false;
			}
		}
		#endregion

		#region 現在の表示を閉じる.
		// The close tween of the current type and the open tween of the next type start in the
		// same call, and m_TimeDispType changes only after both. UiUpdate also calls this handler
		// with a null message to move away from the S-rank time.
		group = m_Tweens.GetGroup(GetTimeCloseTween(m_TimeDispType));
		if(group != null)
		{
			group.Play(true);
		}
		#endregion

		appSoundManager.instance.PlaySE("btnNext");

		#region 切り替え.
		TimeDispType nextType = GetNextTimeDispType(m_TimeDispType);

		// 開くTweenを始動.
		group = m_Tweens.GetGroup(GetTimeOpenTween(nextType));
		if(group != null)
		{
			group.Play(true);
		}

		m_TimeDispType = nextType;
		#endregion
		return false;
	}


	//================================================================
	// function.
	//================================================================
	protected void UiUpdate()
	{
		// Runs each frame; battleInfo is read once here for the pause checks further down.
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;

		if(appUICheerController.instance != null)
		{
			appUICheerController.instance.Update();
		}

		_UpdateLabels(false);

		UpdateLifeGauges();
		UpdateProgressGauges();
		_UpdateCrystalGauge(false);

		UpdateIconNumCtrl();

		// While the boss flash is enabled, its remaining time counts down by the frame delta, and
		// the flash turns off at zero or below.
		m_BossFlash.Update();
		if(m_BossFlash.IsEnable)
		{
			m_BossFlashTime -= sysTimerManager.DeltaTime;
			if(m_BossFlashTime <= 0.0f)
			{
				SetBossFlashEnable(false);
			}
		}

		UpdateDamageDirections();

		if(m_PowerUp != null)
		{
			// The power-up panel advances only while the view is not paused, but its change
			// callback is registered again every frame regardless of pause.
			if (isPaused == false)
			{
				m_PowerUp.Update();
			}
			m_PowerUp.SetOnChanged(OnChangePowerUp);
		}

		if(m_CrystalController != null)
		{
			m_CrystalController.Update(appCommon.instance.battleInfo.crystalFromShardCntDisp);
		}
		if(m_DirectionItemConroller != null)
		{
			m_DirectionItemConroller.Update();
		}

		UpdateCharaStatus();

		if(m_OpenClose != null)
		{
			// Buttons close on pause and reopen on resume. The IsOpen and IsClose checks start
			// each tween only once per change of state.
			if(battleInfo.isPause)
			{
				// ポーズなら各種ボタンを閉じる
				if(m_OpenClose.IsOpen)
				{
					m_OpenClose.CloseOnly(TWEEN_CLOSE_BUTTONS);
				}
			}
			else
			{
				// ポーズ解除なら各種ボタンを開く
				if(m_OpenClose.IsClose)
				{
					m_OpenClose.Open(TWEEN_OPEN_BUTTONS);
				}
			}
		}

		if(m_PlayLog != null)
		{
			m_PlayLog.Update();
		}

		// 限定キャラ1度きり紹介Update.
		if(m_PlayablePopup != null)
		{
			m_PlayablePopup.Update();
		}

		// One-shot check that runs only while neither the battle nor its timer is paused. Once the
		// timer passes a positive m_SpeedClearTimeS, an S-rank display is switched to the next
		// type. m_IsTimeAutoShift then stops further checks, even if the switch itself returned
		// early.
		if(m_IsTimeAutoShift == false && battleInfo.isPause == false && battleInfo.isTimePause == false)
		{
			if(m_SpeedClearTimeS > 0.0f && battleInfo.timer > m_SpeedClearTimeS)
			{
				if(m_TimeDispType == TimeDispType.SPEED_CLEAR_S)
				{
					OnTouchSwitchTimeDisp(null);
				}

				m_IsTimeAutoShift = true;
			}
		}
	}

	protected void UiUpdateInput()
	{
		// Input handling is kept apart from UiUpdate and only drives the army controller.
		_UpdateArmyControl();
	}

	private void UpdateIconNumCtrl()
	{
		if (m_LifeIconCtrl != null)
		{
			// The life icon counter shows the team manager's revive count.
			m_LifeIconCtrl.Update(appTeamManager.instance.GetReviveNum());
		}
	}

	private void UpdateLifeGauges()
	{
		// ローカルプレイヤーのライフ.
		appTeamPlayer p = appTeamManager.localPlayer;
		if(p != null)
		{
			if(m_PlayerGauge != null)
			{
				m_PlayerGauge.SetValue(p.GetLife());
			}
		}

		// Each player with an entry in m_MultiPlayerGauge, keyed by player id, gets its gauge set
		// to its life if it is an AI player or connected, and hidden otherwise. Players without an
		// entry are skipped. With no players at all, every multiplayer gauge is hidden and the
		// dictionary is emptied.
		int cnt = appTeamManager.instance.GetPlayerNum();
		if(cnt > 0)
		{
			System.Action<appTeamPlayer> callback = (appTeamPlayer player) =>
				{
					// ゲージ取得.
					appUIDoubleGauge gauge = null;

					if(m_MultiPlayerGauge.TryGetValue(player.GetId(), out gauge))
					{
						if(gauge != null)
						{
							// - AIプレイヤーorパーティー.
							if(player.isCom ||
								player.IsConnected())
							{
								// ゲージ位置セット
								gauge.SetValue(player.GetLife());
							}
							// - 外部プレイヤーandパーティーじゃない.
							else
							{
								// ゲージを隠す。
								gauge.gameObject.SetActive(false);
							}
						}
					}
				};
			appTeamManager.instance.CallPlayer(callback);
		}
		else
		{
			// 不要になった人たちから順番に消す.
			foreach(KeyValuePair<int, appUIDoubleGauge> gaugePair in m_MultiPlayerGauge)
			{
				if(gaugePair.Value != null)
				{
					gaugePair.Value.gameObject.SetActive(false);
				}
			}
			// 削除
			m_MultiPlayerGauge.Clear();
		}
	}

	private void UpdateProgressGauges()
	{
		if(m_ProgressGauge == null)
		{
			return;
		}
		// Nothing is updated while the gauge is inactive, so hiding it in OnBossAppear or further
		// down also stops these updates.
		if(!m_ProgressGauge.IsActive)
		{
			return;
		}

		bool isMulti = appCommon.instance.battleInfo.isMultiPlay;
		appTeam[] teams = appTeamManager.instance.GetTeams();
		foreach(appTeam team in teams)
		{
			// マルチ、但し、外部プレイヤーで未接続の場合はゲージを解除。
			if(isMulti)
			{
				// In multiplay, a team whose leader is missing or disconnected has its gauge
				// marker deactivated. This first loop applies the check to every team, the local
				// one included.
				appTeamPlayer teamLeader = team.GetPlayerLeader();
				if(teamLeader == null ||
					!teamLeader.IsConnected())
				{
					m_ProgressGauge.Deactivate(team.GetIndex());
					continue;
				}
			}

			List<appTeamPlayer> players = team.GetPlayerList();
			if(players != null && players.Count > 0)
			{
				// 先頭が先行するので、先頭だけ取得.
				appTeamPlayer p = players[0];
				// Only the first player of the team is read, and the gauge value is the x position
				// of that player's leader member.
				appTeamPlayer.Member leader = p != null ? p.GetLeaderMember() : null;
				if(leader != null)
				{
					float pos = leader.GetPos().x;
					m_ProgressGauge.SetValue(team.GetIndex(), pos);
				}
			}
		}

		// マルチなら、全員のボスが現れていたらプログレスゲージは出さない.
		if(isMulti)
		{
			// The gauge is hidden once every counted team's current area has at least one boss
			// element. The local team is always counted and remote teams only while their leader
			// is connected. If no team is counted, the flag stays true.
			bool IsAllAppearBoss = true;
			foreach(appTeam team in teams)
			{
				// マルチ、但し、ローカルではなく外部プレイヤーで未接続の場合はゲージを解除。
				if(!team.isLocal)
				{
					appTeamPlayer teamLeader = team.GetPlayerLeader();
					if(teamLeader == null ||
						!teamLeader.IsConnected())
					{
						continue;
					}
				}

				appStageSetting setting = team.GetStageSetting();
				appStageSetting.AreaInfo area = setting.GetCurrentArea();
				IsAllAppearBoss &= area.bossElements.Count > 0;
			}

			if(IsAllAppearBoss)
			{
				m_ProgressGauge.SetActive(false);
			}
		}
	}

	private void _UpdateLabels(bool isInit)
	{
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
		if(battleInfo == null)
		{
			return;
		}

		if(m_TimeLabel != null)
		{
			// The shown time is the battle timer plus the multiplay clear offset, clamped to 0 to
			// 999.99 and truncated to hundredths, with the point shown as a colon. For example,
			// 65.678 becomes 6567, then 65.67, then "065.67", then "065:67".
			float time = Mathf.Clamp(battleInfo.timer + m_TimeOffsetInMultiClear, 0.0f, 999.99f);
			string strTime = (Mathf.FloorToInt(time * 100.0f) * 0.01f).ToString("000.00");
			m_TimeLabel.text = strTime.Replace(".", ":");
		}
		m_CoinSet.SetValue(battleInfo.coinDisp, !isInit);
		// ジュエル.
		if(m_JewelLabel != null)
		{
			// The jewel label shows the sum of three displayed crystal counts; AddCrystalNumOnDisp
			// caps its counter at the same sum.
			NGUIUtil.SetNumToText(m_JewelLabel, (battleInfo.crystalDisp + battleInfo.crystalFromShardCntDisp + battleInfo.crystalDummyDisp));
		}
		m_MaterialSet.SetValue(battleInfo.materialDispCnt, !isInit);
	}

	private void _UpdateCrystalGauge(bool isInit)
	{
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
		if(battleInfo == null)
		{
			return;
		}

		// The gauge fill is the displayed shard rate. The crystal counter shows
		// m_CrystalNumOnDisp, which advances through AddCrystalNumOnDisp rather than being read
		// from battleInfo.
		if(m_CrystalGauge != null)
		{
			// クリスタルゲージ.
			m_CrystalGauge.fillAmount = battleInfo.currentCrystalShardDispRate;
		}

		m_CrystalSet.SetValue(m_CrystalNumOnDisp, !isInit);
	}

	// アーミーコントローラー処理セット.
	private void _UpdateArmyControl()
	{
		if(m_ArmyController == null)
		{
			return;
		}

		// ゲーム停止中.
		if(!isActive)
		{
			// While the view is inactive, stored gestures are cleared every frame and none of them
			// reaches the leader.
			m_ArmyController.Clear();
			return;
		}

		// リーダーの操作.
		appTeamPlayer.Operation leaderOperation = appTeamManager.localPlayer.operation;

		// 更新.
		if(m_ArmyController.IsChanged)
		{
			// 操作分岐.
			bool isFireEnergyBomb = false;
			// When the energy bomb can fire, a flick sends ENERGY_BOMB and suppresses all leader
			// movement for this change. A tap in the Start phase sends ENERGY_BOMB_TOUCH but still
			// lets the movement below run.
			if(appTeamManager.localTeam.IsFireEnergyBombEnable())
			{
				// フリック.
				if(m_ArmyController.isInputEnergyBomb)
				{
					touchEvent.Send(TouchEvent.ENERGY_BOMB);
					isFireEnergyBomb = true;
				}
				// タップ.
				else if(m_ArmyController.getInputEBPhase == appUIFlickPanelIngame.BBInputPhase.Start)
				{
					touchEvent.Send(TouchEvent.ENERGY_BOMB_TOUCH);
				}
			}

			// Directions are exclusive and tested in the order right, left, down, up. Then a click
			// calls OnClick; otherwise, if no press is held, OnReleaseTouch is called.
			if(!isFireEnergyBomb)
			{
				// スワイプ.
				if(m_ArmyController.IsSwipeOn)
				{
					leaderOperation.OnRight();
				}
				// スワイプLeft.
				else if(m_ArmyController.IsLeftOn)
				{
					leaderOperation.OnLeft();
				}
				// スワイプ/下.
				else if(m_ArmyController.IsBottomOn)
				{
					leaderOperation.OnDown();
				}
				// スワイプ/上.
				else if(m_ArmyController.IsTopOn)
				{
					leaderOperation.OnUp();
				}

				// クリック.
				if(m_ArmyController.IsClickOn)
				{
					leaderOperation.OnClick();
				}
				else if(!m_ArmyController.IsPressOn)
				{
					leaderOperation.OnReleaseTouch();
				}
			}

			// The controller is cleared once its changes have been turned into operations or
			// events.
			m_ArmyController.Clear();
		}
		// ホールド
		else if(m_ArmyController.IsPressOn)
		{
			// With no new change, a held press becomes OnHold every frame.
			leaderOperation.OnHold();
		}

		// スワイプ継続
		if(!m_ArmyController.IsChanged && m_ArmyController.IsSwipeOn)
		{
			// A swipe that is still on while nothing changed keeps calling OnRight each frame.
			leaderOperation.OnRight();
		}
	}

	private void UpdateDamageDirections()
	{
		// ダメージのあった方向を受け取る.
		appDamageFlashController.Update();

		// A hit shakes the player life gauge along the up and left axes, with amplitude 30 for the
		// maximum-damage case and 10 otherwise, both at frequency 1 and duration 1.
		if(appDamageFlashController.IsDamage)
		{
			Vector3 vib1 = Vector3.zero;
			Vector3 vib2 = Vector3.zero;
			float vibFrequency = 1.0f;
			float vibDurabilityTime = 1.0f;

			if(appDamageFlashController.IsMaxmumDamage)
			{
				vib1 = Vector3.up * 30.0f;
				vib2 = Vector3.left * 30.0f;
			}
			else
			{
				vib1 = Vector3.up * 10.0f;
				vib2 = Vector3.left * 10.0f;
			}

			if(m_Shakers != null)
			{
				m_Shakers.playerLifeGauge.Shake(vib1, Vector3.up, vibFrequency, vibDurabilityTime);
				m_Shakers.playerLifeGauge.Shake(vib2, Vector3.left, vibFrequency, vibDurabilityTime);
			}
		}

		if(m_Shakers != null)
		{
			m_Shakers.Update();
		}

		// ライフが一定以下で赤いやつを表示.
		{
			if(m_Alert != null && m_Alert.widget != null)
			{
				float lifeMax = appTeamManager.localPlayer.GetLifeMax();
				float life = appTeamManager.localPlayer.GetLife();
				// Life of 1 or less is treated as rate 0, which gives the fastest pulse below.
				float lifeRate = life > 1.0f ? (life / lifeMax) : 0.0f;

				if(m_Alert.IsActive)
				{
					if(lifeRate > UIDamageAlert.LIFE_PARCENTAGE_THRESHOLD)
					{
						m_Alert.widget.alpha = 0.0f;
					}
					else
					{
						// Below the threshold T the pulse speeds up as life falls. At a rate of
						// T/2, rate is 0.5 and sinCount grows by 2.5 per second, and alpha =
						// 0.9·|sin| + 0.1 stays between 0.1 and 1.0. Above the threshold the alert
						// is fully transparent.
						float rate = 1.0f - (lifeRate / UIDamageAlert.LIFE_PARCENTAGE_THRESHOLD);
						m_Alert.sinCount += (rate * sysTimerManager.DeltaTime * 5.0f);
						m_Alert.widget.alpha = (Mathf.Abs(Mathf.Sin(m_Alert.sinCount)) * 0.9f) + 0.1f;
					}
				}
			}
		}
	}

	private void UpdateCharaStatus()
	{
		// Status slots follow member indices. An index past m_CharaStatus or with a null slot is
		// skipped, and a slot whose member is gone is closed.
		int cnt = appTeamManager.localPlayer.GetMemberCount();
		for(int i = 0; i < cnt; i++)
		{
			// 上限チェック
			if(m_CharaStatus.Length <= i)
			{
				continue;
			}

			// 存在しない
			appUICharaStatus status = m_CharaStatus[i];
			if(m_CharaStatus[i] == null)
			{
				continue;
			}

			appTeamPlayer.Member member = appTeamManager.localPlayer.GetMember(i);
			if(member == null)
			{
				status.Close();
			}
			else
			{
				appCharaElement element = member.GetElement();
				if(element != null)
				{
					if(element.IsAngerMax())
					{
						// IsPlayed latches the anger-max popup so it opens once each time the
						// anger reaches max. It is reset only when the element is no longer at
						// max.
						if(!status.IsActive &&
							!status.IsPlayed)
						{
							status.Open();
							status.SetType(appUICharaStatus.Type.ANGER_MAX);
							status.SetAutoClose(true, 1.0f);

							// The popup sits above the character at 1.2 times its body radius, or
							// at 0.5 when the element has no owner.
							appObject owner = element.GetOwner();
							// 男と女でサイズが異なる
							status.SetOffset(Vector3.up * ((owner != null) ? owner.GetBodyRadius() * 1.2f : 0.5f));
							status.IsPlayed = true;
						}
					}
					else
					{
						status.IsPlayed = false;
					}
				}

				// 位置セット.
				status.SetPos(member.GetPos());
			}

		}
	}

	// パワーアップ変更コールバック.
	private void OnChangePowerUp(appCommonParam.WeaponType type)
	{
		// Registered through SetOnChanged in UiUpdate. Every local member whose weapon type
		// matches gets a POEWR_UP popup with auto close set to 1.0, and the power-up panel opens
		// afterwards in every case.
		int cnt = appTeamManager.localPlayer.GetMemberCount();
		for(int i = 0; i < cnt; i++)
		{
			// 上限チェック
			if(m_CharaStatus.Length <= i)
			{
				continue;
			}

			// 存在チェック.
			appUICharaStatus status = m_CharaStatus[i];
			if(status == null)
			{
				continue;
			}

			// 存在する
			appTeamPlayer.Member member = appTeamManager.localPlayer.GetMember(i);
			if(member == null)
			{
				continue;
			}

			appCharaElement element = member.GetElement();
			if(element == null)
			{
				continue;
			}

			// タイプチェック。
			if(type == element.GetWeaponType())
			{
				// 開く
				status.Open();
				// タイプ
				status.SetType(appUICharaStatus.Type.POEWR_UP);
				// AutoClose有りでOpen
				status.SetAutoClose(true, 1.0f);

				appObject owner = element.GetOwner();
				// 男と女でサイズが異なる
				status.SetOffset(Vector3.up * ((owner != null) ? owner.GetBodyRadius() * 1.2f : 0.5f));
			}
		}

		// 画面左下のパワーアップをOpen.
		m_PowerUp.Open();
	}

	public void StartCutin(appChara chara)
	{
		if(chara == null ||
			chara.element == null ||
			chara.element.data == null)
		{
			return;
		}

		// The existence check searches the whole view controller, while EndCutin and IsEndCutin
		// look only at the current layer. The view is built from the character data's id as an int
		// and from m_CutinObject.
		appGameCutInView cutin = viewController.GetView<appGameCutInView>();
		if(cutin == null)
		{
			viewController.Push("gameCutin", new appGameCutInView("cutin", chara.element.data.GetIdToInt(), m_CutinObject));
		}

		// The anger flag is cleared even when no view was pushed because a cutin already existed.
		m_CalledAngerAttack = false;
	}
	public void EndCutin()
	{
		// マスクを置いてあったので消さないと暗くなる.
		appGameCutInView cutin = viewController.GetCurrentLayer().GetView<appGameCutInView>();
		if(cutin != null)
		{
			// Pops the top view only when a cutin is on the current layer; the anger flag is
			// cleared either way.
			viewController.Pop();
		}

		m_CalledAngerAttack = false;
	}

	// カットインが終了しているか？
	public bool IsEndCutin()
	{
		// マスクを置いてあったので消さないと暗くなる.
		appGameCutInView cutin = viewController.GetCurrentLayer().GetView<appGameCutInView>();
		if(cutin == null)
		{
			return true;
		}

		return false;
	}

	// チュートリアル開始.
	public void StartTutorial(long gimmickId)
	{
		// 後で他のオブジェクトを使用するように変更するかも。
		appGameTutorialView tutorial = viewController.GetCurrentLayer().GetView<appGameTutorialView>();
		if(tutorial == null)
		{
			// This variant builds the tutorial from a gimmick id. Like every overload here, it
			// pushes a view only if the current layer has no tutorial view.
			viewController.Push("tutorial", new appGameTutorialView("tutorial", m_TutorialObject, gimmickId));
		}
	}
	public void StartTutorial(appGameTutorialView.TutorialUISet uiSet)
	{
		// The set-based overloads all end in StartTutorial(array, title). The FromMessage variants
		// first look up the title by titleId in the UI messages under "Panel_Game" and "Tutorial",
		// and the untitled array overload passes null.
		appGameTutorialView.TutorialUISet[] setArray = {uiSet};
		StartTutorial(setArray);
	}
	public void StartTutorialFromMessage(appGameTutorialView.TutorialUISet uiSet, string titleId)
	{
		string title = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "Tutorial", titleId);
		appGameTutorialView.TutorialUISet[] setArray = {uiSet};
		StartTutorial(setArray, title);
	}
	public void StartTutorial(appGameTutorialView.TutorialUISet uiSet, string title)
	{
		appGameTutorialView.TutorialUISet[] setArray = {uiSet};
		StartTutorial(setArray, title);
	}
	public void StartTutorial(appGameTutorialView.TutorialUISet[] uiSetArray)
	{
		StartTutorial(uiSetArray, null);
	}
	public void StartTutorialFromMessage(appGameTutorialView.TutorialUISet[] uiSetArray, string titleId)
	{
		string title = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "Tutorial", titleId);
		StartTutorial(uiSetArray, title);
	}
	public void StartTutorial(appGameTutorialView.TutorialUISet[] uiSetArray, string title)
	{
		// 後で他のオブジェクトを使用するように変更するかも。
		appGameTutorialView tutorial = viewController.GetCurrentLayer().GetView<appGameTutorialView>();
		if(tutorial == null)
		{
			viewController.Push("tutorial", new appGameTutorialView("tutorial", m_TutorialObject, uiSetArray, title));
		}
	}
	// チュートリアル終了.
	public void EndTutorial()
	{
		// 後で他のオブジェクトを使用するように変更するかも。
		appGameTutorialView tutorial = viewController.GetCurrentLayer().GetView<appGameTutorialView>();
		if(tutorial != null)
		{
			// Pops only when a tutorial view is on the current layer.
			viewController.Pop();
		}
	}
	// チュートリアルが終了しているか？
	public bool IsEndTutorial()
	{
		// チュートリアル中かどうかの確認も兼ねて.
		appGameTutorialView tutorial = viewController.GetCurrentLayer().GetView<appGameTutorialView>();
		if(tutorial == null)
		{
			return true;
		}

		return false;
	}

	public void OnActuateStrikeSaberGainFromItem(int itemId, int index)
	{
		appItemParam.QuestEffectData effectData = appItemParam.GetQuestEffectData(itemId);

		if (effectData == null)
		{
			return;
		}

		appTeamPlayer player = appTeamManager.localPlayer;

		appTeamPlayer.Member member = player != null ? player.GetMember(index) : null;
		appCharaElement element = member != null ? member.GetElement() : null;

		if (element != null)
		{

			// A leader gains the leader amount and other members the float amount. Only the leader
			// also has the item's condition applied, and its result takes effect at once through
			// UpdateImmidiate.
			float amt = member.IsLeader() ? effectData.GetLeaderAmt() : (float)effectData.GetFloatAmt();

			element.AddAnger(amt);

			appSoundManager.instance.PlaySE("statusUp2", 0.5f);

			if (member.IsLeader())
			{
				if (effectData.GetCondition() != null)
				{
					appConditionProcessor.Result result = effectData.GetCondition().Update(element);

					if (result != null)
					{
						result.UpdateImmidiate();
					}
				}
			}

		}
	}

	public void OnActuateStrikeSaberGainFromLuckAbility(int amt, int index)
	{
		appTeamPlayer player = appTeamManager.localPlayer;

		appTeamPlayer.Member member = player != null ? player.GetMember(index) : null;
		appCharaElement element = member != null ? member.GetElement() : null;

		if (element != null)
		{
			// Unlike the item variant, there is no leader case here; the integer amount goes
			// straight to AddAnger.
			element.AddAnger(amt);

			appSoundManager.instance.PlaySE("statusUp2", 0.5f);
		}
	}

	public void OnActuateLifeGain(int itemId, int index)
	{
		appItemParam.QuestEffectData effectData = appItemParam.GetQuestEffectData(itemId);

		if (effectData == null)
		{
			return;
		}

		appTeamPlayer player = appTeamManager.localPlayer;

		if (player == null)
		{
			return;
		}

		// Members without an object are skipped. The leader receives the item's condition, applied
		// at once, and other members only get CreateEffect_Heal. The life-gain tween and sound
		// play even if no member was processed.
		for (int i = 0; i < player.GetMemberCount(); i++)
		{
			appTeamPlayer.Member member = player.GetMember(i);

			appObject obj = member != null ? member.GetObject() : null;

			if (obj == null)
			{
				continue;
			}

			if (member.IsLeader())
			{
				if (effectData.GetCondition() != null)
				{
					appConditionProcessor.Result result = effectData.GetCondition().Update(obj.elementBase);

					if (result != null)
					{
						result.UpdateImmidiate();
					}
				}
			}
			else
			{
				obj.CreateEffect_Heal();
			}
		}

		NGUITweenList.Group group = m_Tweens.GetGroup(TWEEN_LIFE_GAIN);

		if (group != null)
		{
			group.Play(true);
		}

		appSoundManager.instance.PlaySE("recoverLife", 1.0f);
	}

	//================================================================
	private bool IsEnableSummon()
	{
		return true;
	}

	// 募る処理.
	//BossKillBonusセット.
	private Vector3[] GetLuckBonusPos(List<appTeamPlayer> plys)
	{
		// カメラの位置.
		float cameraZPos = -Camera.main.transform.position.z;
		// Points start at 40% of the screen width and 120% of the height, above the top edge since
		// Unity screen coordinates start at the bottom. Each further player moves right by 10% of
		// the width, so on a 1280-wide screen index 2 lands at x = 512 + 256 = 768. The z value is
		// the distance from the camera, which ScreenToWorldPoint expects.
		Vector3 basePos = new Vector3(Screen.width * 0.4f, Screen.height * 1.2f, cameraZPos);

		Vector3[] pos = new Vector3[plys.Count];
		for(int i = 0; i < plys.Count; i++)
		{
			Vector3 p = basePos;
			p.x += Screen.width * 0.1f * i;
			pos[i] = Camera.main.ScreenToWorldPoint(p);
		}
		return pos;
	}

	private Vector3 CalcTreasurePos(int idx)
	{
		Vector3 basePos = new Vector3(Screen.width * 0.4f, Screen.height * 1.2f, 0);
		Camera cmr = Camera.main;
		// Uses the same layout as GetLuckBonusPos for a single index. Without a main camera, the
		// screen-space point is returned unconverted.
		if(cmr == null) return basePos;

		// カメラの位置.
		basePos.z = -cmr.transform.position.z;

		Vector3 p = basePos;
		p.x += Screen.width * 0.1f * idx;
		return cmr.ScreenToWorldPoint(p);
	}

	private int CalcLuckToSharedCrystal(int luck)
	{
		// 計算中.
		if(luck <= 0)
		{
			return 0;
		}

		int ret = 0;

		// 保留が100%以上の場合は丸め.
		ret = (luck / 100) * TWEEN_ANGER_MAX;
		luck -= (ret * TWEEN_ANGER_MAX);

		if(luck == 99)
		{
			ret += TWEEN_ANGER_MAX;
		}
		else
		{
			ret += (luck / TWEEN_ANGER_MAX);
		}

		return ret;
	}

	private appGimmickTreasureBox CreateTreasureBox(Vector3 pos)
	{
		// Gimmic用ジェネレータ
		string id = "23100004";

		appObjectLayer layer = appObjectLayer.defaultLayer;

		// Creates a box gimmick on the default layer from a fixed id, registers it with the layer
		// and makes the created gimmick its owner. It returns null if the element cannot be
		// created or the owner is not a treasure box.
		appGimmickElement e = appGimmickManager.instance.CreateElement("box", layer, 1, id, pos);

		if(e != null)
		{
			e.Setup(null);
			e.SetCtrl(true);

			// Layerに追加.
			appGimmick gimmick = layer.CreateGimmick(e);
			e.SetOwner(gimmick);

			appGimmickTreasureBox treasureBox = e.GetOwner() as appGimmickTreasureBox;
			if(treasureBox != null)
			{
				// パーティクルを飛ばさないので、縦向きの力とZ方向の力は0.
				treasureBox.SetUpperPower(0.0f);
				treasureBox.SetForwardPower(0.0f);

				treasureBox.SetAutoOpen(true);
			}
			return treasureBox;
		}
		return null;
	}

	private void OpenLuckBonus(Dictionary<int, int> dict, List<appTeamPlayer> plys)
	{
		// 募るボーナスオブジェを表示.
		GameObject lckbonusObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "LuckBonus", true);
		if(lckbonusObj != null)
		{
			lckbonusObj.SetActive(true);
		}

		#region Tweenオープン.
		NGUITweenList.Group open = m_Tweens.GetGroup(TWEEN_OPEN_LUCK_BONUS);
		if(open != null)
		{
			open.Play(true);
		}
		#endregion

		// The panel and its open tween are shown before the battle info check, so they appear even
		// without info.
		appGameParam.BattleInfo info = appCommon.instance.battleInfo;
		if(info == null)
		{
			return;
		}

		// プレイヤー数に合わせて不要なゲージを非アクティブ化.
		for(int i = 0; i < plys.Count; i++)
		{
			appTeamPlayer ply = plys[i];

			int luck = 0;

			// Rows are found by the names Player01, Player02 and so on from the list index. A
			// player with no battle result has its row hidden, and a player with a result but no
			// entry in dict shows 0.
			GameObject plyObj = GameObjectUtil.FindChildAll(lckbonusObj, "Player" + (i + 1).ToString("00"));
			if(plyObj == null)
			{
				continue;
			}

			// 参加しているプレイヤーか?
			appGameParam.BattleInfo.PlayerResult plyResult = info.GetPlayerResult(ply.GetId());
			if(plyResult != null)
			{
				int charaID = ply.GetId();
				if(dict.ContainsKey(charaID))
				{
					luck = dict[charaID];
				}
			}
			// 参加していないプレイヤーだったら非アクティブ.
			else
			{
				plyObj.SetActive(false);
				continue;
			}

			// Luck値セットを数値.
			UILabel luckLabel = GameObjectUtil.FindChildComponentAll<UILabel>(plyObj, "GetNumLabel");
			if(luckLabel != null)
			{
				luckLabel.text = luck.ToString();
			}
		}
	}
	private void CloseLuckBonus()
	{
		#region Tweenクローズ.
		NGUITweenList.Group open = m_Tweens.GetGroup(TWEEN_CLOSE_LUCK_BONUS);
		if(open != null)
		{
			open.Play(true);
		}
		#endregion
	}

	private void OpenNewRecord(float time, float prevTime, bool isDispPrev)
	{
		// Times are compared in truncated hundredths, so records that match to the hundredth show
		// nothing. The difference is new minus previous: 59.5 against 60.0 gives -50, shown as
		// "-000:50", and that label is visible only when isDispPrev is true.
		int newrecord = Mathf.FloorToInt(time * 100.0f);
		int prevrecord = Mathf.FloorToInt(prevTime * 100.0f);
		int diff = newrecord - prevrecord;
		if(Mathf.Abs(diff) <= 0)
		{
			return;
		}

		GameObject newRecordObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "NewTimeRecord");
		if(newRecordObj == null)
		{
			return;
		}

		newRecordObj.SetActive(true);

		UILabel resultTimeLabel = GameObjectUtil.FindChildComponentAll<UILabel>(newRecordObj, "NewTimeRecordLabel");
		UILabel diffTimeLabel = GameObjectUtil.FindChildComponentAll<UILabel>(newRecordObj, "TimeDifferenceLabel");

		if(resultTimeLabel != null)
		{
			resultTimeLabel.text = (newrecord * 0.01f).ToString("000.00").Replace(".", ":");
		}
		if(diffTimeLabel != null)
		{
			diffTimeLabel.text = (diff * 0.01f).ToString("000.00").Replace(".", ":");
			diffTimeLabel.gameObject.SetActive(isDispPrev);
		}

		NGUITweenList.Group openNewTime = m_Tweens.GetGroup(TWEEN_OPEN_NEW_RECORD);
		if(openNewTime != null)
		{
			openNewTime.Play(true);
		}

		// SE
		appSoundManager.instance.PlaySE("SE_ingameFastestTime");
	}

	// Crystalメモリを上げる
	// シグナル用.
	public void AddCrystalNumOnDisp()
	{
		AddCrystalNumOnDisp(1);
	}
	private void AddCrystalNumOnDisp(int num)
	{
		appGameParam.BattleInfo info = appCommon.instance.battleInfo;
		if(info == null)
		{
			return;
		}

		// The counter advances by one per call and is capped at the three-part sum the jewel label
		// shows. With 3 + 2 + 0, the fifth call reaches 5 and later calls stay there.
		m_CrystalNumOnDisp ++;

		int maxNum = info.crystalDisp + info.crystalFromShardCntDisp + info.crystalDummyDisp;
		// レシートを超えてはならぬ.
		if(m_CrystalNumOnDisp > maxNum)
		{
			m_CrystalNumOnDisp = maxNum;
		}
	}

	public void AddItemDirection(long id, appCommonParam.ItemType itemType, int cnt, string centerSEKey)
	{
		// Packs the values into a DataItem, casting id and type to int, and forwards it to the
		// overload below.
		appNetworkElement.DataItem item = default(appNetworkElement.DataItem);
		item.item_id = (int)id;
		item.item_type = (int)itemType;
		item.cnt = cnt;
		AddItemDirection(item, centerSEKey);
	}
	public void AddItemDirection(appNetworkElement.DataItem item, string centerSEKey)
	{
		if(m_DirectionItemConroller != null)
		{
			UIDirectionItem ctr = m_DirectionItemConroller.Add(item);
			if(ctr != null)
			{
				ctr.Activate(item);

				string atlas = string.Empty;
				string thumb = string.Empty;

				// Only BUILDUP and EVOLUTION items look up an atlas and thumbnail. Any other type,
				// or missing item data, passes empty names to SetSpriteName.
				switch((appCommonParam.ItemType)item.item_type)
				{
					case appCommonParam.ItemType.BUILDUP:
					{
						appItemParam.BuildupData p = appItemParam.GetBuildupData(item.item_id);
						atlas = (p != null) ? p.GetUiAtlas() : string.Empty;
						thumb = (p != null) ? p.GetUiThumbnail() : string.Empty;
					}
					break;
					case appCommonParam.ItemType.EVOLUTION:
					{
						appItemParam.EvolutionData p = appItemParam.GetEvolutionData(item.item_id);
						atlas = (p != null) ? p.GetUiAtlas() : string.Empty;
						thumb = (p != null) ? p.GetUiThumbnail() : string.Empty;
					}
					break;
				}

				ctr.SetSpriteName(atlas, thumb);
				ctr.SetCenterSEKey(centerSEKey);
				ctr.SetTweenType(UIDirectionItem.TweenType.APPER_ON_CENTER);
			}
		}
	}
	
	// ボタンクリックでの切り替え時.
	// 切り替えらない場合もReturnする.
	private TimeDispType GetNextTimeDispType(TimeDispType current)
	{
		// S goes to A, and FASTEST goes to S. Any other type, such as A, goes to S while the
		// record time counts as not cleared, and to FASTEST otherwise.
		if (current == TimeDispType.SPEED_CLEAR_S)
		{
			return TimeDispType.SPEED_CLAER_A;
		}
		else if (current == TimeDispType.FASTEST)
		{
			return TimeDispType.SPEED_CLEAR_S;
		}
		// クリア計測時.
		{
			return appEventParam.ClearInfo.RecordTimes.IsNotClear(m_RecordTime) ? TimeDispType.SPEED_CLEAR_S : TimeDispType.FASTEST;
		}
	}
}
