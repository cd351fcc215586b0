/*
 * Runs the multiplayer quest screen. A guest browses a lobby of host rooms fetched from the
 * matching API and joins one over Photon; a host creates a Photon room, publishes it to the
 * matching API and waits for guests. StateLoad_Main walks the load phases: friend list, GPS, host
 * server lookup, assets, UI setup and the icon wait. After that the named states from Initialize
 * take over: hosts go joinLobby, joinRoom, openRoom, mainRoom; guests go openLobby, mainLobby,
 * closeLobby, connect, joinRoom, openRoom, mainRoom. All states share m_Phase and the machine's
 * time and proc, which SetPhase resets, and the static m_IsCanceled decides whether Release tears
 * Photon down.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using ExitGames.Client.Photon.LoadBalancing;

/// <summary>
/// ホーム-マルチ画面.
/// </summary>
public class appHomeQuestMultiView : sysViewBase
{
	/// <summary>
	/// Requested in StateLoad_Begin under the key "multiLobby" and read back in the LOAD_SETUP
	/// phase to build m_BtnContainerLobby and its open/close controller.
	/// </summary>
	private readonly string LOBBY_PREFAB_PATH = "Prefabs/UI/Quest/Panel_QuestMultiLobby.prefab"; // ロビーのUIのプレハブのパス
	/// <summary>
	/// Requested under the key "multiRoom" and turned into m_BtnContainerRoom in LOAD_SETUP; the
	/// room panel stays hidden until StateOpenRoom_Begin activates it.
	/// </summary>
	private readonly string ROOM_PREFAB_PATH = "Prefabs/UI/Quest/Panel_QuestMultiRoom.prefab";	// ルームのUIのプレハブのパス

	/// <summary>
	/// フェーズ.
	/// </summary>
	private enum Phase
	{
		/// <summary>
		/// Each state reads only its own subset of these values. The load phases run in
		/// StateLoad_Main, CONNECT* in the connect state, DISCONNECT* in disconnect, LOBY_* in the
		/// lobby states, and JOINED_* plus GAME_START_WAIT in mainRoom. A value with no case in the
		/// running state simply makes that state idle.
		/// </summary>
		NONE = 0,
		CALL_FRIEND_API,			// フレンドAPI実行
		LOAD_GPS,					// GPS読み込み
		LOAD_APIHOST_WAIT,			// APIのホストを待つ
		LOAD_LOADING,				// リソース読み込み
		LOAD_SETUP,					// 読み込み完了後の初期化処理
		LOAD_UIWAIT,				// UI設定待ち
		/// <summary>
		/// StateLoad_Main has no case for this value, so after viewController.Pop() sets it,
		/// loading stops advancing for good.
		/// </summary>
		LOAD_IDLE,					// 失敗した(Idleに戻る予定)
		CONNECT,					// フォトンに接続
		CONNECT_WAIT,				// フォトンに接続待ち
		DISCONNECT,					// フォトンから切断
		DISCONNECT_WAIT,			// フォトンから切断完了待ち
		LOBY_APIROOMLIST,			// ロビー一覧のAPI
		LOBY_APIROOMLIST_WAIT,		// ロビー一覧のAPI待ち
		LOBY_REFRESH,				// ロビーの更新
		LOBY_OEPN,					// ロビー開く
		/// <summary>
		/// StateMainLobby_Main treats this as a no-op resting phase. It is also set after a null
		/// matching-list response, right after the view is popped.
		/// </summary>
		LOBY_IDLE,					// ロビーIDLE状態
		/// <summary>
		/// Entered by direct assignment in OnRoom, not through SetPhase, while the beginner confirm
		/// window is open; StateMainLobby_Main polls the window in this phase.
		/// </summary>
		LOBY_CONFIRM_JOIN_ROOM,		// ルームに参加確認
		JOINED_ROOM,				// ルームに入っている
		JOINED_ROOM_WAIT,			// ルームに入っている
		JOINED_APIREGISTER,			// ルームを公開するAPI
		JOINED_APIREGISTER_WAIT,	// ルームを公開するAPI
		JOINED_APIREGISTERCLOSE,	// ルームを公開終了するAPI
		JOINED_APIREGISTERCLOSE_WAIT,	// ルームを公開終了するAPI
		JOINED_GAME_WAIT,			// ゲーム開始待ち
		/// <summary>
		/// Set by StartGame; PhaseGameStartWait returns true without doing anything, so mainRoom
		/// only keeps refreshing until the pushed game scene takes over.
		/// </summary>
		GAME_START_WAIT,			// ゲームを開始するまで待つ
		MAX,
	}
	
	/// <summary>
	/// タッチイベント.
	/// </summary>
	private enum TouchEvent
	{
		/// <summary>
		/// The numeric values are the event slots registered in Initialize; BindEvent attaches
		/// buttons and hold handlers to them by these values.
		/// </summary>
		RETURN_FROM_LOBBY,		// ロビーから戻る
		RETRY,					// リトライボタン
		ROOM,					// ロビーの部屋ボタン
		SHOW_STATUS_IN_LOBBY,	// ロビーのステータス表示
		SHOW_STATUS_IN_ROOM,	// ルームのステータス表示
		RETURN_FROM_ROOM,		// ルームから戻る
		TOGAME,					// ゲームシーンに遷移
		MAX
	};

	/// <summary>
	/// 表示モード.
	/// </summary>
	public enum ViewMode
	{
		/// <summary>
		/// Fixed per instance by the constructor. HOST creates and publishes a room and shows the
		/// start button; GUEST browses the lobby and joins. MAX is only the field default before
		/// the constructor assigns.
		/// </summary>
		GUEST,
		HOST,
		MAX
	};
	/// <summary>
	/// Seconds the retry button stays disabled after OnRetry. Update and UpdateBackground add
	/// sysTimerManager.DeltaTime to m_RetryElapsedTime and compare before adding, so the button
	/// comes back on the first check where the accumulated time already exceeds 5.
	/// </summary>
	private const float RETRY_DISABLE_TIME = 5f;

	// ビューモード
	private ViewMode m_Mode = ViewMode.MAX;

	// フェーズ
	private Phase m_Phase;

	// マッチングリスト取得
	private appNetElm_MatchingHosts m_MatchingHosts;
	/// <summary>
	/// Built in the LOBY_APIROOMLIST phase from location and passcode; LobbyRefresh reads its
	/// response to fill the lobby slots.
	/// </summary>
	private appNetElm_MatchingLists m_MatchingList;
	/// <summary>
	/// Created once per room by PhaseApiRegister. While it is non-null, later publish passes send
	/// m_MatchingSustain instead. PhaseApiRegisterCloseWait and StateClose_Main clear it, so the
	/// next publish registers afresh.
	/// </summary>
	private appNetElm_MatchingRegisters m_MatchingRegister;
	/// <summary>
	/// Re-send request created by PhaseApiRegister when the room is already registered;
	/// PhaseApiRegisterWait waits for it and then drops it.
	/// </summary>
	private appNetElm_MatchingSustain m_MatchingSustain;
	/// <summary>
	/// Unpublish request sent either when the room fills up (PhaseApiRegisterClose) or when a host
	/// closes the view with a published room (StateClose_Main); both callers wait on IsSuccess.
	/// </summary>
	private appNetElm_MatchingClose m_MatchingClose;

	/// <summary>
	/// Filled from sysLocation during LOAD_GPS, with x sent as latitude and y as longitude in both
	/// the list and register requests. It stays zero when GPS is disabled, and on failure it keeps
	/// whatever location the failed lookup left.
	/// </summary>
	private Vector2 m_LocationPos = Vector2.zero;	// ＧＰＳ情報
	/// <summary>
	/// Exists only while LOAD_GPS polls it; it is released and nulled as soon as IsBusy turns
	/// false, and Release also frees it if the view closes mid-lookup.
	/// </summary>
	private sysLocation m_Location;					// 位置情報取得

	/// <summary>
	/// m_MasterServer, m_RoomName and m_IsFar are parsed by OnRoom from the tapped lobby slot's
	/// key. The connect state recreates Photon against m_MasterServer and joins m_RoomName.
	/// </summary>
	private string m_MasterServer = string.Empty;	// マスターサーバー
	private string m_RoomName = string.Empty;		// ルーム名
	/// <summary>
	/// True when the third key part is non-empty, i.e. the room came from the far host list;
	/// StateOpenRoom_Begin publishes it via SetFarMatching.
	/// </summary>
	private bool m_IsFar = false;					// 遠くのルームか
	/// <summary>
	/// For a guest this comes from the tapped slot; for a host StateOpenRoom_Begin derives it from
	/// the current quest's stage type. When true, the team stat totals use master data for every
	/// member.
	/// </summary>
	private bool m_IsBeginnerMulti = false;			// ビギナーマルチか
	/// <summary>
	/// RoomRefresh sets this each time it redraws. In JOINED_GAME_WAIT, if the current view is the
	/// "checkStart" confirm, it is popped once and the flag cleared, so a change in membership
	/// dismisses a pending start confirmation.
	/// </summary>
	private bool m_IsCloseForce = false;			// 開始確認を強制的に閉じるか

	// ロビーのUI
	private appUIButtonContainer m_BtnContainerLobby;
	/// <summary>
	/// Controls the lobby's open and close tweens; its IsOpened and IsClosed values gate the
	/// openLobby, closeLobby and refresh transitions.
	/// </summary>
	private appUiOpenCloseController m_OpenCloseLobby;

	// ルームのUI
	private appUIButtonContainer m_BtnContainerRoom;
	private appUiOpenCloseController m_OpenCloseRoom;

	/// <summary>
	/// Looked up in ObjectsInitialize; OnRetry disables it, and the update methods re-enable it
	/// once RETRY_DISABLE_TIME has passed.
	/// </summary>
	private UIButton m_BtnRetry;					// リトライボタン

	/// <summary>
	/// Confirm window pushed by OnRoom for beginner rooms. StateMainLobby_Main waits for isClosed
	/// and then reads touchedEventOffset.
	/// </summary>
	private appBegginerMultiWindowView m_BeginnerMultiWindow;

	/// <summary>
	/// Tween group ids passed to TweenList.GetGroup. LobbyRefresh plays or resets them when the
	/// lobby switches between having rooms and having none, and ObjectsInitialize opens the lobby
	/// controller with NONE_ANIM_CLOSE.
	/// </summary>
	private readonly int NONE_ANIM_OPEN = 21;
	private readonly int NONE_ANIM_CLOSE = 20;

	/// <summary>
	/// Button offsets assigned in _CreateBeginnerMultiWindowView; StateMainLobby_Main compares
	/// touchedEventOffset with BEGINNER_CONFIRM_YES, so any other offset counts as declining.
	/// </summary>
	private readonly int BEGINNER_CONFIRM_YES = 0;
	private readonly int BEGINNER_CONFIRM_NO = 1;

	/// <summary>
	/// UI.
	/// </summary>
	private class UIQuestMulti
	{
		/// <summary>
		/// Both wrappers are built together from the two instantiated prefab roots. Update,
		/// IsIconSetuped and Release forward to each, and LOAD_UIWAIT waits until IsIconSetuped
		/// reports every slot of both panels ready.
		/// </summary>
		private UILobby m_Lobby;
		private UIRoom m_Room;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public UIQuestMulti(GameObject lobbyRoot, GameObject roomRoot)
		{
			m_Lobby = new UILobby(lobbyRoot);
			m_Room = new UIRoom(roomRoot);
		}

		/// <summary>
		/// ロビーをを取得.
		/// </summary>
		public UILobby Lobby	{ get{ return m_Lobby; } }

		/// <summary>
		/// ルームを取得.
		/// </summary>
		public UIRoom Room		{ get{ return m_Room; } }

		/// <summary>
		/// 更新.
		/// </summary>
		public void Update()
		{
			if (m_Room != null) { m_Room.Update(); }
			if (m_Lobby != null) { m_Lobby.Update(); }
		}

		/// <summary>
		/// キャラアイコン初期化済みか.
		/// </summary>
		public bool IsIconSetuped()
		{
			// The room is checked before the lobby, and the first slot that is not ready makes the
			// whole answer false.
			if (m_Room != null && !m_Room.IsIconSetuped())
			{
				return false;
			}
			if (m_Lobby != null && !m_Lobby.IsIconSetuped())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 解放.
		/// </summary>
		public void Release()
		{
			if (m_Room != null)
			{
				m_Room.Release();
				// Nulling after release makes a second Release, and any later Update or
				// IsIconSetuped, skip this panel.
				m_Room = null;
			}
			if (m_Lobby != null)
			{
				m_Lobby.Release();
				m_Lobby = null;
			}
		}
	}

	/// <summary>
	/// ロビーの内容.
	/// </summary>
	private class UILobby
	{
		private GameObject m_Root;					// ルート
		private UILabel m_PasswordTitle;
		private UILabel m_Password;					// パスワード(あったら)

		private UILobbyPlayerInfo[] m_PlayerInfos;	// プレイヤー情報

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public UILobby(GameObject root)
		{
			m_Root = root;
			// These are looked up by child name; SetPassword toggles the title's parent as the
			// whole password block.
			m_PasswordTitle = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PasswordLabel");
			m_Password = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PasswordFrameLabel");

			// Slots are discovered by name "Room01", "Room02", … until the first missing index.
			// With Room01–Room06 present the lobby has 6 slots; if Room03 were missing, discovery
			// would stop at 2.
			List<UILobbyPlayerInfo> infoList = new List<UILobbyPlayerInfo>();
			int index = 1;
			GameObject obj = GameObjectUtil.FindChildAll(root, "Room" + index.ToString("00"));
			while (obj != null)
			{
				infoList.Add(new UILobbyPlayerInfo(obj));
				obj = GameObjectUtil.FindChildAll(root, "Room" + (++index).ToString("00"));
			}
			m_PlayerInfos = infoList.ToArray();
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void Update()
		{
			// Release sets m_PlayerInfos to null, after which this loop and IsIconSetuped treat
			// the panel as having no slots.
			if (m_PlayerInfos != null &&
				m_PlayerInfos.Length > 0)
			{
				foreach (UILobbyPlayerInfo info in m_PlayerInfos)
				{
					info.Update();
				}
			}
		}

		/// <summary>
		/// キャラアイコン初期化済みか.
		/// </summary>
		public bool IsIconSetuped()
		{
			// With no slots, or after Release, the panel counts as ready, so it cannot hold up
			// LOAD_UIWAIT.
			if (m_PlayerInfos != null &&
				m_PlayerInfos.Length > 0)
			{
				foreach (UILobbyPlayerInfo info in m_PlayerInfos)
				{
					if (!info.IsIconSetuped()) { return false; }
				}
			}

			return true;
		}

		/// <summary>
		/// 解放.
		/// </summary>
		public void Release()
		{
			if (m_PlayerInfos != null &&
				m_PlayerInfos.Length > 0)
			{
				foreach (UILobbyPlayerInfo info in m_PlayerInfos)
				{
					info.Release();
				}
				// Marks the panel as released; the null checks in Update, IsIconSetuped and
				// Release rely on it.
				m_PlayerInfos = null;
			}
		}

		/// <summary>
		/// アクティベート.
		/// </summary>
		public void Activate()
		{
			if (m_Root != null) { m_Root.SetActive(true); }
		}

		/// <summary>
		/// ディアクティベート.
		/// </summary>
		public void Deactivate()
		{
			if (m_Root != null) { m_Root.SetActive(false); }
		}

		/// <summary>
		/// パスワード設定.
		/// </summary>
		public void SetPassword(bool enable, int pass)
		{
			if (m_PasswordTitle != null &&
				m_PasswordTitle.transform.parent != null)
			{
				// The title's parent is treated as the password block. Comparing activeSelf first
				// avoids calling SetActive with the value the block already has.
				GameObject passwordRoot = m_PasswordTitle.transform.parent.gameObject;
				if (passwordRoot.activeSelf != enable) { passwordRoot.SetActive(enable); }
			}

			if (m_Password != null)
			{
				string passStr = string.Empty;
				// A negative code leaves the label empty; otherwise it is zero-padded to three
				// digits, so 7 shows "007" and 123 shows "123".
				if (pass >= 0) { passStr = pass.ToString("000"); }
				m_Password.text = passStr;
			}
		}

		/// <summary>
		/// プレイヤー数をセット.
		/// </summary>
		public void SetPlayersNum(int num)
		{
			// The first num slots are activated and the rest deactivated. A num of 0 hides every
			// slot, and num at or above the slot count shows them all.
			for (int i = 0; i < m_PlayerInfos.Length; i++)
			{
				// 個々の状態
				if (i < num)
				{
					m_PlayerInfos[i].Activate();
				}
				else
				{
					m_PlayerInfos[i].Deactivate();
				}
			}
		}

		/// <summary>
		/// プレイヤー情報を取得.
		/// </summary>
		public UILobbyPlayerInfo GetPlayerInfo(int index)
		{
			// An out-of-range index gives null, which OnRoom, OnShowStatusInLobby, SetPlayerInfo
			// and LobbyRefresh each check.
			if (index >= 0 && index < m_PlayerInfos.Length)
			{
				return m_PlayerInfos[index];
			}

			return null;
		}

		/// <summary>
		/// プレイヤー数を取得.
		/// </summary>
		public int GetPlayersNum()
		{
			// Counts slots whose root is active, so it reflects the last SetPlayersNum,
			// SetMatchingObject or Deactivate calls rather than the server list.
			int count = 0;
			foreach (UILobbyPlayerInfo info in m_PlayerInfos)
			{
				if (info.IsActive) { ++count; }
			}

			return count;
		}

		/// <summary>
		/// プレイヤー数の最大を取得.
		/// </summary>
		public int GetPlayerMax()
		{
			// Slot capacity from the name discovery in the constructor; LobbyRefresh uses it as
			// the maximum number of rooms shown.
			return m_PlayerInfos.Length;
		}
	}

	/// <summary>
	/// ロビーにでるプレイヤー情報.
	/// </summary>
	private class UILobbyPlayerInfo
	{
		private GameObject m_Root;						// ルート

		private appUICharaDataIcon m_DataIcon;			// キャラアイコン
		private appUILuckIcon m_TeamLuckIcon;			// チームの運

		private UILabel m_Name;							// プレイヤー名
		private UILabel m_Quest;						// クエスト名
		private UILabel m_Stage;						// ステージ名

		private GameObject m_LigatureRoot;				// 絆のルート
		private UISprite m_LigatureSpr;					// 絆フレーム
		private GameObject m_LigatureComp;				// 絆コンプ

		/// <summary>
		/// Indexed by the numeric value of appCommonParam.StageCategory. The constructor finds each
		/// entry by the child named after that enum value, and the BEGINNER child is handled
		/// separately.
		/// </summary>
		private GameObject[] m_StageCategories = new GameObject[4];
		private GameObject m_BeginnerCategory = null;	// ビギナーカテゴリ
		private UILabel m_BeginnerLeftCount = null;
		/// <summary>
		/// Enabled by SetBeginnerMulti when isGuestJoin is false, covering the beginner badge of a
		/// room that cannot take this guest.
		/// </summary>
		private UISprite m_BeginnerBlind = null;		// 参加済みの場合ブラインドにする

		private appStageParam.Data m_StageData = null;
		private appStageParam.QuestData m_QuestData = null;

		/// <summary>
		/// These hold defaults until SetMatchingObject stores the host's leader values.
		/// OnShowStatusInLobby reads them back for the status view.
		/// </summary>
		private int m_Level = 1;						// レベル
		private int m_LeaderLuck = 1;					// リーダーの運
		private int m_LeaderBonusLuck = 0;				// リーダーのボーナス運
		private int m_LeaderExtLuck = 0;				// リーダーの追加運
		private float m_ExHp;							// 増加HP
		private float m_ExAttack;						// 増加攻撃
		private float m_ExSpeed;							// 増加スピード

		/// <summary>
		/// Built in SetMatchingObject as host name, room id and "IsFar" or an empty string, joined
		/// by '@'. OnRoom splits it back into exactly three parts.
		/// </summary>
		private string m_Key = string.Empty;			// キー

		// ビギナーマルチ
		private bool m_IsBeginnerMulti = false;			// ビギナーマルチか
		/// <summary>
		/// Both stay at 10 until SetMatchingObject overwrites them. m_MultiPlayLimit changes only
		/// when quest and stage data are both found.
		/// </summary>
		private int m_MultiPlayNum = 10;				// 参加してる人数
		private int m_MultiPlayLimit = 10;				// 参加の制限値

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public UILobbyPlayerInfo(GameObject root)
		{
			if (root != null)
			{
				m_Root = root;
				// The CharaButton child becomes the icon. Update forwards to it every frame, and
				// IsIconSetuped reports when it has finished setting up.
				m_DataIcon = new appUICharaDataIcon(
					GameObjectUtil.FindChildAll(root, "CharaButton"),
					appUICharaDataIcon.IconType.LIST);
				m_TeamLuckIcon = new appUILuckIcon(
					GameObjectUtil.FindChildAll(root, "ValueRoot"),
					false);
				m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PlayerName");
				m_Quest = GameObjectUtil.FindChildComponentAll<UILabel>(root, "QuestName");
				m_Stage = GameObjectUtil.FindChildComponentAll<UILabel>(root, "StageName");
				m_LigatureSpr = GameObjectUtil.FindChildComponentAll<UISprite>(root, "LigatureSpr");
				m_LigatureRoot = GameObjectUtil.FindChildAll(root, "Ligature");
				m_LigatureComp = GameObjectUtil.FindChildAll(root, "SpriteAchievement");

				if (m_DataIcon != null)
				{
					appUICharaIcon icon = m_DataIcon.charaIcon;
					if (icon != null)
					{
						icon.SetIconObjects(
							"Chara",
							"UnitIconBG",
							"Attribute",
							"Weapon",
							"LightBG",
							"Frame",
							"RainbowBG",
							string.Empty);
					}
					m_DataIcon.SetLevelLabel("LvLabel");
					m_DataIcon.SetLvMaxObject("Max");
					m_DataIcon.SetLvMaxWithTas("MaxRainbow");
				}
				
				if (m_TeamLuckIcon != null)
				{
					m_TeamLuckIcon.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "NumberLabel", "ExtLuckMax");
				}

                // The category container is optional. Without it every category entry and the
                // beginner badge stay null, and the category setters skip them.
                GameObject stageCategories = GameObjectUtil.FindChildAll(root, "StageCategory");
				if (stageCategories != null)
				{
					for (int i = 0; i < m_StageCategories.Length; ++i)
					{
						// The cast maps indices 0–3 to the first four StageCategory values by
						// number, and ToString gives the child name to look for.
						m_StageCategories[i] = GameObjectUtil.FindChildAll(
							stageCategories,
							((appCommonParam.StageCategory)i).ToString());
					}

					m_BeginnerCategory = GameObjectUtil.FindChildAll(stageCategories, "BEGINNER");
					if (m_BeginnerCategory != null)
					{
						m_BeginnerLeftCount = GameObjectUtil.FindChildComponentAll<UILabel>(
							m_BeginnerCategory,
							"Label"
						);
						m_BeginnerBlind = GameObjectUtil.FindChildComponentAll<UISprite>(
							m_BeginnerCategory,
							"Blind"
						);
					}
				}
			}
		}

		/// <summary>
		/// アクティブか.
		/// </summary>
		public bool IsActive	{ get{ return m_Root != null ? m_Root.activeSelf : false; } }

		/// <summary>
		/// キーを取得(セットアップされてるものに有効).
		/// </summary>
		public string Key		{ get{ return m_Key; } set{ m_Key = value; } }

		/// <summary>
		/// ビギナーマルチか
		/// </summary>
		public bool isBeginnerMulti { get{ return m_IsBeginnerMulti; } }
		public int multiPlayNum { get{ return m_MultiPlayNum; } }
		public int multiPlayLimit { get{ return m_MultiPlayLimit; } }
		/// <summary>
		/// LobbyRefresh's slot is joinable by guests when m_MultiPlayNum is positive. OnRoom shows
		/// a caution instead of joining a beginner room when this is false, and SetBeginnerMulti
		/// turns the blind on.
		/// </summary>
		public bool isGuestJoin
		{
			get{ return (m_MultiPlayNum > 0) && (m_MultiPlayNum > 0); }
		}

		public appStageParam.Data stageData	{ get{ return m_StageData; } }
		public appStageParam.QuestData questData	{ get{ return m_QuestData; } }

		/// <summary>
		/// 更新.
		/// </summary>
		public void Update()
		{
			if (m_DataIcon != null) { m_DataIcon.Update(); }
		}

		/// <summary>
		/// キャラアイコン初期化済みか.
		/// </summary>
		public bool IsIconSetuped()
		{
			// A slot without an icon counts as ready, so it cannot block LOAD_UIWAIT.
			return m_DataIcon != null ? m_DataIcon.isIconSetuped : true;
		}

		/// <summary>
		/// 解放.
		/// </summary>
		public void Release()
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.Release();
				m_DataIcon = null;
			}
		}

		/// <summary>
		/// マッチングオブジェクトから情報セット.
		/// </summary>
		public void SetMatchingObject(ref appNetworkElement.DataMachingObject machingObject)
		{
			appNetworkElement.DataFriend friendData;
			// The lookup uses the host user's id; the result decides below whether the bond gauge
			// is shown at all.
			var result = appPlayerPrefs.TryGetFriendData(machingObject.host_user.id, out friendData);

			// The slot is activated before any data lookups, so it becomes visible even when the
			// quest id is unknown.
			Activate();

			SetName(machingObject.host_user.name);

			// Quest ids are numeric on the wire, but the stage tables are keyed by string.
			string serverIdStr = machingObject.quest_id.ToString();

			m_QuestData = appStageParam.GetQuestData(serverIdStr);
			// When quest data or stage data is missing, the labels, category, beginner flag and
			// play limit keep whatever values this slot held before.
			if (m_QuestData != null)
			{
				m_StageData = appStageParam.GetDataFromQuestId(serverIdStr);
				if (m_StageData != null)
				{
					SetStageName(m_StageData.GetName());
					if (m_StageData.GetType() == appCommonParam.StageType.BEGINNER_MULTI)
					{
						SetStageCategory(m_StageData.GetCategory());
					}
					else
					{
						SetStageCategory(m_StageData.GetCategory());
					}
					m_IsBeginnerMulti = m_StageData.GetType() == appCommonParam.StageType.BEGINNER_MULTI;
					// The quest's guest limit is what the caution window in OnRoom and the
					// beginner confirm window show as the cap.
					m_MultiPlayLimit = m_QuestData.GetGuestPlayLimit();
				}
				SetQuestName(m_QuestData.GetName());
			}

			// The server's guest_play_limit becomes m_MultiPlayNum. isGuestJoin tests it, and the
			// left-count label and the beginner confirm window display it.
			m_MultiPlayNum = machingObject.guest_play_limit;

			appNetworkElement.DataChara userChara = machingObject.user_char;
			appNetworkElement.DataTeamLuck teamLuck = machingObject.team_luck;
			// Beginner rooms show the first fixed character and team luck from
			// appBeginnerMultiCharaData instead of the host's. SetBeginnerMulti runs after
			// m_MultiPlayNum is assigned, so its label uses the new count.
			if (m_IsBeginnerMulti)
			{
				userChara = appBeginnerMultiCharaData.GetCharas()[0];
				teamLuck = appBeginnerMultiCharaData.GetTeamLuck();
				SetBeginnerMulti();
			}

			// The extra stats are stored before SetLevel, because SetLevel reads them for the
			// max-level check; swapping the order would check against the previous room's values.
			SetId(userChara.char_id);
			SetExHp(userChara.realExtHp);
			SetExAttack(userChara.realExtAtk);
			SetExSpeed(userChara.realExtSpd);
			SetLevel((int)userChara.level);
			SetLeaderLuck(userChara.luck, userChara.bonus_luck, userChara.extend_luck);
			SetTeamLuck(teamLuck.luck, teamLuck.bonus_luck, teamLuck.extend_luck);

			// For a friend the gauge is full when points are locked; otherwise it shows points
			// divided by the "kizuna_max" constant. For example, 50 points with a maximum of 100
			// fill it to 0.5, and zero points leave it empty. The completion mark is shown only
			// when locked.
			if (result)
			{
				bool isLocked  = friendData.buddy_point_locked;
				int buddyPoint = friendData.buddy_point;

				float fillAmount = 0f;
				if (isLocked)
				{
					fillAmount = 1f;	// ロックされてる場合最大値に
				}
				else
				{
					fillAmount = (buddyPoint > 0) ? (float) buddyPoint / (float) appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "kizuna_max") : 0;
				}
				SetLigature(true, fillAmount, isLocked);
			}
			else
			{
				SetLigature(false, 0, false);
			}

			// A near room with host "h" and room "r" gives "h@r@", which still splits into three
			// parts with an empty third part; a far one gives "h@r@IsFar". A host name or room id
			// containing '@' yields more parts, and OnRoom rejects that key.
			m_Key = machingObject.host_name + "@" + machingObject.room_id + "@" + (machingObject.isFar ? "IsFar" : string.Empty);
			appDebugMenu.LogWarning("set player info key >> " + m_Key);
		}

		/// <summary>
		/// アクティベート.
		/// </summary>
		public void Activate()
		{
			if (m_Root != null) { m_Root.SetActive(true); }
		}

		/// <summary>
		/// ディアクティベート.
		/// </summary>
		public void Deactivate()
		{
			if (m_Root != null) { m_Root.SetActive(false); }
		}

		/// <summary>
		/// IDをセット.
		/// </summary>
		public void SetId(int id)
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.SetCharaParamId(id, true);
			}
		}

		/// <summary>
		/// 名前をセット.
		/// </summary>
		public void SetName(string name)
		{
			if (m_Name != null)
			{
				m_Name.text = name;
			}
		}

		/// <summary>
		/// レベルをセット.
		/// </summary>
		public void SetLevel(int value)
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.SetLevel(value);
				m_DataIcon.ChangeDispType(appUICharaDataIcon.DispType.LEVEL);
				// The stored extra stats are scaled by 1000 before the max-level check, so callers
				// must set them before calling this.
				m_DataIcon.CheckAndActivateLvMaxWithTas(
					m_ExHp * 1000f,
					m_ExAttack * 1000f,
					m_ExSpeed * 1000f);
			}

			m_Level = value;
		}

		/// <summary>
		/// リーダーの運をセット.
		/// </summary>
		public void SetLeaderLuck(int luck, int bonus, int ext)
		{
			m_LeaderLuck = luck;
			m_LeaderBonusLuck = bonus;
			m_LeaderExtLuck = ext;
		}

		/// <summary>
		/// チームの運をセット.
		/// </summary>
		public void SetTeamLuck(int luck, int bonus, int ext)
		{
			if (m_TeamLuckIcon != null)
			{
				// After the luck values change, the grid under the icon is repositioned so the
				// visible parts close up.
				m_TeamLuckIcon.SetLuckValue(luck, bonus, ext);

				// グリッドを更新(ext部分を消したため間隔を調整)
				UIGrid grid = m_TeamLuckIcon.Root.GetComponentInChildren<UIGrid>();
				if (grid != null)
				{
					grid.Reposition();
				}
			}
		}

		/// <summary>
		/// 絆設定.
		/// </summary>
		public void SetLigature(bool isEnable, float rate, bool isComplete)
		{
			// The root toggles the whole bond display, the sprite's fill shows the rate (0 to 1),
			// and the completion object follows isComplete on its own.
			if (m_LigatureRoot != null) { m_LigatureRoot.SetActive(isEnable); }
			if (m_LigatureSpr != null) { m_LigatureSpr.fillAmount = rate; }
			if (m_LigatureComp != null) { m_LigatureComp.SetActive(isComplete); }
		}

		/// <summary>
		/// クエスト名を設定.
		/// </summary>
		public void SetQuestName(string name)
		{
			if (m_Quest != null) { m_Quest.text = name; }
		}

		/// <summary>
		/// クエスト名を取得.
		/// </summary>
		public string GetQuestName()
		{
			if (m_Quest != null) { return m_Quest.text; }
			return string.Empty;
		}

		/// <summary>
		/// ステージ名を設定.
		/// </summary>
		public void SetStageName(string name)
		{
			if (m_Stage != null) { m_Stage.text = name; }
		}

		/// <summary>
		/// ステージ名を取得.
		/// </summary>
		public string GetStageName()
		{
			if (m_Stage != null) { return m_Stage.text; }
			return string.Empty;
		}

		/// <summary>
		/// ステージカテゴリを設定.
		/// </summary>
		public void SetStageCategory(appCommonParam.StageCategory category)
		{
			for (int i = 0; i < m_StageCategories.Length; ++i)
			{
				if (m_StageCategories[i] != null)
				{
					// Only the child whose index equals the category's numeric value stays active;
					// a value of 4 or more hides all four. The beginner badge is always hidden
					// here.
					m_StageCategories[i].SetActive(i == (int)category);
				}
			}

			if (m_BeginnerCategory != null)
			{
				m_BeginnerCategory.SetActive(false);
			}
		}

		/// <summary>
		/// This is the inverse of SetStageCategory. It hides the four categories and shows the
		/// beginner badge, and in the left-count message it replaces "&lt;n&gt;" with
		/// m_MultiPlayNum, so a count of 3 puts "3" where "&lt;n&gt;" was.
		/// </summary>
		private void SetBeginnerMulti()
		{
			for (int i = 0; i < m_StageCategories.Length; ++i)
			{
				if (m_StageCategories[i] != null)
				{
					m_StageCategories[i].SetActive(false);
				}
			}

			if (m_BeginnerCategory != null)
			{
				m_BeginnerCategory.SetActive(true);
			}

			if (m_BeginnerLeftCount != null)
			{
				string msg = appMessageParam.GetString(
					appMessageParam.Category.UI,
					"Quest",
					"BeginHost",
					"leftCount"
				);

				m_BeginnerLeftCount.text = msg.Replace(
					"<n>",
					m_MultiPlayNum.ToString()
				);
			}

			if (m_BeginnerBlind != null)
			{
				// The blind is on exactly when isGuestJoin is false, that is when m_MultiPlayNum
				// is zero or negative.
				m_BeginnerBlind.enabled = !isGuestJoin;
			}
		}

		public void SetExHp(float ex) { m_ExHp = ex; }
		public void SetExAttack(float ex) { m_ExAttack = ex; }
		public void SetExSpeed(float ex) { m_ExSpeed = ex; }

		/// <summary>
		/// ステータス表示のチャラのIDを取得.
		/// </summary>
		public int GetCharParamId()
		{
			if (m_DataIcon != null)
			{
				// This is the id given to SetId via SetCharaParamId; OnShowStatusInLobby opens the
				// status view for it. A slot without an icon gives 0.
				return m_DataIcon.paramId;
			}

			return 0;
		}

		/// <summary>
		/// レベルを取得.
		/// </summary>
		public int GetLevel()
		{
			return m_Level;
		}

		/// <summary>
		/// リーダーの運を取得.
		/// </summary>
		public int GetLeaderLuck()
		{
			return m_LeaderLuck;
		}

		/// <summary>
		/// リーダーのボーナス運を取得.
		/// </summary>
		public int GetLeaderBonusLuck()
		{
			return m_LeaderBonusLuck;
		}

		/// <summary>
		/// リーダーの追加運を取得.
		/// </summary>
		public int GetLeaderExtLuck()
		{
			return m_LeaderExtLuck;
		}

		/// <summary>
		/// 増加HPを取得.
		/// </summary>
		public float GetExHp()
		{
			return m_ExHp;
		}

		/// <summary>
		/// 増加攻撃を取得.
		/// </summary>
		public float GetExAttack()
		{
			return m_ExAttack;
		}

		/// <summary>
		/// 増加スピードを取得.
		/// </summary>
		public float GetExSpeed()
		{
			return m_ExSpeed;
		}
	}

	/// <summary>
	/// ルームの内容.
	/// </summary>
	private class UIRoom
	{
		private GameObject m_Root;					// ルート
		private UILabel m_Caption;					// キャプション
		private UILabel m_PasswordTitle;
		private UILabel m_Password;					// パスワード

		private UIRoomPlayerInfo[] m_PlayerInfos;	// プレイヤー情報

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public UIRoom(GameObject root)
		{
			m_Root = root;
			// The caption label lives under a "Caption" child; if that child is missing,
			// SetCaption does nothing.
			GameObject caption = GameObjectUtil.FindChildAll(root, "Caption");
			m_Caption = caption != null ? GameObjectUtil.FindChildComponentAll<UILabel>(caption, "Label") : null;

			m_PasswordTitle = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PasswordLabel");
			m_Password = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PasswordFrameLabel");

			// Same discovery rule as the lobby: "Player01", "Player02", … until the first missing
			// name.
			List<UIRoomPlayerInfo> infoList = new List<UIRoomPlayerInfo>();
			int index = 1;
			GameObject obj = GameObjectUtil.FindChildAll(root, "Player" + index.ToString("00"));
			while (obj != null)
			{
				infoList.Add(new UIRoomPlayerInfo(obj));
				obj = GameObjectUtil.FindChildAll(root, "Player" + (++index).ToString("00"));
			}
			m_PlayerInfos = infoList.ToArray();

			// A new room panel starts with every slot empty, its user id cleared and its collider
			// off.
			SetPlayersNum(0);
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void Update()
		{
			if (m_PlayerInfos != null &&
				m_PlayerInfos.Length > 0)
			{
				foreach (UIRoomPlayerInfo info in m_PlayerInfos)
				{
					info.Update();
				}
			}
		}

		/// <summary>
		/// キャラアイコン初期化済みか.
		/// </summary>
		public bool IsIconSetuped()
		{
			if (m_PlayerInfos != null &&
				m_PlayerInfos.Length > 0)
			{
				foreach (UIRoomPlayerInfo info in m_PlayerInfos)
				{
					if (!info.IsIconSetuped()) { return false; }
				}
			}

			return true;
		}

		/// <summary>
		/// 解放.
		/// </summary>
		public void Release()
		{
			if (m_PlayerInfos != null &&
				m_PlayerInfos.Length > 0)
			{
				foreach (UIRoomPlayerInfo info in m_PlayerInfos)
				{
					info.Release();
				}
				m_PlayerInfos = null;
			}
		}

		/// <summary>
		/// アクティベート.
		/// </summary>
		public void Activate()
		{
			if (m_Root != null) { m_Root.SetActive(true); }
		}

		/// <summary>
		/// ディアクティベート.
		/// </summary>
		public void Deactivate()
		{
			if (m_Root != null) { m_Root.SetActive(false); }
		}

		/// <summary>
		/// キャプションをセット.
		/// </summary>
		public void SetCaption(string value)
		{
			if (m_Caption != null) { m_Caption.text = value; }
		}

		/// <summary>
		/// パスワード設定.
		/// </summary>
		public void SetPassword(bool enable, int pass)
		{
			if (m_PasswordTitle != null &&
				m_PasswordTitle.transform.parent != null)
			{
				GameObject passwordRoot = m_PasswordTitle.transform.parent.gameObject;
				if (passwordRoot.activeSelf != enable) { passwordRoot.SetActive(enable); }
			}

			if (m_Password != null)
			{
				string passStr = string.Empty;
				if (pass >= 0) { passStr = pass.ToString("000"); }
				m_Password.text = passStr;
			}
		}

		/// <summary>
		/// プレイヤー数をセット.
		/// </summary>
		public void SetPlayersNum(int num)
		{
			for (int i = 0; i < m_PlayerInfos.Length; i++)
			{
				// 個々の状態
				if (i < num)
				{
					// Filled slots get their collider so the hold gesture can open the status
					// view; empty slots lose it and cannot be held.
					m_PlayerInfos[i].SetValidPlayer();
					m_PlayerInfos[i].SetEnableCollider(true);
				}
				else
				{
					m_PlayerInfos[i].SetEmpty();
					m_PlayerInfos[i].SetEnableCollider(false);
				}
			}
		}

		/// <summary>
		/// プレイヤー情報をリセット.
		/// </summary>
		public void Reset()
		{
			// Clearing the ids defeats Setup's same-user shortcut, so the next RoomRefresh redraws
			// every slot. OnPhotonErrorCallback and OnReturnFromRoom call this before the room may
			// be re-entered.
			for (int i = 0; m_PlayerInfos != null && i < m_PlayerInfos.Length; ++i)
			{
				if (m_PlayerInfos[i] != null)
				{
					m_PlayerInfos[i].UserId = 0;
				}
			}
		}

		/// <summary>
		/// プレイヤー情報を取得.
		/// </summary>
		public UIRoomPlayerInfo GetPlayer(int index)
		{
			// An out-of-range index gives null, which OnShowStatusInRoom and RoomRefresh check.
			if (index >= 0 && index < m_PlayerInfos.Length)
			{
				return m_PlayerInfos[index];
			}

			return null;
		}
	}

	/// <summary>
	/// ルームのプレイヤー情報.
	/// </summary>
	private class UIRoomPlayerInfo
	{
		/// <summary>
		/// This collider is taken from the slot root itself and toggled by SetEnableCollider
		/// whenever the slot is filled or emptied.
		/// </summary>
		private BoxCollider2D m_RootCollider;		// ルートコライダー
		private GameObject m_Active;				// アクティブ状態
		private GameObject m_Waiting;				// 待機状態
		/// <summary>
		/// Holds the user currently drawn in this slot, with 0 meaning empty. Setup skips redrawing
		/// when the same user comes again.
		/// </summary>
		private long m_UserId;						// ユーザーのID

		private appUICharaDataIcon m_DataIcon;			// キャラアイコン
		private appUILuckIcon m_TeamLuckIcon;			// チームの運
		private UILabel m_Rank;							// ランク
		private UILabel m_Name;							// 名前
		private UILabel m_SubName;						// サブ名
		private UILabel m_Life;							// 体力
		private UILabel m_Speed;						// 速さ
		private GameObject m_LigatureRoot;				// 絆のルート
		private UISprite m_Ligature;					// 絆のゲージ
		private GameObject m_LigatureComp;				// 絆コンプリート

		private UILabel m_CrownNum;						// 王冠数
		private UISprite m_CrownSprite;					// 王冠アイコン

		/// <summary>
		/// There are six labels indexed by the numeric value of AttrType, each found as
		/// "Attribute_" plus the enum name. A missing child leaves its entry null.
		/// </summary>
		private UILabel[] m_Attributes = new UILabel[6];	// 属性別攻撃

		private int m_Level;							// レベル
		/// <summary>
		/// Defaults until SetLuck splits the leader's luck into base and bonus.
		/// </summary>
		private int m_Luck = 1;							// 運
		private int m_BonusLuck = 0;					// ボーナス運
		private int m_ExtLuck = 0;						// 追加運

		private float m_ExHP;							// 増加HP
		private float m_ExAtk;							// 増加攻撃
		private float m_ExSpd;							// 増加スピード

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public UIRoomPlayerInfo(GameObject root)
		{
			if (root != null)
			{
				// The root's own collider is what SetEnableCollider toggles for filled and empty
				// slots.
				m_RootCollider = root.GetComponent<BoxCollider2D>();
				m_Active = GameObjectUtil.FindChildAll(root, "Active");
				m_Waiting = GameObjectUtil.FindChildAll(root, "SpriteWaiting");
				m_DataIcon = new appUICharaDataIcon(
					GameObjectUtil.FindChildAll(root, "CharaButton"),
					appUICharaDataIcon.IconType.LIST);
				m_TeamLuckIcon = new appUILuckIcon(
					GameObjectUtil.FindChildAll(root, "ValueRoot"),
					false);
				m_Rank = GameObjectUtil.FindChildComponentAll<UILabel>(root, "RankValue");
				m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PlayerName");
				m_SubName = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PlayerTitle");
				m_Life = GameObjectUtil.FindChildComponentAll<UILabel>(root, "LifeLabel");
				m_Speed = GameObjectUtil.FindChildComponentAll<UILabel>(root, "SpeedLabel");
				m_LigatureRoot = GameObjectUtil.FindChildAll(root, "LigatureRoot");
				m_Ligature = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Ligature");
				m_LigatureComp = GameObjectUtil.FindChildAll(root, "SpriteAchievement");

                GameObject crown = GameObjectUtil.FindChildAll(root, "Crown");
                if (crown != null)
                {
                    m_CrownNum = GameObjectUtil.FindChildComponentAll<UILabel>(crown, "crownRankLabel");
                    m_CrownSprite = GameObjectUtil.FindChildComponentAll<UISprite>(crown, "crownIcon");
                }

				for (int i = 0; i < m_Attributes.Length; ++i)
				{
					// The cast turns each index 0–5 into its AttrType name, for example
					// "Attribute_" plus the enum's ToString.
					GameObject attr = GameObjectUtil.FindChildAll(root, "Attribute_" + ((appCommonParam.AttrType)i).ToString());
					if (attr != null)
					{
						m_Attributes[i] = GameObjectUtil.FindChildComponentAll<UILabel>(attr, "AttributeAttack");
					}
				}

				if (m_DataIcon != null)
				{
					appUICharaIcon icon = m_DataIcon.charaIcon;
					if (icon != null)
					{
						icon.SetIconObjects(
							"Chara",
							"UnitIconBG",
							"Attribute",
							"Weapon",
							"LightBG",
							"Frame",
							"RainbowBG",
							"Empty");
					}
					m_DataIcon.SetLevelLabel("LvLabel");
					m_DataIcon.SetLvMaxObject("Max");
					m_DataIcon.SetLvMaxWithTas("MaxRainbow");
				}

				if (m_TeamLuckIcon != null)
				{
					m_TeamLuckIcon.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "NumberLabel", "ExtLuckMax");
				}
			}
		}

		/// <summary>
		/// ユーザーIDを取得または設定.
		/// </summary>
		public long UserId
		{
			get{ return m_UserId; }
			set{ m_UserId = value; }
		}

		/// <summary>
		/// プレイヤーが入ってきた状態に.
		/// </summary>
		public void SetValidPlayer()
		{
			// Only the Active and Waiting objects switch here; the drawn data comes from Setup.
			SwitchDispType(true);
		}

		/// <summary>
		/// 空の状態に.
		/// </summary>
		public void SetEmpty()
		{
			// Zeroing the id makes the next Setup for this slot take the full redraw path.
			m_UserId = 0;

			if (m_DataIcon != null)
			{
				m_DataIcon.SetEmpty();
			}

			SwitchDispType(false);
		}

		/// <summary>
		/// 表示タイプの切り替え.
		/// </summary>
		public void SwitchDispType(bool isValid)
		{
			// boolValid is always true, so Active follows isValid and Waiting the opposite;
			// exactly one of the two is shown when both exist.
			bool boolValid = true;

			if (m_Active != null) { m_Active.SetActive(isValid == boolValid); }
			if (m_Waiting != null) { m_Waiting.SetActive(!isValid); }
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void Update()
		{
			if (m_DataIcon != null) { m_DataIcon.Update(); }
		}

		/// <summary>
		/// アイコン初期化アップデートが終わったいるかどうか.
		/// </summary>
		public bool IsIconSetuped()
		{
			// A slot without an icon counts as ready, matching the lobby slots.
			return m_DataIcon != null ? m_DataIcon.isIconSetuped : true;
		}

		/// <summary>
		/// 開放.
		/// </summary>
		public void Release()
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.Release();
				m_DataIcon = null;
			}
		}

		/// <summary>
		/// コライダーの有効/無効を設定.
		/// </summary>
		public void SetEnableCollider(bool isEnable)
		{
			// The collider is written only when its state actually changes.
			if (m_RootCollider != null &&
				m_RootCollider.enabled != isEnable)
			{
				m_RootCollider.enabled = isEnable;
			}
		}

		/// <summary>
		/// セットアップ.
		/// </summary>
		public bool Setup(Player player)
		{
			// Returns false, so RoomRefresh does not count the slot, when the player is null, has
			// no troops or leader, or the leader id parses to an invalid server id. An id that
			// does not parse skips that check and draws with id 0.
			if (player == null) { return false; }

			// 隊長のデータから詳細表示
			appTeamPlayer.Desc troops = appPhotonUtil.GetTroops(player);
			appTeamPlayer.Desc.Param leaderParam = troops != null ? troops.GetLeader() : null;
			if (leaderParam == null)
			{
				return false;
			}
			int serverId = 0;
			if (int.TryParse(leaderParam.id, out serverId) && !appNetworkUtil.IsValidServerId(serverId))
			{
				return false;
			}

			// 重複のセットアップしない
			long userId = appPhotonUtil.GetUserId(player);
			// The same user as last time returns true without redrawing, so changes to that user's
			// properties are not picked up until Reset or SetEmpty clears m_UserId.
			if (userId == m_UserId)
			{
				return true;
			}
			m_UserId = userId;

			// フレンドかどうか
			appNetworkElement.DataFriend friendData;
			// Friend data decides the bond gauge below, using the same fill rule as the lobby.
			var result = appPlayerPrefs.TryGetFriendData(appPhotonUtil.GetUserId(player), out friendData);

			// ユーザーの情報
			appUIUtil.SetLabelText(m_Rank, appPhotonUtil.GetRank(player).ToString());
			appUIUtil.SetLabelText(m_Name, player.NickName);
			appUIUtil.SetLabelText(m_SubName, string.Empty);
			// Life and speed are cast to int for display. For example 1234.7 shows "1234", and
			// GetLife later parses the label, so the fraction is gone.
			appUIUtil.SetLabelText(m_Life, ((int)appPhotonUtil.GetLifeMax(player)).ToString());
			appUIUtil.SetLabelText(m_Speed, ((int)appPhotonUtil.GetSpeed(player)).ToString());
			SetCrown(appPhotonUtil.GetCrownCnt(player));
			
			// The extra stats come from the leader and must be stored before SetLevel, which feeds
			// them into the max-level check.
			m_ExHP = leaderParam.extendHp;
			m_ExAtk = leaderParam.extendAtk;
			m_ExSpd = leaderParam.extendSpd;

			if (result)
			{
				bool isLocked  = friendData.buddy_point_locked;
				int buddyPoint = friendData.buddy_point;

				float fillAmount = 0f;
				if (isLocked)
				{
					fillAmount = 1f;	// ロックされてる場合最大値に
				}
				else
				{
					fillAmount = (buddyPoint > 0) ? (float) buddyPoint / (float) appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "kizuna_max") : 0;
				}
				SetLigature(true, fillAmount, isLocked);
			}
			else
			{
				SetLigature(false, 0, false);
			}

			// リーダーのセットアップ
			SetCharParamId(serverId);
			SetLevel((int)leaderParam.lv);
			// The character id is passed so SetLuck can split any rarity bonus out of the raw
			// luck.
			SetLuck((int)leaderParam.luck, (int)leaderParam.extendLuck, leaderParam.id);
            // The team luck shown is the non-friend member with the highest luck plus extendLuck.
            // When there is none, SetTeamLuck is not called and the icon keeps its previous
            // values.
            appTeamPlayer.Desc.Param teamLuck = GetTeamLuckUnit(troops);
            if (teamLuck != null)
            {
                SetTeamLuck((int)teamLuck.luck, (int)teamLuck.extendLuck, teamLuck.id);
            }

			// 属性別攻撃力
			for (int i = 0; i < m_Attributes.Length; ++i)
			{
				// Each attribute's attack comes from the player's Photon properties and is
				// truncated to int for display.
				int value = (int)appPhotonUtil.GetAtkMax(player, (appCommonParam.AttrType)i);
				SetAttribute((appCommonParam.AttrType)i, value);
			}

			return true;
		}

		/// <summary>
		/// キャラIDをセット.
		/// </summary>
		public void SetCharParamId(int id)
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.SetCharaParamId(id, true);
			}
		}

		/// <summary>
		/// レベルをセット.
		/// </summary>
		public void SetLevel(int value)
		{
			if (m_DataIcon != null)
			{
				m_DataIcon.SetLevel(value);
				m_DataIcon.ChangeDispType(appUICharaDataIcon.DispType.LEVEL);
				m_DataIcon.CheckAndActivateLvMaxWithTas(
					m_ExHP * 1000f,
					m_ExAtk * 1000f,
					m_ExSpd * 1000f);
			}

			m_Level = value;
		}

		/// <summary>
		/// 運をセット.
		/// </summary>
		public void SetLuck(int luck, int ext, string charId)
		{
			// When the luck reaches the rarity's maximum, the rarity bonus is subtracted and kept
			// apart. With a maximum of 99 and a bonus of 20, luck 119 becomes 99 plus bonus 20,
			// while luck 50 stays 50 with no bonus. An unparsable id or unknown character leaves
			// the raw luck with no bonus.
			int id = 0;
			appCharaParam.Data data = null;
			if (int.TryParse(charId, out id))
			{
				data = appCharaParam.GetData(id);
			}

			int bonus = 0;
			if (data != null)
			{
				appRarityParam.Rarity rarity = appRarityParam.GetRarityParam(data.GetRarity());
				if (rarity != null)
				{
					bonus = luck >= rarity.GetLuckMax() ? rarity.GetBonusLuck() : 0;
					luck -= bonus;
				}
			}

			m_Luck = luck;
			m_BonusLuck = bonus;
			m_ExtLuck = ext;
		}

		/// <summary>
		/// チームの運をセット.
		/// </summary>
		public void SetTeamLuck(int luck, int ext, string charId)
		{
			// The grid is repositioned before the luck check, so it happens even when the early
			// return below skips the values.
			if (m_TeamLuckIcon != null &&
				m_TeamLuckIcon.Root != null &&
				m_TeamLuckIcon.Root.transform.parent != null)
			{
				UIGrid grid = m_TeamLuckIcon.Root.transform.parent.GetComponentInChildren<UIGrid>();
				if (grid != null)
				{
					grid.Reposition();
				}
			}

			// 運がない場合はスルー
			if (luck <= 0) { return; }

			// Reached only with luck above zero; zero or negative team luck leaves the icon's
			// previous values in place.
			int id = 0;
			appCharaParam.Data data = null;
			if (int.TryParse(charId, out id))
			{
				data = appCharaParam.GetData(id);
			}

			int bonus = 0;
			if (data != null)
			{
				appRarityParam.Rarity rarity = appRarityParam.GetRarityParam(data.GetRarity());
				if (rarity != null)
				{
					bonus = luck >= rarity.GetLuckMax() ? rarity.GetBonusLuck() : 0;
					luck -= bonus;
				}
			}

			if (m_TeamLuckIcon != null)
			{
				m_TeamLuckIcon.SetLuckValue(luck, bonus, ext);
			}
		}

		/// <summary>
		/// 絆設定.
		/// </summary>
		public void SetLigature(bool isActive, float rate, bool isComplete)
		{
			// Only the root's activation is checked before writing; the fill and completion mark
			// are written every call.
			if (m_LigatureRoot != null && m_LigatureRoot.activeSelf != isActive) { m_LigatureRoot.SetActive(isActive); }
			if (m_Ligature != null) { m_Ligature.fillAmount = rate; }
			if (m_LigatureComp != null) { m_LigatureComp.SetActive(isComplete); }
		}

		/// <summary>
		/// 属性別攻撃力.
		/// </summary>
		public void SetAttribute(appCommonParam.AttrType type, int value)
		{
			// The type's numeric value picks the label, matching the order in which the
			// constructor filled m_Attributes.
			appUIUtil.SetLabelText(m_Attributes[(int)type], value.ToString());
		}

		/// <summary>
		/// 増加HPを設定.
		/// </summary>
		public void SetExHp(float value)
		{
			m_ExHP = value;
		}

		/// <summary>
		/// 増加攻撃を設定.
		/// </summary>
		public void SetExAttack(float value)
		{
			m_ExAtk = value;
		}

		/// <summary>
		/// 増加スピードを設定.
		/// </summary>
		public void SetExSpeed(float value)
		{
			m_ExSpd = value;
		}

		/// <summary>
		/// 王冠数を設定.
		/// </summary>
		public void SetCrown(int crownNum)
		{
			// The sprite name comes from the crown count, so the icon changes along with the
			// number.
			appUIUtil.SetLabelText(m_CrownNum, crownNum.ToString());
			if (m_CrownSprite != null)
			{
				m_CrownSprite.spriteName = appUIUtil.GetCrownSpriteNameFromCrownNum(crownNum);
			}
		}

		/// <summary>
		/// ステータス表示のチャラのIDを取得.
		/// </summary>
		public int GetCharParamId()
		{
			// The id shown in the status view; OnShowStatusInRoom opens it for this slot.
			return m_DataIcon != null ? m_DataIcon.paramId : 0;
		}

		/// <summary>
		/// 名前を取得.
		/// </summary>
		public string GetName()
		{
			return m_Name != null ? m_Name.text : string.Empty;
		}

		/// <summary>
		/// 体力を取得.
		/// </summary>
		public float GetLife()
		{
			// Life is read back by parsing the displayed text, so it is 0 when the label is
			// missing or its text is not a number.
			if (m_Life == null) { return 0f; }

			float life;
			if (!float.TryParse(m_Life.text, out life)) { return 0f; }

			return life;
		}

		// レベルを取得.
		public int GetLevel()
		{
			return m_Level;
		}

		// 運を取得.
		public int GetLuck()
		{
			return m_Luck;
		}

		/// <summary>
		/// ボーナス運を取得.
		/// </summary>
		public int GetBonusLuck()
		{
			return m_BonusLuck;
		}

		/// <summary>
		/// 追加運を取得.
		/// </summary>
		public int GetExtLuck()
		{
			return m_ExtLuck;
		}

		/// <summary>
		/// 増加HPを取得.
		/// </summary>
		public float GetExHp()
		{
			return m_ExHP;
		}

		/// <summary>
		/// 増加攻撃を取得.
		/// </summary>
		public float GetExAttack()
		{
			return m_ExAtk;
		}

		/// <summary>
		/// 増加スピードを取得.
		/// </summary>
		public float GetExSpeed()
		{
			return m_ExSpd;
		}
	}

    /// <summary>
    /// Skips null, invalid and friend members, then sorts the rest by luck plus extendLuck, highest
    /// first, and returns the top one. For example A (80+10=90) and B (95+0=95) give B. List.Sort
    /// is not stable, so which of several tied members wins is not fixed.
    /// </summary>
    private static appTeamPlayer.Desc.Param GetTeamLuckUnit(appTeamPlayer.Desc desc)
    {
        if (desc == null)
        {
            return null;
        }

        List<appTeamPlayer.Desc.Param> paramList = new List<appTeamPlayer.Desc.Param>();
        // Only the first GetValidMemberCount indices are scanned; any later entries are ignored.
        for (int i = 0, memberNum = desc.GetValidMemberCount(); i < memberNum; ++i)
        {
            appTeamPlayer.Desc.Param param = desc.GetParam(i);
            if (param == null || !param.isValid || param.isFriend)
            {
                continue;
            }
            paramList.Add(param);
        }

        if (paramList.Count <= 0)
        {
            return null;
        }

        paramList.Sort((a, b) =>
        {
            int aLuck = a.luck + a.extendLuck;
            int bLuck = b.luck + b.extendLuck;
            return bLuck.CompareTo(aLuck);
        });

        return paramList[0];
    }

	/// <summary>
	/// フェーズ変更.
	/// </summary>
	private void SetPhase(Phase phase)
	{
		// Resetting the machine's time and proc makes every timeout, such as 20 seconds in connect
		// or 30 seconds before re-publishing, and every proc sub-step count from this phase
		// change. The direct m_Phase assignments in OnRoom and StateMainLobby_Main skip this
		// reset.
		m_Phase = phase;
		m_State.time = 0f;
		m_State.proc = 0;
	}

	/// <summary>
	/// フェーズ取得.
	/// </summary>
	private Phase GetPhase()
	{
		return m_Phase;
	}

	/// <summary>
	/// Built in ObjectsInitialize only when both button containers exist; Release releases it last
	/// before the base release.
	/// </summary>
	private UIQuestMulti m_UI;

	// UIの生成が終わっているかどうか
	private bool m_IsCreated = false;

	// ルームを開いている
	private bool m_IsRoomOpen = false;

	// コンストラクタ.
	public appHomeQuestMultiView(string id, ViewMode mode) : base(id){ m_Mode = mode; }

	/// <summary>
	/// This flag is static, so it outlives the view. Initialize and OnTouchReturn set it true,
	/// while joining a room or StartGame sets it false. Release tears down Photon and the loading
	/// window only while it is true.
	/// </summary>
	private static bool m_IsCanceled = true;			// キャンセルしているか
	public static bool IsCancel	{ get{ return m_IsCanceled; } set{ m_IsCanceled = value; } }

	/// <summary>
	/// 初期化.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// The event table is sized by TouchEvent.MAX, and every handler is registered in group 0.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.RETURN_FROM_LOBBY, OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.RETRY, OnRetry);
		touchEvent.SetProcess(0, TouchEvent.ROOM, OnRoom);
		touchEvent.SetProcess(0, TouchEvent.SHOW_STATUS_IN_LOBBY, OnShowStatusInLobby);
		touchEvent.SetProcess(0, TouchEvent.SHOW_STATUS_IN_ROOM, OnShowStatusInRoom);
		touchEvent.SetProcess(0, TouchEvent.RETURN_FROM_ROOM, OnReturnFromRoom);
		touchEvent.SetProcess(0, TouchEvent.TOGAME, OnToGame);

		// States are registered by name for RequestState. openLobby, openRoom, joinLobby and
		// joinRoom have no End method.
		m_State.AddState("connect", new sysStateMachine.StateMethod(StateConnect_Begin), new sysStateMachine.StateMethod(StateConnect_Main), new sysStateMachine.StateMethod(StateConnect_End));
		m_State.AddState("disconnect", new sysStateMachine.StateMethod(StateDisconnect_Begin), new sysStateMachine.StateMethod(StateDisconnect_Main), new sysStateMachine.StateMethod(StateDisconnect_End));
		m_State.AddState("openLobby", new sysStateMachine.StateMethod(StateOpenLobby_Begin), new sysStateMachine.StateMethod(StateOpenLobby_Main));
		m_State.AddState("mainLobby", new sysStateMachine.StateMethod(StateMainLobby_Begin), new sysStateMachine.StateMethod(StateMainLobby_Main), new sysStateMachine.StateMethod(StateMainLobby_End));
		m_State.AddState("closeLobby", new sysStateMachine.StateMethod(StateCloseLobby_Begin), new sysStateMachine.StateMethod(StateCloseLobby_Main), new sysStateMachine.StateMethod(StateCloseLobby_End));
		m_State.AddState("openRoom", new sysStateMachine.StateMethod(StateOpenRoom_Begin), new sysStateMachine.StateMethod(StateOpenRoom_Main));
		m_State.AddState("mainRoom", new sysStateMachine.StateMethod(StateMainRoom_Begin), new sysStateMachine.StateMethod(StateMainRoom_Main), new sysStateMachine.StateMethod(StateMainRoom_End));
		m_State.AddState("closeRoom", new sysStateMachine.StateMethod(StateCloseRoom_Begin), new sysStateMachine.StateMethod(StateCloseRoom_Main), new sysStateMachine.StateMethod(StateCloseRoom_End));
		m_State.AddState("joinLobby", new sysStateMachine.StateMethod(StateJoinLobby_Begin), new sysStateMachine.StateMethod(StateJoinLobby_Main));
		m_State.AddState("joinRoom", new sysStateMachine.StateMethod(StateJoinRoom_Begin), new sysStateMachine.StateMethod(StateJoinRoom_Main));

		// Every new instance starts as canceled until the player commits to a room or the game.
		m_IsCanceled = true;
	}

	/// <summary>
	/// オブジェクトの初期化.
	/// </summary>
	private void ObjectsInitialize()
	{
		// Nothing is built unless both prefabs produced containers.
		if (m_BtnContainerRoom != null && m_BtnContainerLobby != null)
		{
			m_UI = new UIQuestMulti(m_BtnContainerLobby.RootObject, m_BtnContainerRoom.RootObject);

			// Both panels show the passcode saved in player prefs; SetPassword hides the block
			// when it is disabled.
			m_UI.Lobby.SetPassword(appPlayerPrefs.multiRoomPassEnable, appPlayerPrefs.multiRoomPasscode);
			m_UI.Lobby.SetPlayersNum(0);
			if (m_OpenCloseLobby != null)
			{
				// Clearing the flag makes LobbyRefresh treat the display as "rooms present", so
				// the first empty list plays the NONE_ANIM_OPEN group.
				m_PrevNoneFlag = false;
				m_OpenCloseLobby.Open((int) NONE_ANIM_CLOSE);
			}
			m_UI.Room.SetPassword(appPlayerPrefs.multiRoomPassEnable, appPlayerPrefs.multiRoomPasscode);

			// Both panels start hidden; LOBY_OEPN shows the lobby and StateOpenRoom_Begin shows
			// the room.
			m_BtnContainerLobby.RootObject.SetActive(false);
			m_BtnContainerRoom.RootObject.SetActive(false);

			GameObject startButton = GameObjectUtil.FindChildAll(m_BtnContainerRoom.RootObject, "Btn_Start", true);
			if (startButton != null)
			{
				// Only a host gets the start button, which RoomRefresh then enables once more than
				// one player is present.
				startButton.SetActive(m_Mode == ViewMode.HOST);
			}

			m_BtnRetry = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainerLobby.RootObject, "Btn_Retry");
		}
	}

	/// <summary>
	/// イベント登録.
	/// </summary>
	private void BindEvent()
	{
		// Handlers are looked up by the events registered in Initialize; the button names must
		// exist in the lobby prefab.
		m_BtnContainerLobby.BindButtonToEvent("Btn_Return", TouchEvent.RETURN_FROM_LOBBY);
		m_BtnContainerLobby.BindButtonToEvent("Btn_Retry", TouchEvent.RETRY);
		// Only Room01–Room06 are bound. Each stores its zero-based index in the holder, which
		// OnRoom (tap) and OnShowStatusInLobby (hold) read back as "index".
		for (int i = 0; i < 6; ++i)
		{
			UIButton button = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainerLobby.RootObject, "Room" + (i + 1).ToString("00"));
			if (button != null)
			{
				NGUIButtonHoldExtention holder = m_BtnContainerLobby.BindHoldButtonToEvent(button, TouchEvent.ROOM);
				if (holder != null)
				{
					holder.values.SetField("index", i);
					holder.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS_IN_LOBBY);
				}
			}
		}

		m_BtnContainerRoom.BindButtonToEvent("Btn_Return", TouchEvent.RETURN_FROM_ROOM);
		m_BtnContainerRoom.BindButtonToEvent("Btn_Start", TouchEvent.TOGAME);
		// Room slots Player01–Player03 map tap and hold to the same status event, with the same
		// "index" field.
		for (int i = 0; i < 3; ++i)
		{
			UIButton button = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainerRoom.RootObject, "Player" + (i + 1).ToString("00"));
			if (button != null)
			{
				NGUIButtonHoldExtention holder = m_BtnContainerRoom.BindHoldButtonToEvent(button, TouchEvent.SHOW_STATUS_IN_ROOM);
				if (holder != null)
				{
					holder.values.SetField("index", i);
					holder.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS_IN_ROOM);
				}
			}
		}
	}

	/// <summary>
	/// UIの更新.
	/// </summary>
	public override void Update()
	{
		// The base update runs first, then the slot icons tick, then the retry cooldown.
		base.Update();

		if (m_UI != null) { m_UI.Update(); }

		// The elapsed time grows only while the button is disabled, and it is compared before the
		// delta is added.
		if ((m_BtnRetry != null) && (!m_BtnRetry.isEnabled))
		{
			if (m_RetryElapsedTime > RETRY_DISABLE_TIME)
			{
				m_BtnRetry.isEnabled = true;
			}
			m_RetryElapsedTime += sysTimerManager.DeltaTime;
		}
	}

	/// <summary>
	/// バックグラウンドの更新.
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();

		// The state machine is ticked here with true; Update does not tick it.
		if (m_State != null) { m_State.Update(true); }

		if (m_UI != null) { m_UI.Update(); }

		if ((m_BtnRetry != null) && (!m_BtnRetry.isEnabled))
		{
			if (m_RetryElapsedTime > RETRY_DISABLE_TIME)
			{
				m_BtnRetry.isEnabled = true;
			}
			m_RetryElapsedTime += sysTimerManager.DeltaTime;
		}
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public override void Release()
	{
		// A location lookup still running is released even if the view closes during LOAD_GPS.
		if (m_Location != null)
		{
			m_Location.Release();
			m_Location = null;
		}

		if (m_BtnContainerLobby != null)
		{
			m_BtnContainerLobby.Release();
			m_BtnContainerLobby = null;
		}

		if (m_BtnContainerRoom != null)
		{
			m_BtnContainerRoom.Release();
			m_BtnContainerRoom = null;
		}

		// A cancel removes this player from the team, leaves the room, destroys a manager this
		// view created and closes the loading window. After a join or StartGame the flag is false
		// and the connection is kept for what follows.
		if (m_IsCanceled)
		{
			if (appPhotonManager.HasInstance())
			{
				// 一応部屋にいるかもしれないので抜ける
				appPhoton net = appPhotonManager.instance.GetNetwork();
				if (net != null)
				{
					Player player = appPhotonManager.instance.GetPlayer();
					if (player != null)
					{
						// The team removal is sent before OpLeaveRoom so the room's team
						// description drops this player.
						appPhotonManager.instance.Send_RemoveTeamMember(player.ID);
					}
					net.OpLeaveRoom();
				}
				appPhotonManager.instance.LeaveRoom();
			}

			// 作っていたら殺す
			if (m_IsCreated)
			{
				// m_IsCreated is set where this view creates the Photon manager (LOAD_APIHOST_WAIT
				// and CONNECT), so a manager created elsewhere is left alone.
				appPhotonManager.DestroyInstance();
			}
			if (NGUILoading.HasInstance()) { NGUILoading.Destroy(); }
		}

		if (m_UI != null)
		{
			m_UI.Release();
			m_UI = null;
		}

		base.Release();

		// The icon atlas loaded in StateLoad_Begin is unloaded after the base release.
		appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
	}

	/// <summary>
	/// ロード処理.
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The word atlas suffix is fixed to "_ja".
		string languageStr = "_ja";
		appUIAtlasContainer.instance.AtlasLoad("atlas_word" + languageStr, true);
		appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);

		// リソースリク
		m_Requests.Add("multiLobby", appAsset.loader.LoadBuiltin(true, LOBBY_PREFAB_PATH));
		m_Requests.Add("multiRoom", appAsset.loader.LoadBuiltin(true, ROOM_PREFAB_PATH));

		// Loading always begins with the friend API phase, which skips itself when callFriendApi
		// is false.
		SetPhase(Phase.CALL_FRIEND_API);
	}

	/// <summary>
	/// ロード処理.
	/// </summary>
	protected override void StateLoad_Main(sysStateMachine state)
	{
		switch (m_Phase)
		{
			// フレンド呼び出し.
			case Phase.CALL_FRIEND_API:
				// proc 0 sends the request and moves to proc 10, which has no case. From then on
				// the phase changes only from the callbacks, and both error and success continue
				// to LOAD_GPS.
				switch (state.proc)
				{
					case 0:
						if (appPlayerPrefs.callFriendApi)
						{ 
							appNetElm_FriendList netElm = new appNetElm_FriendList();
							if (netElm != null)
							{
								// Success stores the buddy friends and the received requests, and
								// clears callFriendApi so later openings skip this call.
								netElm.OnCnctEnd = () =>
								{
									// ローディング削除
									if (NGUILoading.HasInstance()) { NGUILoading.Destroy(); }
								};
								netElm.OnError = (appNetworkElement elm) =>
								{
									SetPhase(Phase.LOAD_GPS);
								};
								netElm.OnSuccess = (appNetworkElement elm) =>
								{
									appNetElm_FriendList.Response resp = netElm.GetResponse<appNetElm_FriendList.Response>();
									if (resp != null)
									{
										appPlayerPrefs.SetBuddyFriend(resp.friend_list, true);
										appPlayerPrefs.receivedFriendDatas = resp.received_friend_request_list; // 受取待ちタイプをセット
									}
									appPlayerPrefs.callFriendApi = false;
									SetPhase(Phase.LOAD_GPS);
								};
							}

							// The loading window is created after the handlers are attached and
							// before the request is queued.
							if (!NGUILoading.HasInstance())
							{
								NGUILoading.Create("connecting", true);
							}

							appNetwork.instance.RequestAdd(netElm);
							state.proc = 10;
						}
						else
						{
							SetPhase(Phase.LOAD_GPS);
						}
						break;
				}
				break;

			// GPS読み取り.
			case Phase.LOAD_GPS:
				switch (state.proc)
				{
					// GPS読み込み.
					case 0:
						// With GPS off, proc 999 has no case, so loading waits for the dialog. Its
						// OK button jumps to proc 100 and skips the location lookup, leaving
						// m_LocationPos at zero.
						if (!sysLocation.isGPSEnable)
						{
							state.proc = 999;

							appSystemWindow.CreateErrorOk("gps_ok", null, () =>
							{
								state.proc = 100;
							}, "btnNext");
							return;
						}
						NGUILoading.Create("gpschk", true);

						// proc 10 calls Update on the location every frame until IsBusy turns
						// false.
						m_Location = new sysLocation();
						m_Location.Start();
						state.proc = 10;
						break;

					case 10:
						m_Location.Update();

						if (m_Location.IsBusy()) { return; }

						// The location is copied before the result is checked, so a failed lookup
						// still leaves whatever position it reported.
						m_LocationPos = m_Location.location;
						appDebugMenu.Log("location > " + m_LocationPos.x + ", " + m_LocationPos.y);

						// On failure an error dialog waits for OK before proc 20. Success goes to
						// 20 directly, and either way the location object is released.
						if (m_Location.result != sysLocation.Result.Success)
						{
							state.proc = 999;

							NGUILoading.DisactivateDestroy();

							appSystemWindow.CreateErrorOk("gps_ok", null, () =>
							{
								state.proc = 20;
							}, "btnNext");
						}
						else
						{
							NGUILoading.DisactivateDestroy();
							state.proc = 20;
						}

						m_Location.Release();
						m_Location = null;

						break;

					// proc 20 waits until DisactivateDestroy has actually removed the loading
					// window before moving to proc 100.
					case 20:
						// 一応ローディングを消す 処理を進める
						if (!NGUILoading.HasInstance())
						{
							state.proc = 100;
						}
						break;

					case 100:
						if (!NGUILoading.HasInstance()) { NGUILoading.Create("loading", false); }
						// Only a host asks the matching hosts API for a server. A guest skips to
						// asset loading, and its Photon manager is created later in CONNECT from
						// the room it picks.
						if (m_Mode != ViewMode.GUEST)
						{
							m_MatchingHosts = new appNetElm_MatchingHosts();
							appNetwork.instance.RequestAdd(m_MatchingHosts);
							// The error handler acts only when there is no common response. It
							// pops the view and parks loading in LOAD_IDLE; other errors leave
							// LOAD_APIHOST_WAIT polling.
							m_MatchingHosts.OnError = (appNetworkElement elm) =>
							{
								if (elm != null)
								{
									appNetworkElement.ResponseCommon resp = elm.GetResponse<appNetworkElement.ResponseCommon>();
									if (resp == null)
									{
										viewController.Pop();
										SetPhase(Phase.LOAD_IDLE);
									}
								}
							};

							// LOAD_APIHOST_WAIT polls m_MatchingHosts.IsSuccess every frame.
							SetPhase(Phase.LOAD_APIHOST_WAIT);
						}
						else
						{
							SetPhase(Phase.LOAD_LOADING);
						}
						break;
				}
				break;

			case Phase.LOAD_APIHOST_WAIT:
				{
					// まだ処理が終わってない
					if (!m_MatchingHosts.IsSuccess) { break; }

					// A successful call without a response body pops the view and parks loading.
					appNetElm_MatchingHosts.Response resp = m_MatchingHosts.GetResponse<appNetElm_MatchingHosts.Response>();
					// サーバーが見つからなかった
					if (resp == null)
					{
						viewController.Pop();
						SetPhase(Phase.LOAD_IDLE);
						return;
					}

					// 作り直し
					appPhotonManager.DestroyInstance();
					// Any existing manager is destroyed and a new one created for the returned
					// host under the player's name; m_IsCreated lets Release destroy it on cancel.
					appPhotonManager.CreateInstance(appPlayerPrefs.playerData.name, resp.host);
					m_IsCreated = true;

					SetPhase(Phase.LOAD_LOADING);
				}
				break;

			// UIロード.
			case Phase.LOAD_LOADING:
				// Both the atlas loads and the prefab requests from StateLoad_Begin must finish
				// first.
				if (appUIAtlasContainer.instance.IsBusy()) { return; }
				if (m_Requests.IsBusy()) { return; }

				SetPhase(Phase.LOAD_SETUP);
				break;

			// ロード後.
			case Phase.LOAD_SETUP:
				// A missing request leaves its container null, in which case ObjectsInitialize
				// builds no UI.
				sysAssetLoader.RequestInfo info = m_Requests.Get("multiLobby");
				if (info != null)
				{
					m_BtnContainerLobby = appUIUtil.SetupButtonContainer(info, GetId());
					m_OpenCloseLobby = new appUiOpenCloseController();
					m_OpenCloseLobby.Initialize(m_BtnContainerLobby.RootObject);
				}
				info = m_Requests.Get("multiRoom");
				if (info != null)
				{
					m_BtnContainerRoom = appUIUtil.SetupButtonContainer(info, GetId());
					m_OpenCloseRoom = new appUiOpenCloseController();
					m_OpenCloseRoom.Initialize(m_BtnContainerRoom.RootObject);
				}

				// The slot buttons are bound while the lobby and room are still shown: ObjectsInitialize
				// hides them, and a hidden slot is neither found nor gets its hold component woken.
				BindEvent();
				ObjectsInitialize();

				SetPhase(Phase.LOAD_UIWAIT);
				break;

			case Phase.LOAD_UIWAIT:
			{
				// Icons only finish while Update ticks them, so the base load step, and with it
				// the move to open, runs only after every slot icon is ready.
				m_UI.Update();
				if (m_UI.IsIconSetuped())
				{
					// 最後に普通の処理を
					base.StateLoad_Main(state);
				}
			}
				break;
		}
	}

	/// <summary>
	/// ロード後処理.
	/// </summary>
	protected override void StateLoad_End(sysStateMachine state)
	{

	}

	/// <summary>
	/// 接続処理開始.
	/// </summary>
	protected void StateConnect_Begin(sysStateMachine state)
	{
		// Reached only from closeLobby after a guest picks a room.
		SetPhase(Phase.CONNECT);
	}

	/// <summary>
	/// 接続中.
	/// </summary>
	protected void StateConnect_Main(sysStateMachine state)
	{
		switch (m_Phase)
		{
			// The manager is rebuilt against the server parsed from the tapped slot's key.
			case Phase.CONNECT:
				// 作り直し
				appPhotonManager.DestroyInstance();
				appPhotonManager.CreateInstance(appPlayerPrefs.playerData.name, m_MasterServer);
				m_IsCreated = true;

				SetPhase(Phase.CONNECT_WAIT);
				break;

			case Phase.CONNECT_WAIT:
				// A missing or errored manager, or more than 20 seconds without joining the lobby,
				// pushes the error view; OnPhotonErrorCallback then decides where to go.
				if (appPhotonManager.instance == null || appPhotonManager.IsError())
				{
					appDebugMenu.LogWarning("join lobby failed");
					viewController.Push(
						"disconnect",
						new appPhotonErrorView("disconnect",
											   appPhotonErrorView.ErrorCode.FAILED,
												OnPhotonErrorCallback));
					return;
				}
				if (state.time > 20f)
				{
					appDebugMenu.LogWarning("join lobby failed");
					viewController.Push(
						"disconnect",
						new appPhotonErrorView("disconnect",
											   appPhotonErrorView.ErrorCode.FAILED,
												OnPhotonErrorCallback));
					return;
				}
				// Once in the lobby, the room's info is checked before joining. Closed, hidden,
				// full, missing or version-mismatched rooms show their specific error instead.
				if (appPhotonManager.instance.IsJoinedLobby())
				{
					appPhotonErrorView.ErrorCode error = IsValidRoom(appPhotonManager.instance.GetRoomInfo(m_RoomName));
					if (error != appPhotonErrorView.ErrorCode.NONE)
					{
						appDebugMenu.LogWarning("join room");
						viewController.Push(
							"disconnect",
							new appPhotonErrorView("disconnect",
												   error,
													OnPhotonErrorCallback));
						return;
					}

					appPhotonManager.instance.JoinRoom(m_RoomName);
					state.RequestState("joinRoom");
				}

				break;
		}
	}

	/// <summary>
	/// 接続中まで場終了.
	/// </summary>
	protected void StateConnect_End(sysStateMachine state)
	{
		
	}

	/// <summary>
	/// 切断処理開始.
	/// </summary>
	protected void StateDisconnect_Begin(sysStateMachine state)
	{
		SetPhase(Phase.DISCONNECT);
	}

	/// <summary>
	/// 切断中.
	/// </summary>
	protected void StateDisconnect_Main(sysStateMachine state)
	{
		switch (m_Phase)
		{
			case Phase.DISCONNECT:
				// The manager is destroyed, and on the next tick the disconnect state reopens the
				// lobby, which fetches a fresh room list.
				appPhotonManager.DestroyInstance();
				SetPhase(Phase.DISCONNECT_WAIT);
				break;

			case Phase.DISCONNECT_WAIT:
				state.RequestState("openLobby");
				break;
		}
	}

	/// <summary>
	/// 接続中まで場終了.
	/// </summary>
	protected void StateDisconnect_End(sysStateMachine state)
	{
		
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		base.StateOpen_Begin(state);
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// A host skips the lobby entirely and waits for Photon's lobby before creating its room.
		if (m_Mode == ViewMode.HOST)
		{
			state.RequestState("joinLobby");
		}else
		{
			state.RequestState("openLobby");
		}
	}
	
	/// <summary>
	/// 開始処理.
	/// </summary>
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	/// <summary>
	/// 閉じる処理開始.
	/// </summary>
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// 閉じる処理メイン.
	/// </summary>
	protected override void StateClose_Main(sysStateMachine state)
	{
		switch (state.proc)
		{
			case 0:
				// A host with a published room sends the close request once; clearing m_IsRoomOpen
				// keeps it from being sent twice.
				if (m_Mode == ViewMode.HOST)
				{
					if (!NGUILoading.HasInstance()) { NGUILoading.Create("loading", false); }

					if (m_IsRoomOpen)
					{
						m_MatchingClose = new appNetElm_MatchingClose();
						appNetwork.instance.RequestAdd((sysNetworkElement)m_MatchingClose);
						m_IsRoomOpen = false;
					}
				}
				state.proc = 10;
				break;

			case 10:
				// Only a pending close request holds this step up. The matching requests are then
				// cleared so a later open starts with a fresh Register, and proc 999 stops further
				// passes.
				bool isWaited = true;

				if (m_MatchingClose != null && !m_MatchingClose.IsSuccess) { isWaited = false; }

				if (isWaited)
				{
					NGUILoading.DisactivateDestroy();

					m_MatchingRegister = null;
					m_MatchingSustain = null;
					m_MatchingClose = null;

					state.RequestState("idle");
					state.proc = 999;
				}
				break;
		}
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
	}

	/// <summary>
	/// ルームに接続処理開始.
	/// </summary>
	private void StateJoinLobby_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// ルームに接続中.
	/// </summary>
	private void StateJoinLobby_Main(sysStateMachine state)
	{
		// On error or after 20 seconds, the error view's callback sends the player back to the
		// quest screens rather than into the lobby.
		if (appPhotonManager.instance == null || appPhotonManager.IsError())
		{
			appDebugMenu.LogWarning("join lobby failed");
			viewController.Push(
				"disconnect",
				new appPhotonErrorView("disconnect",
									   appPhotonErrorView.ErrorCode.FAILED,
										delegate(appPhotonErrorView view)
										{
											OnTouchReturn(null);
										}));
			return;
		}
		if (state.time > 20f)
		{
			appDebugMenu.LogWarning("join lobby failed");
			viewController.Push(
				"disconnect",
				new appPhotonErrorView("disconnect",
									   appPhotonErrorView.ErrorCode.FAILED,
										delegate(appPhotonErrorView view)
										{
											OnTouchReturn(null);
										}));
			return;
		}

		// Hosts go on to create their room. The guest branch reopens the lobby, although
		// StateOpen_Main sends guests there directly.
		if (appPhotonManager.instance.IsJoinedLobby())
		{
			if (m_Mode == ViewMode.HOST)
			{
				state.RequestState("joinRoom");
			}else
			{
				state.RequestState("openLobby");
			}
		}
	}

	/// <summary>
	/// True while the lobby shows its "no rooms" animation; LobbyRefresh plays the open or close
	/// group only when this value changes.
	/// </summary>
	private bool m_PrevNoneFlag = false;

	/// <summary>
	/// ロビー開く処理開始.
	/// </summary>
	private void StateOpenLobby_Begin(sysStateMachine state)
	{
		// ローディング表示
		if (!NGUILoading.HasInstance()) { NGUILoading.Create("loading", false); }

		// Every lobby open starts from the room list API; OnRetry and the disconnect state come
		// through here too.
		SetPhase(Phase.LOBY_APIROOMLIST);

		// 部屋のオープン
		NGUITweenList.Group group = m_OpenCloseLobby.TweenList.GetGroup(3);
		if (group != null) { group.Play(true); }
	}

	/// <summary>
	/// ロビー開く処理メイン.
	/// </summary>
	private void StateOpenLobby_Main(sysStateMachine state)
	{
		switch (m_Phase)
		{
			case Phase.LOBY_APIROOMLIST:
				// マッチング情報を取得
				appNetElm_MatchingLists.Request req = new appNetElm_MatchingLists.Request();
				// Location x goes out as latitude and y as longitude; both are zero when GPS was
				// skipped.
				req.latitude = m_LocationPos.x;
				req.longitude = m_LocationPos.y;
				// A passcode is sent only when enabled and non-negative, padded to three digits;
				// 42 becomes "042", otherwise the string is empty.
				req.passcode = appPlayerPrefs.multiRoomPassEnable && appPlayerPrefs.multiRoomPasscode >= 0 ? appPlayerPrefs.multiRoomPasscode.ToString("000") : string.Empty;
				m_MatchingList = new appNetElm_MatchingLists(req);
				appNetwork.instance.RequestAdd(m_MatchingList);
				// On error the loading window is removed and the lobby opens or returns to main
				// without a refresh, so slots keep their previous content.
				m_MatchingList.OnErrBegin = () =>
				{
					if (NGUILoading.HasInstance()) { NGUILoading.DisactivateDestroy(); }
				};
				m_MatchingList.OnError = (appNetworkElement elm) =>
				{
					if (m_OpenCloseLobby.IsOpened)
					{
						state.RequestState("mainLobby");
					}
					else
					{
						SetPhase(Phase.LOBY_OEPN);
					}
				};

				// LOBY_APIROOMLIST_WAIT polls IsSuccess on the next ticks.
				SetPhase(Phase.LOBY_APIROOMLIST_WAIT);

				break;
			
			case Phase.LOBY_APIROOMLIST_WAIT:
				// まだ処理が終わってない
				if (!m_MatchingList.IsSuccess) { break; }

				// A successful call without a response pops the view and parks the lobby in
				// LOBY_IDLE.
				appNetElm_MatchingLists.Response resp = m_MatchingList.GetResponse<appNetElm_MatchingLists.Response>();
				// サーバーが見つからなかった
				if (resp == null)
				{
					viewController.Pop();
					SetPhase(Phase.LOBY_IDLE);
					return;
				}

				// The slots are filled before the panel opens, so the first frame shows the new
				// list.
				LobbyRefresh();

				// オープン済みだった場合はメインへ
				if (m_OpenCloseLobby.IsOpened)
				{
					// When refreshing an already open lobby (retry or after disconnect), it goes
					// straight back to main without replaying the open animation.
					state.RequestState("mainLobby");
				}
				else
				{
					SetPhase(Phase.LOBY_OEPN);
				}
				break;

			case Phase.LOBY_OEPN:
				if (m_OpenCloseLobby.IsOpened)
				{
					state.RequestState("mainLobby");
				}
				else
				{
					// proc makes the panel activate and Open run only once; later ticks just poll
					// IsOpened.
					if (state.proc == 0)
					{
						++state.proc;

						// ボタン有効に(有効にして1フレーム描画が起きなければダメみたい)
						m_BtnContainerLobby.RootObject.SetActive(true);
						m_OpenCloseLobby.Open();
					}
				}
				break;
		}
	}

	/// <summary>
	/// ロビーメイン処理開始.
	/// </summary>
	private void StateMainLobby_Begin(sysStateMachine state)
	{
		// Input is enabled only while the lobby is in main; StateMainLobby_End disables it again.
		OnInputEnable();
		if (NGUILoading.HasInstance()) { NGUILoading.DisactivateDestroy(); }
	}

	/// <summary>
	/// ロビーメイン処理中.
	/// </summary>
	private void StateMainLobby_Main(sysStateMachine state)
	{
        // 日付が変わってたら、トップからやり直し
        if (appPlayerPrefs.IsPassNewDay())
        {
            // On a day change the title scene is pushed, and every tick keeps returning here after
            // that.
            if (sysSceneManager.HasInstance() && sysSceneManager.instance.current != null)
            {
                sysSceneManager.instance.current.PushScene("title");
            }
            return;
        }

        switch (m_Phase)
		{
			case Phase.LOBY_IDLE:
				// とりあえずなし
				break;

			case Phase.LOBY_CONFIRM_JOIN_ROOM:
				// Once the beginner window has closed, YES commits to the room like a normal tap.
				// Anything else sets LOBY_IDLE directly without resetting the state timer.
				if (m_BeginnerMultiWindow != null && m_BeginnerMultiWindow.isClosed)
				{
					if (m_BeginnerMultiWindow.touchedEventOffset == BEGINNER_CONFIRM_YES)
					{
						NGUILoading.Create("loading", false);
						state.RequestState("closeLobby");
						m_IsCanceled = false;
					}
					else
					{
						appDebugMenu.LogWarning("back loby idle");
						m_Phase = Phase.LOBY_IDLE;
					}
				}

				break;
		}
	}

	/// <summary>
	/// ロビーメイン処理終了.
	/// </summary>
	private void StateMainLobby_End(sysStateMachine state)
	{
		OnInputDisable();
	}

	/// <summary>
	/// ロビー閉じる処理開始.
	/// </summary>
	private void StateCloseLobby_Begin(sysStateMachine state)
	{
		// StateCloseLobby_Main waits for IsClosed before moving on to connect.
		m_OpenCloseLobby.Close();
	}

	/// <summary>
	/// ロビー閉じる処理メイン.
	/// </summary>
	private void StateCloseLobby_Main(sysStateMachine state)
	{
		// The connect state starts only after the close tween has finished.
		if (m_OpenCloseLobby.IsClosed)
		{
			state.RequestState("connect");
		}
	}

	/// <summary>
	/// ロビー閉じる処理終了.
	/// </summary>
	private void StateCloseLobby_End(sysStateMachine state)
	{
		// The lobby root is hidden once the closing animation is done.
		m_BtnContainerLobby.RootObject.SetActive(false);
	}

	/// <summary>
	/// ルームに接続処理開始.
	/// </summary>
	private void StateJoinRoom_Begin(sysStateMachine state)
	{
		// ホストじゃない場合は、ルームを作らない
		if (m_Mode == ViewMode.HOST)
		{
			// Only a host creates the room here, sized to PLAYER_MAX and with the saved passcode
			// when enabled; a guest has already joined in the connect state.
			if (appPlayerPrefs.multiRoomPassEnable)
			{
				appPhotonManager.instance.CreateRoom(appCommonParam.PLAYER_MAX, appPlayerPrefs.multiRoomPasscode);
			}
			else
			{
				appPhotonManager.instance.CreateRoom(appCommonParam.PLAYER_MAX);
			}
		}
	}

	/// <summary>
	/// ルームに接続中.
	/// </summary>
	private void StateJoinRoom_Main(sysStateMachine state)
	{
		// A guest reports failures as room-join failures, a host as plain failures.
		appPhotonErrorView.ErrorCode errorCode = appPhotonErrorView.ErrorCode.FAILED;
		if (m_Mode == ViewMode.GUEST)
		{
			errorCode = appPhotonErrorView.ErrorCode.FAILED_ROOM_JOIN;
		}

		// An errored or missing manager ends the join attempt at once.
		if (appPhotonManager.instance == null || appPhotonManager.IsError())
		{
			if (m_Mode == ViewMode.GUEST && appPhotonManager.instance != null)
			{
				// The room is checked only when the instance exists; otherwise the error view is
				// pushed with the default code.
				appPhotonErrorView.ErrorCode error = IsValidRoom(appPhotonManager.instance.GetRoomInfo(m_RoomName));
				if (error != appPhotonErrorView.ErrorCode.NONE)
				{
					errorCode = error;
				}
			}
			appDebugMenu.LogWarning("join room failed");
			viewController.Push(
				"disconnect",
				new appPhotonErrorView("disconnect",
									   errorCode,
										OnPhotonErrorCallback));
			return;
		}
		// A guest gives up after 5 seconds with no room object; either mode gives up after 20
		// seconds without joining.
		if (m_Mode == ViewMode.GUEST)
		{
			// もしも部屋がなかったら閉じる
			Room room = appPhotonManager.instance.GetRoom();
			if (room == null && state.time > 5f)
			{
				appDebugMenu.LogWarning("room not exist");
				viewController.Push(
					"disconnect",
					new appPhotonErrorView("disconnect",
										   errorCode,
											OnPhotonErrorCallback));
				return;
			}
		}
		if (state.time > 20f)
		{
			appDebugMenu.LogWarning("join room timeout");
			viewController.Push(
				"disconnect",
				new appPhotonErrorView("disconnect",
									   errorCode,
										OnPhotonErrorCallback));
			return;
		}

		// Once joined, the room panel opens.
		if (appPhotonManager.instance.IsJoined())
		{
			state.RequestState("openRoom");
		}
	}

    /// <summary>
    /// ルームオープン処理開始.
    /// </summary>
    private void StateOpenRoom_Begin(sysStateMachine state)
	{
		// The panel is shown before its open animation starts, and StateOpenRoom_Main waits for it
		// to be opened.
		m_BtnContainerRoom.RootObject.SetActive(true);
		m_OpenCloseRoom.Open();

		// クエストデータを確認
		if (m_Mode == ViewMode.HOST)
		{
			// A host reads the quest id from the shared value list to learn whether it is a
			// beginner quest.
			appStageParam.QuestData qdata = appStageParam.GetQuestData(appCommon.instance.valueList.GetFieldString("quest"));
			if (qdata != null)
			{
				appStageParam.Data param = qdata.GetData();
				if (param != null)
				{
					m_IsBeginnerMulti = param.GetType() == appCommonParam.StageType.BEGINNER_MULTI;
				}
			}
		}
		else if (m_Mode == ViewMode.GUEST)
		{
			// A beginner guest replaces the quest member setup with the fixed beginner characters
			// before the stats are summed below.
			if (m_IsBeginnerMulti)
			{
				appBeginnerMultiCharaData.SetMemberToQuestDesc();
			}
		}

		// The player's id, rank, troops, entry state, crowns and far flag are written to Photon
		// properties, which other clients' UIRoomPlayerInfo.Setup reads.
		Player player = appPhotonManager.instance.GetPlayer();
		if (player != null)
		{
			appPhotonUtil.SetCustomId(player, appPlayerPrefs.GetUuid());
			appPhotonUtil.SetUserId(player, appPlayerPrefs.GetUserId());
			appPhotonUtil.SetRank(player, appPlayerPrefs.playerData.rank);
			appPhotonUtil.SetTroops(player, appPlayerPrefs.GetUuid(), appCommon.instance.playerDesc);
            appPhotonUtil.SetState(player, appTeamPlayer.State.ENTRY);
            appPhotonUtil.SetCrownCnt(player, appPlayerPrefs.playerData.crown_cnt);
            appPhotonUtil.SetFarMatching(player, m_IsFar);

			// Life, per-attribute attack and speed are totals over the team; speed is later
			// averaged.
			float life = 0;
			float[] atk = new float[6];
			for (int i = 0; i < atk.Length; ++i) { atk[i] = 0; }
			float speed = 0;

			// 速さの平均用の人数
			int numTotalPower = 0;

			// 個々のキャラのデータの算出
			// メンバー人数はサーバーに送っているとは限らないため
			// 有効なメンバー数全部見る必要がある
			int memberNum = appCommon.instance.playerDesc.GetValidMemberCount();
			// Every valid member index is walked, because the team list on the server may hold
			// fewer members.
			for (int i = 0; i < memberNum; ++i)
			{
				appTeamPlayer.Desc.Param param = appCommon.instance.playerDesc.GetParam(i);
				if (param != null)
				{
					// Friends and beginner teams use master stats at their level plus extend
					// values scaled by 0.001 and truncated; an extendHp of 2500 adds (int)2.5,
					// which is 2. Own characters use saved stats plus realExt values without
					// scaling.
					if (param.isFriend || m_IsBeginnerMulti)
					{
						appCharaParam.Data data = appCharaParam.GetData(param.id);
						appCharaParam.Data.Param statusParam = data != null ? data.GetParam(param.lv) : null;
						life += statusParam != null ? statusParam.GetLife() : 0;
						life += (int)((float)param.extendHp * 0.001f);

						appCommonParam.AttrType attrType = (data != null) ? data.GetAttrType() : appCommonParam.AttrType.NONE;
						// Attack is added into the bucket of the character's attribute; without
						// master data it goes to AttrType.NONE.
						atk[(int)attrType] += statusParam != null ? statusParam.GetAtk() : 0;
						atk[(int)attrType] += (int)((float)param.extendAtk * 0.001f);

						speed += statusParam != null ? statusParam.GetMoveSpeed() : 0;
						speed += (int)((float)param.extendSpd * 0.001f);
                        ++numTotalPower;
					}
					else
					{
						// フレンドじゃない場合は
						appNetworkElement.DataChara netChara;
						if (appPlayerPrefs.TryGetCharaData(param.dataId, out netChara))
						{
							appCharaParam.Data.Param statusParam = netChara.param;
							if (statusParam != null)
							{
								life += statusParam.GetLife();
								life += netChara.realExtHp;

								appCommonParam.AttrType attrType = statusParam.GetAttrType();
								atk[(int)attrType] += statusParam.GetAtk();
								atk[(int)attrType] += netChara.realExtAtk;

								speed += statusParam.GetMoveSpeed();
								speed += netChara.realExtSpd;
                                ++numTotalPower;
							}
						}
					}
				}
			}
			appPhotonUtil.SetLifeMax(player, life);
			// Speed is the average over counted members, so a total of 300 over 3 gives 100. A
			// zero total sends 0 and never divides.
			appPhotonUtil.SetSpeed(player, speed > 0 ? (int)(speed / numTotalPower) : 0);
			for (int i = 0; i < atk.Length; ++i)
			{
				appPhotonUtil.SetAtkMax(player, atk[i], (appCommonParam.AttrType)i);
			}
		}

		// The first draw of the room slots happens as soon as the properties are set.
		RoomRefresh();
	}

	/// <summary>
	/// ルームオープン処理まで進行.
	/// </summary>
	private void StateOpenRoom_Main(sysStateMachine state)
	{
		// The same error code rule as in joinRoom applies while the panel opens.
		appPhotonErrorView.ErrorCode errorCode = appPhotonErrorView.ErrorCode.FAILED;
		if (m_Mode == ViewMode.GUEST)
		{
			errorCode = appPhotonErrorView.ErrorCode.FAILED_ROOM_JOIN;
		}

		if (appPhotonManager.instance == null || appPhotonManager.IsError())
		{
			appDebugMenu.LogWarning("photon error");
			viewController.Push(
				"disconnect",
				new appPhotonErrorView("disconnect",
									   errorCode,
										OnPhotonErrorCallback));
			return;
		}
		// The room must reach a present host and an open panel within 20 seconds, or the error
		// view is pushed.
		if (state.time > 20f)
		{
			appDebugMenu.LogWarning("open room timeout");
			viewController.Push(
				"disconnect",
				new appPhotonErrorView("disconnect",
									   errorCode,
									    OnPhotonErrorCallback));
			return;
		}

		// マスタークライアントの場合はメインに遷移: マスタークライアントが時間内に上がってこない場合ロビーに戻りたい.
		if (!appPhotonManager.IsRoomHost()) { return; }

		// 開き終わったらメインへ
		if (m_OpenCloseRoom.IsOpened)
		{
			// mainRoom starts only after the host is present in the room and the open tween has
			// finished.
			state.RequestState("mainRoom");
		}
	}

	/// <summary>
	/// ルームメイン処理開始.
	/// </summary>
	private void StateMainRoom_Begin(sysStateMachine state)
	{
		// The loading window stays until PhaseJoinedGameWait removes it.
		OnInputEnable();
		if (!NGUILoading.HasInstance()) { NGUILoading.Create("loading", false); }

		// Main starts at JOINED_ROOM. The API wait phases are checked before any Photon checks, so
		// a pending register or close request keeps being polled even while Photon reports errors.
		SetPhase(Phase.JOINED_ROOM);
	}

	/// <summary>
	/// ルームメイン処理中.
	/// </summary>
	private void StateMainRoom_Main(sysStateMachine state)
	{
		// APIの完了待ち
		if (		 m_Phase == Phase.JOINED_APIREGISTER_WAIT)	 { PhaseApiRegisterWait(); return; }
		else if (m_Phase == Phase.JOINED_APIREGISTERCLOSE_WAIT) { PhaseApiRegisterCloseWait(); return; }

		// 異常な状態なら戻る
		if (appPhotonManager.instance == null || appPhotonManager.IsError())
		{
			// Reached only outside the API wait phases, on every tick.
			appDebugMenu.LogWarning("photon error");
			viewController.Push(
				"disconnect",
				new appPhotonErrorView("disconnect",
									   appPhotonErrorView.ErrorCode.FAILED,
										OnPhotonErrorCallback));
			return;
		}

		// ホストが抜けていたら戻る
		if (!appPhotonManager.IsRoomHost())
		{
			appDebugMenu.LogWarning("host not exist");
			// A host sees a generic failure; a guest sees that the host disconnected.
			if (m_Mode == ViewMode.HOST)
			{
				viewController.Push("disconnect",
								new appPhotonErrorView("disconnect",
													   appPhotonErrorView.ErrorCode.FAILED,
														OnPhotonErrorCallback));
			}
			else
			{
				viewController.Push("disconnect",
									new appPhotonErrorView("disconnect",
														   appPhotonErrorView.ErrorCode.DISCONNECT_HOST,
															OnPhotonErrorCallback));
			}
			return;
		}

		// プレイヤーが存在しなかったら戻る
		Player player = appPhotonManager.instance.GetPlayer();
		if (player == null)
		{
			appDebugMenu.LogWarning("player null");
			// Without a player object, the master client gets the error view and others just pop
			// back.
			if (appPhotonManager.instance.IsMasterClient())
			{
				viewController.Push("disconnect",
									new appPhotonErrorView("disconnect",
														   appPhotonErrorView.ErrorCode.FAILED,
															OnPhotonErrorCallback));
			}
			else
			{
				viewController.Pop();
			}
			return;
		}

		// 部屋が見つからなかったら戻る
		Room room = appPhotonManager.instance.GetRoom();
		// A missing room, or having fallen back to Photon's lobby, pops the view.
		if (room == null || appPhotonManager.instance.IsJoinedLobby()) { viewController.Pop(); return; }

		// 状態を判断.
		if (appPhotonManager.instance.GetClientState() == ClientState.Joined)
		{
			// Phase handlers run only while the client state is Joined. Each returns false to skip
			// this tick's refresh check.
			bool result = false;

			switch (m_Phase)
			{
				// ルームに入った直後.
				case Phase.JOINED_ROOM:
					result = PhaseJoinedRoom(player, room);
					if (!result) { return; }
					break;

				// ルームに入った後.
				case Phase.JOINED_ROOM_WAIT:
					result = PhaseJoinedRoomWait(player, room);
					if (!result) { return; }
					break;

				case Phase.JOINED_APIREGISTER:
					result = PhaseApiRegister(player, room);
					if (!result) { return; }
					break;

				case Phase.JOINED_APIREGISTERCLOSE:
					result = PhaseApiRegisterClose(player, room);
					if (!result) { return; }
					break;

				case Phase.JOINED_GAME_WAIT:
                    // 日付が変わってたら、トップからやり直し
                    if (appPlayerPrefs.IsPassNewDay())
                    {
                        if (sysSceneManager.HasInstance() && sysSceneManager.instance.current != null)
                        {
                            sysSceneManager.instance.current.PushScene("title");
                        }
                        return;
                    }
                    appCommonWindowView currentView = viewController.GetCurrentView<appCommonWindowView>();
					// A membership refresh since the last tick closes a pending "checkStart"
					// confirm once; m_IsCloseForce is then cleared either way.
					if (currentView != null && currentView.GetId() == "checkStart" && m_IsCloseForce) { viewController.Pop(); }
					m_IsCloseForce = false;
					result = PhaseJoinedGameWait(player, room);
					if (!result) { return; }
					break;
					
				case Phase.GAME_START_WAIT:
					result = PhaseGameStartWait(player, room);
					if (!result) { return; }
					break;
			}
		}

		// A refresh runs whenever the team description's hash differs from the one stored by the
		// last RoomRefresh.
		if (IsNeedRefresh())
		{
			RoomRefresh();
		}
	}

	/// <summary>
	/// ルームメイン処理終了.
	/// </summary>
	private void StateMainRoom_End(sysStateMachine state)
	{
		// Leaving mainRoom always leaves the Photon room, so closeRoom and the error paths run
		// outside it.
		OnInputDisable();

		appPhotonManager.instance.LeaveRoom();
	}

	/// <summary>
	/// ルームに入った直後の処理.
	/// </summary>
	private bool PhaseJoinedRoom(Player player, Room room)
	{
		// クライアントは自分のタームにを設定した後は何かされない限りはもう変えない
		if (appPhotonManager.instance.IsMasterClient())
		{
			// The master client adds itself to team 0 at once. Other clients wait until the team
			// description has at least one entry and then auto-join a team.
			appPhotonManager.instance.Send_AddTeamMember(0, player.ID);
			
			SetPhase(Phase.JOINED_ROOM_WAIT);
		}
		else
		{
			appTeam.Desc desc = appPhotonUtil.GetTeamDesc(room);
			if (desc != null && desc.list.Count > 0)
			{
				appPhotonManager.instance.Send_AddTeamMemberAuto(player.ID);

				SetPhase(Phase.JOINED_ROOM_WAIT);
			}
		}

		return true;
	}

	/// <summary>
	/// ルームに入ってるかの確認許可.
	/// </summary>
	private bool PhaseJoinedRoomWait(Player player, Room room)
	{
		appTeam.Desc desc = appPhotonUtil.GetTeamDesc(room);
		// Once this player is in the team, a host moves on to publishing and a guest to waiting
		// for the game.
		if (desc != null && desc.GetParamFromPlayerId(player.ID, appPlayerPrefs.GetUserId()) != null)
		{
			if (m_Mode == ViewMode.HOST)
			{
				SetPhase(Phase.JOINED_APIREGISTER);
			}
			else
			{
				SetPhase(Phase.JOINED_GAME_WAIT);
			}
		}
		// 15秒たっても、入室出来ていない場合は失敗.
		if (state.time >= 15f)
		{
			// マスタークライアントの場合はエラーで戻る
			if (appPhotonManager.instance.IsMasterClient())
			{
				// After 15 seconds the master client, which could not even add itself, shows an
				// error.
				appDebugMenu.LogWarning("in room timeout");
				appPhotonErrorView.ErrorCode errorCode = appPhotonErrorView.ErrorCode.FAILED;
				if (m_Mode == ViewMode.GUEST)
				{
					errorCode = appPhotonErrorView.ErrorCode.FAILED_ROOM_JOIN;
				}
				viewController.Push("disconnect",
									new appPhotonErrorView("disconnect",
														   errorCode,
															OnPhotonErrorCallback));
			}
			else
			{
				// クライアントは無理そうなら、ロビーに戻ってみる
				appPhotonManager.instance.LeaveRoom();
				// A non-master client leaves and pops back to the lobby instead of showing an
				// error.
				viewController.Pop();
			}
			return false;
		}

		return true;
	}

	/// <summary>
	/// ルームを公開.
	/// </summary>
	private bool PhaseApiRegister(Player player, Room room)
	{
		// The first publish for a room registers it with location, server, room name, passcode,
		// leader and team luck character. Later publishes, after a reopen or the 30 second resend,
		// only send Sustain.
		if (m_MatchingRegister == null)
		{
			appNetElm_MatchingRegisters.Request request = new appNetElm_MatchingRegisters.Request();
			request.latitude = m_LocationPos.x;
			request.longitude = m_LocationPos.y;
			request.hostname = appPhotonManager.GetMasterServerAddress();
			request.room_id = room.Name;
			// A room passcode of -1 means none; otherwise it is padded to three digits, so 5
			// becomes "005".
			request.passcode = appPhotonUtil.GetPass(room) != -1 ? appPhotonUtil.GetPass(room).ToString("000") : string.Empty;
			appTeamPlayer.Desc userTeam = appCommon.instance.playerDesc;
			appTeamPlayer.Desc.Param leader = userTeam != null ? userTeam.GetLeader() : null;
			if (leader != null)
			{
				request.user_char_id = leader.dataId;
			}
			string questId = appCommon.instance.valueList.GetFieldString("quest");
			if (!string.IsNullOrEmpty(questId))
			{
				// int.TryParse sets the out value to 0 on failure, so an unparsable quest id sends
				// quest_id 0.
				int.TryParse(questId, out request.quest_id);
			}
			if (userTeam != null)
			{
				// 運が一番高い人を抜いてくる
				List<appTeamPlayer.Desc.Param> members = new List<appTeamPlayer.Desc.Param>();
				// The team luck character is picked as in GetTeamLuckUnit: the non-friend valid
				// member with the highest luck plus extendLuck.
				int memberNum = userTeam.GetValidMemberCount();
				for (int i = 0; i < memberNum; ++i)
				{
					appTeamPlayer.Desc.Param param = userTeam.GetParam(i);
					// フレンドは除外
					if (!param.isValid || param.isFriend) { continue; }

					members.Add(param);
				}
				members.Sort((a, b) =>
				{
					int aLuck = a.luck + a.extendLuck;
					int bLuck = b.luck + b.extendLuck;
					return bLuck.CompareTo(aLuck);
				});
				request.team_luck_user_char_id = members[0].dataId;
			}
			m_MatchingRegister = new appNetElm_MatchingRegisters(request);
			// On success the manager is told to push a matching update.
			m_MatchingRegister.OnSuccess = (appNetworkElement elm) =>
			{
				appPhotonManager.instance.CallApiMatchingUpdate(true, true);
			};
			appNetwork.instance.RequestAdd(m_MatchingRegister);
		}
		else
		{
			m_MatchingSustain = new appNetElm_MatchingSustain();
			appNetwork.instance.RequestAdd(m_MatchingSustain);
		}

		// The room counts as published as soon as the request is queued, not when it succeeds.
		m_IsRoomOpen = true;
		SetPhase(Phase.JOINED_APIREGISTER_WAIT);

		return true;
	}

	/// <summary>
	/// ルームを公開待ち.
	/// </summary>
	private bool PhaseApiRegisterWait()
	{
		// Both requests, when present, must succeed before the game wait resumes. Sustain is
		// dropped, while Register is kept so later publishes stay sustains.
		if (m_MatchingSustain != null && !m_MatchingSustain.IsSuccess)
		{
			return false;
		}
		if (m_MatchingRegister != null && !m_MatchingRegister.IsSuccess)
		{
			return false;
		}
		m_MatchingSustain = null;
		SetPhase(Phase.JOINED_GAME_WAIT);

		return true;
	}

	/// <summary>
	/// ルームを公開終了.
	/// </summary>
	private bool PhaseApiRegisterClose(Player player, Room room)
	{
		// Clearing m_IsRoomOpen right away means a later free slot triggers a fresh publish.
		m_MatchingClose = new appNetElm_MatchingClose();
		appNetwork.instance.RequestAdd(m_MatchingClose);
		m_IsRoomOpen = false;
		SetPhase(Phase.JOINED_APIREGISTERCLOSE_WAIT);

		return true;
	}

	/// <summary>
	/// ルームを公開終了待ち.
	/// </summary>
	private bool PhaseApiRegisterCloseWait()
	{
		// After the close succeeds, Register is dropped too, so the next publish registers the
		// room again.
		if (m_MatchingClose != null && !m_MatchingClose.IsSuccess) { return false; }
		m_MatchingRegister = null;
		m_MatchingClose = null;
		SetPhase(Phase.JOINED_GAME_WAIT);

		return true;
	}

	/// <summary>
	/// ゲーム開始待ち.
	/// </summary>
	private bool PhaseJoinedGameWait(Player player, Room room)
	{
		// The loading window shown since mainRoom began is removed once the room is stable.
		if (NGUILoading.HasInstance()) { NGUILoading.DisactivateDestroy(); }

		// オーナーの場合は部屋の開閉と抜けた人の整理
		if (appPhotonManager.instance.IsMasterClient())
		{
			// 人数が揃っている場合は、部屋枠を閉じる
			if (room.PlayerCount >= appCommonParam.PLAYER_MAX)
			{
				// A full room (PLAYER_MAX or more) is closed and hidden in Photon and unpublished
				// once. Otherwise the room is reopened, and republished when not published or 30
				// seconds after the last phase change. For example, a register that finishes at
				// time t is followed by a sustain at t plus 30.
				if (room.IsOpen)
				{
					room.IsOpen = false;
					room.IsVisible = false;
				}

				if (m_IsRoomOpen)
				{
					SetPhase(Phase.JOINED_APIREGISTERCLOSE);
					return false;
				}
			}
			else
			{
				// まだ入れる場合は再度開く
				if (!room.IsOpen)
				{
					room.IsOpen = true;
					room.IsVisible = true;
				}

				if (!m_IsRoomOpen)
				{
					SetPhase(Phase.JOINED_APIREGISTER);
					return false;
				}
				// 一定時間で再送
				else if (state.time >= 30f)
				{
					SetPhase(Phase.JOINED_APIREGISTER);
					return false;
				}
			}

			// The master client must find itself in the team description, or the room is treated
			// as broken.
			var desc = appPhotonUtil.GetTeamDesc(room);
			if (desc == null || desc.GetParamFromPlayerId(player.ID, appPlayerPrefs.GetUserId()) == null)
			{
				appDebugMenu.LogWarning("team player not exist > " + player.ID);
				viewController.Push(
					"disconnect",
					new appPhotonErrorView("disconnect",
										   appPhotonErrorView.ErrorCode.FAILED,
										   OnPhotonErrorCallback));
				return false;
			}
			// Team members whose player has left the room are collected, removed from the
			// description and written back, and then the matching data is updated.
			List<int> removeList = new List<int>();
			for (int i = 0; i < desc.list.Count; ++i)
			{
				var param = desc.list[i];
				if (param != null)
				{
					for (int j = 0; j < param.members.Count; ++j)
					{
						appTeam.Desc.Member member = param.members[j];
						Player otherPlayer = (Player)room.GetPlayer(member.id);
						if (otherPlayer == null)
						{
							removeList.Add(member.id);
						}
					}
				}
			}

			if (removeList.Count > 0)
			{
				for (int i = 0; i < removeList.Count; ++i)
				{
					desc.Remove(removeList[i]);
				}

				appPhotonUtil.SetTeamDesc(room, desc);

				appPhotonManager.instance.CallApiMatchingUpdate(false);
			}
		}
		else
		{
			// 自分がチームからいなくなっていたら、ルームから抜ける
			appTeam.Desc desc = appPhotonUtil.GetTeamDesc(room);
			// A guest dropped from the team leaves and pops back.
			if (desc == null || desc.GetParamFromPlayerId(player.ID, appPlayerPrefs.GetUserId()) == null)
			{
				OnDisconnectFromRoom();
				return false;
			}
			
			// A guest starts the game when the master's room state becomes TOGAME, which StartGame
			// sets on the master.
			if (appPhotonUtil.GetState(room) == appTeamManager.MasterState.TOGAME)
			{
				OnToGame(null);
			}
		}

		return true;
	}

	/// <summary>
	/// ゲーム開始まで待つ.
	/// </summary>
	private bool PhaseGameStartWait(Player player, Room room)
	{
		// Nothing to do here; the scene pushed by StartGame takes over.
		return true;
	}

	/// <summary>
	/// ルームから切断された時の処理.
	/// </summary>
	private void OnDisconnectFromRoom()
	{
		// The room is left before the view is popped.
		appPhotonManager.instance.LeaveRoom();
		viewController.Pop();
	}

	/// <summary>
	/// ルーム閉じる処理開始.
	/// </summary>
	private void StateCloseRoom_Begin(sysStateMachine state)
	{
		
	}

	/// <summary>
	/// ルーム閉じる処理メイン.
	/// </summary>
	private void StateCloseRoom_Main(sysStateMachine state)
	{
		switch (state.proc)
		{
			case 0:
				// proc 0 starts the close tween and proc 10 waits for IsClosed.
				m_OpenCloseRoom.Close();
				state.proc = 10;
				break;

			case 10:
				bool isWaited = true;

				if (!m_OpenCloseRoom.IsClosed) { isWaited = false; }

				// After closing, a guest goes through disconnect back to a fresh lobby and a host
				// returns to the quest screens; proc 999 stops further passes.
				if (isWaited)
				{
					NGUILoading.DisactivateDestroy();

					m_BtnContainerRoom.RootObject.SetActive(false);
					if (m_Mode == ViewMode.GUEST)
					{
						state.RequestState("disconnect");
					}
					else if (m_Mode == ViewMode.HOST)
					{
						OnTouchReturn(null);
					}
					state.proc = 999;
				}
				break;
		}
	}

	/// <summary>
	/// ルーム閉じる処理終了.
	/// </summary>
	private void StateCloseRoom_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// メインCB呼び出し終了.
	/// </summary>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		
	}

	/// <summary>
	/// メインCB呼び出し終了.
	/// </summary>
	protected override void StateMain_Main(sysStateMachine state)
	{
		
	}

	/// <summary>
	/// フォトンのエラーのコールバック.
	/// </summary>
	private void OnPhotonErrorCallback(appPhotonErrorView view)
	{
		// A host returns to the quest screens. A guest closes the room panel if it is in a room
		// state, otherwise it disconnects and reloads the lobby.
		if (m_Mode == ViewMode.HOST)
		{
			// ホストはメニューに
			OnTouchReturn(null);
		}
		else if (m_Mode == ViewMode.GUEST)
		{
			// ゲストはロビーに戻る
			string currentModeName = m_State.GetCurrentStateName();
			if (currentModeName == "openRoom" || currentModeName == "mainRoom")
			{
				m_State.RequestState("closeRoom");
			}
			else
			{
				m_State.RequestState("disconnect");
			}
		}

		// Clearing the slot user ids makes the next room entry redraw every slot.
		if (m_UI != null && m_UI.Room != null) { m_UI.Room.Reset(); }
	}

	/// <summary>
	/// タッチイベント：クエスト画面に戻る.
	/// </summary>
	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		// Marking canceled makes Release tear down Photon. The rollback tries deckSelect first and
		// falls back to questList.
		m_IsCanceled = true;
		if (!viewController.Rollback("deckSelect"))
		{
			viewController.Rollback("questList");
		}

		appSoundManager.instance.PlaySE("btnBack");

		return false;
	}

	/// <summary>
	/// Counts up while the retry button is disabled; OnRetry zeroes it.
	/// </summary>
	private float m_RetryElapsedTime = 0f;				// 再試行後の経過時間

	/// <summary>
	/// タッチイベント：リトライ.
	/// </summary>
	private bool OnRetry(sysEventController.Message msg)
	{
		// A retry is taken only in mainLobby; leaving it disables input, and openLobby refetches
		// the room list.
		if (m_State.GetCurrentStateName() == "mainLobby")
		{
			m_State.RequestState("openLobby");
			if (m_BtnRetry != null)
			{
				m_BtnRetry.isEnabled = false;
				m_RetryElapsedTime = 0f;
			}
			appSoundManager.instance.PlaySE("btnNext");
		}
		return false;
	}

	/// <summary>
	/// タッチイベント：ルームに入る.
	/// </summary>
	private bool OnRoom(sysEventController.Message msg)
	{
		sysValue value;
		// The index is the slot number stored on the hold extension in BindEvent.
		if (msg.valueList.TryGetField("index", out value))
		{
			int index = value.v_int;
			UILobbyPlayerInfo info = m_UI.Lobby.GetPlayerInfo(index);
			if (info == null)
			{
				return false;
			}

			// A beginner room with no guest count left shows a caution with the limit put in place
			// of "<n>" instead of joining.
			if (info.isBeginnerMulti && !info.isGuestJoin)
			{
				appCommonWindowView caution = new appCommonWindowView(
					"caution",
					appCommonWindowView.WindowType.CAUTION,
					false);
				if (caution != null)
				{
					appMessageParam.MessageSet msgSet = appMessageParam.GetMessageSet(
						appMessageParam.Category.UI,
						"Quest",
						"BeginHost");
					if (msgSet != null)
					{
						caution.SetTitle(msgSet.GetString("caTitle"));
						caution.SetMessage(msgSet.GetString("caMsg").Replace(
							"<n>",
							info.multiPlayLimit.ToString())
						);
					}
					caution.SetButtonLabel(
						appLocalMessageParam.GetString(
							appLocalMessageParam.Category.COMMON,
							"System",
							"base",
							"ok"),
						0);
					caution.SetOnSingle(() => appSoundManager.instance.PlaySE("btnNext"));

					viewController.Push(caution.GetId(), caution);

					appSoundManager.instance.PlaySE("btnNext");
				}
				return false;
			}

			// "h@r@IsFar" splits into host, room and far marker; any count other than three is
			// rejected.
			string[] keys = info.Key.Split('@');
			if (keys.Length != 3)
			{
				appDebugMenu.LogWarning("room info list not key > " + info.Key);
				return false;
			}

			m_MasterServer = keys[0];
			m_RoomName = keys[1];
			// An empty third part, as in "h@r@", means a near room.
			m_IsFar = (!string.IsNullOrEmpty(keys[2]));
			m_IsBeginnerMulti = info.isBeginnerMulti;

			// Beginner rooms first ask for confirmation. The phase is set directly and
			// StateMainLobby_Main acts on the answer.
			if (m_IsBeginnerMulti)
			{
				appDebugMenu.LogWarning("beginnerMulti phase " + m_Phase + " >> " + Phase.LOBY_CONFIRM_JOIN_ROOM);
				m_BeginnerMultiWindow = _CreateBeginnerMultiWindowView(
					info.GetStageName(),
					info.multiPlayNum,
					info.multiPlayLimit);
				viewController.Push("beginGuest", m_BeginnerMultiWindow);
				m_Phase = Phase.LOBY_CONFIRM_JOIN_ROOM;
			}
			else
			{
				// A normal room commits at once: the lobby closes, connect follows, and the view
				// is no longer treated as canceled.
				NGUILoading.Create("loading", false);
				state.RequestState("closeLobby");
				m_IsCanceled = false;
			}
			appSoundManager.instance.PlaySE("btnNext");
		}
		return false;
	}

	/// <summary>
	/// タッチイベント：ロビーでのステータス.
	/// </summary>
	private bool OnShowStatusInLobby(sysEventController.Message msg)
	{
		sysValue value;
		if (!msg.valueList.TryGetField("index", out value))
		{
			return false;
		}

		int index = value.v_int;
		UILobbyPlayerInfo info = m_UI.Lobby.GetPlayerInfo(index);
		if (info == null)
		{
			return false;
		}

		// The status view is built from the slot's stored leader data, including bonus and extra
		// luck.
		appHomeUnitStatusView view = new appHomeUnitStatusView("unitStatus", info.GetCharParamId(), appHomeUnitStatusView.ViewMode.PARAM);
		if (view != null)
		{
			float hp = info.GetExHp();
			float attack = info.GetExAttack();
			float speed = info.GetExSpeed();

			view.SetLevel(info.GetLevel());
			view.SetLuck(info.GetLeaderLuck(), info.GetLeaderBonusLuck(), info.GetLeaderExtLuck());
			view.SetExtParams(hp, attack, speed);
			viewController.Push(view.GetId(), view);
		}

		return false;
	}

	/// <summary>
	/// タッチイベント：ルームでのステータス.
	/// </summary>
	private bool OnShowStatusInRoom(sysEventController.Message msg)
	{
		sysValue value;
		if (!msg.valueList.TryGetField("index", out value))
		{
			return false;
		}

		int index = value.v_int;
		// Room status uses the luck split computed by SetLuck for that slot.
		UIRoomPlayerInfo info = m_UI.Room.GetPlayer(index);
		if (info == null)
		{
			return false;
		}

		appHomeUnitStatusView view = new appHomeUnitStatusView("unitStatus", info.GetCharParamId(), appHomeUnitStatusView.ViewMode.PARAM);
		if (view != null)
		{
			float hp = info.GetExHp();
			float attack = info.GetExAttack();
			float speed = info.GetExSpeed();

			view.SetLevel(info.GetLevel());
			view.SetLuck(info.GetLuck(), info.GetBonusLuck(), info.GetExtLuck());
			view.SetExtParams(hp, attack, speed);
			viewController.Push(view.GetId(), view);
		}

		return false;
	}

	/// <summary>
	/// タッチイベント：ルームから戻る.
	/// </summary>
	private bool OnReturnFromRoom(sysEventController.Message msg)
	{
		// ロビーに戻る
		state.RequestState("closeRoom");
		// Only a guest hears the back sound here; a host's return plays it later through
		// OnTouchReturn.
		if (m_Mode == ViewMode.GUEST)
		{
			appSoundManager.instance.PlaySE("btnBack");
		}

		// Clearing the ids ensures a rejoin redraws every slot.
		if (m_UI != null && m_UI.Room != null) { m_UI.Room.Reset(); }

		return false;
	}

	/// <summary>
	/// タッチイベント：ゲームに進行.
	/// </summary>
	private bool OnToGame(sysEventController.Message msg)
	{
		// Nothing happens without a connection and a room.
		if (!appPhotonManager.IsConnected()) { return false; }
		Room room = appPhotonManager.instance.GetRoom();
		if (room == null) { return false; }

		// ホストかつ、部屋に2人以下だったら確認
		if (m_Mode == ViewMode.HOST &&
			room.PlayerCount <= 2)
		{
			// A host with two or fewer players must confirm first; the left (yes) button starts
			// the game. Two players ask first, three start at once. Guests never see this.
			appCommonWindowView view = new appCommonWindowView("checkStart", appCommonWindowView.WindowType.DOUBLE, false);
			if (view != null)
			{
				appMessageParam.MessageSet msgSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "Multi");
				if (msgSet != null)
				{
					view.SetTitle(msgSet.GetString("startConfirmTitle"));
					view.SetMessage(msgSet.GetString("startConfirmMsg"));
				}
				string yesStr = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "yes");
				string noStr = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "no");
				view.SetButtonLabel(yesStr, 0);
				view.SetButtonLabel(noStr, 1);
				view.SetOnDoubleLeft(() =>
				{
					StartGame(room);
					appSoundManager.instance.PlaySE("btnNext");
				});
				viewController.Push(view.GetId(), view);

				appSoundManager.instance.PlaySE("btnNext");
			}

			return false;
		}

		StartGame(room);
		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}

	private void StartGame(Room room)
	{
		// Starting the game keeps the connection alive through Release.
		m_IsCanceled = false;

		Player player = appPhotonManager.instance.GetPlayer();
		if (player != null)
		{
			appPhotonUtil.SetState(player, appTeamPlayer.State.TOGAME);
		}

		// The master closes and hides the room and sets its state to TOGAME, which guests pick up
		// in PhaseJoinedGameWait.
		if (appPhotonManager.instance.IsMasterClient())
		{
			room.IsOpen = false;
			room.IsVisible = false;

			appPhotonUtil.SetState(room, appTeamManager.MasterState.TOGAME);
		}

		// クエストデータをお互いにセットしてから、ステージに遷移させる.
		appCommon.instance.valueList.SetField("quest", appPhotonUtil.GetQuestName(room));
		// The quest comes from the room, so every client enters the same stage; the map is
		// cleared.
		appCommon.instance.valueList.SetField("map", string.Empty);
		appHomeQuestFriendSelectView.UpdateBuddyDispCount();
		// The game scene is pushed before the loading window is filled in.
		sysSceneManager.instance.current.PushScene("game");

		string stageName = string.Empty;
		string questName = string.Empty;
		// The stage name goes into the "questName" label and the quest name into "mapName".
		appStageParam.Data data = appStageParam.GetDataFromQuestId(appPhotonUtil.GetQuestName(room));
		if (data != null)
		{
			stageName = data.GetName();
		}

		appStageParam.QuestData qdata = appStageParam.GetQuestData(appPhotonUtil.GetQuestName(room));
		if (qdata != null)
		{
			questName = qdata.GetName();
		}

		NGUIWindowBase windowBase = NGUILoading.Create("multi_start", true);
		if (windowBase != null)
		{
			UILabel label = windowBase.valueList.GetFieldUILabel("questName");
			if (label != null) { label.text = stageName; }
			label = windowBase.valueList.GetFieldUILabel("mapName");
			if (label != null) { label.text = questName; }
		}

		// No further room handling happens once in this phase.
		SetPhase(Phase.GAME_START_WAIT);
	}

	/// <summary>
	/// プレイヤー状態から更新フラグ.
	/// </summary>
	private bool IsNeedRefresh()
	{
		// Without a room or team description, no refresh is requested.
		appTeam.Desc desc = null;

		Room room = appPhotonManager.instance.GetRoom();
		if (room == null) { return false; }
		desc = appPhotonUtil.GetTeamDesc(room);
		if (desc == null) { return false; }

		return !(m_RoomHash == desc.GetHashCode());
	}

	/// <summary>
	/// ロビーのリフレッシュ.
	/// </summary>
	private void LobbyRefresh()
	{
		// Nothing happens until a list request exists.
		if (m_MatchingList == null) { return; }

		// Near hosts fill slots first, then far hosts, until max. Invalid quest ids are skipped
		// without using a slot; with 6 slots, 4 valid near and 5 far, slots 0–3 are near and 4–5
		// are the first two far.
		int max = m_UI.Lobby.GetPlayerMax();
		int num = 0;
		appNetElm_MatchingLists.Response resp = m_MatchingList.GetResponse<appNetElm_MatchingLists.Response>();
		if (resp != null)
		{
			if (resp.matching_hosts != null)
			{
				int count = resp.matching_hosts.Length;
				for (int i = 0; i < count; ++i)
				{
					if (SetPlayerInfo(ref resp.matching_hosts[i], num))
					{
						if (++num >= max) { break; }
					}
				}
			}

			if (num < max && resp.far_matching_hosts != null)
			{
				int count = resp.far_matching_hosts.Length;
				for (int i = 0; i < count; ++i)
				{
					if (SetPlayerInfo(ref resp.far_matching_hosts[i], num))
					{
						if (++num >= max) { break; }
					}
				}
			}
		}

		// Slots beyond the filled count are hidden.
		for (int i = num; i < max; ++i)
		{
			UILobbyPlayerInfo info = m_UI.Lobby.GetPlayerInfo(i);
			if (info == null) { continue; }

			info.Deactivate();
		}

		// The empty-list animation plays only on the change to empty, and the close group only on
		// the change back.
		if (num <= 0)
		{
			if (!m_PrevNoneFlag && m_OpenCloseLobby != null)
			{
				NGUITweenList.Group group = m_OpenCloseLobby.TweenList.GetGroup(NONE_ANIM_OPEN);
				if (group != null) { group.Play(true, true); }
				m_PrevNoneFlag = true;
			}
		}
		else if (m_PrevNoneFlag && m_OpenCloseLobby != null)
		{
			NGUITweenList.Group group = m_OpenCloseLobby.TweenList.GetGroup(NONE_ANIM_OPEN);
			if (group != null) { group.Reset(); }
			group = m_OpenCloseLobby.TweenList.GetGroup(NONE_ANIM_CLOSE);
			if (group != null) { group.Play(true, true); }
			m_PrevNoneFlag = false;
		}
	}

	/// <summary>
	/// プレイヤー情報のセット.
	/// </summary>
	private bool SetPlayerInfo(ref appNetworkElement.DataMachingObject matchingObject, int count)
	{
		// A room whose quest id is not valid is not shown and does not take a slot.
		if (!appNetworkUtil.IsValidServerId(matchingObject.quest_id))
		{
			return false;
		}

		UILobbyPlayerInfo info = m_UI.Lobby.GetPlayerInfo(count);
		if (info != null)
		{
			info.SetMatchingObject(ref matchingObject);
			return true;
		}

		return false;
	}

	/// <summary>
	/// The team description hash from the last RoomRefresh; IsNeedRefresh compares it with the
	/// current one.
	/// </summary>
	private int m_RoomHash = 0;

	/// <summary>
	/// ルームのリフレッシュ.
	/// </summary>
	private void RoomRefresh()
	{
		// The hash is zeroed first, so it stays 0 when no description is found.
		m_RoomHash = 0;

		Room room = appPhotonManager.instance.GetRoom();
		appTeam.Desc desc = room != null ? appPhotonUtil.GetTeamDesc(room) : null;
		if (desc == null) { return; }

		appStageParam.QuestData qdata =
			appStageParam.GetQuestData(appPhotonUtil.GetQuestName(room));
		if (qdata != null)
		{
			m_UI.Room.SetCaption(qdata.GetName());
		}

		// count is the next slot to fill. Each team uses its first member, failed setups do not
		// take a slot, and a missing slot wrapper still advances the count.
		int count = 0;
		for (int i = 0; i < desc.list.Count; ++i)
		{
			var param = desc.list[i];
			if (param == null || param.members.Count <= 0) { continue; }

			UIRoomPlayerInfo info = m_UI.Room.GetPlayer(count);
			if (info == null) { ++count;  continue; }

			bool result = info.Setup(room.GetPlayer(param.members[0].id));

			if (result) { ++count; }
		}

		NGUITweenList.Group group = m_OpenCloseRoom.TweenList.GetGroup(3);
		if (group != null) { group.Play(true); }

		// The first count slots are marked valid and the rest emptied, which also clears their
		// user ids.
		m_UI.Room.SetPlayersNum(count);

		UIButton button = m_BtnContainerRoom.GetSearchButton("Btn_Start");
		// Start is enabled only when more than one player was drawn.
		if (button != null) { button.isEnabled = count > 1; }

		// Storing the hash stops refreshes until the team changes, and m_IsCloseForce lets
		// JOINED_GAME_WAIT dismiss a pending start confirm.
		m_RoomHash = desc.GetHashCode();
		m_IsCloseForce = true;
	}

	/// <summary>
	/// ルームが有効かどうか
	/// </summary>
	private appPhotonErrorView.ErrorCode IsValidRoom(RoomInfo roomInfo)
	{
		if (roomInfo == null)
		{
			return appPhotonErrorView.ErrorCode.FAILED_ROOM_CLOSE;
		}

		// バージョン情報は一緒でないと、エラー
		string version  = appPhotonUtil.GetVersion(roomInfo);
		if (version != "1.0.0.0")
		{
			return appPhotonErrorView.ErrorCode.FAILED_VERSION;
		}

		// 部屋が開いてない場合は、エラー
		if (!roomInfo.IsOpen ||
			!roomInfo.IsVisible)
		{
			return appPhotonErrorView.ErrorCode.FAILED_ROOM_CLOSE;
		}

		// 人が満員だったら、エラー
		if (roomInfo.PlayerCount >= appCommonParam.PLAYER_MAX)
		{
			return appPhotonErrorView.ErrorCode.FAILED_ROOM_CLOSE;
		}

		return appPhotonErrorView.ErrorCode.NONE;
	}

	/// <summary>
	/// Fills the guest confirm window. "&lt;stage&gt;" takes the stage name, "&lt;n&gt;" the limit,
	/// "&lt;n1&gt;" the count and "&lt;n2&gt;" the count minus one, so a count of 3 puts 3 and 2.
	/// </summary>
	private appBegginerMultiWindowView _CreateBeginnerMultiWindowView(
		string questName, int num, int maxNum)
	{
		appBegginerMultiWindowView view = new appBegginerMultiWindowView("beginGuest", appBegginerMultiWindowView.Side.Guest);
		appMessageParam.MessageSet msgSet = appMessageParam.GetMessageSet(
			appMessageParam.Category.UI,
			"Quest",
			"BeginHost");
		if (msgSet != null)
		{
			view.SetTitle(msgSet.GetString("title").Replace(
				"<stage>",
				questName)
			);
			view.SetMessage(msgSet.GetString("msgGuest01"));
			view.AddLabelParam(
				"GuestLabel01",
				msgSet.GetString("msgGuest02").Replace(
					"<n>",
					maxNum.ToString()));
			view.AddLabelParam(
				"GuestLabel02",
				msgSet.GetString("msgGuest03"));
			string msgStr = msgSet.GetString("msgGuest04");
			msgStr = msgStr.Replace(
				"<n1>",
				num.ToString()
			);
			msgStr = msgStr.Replace(
				"<n2>",
				(num - 1).ToString()
			);
			view.AddLabelParam("GuestLabel03", msgStr);
			view.AddLabelParam(
				"GuestLabel04",
				msgSet.GetString("quesGuest"));
			view.SetButtonLabel(
				appMessageParam.GetString(
					appMessageParam.Category.UI,
					"Common",
					"Button",
					"yes"),
				BEGINNER_CONFIRM_YES);
			view.SetButtonLabel(
				appMessageParam.GetString(
					appMessageParam.Category.UI,
					"Common",
					"Button",
					"no"),
				BEGINNER_CONFIRM_NO);
		}
		// The window shows the fixed beginner characters, and their icons show luck.
		view.SetCharaParams(appBeginnerMultiCharaData.GetCharas());
		view.SetCharaIconType(appUICharaDataIcon.DispType.LUCK);
		return view;
	}
}
