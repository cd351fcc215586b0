/*
 * Loads the collection parameter asset as text, parses it to JSON on a worker job, then decodes
 * the resulting list into a static dictionary of Data entries keyed by character id. Decoding runs
 * as a sysThreadManager job when that manager exists and inline otherwise. Load is a coroutine and
 * sets isLoaded only after both steps succeed. While decoding, each Data entry links itself to its
 * character params and computes a sort key, so appCharaParam must be loaded first for those to be
 * set.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

/*==========================================================================*/
/*!
@brief	コレクションパラメータ.
*/
static public class appCollectionParam
{
	static private bool m_Loaded = false;
	static private Dictionary<long, Data> m_Datas = new Dictionary<long, Data>();  //!< パラメータデータ.
	static public bool isLoaded { get { return m_Loaded; } }

	static public bool isValid { get { return m_Datas.Count > 0; } }
	static public Dictionary<long, Data> datas { get { return m_Datas; } }
	/*========================================================================*/
	/**
	@brief クリア.
	*/
	static public void Clear()
	{
		m_Loaded = false;
		m_Datas.Clear();
	}

	static public void Initialize()
	{
		m_Loaded = false;
		m_Datas.Clear();
	}

	static public IEnumerator Load()
	{
		// ファイル読み込み.
		sysAssetLoader.RequestInfo collection = appAsset.loader.Load("params/collections", null);
		while (collection.isBusy == true) { yield return null; }

		MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
		decode.text = collection.GetText();
		if (string.IsNullOrEmpty(decode.text) == false) {
			sysThreadManager.Job decodeJob = MiniJSONUtil.DecodeThread("collections", decode);
			if (decodeJob != null) {
				while (decodeJob.isEnd == false) { yield return null; }
			}
		}else{
			appDebugMenu.LogError("ファイルロードに失敗 > "+collection.name);
			// On an empty file the coroutine logs and then yields forever, so it never completes
			// and m_Loaded stays false; decode errors below end the same way.
			while (true) { yield return null; }
		}
		
		// デコード.
		if (sysThreadManager.HasInstance() == true) {
			sysThreadManager.Job job = sysMonoSingleton<sysThreadManager>.instance.AddJob("collections decode", Thread_Decode, decode);
			if (job != null) {
				while (job.isEnd == false) { yield return null; }
				if (string.IsNullOrEmpty(job.error) == false) {
					appDebugMenu.LogError("collections param param error > "+job.error);
					while (true) { yield return null; }
				}
			}
		}else{
			string error = Decode((IList)decode.obj);
			if (string.IsNullOrEmpty(error) == false) {
				appDebugMenu.LogError("collections param error > "+error);
				while (true) { yield return null; }
			}
		}
		decode.text = null;
		
		// セーフモード.
		if (appPlayerPrefs.GetSafeMode() == true) {
			GC.Collect();
		}
		
		collection.Unload();
		m_Loaded = true;
		appDebugMenu.Log("collection param > loaded");
	}

	static public int GetDataNum()
	{
		if (m_Datas != null) {
			return m_Datas.Count;
		}
		return 0;
	}

	static public Data GetData(long id)
	{
		Data wk = null;
		if (m_Datas.TryGetValue(id, out wk) == true) return wk;
		return null;
	}

	static public Data[] GetDatas()
	{
		return m_Datas.Values.ToArray();
	}

	/*========================================================================*/
	/**
	@brief スレッドでのデコード処理.
	*/
	static private void Thread_Decode(sysThreadManager.Job job)
	{
		MiniJSONUtil.ThreadObject obj = job.work as MiniJSONUtil.ThreadObject;
		if (obj == null) return;
		
		job.error = Decode((IList)obj.obj);
		if (string.IsNullOrEmpty(job.error) == false) return;
	}

	/*========================================================================*/
	/**
	@brief Jsonデコード.
	@param	json	JSONデータ.
	@return		エラーメッセージ
	*/
	static public string Decode(IList json)
	{
		// A missing or empty list counts as an error, not as an empty table.
		if (json == null || json.Count == 0) return "collection decode error!";

		// Entries are cleared before refilling, so a failure part way through leaves only the
		// entries decoded before it.
		m_Datas.Clear();
		for (int i = 0; i < json.Count; i++) {
			IDictionary dict = (IDictionary)json[i];
			if (dict == null || dict.Count == 0) continue;
			
			long id = MiniJSONUtil.GetSafeLong(dict, "id");
			// The index is the running count of stored entries, so skipped or duplicate entries
			// leave no gaps in the indices.
			Data wk = new Data(m_Datas.Count, id);

			if (wk.Decode(dict) == true) {
				// Entries are keyed by chara_id, not by the id read above; when two entries share
				// a chara_id, the first stays and the later one is dropped with a warning.
				if (m_Datas.ContainsKey(wk.GetCharaId()) == true) {
					appDebugMenu.LogWarning("同名のID値を持つ図鑑データが存在します > " + id);
					continue;
				}
				m_Datas.Add(wk.GetCharaId(), wk);
			} else {
				// エラー.
				appDebugMenu.LogWarning("図鑑データデコードに失敗 > "+id);
				return "collection decode error!";
			}
		}

		return null;
	}

	/*==========================================================================*/
	/*!
	@brief	パラメータデータ.
	*/
	public class Data : appParamData
	{
		private int m_No = 0;
		private long m_CharaId = 0;
		private appCharaParam.Data m_CharaData = null;
		private int m_AttrPri = 0;
		/*========================================================================*/
		/**
		@brief	コンストラクタ.
		*/
		public Data(int index, long key) :
			base(index, key.ToString())
		{
		}

		public int GetNo() { return m_No; }
		public long GetCharaId() { return m_CharaId; }
		public appCharaParam.Data GetCharaData() { return m_CharaData; }
		public int GetAttrPri() { return m_AttrPri; }

		public override bool Decode(sysJson json)
		{
			if (base.Decode(json) == false) return false;
			m_No = json.GetFieldInt("no");
			m_CharaId = json.GetFieldLong("chara_id");
			_SetupCharaData();
			return true;
		}

		public override bool Decode(IDictionary json)
		{
			if (base.Decode(json) == false) return false;
			m_No = MiniJSONUtil.GetSafeInt(json, "no");
			m_CharaId = MiniJSONUtil.GetSafeLong(json, "chara_id");
			_SetupCharaData();
			return true;
		}
		
		private void _SetupCharaData()
		{
			// When character params are not loaded yet, the link stays null and the sort key stays
			// 0.
			if (appCharaParam.isValid == false) return;
			m_CharaData = appCharaParam.GetData(m_CharaId);
			if (m_CharaData == null) {
				appDebugMenu.LogError("キャラデータがありません @ collection >> "+m_CharaId);
				return;
			}

			// ソート重視順に並び変える.
			m_AttrPri = ((int)m_CharaData.GetAttrType() * 100) + m_No;
		}
	};
}
