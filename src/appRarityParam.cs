/*
 * Loads a rarity table from the rarity_tbl parameter asset and answers luck limits for each
 * rarity. Load follows the same steps as the product loader: read the asset, parse the JSON on a
 * thread, then run Decode on a worker job or inline, halting in an endless yield on any error.
 * Decode builds one Rarity record per row, keyed by its rare value, and the static getters read
 * that shared table. The getters index the table directly, so Decode must have run before they are
 * called.
 */
using System.Collections;
using System.Collections.Generic;

public static class appRarityParam
{
    /// <summary>
    /// Keyed by each row's rare field; null until Decode runs and again after Clear or Initialize.
    /// </summary>
    static Dictionary<int, appRarityParam.Rarity> m_RarityTable;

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
    public static bool isValid { get { return m_RarityTable != null; } }

    //==============================================================
    // メソッド
    //==============================================================

    /// <summary>
    /// クリア
    /// </summary>
    public static void Clear()
    {
        m_Loaded = false;
        m_RarityTable = null;
    }

    /// <summary>
    /// イニシャライズ
    /// </summary>
    public static void Initialize()
    {
        m_Loaded = false;
        m_RarityTable = null;
    }

    /// <summary>
    /// ロード
    /// </summary>
    public static IEnumerator Load()
    {
        // ファイルロード
        sysAssetLoader.RequestInfo req = appAsset.loader.Load("params/rarity_tbl", null);
        while (req.isBusy) yield return null;

        // パラメータ解析
        MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
        decode.text = req.GetText();
        // If the asset text is empty, the name is logged and the coroutine yields forever, leaving
        // isLoaded false.
        if (!string.IsNullOrEmpty(decode.text))
        {
            sysThreadManager.Job job = MiniJSONUtil.DecodeThread("rarity_tbl", decode);
            if (job != null) while (!job.isEnd) yield return null;
        }
        else
        {
            // ファイルロード失敗
            appDebugMenu.LogError("ファイルロードに失敗 > " + req.name);
            while (true) yield return null;
        }

        // デコード
        if (sysThreadManager.HasInstance())
        {
            // With no thread manager, Decode runs inline below. If AddJob returns null, neither
            // waiting nor error checking happens.
            sysThreadManager.Job job = sysThreadManager.instance.AddJob("rarity decode", Thread_Decode, decode);
            if (job != null)
            {
                while (!job.isEnd) yield return null;
                if (!string.IsNullOrEmpty(job.error))
                {
                    // パラメータエラー
                    appDebugMenu.LogError("rarity param param error > " + job.error);
                    while (true) yield return null;
                }
            }
        }
        else
        {
            // パラメータデコード
            string error = Decode((IList)decode.obj);
            if (!string.IsNullOrEmpty(error))
            {
                // パラメータ展開エラー
                appDebugMenu.LogError("rarity param error > " + error);
                while (true) yield return null;
            }
        }
        decode.text = null;


        if (appPlayerPrefs.GetSafeMode()) System.GC.Collect();

        req.Unload();

        m_Loaded = true;

        appDebugMenu.Log("rarity param > loaded");
    }

    // 各レアリティ情報
    public static Rarity GetRarityParam(int rare)
    {
        // Like every getter below, this reads m_RarityTable without a null check, so calling it
        // before Decode throws NullReferenceException. An unknown rarity gives null.
        if (m_RarityTable.ContainsKey(rare))
        {
            return m_RarityTable[rare];
        }

        // 見つからない
        return null;
    }
    
    // 指定レアリティの幸運値の最大
    public static int GetLuckMax(int rare)
    {
        // An unknown rarity returns 0 rather than failing.
        if (m_RarityTable.ContainsKey(rare))
        {
            return m_RarityTable[rare].GetLuckMax();
        }
        
        // 見つからない
        return 0;
    }

    // 指定レアリティの幸運ボーナスの最大
    public static int GetBonusLuckMax(int rare)
    {
        if (m_RarityTable.ContainsKey(rare))
        {
            return m_RarityTable[rare].GetBonusLuck();
        }

        // 見つからない
        return 0;
    }

    // 指定レアリティの拡張の最大
    public static int GetExtendLuckMax(int rare)
    {
        if (m_RarityTable.ContainsKey(rare))
        {
            return m_RarityTable[rare].GetExtendLuckMax();
        }

        // 見つからない
        return 0;
    }

    // 指定レアリティの幸運の最大 (基礎＋ボーナス＋拡張)
    public static int GetTotalLuckMax(int rare)
    {
        if (m_RarityTable.ContainsKey(rare))
        {
            appRarityParam.Rarity param = m_RarityTable[rare];
            // Sum of base, bonus and extension values; for example, luck_max 50, bonus_luck 10 and
            // extend_luck_max 20 give 80.
            int luckMax = param.GetLuckMax() + param.GetBonusLuck() + param.GetExtendLuckMax();

            return luckMax;
        }

        // 見つからない
        return 0;
    }

    /// <summary>
    /// デコード(JobSystem)
    /// </summary>
    static void Thread_Decode(sysThreadManager.Job job)
    {
        // job.error carries Decode's message back to Load, which logs it and halts.
        MiniJSONUtil.ThreadObject o = job.work as MiniJSONUtil.ThreadObject;
        if (o == null) return;

        // デコード
        job.error = appRarityParam.Decode((IList)o.obj);
        if (!string.IsNullOrEmpty(job.error)) return;
    }

    /// <summary>
    /// デコード
    /// </summary>
    public static string Decode(IList json)
    {
        if (json == null || json.Count == 0) return "decode error!";

        //--------------------------------------------------
        // リスト
        m_RarityTable = new Dictionary<int, appRarityParam.Rarity>();
        // The table is rebuilt from scratch, so an error partway through leaves only the rows read
        // before it.
        for (int i = 0; i < json.Count; i++)
        {
            IDictionary obj = (IDictionary)json[i];
            // A null or empty row aborts the whole decode.
            if (obj == null || obj.Count == 0) return "decode error!";

            // ID
            int rare = obj.GetSafeInt("rare");
            
            // A rare value already in the table makes Dictionary.Add throw instead of returning an
            // error string.
            m_RarityTable.Add(rare, new Rarity(obj));
        }
        return null;
    }

    public class Rarity
    {
        /// <summary>
        /// id
        /// </summary>
        int m_Id;
        /// <summary>
        /// レアリティ
        /// </summary>
        int m_Rarity;
        /// <summary>
        /// 幸運値の初期値
        /// </summary>
        int m_LuckMax;
        /// <summary>
        /// 幸運値に追加されるボーナス数値
        /// </summary>
        int m_BonusLuck;
        /// <summary>
        /// 運命変転(幸運値の拡張)で追加される幸運値の増加量
        /// </summary>
        int m_ExtendLuckMax;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Rarity(IDictionary json)
        {
            // Fields are filled straight from the row, with no further validation.
            Decode(json);
        }
        
        /// <summary>
        /// ID取得
        /// </summary>
        public int GetId()
        {
            return m_Id;
        }

        /// <summary>
        /// レアリティ取得
        /// </summary>
        public int GetRarity()
        {
            return m_Rarity;
        }

        /// <summary>
        /// 幸運値の初期値
        /// </summary>
        public int GetLuckMax()
        {
            return m_LuckMax;
        }

        /// <summary>
        /// 幸運値に追加されるボーナス数値
        /// </summary>
        public int GetBonusLuck()
        {
            return m_BonusLuck;
        }

        /// <summary>
        /// 運命変転(幸運値の拡張)で追加される幸運値の増加量
        /// </summary>
        /// <returns></returns>
        public int GetExtendLuckMax()
        {
            return m_ExtendLuckMax;
        }

        public void Decode(IDictionary json)
        {
            // A null or empty row leaves every field at its default of 0.
            if(json == null || json.Count == 0) return;
            m_Id = json.GetSafeInt("id");
            m_Rarity = json.GetSafeInt("rare");
            m_LuckMax = json.GetSafeInt("luck_max");
            m_BonusLuck = json.GetSafeInt("bonus_luck");
            m_ExtendLuckMax = json.GetSafeInt("extend_luck_max");

        }
    }
}
