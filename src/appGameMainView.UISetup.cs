/*
 * Builds the in-game HUD under m_BtnContainer.RootObject by finding child objects by name,
 * attaching gauge, slider and icon components to them, and showing or hiding each part for single
 * or multiplayer play. SetupUI fills m_MultiGaugeList and m_MultiBalloonList with hidden slots.
 * SetupPlayerUI then takes slots from the front of those lists for each non-local player that
 * SetupOtherPlayerUI passes to it, so SetupUI must run first. SetupButton binds named buttons to
 * TouchEvent values, and SetupUITouchEvent maps those values to handlers such as OnTouchPause.
 * ReleaseUI releases the components these methods created and clears the fields that hold them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ゲームシーンの基底View
/// </summary>
public partial class appGameMainView : sysViewBase
{
	//----------------------------------------------
	// orverride定義

	/// <summary>
	/// UIの設定
	/// </summary>
	private void SetupUI()
	{
		// チームレベル管理&敵味方のステータス調整受取
		appTeam team = appTeamManager.localTeam;
		// The local team, player and stage setting can each be null. Every later use below reads
		// them through a null check, apart from the member lookups that use
		// appTeamManager.localPlayer directly.
		appTeamPlayer player = appTeamManager.localPlayer;
		appStageSetting setting = team != null ? team.stageSetting : null;

		//マルチかどうかは初期化処理を分ける
		bool isMulti = appPhotonManager.HasInstance();

		//----------------------------------------------
		// プレイヤー情報のUI表示

		NGUITweenList.Group group = null;

		// プレイヤーゲージ
		GameObject gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "GaugePlayer");
		if (gauge != null)
		{
			// With no local player, the gauge starts at life 1 of a maximum of 1, so the bar shows
			// as full.
			float life = (player != null) ? player.GetLife() : 1.0f;
			float lifeMax = (player != null) ? player.GetLifeMax() : 1.0f;

			m_PlayerGauge = gauge.AddComponent<appUIDoubleGauge>();
			if (m_PlayerGauge != null)
			{
				m_PlayerGauge.Attach2D();
				m_PlayerGauge.WaitLerpTime(0.3f);

				// ゲージバーの描画数
				m_PlayerGauge.AddAllSprite("gauge_bar", "gauge_bar_damage", "gauge_bar_recover");
				m_PlayerGauge.AddLabel("lifeLabel");

				// The arguments are the current value, a minimum of 0 and the maximum, in that
				// order.
				m_PlayerGauge.InitValue(life, 0.0f, lifeMax);

				m_PlayerGauge.Open();
			}
		}
		// reference for multi
		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "GaugeMulti");
		if (gauge != null)
		{

			// Whether the game is multiplayer comes from whether a Photon manager instance exists.
			// This is a different test from battleInfo.isMultiPlay, which SetupSpeedClear and
			// SetupClearTime use.
			if (isMulti)
			{
				gauge.SetActive(true);

				//マルチプレイ用のゲージに格納する
				for (int i = 1; i <= gauge.transform.childCount; i++)
				{
					// The slots are named player_01, player_02 and so on. The loop stops at the
					// first missing name, so only an unbroken numbered run is pooled. For example,
					// with children player_01, player_02 and player_04, only the first two are
					// added. List order is numeric order, and SetupPlayerUI relies on that order
					// when it takes slots from the front.
					var playerName = "player_" + i.ToString("00");

					var child = gauge.transform.FindChild (playerName);
					if (child == null) 
					{
						break;
					}

					m_MultiGaugeList.Add (child.gameObject);
					// Each pooled slot stays hidden until SetupPlayerUI assigns it to a player and
					// activates it.
					child.gameObject.SetActive (false);
				}
			}
			else
			{
				gauge.SetActive(false);
			}
		}

		if (player != null)
		{
			// The local player's balloon is always Balloon_player01 under BalloonSelf, in single
			// and multiplayer alike. It is shown with its window list disabled and its ClearTime
			// child hidden before it is handed to the player.
			gauge = GameObjectUtil.FindChildAll (m_BtnContainer.RootObject, "BalloonSelf");
			
			if (gauge != null)
			{
				gauge.SetActive (true);

				var playerName = "Balloon_player01";

				var child = gauge.transform.FindChild (playerName);
				if (child != null) 
				{
					GameObject childGo = child.gameObject;

					if ( childGo != null) 
					{
						childGo.SetActive (true);

						NGUIWindowList win = childGo.GetComponent<NGUIWindowList>();
						if (win != null) 
						{
							win.Disable();
						}

						GameObject timeobj = GameObjectUtil.FindChildAll (childGo, "ClearTime", true);

						if (timeobj != null)
						{
							timeobj.SetActive(false);
						}

						player.SetBalloon(childGo);
					}
				}
			}
		}

		// reference for multi
		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Balloon");
		if (gauge != null)
		{

			if (isMulti)
			{
				gauge.SetActive(true);

				//マルチプレイ用の吹き出しに格納する
				for (int i = 1; i <= gauge.transform.childCount; i++)
				{
					// This uses the same contiguous-numbering rule as the gauge pool, here for
					// Balloon_player01, Balloon_player02 and so on. SetupPlayerUI consumes these
					// entries alongside the gauges.
					var playerName = "Balloon_player" + i.ToString("00");

					var child = gauge.transform.FindChild (playerName);
					if (child == null) 
					{
						break;
					}
					m_MultiBalloonList.Add (child.gameObject);
					child.gameObject.SetActive (false);
				}
			}
			else
			{
				gauge.SetActive(false);
			}
		}

		// ボスゲージ
		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "GaugeEnemy");
		if (gauge != null)
		{
			m_EnemyGauge = gauge.AddComponent<appUIBossGauge>();
			if (m_EnemyGauge != null)
			{
				m_EnemyGauge.Attach2D();
				// The boss gauge is created but starts inactive.
				m_EnemyGauge.gameObject.SetActive(false);
			}
		}
		// プレイヤー/敵位置ゲージ
		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "PositionPlayer", true);
		if (gauge != null)
		{
			m_ProgressGauge = gauge.AddComponent<appUIMultiSlider>();
			if (m_ProgressGauge != null)
			{
				gauge.SetActive(true);

				// Slot 0 is PosIcon_player, and slots 1 and 2 are PosIcon_player_01 and
				// PosIcon_player_02. Activate and SetValue below address these slots by team
				// index.
				m_ProgressGauge.AddObject(GameObjectUtil.FindChildAll(gauge, "PosIcon_player", true));
				for (int i = 1; i < 3; i++)
				{
					m_ProgressGauge.AddObject(GameObjectUtil.FindChildAll(gauge, "PosIcon_player_" + i.ToString("00"), true));
				}
				appObjectLayer layer = appObjectLayer.defaultLayer;
				// If there is no default layer, the first non-null layer found by index is used.
				// The range and team positions are set only when some layer exists.
				if (layer == null)
				{
					for (int i = 0; i < appObjectLayer.GetLayerNum(); i++)
					{
						layer = appObjectLayer.GetLayer(i);
						if (layer != null)
						{
							break;
						}
					}
				}
				if (layer != null)
				{
					// ボス位置=Boss？一番左,自城右左
					appCharaElement boss = (setting != null) ? setting.GetBossElementCurrent() : null;
					// The slider's minimum is the start base position. Its maximum is the
					// most-right position, replaced by the boss's x when a current boss element
					// exists. For example, with a start base of 0, a most-right of 100 and a boss
					// at x 80, the range is 0 to 80.
					float leftPos = (setting != null) ? setting.GetMostRightPos() : 0.0f;
					float rightPos = (setting != null) ? setting.GetStartBasePos() : 0.0f;

					if (boss != null)
					{
						Vector3 pos = boss != null ? boss.GetPos() : Vector3.zero;
						leftPos = pos.x;
					}
					m_ProgressGauge.SetValueMinMax(rightPos, leftPos);
					// チーム表示
					List<appTeam> teamList = appTeamManager.instance.GetTeamList();
					if (teamList != null)
					{
						foreach (appTeam team2 in teamList)
						{
							if (team2 == null)
							{
								continue;
							}

							// PlayerLeader情報
							m_ProgressGauge.Activate(team2.GetIndex());
							// Every non-null team's slot is activated and reset to 0 first, so a
							// team with no leader or no leader member keeps its icon at 0.
							m_ProgressGauge.SetValue(team2.GetIndex(), 0.0f);
							appTeamPlayer leader = team2.GetPlayerLeader();
							if (leader != null)
							{
								// p1は操作キャラチップ一番左
								appTeamPlayer.Member member = leader != null ? leader.GetLeaderMember() : null;
								if (member != null)
								{
									// Only the x coordinate of the leader member's position is
									// used on the slider.
									var pos = member.GetPos().x;
									m_ProgressGauge.SetValue(team2.GetIndex(), pos);
								}
							}
						}
					}
				}
			}
		}

		//----------------------------------------------
		// アニメーション・獲得数表示
		m_Tweens = new NGUITweenList();
		// The tween list must be initialized before the three count sets, because each Setup call
		// receives m_Tweens and a tween group id.
		m_Tweens.Initialize(m_BtnContainer.RootObject, true);

		m_TimeLabel = GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "timeLabel", true);
		m_JewelLabel = GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "jewelLabel", true);
		m_CrystalGauge = GameObjectUtil.FindChildComponentAll<UISprite>(m_BtnContainer.RootObject, "gainIcon", true);

		m_CrystalSet.Setup(GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "crystal_cnt", true), m_Tweens, TWEEN_CRYSTAL_GET);
		m_MaterialSet.Setup(GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "material_cnt", true), m_Tweens, TWEEN_MATERIAL_GET);
		m_CoinSet.Setup(GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "coin_cnt", true), m_Tweens, TWEEN_COIN_GET);

		// These calls come after the labels and the gain icon are looked up, so the first update
		// has targets to write to.
		_UpdateLabels(true);
		_UpdateCrystalGauge(true);

		// 操作ブロック作成
		// NOTE:effectがすべて透過表示のため、他の表示が重なっているところも操作してしまう！
		// アーミー生成は最背面のコライダーに反応する仕組みにする
		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "ArmyControllerCollider");
		// The flick panel sits on the rearmost collider. Touches that land on transparent effects
		// still reach army creation through it.
		if (gauge != null)
		{
			m_ArmyController = gauge.AddComponent<appUIFlickPanelIngame>();
			// Touches on this panel go to appItemController.instance.CheckTouch. The collider is
			// also bound to TouchEvent.DISP_TAP_ICON, which SetupUITouchEvent routes to
			// OnDispTapIcon.
			m_ArmyController.Initialize();

			// 召喚開始処理を生成に割り当てる
			m_ArmyController.SetOperateDelegate(appItemController.instance.CheckTouch);

			// ボタンを任意のイベントに紐付ける
			// NOTE:1つのコライダーに紐づけられるボタンは1つのみ
			m_BtnContainer.BindCollider2DToEvent(gauge.GetComponent<BoxCollider2D>(), TouchEvent.DISP_TAP_ICON, null, 1.0f);
		}


		// 複数人タッチ許可
		GameObject go = NGUIUtil.GetUIRoot();
		// Multi-touch is turned on for the first UICamera found under the NGUI UI root.
		if (go != null)
		{
			UICamera ui_camera = go.GetComponentInChildren<UICamera>();
			if (ui_camera != null)
			{
				ui_camera.allowMultiTouch = true;
			}
		}

		//----------------------------------------------
		// ライフ表示
		var lifeRoot = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Heart");
		if(lifeRoot != null)
		{
			// ハートの数
			var lifeNum = appTeamManager.instance.GetReviveNum();

			//ここでハートの数を調整
			if (isMulti)
			{

				// In multiplayer, the heart count is the Photon player count rather than the
				// revive count, as long as the player list is not null.
				var playerList = appPhotonManager.instance.GetPlayerList();

				if (playerList != null) 
				{
					lifeNum = playerList.Count;
				}
			}

			var heartGrid = lifeRoot.GetComponentInChildren<UIGrid>();
			if (heartGrid != null)
			{
				for (int i = 0, n = heartGrid.transform.childCount; i < n; i++)
				{
					Transform child = heartGrid.transform.GetChild(i);
					if(child != null)
					{
						// A heart stays visible only when its child index is below lifeNum. For
						// example, with 5 children and lifeNum 3, children 0 to 2 show and 3 and 4
						// are hidden. Reposition then lays the grid out again.
						child.gameObject.SetActive(i < lifeNum);
					}
				}

				heartGrid.Reposition();
			}

			// ライフ状態を管理
			m_LifeIconCtrl = new appUIIconControl();
			if (m_LifeIconCtrl != null)
			{
				// The same lifeNum is passed for both counts, so the icon control starts at its
				// full value.
				m_LifeIconCtrl.Initialize(lifeRoot, "Icon", "Blank", lifeNum, lifeNum);		//ここでハートの数を調整
			}
		}

        // 応援UI
        var cheerRoot = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "CheerRoot", true);
        if (cheerRoot != null)
        {
            // prefab設定はここで実行する
            appUICheerController.Create(cheerRoot);
        }

		//----------------------------------------------
		// ダメージケース
		
		m_Alert.widget = GameObjectUtil.FindChildComponentAll<UIWidget>(m_BtnContainer.RootObject, "Damage", true);
		if(m_Alert.widget != null)
		{
			// The damage overlay starts fully transparent.
			m_Alert.widget.alpha = 0.0f;
		}

		//----------------------------------------------
		// ボスコンセントフラッシュ
		var bossflash = GameObjectUtil.FindChildComponentAll<UIWidget>(m_BtnContainer.RootObject, "Concent", true);
		if (bossflash != null)
		{
			m_BossFlash.Initialize(bossflash);
			m_BossFlash.SetEnable(false);
		}

		//----------------------------------------------
		// 画面揺れ演出
		m_Shakers.playerLifeGauge = new UIShakers.UIShaker(GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "GaugePlayer", true));
		// The shakers wrap the same GaugePlayer and GaugeEnemy objects that the gauge components
		// were added to above.
		m_Shakers.enemyLifeGauge = new UIShakers.UIShaker(GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "GaugeEnemy", true));

		//----------------------------------------------
		// アイテム関連の表示処理
		SetupFlashController();

		// SetupFlashController runs just before this line and creates m_PowerUp, which its flash
		// registrations depend on.
		GameObject root = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Full", true);
		GameObject dummy = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "DummyCrystal", true);


		m_DirectionItemConroller = new UIDirectionItemController(root);
		// The crystal controller receives the direction controller, so the direction controller
		// must be created first.
		m_CrystalController = new UIFullCrystalController(this, dummy, m_DirectionItemConroller, appCommon.instance.battleInfo.crystalFromShardCntReg);

		// 再開時の計算
		if (m_ResumeInfo.isValid)
		{
			// On resume, the displayed crystal count is the sum of three saved counts. For
			// example, 10 crystals, 2 from shards and 1 dummy show as 13.
			m_CrystalNumOnDisp = m_ResumeInfo.battle_crystal + m_ResumeInfo.battle_crystalFromShard + m_ResumeInfo.battle_crystal_dummy;
			m_CrystalSet.SetValue(m_CrystalNumOnDisp, false);
		}
		//----------------------------------------------
		// キャラステータス
		GameObject statusCache = appUIRootContainer.instance.GetCache(appUICharaStatus.key);
		if (statusCache != null)
		{
			// ローカルチームのキャラ数
			var memberNum = appTeamManager.localPlayer.GetMemberCount();

			// The array is sized to the local player's member count. A null member leaves a null
			// slot, so code reading m_CharaStatus must allow for null entries.
			m_CharaStatus = new appUICharaStatus[memberNum];
			for (var index = 0; index < memberNum; ++index)
			{
				var member = appTeamManager.localPlayer.GetMember(index);
				if (member == null)
				{
					continue;
				}

				var statusObject = GameObject.Instantiate(statusCache) as GameObject;

				if (statusObject != null)
				{
					statusObject.name = "CharaStatus" + (index + 1).ToString("00");
					var status = statusObject.AddComponent<appUICharaStatus>();
					if (status != null)
					{
						status.Initialize();
						// Each status is offset by two depth steps per index, so index 3 gets an
						// offset of 6.
						status.SetDepthOffset(index * 2);
						m_CharaStatus[index] = status;
					}
				}
			}
		}

		//----------------------------------------------
		// 幸運付与ボーナス画面

		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "LuckBonus", true);
		if (gauge != null)
		{
			var players = appTeamManager.instance.GetPlayerList();

			//各プレイヤー分のwindowを初期化
			for (int i = 0; i < 3; ++i)
			{
				// Windows Player01 to Player03 are shown only up to the player count. With 2
				// players, Player03 is hidden. The whole LuckBonus root is hidden afterwards
				// either way.
				var player_window = GameObjectUtil.FindChildAll(gauge, "Player" + (i + 1).ToString("00"), true);
				if (player_window != null) 
				{
					player_window.SetActive (i < players.Count);
				}

			}

			//最初は隠してたほうがいい
			gauge.SetActive(false);
		}

		//マルチ用の待機ウィンドウ
		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "MultiLoading", true);
		if (gauge != null)
		{
			// The multiplayer wait window is created hidden.
			m_MultiWait = new appGameMainView.UIMultiWait(gauge);
			if (m_MultiWait != null)
			{
				m_MultiWait.SetActive (false);
			}
		}
		//----------------------------------------------
		// SpeedClear表記セットアップ

		SetupSpeedClear();

		//----------------------------------------------
		// 記録時間
		SetupClearTime();
		
		//----------------------------------------------
		// AutoModeボタン表記セットアップ

		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "AutoBtn", true);
		if (gauge != null)
		{
			gauge.SetActive(true);
			
			m_BtnOnAuto = GameObjectUtil.FindChildAll(gauge, "ActiveBtn", true);
			m_BtnOffAuto = GameObjectUtil.FindChildAll(gauge, "NonactiveBtn", true);

			// The on and off button objects are set to match the current auto mode.
			SetAutoModeButtons(appCommon.instance.IsAutoMode());
		}

		//----------------------------------------------
		// オート戦闘セットアップ

		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "AutoPlay", true);
		if (gauge != null)
		{
			// The AutoPlay indicator is shown only while a round play is running.
			gauge.SetActive(appCommon.instance.roundPlay.IsPlay());
		}

		//----------------------------------------------
		// プレイログセットアップ
		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "GamePlayLog", true);
		if (gauge != null)
		{
			m_PlayLog = new appUIPlayLog(gauge);
		}

		//イニシャルチームはもう作れるから初めからプレイヤー毎のHPGaugeは描いちゃう
		if (isMulti) 
		{
			// In multiplayer, the other players' gauges and balloons are assigned right away,
			// using the pools filled earlier in this method.
			SetupOtherPlayerUI ();
		}
		//----------------------------------------------
		// プレイアブルPOPUP(テスト用)
		gauge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "PlayablePopup", true);
		if (gauge != null)
		{
			m_PlayablePopup = new appUIPlayablePopup(gauge, string.Empty);
		}

		//----------------------------------------------
		// ゲージマックス演出
		group = m_Tweens.GetGroup (TWEEN_ANGER_MAX);

		// The TWEEN_ANGER_MAX group is played last, once every other element is set up.
		if (group != null) 
		{
			group.Play(true);
		}
	}


	/// <summary>
	/// Creates m_PowerUp and registers the five power-up flash types with
	/// appUIPowerUpFlashController. Initialize must run before the AddParams calls. The weapon
	/// types target the WeaponIcon object, the strike-saber types target the character gauge
	/// backgrounds, and life gain targets gauge_bg under GaugePlayer. The two luck variants also
	/// pass the DummyPlayLog object.
	/// </summary>
	private void SetupFlashController()
	{
		//----------------------------------------------
		// 画像の切替え演出
		GameObject powerUp = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "WeaponIcon", true);
		GameObject flash = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Flash", true);

		m_PowerUp = new UIPowerUp(powerUp);
		// On resume, the saved weapon is applied with its level minus one. For example, a saved
		// level of 3 is passed as 2.
		if (m_ResumeInfo.isValid)
		{
			// バトル再開時反映
			m_PowerUp.OnChange(m_ResumeInfo.player_weaponType, m_ResumeInfo.player_weaponLv - 1, false);
		}

		// キャラゲージのバーフレーム
		List<GameObject> gauges = new List<GameObject>();
		int numGauges = appTeamManager.localPlayer.GetMemberCount();
		GameObject gaugeObject = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "GaugePlayer", true);
		gaugeObject = gaugeObject != null ? GameObjectUtil.FindChildAll(gaugeObject , "gauge_bg", true) : null;

		var charaButtonRoot = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "CharaGrid", true);
		if (charaButtonRoot != null)
		{
			for (int i = 0; i < 4; i++)
			{
				// At most four backgrounds are gathered, from CharaButton01 to CharaButton04 under
				// CharaGrid. Buttons or backgrounds that are missing are skipped, so the array can
				// be shorter than four.
				GameObject button = GameObjectUtil.FindChild(charaButtonRoot, "CharaButton" + (i+1).ToString("00"));
				GameObject gaugeSliderObject = button != null ? GameObjectUtil.FindChildAll(button, "Gauge_bar_charaBG", true) : null;
				if (gaugeSliderObject != null)
				{
					gauges.Add(gaugeSliderObject);
				}
			}
		}

		// プレイログ
		// ※ダミーのPlayLogからコンポーネントで連れてくる。
		GameObject dummies = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Dummies", true);
		GameObject dummyPlayLog = dummies != null ? GameObjectUtil.FindChildAll(dummies, "DummyPlayLog", true) : null;

		GameObject[] gaugeSliders = gauges.ToArray();

		appUIPowerUpFlashController.Initialize(flash);
		appUIPowerUpFlashController.AddParams(appUIPowerUpFlashController.Type.WEAPON, powerUp, m_PowerUp.OnChange, false);
		appUIPowerUpFlashController.AddParams(appUIPowerUpFlashController.Type.WEAPON_LUCK_ABILITY, dummyPlayLog, powerUp, m_PowerUp.OnChange, false);
		appUIPowerUpFlashController.AddParams(appUIPowerUpFlashController.Type.STRIKE_SABER, gaugeSliders, OnActuateStrikeSaberGainFromItem, true);
		appUIPowerUpFlashController.AddParams(appUIPowerUpFlashController.Type.STRIKE_SABER_LUCK_ABILTY, dummyPlayLog, gaugeSliders, OnActuateStrikeSaberGainFromLuckAbility, true);
		appUIPowerUpFlashController.AddParams(appUIPowerUpFlashController.Type.LIFE_GAIN, gaugeObject, OnActuateLifeGain, false);
	}

	/// <summary>
	/// Fills the S and A speed-clear labels from the quest data. m_SpeedClearTimeS is stored even
	/// if the label objects are missing.
	/// </summary>
	private void SetupSpeedClear()
	{
		appStageParam.QuestData questData = appCommon.instance.battleInfo.questData;
		if(questData == null)
		{
			return;
		}

		m_SpeedClearTimeS = questData.GetSpeedClearTimeS();

		GameObject base_time_S = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "BaseTime_S", true);
		GameObject base_time_A = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "BaseTime_A", true);
		if(base_time_S == null || base_time_A == null)
		{
			return;
		}

		//----------------------------------------------
		// マルチプレイクリアタイム
		if(appCommon.instance.battleInfo.isMultiPlay)
		{
			// In multiplayer, only the BaseTime_S object is used. It gets the multi caption and
			// the A time, and BaseTime_A is left untouched.
			UILabel base_time_labelA = GameObjectUtil.FindChildComponentAll<UILabel>(base_time_S, "BasetimeLabel", true);
			UILabel time_labelA = GameObjectUtil.FindChildComponentAll<UILabel>(base_time_S, "timeLabel", true);

			string text1 = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "ClearTime", "multi");
			// Times are formatted as "000.00" and the dot is then turned into a colon. For
			// example, 95.5 becomes "095.50" and then "095:50".
			string text2 = questData.GetSpeedClearTimeA().ToString("000.00");

			appUIUtil.SetLabelText(base_time_labelA, text1);
			appUIUtil.SetLabelText(time_labelA, text2.Replace(".", ":"));
		}
		else
		//----------------------------------------------
		// クリアタイム
		{
			UILabel base_time_labelS = GameObjectUtil.FindChildComponentAll<UILabel>(base_time_S, "BasetimeLabel", true);
			UILabel base_time_labelA = GameObjectUtil.FindChildComponentAll<UILabel>(base_time_A, "BasetimeLabel", true);
			UILabel time_labelS = GameObjectUtil.FindChildComponentAll<UILabel>(base_time_S, "timeLabel", true);
			UILabel time_labelA = GameObjectUtil.FindChildComponentAll<UILabel>(base_time_A, "timeLabel", true);

			string text1 = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "ClearTime", "clearTimeS");
			string text2 = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "ClearTime", "clearTimeA");
			string text3 = questData.GetSpeedClearTimeS().ToString("000.00");
			string text4 = questData.GetSpeedClearTimeA().ToString("000.00");

			appUIUtil.SetLabelText(base_time_labelS, text1);
			appUIUtil.SetLabelText(base_time_labelA, text2);
			appUIUtil.SetLabelText(time_labelS, text3.Replace(".", ":"));
			appUIUtil.SetLabelText(time_labelA, text4.Replace(".", ":"));
		}
	}

	private void SetupClearTime()
	{
		// Shows the stored single-play record time for the stage and enables But_Time only outside
		// multiplayer.
		GameObject record_time = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "TimeRecord", true);
		if(record_time == null)
		{
			return;
		}

		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;

		// マルチプレイクリアタイム
		if (battleInfo == null || battleInfo.isMultiPlay)
		{
			// A missing battle info is treated the same as multiplayer, and the record panel is
			// hidden.
			record_time.SetActive(false);
		}
		else
		{
			UILabel time_label = GameObjectUtil.FindChildComponentAll<UILabel>(record_time, "timeLabel", true);

			if (time_label != null)
			{
				appStageParam.QuestData questData = battleInfo.questData;
				appEventParam.ClearInfo.RecordTimes recordtimes = questData != null ? 
					appEventParam.GetClearTimes(questData.GetStageId()) : null;

				if (recordtimes != null)
				{
					float clear_time = recordtimes.GetClearTimeSingle(questData.GetIdToLong());
					string text = clear_time.ToString("000.00");

					time_label.text = text.Replace(".", ":");

					// The value is parsed back from the two-decimal string, so m_RecordTime
					// matches what is displayed. For example, 61.237 is shown as "061:24" and
					// stored as 61.24.
					m_RecordTime = float.Parse(text);
				}
			}
		}

		//----------------------------------------------
		// ボタン入力チェック

		UIButton button = m_BtnContainer.GetSearchButton("But_Time");

		if(button != null)
		{
			// This reads battleInfo again instead of the local copy, so it does not use the null
			// check made above.
			button.isEnabled = !appCommon.instance.battleInfo.isMultiPlay;
		}
	}

	/// <summary>
	/// UIの解除
	/// </summary>
	protected void ReleaseUI()
	{
		// ボタンUI解除
		if (m_BtnContainer != null)
		{
			// Releases everything SetupUI and SetupButton created, clearing each field after its
			// release so that repeated calls skip work already done.
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		//残ってるドロップアイテム画像を全消し
		if (appDropItemManager.instance != null) 
		{
			// This step clears any drop-item images still left on screen.
			appDropItemManager.instance.Release ();
		}

		// 操作キー解除
		if (m_ArmyController != null)
		{
			m_ArmyController.Release();
			m_ArmyController = null;
		}

		// ゲージ系解除
		if (m_PlayerGauge != null)
		{
			m_PlayerGauge.Release();
			m_PlayerGauge = null;
		}
		//マルチゲージ
		if (m_MultiPlayerGauge != null && m_MultiPlayerGauge.Count > 0) 
		{
			foreach (var pair in m_MultiPlayerGauge)
			{
				if (pair.Value != null) 
				{
					pair.Value.Release ();


				}
			} 

			// Every multiplayer gauge is released first, and then the player-id map is emptied.
			m_MultiPlayerGauge.Clear ();
		}

		if (m_EnemyGauge != null)
		{
			m_EnemyGauge.Release();
			m_EnemyGauge = null;
		}
		if (m_ProgressGauge != null)
		{
			m_ProgressGauge.Release();
			m_ProgressGauge = null;
		}

		// ハートアイテム解除
		if (m_LifeIconCtrl != null)
		{
			m_LifeIconCtrl.Release();
			m_LifeIconCtrl = null;
		}

		// 応援UI
		appUICheerController.Remove();

		if (m_Alert != null)
		{
			m_Alert.Release();
			m_Alert = null;
		}

		if (m_BossFlash != null)
		{
			m_BossFlash.Release();
		}

        if (m_Shakers != null)
        {
            // The shakers hold no resources here; the reference is only dropped.
            m_Shakers = null;
        }
	}

	/// <summary>
	/// Assigns the next pooled gauge slot, and then the next balloon slot, to one player. The gauge
	/// is renamed to "player_" followed by the id, initialized from that player's life, and
	/// recorded in m_MultiPlayerGauge under the player's id. If the pool is empty or its front
	/// entry is null, nothing is consumed.
	/// </summary>
	protected void SetupPlayerUI(appTeamPlayer player)
	{
		// マルチ用のプレイヤーゲージと吹き出しの対応づけ
		//スペック上 プレイヤーは3人までなので直接参照する。

		if (m_MultiGaugeList.Count > 0) 
		{
			var gauge = m_MultiGaugeList [0];

			if (gauge != null) 
			{
				gauge.name = ("player_" + player.GetId());
				gauge.SetActive (true);

				appUIDoubleGauge playerGauge = gauge.AddComponent<appUIDoubleGauge> ();
				playerGauge.Attach2D ();
				playerGauge.WaitLerpTime (0.3f);

				// ゲージバーの描画数
				playerGauge.AddFrontAndMiddleDamageSprite ("gauge_bar", "gauge_bar_damage");
				// Unlike the local gauge, which uses AddAllSprite, this gauge sets up its front
				// and damage sprites separately from the recover sprite.
				playerGauge.SetMiddleRecoverSprite ("gauge_bar_recover");
				playerGauge.AddLabel ("lifeLabel");

				playerGauge.InitValue (player.GetLife (), 0.0f, player.GetLifeMax ());

				playerGauge.Open ();

				UILabel widgetName = sysHelper.FindComponentInChildren<UILabel> (playerGauge.gameObject, "label");
				if (widgetName != null) 
				{
					widgetName.text = player.GetName ();
				}

				UISprite noticeBG = GameObjectUtil.FindChildComponentAll<UISprite>(playerGauge.gameObject, "PlayerIndex", true);
				if (noticeBG != null) {
					List<appTeamPlayer> players = appTeamManager.instance.GetPlayerList ();
					// The index badge uses the player's 1-based position in the team manager's
					// player list. The second player gets "Result_2P". A player not in the list
					// gives index -1, which becomes "Result_0P".
					int index = players.FindIndex(o => o == player);
					string setName = ("Result_<n>P");
					setName = setName.Replace("<n>", (index+1).ToString());
					noticeBG.spriteName = setName;
				}


				m_MultiGaugeList.RemoveAt(0);

				m_MultiPlayerGauge.Add (player.GetId(), playerGauge);

				// A balloon is taken only after a gauge has been assigned, so gauges and balloons
				// are paired in pool order.
				if (m_MultiBalloonList.Count > 0) 
				{
					var balloonGo = m_MultiBalloonList [0];

					if (balloonGo != null) 
					{
						balloonGo.SetActive(true);

						NGUIWindowList win = balloonGo.GetComponent<NGUIWindowList>();
						if (win != null) 
						{
							win.Disable();
						}

						player.SetBalloon (balloonGo);
					}
					m_MultiBalloonList.RemoveAt(0);
				}
			}
		}
	}
	//アプリケーションボタン以外のUI
	protected virtual void SetupOtherPlayerUI()
	{
		// SetupPlayerUI is passed together with a filter that accepts only non-local players.
		appTeamManager.instance.CallPlayer (SetupPlayerUI, (p)=>{return !p.isLocal;});
	}

	/// <summary>
	/// ボタンの表示
	/// </summary>
	private void SetupButton()
	{
		// Activates the button root and binds pause, character, and auto-mode buttons to their
		// TouchEvent values.
		if (m_BtnContainer == null)
		{
			return;
		}

		//----------------------------------------------
		// ボタン入力チェック
		m_BtnContainer.RootObject.SetActive(true);
		m_BtnContainer.BindButtonToEvent("Pause", TouchEvent.PAUSE);

		int num = 4;
		UIButtonViewMessage setbutton = null;
		for (int cnt = 0; cnt < num; cnt++)
		{
			var btn_cnt = cnt + 1;
			var buttonName = ( "Button" + btn_cnt.ToString("00"));
			// Buttons map to members in reverse order: Button01 uses member 3 and Button04 uses
			// member 0. The bound message carries the member index as btnId for the ANGER_ATTACK
			// handler.
			appTeamPlayer.Member mem = appTeamManager.localPlayer.GetMember(num - cnt - 1);
			if(mem != null && mem.IsCreate())
			{
				setbutton = m_BtnContainer.BindButtonToEvent(buttonName, TouchEvent.ANGER_ATTACK);

				if (setbutton != null) 
				{
					setbutton.values.AddField ("btnId", mem.GetIndex ());
				}

				// "Chara" plus the button name gives CharaButton01 and so on. This is the same
				// object the else branch hides when the member is absent or not created.
				var charaObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Chara" + buttonName);
				if(charaObj != null)
				{
					var appUIChara = charaObj.AddComponent<appUIIngameCharaIcon> ();
					appUIChara.Setup ();
					appUIChara.SetID (mem.GetIndex ());
				}
			}
			else
			{
				var charaObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "CharaButton"+btn_cnt.ToString("00"));
				if(charaObj != null)
					charaObj.SetActive(false);
			}
		}


		//----------------------------------------------
		// UI設定
		// メニュー開閉処理
		m_OpenClose.Initialize(m_BtnContainer.RootObject);
		// The menu open/close tween is initialized on the button root and opened with
		// TWEEN_OPEN_BUTTONS.
		m_OpenClose.Open(TWEEN_OPEN_BUTTONS);

		//----------------------------------------------
		// Auto Mode
		m_BtnContainer.BindButtonToEvent("AutoBtn", TouchEvent.AUTO_MODE);
	}

	/// <summary>
	/// UIのタッチイベント挙動をプロセスに格納
	/// </summary>
	private void SetupUITouchEvent()
	{
		// All seven handlers are registered under process 0. Each TouchEvent bound in SetupButton
		// and SetupUI reaches its method through this table.
		touchEvent.SetProcess(0, TouchEvent.PAUSE, OnTouchPause);
		touchEvent.SetProcess(0, TouchEvent.ANGER_ATTACK, OnTouchAngerAttack);
		touchEvent.SetProcess(0, TouchEvent.BOSS_APPEAR, OnBossAppear);
		touchEvent.SetProcess(0, TouchEvent.DISP_TAP_ICON, OnDispTapIcon);
		touchEvent.SetProcess(0, TouchEvent.AUTO_MODE, OnTouchAutoMode);
		touchEvent.SetProcess(0, TouchEvent.ENERGY_BOMB, OnEnergyBomb);
		touchEvent.SetProcess(0, TouchEvent.ENERGY_BOMB_TOUCH, OnEnergyBombTouch);
	}

	/// <summary>
	/// ポーズボタンのタッチイベント
	/// </summary>
	private bool OnTouchPause(sysEventController.Message msg)
	{
		//----------------------------------------------
		// ポーズ呼び出しに失敗する条件
		// １：すでにポーズ中の場合
		if(appCommon.instance.battleInfo.isPause)
		{
			// Each refusal returns true. The checks run in order: already paused, boss cut-in not
			// finished, stage direction running, and another view on top.
			return true;
		}
		// ２：ボス出現演出中の場合
		if(!IsEndCutin())
		{
			return true;
		}
		// ３：ボスへの演出中の場合
		if (appTeamManager.localTeam.stageSetting.IsDirection())
		{
			return true;
		}
		// ４：現在のビューがメインゲーム中以外の場合
		sysViewBase current_view = viewController.GetCurrentView();
		if(current_view.GetId() != GetId())
		{
			return true;
		}


		
		
		// The sound plays only once every check has passed.
		appSoundManager.instance.PlaySE("btnNext");
		//----------------------------------------------
		// ポーズビュー解放
		if (appCommon.instance.roundPlay.IsPlay())
		{
			// During a round play the round-play pause window is pushed; otherwise the regular
			// game pause window is pushed, both under the name "pause".
			viewController.Push("pause", new appGameRoundPlayView("pause", appGameRoundPlayView.WindowType.PAUSE));
		}
		else
		{
			viewController.Push("pause", new appGameWindowView("pause", appGameWindowView.WINDOW_TYPE.PAUSE));
		}
		// False is returned only after the pause view has been pushed.
		return false;
	}
}
