/*
 * Keeps at most one buff snapshot per id, so that a character's active buffs can be serialized and
 * passed to another player. Param copies a condition's mode, type, interval, value and work,
 * together with its remaining time. It encodes and decodes itself as an IDictionary, or as sysJson
 * through EncodeOld and the sysJson constructor. The container's Encode writes one entry for each
 * non-empty key, and Decode replaces the whole map from such a dictionary.
 */
using System.Collections;	// IDictionary用

namespace appGameParam {
	/*!
	 * バフの状態をキャラから引き継ぐためのデータ。
	 * json化し、送信して他プレイヤーへ受け渡す。
	 */
	public class BuffCarryover {

		/*!
		 * バフのパラメータ
		 */
		public class Param {
			public string id;
			public appCondition.ParamInfo info;

			public Param(string _id, appCondition.Param _conditionParam) {
				// 引数はappCondition.Paramだけど、バフ状態のものしか渡さない

				id = _id;
				info = new appCondition.ParamInfo();
				info.mode = _conditionParam.mode;
				info.type = _conditionParam.type;
				// Remaining time is the duration minus the elapsed time; 10 s with 3 s elapsed
				// carries over 7 s.
				info.time = _conditionParam.time - _conditionParam.totalTime;		// 残りの持続時間
				info.interval = _conditionParam.interval;
				info.value = _conditionParam.value;
				info.work = _conditionParam.work;
			}

			public Param(IDictionary json) {
				Decode(json);
			}

			public Param(sysJson json) {
				Decode(json);
			}

			public void Decode(IDictionary json) {
				// A null json leaves id and info unchanged.
				if(json == null) return;

				id = json.GetSafeString("id");
				info = new appCondition.ParamInfo( json.GetSafeDictionary("info") );
			}

			public void Decode(sysJson json) {
				if(json == null) return;

				id = json.GetFieldString("id");
				info = new appCondition.ParamInfo( json.GetField("info") );
			}


			public IDictionary Encode() {
				IDictionary json = MiniJSONUtil.CreateDictionary();
				json.Add("id", id);
				json.Add("info", info.Encode());
				return json;
			}

			public sysJson EncodeOld() {
				sysJson json = new sysJson(sysJson.Type.OBJECT);
				json.AddField("id", id);
				json.AddField("info", info.EncodeJson());
				return json;
			}
			
		}


		private System.Collections.Generic.Dictionary<string, Param> m_Buffs = new System.Collections.Generic.Dictionary<string,Param>();


		// アクセサ
		public System.Collections.Generic.Dictionary<string, Param> dict { get{ return m_Buffs; } }
		public int count { get{ return m_Buffs.Count; } }

		//============================================================
		/*
		 * @brief	クリア
		 */
		public void Clear() {
			m_Buffs.Clear();
		}

		//============================================================
		/*
		 * @brief	状態データを取得
		 */
		public Param GetParam(string id) {
			Param param = null;
			string key = id;
			// Returns null when the id is not present.
			if (m_Buffs.TryGetValue(key, out param) == true) {
				return param;
			}
			return null;
		}

		//============================================================
		/*
		 * @brief	状態データを追加
		 */
		public void AddParam(string id, appCondition.Param conditionParam) {
			string key = id;
			// The first param stored for an id is kept, and later adds with the same id are
			// ignored.
			if (!m_Buffs.ContainsKey(key)) {
				m_Buffs.Add(key, new Param(id, conditionParam));
			}
		}


		public IDictionary Encode() {
			IDictionary json = MiniJSONUtil.CreateDictionary();

			if (m_Buffs != null) {
				int count = m_Buffs.Keys.Count;
				// Keys are copied to an array first, and null or empty keys are left out of the
				// output.
				string[] keys = new string[count];
				m_Buffs.Keys.CopyTo(keys, 0);
				for (int i=0; i<count; ++i) {
					string key = keys[i];
					if (!string.IsNullOrEmpty(key)) {
						json.Add(key, m_Buffs[key].Encode());
					}
				}
			}

			return json;
		}

		public void Decode(IDictionary json) {
			if(json == null) return;

			// The existing buffs are cleared only when json is not null.
			m_Buffs.Clear();
			IDictionaryEnumerator enumerator = json.GetEnumerator();
			while (enumerator.MoveNext()) {
				// Keys are cast to string and values to IDictionary, matching what Encode writes.
				string key = (string)enumerator.Key;
				Param val = new Param( (IDictionary)enumerator.Value );
				m_Buffs.Add(key, val);
			}
		}
	}
}
