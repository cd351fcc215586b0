using System.Collections;
using System.Collections.Generic;

/// <summary>
/// プレイヤーランク表 (params/player_rank)
/// Form: [ { "rank": 1, "exp": 0, "stmn": 20, "friend": 20 }, ... ]; exp is the total experience
/// at which the rank is reached.
/// </summary>
public static class appPlayerParam
{
	static Dictionary<int, appPlayerParam.Rank> m_RankTable;

	static bool m_Loaded = false;

	//==============================================================
	// プロパティ
	//==============================================================
	/// <summary>
	/// ロード済み
	/// </summary>
	public static bool isLoaded { get { return m_Loaded; } }

	/// <summary>
	/// データ保持中
	/// </summary>
	public static bool isValid { get { return m_RankTable != null; } }

	//==============================================================
	// メソッド
	//==============================================================

	/// <summary>
	/// クリア
	/// </summary>
	public static void Clear()
	{
		m_Loaded = false;
		m_RankTable = null;
	}

	/// <summary>
	/// イニシャライズ
	/// </summary>
	public static void Initialize()
	{
		m_Loaded = false;
		m_RankTable = null;
	}

	/// <summary>
	/// ロード
	/// </summary>
	public static IEnumerator Load()
	{
		// ファイルロード
		sysAssetLoader.RequestInfo req = appAsset.loader.Load("params/player_rank", null);
		while (req.isBusy) yield return null;

		// パラメータ解析
		MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
		decode.text = req.GetText();
		if (!string.IsNullOrEmpty(decode.text))
		{
			sysThreadManager.Job job = MiniJSONUtil.DecodeThread("player_rank", decode);
			if (job != null) while (!job.isEnd) yield return null;
		}
		else
		{
			// ファイルロード失敗
			appDebugMenu.LogError("ファイルロードに失敗 > " + req.name);
			while (true) yield return null;
		}

		// デコード
		string error = Decode(decode.obj as IList);
		if (!string.IsNullOrEmpty(error))
		{
			appDebugMenu.LogError("player param error > " + error);
			while (true) yield return null;
		}
		decode.text = null;

		req.Unload(false);

		m_Loaded = true;

		appDebugMenu.Log("player param > loaded");
	}

	/// <summary>
	/// デコード
	/// </summary>
	public static string Decode(IList json)
	{
		if (json == null || json.Count == 0) return "decode error!";

		Dictionary<int, appPlayerParam.Rank> table = new Dictionary<int, appPlayerParam.Rank>();
		for (int i = 0; i < json.Count; i++)
		{
			IDictionary obj = json[i] as IDictionary;
			if (obj == null || obj.Count == 0) return "decode error!";

			Rank rank = new Rank(obj);
			table[rank.GetRank()] = rank;
		}
		m_RankTable = table;
		return null;
	}

	/// <summary>
	/// ランク情報取得 (無ければ null)
	/// </summary>
	public static Rank GetRank(int rank)
	{
		if (m_RankTable == null) return null;
		Rank param;
		if (m_RankTable.TryGetValue(rank, out param)) return param;
		return null;
	}

	/// <summary>
	/// ランク1段分
	/// </summary>
	public class Rank
	{
		int m_Rank;		// ランク
		long m_Exp;		// 到達に必要な累計経験値
		int m_Stmn;		// スタミナ上限
		int m_Friend;	// フレンド上限

		public Rank(IDictionary json)
		{
			m_Rank = json.GetSafeInt("rank");
			m_Exp = json.GetSafeLong("exp");
			m_Stmn = json.GetSafeInt("stmn");
			m_Friend = json.GetSafeInt("friend");
		}

		public int GetRank() { return m_Rank; }

		/// <summary>
		/// 到達に必要な累計経験値
		/// </summary>
		public long GetExp() { return m_Exp; }

		/// <summary>
		/// スタミナ上限
		/// </summary>
		public int GetStmn() { return m_Stmn; }

		/// <summary>
		/// フレンド上限
		/// </summary>
		public int GetFriend() { return m_Friend; }
	}
}
