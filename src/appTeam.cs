/*
 * Groups the players fighting on one object layer with that layer's stage setting, checkpoint log
 * and energy bomb controller, and forwards most stage, checkpoint and bomb calls to them. Update
 * drives the stage setting, checkpoints, players and bomb in that order. A team that is not a
 * clone also creates and starts a flexible droper once area information exists. Desc is the
 * room-side team layout by player id; it encodes to JSON arrays of id and uid objects, decodes
 * back, and hashes from its encoded text. The CallPlayer methods walk players, their members'
 * elements and those elements' owners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// チーム
///   1つのオブジェクトレイヤーとステージ設定を持ち、そこで戦うプレイヤーをまとめます。
///   ローカルチームのほか、マルチ時のクローンチームがあります
/// </summary>
public class appTeam
{
	/// <summary>
	/// ルームに保存するチーム構成（メンバーはプレイヤーID）
	/// </summary>
	public class Desc
	{
		public class Member
		{
			/// <summary>
			/// A userId of 0 on either side matches any user in GetParamFromPlayerId.
			/// </summary>
			public int id;
			public long userId;

			public Member() {}
			public Member(int _id, long _userId)
			{
				id = _id;
				userId = _userId;
			}
		}

		public class Param
		{
			public List<Member> members = new List<Member>();
		}

		public List<Param> list = new List<Param>();

		public Desc() {}

		public Desc(sysJson json)
		{
			Decode(json);
		}

		/// <summary>
		/// プレイヤーIDでチームを探す（userId は 0 なら見ない）
		/// </summary>
		public Param GetParamFromPlayerId(int playerId, long userId)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == null) { continue; }
				for (int j = 0; j < list[i].members.Count; j++)
				{
					Member m = list[i].members[j];
					// Example: searching player 3 with user 0 returns the first team holding id 3;
					// with user 7, a member (3, 9) is passed over while (3, 0) or (3, 7) matches.
					if (m.id == playerId && (userId == 0 || m.userId == 0 || m.userId == userId))
					{
						return list[i];
					}
				}
			}
			return null;
		}

		public void Add(int teamIndex, int playerId, long userId)
		{
			// Missing teams are padded with empty entries, so Add(2, ...) on an empty list makes
			// three teams. Remove comes first so a player id sits in only one team.
			while (list.Count <= teamIndex) { list.Add(new Param()); }
			Remove(playerId);
			list[teamIndex].members.Add(new Member(playerId, userId));
		}

		public void Remove(int playerId)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == null) { continue; }
				// Every member with this id is removed from every team, whatever its userId.
				list[i].members.RemoveAll(m => m.id == playerId);
			}
		}

		public sysJson Encode()
		{
			sysJson json = new sysJson(sysJson.Type.ARRAY);
			for (int i = 0; i < list.Count; i++)
			{
				sysJson team = new sysJson(sysJson.Type.ARRAY);
				if (list[i] != null)
				{
					for (int j = 0; j < list[i].members.Count; j++)
					{
						sysJson member = new sysJson(sysJson.Type.OBJECT);
						member.AddField("id", list[i].members[j].id);
						// The uid is written as a string and read back with long.TryParse, so a
						// value that does not parse decodes as 0.
						member.AddField("uid", list[i].members[j].userId.ToString());
						team.Add(member);
					}
				}
				// Null teams are written as empty arrays, so team positions survive a round trip.
				json.Add(team);
			}
			return json;
		}

		/// <summary>
		/// 内容から作るハッシュ (appHomeQuestMultiView はこれでチームの変化を見る)
		/// </summary>
		public override int GetHashCode()
		{
			// Equal teams with members in the same order hash alike; a different member order
			// prints differently and so hashes differently.
			return Encode().Print().GetHashCode();
		}

		public void Decode(sysJson json)
		{
			list.Clear();
			if (json == null) { return; }
			// The sysJson is printed to text and parsed again with MiniJSONUtil.
			IList teams = MiniJSONUtil.Decode(json.Print()) as IList;
			if (teams == null) { return; }
			for (int i = 0; i < teams.Count; i++)
			{
				Param param = new Param();
				// A team entry that is not a list still adds an empty team, keeping later team
				// indices in place.
				IList members = teams[i] as IList;
				if (members != null)
				{
					for (int j = 0; j < members.Count; j++)
					{
						IDictionary m = members[j] as IDictionary;
						// Member entries that are not dictionaries are skipped.
						if (m == null) { continue; }
						long uid = 0;
						long.TryParse(MiniJSONUtil.GetSafeString(m, "uid", "0"), out uid);
						param.members.Add(new Member(MiniJSONUtil.GetSafeInt(m, "id", 0), uid));
					}
				}
				list.Add(param);
			}
		}
	}

	/// <summary>
	/// 天候演出の制御（演出はなし。状態のみ持つ）
	/// </summary>
	public class WeatherController
	{
		public bool isActive;
		public void Initialize() { isActive = false; }
		/// <summary>
		/// Only the flag is set; neither argument is stored.
		/// </summary>
		public void SetWeather<TWeather, TDamage>(TWeather weather, TDamage damage) { isActive = true; }
	}

	private int m_Index;
	private appObjectLayer m_ObjectLayer;
	private List<appTeamPlayer> m_Players = new List<appTeamPlayer>();
	/// <summary>
	/// Clone teams never create a flexible droper in Update.
	/// </summary>
	private bool m_Clone = false;

	private float m_BattleTime = 0.0f;
	private int m_DeadCount = 0;
	private Dictionary<int, float> m_AreaTimes = new Dictionary<int, float>();
	private Dictionary<int, int> m_AreaRanks = new Dictionary<int, int>();
	/// <summary>
	/// Keyed by id, so a later Buffer with the same id replaces the earlier info.
	/// </summary>
	private Dictionary<int, appConditionProcessor.ParamInfo> m_Buffers = new Dictionary<int, appConditionProcessor.ParamInfo>();

	private bool m_DashAttack = false;
	private bool m_JumpCombo = false;
	private bool m_GuardBuff = false;

	public appStageSetting stageSetting;
	// 戦闘中のドロップ（ヘイト・興奮）判定：ローカルチームだけが持ち、マップを読み終えたら始める
	public appFlexibleDroper flexibleDroper;
	/// <summary>
	/// Makes the droper's Initialize run once per droper; Release resets it so a new droper is
	/// started again.
	/// </summary>
	private bool m_DroperStarted = false;
	public appEnergyBombController energyBombCtrl;
	public WeatherController weatherCtrl;
	public bool isDisp = true;
	public GameObject rootObject { get { return m_ObjectLayer != null ? m_ObjectLayer.root : null; } }

	/// <summary>
	/// ローカル（自分が操作する）チームか
	/// </summary>
	public bool isLocal { get { return appTeamManager.localTeam == this; } }
	/// <summary>
	/// This reflects the Photon connection as a whole, not anything stored on this team.
	/// </summary>
	public bool isMulti { get { return appPhotonManager.IsConnected(); } }

	public appTeam(int index, appObjectLayer layer, bool clone)
	{
		m_Index = index;
		m_ObjectLayer = layer;
		m_Clone = clone;
		stageSetting = new appStageSetting();
		// The checkpoint log exists from construction, so Update and the checkpoint calls can
		// reach it; Initialize resets it.
		m_CheckPoint = new appCheckPoint(this);
	}

	public void Initialize()
	{
		stageSetting.Initialize(this);
		m_CheckPoint.Initialize();
		// The bomb controller is created only when absent, so a repeated Initialize keeps the
		// existing controller and its charge; after Release it is null and is created again here.
		if (energyBombCtrl == null)
		{
			energyBombCtrl = new appEnergyBombController(this);
			energyBombCtrl.Initialize();
		}
		for (int i = 0; i < m_Players.Count; i++)
		{
			m_Players[i].Initialize();
		}
	}

	public void Release()
	{
		if (flexibleDroper != null)
		{
			flexibleDroper.Release();
			flexibleDroper = null;
		}
		m_DroperStarted = false;
		if (energyBombCtrl != null)
		{
			energyBombCtrl.Release();
			energyBombCtrl = null;
		}
		for (int i = 0; i < m_Players.Count; i++)
		{
			m_Players[i].Release();
		}
		// Players are released and dropped, so they must be added again with AddPlayer before the
		// next InstantiatePlayer.
		m_Players.Clear();
	}

	public void Update()
	{
		if (stageSetting != null) { stageSetting.Update(); }
		m_CheckPoint.Update();
		// Area information appears only after the map is set up, so the droper starts on the first
		// frame it exists, not at Initialize.
		if (!m_Clone && stageSetting != null && stageSetting.GetAreaInfos() != null && stageSetting.GetAreaInfos().Length > 0)
		{
			if (flexibleDroper == null)
			{
				flexibleDroper = new appFlexibleDroper(this);
			}
			if (!m_DroperStarted)
			{
				flexibleDroper.Initialize();
				m_DroperStarted = true;
			}
			flexibleDroper.Update();
		}
		for (int i = 0; i < m_Players.Count; i++)
		{
			m_Players[i].Update();
		}
		if (energyBombCtrl != null) { energyBombCtrl.Update(); }
	}

	public void AddPlayer(appTeamPlayer player)
	{
		m_Players.Add(player);
	}

	#region 取得
	public int GetIndex() { return m_Index; }
	public bool IsClone() { return m_Clone; }
	public bool IsConnected() { return appPhotonManager.IsConnected(); }
	public appObjectLayer GetObjectLayer() { return m_ObjectLayer; }
	public Vector3 GetObjectLayerOffset() { return m_ObjectLayer != null ? m_ObjectLayer.offset : Vector3.zero; }
	public appStageSetting GetStageSetting() { return stageSetting; }
	public appStageSetting.AreaInfo GetAreaInfo(int index) { return stageSetting.GetAreaInfo(index); }
	public appStageSetting.AreaInfo[] GetAreaInfos() { return stageSetting.GetAreaInfos(); }
	/// <summary>
	/// Stage elements are searched first and player elements only when none matches.
	/// </summary>
	public appObjectElement FindElement(int index) { return stageSetting.FindElement(index) ?? FindPlayerElement(index); }

	private appObjectElement FindPlayerElement(int index)
	{
		appObjectElement found = null;
		// The found check keeps the first match, although every element is still visited.
		CallPlayerElement(delegate(appCharaElement e) { if (found == null && e.IsEqual(index)) { found = e; } });
		return found;
	}

	public List<appTeamPlayer> GetPlayerList() { return m_Players; }
	public appTeamPlayer[] GetPlayers() { return m_Players.ToArray(); }
	public int GetPlayerNum() { return m_Players.Count; }
	public appTeamPlayer GetPlayerLeader()
	{
		// The leader is the first player added.
		return m_Players.Count > 0 ? m_Players[0] : null;
	}
	public bool IsPlayerState(appTeamPlayer.State state)
	{
		for (int i = 0; i < m_Players.Count; i++)
		{
			// An empty team returns true.
			if (!m_Players[i].IsState(state)) { return false; }
		}
		return true;
	}
	public bool IsLoad() { return stageSetting.IsLoad(); }
	public bool IsLoaded() { return stageSetting.IsLoaded(); }
	#endregion

	#region 呼び出し
	public void CallPlayer(Action<appTeamPlayer> func)
	{
		// Walking a copy lets func add or remove players during the loop without breaking it.
		appTeamPlayer[] players = m_Players.ToArray();
		for (int i = 0; i < players.Length; i++)
		{
			if (players[i] != null) { func(players[i]); }
		}
	}
	public void CallPlayerElement(Action<appCharaElement> func)
	{
		CallPlayer(delegate(appTeamPlayer player)
		{
			for (int i = 0; i < player.GetMemberCount(); i++)
			{
				appTeamPlayer.Member member = player.GetMember(i);
				if (member != null && member.GetElement() != null) { func(member.GetElement()); }
			}
		});
	}
	public void CallPlayerObject(Action<appObject> func)
	{
		CallPlayerElement(delegate(appCharaElement element)
		{
			// Elements without an owner are skipped.
			if (element.hasOwner) { func(element.GetOwner()); }
		});
	}
	public void CallPlayerObject<T>(Action<T> func) where T : appObject
	{
		CallPlayerObject(delegate(appObject obj)
		{
			// Objects of other types are skipped.
			T t = obj as T;
			if (t != null) { func(t); }
		});
	}
	#endregion

	#region ステージ
	public void SetResource(object res) { stageSetting.SetResource(res); }
	public void LoadMap(string mapName) { stageSetting.LoadMap(mapName); }
	public void LoadAreaMap() { stageSetting.LoadAreaMap(); }
	public void SetupAreaMap()
	{
		// 各エリアの構造とオブジェクト要素を作る
		for (int i = 0; i < stageSetting.GetAreaNum(); i++) { stageSetting.CreateElement(i); }
	}
	public void LoadAreaObject(int areaIndex) { stageSetting.LoadAreaObject(areaIndex); }
	/// <summary>
	/// 再開：各エリアの要素へ中断時の状態を戻し、エナジーボムのたまりを戻す
	/// </summary>
	public void Resume(appStageSetting.ResumeInfo info)
	{
		if (info.map_area_infos != null)
		{
			// Bounded by both the saved areas and the current areas; extra entries on either side
			// are ignored.
			for (int i = 0; i < info.map_area_infos.Length && i < stageSetting.GetAreaNum(); i++)
			{
				appStageSetting.AreaInfo area = stageSetting.GetAreaInfo(i);
				if (area == null || info.map_area_infos[i] == null) { continue; }
				for (int j = 0; j < area.elements.Count; j++)
				{
					appObjectElement element = area.elements[j];
					System.Collections.IDictionary data;
					// Saved state is keyed by the hash of the element's GUID string, with a null
					// GUID treated as empty; elements with no saved entry keep their current
					// state.
					if (element != null && info.map_area_infos[i].TryGetValue((element.GetGuid() ?? string.Empty).GetHashCode(), out data))
					{
						element.OnResume(data);
					}
				}
			}
		}
		// The bomb charge is restored even when there is no saved area data.
		SetEnergyBombChargeCount(info.player_energyBomb);
	}

	/// <summary>
	/// プレイヤーのキャラクタ要素を作り、インスタンス化する
	/// </summary>
	public void InstantiatePlayer()
	{
		appStageSetting.AreaInfo area = stageSetting.GetCurrentArea();
		Vector3 pos = GetObjectLayerOffset();
		if (area != null)
		{
			// x adds the area's base position and offset, y adds only the offset, and z stays at
			// the layer offset.
			pos.x += area.GetBasePos() + area.offset.x;
			pos.y += area.offset.y;
		}
		int areaNum = stageSetting.GetAreaNum();
		for (int i = 0; i < m_Players.Count; i++)
		{
			// Elements are created only for players with no members yet; players that already have
			// members are just instantiated again.
			if (m_Players[i].GetMemberCount() == 0)
			{
				m_Players[i].CreateElement(m_ObjectLayer, pos, areaNum);
				// 隊列（SetupGroup）はメンバーを作る前に組まれている: 作ったメンバーで組み直す
				m_Players[i].SetupGroup();
			}
			m_Players[i].Instantiate();
		}
	}

	public appCharaElement Summon(appObject.Side side, int lv, string id, Vector3 pos)
	{
		appStageSetting.AreaInfo area = stageSetting.GetCurrentArea();
		if (area == null) { return null; }
		// The world position is made layer-local by subtracting the layer offset; with no current
		// area, nothing is summoned and null is returned.
		appCharaElement element = area.CreateElementSummon(null, side, lv, id, pos - GetObjectLayerOffset(), null);
		if (element != null)
		{
			element.Instantiate(true);
		}
		return element;
	}
	#endregion

	#region 時間・記録
	public float GetBattleTime() { return m_BattleTime; }
	public void SetBattleTime(float time) { m_BattleTime = time; }
	public int GetDeadCount() { return m_DeadCount; }
	public void AddDeadCount() { m_DeadCount++; }
	public void SetAreaReady(int areaIndex)
	{
		appStageSetting.AreaInfo area = stageSetting.GetAreaInfo(areaIndex);
		if (area != null) { area.SetReady(true); }
	}
	public void SetAreaTime(int areaIndex, float time) { m_AreaTimes[areaIndex] = time; }
	public int GetAreaRank(int areaIndex)
	{
		int rank;
		// An area with no recorded rank gives 0.
		return m_AreaRanks.TryGetValue(areaIndex, out rank) ? rank : 0;
	}
	public int CalcAreaRankWaiting(int areaIndex)
	{
		int rank = GetAreaRank(areaIndex);
		return rank;
	}
	#endregion

	#region チェックポイント
	// チェックポイント（旗・ボス出現・警告・ウェーブ表示など）の記録と表示の順番待ち
	private appCheckPoint m_CheckPoint;
	public void AddCheckPointBossAppear(int areaIndex, float time) { m_CheckPoint.AddBossAppear(areaIndex, time); }
	public void AddCheckPointBossAppearAlert() { m_CheckPoint.AddEnableAlert(); }
	// 警告表示が順番待ちか表示中の間は true
	public bool IsBossApperAlert() { return m_CheckPoint.IsContainsLog(appCheckPoint.WindowMode.ALERT); }
	public void AddCheckPointBossDizzy(int areaIndex) { m_CheckPoint.AddBossDizzy(areaIndex); }
	public void AddCheckPointBossEscapeMulti_NotLocal(int areaIndex, float time) { m_CheckPoint.AddBossEscape_MultiNotLocal(areaIndex, time); }
	/// <summary>
	/// The time is recorded in m_AreaTimes as well as queued for display.
	/// </summary>
	public void AddCheckPointClearTime(int areaIndex, float time) { m_AreaTimes[areaIndex] = time; m_CheckPoint.AddEnableClearTime(areaIndex, time); }
	public void AddCheckPointRanking(int areaIndex) { m_CheckPoint.AddEnableRanking(areaIndex); }
	public void AddCheckPointTresure(int areaIndex, float time) { m_CheckPoint.AddTresure(areaIndex, time); }
	public void AddCheckPointWaveMoving(int areaIndex) { m_CheckPoint.AddWaveMoving(areaIndex); }
	public void AddCheckPointWaveStart(int areaIndex, int num) { m_CheckPoint.AddWaveStart(areaIndex, num); }
	public void EnableCheckPointBossEscapeMultiLocal(int areaIndex, float time) { m_CheckPoint.AddEnableBossEscape_MultiLocal(areaIndex, time); }
	public void EnableCheckPointBossEscapeSolo() { m_CheckPoint.AddEnableBossEscapeSolo(); }
	public void RemoveCheckPointWindow(appCheckPoint.WindowMode mode, appCheckPoint.Type type) { m_CheckPoint.Remove(mode, type); }
	#endregion

	#region 能力アクション
	/// <summary>
	/// リーダーの能力からチームのアクション能力を決める
	/// </summary>
	public void SetupAbilityAction()
	{
		// All three flags are reset and then OR-ed across every player object, so one member with
		// either the leader-action or the luck ability turns a flag on.
		m_DashAttack = m_JumpCombo = m_GuardBuff = false;
		CallPlayerObject(delegate(appObject obj)
		{
			m_DashAttack |= obj.HasAbility(appAbility.Type.LEADERACTION_DASHATTACK) || obj.HasAbility(appAbility.Type.LUCK_DASHATTACK);
			m_JumpCombo |= obj.HasAbility(appAbility.Type.LEADERACTION_JUMPATTACK) || obj.HasAbility(appAbility.Type.LUCK_JUMPATTACK);
			m_GuardBuff |= obj.HasAbility(appAbility.Type.LEADERACTION_GUARDBUFF) || obj.HasAbility(appAbility.Type.LUCK_GUARDBUFF);
		});
	}
	public bool HasDashAttack() { return m_DashAttack; }
	public bool HasJumpCombo() { return m_JumpCombo; }
	public bool HasGuardBuff() { return m_GuardBuff; }

	public void Buffer(int id, appConditionProcessor.ParamInfo info) { m_Buffers[id] = info; }
	public void RemoveBuffer(int id) { m_Buffers.Remove(id); }
	#endregion

	#region エナジーボム
	// たまり数（飛んでいる途中の分も含む。中断データに入る）
	public int GetEnergyBombChargeCount() { return energyBombCtrl != null ? Mathf.Max(0, energyBombCtrl.GetChargeCount()) : 0; }
	public void SetEnergyBombChargeCount(int count) { if (energyBombCtrl != null) { energyBombCtrl.SetChargeCount(count); } }
	// 応援でたまる合計を先に登録する（玉は AddEnergyBombSegment で届く）
	public void AddEnergyBombChargeSum(int value) { if (energyBombCtrl != null) { energyBombCtrl.AddChargeSum(value); } }
	// 能力でのたまり：合計を登録し、画面端から玉を飛ばす
	public void AddEnergyBombPoint(int value)
	{
		if (energyBombCtrl == null) { return; }
		// The sum is registered before the direct orbs are sent.
		energyBombCtrl.AddChargeSum(value);
		energyBombCtrl.AddDirect(value);
	}
	public void AddEnergyBombSegment(appUICheerController.ParamInfo info, Vector3 pos) { if (energyBombCtrl != null) { energyBombCtrl.Add(info, pos); } }
	public void SetEnergyBombLevelMax() { if (energyBombCtrl != null) { energyBombCtrl.SetLevelMax(); } }
	public void RegistEnergyBombCameraPos() { if (energyBombCtrl != null) { energyBombCtrl.RegistCameraPos(); } }
	public void StartEnergyBombDirectionMode() { if (energyBombCtrl != null) { energyBombCtrl.StartDirectionMode(); } }
	public bool IsFireEnergyBombEnable() { return energyBombCtrl != null && energyBombCtrl.enableFire; }
	public void FireEnergyBomb() { if (energyBombCtrl != null) { energyBombCtrl.Fire(); } }
	public void FireEnergyBombMulti(Vector2 pos, Vector2 target, int level) { if (energyBombCtrl != null) { energyBombCtrl.FireMulti(pos, target, level); } }
	public void TouchEnergyBomb() { if (energyBombCtrl != null) { energyBombCtrl.Touch(); } }
	#endregion
}
