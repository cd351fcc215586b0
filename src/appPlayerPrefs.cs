using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public static class appPlayerPrefs
{
	public const int HARD_MODE_OPEN_RANK = 30;

	public static string SYSTEM_KEY = "SYSTEM";
	public static string PLAYER_KEY = "PLAYER";
	public static string OPTION_KEY = "OPTION";
	public static string SUSPEND_KEY = "SUSPEND";
	public static string TUTORIAL_KEY = "TUTORIAL";
	public static string SUPPORT_KEY = "SUPPORT";

	public static bool isInit = false;
	private static bool m_IsFirstAwake = true;// 初回起動か？
	private static int m_InvitePhasePostTutorial = 0;
	private static bool m_IsDispStartGift = true;

	public static appDeckParam deckData = new appDeckParam();
	public static UserDeckParam sortieParty = null;
	public static int ownDeckNum = 0;
	public static UserDeckParam[] ownDecks = null;
	public static int selectedDeckIndex = 0;
	public static bool multiRoomPassEnable = false;
	public static int multiRoomPasscode = -1;

	public static appNetworkElement.DataUser playerData;
	public static appNetworkElement.DataChara[] charaDatas = null;
	public static Dictionary<long, appNetworkElement.DataCharaCollection> collectionDataDict = null;

	#region 商品購入
	private static Dictionary<Guid, PurchaseInfo> purchaseInfoList = new Dictionary<Guid, PurchaseInfo>();	// 商品購入情報
	#endregion

	private static long m_FriendCode = 0;		// フレンドコード
	private static MoneyLimitAge m_MoneyLimitAge = MoneyLimitAge.NO_SELECT;	//　課金上限設定(年齢で区分)
	private static int m_MoneyRemainAmount = 0;	// 残課金可能額

	// ゲーム状態依存
	public static appNetworkElement.DataResume resumeData;	// 戦闘終了直後に戻ってきたガチャ結果用
	public static appNetworkElement.DataGotBonus gotBonus;
	public static GachaResult gachaGets = null;

	public static int prePlayerRank = -1;	// 経験値取得前のランク
	public static long prePlayerExp = -1;	// 経験値バーの演出開始の始点としての保持

	public static int questExp = 0;			// クエストクリアで得た経験値

	public static Dictionary<long, int> preBuddyPoint = null;
	public static appNetworkElement.DataKizunaPoint[] buddyPoints = null;	// 絆レベルアップ情報

	public static appNetworkElement.DataShineResultObject shineResult;	// 星章ポイント増減結果用

	public static float bestClearTime = 0f;			// クエストクリアの最速タイム
	public static float bestClearTimePrev = 0f;		// 前回のクエストクリアの最速タイム
	public static float clearTime = 0f;				// ゲームクリアで得たタイム
	public static appCommonParam.SpeedClearRank clearRank = appCommonParam.SpeedClearRank.NONE;

	public static appNetworkElement.DataFriend[] receivedFriendDatas = null;	// 申請受信リストにあるフレンド情報
	public static BuddyInfo[] buddyFriend = null;	// マイフレンドのバディ情報
	public static BuddyInfo[] buddyOther = null;	// その他のバディ情報

	public static bool callFriendApi = false;		// フレンド一覧APIコールしたか
	public static bool callBuddyApi = false;		// バディAPIコールしたか

	public static appNetworkElement.DataMail[] mailDatas = null;	// メール情報
	public static Dictionary<long, appNetworkElement.DataAchievementProgress> progressQuest = new Dictionary<long, appNetworkElement.DataAchievementProgress>();	// クエストクリア進捗情報
	public static List<appNetworkElement.DataAchievementProgress> progressOther = new List<appNetworkElement.DataAchievementProgress>();	// クエスト以外の進捗情報
	public static appNetworkElement.DataEventMessage[] eventMsgDatas = null;	// イベントメッセージ
	public static appNetworkElement.DataGachaLineup[] gachaLineupDatas = null;	// ガチャラインナップ情報
	public static appNetworkElement.DataShopItem[] shopItemDatas = null;		// ショップアイテム情報
	public static appNetworkElement.DataGameEvent[] gameEventDatas = null;		// ゲーム中の操作キット向けイベント情報
	public static appNetworkElement.DataTelop[] homeTelops = null;				// HOME画面向けテロップ情報
	private static appNetworkElement.DataBillingProductBeginnerBonus[] beginnerBonusDatas = null;				// 初回限定特典情報

	public static appNetworkElement.DataCheer[] cheerRequestDatas = null;	// 声援リクエスト情報
	public static appNetworkElement.DataCheerFeed[] cheerFeedDatas = null;	// 声援フィード情報

	public static appNetworkElement.DataAchievementProgress progressCollect;	// 図鑑コンプ関連従事者進捗情報

	public static appNetworkElement.DataAchievement[]		achievement = null;		// ミッション全データ

	public static appNetworkElement.DataCrownReward[]	crown_reward = null;	// 王冠報酬データ
	public static appNetworkElement.DataCrownAbility[]	crown_ability = null;	// 王冠能力データ
	public static appNetworkElement.DataCrownAchievement[]crown_achievement = null;	// 王冠受け取りデータ
	public static int crownRewardUnitCnt
	{
		get { return m_CrownRewardUnitCnt; }
		set { m_CrownRewardUnitCnt = value; }
	}
	private static int m_CrownRewardUnitCnt = 0;

	// オプション情報
	private static float m_Bgm = 1f;
	private static float m_Se = 1f;
	public static bool isAutoLock = false;		// 攻撃ボタンで自動ロックのON/OFF
	public static bool isCutDirection = false;	// 2Dカットを正面方向にするか
	public static bool isLuckMaxDisplayed = false;	// ラック270完成のダイアログ表示済みか
	public static bool isHardTutorialDisplayed = false;	// ハード解放演出を行ったか
	public static bool isHardModeDisplayed = false;	// ハード解放のダイアログ表示済みか
	public static bool isDownloadSplit = true;	// データを何分割でダウンロードさせるか
	public static bool isOpenDeckRecord = false;	// 非少佐デッキタブを開いた
	public static bool isAutoPlay = false;			// オートプレイしたか
	public static RoundPlayParams roundPlayParams = null;
	private static bool m_ScreenReverse = false;
	public static bool ScreenReverse
	{
		get { return m_ScreenReverse; }
		set {
			m_ScreenReverse = value;
			if ( m_ScreenAutoRotate ) { return; }

			if ( m_ScreenReverse ) {
				Screen.orientation = ScreenOrientation.LandscapeRight;	// 横向き(ホームボタンが左)
			}
			else {
				Screen.orientation = ScreenOrientation.LandscapeLeft;	// 横向き(ホームボタンが右)
			}
		}
	}

	private static bool m_ScreenAutoRotate = false;
	public static bool ScreenAutoRotate
	{
		get { return m_ScreenAutoRotate; }
		set {
			m_ScreenAutoRotate = value;

			if ( !m_ScreenAutoRotate ) {
				m_ScreenReverse = ( Screen.orientation == ScreenOrientation.LandscapeRight );
				var current = sysSceneManager.instance.current as appScene;
				if ( current != null ) {
					current.ResetScreenOrientation();
				}
			}
			else {
				Screen.orientation = ScreenOrientation.AutoRotation;	// オートローテート値でオートローテート
				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = false;
			}
		}
	}

	// キャラの状態フラグ。更新頻度が高いのでplayerDataとは別管理する
	private static List<HaveState> m_CharaStateFlags = null;
	private static List<HaveState> m_FriendStateFlags = null;
	private static List<long> m_UnitLockData = null;
	private static List<long> m_GoneQuestList = null;
	private static List<long> m_NotAchievedMissionReadList = null;
	private static List<long> m_AchievedMissionReadList = null;
	private static List<long> m_FirstGetCharas = null;	// Modern Operationで初めて入手したキャラのID

	// 接続時間
	private static int m_GachaPlayCount = 0;	// 通常ガチャの引いた回数
	public static long nextDayAtTime = 0;		// 次の日の開始UnixTime
	public static long nextMaintenanceTime;		// 次のメンテナンス開始UnixTime
	public static bool isOpenUnitTopAtHome = false;		// ホームの「マニュアル」「ユニット紹介」を開いた

	public static bool isMaintenance = false;	// メンテナンスに入っているか

	public static string beldarixToken = string.Empty;

	#region 招待関係
	private static long m_InvitePlayerCode = 0;		// 招待者コード
	public  static appNetworkElement.DataUserSummary invitePlayerData;	// 招待者情報
	#endregion

	#region 引き継ぎ
	public static bool isInvitePhaseReset = false;
	private static string m_MigrateToken = string.Empty;		// 引継ぎ用（一時保持）
	private static string m_MigrateFid = string.Empty;			// 引継ぎ用（フレンド用コード/メール登録用）
	public static string migrateUserName = string.Empty;// 引継ぎ用（引継ぎ先のユーザー名）
	private static MigratePhase m_MigratePhase = MigratePhase.None;	// 引継ぎ中か
	public static MigrateState migrateState = MigrateState.Valid;	// 引継ぎ情報の状態
	#endregion

	// JSON
	private static sysJson m_System = null;
	private static sysJson m_Player = null;
	private static sysJson m_Option = null;
	private static IDictionary m_Suspend = null;
	private static IDictionary m_Tutorial = null;
	private static IDictionary m_BegginerSupport = null;

	/// <summary>
	/// ログイン済みか
	/// </summary>
	public static bool isLogined
	{
		get { return appNetwork.instance.haveSID; }
	}

	public static sysJson systemJson { get { return m_System; } }
	public static sysJson playerJson { get { return m_Player; } }
	public static sysJson optionJson { get { return m_Option; } }
	public static IDictionary suspendJson { get { return m_Suspend; } }
	public static IDictionary tutorialJson { get { return m_Tutorial; } }
	public static IDictionary beginnerSupportJson { get { return m_BegginerSupport; } }

	/// <summary>
	/// 選択中のデッキ
	/// </summary>
	public static UserDeckParam CurrentDeck
	{
		get {
			if ( ownDecks != null && ownDecks.Length > 0 ) {
				selectedDeckIndex = Mathf.Clamp(selectedDeckIndex, 0, ownDecks.Length - 1);
				return ownDecks[selectedDeckIndex];
			}
			return null;
		}
	}

	/// <summary>
	/// 保存するシステムデータの初期化.
	/// </summary>
	public static void Initialize()
	{
		if ( isInit ) { return; }

		if ( m_CharaStateFlags == null ) {
			m_CharaStateFlags = new List<HaveState>();
		}

		if ( m_FriendStateFlags == null ) {
			m_FriendStateFlags = new List<HaveState>();
		}

		if ( m_UnitLockData == null ) {
			m_UnitLockData = new List<long>();
		}

		if ( m_FirstGetCharas == null ) {
			m_FirstGetCharas = new List<long>();
		}
		#region デッキ編成
		ownDeckNum = 5;
		if ( ownDecks == null ) {
			ownDecks = new UserDeckParam[ownDeckNum];
			for ( int iCnt = 0; iCnt < ownDeckNum; ++iCnt ) {
				ownDecks[iCnt] = new UserDeckParam();
				ownDecks[iCnt].Clear();
			}
		}
		#endregion

		#region 図鑑情報
		collectionDataDict = new Dictionary<long, appNetworkElement.DataCharaCollection>();
		#endregion

		#region 王冠ポイント
		preBuddyPoint = new Dictionary<long, int>();
		#endregion
		
		Load();

		isInit = true;
	}

	/// <summary>
	/// 保存
	/// </summary>
	public static void Save()
	{
		SaveSystem();
		SavePlayer();
		SaveOption();
		SaveTutorial();
		SaveBeginnerSupport();
	}

	/// <summary>
	/// 読み込み
	/// </summary>
	public static void Load()
	{
		LoadSystem();		// 最初にuuidを読む必要がある
		LoadPlayer();
		LoadOption();
		LoadTutorial();
		LoadBeginnerSupport();
		LoadSuspend();
	}

	#region System

	/// <summary>
	/// システムデータを保存
	/// </summary>
	public static void SaveSystem()
	{
		if ( m_System != null ) {
			sysSecurityPlayerPrefs.SetEncrypt(SYSTEM_KEY, m_System.Print());
			sysSecurityPlayerPrefs.Save();
		}
	}

	/// <summary>
	/// システムデータを読み込み
	/// </summary>
	public static void LoadSystem()
	{
		string data = sysSecurityPlayerPrefs.GetEncrypt(SYSTEM_KEY, string.Empty);
		if ( !string.IsNullOrEmpty(data) ) {
			if ( m_System == null ) {
				m_System = new sysJson(data);
			}
		}

		if ( ( m_System == null ) ||
			 ( m_System.GetFieldString("_save_key_") != "system" )) {
			m_System = new sysJson(sysJson.Type.OBJECT);
			m_System.AddField("_save_key_", "system");
		}

		OnUpdateSystem();
	}

	/// <summary>
	/// システムデータを削除
	/// </summary>
	public static void DeleteSystem()
	{
		m_System = null;
		sysSecurityPlayerPrefs.DeleteKey(SYSTEM_KEY);
		sysSecurityPlayerPrefs.Save();

		// 空の値を作っておく
		m_System = new sysJson(sysJson.Type.OBJECT);
		m_System.AddField("_save_key_", "system");
		isInit = false;
	}

	/// <summary>
	/// システムデータ更新後
	/// </summary>
	public static void OnUpdateSystem()
	{
	}

	/// <summary>
	/// サインアップデータセット.
	/// </summary>
	/// <param name="userData">ユーザーデータ.</param>
	/// <param name="uuid">UUID.</param>
	public static void SetSignupData(ref appNetworkElement.DataUser userData, string uuid, bool sendMAT = true)
	{
		// プレイヤーデータ
		playerData = userData;

		SetLocalUserId(userData.id);
		SetUuid(uuid);

		// 保存
		SaveSystem();
		SavePlayer();

		if ( sendMAT ) {
			// MAT計測
			if ( appMAT.HasInstance ) {
				appMAT.Instance.CallEvent(appMAT.CallEventType.REGISTRATION);
			}
		}
	}

	/// <summary>
	/// リセットサインアップデータ.
	/// 初回起動時に前回起動時の残留データを除去するのに使う.
	/// </summary>
	public static void ResetSignupData()
	{
		var dataUser = new appNetworkElement.DataUser();
		SetSignupData(ref dataUser, string.Empty, false);
	}

	/// <summary>
	/// ログイン時のセットアップ.
	/// </summary>
	/// <param name="res">レスポンス.</param>
	/// <param name="sendMAT">MAT計測の送信を指示するか</param>
	public static void SetupAtLogin(ref appNetElm_UserLogin.Response res, bool sendMAT = true)
	{
		// ユーザーIDの保存
		long id = GetLocalUserId();

		if ( id == -1 ) {	// 新規に登録 or 引継ぎ
			SetLocalUserId(res.user.id);
		} else if ( id != res.user.id ) {
			DeletePlayer();	// ユーザーIDが変わったらプレイヤーに関わるセーブデータを消去する。
			DeleteOption();	// MMでは音量とかもあるから
			DeleteSuspend();// MMではゲーム中断データは開始しないと分からないので消去不要だが

			SetLocalUserId(res.user.id);
			SaveSystem();
			SavePlayer();
			SaveOption();
			SaveSuspend();
		}

		// プレイヤーデータ
		playerData = res.user;

		// セッションIDを設定する
		// SessionIDはmigrateデータの取得でも使うので認証に成功した時点で反映させてしまう
		appNetwork.instance.SetSessionId(res.session_id);

		// 次の日の開始UnixTime
		nextDayAtTime = res.next_day_at;

		// フレンドコード
		SetFriendCode(res.user.friend_code);

		// クリアデータカウントが増えていたら
		int localClearCnt = GetResourceVersion();
		if ( localClearCnt != res.local_data_clear_cnt ) {
			// キャッシュクリア
			appAsset.downloader.RemoveDownloadCache();
		}

		// バージョン更新（次回への対策）
		SetResourceVersion(res.local_data_clear_cnt);

		Save();

		// BugSnagユーザー登録
		appBugsnagSetup.RefreshCustomTag(GetUserId(), GetUserName());

		if ( sendMAT ) {
			if ( appMAT.HasInstance ) {
				appMAT.Instance.CallEvent(appMAT.CallEventType.LOGIN);
			}
		}
	}

	#region uuid
	public static string MakeUuid()
	{
		var uuid = sysUtilPlugin.CreateUUID();
		return uuid;
	}

	/// <summary>
	/// 設定.
	/// </summary>
	/// <param name="value">uuid</param>
	public static void SetUuid(string value)
	{
		if ( m_System != null ) {
			m_System.SetField("uuid", value);
		}
	}

	/// <summary>
	/// UUIDを取得
	/// </summary>
	/// <returns>The UUI.</returns>
	public static string GetUuid() { return GetUuid(string.Empty); }
	public static string GetUuid(string defaultValue)
	{
		if ( m_System != null ) {
			return m_System.GetFieldString("uuid");
		}

		return defaultValue;
	}

	/// <summary>
	/// UUIDの有効性チェック.
	/// </summary>
	/// <returns>有効か.</returns>
	public static bool IsValidUuid()
	{
		string uuid = GetUuid();
		return !string.IsNullOrEmpty(uuid);
	}
	#endregion uuid

	#region localUserData
	/// <summary>
	/// サーバーで発行されたユーザーIDを設定する
	/// </summary>
	public static void SetLocalUserId( long value )
	{
		if ( m_System != null ) {
			m_System.SetField("userId", value);
		}
	}

	/// <summary>
	/// サーバーで発行されたユーザーIDを取得
	/// </summary>
	public static long GetLocalUserId()
	{
		if ( m_System != null &&
			 m_System.HasField("userId") ) {
			return m_System.GetFieldLong("userId");
		}

		return -1;
	}

	public static void SetLastContractId( int value )
	{
		if ( m_System != null ) {
			m_System.SetField("lastContract", value);
		}
	}

	public static int GetLastContractId()
	{
		if ( m_System != null &&
			 m_System.HasField("lastContract") ) {
			return m_System.GetFieldInt("lastContract");
		}

		return 0;
	}
	#endregion localUserData

	public static void SetResourceVersion(int version)
	{
		if ( m_System != null ) {
			m_System.SetField("resver", version);
		}
	}

	public static int GetResourceVersion()
	{
		if ( m_System != null ) {
			return m_System.GetFieldInt("resver", 0);
		}

		return 0;
	}
	#endregion system

	#region Player
	/// <summary>
	/// プレイヤー設定を保存
	/// </summary>
	public static void SavePlayer()
	{
		m_Player = new sysJson(sysJson.Type.OBJECT);

#region デッキ編成情報
		var ownDeck = new sysJson(sysJson.Type.ARRAY);
		for( int iCnt = 0; iCnt < ownDeckNum; ++iCnt ) {
			ownDeck.Add(ownDecks[iCnt].Encode());
		}
		m_Player.AddField("ownDeck", ownDeck);
		m_Player.AddField("selectedDeckIndex", selectedDeckIndex);
		m_Player.AddField("deck", deckData.Encode());
#endregion

		m_Player.AddField("multiRoomPassEnable", multiRoomPassEnable);
		m_Player.AddField("multiRoomPasscode", multiRoomPasscode);

#region 商品購入情報
		var purchaseInfos = new sysJson(sysJson.Type.ARRAY);
		foreach( var info in purchaseInfoList.Keys ){
			if ( purchaseInfoList[info].GetStatus() >= PurchaseInfo.Status.ERROR &&
				 purchaseInfoList[info].GetStatus() < PurchaseInfo.Status.ERROR_MAX ) {
				continue;
			}
			if ( purchaseInfoList[info].GetStatus() >= PurchaseInfo.Status.RESPONSE_CHECK_WAIT ) {
				continue;
			}
			purchaseInfos.Add(purchaseInfoList[info].Encode());
		}
		m_Player.AddField("purchaseInfoList", purchaseInfos);
#endregion

		// キャランタイム
		var charaFlags = new sysJson(sysJson.Type.ARRAY);
		if ( charaFlags != null ) {
			foreach( var flag in m_CharaStateFlags ) {
				charaFlags.Add(flag.Encode());
			}
		}
		m_Player.AddField("charaFlags", charaFlags);

		// フレンドランタイム
		var friendFlags = new sysJson(sysJson.Type.ARRAY);
		if ( friendFlags != null ) {
			foreach( var flag in m_FriendStateFlags ) {
				friendFlags.Add(flag.Encode());
			}
		}
		m_Player.AddField("friendFlags", friendFlags);

		// キャラロック
		var charaLock = new sysJson(sysJson.Type.ARRAY);
		if ( m_UnitLockData != null &&
			 m_UnitLockData.Count > 0 ) {
			foreach( var id in m_UnitLockData ) {
				charaLock.Add(id);
			}
		}
		m_Player.AddField("charaLock", charaLock);

		// Modern Operationで入手したキャラのリスト
		var haveCharas = new sysJson(sysJson.Type.ARRAY);
		if ( m_FirstGetCharas != null &&
			 m_FirstGetCharas.Count > 0 ) {
			foreach( var id in m_FirstGetCharas ) {
				haveCharas.Add(id);
			}
		}
		m_Player.AddField("haveCharas", haveCharas);

		// 課金上限年齢
		m_Player.AddField("moneyAge", (int)m_MoneyLimitAge);

		// フレンドコード
		m_Player.AddField("friendCode", m_FriendCode);

		// 招待者
		m_Player.AddField("invite", m_InvitePlayerCode);

		// ゴーンっとしたクエスト
		var goneQuest = new sysJson(sysJson.Type.ARRAY);
		if ( m_GoneQuestList != null &&
			 m_GoneQuestList.Count > 0 ) {
			foreach( var id in m_GoneQuestList ) {
				goneQuest.Add(id);
			}
		}
		m_Player.AddField("goneQuest", goneQuest);

		// 未達成 既読ミッション
		var notAchievedMissionRead = new sysJson(sysJson.Type.ARRAY);
		if ( m_NotAchievedMissionReadList != null &&
			 m_NotAchievedMissionReadList.Count > 0 ) {
			foreach( var id in m_NotAchievedMissionReadList ) {
				notAchievedMissionRead.Add(id);
			}
		}
		m_Player.AddField("notAchievedMissionRead", notAchievedMissionRead);

		// 達成済み 既読ミッション
		var achievedMissionRead = new sysJson(sysJson.Type.ARRAY);
		if ( m_AchievedMissionReadList != null &&
			 m_AchievedMissionReadList.Count > 0 ) {
			foreach( var id in m_AchievedMissionReadList ) {
				achievedMissionRead.Add(id);
			}
		}
		m_Player.AddField("achievedMissionRead", achievedMissionRead);

		// 王冠報酬キャラ数
		m_Player.AddField("crown_unit", m_CrownRewardUnitCnt);

		m_Player.AddField("gachaCnt", m_GachaPlayCount);	// 通常ガチャ回数

		m_Player.AddField("firstAwake", m_IsFirstAwake);   // 初回起動フラグ
		m_Player.AddField("startGift", m_IsDispStartGift);	// ギフトダイアログ
		m_Player.AddField("invitePhase", m_InvitePhasePostTutorial);	// 招待フレーズ
		if ( m_Player != null ) {
			m_Player.AddField("_save_key_", "player");
			sysSecurityPlayerPrefs.SetEncrypt(PLAYER_KEY, m_Player.Print());
			sysSecurityPlayerPrefs.Save();
		}
	}

	/// <summary>
	/// プレイヤー設定を読み込み
	/// </summary>
	public static void LoadPlayer()
	{
		// プレイヤーデータを読み込み
		string data = sysSecurityPlayerPrefs.GetEncrypt(PLAYER_KEY, string.Empty);
		if ( !string.IsNullOrEmpty(data) ) {
			m_Player = new sysJson(data);
		}
		UpdatePlayer();
	}

	/// <summary>
	/// プレイヤー情報を読み込み
	/// </summary>
	/// <param name="json">Json.</param>
	public static void LoadPlayerFromJson( sysJson json )
	{
		m_Player = json;
		UpdatePlayer();
	}

	/// <summary>
	/// プレイヤー設定を更新.
	/// </summary>
	private static void UpdatePlayer()
	{
		if ( m_Player != null ) {
#region 所持キャラ情報
			var aryChar = m_Player.GetField("ownDeck");
			if ( aryChar != null && aryChar.count > 0 ) {
				int iCnt = 0;
				foreach( var pair in aryChar.dict ) {
					ownDecks[iCnt].Decode(pair.Value);
					++iCnt;
				}
			}
			selectedDeckIndex = m_Player.GetFieldInt("selectedDeckIndex");
			deckData.Decode(m_Player.GetField("deck"));
#endregion

			multiRoomPassEnable = m_Player.GetFieldBool("multiRoomPassEnable", false);
			multiRoomPasscode = m_Player.GetFieldInt("multiRoomPasscode", -1);

#region 商品情報
			purchaseInfoList.Clear();
			var purchaseinfoList = m_Player.GetField("purchaseInfoList");
			if ( purchaseinfoList != null && purchaseinfoList.count > 0 ) {
				foreach( var pair in purchaseinfoList.dict ) {
					var guid = new System.Guid(pair.Value.GetFieldString("guid"));
					var info = new PurchaseInfo(guid);
					info.Decode(pair.Value);

					if ( purchaseInfoList.ContainsKey(info.guid) ) {
						purchaseInfoList[info.guid] = info;
					} else {
						purchaseInfoList.Add(info.guid, info);
					}
				}
			}
#endregion

			// キャランタイム
			if ( m_CharaStateFlags == null ) {
				m_CharaStateFlags = new List<HaveState>();
			}
			m_CharaStateFlags.Clear();
			var charaFlags = m_Player.GetField("charaFlags");
			if ( charaFlags != null ) {
				foreach( var pair in charaFlags.dict ) {
					var flag = new HaveState(pair.Value);
					m_CharaStateFlags.Add(flag);
				}
			}

			// フレンドランタイム
			if ( m_FriendStateFlags == null ) {
				m_FriendStateFlags = new List<HaveState>();
			}
			m_FriendStateFlags.Clear();
			var friendFlags = m_Player.GetField("friendFlags");
			if ( friendFlags != null ) {
				foreach( var pair in friendFlags.dict ) {
					var flag = new HaveState(pair.Value);
					m_FriendStateFlags.Add(flag);
				}
			}

			// キャラロック
			if ( m_UnitLockData == null ) {
				m_UnitLockData = new List<long>();
			}
			m_UnitLockData.Clear();
			var charaLock = m_Player.GetField("charaLock");
			if ( charaLock != null &&
				 charaLock.count > 0 ) {
				foreach( var pair in charaLock.dict ) {
					m_UnitLockData.Add(pair.Value.l);
				}
				m_UnitLockData.Sort();
			}

			// Modern Operationで入手したキャラのリスト
			if ( m_FirstGetCharas == null ) {
				m_FirstGetCharas = new List<long>();
			}
			m_FirstGetCharas.Clear();
			var haveCharas = m_Player.GetField("haveCharas");
			if ( haveCharas != null && haveCharas.count > 0 ) {
				foreach( var pair in haveCharas.dict ) {
					m_FirstGetCharas.Add(pair.Value.l);
				}
				m_FirstGetCharas.Sort();
			}

			// 課金上限年齢
			m_MoneyLimitAge = (MoneyLimitAge)m_Player.GetFieldInt("moneyAge", 0);

			// フレンドコード
			m_FriendCode = m_Player.GetFieldLong("friendCode", 0);

			// 招待者
			m_InvitePlayerCode = m_Player.GetFieldLong("invite", 0);

			// ゴーンっとしたクエスト
			if ( m_GoneQuestList == null ) {
				m_GoneQuestList = new List<long>();
			}
			m_GoneQuestList.Clear();
			var goneQuest = m_Player.GetField("goneQuest");
			if ( goneQuest != null && goneQuest.count > 0 ) {
				foreach( var pair in goneQuest.dict ) {
					m_GoneQuestList.Add(pair.Value.l);
				}
			}

			// 未達成 既読ミッション
			if ( m_NotAchievedMissionReadList == null ) {
				m_NotAchievedMissionReadList = new List<long>();
			}
			m_NotAchievedMissionReadList.Clear();
			var notAchievedMissionRead = m_Player.GetField("notAchievedMissionRead");
			if ( notAchievedMissionRead != null && notAchievedMissionRead.count > 0 ) {
				foreach( var pair in notAchievedMissionRead.dict ) {
					m_NotAchievedMissionReadList.Add(pair.Value.l);
				}
			}

			// 達成済み 既読ミッション
			if ( m_AchievedMissionReadList == null ) {
				m_AchievedMissionReadList = new List<long>();
			}
			m_AchievedMissionReadList.Clear();
			notAchievedMissionRead = m_Player.GetField("achievedMissionRead");
			if ( notAchievedMissionRead != null && notAchievedMissionRead.count > 0 ) {
				foreach( var pair in notAchievedMissionRead.dict ) {
					m_AchievedMissionReadList.Add(pair.Value.l);
				}
			}

			// 王冠報酬キャラ数
			m_CrownRewardUnitCnt = m_Player.GetFieldInt("crown_unit");

			m_GachaPlayCount = m_Player.GetFieldInt("gachaCnt");	// 通常ガチャ回数

			m_IsFirstAwake = m_Player.GetFieldBool("firstAwake", true);	// 初回起動フラグ
			m_IsDispStartGift = m_Player.GetFieldBool("startGift", true);	// ギフトダイアログ
			m_InvitePhasePostTutorial = m_Player.GetFieldInt("invitePhase", 14 );
		}

		if ( ( m_Player == null ) ||
			 ( m_Player.GetFieldString("_save_key_") != "player" )) {
			m_Player = new sysJson(sysJson.Type.OBJECT);	// 空の値を作っておく
			m_Player.AddField("_save_key_", "player");
		}

		OnUpdatePlayer();
	}

	/// <summary>
	/// プレイヤーデータ削除
	/// </summary>
	public static void DeletePlayer()
	{
		m_Player = null;

		deckData.Clear();
#region 商品購入情報
		purchaseInfoList.Clear();
#endregion

		sysSecurityPlayerPrefs.DeleteKey(PLAYER_KEY);
		sysSecurityPlayerPrefs.Save();

		isInit = false;
	}

	/// <summary>
	/// プレイヤーデータ更新後
	/// </summary>
	public static void OnUpdatePlayer()
	{
	}

	/// <summary>
	/// 初回起動か？
	/// </summary>
	public static bool IsFirstAwake()
	{
		return m_IsFirstAwake;
	}

	/// <summary>
	/// 初回起動フラグをオフ
	/// </summary>
	public static void OffFirstAwake()
	{
		m_IsFirstAwake = false;
		SavePlayer();	// 必ず直に保存させる
	}

	/// <summary>
	/// 起動時ギフト表示フラグが立っているか？
	/// </summary>
	public static bool IsDispStartGift()
	{
		return m_IsDispStartGift;
	}

	/// <summary>
	/// 起動時ギフト表示フラグを切る
	/// </summary>
	public static void SetDispStartGiftOff()
	{
		m_IsDispStartGift = false;
		SavePlayer();	// 必ず直に保存させる
	}

	/// <summary>
	/// 起動時ギフト表示フラグを入れる
	/// </summary>
	public static void SetDispStartGiftOn()
	{
		m_IsDispStartGift = true;
		SavePlayer();
	}

	public static string GetUserName()
	{
		return playerData.name != null ? playerData.name : string.Empty;
	}

	public static long GetUserId()
	{
		return playerData.id;
	}

#region フレンドコード
	public static void SetFriendCode(long friendCode)
	{
		m_FriendCode = friendCode;
	}

	public static long GetFriendCode()
	{
		if ( m_FriendCode <= 0 ) {
			m_FriendCode = playerData.friend_code;
		}
		return m_FriendCode;
	}
#endregion

	/// <summary>
	/// キャラクターデータを更新
	/// </summary>
	public static void SetCharaData( appNetworkElement.DataChara[] datas )
	{
		if ( datas == null || datas.Length <= 0 ) {
			appDebugMenu.LogError("キャラデータ null か空 @ SetCharaData()");
			return;
		}

		// EXの最大値情報が古い場合は補正
		for ( int j = 0, jmax = datas.Length; j < jmax; j++ ) {
			// 有効なサーバーIDではないなら処理せず次へ
			if ( !appNetworkUtil.IsValidServerId(datas[j].id) ) { continue; }

			var data = datas[j];	// コピーで

			// キャラの最大値情報
			var param = datas[j].param.root as appCharaParam.Data;
			if ( param == null ) { continue; }

			// キャラのEX値を補正する
			data.extend_hp = (int)Mathf.Clamp( (int)data.extend_hp, 0, (int)param.GetExtLifeMax() );
			data.extend_attack = (int)Mathf.Clamp( (int)data.extend_attack, 0, (int)param.GetExtAtkMax() );
			data.extend_speed = (int)Mathf.Clamp( (int)data.extend_speed, 0, (int)param.GetExtSpdMax() );

			// レアリティによるパラメータ補正
			var rarity = appRarityParam.GetRarityParam(param.GetRarity());

			if ( rarity != null ) {
				data.luck = Mathf.Clamp(data.luck, 1, rarity.GetLuckMax());		// 1 ～ レアリティ最大値
				data.bonus_luck = Mathf.Clamp(data.bonus_luck, 0, rarity.GetBonusLuck());
				data.extend_luck = Mathf.Clamp(data.extend_luck, 0, rarity.GetExtendLuckMax());
			}

			datas[j] = data;	// コピーの値を戻す
		}

		charaDatas = datas;
		// ロックは更新しない
		UpdateCharaFlagAll();
	}

	/// <summary>
	/// キャラクターデータと指定データの差分を取得.
	/// </summary>
	/// <returns>キャラデータリスト.</returns>
	public static appNetworkElement.DataChara[] GetDifferenceCharaData(appNetworkElement.DataChara[] datas)
	{
		if ( datas == null || datas.Length <= 0 ) { return null; }

		var checkDatas = new List<appNetworkElement.DataChara>();
		var retResult = new List<appNetworkElement.DataChara>();

		if ( charaDatas == null || charaDatas.Length <= 0 ) {
			return datas;
		}

		checkDatas.AddRange(charaDatas);
		checkDatas.Sort((a, b) =>
			{
				return a.id.CompareTo(b.id);
			});

		for( int i = 0; i < datas.Length; ++i ) {
			int index = checkDatas.FindIndex(o => o.id == datas[i].id);

			if ( index < 0 ) {
				retResult.Add(datas[i]);
			}
		}
		return retResult.ToArray();
	}

	/// <summary>
	/// キャラクターデータを持っているかどうか.
	/// </summary>
	/// <returns>操作できるかどうか.</returns>
	/// <param name="id">キャラクターデータのID.</param>
	public static bool HaveCharaData(long id)
	{
		if ( charaDatas != null ) {
			foreach( var data in charaDatas ) {
				if ( data.id == id ) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// キャラクターデータを持っているかどうかを検索して調べる.
	/// </summary>
	/// <returns>操作できるかどうか.</returns>
	/// <param name="id">キャラクターデータのID.</param>
	/// <param name="condition">条件.</param>
	public static bool SearchCharaData(long id, System.Func<appNetworkElement.DataChara, bool> condition)
	{
		if ( condition == null ) {
			return HaveCharaData(id);
		}

		foreach( var data in charaDatas ) {
			if ( data.char_id == id ) {
				return condition(data);
			}
		}

		return false;
	}

	/// <summary>
	/// キャラクターデータを取得.
	/// </summary>
	/// <returns>キャラデータ.</returns>
	/// <param name="id">キャラクターデータのID.</param>
	/// <param name="data">キャラクターデータ情報.</param>
	public static bool TryGetCharaData(long id, out appNetworkElement.DataChara data)
	{
		data = new appNetworkElement.DataChara();
		if ( charaDatas != null ) {
			foreach( var cdata in charaDatas ) {
				if ( cdata.id == id ) {
					data = cdata;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// キャラクターデータを検索して取得.
	/// </summary>
	/// <returns>キャラデータ.</returns>
	/// <param name="id">キャラクターデータのID.</param>
	/// <param name="data">キャラクターデータ情報.</param>
	public static bool TrySearchCharaData(long id, out appNetworkElement.DataChara data,
		System.Func<appNetworkElement.DataChara, bool> condition)
	{
		if ( condition == null ) {
			return TryGetCharaData(id, out data);
		}

		data = new appNetworkElement.DataChara();
		foreach( var cdata in charaDatas ) {
			if ( cdata.char_id == id &&
				condition(cdata) ) {
				data = cdata;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// アイテムデータを取得
	/// </summary>
	/// <returns>アイテムデータ.</returns>
	/// <param name="id">アイテムデータのID.</param>
	/// <param name="data">アイテムデータ情報.</param>
	public static bool TryGetItemData(long id, out appNetworkElement.DataItem data)
	{
		data = new appNetworkElement.DataItem();
		var items = playerData.items;

		if ( items == null ) {
			return false;
		}

		foreach( var item in items ) {
			if ( item.item_id == id ) {
				data = item;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// フレンドデータを取得
	/// </summary>
	/// <returns>フレンドデータ.</returns>
	/// <param name="id">フレンドデータのID.</param>
	/// <param name="data">フレンドデータ情報.</param>
	public static bool TryGetFriendData(long id, out appNetworkElement.DataFriend data)
	{
		data = new appNetworkElement.DataFriend();
		if ( buddyFriend != null ) {
			foreach( var buddy in buddyFriend ) {
				if ( buddy.data.friend_user.id == id ) {
					data = buddy.data;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// 申請受信リストのフレンドデータを取得
	/// </summary>
	/// <returns>フレンドデータ.</returns>
	/// <param name="id">フレンドデータのID.</param>
	/// <param name="data">フレンドデータ情報.</param>
	public static bool TryGetReceivedFriendData(long id, out appNetworkElement.DataFriend data)
	{
		data = new appNetworkElement.DataFriend();
		if ( receivedFriendDatas != null ) {
			foreach( var list in receivedFriendDatas ) {
				if ( list.friend_user.id == id ) {
					data = list;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// バディフレンドデータを取得(フレンド・助っ人)
	/// </summary>
	/// <returns>バディフレンドデータ.</returns>
	/// <param name="id">バディフレンドデータのID.</param>
	/// <param name="data">バディフレンドデータ情報.</param>
	public static bool TryGetBuddyData(long id, out appNetworkElement.DataFriend data)
	{
		data = new appNetworkElement.DataFriend();
		if ( buddyFriend != null && buddyFriend.Length > 0 ) {
			foreach( var buddy in buddyFriend ) {
				var friend = buddy.data;
				if ( friend.friend_user.id == id ) {
					data = friend;
					return true;
				}
			}
		}

		if ( buddyOther != null && buddyOther.Length > 0 ) {
			foreach( var buddy in buddyOther ) {
				var friend = buddy.data;
				if ( friend.friend_user.id == id ) {
					data = friend;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// バディフレンドデータを取得(フレンド・助っ人)
	/// </summary>
	/// <returns>バディフレンドデータ.</returns>
	/// <param name="id">バディフレンドデータのID.</param>
	/// <param name="data">バディフレンドデータ情報.</param>
	public static bool TryGetBuddyData(long id, out BuddyInfo data)
	{
		data = null;
		if ( buddyFriend != null && buddyFriend.Length > 0 ) {
			foreach( var buddy in buddyFriend ) {
				var friend = buddy.data;
				if ( friend.friend_user.id == id ) {
					data = buddy;
					return true;
				}
			}
		}

		if ( buddyOther != null && buddyOther.Length > 0 ) {
			foreach( var buddy in buddyOther ) {
				var friend = buddy.data;
				if ( friend.friend_user.id == id ) {
					data = buddy;
					return true;
				}
			}
		}

		return false;
	}

	#region ミッション
	/// <summary>
	/// ミッションデータを取得
	/// </summary>
	/// <returns>ミッションデータ.</returns>
	/// <param name="id">ミッションデータのID.</param>
	/// <param name="data">ミッションデータ情報.</param>
	public static bool TryGetAchievement( long id, out appNetworkElement.DataAchievement data )
	{
		data = new appNetworkElement.DataAchievement();
		for( int iCnt = 0; achievement != null && iCnt < achievement.Length; ++iCnt ) {
			if ( achievement[iCnt].achievement_id == id ) {
				data = achievement[iCnt];
				return true;
			}
		}
		return false;
	}
	#endregion

	#region イベント
	/// <summary>
	/// クエスト＋イベント情報
	/// </summary>
	/// <param name="stageEvents"></param>
	public static void SetStageEventData( appNetworkElement.DataStageEvent[] stageEvents )
	{
		if ( stageEvents == null || stageEvents.Length <= 0 ) {
			appDebugMenu.LogError("イベントデータがnull か 空 @ SetStageEventData()");
			return;
		}

		if ( !appEventParam.isValid ) {
			appEventParam.Initialize();
		}

		appEventParam.Load(stageEvents);
	}
	#endregion

	#region 初回限定特典
	/// <summary>
	/// 初回限定特典情報
	/// </summary>
	/// <param name="bonuses"></param>
	public static void SetBegginerBonusData(appNetworkElement.DataBillingProductBeginnerBonus[] bonuses)
	{
		beginnerBonusDatas = bonuses;
		if ( !appEventParam.isValid ) {
			appEventParam.Initialize();
		}

		if ( beginnerBonusDatas != null &&
			 beginnerBonusDatas.Length > 0 ) {
			for ( int i = 0, max = beginnerBonusDatas.Length; i < max; i++ ) {
				appProductParam.AddDataBonusReward(beginnerBonusDatas[i].GetParamInfo());
			}
		}
	}

	public static bool IsExistBegginerBonusData()
	{
		// 初回限定
		string type = "android";
#if UNITY_EDITOR
		type = "android";
#endif
		if ( beginnerBonusDatas != null && beginnerBonusDatas.Length > 0 ) {
			foreach ( var data in beginnerBonusDatas ) {
				if ( !data.product_id.Contains(type) ) { continue; }
				if ( !data.enable ) { continue; }
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 初回限定特典情報更新
	/// </summary>
	public static void UpdateBegginerBonusData(string productId)
	{
		if ( beginnerBonusDatas != null && beginnerBonusDatas.Length > 0 ) {
			for ( int i  = beginnerBonusDatas.Length, ii = 0; ii < i; ii++ ) {
				if ( beginnerBonusDatas[ii].product_id == productId ) {
					beginnerBonusDatas[ii].enable = false;
					appProductParam.SetDisableBonusData(productId);
				}
			}
		}
	}
	#endregion 初回限定特典

	/// <summary>
	/// ミッション進捗情報
	/// </summary>
	/// <param name="datas"></param>
	public static void SetAchievementProgressData(appNetworkElement.DataAchievementProgress[] datas)
	{
		if ( datas == null || datas.Length <= 0 ) {
			appDebugMenu.LogError("ミッション進捗データがnullか空");
			progressQuest.Clear();
			progressOther.Clear();
			return;
		}

		progressQuest.Clear();
		progressOther.Clear();

		for ( int i = 0, imax = datas.Length; i < imax; i++ ) {
			var cond = datas[i].type;

			if ( cond == appAchievementParam.Condition.None ) { continue; }

			// ミッションタイプによって振り分ける
			if ( cond == appAchievementParam.Condition.QuestClear ) {
				if ( !progressQuest.ContainsKey(datas[i].quest_id) ) {
					progressQuest.Add(datas[i].quest_id, datas[i]);
				} else {
					appDebugMenu.LogError("重複したクエストID ミッション進捗 >> " + datas[i].quest_id);
				}
			} else if ( cond == appAchievementParam.Condition.OpenCollection ) {
				progressCollect = datas[i];
			} else {
				progressOther.Add(datas[i]);
			}
		}
	}

	/// <summary>
	/// 通常ガチャを引いた回数をカウント
	/// </summary>
	public static void AddGachaCount()
	{
		m_GachaPlayCount++;
	}

	/// <summary>
	/// 通常ガチャを引いた回数を取得
	/// </summary>
	public static int GetGachaCount()
	{
		return m_GachaPlayCount;
	}

	/// <summary>
	/// ガチャを引いた回数を取得
	/// </summary>
	public static int GetGachaPlayCount(long gachaLineupId)
	{
		var count = playerData.gacha_play_counts != null ? playerData.gacha_play_counts.Length : 0;
		if ( playerData.gacha_play_counts != null && count > 0 ) {
			for ( int i = 0; i < count; i++ ) {
				if ( playerData.gacha_play_counts[i].gacha_lineup_id == gachaLineupId ) {
					return playerData.gacha_play_counts[i].count;
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// 実施中のガチャラインナップを取得
	/// </summary>
	public static appNetworkElement.DataGachaLineup[] GetActiveGachaLineup()
	{
		if ( gachaLineupDatas != null &&
			 gachaLineupDatas.Length > 0 ) {
			long nowTime = appNetworkElement.GetCurrentTime();
			return Array.FindAll(gachaLineupDatas, g => { return g.start_at <= nowTime && nowTime < g.end_at; });
		}

		return null;
	}

	/// <summary>
	/// 実施中のガチャラインナップ 宝石
	/// </summary>
	public static appNetworkElement.DataGachaLineup[] GetActiveMoneyGachaLineup()
	{
		if ( gachaLineupDatas != null &&
			gachaLineupDatas.Length > 0 ) {
			long nowTime = appNetworkElement.GetCurrentTime();
			return Array.FindAll(gachaLineupDatas, g => {
				return 51000000L <= g.id && g.id < 52000000L &&
						g.start_at <= nowTime && nowTime < g.end_at;
			});
		}

		return null;
	}

	/// <summary>
	/// 実施中のガチャラインナップ フレンド
	/// </summary>
	public static appNetworkElement.DataGachaLineup[] GetActiveFriendGachaLineup()
	{
		if ( gachaLineupDatas != null &&
			gachaLineupDatas.Length > 0 ) {
			long nowTime = appNetworkElement.GetCurrentTime();
			return Array.FindAll(gachaLineupDatas, g => {
				return 52000000L <= g.id && g.id < 53000000L &&
						g.start_at <= nowTime && nowTime < g.end_at;
			});
		}

		return null;
	}

	/// <summary>
	/// 任務書の保持枚数を取得
	/// </summary>
	/// <param name="questId">クエストID</param>
	public static int GetTicketNum( int questId )
	{
		var items = playerData.items;
		if ( items == null || items.Length <= 0 ) {
			return 0;
		}

		System.Predicate<appNetworkElement.DataItem> condition = (o) =>
			{
				if ( o.item_type != 7 ) { return false; }

				var paramData = appItemParam.GetTicketData(o.item_id);
				if ( paramData == null ) { return false; }

				return questId == (int)paramData.GetStageId();
			};

		var itemData = System.Array.Find(items, condition);
		return itemData.cnt;
	}

	/// <summary>
	/// キャラクターの図鑑ステータス情報
	/// </summary>
	/// <param name="id">参照するキャラクターのID.</param>
	/// <returns>キャラクターの図鑑登録状態.</returns>
	public static appNetworkElement.DataCharaCollection.Status GetCollectionStatus(long id)
	{
		if ( collectionDataDict == null ) {
			return appNetworkElement.DataCharaCollection.Status.NONE;
		}

		if ( !collectionDataDict.ContainsKey(id) ) {
			return appNetworkElement.DataCharaCollection.Status.NONE;
		}

		return collectionDataDict[id].state;
	}

	/// <summary>
	/// プレイヤーがクエストをクリアした情報から指定ミッションの現在と最大の値を取得する
	/// </summary>
	/// <returns><c>true</c>, if view achievement progress values was gotten, <c>false</c> otherwise.</returns>
	public static bool GetAchievementProgressValues( appAchievementParam.Data data, out int now, out int max )
	{
		now = 0;
		max = 0;

		if ( data == null ) {
			return false;
		}

		// 進捗状況を表示するか設定から
		if ( !data.isDispProgress ) {
			return false;
		}

		// クリアタイプによって値を取得する変数を切り替える
		if ( data.conditionType == appAchievementParam.Condition.QuestClear ) {
			if ( progressQuest == null ) { return true; }

			max = data.GetConditionValueSafe(1);
			var questId = data.GetConditionValueSafe(0);

			if ( !progressQuest.ContainsKey(questId) ) { return true; }

			var result = progressQuest[questId];
			now = result.count;

			return true;
		} else if ( data.conditionType == appAchievementParam.Condition.OpenCollection ) {
			now = progressCollect.count;
			max = data.GetConditionValueSafe(0);

			return true;
		} else {
			List<appNetworkElement.DataAchievementProgress> filter = progressOther;
			switch ( data.conditionType ) {
				case appAchievementParam.Condition.None:
				case appAchievementParam.Condition.FirstFriend:
				case appAchievementParam.Condition.OpenURL:
					return false;
				case appAchievementParam.Condition.MultiQuestClear:
					// マルチクエストをクリアした回数を記録する
					now = playerData.multi_quest_count;
					max = data.GetConditionValueSafe(0);

					return true;
				case appAchievementParam.Condition.TotalLoginCount:
					// 総ログイン回数を記録する
					now = playerData.logincount;
					max = data.GetConditionValueSafe(0);

					return true;
				case appAchievementParam.Condition.AttainUnitLevelMax:
				case appAchievementParam.Condition.EvolveUnit:
					// ユニットをレアリティ指定で最大レベルにした回数
					max = data.GetConditionValueSafe(1);
					filter = filter.FindAll(o => o.type == data.conditionType);
					if ( filter == null || filter.Count <= 0 ) { return true; }

					var rarity = data.GetConditionValueSafe(0);
					var resultRarity = filter.Find(o => o.rarity >= rarity);
					now = resultRarity.count;

					return true;
				case appAchievementParam.Condition.MultiGuestClear:
					// マルチクエストのゲストください回数
					max = data.GetConditionValueSafe(1);
					filter = filter.FindAll(o => o.type == data.conditionType);
					if ( filter == null || filter.Count <= 0 ) { return true; }

					var questId = data.GetConditionValueSafe(0);
					var result = filter.Find(o => o.quest_id == questId);
					now = result.count;

					return true;
				default:
					break;
			}
		}

		return false;
	}
	
	/// <summary>
	/// 王冠プログレス取得
	/// </summary>
	public static appNetworkElement.DataCrownAchievement GetCrownAchievementProgress( appCrownParam.AchievementData data )
	{
		if ( data == null ) { return new appNetworkElement.DataCrownAchievement(); }

		if ( crown_achievement == null || crown_achievement.Length <= 0 ) {
			// 進捗データがない場合は空を返す
			return new appNetworkElement.DataCrownAchievement();
		}

		System.Predicate<appNetworkElement.DataCrownAchievement> condition = ( o ) =>
		{
			return data.GetIdToLong() == o.crown_achievement_id;
		};

		var progress = System.Array.Find( crown_achievement, condition );
		return progress;
	}

	/// <summary>
	/// 現在値を取得
	/// </summary>
	/// <returns></returns>
	public static long GetCrownAchievementCurrentValue( appCrownParam.ConditionType type )
	{
		switch ( type ) {
			case appCrownParam.ConditionType.RANK:			return playerData.rank;					// プレイヤーランク
			case appCrownParam.ConditionType.GOLD:			return playerData.coin;					// 所持ゴールド
			case appCrownParam.ConditionType.LUCK_MAX:		return GetLuckMaxUnitCount();			// 幸運最大キャラ
			case appCrownParam.ConditionType.MOST_RARE_ITEM:return GetMostRareItemCount();			// レア憑依体所持量
			case appCrownParam.ConditionType.USE_ORB:		return playerData.consumed_money;		// 宝石消費数
			case appCrownParam.ConditionType.FRIEND:		return GetFriendCount();				// フレンド登録数
			case appCrownParam.ConditionType.SPEED_CLEAR:	return playerData.speed_s_count;		// スピードクリア
			case appCrownParam.ConditionType.UNIT_UTMOST:	return GetUnitUtmostCount(6);			// 究極キャラ達成数
			case appCrownParam.ConditionType.EVENT_QUEST:	return playerData.ultimate_complete_count;	// 暁の烈戦クリア
			case appCrownParam.ConditionType.MULTI_POINT:	return playerData.multiplay_point;
		}

		return 0;
	}

	/// <summary>
	/// 王冠で入手可能な報酬があるか？
	/// </summary>
	/// <returns></returns>
	public static bool IsReceiveCrown()
	{
		if ( crown_achievement == null || crown_achievement.Length <= 0 ) {
			return false;
		}
		
		for ( int i = 0; i < crown_achievement.Length; i++ ) {
			var data = crown_achievement[i];
			if ( !appNetworkUtil.IsValidServerId( data.crown_achievement_id ) ) { continue; }	// 有効なサーバーIDではないなら処理せず次へ
			if ( data.past_value >= data.current_value ) { continue; }							// 進捗の値が過去値を超えていないと判定しない

			var param = appCrownParam.GetAchievementData( data.crown_achievement_id );			// 王冠報酬条件パラメータ(SERVER_BITはトリムしてある)
			if ( param == null ) { continue; }

			// 報酬条件に一つでも達しているならtrueを返す
			var conditionValues = param.GetConditionValues();
			for ( int iCndVal = 0; conditionValues != null && iCndVal < conditionValues.Length; iCndVal++ ) {
				if ( data.past_value >= conditionValues[iCndVal].value ) { continue; }			// 受け取る報酬用の条件をクリアしていない場合
				if ( data.current_value >= conditionValues[iCndVal].value ) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// 王冠能力を取得.
	/// </summary>
	/// <returns>王冠能力.</returns>
	/// <param name="type">能力タイプ.</param>
	public static int GetCrownAbilityValue(appCrownParam.AbilityType type)
	{
		if ( crown_ability == null || crown_ability.Length <= 0 ) {
			return 0;
		}
		
		for ( int i = 0; i < crown_ability.Length; i++ ) {
			if ( crown_ability[i].ability_type == type ) {
				return crown_ability[i].ability_value;
			}
		}

		return 0;
	}

	/// <summary>
	/// ラック最大のキャラカウント
	/// </summary>
	/// <returns></returns>
	public static int GetLuckMaxUnitCount()
	{
		if ( charaDatas == null || charaDatas.Length <= 0 ) { return 0; }

		// ラックが最大ならオーケー
		var luckMax = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM , "luck_max");
		var life = 0;

		for ( int max = charaDatas.Length, i = 0; i < max; i++ ) {
			if ( charaDatas[i].totalLuck >= luckMax ) {
				life ++;
			}
		}

		return life;
	}

	/// <summary>
	///  究極キャラ(SSR成長し課金成長を完了させたキャラ)の保持数
	/// </summary>
	/// <param name="rarity"></param>
	/// <returns></returns>
	public static int GetUnitUtmostCount( int rarity )
	{
		if ( charaDatas == null || charaDatas.Length <= 0 ) { return 0; }
		int life = 0;

		for ( int i = 0; i < charaDatas.Length; ++i ) {
			var data = charaDatas[i];
			var param = data.param != null ? data.param.root as appCharaParam.Data : null;
			if ( param == null ) { continue; }
			if ( rarity != param.GetRarity() ) { continue; }
			
			var expendHp	= (int)Mathf.Ceil( (int)data.extend_hp		);
			var expendAttak	= (int)Mathf.Ceil( (int)data.extend_attack	);
			var expendSpeed	= (int)Mathf.Ceil( (int)data.extend_speed	);

			var maxHp		= (int)Mathf.Ceil( param.GetExtLifeMax()	);
			var maxAttack	= (int)Mathf.Ceil( param.GetExtAtkMax()		);
			var maxSpeed	= (int)Mathf.Ceil( param.GetExtSpdMax()		);

			bool isLimitOk = true;
			isLimitOk &= maxHp		<= 1f;
			isLimitOk &= maxAttack	<= 1f;
			isLimitOk &= maxSpeed	<= 1f;
			if ( isLimitOk ) { continue; }

			bool isComp = true;
			isComp &= expendHp		>= maxHp;
			isComp &= expendAttak	>= maxAttack;
			isComp &= expendSpeed	>= maxSpeed;
			if ( isComp ) { life ++; }
		}
		return life;
	}

	/// <summary>
	/// 保有しているレア憑依体の最大数(レア憑依体を最大まで持っていたらその数だけカウントされる)
	/// </summary>
	/// <returns></returns>
	public static int GetMostRareItemCount()
	{
		if ( playerData.items == null || playerData.items.Length <= 0 ) { return 0; }

		for ( int i = 0, max = playerData.items.Length; i < max; i++ ) {
			if ( playerData.items[i].item_id == 46000200 ) {
				return playerData.items[i].cnt;
			}
		}

		return 0;
	}

	/// <summary>
	/// 日付変更後でないか調べる
	/// </summary>
	/// <returns><c>true</c>, if pass new day was ised, <c>false</c> otherwise.</returns>
	public static bool IsPassNewDay()
	{
		return IsPassNewDay( false );
	}
	public static bool IsPassNewDay( bool ignoreGameScene )
	{
		if ( !appNetworkUtil.IsLogined() ) { return false; }

		// ゲーム中は日替わりさせない
		if ( !ignoreGameScene && sysSceneManager.instance.current is appGameScene ) { return false; }

		return appNetworkUtil.GetDifTime(nextDayAtTime) <= 0;
	}

	/// <summary>
	/// メンテナンス時間が近いか調べる
	/// </summary>
	public static bool IsNearMaintenanceTime()
	{
		if ( !appNetworkUtil.IsLogined() ) { return false; }
		var sub = appNetworkUtil.GetDifTime(nextMaintenanceTime);
		return Mathf.Abs(sub) <= appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, appCommonParam.FORBID_BUY);
	}

	/// <summary>
	/// オートプレイ可能か返す
	/// </summary>
	/// <param name="questId">クエストID</param>
	/// <param name="isCannot">プレイ不可能なクエストか？</param>
	/// <param name="isFailCrown">王冠能力で開放されているかどうか？</param>
	/// <param name="isFailStaminaMax">スタミナ上限値満たしているか？</param>
	/// <param name="isNotOpen">スピードクリアで開放しているかどうか？</param>
	/// <param name="isLimitOver">戦闘可能回数が残っているか？</param>
	/// <returns></returns>
	public static bool IsPlayableAutoPlay(int questId, out bool isCannot, out bool isFailCrown,
		out bool isFailStaminaMax, out bool isNotOpen, out bool isLimitOver )
	{
		isCannot = false;
		isFailCrown = false;
		isFailStaminaMax = false;
		isNotOpen = false;
		isLimitOver = false;

		var quest = appStageParam.GetQuestData(questId.ToString());
		if ( quest == null ) {
			isCannot = true;
			return false;
		}

		if ( quest.IsBonus() ) {
			isCannot = true;
			return false;
		}

		var stage = appStageParam.GetData(quest.GetStageId());
		if ( stage == null ) {
 			isCannot = true;
			return false;
		}

		if ( stage.GetCategory() == appCommonParam.StageCategory.TICKET ) {
			isCannot = true;
			return false;
		}

		// 王冠能力のオートプレイがようの値
		if ( GetCrownAbilityValue( appCrownParam.AbilityType.AUTO_LAPS ) <= 0 ) {
			isFailCrown = true;
			return false;
		}

		var stamina = GetStaminaMax();
		if ( stamina < appEventParam.GetStamina(quest) ) {
			isFailStaminaMax = true;
			return false;
		}

		if ( !appUIUtil.IsSpeedClear( questId, false ) ) {
			isNotOpen = true;
			return false;
		}

		// オートプレイの残りがあるか
		if ( playerData.auto_play_count <= 0 ) {
			isLimitOver = true;
			return false;
		}

		return true;
	}

	#region メール関係
	/// <summary>
	/// 未閲覧 メール有無
	/// </summary>
	public static bool IsNotReadMail()
	{
		return GetNotReadMailNum() > 0;
	}

	/// <summary>
	/// 未閲覧 メール有無
	/// </summary>
	public static int GetNotReadMailNum()
	{
		if ( mailDatas == null || mailDatas.Length <= 0 ) { return 0; }

		int retNostd = 0;
		for ( int i = 0; i < mailDatas.Length; ++i ) {
			if ( mailDatas[i].status == appNetworkElement.DataMail.Status.SENT ) {
				++retNostd;
			}
		}

		return retNostd;
	}

	/// <summary>
	/// 受け取り済み メール数
	/// </summary>
	public static int GetReadMailNum()
	{
		if ( mailDatas == null || mailDatas.Length <= 0 ) { return 0; }

		int retRecived = 0;
		for ( int i = 0; i < mailDatas.Length; ++i ) {
			if ( mailDatas[i].status == appNetworkElement.DataMail.Status.RECEIVED ||
				mailDatas[i].status == appNetworkElement.DataMail.Status.DELETED ) {
				++retRecived;
			}
		}

		return retRecived;
	}
	#endregion

	#region ミッション関係
	/// <summary>
	/// 達成済み ミッション有無
	/// </summary>
	public static bool IsMissionAchieved()
	{
		if ( achievement == null || achievement.Length <= 0 ) { return false; }
		return true;
	}

	/// <summary>
	/// 指定したミッションの達成状態を取得
	/// </summary>
	public static bool IsMissionAchieved( long id )
	{
		appNetworkElement.DataAchievement data = new appNetworkElement.DataAchievement();
		if ( TryGetAchievement( id, out data ) ) {
			return data.state == appNetworkElement.DataAchievement.State.Achieved;
		}
		return false;
	}

	/// <summary>
	/// 指定したミッションの達成済み取得状態を取得
	/// </summary>
	public static bool IsMissionReceived( long id )
	{
		appNetworkElement.DataAchievement data = new appNetworkElement.DataAchievement();
		if ( TryGetAchievement( id, out data ) ) {
			return data.state == appNetworkElement.DataAchievement.State.Received;
		}
		return false;
	}
	#endregion

	/// <summary>
	/// ハードモードを開けるようになっているか.
	/// </summary>
	public static bool IsOpenHardQuest()
	{
		return playerData.rank >= HARD_MODE_OPEN_RANK;
	}

	/// <summary>
	/// おかしなデータが入ってるかチェックして帳尻を合わせる.
	/// </summary>
	public static void CheckRepairDeckData()
	{
		deckData.CheckRepairDeckData();

		for ( int i = 0; i < ownDeckNum; ++i ) {
			ownDecks[i].CheckAndRepairData();
		}

		SavePlayer();
	}

	/// <summary>
	/// チュートリアルフラグを立てる
	/// </summary>
	/// <param name="phase">Phase.</param>
	public static void SetInvitePhasePostTutorial( int phase )
	{
		m_InvitePhasePostTutorial = phase;
		SavePlayer();
	}

	/// <summary>
	/// 招待フレーズをリセット
	/// </summary>
	public static void ResetInvitePhasePostTutorial()
	{
		// フレンドがゼロかつチュートリアル以降
		if ( GetFriendCount() == 0 && playerData.is_beginner ) {	
			SetInvitePhasePostTutorial(0);
		}
		isInvitePhaseReset = false;
	}

	/// <summary>
	/// チュートリアルフラグ.
	/// </summary>
	/// <returns>チュートリアルフラグ.</returns>
	public static int GetInvitePhasePostTutorial()
	{
		return m_InvitePhasePostTutorial;
	}

	public static long tutorialQuestId{ get{ return 61000101; } }

	/// <summary>
	/// チュートリアル中か
	/// </summary>
	public static bool IsTutorial()
	{
		if ( appEventParam.isValid &&
			 !appEventParam.IsQuestClear(tutorialQuestId) ) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// ゴーンしたクエストが無いか調べる
	/// </summary>
	/// <returns></returns>
	public static bool IsFirstDownload()
	{
		if ( m_GoneQuestList != null ) {
			return m_GoneQuestList.Count == 0;
		}
		return true;
	}

	/// <summary>
	/// 招待を受けているか
	/// </summary>
	/// <returns></returns>
	public static bool IsInvited()
	{
		return appNetworkUtil.IsValidServerId(m_InvitePlayerCode);
	}

	/// <summary>
	/// 招待者のフレンドコードを文字列で登録
	/// </summary>
	/// <param name="name"></param>
	public static void SetInvitatePlayerFriendCode( string name )
	{
		if ( long.TryParse(name, out m_InvitePlayerCode) ) {
			SavePlayer();
		}
	}

	/// <summary>
	/// 設定した招待者のフレンドコードを取得
	/// </summary>
	/// <returns></returns>
	public static long GetInvitatePlayerFriendCode()
	{
		return m_InvitePlayerCode;
	}

	/// <summary>
	/// 招待者のフレンドコードを削除
	/// </summary>
	public static void DeleteInvitatePlayerFriendCode()
	{
		m_InvitePlayerCode = 0;
		invitePlayerData = default(appNetworkElement.DataUserSummary);
		SavePlayer();
	}

	/// <summary>
	/// スタミナ設定値を取得.
	/// </summary>
	/// <returns>スタミナの値.</returns>
	public static int GetStamina()
	{
		var max = GetStaminaMax();
		var oneTime = appCommonParam.GetConstFloat(
			appCommonParam.Category.SYSTEM,
			appCommonParam.STAMINA );

		var recoverSec = GetStaminaRecoverTimeSec();

		if ( recoverSec <= 0 ) {
			return max;
		}

		return max - Mathf.CeilToInt( ( recoverSec / oneTime ) );
	}

	/// <summary>
	/// スタミナ最大値を取得
	/// </summary>
	/// <returns></returns>
	public static int GetStaminaMax()
	{
		if ( appNetworkUtil.IsValidServerId(playerData.id) ) {
			// プレイヤーランクに見合ったパラメータを取得
			var data = appPlayerParam.GetRank(playerData.rank);
			if ( data != null ) {
				// 基礎スタミナ数値を取得 + 王冠報酬のスタミナ拡張値
				return data.GetStmn() + GetCrownAbilityValue( appCrownParam.AbilityType.STAMINA_EXT );
			}
		}

		return 0;
	}

	/// <summary>
	/// 次のスタミナが回復するまでにかかる時間
	/// </summary>
	public static long GetStaminaRecoverTimeSec()
	{
		long recoverAt = playerData.stamina_recover_at;
		return appNetworkUtil.GetElapsedTime( recoverAt );
	}

	/// <summary>
	/// 経過秒数からスタミナ回復に要した時間を計算
	/// </summary>
	public static long GetStaminaRecoverTimeSec( int stamina )
	{
		// スタミナ回復が満タンならば「0」を返す
		if ( GetStaminaMax() == 0 || GetStamina() >= stamina ) {
			return 0;
		}

		// 一回あたりのスタミナ回復に要する時間
		var oneTime = appCommonParam.GetConstFloat(
			appCommonParam.Category.SYSTEM,
			appCommonParam.STAMINA );

		// 今の時間
		var getTime = appNetworkUtil.GetElapsedTime( playerData.stamina_recover_at );

		// 今の時間 - ( 最大スタミナ - 欲しいスタミナ( * スタミナを一回で回復する時間 ) )
		return getTime - Mathf.CeilToInt( ( GetStaminaMax() - stamina ) * oneTime );
	}

	/// <summary>
	/// ロック中のユニットを登録する
	/// </summary>
	public static void AddLockUnit( long chara_id )
	{
		if ( !m_UnitLockData.Contains(chara_id) )
		{
			m_UnitLockData.Add(chara_id);
		}
	}

	/// <summary>
	/// ロック中のユニットを削除する
	/// </summary>
	/// <returns>The lock unit.</returns>
	/// <param name="chara_id">Chara identifier.</param>
	public static void EraseLockUnit( long chara_id )
	{
		if ( m_UnitLockData.Contains(chara_id) ) {
			m_UnitLockData.Remove(chara_id);
		}
	}

	/// <summary>
	/// 対象がロック中か取得
	/// </summary>
	/// <returns><c>true</c>, if unit was locked, <c>false</c> otherwise.</returns>
	public static bool IsLockUnit( long chara_id )
	{
		return m_UnitLockData.Contains(chara_id);
	}
	
	public static long GetFriendRentalId()
	{
		return playerData.leader_user_char_id;
	}
	
	public static bool IsFriendRentalUnit(long id)
	{
		return id == playerData.leader_user_char_id;
	}

	/// <summary>
	/// フレンド数取得
	/// </summary>
	/// <returns>The friend count.</returns>
	public static int GetFriendCount()
	{
		if ( buddyFriend != null ) {
			return buddyFriend.Length;
		}
		return 0;
	}

	/// <summary>
	/// フレンドバディ情報更新
	/// </summary>
	public static void SetBuddyFriend(appNetworkElement.DataFriend[] datas, bool isCheckOtherBuddy)
	{
		if ( datas == null || datas.Length == 0 ) {
			buddyFriend = null;
			return;
		}

		var callStack = new List<long>();
		var friendStack = new List<BuddyInfo>();
		for ( int i = 0, n = datas.Length; i < n; i++ ) {
			var buddyInfo = GetBuddyFriend(datas[i].friend_user.id);
			if ( buddyInfo != null ) {
				buddyInfo.data = datas[i];
				friendStack.Add(buddyInfo);
			} else {
				friendStack.Add(new BuddyInfo(datas[i]));
				callStack.Add(datas[i].friend_user.id);
			}
		}
		if ( friendStack.Count > 0 ) {
			buddyFriend = friendStack.ToArray();
			UpdateFriendFlagAll();
		}

		if ( isCheckOtherBuddy ) {
			if ( callStack.Count > 0 ) {
				for ( int i = 0, n = callStack.Count; i < n; i++ ) {
					var otherInfo = GetBuddyOther(callStack[i]);
					if ( otherInfo != null ) {
						callBuddyApi = true;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// バディ「フレンド」情報を取得
	/// </summary>
	/// <returns>バディ情報.</returns>
	private static BuddyInfo GetBuddyFriend( long friendId )
	{
		if ( !appNetworkUtil.IsValidServerId(friendId) ) { return null; }
		if ( buddyFriend == null || buddyFriend.Length == 0 ) { return null; }

		for ( int i = 0, n = buddyFriend.Length; i < n; i++ ) {
			if ( buddyFriend[i] != null && buddyFriend[i].user_id == friendId ) {
				return buddyFriend[i];
			}
		}

		return null;
	}

	/// <summary>
	/// バディ「その他」情報を取得
	/// </summary>
	/// <returns>バディ情報.</returns>
	private static BuddyInfo GetBuddyOther( long friendId )
	{
		if ( !appNetworkUtil.IsValidServerId(friendId) ) { return null; }
		if ( buddyOther == null || buddyOther.Length == 0 ) { return null; }

		for ( int i = 0, n = buddyOther.Length; i < n; i++ ) {
			if ( buddyOther[i] != null && buddyOther[i].user_id == friendId ) {
				return buddyOther[i];
			}
		}

		return null;
	}

	/// <summary>
	/// バディ「その他」情報更新
	/// </summary>
	public static void SetBuddyOther(appNetworkElement.DataFriend[] datas)
	{
		if ( datas == null || datas.Length == 0 ) {
			appDebugMenu.LogError("助っ人(その他)データがnull か空 @ SetBuddyOther()");
			return;
		}

		var friendStack = new List<BuddyInfo>();
		for ( int i = 0, n = datas.Length; i < n; i++ ) {
			var buddyInfo = new BuddyInfo(datas[i]);
			buddyInfo.SetCurrentToLastPlayedWith();
			friendStack.Add(buddyInfo);
		}

		buddyOther = friendStack.ToArray();
	}

	/// <summary>
	/// フレンド一覧情報をAPIで型に収まる形で取得
	/// </summary>
	/// <returns></returns>
	public static appNetworkElement.DataFriend[] GetFriends()
	{
		if ( buddyFriend == null || buddyFriend.Length == 0 ) { return null; }
		var friendStack = new List<appNetworkElement.DataFriend>();
		for ( int i = 0, n = buddyFriend.Length; i < n; i++ ) {
			friendStack.Add(buddyFriend[i].data);
		}
		return friendStack.ToArray();
	}


	/// <summary>
	/// 使用記録
	/// </summary>
	public static void SetUsedBuddy(long friendId)
	{
		if ( !appNetworkUtil.IsValidServerId(friendId) ) { return; }

		var friend = GetBuddyFriend(friendId);
		if ( friend != null ) {
			friend.SetUsed();
		} else {
			var other = GetBuddyOther(friendId);
			if ( other != null ) {
				other.SetUsed();
			}
		}
	}

	/// <summary>
	/// フレンドリストから指定フレンドを削除
	/// </summary>
	/// <returns></returns>
	public static void RemoveFriend(long friendId)
	{
		var buddyInfo = GetBuddyFriend(friendId);
		if ( buddyInfo != null ) {
			var stack = new List<BuddyInfo>();
			foreach ( var buddy in buddyFriend ) {
				if ( buddy.user_id != buddyInfo.user_id ) {
					stack.Add(buddy);
				}
			}
			buddyFriend = stack.ToArray();
		}
	}

	/// <summary>
	/// はじめてなんとか
	/// </summary>
	public static bool AddFirstGet(long charaParamId)
	{
		if ( appCharaParam.GetData(charaParamId) == null ) { return false; }

		if ( !IsFirstGet(charaParamId) ) { return false; }

		if ( m_FirstGetCharas != null ) {
			m_FirstGetCharas.Add(charaParamId);// Modern Operationで入手したキャラのリスト
			m_FirstGetCharas.Sort();
			AddGetDataToCollection(charaParamId);// 同時にコレクションも入手済みにしておく
			return true;
		}

		return false;
	}

	/// <summary>
	/// はじめてなんとか即保存
	/// </summary>
	public static bool AddFirstGetAndSave(long charaParamId)
	{
		if ( AddFirstGet(charaParamId) ) {
			SavePlayer();
			return true;
		}

		return false;
	}

    /// <summary>
    /// はじめてなんとか中？
    /// </summary>
    public static bool IsFirstGet(long charaParamId)
	{
		if ( m_FirstGetCharas != null && m_FirstGetCharas.Count > 0 ) {
			int index = m_FirstGetCharas.BinarySearch(charaParamId);
			return index < 0;
		}

		return true;
	}

	/// <summary>
	/// キャラクターリストの情報から図鑑に未登録のキャラを図鑑に登録する関数
	/// </summary>
	public static void CheckNewCharaToCollection()
	{
		if ( charaDatas == null || charaDatas.Length == 0 ) { return; }

		for ( int i = 0, imax = charaDatas.Length; i < imax; i++ ) {
			var id = charaDatas[i].char_id;
			if ( GetCollectionStatus(id) != appNetworkElement.DataCharaCollection.Status.OWNER ) {
				AddGetDataToCollection(id);
			}
		}
	}

	/// <summary>
	/// 図鑑データ更新
	/// </summary>
	public static void SetCollectionData( appNetworkElement.DataCharaCollection[] collectionDatas )
	{
		if ( collectionDataDict == null ) {
			appDebugMenu.LogError("collectionDataDict is null @ collection >> ");
			return;
		}

		if ( collectionDatas == null ) {
			appDebugMenu.LogError("図鑑データがない！");
			return;
		}

		collectionDataDict.Clear();

		for ( int i = 0, max = collectionDatas.Length; i < max; i++ ) {
			var id = collectionDatas[i].char_id;
			if ( !collectionDataDict.ContainsKey(id) ) {
				collectionDataDict.Add(id, collectionDatas[i]);
			}
		}

		AddEvolveCollectionData();
	}

	/// <summary>
	/// 進化・突然変異したものを既に持っていた場合は進化元に遡って図鑑に加える
	/// </summary>
	private static void AddEvolveCollectionData()
	{
		if ( collectionDataDict.Count == 0 ) { return; }
		var collectionData = collectionDataDict.Values.ToArray();
		if ( collectionData == null || collectionData.Length == 0 ) { return; }

		// 図鑑の所持者を探す
		var baseDict = appCharaParam.GetEvolvedToBaseDictionary();

		for ( int iCol = 0, colMax = collectionData.Length; iCol < colMax; iCol++ ) {
			var data = collectionData[iCol];
			if ( data.state != appNetworkElement.DataCharaCollection.Status.OWNER ) { continue; }
			
			// 進化後キャラを所持者として図鑑に登録する
			_AddEvolveCollectionData(data.char_id);

			// 進化先から遡る
			if ( baseDict.ContainsKey(data.char_id) ) {
				var list = baseDict[data.char_id];
				for ( int i = 0; i < list.Count; i++ ) {
					AddEvolveBaseCollectionDataRec( ref baseDict, list[i] );
				}
			}
		}
	}

	// 進化先から再帰的に遡る
	private static void AddEvolveBaseCollectionDataRec( ref Dictionary<long, List<long>> dict, long id )
	{
		AddRentalDataToCollection( id );

		// 見つかったのが基礎であるなら
		if ( !dict.ContainsKey(id) ) { return; }

		var list = dict[id];
		for ( int i = 0; i < list.Count; ++i ) {
			AddEvolveBaseCollectionDataRec( ref dict, list[i] );
		}
	}

	// 進化系列のキャラIDを登録
	private static void _AddEvolveCollectionData( long charaParamId )
	{
		var charaParamData = appCharaParam.GetData(charaParamId);
		if ( charaParamData == null ) { return; }

		var evolves = charaParamData.GetEvolves();
		if ( evolves != null && evolves.Length > 0 ) {
			for ( int i = 0; i < evolves.Length; i++ ) {
				AddRentalDataToCollection(evolves[i].GetCharaId());
			}
		}

		var mutates = charaParamData.GetMutates();
		if ( mutates != null && mutates.Length > 0 ) {
			for ( int i = 0; i < mutates.Length; i++ ) {
				AddRentalDataToCollection(mutates[i].GetCharaId());
			}
		}
	}

	// 進化順序の下から基本へ
	private static void _AddEvolveCollectionDataRec( long charaParamId, long dst )
	{
		// 同じIDなら飛ばす
		if ( charaParamId == dst ) { return; }

		var charaParamData = appCharaParam.GetData(charaParamId);
		if ( charaParamData != null ) {
			var evolves = charaParamData.GetEvolves();
			if ( evolves != null && evolves.Length > 0 ) {
				for ( int i = 0; i < evolves.Length; i++ ) {
					var evolveId = evolves[i].GetCharaId();
					AddRentalDataToCollection(evolveId);
					_AddEvolveCollectionDataRec( evolveId, dst );
				}
			}

			var mutates = charaParamData.GetMutates();
			if ( mutates != null && mutates.Length > 0 ) {
				for ( int i = 0; i < mutates.Length; i++ ) {
					var mutateId = mutates[i].GetCharaId();
					AddRentalDataToCollection(mutateId);
					_AddEvolveCollectionDataRec( mutateId, dst );
				}
			}
		}
	}

	/// <summary>
	/// 通常キャラを保持していたら図鑑に記録
	/// </summary>
	/// <param name="charaParamId"></param>
	public static bool AddGetDataToCollection(long charaParamId)
	{
		var resultRegist = false;

		if ( appCharaParam.GetData(charaParamId) == null ) { return resultRegist; }

		// 図鑑になければ追加する
		if ( collectionDataDict.ContainsKey(charaParamId) ) {
			var _data = collectionDataDict[charaParamId];
			if ( _data.state == appNetworkElement.DataCharaCollection.Status.HELPER ) {
				resultRegist = true;	// ヘルパーから所持者へ変換したので新規登録扱いとする
			}
			_data.state = appNetworkElement.DataCharaCollection.Status.OWNER;
			collectionDataDict[charaParamId] = _data;
		} else {
			var data = new appNetworkElement.DataCharaCollection();
			data.user_id = playerData.id;
			data.char_id = charaParamId;
			data.state = appNetworkElement.DataCharaCollection.Status.OWNER;
			collectionDataDict.Add(charaParamId, data);
			resultRegist = true;		// ここまで来たなら新規登録扱いとする
		}

		if ( resultRegist ) {
			// 進化・突然変異したものを記録していたならその進化元も図鑑に記録する(変則的だと強化までしか考慮していない)
			_AddEvolveCollectionData(charaParamId);
		}

		return resultRegist;
	}

	/// <summary>
	/// レンタルデータのキャラは保持していなかったら図鑑に記録
	/// </summary>
	/// <param name="charaParamId"></param>
	public static void AddRentalDataToCollection(long charaParamId)
	{
		if ( appCharaParam.GetData(charaParamId) == null ) { return; }
		if ( appCollectionParam.GetData(charaParamId) == null ) { return; }

		// 図鑑になければ追加する
		if ( !collectionDataDict.ContainsKey(charaParamId) ) {
			var data = new appNetworkElement.DataCharaCollection();
			data.user_id = playerData.id;
			data.char_id = charaParamId;
			data.state = appNetworkElement.DataCharaCollection.Status.HELPER;	// ヘルパー（レンタルキャラ）
			collectionDataDict.Add(charaParamId, data);
		}
	}

	/// <summary>
	/// 指定レアリティかそれ以上のキャラクターを所有しているか
	/// バトル時に演出を変えるために反映
	/// </summary>
	/// <param name="rare"></param>
	/// <returns></returns>
	public static bool IsUseRareChara( int rare )
	{
		if ( charaDatas == null ) { return false; }
		for( int i = 0; i < charaDatas.Length; ++i ) {
			var data = charaDatas[i];
			if ( data.param == null ) { continue; }
			if ( data.param.GetRarity() >= rare ) { return true; }
		}
		return false;
	}

	/// <summary>
	/// 決戦キャラ以外のキャラクターの強化をしているかどうか
	/// </summary>
	/// <returns></returns>
	public static bool IsNotCharaStrengthening()
	{
		if ( charaDatas == null ) { return false; }
		for( int i = 0; i < charaDatas.Length; ++i ) {
			var data = charaDatas[i];
			if ( data.param == null ) { continue; }

			if ( (int)data.level > 1 || data.experience > 0 ) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// カミナ補正薬を1つでも所持しているか
	/// </summary>
	/// <returns>カミナ補正薬を所持ならばtrue、所持していないならfalse</returns>
	public static bool IsUseItemKam()
	{
		var items = playerData.items;
		if ( items == null ) { return false; }

		for ( int i = 0; i < items.Length; ++i ) {
			var kind = items[i];
			if ( kind.item_type != 5 ) { continue; }
			if ( kind.item_id >= 45000200 ) { continue; }
			if ( kind.cnt <= 0 ) { continue; }
			return true;
		}
		return false;
	}

	/// <summary>
	/// キャラフラグ全更新.
	/// </summary>
	public static void UpdateCharaFlagAll()
	{
		// 既存フラグリストデータから新規に作る
		var flags = m_CharaStateFlags;
		m_CharaStateFlags = new List<HaveState>();

		// 現行の持っているキャラリストから取得
		foreach( var chara in charaDatas ) {
			var have = flags.Find(o => o.id == chara.id);

			if ( have == null ) {
				m_CharaStateFlags.Add(new HaveState(chara.id));
			} else {
				m_CharaStateFlags.Add(new HaveState(have));	// ここは参照転送せずにコピーで新規作成すること。
			}
		}

		flags.Clear(); flags = null;
	}

	/// <summary>
	/// キャラフラグの「N」を解除する.
	/// </summary>
	/// <param name="chara_id">キャラのID.</param>
	public static void ChangeCharaFlagNewOff(long chara_id)
	{
		HaveState flag = m_CharaStateFlags.Find(o => o.id == chara_id);

		if ( flag != null ) {
			flag.SetFlag(HaveState.HAVE_BIT.HAVE_STATE_EXIST);
		}
	}
	/// <summary>
	/// キャラフラグの「N」を取得する.
	/// </summary>
	/// <returns><c>true</c>, if chara flag Neww was ised, <c>false</c> otherwise.</returns>
	/// <param name="chara_id">Chara identifier.</param>
	public static bool IsCharaFlagNew(long chara_id)
	{
		HaveState flag = m_CharaStateFlags.Find(o => o.id == chara_id);
		if ( flag != null ) {
			return flag.isNew;
		}
		return false;
	}

	/// <summary>
	/// フレンドキャラフラグ全更新.
	/// </summary>
	public static void UpdateFriendFlagAll()
	{
		// 既存フラグリストデータから新規に作る
		var flags = m_FriendStateFlags;
		m_FriendStateFlags = new List<HaveState>();
		if ( buddyFriend == null ) { return; }

		// 現行の持っているフレンドリストから取得
		foreach( var data in buddyFriend ) {
			var friend = data.data;
			var have = flags.Find(o => o.id == friend.friend_user.id);

			if ( have == null ) {
				m_FriendStateFlags.Add(new HaveState(friend.friend_user.id));
			} else {
				m_FriendStateFlags.Add(new HaveState(have));	// ここは参照転送せずにコピーで新規作成すること。
			}
		}

		flags.Clear(); flags = null;
	}

	/// <summary>
	/// フレンドキャラフラグの「N」を解除する.
	/// </summary>
	/// <param name="friend_id">フレンドのID.</param>
	public static void ChangeFriendFlagNewOff(long friend_id)
	{
		HaveState flag = m_FriendStateFlags.Find(o => o.id == friend_id);

		if ( flag != null ) {
			flag.SetFlag(HaveState.HAVE_BIT.HAVE_STATE_EXIST);
		}
	}
	/// <summary>
	/// フレンドキャラフラグの「N」を取得する.
	/// </summary>
	/// <returns><c>true</c>, if chara flag Neww was ised, <c>false</c> otherwise.</returns>
	/// <param name="friend_id">Friend identifier.</param>
	public static bool IsFriendFlagNew(long friend_id)
	{
		HaveState flag = m_FriendStateFlags.Find(o => o.id == friend_id);
		if ( flag != null ) {
			return flag.isNew;
		}
		return false;
	}

	/// <summary>
	/// 課金上限年齢設定を保存.
	/// </summary>
	public static void SetMoneyLimitAge( MoneyLimitAge age )
	{
		m_MoneyLimitAge = age;
	}

    /// <summary>
    /// 課金上限年齢設定を取得.
    /// </summary>
    public static MoneyLimitAge GetMoneyLimitAge()
	{
		return m_MoneyLimitAge;
	}
	
	/// <summary>
	/// 残課金数を保存.
	/// </summary>
	public static void SetMoneyRemainAmount( int amount )
	{
		m_MoneyRemainAmount = amount;
	}

	/// <summary>
	/// 残課金数を取得.
	/// </summary>
	public static int GetMoneyRemainAmount()
	{
		return m_MoneyRemainAmount;
	}

	public static PlatformId GetPlatformId()
	{
#if UNITY_EDITOR_OSX || ( !UNITY_IOS && UNITY_IPHONE)
		return PlatformId.IOS;		// iOS
#elif UNITY_EDITOR || UNITY_STANDALONE_WIN || UNITY_ANDROID
		return PlatformId.ANDROID;	// Android
#else
		return PlatformId.UNKNOWN;// 全く意味の無い値で初期化させる
#endif
	}

	/// <summary>
	/// 新しい商品購入IDを発行する
	/// </summary>
	/// <returns>GUIDを返します</returns>
	public static Guid CreatePurchaseInfo()
	{
		var newInfo = new PurchaseInfo();
		newInfo.issueDateTime = DateTime.Now;
		purchaseInfoList.Add(newInfo.guid, newInfo);

		return newInfo.guid;
	}

	/// <summary>
	/// プロダクトに紐づく情報をセットする
	/// </summary>
	/// <param name="target"></param>
	/// <param name="puroductId"></param>
	/// <param name="price"></param>
	public static void SetPurchaseInfoProduct( Guid target, string puroductId, int price )
	{
		if ( !purchaseInfoList.ContainsKey(target) ) { return; }

		purchaseInfoList[target].productId = puroductId;
		purchaseInfoList[target].price = price;
	}

	/// <summary>
	/// 購入情報を登録
	/// </summary>
	/// <returns>購入情報</returns>
	public static void SetPurchaseInfoReceipt( Guid target, string receipt, string signature )
	{
		if ( !purchaseInfoList.ContainsKey(target) ) { return; }

		if ( string.IsNullOrEmpty(receipt) ) { receipt = string.Empty; }
		if ( string.IsNullOrEmpty(signature) ) { signature = string.Empty; }

		// 購入情報をお届けする
		purchaseInfoList[target].receipt = receipt;
		purchaseInfoList[target].signature = signature;
	}

	/// <summary>
	/// 商品購入情報にステータスを登録する
	/// </summary>
	/// <param name="target">対象</param>
	/// <param name="status">ステータス</param>
	public static void SetPurchaseInfoStatus( Guid target, PurchaseInfo.Status status )
	{
		if ( !purchaseInfoList.ContainsKey(target) ) { return; }

		purchaseInfoList[target].SetStatus( status );
	}

	/// <summary>
	/// 指定した商品購入情報ステータスを取得する
	/// </summary>
	public static PurchaseInfo.Status GetPurchaseInfoStatus( Guid target )
	{
		if ( !purchaseInfoList.ContainsKey(target) ) { return PurchaseInfo.Status.ERROR; }

		return purchaseInfoList[target].GetStatus();
	}

	/// <summary>
	/// 指定した商品購入ID情報を取得する
	/// </summary>
	/// <param name="target">GUID</param>
	/// <returns>購入情報、見つからない場合はnullを返す</returns>
	public static PurchaseInfo GetPurchaseInfo( Guid target )
	{
		if ( !purchaseInfoList.ContainsKey( target ) ) { return null; }

		return purchaseInfoList[target];
	}

	/// <summary>
	/// 受け取り情報で商品購入情報を探し出す
	/// </summary>
	/// <param name="receipt">レシート文字列</param>
	/// <param name="signature">署名文字列</param>
	/// <returns>購入情報、見つからない場合はnullを返す</returns>
	public static PurchaseInfo GetPurchaseInfo( string receipt, string signature )
	{
		if ( purchaseInfoList.Count <= 0 ) { return null; }

		PurchaseInfo result = null;
		foreach( Guid key in purchaseInfoList.Keys ) {
			if ( purchaseInfoList[key].receipt == receipt &&
				 purchaseInfoList[key].signature == signature ) {
				result = purchaseInfoList[key];
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// 商品購入情報リストを取得する
	/// </summary>
	public static PurchaseInfo[] GetPurchaseInfoList()
	{
		PurchaseInfo[] ret = new PurchaseInfo[purchaseInfoList.Values.Count];
		purchaseInfoList.Values.CopyTo(ret, 0);
		return ret;
	}

	/// <summary>
	/// ゴーンしたクエストか見る
	/// </summary>
	public static bool IsGoneQuest( long questId )
	{
		if ( m_GoneQuestList != null ) {
			return m_GoneQuestList.Contains(questId);
		}
		return false;
	}

	/// <summary>
	/// ゴーンしたクエスト保存
	/// </summary>
	public static void AddGoneQuest( long questId )
	{
		if ( m_GoneQuestList == null ) {
			m_GoneQuestList = new List<long>();
		}

		if ( !IsGoneQuest(questId) ) {
			m_GoneQuestList.Add(questId);
		}
	}

	/// <summary>
	/// 未達成ミッションを閲覧しているか調べる
	/// </summary>
	public static bool IsMissionReadInNotAchieved( long id )
	{
		if ( m_NotAchievedMissionReadList == null ) { return false; }
		return m_NotAchievedMissionReadList.Contains( id );
	}

	/// <summary>
	/// 達成済みミッションを閲覧しているか調べる
	/// </summary>
	public static bool IsMissionReadInAchieved( long id )
	{
		if ( m_AchievedMissionReadList == null ) { return false; }
		return m_AchievedMissionReadList.Contains(id);
	}

	/// <summary>
	/// 未達成として既読を追加する
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public static bool AddReadMissionInNotAchieved( long id )
	{
		if ( m_NotAchievedMissionReadList == null ) {
			m_NotAchievedMissionReadList = new List<long>();
		}

		if ( m_NotAchievedMissionReadList.Contains(id) ) { return false; }

		m_NotAchievedMissionReadList.Add(id);
		return true;
	}

	/// <summary>
	/// 達成済みとして既読を追加する
	/// </summary>
	public static bool AddReadMissionInAchieved( long id )
	{
		if ( m_AchievedMissionReadList == null ) {
			m_AchievedMissionReadList = new List<long>();
		}

		if ( m_AchievedMissionReadList.Contains(id) ) { return false; }

		m_AchievedMissionReadList.Add(id);
		return true;
	}

	/// <summary>
	/// 未達成として既読を削除する
	/// </summary>
	public static bool RemoveReadMissionInNotAchieved( long id )
	{
		if ( m_NotAchievedMissionReadList == null ) { return false; }

		if ( !m_NotAchievedMissionReadList.Contains(id) ) { return false; }

		m_NotAchievedMissionReadList.Remove(id);
		return true;
	}

	/// <summary>
	/// 送られてくるミッションの状態が未達成なのに既読リストに乗っている対策
	/// </summary>
	private static void CheckMissionStatus( appNetworkElement.DataAchievement[] datas )
	{
		if ( datas == null || datas.Length <= 0 ) {
			return;
		}

		foreach ( var data in datas ) {
			if ( IsMissionReadInNotAchieved( data.achievement_id ) ) {
				RemoveReadMissionInNotAchieved( data.achievement_id );
			}
		}
	}

	/// <summary>
	/// 全ミッションデータをセットする
	/// </summary>
	/// <param name="datas"></param>
	public static void SetAchievementDatas( appNetworkElement.DataAchievement[] datas )
	{
		if ( datas == null || datas.Length <= 0 ) { return; }

		achievement = datas;

		CheckMissionStatus( achievement );
	}
	#endregion プレイヤー情報

	#region Option
	/// <summary>
	/// 保存
	/// </summary>
	public static void SaveOption()
	{
		var render = GetRenderLevel();
		var rendm = GetRenderLevelMulti();
		var safeMode = GetSafeMode();

		m_Option = new sysJson(sysJson.Type.OBJECT);

#region Option情報
		m_Option.AddField("_save_key_", "option");
		m_Option.AddField("roundPlay", roundPlayParams.Encode());
		m_Option.AddField("bgm", m_Bgm);
		m_Option.AddField("se", m_Se);
		m_Option.AddField("render", (int)render);
		m_Option.AddField("renderm", (int)rendm);
		m_Option.AddField("safe", safeMode);
		m_Option.AddField("autoLock", isAutoLock);
		m_Option.AddField("cutDirc", isCutDirection);
		m_Option.AddField("luckMaxDisplayed", isLuckMaxDisplayed);
		m_Option.AddField("hardTutorialDisplayed", isHardTutorialDisplayed);
		m_Option.AddField("hardModeDisplayed", isHardModeDisplayed);
		m_Option.AddField("downloadSplit", isDownloadSplit);
		m_Option.AddField("isOpenDeckRecord", isOpenDeckRecord);
		m_Option.AddField("isAutoPlay", isAutoPlay);
		m_Option.AddField("screenReverse", m_ScreenReverse);
		m_Option.AddField("screenAutoRotate", m_ScreenAutoRotate);
		m_Option.AddField("migratePhase", (int)m_MigratePhase);
		m_Option.AddField("migrateToken", m_MigrateToken);
		m_Option.AddField("migrateFid", m_MigrateFid);
#endregion
		if ( m_Option != null ) {
			sysSecurityPlayerPrefs.SetEncrypt(OPTION_KEY, m_Option.Print());
			sysSecurityPlayerPrefs.Save();
		}
	}

	/// <summary>
	/// 読み込み
	/// </summary>
	public static void LoadOption()
	{
		string data = sysSecurityPlayerPrefs.GetEncrypt(OPTION_KEY, string.Empty);
		if ( !string.IsNullOrEmpty(data) ) {
			m_Option = new sysJson(data);
		}

		UpdateOption();
	}

	/// <summary>
	/// Optionデータを読み込み
	/// </summary>
	/// <param name="json">Json.</param>
	public static void LoadOptionFromJson(sysJson json)
	{
		m_Option = json;
		UpdateOption();
	}

	/// <summary>
	/// 音量調整のみを更新.
	/// </summary>
	public static void ResetVolume()
	{
		if ( m_Option != null ) {
			SetBgmVolume(m_Option.GetFieldFloat("bgm", 1f));
			SetSeVolume(m_Option.GetFieldFloat("se", 1f));
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	public static void UpdateOption()
	{
		if ( ( m_Option == null ) ||
			 ( m_Option.GetFieldString("_save_key_") != "option" )) {
			m_Option = new sysJson(sysJson.Type.OBJECT);	// 空の値を作っておく
			m_Option.AddField("_save_key_", "option");

			SetBgmVolume(1f);
			SetSeVolume(1f);
			SetRenderLevel(GetRenderLevelAuto());
			SetRenderLevelMulti(GetRenderLevelMultiAuto());
			SetSafeMode(GetSafeModeAuto());
		}

		ResetVolume();
		isAutoLock = m_Option.GetFieldBool("autoLock");
		isCutDirection = m_Option.GetFieldBool("cutDirc");
		isLuckMaxDisplayed = m_Option.GetFieldBool("luckMaxDisplayed");
		isHardTutorialDisplayed = m_Option.GetFieldBool("hardTutorialDisplayed");
		isHardModeDisplayed = m_Option.GetFieldBool("hardModeDisplayed");
		isDownloadSplit = m_Option.GetFieldBool("downloadSplit", true);
		isOpenDeckRecord = m_Option.GetFieldBool("isOpenDeckRecord");
		isAutoPlay = m_Option.GetFieldBool("isAutoPlay");
		m_ScreenReverse = m_Option.GetFieldBool("screenReverse");
		m_ScreenAutoRotate = m_Option.GetFieldBool("screenAutoRotate");
		m_MigratePhase = (MigratePhase)m_Option.GetFieldInt("migratePhase", 0);

		// 旧形式の引継ぎ中フラグ
		if ( m_MigratePhase == MigratePhase.None && m_Option.HasField("isMigrating") && m_Option.GetFieldBool("isMigrating") ) {
			m_MigratePhase = MigratePhase.Check;
		}

		m_MigrateToken = m_Option.GetFieldString("migrateToken", string.Empty);
		m_MigrateFid = m_Option.GetFieldString("migrateFid", string.Empty);

		var roundPlayJson = m_Option.HasField("roundPlay") ? m_Option.GetFieldSafe("roundPlay") : null;
		roundPlayParams = new RoundPlayParams(roundPlayJson);

		OnUpdateOption();
	}

	/// <summary>
	/// オプションデータを削除
	/// </summary>
	public static void DeleteOption()
	{
		m_Option = null;
		sysSecurityPlayerPrefs.DeleteKey(OPTION_KEY);
		sysSecurityPlayerPrefs.Save();

		// 空の値を作っておく
		m_Option = new sysJson(sysJson.Type.OBJECT);
		m_Option.AddField("_save_key_", "option");
		isInit = false;
	}

	/// <summary>
	/// オプションデータ更新後
	/// </summary>
	public static void OnUpdateOption()
	{
		if ( appAsset.HasInstance() && appAsset.loader != null ) {
			appAsset.loader.SetSafeDisable(!GetSafeMode());
		}

		if ( appSoundManager.HasInstance() ) {
			appSoundManager.instance.SetMasterVolumeBGM(GetBgmVolume());
			appSoundManager.instance.SetMasterVolumeSE(GetSeVolume());
			appSoundManager.instance.SetMasterVolumeVOICE(GetSeVolume());
		}
	}

	#region Volume
	/// <summary>
	/// BGMボリューム設定
	/// </summary>
	/// <param name="value">Value.</param>
	public static void SetBgmVolume(float value)
	{
		m_Bgm = value;
		if ( appSoundManager.HasInstance() ) {
			appSoundManager.instance.SetMasterVolumeBGM(m_Bgm);
		}
	}
	/// <summary>
	/// BGMボリューム設定を取得
	/// </summary>
	/// <returns>BGMボリューム</returns>
	public static float GetBgmVolume()
	{
		return m_Bgm;
	}

	/// <summary>
	/// SEボリューム設定
	/// </summary>
	/// <param name="value">Value.</param>
	public static void SetSeVolume(float value)
	{
		m_Se = value;
		if ( appSoundManager.HasInstance() ) {
			appSoundManager.instance.SetMasterVolumeSE(m_Se);
			appSoundManager.instance.SetMasterVolumeVOICE(m_Se);
		}
	}

	/// <summary>
	/// SEボリューム設定を取得
	/// </summary>
	/// <returns>SEボリューム設定</returns>
	public static float GetSeVolume()
	{
		return m_Se;
	}
	#endregion Volume

	#region RenderLevel
	/// <summary>
	/// レンダー品質レベルを保存.
	/// </summary>
	/// <param name="value">Value.</param>
	public static void SetRenderLevel(appCommonParam.RenderLevel value)
	{
		if ( m_Option != null ) {
			m_Option.SetField("render", (int)value);
		}
	}

	/// <summary>
	/// レンダー品質レベル.
	/// </summary>
	/// <param name="value">Value.</param>
	public static void SetRenderLevelMulti(appCommonParam.RenderLevel value)
	{
		if ( m_Option != null ) {
			m_Option.SetField("renderm", (int)value);
		}
	}

	/// <summary>
	/// レンダー品質レベルを取得.
	/// </summary>
	/// <returns>レンダー品質レベル.</returns>
	public static appCommonParam.RenderLevel GetRenderLevel() {
		return GetRenderLevel(GetRenderLevelAuto());
	}

	/// <summary>
	/// レンダー品質レベルを取得.
	/// </summary>
	public static appCommonParam.RenderLevel GetRenderLevelMulti() {
		return GetRenderLevelMulti(GetRenderLevelMultiAuto());
	}

	/// <summary>
	/// レンダー品質レベルを取得.
	/// </summary>
	/// <param name="defaultValue">Default value.</param>
	public static appCommonParam.RenderLevel GetRenderLevel( appCommonParam.RenderLevel defaultValue )
	{
		if ( m_Option != null ) {
			return (appCommonParam.RenderLevel)m_Option.GetFieldInt("render", (int)defaultValue);
		}

		return defaultValue;
	}

	/// <summary>
	/// レンダー品質レベルを取得.
	/// </summary>
	/// <param name="defaultValue">Default value.</param>
	public static appCommonParam.RenderLevel GetRenderLevelMulti( appCommonParam.RenderLevel defaultValue )
	{
		if ( m_Option != null ) {
			return (appCommonParam.RenderLevel)m_Option.GetFieldInt("renderm", (int)defaultValue);
		}

		return defaultValue;
	}

	/// <summary>
	/// オート判定のレンダー品質レベルを取得.
	/// </summary>
    public static appCommonParam.RenderLevel GetRenderLevelAuto()
    {
        return appCommonParam.RenderLevel.HIGH;
    }
	public static appCommonParam.RenderLevel GetRenderLevelMultiAuto()
	{
		return appCommonParam.RenderLevel.LOW;
	}
	#endregion RenderLvel

	#region SafeMode
	/// <summary>
	/// アセットバンドルのライフタイム(常駐性)を切り替える.
	/// </summary>
	/// <param name="sw">セーフモード.</param>
	public static void SetSafeMode(bool sw)
	{
		if ( m_Option != null ) {
			m_Option.SetField("safe", sw);
		}

		if ( appAsset.HasInstance() && appAsset.loader != null ) {
			appAsset.loader.SetSafeDisable( !sw );
		}
	}

	/// <summary>
	/// アセットバンドルのライフタイム(常駐性)を取得
	/// </summary>
	public static bool GetSafeMode()
	{
		return GetSafeMode(GetSafeModeAuto());
	}

	/// <summary>
	/// アセットバンドルのライフタイム(常駐性)を取得
	/// </summary>
	public static bool GetSafeMode( bool defaultValue )
	{
		if ( m_Option != null ) {
			return m_Option.GetFieldBool("safe", defaultValue);
		}

		return defaultValue;
	}

	/// <summary>
	/// アセットバンドルのライフタイム(常駐性)を取得(オートモードで)
	/// </summary>
	public static bool GetSafeModeAuto()
	{
		return SystemInfo.systemMemorySize < 1000;
	}
	#endregion SafeMode
	#endregion option

	#region Tutorial
	/// <summary>
	/// 保存
	/// </summary>
	public static void SaveTutorial()
	{
		if ( m_Tutorial != null ) {
			sysSecurityPlayerPrefs.SetEncrypt(TUTORIAL_KEY, MiniJSONUtil.Print(m_Tutorial, false));
			sysSecurityPlayerPrefs.Save();
		}
	}

	/// <summary>
	/// 読み込み
	/// </summary>
	public static void LoadTutorial()
	{
		string data = sysSecurityPlayerPrefs.GetEncrypt(TUTORIAL_KEY, string.Empty);
		if ( !string.IsNullOrEmpty(data) ) {
			m_Tutorial = (IDictionary)MiniJSONUtil.Decode(data);
		}

		if ( ( m_Tutorial == null ) ||
			 ( MiniJSONUtil.GetSafeString(m_Tutorial, "_save_key_") != "tutorial" ) ) {
			m_Tutorial = new Dictionary<string, object>();	// 空の値を作っておく
			m_Tutorial.Add("_save_key_", "tutorial");
		}
	}

	/// <summary>
	/// データを削除
	/// </summary>
	public static void DeleteTutorial()
	{
		m_Tutorial = null;
		sysSecurityPlayerPrefs.DeleteKey(TUTORIAL_KEY);
		sysSecurityPlayerPrefs.Save();

		// 空の値を作っておく
		m_Tutorial = new Dictionary<string, object>();
		m_Tutorial.Add("_save_key_", "tutorial");
	}

	/// <summary>
	/// フラグを立てる
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="sw">If set to <c>true</c> sw.</param>
	public static void SetTutorialFlag(string key, bool sw)
	{
		if ( m_Tutorial != null ) {
			if ( m_Tutorial.Contains(key) ) {
				m_Tutorial[key] = sw;
			} else {
				m_Tutorial.Add(key, sw);
			}
		}
	}

	/// <summary>
	/// 立ってるか
	/// </summary>
	/// <returns><c>true</c>, if tutorial flag was ised, <c>false</c> otherwise.</returns>
	/// <param name="key">Key.</param>
	public static bool IsTutorialFlag(string key)
	{
		if ( m_Tutorial != null ) {
			return MiniJSONUtil.GetSafeBool(m_Tutorial, key, false);
		}
		return false;
	}
	#endregion

	#region BeginnerSupport
	/// <summary>
	/// 保存
	/// </summary>
	public static void SaveBeginnerSupport()
	{
		if ( m_BegginerSupport != null ) {
			string print = MiniJSONUtil.Print(m_BegginerSupport, false);
			sysSecurityPlayerPrefs.SetEncrypt(SUPPORT_KEY, print);
			sysSecurityPlayerPrefs.Save();
		}
	}

	/// <summary>
	/// 読み込み
	/// </summary>
	public static void LoadBeginnerSupport()
	{
		string data = sysSecurityPlayerPrefs.GetEncrypt(SUPPORT_KEY, string.Empty);
		if ( !string.IsNullOrEmpty(data) ) {
			m_BegginerSupport = (IDictionary)MiniJSONUtil.Decode(data);
		}

		if ( ( m_BegginerSupport == null ) ||
			 ( MiniJSONUtil.GetSafeString(m_BegginerSupport, "_save_key_") != "support" ) ) {
			m_BegginerSupport = new Dictionary<string, object>();	// 空の値を作っておく
			m_BegginerSupport.Add("_save_key_", "support");
		}
	}

	/// <summary>
	/// データを削除
	/// </summary>
	public static void DeleteBeginnerSupport()
	{
		m_BegginerSupport = null;
		sysSecurityPlayerPrefs.DeleteKey(SUPPORT_KEY);
		sysSecurityPlayerPrefs.Save();

		// 空の値を作っておく
		m_BegginerSupport = new Dictionary<string, object>();
		m_BegginerSupport.Add("_save_key_", "support");
	}

	/// <summary>
	/// フラグセット.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="sw">フラグ操作値.</param>
	public static bool SetBeginnerSupportFlag(System.Enum key, bool sw)
	{
		// 表示できないサポートは何もしない
		if ( !appBeginnerSupport.instance.IsDisp( (appBeginnerSupport.Type)key ) ) { return false; }

		if ( m_BegginerSupport != null ) {
			string skey = key.ToString();
			if ( m_BegginerSupport.Contains(skey) ) {
				bool val = (bool)m_BegginerSupport[skey];
				if ( val != sw ) {
					m_BegginerSupport[skey] = sw;
					return true;
				}
			} else {
				m_BegginerSupport.Add(skey, sw);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// ビギナーサポート表示フラグ取得
	/// </summary>
	public static bool IsBeginnerSupportFlag(System.Enum key)
	{
		if ( m_BegginerSupport != null ) {
			return MiniJSONUtil.GetSafeBool(m_BegginerSupport, key.ToString(), false);
		}

		return false;
	}
	#endregion

	#region Hash_Token
	/// <summary>
	/// 引継ぎ情報を設定する
	/// </summary>
	public static void SetMigrateInfo( string token, string userName, string fid )
	{
		m_MigrateToken = token;
		m_MigrateFid = fid;
		migrateUserName = userName;
		SaveOption();
	}

	/// <summary>
	/// 引継ぎを開始する
	/// </summary>
	public static void StartMigrate( MigratePhase phase )
	{
		m_MigratePhase = phase;
		SaveOption();
	}

	/// <summary>
	/// 引継ぎを終了させる
	/// </summary>
	public static void EndMigrate()
	{
		m_MigratePhase = MigratePhase.End;
		m_MigrateToken = string.Empty;
		migrateUserName = string.Empty;
		SaveOption();
	}

	/// <summary>
	/// 引継ぎ中か
	/// </summary>
	public static bool IsMigrating()
	{
		return m_MigratePhase == MigratePhase.Execute || m_MigratePhase == MigratePhase.Check;
	}

	public static MigratePhase GetMigratePhase()
	{
		return m_MigratePhase;
	}

	/// <summary>
	/// 引継ぎ用取得
	/// </summary>
	public static string GetMigrateToken()
	{
		return m_MigrateToken;
	}

	/// <summary>
	/// 引継ぎ用フレンドコード取得(Mail用ともいう)
	/// </summary>
	public static string GetMigrateFid()
	{
		return m_MigrateFid;
	}
	#endregion

	#region テロップ
	/// <summary>
	/// HOME画面テロップ情報
	/// </summary>
	/// <param name="telops"></param>
	public static void SetHomeTelops( appNetworkElement.DataTelop[] telops )
	{
		if ( telops == null || telops.Length <= 0 ) {
			homeTelops = null;
			return;
		}

		var datas = new List<appNetworkElement.DataTelop>();
		datas.AddRange(telops);
		datas.Sort((a, b) =>
		{
			return b.priority.CompareTo(a.priority);
		});

		homeTelops = datas.ToArray();
	}
	#endregion

	#region サスペンド（ゲーム中断データ）
	/// <summary>
	/// サスペンドデータを保存
	/// </summary>
	public static void SaveSuspend()
	{
		if ( m_Suspend != null ) {
			sysSecurityPlayerPrefs.SetEncrypt(SUSPEND_KEY, MiniJSONUtil.Print(m_Suspend, false));
			sysSecurityPlayerPrefs.Save();
		}
	}

	/// <summary>
	/// 読み込み
	/// </summary>
	public static void LoadSuspend()
	{
		string data = sysSecurityPlayerPrefs.GetEncrypt(SUSPEND_KEY, string.Empty);
		if ( !string.IsNullOrEmpty(data) ) {
			if ( m_Suspend == null ) {
				m_Suspend = MiniJSONUtil.CreateDictionary(data);
			}
		}

		if ( ( m_Suspend == null ) ||
			 ( MiniJSONUtil.GetSafeString(m_Suspend, "_save_key_") != "suspend" ) ) {
			m_Suspend = MiniJSONUtil.CreateDictionary();	// 空の値を作っておく
			m_Suspend.Add("_save_key_", "suspend");
		}
	}

	/// <summary>
	/// データを削除
	/// </summary>
	public static void DeleteSuspend()
	{
		m_Suspend = null;
		sysSecurityPlayerPrefs.DeleteKey(SUSPEND_KEY);
		sysSecurityPlayerPrefs.Save();

		// 空の値を作っておく
		m_Suspend = MiniJSONUtil.CreateDictionary();
		m_Suspend.Add("_save_key_", "suspend");
		isInit = false;
	}

	/// <summary>
	/// クエストセッション情報を取得
	/// </summary>
	/// <returns></returns>
	public static IDictionary GetQuest()
	{
		if ( m_Suspend != null ) {
			var dict = MiniJSONUtil.GetSafeDictionary(m_Suspend, "quest");
			if ( dict == null || dict.Count == 0 ) { return null; }
			return dict;
		}
		return null;
	}

	/// <summary>
	/// クエストセッション情報を設定
	/// </summary>
	/// <param name="value"></param>
	public static void SetQuest(IDictionary value)
	{
		if ( m_Suspend != null ) {
			MiniJSONUtil.Set(m_Suspend, "quest", value);
		}
	}

	/// <summary>
	/// クエストセッション情報のクリア
	/// </summary>
	public static void ClearQuest()
	{
		if ( m_Suspend != null ) {
			if ( m_Suspend.Contains("quest") ) {
				m_Suspend.Remove("quest");
			}
		}
	}
	#endregion

	public enum MoneyLimitAge
	{
		NO_SELECT = 0,		//　未登録
		LESS_16,			//　未成年（０歳～１５歳）
		OVER_16_LESS_20,	//　未成年（１６歳～１９歳）
		OVER_20,			//　成年以上
	}

	public enum PlatformId
	{
		UNKNOWN = 0,			// 不明なプラットフォームID
		IOS,					// iOS
		ANDROID,				// Android
		AU_MARKET,				// AUマーケット。（未実装）
		SOFTBANK,				// モバイル・パーチェス。（未実装）
	}

	public enum MigratePhase
	{
		None,			// デフォルト。引継ぎ情報の作成が済んでいない
		Execute,		// 作成済み
		Check,			// 引継ぎ中
		End,			// 引継ぎ完了
	}

	/// <summary>
	/// 引継ぎ情報の状態
	/// </summary>
	public enum MigrateState
	{
		Invalid,		// 期限切れ
		Deactive,		// 作り直しの引継ぎファイルがダウンロードされたので無効
		Valid,			// 有効（実行可能判定にするということ）
	}

	/// <summary>
	/// 周回プレイ設定
	/// </summary>
	public class RoundPlayParams
	{
		public bool isPlay;
		public int orbNum;
		public bool continueUseOrb;
		public bool staminaAutoRecover;
		public bool resultSkip;
		public int repeatNum = 1;
		public float resultDispTime = 5f;
		public float continueWaitTime = 5f;

		public RoundPlayParams( sysJson json )
		{
			Decode(json);
		}

		/// <summary>
		/// JSONから読み込み
		/// </summary>
		public void Decode( sysJson json )
		{
			if ( json == null || json.count <= 0 ) { return; }

			isPlay = json.GetFieldBool("isPlay");
			repeatNum = json.GetFieldIntSafe("repeatNum");
			orbNum = json.GetFieldIntSafe("orbNum");
			resultDispTime = json.GetFieldFloatSafe("resultDispTime");
			continueWaitTime = json.GetFieldFloatSafe("continueWaitTime");
			continueUseOrb = json.GetFieldBoolSafe("continueUseOrb");
			staminaAutoRecover = json.GetFieldBoolSafe("staminaAutoRecover");
			resultSkip = json.GetFieldBoolSafe("resultSkip");
		}

		/// <summary>
		/// JSONに変換
		/// </summary>
		public sysJson Encode()
		{
			var json = new sysJson(sysJson.Type.OBJECT);

			json.AddField("isPlay", isPlay);
			json.AddField("repeatNum", repeatNum);
			json.AddField("orbNum", orbNum);
			json.AddField("resultDispTime", resultDispTime);
			json.AddField("continueWaitTime", continueWaitTime);
			json.AddField("continueUseOrb", continueUseOrb);
			json.AddField("staminaAutoRecover", staminaAutoRecover);
			json.AddField("resultSkip", resultSkip);

			return json;
		}
	}

	/// <summary>
	/// 商品購入・期間情報
	/// </summary>
	public class PurchaseInfo
	{
		/// <summary>
		/// 商品購入進行状態
		/// </summary>
		public enum Status
		{
			ERROR_NEED_RECOVERY		= -9999,		// GoogleStoreから受け取っているのにサーバーへ送れなくなっている。
			ERROR					= -999,			// エラー（ストア処理が失敗しています。そのままだと金だけ持っていかれる可能性があるので、Googleには払い戻しが必要だと伝えています。(-9000)
			ERROR_BUY_CANCEL		= -998,			// エラー（購入キャンセル）
			ERROR_BUY_ERROR			= -997,			// エラー（購入エラー。通信エラー等で購入後にデータが受け取れなかった場合）
			ERROR_TRANSACTION		= -996,			// エラー（GooglePayからトランザクションIDの取得に失敗しています）
			ERROR_INVITATION_ID		= -995,			// エラー（GooglePayがお客様情報とトランザクションの関連付けに失敗しています。ユーザーデータ削除が行われた時などに起こります）
			ERROR_PRODUCT_ID_CHECK	= -994,			// エラー（商品IDの検査でエラーになっています。取得されていない商品IDが商品リストに存在しています。払い戻しが必要です。取扱商品情報の一貫性が崩れています）
			ERROR_CALLBACK_TIMEOUT	= -993,			// エラー（ストア側の処理がタイムアウトになっています。ユーザー側で復帰させる手段はありません。原因は様々です）
			ERROR_GAME_FATAL		= -992,			// エラー（ゲーム側でデータの扱いに不備が見つかっています。払い戻しが必要です。重大なバグが潜んでいます）
			ERROR_GAME_DUPLICATE_RECEIPT = -991,	// エラー（レシートが重複しています）
			ERROR_MAX				= -990,
			REQUEST_BUY_STORE		= 0,			// STORE処理に職員側が送ったまま、受け取りを終えていない状態
			RESPONSE_BUY_WAIT		= 1,			// STORE処理後、受け取りを終えたがサーバーに送っていないか、送った結果をまだ受け取っていない状態
			REQUEST_CHECK_GAME		= 2,			// ゲームサーバー側の処理に入り、まだ結果を受け取っていない状態
			RESPONSE_CHECK_WAIT		= 3,			// ゲームサーバー側の処理が終わり、まだ更にStore側に戻り完了処理を行っていない状態
			REQUEST_FINISH_STORE	= 4,			// Store側に戻って消費処理に入りまだ結果を受け取っていない状態
			RESPONSE_FINISH_WAIT	= 5,			// Store側の消費処理が終わり、結果を受け取ったが、もう結果は受け取れない状態
			PURCHASE_COMPLETE		= 100,			// 購入終了
		}

		/// <summary>
		/// 商品購入ユニーク一意キー（キー生成後の変更不可）
		/// </summary>
		public readonly Guid guid = Guid.Empty;

		/// <summary>
		/// 商品購入情報の発行日時
		/// </summary>
		public DateTime issueDateTime = DateTime.MinValue;

		/// <summary>
		/// レシート文字列
		/// </summary>
		public string receipt = string.Empty;

		/// <summary>
		/// 署名文字列
		/// </summary>
		public string signature = string.Empty;

		/// <summary>
		/// 個別情報.
		/// </summary>
		protected Status status = Status.REQUEST_BUY_STORE;

		/// <summary>
		/// 商品ID
		/// </summary>
		public string productId;

		/// <summary>
		/// 値段
		/// </summary>
		public int price;

		#region constructor
		public PurchaseInfo()
		{
			guid = System.Guid.NewGuid();
		}

		public PurchaseInfo( Guid defaultGuid )
		{
			guid = defaultGuid;
		}
		#endregion

		public void SetStatus( Status next )
		{
			status = next;
		}

		public Status GetStatus()
		{
			return status;
		}

		/// <summary>
		/// SYSTEMセーブ用JSON変換.
		/// </summary>
		/// <returns>The system save.</returns>
		public sysJson Encode( )
		{
			var json = new sysJson(sysJson.Type.OBJECT);

			json.AddField("guid", guid.ToString());
			json.AddField("status", (int)status);
			json.AddField("issueDateTime", issueDateTime.ToBinary());

			json.AddField("productId", productId);	// 商品ID
			json.AddField("price", price);			// 金額

			var receiptSave = string.Empty;
			if ( !string.IsNullOrEmpty( receipt ) ) {
				receiptSave = Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes(receipt) );	// Jsonにしたときに文字列が壊れるようになってしまったのでBase64で記録しておくことに
			}
			json.AddField("receipt", receiptSave);	// レシート
			json.AddField("signature", signature);	// 署名		
			return json;
		}

		/// <summary>
		/// SYSTEMセーブ用JSONパース.
		/// </summary>
		/// <param name="json">Json.</param>
		public void Decode( sysJson json )
		{
			// 初期化
			receipt = string.Empty;
			signature = string.Empty;

			if ( json != null &&
				 json.count > 0 ) {
				if ( json.HasField("status") ) {
					status = (Status)json.GetFieldInt("status");
				}

				if ( json.HasField("issueDateTime") ) {
					issueDateTime = DateTime.FromBinary( json.GetFieldLong("issueDateTime") );
				}

				if ( json.HasField("productId") ) {
					productId = json.GetFieldString("productId");	// 商品ID
				}

				if ( json.HasField("price") ) {
					price = json.GetFieldInt("price");				// 金額
				}

				if ( json.HasField("receipt") ) {
					var b64code = json.GetFieldString("receipt");	// レシート
					receipt = System.Text.Encoding.UTF8.GetString( System.Convert.FromBase64String( b64code ));
				}

				if ( json.HasField("signature") ) {
					signature = json.GetFieldString("signature");	// 署名
				}
			}
		}
	}

	/// 所持キャラクターの状態管理.
	public class HaveState
	{
		/// <summary>
		/// フラグＢＩＴ
		/// </summary>
		public enum HAVE_BIT{
			HAVE_STATE_NEW = 0x01,	// 新規(N表示対象)
			HAVE_STATE_EXIST = 0x02,	// 図鑑登録済み

		}

		/// キャラクター ID.
		public long id;

		/// キャラクターステータス.
		public int state = 0;

		#region constructor
		public HaveState( long _id )
		{
			ClearBit();
			id = _id;
			SetFlag( HAVE_BIT.HAVE_STATE_NEW );
		}

		public HaveState( HaveState src )
		{
			ClearBit();
			id = src.id;
			state = src.state;
		}

		public HaveState( sysJson json )
		{
			Decode(json);
		}
		#endregion

		/// <summary>
		/// JSONから読み込み
		/// </summary>
		/// <param name="json">Json.</param>
		public void Decode(sysJson json)
		{
			if ( json == null ) { return; }

			id = json.GetFieldLong("id");
			state = json.GetFieldInt("state");
		}

		/// <summary>
		/// JSONに変換
		/// </summary>
		/// <returns></returns>
		public sysJson Encode()
		{
			var json = new sysJson(sysJson.Type.OBJECT);

			json.AddField("id", id);
			json.AddField("state", state);

			return json;
		}

		public void SetFlag( HAVE_BIT bit )
		{
			state = (int)bit;
		}

		public void AddFlag( HAVE_BIT bit )
		{
			state |= (int)bit;
		}

		public void ResetFlag( HAVE_BIT bit )
		{
			state &= ~(int)bit;
		}

		public void ClearBit()
		{
			state = 0;
		}

		/// フラグＮは立ってるか.
		public bool isNew { get { return ( state & (int)HAVE_BIT.HAVE_STATE_NEW ) != 0; } }
		/// フラグＥは立ってるか.
		public bool isExist { get { return ( state & (int)HAVE_BIT.HAVE_STATE_EXIST ) != 0; } }
	}

	/// <summary>
	/// バディ情報
	/// </summary>
	public class BuddyInfo
	{
		private const int FRIEND_PLAYED_WITH = 60 * 60 * 3;			// 前回フレンドさんと遊んだ時間成分 ( 3時間 )
		private const int FRIEND_PLAYED_AT	 = 60 * 60 * 24 * 7;	// 前回ログインした時間成分 ( 一週間 )

		public appNetworkElement.DataFriend data;
		public int chara_rarity;

		private long lastPlayedWith;			// 前回フレンドさんと遊んだ時間 ( オンライン )
		private long lastPlayedAt;				// 前回ログインした時間 ( オフライン )
		private int m_UsedNum;					// 使った回数
		private int m_DispNum;					// 表示回数
		public int user_rank;
		public long user_id;

		public int usedNum { get { return m_UsedNum; } }
		public int dispNum { get { return m_DispNum; } }

		public BuddyInfo( appNetworkElement.DataFriend data )
		{
			this.data = data;
			this.m_UsedNum = 0;
			this.m_DispNum = 0;

			this.user_id = data.friend_user.id;
			this.lastPlayedWith = -1;
			this.lastPlayedAt = data.friend_user.login_at;
			this.user_rank = data.friend_user.rank;

			var param = appCharaParam.GetData(data.friend_user.leader_user_char.char_id);
			if ( param != null ) {
				this.chara_rarity = param.GetRarity();
			}
		}

		public void SetCurrentToLastPlayedWith()
		{
			lastPlayedWith = appNetworkElement.GetCurrentTime();
		}

		public bool CheckElapsedLastPlayedWith(long currentTime)
		{
			// やったことなかったらtrue
			if ( lastPlayedWith <= 0 ) { return true; }

			// 前回遊んだ時間が規定を超えているならtrue
			if ( currentTime - lastPlayedWith > FRIEND_PLAYED_WITH ) { return true; }
			return false;
		}

		public bool CheckElapsedLastLoginAt(long currentTime)
		{
			// ログインした時間が規定を超えているならtrue
			if ( currentTime - lastPlayedAt > FRIEND_PLAYED_AT ) { return true; }
			return false;
		}

		/// <summary>
		/// ログインした時間が指定時間を超えているか調べる
		/// </summary>
		public bool CheckElapsedLastLoginAt(long currentTime, int checkHour)
		{
			if ( ( currentTime - lastPlayedAt ) > checkHour ) { return true; }
			return false;
		}

		public void SetUsed()
		{
			m_UsedNum ++;
			SetCurrentToLastPlayedWith();
		}

		public void SetDisplayed()
		{
			m_DispNum ++;
		}
	};

	/// <summary>
	/// ガチャ情報
	/// </summary>
	public class GachaResult
	{
		public enum GradeUp
		{
			NONE = 0,
			CURTAIN,	// カーテン終了前にグレードアップ（最高等級）
			RESULT,		// リザルト前にグレードアップ（最高等級）
		}

		public class Data
		{
			public long charDataId;
			public GradeUp gradeUp = GradeUp.NONE;
			public appNetworkElement.DataItem item = default(appNetworkElement.DataItem);

			public bool IsChar { get { return appNetworkUtil.IsValidServerId(charDataId); } }
			public bool IsItem { get { return appNetworkUtil.IsValidServerId( item.item_id ); } }
		}

		public Data[] getDatas = new Data[0];
		public appNetworkElement.DataItem[] getBonus = new appNetworkElement.DataItem[0];

		public GachaResult( long[] chars, appNetworkElement.DataItem[] items, appNetworkElement.DataItem[] bonus )
		{
			var datas = new List<Data>();
			if ( chars != null ) {
				foreach( var charId in chars ) {
					var data = new Data();
					if ( data != null ) {
						data.charDataId = charId;
					}
					datas.Add(data);
				}
			}

			if ( items != null ) {
				foreach( var item in items ) {
					var data = new Data();
					if ( data != null ) {
						data.item = item;
					}
					datas.Add(data);
				}
			}

			var getDatasTmp = new List<Data>();
			while( datas.Count > 0 ) {
				var data = datas[UnityEngine.Random.Range(0, datas.Count)];
				if ( data != null ) {
					getDatasTmp.Add(data);
				}
				datas.Remove(data);
			}
			datas = getDatasTmp;

			getDatas = datas.ToArray();
			getBonus = bonus;
		}
	}

	public class UserDeckParam
	{
		public class MemberParam
		{
			public long id;
			public bool leader;
			
			public MemberParam()
			{
			}
			
			public MemberParam( long _id )
			{
				id = _id;
			}
			
			public MemberParam( long _id, bool _leader )
				: this(_id)
			{
				leader = _leader;
			}

			public bool isValid{ get{ return appNetworkUtil.IsValidServerId(id); } }
			public bool isLeader{ get{ return leader; } }

			public bool CheckValid()
			{
				var charData = new appNetworkElement.DataChara();
				if ( isValid ) {
					if ( charaDatas != null &&
						 charaDatas.Length > 0 &&
						 !TryGetCharaData(id, out charData) ) {
						return false;
					}
				} else {
					return false;
				}

				var param = appCharaParam.GetData(charData.char_id);
				if ( param == null ) {
					return false;
				}
				
				var c_param = param.GetParam((int)charData.level);
				if ( c_param == null ) {
					return false;
				}

				return true;
			}
		}

		/// <summary>Slot index: LEADER is the first; MAX (= MEMBER_MAX - 1) is the last slot, the one a buddy takes.</summary>
		public enum Index { LEADER = 0, MEMBER_1, MEMBER_2, MAX }

		public const int MEMBER_MAX = 4;
		public MemberParam[] list = new MemberParam[MEMBER_MAX];

		public UserDeckParam()
		{
		}

		public UserDeckParam( appTeamPlayer.Desc desc )
		{
			if ( desc == null ) { return; }
			if ( desc.count == 0 ) { return; }
			
			for ( int i = 0, max = desc.count; i < max; ++i ) {
				var d = desc[i];
				if ( d != null ) {
					if ( desc[i].isFriend ) {
						list[i] = null;
					}
					else {
						var  mp = new MemberParam();
						mp.id = d.dataId;
						mp.leader = d.leader;
						list[i] = mp;
					}
				}
			}
		}

		public UserDeckParam( sysJson json )
		{
			if ( json != null )
				Decode(json);
		}

		public MemberParam this[int index]
		{
			get{
				return list[index];
			}
		}

		public int count
		{
			get{ return list.Length; }
		}

		public void Clear()
		{
			for( int i = 0; i < list.Length; ++i ) {
				list[i] = null;
			}
		}

		public void Add( int index, long dataId )
		{
			if ( index < 0 || index >= list.Length ) {
				Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
				return;
			}

			list[index] = new MemberParam( dataId );
		}

		public void Add( int index, long dataId, bool isLeader )
		{
			if ( index < 0 || index >= list.Length ) {
				Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
				return;
			}
			
			list[index] = new MemberParam( dataId, isLeader );
		}

		public void Add( int index, MemberParam param )
		{
			if ( index < 0 || index >= list.Length ) {
				Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
				return;
			}

			// 参照を共有しないので新規に作成しておく
			list[index] = new MemberParam( param.id, param.isLeader );
		}

		public void AddBlank( int index )
		{
			if ( index < 0 || index >= list.Length ) {
				Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
				return;
			}
			
			list[index] = new MemberParam();
		}

		public void AddArrange( int index, long dataId )
		{
			if ( index < 0 || index >= list.Length ) {
				Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
				return;
			}

			for( int i = list.Length - 2; i >= index; --i ) {
				list[i + 1] = list[i];
			}
			list[index] = new MemberParam( dataId );
		}

		public void Remove( int index )
		{
			if ( index < 0 || index >= list.Length ) {
				Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
				return;
			}

			list[index] = null;
		}

		public void RemoveArrange( int index )
		{
			if ( index < 0 || index >= list.Length ) {
				Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
				return;
			}

			list[index] = null;
			for( int i = index; i < ( list.Length - 1 ); ++i ) {
				list[i] = list[i + 1];
				list[i + 1] = null;
			}
		}

		public MemberParam GetParam( int index )
		{
			if ( index < 0 || index >= list.Length ) {
				Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
				return null;
			}

			return list[index];
		}

		public int GetValidMemberCount()
		{
			int ret = 0;
			for( int i = 0; i < count; ++i ) {
				if ( list[i] != null && list[i].isValid ) { ++ret; }
			}
			return ret;
		}

		public UserDeckParam Copy()
		{
			var ret = new UserDeckParam();
			for( int i = 0; i < count; ++i ) {
				var param = GetParam(i);
				if ( param != null ) {
					ret.Add(i, param);
				}
			}
			return ret;
		}

		public void CheckAndRepairData()
		{
			for( int i = 0; i < GetValidMemberCount(); ++i ) {
				var data = GetParam( i );
				if ( data == null ) {
					RemoveArrange( i-- );
					continue;
				}

				if ( !data.CheckValid() ) {
					RemoveArrange( i-- );
					continue;
				}
			}

			if ( GetLeaderParam() == null ) {
				if ( GetValidMemberCount() > 0 ) {
					SetLeader(0);
				}
			}
		}

		public bool IsInDeck( long id )
		{
			return GetInDeckIndex( id ) >= 0;
		}

		public int GetInDeckIndex( long id )
		{
			for ( int i = 0; i < GetValidMemberCount(); i++ ) {
				var member = GetParam(i);
				if ( member != null && member.id == id ) {
					return i;
				}
			}

			return -1;
		}

		public void ClearLeader()
		{
			for ( int i = 0, max = list.Length; i < max; ++i ) {
				if ( list[i] != null ) {
					list[i].leader = false;
				}
			}
		}

		public void SetLeader( int index )
		{
			if ( index < 0 || index >= list.Length ) {
				return;
			}
			if ( list[index] != null ) {
				if ( !list[index].isValid ) {
					return;
				}
				
				ClearLeader();
				
				list[index].leader = true;
			}
		}

		public MemberParam GetLeaderParam()
		{
			MemberParam ret = null;
			for ( int i = 0; i < list.Length; ++i ) {
				if ( list[i] != null && list[i].isValid && list[i].isLeader )
				{
					ret = list[i];
					break;
				}
			}
			return ret;
		}

		public int GetLeaderIndex()
		{
			for ( int i = 0, max = list.Length; i < max; ++i )
			{
				if ( list[i] != null && list[i].isValid && list[i].isLeader )
				{
					return i;
				}
			}

			return 0;
		}

		/// <summary>
		/// デッキデータ
		/// </summary>
		/// <param name="json"></param>
		public void Decode( sysJson json )
		{
			if ( json != null &&
				 json.count > 0 ) {

				int i = 0;
				foreach( var pair in json.dict ) {
					var value = pair.Value;
					if ( value != null ) {
						var data = value;
						var mp = new MemberParam();
						mp.id = data.GetFieldLong("id", -1);
						mp.leader = data.GetFieldBool("leader", false);
						list[i] = mp;
						++i;
					}
				}
			}
		}

		/// <summary>
		/// MiniJson用
		/// </summary>
		/// <param name="json"></param>
		public void Decode_MiniJson( IList json )
		{
			if ( json != null &&
				 json.Count > 0 ) {

				int listIndex = 0;
				for ( int i = 0; i < json.Count; ++i ) {
					var data = json[i] as IDictionary;
					if ( data != null ) {
						var mp = new MemberParam();
						mp.id = MiniJSONUtil.GetSafeLong(data, "id", -1);
						mp.leader = MiniJSONUtil.GetSafeBool(data, "leader", false);
						list[listIndex] = mp;
						++listIndex;
					}
				}
			}
		}

		/// <summary>
		/// デッキ編成情報からJSON化
		/// </summary>
		/// <returns></returns>
		public sysJson Encode()
		{
			var array = new sysJson(sysJson.Type.ARRAY);
			for ( int i = 0, max = list.Length; i < max; ++i ) {
				if ( list[i] != null && list[i].isValid ) {
					var data = new sysJson(sysJson.Type.OBJECT);
					data.AddField("id", list[i].id);
					data.AddField("leader", list[i].leader);
					array.Add(data);
				}
			}
			return array;
		}

		/// <summary>
		/// デッキ編成情報からMiniJson化
		/// </summary>
		/// <returns></returns>
		public IList Encode_MiniJson()
		{
			var array = MiniJSONUtil.CreateList();
			for ( int i = 0, max = list.Length; i < max; ++i ) {
				if ( list[i] != null && list[i].isValid ) {
					var data = MiniJSONUtil.CreateDictionary();
					data.Add("id", list[i].id);
					data.Add("leader", list[i].leader);
					array.Add(data);
				}
			}
			return array;
		}
	}
}
