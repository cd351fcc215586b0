/*
 * Loads crown parameters with the same load steps as appCollectionParam: the asset is read as
 * text, parsed to JSON on a worker job, then decoded on the thread manager or inline, and Load
 * sets isLoaded only on success. The root object carries three lists that fill separate id-keyed
 * dictionaries of achievement, reward and ability entries. Achievement entries pair a condition
 * type with steps of value and crown count. Reward entries hold a required crown count together
 * with ability types and items. Ability entries hold per-level values that GetAbilityLevelValue
 * looks up by ability type and level.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

/*==========================================================================*/
/*!
@brief	冠パラメータ.
*/
static public class appCrownParam
{
	// アビリティタイプ.
	public enum AbilityType
	{
		NONE = 0,						// NONE.
		AUTO_LAPS,						// 自動周回回数閾値.
		STAMINA_EXT,					// スタミナ拡張.
		EXP_BONUS,						// キャラ経験値獲得量.
		GOLD_BONUS,						// ゴールド獲得力.
		FRIEND_POINT_BONUS,				// 人命救助ポイント獲得力.
		GREAT_SUCCESS_BONUS,			// 大成功発生確率.
		MULTI_GUEST_EXP,				// マルチであずける経験値量.
		FREE_CONTINUE,					// 結晶削減.
		/// <summary>
		/// MAX is 9, so SPECIAL_UNIT gets 10 and falls outside any range bounded by MAX.
		/// </summary>
		MAX,
		SPECIAL_UNIT,					// 特別ユニット数（表示専用・MAX の外）.
	};

	// 条件タイプ.
	public enum ConditionType
	{
		NONE = 0,				// NONE.
		RANK,					// ランク.
		GOLD,					// 所持ゴールド.
		LUCK_MAX,				// 運値MAXキャラ所持(subconditionでレベルまたは進化フラグを指定可能).
		MOST_RARE_ITEM,			// 最高ランクのアイテム所持.
		USE_ORB,				// オーブ消化数.
		FRIEND,					// フレンド数.
		SPEED_CLEAR,			// 最速クリア報酬上限.
		UNIT_UTMOST,			// ユニット数上限突破.
		EVENT_QUEST,			// イベントクエストクリア.
		MULTI_POINT,			// マルチポイント.
		
		/// <summary>
		/// MAX is 10 here; both enums are filled by casting integers read from JSON, so numbers
		/// outside the declared members become unnamed values.
		/// </summary>
		MAX
	};

	static private bool m_Loaded = false;
	static private Dictionary<long, AchievementData> m_AchievementDatas = new Dictionary<long, AchievementData>();  //!< パラメータデータ.
	static private Dictionary<long, RewardData> m_RewardDatas = new Dictionary<long, RewardData>();  //!< パラメータデータ.
	static private Dictionary<long, AbilityData> m_AbilityDatas = new Dictionary<long, AbilityData>();  //!< パラメータデータ.

	static public bool isLoaded { get { return m_Loaded; } }

	/// <summary>
	/// Valid only when all three tables hold at least one entry; isLoaded only says the load
	/// coroutine finished.
	/// </summary>
	static public bool isValid { get { return m_AchievementDatas.Count > 0 && m_RewardDatas.Count > 0 && m_AbilityDatas.Count > 0; } }

	static public Dictionary<long, AchievementData> achievementDatas { get { return m_AchievementDatas; } }
	static public Dictionary<long, RewardData> rewardDatas { get { return m_RewardDatas; } }
	static public Dictionary<long, AbilityData> abilityDatas { get { return m_AbilityDatas; } }

	/*========================================================================*/
	/**
	@brief クリア.
	*/
	static public void Clear()
	{
		m_Loaded = false;
		m_AchievementDatas.Clear();
		m_RewardDatas.Clear();
		m_AbilityDatas.Clear();
	}

	static public void Initialize()
	{
		m_Loaded = false;
		m_AchievementDatas.Clear();
		m_RewardDatas.Clear();
		m_AbilityDatas.Clear();
	}

	static public IEnumerator Load()
	{
		// ファイル読み込み.
		sysAssetLoader.RequestInfo crown = appAsset.loader.Load("params/crowns", null);
		while (crown.isBusy == true) { yield return null; }

		MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
		decode.text = crown.GetText();
		if (string.IsNullOrEmpty(decode.text) == false) {
			sysThreadManager.Job decodeJob = MiniJSONUtil.DecodeThread("crowns", decode);
			if (decodeJob != null) {
				while (decodeJob.isEnd == false) { yield return null; }
			}
		}else{
			appDebugMenu.LogError("ファイルロードに失敗 > "+crown.name);
			// On an empty file, or on a decode error below, the coroutine logs and then yields
			// forever, so it never completes and m_Loaded stays false.
			while (true) { yield return null; }
		}
		
		// デコード.
		if (sysThreadManager.HasInstance() == true) {
			sysThreadManager.Job job = sysMonoSingleton<sysThreadManager>.instance.AddJob("crowns decode", Thread_Decode, decode);
			if (job != null) {
				while (job.isEnd == false) { yield return null; }
				if (string.IsNullOrEmpty(job.error) == false) {
					appDebugMenu.LogError("crowns param param error > "+job.error);
					while (true) { yield return null; }
				}
			}
		}else{
			// The root is a JSON object holding the three lists, so the parsed result is cast to
			// IDictionary rather than IList.
			string error = Decode((IDictionary)decode.obj);
			if (string.IsNullOrEmpty(error) == false) {
				appDebugMenu.LogError("crowns param error > "+error);
				while (true) { yield return null; }
			}
		}
		decode.text = null;
		
		// セーフモード.
		if (appPlayerPrefs.GetSafeMode() == true) {
			GC.Collect();
		}
		
		crown.Unload();
		m_Loaded = true;
		appDebugMenu.Log("crown param > loaded");
	}

	static public int GetAbilityDataNum()
	{
		if (m_AbilityDatas != null) {
			return m_AbilityDatas.Count;
		}
		return 0;
	}

	static public AbilityData GetAbilityData(long id)
	{
		AbilityData wk = null;
		if (m_AbilityDatas.TryGetValue(id, out wk) == true) return wk;
		return null;
	}

	static public AbilityData[] GetAbilityDatas()
	{
		return m_AbilityDatas.Values.ToArray();
	}

	/// <summary>
	/// Scans every ability entry and returns null when none matches; when several share a type, the
	/// one returned is the first the dictionary enumerates.
	/// </summary>
	static public AbilityData GetAbilityData(AbilityType type)
	{
		foreach (var wkitr in m_AbilityDatas) {
			if (wkitr.Value.GetAbilityType() == type) return wkitr.Value;
		}
		return null;
	}

	static public int GetAbilityLevelValue(AbilityType type, int level)
	{
		AbilityData wkData = GetAbilityData(type);
		// A missing ability type, or one with an empty value table, yields 0 rather than an error.
		if (wkData == null) return 0;

		int[] levvals = wkData.GetLevelValues();
		if (levvals == null || levvals.Length == 0) return 0;

		// The level is used as a zero-based index and clamped into the table: with five values,
		// level 7 reads index 4 and level -1 reads index 0.
		level = Mathf.Clamp(level, 0, levvals.Length - 1);
		return levvals[level];
	}

	static public int GetRewardDataNum()
	{
		if (m_RewardDatas != null) {
			return m_RewardDatas.Count;
		}
		return 0;
	}

	static public RewardData GetRewardData(long id)
	{
		RewardData wk = null;
		if (m_RewardDatas.TryGetValue(id, out wk) == true) return wk;
		return null;
	}

	static public RewardData[] GetRewardDatas()
	{
		return m_RewardDatas.Values.ToArray();
	}

	static public int GetAchievementDataNum()
	{
		if (m_AchievementDatas != null) {
			return m_AchievementDatas.Count;
		}
		return 0;
	}

	static public AchievementData GetAchievementData(long id)
	{
		AchievementData wk = null;
		if (m_AchievementDatas.TryGetValue(id, out wk) == true) return wk;
		return null;
	}

	static public AchievementData[] GetAchievementDatas()
	{
		return m_AchievementDatas.Values.ToArray();
	}

	/*========================================================================*/
	/**
	@brief スレッドでのデコード処理.
	*/
	static private void Thread_Decode(sysThreadManager.Job job)
	{
		MiniJSONUtil.ThreadObject obj = job.work as MiniJSONUtil.ThreadObject;
		if (obj == null) return;
		
		job.error = Decode((IDictionary)obj.obj);
		if (string.IsNullOrEmpty(job.error) == false) return;
	}

	/*========================================================================*/
	/**
	@brief Jsonデコード.
	@param	json	JSONデータ.
	@return		エラーメッセージ
	*/
	static public string Decode(IDictionary json)
	{
		// A null or empty root object fails before any table is touched.
		if (json == null || json.Count == 0) return "crown decode error!";

		// Tables decode in this fixed order and stop at the first failure; tables after the
		// failing one keep whatever they held before, since each helper clears only its own
		// dictionary.
		if (Decode_Achievements(MiniJSONUtil.GetSafeList(json, "crown_achievements")) == false) return "crown achievements decode error!";
		if (Decode_Rewards(MiniJSONUtil.GetSafeList(json, "crown_rewards")) == false) return "crown rewards decode error!";
		if (Decode_Ability(MiniJSONUtil.GetSafeList(json, "crown_abilities")) == false) return "crown abilities decode error!";

		return null;
	}

	static private bool Decode_Achievements(IList json)
	{
		// Cleared before the emptiness check, so a missing list leaves this table empty and makes
		// the whole decode fail.
		m_AchievementDatas.Clear();
		if (json == null || json.Count == 0) return false;

		for (int i = 0; i < json.Count; i++) {
			IDictionary dict = (IDictionary)json[i];
			if (dict == null) continue;
			
			long id = MiniJSONUtil.GetSafeLong(dict, "id");
			// The index is the position in the list, so null or rejected entries leave gaps in the
			// indices.
			AchievementData wk = new AchievementData(i, id);
			if (wk.Decode(dict) == true) {
				// Entries whose Decode returns false are dropped without a warning, and ids must
				// be unique, since Dictionary.Add throws on a repeated key.
				m_AchievementDatas.Add(id, wk);
			}
		}
		return true;
	}

	static private bool Decode_Rewards(IList json)
	{
		m_RewardDatas.Clear();
		if (json == null || json.Count == 0) return false;

		for (int i = 0; i < json.Count; i++) {
			IDictionary dict = (IDictionary)json[i];
			if (dict == null) continue;
			
			long id = MiniJSONUtil.GetSafeLong(dict, "id");
			RewardData wk = new RewardData(i, id);
			if (wk.Decode(dict) == true) {
				// Same rules as the achievement table: position index, silent drop on a failed
				// decode, and unique ids required.
				m_RewardDatas.Add(id, wk);
			}
		}
		return true;
	}

	static private bool Decode_Ability(IList json)
	{
		m_AbilityDatas.Clear();
		// An empty or missing ability list fails the whole decode even when the other two tables
		// were filled.
		if (json == null || json.Count == 0) return false;

		for (int i = 0; i < json.Count; i++) {
			IDictionary dict = (IDictionary)json[i];
			if (dict == null) continue;
			
			long id = MiniJSONUtil.GetSafeLong(dict, "id");
			AbilityData wk = new AbilityData(i, id);
			if (wk.Decode(dict) == true) {
				m_AbilityDatas.Add(id, wk);
			}
		}
		return true;
	}

	/*==========================================================================*/
	/*!
	@brief	パラメータデータ.
	*/
	public class AbilityData : appParamData
	{
		/// <summary>
		/// Only a starting value; both Decode overloads overwrite it with the cast ability_type.
		/// </summary>
		private AbilityType m_AbilityType = AbilityType.AUTO_LAPS;
		private int m_DispPriority = 0;
		/// <summary>
		/// Starts as an empty array and is replaced only by a non-empty list, so GetLevelValues
		/// never returns null.
		/// </summary>
		private int[] m_LevelValues = new int[0];

		/*========================================================================*/
		/**
		@brief	コンストラクタ.
		*/
		public AbilityData(int index, long key) :
			base(index, key.ToString())
		{
		}

		public AbilityType GetAbilityType() { return m_AbilityType; }
		public int GetDispPriority() { return m_DispPriority; }
		public int[] GetLevelValues() { return m_LevelValues; }

		public override bool Decode(sysJson json)
		{
			if (base.Decode(json) == false) return false;
			m_AbilityType = (AbilityType)json.GetFieldIntSafe("ability_type");
			m_DispPriority = json.GetFieldIntSafe("disp_priority");
			
			sysJson wk1 = json.GetFieldSafe("level_values");
			if (wk1 != null && wk1.count > 0) {
				m_LevelValues = new int[wk1.count];
				int j = 0;
				// This overload fills the array by enumerating the field's dict, one int per
				// entry.
				foreach (var wkelm1 in wk1.dict) {
					m_LevelValues[j++] = wkelm1.Value.i;
				}
			}

			return true;
		}

		public override bool Decode(IDictionary json)
		{
			if (base.Decode(json) == false) return false;
			m_AbilityType = (AbilityType)MiniJSONUtil.GetSafeInt(json, "ability_type");
			m_DispPriority = MiniJSONUtil.GetSafeInt(json, "disp_priority");
			
			IList wk1 = MiniJSONUtil.GetList(json, "level_values");
			if (wk1 != null && wk1.Count > 0) {
				m_LevelValues = new int[wk1.Count];
				for (int j = 0; j < wk1.Count; j++) {
					// The unboxing cast needs each element boxed as a long; in an unchecked
					// context, the cast to int keeps only the low 32 bits of larger values.
					long val = (long)wk1[j];
					m_LevelValues[j] = (int)val;
				}
			}

			return true;
		}
	};

	public class AchievementData : appParamData
	{
		public class ConditionValues
		{
			/// <summary>
			/// One condition step, holding value and crown_cnt exactly as read from the entry's
			/// fields.
			/// </summary>
			public long value = 0;
			public int crown_cnt = 0;

			public ConditionValues() {
			}
			public void Parse(sysJson json)
			{
				value = json.GetFieldLongSafe("value");
				crown_cnt = json.GetFieldIntSafe("crown_cnt");
			}
			public void Parse(IDictionary json)
			{
				value = MiniJSONUtil.GetSafeLong(json, "value");
				crown_cnt = MiniJSONUtil.GetSafeInt(json, "crown_cnt");
			}
		};

		private ConditionType m_ConditionType;
		/// <summary>
		/// Stays null when the entry has no condition_values list; otherwise it has one slot per
		/// list element.
		/// </summary>
		private ConditionValues[] m_ConditionValues;
		private int m_DispPriority = 0;

		/*========================================================================*/
		/**
		@brief	コンストラクタ.
		*/
		public AchievementData(int index, long key) :
			base(index, key.ToString())
		{
		}

		public ConditionType GetConditionType() { return m_ConditionType; }
		public ConditionValues[] GetConditionValues() { return m_ConditionValues; }
		public int GetDispPriority() { return m_DispPriority; }

		public override bool Decode(sysJson json)
		{
			if (base.Decode(json) == false) return false;

			m_ConditionType = (ConditionType)json.GetFieldInt("condition_type");
			
			sysJson wk1 = json.GetFieldSafe("condition_values");
			if (wk1 != null && wk1.count > 0) {
				m_ConditionValues = new ConditionValues[wk1.count];
				int j = 0;
				foreach (var wkelm1 in wk1.dict) {
					ConditionValues elm = new ConditionValues();
					elm.Parse(wkelm1.Value);

					m_ConditionValues[j++] = elm;
				}
			}
			
			m_DispPriority = json.GetFieldInt("disp_priority");

			return true;
		}

		public override bool Decode(IDictionary json)
		{
			if (base.Decode(json) == false) return false;

			// The long is cast directly to the enum with no range check.
			m_ConditionType = (ConditionType)MiniJSONUtil.GetSafeLong(json, "condition_type");
			
			IList wk1 = MiniJSONUtil.GetSafeList(json, "condition_values");
			if (wk1 != null && wk1.Count > 0) {
				m_ConditionValues = new ConditionValues[wk1.Count];
				for (int j = 0; j < wk1.Count; j++) {
					IDictionary wkelm1 = (IDictionary)wk1[j];
					// A null element leaves its slot null, so callers of GetConditionValues can
					// meet null entries.
					if (wkelm1 == null) continue;
					
					ConditionValues elm = new ConditionValues();
					elm.Parse(wkelm1);

					m_ConditionValues[j] = elm;
				}
			}
			
			m_DispPriority = MiniJSONUtil.GetSafeInt(json, "disp_priority");

			return true;
		}
	};

	public class RewardData : appParamData
	{
		private int m_RequireCrownCnt = 0;
		/// <summary>
		/// This field and m_Items stay null when the entry has no matching list, so callers must
		/// check for null.
		/// </summary>
		private AbilityType[] m_AbilityTypes = null;
		private appNetworkElement.DataItem[] m_Items;

		/*========================================================================*/
		/**
		@brief	コンストラクタ.
		*/
		public RewardData(int index, long key) :
			base(index, key.ToString())
		{
		}

		public int GetRequireCrownCnt() { return m_RequireCrownCnt; }
		public AbilityType[] GetAbilityTypes() { return m_AbilityTypes; }
		public appNetworkElement.DataItem[] GetItems() { return m_Items; }

		public override bool Decode(sysJson json)
		{
			if (base.Decode(json) == false) return false;

			m_RequireCrownCnt = json.GetFieldInt("require_crown_cnt");
			
			sysJson wk1 = json.GetFieldSafe("ability_types");
			if (wk1 != null && wk1.count > 0) {
				m_AbilityTypes = new AbilityType[wk1.count];
				int j = 0;
				foreach (var wkelm1 in wk1.dict) {
					m_AbilityTypes[j++] = (AbilityType)wkelm1.Value.i;
				}
			}
			
			wk1 = json.GetFieldSafe("items");
			if (wk1 != null && wk1.count > 0) {
				m_Items = new appNetworkElement.DataItem[wk1.count];
				int j = 0;
				foreach (var wkelm1 in wk1.dict) {
					m_Items[j++].Decode(wkelm1.Value);
				}
			}

			return true;
		}

		public override bool Decode(IDictionary json)
		{
			if (base.Decode(json) == false) return false;

			m_RequireCrownCnt = MiniJSONUtil.GetSafeInt(json, "require_crown_cnt");
			
			// Each element is unboxed as a long and cast to AbilityType with no range check.
			IList wk1 = MiniJSONUtil.GetList(json, "ability_types");
			if (wk1 != null && wk1.Count > 0) {
				m_AbilityTypes = new AbilityType[wk1.Count];
				for (int j = 0; j < wk1.Count; j++) {
					long val = (long)wk1[j];
					m_AbilityTypes[j] = (AbilityType)val;
				}
			}
			
			wk1 = MiniJSONUtil.GetList(json, "items");
			if (wk1 != null && wk1.Count > 0) {
				m_Items = new appNetworkElement.DataItem[wk1.Count];
				for (int j = 0; j < wk1.Count; j++) {
					// Each slot's Decode is called on the array element, using the list element at
					// the same position.
					m_Items[j].Decode((IDictionary)wk1[j]);
				}
			}

			return true;
		}
	};
};
