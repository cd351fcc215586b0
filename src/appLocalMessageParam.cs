/*
 * Holds the app's built-in message tables, read once from a file shipped with the app. Load runs
 * as a coroutine: it waits for the file, decodes the JSON in a worker job, then hands the result
 * to appMessageParam.DecodeTables and marks the data loaded. Lookups go by category name, then by
 * array, set and field key. On any failure the coroutine never finishes, and isLoaded stays false.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// アプリ内蔵メッセージ (Resources/FilesBuiltin/params/local_messages.txt)
/// Same form as appMessageParam: { "COMMON": { "&lt;array&gt;": { "&lt;set&gt;": { "&lt;field&gt;": "text" } } }, "ERROR": {...}, "UI": {...} }
/// </summary>
public static class appLocalMessageParam
{
	/// <summary>
	/// カテゴリ
	/// </summary>
	public enum Category
	{
		COMMON = 0,
		ERROR,
		UI,
	}

	/// <summary>
	/// 内蔵ファイル
	/// </summary>
	public const string FILE_PATH = "params/local_messages.txt";

	static Dictionary<string, appMessageParam.CategoryTable> m_Tables;
	/// <summary>
	/// isLoaded is set only at the end of Load, while m_Tables is set by Decode, so calling Decode
	/// directly makes isValid true while isLoaded stays false.
	/// </summary>
	static bool m_Loaded = false;

	/// <summary>
	/// ロード済み
	/// </summary>
	public static bool isLoaded { get { return m_Loaded; } }

	/// <summary>
	/// データ保持中
	/// </summary>
	public static bool isValid { get { return m_Tables != null; } }

	/// <summary>
	/// クリア
	/// </summary>
	public static void Clear()
	{
		m_Loaded = false;
		m_Tables = null;
	}

	/// <summary>
	/// イニシャライズ
	/// </summary>
	public static void Initialize()
	{
		m_Loaded = false;
		m_Tables = null;
	}

	/// <summary>
	/// ロード
	/// </summary>
	public static IEnumerator Load()
	{
		sysAssetLoader.RequestInfo req = appAsset.loader.LoadBuiltin(FILE_PATH, null);
		while (req.isBusy) yield return null;

		MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
		decode.text = req.GetText();
		if (!string.IsNullOrEmpty(decode.text))
		{
			sysThreadManager.Job job = MiniJSONUtil.DecodeThread("local_messages", decode);
			// Without a job, decode.obj is read as it stands; a null result then fails in Decode
			// and the load halts.
			if (job != null) while (!job.isEnd) yield return null;
		}
		else
		{
			// When the text is empty or missing, this coroutine never ends.
			appDebugMenu.LogError("ファイルロードに失敗 > " + req.name);
			while (true) yield return null;
		}

		string error = Decode(decode.obj as IDictionary);
		if (!string.IsNullOrEmpty(error))
		{
			appDebugMenu.LogError("local message param error > " + error);
			while (true) yield return null;
		}
		decode.text = null;

		req.Unload(false);

		m_Loaded = true;
		appDebugMenu.Log("local message param > loaded");
	}

	/// <summary>
	/// デコード
	/// </summary>
	public static string Decode(IDictionary json)
	{
		// A null or empty object returns an error and leaves any earlier tables in place.
		if (json == null || json.Count == 0) return "decode error!";
		m_Tables = appMessageParam.DecodeTables(json);
		return null;
	}

	/// <summary>
	/// カテゴリ表取得
	/// </summary>
	public static appMessageParam.CategoryTable GetCategoryTable(Category category)
	{
		if (m_Tables == null) return null;
		appMessageParam.CategoryTable table;
		// Keys are the enum names, so COMMON, ERROR and UI have to match the file's top-level
		// keys.
		if (m_Tables.TryGetValue(category.ToString(), out table)) return table;
		return null;
	}

	public static appMessageParam.MessageSet GetMessageSet(Category category, string arrayKey, string setKey)
	{
		appMessageParam.CategoryTable table = GetCategoryTable(category);
		if (table == null) return null;
		return table.GetMessageSet(arrayKey, setKey);
	}

	public static string GetString(Category category, string arrayKey, string setKey, string key)
	{
		appMessageParam.CategoryTable table = GetCategoryTable(category);
		// Before decoding, lookups return an empty string rather than null.
		if (table == null) return string.Empty;
		return table.GetString(arrayKey, setKey, key);
	}
}
