/*
 * Loads the message pack file, decodes its JSON into a four-level lookup (category, array, set,
 * field) and serves text through static getters. Load is a coroutine: it waits for the asset
 * loader, decodes the text on a worker job through MiniJSONUtil, and then Decode builds the shared
 * static m_Tables. Each nested level is a string-keyed dictionary built by a constructor that
 * skips non-string keys and values of the wrong shape. Every getter walks down the levels and
 * stops at the first missing step, returning null for object lookups or an empty string for text
 * lookups. Text values pass through ToText once, at decode time, so lookups return the prepared
 * string.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ゲーム内メッセージ (pack_messages の messages.txt)
/// Form: { "UI": { "&lt;array&gt;": { "&lt;set&gt;": { "&lt;field&gt;": "text", ... } } }, "CHARA": {...}, ... }
/// A category is named as in Category; "{0}" in a text is the argument of MessageSet.GetString(key, arg).
/// </summary>
public static class appMessageParam
{
	/// <summary>
	/// カテゴリ
	/// </summary>
	public enum Category
	{
		/// <summary>
		/// Only the names matter: GetCategoryTable looks a table up by category.ToString(), so
		/// CHARA finds the top-level JSON key "CHARA" exactly, case included; the numeric values
		/// play no part in the lookups.
		/// </summary>
		UI = 0,
		CHARA,
		ABILITY,
		ITEM,
		GIMMICK,
		STAGE,
	}

	/// <summary>
	/// パック名
	/// </summary>
	public const string PACK_NAME = "pack_messages";
	/// <summary>
	/// パック内のファイル名
	/// </summary>
	public const string FILE_NAME = "messages.txt";

	//==============================================================
	// メッセージ
	//==============================================================

	/// <summary>
	/// 1つの文言
	/// </summary>
	public class Message
	{
		private string m_Text;

		public Message(string text)
		{
			// A null text is stored as an empty string, so a message that exists never yields
			// null. Line-break conversion is not done here but in ToText, before the MessageSet
			// constructor calls this.
			m_Text = text ?? string.Empty;
		}

		/// <summary>
		/// 文言取得 (文字列の "\n" は改行にする)
		/// </summary>
		public string GetString()
		{
			return m_Text;
		}
	}

	/// <summary>
	/// 文言のセット (field → Message)
	/// </summary>
	public class MessageSet
	{
		/// <summary>
		/// Keyed by field name. The constructor and Add both assign through the indexer, so a
		/// repeated key replaces the earlier message instead of throwing.
		/// </summary>
		private Dictionary<string, Message> m_Messages = new Dictionary<string, Message>();

		public MessageSet() { }

		public MessageSet(IDictionary json)
		{
			if (json == null) return;
			foreach (DictionaryEntry e in json)
			{
				string key = e.Key as string;
				// Entries with a non-string key or a null value are skipped without notice; any
				// other value, even a number, becomes text through ToText.
				if (key == null || e.Value == null) continue;
				m_Messages[key] = new Message(ToText(e.Value));
			}
		}

		public void Add(string key, Message message)
		{
			// A null message may be stored here; GetMessage then returns null for that key and
			// GetString returns an empty string, the same as for a missing key.
			m_Messages[key] = message;
		}

		/// <summary>
		/// メッセージ取得 (無ければ null)
		/// </summary>
		public Message GetMessage(string key)
		{
			if (key == null) return null;
			Message msg;
			if (m_Messages.TryGetValue(key, out msg)) return msg;
			return null;
		}

		/// <summary>
		/// 文字列取得 (無ければ空)
		/// </summary>
		public string GetString(string key)
		{
			Message msg = GetMessage(key);
			// A missing key gives an empty string rather than null, so callers can display the
			// result directly.
			if (msg == null) return string.Empty;
			return msg.GetString();
		}

		/// <summary>
		/// 文字列取得 ("{0}" を引数で置き換える)
		/// </summary>
		public string GetString(string key, string arg)
		{
			// Every "{0}" is replaced, not only the first, and a null arg simply removes the
			// placeholder. Example: text "Lv {0} / {0}" with arg "5" gives "Lv 5 / 5". A missing
			// key yields an empty string, which stays empty.
			return GetString(key).Replace("{0}", arg ?? string.Empty);
		}

		public int Count { get { return m_Messages.Count; } }
	}

	/// <summary>
	/// セットの配列 (set → MessageSet)
	/// </summary>
	public class MessageArray
	{
		private Dictionary<string, MessageSet> m_Sets = new Dictionary<string, MessageSet>();

		public MessageArray() { }

		public MessageArray(IDictionary json)
		{
			if (json == null) return;
			foreach (DictionaryEntry e in json)
			{
				string key = e.Key as string;
				// A value that is not a JSON object at this level, such as an array or a string,
				// is skipped, so that set is simply missing and lookups on it return null or
				// empty.
				IDictionary set = e.Value as IDictionary;
				if (key == null || set == null) continue;
				m_Sets[key] = new MessageSet(set);
			}
		}

		/// <summary>
		/// セット取得 (無ければ null)
		/// </summary>
		public MessageSet GetMessageSet(string setKey)
		{
			if (setKey == null) return null;
			MessageSet set;
			if (m_Sets.TryGetValue(setKey, out set)) return set;
			return null;
		}

		/// <summary>
		/// 文字列取得 (無ければ空)
		/// </summary>
		public string GetString(string setKey, string key)
		{
			MessageSet set = GetMessageSet(setKey);
			if (set == null) return string.Empty;
			return set.GetString(key);
		}
	}

	/// <summary>
	/// カテゴリ1つ分 (array → MessageArray)
	/// </summary>
	public class CategoryTable
	{
		private Dictionary<string, MessageArray> m_Arrays = new Dictionary<string, MessageArray>();

		public CategoryTable() { }

		public CategoryTable(IDictionary json)
		{
			if (json == null) return;
			foreach (DictionaryEntry e in json)
			{
				string key = e.Key as string;
				IDictionary array = e.Value as IDictionary;
				if (key == null || array == null) continue;
				m_Arrays[key] = new MessageArray(array);
			}
		}

		public MessageArray GetMessageArray(string arrayKey)
		{
			if (arrayKey == null) return null;
			MessageArray array;
			if (m_Arrays.TryGetValue(arrayKey, out array)) return array;
			return null;
		}

		public MessageSet GetMessageSet(string arrayKey, string setKey)
		{
			MessageArray array = GetMessageArray(arrayKey);
			if (array == null) return null;
			return array.GetMessageSet(setKey);
		}

		public Message GetMessage(string arrayKey, string setKey, string key)
		{
			MessageSet set = GetMessageSet(arrayKey, setKey);
			if (set == null) return null;
			return set.GetMessage(key);
		}

		public string GetString(string arrayKey, string setKey, string key)
		{
			// The text lookups stop with an empty string at the first missing level, while the
			// object lookups above stop with null.
			MessageSet set = GetMessageSet(arrayKey, setKey);
			if (set == null) return string.Empty;
			return set.GetString(key);
		}
	}

	/// <summary>
	/// JSON の値を文言にする
	/// </summary>
	internal static string ToText(object value)
	{
		if (value == null) return string.Empty;
		string text = value as string;
		if (text == null) text = value.ToString();
		// Each two-character sequence of a backslash followed by n becomes a real line break.
		// Example: the characters A, backslash, n, B come out as A, a line break, B. Non-string
		// values such as numbers are converted with ToString first.
		return text.Replace("\\n", "\n");
	}

	/// <summary>
	/// {"UI": {...}, ...} をカテゴリ表にする
	/// </summary>
	internal static Dictionary<string, CategoryTable> DecodeTables(IDictionary json)
	{
		// A null root gives null. A non-null root always gives a dictionary, which is empty when
		// none of its entries is an object.
		if (json == null) return null;
		Dictionary<string, CategoryTable> tables = new Dictionary<string, CategoryTable>();
		foreach (DictionaryEntry e in json)
		{
			string key = e.Key as string;
			IDictionary table = e.Value as IDictionary;
			if (key == null || table == null) continue;
			tables[key] = new CategoryTable(table);
		}
		return tables;
	}

	//==============================================================
	// 本体
	//==============================================================

	static Dictionary<string, CategoryTable> m_Tables;
	/// <summary>
	/// m_Loaded is set only at the end of Load, while m_Tables is set by Decode, so isValid can be
	/// true with isLoaded false when Decode is called on its own.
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
		// Clear and Initialize perform the same reset; after either, every getter returns null or
		// an empty string until tables are decoded again.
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
		sysAssetLoader.RequestInfo req = appAsset.loader.LoadPack(PACK_NAME, FILE_NAME, null);
		while (req.isBusy) yield return null;

		// The decode runs as a worker job that this coroutine polls each frame; if DecodeThread
		// returns null there is no wait and decode.obj is read as it stands.
		MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
		decode.text = req.GetText();
		if (!string.IsNullOrEmpty(decode.text))
		{
			sysThreadManager.Job job = MiniJSONUtil.DecodeThread("messages", decode);
			if (job != null) while (!job.isEnd) yield return null;
		}
		else
		{
			// ファイルロード失敗
			appDebugMenu.LogError("ファイルロードに失敗 > " + req.name);
			while (true) yield return null;
		}

		// Reached only with non-empty text. On empty text, and on a Decode error below, the
		// coroutine logs and then yields forever, so it never finishes and isLoaded stays false.
		string error = Decode(decode.obj as IDictionary);
		if (!string.IsNullOrEmpty(error))
		{
			appDebugMenu.LogError("message param error > " + error);
			while (true) yield return null;
		}
		// The raw text and the pack request are released only after the tables have been built
		// from the decoded object.
		decode.text = null;

		req.Unload(false);

		m_Loaded = true;
		appDebugMenu.Log("message param > loaded");
	}

	/// <summary>
	/// デコード
	/// </summary>
	public static string Decode(IDictionary json)
	{
		// A null or empty root returns an error string and leaves the previous m_Tables untouched;
		// success returns null, which Load takes as no error.
		if (json == null || json.Count == 0) return "decode error!";
		m_Tables = DecodeTables(json);
		return null;
	}

	/// <summary>
	/// カテゴリ表取得
	/// </summary>
	public static CategoryTable GetCategoryTable(Category category)
	{
		if (m_Tables == null) return null;
		CategoryTable table;
		if (m_Tables.TryGetValue(category.ToString(), out table)) return table;
		return null;
	}

	public static MessageArray GetMessageArray(Category category, string arrayKey)
	{
		CategoryTable table = GetCategoryTable(category);
		if (table == null) return null;
		return table.GetMessageArray(arrayKey);
	}

	public static MessageSet GetMessageSet(Category category, string arrayKey, string setKey)
	{
		CategoryTable table = GetCategoryTable(category);
		if (table == null) return null;
		return table.GetMessageSet(arrayKey, setKey);
	}

	public static Message GetMessage(Category category, string arrayKey, string setKey, string key)
	{
		CategoryTable table = GetCategoryTable(category);
		if (table == null) return null;
		return table.GetMessage(arrayKey, setKey, key);
	}

	public static string GetString(Category category, string arrayKey, string setKey, string key)
	{
		CategoryTable table = GetCategoryTable(category);
		if (table == null) return string.Empty;
		return table.GetString(arrayKey, setKey, key);
	}
}
