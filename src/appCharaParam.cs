/*
 * Holds the character parameter records in one static dictionary, keyed by the character id as a
 * decimal string. The Load coroutine fills it from a settings asset and a parameter asset, each
 * either JSON or a tagged binary array. Settings are decoded first, then parameters are merged
 * onto the same Data entries; the binary settings decoder empties the dictionary, so that order
 * matters. Lookup helpers filter, project and invert the stored records, editor helpers turn ids
 * into category folder paths, and the Encode/BinaryEncode pairs write the records back out. Nested
 * types carry per-level stats, UI textures, evolution, mutation and timer-bomb data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
///  キャラパラメータ
/// </summary>
public static class appCharaParam
{
    //
    //
    //  ---[定数] --- 
    //

    /// <summary>
    ///  出力ファイルのバージョン
    /// </summary>
    public const string VERSION = "1.0.0.0";


    //
    // ---[読み込みステータス] ---
    //

    private static bool m_Loaded = false;   // データの読み込みが済んだか

    /// <summary>
    /// Becomes true only at the very end of Load. Any decode failure leaves Load yielding forever,
    /// so this stays false and callers polling it keep waiting.
    /// </summary>
    public static bool isLoaded
    {
        get { return m_Loaded; }
    }
    /// <summary>
    /// True once at least one record exists, whatever isLoaded says, so a store partly filled
    /// before Load stalled still reports valid.
    /// </summary>
    public static bool isValid
    {
        get { return m_Datas.Count > 0; }
    }


    //
    // ---[データベース] --- 
    //   

    /// <summary>
    ///  情報格納変数
    /// </summary>
    private static Dictionary<string, Data> m_Datas = new Dictionary<string, Data>();               // シーンを跨いで使用

    /// <summary>
    /// Exposes the live dictionary itself, not a copy, so a caller that adds or removes entries
    /// changes what every lookup below sees.
    /// </summary>
    public static Dictionary<string, Data> datas { get { return m_Datas; } }

    //  読込完了フラグ
    public static bool loaded { set { m_Loaded = value; } }

    #region --- クリア ---

    /// <summary>
    /// Resets the flag before emptying the store, so isLoaded cannot report true over an empty
    /// dictionary. The effect is the same as Initialize.
    /// </summary>
    public static void Clear()
    {
        m_Loaded = false;

        m_Datas.Clear();
    }
    #endregion

    #region --- 初期化 ---

    /// <summary>
    /// Same steps as Clear. Call it before Load when the store must start empty, because the JSON
    /// decoders merge into existing entries instead of replacing them.
    /// </summary>
    public static void Initialize()
    {
        m_Loaded = false;

        m_Datas.Clear();
    }
    #endregion

    #region --- 読込み ---

    /// <summary>
    /// Coroutine that must be driven to its end before isLoaded turns true. Both assets are
    /// requested up front and awaited together, then settings are decoded, then parameters. On any
    /// decode error it logs and keeps yielding forever instead of finishing, so m_Loaded stays
    /// false.
    /// </summary>
    public static IEnumerator Load()
    {
        // The parameter asset is loaded as a single file, while the settings come out of a pack;
        // both requests are started before either is awaited.
        sysAssetLoader.RequestInfo param_req = appAsset.loader.Load("params/charas");
        sysAssetLoader.RequestInfo setting_req = appAsset.loader.LoadPack("pack_settings", "chara_settings.txt");

        // Waits one frame per iteration until neither request is busy, so no byteArray or text is
        // read before its request has finished.
        while (param_req.isBusy || setting_req.isBusy)
        {
            yield return null;
        }

        //  settings
        if (setting_req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN)
        {
            // バイナリ
            sysDebugMenu.LogGreen("chara_settings decode > array binary");
            // The binary decoder runs as a thread job. BinaryDecodeSetting empties the store and
            // rebuilds it from these bytes, which is why settings have to be decoded before
            // parameters.
            sysThreadManager.Job job = ArrayUtil.DecodeThread("chara_settings", setting_req.byteArray, appCharaParam.BinaryDecodeSetting);
            if (job != null)
            {
                //スレッドジョブが終了してない場合
                while (!job.isEnd)
                {
                    yield return null;
                }
            }
            // Checked after the job has ended; a non-empty error means the binary settings could
            // not be decoded.
            if (string.IsNullOrEmpty(job.error) != true)
            {
                //バイナリデコード失敗 キャッシュ破棄
                string error_text = "chara_settings param error > " + job.error;
                // Only one system window is opened. If one already exists, no second error dialog
                // appears, but the log, the cache removal and the stall below still happen.
                // Pressing OK on the dialog pushes the title scene.
                if (appSystemWindow.HasInstance() != true)
                {
                    appSystemWindow.CreateErrorOk("load_ok", string.Empty, delegate {
                        sysSceneManager.instance.PushScene("title");
                    });
                }
                appDebugMenu.LogError(error_text);
                // The download cache entry for the file that failed is removed before the
                // coroutine stalls, alongside the error dialog above.
                appAsset.downloader.RemoveDownloadCache(setting_req.name, false);
                // The coroutine stays here yielding each frame. It never reaches the params
                // section or sets m_Loaded, so recovery depends on the dialog's scene change.
                while (true)
                {
                    yield return null;
                }
            }
        }
        else
        {
            // json
            sysDebugMenu.LogGreen("chara_settings decode > json");

            //  読み込んだjsonデータをデコードする
            MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
            // The JSON branch works from the text of the settings request. That text is parsed on
            // a thread into decode.obj before any record is built.
            decode.text = setting_req.GetText();

            // Null or empty text counts as a failed load and stalls in the else branch, since
            // there is nothing to parse.
            if (!string.IsNullOrEmpty(decode.text))
            {
                // Parses the text. Once the job ends, decode.obj holds the parsed top-level list,
                // which is read below as the IList that DecodeSetting expects.
                sysThreadManager.Job job = MiniJSONUtil.DecodeThread("chara_settings", decode);
                if (job != null)
                {
                    //スレッドジョブが終了してない場合
                    while (!job.isEnd)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                // テキストデータが破棄されていたら何かエラー
                appDebugMenu.LogError("ファイルロードに失敗 > " + setting_req.name);
                // Same stall as the binary failure path: the coroutine yields forever and m_Loaded
                // stays false.
                while (true)
                {
                    yield return null;
                }
            }

            // スレッドを使うかどうか
            if (sysThreadManager.HasInstance())
            {
                // With a thread manager present, record building also runs as a job through
                // Thread_DecodeSetting, which writes DecodeSetting's result into job.error.
                // Without one, the same decode runs inline in the else branch.
                sysThreadManager.Job job = sysThreadManager.instance.AddJob("chara_settings decode", appCharaParam.Thread_DecodeSetting, decode);
                if (job != null)
                {
                    //スレッドジョブが終了してない場合
                    while (!job.isEnd)
                    {
                        yield return null;
                    }

                    // DecodeSetting itself reports an error only for a null or empty top-level
                    // list, so this fires when the parse produced no entries.
                    if (!string.IsNullOrEmpty(job.error))
                    {
                        // スレッド読み込み失敗
                        appDebugMenu.LogError("chara settings param error > " + job.error);
                        while (true)
                        {
                            yield return null;
                        }
                    }
                }
            }
            else
            {
                // Inline fallback when no thread manager instance exists: the same merge into
                // m_Datas, run on the calling frame.
                string error = DecodeSetting((IList)decode.obj);

                if (!string.IsNullOrEmpty(error))
                {
                    // 読み込み失敗
                    appDebugMenu.LogError("chara settings error > " + error);
                    while (true)
                    {
                        yield return null;
                    }
                }
            }

            // Releases this object's reference to the settings text once the records have been
            // built from it.
            decode.text = null; // リソース開放
        }


        // params
        if (param_req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN)
        {
            // バイナリ
            sysDebugMenu.LogGreen("charas decode > array binary");
            // Parameters are merged onto the entries the settings step created. BinaryDecodeParam
            // looks each id up first, creates a record only when none exists, and does not clear
            // the store.
            sysThreadManager.Job job = ArrayUtil.DecodeThread("charas", param_req.byteArray, appCharaParam.BinaryDecodeParam);
            if (job != null)
            {
                //スレッドジョブが終了してない場合
                while (!job.isEnd)
                {
                    yield return null;
                }
            }
            // Same failure handling as the settings branch: an optional dialog, the error log,
            // cache removal for the params file, then an endless wait.
            if (string.IsNullOrEmpty(job.error) != true)
            {
                //バイナリデコード失敗 キャッシュ破棄
                string error_text = "charas param error > " + job.error;
                if (appSystemWindow.HasInstance() != true)
                {
                    appSystemWindow.CreateErrorOk("load_ok", string.Empty, delegate {
                        sysSceneManager.instance.PushScene("title");
                    });
                }
                appDebugMenu.LogError(error_text);
                // Removes the cache entry of the params request, not the settings request, because
                // this branch decoded the params bytes.
                appAsset.downloader.RemoveDownloadCache(param_req.name, false);
                while (true)
                {
                    yield return null;
                }
            }
        }
        else
        {
            // json
            sysDebugMenu.LogGreen("charas decode > json");

            //  読み込んだjsonデータをデコードする
            MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
            decode.text = param_req.GetText();

            if (!string.IsNullOrEmpty(decode.text))
            {
                // Mirrors the settings path: the text is parsed on a thread into decode.obj, then
                // DecodeParam builds or updates records.
                sysThreadManager.Job job = MiniJSONUtil.DecodeThread("charas", decode);
                if (job != null)
                {
                    //スレッドジョブが終了してない場合
                    while (!job.isEnd)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                // テキストデータが破棄されていたら何かエラー
                appDebugMenu.LogError("ファイルロードに失敗 > " + param_req.name);
                while (true)
                {
                    yield return null;
                }
            }

            // スレッドを使うかどうか
            if (sysThreadManager.HasInstance())
            {
                // Thread_DecodeParam calls DecodeParam. That overwrites fields of existing records
                // and removes any record whose Data.Decode returns false, including one the
                // settings step created.
                sysThreadManager.Job job = sysThreadManager.instance.AddJob("charas decode", appCharaParam.Thread_DecodeParam, decode);
                if (job != null)
                {
                    //スレッドジョブが終了してない場合
                    while (!job.isEnd)
                    {
                        yield return null;
                    }

                    if (!string.IsNullOrEmpty(job.error))
                    {
                        // スレッド読み込み失敗
                        appDebugMenu.LogError("chara params error > " + job.error);
                        while (true)
                        {
                            yield return null;
                        }
                    }
                }
            }
            else
            {
                // Inline fallback with the same merge and the same removal rule as the threaded
                // path.
                string error = DecodeParam((IList)decode.obj);

                if (!string.IsNullOrEmpty(error))
                {
                    // 読み込み失敗
                    appDebugMenu.LogError("chara params error > " + error);
                    while (true)
                    {
                        yield return null;
                    }
                }
            }

            decode.text = null; // リソース開放
        }

        // In safe mode a full garbage collection is forced after both decodes have finished and
        // before the assets are unloaded.
        if (appPlayerPrefs.GetSafeMode())
        {
            GC.Collect();
        }

        // 読み込みアセットの開放
        param_req.Unload();
        // Both requests are unloaded only after every decode has finished reading their byteArray
        // or text.
        setting_req.Unload();

        // Reached only when both files decoded without error; this is the only place Load marks
        // completion.
        m_Loaded = true;    // 読み込み完了
    }

    #endregion

    #region --- キャラ ---

    /// <summary>
    /// キャラのデータ数を所得
    /// </summary>
    /// <returns></returns>
    public static int GetDataNum()
    {
        // The field is set at declaration and only ever cleared, never reassigned, so the null
        // branch that returns 0 is only a guard.
        if (m_Datas != null)
        {
            return m_Datas.Count;
        }

        return 0;
    }

    /// <summary>
    /// キャラ情報を取得
    /// </summary>
    /// <param name="charaId"></param>
    /// <returns></returns>
    public static Data GetData(int charaId)
    {
        // Keys are stored as long.ToString(), so the int and long overloads format the id the same
        // way. The string overload needs exactly that form: "0123" does not find a record stored
        // under "123". Returns null when the key is absent.
        Data ret = null;
        if (m_Datas.TryGetValue(charaId.ToString(), out ret))
        {
            return ret;
        }
        return null;
    }
    /// <summary>
    /// Used by the binary decoders with the Int64 id read from the stream.
    /// </summary>
    public static Data GetData(long charaId)
    {
        Data ret = null;
        if (m_Datas.TryGetValue(charaId.ToString(), out ret))
        {
            return ret;
        }
        return null;
    }
    /// <summary>
    /// Used by the JSON decoders with the key they built from the parsed id. A null key throws from
    /// Dictionary.TryGetValue.
    /// </summary>
    public static Data GetData(string charaId)
    {
        Data ret = null;
        if (m_Datas.TryGetValue(charaId, out ret))
        {
            return ret;
        }
        return null;
    }

    /// <summary>
    /// すべてのデータを取得
    /// </summary>
    /// <returns></returns>
    public static Data[] GetDatas()
    {
        // Returns a snapshot array in dictionary enumeration order; later changes to the store do
        // not change it.
        return m_Datas.Values.ToArray();
    }

    /// <summary>
    /// カテゴリ指定でデータを取得
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    public static Data[] GetDatas(appCommonParam.CharaCategory category)
    {
        // Filters by comparing each record's GetCategory int with the enum cast to int. The result
        // is an empty array when no record matches.
        return m_Datas.Values
            .Where(prop => prop.GetCategory() == (int)category)
            .ToArray();
    }

    /// <summary>
    /// 配列取得
    /// </summary>
    /// <returns></returns>
    public static string[] GetIds()
    {
        // Ids come out in the same enumeration order as GetNames, which GetNamesEx relies on to
        // pair the two arrays by index.
        return m_Datas.Values
            .Select(p => p.GetId())
            .ToArray();
    }

    /// <summary>
    /// カテゴリ指定で配列取得
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    public static string[] GetIds(appCommonParam.CharaCategory category)
    {
        return m_Datas.Values
            .Where(prop => prop.GetCategory() == (int)category)
            .Select(p => p.GetId())
            .ToArray();
    }

    /// <summary>
    /// 数値で取得
    /// </summary>
    /// <returns></returns>
    public static long[] GetIdNums()
    {
        // Numeric form of the ids, produced in the same order as GetIds.
        return m_Datas.Values
            .Select(p => p.GetIdToLong())
            .ToArray();
    }

    /// <summary>
    /// カテゴリ指定で数値で取得
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    public static long[] GetIdNums(appCommonParam.CharaCategory category)
    {
        return m_Datas.Values
            .Where(prop => prop.GetCategory() == (int)category)
            .Select(p => p.GetIdToLong())
            .ToArray();
    }

    /// <summary>
    /// 名前で取得
    /// </summary>
    /// <returns></returns>
    public static string[] GetNames()
    {
        // GetName falls back to the id, so a record without a message name contributes its id
        // string here.
        return m_Datas.Values
            .Select(p => p.GetName())
            .ToArray();
    }

    /// <summary>
    /// Id配列を取得（Edit用）
    /// </summary>
    /// <returns></returns>
    public static string[] GetIdsEx()
    {
        // Starts from the plain id list and replaces each id that parses as a long, in place, with
        // its folder-style path. Entries that do not parse stay as the raw id.
        string[] idStrs = GetIds();
        for (int i = 0; i < idStrs.Length; i++)
        {
            long idn = 0;
            if (long.TryParse(idStrs[i], out idn))
            {
                // Passing null as the name makes the last path segment the numeric id itself.
                idStrs[i] = GetPathFromId(idn, null);
            }
        }
        return idStrs;
    }

    /// <summary>
    /// Name配列を取得（Edit用）
    /// </summary>
    /// <returns></returns>
    public static string[] GetNamesEx()
    {
        // Both arrays come from enumerating m_Datas.Values with no change in between, so index i
        // refers to the same record in each.
        string[] idStrs = GetIds();
        string[] nameStrs = GetNames();
        for (int i = 0; i < idStrs.Length; i++)
        {
            long idn = 0;
            if (long.TryParse(idStrs[i], out idn))
            {
                // Builds the same path as GetIdsEx but ends it with the display name instead of
                // the number.
                idStrs[i] = GetPathFromId(idn, nameStrs[i]);
            }
        }
        return idStrs;
    }

    /// <summary>
    /// キャラIDからフォルダパスを取得（Edit用）
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public static string GetPathFromId(long n, string name)
    {
        // キャラID表記
        // カテゴリ[1:正規キャラ/2:その他][1:味方/2:敵/3:ボス/4:子分]
        // [属性／火01/水02/木03/光04/闇05]
        // [レイド][名前]XXXXXXXX：8桁
        long t1 = (n % (1000000 * 10)) / 1000000;
        // t1 above takes the millions digit. t2 is the units digit and t3 the tens digit; both are
        // subtracted before t4 keeps the four digits from the hundred-thousands down to the
        // hundreds place. Example: n = 11800204 gives t1 = 1800204 / 1000000 = 1, t2 = 4, t3 = 0,
        // and t4 = (800204 - 0 - 4) / 100 = 8002.
        long t2 = n % 10;
        long t3 = ((n % 100) - t2) / 10;
        long t4 = ((n % (100 * 100 * 100)) - (t3 * 10) - t2) / 100;

        string ret = string.Empty;

        // カテゴリ
        if (t4 >= 9000)
        {
            // The first folder comes from t4 alone: 9000 and above, then 8000 to 8999, and
            // anything lower falls into the regular-character folder. The example's 8002 lands in
            // その他.
            ret += "デバッグ用";
        }
        else if (t4 >= 8000)
        {
            ret += "その他";
        }
        else
        {
            ret += "正規キャラ";
        }

        // 種類
        if (t1 == 1)
        {
            // t1 selects the kind folder, and any value outside 1 to 4 goes to 未分類. The example's
            // t1 = 1 gives /味方.
            ret += "/味方";
        }
        else if (t1 == 2)
        {
            ret += "/敵";
        }
        else if (t1 == 3)
        {
            ret += "/ボス";
        }
        else if (t1 == 4)
        {
            ret += "/子分";
        }
        else
        {
            ret += "/未分類";
        }

        // 属性
        if (t2 == 1)
        {
            // t2 selects the attribute folder for 1 to 5, and anything else, including 0, becomes
            // /無. The example's t2 = 4 gives /光.
            ret += "/火";
        }
        else if (t2 == 2)
        {
            ret += "/水";
        }
        else if (t2 == 3)
        {
            ret += "/木";
        }
        else if (t2 == 4)
        {
            ret += "/光";
        }
        else if (t2 == 5)
        {
            ret += "/闇";
        }
        else
        {
            ret += "/無";
        }

        // 自分
        ret += "/" + ((string.IsNullOrEmpty(name) == true) ? n.ToString() : name);

        // With no name, the example returns "その他/味方/光/11800204".
        return ret;
    }
    /// <summary>
    /// Returns an empty string instead of a path when the text is not a valid long, so a bad id can
    /// be told apart from a real path.
    /// </summary>
    public static string GetPathFromId(string str)
    {
        long n = 0;
        if (long.TryParse(str, out n))
        {
            return GetPathFromId(n, null);
        }
        return string.Empty;
    }

    /// <summary>
    /// フォルダパスからキャラIDを取得（Edit用）
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static long GetIdFromPath(string path)
    {
        // Only the file name without its extension is parsed, so "x/y/11800204.txt" yields
        // 11800204. Folder names are ignored, and a non-numeric name yields 0.
        string fileName = Path.GetFileNameWithoutExtension(path);
        long n = 0;
        if (long.TryParse(fileName, out n))
        {
            return n;
        }
        return 0;
    }

    /// <summary>
    /// 進化元キャラIDを取得する
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static long GetEvolveBaseId(long id)
    {
        // Linear scan over all records. The first record in dictionary enumeration order whose
        // evolution or mutation list targets id is returned as the base.
        foreach (var it in datas)
        {
            Data data = it.Value;

            if (data == null)
            {
                continue;
            }

            Data.EvolveParam[] evolves = data.GetEvolves();
            // The null check is part of the loop condition, so a record with a null array is
            // simply skipped.
            for (int i = 0; (evolves != null) && (i < evolves.Length); i++)
            {
                if (id == evolves[i].GetCharaId())
                {
                    return data.GetIdToLong();
                }
            }

            Data.MutateParam[] mutates = data.GetMutates();
            for (int j = 0; (mutates != null) && (j < mutates.Length); j++)
            {
                if (id == mutates[j].GetCharaId())
                {
                    return data.GetIdToLong();
                }
            }
        }

        // 0 means no record evolves or mutates into id.
        return 0;
    }

    /// <summary>
    /// 変化先の基礎キャラIDと、変化元のキャラIDリストの辞書を生成する
    /// </summary>
    /// <returns></returns>
    public static Dictionary<long, List<long>> GetEvolvedToBaseDictionary()
    {
        // Inverts the evolution graph: each key is a target character id, and its value lists
        // every record id that evolves or mutates into it. It makes one pass over all records, so
        // building it once costs less than calling GetEvolveBaseId for each id.
        Dictionary<long, List<long>> dict = new Dictionary<long, List<long>>();

        foreach (var it in datas)
        {
            Data data = it.Value;

            if (data == null)
            {
                continue;
            }

            Data.EvolveParam[] evolves = data.GetEvolves();
            for (int i = 0; (evolves != null) && (i < evolves.Length); i++)
            {
                long t = evolves[i].GetCharaId();
                // The first source for a target creates its list and later sources append to it. A
                // record that lists the same target twice, or in both evolutions and mutations,
                // therefore appears twice in that list.
                if (!dict.ContainsKey(t))
                {
                    List<long> l = new List<long>();
                    l.Add(data.GetIdToLong());
                    dict.Add(t, l);
                }
                else
                {
                    dict[t].Add(data.GetIdToLong());
                }
            }

            // Mutation targets go into the same dictionary as evolution targets, with nothing
            // marking which relation produced an entry.
            Data.MutateParam[] mutates = data.GetMutates();
            for (int j = 0; (mutates != null) && (j < mutates.Length); j++)
            {
                long t = mutates[j].GetCharaId();
                if (!dict.ContainsKey(t))
                {
                    List<long> l = new List<long>();
                    l.Add(data.GetIdToLong());
                    dict.Add(t, l);
                }
                else
                {
                    dict[t].Add(data.GetIdToLong());
                }
            }
        }


        return dict;
    }

    #endregion

    #region --- 読込 ---

    /// <summary>
    /// Thread job body: reads the ThreadObject from job.work and reports DecodeSetting's result
    /// through job.error, which Load checks after isEnd. If the work object has another type, it
    /// returns without assigning job.error.
    /// </summary>
    private static void Thread_DecodeSetting(sysThreadManager.Job job)
    {
        MiniJSONUtil.ThreadObject decode = job.work as MiniJSONUtil.ThreadObject;
        if (decode == null)
        {
            return;
        }

        job.error = appCharaParam.DecodeSetting((IList)decode.obj);

        if (string.IsNullOrEmpty(job.error) != true)
        {
            return;
        }
    }

    /// <summary>
    /// Same pattern as Thread_DecodeSetting, reporting DecodeParam's result through job.error.
    /// </summary>
    private static void Thread_DecodeParam(sysThreadManager.Job job)
    {
        MiniJSONUtil.ThreadObject decode = job.work as MiniJSONUtil.ThreadObject;
        if (decode == null)
        {
            return;
        }

        job.error = appCharaParam.DecodeParam((IList)decode.obj);

        if (string.IsNullOrEmpty(job.error) != true)
        {
            return;
        }
    }
    #endregion

    #region --- Param JSON ---

    // エンコード(エディタ用)
    public static void EncodeParam(string path)
    {
        // Editor export: collects Data.Encode for every record in enumeration order and writes the
        // list as indented JSON, the same list shape that DecodeParam reads.
        IList mainlist = new List<object>();

        foreach (KeyValuePair<string, appCharaParam.Data> kvp in m_Datas)
        {
            mainlist.Add(kvp.Value.Encode());
        }

        // 上が確定したので書き出す
        sysFileUtil.Write(path, MiniJSONUtil.Print(mainlist, true));
    }

    // デコード
    public static string DecodeParam(IList json)
    {
        // A null or empty list is the only error this returns. Bad entries are skipped or removed
        // instead of being reported, and a successful run returns null.
        if (json == null || json.Count == 0)
        {
            return "decode param error!"; // 呼び出し側でエラー処理を行ってください
        }

        for (int i = 0; i < json.Count; ++i)
        {
            // Each element is expected to be a dictionary; a null or empty one is skipped without
            // touching the store.
            IDictionary rootDict = (IDictionary)json[i];
            if (rootDict == null || rootDict.Count == 0)
            {
                continue;
            }

            // The key is rebuilt from the parsed number, so ids that differ only in formatting
            // collapse into one record.
            long charaId = MiniJSONUtil.GetSafeLong(rootDict, "id");
            string key = charaId.ToString();

            // リソースからIDで探して、あれば上書きする  なければ作って追加
            Data data = appCharaParam.GetData(key);
            // A new record takes its category from the JSON, CharaType.HERO, and the store's
            // current count as its index. An existing record keeps the category it was created
            // with.
            if (data == null)
            {
                //キャラの種類を判定
                int categorykey = (int)MiniJSONUtil.GetSafeInt(rootDict, "category");

                //キャラの種類で追加するキャラをｎ格納
                data = new appCharaParam.Data((appCommonParam.CharaCategory)categorykey, appChara.CharaType.HERO, m_Datas.Count, key);
                m_Datas.Add(key, data);
            }
            // A record that fails Data.Decode is removed even if it existed before this call, so
            // its settings are lost along with it.
            if (data.Decode(rootDict) == false)
            {
                m_Datas.Remove(key);
            }
        }
        return null;
    }

    /// <summary>
    /// Editor conversion from JSON bytes to the binary params format. It reads the bytes as UTF-8
    /// and replaces the store's contents with the decoded records. It returns null when decoding
    /// fails or yields no records, and the store stays changed either way.
    /// </summary>
    public static byte[] BinaryEncodeParam(byte[] byteArray)
    {
        MemoryStream stream = new MemoryStream(byteArray);
        StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        string jsonStr = reader.ReadToEnd();
        reader.Close();
        IList json = MiniJSONUtil.CreateList(jsonStr);

        m_Datas.Clear();

        if (string.IsNullOrEmpty(DecodeParam(json)) == false)
        {
            return null;
        }

        if (m_Datas.Count == 0)
        {
            return null;
        }

        ArrayUtil.Writer writer = new ArrayUtil.Writer();

        // VERSION goes into the header, and BinaryDecodeParam rejects data whose header does not
        // match it.
        writer.Begin(VERSION, 1024);

        // Layout: the record count, then for each record an Int64 id, an Int32 category and
        // Data.BinaryEncode's fields. BinaryDecodeParam reads them in exactly this order.
        writer.WriteInt32(m_Datas.Count);
        foreach (var it in m_Datas)
        {
            Data data = it.Value;
            writer.WriteInt64(data.GetIdToLong());
            writer.WriteInt32(data.GetCategory());
            data.BinaryEncode(writer); // データ書き込み
        }

        // The parameter variable is reused only to hold the result; the caller's input array is
        // not written to.
        byteArray = writer.End();

        return byteArray;
    }

    /// <summary>
    /// Binary counterpart of DecodeParam, run by Load's thread job. Returns null on success or an
    /// error string. It does not clear the store, so it lays the params over the records the
    /// settings step created.
    /// </summary>
    public static string BinaryDecodeParam(byte[] byteArray)
    {
        if (byteArray == null)
        {
            return "decode error! > byte empty";
        }

        ArrayUtil.Reader reader = new ArrayUtil.Reader();
        // Begin checks the header against VERSION; on a mismatch it returns before any record is
        // touched.
        if (reader.Begin(VERSION, byteArray) == false)
        {
            return "decode error! > unknown tag";
        }

        string err = null;

        try
        {
            // A read past the data or a bad field throws and is caught below, leaving the records
            // decoded so far in the store.
            int num = reader.ReadInt32();

            for (int i = 0; i < num; ++i)
            {
                long charaId = reader.ReadInt64();
                int categorykey = (int)reader.ReadInt32();

                string key = charaId.ToString();

                // リソースからIDで探して、あれば上書きする  なければ作って追加
                Data data = appCharaParam.GetData(charaId);
                // The category read from the stream is used only for a new record; an existing
                // record keeps its own.
                if (data == null)
                {
                    //キャラの種類で追加するキャラを格納
                    data = new appCharaParam.Data((appCommonParam.CharaCategory)categorykey, appChara.CharaType.HERO, m_Datas.Count, key);
                    m_Datas.Add(key, data);
                }

                data.BinaryDecode(reader);
            }
        }
        catch (Exception e)
        {
            // The exception text becomes job.error, which makes Load log it, remove the cache
            // entry and stall.
            err = "decode error! > " + e.ToString();
        }

        // End runs on both the success and the failure path, because the catch block does not
        // return.
        reader.End();
        return err;
    }

    #endregion

    #region --- Setting JSON ---

    // エンコード
    public static void EncodeSetting(string path)
    {
        // Editor export of the settings side: each record's EncodeSetting output is written as an
        // indented JSON list.
        IList mainlist = new List<object>();

        foreach (KeyValuePair<string, Data> kvp in m_Datas)
        {
            mainlist.Add(kvp.Value.EncodeSetting());
        }

        // 上が確定したので書き出す
        sysFileUtil.Write(path, MiniJSONUtil.Print(mainlist, true));
    }

    // デコード
    public static string DecodeSetting(IList json)
    {
        // Same contract as DecodeParam: only a null or empty list is an error.
        if (json == null || json.Count == 0)
        {
            return "decode setting error!"; // 呼び出し側でエラー処理を行ってください
        }

        for (int i = 0; i < json.Count; ++i)
        {
            IDictionary rootDict = (IDictionary)json[i];
            if (rootDict == null || rootDict.Count == 0)
            {
                continue;
            }

            long charaId = MiniJSONUtil.GetSafeLong(rootDict, "id");
            string key = charaId.ToString();
            // The category is read for every entry but only applied when a new record has to be
            // created.
            int categorykey = (int)MiniJSONUtil.GetSafeInt(rootDict, "category");

            // リソースからIDで探して、あれば上書きする  なければ作って追加
            Data data = appCharaParam.GetData(key);
            if (data == null)
            {
                //キャラの種類で追加するキャラをｎ格納
                data = new appCharaParam.Data((appCommonParam.CharaCategory)categorykey, appChara.CharaType.HERO, m_Datas.Count, key);
                // In Load the settings run first, so records appear here before the params fill
                // them; each index is the store's count at creation.
                m_Datas.Add(key, data);
            }

            //データ追加失敗したら跳ばす
            if (data.DecodeSetting(rootDict) == false)
            {
                // A record rejected by Data.DecodeSetting is removed from the store, including one
                // that existed before this call.
                m_Datas.Remove(key);
            }
        }
        return null;
    }

    // バイナリエンコード
    public static byte[] BinaryEncodeSetting(byte[] byteArray)
    {
        // Converts settings JSON bytes into the binary format. The store is not cleared first, so
        // the output also contains any records already loaded, written with their current
        // settings.
        MemoryStream stream = new MemoryStream(byteArray);
        StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        string jsonStr = reader.ReadToEnd();
        reader.Close();
        IList json = MiniJSONUtil.CreateList(jsonStr);

        if (string.IsNullOrEmpty(DecodeSetting(json)) == false)
        {
            return null;
        }

        // No records means no output, and null is returned just as for a decode error.
        if (m_Datas.Count == 0)
        {
            return null;
        }

        ArrayUtil.Writer writer = new ArrayUtil.Writer();

        writer.Begin(VERSION, 1024);

        // Layout mirrors the params file: the count, then for each record an Int64 id, an Int32
        // category and BinaryEncodeSetting's fields.
        writer.WriteInt32(m_Datas.Count);
        foreach (var it in m_Datas)
        {
            Data data = it.Value;
            writer.WriteInt64(data.GetIdToLong());
            writer.WriteInt32(data.GetCategory());
            data.BinaryEncodeSetting(writer); // データ書き込み
        }

        byteArray = writer.End();

        return byteArray;
    }

    // バイナリデコード
    public static string BinaryDecodeSetting(byte[] byteArray)
    {
        // Binary counterpart of DecodeSetting, run by Load's thread job; returns null on success
        // or an error string.
        if (byteArray == null)
        {
            return "decode error! > byte empty";
        }

        ArrayUtil.Reader reader = new ArrayUtil.Reader();
        if (reader.Begin(VERSION, byteArray) == false)
        {
            return "decode error! > unknown tag";
        }

        string err = null;

        try
        {
            int num = reader.ReadInt32();

            // The store is emptied only after the header and count have been read, so a header
            // mismatch leaves existing records untouched. From here on, the settings file alone
            // defines which records exist.
            m_Datas.Clear();

            for (int i = 0; i < num; ++i)
            {
                long charaId = reader.ReadInt64();
                int categorykey = (int)reader.ReadInt32();

                string key = charaId.ToString();

                // リソースからIDで探して、あれば上書きする  なければ作って追加
                Data data = appCharaParam.GetData(charaId);
                if (data == null)
                {

                    //キャラの種類で追加するキャラをｎ格納
                    data = new appCharaParam.Data((appCommonParam.CharaCategory)categorykey, appChara.CharaType.HERO, m_Datas.Count, key);
                    m_Datas.Add(key, data);
                }

                // Because the store was just cleared, GetData above only finds an id that appeared
                // earlier in the same file, and that record is then decoded a second time.
                data.BinaryDecodeSetting(reader);
            }
        }
        catch (Exception e)
        {
            // Records read before the failure stay in the store; Load then stalls without setting
            // m_Loaded.
            err = "decode error! > " + e.ToString();
        }

        reader.End();
        return err;
    }

    #endregion

    #region --- Data ---

    /// <summary>
    /// キャラパラメータデータ
    /// </summary>
    public class Data : appObjectData
    {
        // キャラタイプ
        protected appChara.CharaType m_CharaType;                 // キャラタイプ

        // 種別
        protected appCommonParam.JobType m_JobType;               // キャラ種別
        protected appCommonParam.SexType m_SexType;               // 性別
        /// <summary>
        /// USER is only the initial value; the constructor overwrites it with the category passed
        /// in by the decoders.
        /// </summary>
        protected appCommonParam.CharaCategory m_Category = appCommonParam.CharaCategory.USER; // キャラのカテゴリー

        // 基礎情報
        protected float m_Critical;       // クリティカル率

        // ジャンプ攻撃
        protected float m_JumpAtkSec;        // ジャンプ攻撃の着地までの時間

        // 怒りゲージ
        protected float m_AngerMax = 50;         // 怒りゲージ最大値

        /// <summary>
        /// Both arrays start empty instead of null, and the decoders replace them only with
        /// non-empty arrays, so GetEvolves and GetMutates return an empty array for a record
        /// without such data.
        /// </summary>
        private Data.EvolveParam[] m_Evolves = new Data.EvolveParam[0]; //  進化情報
        private Data.MutateParam[] m_Mutates = new Data.MutateParam[0]; // 変化情報

        protected long m_KobunId; // 子分にいったらこのIDがはいってる
        protected UiParam[] m_Ui; // テクスチャ情報
        /// <summary>
        /// Null unless decoded data contains a bomb section; Encode and BinaryEncode write it only
        /// when it is present.
        /// </summary>
        protected BombParam m_Bomb; // タイマー爆発だすやつ

        // データインデックス生成
        public Data(appCommonParam.CharaCategory category, appChara.CharaType charaType, int index, string key) : base(index, key)
        {
            // 足りない情報を諸々入れる
            m_Category = category;
            // index and key go to the base class. The decoders pass the dictionary key and the
            // store's count at creation.
            m_CharaType = charaType;
        }

        public override int GetCategory()
        {
            // Returns the enum as an int; the static category filters compare against this value.
            return (int)m_Category;
        }
        // キャラタイプの所得
        public appChara.CharaType GetCharaType()
        {
            return m_CharaType;
        }

        public appCommonParam.JobType GetJobType()
        {
            return m_JobType;
        }

        public appCommonParam.SexType GetSexType()
        {
            return m_SexType;
        }

        public float GetCritical()
        {
            return m_Critical;
        }

        public float GetJumpAtkSec()
        {
            return m_JumpAtkSec;
        }

        public float GetAngerMax()
        {
            return m_AngerMax;
        }

        /// <summary>
        /// The id is returned as its decimal string, which is "0" while the field holds its
        /// default.
        /// </summary>
        public string GetKobunId()
        {
            return m_KobunId.ToString();
        }

        // メッセージデータ取得
        public appMessageParam.MessageArray GetMessageArray()
        {
            // Messages are looked up under the CHARA category by this record's id string.
            return appMessageParam.GetMessageArray(appMessageParam.Category.CHARA, GetId());
        }

        public appMessageParam.MessageSet GetMessageSet(string setName)
        {
            return appMessageParam.GetMessageSet(appMessageParam.Category.CHARA, GetId(), setName);
        }

        public override string GetName()
        {
            // The display name comes from the message entry "base"/"name". The id string is used
            // when the message array is missing or the name is empty.
            appMessageParam.MessageArray msgArray = GetMessageArray();
            if (msgArray != null)
            {
                string ret = msgArray.GetString("base", "name");
                return (string.IsNullOrEmpty(ret) != true) ? ret : GetId();
            }
            return GetId();
        }

        public override string GetDesc()
        {
            // The description is "base"/"desc" from the messages, or an empty string when no
            // message array exists.
            appMessageParam.MessageArray msgArray = GetMessageArray();
            if (msgArray != null)
            {
                return msgArray.GetString("base", "desc");
            }
            return string.Empty;
        }

        /// <summary>
        /// パラメータベースを生成
        /// </summary>
        /// <returns></returns>
        protected override ParamBase CreateParam()
        {
            // These CreateParam overrides make the base class build Data.Param instances, which
            // lets GetParam cast its result back with as.
            return new Param(this);
        }

        /// <summary>
        /// パラメータベースを生成
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        protected override ParamBase CreateParam(IDictionary json)
        {
            return new Param(this, json);
        }

        /// <summary>
        /// パラメータベースを生成
        /// </summary>
        /// <param name="lv"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        protected override ParamBase CreateParam(int lv, IDictionary json)
        {
            return new Param(this, lv, json);
        }

        /// <summary>
        /// パラメータベースを生成
        /// </summary>
        /// <param name="lv"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        protected override ParamBase CreateParam(int lv, ParamBase start, ParamBase end)
        {
            return new Param(this, lv, start, end);
        }

        /// <summary>
        /// 渡すレベルでの経験値を取得
        /// </summary>
        /// <param name="level">レベル</param>
        public override long GetExp(int level)
        {
            // Experience is looked up by this record's rarity and the level. When the table has no
            // entry, long.MaxValue is returned, a value no experience total can exceed.
            appExpParam.Exp exp = appExpParam.GetExp(m_Rarity, level);
            if (exp != null)
            {
                return exp.GetExp();
            }
            return long.MaxValue;
        }

        /// <summary>
        /// 渡す経験値でのレベルを取得
        /// </summary>
        /// <param name="exp">経験値</param>
        public override int GetLv(long exp)
        {
            // Resolved through appExpParam by this record's rarity, like GetExp.
            return appExpParam.GetLv(m_Rarity, exp);
        }

        public int GetRarityLvMax()
        {
            return appExpParam.GetMaxLevel(m_Rarity);
        }

        // パラメータデータ取得
        public Param GetParam(int lv)
        {
            // Returns null if the base result is not a Param; the CreateParam overrides above only
            // create Param instances.
            return GetParamBase(lv) as Param;
        }

        // UI情報取得
        public UiParam[] GetUiParams()
        {
            return m_Ui;
        }

        public UiParam GetUiParams(string name)
        {
            // Null or empty names, and a record without UI data, both return null instead of
            // throwing.
            if (m_Ui == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Matching compares string hash codes, not the strings themselves. The first entry
            // with an equal hash wins, including when two different names collide.
            int hash = name.GetHashCode();
            foreach (UiParam ui in m_Ui)
            {
                if (ui.GetNameHash() == hash)
                {
                    return ui;
                }
            }
            return null;
        }

        // 進化情報取得
        public Data.EvolveParam[] GetEvolves()
        {
            return m_Evolves;
        }

        // 変化情報取得
        public Data.MutateParam[] GetMutates()
        {
            return m_Mutates;
        }

        // 爆発
        public BombParam GetBombParam()
        {
            return m_Bomb;
        }
        #region --- Param ---

        public override IDictionary Encode()
        {
            // Extends the base JSON. The character fields go into the "base" sub-dictionary, but
            // only if the base encoding created one.
            IDictionary json = base.Encode();

            // キャラ基礎のデータは base 以下に小分けにする形になる
            IDictionary json_json = MiniJSONUtil.GetSafeDictionary(json, "base");
            if (json_json != null)
            {
                json_json.Add("job", (int)m_JobType);
                json_json.Add("sex", (int)m_SexType);
                json_json.Add("crt", m_Critical);
                json_json.Add("jmp", m_JumpAtkSec);
                json_json.Add("angMax", m_AngerMax);
            }

            // 進化
            if (m_Evolves != null && m_Evolves.Length > 0)
            {
                // Evolutions and mutations are written only when non-empty. A record without them
                // gets no such keys, and Decode then keeps its empty arrays.
                IList json_evolves = MiniJSONUtil.CreateList();
                for (int i = 0; i < m_Evolves.Length; i++)
                {
                    json_evolves.Add(m_Evolves[i].Encode());
                }
                json.Add("evolutions", json_evolves);
            }

            // 変化
            if (m_Mutates != null && m_Mutates.Length > 0)
            {
                IList json_mutates = MiniJSONUtil.CreateList();

                for (int i = 0; i < m_Mutates.Length; i++)
                {
                    json_mutates.Add(m_Mutates[i].Encode());
                }
                json.Add("mutations", json_mutates);
            }

            // 爆発
            if (m_Bomb != null)
            {
                json.Add("bomb", m_Bomb.Encode());
            }

            return json;
        }

        public override bool Decode(IDictionary json)
        {
            // Stops with false when the base fields fail; DecodeParam then removes the record from
            // the store.
            if (!base.Decode(json))
            {
                return false;
            }

            IDictionary json_json = null;
            IList json_list = null;

            json_json = MiniJSONUtil.GetSafeDictionary(json, "base");
            // Character fields are read only from a non-empty "base" section. Otherwise the
            // earlier values, such as those from a previous decode, stay in place.
            if (json_json != null && json_json.Count > 0)
            {
                m_JobType = (appCommonParam.JobType)MiniJSONUtil.GetSafeInt(json_json, "job", 0);
                m_SexType = (appCommonParam.SexType)MiniJSONUtil.GetSafeInt(json_json, "sex", 0);
                m_Critical = MiniJSONUtil.GetSafeFloat(json_json, "crt", 0);
                m_JumpAtkSec = MiniJSONUtil.GetSafeFloat(json_json, "jmp", 0);
                // 50 is the fallback when the key is missing, matching the field's initial value.
                m_AngerMax = MiniJSONUtil.GetSafeFloat(json_json, "angMax", 50);
            }

            // 爆発
            json_json = MiniJSONUtil.GetSafeDictionary(json, "bomb");
            // A bomb is created only when the section exists; an absent section leaves any
            // existing bomb unchanged.
            if (json_json != null && json_json.Count > 0)
            {
                m_Bomb = new BombParam(json_json);
            }

            json_list = MiniJSONUtil.GetSafeList(json, "evolutions");
            if (json_list != null && json_list.Count > 0)
            {
                List<EvolveParam> evolveList = new List<EvolveParam>();
                for (int i = 0; i < json_list.Count; i++)
                {
                    evolveList.Add(new Data.EvolveParam((IDictionary)json_list[i]));
                }
                // Each array is replaced as a whole, and only by a non-empty list, so an empty or
                // missing list keeps the previous entries.
                m_Evolves = evolveList.ToArray();
            }

            json_list = MiniJSONUtil.GetSafeList(json, "mutations");
            if (json_list != null && json_list.Count > 0)
            {
                List<MutateParam> mutateList = new List<MutateParam>();
                for (int i = 0; i < json_list.Count; i++)
                {
                    mutateList.Add(new Data.MutateParam((IDictionary)json_list[i]));
                }
                m_Mutates = mutateList.ToArray();
            }

            return true;
        }

        public override void BinaryEncode(ArrayUtil.Writer writer)
        {
            // The field order here must match BinaryDecode exactly, since the binary form has no
            // keys: base fields, job and sex as bytes, three singles, then evolutions, mutations
            // and the bomb flag.
            base.BinaryEncode(writer);

            writer.WriteByte((int)m_JobType);
            writer.WriteByte((int)m_SexType);
            writer.WriteSingle(m_Critical);
            writer.WriteSingle(m_JumpAtkSec);
            writer.WriteSingle(m_AngerMax);

            if (m_Evolves != null && m_Evolves.Length > 0)
            {
                // Counts are written as one byte and read back with ReadByte; a zero byte stands
                // for a null or empty array.
                writer.WriteByte(m_Evolves.Length);
                for (int i = 0; i < m_Evolves.Length; i++)
                {
                    m_Evolves[i].BinaryEncode(writer);
                }
            }
            else
            {
                writer.WriteByte(0);
            }

            if (m_Mutates != null && m_Mutates.Length > 0)
            {
                writer.WriteByte(m_Mutates.Length);
                for (int i = 0; i < m_Mutates.Length; i++)
                {
                    m_Mutates[i].BinaryEncode(writer);
                }
            }
            else
            {
                writer.WriteByte(0);
            }

            //爆発判定
            if (m_Bomb != null)
            {
                // A bool flag comes before the bomb so the reader knows whether BombParam data
                // follows.
                writer.WriteBool(true);
                m_Bomb.BinaryEncode(writer);
            }
            else
            {
                writer.WriteBool(false);
            }
        }

        public override void BinaryDecode(ArrayUtil.Reader reader)
        {
            // Reads in the order BinaryEncode wrote. Any mismatch shifts every later field of this
            // record and of all following records.
            base.BinaryDecode(reader);

            m_JobType = (appCommonParam.JobType)reader.ReadByte();
            m_SexType = (appCommonParam.SexType)reader.ReadByte();
            m_Critical = reader.ReadSingle();
            m_JumpAtkSec = reader.ReadSingle();
            m_AngerMax = reader.ReadSingle();

            // A zero count leaves the existing array untouched, which is empty for a new record.
            int num = reader.ReadByte();
            if (num > 0)
            {
                m_Evolves = new Data.EvolveParam[num];
                for (int i = 0; i < num; i++)
                {
                    Data.EvolveParam param = new Data.EvolveParam();
                    param.BinaryDecode(reader);
                    m_Evolves[i] = param;
                }
            }

            num = reader.ReadByte();
            if (num > 0)
            {
                m_Mutates = new Data.MutateParam[num];
                for (int i = 0; i < num; i++)
                {
                    Data.MutateParam param = new Data.MutateParam();
                    param.BinaryDecode(reader);
                    m_Mutates[i] = param;
                }
            }

            // When the flag is false, no bomb bytes follow and m_Bomb keeps its previous value.
            bool isBomb = reader.ReadBool();
            if (isBomb)
            {
                m_Bomb = new BombParam();
                m_Bomb.BinaryDecode(reader);
            }
        }
        #endregion

        #region --- Setting ---

        /// <summary>
        /// エンコード
        /// </summary>
        /// <returns></returns>
        public override IDictionary EncodeSetting()
        {
            // Adds a "ui" list of name/atlas pairs to the base settings JSON whenever m_Ui is not
            // null, even if the array is empty.
            IDictionary json = base.EncodeSetting();
            
            // テクスチャ
            if (m_Ui != null)
            {
                IList json_list = MiniJSONUtil.CreateList();
                for (int i = 0; i < m_Ui.Length; i++)
                {
                    json_list.Add(m_Ui[i].Encode());
                }
                json.Add("ui", json_list);
            }

            return json;
        }

        /// <summary>
        /// デコード
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public override bool DecodeSetting(IDictionary json)
        {
            if (!base.DecodeSetting(json))
            {
                return false;
            }

            IList json_list = MiniJSONUtil.GetSafeList(json, "ui");
            // UI entries are replaced only by a non-empty list; each UiParam computes its name
            // hash while decoding.
            if (json_list != null && json_list.Count > 0)
            {
                List<UiParam> list = new List<UiParam>();
                for (int i = 0; i < json_list.Count; i++)
                {
                    list.Add(new UiParam((IDictionary)json_list[i]));
                }
                m_Ui = list.ToArray();
            }

            return true;
        }

        public override void BinaryEncodeSetting(ArrayUtil.Writer writer)
        {
            base.BinaryEncodeSetting(writer);
            if (m_Ui != null)
            {
                // One count byte followed by each UiParam's two strings; a null array writes a
                // zero count.
                writer.WriteByte(m_Ui.Length);
                for (int i = 0; i < m_Ui.Length; i++)
                {
                    m_Ui[i].BinaryEncode(writer);
                }
            }
            else
            {
                writer.WriteByte(0);
            }
        }

        public override void BinaryDecodeSetting(ArrayUtil.Reader reader)
        {
            base.BinaryDecodeSetting(reader);

            // A zero count keeps m_Ui as it was, which is null for a new record.
            int num = reader.ReadByte();
            if (num > 0)
            {
                m_Ui = new UiParam[num];
                for (int i = 0; i < num; i++)
                {
                    m_Ui[i] = new UiParam();
                    m_Ui[i].BinaryDecode(reader);
                }
            }
        }
        #endregion

        #region --- Param ---

        /// <summary>
        /// 各レベルでのキャラパラメータ
        /// </summary>
        public class Param : appObjectData.ParamBase
        {

            /// <summary>
            /// Set by casting root. It is null when root is not a Data, and every getter below
            /// dereferences it.
            /// </summary>
            protected Data m_Data = null;

            /// <summary>
            /// All four constructors forward to ParamBase and keep a typed reference to the owner
            /// for the delegating getters below.
            /// </summary>
            public Param(appObjectData root) : base(root)
            {
                m_Data = root as Data;
            }
            public Param(appObjectData root, IDictionary json) : base(root, json)
            {
                m_Data = root as Data;
            }
            public Param(appObjectData root, int lv, IDictionary json) : base(root, lv, json)
            {
                m_Data = root as Data;
            }
            public Param(appObjectData root, int lv, ParamBase start, ParamBase end) : base(root, lv, start, end)
            {
                m_Data = root as Data;
            }

            public appCommonParam.JobType GetJobType()
            {
                // 共通パラメータに当たらないので基礎の物を使用する
                return m_Data.GetJobType();
            }

            public appCommonParam.SexType GetSexType()
            {
                // 共通パラメータに当たらないので基礎の物を使用する
                return m_Data.GetSexType();
            }

            public float GetCritical()
            {
                // 共通パラメータに当たらないので基礎の物を使用する
                return m_Data.GetCritical();
            }

            public float GetJumpAtkSec()
            {
                // 共通パラメータに当たらないので基礎の物を使用する
                return m_Data.GetJumpAtkSec();
            }

            public float GetAngerMax()
            {
                // 共通パラメータに当たらないので基礎の物を使用する
                return m_Data.GetAngerMax();
            }
        }


        /// <summary>
        /// UI表示用テクスチャ
        /// </summary>
        public class UiParam
        {
            private string m_Name = string.Empty;
            /// <summary>
            /// -1 until a name is decoded; GetUiParams compares against this value.
            /// </summary>
            private int m_Hash = -1;
            private string m_AtlasName = string.Empty;

            public UiParam()
            {
            }

            public UiParam(IDictionary json)
            {
                Decode(json);
            }

            public IDictionary Encode()
            {
                IDictionary json = MiniJSONUtil.CreateDictionary();

                json.Add("name", m_Name);
                json.Add("atlas", m_AtlasName);

                return json;
            }

            public void Decode(IDictionary json)
            {
                m_Name = MiniJSONUtil.GetSafeString(json, "name");
                // The hash is cached at decode time so GetUiParams can compare integers instead of
                // strings.
                m_Hash = m_Name.GetHashCode();
                m_AtlasName = MiniJSONUtil.GetSafeString(json, "atlas");
            }

            public void BinaryEncode(ArrayUtil.Writer writer)
            {
                writer.WriteString(m_Name);
                writer.WriteString(m_AtlasName);
            }

            public void BinaryDecode(ArrayUtil.Reader reader)
            {
                // The binary layout is the name, then the atlas, both as strings, matching
                // BinaryEncode.
                m_Name = reader.ReadString();
                m_Hash = m_Name.GetHashCode();
                m_AtlasName = reader.ReadString();
                m_Hash = m_Name.GetHashCode();
            }
            public override string ToString()
            {
                // Debug text such as "face[ atlas_a ]" for name "face" and atlas "atlas_a".
                string result = m_Name + "[ " + m_AtlasName + " ]";
                return result;
            }

            public string GetName()
            {
                return m_Name;
            }

            public int GetNameHash()
            {
                return m_Hash;
            }

            public string GetAtlasName()
            {
                return m_AtlasName;
            }
        }

        /// <summary>
        /// 進化情報
        /// </summary>
        public class EvolveParam
        {

            /// <summary>
            /// 進化マテリアル
            /// </summary>
            public class Material
            {
                private int m_ItemId;       // アイテムID
                private int m_Count;        // 個数
                
                public Material(int itemId, int cnt)
                {
                    m_ItemId = itemId;
                    m_Count = cnt;
                }

                public int ItemId { get { return m_ItemId; } }
                public int Count { get { return m_Count; } }
            }

            /// <summary>
            /// Target character id; GetEvolveBaseId and GetEvolvedToBaseDictionary match against
            /// it.
            /// </summary>
            private int m_CharaId;      // 進化後のキャラID
            private int m_PatternId;    // 進化後のキャラ見た目情報
            private int m_Coin;         // 必要な所得鋳貨
            /// <summary>
            /// Starts empty so GetMaterials does not return null for an entry without materials.
            /// </summary>
            private Material[] m_Materials = new Material[0]; // 必要な素材

            public EvolveParam()
            {
            }

            public EvolveParam(IDictionary json)
            {
                Decode(json);
            }

            public IDictionary Encode()
            {
                // JSON keys are char_id, pattern_id and coin, plus a materials list of item_id/cnt
                // pairs; Decode reads the same keys.
                IDictionary json = MiniJSONUtil.CreateDictionary();
                json.Add("char_id", m_CharaId);
                json.Add("pattern_id", m_PatternId);
                json.Add("coin", m_Coin);

                if (m_Materials != null)
                {
                    IList list = MiniJSONUtil.CreateList();
                    
                    for (int i = 0; i < m_Materials.Length; i++)
                    {
                        IDictionary matJson = MiniJSONUtil.CreateDictionary();

                        matJson.Add("item_id", m_Materials[i].ItemId);
                        matJson.Add("cnt", m_Materials[i].Count);

                        list.Add(matJson);
                    }
                    json.Add("materials", list);
                }

                return json;
            }

            public void Decode(IDictionary json)
            {
                m_CharaId = MiniJSONUtil.GetSafeInt(json, "char_id");
                m_PatternId = MiniJSONUtil.GetSafeInt(json, "pattern_id");
                m_Coin = MiniJSONUtil.GetSafeInt(json, "coin");

                IList list = MiniJSONUtil.GetSafeList(json, "materials");
                // Materials are replaced only by a non-empty list; otherwise the initial empty
                // array stays.
                if (list != null && list.Count > 0)
                {
                    List<Material> materialList = new List<Material>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        IDictionary matJson = (IDictionary)list[i];

                        int itemID = MiniJSONUtil.GetSafeInt(matJson, "item_id");
                        int cnt = MiniJSONUtil.GetSafeInt(matJson, "cnt");

                        materialList.Add(new Material(itemID, cnt));
                    }
                    m_Materials = materialList.ToArray();
                }
            }

            public void BinaryEncode(ArrayUtil.Writer writer)
            {
                // Binary layout: an Int32 character id, the pattern id as one byte, an Int32 coin,
                // a count byte, then for each material an Int32 item id and an Int16 count.
                writer.WriteInt32(m_CharaId);
                writer.WriteByte(m_PatternId);
                writer.WriteInt32(m_Coin);

                if (m_Materials != null)
                {
                    writer.WriteByte(m_Materials.Length);
                    for (int i = 0; i < m_Materials.Length; i++)
                    {
                        writer.WriteInt32(m_Materials[i].ItemId);
                        writer.WriteInt16(m_Materials[i].Count);
                    }
                }
                else
                {
                    writer.WriteByte(0);
                }
            }

            public void BinaryDecode(ArrayUtil.Reader reader)
            {
                m_CharaId = reader.ReadInt32();
                m_PatternId = reader.ReadByte();
                m_Coin = reader.ReadInt32();

                // A zero count leaves m_Materials as the empty array it started with.
                int num = reader.ReadByte();
                if (num > 0)
                {
                    m_Materials = new Material[num];
                    for (int i = 0; i < num; i++)
                    {
                        int itemId = reader.ReadInt32();
                        int cnt = reader.ReadInt16();
                        m_Materials[i] = new Material(itemId, cnt);
                    }
                }
            }

            public int GetCharaId() { return m_CharaId; }
            public int GetPatternId() { return m_PatternId; }
            public int GetCoin() { return m_Coin; }
            public Material[] GetMaterials() { return m_Materials; }
        }


        /// <summary>
        /// 変化情報
        /// </summary>
        public class MutateParam
        {
            /// <summary>
            /// 変化キャラ素材
            /// </summary>
            public class CharMaterial
            {
                private int m_CharaId;      // キャラID
                private int m_Luck;         // ラック値

                public CharMaterial(int charaId, int luck)
                {
                    m_CharaId = charaId;
                    m_Luck = luck;
                }
                public int CharaId { get { return m_CharaId; } }
                public int Luck { get { return m_Luck; } }
            }

            /// <summary>
            /// 変化アイテム素材
            /// </summary>
            public class ItemMaterial
            {
                private int m_ItemId;       // アイテムID
                private int m_Count;        // 個数

                public ItemMaterial(int itemId, int count)
                {
                    m_ItemId = itemId;
                    m_Count = count;
                }
                public int ItemId { get { return m_ItemId; } }
                public int Count { get { return m_Count; } }
            }

            private int m_CharaId;      // 変化後のキャラID
            private int m_PatternId;    // 変化後のキャラ見た目情報
            private int m_Coin;         // 必要な所得鋳貨

            /// <summary>
            /// Both arrays start empty, so the getters return an empty array when a mutation lists
            /// no materials.
            /// </summary>
            private CharMaterial[] m_CharMaterials = new CharMaterial[0]; // 必要なキャラ素材
            private ItemMaterial[] m_ItemMaterials = new ItemMaterial[0]; // 必要なアイテム素材

            public MutateParam()
            {
            }

            public MutateParam(IDictionary json)
            {
                Decode(json);
            }

            public IDictionary Encode()
            {
                IDictionary json = MiniJSONUtil.CreateDictionary();
                json.Add("char_id", m_CharaId);
                json.Add("pattern_id", m_PatternId);
                json.Add("coin", m_Coin);

                if (m_CharMaterials != null)
                {
                    IList list = MiniJSONUtil.CreateList();
                    for (int i = 0; i < m_CharMaterials.Length; i++)
                    {
                        IDictionary matJson = MiniJSONUtil.CreateDictionary();

                        matJson.Add("char_id", m_CharMaterials[i].CharaId);
                        // A character material's luck is stored under the "cnt" key, the same key
                        // Decode reads it from.
                        matJson.Add("cnt", m_CharMaterials[i].Luck);

                        list.Add(matJson);
                    }
                    json.Add("materials", list);
                }

                if (m_ItemMaterials != null)
                {
                    IList list = MiniJSONUtil.CreateList();
                    for (int i = 0; i < m_ItemMaterials.Length; i++)
                    {
                        IDictionary matJson = MiniJSONUtil.CreateDictionary();

                        matJson.Add("item_id", m_ItemMaterials[i].ItemId);
                        matJson.Add("cnt", m_ItemMaterials[i].Count);

                        list.Add(matJson);
                    }
                    // Item materials use a separate "material_items" key and character materials
                    // use "materials". This differs from EvolveParam, where "materials" holds
                    // items.
                    json.Add("material_items", list);
                }

                return json;
            }

            /// <summary>
            /// Private, so it can only be reached through the JSON constructor.
            /// </summary>
            private void Decode(IDictionary json)
            {
                m_CharaId = MiniJSONUtil.GetSafeInt(json, "char_id");
                m_PatternId = MiniJSONUtil.GetSafeInt(json, "pattern_id");
                m_Coin = MiniJSONUtil.GetSafeInt(json, "coin");

                IList list;

                // Each of the two lists replaces its array only when it is non-empty.
                list = MiniJSONUtil.GetSafeList(json, "materials");
                if (list != null && list.Count > 0)
                {
                    List<CharMaterial> materialList = new List<CharMaterial>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        IDictionary matJson = (IDictionary)list[i];

                        int charaId = MiniJSONUtil.GetSafeInt(matJson, "char_id");
                        int cnt = MiniJSONUtil.GetSafeInt(matJson, "cnt");

                        materialList.Add(new CharMaterial(charaId, cnt));
                    }
                    m_CharMaterials = materialList.ToArray();
                }

                list = MiniJSONUtil.GetSafeList(json, "material_items");
                if (list != null && list.Count > 0)
                {
                    List<ItemMaterial> materialList = new List<ItemMaterial>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        IDictionary matJson = (IDictionary)list[i];

                        int itemId = MiniJSONUtil.GetSafeInt(matJson, "item_id");
                        int cnt = MiniJSONUtil.GetSafeInt(matJson, "cnt");

                        materialList.Add(new ItemMaterial(itemId, cnt));
                    }
                    m_ItemMaterials = materialList.ToArray();
                }
            }

            public void BinaryEncode(ArrayUtil.Writer writer)
            {
                // Layout: Int32 id, a byte pattern id and an Int32 coin. Then a count byte with an
                // Int32 id and an Int16 luck per character material, and another count byte with
                // an Int32 id and an Int16 count per item material.
                writer.WriteInt32(m_CharaId);
                writer.WriteByte(m_PatternId);
                writer.WriteInt32(m_Coin);

                if (m_CharMaterials != null)
                {
                    writer.WriteByte(m_CharMaterials.Length);
                    for (int i = 0; i < m_CharMaterials.Length; i++)
                    {
                        writer.WriteInt32(m_CharMaterials[i].CharaId);
                        writer.WriteInt16(m_CharMaterials[i].Luck);
                    }
                }
                else
                {
                    writer.WriteByte(0);
                }

                if (m_ItemMaterials != null)
                {
                    writer.WriteByte(m_ItemMaterials.Length);
                    for (int i = 0; i < m_ItemMaterials.Length; i++)
                    {
                        writer.WriteInt32(m_ItemMaterials[i].ItemId);
                        writer.WriteInt16(m_ItemMaterials[i].Count);
                    }
                }
                else
                {
                    writer.WriteByte(0);
                }
            }

            public void BinaryDecode(ArrayUtil.Reader reader)
            {
                m_CharaId = reader.ReadInt32();
                m_PatternId = reader.ReadByte();
                m_Coin = reader.ReadInt32();

                int num = reader.ReadByte();
                if (num > 0)
                {
                    m_CharMaterials = new CharMaterial[num];
                    for (int i = 0; i < num; i++)
                    {
                        int charaId = reader.ReadInt32();
                        int cnt = reader.ReadInt16();
                        m_CharMaterials[i] = new CharMaterial(charaId, cnt);
                    }
                }

                // The second count byte, read after all character materials.
                num = reader.ReadByte();
                if (num > 0)
                {
                    m_ItemMaterials = new ItemMaterial[num];
                    for (int i = 0; i < num; i++)
                    {
                        int itemId = reader.ReadInt32();
                        int cnt = reader.ReadInt16();
                        m_ItemMaterials[i] = new ItemMaterial(itemId, cnt);
                    }
                }
            }

            public int GetCharaId() { return m_CharaId; }
            public int GetPatternId() { return m_PatternId; }
            public int GetCoin() { return m_Coin; }
            public CharMaterial[] GetCharMaterials() { return m_CharMaterials; }
            public ItemMaterial[] GetItemMaterials() { return m_ItemMaterials; }
        }

        /// <summary>
        /// 爆発エフェクト登場時【データベース】
        /// </summary>
        public class BombParam
        {
            /// <summary>
            /// These defaults hold for a BombParam built with the empty constructor until
            /// BinaryDecode or Decode overwrites them.
            /// </summary>
            private int m_BufId = -1;   // 爆発時のバフ
            private long m_ProjId = -1;  // 爆発時の弾
            private string m_DispEffect = string.Empty; // 爆発時のエフェクト
            private float m_DamageRate = 1.0f;  // ダメージ倍率

            public BombParam() { }

            public BombParam(IDictionary json)
            {
                Decode(json);
            }

            public IDictionary Encode()
            {
                IDictionary json = MiniJSONUtil.CreateDictionary();

                json.Add("buf", m_BufId);
                json.Add("proj", m_ProjId);
                json.Add("disp", m_DispEffect);
                json.Add("rate", m_DamageRate);

                return json;
            }

            public void Decode(IDictionary json)
            {
                // Decode assigns every field, so missing keys take whatever the GetSafe helpers
                // return without an explicit default, not the initializers above.
                m_BufId = MiniJSONUtil.GetSafeInt(json, "buf");

                m_ProjId = MiniJSONUtil.GetSafeLong(json, "proj");

                m_DispEffect = MiniJSONUtil.GetSafeString(json, "disp");

                m_DamageRate = MiniJSONUtil.GetSafeFloat(json, "rate");
            }


            public void BinaryEncode(ArrayUtil.Writer writer)
            {
                // Binary order is buf as Int32, proj as Int32, disp as a string and rate as a
                // single; BinaryDecode reads them in the same order.
                writer.WriteInt32(m_BufId);
                writer.WriteInt32(m_ProjId);
                writer.WriteString(m_DispEffect);
                writer.WriteSingle(m_DamageRate);
            }

            public void BinaryDecode(ArrayUtil.Reader reader)
            {
                m_BufId = reader.ReadInt32();

                m_ProjId = reader.ReadInt32();

                m_DispEffect = reader.ReadString();

                m_DamageRate = reader.ReadSingle();
            }

            public override string ToString()
            {
                // Debug text listing all four fields on one line.
                string text = "Buf : " + m_BufId + " Proj : " + m_ProjId + " Disp : " + m_DispEffect + " Damage : " + m_DamageRate;
                return text;
            }

            public int GetBufId() { return m_BufId; }
            public long GetProjId() { return m_ProjId; }
            public string GetDispEffect() { return m_DispEffect; }
            public float GetDamageRate() { return m_DamageRate; }

        }

        #endregion
    }
    #endregion
}
