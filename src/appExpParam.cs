/*
 * Holds a static table that maps each rarity to an array of level entries, each entry being a
 * level number and an EXP value, sorted by level. Load is a coroutine that fetches the
 * "params/exp_tbl" asset and fills the table in one of two ways: it either decodes the
 * array-binary format through BinaryDecode, or parses JSON text and passes the parsed list to
 * Decode. Both decoders clear and refill the shared m_Datas, and m_Loaded becomes true only when
 * Load reaches its end. GetExp, GetLv and GetMaxLevel read that table and return null or 1 when a
 * rarity is absent. BinaryEncode turns JSON bytes into the binary layout that BinaryDecode reads
 * back.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// デッキEXPパラメータ
/// </summary>
public static class appExpParam
{
    /// <summary>
    /// デッキEXPデータ
    /// </summary>
    public class Exp
    {
        /// <summary>
        /// Leaves level and EXP at zero; BinaryDecode creates entries this way and then fills them
        /// from the reader.
        /// </summary>
        public Exp() { }
        public Exp(IDictionary json) 
        {
            // With a null dictionary the entry keeps level 0 and EXP 0.
            if (json != null) Decode(json);
        }

        //=================================================================

        #region プロパティ参照
        /// <summary>
        /// レベル取得
        /// </summary>
        public int GetLevel()
        {
            return m_Level;
        }

        /// <summary>
        /// EXP値取得
        /// </summary>
        public long GetExp()
        {
            return m_Exp;
        }
        #endregion

        /// <summary>
        /// デコード
        /// </summary>
        public void Decode(IDictionary json)
        {
            // A null or empty dictionary returns early and leaves the current field values
            // unchanged.
            if (json == null || json.Count == 0) return;

            //----------------------
            m_Level = MiniJSONUtil.GetSafeInt(json, "level");
            m_Exp   = MiniJSONUtil.GetSafeLong(json, "exp");
        }

        //=================================================================

        public void BinaryEncode(ArrayUtil.Writer writer)
        {
            // The write order, Int32 level and then Int64 EXP, must match BinaryDecode below, or
            // every later entry in the stream is misread.
            writer.WriteInt32(m_Level);
            writer.WriteInt64(m_Exp);
        }

        public void BinaryDecode(ArrayUtil.Reader reader)
        {
            // Reads the fields in the same order and widths that BinaryEncode writes them.
            m_Level = reader.ReadInt32();
            m_Exp = reader.ReadInt64();
        }

        //=================================================================
        // Members
        //=================================================================
        private int   m_Level;
        private long  m_Exp;
    }

    //========================================================================
    #region Impliment

    const string VERSION = "1.0.0.0";

    /// <summary>
    /// Becomes true only at the very end of Load; any error branch in Load stalls the coroutine
    /// before that point.
    /// </summary>
    public static bool isLoaded { get { return m_Loaded; } }
    /// <summary>
    /// Only checks that the table has entries, so it can be true after a direct Decode or
    /// BinaryEncode call even when Load never ran.
    /// </summary>
    public static bool isValid { get { return m_Datas.Count > 0; } }

    /// <summary>
    /// データクリア
    /// </summary>
    public static void Clear()
    {
        // Clear and Initialize perform the same reset.
        m_Loaded = false;
        m_Datas.Clear();
    }

    /// <summary>
    /// データ初期化
    /// </summary>
    public static void Initialize()
    {
        m_Loaded = false;
        m_Datas.Clear();
    }

    /// <summary>
    /// データロード
    /// </summary>
    public static System.Collections.IEnumerator Load()
    {
        // ロード要求発行
        sysAssetLoader.RequestInfo req = appAsset.loader.Load("params/exp_tbl");
        while( req.isBusy == true ) yield return null;

        //----------------------------------------------------------
        // バイナリ形式対応

        if(req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN)
        {
            // Binary path: the decode runs on a thread, with BinaryDecode given as the callback
            // that fills m_Datas.
            sysDebugMenu.LogGreen("exp decode > array binary");
            var job = ArrayUtil.DecodeThread("exp_tbl", req.byteArray, BinaryDecode);
            if (job != null)
            {
                while (job.isEnd == false) yield return null;
            }

            if(string.IsNullOrEmpty(job.error) == false)
            {
                // On failure, an error window returning to the "title" scene is opened only if no
                // system window exists yet, the cached download of this asset is removed, and the
                // coroutine then waits forever, so m_Loaded stays false.
                string error_text = "exp param error > " + job.error;

                if( appSystemWindow.HasInstance() == false )
                {
                    appSystemWindow.CreateErrorOk("load_ok", "", () => { sysSceneManager.instance.PushScene("title"); });
                }
                
                appDebugMenu.LogError(error_text);
                appAsset.downloader.RemoveDownloadCache(req.name);
                while(true) yield return null;
            }
        }
        else
        {
            sysDebugMenu.LogGreen("exp decode > json");

            //----------------------------------------------------------
            // テキスト読み込み
            MiniJSONUtil.ThreadObject json_decode = new MiniJSONUtil.ThreadObject();
            // JSON path: an empty text logs the asset name and stalls the coroutine without
            // marking it loaded.
            json_decode.text = req.GetText();

            if( string.IsNullOrEmpty(json_decode.text) == false )
            {
                // Parses the text on a worker and places the result in json_decode.obj, which the
                // next step casts to IList.
                var job = MiniJSONUtil.DecodeThread("exp_tbl", json_decode);
                if(job != null)
                {
                    while(job.isEnd == false) yield return null;
                }
            }
            else
            {
                appDebugMenu.LogError("ファイルロードに失敗 > " + req.name);
                while(true) yield return null;
            }  

            // JSON反映
            if (sysThreadManager.HasInstance())
            {
                // マルチスレッド
                var job = sysThreadManager.instance.AddJob("exp decode", Thread_Decode, json_decode);
                // When a thread manager exists, Thread_Decode builds m_Datas on a job, and an
                // error string set on the job stalls loading here.
                if (job != null)
                {
                    while (job.isEnd == false) yield return null;

                    if (string.IsNullOrEmpty(job.error) == false)
                    {
                        appDebugMenu.LogError("exp param param error > " + job.error);
                        while (true) yield return null;
                    }
                }
            }
            else
            {
                // シングル
                string error = Decode((IList)json_decode.obj);
                // Without a thread manager the same Decode runs directly on this coroutine.
                if (string.IsNullOrEmpty(error) == false)
                {
                    appDebugMenu.LogError("exp param error > " + error);
                    while (true) yield return null;
                }
            }

            // Drops the reference to the raw text once the table has been built.
            json_decode.text = null;
        }

        //----------------------------

        if (appPlayerPrefs.GetSafeMode())
        {
            // Forces a garbage collection only when safe mode is on.
            System.GC.Collect();
        }

        // アセットアンロード
        req.Unload();

        //---------------------------------------------------------

        // 完了マーク
        m_Loaded = true;
    }

    /// <summary>
    /// 経験値取得
    /// </summary>
    public static appExpParam.Exp GetExp(int rare, int lv)
    {
        // lv is 1-based: for an array of 3 entries, lv 3 returns exps[2], while lv 0, lv 4 or an
        // unknown rarity return null.
        Exp[] exps = null;
        if (m_Datas.TryGetValue(rare, out exps) && lv > 0 && lv <= exps.Length)
        {
            return exps[lv - 1];
        }

        return null;
    }

    /// <summary>
    /// 現在の経験値からレベル取得
    /// </summary>
    public static int GetLv(int rare, long value)
    {
        Exp[] exps = null;
        if (m_Datas.TryGetValue(rare, out exps))
        {
            // Scans from the last entry down and returns the first position whose EXP is at or
            // below value. With EXP values [0,100,250] and value 180, i=3 fails and i=2 matches,
            // so the result is 2. A value below every entry, or a missing rarity, gives 1.
            for (int i = exps.Length; i > 0; --i)
            {
                if (value >= exps[i-1].GetExp()) return i;
            }
        }

        // レアリティEXPパラメータが存在しない
        return 1;
    }

    /// <summary>
    /// 最大レベルを取得
    /// </summary>
    public static int GetMaxLevel(int rare)
    {
        Exp[] exps = null;
        if (m_Datas.TryGetValue(rare, out exps))
        {
            // The maximum level is the entry count of the array, not the largest level field it
            // holds.
            return exps.Length;
        }

        // レアリティEXPパラメータが存在しない
        return 1;
    }

    //=============================================================

    private static void Thread_Decode(sysThreadManager.Job job)
    {
        // If the work item is not a ThreadObject, the job ends without setting an error.
        MiniJSONUtil.ThreadObject work = job.work as MiniJSONUtil.ThreadObject;
        if( work == null )
        {
            return;
        }

        job.error = Decode( (IList)work.obj );
        if (string.IsNullOrEmpty(job.error) == false)
        {
            return;
        }
    }

    /// <summary>
    /// Expects a list of dictionaries, each holding "rare" and a non-empty "levels" list. It
    /// returns null on success or an error string otherwise. Because the table is cleared first, an
    /// early return leaves only the rarities decoded before the failure.
    /// </summary>
    public static string Decode(IList json)
    {
        if (json == null || json.Count == 0)
        {
            return "decode error!";
        }

        //-------------------------------------------------------------

        m_Datas.Clear();

        for( int i = 0;i < json.Count;++i )
        {
            // The cast throws if an element is not a dictionary.
            IDictionary data = (IDictionary)json[i];
            if (data == null || data.Count == 0)
            {
                return "decode error!";
            }

            int rare = MiniJSONUtil.GetSafeInt(data, "rare");

            IList levels = MiniJSONUtil.GetSafeList(data, "levels");
            if (levels == null || levels.Count == 0)
            {
                return "decode error!";
            }

            List<Exp> ary = new List<Exp>();
            for (int pos = 0; pos < levels.Count; ++pos)
            {
                ary.Add(new Exp((IDictionary)levels[pos]));
            }
            // Sorting by level keeps array position lv-1 in line with what GetExp and GetLv
            // assume.
            ary.Sort((p1, p2)=> p1.GetLevel().CompareTo(p2.GetLevel()));

            // Dictionary.Add throws ArgumentException if two items share the same rare value.
            m_Datas.Add(rare, ary.ToArray());
        }

        return null;
    }

    //============================================================================================

    public static byte[] BinaryEncode(byte[] byteArray)
    {
        // Treats the input bytes as UTF-8 JSON text.
        MemoryStream mem = new MemoryStream(byteArray);
        StreamReader reader = new StreamReader(mem, Encoding.UTF8);
        string text = reader.ReadToEnd();
        reader.Close();

        IList json = MiniJSONUtil.CreateList(text);

        //-------------------------------------------------------------

        m_Datas.Clear();

        //----------------------------------------
        // 詳細

        if (string.IsNullOrEmpty(Decode(json)) == false)
        {
            // Returns null when Decode reports an error, and the next check does the same when the
            // table ends up empty, so callers get null for any failure.
            return null;
        }

        //----------------------------------------
        if (m_Datas.Count == 0) return null;

        // Layout: a header from Begin, the rarity count, then for each rarity its key, its entry
        // count and its entries, each entry written by Exp.BinaryEncode.
        var writer = new ArrayUtil.Writer();
        // テーブル単位のタグサブタグ (1)
        writer.Begin(VERSION, 128);
        // レアリティレベル情報 数 
        writer.WriteInt32(m_Datas.Count);

        foreach( var data in m_Datas)
        {
            // レアリティレベル情報
            {
                // レアリティ
                writer.WriteInt32(data.Key);

                // レベル要素数 
                writer.WriteInt32(data.Value.Length);
                // レベル要素数 
                for (int i = 0; i < data.Value.Length; ++i)
                {
                    // レベル要素バイナリ
                    data.Value[i].BinaryEncode(writer);
                }
            }
        }

        //-------------------------------------
        // terminate
        byteArray = writer.End();

        return byteArray;
    }

    public static string BinaryDecode(byte[] byteArray)
    {
        if (byteArray == null)
        {
            return "decode error! > byte empty";
        }

        //-------------------------------------------------------------

        var reader = new ArrayUtil.Reader();
        // Begin returns false when the header does not match VERSION, and the table is left
        // untouched in that case.
        if (reader.Begin(VERSION, byteArray) == false)
        {
            return "decode error! > unknown tag";
        }

        string error = null;

        //----------------------------------------
        // 詳細

        try
        {
            // レアリティレベル情報 数 
            int rare_size = reader.ReadInt32();

            // The table is cleared only after the header and the count have been read.
            m_Datas.Clear();

            for (int rare = 0; rare < rare_size; ++rare)
            {
                // レアリティレベル情報
                {
                    // レアリティ
                    int rare_key = reader.ReadInt32();

                    // レベル要素数 
                    int levels_size = reader.ReadInt32();
                    List<Exp> level_items = new List<Exp>();
                    // レベル情報
                    for (int levels = 0; levels < levels_size; ++levels)
                    {
                        // レベル要素バイナリ
                        var local = new Exp();
                        // Each entry consumes exactly the fields that Exp.BinaryEncode wrote.
                        local.BinaryDecode(reader);
                        level_items.Add(local);
                    }
                    // ソート
                    level_items.Sort((p1, p2) => p1.GetLevel().CompareTo(p2.GetLevel()));

                    // テーブルキーから参照できるようにする
                    m_Datas.Add(rare_key, level_items.ToArray());
                }
            }
        }
        catch (System.Exception e)
        {
            // Any exception, such as reading past the end of the data or a duplicate rarity key,
            // becomes the returned error text. m_Datas keeps whatever was added before the
            // exception.
            error = "decode error! > " + e.ToString();
        }

        //-------------------------------------
        // terminate
        reader.End();

        // null means success, which is the check Load applies to job.error.
        return error;
    }

    //========================================================================

	#region Fields
    private static bool m_Loaded = false;

    /// <summary>
    /// Key is the rarity; each value is sorted ascending by level, and it is replaced as a whole by
    /// Decode or BinaryDecode.
    /// </summary>
    private static Dictionary<int, Exp[]> m_Datas = new Dictionary<int, Exp[]>();

    #endregion
	#endregion
}
