/*
 * Records per-wave play statistics for the current quest and hands them to the quest-finish
 * request, or restores them when a quest resumes. Initialize creates the SecurityLogData_Main that
 * all other methods write into. StartQuest resets it unless resuming, StartResume reloads it, and
 * StartWave appends one SecurityLogData_Wave per new area. The Add and Set methods look up the
 * wave for the local team's current area index and update its counters. KARMA_LEVEL.NONE turns off
 * recording and serialization. Each data class has an IDictionary form and a sysJson form with the
 * same keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// チートチェッカ
/// </summary>
[AddComponentMenu("Scripts/System/Common/sysCheatChecker")]

//-------------------------------------------------------
//クエスト開始時
//waveのcount時
//アイテム使用
//エネルギー、クリスタルシャードなどの回収
//ダメージ取得
//-------------------------------------------------------
//クエストスタートタイミング
//クエスト終了タイミング
//waveスタートタイミング　クエスト継続時も
//waveエンドタイミング　クエスト継続時も
//ダメージ処理(均衡をもとめる)
//ストライクショット
//アイテム実効
//エネルギー回収
//クリスタルシャードの回収
//クリスタルの収集
//コインの収集
//-------------------------------------------------------

public class sysSecurityLog : sysMonoSingleton<sysSecurityLog>
{
	/// <summary>
	/// Null until Initialize runs, so every recording method needs Initialize first.
	/// </summary>
	public SecurityLogData_Main m_SecurityLogData;
	/// <summary>
	/// Copied into the log only by StartQuest; changing it later affects whether recording happens
	/// but not the stored karma value.
	/// </summary>
	public KARMA_LEVEL m_KarmaLevel = KARMA_LEVEL.NORMAL;

	//-------------------------------------------------------

	public sysSecurityLog()
	{
	}

	/// <summary>
	/// Empty body, so the strings that callers build for it are discarded.
	/// </summary>
	public void DebugLog(System.Object message)
	{
	}

	public void DebugWarning(System.Object message)
	{
	}

	public override void OnSceneLoaded(int level)
	{
	}

	public override void Initialize()
	{
		// Keeps a second Initialize call from replacing the collected log.
		if (isInitialized) return;

		base.Initialize();

		GameObject.DontDestroyOnLoad(this);

		m_SecurityLogData = new SecurityLogData_Main();
	}

	protected override void Update()
	{

	}
	//-------------------------------------------------------

	public void SetKarma(KARMA_LEVEL karma)
	{
		DebugLog("SecKarma = " + karma + "    (int)" + (int)karma);
		m_KarmaLevel = karma;
	}
	public KARMA_LEVEL GetKarma()
	{
		return this.m_KarmaLevel;
	}

	public bool checkKarmaOffLevel()
	{
		if (m_KarmaLevel == KARMA_LEVEL.NONE)
		{
			return true;
		}
		return false;
	}

	public SecurityLogData_Wave getWaveData4areaIndex(int areaIndex)
	{
		// Only StartWave adds entries, so any area index at or past the list length returns null
		// and the caller records nothing.
		if (m_SecurityLogData._listWaveData.Count <= areaIndex)
		{
			DebugLog(" no create waveData   -> index = " + areaIndex + "     nowWaveCnt = " + m_SecurityLogData._listWaveData.Count);
			return null;
		}
		return m_SecurityLogData._listWaveData[areaIndex];
	}

	public SecurityLogData_Wave getWaveDataCurrentIndex()
	{
		// The wave is chosen by the team's current area index, not by any argument of the calling
		// method.
		appStageSetting _StageSet = appTeamManager.localTeam.GetStageSetting();
		return getWaveData4areaIndex(_StageSet.GetCurrentAreaIndex());
	}

	//------------------------------------------

	public void StartQuest(string mapId, bool resume_is_valid)
	{
		// On resume the wave list restored by StartResume is kept; only map_id and karma are
		// written again.
		if (resume_is_valid == false)
		{
			m_SecurityLogData.clean();
		}
		m_SecurityLogData.map_id = mapId;
		m_SecurityLogData.karma = (int)m_KarmaLevel;
	}
	public void StartResume(appStageSetting.ResumeInfo resumeInfo)
	{
		// Resets first so fields missing from the saved data start from clean values. resume_cnt
		// is incremented after the restore, so a saved count of 2 becomes 3.
		m_SecurityLogData.clean();
		m_SecurityLogData.setJsonData(resumeInfo.security_log);
		// ------
		m_SecurityLogData.resume_cnt ++;
	}

	public void EndQuest(appNetElm_QuestFinish.Request.FinishStatus resultType)
	{

	}
	public void StartWave(appStageSetting.AreaInfo areaInfo)
	{
		if (checkKarmaOffLevel())
		{
			return; //処理カット
		}

		DebugLog("StartWave > [ " +areaInfo.index+ " ]");
		// Adds at most one entry per call. If areaInfo.index is 3 while the list holds 1 entry,
		// one entry with index 3 lands at position 1, and lookups for area 3 still return null.
		if (m_SecurityLogData._listWaveData.Count <= areaInfo.index)
		{
			SecurityLogData_Wave _dataWave = new SecurityLogData_Wave();
			_dataWave.index = areaInfo.index;
			m_SecurityLogData._listWaveData.Add(_dataWave);
			DebugLog(" Wave -Add Data");
		}
		
		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		
		// Runs again on a repeated StartWave for the same area, overwriting the earlier start_hp.
		_wave.start_hp = appTeamManager.localPlayer.GetLife();
		
	}
	public void EndWave(appStageSetting.AreaInfo areaInfo)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		_wave.end_hp = appTeamManager.localPlayer.GetLife();
	}

	public void SetDamage(appObject.DamageMessageRegister msgReg, float damage)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}

		if (msgReg == null || msgReg.sender == null) return;

		// max_damage keeps the largest damage sent by ally characters and min_damage the smallest
		// sent by enemy characters; damage from any other sender type or side changes neither.
		if (_wave.max_damage<damage && msgReg.sender.GetType() == appObject.Type.CHARA && msgReg.sender.GetSide() == appObject.Side.ALLY)
		{
			_wave.max_damage = damage;
		}
		if (_wave.min_damage > damage && msgReg.sender.GetType() == appObject.Type.CHARA && msgReg.sender.GetSide() == appObject.Side.ENEMY)
		{
			_wave.min_damage = damage;
		}
	}
	public void AddStrikeShotNum(appChara owner)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		if( owner == null ){ return; } //処理カット

		// Only hero characters count toward strike shots.
		if( !owner.isHero ){ return; }

		DebugLog("StrikeShot Add  [" + owner.GetName() + "]");

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		// The first member whose element index matches the owner's element gets the count, stored
		// in the slot for that member's index.
		for (int i = 0; i < appTeamManager.localPlayer.GetMemberCount(); i++)
		{
			appTeamPlayer.Member _member = appTeamManager.localPlayer.GetMember(i);
			if (_member == null) continue;
			if (owner.element.GetIndex() == _member.GetElement().GetIndex())
			{
				// After clean the list has four slots, so member indices 0 to 3 are counted; a
				// restored list may be shorter or longer.
				if (_member.GetIndex() >= _wave.strikeshot_num_list.Count)
				{
					//リストの数を増やさず、処理を抜けてしまう。Bugでもこれでクラッシュは回避できる
					return;
				}
				DebugLog("Hit!!!! index = " + _member.GetIndex() + " memberElemIndex=" + owner.element.GetIndex());

				_wave.strikeshot_num_list[_member.GetIndex()]++;
				break;
			}
		}
	}
	public void AddItem(appItemParam.QuestEffectData effData)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		if( effData == null ){ return; }

		DebugLog("ItemActuate  effType=" + effData.GetEffectType());

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		// One entry per use, stored as the effect type's int value; repeats are kept.
		_wave.item_list.Add((int)effData.GetEffectType());
	}
	public void AddEnemyKillNum(appCharaEnemy deadEnemy)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット
 
		if( deadEnemy == null ){ return; } //処理カット

		// Only enemy characters raise the kill count; anything else only logs and returns.
		if( deadEnemy.GetType() != appObject.Type.CHARA || deadEnemy.GetSide() != appObject.Side.ENEMY )
		{
			DebugLog("DeadEnemy differentType return securityLog -- type=" + deadEnemy.GetType()+ "    side="+deadEnemy.GetSide());
			return;
		}
		DebugLog("DeadEnemy  name=" + deadEnemy.GetName());

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		_wave.kill_enemy_num++;
	}

	public void AddEnergyBomb()
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		DebugLog(" EnergyBomb Add  now =[" +_wave.num_energybomb+"]");
		_wave.num_energybomb++;
	}
	public void AddCrystalShard(int value)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		DebugLog(" CrystalShard Add  now =[" + _wave.num_crystalshard + "]  add to [" + value+"]" );
		_wave.num_crystalshard += value;
	}
	public void AddCrystal(int value)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		DebugLog(" Crystal Add  now =[" + _wave.num_crystal + "]  add to [" + value + "]");
		_wave.num_crystal += value;
	}

	public void AddCoin(int value)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		DebugLog(" Coin Add  now =[" + _wave.num_coin + "]  add to [" + value + "]");
		_wave.num_coin += value;
	}

	public void AddCheat()
	{
		AddCheat(1);
	}
	
	//チート報告用
	public void AddCheat(int value)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		SecurityLogData_Wave _wave = getWaveDataCurrentIndex();
		if (_wave == null)
		{
			return;
		}
		DebugLog(" Ceat Add  now =[" + _wave.cheat_cnt + "]  add to [" + value + "]");
		_wave.cheat_cnt += value;
	}

	//クエスト終了のバトルサーバーへ送る用
	public void SetFinishParam(sysJson FinishParam)
	{
		if( checkKarmaOffLevel() ){ return; } //処理カット

		// The whole log goes under "security_log" in sysJson form; with karma NONE the field is
		// left out.
		FinishParam.AddField("security_log", m_SecurityLogData.getJsonDataOld());
	}

	/// <summary>
	/// Stored in the log as its int value, so NONE is 0 and MAX is 3.
	/// </summary>
	public enum KARMA_LEVEL
	{
		NONE     = 0,
		NORMAL   = 1,
		HIGH     = 2,
		MAX      = 3,
	}
	//-------------------------------------------------------
	public class SecurityLogData_Wave
	{
		// wave-miss対策
		public int index;

		public float start_hp;
		public float end_hp;
		public int tota_recover_hp;
		public float max_damage;
		public float min_damage;
		public int kill_enemy_num;
		public List<int> strikeshot_num_list;
		public List<int> item_list;

		public int num_energybomb;
		public int num_crystalshard;
		public int num_crystal;
		public int num_coin;

		public int cheat_cnt;

		public SecurityLogData_Wave()
		{
			clean();
		}
		
		public void clean()
		{
			index = 0;
			start_hp = 0f;
			end_hp = 0f;
			tota_recover_hp = 0;
			// 設定するようにして、0になってたら危険。
			// -1にはしない。バトルサーバー側とver合わなくなる
			max_damage = 0f;
			// Starts far above any expected damage so the first enemy hit replaces it, while
			// max_damage starts at 0 so the first ally hit above 0 replaces it.
			min_damage = 100000000f;
			kill_enemy_num = 0;
			
			num_energybomb = 0;
			num_crystalshard = 0;
			num_crystal = 0;
			num_coin = 0;

			// チート報告用
			cheat_cnt = 0;

			if (strikeshot_num_list != null)
			{
				strikeshot_num_list.Clear();
			}			
			// One zero counter per party slot, indexed by member index in AddStrikeShotNum.
			strikeshot_num_list = new List<int>() ;//Count=4;
			strikeshot_num_list.Add(0);
			strikeshot_num_list.Add(0);
			strikeshot_num_list.Add(0);
			strikeshot_num_list.Add(0);
			
			if (item_list != null)
			{
				item_list.Clear();
			}
			item_list = new List<int>() ;
		}

		/// <summary>
		/// IDictionary form for MiniJSON, with the same keys as getJsonDataOld.
		/// </summary>
		public IDictionary getJsonData()
		{
			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add("index", index);
			
			json.Add("start_hp", start_hp);
			json.Add("end_hp", end_hp);
			json.Add("tota_recover_hp", tota_recover_hp);
			json.Add("max_damage", max_damage);
			json.Add("min_damage", min_damage);
			json.Add("kill_enemy_num", kill_enemy_num);
			json.Add("num_energybomb", num_energybomb);
			json.Add("num_crystalshard", num_crystalshard);
			json.Add("num_crystal", num_crystal);
			json.Add("num_coin", num_coin);

			json.Add("cheat_cnt", cheat_cnt);
			
			IList _jsonStrikeshots = MiniJSONUtil.CreateList();
			if (strikeshot_num_list != null && strikeshot_num_list.Count > 0)
			{
				foreach (int _str in strikeshot_num_list)
				{
					_jsonStrikeshots.Add(_str);
				}
			}
			json.Add("strikeshot_num_list", _jsonStrikeshots);
			
			IList _jsonItemList = MiniJSONUtil.CreateList();
			if (item_list != null && item_list.Count > 0)
			{
				foreach (int _item in item_list)
				{
					_jsonItemList.Add(_item);
				}
			}
			json.Add("item_list", _jsonItemList);
			return json;
		}
		//バトルサーバーに渡す形
		public sysJson getJsonDataOld()
		{
			sysJson json = new sysJson();
			json.AddField("index", index);
			
			json.AddField("start_hp", start_hp);
			json.AddField("end_hp", end_hp);
			json.AddField("tota_recover_hp", tota_recover_hp);
			json.AddField("max_damage", max_damage);
			json.AddField("min_damage", min_damage);
			json.AddField("kill_enemy_num", kill_enemy_num);
			
			json.AddField("num_energybomb", num_energybomb);
			json.AddField("num_crystalshard", num_crystalshard);
			json.AddField("num_crystal", num_crystal);
			json.AddField("num_coin", num_coin);

			json.AddField("cheat_cnt",cheat_cnt);

			sysJson _jsonStrikeshots = new sysJson(sysJson.Type.ARRAY);
			if (strikeshot_num_list != null && strikeshot_num_list.Count > 0)
			{
				foreach (int _str in strikeshot_num_list)
				{
					_jsonStrikeshots.Add(_str);
				}
			}
			json.AddField("strikeshot_num_list", _jsonStrikeshots);
			
			sysJson _jsonItemList = new sysJson(sysJson.Type.ARRAY);
			if (item_list != null && item_list.Count > 0)
			{
				foreach (int _item in item_list)
				{
					_jsonItemList.Add(_item);
				}
			}
			json.AddField("item_list", _jsonItemList);
			return json;
		}
		// resume時
		public void setJsonData(IDictionary json)
		{
			index = MiniJSONUtil.GetSafeInt(json, "index");
			
			start_hp = MiniJSONUtil.GetSafeFloat(json, "start_hp");
			end_hp = MiniJSONUtil.GetSafeFloat(json, "end_hp");
			tota_recover_hp = MiniJSONUtil.GetSafeInt(json, "tota_recover_hp");
			max_damage = MiniJSONUtil.GetSafeFloat(json, "max_damage");
			min_damage = MiniJSONUtil.GetSafeFloat(json, "min_damage");
			kill_enemy_num = MiniJSONUtil.GetSafeInt(json, "kill_enemy_num");
			num_energybomb = MiniJSONUtil.GetSafeInt(json, "num_energybomb");
			num_crystalshard = MiniJSONUtil.GetSafeInt(json, "num_crystalshard");
			num_crystal = MiniJSONUtil.GetSafeInt(json, "num_crystal");
			num_coin = MiniJSONUtil.GetSafeInt(json, "num_coin");
			// Only cheat_cnt passes its current value, 0 after clean, as the third argument.
			cheat_cnt = MiniJSONUtil.GetSafeInt(json, "cheat_cnt",this.cheat_cnt);
			
			IList valueDropItems = MiniJSONUtil.GetSafeList(json, "strikeshot_num_list");
			// The list is cleared and refilled, so after a restore its length follows the saved
			// data rather than the four slots from clean.
			strikeshot_num_list.Clear();
			if (valueDropItems != null && valueDropItems.Count != 0)
			{
				for (int i = 0; i < valueDropItems.Count; i++)
				{
					strikeshot_num_list.Add(MiniJSONUtil.GetSafeInt(valueDropItems, i));
				}
			}
			
			IList valueDropTreasureBoxs = MiniJSONUtil.GetSafeList(json, "item_list");
			item_list.Clear();
			if (valueDropTreasureBoxs != null && valueDropTreasureBoxs.Count != 0)
			{
				for (int i = 0; i < valueDropTreasureBoxs.Count; i++)
				{
					item_list.Add(MiniJSONUtil.GetSafeInt(valueDropTreasureBoxs, i));
				}
			}
		}
		public void setJsonData(sysJson json)
		{
			index = json.GetFieldInt("index");
			
			start_hp = json.GetFieldFloat("start_hp");
			end_hp = json.GetFieldFloat("end_hp");
			tota_recover_hp = json.GetFieldInt("tota_recover_hp");
			max_damage = json.GetFieldFloat("max_damage");
			min_damage = json.GetFieldFloat("min_damage");
			kill_enemy_num = json.GetFieldInt("kill_enemy_num");
			num_energybomb = json.GetFieldInt("num_energybomb");
			num_crystalshard = json.GetFieldInt("num_crystalshard");
			num_crystal = json.GetFieldInt("num_crystal");
			num_coin = json.GetFieldInt("num_coin");
			cheat_cnt = json.GetFieldInt("cheat_cnt",this.cheat_cnt);
			
			sysJson valueDropItems = json.GetField("strikeshot_num_list");
			strikeshot_num_list.Clear();
			if (valueDropItems != null && valueDropItems.count > 0)
			{
				// Each element's int value is taken in the order that the sysJson's dict
				// enumerates them.
				foreach (var keyValue in valueDropItems.dict)
				{
					strikeshot_num_list.Add(keyValue.Value.i);
				}
			}
			
			sysJson valueDropTreasureBoxs = json.GetField("item_list");
			item_list.Clear();
			if (valueDropTreasureBoxs != null && valueDropTreasureBoxs.count > 0)
			{
				foreach (var keyValue in valueDropTreasureBoxs.dict)
				{
					item_list.Add(keyValue.Value.i);
				}
			}
		}
	}
	
	//-------------------------------------------------------	
	public class SecurityLogData_Main
	{
		
		/// <summary>
		/// Kept as a string; both serializers parse it to a long, and text that does not parse,
		/// such as "abc", is sent as 0.
		/// </summary>
		public string map_id;
		public int karma;
		public int resume_cnt;
		
		public List<SecurityLogData_Wave> _listWaveData;

		public SecurityLogData_Main()
		{
			clean();
		}
		
		public void clean()
		{
			map_id = string.Empty;
			karma = 0;
			resume_cnt = 0;
			
			if (_listWaveData != null)
				_listWaveData.Clear();
			
			// A fresh list is made each time, so lists handed out earlier are only emptied, not
			// reused.
			_listWaveData = new List<SecurityLogData_Wave>();
		}
		
		//TCPIP送る用
		public IDictionary getJsonData()
		{
			IDictionary json = MiniJSONUtil.CreateDictionary();

			long _mapId = 0;
			long.TryParse(map_id, out _mapId);

			json.Add("map_id", _mapId);
			json.Add("karma", karma);
			json.Add("resume_cnt", resume_cnt);
			IList _wavelist = MiniJSONUtil.CreateList();
			if (_wavelist != null && _listWaveData.Count > 0)
			{
				foreach (SecurityLogData_Wave _datawave in _listWaveData)
				{
					_wavelist.Add(_datawave.getJsonData());
				}
			}
			json.Add("wave_datas", _wavelist);
			return json;
		}
		//バトルサーバーに渡す形 
		public sysJson getJsonDataOld()
		{
			sysJson json = new sysJson();
			long _mapId = 0;
			long.TryParse(map_id, out _mapId);
			
			json.AddField("map_id", _mapId);
			json.AddField("karma", karma);
			json.AddField("resume_cnt", resume_cnt);
			sysJson _wavelist = new sysJson(sysJson.Type.ARRAY);
			if (_wavelist != null && _listWaveData.Count > 0)
			{
				foreach (SecurityLogData_Wave _datawave in _listWaveData)
				{
					_wavelist.Add(_datawave.getJsonDataOld());
				}
			}
			json.AddField("wave_datas", _wavelist);
			return json;
		}

		// resume時
		public void setJsonData(IDictionary json)
		{
			// Turns the stored number back into a string, passing 0 as the default.
			map_id = MiniJSONUtil.GetSafeLong(json, "map_id", 0).ToString();
			karma = MiniJSONUtil.GetSafeInt(json, "karma",this.karma);
			resume_cnt = MiniJSONUtil.GetSafeInt(json, "resume_cnt", this.resume_cnt);
			_listWaveData.Clear();
			IList _wavelist = MiniJSONUtil.GetSafeList(json, "wave_datas");
			if (_wavelist != null && _wavelist.Count > 0)
			{
				for (int icnt = 0; icnt < _wavelist.Count; icnt++)
				{
					// Each entry starts from clean values before its saved fields are applied.
					SecurityLogData_Wave _datawaveSet = new SecurityLogData_Wave();
					_datawaveSet.setJsonData(MiniJSONUtil.GetDictionary(_wavelist, icnt));
					_listWaveData.Add(_datawaveSet);
				}
			}
		}
		public void setJsonData(sysJson json)
		{
			map_id = json.GetFieldLong("map_id", 0).ToString();
			karma = json.GetFieldInt("karma",this.karma);
			resume_cnt = json.GetFieldInt("resume_cnt",this.resume_cnt);
			_listWaveData.Clear();
			sysJson _wavelist = json.GetField("wave_datas");
			if (_wavelist != null && _wavelist.count > 0)
			{
				// One wave entry is rebuilt for each element, in the order of the sysJson's dict.
				foreach (var keyValue in _wavelist.dict)
				{
					SecurityLogData_Wave _datawaveSet = new SecurityLogData_Wave();
					_datawaveSet.setJsonData(keyValue.Value);
					_listWaveData.Add(_datawaveSet);
				}
			}
		}
	}
}
