/*
 * Loads the bomb effect table from a JSON asset and keeps one entry per id, each with groups of
 * activation conditions. Load is a coroutine: it waits for the asset, parses the text on a worker
 * thread, then runs Decode either as a thread-manager job or inline, and sets isLoaded at its end.
 * Every error it detects is logged and parks the coroutine in an endless wait, so isLoaded stays
 * false then. Decode clears and refills the shared dictionary that GetData and GetDatas read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class appBombEffectParam
{
	private static bool m_Loaded = false;
	private static Dictionary<string, Data> m_Datas = new Dictionary<string, Data>();

	/// <summary>
	/// Checks only that entries are held; isLoaded is the separate flag set at the end of Load.
	/// </summary>
	public static bool isValid
	{
		get
		{
			return (m_Datas != null) && (m_Datas.Count > 0);
		}
	}

	public static bool isLoaded
	{
		get{ return m_Loaded; }
	}

	public static Dictionary<string, Data> datas
	{
		get { return m_Datas; }
	}

    public static void Clear()
	{
		m_Loaded = false;
		m_Datas.Clear();
	}

    public static void Initialize()
	{
		m_Loaded = false;
		m_Datas.Clear();
	}

	public static IEnumerator Load()
	{
		sysAssetLoader.RequestInfo _paramReq = appAsset.loader.Load("params/bomb_effects");

		while (_paramReq.isBusy)
		{
			yield return null;
		}

		MiniJSONUtil.ThreadObject decodeParam = new MiniJSONUtil.ThreadObject();
		decodeParam.text = _paramReq.GetText();
		if (string.IsNullOrEmpty(decodeParam.text) != true)
		{
			sysThreadManager.Job job = MiniJSONUtil.DecodeThread("bomb_effects", decodeParam);
			if (job != null)
			{
				while (job.isEnd != true)
				{
					yield return null;
				}
			}
		}
		else
		{
			string _error = "ファイルロードに失敗 > " + _paramReq.name;
			appDebugMenu.LogError(_error);
			while (true){ yield return null; }
		}

		// Without a thread manager instance, Decode runs inline on the calling thread with the
		// same error handling.
		if (sysThreadManager.HasInstance() == true)
		{
			sysThreadManager.Job job = sysMonoSingleton<sysThreadManager>.instance.AddJob("bombEff decode", Thread_Decode, decodeParam);

			if (job != null)
			{
				while (job.isEnd != true)
				{
					yield return null;
				}

				if (string.IsNullOrEmpty(job.error) != true)
				{
					appDebugMenu.LogError("bombEff param param error > " + job.error);
					while (true){ yield return null; }
				}
			}
		}
		else
		{
			string _error = Decode((IList)decodeParam.obj);
			if (string.IsNullOrEmpty(_error) != true)
			{
				appDebugMenu.LogError("bombEff param error > " + _error);
				while (true){ yield return null; }
			}
		}
		decodeParam.text = null;

		if (appPlayerPrefs.GetSafeMode() == true)
		{
			System.GC.Collect();
		}

		// 解放
		_paramReq.Unload();

		m_Loaded = true;

		appDebugMenu.Log("bomb param > loaded");
	}

	public static int GetDataNum()
	{
		if (m_Datas != null) return m_Datas.Count;
		return 0;
	}

	/// <summary>
	/// The numeric id is turned into its decimal string, so GetData(12) and GetData("12") find the
	/// same entry.
	/// </summary>
	public static Data GetData(long id)
	{
		Data _data = null;
		if (m_Datas.TryGetValue(id.ToString(), out _data) == true)
		{
			return _data;
		}
		return null;
	}

	public static Data GetData(string charaId)
	{
		Data _data = null;
		if (m_Datas.TryGetValue(charaId, out _data) == true)
		{
			return _data;
		}
		return null;
	}

	public static Data[] GetDatas()
	{
		return m_Datas.Values.ToArray();
	}

	/////////////////////////////////////////////////////////////////////////
	// デコード
	/////////////////////////////////////////////////////////////////////////
	private static void Thread_Decode(sysThreadManager.Job job)
	{
		MiniJSONUtil.ThreadObject tObj = job.work as MiniJSONUtil.ThreadObject;
		if (tObj == null){ return; }

		job.error = Decode((IList)tObj.obj);
		if (string.IsNullOrEmpty(job.error) != true){ return; }
	}

	// Json文字列のデコード
	public static string Decode(IList json)
	{
		// Returns null on success and an error text otherwise; an empty list counts as an error.
		if (json == null || json.Count == 0)
		{
			return "bomb effect decode error!";
		}

		m_Datas.Clear();

		for (int i = 0; i < json.Count; i++)
		{
			IDictionary dict = (IDictionary)json[i];
			if (dict == null || dict.Count == 0){ continue; }

			long _id = MiniJSONUtil.GetSafeLong(dict, "id");

			// 現状 id == resource_id でいける
			string _resourceId = _id.ToString();
			// The entry's index is the number of entries held when it is built, so the first gets
			// 0 and the second 1.
			Data _data = new Data(m_Datas.Count, _resourceId);

			// A failing entry stops the whole decode, and entries added before it stay in the
			// dictionary.
			if (_data.Decode(dict) != true)
			{
				return "bomb effect decode error!";
			}
			else
			{
				// 同IDチェック
				if (m_Datas.ContainsKey(_resourceId) == true)
				{
					appDebugMenu.LogWarning("同名のID値を持つ元気玉データが存在します > " + _id);
				}
				else
				{
					m_Datas.Add(_resourceId, _data);
				}
			}
		}

		return null;
	}

	public class Data : appParamData
	{
		/// <summary>
		/// One array per group under "buf"; null until a decode finds a non-empty "buf".
		/// </summary>
		protected List<appConditionProcessor.ParamInfo[]> m_Conditions;	// 発動条件

		public Data(int index, string key) : base(index, key)
		{
			m_Conditions = null;
		}

		public int GetConditionCount()
		{
			if (m_Conditions != null) return m_Conditions.Count;
			return 0;
		}

		/// <summary>
		/// Returns null for an index out of range or when no conditions were decoded.
		/// </summary>
		public appConditionProcessor.ParamInfo[] GetCondition(int i)
		{
			if (m_Conditions != null && 0 <= i && i < m_Conditions.Count) return m_Conditions[i];
			return null;
		}

		public override bool Decode(sysJson json)
		{
			if (base.Decode(json) == false) return false;

			sysJson jBuf = null;
			jBuf = json.GetField("buf");
			if (jBuf != null && jBuf.count > 0)
			{
				m_Conditions = new List<appConditionProcessor.ParamInfo[]>();
				foreach (KeyValuePair<string, sysJson> pair in jBuf.dict)
				{
					appConditionProcessor.ParamInfo[] buf = null;
					// Here an empty group still adds a null array, so GetCondition can return null
					// for an index inside the count. The IDictionary overload below skips empty
					// groups instead.
					if (pair.Value.count > 0)
					{
						buf = new appConditionProcessor.ParamInfo[pair.Value.count];
						int j = 0;
						foreach (KeyValuePair<string, sysJson> jBuf2 in pair.Value.dict)
						{
							buf[j] = new appConditionProcessor.ParamInfo(jBuf2.Value);
							j++;
						}
					}

					m_Conditions.Add(buf);
				}
			}

			return true;
		}

		public override bool Decode(IDictionary json)
		{
			if (base.Decode(json) == false) return false;
			IDictionary jBuf = null;
			jBuf = MiniJSONUtil.GetDictionary(json, "buf");
			if (jBuf != null && jBuf.Count > 0)
			{
				m_Conditions = new List<appConditionProcessor.ParamInfo[]>();
				appConditionProcessor.ParamInfo[] buf = null;
				IDictionaryEnumerator parent = jBuf.GetEnumerator();
				while (parent.MoveNext() == true)
				{
					// Each value under "buf" must be a list. Empty lists add nothing, so group
					// indexes count only non-empty groups.
					IList jBuf2 = (IList)parent.Value;
					if (jBuf2 != null && jBuf2.Count > 0)
					{
						buf = new appConditionProcessor.ParamInfo[jBuf2.Count];
						for (int j = 0; j < jBuf2.Count; j++)
						{
							buf[j] = new appConditionProcessor.ParamInfo((IDictionary)jBuf2[j]);
						}
						m_Conditions.Add(buf);
					}
				}
			}

			return true;
		}
	}
}
