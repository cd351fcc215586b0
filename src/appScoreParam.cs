/*
 * Holds, for each play type, a list of crystal piece values in the order crystals are obtained;
 * each entry has a piece rate and the pieces needed per crystal. Load reads the params/scores
 * asset, decodes its text and hands the dictionary to Decode, which rebuilds the table. A missing
 * asset, empty text or non-dictionary JSON still reaches Decode as null, so both play types get
 * one default entry. GetCrystalRate and GetCrystalPieceSub both go through GetData, which clamps
 * the crystal count into the list.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// スコア・クリスタル欠片のパラメータ
///   プレイ種別（シングル・マルチ）とクリスタル取得回数ごとの欠片倍率・必要数を持ちます。
///   設定ファイル（params/scores, JSON）がなければ既定値を使います
/// </summary>
public static class appScoreParam
{
	public const string VERSION = "1.0.0.0";

	/// <summary>
	/// プレイ種別
	/// </summary>
	public enum PlayType
	{
		/// <summary>
		/// Decode reads these member names as they stand as the JSON keys, so renaming a member
		/// changes which key is read.
		/// </summary>
		SINGLE = 0,
		MULTI = 1,
	}

	/// <summary>
	/// クリスタル取得回数ごとの値
	/// </summary>
	public class Data
	{
		/// <summary>
		/// A play type with no usable rows gets these defaults. GetData also returns them when no
		/// table exists, and Decode repeats the same values as its per-key fallbacks.
		/// </summary>
		public float rate = 1.0f;      ///<欠片倍率
		public int pieceSub = 10;      ///<クリスタル1個に必要な欠片数
	}

	private static bool m_Loaded = false;
	private static Dictionary<PlayType, List<Data>> m_Datas = new Dictionary<PlayType, List<Data>>();

	public static bool isLoaded { get { return m_Loaded; } }
	/// <summary>
	/// Decode always adds both play types, so after any Decode this is true; Clear and Initialize
	/// make it false again.
	/// </summary>
	public static bool isValid { get { return m_Datas.Count > 0; } }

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
		sysAssetLoader.RequestInfo req = appAsset.loader.Load("params/scores", null);
		// With a null request the loop is skipped and text stays null.
		while (req != null && req.isBusy)
		{
			yield return null;
		}
		IDictionary json = null;
		string text = (req != null) ? req.GetText() : null;
		if (!string.IsNullOrEmpty(text))
		{
			json = MiniJSONUtil.Decode(text) as IDictionary;
		}
		// Decode runs even with null json so the table is always filled, and m_Loaded becomes true
		// either way.
		Decode(json);
		m_Loaded = true;
	}

	/// <summary>
	/// { "SINGLE":[{"rate":1,"sub":10},...], "MULTI":[...] }。ない種別は既定値1件
	/// </summary>
	public static void Decode(IDictionary json)
	{
		m_Datas.Clear();
		foreach (PlayType type in new PlayType[] { PlayType.SINGLE, PlayType.MULTI })
		{
			List<Data> list = new List<Data>();
			IList rows = json != null ? MiniJSONUtil.GetSafeList(json, type.ToString()) : null;
			if (rows != null)
			{
				for (int i = 0; i < rows.Count; i++)
				{
					IDictionary row = rows[i] as IDictionary;
					// Non-dictionary rows are dropped, which shifts later rows forward: for rows
					// [obj, 5, obj], crystal 2 reads the third row.
					if (row == null) { continue; }
					Data data = new Data();
					data.rate = MiniJSONUtil.GetSafeFloat(row, "rate", 1.0f);
					data.pieceSub = MiniJSONUtil.GetSafeInt(row, "sub", 10);
					list.Add(data);
				}
			}
			if (list.Count == 0)
			{
				list.Add(new Data());
			}
			m_Datas[type] = list;
		}
	}

	/// <summary>
	/// crystalCnt 回目（1始まり）の値。表を超えたら最後の値
	/// </summary>
	private static Data GetData(PlayType playType, int crystalCnt)
	{
		List<Data> list;
		// A fresh default is returned and not stored in m_Datas.
		if (!m_Datas.TryGetValue(playType, out list) || list.Count == 0)
		{
			return new Data();
		}
		// Examples: crystalCnt 1 gives index 0; 0 or a negative count also gives 0; with a 3-entry
		// list, crystalCnt 5 clamps to index 2.
		int index = crystalCnt - 1;
		if (index < 0) { index = 0; }
		if (index >= list.Count) { index = list.Count - 1; }
		return list[index];
	}

	public static float GetCrystalRate(PlayType playType, int crystalCnt)
	{
		return GetData(playType, crystalCnt).rate;
	}

	public static int GetCrystalPieceSub(PlayType playType, int crystalCnt)
	{
		return GetData(playType, crystalCnt).pieceSub;
	}
}
