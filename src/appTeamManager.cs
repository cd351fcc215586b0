/*
 * Builds and owns the teams of a game scene and ticks them each frame. Initialize puts the local
 * player in team 0, then, inside a Photon room, adds the room's other members to the local team or
 * to new teams. The player queries flatten the teams into one list each time they are called. The
 * master state is read from and written to the room when there is one, and kept locally otherwise.
 * The instance is set in Awake, and Release clears the teams and the static local team and player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;

/// <summary>
/// チーム管理
///   ゲームシーンに置かれ、チームとプレイヤーを作り毎フレーム更新します。
///   ローカルチーム・ローカルプレイヤーとゲーム全体の進行状態（MasterState）を持ちます
/// </summary>
[AddComponentMenu("Scripts/Objects/Common/appTeamManager")]
public class appTeamManager : sysMonoBehaviour
{
	/// <summary>
	/// ゲーム全体の状態
	/// </summary>
	public enum MasterState
	{
		/// <summary>
		/// Initialize sets the state to NONE, and it is also the local value while offline until
		/// SetMasterState is called.
		/// </summary>
		NONE = 0,
		TOGAME,
		GAMING,
		CONTINUE,
		GAME_CLEAR,
		GAME_OVER,
		RETIRE,
		BACKHOME,
	}

	/// <summary>
	/// Assigned in Awake and never cleared here, so the component that woke last is the one
	/// returned.
	/// </summary>
	private static appTeamManager m_Instance = null;
	public static appTeamManager instance { get { return m_Instance; } }

	/// <summary>
	/// Static, so these outlive the component until Release sets them to null.
	/// </summary>
	public static appTeam localTeam = null;
	public static appTeamPlayer localPlayer = null;

	private List<appTeam> m_Teams = new List<appTeam>();
	private MasterState m_MasterState = MasterState.NONE;
	/// <summary>
	/// Both counters are reset to zero by Initialize, and their setters store any value without
	/// checks.
	/// </summary>
	private int m_RescueNum = 0;
	private int m_ReviveNum = 0;

	void Awake()
	{
		m_Instance = this;
	}

	/// <summary>
	/// 初期化：ローカルチームとローカルプレイヤーを作る
	/// </summary>
	public new bool Initialize()
	{
		base.Initialize();
		// Clearing the list and counters lets Initialize rebuild everything when it is called
		// again.
		m_Teams.Clear();
		m_MasterState = MasterState.NONE;
		m_RescueNum = 0;
		m_ReviveNum = 0;

		// The local team is always index 0 on the default layer, and it is the only team built
		// with false as the third argument.
		appTeam team = new appTeam(0, appObjectLayer.defaultLayer, false);
		m_Teams.Add(team);
		localTeam = team;

		// Stays 0 when offline; it is used both to find the local player's team entry and to skip
		// the local player among the room members.
		int id = 0;
		if (appPhotonManager.IsConnected() && appPhotonManager.instance != null && appPhotonManager.instance.GetLocalPlayer() != null)
		{
			id = appPhotonManager.instance.GetLocalPlayer().ID;
		}
		appTeamPlayer player = new appTeamPlayer(team, appPlayerPrefs.GetUserName(), id, appPlayerPrefs.GetUserId(), appCommon.instance.playerDesc);
		team.AddPlayer(player);
		localPlayer = player;

		team.Initialize();

		// マルチ：ルームのチーム構成（"team"）から他のメンバーを作る。ローカルはチーム0・レイヤー0、
		// 他のチームは構成の順に1から（各メンバーの部隊は Photon の "troops"）
		Room room = appPhotonManager.IsConnected() ? appPhotonManager.instance.GetRoom() : null;
		appTeam.Desc desc = room != null ? appPhotonUtil.GetTeamDesc(room) : null;
		for (int i = 0; desc != null && i < desc.list.Count; i++)
		{
			if (desc.list[i] == null) { continue; }
			// Members of the entry that holds the local player go into the local team; for other
			// entries, a team is created only on the first live remote member, so an entry with
			// none makes no team.
			appTeam remote = desc.list[i] == desc.GetParamFromPlayerId(id, 0) ? team : null;
			for (int j = 0; j < desc.list[i].members.Count; j++)
			{
				Player member = appPhotonUtil.GetPlayer(room, desc.list[i].members[j].id);
				// Skips members no longer in the room and the local player, who was already added
				// above.
				if (member == null || member.ID == id) { continue; }
				if (remote == null)
				{
					// The index is the current count, so only created teams take numbers: with two
					// remote entries they become teams 1 and 2, on layers GetLayer(1) and
					// GetLayer(2).
					remote = new appTeam(m_Teams.Count, appObjectLayer.GetLayer(m_Teams.Count), true);
					m_Teams.Add(remote);
				}
				remote.AddPlayer(new appTeamPlayer(remote, member.NickName, member.ID, appPhotonUtil.GetUserId(member), appPhotonUtil.GetTroops(member)));
				appDebugMenu.Log("team " + remote.GetIndex() + " member > " + member.ID + " " + member.NickName);
			}
			// The local team was initialized before its remote members were added and is not
			// initialized again; remote teams are initialized once they hold all their members.
			if (remote != null && remote != team) { remote.Initialize(); }
		}
		return true;
	}

	public override void Release()
	{
		for (int i = 0; i < m_Teams.Count; i++)
		{
			m_Teams[i].Release();
		}
		m_Teams.Clear();
		localTeam = null;
		localPlayer = null;
		base.Release();
	}

	void Update()
	{
		if (!isInitialized) { return; }
		// Iterating over a copy lets a team's Update change m_Teams without breaking the loop.
		appTeam[] teams = m_Teams.ToArray();
		for (int i = 0; i < teams.Length; i++)
		{
			teams[i].Update();
		}
	}

	#region チーム
	/// <summary>
	/// Returns the live list, so a caller's changes affect the manager; GetTeams returns a copy.
	/// </summary>
	public List<appTeam> GetTeamList() { return m_Teams; }
	public appTeam[] GetTeams() { return m_Teams.ToArray(); }
	public int GetTeamNum() { return m_Teams.Count; }
	/// <summary>
	/// Matches each team's own index rather than its position in the list, and returns null when no
	/// team matches.
	/// </summary>
	public appTeam GetTeam(int index)
	{
		for (int i = 0; i < m_Teams.Count; i++)
		{
			if (m_Teams[i].GetIndex() == index) { return m_Teams[i]; }
		}
		return null;
	}
	public appTeam GetTeam(appObjectLayer layer)
	{
		if (layer == null) { return null; }
		for (int i = 0; i < m_Teams.Count; i++)
		{
			if (m_Teams[i].GetObjectLayer() == layer) { return m_Teams[i]; }
		}
		return null;
	}
	public void CallTeam(Action<appTeam> func)
	{
		appTeam[] teams = m_Teams.ToArray();
		for (int i = 0; i < teams.Length; i++)
		{
			func(teams[i]);
		}
	}
	/// <summary>
	/// True when there are no teams.
	/// </summary>
	public bool IsLoaded()
	{
		for (int i = 0; i < m_Teams.Count; i++)
		{
			if (!m_Teams[i].IsLoaded()) { return false; }
		}
		return true;
	}
	#endregion

	#region プレイヤー
	/// <summary>
	/// Builds a new list on every call, in team order, and each player query below rebuilds it.
	/// </summary>
	public List<appTeamPlayer> GetPlayerList()
	{
		List<appTeamPlayer> list = new List<appTeamPlayer>();
		for (int i = 0; i < m_Teams.Count; i++)
		{
			list.AddRange(m_Teams[i].GetPlayerList());
		}
		return list;
	}
	public appTeamPlayer[] GetPlayers() { return GetPlayerList().ToArray(); }
	public int GetPlayerNum() { return GetPlayerList().Count; }
	public appTeamPlayer GetPlayer(int id)
	{
		List<appTeamPlayer> list = GetPlayerList();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].GetId() == id) { return list[i]; }
		}
		return null;
	}
	/// <summary>
	/// ルームのホスト（マスタークライアント）のプレイヤー
	/// </summary>
	public appTeamPlayer GetRoomHostPlayer()
	{
		List<appTeamPlayer> list = GetPlayerList();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].isMasterClient) { return list[i]; }
		}
		// Falls back to the local player when no player is flagged as master client, for example
		// when offline.
		return localPlayer;
	}
	public bool IsMasterClient()
	{
		return localPlayer != null && localPlayer.isMasterClient;
	}
	/// <summary>
	/// Every player must be in the state, so this is true when there are no players.
	/// </summary>
	public bool IsPlayerState(appTeamPlayer.State state)
	{
		List<appTeamPlayer> list = GetPlayerList();
		for (int i = 0; i < list.Count; i++)
		{
			if (!list[i].IsState(state)) { return false; }
		}
		return true;
	}
	/// <summary>
	/// ローカル以外に活動中のプレイヤーがいるか
	/// </summary>
	public bool IsActiveOtherPlayers()
	{
		List<appTeamPlayer> list = GetPlayerList();
		for (int i = 0; i < list.Count; i++)
		{
			// Counts only remote players who are not com and are still connected.
			if (list[i] != localPlayer && !list[i].isCom && list[i].IsConnected()) { return true; }
		}
		return false;
	}
	public void CallPlayer(Action<appTeamPlayer> func)
	{
		CallTeam(delegate(appTeam team) { team.CallPlayer(func); });
	}
	public void CallPlayer(Action<appTeamPlayer> func, Func<appTeamPlayer, bool> comparison)
	{
		// A null comparison lets every player through.
		CallPlayer(delegate(appTeamPlayer player) { if (comparison == null || comparison(player)) { func(player); } });
	}
	public void CallComPlayer(Action<appTeamPlayer> func)
	{
		CallPlayer(delegate(appTeamPlayer player) { if (player.isCom) { func(player); } });
	}
	public void CallPlayerElement(Action<appCharaElement> func)
	{
		CallTeam(delegate(appTeam team) { team.CallPlayerElement(func); });
	}
	public void CallPlayerObject(Action<appObject> func)
	{
		CallTeam(delegate(appTeam team) { team.CallPlayerObject(func); });
	}
	public void CallPlayerObject(Action<appObject> func, Func<appObject, bool> comparison)
	{
		CallPlayerObject(delegate(appObject obj) { if (comparison == null || comparison(obj)) { func(obj); } });
	}
	#endregion

	#region 状態
	// マルチではルームの "state" で全員が共有する
	public void SetMasterState(MasterState state)
	{
		// The local copy is always kept, and the room copy is written only while connected to a
		// room.
		m_MasterState = state;
		Room room = appPhotonManager.IsConnected() ? appPhotonManager.instance.GetRoom() : null;
		if (room != null) { appPhotonUtil.SetState(room, state); }
	}
	public MasterState GetMasterState()
	{
		Room room = appPhotonManager.IsConnected() ? appPhotonManager.instance.GetRoom() : null;
		// Inside a room the room's value wins, so a state set by another client is seen here.
		return room != null ? appPhotonUtil.GetState(room) : m_MasterState;
	}
	public bool IsMasterState(MasterState state) { return GetMasterState() == state; }
	public int GetRescueNum() { return m_RescueNum; }
	/// <summary>
	/// 復活回数（ルーム全体で共有する）
	/// </summary>
	public int GetReviveNum() { return m_ReviveNum; }
	/// <summary>
	/// Both setters change only the local fields; nothing is written to the room.
	/// </summary>
	public void SetReviveNum(int num) { m_ReviveNum = num; }
	public void SetRescueNum(int num) { m_RescueNum = num; }
	#endregion
}
