/*
 * Runs one Photon client owned by a persistent singleton GameObject. Update pumps the client each
 * frame and tracks connect, lobby and error state from the client's State. CreateInstance builds
 * the object and starts connecting; Update then joins the lobby once the master is reached, and
 * joins it again after a room is left. Battle requests are serialized as type/length/body entries,
 * then either queued in m_Pack and sent to the others in LateUpdate or sent at once. Incoming
 * entries are parsed, cloned for senders known to the team manager, and handed to appBattleEvent.
 * Team changes are applied only on the master client, which edits the room's team description;
 * other clients raise them to the master.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

/// <summary>
/// マルチプレイの通信管理 (Photon の接続, ロビー, ルーム, バトルイベントの送受信)
/// Battle events travel as Photon event EVENT_BATTLE: a byte[] of entries
/// [int type][int length][bytes of Request.Serialize]. Team changes go to the master client as
/// EVENT_TEAM_ADD {team, playerId}, EVENT_TEAM_ADD_AUTO {playerId} and EVENT_TEAM_REMOVE {playerId}
/// (int[]), and the master writes them to the room property "team".
/// </summary>
[AddComponentMenu("Scripts/Network/appPhotonManager")]
public class appPhotonManager : MonoBehaviour
{
	/// <summary>
	/// 送信先 (Photon の ReceiverGroup と同じ値)
	/// </summary>
	public enum ReceiverGroup
	{
		OTHERS = 0,		// 自分以外
		ALL,			// 全員
		MASTER,			// マスタークライアント
	}

	public const byte EVENT_BATTLE = 1;				// バトルイベント
	public const byte EVENT_TEAM_ADD = 10;			// チームに追加
	public const byte EVENT_TEAM_ADD_AUTO = 11;		// 空いたチームに追加
	public const byte EVENT_TEAM_REMOVE = 12;		// チームから外す

	private const string APP_ID = "app";		// Photon のアプリID
	private const string ROOM_VERSION = "1.0.0.0";	// ルームのバージョン (appHomeQuestMultiView.IsValidRoom が確かめる値)

	private static appPhotonManager m_Instance = null;
	private static string m_MasterServerAddress = string.Empty;
	private static Dictionary<appBattleEventData.Type, Type> s_RequestTypes = null;
	/// <summary>
	/// Static and never cleared here, so each event type is logged only on its first arrival, even
	/// across DestroyInstance and CreateInstance.
	/// </summary>
	private static HashSet<appBattleEventData.Type> s_Received = new HashSet<appBattleEventData.Type>();	// 受け取った種別 (種別ごとに初回だけログ)

	private appPhoton m_Client = null;			// クライアント
	private string m_PlayerName = string.Empty;	// プレイヤー名
	private bool m_Error = false;				// エラー発生
	private bool m_Connecting = false;			// 接続要求中
	private bool m_Disconnecting = false;		// 自分から切断した
	/// <summary>
	/// Holds the entries queued during a frame. m_PackReliable ORs the flags of the queued
	/// requests, so one reliable request makes the whole pack reliable.
	/// </summary>
	private MemoryStream m_Pack = new MemoryStream();	// まとめて送るイベント
	private bool m_PackReliable = false;
	private bool m_LobbyRequested = false;		// ロビー参加要求済み

	//--------------------------------------------------------------------------------
	//	インスタンス
	//--------------------------------------------------------------------------------
	public static appPhotonManager instance
	{
		get { return m_Instance; }
	}

	public static bool HasInstance()
	{
		return m_Instance != null;
	}

	/// <summary>
	/// 作って接続開始 (ホスト情報から)
	/// </summary>
	public static void CreateInstance(string playerName, appNetworkElement.DataHost host)
	{
		string address = host.hostname;
		// The port is appended only when it is positive: host "h" with port 5055 gives "h:5055",
		// and port 0 leaves "h".
		if (host.tcp_port > 0) address += ":" + host.tcp_port;
		CreateInstance(playerName, address);
	}

	/// <summary>
	/// 作って接続開始 (アドレス "host:port")
	/// </summary>
	public static void CreateInstance(string playerName, string masterServer)
	{
		// A second call while an instance exists is ignored, and its name and address are not
		// used.
		if (m_Instance != null) return;

		GameObject obj = new GameObject("appPhotonManager");
		// Keeps the connection alive across scene loads.
		GameObject.DontDestroyOnLoad(obj);
		m_Instance = obj.AddComponent<appPhotonManager>();
		m_MasterServerAddress = masterServer ?? string.Empty;
		m_Instance.Connect(playerName, m_MasterServerAddress);
	}

	/// <summary>
	/// 切断して破棄
	/// </summary>
	public static void DestroyInstance()
	{
		if (m_Instance == null) return;
		appPhotonManager manager = m_Instance;
		// The static is cleared before disconnecting, so HasInstance, IsConnected and
		// IsDisconnected see no instance at once.
		m_Instance = null;
		manager.Disconnect();
		manager.m_Client = null;
		GameObject.Destroy(manager.gameObject);
	}

	/// <summary>
	/// マスターサーバのアドレス
	/// </summary>
	public static string GetMasterServerAddress()
	{
		return m_MasterServerAddress;
	}

	/// <summary>
	/// ルームに入っていて通信できる
	/// </summary>
	public static bool IsConnected()
	{
		return m_Instance != null && m_Instance.m_Client != null && m_Instance.m_Client.State == ClientState.Joined;
	}

	/// <summary>
	/// 切断された
	/// </summary>
	public static bool IsDisconnected()
	{
		if (m_Instance == null || m_Instance.m_Client == null) return true;
		// While an attempt is in progress the client is not reported as disconnected, whatever its
		// state; Update clears m_Connecting when the attempt ends.
		if (m_Instance.m_Connecting) return false;
		return m_Instance.m_Client.State == ClientState.Disconnected;
	}

	/// <summary>
	/// エラーが起きた
	/// </summary>
	public static bool IsError()
	{
		if (m_Instance == null) return false;
		// A failed operation stays reported until CreateRoom or JoinRoom clears the client's flag.
		if (m_Instance.m_Client != null && m_Instance.m_Client.isOperationFailed) return true;
		return m_Instance.m_Error;
	}

	/// <summary>
	/// ルームにホスト(オーナー)がいる
	/// </summary>
	public static bool IsRoomHost()
	{
		if (m_Instance == null) return false;
		Room room = m_Instance.GetRoom();
		if (room == null) return false;
		return appPhotonUtil.GetHost(room) != null;
	}

	//--------------------------------------------------------------------------------
	//	状態
	//--------------------------------------------------------------------------------
	public appPhoton GetNetwork() { return m_Client; }

	public ClientState GetClientState()
	{
		if (m_Client == null) return ClientState.Disconnected;
		return m_Client.State;
	}

	public bool IsJoinedLobby()
	{
		return m_Client != null && m_Client.State == ClientState.JoinedLobby;
	}

	public bool IsJoined()
	{
		return m_Client != null && m_Client.State == ClientState.Joined;
	}

	public bool IsMasterClient()
	{
		Room room = GetRoom();
		Player local = GetLocalPlayer();
		if (room == null || local == null) return false;
		// The master is found by comparing actor numbers, and there is none outside a joined room.
		return room.MasterClientId == local.ID;
	}

	/// <summary>
	/// 入っているルーム (無ければ null)
	/// </summary>
	public Room GetRoom()
	{
		if (m_Client == null || m_Client.State != ClientState.Joined) return null;
		return m_Client.CurrentRoom;
	}

	/// <summary>
	/// ロビーのルーム情報 (無ければ null)
	/// </summary>
	public RoomInfo GetRoomInfo(string roomName)
	{
		if (m_Client == null || m_Client.RoomInfoList == null || string.IsNullOrEmpty(roomName)) return null;
		RoomInfo info;
		if (m_Client.RoomInfoList.TryGetValue(roomName, out info)) return info;
		return null;
	}

	/// <summary>
	/// 自分
	/// </summary>
	public Player GetPlayer()
	{
		return GetLocalPlayer();
	}

	/// <summary>
	/// ルームのプレイヤー (アクター番号で, 無ければ null)
	/// </summary>
	public Player GetPlayer(int playerId)
	{
		Room room = GetRoom();
		if (room == null) return null;
		return appPhotonUtil.GetPlayer(room, playerId);
	}

	public Player GetLocalPlayer()
	{
		if (m_Client == null) return null;
		return m_Client.LocalPlayer;
	}

	/// <summary>
	/// ルームのプレイヤー一覧 (ルームに居なければ null)
	/// </summary>
	public List<Player> GetPlayerList()
	{
		Room room = GetRoom();
		if (room == null) return null;
		return appPhotonUtil.GetPlayerList(room);
	}

	//--------------------------------------------------------------------------------
	//	接続とルーム
	//--------------------------------------------------------------------------------
	private void Connect(string playerName, string masterServer)
	{
		m_PlayerName = playerName ?? string.Empty;
		m_Client = new appPhoton();
		m_Client.AppId = APP_ID;
		m_Client.AppVersion = appGameManager.VERSION;
		m_Client.MasterServerAddress = masterServer;
		m_Client.LocalPlayer.NickName = m_PlayerName;
		m_Client.onCustomEvent = OnCustomEvent;
		m_Error = false;
		m_Disconnecting = false;
		m_Connecting = true;
		// If Connect returns false the error is set at once, and Update never requests the lobby
		// for this attempt.
		if (!m_Client.Connect())
		{
			m_Connecting = false;
			m_Error = true;
		}
	}

	public void Disconnect()
	{
		if (m_Client == null) return;
		// This flag stops Update from treating the coming Disconnected state as an error, and from
		// joining the lobby again.
		m_Disconnecting = true;
		m_Connecting = false;
		if (m_Client.State != ClientState.Disconnected)
		{
			m_Client.Disconnect();
		}
	}

	/// <summary>
	/// ルーム作成 (パスコード無し)
	/// </summary>
	public void CreateRoom(int maxPlayers)
	{
		CreateRoom(maxPlayers, -1);
	}

	/// <summary>
	/// ルーム作成 (pass が 0 以上ならパスコード付き)
	/// </summary>
	public void CreateRoom(int maxPlayers, int pass)
	{
		if (m_Client == null) return;

		ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
		props["ver"] = ROOM_VERSION;
		// The -1 passed by the short overload leaves the key out, so a room without "pass" has no
		// passcode.
		if (pass >= 0) props["pass"] = pass;
		props["owner"] = appPlayerPrefs.GetUuid();
		props["name"] = m_PlayerName;
		props["userId"] = appPlayerPrefs.GetUserId();
		props["quest_id"] = 0L;		// appPhotonUtil.SetQuestId writes only an existing key
		// The int overload of Random.Range excludes its maximum, so the seed falls in -65535 to
		// 65534.
		props["seed"] = UnityEngine.Random.Range(-65535, 65535);
		string quest = appCommon.instance.valueList.GetFieldString("quest");
		props["quest"] = quest ?? string.Empty;
		props["map"] = appCommon.instance.valueList.GetFieldString("map") ?? string.Empty;

		RoomOptions options = new RoomOptions();
		options.MaxPlayers = (byte)maxPlayers;
		options.IsVisible = true;
		options.IsOpen = true;
		options.CustomRoomProperties = props;
		// Only these keys appear in lobby room info; "seed" and "quest_id" are seen only inside
		// the room.
		options.CustomRoomPropertiesForLobby = new string[] { "ver", "pass", "owner", "name", "userId", "quest", "map" };

		m_Client.isOperationFailed = false;
		// Adding the current UTC ticks gives repeated rooms from the same device different names.
		string roomName = appPlayerPrefs.GetUuid() + "_" + DateTime.UtcNow.Ticks.ToString();
		m_Client.OpCreateRoom(roomName, options, null);
	}

	/// <summary>
	/// ルームに入る
	/// </summary>
	public void JoinRoom(string roomName)
	{
		if (m_Client == null) return;
		m_Client.isOperationFailed = false;
		m_Client.OpJoinRoom(roomName);
	}

	/// <summary>
	/// ルームから出る
	/// </summary>
	public void LeaveRoom()
	{
		if (m_Client == null) return;
		if (m_Client.State == ClientState.Joined)
		{
			m_Client.OpLeaveRoom();
		}
	}

	/// <summary>
	/// マッチングサーバへルームの人数を知らせる (近くのプレイヤー数)
	/// </summary>
	public void CallApiMatchingUpdate(bool recount)
	{
		CallApiMatchingUpdate(recount, false);
	}

	/// <summary>
	/// マッチングサーバへルームの人数を知らせる
	/// </summary>
	/// <param name="recount">ルームの人数を数え直す (false は前回の数)</param>
	/// <param name="force">前回と同じ数でも送る</param>
	public void CallApiMatchingUpdate(bool recount, bool force)
	{
		// m_NearUserCount starts at -1, so the first call always counts the room.
		int count = m_NearUserCount;
		if (recount || count < 0)
		{
			count = 0;
			List<Player> list = GetPlayerList();
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					// Players flagged for far matching are left out: 4 players with one
					// far-matched gives 3.
					if (list[i] != null && !appPhotonUtil.GetFarMatching(list[i])) count++;
				}
			}
		}
		else
		{
			// Members may have left since: the count is taken again.
			List<Player> list = GetPlayerList();
			// The earlier count is capped at the room size: 3 before with 2 players now gives 2.
			// Outside a room the earlier count is kept.
			if (list != null) count = Mathf.Min(count, list.Count);
		}
		// An unchanged count that was already sent is skipped unless force is set.
		if (!force && count == m_NearUserCount && m_NearUserSent) return;

		m_NearUserCount = count;
		m_NearUserSent = true;

		appNetElm_MatchingUpdate.Request request = new appNetElm_MatchingUpdate.Request();
		request.near_user_count = count;
		appNetwork.instance.RequestAdd(new appNetElm_MatchingUpdate(request));
	}
	private int m_NearUserCount = -1;
	private bool m_NearUserSent = false;

	//--------------------------------------------------------------------------------
	//	チーム
	//--------------------------------------------------------------------------------
	public void Send_AddTeamMember(int teamIndex, int playerId)
	{
		SendTeam(EVENT_TEAM_ADD, new int[] { teamIndex, playerId });
	}

	public void Send_AddTeamMemberAuto(int playerId)
	{
		SendTeam(EVENT_TEAM_ADD_AUTO, new int[] { playerId });
	}

	public void Send_RemoveTeamMember(int playerId)
	{
		SendTeam(EVENT_TEAM_REMOVE, new int[] { playerId });
	}

	private void SendTeam(byte code, int[] content)
	{
		// The master applies the change locally instead of raising an event to itself.
		if (IsMasterClient())
		{
			ApplyTeam(code, content);
			return;
		}
		// A non-master client that has not joined a room drops the change.
		if (!IsConnected()) return;
		RaiseEventOptions options = new RaiseEventOptions();
		options.Receivers = ExitGames.Client.Photon.LoadBalancing.ReceiverGroup.MasterClient;
		m_Client.OpRaiseEvent(code, content, true, options);
	}

	private void ApplyTeam(byte code, int[] content)
	{
		Room room = GetRoom();
		if (room == null || content == null) return;

		appTeam.Desc desc = appPhotonUtil.GetTeamDesc(room);
		// A room with no team description starts from an empty one.
		if (desc == null) desc = new appTeam.Desc();

		switch (code)
		{
		case EVENT_TEAM_ADD:
			if (content.Length < 2) return;
			desc.Add(content[0], content[1], GetUserId(room, content[1]));
			break;
		case EVENT_TEAM_ADD_AUTO:
			{
				if (content.Length < 1) return;
				// The player gets the first empty team, or a new one.
				int team = desc.list.Count;
				for (int i = 0; i < desc.list.Count; i++)
				{
					if (desc.list[i] == null || desc.list[i].members.Count == 0) { team = i; break; }
				}
				desc.Add(team, content[0], GetUserId(room, content[0]));
			}
			break;
		case EVENT_TEAM_REMOVE:
			if (content.Length < 1) return;
			desc.Remove(content[0]);
			break;
		default:
			return;
		}
		// Only the three known codes with long enough content reach this write-back; every other
		// case returns earlier.
		appPhotonUtil.SetTeamDesc(room, desc);
	}

	private static long GetUserId(Room room, int playerId)
	{
		Player player = appPhotonUtil.GetPlayer(room, playerId);
		// A player not found in the room is recorded with user id 0.
		if (player == null) return 0;
		return appPhotonUtil.GetUserId(player);
	}

	//--------------------------------------------------------------------------------
	//	バトルイベント
	//--------------------------------------------------------------------------------

	/// <summary>
	/// 他のプレイヤーへ送る分に積む (フレームの最後にまとめて送る)
	/// </summary>
	public void Send_Pack(appBattleEventData.Request req, bool reliable)
	{
		if (req == null) return;
		// The entry stays in the pack until FlushPack sends it to the other players.
		WriteEntry(m_Pack, req);
		m_PackReliable |= reliable;
	}

	/// <summary>
	/// すぐに送る
	/// </summary>
	public void SendEvent(ReceiverGroup group, appBattleEventData.Request req, bool reliable)
	{
		if (req == null) return;
		switch (group)
		{
		case ReceiverGroup.OTHERS:
			Raise(req, reliable, ExitGames.Client.Photon.LoadBalancing.ReceiverGroup.Others, null);
			break;
		case ReceiverGroup.ALL:
			// The other players get it over the network, while the local copy is dispatched
			// directly without a round trip.
			Raise(req, reliable, ExitGames.Client.Photon.LoadBalancing.ReceiverGroup.Others, null);
			Dispatch(req);
			break;
		case ReceiverGroup.MASTER:
			if (IsMasterClient())
			{
				Dispatch(req);
			}
			else
			{
				Raise(req, reliable, ExitGames.Client.Photon.LoadBalancing.ReceiverGroup.MasterClient, null);
			}
			break;
		}
	}

	/// <summary>
	/// 指定のプレイヤーへ送る
	/// </summary>
	public void SendEvent(int playerId, appBattleEventData.Request req, bool reliable)
	{
		if (req == null) return;
		Player local = GetLocalPlayer();
		// Targeting yourself dispatches locally and sends nothing.
		if (local != null && local.ID == playerId)
		{
			Dispatch(req);
			return;
		}
		Raise(req, reliable, ExitGames.Client.Photon.LoadBalancing.ReceiverGroup.Others, new int[] { playerId });
	}

	private void Raise(appBattleEventData.Request req, bool reliable, ExitGames.Client.Photon.LoadBalancing.ReceiverGroup receivers, int[] targets)
	{
		// Sends are dropped silently unless the client has joined a room.
		if (!IsConnected()) return;
		MemoryStream ms = new MemoryStream();
		WriteEntry(ms, req);
		RaiseEventOptions options = new RaiseEventOptions();
		options.Receivers = receivers;
		if (targets != null) options.TargetActors = targets;
		// An immediate send carries a single entry in the same format as a pack, so ReadPack
		// handles both.
		m_Client.OpRaiseEvent(EVENT_BATTLE, ms.ToArray(), reliable, options);
	}

	private static void WriteEntry(MemoryStream dest, appBattleEventData.Request req)
	{
		MemoryStream body = new MemoryStream();
		req.Serialize(body);
		byte[] bytes = body.ToArray();
		BinaryWriter writer = new BinaryWriter(dest);
		// The entry is a 4-byte type, then a 4-byte length, then the body: a 10-byte body makes an
		// 18-byte entry. The writer is not disposed, because that would close dest.
		writer.Write((int)req.type);
		writer.Write(bytes.Length);
		writer.Write(bytes);
		writer.Flush();
	}

	private void FlushPack()
	{
		if (m_Pack.Length == 0) return;
		if (IsConnected())
		{
			RaiseEventOptions options = new RaiseEventOptions();
			options.Receivers = ExitGames.Client.Photon.LoadBalancing.ReceiverGroup.Others;
			m_Client.OpRaiseEvent(EVENT_BATTLE, m_Pack.ToArray(), m_PackReliable, options);
		}
		// The pack is emptied even when nothing was sent, so entries queued while out of a room
		// are dropped, not held.
		m_Pack.SetLength(0);
		m_PackReliable = false;
	}

	/// <summary>
	/// 受け取ったイベントをバトルイベントへ渡す
	/// </summary>
	private static void Dispatch(appBattleEventData.Request req)
	{
		// With no appBattleEvent instance the request is dropped.
		if (appBattleEvent.HasInstance())
		{
			appBattleEvent.instance.SendEvent(req);
		}
	}

	private void OnCustomEvent(byte code, int sender, object content)
	{
		if (code == EVENT_BATTLE)
		{
			byte[] bytes = content as byte[];
			if (bytes == null) return;
			ReadPack(bytes, sender);
			return;
		}
		if (code == EVENT_TEAM_ADD || code == EVENT_TEAM_ADD_AUTO || code == EVENT_TEAM_REMOVE)
		{
			// Team events are applied only by the master; other receivers ignore them.
			if (IsMasterClient())
			{
				ApplyTeam(code, content as int[]);
			}
		}
	}

	private static void ReadPack(byte[] bytes, int sender)
	{
		BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
		// Each entry needs at least an 8-byte header, and fewer trailing bytes are ignored. An
		// entry with an unknown type has already had its body read, so skipping it keeps the
		// reader aligned.
		while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
		{
			appBattleEventData.Type type = (appBattleEventData.Type)reader.ReadInt32();
			int length = reader.ReadInt32();
			byte[] body = reader.ReadBytes(length);
			appBattleEventData.Request req = CreateRequest(type);
			if (req == null)
			{
				appDebugMenu.LogWarning("photon > unknown battle event " + type);
				continue;
			}
			req.Deserialize(body, 0);
			// The sender's own objects and team are on its layer 0 / team 0; here they are its team's (Clone).
			appBattleEventData.Request local = appTeamManager.instance != null && appTeamManager.instance.GetPlayer(sender) != null ? req.Clone(sender) : req;
			if (local == null) { continue; }
			// HashSet.Add returns true only the first time a type is added, which limits the log
			// to once per type.
			if (s_Received.Add(type)) { appDebugMenu.Log("photon > battle event from " + sender + " > " + local); }
			Dispatch(local);
		}
	}

	/// <summary>
	/// 種別からイベントを作る (Request の派生クラスを一度だけ調べて表にする)
	/// </summary>
	private static appBattleEventData.Request CreateRequest(appBattleEventData.Type type)
	{
		// On first use, the table is built by scanning the Request assembly for concrete
		// subclasses with a parameterless constructor. One instance of each is made to read its
		// type, and NONE is excluded. If two classes report the same type, the one found later
		// wins.
		if (s_RequestTypes == null)
		{
			s_RequestTypes = new Dictionary<appBattleEventData.Type, Type>();
			Type baseType = typeof(appBattleEventData.Request);
			foreach (Type t in baseType.Assembly.GetTypes())
			{
				if (t.IsAbstract || !baseType.IsAssignableFrom(t) || t == baseType) continue;
				if (t.GetConstructor(Type.EmptyTypes) == null) continue;
				appBattleEventData.Request sample = Activator.CreateInstance(t) as appBattleEventData.Request;
				if (sample == null || sample.type == appBattleEventData.Type.NONE) continue;
				s_RequestTypes[sample.type] = t;
			}
		}
		Type found;
		if (!s_RequestTypes.TryGetValue(type, out found)) return null;
		return Activator.CreateInstance(found) as appBattleEventData.Request;
	}

	//--------------------------------------------------------------------------------
	//	更新
	//--------------------------------------------------------------------------------
	void Update()
	{
		if (m_Client == null) return;

		// Service pumps the network and runs callbacks, including OnEvent and OnCustomEvent, so
		// incoming events are handled inside this Update.
		m_Client.Service();

		ClientState state = m_Client.State;
		// The request flag resets whenever the client is not on the master, which allows another
		// OpJoinLobby the next time it gets there.
		if (state != ClientState.ConnectedToMaster) m_LobbyRequested = false;
		if (m_Connecting)
		{
			// During an attempt: on reaching the master, join the lobby once. Reaching the lobby
			// ends the attempt, and a disconnect ends it with an error.
			if (state == ClientState.ConnectedToMaster && !m_LobbyRequested)
			{
				m_LobbyRequested = true;
				m_Client.OpJoinLobby();
			}
			else if (state == ClientState.JoinedLobby)
			{
				m_Connecting = false;
			}
			else if (state == ClientState.Disconnected)
			{
				m_Connecting = false;
				m_Error = true;
			}
		}
		else if (state == ClientState.ConnectedToMaster && !m_Disconnecting && !m_LobbyRequested)
		{
			// Back on the master after leaving a room: the lobby is joined again.
			m_LobbyRequested = true;
			m_Client.OpJoinLobby();
		}
		else if (state == ClientState.Disconnected && !m_Disconnecting)
		{
			// A disconnect the manager did not start is reported as an error.
			m_Error = true;
		}
	}

	void LateUpdate()
	{
		// Send_Pack calls made during the frame's Update calls go out here as one event.
		FlushPack();
	}

	void OnDestroy()
	{
		// The static is cleared only if it still points at this object, as when it is destroyed
		// some other way than DestroyInstance.
		if (m_Instance == this) m_Instance = null;
	}
}
