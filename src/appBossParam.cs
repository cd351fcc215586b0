/*
 * Holds boss character data keyed by id, built from two assets: a settings file and a parameter
 * file. Load requests both at once, then decodes settings before parameters. For each file it uses
 * the binary array format when the file tag says so, and otherwise decodes JSON on worker threads.
 * Both passes share m_Datas: settings create the entries and parameter decoding fills the same
 * entries by id. The encode methods turn JSON into files or into binary blobs in the layout the
 * binary decoders read. Errors are logged, may show a dialog that returns to the title scene, and
 * park Load forever.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class appBossParam
{
	private static bool m_Loaded = false;
	private static Dictionary<string, Data> m_Datas = new Dictionary<string, Data>();		// キャラ情報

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

	/// <summary>
	/// Lets other code mark the table as loaded or not without running Load.
	/// </summary>
	public static bool loaded
	{
		set{ m_Loaded = value; }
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
		sysAssetLoader.RequestInfo _paramReq = appAsset.loader.Load("params/bosses");
		sysAssetLoader.RequestInfo _settingReq = appAsset.loader.LoadPack("pack_bosssettings", "boss_settings.txt");

		while (_paramReq.isBusy || _settingReq.isBusy)
		{
			yield return null;
		}

		// Settings must be decoded before parameters, because BinaryDecodeSetting clears m_Datas
		// and would drop any parameters already decoded.
		if (_settingReq.GetFileTag() == ArrayUtil.TAG_ARRAYBIN)
		{
			sysDebugMenu.LogGreen("boss_setting decode > array binary");

			sysThreadManager.Job job = ArrayUtil.DecodeThread("boss_settings", _settingReq.byteArray, BinaryDecodeSetting);
			if (job != null)
			{
				while (job.isEnd != true)
				{
					yield return null;
				}
			}

			// On a binary decode error, this file's download cache entry is removed. If no system
			// window exists, an OK dialog also sends the player back to the title scene.
			if(string.IsNullOrEmpty(job.error) != true)
			{
				string _error = "boss_settings param error > " + job.error;
				if (!appSystemWindow.HasInstance())
				{
					appSystemWindow.CreateErrorOk("load_ok", "", ()=>{
						sysSceneManager.instance.PushScene("title");
					});
				}
				appDebugMenu.LogError(_error);
				appAsset.downloader.RemoveDownloadCache(_settingReq.name, false);
				while (true){ yield return null; }
			}
		}
		else
		{
			sysDebugMenu.LogGreen("boss_setting decode > json");

			MiniJSONUtil.ThreadObject decodeSetting = new MiniJSONUtil.ThreadObject();

			decodeSetting.text = _settingReq.GetText();
			if (string.IsNullOrEmpty(decodeSetting.text) != true)
			{
				sysThreadManager.Job job = MiniJSONUtil.DecodeThread("boss_settings", decodeSetting);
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
				string _error = "ファイルロードに失敗 > " + _settingReq.name;
				appDebugMenu.LogError(_error);
				while (true){ yield return null; }
			}

			if (sysThreadManager.HasInstance() == true)
			{
				sysThreadManager.Job job = sysMonoSingleton<sysThreadManager>.instance.AddJob("boss_settings decode", Thread_DecodeSetting, decodeSetting);

				if (job != null)
				{
					while (job.isEnd != true)
					{
						yield return null;
					}

					if (string.IsNullOrEmpty(job.error) != true)
					{
						appDebugMenu.LogError("boss settings param error > " + job.error);
						while (true){ yield return null; }
					}
				}
			}
			else
			{
				string _error = DecodeSetting((IList)decodeSetting.obj);
				if (string.IsNullOrEmpty(_error) != true)
				{
					appDebugMenu.LogError("boss settings error > " + _error);
					while (true){ yield return null; }
				}
			}
			decodeSetting.text = null;
		}

		// Parameters decode into the entries left by the settings pass; neither the binary nor the
		// JSON parameter path clears m_Datas.
		if (_paramReq.GetFileTag() == ArrayUtil.TAG_ARRAYBIN)
		{
			sysDebugMenu.LogGreen("bosses decode > array binary");
			sysThreadManager.Job job = ArrayUtil.DecodeThread("bosses", _paramReq.byteArray, BinaryDecodeParam);
			if (job != null)
			{
				while (job.isEnd != true)
				{
					yield return null;
				}
			}

			if(string.IsNullOrEmpty(job.error) != true)
			{
				string _error = "bosses param error > " + job.error;
				if (!appSystemWindow.HasInstance())
				{
					appSystemWindow.CreateErrorOk("load_ok", "", ()=>{
						sysSceneManager.instance.PushScene("title");
					});
				}
				appDebugMenu.LogError(_error);
				appAsset.downloader.RemoveDownloadCache(_paramReq.name, false);
				while (true){ yield return null; }
			}
		}
		else
		{
			sysDebugMenu.LogGreen("bosses decode > json");

			MiniJSONUtil.ThreadObject decodeParam = new MiniJSONUtil.ThreadObject();

			decodeParam.text = _paramReq.GetText();
			if (string.IsNullOrEmpty(decodeParam.text) != true)
			{
				sysThreadManager.Job job = MiniJSONUtil.DecodeThread("bosses", decodeParam);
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

			if (sysThreadManager.HasInstance() == true)
			{
				sysThreadManager.Job job = sysMonoSingleton<sysThreadManager>.instance.AddJob("bosses decode", Thread_DecodeParam, decodeParam);

				if (job != null)
				{
					while (job.isEnd != true)
					{
						yield return null;
					}

					if (string.IsNullOrEmpty(job.error) != true)
					{
						appDebugMenu.LogError("boss params error > " + job.error);
						while (true){ yield return null; }
					}
				}
			}
			else
			{
				string _error = DecodeParam((IList)decodeParam.obj);
				if (string.IsNullOrEmpty(_error) != true)
				{
					appDebugMenu.LogError("boss params error > " + _error);
					while (true){ yield return null; }
				}
			}
			decodeParam.text = null;
		}

		if (appPlayerPrefs.GetSafeMode() == true)
		{
			System.GC.Collect();
		}

		// 解放
		_paramReq.Unload();
		// Both requests are released only on success; the failure paths above never reach here.
		_settingReq.Unload();

		m_Loaded = true;
	}

	public static int GetDataNum()
	{
		if (m_Datas != null) return m_Datas.Count;
		return 0;
	}

	/// <summary>
	/// The long id is looked up as its decimal string, matching the keys the decoders build from
	/// "id".
	/// </summary>
	public static Data GetData(long charaId)
	{
		Data _data = null;
		if (m_Datas.TryGetValue(charaId.ToString(), out _data) == true)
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

	public static string[] GetIds()
	{
		return m_Datas.Values.Select(p=>p.GetId()).ToArray();
	}

	public static string[] GetNames()
	{
		return m_Datas.Values.Select(p=>p.GetName()).ToArray();
	}

    /// <summary>
    /// Returns one entry per boss in dictionary order. Each id that parses as a long is replaced by
    /// the path appCharaParam.GetPathFromId builds with no name, and any other id is left as it is.
    /// </summary>
    public static string[] GetIdsEx()
    {
      string[] ids = GetIds();

      //全ループ
      for(int i=0; i<ids.Length; i++)
      {
        long iTmp = 0;
        if (long.TryParse(ids[i], out iTmp))
        {
          ids[i] = appCharaParam.GetPathFromId(iTmp, null);
        }
      }

      return ids;
    }

    /// <summary>
    /// Pairs ids[i] with names[i]: both arrays come from m_Datas.Values with no change in between,
    /// so index i refers to the same boss in each.
    /// </summary>
    public static string[] GetNamesEx()
    {
      string[] ids   = GetIds();
      string[] names = GetNames();

      //全ループ
      for(int i=0; i<ids.Length; i++)
      {
        long iTmp = 0;
        if (long.TryParse(ids[i], out iTmp))
        {
          ids[i] = appCharaParam.GetPathFromId(iTmp, names[i]);
        }
      }
      return ids;
    }

	/////////////////////////////////////////////////////////////////////////
	// デコード
	/////////////////////////////////////////////////////////////////////////
	private static void Thread_DecodeSetting(sysThreadManager.Job job)
	{
		MiniJSONUtil.ThreadObject tObj = job.work as MiniJSONUtil.ThreadObject;
		if (tObj == null){ return; }

		job.error = DecodeSetting((IList)tObj.obj);
		if (string.IsNullOrEmpty(job.error) != true){ return; }
	}

	private static void Thread_DecodeParam(sysThreadManager.Job job)
	{
		MiniJSONUtil.ThreadObject tObj = job.work as MiniJSONUtil.ThreadObject;
		if (tObj == null){ return; }

		job.error = DecodeParam((IList)tObj.obj);
		if (string.IsNullOrEmpty(job.error) != true){ return; }
	}


	// Json文字列のエンコード
	public static void EncodeParam(string path)
	{
		IList list = new List<object>();

		foreach (KeyValuePair<string, Data> kv in m_Datas)
		{
			list.Add(kv.Value.Encode());
		}

		sysFileUtil.Write(path, MiniJSONUtil.Print(list, true));
	}

	// Json文字列のデコード
	public static string DecodeParam(IList json)
	{
		// Entries are merged, not replaced: m_Datas isn't cleared, so an id already present, for
		// example from settings, is updated in place. An entry whose Decode fails is removed
		// together with anything the settings pass stored for it. Returns null for any non-empty
		// list.
		if (json == null || json.Count == 0)
		{
			return "decode param error!";
		}

		for (int i = 0; i < json.Count; i++)
		{
			IDictionary dict = (IDictionary)json[i];
			if (dict == null || dict.Count == 0) continue;

			long _id = MiniJSONUtil.GetSafeLong(dict, "id");
			string _key = _id.ToString();

			appBossParam.Data _data = GetData(_key);
			if (_data == null)
			{
				// The new entry's index is the count before it is added, so the first boss gets 0.
				// Keys are the id as decimal text, so id 5001 becomes "5001".
				_data = new appBossParam.Data(appChara.CharaType.BOSS, m_Datas.Count, _key);
				m_Datas.Add(_key, _data);
			}

			if (_data.Decode(dict) != true)
			{
				m_Datas.Remove(_key);
			}
		}

		return null;
	}

	// バイナリエンコード
	public static byte[] BinaryEncodeParam(byte[] byteArray)
	{
		MemoryStream memoryStream = new MemoryStream(byteArray);
		StreamReader streamReader = new System.IO.StreamReader(memoryStream, Encoding.UTF8);

		string _str = streamReader.ReadToEnd();
		streamReader.Close();

		IList list = MiniJSONUtil.CreateList(_str);

		m_Datas.Clear();
		if (!string.IsNullOrEmpty(DecodeParam(list))) return null;
		if (m_Datas.Count == 0) return null;

		ArrayUtil.Writer _writer = new ArrayUtil.Writer();
		// Layout: an Int32 entry count, then for each entry its Int64 id, its Int32 category and
		// the data written by BinaryEncode. The reader must begin with the same version text.
		_writer.Begin("1.0.0.0", 1024);
		_writer.WriteInt32(m_Datas.Count);
		foreach (KeyValuePair<string, Data> kv in m_Datas)
		{
			Data _data = kv.Value;
			_writer.WriteInt64(_data.GetIdToLong());
			_writer.WriteInt32(_data.GetCategory());
			_data.BinaryEncode(_writer);
		}

		byteArray = _writer.End();
		return byteArray;
	}

	// バイナリデコード
	public static string BinaryDecodeParam(byte[] byteArray)
	{
		// Returns null on success or an error text. A rejected Begin or an exception while reading
		// gives an error, and _reader.End runs in both of the latter cases.
		if (byteArray == null) return "decode error! > byte empty";
		ArrayUtil.Reader _reader = new ArrayUtil.Reader();
		if (!_reader.Begin("1.0.0.0", byteArray)) return "decode error! > unknown tag";

		string _errorStr = null;
		try
		{
			int dateSize = _reader.ReadInt32();
			for (int pIdx = 0; pIdx < dateSize; pIdx++)
			{
				long _id = _reader.ReadInt64();
				// The category value isn't used here, but it must be read to keep the reader
				// aligned with the layout.
				int _category = _reader.ReadInt32();
				string _key = _id.ToString();

				// Like DecodeParam, this merges into existing entries, so settings decoded earlier
				// are kept.
				appBossParam.Data _data = GetData(_key);
				if (_data == null)
				{
					_data = new appBossParam.Data(appChara.CharaType.BOSS, m_Datas.Count, _key);
					m_Datas.Add(_key, _data);
				}

				_data.BinaryDecode(_reader);
			}
		}
		catch (Exception e)
		{
			_errorStr = "decode error! > " + e.ToString();
		}
		_reader.End();
		return _errorStr;
	}


	// Json文字列のエンコード
	public static void EncodeSetting(string path)
	{
		IList list = new List<object>();

		foreach (KeyValuePair<string, Data> kv in m_Datas)
		{
			list.Add(kv.Value.EncodeSetting());
		}

		sysFileUtil.Write(path, MiniJSONUtil.Print(list, true));
	}

	// Json文字列のデコード
	public static string DecodeSetting(IList json)
	{
		// Works like DecodeParam but calls DecodeSetting on each entry; it too keeps existing
		// entries and removes one whose decode fails.
		if (json == null || json.Count == 0)
		{
			return "decode setting error!";
		}

		for (int i = 0; i < json.Count; i++)
		{
			IDictionary dict = (IDictionary)json[i];
			if (dict == null || dict.Count == 0) continue;

			long _id = MiniJSONUtil.GetSafeLong(dict, "id");
			string _key = _id.ToString();

			appBossParam.Data _data = GetData(_key);
			if (_data == null)
			{
				_data = new appBossParam.Data(appChara.CharaType.BOSS, m_Datas.Count, _key);
				m_Datas.Add(_key, _data);
			}

			if (_data.DecodeSetting(dict) != true)
			{
				m_Datas.Remove(_key);
			}
		}

		return null;
	}

	// バイナリエンコード
	public static byte[] BinaryEncodeSetting(byte[] byteArray)
	{
		MemoryStream memoryStream = new MemoryStream(byteArray);
		StreamReader streamReader = new System.IO.StreamReader(memoryStream, Encoding.UTF8);

		string _str = streamReader.ReadToEnd();
		streamReader.Close();

		IList list = MiniJSONUtil.CreateList(_str);
		if (!string.IsNullOrEmpty(DecodeSetting(list))) return null;
		if (m_Datas.Count == 0) return null;

		ArrayUtil.Writer _writer = new ArrayUtil.Writer();
		_writer.Begin("1.0.0.0", 1024);
		_writer.WriteInt32(m_Datas.Count);
		foreach (KeyValuePair<string, Data> kv in m_Datas)
		{
			Data _data = kv.Value;
			_writer.WriteInt64(_data.GetIdToLong());
			_writer.WriteInt32(_data.GetCategory());
			_data.BinaryEncodeSetting(_writer);
		}

		byteArray = _writer.End();
		return byteArray;
	}

	// バイナリデコード
	public static string BinaryDecodeSetting(byte[] byteArray)
	{
		if (byteArray == null) return "decode error! > byte empty";
		ArrayUtil.Reader _reader = new ArrayUtil.Reader();
		if (!_reader.Begin("1.0.0.0", byteArray)) return "decode error! > unknown tag";

		string _errorStr = null;
		try
		{
			// m_Datas is cleared after the count is read, so decoded settings replace everything
			// held. That is why Load decodes them before the parameters.
			int dateSize = _reader.ReadInt32();

			m_Datas.Clear();
			for (int pIdx = 0; pIdx < dateSize; pIdx++)
			{
				long _id = _reader.ReadInt64();
				int _category = _reader.ReadInt32();
				string _key = _id.ToString();

				appBossParam.Data _data = GetData(_key);
				if (_data == null)
				{
					_data = new appBossParam.Data(appChara.CharaType.BOSS, m_Datas.Count, _key);
					m_Datas.Add(_key, _data);
				}

				_data.BinaryDecodeSetting(_reader);
			}
		}
		catch (Exception e)
		{
			_errorStr = "decode error! > " + e.ToString();
		}
		_reader.End();
		return _errorStr;
	}

	/// <summary>
	/// A character entry fixed to the boss category; its name and description come from the CHARA
	/// message category under the entry's id.
	/// </summary>
	public class Data : appCharaParam.Data
	{
		public Data(appChara.CharaType charaType, int index, string key) : base(appCommonParam.CharaCategory.BOSS, charaType, index, key)
		{
		}

		// メッセージ取得
		public appMessageParam.MessageArray GetMessageArray()
		{
			return appMessageParam.GetMessageArray(appMessageParam.Category.CHARA, GetId());
		}

		// メッセージ取得
		public appMessageParam.MessageSet GetMessageSet(string setName)
		{
			return appMessageParam.GetMessageSet(appMessageParam.Category.CHARA, GetId(), setName);
		}

		/// <summary>
		/// Falls back to the id when no message array exists for it, while GetDesc falls back to an
		/// empty string.
		/// </summary>
		public string GetName()
		{
			appMessageParam.MessageArray msgArray = this.GetMessageArray();
			if (msgArray != null)
			{
				return msgArray.GetString("base", "name");
			}

			return GetId();
		}

		public string GetDesc()
		{
			appMessageParam.MessageArray msgArray = this.GetMessageArray();
			if (msgArray != null)
			{
				return msgArray.GetString("base", "desc");
			}

			return string.Empty;
		}
	}
}
