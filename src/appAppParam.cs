/*
 * Holds in-memory lookup tables for purchasable products and their bonus rewards. Both record
 * types share a base that keeps a string ID, its cached hash and an optional array index. Load
 * reads the billing product asset and parses its JSON text on a worker job. Decode then turns each
 * row whose id is positive and whose platform_id matches the current platform into a Data record
 * keyed by its id text. Bonus rewards are not read from that asset; they are added one at a time
 * through AddDataBonusReward, and Data.BonusReward finds them lazily by product id. All tables are
 * static, so Clear or Initialize drops them for every caller.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// アプリパラメータデータ基底クラス
/// </summary>
public class appParamData : sysCheatChecker.CheckSum
{
    /// <summary>識別用ハッシュコード</summary>
    int m_IdHash;

    /// <summary>配列インデックス</summary>
    int m_Index = -1;

    /// <summary>ID</summary>
    string m_Id = string.Empty;

    //==============================================================
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appParamData(string key)
    {
        // The key-only constructor marks the record as having no array slot, so GetIndex reports
        // -1 for it.
        this.m_Index = -1;
        this.m_Id = key;
        // The hash is computed once and kept in step with m_Id. GetData compares it before the
        // string, so most non-matching entries are rejected with a single int compare.
        this.m_IdHash = key.GetHashCode();
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appParamData(int index, string key)
    {
        this.m_Index = index;
        this.m_Id = key;
        this.m_IdHash = key.GetHashCode();
    }

    /// <summary>
    /// IDの設定
    /// </summary>
    public void SetId(string key)
    {
        m_Id = key;
        // Recomputing the hash together with the ID keeps GetHashCode and GetData consistent;
        // assigning m_Id alone would make lookups by the new ID miss.
        m_IdHash = m_Id.GetHashCode();
    }

    /// <summary>
    /// IDの設定
    /// </summary>
    public void SetId(long key)
    {
        // A numeric key is stored as its decimal text; for example, 1001 becomes "1001", so
        // GetData(list, "1001") and GetIdToLong both round-trip it.
        m_Id = key.ToString();
        m_IdHash = m_Id.GetHashCode();
    }

    /// <summary>
    /// インデックス取得
    /// </summary>
    public int GetIndex()
    {
        return m_Index;
    }

    /// <summary>
    /// ID取得
    /// </summary>
    public string GetId()
    {
        return m_Id;
    }

    /// <summary>
    /// IDのint化
    /// </summary>
    /// <returns></returns>
    public int GetIdToInt()
    {
        // int.Parse throws FormatException for a non-numeric ID and OverflowException for one
        // outside the int range. An ID set from a long above int.MaxValue needs GetIdToLong
        // instead.
        return int.Parse(m_Id);
    }

    /// <summary>
    /// IDのlong化
    /// </summary>
    /// <returns></returns>
    public long GetIdToLong()
    {
        return long.Parse(m_Id);
    }

    /// <summary>
    /// ハッシュコード取得
    /// </summary>
    public new int GetHashCode()
    {
        // Declared with new, so it hides rather than overrides the inherited GetHashCode. Calls
        // through a variable typed as this class or a subclass, including GetData's generic T, get
        // the ID hash. Calls made through object, such as those from Dictionary or HashSet, do not
        // reach this method.
        return m_IdHash;
    }

    /// <summary>
    /// データ名称取得
    /// </summary>
    public virtual string GetName()
    {
        return string.Empty;
    }

    /// <summary>
    /// データ説明取得
    /// </summary>
    public virtual string GetDesc()
    {
        return string.Empty;
    }

    //==============================================================
    //! 基本機能
    //==============================================================
    /// <summary>
    /// データ検索(id)
    /// </summary>
    public static T GetData<T>(T[] list, string id) where T : appParamData
    {
        if (list != null)
        {
            // Linear scan that tests the cached hash first and compares the full string only on a
            // hash match, because different IDs can share a hash. Example: with entries "10" and
            // "20", looking up "20" skips "10" on the hash and returns the second entry. The list
            // must not hold null entries, and id must not be null.
            int hash = id.GetHashCode();
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].GetHashCode() == hash)
                {
                    if (list[i].GetId() == id)
                    {
                        return list[i];
                    }
                }
            }
        }
        // Returns null for a null list or when no ID matches; if IDs repeat, the first match wins.
        return null;
    }

    /// <summary>
    /// データ検索(index)
    /// </summary>
    public static T GetData<T>(T[] list, int index) where T : appParamData
    {
        // A negative or out-of-range index and a null list yield null rather than throwing.
        if (list != null && index >= 0 && index < list.Length)
        {
            return list[index];
        }
        return null;
    }

    //==============================================================
    //! 保存データ処理
    //==============================================================
    /// <summary>
    /// パラメータをSaveDataSet向け形式にEncode(Database用)
    /// </summary>
    public virtual IDictionary Encode()
    {
        // Base records have nothing to encode and return null; subclasses that persist data
        // override this.
        return null;
    }

    /// <summary>
    /// パラメータをSaveDataSet向け形式からDecode(Database用)
    /// </summary>
    public virtual bool Decode(IDictionary json)
    {
        // The overrides in this file call this first, so a null or empty dictionary makes them
        // return false without touching their fields.
        if (json == null || json.Count == 0) return false;
        return true;
    }

    /// <summary>
    /// パラメータをJson形式からDecode
    /// </summary>
    public virtual bool Decode(sysJson json)
    {
        // Same null-or-empty gate as the IDictionary overload, applied to sysJson input.
        if (json == null || json.count == 0) return false;
        return true;
    }
}

public static class appProductParam
{
    /// <summary>
    /// Product records keyed by their id as text, for example "1001". Null until Decode runs.
    /// </summary>
    static Dictionary<string, Data> m_Datas;
    /// <summary>
    /// Bonus rewards keyed by insertion order as text ("0", "1", ...). Only AddDataBonusReward
    /// fills this table.
    /// </summary>
    static Dictionary<string, DataBonusReward> m_DataBonusRewards;

    /// <summary>
    /// Set only at the end of a Load that reached completion; Clear and Initialize reset it.
    /// </summary>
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
    public static bool isValid { get { return m_Datas != null; } }

    /// <summary>
    /// データ取得
    /// </summary>
    public static Data[] datas
    {
        get
        {
            // Each read builds a fresh array copy of the values. Replacing its elements does not
            // affect the table, and an empty table gives null rather than a zero-length array.
            if (m_Datas != null && m_Datas.Values.Count > 0)
            {
                Data[] list = new Data[m_Datas.Values.Count];
                m_Datas.Values.CopyTo(list, 0);
                return list;
            }
            return null;
        }
    }

    /// <summary>
    /// データ取得
    /// </summary>
    public static DataBonusReward[] dataBonusRewardss
    {
        get
        {
            // Same copy-or-null behaviour as datas, applied to the bonus reward table.
            if (m_DataBonusRewards != null && m_DataBonusRewards.Values.Count > 0)
            {
                DataBonusReward[] list = new DataBonusReward[m_DataBonusRewards.Values.Count];
                m_DataBonusRewards.Values.CopyTo(list, 0);
                return list;
            }
            return null;
        }
    }

    //==============================================================
    // 機能
    //==============================================================
    /// <summary>
    /// クリア
    /// </summary>
    public static void Clear()
    {
        m_Loaded = false;
        m_Datas = null;
        m_DataBonusRewards = null;
    }

    /// <summary>
    /// イニシャライズ
    /// </summary>
    public static void Initialize()
    {
        // Resets exactly the same state as Clear.
        m_Loaded = false;
        m_Datas = null;
        m_DataBonusRewards = null;
    }

    /// <summary>
    /// ロード
    /// </summary>
    public static IEnumerator Load()
    {
        // ファイルロード
        sysAssetLoader.RequestInfo param_req = appAsset.loader.Load("params/billing_products", null);
        while (param_req.isBusy) yield return null;

        // パラメータ解析
        MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
        // The asset text goes to a background JSON parse, and the coroutine yields each frame
        // until the job ends. If DecodeThread returns no job, it continues straight on.
        decode.text = param_req.GetText();
        // If the text is empty or missing, the asset name is logged and the coroutine then yields
        // forever. m_Loaded stays false, and a caller waiting on this coroutine never resumes.
        if (!string.IsNullOrEmpty(decode.text))
        {
            sysThreadManager.Job job = MiniJSONUtil.DecodeThread("billing_products", decode);
            if (job != null) while (!job.isEnd) yield return null;
        }
        else
        {
            // ファイルロード失敗
            appDebugMenu.LogError("ファイルロードに失敗 > " + param_req.name);
            while (true) yield return null;
        }

        // デコード
        if (sysThreadManager.HasInstance())
        {
            // When the thread manager exists, conversion into Data records runs as a second job,
            // and Thread_Decode passes Decode's error string back through job.error. If AddJob
            // returns null, Load moves on without waiting or checking for an error.
            sysThreadManager.Job job = sysThreadManager.instance.AddJob("product decode", Thread_Decode, decode);
            if (job != null)
            {
                while (!job.isEnd) yield return null;
                // A decode error is logged and then halts the coroutine in an endless yield.
                if (!string.IsNullOrEmpty(job.error))
                {
                    // パラメータエラー
                    appDebugMenu.LogError("product param param error > " + job.error);
                    while (true) yield return null;
                }
            }
        }
        else
        {
            // パラメータデコード
            string error = Decode((IList)decode.obj);
            // Without a thread manager, the same Decode runs on the calling thread, with the same
            // endless halt on error.
            if (!string.IsNullOrEmpty(error))
            {
                // パラメータ展開エラー
                appDebugMenu.LogError("product param error > " + error);
                while (true) yield return null;
            }
        }
        // The raw text is no longer needed once decoded, so the reference is dropped before the
        // optional forced collection.
        decode.text = null;
        
        if (appPlayerPrefs.GetSafeMode()) System.GC.Collect();

        // The asset request is released only after decoding has finished with its text.
        param_req.Unload();

        m_Loaded = true;

        appDebugMenu.Log("product param > loaded");
    }
    //--------------------------------------------------------------
    /// <summary>
    /// データ取得
    /// </summary>
    public static Data GetDataFromId(string id)
    {
        if (m_Datas != null && m_Datas.Count > 0)
        {
            // Direct key lookup by record id text; GetData below instead scans by store product
            // id.
            if (m_Datas.ContainsKey(id)) return m_Datas[id];
        }
        return null;
    }

    /// <summary>
    /// データ取得
    /// </summary>
    public static Data GetData(string productId)
    {
        if (m_Datas != null && m_Datas.Count > 0)
        {
            // Linear scan comparing ProductId with ordinal string equality. The first match is
            // returned, so a later record with the same product id is never found here.
            foreach (string key in m_Datas.Keys)
            {
                if (m_Datas[key].ProductId == productId) return m_Datas[key];
            }
        }
        return null;
    }

    /// <summary>
    /// Listの数を取得する
    /// </summary>
    /// <returns></returns>
    public static int GetDataNum()
    {
        if (m_Datas != null) return m_Datas.Values.Count;
        return 0;
    }

    /// <summary>
    /// データ取得
    /// </summary>
    public static Data GetDataFromIndex(int index)
    {
        // Copies every value into a new array on each call, so indexing in a loop costs a full
        // copy per item. index must be at least 0 and below GetDataNum().
        if (m_Datas != null && m_Datas.Values.Count > 0 && index < m_Datas.Values.Count)
        {
            Data[] list = new Data[m_Datas.Values.Count];
            m_Datas.Values.CopyTo(list, 0);
            return list[index];
        }
        return null;
    }

    /// <summary>
    /// ボーナス報酬情報取得
    /// </summary>
    public static DataBonusReward GetDataBonusReward(string billingProductId)
    {
        if (m_DataBonusRewards != null && m_DataBonusRewards.Count > 0)
        {
            foreach (string key in m_DataBonusRewards.Keys)
            {
                // Returns the first reward whose BillingProductId equals the argument. A disabled
                // reward is still returned, so callers check Enable.
                if (m_DataBonusRewards[key].BillingProductId == billingProductId) return m_DataBonusRewards[key];
            }
        }
        return null;
    }

    /// <summary>
    /// ボーナス報酬情報長取得
    /// </summary>
    public static int GetDataBonusRewardNum()
    {
        if (m_DataBonusRewards != null) return m_DataBonusRewards.Values.Count;
        return 0;
    }

    /// <summary>
    /// ボーナス報酬データ追加
    /// </summary>
    /// <param name="initData"></param>
    public static void AddDataBonusReward(appProductParam.InitDataBonusReward initData)
    {
        if (initData == null) return;

        // The table is created on first use, so rewards can be added before Load or without it.
        if (m_DataBonusRewards == null) m_DataBonusRewards = new Dictionary<string, DataBonusReward>();
        if (m_DataBonusRewards != null)
        {
            // The key is the count before insertion: the first reward gets "0" and the next "1".
            // After ClearDataBonusReward empties the table, numbering starts again at "0".
            int index = m_DataBonusRewards.Count;
            DataBonusReward param = new DataBonusReward(index, index.ToString(), initData);
            m_DataBonusRewards.Add(index.ToString(), param);
        }
    }

    /// <summary>
    /// 無効フラグ設定
    /// </summary>
    public static void SetDisableBonusData(string productId)
    {
        if (m_DataBonusRewards == null) m_DataBonusRewards = new Dictionary<string, DataBonusReward>();
        // The product id passed in is matched against each reward's BillingProductId. With no
        // match, the call does nothing beyond creating an empty table.
        appProductParam.DataBonusReward data = appProductParam.GetDataBonusReward(productId);
        if (data != null)
        {
            data.SetDisable();
        }
    }

    /// <summary>
    /// ボーナス報酬データクリア
    /// </summary>
    public static void ClearDataBonusReward()
    {
        // Empties the table but keeps the instance, unlike Clear, which sets it to null. Data
        // records that already cached a reward in BonusReward keep that reference.
        if (m_DataBonusRewards != null) m_DataBonusRewards.Clear();
    }

    /// <summary>
    /// デコード(JobSystem)
    /// </summary>
    static void Thread_Decode(sysThreadManager.Job job)
    {
        // The job's work object is the ThreadObject whose obj holds the parsed JSON list. A
        // different work type returns early and leaves job.error unset.
        MiniJSONUtil.ThreadObject o = job.work as MiniJSONUtil.ThreadObject;
        if (o == null) return;

        // デコード
        job.error = appProductParam.Decode((IList)o.obj);
        if (!string.IsNullOrEmpty(job.error)) return;
    }

    /// <summary>
    /// デコード
    /// </summary>
    public static string Decode(IList json)
    {
        // A null or empty list is reported as an error, and m_Datas is left as it was.
        if (json == null || json.Count == 0) return "decode error!";

        //--------------------------------------------------
        // リスト
        m_Datas = new Dictionary<string, Data>();
        // m_Datas is replaced before the loop, so an error partway through leaves a table holding
        // only the rows read before it.
        for (int i = 0; i < json.Count; i++)
        {
            IDictionary obj = (IDictionary)json[i];
            // Any null or empty row aborts the whole decode.
            if (obj == null || obj.Count == 0) return "decode error!";

            // ID
            int id = obj.GetSafeInt("id");
            // Rows with an id of 0 or below are skipped without an error.
            if (id > 0)
            {

                int platformId = obj.GetSafeInt("platform_id");
                // Rows whose platform_id differs from the current platform id are dropped, so the
                // table holds only this platform's products.
                if (platformId == (int)appPlayerPrefs.GetPlatformId())
                {
                    // パラメータ
                    appProductParam.Data data = new appProductParam.Data(id, id.ToString());
                    // A row that Data.Decode rejects stops decoding with an error string. A
                    // repeated id makes Dictionary.Add throw instead of returning a string.
                    if (!data.Decode(obj)) return "param decode error!";
                    m_Datas.Add(id.ToString(), data);
                }
            }
        }
        return null;
    }

    //==============================================================
    //! データ
    //==============================================================
    public class Data : appParamData
    {
        /// <summary>プラットフォーム固有ID</summary>
        int m_PlatFormId;
        /// <summary>プロダクトID</summary>
        string m_ProductId;
        /// <summary>商品名</summary>
        string m_Name;
        /// <summary>商品説明</summary>
        string m_Desc;
        /// <summary>価格</summary>
        int m_Price;
        /// <summary>付与数(購入分)</summary>
        int m_Cnt;
        /// <summary>付与数(無償分)</summary>
        int m_CntInFree;
        /// <summary>利用可能フラグ</summary>
        bool m_Enable;

        /// <summary>
        /// Cached reward found by ProductId; stays null until BonusReward first finds one.
        /// </summary>
        appProductParam.DataBonusReward m_DataBonusReward;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Data(int index, string key) : base(index, key) { }

        /// <summary>
        /// プラットフォーム固有ID
        /// </summary>
        public int PlatFormId { get { return m_PlatFormId; } }

        /// <summary>
        /// プロダクトID
        /// </summary>
        public string ProductId { get { return m_ProductId; } }

        /// <summary>
        /// 商品名
        /// </summary>
        public string Name { get { return GetName(); } }

        /// <summary>
        /// 商品説明
        /// </summary>
        public string Desc { get { return GetDesc(); } }

        /// <summary>
        /// 価格
        /// </summary>
        public int Price { get { return m_Price; } }

        /// <summary>
        /// 付与数(購入分)
        /// </summary>
        public int Cnt { get { return m_Cnt; } }

        /// <summary>
        /// 付与数(無償分)
        /// </summary>
        public int CntInFree { get { return m_CntInFree; } }

        /// <summary>
        /// 利用可能フラグ
        /// </summary>
        public bool Enable { get { return m_Enable; } }

        /// <summary>
        /// ボーナス情報
        /// </summary>
        public appProductParam.DataBonusReward BonusReward
        {
            get
            {
                // Looked up lazily by the store product id and cached once found. While no reward
                // matches, every access searches again, so a reward added later is still picked
                // up.
                if (m_DataBonusReward == null) m_DataBonusReward = appProductParam.GetDataBonusReward(m_ProductId);
                return m_DataBonusReward;
            }
        }
        /// <summary>
        /// 付与数合計
        /// </summary>
        public int GetCntMax()
        {
            // Purchased plus free amounts; for example, cnt 100 and cnt_in_free 20 give 120.
            return m_Cnt + m_CntInFree;
        }

        public appMessageParam.MessageArray GetMessageArray()
        {
            // Data and DataBonusReward both read their text from the same UI "Product" message
            // set.
            return appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Product");
        }

        /// <summary>
        /// データ名称取得
        /// </summary>
        public override string GetName()
        {
            appMessageParam.MessageArray messageArray = GetMessageArray();
            if (messageArray != null)
            {
                // Asks the message set for "Title", passing this record's name as the second
                // argument. Without the message set, the result is empty rather than m_Name.
                return messageArray.GetString("Title", this.m_Name);
            }
            return string.Empty;
        }

        /// <summary>
        /// データ説明取得
        /// </summary>
        public override string GetDesc()
        {
            appMessageParam.MessageArray messageArray = GetMessageArray();
            if (messageArray != null)
            {
                return messageArray.GetString("Desc", this.m_Desc);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// パラメータをJsonからDecode
        /// </summary>
        public override bool Decode(sysJson json)
        {
            // Reads the same fields as the IDictionary overload, using the sysJson accessors.
            if (!base.Decode(json)) return false;
            m_PlatFormId        = json.GetFieldInt("platform_id");
            m_ProductId         = json.GetFieldString("product_id");
            m_Name              = json.GetFieldString("name");
            m_Desc              = json.GetFieldString("description");
            m_Price             = json.GetFieldInt("price");
            m_Cnt               = json.GetFieldInt("cnt");
            m_CntInFree         = json.GetFieldInt("cnt_in_free");
            m_Enable            = json.GetFieldBool("enabled");
            return true;
        }

        /// <summary>
        /// パラメータをJsonからDecode
        /// </summary>
        public override bool Decode(IDictionary json)
        {
            // This is the overload that appProductParam.Decode calls for each kept product row.
            if (!base.Decode(json)) return false;
            m_PlatFormId        = json.GetSafeInt("platform_id");
            m_ProductId         = json.GetSafeString("product_id");
            m_Name              = json.GetSafeString("name");
            m_Desc              = json.GetSafeString("description");
            m_Price             = json.GetSafeInt("price");
            m_Cnt               = json.GetSafeInt("cnt");
            m_CntInFree         = json.GetSafeInt("cnt_in_free");
            m_Enable            = json.GetSafeBool("enabled");
            return true;
        }
    }

    /// <summary>
    /// ボーナスデータ初期化用
    /// </summary>
    public class InitDataBonusReward
    {
        /// <summary>
        /// Plain carrier for AddDataBonusReward; the DataBonusReward constructor copies each of its
        /// fields.
        /// </summary>
        public string BillingProductId;
        public string CampaignName;
        public string CampaignDesc;
        public int ItemType;
        public string ItemId;
        public int ItemCnt;
        public bool Enable;
    }

    //==============================================================
    //! ボーナスデータ
    //==============================================================
    public class DataBonusReward : appParamData
    {
        /// <summary>課金プロダクトID</summary>
        string m_BillingProductId;
        /// <summary>キャンペーン名</summary>
        string m_CampaignName;
        /// <summary>キャンペーン説明</summary>
        string m_CampaignDesc;
        /// <summary>報酬アイテム種別</summary>
        int m_ItemType;
        /// <summary>報酬アイテムID</summary>
        string m_ItemId;
        /// <summary>報酬アイテム数</summary>
        int m_ItemCnt;
        /// <summary>利用可能フラグ</summary>
        bool m_Enable;

        //==============================================================
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataBonusReward(int index, string key) : base(index, key) { }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataBonusReward(int index, string key, appProductParam.InitDataBonusReward initData) : base(index, key)
        {
            // initData must not be null; AddDataBonusReward returns early on null before reaching
            // this constructor.
            m_BillingProductId = initData.BillingProductId;
            m_CampaignName = initData.CampaignName;
            m_CampaignDesc = initData.CampaignDesc;
            m_ItemType = initData.ItemType;
            m_ItemId = initData.ItemId;
            m_ItemCnt = initData.ItemCnt;
            m_Enable = initData.Enable;
        }

        /// <summary>
        /// プロダクトID
        /// </summary>
        public string BillingProductId { get { return m_BillingProductId; } }

        /// <summary>
        /// 商品名
        /// </summary>
        public string Name { get { return GetName(); } }

        /// <summary>
        /// 商品説明
        /// </summary>
        public string Desc { get { return GetDesc(); } }
        
        /// <summary>
        /// 報酬アイテム種別
        /// </summary>
        public int ItemType { get { return m_ItemType; } }
        
        /// <summary>
        /// 報酬アイテムID
        /// </summary>
        public string ItemId { get { return m_ItemId; } }
        
        /// <summary>
        /// 報酬アイテム数
        /// </summary>
        public int ItemCnt { get { return m_ItemCnt; } }

        /// <summary>
        /// 利用可能フラグ
        /// </summary>
        public bool Enable { get { return m_Enable; } }

        /// <summary>
        /// MessageArray取得
        /// </summary>
        public appMessageParam.MessageArray GetMessageArray()
        {
            return appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Product");
        }
        /// <summary>
        /// データ名称取得
        /// </summary>
        public override string GetName()
        {
            appMessageParam.MessageArray messageArray = GetMessageArray();
            if (messageArray != null)
            {
                // Same message lookup as Data.GetName, with the campaign name as the second
                // argument.
                return messageArray.GetString("Title", this.m_CampaignName);
            }
            return string.Empty;
        }

        /// <summary>
        /// データ説明取得
        /// </summary>
        public override string GetDesc()
        {
            appMessageParam.MessageArray messageArray = GetMessageArray();
            if (messageArray != null)
            {
                return messageArray.GetString("Desc", this.m_CampaignDesc);
            }
            return string.Empty;
        }

        /// <summary>
        /// 無効フラグ設定
        /// </summary>
        public void SetDisable()
        {
            // Called by SetDisableBonusData; a later Decode can set m_Enable again.
            m_Enable = false;
        }

        /// <summary>
        /// パラメータをJsonからDecode
        /// </summary>
        public override bool Decode(sysJson json)
        {
            if (!base.Decode(json)) return false;
            m_BillingProductId  = json.GetFieldString("billing_product_id");
            m_CampaignName      = json.GetFieldString("campaign_name");
            m_CampaignDesc      = json.GetFieldString("campaign_description");
            m_ItemType          = json.GetFieldInt("item_type");
            m_ItemId            = json.GetFieldString("item_id");
            m_ItemCnt           = json.GetFieldInt("item_cnt");
            m_Enable            = json.GetFieldBool("enabled");
            return true;
        }

        /// <summary>
        /// パラメータをJsonからDecode
        /// </summary>
        public override bool Decode(IDictionary json)
        {
            if (!base.Decode(json)) return false;
            // billing_product_id fills the value that GetDataBonusReward and Data.BonusReward
            // match against.
            m_BillingProductId  = json.GetSafeString("billing_product_id");
            m_CampaignName      = json.GetSafeString("campaign_name");
            m_CampaignDesc      = json.GetSafeString("campaign_description");
            m_ItemType          = json.GetSafeInt("item_type");
            m_ItemId            = json.GetSafeString("item_id");
            m_ItemCnt           = json.GetSafeInt("item_cnt");
            m_Enable            = json.GetSafeBool("enabled");
            return true;
        }
    }
}
