/*
 * Holds the per-battle state for one quest: flags, quest and map ids, the battle timer, currency
 * counters, weather, drop tables and multiplayer results. A fresh battle runs Clear, then Setup,
 * then SetQuestStartResponse to load the server's quest-start data, and SetupPost once the weather
 * pattern is known. Resume overwrites the counters from a saved ResumeInfo instead. Most
 * currencies are kept twice: a Reg value that holds the real tally and, for coins, shards and
 * crystals, is reported to sysSecurityLog, and a Disp value that only moves through the matching
 * Disp methods. Update advances the timer each frame, GetDrops hands out server drop boxes, and
 * Result captures end-of-battle player results.
 */
namespace appGameParam {
	/// <summary>
	/// バトル中の情報などの統合クラス
	/// </summary>
	public class BattleInfo {
		/// <summary>
		/// Set from the quest-start response or from the saved resume data; Clear resets it to
		/// false.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool	isFreeContinue;	//!< いつでも再開できるフラグ(NonPとかだとtrueになるやつ)
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool	isTutorial;	//!< チュートリアルである
		/// <summary>
		/// Selects the MULTI play type when AddCrystalShardReg or AddCrystalShardDisp looks up the
		/// next shard threshold. Clear sets it to false and Setup leaves it as it is.
		/// </summary>
		public bool								isMultiPlay;		//!< マルチプレイ
		public bool								isHostPlayer;		//!< ホストプレイヤー
		public appTeamPlayer					hostPlayer;			//!< ホストプレイヤー
		public appStageParam.QuestData			questData;			//!< 難易度込みのクエスト情報
		public string							mapId;				//!< マップID
		public appCommonParam.StageResult		result;				//!< ステージ結果
		/// <summary>
		/// Setup starts it at 1.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt			rescueNum;			//!< 救助メダルの数(1ステージ中の利用制限+救助時の初期値基準値)
		/// <summary>
		/// Setup starts it at appCommonParam.REVIVE_MAX.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt			reviveNum;			//!< リバイブ可能数
		/// <summary>
		/// Update advances it and clamps it to timerMax; because it is obscured, it is cast to
		/// float for arithmetic and then written back.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat			timer;				//!< 経過時間
		/// <summary>
		/// Setup sets it to 9999 and Clear sets it to 0, so an Update before Setup clamps the timer
		/// straight back to 0.
		/// </summary>
		public float							timerMax;			//!< 経過時間上限

		/// <summary>
		/// Per-area, per-guid life values reached through AddMultiLife and GetMultiLife; Clear
		/// empties it but keeps the same instance.
		/// </summary>
		public MultiLife						multiLife			= new MultiLife();			//!< マルチライフ
		/// <summary>
		/// Objects that must all die to clear the stage; UpdateClearTarget removes dead ones and
		/// sets GAMECLEAR when the list is empty.
		/// </summary>
		public System.Collections.Generic.List<appObjectElement>	clearTarget			= new System.Collections.Generic.List<appObjectElement>();	//!< クリアターゲット
		public BuffCarryover					buffCarryover		= new BuffCarryover();		//!< 状態異常データの引継ぎ
		/// <summary>
		/// Resume restores it from saved data and then adds one; ClearBackup resets it to zero.
		/// </summary>
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt					m_ResumeNum			      = 0;	//!< リジューム回数
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt					m_ContinueNum		      = 0;	//!< コンティニュー回数
        /// <summary>
        /// Real coin tally; m_DispCoin changes only when a caller also uses the Disp methods.
        /// </summary>
        private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt					m_RegCoin			      = 0;	//!< 現在保有しているコインの数
		private int								m_DispCoin			= 0;	//!< 表示上のコインの数
        private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt					m_RegCrystalShard	      = 0;	//!< 現在保有しているクリスタルの欠片の数
		private int								m_DispCrystalShard	= 0;	//!< 表示上のクリスタルの欠片の数
		/// <summary>
		/// Filled from the quest-start response or the resume data; SetDropItemOwn grants this many
		/// shards at the end.
		/// </summary>
		private int								m_CrystalShardMax	= 0;	//!< 最大獲得クリスタルの欠片
        private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt					m_RegCrystal		      = 0;	//!< 現在保有しているクリスタルの数
		private int								m_DispCrystal		= 0;	//!< 表示上のクリスタルの数
		private int								m_CrystalMax		= 0;	//!< 最大クリスタル
		private int								m_RegMaterial		= 0;	//!< 現在保有しているマテリアルの数
		private int								m_DispMaterial		= 0;	//!< 表示上のマテリアルの数
		/// <summary>
		/// Crystals already made from shards; this value plus one selects the next shard threshold.
		/// </summary>
		private int								m_RegCrystalFromShard = 0;	//!< 欠片から作成した現在保有しているクリスタルの数
		private int								m_DispCrystalFromShard = 0;	//!< 欠片から作成した表示上のクリスタルの数
		/// <summary>
		/// When saved items exist, Resume rebuilds it as the count of CHARA and BUILDUP items in
		/// that list.
		/// </summary>
		private int								m_RegCrystalDummy	= 0;	//!< 実際には獲得しないが、おまけ枠で得たクリスタルを消費した時用の数
		private int								m_DispCrystalDummy	= 0;	//!< 実際には獲得しないが、おまけ枠で得たクリスタルを消費した時用の数
		/// <summary>
		/// Per-shard rate. SetupCrystalShardParam takes it from appScoreParam, and
		/// AddCrystalShardDisp replaces it with 1/threshold each time a crystal forms on the
		/// display side.
		/// </summary>
		private float							m_CrystalShardRate	= 0f;	//!< クリスタルの欠片率
		/// <summary>
		/// Shards needed for the next crystal on the real side. Once the tally reaches it, the
		/// tally drops by this amount and the threshold is looked up again.
		/// </summary>
		private int								m_RegNeedCrystalShard = 0;	//!< 必要なクリスタルの欠片の数
		private int								m_DispNeedCrystalShard = 0;	//!< 表示上の必要なクリスタルの欠片の数
		private appCommonParam.WeatherPatternId m_WeatherPatternId = appCommonParam.WeatherPatternId.NONE;	//!< 天候データパターンのタイプ
		private long							m_UserQuestId		= 0;	//!< 開始したクエストのuser_quest_id
		private long							m_HostQuestId		= 0;	//!< 開始したクエストのhost_quest_id
		/// <summary>
		/// Stays INVALID_WEATHER_ID until a quest-start response, SetWeather or Resume sets it.
		/// </summary>
		private int								m_Weather			= appCommonParam.INVALID_WEATHER_ID;	//!< 天候
		/// <summary>
		/// Set directly by SetWeather, or by SetupPost from the quest's weight for the current
		/// pattern.
		/// </summary>
		private float							m_WeatherDamage		= 0f;	//!< 天候ダメージ
		private bool							m_WeatherActiveForce= false;	//!< 天候アクティブフォースフラグ
		/// <summary>
		/// Block ids from the server weather data; it is cleared and refilled on quest start and on
		/// resume, and exposed by reference through weatherActiveList.
		/// </summary>
		private System.Collections.Generic.List<long>	m_WeatherActiveList = new System.Collections.Generic.List<long>();	//!< 天候アクティブフラグ
		/// <summary>
		/// Server drop entries keyed by block id and object guid hash; GetDrops marks the boxes it
		/// returns as appeared so that none is handed out twice.
		/// </summary>
		private appNetworkElement.DataDrop[]	m_DropDatas;	//!< ドロップデータ
		/// <summary>
		/// Collected items other than currencies; _AddDropItemData leaves out INGAME, CRYSTAL_SHARD
		/// and CRYSTAL types.
		/// </summary>
		private System.Collections.Generic.List<appNetworkElement.DataSendGetItem>	m_GetItems  = new System.Collections.Generic.List<appNetworkElement.DataSendGetItem>();	//!< 獲得アイテム
		private appNetworkElement.DataItem[]		m_CrystalDropTbl;	//!< クリスタル獲得データ
		private appNetworkElement.DataLuckBonus[]	m_LuckBonusItems;	//!< インベントリ空の部分に、何を獲得できた可能性があったか
		/// <summary>
		/// Millisecond timestamp of the last timer broadcast, which Update uses to space the sends
		/// apart.
		/// </summary>
		private long							sendSec;			//!< 通知時間
		public int								coinReg				{ get { return (int)m_RegCoin; } }			//!< 現在保有コイン
		public int								coinDisp			{ get { return m_DispCoin; } }				//!< 表示上のコイン
		public int								crystalShardReg		{ get { return (int)m_RegCrystalShard; } }	//!< 現在保有クリスタルの欠片
		public int								crystalShardDisp	{ get { return m_DispCrystalShard; } }		//!< 表示上のクリスタルの欠片
        public int								crystalShardMax		{ get { return m_CrystalShardMax; } }		//!< 最大獲得クリスタルの欠片
        public int								crystalReg			{ get { return (int)m_RegCrystal; } }		//!< 現在保有クリスタル
		public int								crystalDisp			{ get { return m_DispCrystal; } }			//!< 表示上のクリスタル
		public int								crystalMax			{ get { return m_CrystalMax; } }			//!< 最大クリスタル
		public int								resumeNum			{ get { return (int)m_ResumeNum; } }		//!< リジューム回数
		public int								continueNum			{ get { return (int)m_ContinueNum; } }		//!< コンティニュー回数
		public long								userQuestId			{ get { return m_UserQuestId; } }			//!< 開始したクエストのuser_quest_id
		public long								hostQuestId			{ get { return m_HostQuestId; } }			//!< 開始したクエストのhost_quest_id
		public appNetworkElement.DataItem[]		crystalDropTbl		{ get { return m_CrystalDropTbl; } }		//!< クリスタル獲得データ
		public appNetworkElement.DataLuckBonus[] luckBonusItems		{ get { return m_LuckBonusItems; } }		//!< インベントリ空の部分に、何を獲得できた可能性があったか
		public bool								weatherActiveForce	{ get { return m_WeatherActiveForce; } }	//!< 天候アクティブフォースフラグ
		public System.Collections.Generic.List<long> weatherActiveList { get { return m_WeatherActiveList; } }	//!< 天候アクティブフラグ
		public int								materialRegCnt		{ get { return m_RegMaterial; } }			//!< 現在保有しているマテリアルの数
		public int								materialDispCnt		{ get { return m_DispMaterial; } }			//!< 表示上のマテリアルの数
		public int								crystalFromShardCntReg { get { return m_RegCrystalFromShard; } } //!< 欠片から作成した現在保有しているクリスタルの数
		public int								crystalFromShardCntDisp{ get { return m_DispCrystalFromShard; } } //!< 欠片から作成した表示上のクリスタルの数
		public int								crystalDummyReg		{ get { return m_RegCrystalDummy; } }		//!< 実際には獲得しないが、おまけ枠で得たクリスタルを消費した時用の数
		public int								crystalDummyDisp	{ get { return m_DispCrystalDummy; } }		//!< 実際には獲得しないが、おまけ枠で得たクリスタルを消費した時用の数
		/// <summary>
		/// Held shards times the per-shard rate; for example, 5 shards at a rate of 0.1 gives 0.5.
		/// </summary>
		public float							currentCrystalShardRegRate { get { return crystalShardReg * m_CrystalShardRate; } } //!< 現在保有しているクリスタルの欠片の回復率
		public float							currentCrystalShardDispRate{ get { return crystalShardDisp * m_CrystalShardRate; } } //!< 表示上のクリスタルの欠片の回復率
		public appNetworkElement.DataDrop[]		dropDatas			{ get { return m_DropDatas; } }				//!< ドロップデータ
		/// <summary>
		/// Builds a new array on each call, so adding to or removing from it leaves the stored list
		/// unchanged.
		/// </summary>
		public appNetworkElement.DataSendGetItem[] getItems			{ get { return m_GetItems.ToArray(); } }	//!< 獲得アイテム
		/// <summary>
		/// Setup sets it to true; Update checks isPause, not this flag.
		/// </summary>
		public bool isTimePause{ get; set; }
		public bool isPause{ get; set; }

		//============================================================
		/*
		 * @brief	初期化
		 */
		public void Initialize() {
			// Has no work of its own beyond resetting the battle state.
			Clear();
		}

		//============================================================
		/*
		 * @brief	クリア
		 */
		public void Clear() {
			// Resets the battle state, including the player results and last attacker declared
			// lower down. Collections are emptied rather than replaced, so the list returned by
			// weatherActiveList stays the same object.
			isTimePause = false;
			isPause = false;
			isFreeContinue			= false;		//!< いつでも再開できるフラグ(NonPとかだとtrueになるやつ)
			isTutorial				= false;		//!< チュートリアルである
			isMultiPlay				= false;		//!< マルチプレイ
			isHostPlayer			= false;		//!< ホストプレイヤー
			hostPlayer				= null;			//!< ホストプレイヤー
			questData				= null;			//!< 難易度込みのクエスト情報
			mapId					= string.Empty;	//!< マップID
			result					= appCommonParam.StageResult.NONE;	//!< ステージ結果
			rescueNum				= 0;			//!< 救助メダルの数
			reviveNum				= 0;			//!< リバイブ可能数
			timer					= 0f;			//!< 経過時間
			timerMax				= 0f;			//!< 経過時間上限
			m_ResumeNum				= 0;			//!< リジューム回数
			m_ContinueNum			= 0;			//!< コンティニュー回数
			m_RegCoin				= 0;			//!< 現在保有しているコインの数
			m_DispCoin				= 0;			//!< 表示上のコインの数
			m_RegCrystalShard		= 0;			//!< 現在保有しているクリスタルの欠片の数
			m_DispCrystalShard		= 0;			//!< 表示上のクリスタルの欠片の数
			m_CrystalShardMax		= 0;			//!< クリスタルの欠片の取得上限
			m_RegCrystal			= 0;			//!< 現在保有しているクリスタルの数
			m_DispCrystal			= 0;			//!< 表示上のクリスタルの数
			m_CrystalMax			= 0;			//!< 最大クリスタル
			m_RegMaterial			= 0;			//!< 現在保有しているマテリアルの数
			m_DispMaterial			= 0;			//!< 表示上のマテリアルの数
			m_RegCrystalFromShard	= 0;			//!< 欠片から作成した現在保有しているクリスタルの数
			m_DispCrystalFromShard	= 0;			//!< 欠片から作成した表示上のクリスタルの数
			m_RegCrystalDummy		= 0;			//!< 実際には獲得しないが、おまけ枠で得たクリスタルを消費した時用の数
			m_DispCrystalDummy		= 0;			//!< 実際には獲得しないが、おまけ枠で得たクリスタルを消費した時用の数
			m_CrystalShardRate		= 0f;			//!< クリスタルの欠片率
			m_RegNeedCrystalShard	= 0;			//!< 必要なクリスタルの欠片の数
			m_DispNeedCrystalShard	= 0;			//!< 表示上の必要なクリスタルの欠片の数
			m_WeatherPatternId		= appCommonParam.WeatherPatternId.NONE;	//!< 天候データパターンのタイプ
			multiLife.Clear();			//!< マルチライフ
			clearTarget.Clear();		//!< クリアターゲット
			buffCarryover.Clear();		//!< 状態異常データの引継ぎ
			m_UserQuestId			= 0;			//!< 開始したクエストのuser_quest_id
			m_HostQuestId			= 0;			//!< 開始したクエストのhost_quest_id
			m_Weather				= appCommonParam.INVALID_WEATHER_ID;	//!< 天候
			m_WeatherDamage			= 0f;			//!< 天候ダメージ
			m_WeatherActiveForce	= false;		//!< 天候アクティブフォースフラグ
			m_WeatherActiveList.Clear();			//!< 天候アクティブフラグ
			m_DropDatas				= null;			//!< ドロップデータ
			m_GetItems.Clear();						//!< 獲得アイテム
			m_CrystalDropTbl		= null;			//!< クリスタル獲得データ
			m_LuckBonusItems		= null;			//!< インベントリ空の部分に、何を獲得できた可能性があったか
			sendSec					= 0L;			//!< 通知時間
			m_PlayerResult.Clear();					//!< リザルトしかもらえなかったプレイヤーの結果情報（マルチで途中で切断）
			m_LastAttacker			= -1;			//!< 最後に攻撃していたプレイヤー
		}

		//============================================================
		/*
		 * @brief	セットアップ
		 */
		public void Setup() {
			// Starts a single-player, host-side battle on top of whatever Clear left. The clock is
			// paused, one rescue and the full revive count are granted, and the first crystal's
			// shard threshold is set; quest-start data is applied separately.
			isTimePause					= true;
			isTutorial					= appPlayerPrefs.IsTutorial();
			isHostPlayer				= true;
			hostPlayer					= appTeamManager.localPlayer;
			result						= appCommonParam.StageResult.NONE;
			rescueNum					= 1;
			reviveNum					= appCommonParam.REVIVE_MAX;
			timer						= 0f;
			timerMax					= 9999f;
			// 通知時間
			this.sendSec = sysTimerManager.GetNowMilliSec();
			// A crystal count of 1 selects the threshold for the first crystal; later lookups pass
			// the number made so far plus one in the same way.
			SetupCrystalShardParam( appScoreParam.PlayType.SINGLE, 1 );	// シングルプレイ1回目から
		}

		//============================================================
		/**
		 * セットアップ・ポスト
		 */
		public void SetupPost() {
			// Copies the damage for the current weather pattern from the quest data. It needs
			// questData and the pattern id set beforehand, and it leaves the damage unchanged when
			// either lookup yields null.
			if (questData != null) {
				appStageParam.WeatherWeight patternParam = questData.GetWeatherWeight( m_WeatherPatternId );
				if (patternParam != null) {
					m_WeatherDamage = patternParam.damage;
				}
			}
		}

		//============================================================
		/*
		 * @brief	クリスタルの獲得率設定
		 */
		public void SetupCrystalShardParam( appScoreParam.PlayType playType, int crystalCnt ) {
			// The real and displayed thresholds start out equal here; they drift apart only as
			// AddCrystalShardReg and AddCrystalShardDisp are called separately.
			m_CrystalShardRate			= appScoreParam.GetCrystalRate( playType, crystalCnt );
			m_RegNeedCrystalShard		= m_DispNeedCrystalShard = appScoreParam.GetCrystalPieceSub( playType, crystalCnt );
		}

		//============================================================
		/*
		 * @brief	ターゲット更新
		 */
		public void UpdateClearTarget() {
			//クリアターゲット
			for (int i = 0; i < clearTarget.Count; i++) {
				// After RemoveAt(i), stepping i back makes sure the element that shifts down into
				// slot i is still checked.
				appObjectElement p = clearTarget[i];

				if (p.isDead) {
					clearTarget.RemoveAt(i);
					i--;
					continue;
				}
			}

			//クリアチェック
			if (clearTarget.Count == 0) {
				// Once no targets are left the stage counts as cleared, and a list that was empty
				// from the start also clears on the first call.
				result = appCommonParam.StageResult.GAMECLEAR;
			}
		}

		//============================================================
		/*
		 * @brief	更新
		 */
		public void Update(bool force) {
			// With force set, the timer runs even while isPause is set. Each tick adds the frame
			// delta, clamps the timer to timerMax, passes it to the local team, broadcasts it no
			// more than once every two seconds, and adds anger to the local player's characters.
			if (force || !isPause) {
				// timer is obscured, so it is read as a float, increased and written back.
				timer = (float)timer + sysTimerManager.DeltaTime;
				if((float)timer > timerMax) {
					timer = timerMax;
				}
                if (appTeamManager.localTeam != null) {
                    appTeamManager.localTeam.SetBattleTime((float)timer);

                    // 内部タイマー情報を定期通知
                    if (appTeamManager.localPlayer != null) {
                        long nowSec = sysTimerManager.GetNowMilliSec();
                        // For example, with the last send at 10000 ms and now at 12001 ms, 12000 <
                        // 12001, so the time is sent and sendSec becomes 12001.
                        if (sendSec + 2000L < nowSec) {	// 2秒毎に送信
                            sendSec = nowSec;
                            appBattleEvent.instance.GameEventSetTime(appTeamManager.localTeam.GetIndex(), (float)timer);
                        }
                    }

                    // 時間経過でアンガーを貯める
					if (appTeamManager.localPlayer != null)
					appTeamManager.localPlayer.CallElement(
						delegate(appCharaElement o){
							// Anger grows by the frame delta times 1000; a 0.016 s frame adds 16.
							o.AddAnger( sysTimerManager.DeltaTime * 1000.0f );
						}
					);
				}
			}
		}
		
		//============================================================
		/*
		 * @brief	コンティニュー回数を増やす
		 */
		public void AddContinue() {
			// Resume later restores this count from the saved battle_continue value.
			m_ContinueNum++;
		}

		//============================================================
		/*
		 * @brief	自分が獲得できたかも知れないアイテムが存在するか。
		 */
		public bool TryGetLuckBonus( long userId, out appNetworkElement.DataLuckBonus luckBonus ) {
			// Searches the server luck list for the first entry with the given user id. If the
			// list is null or empty, or no entry matches, luckBonus stays at its default and the
			// method returns false.
			luckBonus = default(appNetworkElement.DataLuckBonus);
			
			if (this.m_LuckBonusItems != null && this.m_LuckBonusItems.Length > 0) {
				for (int i=0, max=this.m_LuckBonusItems.Length; i<max; i++) {
					if (this.m_LuckBonusItems[i].user_id == userId) {
						luckBonus = this.m_LuckBonusItems[i];
						return true;
					}
				}
			}
			
			return	false;
		}

		/// リザルトしかもらえなかったプレイヤーの結果情報（マルチで途中で切断）
		public PlayerResult[] playerResults { get{ return m_PlayerResult.ToArray(); } }
		
		// データ
		private System.Collections.Generic.List<PlayerResult> m_PlayerResult = new System.Collections.Generic.List<PlayerResult>();	///< リザルトしかもらえなかったプレイヤーの結果情報
		/// <summary>
		/// -1 means no attacker; GetLastAttacker also returns -1 while no results are held.
		/// </summary>
		private int m_LastAttacker = -1;		///< 最後に攻撃していたプレイヤー

		/// <summary>
		/// One player's end result, with id, dead count, battle time and a clear time, rank and
		/// score for each area.
		/// </summary>
		public class PlayerResult {
			public int id;
			/// <summary>
			/// dead and timer come from the team, so every player on one team gets the same values.
			/// </summary>
			public int dead;
			public float timer;
			public AreaResult[] areas;

			public class AreaResult {
				public float clearTime;
				public int rank;
				public float score;
			}
		}
		
		/// リザルトしかもらえなかったプレイヤーの結果情報（マルチで途中で切断）
		public void Result() {
			
			// Builds the results only once. If any are already held, from an earlier call or from
			// the overload that takes an array, it returns without rebuilding them.
			if (m_PlayerResult.Count > 0) {
				return;
			}
			
			// Covers every player of the local team and of each team still connected. Clear time
			// and rank come from the team's area info, while each player's score comes from that
			// player.
			foreach (appTeam team in appTeamManager.instance.GetTeams()) {
				if (team == appTeamManager.localTeam || team.IsConnected()) {
					appTeamPlayer[] players = team.GetPlayers();
					appStageSetting.AreaInfo[] areas = team.stageSetting.GetAreaInfos();
					
					for (int i = 0; i < players.Length; i++) {
						appTeamPlayer player = players[i];
						
						PlayerResult playerResult = new PlayerResult();
						playerResult.id = player.GetId();
						playerResult.dead = team.GetDeadCount();
						playerResult.timer = team.GetBattleTime();	// チーム固定
						playerResult.areas = new PlayerResult.AreaResult[areas.Length];
						
						for (int areaIndex=0; areaIndex<areas.Length; areaIndex++) {
							playerResult.areas[areaIndex] = new PlayerResult.AreaResult();
							playerResult.areas[areaIndex].clearTime = areas[areaIndex].GetClearTime();	// エリア固定
							playerResult.areas[areaIndex].rank = areas[areaIndex].GetRank();	// エリア固定
							playerResult.areas[areaIndex].score = player.GetFixedScore( areaIndex );
						}
						
						m_PlayerResult.Add(playerResult);
					}
				}
			}
			
			// The last attacker is taken from the final entry of the local team's area list.
			appStageSetting.AreaInfo[] _areas = appTeamManager.localTeam.stageSetting.GetAreaInfos();
			m_LastAttacker = _areas[_areas.Length - 1].GetLastAttacker();
		}
		
		/// <summary>
		/// Replaces the held results only when an array is given, but overwrites the last attacker
		/// even when results is null.
		/// </summary>
		public void Result(int lastAttacker, PlayerResult[] results) {
			if (results != null) {
				m_PlayerResult.Clear();
				m_PlayerResult.AddRange(results);
			}
			m_LastAttacker = lastAttacker;
		}
		
		/// <summary>
		/// Returns the first result with a matching id, or null when there is none.
		/// </summary>
		public PlayerResult GetPlayerResult(int id) {
			// player_resultsにいるか
			return m_PlayerResult.Find(delegate(PlayerResult p) {
				return (p.id == id);
			});
		}
		
		public int GetLastAttacker() {
			if (m_PlayerResult.Count > 0) {
				return m_LastAttacker;
			}
			return -1;
		}

		//============================================================
		/*
		 * @brief	マルチライフ追加
		 */
		public void AddMultiLife(int areaIndex, string guid, float life) {
			multiLife.AddParam(areaIndex, guid, life);
		}

		//============================================================
		/*
		 * @brief	マルチライフ取得
		 */
		public MultiLife.Param GetMultiLife(int areaIndex, string guid) {
			return multiLife.GetParam(areaIndex, guid);
		}

		//============================================================
		/*
		 * @brief	クリアターゲット設定
		 */
		public void AddClearTarget(appObjectElement element) {
			// An object without OPTION_MULTILIFE only logs an error and is still added as a
			// target.
			if (!element.IsOption(appObjectElement.OPTION_MULTILIFE)) {
				appDebugMenu.LogError("マルチライフ設定されていないオブジェクトがクリアターゲットになっています > area=" + element.GetAreaIndex() + ", name=" + element.GetName() + "(" + element.GetId() + ")");
			}
			clearTarget.Add(element);
		}

		//============================================================
		/*
		 * @brief	バフデータ設定
		 */
		public void AddBuffCarryover(string id, appCondition.Param param) {
			// BuffCarryover keeps the first entry stored for an id and ignores later ones.
			buffCarryover.AddParam(id, param);
		}

		//============================================================
		/*
		 * @brief	バフデータ取得
		 */
		public BuffCarryover.Param GetBuffCarryover(string id) {
			// Returns null when no buff is stored under the id.
			return buffCarryover.GetParam(id);
		}

		//============================================================
		/*
		 * @brief	クエスト開始時の応答を設定
		 */
		public void SetUserQuestId(long user_quest_id) {
			this.m_UserQuestId	= user_quest_id;
		}

		//============================================================
		/*
		 * @brief	クエスト開始時の応答を設定
		 */
		public void SetHostQuestId(long host_quest_id) {
			this.m_HostQuestId	= host_quest_id;
		}

		//============================================================
		/*
		 * @brief	クエスト開始時の応答を設定
		 */
		public void SetQuestStartResponse( appNetElm_QuestStart.Response response ) {
			// A null response leaves the state unchanged. Otherwise it loads the map id, drop
			// table, crystal caps, the crystal and luck tables, the weather type and blocks and
			// the free-continue flag, and passes s_val to the security log as a karma level.
			if (response == null) {
				return;
			}
			this.mapId				= response.map_id.ToString();
			m_DropDatas				= response.drops;
			m_CrystalMax			= response.crystal_cnt;
			m_CrystalShardMax		= response.crystal_piece_cnt;
			m_CrystalDropTbl		= response.crystal_items;
			m_LuckBonusItems		= response.luck_crystal_items;
			m_Weather				= response.weather.type;
			// The list is cleared first, so a response without block ids leaves it empty.
			m_WeatherActiveList.Clear();
			if( response.weather.block_ids != null && response.weather.block_ids.Length > 0 ) {
				foreach( long block_id in response.weather.block_ids ) {
					m_WeatherActiveList.Add( block_id );
				}
			}
			isFreeContinue			= response.free_continue;		// 毎回再開可能か　true=常に再開　false=再開トークン使用
			sysMonoSingleton<sysSecurityLog>.instance.SetKarma((sysSecurityLog.KARMA_LEVEL)response.s_val);
		}

		//============================================================
		/*
		 * @brief	ドロップデータを取得
		 */
		public appObjectData.DropBase.Box[] GetDrops(appObjectElement element, appCommonParam.DropType dropType) {
			// Finds the first drop entry with non-empty boxes whose block id and guid hash match
			// the element. It collects that entry's unappeared boxes, filtered by dropType, and
			// marks the chosen ones as appeared. It returns null when there is no table, no
			// matching entry or no eligible box.
			if (m_DropDatas == null || m_DropDatas.Length == 0) {
				return null;
			}

			appStageSetting.AreaInfo ai	= element.GetAreaInfo();
			long area_id				= ai.idNum;
			int guidHash				= element.GetGuidHash();
			System.Collections.Generic.List<int>	counter	= new System.Collections.Generic.List<int>();
			for (int i = 0, imax = m_DropDatas.Length; i < imax; i++) {
				if (m_DropDatas[i].boxes == null
				||  m_DropDatas[i].boxes.Length == 0
				) {
					continue;
				}

				if (area_id == (long)m_DropDatas[i].block_id
				&&  guidHash == m_DropDatas[i].guidHash
				) {
					for (int j = 0, jmax = m_DropDatas[i].boxes.Length; j < jmax; j++) {
						if (m_DropDatas[i].boxes[j].appeared == false) {
							// Any dropType other than DEAD or DAMAGE applies no type filter, so
							// every unappeared box qualifies and all of them are returned.
							if (dropType == appCommonParam.DropType.DEAD) {	// 倒した時の場合、typeの1と2が対象
								if (m_DropDatas[i].boxes[j].type != 1
								&&  m_DropDatas[i].boxes[j].type !=	2
								) {
									continue;
								}
							}
							else
							if (dropType == appCommonParam.DropType.DAMAGE) {	// ダメージの天候倍率を使用する場合、typeの3と4だけが対象
								if (m_DropDatas[i].boxes[j].type != 3
								&&  m_DropDatas[i].boxes[j].type !=	4
								) {
									continue;
								}
							}
							counter.Add(j);
						}
					}

					// Once an entry matches, no later entries are searched, even when this one has
					// nothing eligible.
					if (counter.Count == 0) {
						return null;
					}

					// 倒した時の場合、対象を全て出す
					if (dropType == appCommonParam.DropType.DEAD) {
					}
					else
					// ダメージの天候倍率を使用する場合
					if (dropType == appCommonParam.DropType.DAMAGE) {
						// DAMAGE keeps a single eligible box chosen by the element's own random
						// source; for example, eligible slots [0,3,5] and a roll of 1 leave
						// counter as [3].
						int index = element.Random.Range(0, counter.Count);		// ランダムで決定
						index = counter[index];
						counter.Clear();
						counter.Add(index);
					}


					// 消費(二度選ばないように)
					appObjectData.DropBase.Box[] ret = new appObjectData.DropBase.Box[counter.Count];
					for (int j = 0; j < counter.Count; j++) {
						// Marking boxes as appeared before returning means a later call for the
						// same object won't return them again.
						m_DropDatas[i].boxes[counter[j]].appeared = true;
						ret[j] = m_DropDatas[i].boxes[counter[j]].ConvertClientData();
					}
					return ret;
				}
			}
			return null;
		}

		//============================================================
		/*
		 * @brief	コインを加算
		 * @detail	RegとDisp両方
		 */
		public void AddCoinReg(int value ) {
			// Changes only the real tally and logs the change to the security log; the displayed
			// count needs AddCoinDisp.
			m_RegCoin = ((int)m_RegCoin + value);
			sysMonoSingleton<sysSecurityLog>.instance.AddCoin(value);
		}

		//============================================================
		/*
		 * @brief	コインを加算
		 * @detail	表示上だけ
		 */
		public void AddCoinDisp(int value ) {
			m_DispCoin += value;
		}

		//============================================================
		/*
		 * @brief	コインを設定
		 * @detail	RegとDisp両方
		 */
		public void SetCoinReg(int value ) {
			// Overwrites the value without logging anything, unlike AddCoinReg.
			m_RegCoin = value;
		}

		//============================================================
		/*
		 * @brief	コインを設定
		 * @detail	表示上だけ
		 */
		public void SetCoinDisp(int value ) {
			m_DispCoin = value;
		}

		//============================================================
		/*
		 * @brief	クリスタルの欠片を加算
		 * @detail	RegとDisp両方
		 */
		public int AddCrystalShardReg(int value) {
			// Adds shards and turns each full threshold into one crystal. The tally drops by the
			// threshold, and the next threshold is looked up for crystals made so far plus those
			// made now plus one. It returns the number formed and does not add them to
			// m_RegCrystalFromShard. For example, with a need of 10, 8 held and 15 added, the
			// tally of 23 makes one crystal and leaves 13; if the next need is 12, a second
			// crystal forms, 1 shard is left and the method returns 2.
			m_RegCrystalShard = ((int)m_RegCrystalShard + value);
			sysMonoSingleton<sysSecurityLog>.instance.AddCrystalShard(value);
			int crystalFromShardCnt = 0;
			while (m_RegNeedCrystalShard <= m_RegCrystalShard) {
				crystalFromShardCnt++;
				m_RegCrystalShard -= m_RegNeedCrystalShard;
				appScoreParam.PlayType playType = isMultiPlay ? appScoreParam.PlayType.MULTI : appScoreParam.PlayType.SINGLE;
				m_RegNeedCrystalShard = appScoreParam.GetCrystalPieceSub(playType, crystalFromShardCntReg+crystalFromShardCnt+1 );
			}
			return crystalFromShardCnt;
		}

		//============================================================
		/*
		 * @brief	クリスタルの欠片を加算
		 * @detail	表示上だけ
		 */
		public int AddCrystalShardDisp(int value) {
			// Does the same conversion on the display side using crystalFromShardCntDisp. Each
			// crystal formed also sets the rate to 1/threshold, so a need of 20 gives 0.05, and 10
			// displayed shards then read as 0.5 of the way to the next crystal.
			m_DispCrystalShard += value;
			int crystalFromShardCnt = 0;
			while (m_DispNeedCrystalShard <= m_DispCrystalShard) {
				crystalFromShardCnt++;
				m_DispCrystalShard -= m_DispNeedCrystalShard;
				appScoreParam.PlayType playType = isMultiPlay ? appScoreParam.PlayType.MULTI : appScoreParam.PlayType.SINGLE;
				m_DispNeedCrystalShard = appScoreParam.GetCrystalPieceSub(playType, crystalFromShardCntDisp+crystalFromShardCnt+1 );
				m_CrystalShardRate = 1f / m_DispNeedCrystalShard;
			}
			return crystalFromShardCnt;

		}

		//============================================================
		/*
		 * @brief	クリスタルの欠片を設定
		 * @detail	RegとDisp両方
		 */
		public void SetCrystalShardReg(int value ) {
			// Overwrites the value without running the crystal conversion or logging.
			m_RegCrystalShard = value;
		}

		//============================================================
		/*
		 * @brief	クリスタルの欠片を設定
		 * @detail	表示上だけ
		 */
		public void SetCrystalShardDisp(int value)
        {
			m_DispCrystalShard = value;
		}

		//============================================================
		/*
		 * @brief	クリスタルを加算
		 * @detail	RegとDisp両方
		 */
		public void AddCrystalReg(int value ) {
			// Logs the change to the security log; the displayed count needs AddCrystalDisp.
			m_RegCrystal = ((int)m_RegCrystal + value);
			sysMonoSingleton<sysSecurityLog>.instance.AddCrystal(value);
		}

		//============================================================
		/*
		 * @brief	クリスタルを加算
		 * @detail	表示上だけ
		 */
		public void AddCrystalDisp(int value)
        {
			m_DispCrystal += value;
		}

		//============================================================
		/*
		 * @brief	クリスタルを設定
		 * @detail	RegとDisp両方
		 */
		public void SetCrystalReg(int value )
        {
			// Overwrites the value without logging.
			m_RegCrystal = value;
		}

		//============================================================
		/*
		 * @brief	クリスタルを設定
		 * @detail	表示上だけ
		 */
		public void SetCrystalDisp(int value)
        {
			m_DispCrystal = value;
		}

		//============================================================
		/*
		 * @brief	マテリアルを加算
		 * @detail	RegとDisp両方
		 */
		public void AddMaterialReg(int value ) {
			// Materials are plain ints and are not reported to the security log.
			m_RegMaterial += value;
		}

		//============================================================
		/*
		 * @brief	マテリアルを加算
		 * @detail	表示上だけ
		 */
		public void AddMaterialDisp(int value) {
			m_DispMaterial += value;
		}

		//============================================================
		/*
		 * @brief	欠片から作成したクリスタルを加算
		 * @detail	RegとDisp両方
		 */
		public void AddCrystalFromShardReg(int value ) {
			// Raising this moves later threshold lookups in AddCrystalShardReg to a higher crystal
			// index.
			m_RegCrystalFromShard += value;
		}

		//============================================================
		/*
		 * @brief	欠片から作成したクリスタルを加算
		 * @detail	表示上だけ
		 */
		public void AddCrystalFromShardDisp(int value ) {
			// Raising this moves later threshold lookups in AddCrystalShardDisp to a higher
			// crystal index.
			m_DispCrystalFromShard += value;
		}


		//============================================================
		/*
		 * @brief	使わないクリスタルを加算
		 * @detail	RegとDisp両方
		 */
		public void AddCrystalDummyReg(int value ) {
			m_RegCrystalDummy += value;
		}

		//============================================================
		/*
		 * @brief	使わないクリスタルを加算
		 * @detail	表示上だけ
		 */
		public void AddCrystalDummyDisp(int value ) {
			m_DispCrystalDummy += value;
		}

		//============================================================
		/*
		 * @brief	ドロップデータを加算
		 */
		public void AddDropItemData(appObjectData.DropBase.Item item) {
			// Null items are ignored; id and type are cast to int before the type filter.
			if (item == null) {
				return;
			}

			_AddDropItemData((int)item.id, (int)item.type, item.cnt);
		}

		//============================================================
		/*
		 * @brief	ドロップデータを加算
		 */
		public void AddDropItemData(appNetworkElement.DataDropBox dropBox) {
			// Passes on only the box's item.
			AddDropItemData(dropBox.item);
		}

		//============================================================
		/*
		 * @brief	ドロップデータを加算
		 */
		public void AddDropItemData(appNetworkElement.DataItem dataItem) {
			_AddDropItemData(dataItem.item_id, dataItem.item_type, dataItem.cnt);
		}

		//============================================================
		/*
		 * @brief	ドロップデータを加算
		 */
		private void _AddDropItemData(int item_id, int item_type, int cnt) {
			// INGAME, CRYSTAL_SHARD and CRYSTAL items are not recorded here. Every other type is
			// appended, and repeated items are kept as separate entries.
			switch ((appCommonParam.ItemType)item_type) {
			case appCommonParam.ItemType.INGAME:		return;
			case appCommonParam.ItemType.CRYSTAL_SHARD:	return;
			case appCommonParam.ItemType.CRYSTAL:		return;
			default:									break;
			}

			m_GetItems.Add(new appNetworkElement.DataSendGetItem(item_id, item_type, cnt));
		}

		//============================================================
		/*
		 * @brief 強制帰還した際にコレクションの所有権を行う
		 */
		public void SetDropItemOwn() {
			// Grants the whole battle's drops at once. Items already collected are discarded with
			// a warning, then every box of every entry is credited whatever its appeared flag,
			// with shards going to both shard counters and other items to the get list. Finally
			// the shard cap is added on top.
			if (m_GetItems.Count > 0) {
				appDebugMenu.LogWarning("クリアパス使用。 ドロップデータが存在するためクリア @ SetDropItemOwn");
				m_GetItems.Clear();
			}

			// 他のバトル処理と同じように処理している。
			if (m_DropDatas != null && m_DropDatas.Length > 0) {
				appNetworkElement.DataDrop drop;
				appNetworkElement.DataItem dataItem;
				for (int i = 0, imax = m_DropDatas.Length; i < imax; i++) {
					if (m_DropDatas[i].boxes == null) {
						continue;
					}
					
					drop = m_DropDatas[i];
					for (int j = 0, jmax = drop.boxes.Length; j < jmax; j++) {
						dataItem = drop.boxes[j].item;
						if (dataItem.item_type == (int)appCommonParam.ItemType.CRYSTAL_SHARD) {
							// Disp is updated before Reg, each converts shards to crystals on its
							// own side, and the counts they return are not used here.
							AddCrystalShardDisp(dataItem.cnt);
							AddCrystalShardReg(dataItem.cnt);
						}
						else {
							AddDropItemData(dataItem);
						}
					}
				}
			}
			// クリスタルの欠片マックスを与える
			int maxShard = appCommon.instance.battleInfo.crystalShardMax;
			AddCrystalShardDisp(maxShard);
			AddCrystalShardReg(maxShard);
		}

		//============================================================
		/*
		 * @brief	天候を設定
		 */
		public void SetWeather(int weatherType, float damage, bool force) {
			// Sets type, damage and force flag together; the pattern id is set separately.
			m_Weather			= weatherType;
			m_WeatherDamage		= damage;
			m_WeatherActiveForce= force;
		}
		
		//============================================================
		/*
		 * @brief	天候を取得
		 */
		public int GetWeather() {
			return m_Weather;
		}

		//============================================================
		/*
		 * @brief	天候パターンを設定
		 */
		public void SetWeatherPatternId(appCommonParam.WeatherPatternId patId) {
			m_WeatherPatternId		= patId;
		}
		
		//============================================================
		/*
		 * @brief	天候パターンを取得
		 */
		public appCommonParam.WeatherPatternId GetWeatherPatternId() {
			return m_WeatherPatternId;
		}

		//============================================================
		/*
		 * @brief	天候ダメージを取得
		 */
		public float GetWeatherDamage() {
			return m_WeatherDamage;
		}

		//============================================================
		/*
		 * @brief	リジューム回数のクリア
		 */
		public void ClearBackup() {
			// リジューム回数のクリア
			m_ResumeNum	= 0;
			// クエスト情報のクリア
			appPlayerPrefs.ClearQuest();
			// 中断情報のセーブ
			appPlayerPrefs.SaveSuspend();
		}

		//============================================================
		/*
		 * @brief	状態バックアップ
		 */
		public void TakeBackup() {
			bool isHost = false;
			// A missing team manager counts as not being the host.
			if (appTeamManager.instance != null && appTeamManager.instance.IsMasterClient()) {
				isHost = true;
			}

			// Only the master client saves a suspended stage snapshot; other clients clear any
			// saved quest. Both then save the suspend data.
			if (isHost) {
				appPlayerPrefs.SetQuest(appStageSetting.Suspend(appTeamManager.localTeam.stageSetting));
			} else {
				appPlayerPrefs.ClearQuest();
			}
			// 中断情報のセーブ
			appPlayerPrefs.SaveSuspend();
		}

		//============================================================
		/*
		 * @brief	リジューム
		 */
		public void Resume(appStageSetting.ResumeInfo resumeInfo) {
			// リジューム回数
			m_ResumeNum							= resumeInfo.quest_resumeNum;
			// Read from appPlayerPrefs.resumeData rather than from resumeInfo.
			isFreeContinue						= appPlayerPrefs.resumeData.free_continue;
			timer								= resumeInfo.battle_timer;
			m_ContinueNum						= resumeInfo.battle_continue;
			// Reg and Disp are restored to the same saved value, so they start out in step after a
			// resume.
			m_RegCoin           = m_DispCoin =	resumeInfo.battle_coin;
			m_RegCrystalShard   = m_DispCrystalShard =	resumeInfo.battle_crystalShard;
			m_CrystalShardMax					= resumeInfo.battle_crystalShardMax;
			m_RegCrystalDummy   = m_DispCrystalDummy =	resumeInfo.battle_crystal_dummy;
			m_RegCrystal        = m_DispCrystal	 =	resumeInfo.battle_crystal;
			m_RegCrystalFromShard   = m_DispCrystalFromShard =	resumeInfo.battle_crystalFromShard;
			m_CrystalDropTbl					= resumeInfo.battle_crystal_drop;
			m_LuckBonusItems					= resumeInfo.battle_luck_bonus;
			// The next threshold is looked up as SINGLE for crystals made plus one; for example, 2
			// crystals already made selects index 3.
			SetupCrystalShardParam( appScoreParam.PlayType.SINGLE, m_RegCrystalFromShard + 1 );
			m_UserQuestId						= resumeInfo.quest_id;
			m_DropDatas							= resumeInfo.battle_drop_datas;

			// 獲得アイテム情報の復元
			if (resumeInfo.battle_get_items != null && resumeInfo.battle_get_items.Length > 0) {
				// Saved items are appended without clearing m_GetItems first, and each CHARA or
				// BUILDUP item counts as one dummy crystal. For example, one CHARA and two BUILDUP
				// items set both dummy counters to 3, replacing the values restored above.
				appNetworkElement.DataSendGetItem[] sendItems = resumeInfo.battle_get_items;
				int crystalDummy = 0;
				for (int i = 0; i < sendItems.Length; i++) {
					m_GetItems.Add(sendItems[i]);

					// おまけ枠のジャンル
					switch ((appCommonParam.ItemType)sendItems[i].item_type) {
					case appCommonParam.ItemType.CHARA:		// キャラ
					case appCommonParam.ItemType.BUILDUP:	// OPビルドアップアイテム
						crystalDummy += 1;
						break;
					}
				}
				m_RegCrystalDummy = m_DispCrystalDummy = crystalDummy;
			}
			// The weather type is restored, but m_WeatherDamage and the pattern id are left as
			// they were.
			m_Weather							= resumeInfo.battle_weather;

			// 天候吸引
			m_WeatherActiveList.Clear();
			if( resumeInfo.battle_weather_tbl != null && resumeInfo.battle_weather_tbl.Length > 0 ) {
				foreach( long blockId in resumeInfo.battle_weather_tbl ) {
					m_WeatherActiveList.Add( blockId );
				}
			}

			// エネルギーボム
			appTeamManager.localTeam.SetEnergyBombChargeCount(resumeInfo.player_energyBomb);

			// プレイヤー
			appTeamManager.localPlayer.operation.ResetWeaponLv(
				(appCommonParam.WeaponType)resumeInfo.player_weaponType,
				resumeInfo.player_weaponLv
			);



			// リジューム回数増やす
			m_ResumeNum++;


			// 出撃していたパーティの保存
			appPlayerPrefs.sortieParty = resumeInfo.sortie_party;
		}
	}
}
