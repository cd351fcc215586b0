/*
 * Keeps a static table of projectile parameter records keyed by projectile id, filled by the Load
 * coroutine from the "projectiles.txt" entry of the "pack_projectile" pack and read through
 * GetData, CheckValidId, GetDataId and datas. Load picks a decoder from the request's file tag:
 * tagged binary goes through ArrayUtil.DecodeThread into BinaryDecode, and anything else is parsed
 * as JSON text on one job and turned into records by Decode on a second job. Both decoders write
 * straight into the shared m_Datas, and m_Loaded becomes true only after decoding has finished.
 * Most nested parameter classes share one shape, Encode/Decode for sysJson and
 * BinaryEncode/BinaryDecode for ArrayUtil, and each binary reader must take exactly the fields its
 * writer emitted, in the same order and behind the same enable checks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 飛び道具パラメータ.
/// </summary>
public static class appProjectileParam {
  // バージョン.
  const string VERSION = "1.0.0.0";

  //---------------------------------------------
  /// <summary>
  /// デコード作業用.
  /// </summary>
  public class DecodeObject {
    /// <summary>
    /// Filled by Decode when it runs through DecodeThread or Thread_Decode; null or empty means the
    /// records were added without complaint, and the JSON branch of Load reads it once the job
    /// ends.
    /// </summary>
    public string error;
    /// <summary>
    /// Parsed JSON tree: sysJsonUtil.DecodeThread fills it from the text, and the second job then
    /// hands it to Decode to build records.
    /// </summary>
    public sysJson json_param;
  }
  /// <summary>
  /// Set to true at the end of Load and back to false by Clear and Initialize; a load that stops on
  /// an error leaves it false.
  /// </summary>
  static bool m_Loaded = false;
  /// <summary>
  /// The one table every static member reads and writes. BinaryDecode and BinaryEncode empty it
  /// before filling it, but Decode on its own does not, so ids already present from an earlier fill
  /// are reported as duplicates and replaced.
  /// </summary>
  static Dictionary<long, Data> m_Datas = new Dictionary< long, Data >();

  /// <summary>
  /// ロードフラグ取得.
  /// </summary>
  public static bool isLoaded {
    get {
      return m_Loaded;
    }
  }

  /// <summary>
  /// 有効か.
  /// </summary>
  public static bool isValid {
    // Tests the record count rather than m_Loaded, so it can report true while a decode job is
    // still adding records, before Load has finished.
    get {
      return m_Datas.Count > 0;
    }
  }

  /// <summary>
  /// データベースを取得.
  /// </summary>
  public static Dictionary<long, Data> datas {
    // Hands out the live dictionary itself, so anything a caller adds or removes here changes what
    // GetData and the other lookups see.
    get {
      return m_Datas;
    }
  }

  /// <summary>
  /// クリア.
  /// </summary>
  public static void Clear() {
    // Empties the existing dictionary object instead of replacing it, so references taken earlier
    // from datas stay attached and see it empty.
    m_Loaded = false;
    m_Datas.Clear();
  }
  
  /// <summary>
  /// 初期化.
  /// </summary>
  public static void Initialize() {
    // Same two resets as Clear; nothing else is prepared here, since the dictionary already exists
    // from its field initializer.
    m_Loaded = false;
    m_Datas.Clear();
  }

  /// <summary>
  /// ロード.
  /// </summary>
  public static IEnumerator Load(){
    // パックから読み込み.
    sysAssetLoader.RequestInfo req
    = appAsset.loader.LoadPack(
             "pack_projectile"
             , "projectiles.txt"
             , (sysAsset.Callback)null);

    // リクエストがまだ継続中か.
    while (req.isBusy) {
      // Waits one frame at a time until the pack request is no longer busy; req is then read
      // either as bytes or as text below.
      yield return null;
    }

    // The tag reported by the request decides the format: a match with ArrayUtil.TAG_ARRAYBIN
    // sends the raw bytes to BinaryDecode, and any other tag treats the asset as JSON text.
    if (req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN) {
      sysDebugMenu.LogGreen("projectile decode > array binary");

      sysThreadManager.Job decodeJob;

      // バイナリデコード.
      decodeJob
      = ArrayUtil.DecodeThread(
          "projectiles",
          req.byteArray,
          BinaryDecode
        );
      // ArrayUtil.DecodeThread runs BinaryDecode on req.byteArray; the coroutine polls isEnd each
      // frame so that the table is complete before the code below reads the job's error and sets
      // m_Loaded.
      if ( decodeJob != null) {
        while ( !decodeJob.isEnd ) {
          yield return null;
        }
      }
      // On a decode error, the user sees an error window whose OK button pushes the "title" scene,
      // the cached download for this request is removed, and the coroutine then stalls for good.
      if (!string.IsNullOrEmpty(decodeJob.error)) {
        string error_text = "projectile param error > " + decodeJob.error;
        // Opens the window only when no system window exists yet, so a second failure does not
        // stack another dialog over the first.
        if (!appSystemWindow.HasInstance()) {
          appSystemWindow.CreateErrorOk( "load_ok", string.Empty
            , () => { sysSceneManager.instance.PushScene("title"); }
          );
        }
        appDebugMenu.LogError( error_text );
        // Drops the cached copy of this request's file, using req.name, so that a later load does
        // not reuse the same bytes.
        appAsset.downloader.RemoveDownloadCache( req.name, false );
        // 読み込めなかったら最初まで戻す.
        while (true) {
          // The coroutine yields forever from here, so m_Loaded stays false and whatever waits on
          // Load never resumes; leaving this state relies on the scene change requested from the
          // window.
          yield return null;
        }
      }
    } else {
      // The JSON path has two stages: the text is first parsed into decode.json_param on one job,
      // then Decode turns that tree into records on a second job, and each stage is awaited before
      // the next starts.
      sysDebugMenu.LogGreen("projectile decode > json");

      DecodeObject decode = new DecodeObject();
      // Takes the asset as text; an empty or missing string ends this path with a log entry and no
      // error window, unlike the binary branch.
      string text = req.GetText();
      if (!string.IsNullOrEmpty( text )) {
        decode.json_param = new sysJson();
        sysThreadManager.Job decodeJob;
        // The parse job writes into decode.json_param, the same object the second stage reads,
        // which is why the wait loop below must finish first.
        decodeJob = sysJsonUtil.DecodeThread( "projectiles", decode.json_param, text );
        if ( decodeJob != null ) {
          while ( !decodeJob.isEnd ) {
            yield return null;
          }
        }
      } else {
        // Logs the request name so the failing asset can be identified, then stalls the coroutine
        // as the binary branch does.
        appDebugMenu.LogError("ファイルロードに失敗 > " + req.name);
        // 読み込めなかったら最初まで戻す.
        while (true) {
          yield return null;
        }
      }
      
      // 解析スレッドを作成.
      {
        sysThreadManager.Job decodeJob;
        // DecodeThread returns a job only when a thread manager exists; without one it decodes
        // right away on this thread and returns null, and then the error check below is not
        // reached.
        decodeJob = DecodeThread(decode);
        if ( decodeJob != null ) {
          // スレッド完了待ち.
          while ( !decodeJob.isEnd ) {
            yield return null;
          }
          
          // decode.error holds Decode's message, for example the duplicate-id list; any non-empty
          // value stops the load here.
          if (!string.IsNullOrEmpty(decode.error)) {
            appDebugMenu.LogError("projectile param error > " + decode.error);
            // 読み込めなかったら最初まで戻す.
            while (true) {
              yield return null;
            }
          }
        }
      }
    }

    // In safe mode a full garbage collection is forced right after decoding, before the request is
    // unloaded.
    if ( appPlayerPrefs.GetSafeMode() ) {
      System.GC.Collect();
    }

    // Releases the request's loaded data; nothing after this reads req, and the records live on in
    // m_Datas.
    req.Unload();

    // ロード完了.
    m_Loaded = true;
  }

  /// <summary>
  /// 飛び道具データの件数を取得.
  /// </summary>
  public static int GetDataNum() {
    // Returns the current record count, or 0 if the dictionary reference were missing.
    if (m_Datas != null ) {
      return m_Datas.Count;
    }
    return 0;
  }

  /// <summary>
  /// 飛び道具IDの配列を取得.
  /// </summary>
  public static long[] GetDataId() {
    // The array is sized from the current count and filled in the dictionary's key enumeration
    // order, which is not sorted by id.
    long[] id_array = new long[GetDataNum()];
    m_Datas.Keys.CopyTo(id_array,0);
    return id_array;
  }

  /// <summary>
  /// 飛び道具IDに対応したデータを取得.
  /// </summary>
  public static Data GetData( long projectileId ) {
    Data data = null;
    // Unknown ids give null, so callers have to check the result before use.
    if ( m_Datas.TryGetValue( projectileId, out data ) ) {
      return data;
    }
    return null;
  }

  /// <summary>
  /// データテーブルが持つかか.
  /// </summary>
  public static bool CheckValidId( long projId ) {
    // Same lookup as GetData without fetching the record; true only when the id was added by one
    // of the decoders.
    return m_Datas.ContainsKey(projId);
  }
  
  /// <summary>
  /// スレッドをデコード.
  /// </summary>
  public static sysThreadManager.Job DecodeThread( DecodeObject work ) {
    // With a thread manager, the work object is queued to Thread_Decode and the job is returned
    // for the caller to poll. Without one, Decode runs at once on the calling thread and its
    // message lands in work.error, while null is returned in both outcomes.
    if ( sysThreadManager.HasInstance() ) {
      return sysThreadManager.instance.AddJob( "projectile decode", Thread_Decode, work );
    } else {
      work.error = Decode( work.json_param );
      if (!string.IsNullOrEmpty(work.error)) {
        return null;
      }
    }
    return null;
  }

  /// <summary>
  /// スレッド→デコード.
  /// </summary>
  static void Thread_Decode( sysThreadManager.Job job ) {
    // The job carries the DecodeObject given to AddJob; any other object type makes this a no-op
    // and leaves work.error untouched.
    DecodeObject work = job.work as DecodeObject;
    if ( work == null ) {
      return;
    }
    // The message is stored back on the shared work object, which is how Load learns the result
    // after the job ends.
    work.error = Decode( work.json_param );
    if (!string.IsNullOrEmpty(work.error)) {
      return;
    }
  }

  /// <summary>
  /// Writes every record as one pretty-printed JSON array, the same shape Decode reads, in
  /// dictionary enumeration order; each record's "id" field becomes its key again on reload.
  /// </summary>
  public static void Encode( string path ) {
    sysJson root = new sysJson( sysJson.Type.ARRAY );
    foreach( KeyValuePair<long, Data> dat in m_Datas ) {
      root.Add( dat.Value.Encode() );
    }
    sysFileUtil.Write( path, root.Print(true) );
  }


  /// <summary>
  /// デコード.
  /// </summary>
  public static string Decode( sysJson json ) {
    // A missing or empty root is the one case that yields an error before anything is added to the
    // table.
    if (json == null || json.count == 0) {
      return "decode param error!";
    }
    string error_text = string.Empty;

    // 飛び道具データを順に解析.
    sysJson[] props = json.ToArray();
    // Entries are handled in array order, so when two share an id, the later one ends up in the
    // table.
    for ( int i = 0; i < props.Length; i++ )
    {
      sysJson prop = props[i];
      // Null or empty entries are passed over without adding to the error text.
      if (prop == null || prop.count == 0) {
        continue;
      }
      // 飛び道具ID.
      long id = prop.GetFieldLong("id");

      // IDがかぶっていないか.
      Data old = GetData(id);
      // A duplicate is recorded in the message, the earlier record is dropped and the new one
      // takes its place, and decoding carries on. Example: ids 5, 7, 5 leave {5 from the third
      // entry, 7} in the table and a returned message ending "> 5, ".
      if ( old != null ) {
        error_text += "飛び道具IDのだぶりがあります > " + id + ", ";
        m_Datas.Remove(id);
      }
      
      // データを作成.
      Data data = new Data();
      data.Decode( props[i] );

      //--- 追加 ---
      m_Datas.Add(id, data);
    }

    // Null means no message; callers test with IsNullOrEmpty, and even a non-null result leaves
    // the decoded records in the table.
    return string.IsNullOrEmpty(error_text)
      ? null
      : error_text;
  }

  /// <summary>
  /// JSONテキストをバイナリに変換.
  /// </summary>
  public static byte[] BinaryEncode( byte[] byteArray ) {
    // The input bytes are read as UTF-8 JSON text, the same format Load's JSON branch handles.
    System.IO.StreamReader sr = new System.IO.StreamReader( new System.IO.MemoryStream( byteArray ), System.Text.Encoding.UTF8 );
    string text = sr.ReadToEnd();
    sr.Close();

    // The live table is emptied and refilled from this text, so converting replaces whatever Load
    // had put there.
    m_Datas.Clear();
    sysJson json = new sysJson( text );
    // Any message from Decode, duplicate ids included, aborts the conversion with null, and so
    // does a table that ends up empty.
    if ( !string.IsNullOrEmpty( Decode( json ) ) ) {
      return null;
    }
    if ( m_Datas.Count == 0 ) {
      return null;
    }

    // Layout written here: the header from writer.Begin with VERSION, the Int32 record count, then
    // per record its Int64 id followed by the record's own fields from Data.BinaryEncode.
    ArrayUtil.Writer writer = new ArrayUtil.Writer();
    writer.Begin( VERSION, 1024 );
    writer.WriteInt32( m_Datas.Count );
    foreach( KeyValuePair<long, Data> dat in m_Datas ) {
      writer.WriteInt64( dat.Key );
      dat.Value.BinaryEncode( writer );
    }
    // The parameter is overwritten with the writer's output and returned; the caller's original
    // array is not changed.
    byteArray = writer.End();
    return byteArray;
  }

  /// <summary>
  /// バイナリデコード.
  /// </summary>
  public static string BinaryDecode( byte[] byteArray ) {
    // A null array is refused before the table is touched, so the previous records stay in place.
    if ( byteArray == null ) {
      return "decode error! > byte empty";
    }
    ArrayUtil.Reader reader = new ArrayUtil.Reader();
    // Begin receives the same VERSION string the encoder wrote; when it returns false, decoding
    // stops with an error and the table keeps its old records.
    if ( !reader.Begin( VERSION, byteArray ) ) {
      return "decode error! > unknown tag";
    }
    string error_text = null;
    try {
      // The count is read before the table is cleared, so a failure on this first read leaves the
      // old records in place.
      int num = reader.ReadInt32();
      m_Datas.Clear();
      for ( int i = 0; i < num; i++ ) {
        // 飛び道具ID.
        long id = reader.ReadInt64();

        // IDがかぶっていないか.
        Data old = GetData(id);
        // Duplicates are handled as in Decode: the message grows, the earlier record goes, and the
        // later one is kept.
        if ( old != null ) {
          error_text += "飛び道具IDのだぶりがあります > " + id + ", ";
          m_Datas.Remove(id);
        }

        // データを作成.
        Data data = new Data(id);
        data.BinaryDecode( reader );

        //--- 追加 ---
        m_Datas.Add(id, data);
      }
    } catch ( System.Exception e ) {
      // Any exception from the reader or a record becomes the whole message, replacing duplicate
      // notes gathered so far; records added before the failure stay in the table.
      error_text = "decode error! > " + e.ToString();
    }
    // Runs on both the success and the exception path, once the header check has passed.
    reader.End();
    return error_text;
  }

  // <summary>
  // 飛び道具パラメータ.
  // </summary>
  public class Data {
    // データ用公開定数.
    // <summary>
    // 種類.
    // </summary>
    public enum ActionType {
      /// <summary>
      /// The integer values are what JSON "type" and the binary stream store, so reordering or
      /// inserting members changes the meaning of saved data. Null is -1 and marks an unused action
      /// slot for ActionParam.IsEnable.
      /// </summary>
      Null = -1,                // なしで使用.
      
      Stop,                     // 0:停止.
      Straight,                 // 1:直線移動.
      UpDown,                   // 2:上昇下降移動.
      FloorMove,                // 3:床バウンド移動.
      Parabola,                 // 4:方向指定放物線.
      Parabola2,                // 5:打ち上げ→ターゲット方向放物線.
      Parabola3,                // 6:ターゲット角度指定放物線.
      TopScreenMove,            // 7:画面上部移動.
      AutoSearch,               // 8:自動ターゲット.
      Hermite,                  // 9:Hermite補間移動.
      Bezier,                   // 10:Bezier曲線移動.
      Geometric,                // 11:幾何学移動ベース(回転)移動.
      ScreenBound,              // 12:画面端跳ね返り.
      Warp,                     // 13:HermiteCurveハードワープ.
      Warp2,                    // 14:HermiteCurveソフトワープ.
      SinCurve,                 // 15:SinCurve.
      CosCurve,                 // 16:CosCurve.
      SinCosCurve,              // 17:SinCosCurve.
      RandomTarget,             // 18:ランダムで決めたターゲットに移動.
      TouchTracking,            // 19:タッチされたポイントに移動.
      OwnerClinging,            // 20:親と同じ動き.
      ApproachEnemy,            // 21:近い敵に移動.
      SplineRNS,                // 22:Spline＋RNS補間.
      SplineSNS,                // 23:Spline＋SNS補間.
      SplineTNS,                // 24:Spline＋TNS補間.
    }
    /// <summary>
    /// None marks an unused collider slot: ColliderParam.IsEnable tests it, and the binary writer
    /// emits only the type for such a slot.
    /// </summary>
    public enum ColliderType {
      None,                   // なし.
      Sphere,                 // 球当たり判定.
      Cube,                   // 立方体当たり判定.
      SphereRec,              // 記録型球当たり判定.
      CubeRec,                // 記録型立方体当たり判定.
    };

    /// <summary>
    /// None marks an unused resource slot, and ResourceParam's binary writer emits only the type
    /// for it.
    /// </summary>
    public enum ResourceType {
      None,                   // なし.
      Model,                  // モデル.
      Texture,                // Textureのみの板ポリゴン.
      OwnerModel,             // 自身のモデル.
    };


    /// <summary>
    /// Stored as an int in both JSON and binary by ResourceParam and Effect, so the member order is
    /// part of the saved format.
    /// </summary>
    public enum EffectAttachType {
      NONE = 0,       // アタッチしない.
      ATTACH_POS,     // 座標だけアタッチ.
      ATTACH_ROT,     // 向きだけアタッチ.
      ATTACH_POS_ROT, // 座標＋向きをアタッチ.
      ATTACH_POS_DIR, // 座標＋方向.
      REVERSEDIR,     // 逆方向.
      ATTACH_POS_REVERSEDIR, // 座標＋逆方向.
    };

    /// <summary>
    /// Used by the JSON path; ownIdentifier stays 0 until Decode reads "id".
    /// </summary>
    public Data() {
    }
    /// <summary>
    /// Used by the binary path, where the id is read by the table decoder before the record body.
    /// </summary>
    public Data( long id ) {
      ownIdentifier = id;
    }

    public long ownIdentifier;
    public ResourceParam[] attrResourceParam;
    /// <summary>
    /// Three fixed slots. JSON writes keys resource0 to resource2 only for enabled slots, while the
    /// binary form writes every slot, so reader and writer must agree on the slot count.
    /// </summary>
    public ResourceParam[] resourceParam = new ResourceParam[]{
      new ResourceParam(),new ResourceParam(),new ResourceParam()
    };
    /// <summary>
    /// Three effect slots handled like resourceParam: keys effect0 to effect2 in JSON, every slot
    /// in binary.
    /// </summary>
    public Effect[] effectParam = new Effect[]{
      new Effect(),new Effect(),new Effect()
    };
    /// <summary>
    /// Three collider slots: keys collider0 to collider2 in JSON, every slot in binary.
    /// </summary>
    public ColliderParam[] colliderParam = new ColliderParam[]{
      new ColliderParam(),new ColliderParam(),new ColliderParam()
    };
    public bool worldHit;
    public bool reflect;
    public bool bound;
    /// <summary>
    /// Written to JSON only when bound is true; a file without it decodes as 0.
    /// </summary>
    public float boundRate;
    public bool hitStop;
    public int startAction;
    /// <summary>
    /// Eight action slots. JSON writes only enabled ones into an array and Decode refills from slot
    /// 0 in array order, so positions can shift: with slots 0 and 3 enabled, a save and reload puts
    /// them in slots 0 and 1. The binary form keeps every slot in place.
    /// </summary>
    public ActionParam[] action = new ActionParam[]{
      new ActionParam(),new ActionParam(),new ActionParam(),new ActionParam(),
      new ActionParam(),new ActionParam(),new ActionParam(),new ActionParam()
    };
#pragma warning disable 0414
    /// <summary>
    /// Sixteen process slots, saved and reloaded like action: enabled ones packed into a JSON
    /// array, every slot in binary.
    /// </summary>
    public ProcessParam[] process = new ProcessParam[]{
      new ProcessParam(),new ProcessParam(),new ProcessParam(),new ProcessParam(),
      new ProcessParam(),new ProcessParam(),new ProcessParam(),new ProcessParam(),
      new ProcessParam(),new ProcessParam(),new ProcessParam(),new ProcessParam(),
      new ProcessParam(),new ProcessParam(),new ProcessParam(),new ProcessParam()
    };
#pragma warning restore


    /// <summary>
    /// Saved under the JSON key "sound", while the death sound uses "soundOnDead"; each is written
    /// only when enabled.
    /// </summary>
    public SoundParam soundOnStart = new SoundParam();
    public SoundParam soundOnDead = new SoundParam();
    public Shake shake = new Shake();

    /// <summary>
    /// Five generator slots; a slot counts as used when GeneratorParam.IsEnable holds, meaning a
    /// nonzero projectile id and a positive fire count.
    /// </summary>
    public GeneratorParam[] generators = new GeneratorParam[]{
      new GeneratorParam(),new GeneratorParam(),new GeneratorParam(),new GeneratorParam(),new GeneratorParam(),
    };
    // 追尾設定を持っているかを取得.
    public bool haveHoming {
      // True when at least one enabled action has homing enabled in its data; disabled slots are
      // skipped even if they hold homing settings.
      get {
        if ( action != null ) {
          for ( int i = 0, max = action.Length; i < max; i++ ) {
            ActionParam p = action[i];
            if ( p.IsEnable() && p.haveHoming == true ) {
              return true;
            }
          }
        }
        return false;
      }
    }

    public appCommonParam.AttrType mainAttr;
    /// <summary>
    /// Kept as the DamageKind name string; Decode resolves it to mainDmgKindId through
    /// appAttackParam.GetDamageKind.
    /// </summary>
    public string mainDmgKind = appAttackParam.DamageKind.DEFAULT.ToString();
    public appAttackParam.DamageKind mainDmgKindId;

    public HitTarget hitTarget = new HitTarget();

    // # Json関連.
    public sysJson Encode() {
      sysJson json = new sysJson( sysJson.Type.OBJECT );
      // The id is written first; the table decoder reads it back both as the dictionary key and as
      // ownIdentifier.
      json.AddField( "id", ownIdentifier );
      // Resource.
      for (int i = 0; i < resourceParam.Length; i++) {
        // Only enabled slots get a key; on reload a missing key leaves that slot as constructed,
        // since each sub-decoder returns early on null.
        if (resourceParam[i].IsEnable()) {
          json.AddField("resource" + i, resourceParam[i].Encode());
        }
      }
      // Effect.
      for (int i = 0; i < effectParam.Length; i++) {
        if (effectParam[i].IsEnable()) {
          json.AddField("effect" + i, effectParam[i].Encode());
        }
      }
      // Collider.
      for (int i = 0; i < colliderParam.Length; i++) {
        if (colliderParam[i].IsEnable()) {
          json.AddField("collider" + i, colliderParam[i].Encode());
        }
      }
      // worldHit and reflect are always written, even when false.
      json.AddField("worldHit", worldHit);
      json.AddField("reflect", reflect);
      {
        // bound and boundRate are left out when bound is false; Decode then yields false and the
        // 0.0 default.
        if ( bound ) {
          json.AddField("bound", bound);
          json.AddField("boundRate", boundRate);
        }
      }
      json.AddField("hitStop", hitStop);
      json.AddField("startAction", startAction);
      // action.
      {
        // Disabled actions are left out, which packs the enabled ones together as described at the
        // action field.
        sysJson playArr = new sysJson( sysJson.Type.ARRAY );
        for (int i = 0; i < action.Length; i++) {
          if (action[i].IsEnable()) {
            playArr.Add( action[i].Encode() );
          }
        }
        json.AddField("action", playArr );
      }
      // process.
      {
        // Same packing for process slots: only enabled ones enter the array.
        sysJson playArr = new sysJson( sysJson.Type.ARRAY );
        for (int i = 0; i < process.Length; i++) {
          if (process[i].IsEnable()) {
            playArr.Add( process[i].Encode() );
          }
        }
        json.AddField("process", playArr );
      }

      // sound.
      {
        // Each sound is checked for null and enable state before writing, so a silent or unnamed
        // sound leaves no key.
        if ( soundOnStart != null && soundOnStart.IsEnable() ) {
          json.AddField( "sound", soundOnStart.Encode() );
        }
        if ( soundOnDead != null && soundOnDead.IsEnable() ) {
          json.AddField( "soundOnDead", soundOnDead.Encode() );
        }
      }
      // shake.
      {
        // Written only when at least one of the three shake slots has a direction set.
        if ( shake.IsEnable() ) {
          json.AddField( "shake", shake.Encode() );
        }
      }
      // generate.
      {
        // The array is written whenever the slots exist, even if it ends up empty because no
        // generator is enabled.
        if (generators != null && generators.Length > 0) {
          sysJson generateArr = new sysJson( sysJson.Type.ARRAY );
          for (int i = 0, max = generators.Length; i < max; i++) {
            GeneratorParam p = generators[i];
            if (p != null && p.IsEnable()) {
              generateArr.Add( p.Encode() );
            }
          }
          json.AddField( "generators", generateArr );
        }
      }

      // The attribute goes in as its int value, and the damage kind as its name string.
      json.AddField("mainAttr", (int)mainAttr);
      json.AddField("mainDmgKind", mainDmgKind);
      if (hitTarget != null) {
        json.AddField("hitTarget", hitTarget.Encode() );
      }

      return json;
    }
    public bool Decode( sysJson json ) {
      // The id read here matches the dictionary key, since the table decoder reads the same field.
      ownIdentifier = json.GetFieldLong( "id" );
      for (int i = 0; i < resourceParam.Length; i++) {
        // Keys are looked up by slot number; a missing key reaches the sub-decoder as null, and it
        // keeps its current values.
        resourceParam[i].Decode( json.GetField("resource" + i) );
      }
      for (int i = 0; i < effectParam.Length; i++) {
        effectParam[i].Decode( json.GetField("effect" + i) );
      }
      for (int i = 0; i < colliderParam.Length; i++) {
        colliderParam[i].Decode( json.GetField("collider" + i) );
      }
      worldHit = json.GetFieldBool( "worldHit" );
      reflect = json.GetFieldBool( "reflect");
      bound = json.GetFieldBool( "bound");
      boundRate = json.GetFieldFloat( "boundRate", 0.0f);
      hitStop = json.GetFieldBool( "hitStop");
      startAction = json.GetFieldInt( "startAction");
      // sysJsonUtil.ForEach supplies each array entry with its position, and the entry is decoded
      // into the action slot with that index, so packed entries fill slots from 0 upward.
      sysJsonUtil.ForEach( json.GetField( "action" ), (int index, sysJson prop) => {
        action[index].Decode(prop);
      });
      sysJsonUtil.ForEach( json.GetField( "process" ), (int index, sysJson prop) => {
        process[index].Decode(prop);
      });
      // The sounds are decoded only when their keys exist, so a missing key keeps the constructed
      // disabled SoundParam.
      if ( json.HasField("sound") ) {
        soundOnStart.Decode( json.GetField( "sound" ) );
      }
      if ( json.HasField("soundOnDead") ) {
        soundOnDead.Decode( json.GetField( "soundOnDead" ) );
      }
      
      // shake.
      {
        // Decoded without a presence check; Shake.Decode returns early on null and keeps its
        // constructed values.
        shake.Decode( json.GetField( "shake" ) );
      }
      // generate.
      {
        // Each entry of "generators" becomes a fresh GeneratorParam placed in the next slot from
        // 0; slots past the last entry keep what they held before.
        if ( json.HasField( "generators" ) ) {
          sysJson generateJson = json.GetField( "generators" );
          if(generateJson != null && generateJson.count > 0 ) {
            int idx = 0;
            foreach ( KeyValuePair<string, sysJson> pair in generateJson.dict ) {
              GeneratorParam p = new GeneratorParam();
              p.Decode( pair.Value  );
              generators[idx] = p;
              idx++;
            }
          }
        }
        // 過去データ互換.
        else if ( json.HasField( "generate" ) ) {
          // Older data with a single "generate" object is read only when "generators" is absent,
          // and it fills slot 0 alone.
          GeneratorParam p = new GeneratorParam();
          p.Decode( json.GetField( "generate" ) );
          generators[0] = p;
        }
      }

      // A missing "mainAttr" yields AttrType.NONE.
      mainAttr = (appCommonParam.AttrType)json.GetFieldInt("mainAttr", (int)appCommonParam.AttrType.NONE);
      mainDmgKind = json.GetFieldString("mainDmgKind", appAttackParam.DamageKind.DEFAULT.ToString())
      ;
      // Resolved after the string is read, so the enum always matches the name just decoded.
      mainDmgKindId = appAttackParam.GetDamageKind( mainDmgKind );

      // An existing hitTarget is reused; one is created only if the field had been set to null.
      if (json.HasField("hitTarget")) {
        if (hitTarget == null) {
          hitTarget = new HitTarget();
        }
        hitTarget.Decode(json.GetField("hitTarget"));
      }
      // Returns true whatever the content; problems in sub-objects show up only as kept defaults.
      return true;
    }

    /// <summary>
    /// Writes every slot of every array, enabled or not, and each sub-writer emits its own type or
    /// name first so its reader can skip the rest. The record id is written by the table encoder,
    /// not here.
    /// </summary>
    public void BinaryEncode( ArrayUtil.Writer writer ) {
      // Resource.
      for (int i = 0; i < resourceParam.Length; i++) {
        resourceParam[i].BinaryEncode(writer);
      }
      // Effect.
      for (int i = 0; i < effectParam.Length; i++) {
        effectParam[i].BinaryEncode(writer);
      }
      // Collider.
      for (int i = 0; i < colliderParam.Length; i++) {
        colliderParam[i].BinaryEncode(writer);
      }
      // The scalar flags and values are written unconditionally, including boundRate when bound is
      // false, so BinaryDecode reads them at fixed positions.
      writer.WriteBool(this.worldHit);
      writer.WriteBool(this.reflect);
      writer.WriteBool(this.bound);
      writer.WriteSingle(this.boundRate);
      writer.WriteBool(this.hitStop);
      // startAction is stored as a plain Int32 between the scalar flags and the action slots.
      writer.WriteInt32(this.startAction);
      // action.
      for (int i = 0; i < action.Length; i++) {
        action[i].BinaryEncode(writer);
      }
      // process.
      for (int i = 0; i < process.Length; i++) {
        process[i].BinaryEncode(writer);
      }
      // sound.
      {
        soundOnStart.BinaryEncode(writer);
        soundOnDead.BinaryEncode(writer);
      }
      // shake.
      {
        shake.BinaryEncode(writer);
      }
      // generate.
      {
        for (int i = 0; i < generators.Length; i++) {
          generators[i].BinaryEncode(writer);
        }
      }

      // These three come last in the record; BinaryDecode reads them in the same order.
      writer.WriteInt32( (int)mainAttr );
      writer.WriteString( mainDmgKind );
      hitTarget.BinaryEncode(writer);
    }
    /// <summary>
    /// Mirrors BinaryEncode field for field, and the loop counts come from this record's own
    /// arrays, so a Data built with different slot counts would misread the stream.
    /// </summary>
    public void BinaryDecode( ArrayUtil.Reader reader ) {
      for (int i = 0; i < resourceParam.Length; i++) {
        resourceParam[i].BinaryDecode(reader);
      }
      for (int i = 0; i < effectParam.Length; i++) {
        effectParam[i].BinaryDecode(reader);
      }
      for (int i = 0; i < colliderParam.Length; i++) {
        colliderParam[i].BinaryDecode(reader);
      }
      worldHit = reader.ReadBool();
      reflect = reader.ReadBool();
      bound = reader.ReadBool();
      boundRate = reader.ReadSingle();
      hitStop = reader.ReadBool();
      startAction = reader.ReadInt32();
      // All eight action slots are read, including those whose type is Null, since the writer
      // emitted them all.
      for (int i = 0; i < action.Length; i++) {
        action[i].BinaryDecode(reader);
      }
      for (int i = 0; i < process.Length; i++) {
        process[i].BinaryDecode(reader);
      }
      {
        soundOnStart.BinaryDecode(reader);
        soundOnDead.BinaryDecode(reader);
      }
      // shake.
      {
        shake.BinaryDecode(reader);
      }
      // generate.
      {
        for (int i = 0; i < generators.Length; i++) {
          generators[i].BinaryDecode(reader);
        }
      }

      // The damage kind name is read back here; mainDmgKindId is not derived from it in this
      // method.
      mainAttr = (appCommonParam.AttrType)reader.ReadInt32();
      mainDmgKind = reader.ReadString();
      hitTarget.BinaryDecode(reader);
    }

    //---------------------------------------------
    /// <summary>
    /// 弾生成パラメータ.
    /// </summary>
    public class GeneratorParam {
      /// <summary>
      /// A new generator is disabled under IsEnable, with projectile id 0 and fire count 0. var3
      /// starts at 1.0 here, while Decode gives a missing fireVal3 the value 0.0.
      /// </summary>
      public GeneratorParam() {
        projectileId = 0;
        damageRate = 1.0f;
        fireDelay = 0;
        fireType = FireType.NONE;
        var1 = 0.0f;
        var2 = 0.0f;
        var3 = 1.0f;
        var4 = 0.0f;
        dstDir = DstDirection.NONE;
        dstValue1 = 0.0f;
        dstValue2 = 0.0f;
        dstValue3 = string.Empty;
        fireNum = 0;
        heritateParentAttach = false;
      }
      /// <summary>
      /// Copies field by field; a null source leaves every field at its C# default (0, NONE, null
      /// string) instead of the values the parameterless constructor sets.
      /// </summary>
      public GeneratorParam(GeneratorParam src ) {
        if ( src != null ) {
          this.projectileId = src.projectileId;
          this.damageRate = src.damageRate;
          this.fireDelay = src.fireDelay;
          this.fireType = src.fireType;
          this.var1 = src.var1;
          this.var2 = src.var2;
          this.var3 = src.var3;
          this.var4 = src.var4;
          this.dstDir = src.dstDir;
          this.dstValue1 = src.dstValue1;
          this.dstValue2 = src.dstValue2;
          this.dstValue3 = src.dstValue3;
          this.fireNum = src.fireNum;
          this.heritateParentAttach = src.heritateParentAttach;
        }
      }
      /// <summary>
      /// Id of another record in this same table; haveHoming looks it up in datas.
      /// </summary>
      public long projectileId;
      public float damageRate;
      public float fireDelay;

      /// <summary>
      /// 発射数.
      /// </summary>
      public int fireNum;

      public int projectileIdNum;
      
      /// <summary>
      /// 生成方向.
      /// </summary>
      public FireType fireType;

      /// <summary>
      /// 増減値①.
      /// </summary>
      public float var1;
      
      /// <summary>
      /// 増減値②.
      /// </summary>
      public float var2;
      
      /// <summary>
      /// 増減値③.
      /// </summary>
      public float var3;

      /// <summary>
      /// 増減値④.
      /// </summary>
      public float var4;

      public enum FireType {
        NONE = 0,              // なし.

        DEFAULT,                // 通常.
        RANDOM_X,             // XだけがRandomな直線上.
        RANDOM_X_ARROUND,     // Valueを中心にRandom.
        ARROUND_X,            // XだけがRandomな直線上のVar0を中心に前後にならした配置(常に0よりVar0が優先基準).
        FAR2NEAR_X,           // Xだけが一定間隔で遠くから近くに配置.
        NEAR2FAR_X,           // Xだけが一定間隔で近くから遠くに配置(はみ出ない).
        VARIANCE,             // 分散配置.
        ENEMY_POS,            // 敵の位置に直接発生.
        RANDOM_Y,             // YだけがRandomな直線上.
        RANDOM_XY,            // XY両方Random.
        CIRCLE,               // 半径Var0の円状に生成    +角度 Var1

        TARGET_ENEMY,         // 発射時に最も近い敵に.
        ARROUND_X_RANDOM_Y,   // 中心を±Var01にするが数値ランダム幅はnumMaxに分配してる性質上前後しか生まれない.
        RANDOM_XY_RANDOM,     // XY両方Randomだが数値ランダム幅はnumMaxに分配してる性質上前後しか生まれない.
        HIT_RECORD,           // ヒット位置に生成(半径情報考慮不足).
        HIT_RECORD_SYNC,      // ヒット位置に生成(半径情報考慮不足).
      }

      public enum DstDirection {
        NONE = 0,       // なし.
        UP,             // 上.
        DOWN,           // 下.
        RIGHT,          // 右.
        LEFT,           // 左.
        RIGHT_UP,       // 右上.
        LEFT_UP,        // 左上.
        RIGHT_DOWN,     // 右下.
        LEFT_DOWN,      // 左下.
        CROSS,          // ブーメラン(目的地が作成側を貫通して先に進む).
        SPREAD,         // 自分から発射軸を中心に散らばる.
        SPREAD_CIRCLE,  // 自分から発射軸を中心に散らばる(円状に分配).
        FOLLOW_PARENT,  // 親に追従.
        FROM_PARENT,    // 親の前.
      }

      public DstDirection dstDir;
      public float dstValue1;
      public float dstValue2;
      public string dstValue3;
      public bool heritateParentAttach;

      /// <summary>
      /// 有効チェック.
      /// </summary>
      public bool IsEnable() {
        // Both conditions are needed: a projectile id of 0 or a fire count of 0 or less marks the
        // slot unused.
        return ( projectileId != 0 && fireNum > 0 );
      }

      /// <summary>
      /// Follows projectileId into the shared table and asks that record whether it homes; returns
      /// false if the id is not loaded.
      /// </summary>
      public bool haveHoming {
        get {
          Data projData = null;
          if ( datas.TryGetValue( projectileId, out projData ) ) {
            return projData.haveHoming;
          }
          return false;
        }
      }

      /// <summary>
      /// 各弾道計算用のオフセット情報をテーブルで作成.
      /// </summary>
      public Vector3[] CreateOffsetTable(bool isLeft) {
        // 左右で減算する加算するで計算が異なるため.
        Vector3[] ofsTbl = null;
        // Builds one offset per bullet, fireNum entries, for the fire types with a case below and
        // returns null for the rest. isLeft turns the sign to -1, which mirrors the signed axes;
        // var1 and var2 give the main range and var3 and var4 a fixed value or second range.
        float flipSign = isLeft? -1.0f : 1.0f;
        
        // Types with no case (NONE, DEFAULT, ENEMY_POS, TARGET_ENEMY, HIT_RECORD, HIT_RECORD_SYNC)
        // fall to default and return null.
        switch (fireType) {
        default: break;                       // なし.
        
        case FireType.RANDOM_X:               // XだけがRandomな直線上.
        case FireType.RANDOM_X_ARROUND: {     // Var0を中心にRandom.
          // RANDOM_X and RANDOM_X_ARROUND share this code: x is var1 plus a value from
          // sysHelper.GetRandomOffsetTbl(fireNum, var2 - var1), flipped for the left side, and y
          // is var3.
          float[] rndTbl = sysHelper.GetRandomOffsetTbl( fireNum, var2-var1 );
          ofsTbl = new Vector3[fireNum];
          for(int i = 0; i < fireNum; i++) {
            ofsTbl[i] = Vector3.zero;
            ofsTbl[i].x = (var1 + rndTbl[i])*flipSign;
            ofsTbl[i].y = var3;
          }
          break;}
        case FireType.RANDOM_Y: {             // YだけがRandomな直線上.
          // Same as RANDOM_X with the axes swapped: the random value goes on y with the side flip,
          // while x takes var3 unflipped.
          float[] rndTbl = sysHelper.GetRandomOffsetTbl(fireNum, var2-var1);
          ofsTbl = new Vector3[fireNum];
          for (int i = 0; i < fireNum; i++) {
            ofsTbl[i] = Vector3.zero;
            ofsTbl[i].y = (var1 + rndTbl[i])*flipSign;
            ofsTbl[i].x = var3;
          }
          break;}
        case FireType.RANDOM_XY: {           // XY両方Random.
          // Two independent random tables: x over var1 to var2 and y over var3 to var4, both
          // flipped for the left side.
          float[] rndTblX = sysHelper.GetRandomOffsetTbl(fireNum, var2-var1);
          float[] rndTblY  = sysHelper.GetRandomOffsetTbl(fireNum, var4-var3);
          ofsTbl = new Vector3[fireNum];
          for (int i = 0; i < fireNum; i++) {
            ofsTbl[i] = Vector3.zero;
            ofsTbl[i].x = ( var1 + rndTblX[i] )*flipSign;
            ofsTbl[i].y = ( var3 + rndTblY[i] )*flipSign;
          }
          break;}
        case FireType.ARROUND_X: {            // XだけがRandomな直線上のVar0を中心に前後にならした配置.
          // The evenly spaced table is reordered from the middle outward. For fireNum 5, center is
          // 2 and the output takes indices 2, 1, 3, 0, 4; for fireNum 4 it takes 2, 1, 3, 0,
          // because index 4 fails the bounds check.
          float[] ofsTbl1 = sysHelper.GetOffsetTbl(fireNum, var2-var1);
          int center = fireNum>>1;
          ofsTbl = new Vector3[fireNum];
          for(int i = 0, max = fireNum, leftIdx = 0; center-i >= 0; i++) {
            int lIdx = center-i;
            int rIdx = center+i;
            if ( lIdx < 0 ) {
              continue;
            }
            ofsTbl[leftIdx].x = flipSign*( ofsTbl1[lIdx] + var1 );
            ofsTbl[leftIdx].y = var3;
            leftIdx++;
            // When both sides point at the middle element (i = 0), it is written once; a right
            // index past the end is skipped, which is how even counts end one element short of a
            // full pair.
            if ( lIdx != rIdx && rIdx < ofsTbl.Length ) {
              ofsTbl[leftIdx].x = flipSign*( ofsTbl1[rIdx] + var1 );
              ofsTbl[leftIdx].y = var3;
              leftIdx++;
            }
          }
          break;}
        case FireType.FAR2NEAR_X: {           // Xだけが一定間隔で遠くから近くに配置.
          // Walks the evenly spaced table backwards, so the first bullet gets the last table
          // entry.
          float[] ofsTbl1 = sysHelper.GetOffsetTbl(fireNum, var2-var1);
          ofsTbl = new Vector3[fireNum];
          for(int i = 0; i < fireNum; i++) {
            ofsTbl[i] = Vector3.zero;
            ofsTbl[i].x = flipSign*( ofsTbl1[fireNum - i-1] + var1 );
            ofsTbl[i].y = var3;
          }
          break;}
        case FireType.NEAR2FAR_X: {           // Xだけが一定間隔で近くから遠くに配置(はみ出ない).
          // Uses the evenly spaced table in its own order, plus var1, flipped for the left side.
          float[] ofsTbl1 = sysHelper.GetOffsetTbl(fireNum, var2-var1);
          ofsTbl = new Vector3[fireNum];
          for(int i = 0; i < fireNum; i++) {
            ofsTbl[i] = Vector3.zero;
            ofsTbl[i].x = flipSign*( ofsTbl1[i] + var1 );
            ofsTbl[i].y = var3;
          }
          break;}
        case FireType.VARIANCE: {             // 分散配置(0にあまり飛ばない).
          ofsTbl = new Vector3[fireNum];
          // 表示側がゼロ除算エラーになって強制終了するため.
          if ( (var2-var1) == 0 ) {
            for ( int i = 0; i < fireNum; i++ ) {
              ofsTbl[i] = Vector3.zero;
            }
          } else {
            // Bullet 0 stays at zero offset; the others draw on fireNum - 1 evenly spaced samples
            // over the width ary, centred on mx, the midpoint of var1 and var2.
            float[] ofsTbl1 = sysHelper.GetOffsetTbl(fireNum-1, (var2-var1));
            float ary = (var2-var1);
            float vis = 0;
            float mx = (var2 + var1)*0.5f;

            for (int i = 0; i < fireNum; i++) {
              // 発射中心からのオフセット値.
              ofsTbl[i] = Vector3.zero;
              if ( i == 0 ) {
                continue;
              }
              // 距離情報の変化域化(引くと0～Max、2回の乗算で0付近に集中).
              float dst = (mx - ( ofsTbl1[i-1] + var1 ));
              // The offset from the midpoint is squared, and vis sums these squares so the next
              // loop can turn them into fractions of the total.
              ofsTbl[i].x = dst * dst;
              vis += ofsTbl[i].x;
            }

            {
              float sum = 0;
              for ( int i = 0; i < fireNum; i++ ) {
                if ( i == 0 ) {
                  continue;
                }
                // Fractions are accumulated, so offsets rise steadily and the last one reaches
                // ary. Example with ary 4 and two squared values of 4: vis is 8, the sums are 0.5
                // then 1.0, and the offsets 2 and 4, negated for the left side.
                sum += ofsTbl[i].x / vis;
                // 密度に基づき、オフセット値に変換.
                ofsTbl[i].x = ary * sum * flipSign;
              }
            }
            // 配列シャッフル.
            for (int i = 0; i < fireNum; i++) {
              // Swaps each x with one at a random index, which can be itself, so the zero offset
              // of bullet 0 can also move; y stays 0.
              int n = Random.Range( 0, fireNum );
              float tmp = ofsTbl[i].x;
              ofsTbl[i].x = ofsTbl[n].x;
              ofsTbl[n].x = tmp;
            }
          }
          break;}
        case FireType.ARROUND_X_RANDOM_Y: {   // 中心を±Var01 ランダム補正.
          ofsTbl = new Vector3[fireNum];
          // Neither axis is flipped for the left side in this case. x centres on var1 with
          // alternating steps, and y is var3 plus a random table whose first entry is half its
          // range.
          float[] ofsTbl1 = GetOffsetCenterArroundTbl(fireNum, (var2-var1));
          float[] ofsTbl2 = GetOffsetCenterRandomTbl(fireNum, (var4-var3));
          for(int i = 0; i < fireNum; i++) {
            ofsTbl[i].x = var1 + ofsTbl1[i];
            ofsTbl[i].y = var3 + ofsTbl2[i];
          }
          break;}
        case FireType.RANDOM_XY_RANDOM: {     // ランダム補正.
          ofsTbl = new Vector3[fireNum];
          // The x table gets 4 to 8 more entries than fireNum and only the first fireNum are used.
          // Random.Range(1, 2) on ints returns 1, so the y table has 2 entries and y alternates:
          // fireNum 3 uses y entries 0, 1, 0.
          float[] ofsTbl1 = sysHelper.GetRandomOffsetTbl(fireNum + Random.Range(4,9), (var2-var1));
          float[] ofsTbl2 = sysHelper.GetRandomOffsetTbl(Random.Range(1,2)*2, (var4-var3));
          int ySpan = Mathf.Min(ofsTbl2.Length, fireNum);
          for(int i = 0; i < fireNum; i++) {
            ofsTbl[i].x = var1 + ofsTbl1[i];
            int y = i % ySpan;
            ofsTbl[i].y = var3 + ofsTbl2[y];
          }
          break;}
        case FireType.CIRCLE: {               // 半径Var0の円状に生成.
          ofsTbl = new Vector3[fireNum];
          // Spreads bullets evenly over a full turn, starting at var2 degrees with radius var1.
          // Since x uses sin and y uses cos, angle 0 points up: fireNum 4, var2 0, var1 2 gives
          // (0,2), (2,0), (0,-2), (-2,0), with x negated on the left side.
          float step = (360.0f / (float)fireNum) * Mathf.Deg2Rad;   // 角度を分割した際に間隔値.
          float rad = var2*Mathf.Deg2Rad;                           // 円状配置を開始する角度.
          for(int i = 0; i < fireNum; i++) {
            float ang = (i*step)+rad;                         // 角度を算出.
            Vector3 ofs = Vector3.zero;
            ofs.x = flipSign * Mathf.Sin(ang) * var1;         // 半径.
            ofs.y = Mathf.Cos(ang) * var1;
            ofs.z = 0;
            ofsTbl[i] = ofs;
          }
          break;}
        }

        // Null for the unhandled types, so callers must allow for a missing table.
        return ofsTbl;
      }

      /// <summary>
      /// Uses short keys (projId, dmgRate, fireVal1 and so on) that Decode must match; heritateAtc
      /// is written only when true.
      /// </summary>
      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField( "projId", projectileId );
        json.AddField( "dmgRate", damageRate );
        json.AddField( "delay", fireDelay );
        json.AddField( "fireType", (int)fireType );
        json.AddField( "fireVal1", var1 );
        json.AddField( "fireVal2", var2 );
        json.AddField( "fireVal3", var3 );
        json.AddField( "fireVal4", var4 );
        json.AddField( "dstDir", (int)dstDir );
        json.AddField( "dstVal1", dstValue1 );
        json.AddField( "dstVal2", dstValue2 );
        json.AddField( "dstVal3", dstValue3 );
        json.AddField( "fireNum", fireNum );
        json.AddField( "projectileIdNum", projectileIdNum );
        if ( heritateParentAttach ) {
          json.AddField( "heritateAtc", heritateParentAttach );
        }
        return json;
      }

      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        // A missing key falls back to the stated default, so an entry lacking projId or fireNum
        // decodes as a disabled generator.
        projectileId = json.GetFieldLong( "projId", 0 );
        damageRate = json.GetFieldFloat( "dmgRate", 1.0f );
        fireDelay = json.GetFieldFloat( "delay", 0.0f );
        fireType = (FireType)json.GetFieldInt( "fireType", (int)FireType.NONE );
        var1 = json.GetFieldFloat( "fireVal1", 0.0f );
        var2 = json.GetFieldFloat( "fireVal2", 0.0f );
        var3 = json.GetFieldFloat( "fireVal3", 0.0f );
        var4 = json.GetFieldFloat( "fireVal4", 0.0f );
        dstDir = (DstDirection)json.GetFieldInt( "dstDir", (int)DstDirection.NONE );
        dstValue1 = json.GetFieldFloat( "dstVal1", 0.0f );
        dstValue2 = json.GetFieldFloat( "dstVal2", 0.0f );
        dstValue3 = json.GetFieldString( "dstVal3", string.Empty );
        fireNum = json.GetFieldInt( "fireNum", 0 );
        projectileIdNum = json.GetFieldInt( "projectileIdNum", 0 );
        heritateParentAttach = json.GetFieldBool( "heritateAtc", false );
        return true;
      }

      /// <summary>
      /// Fixed order of fifteen values with no enable gate; BinaryDecode reads the same sequence,
      /// so both must change together.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteInt64( projectileId );
        writer.WriteSingle( damageRate );
        writer.WriteSingle( fireDelay );
        writer.WriteInt32( (int)fireType );
        writer.WriteSingle( var1 );
        writer.WriteSingle( var2 );
        writer.WriteSingle( var3 );
        writer.WriteSingle( var4 );
        writer.WriteInt32( (int)dstDir );
        writer.WriteSingle( dstValue1 );
        writer.WriteSingle( dstValue2 );
        writer.WriteString( dstValue3 );
        writer.WriteInt32( fireNum );
        writer.WriteInt32( projectileIdNum );
        writer.WriteBool( heritateParentAttach );
      }

      public void BinaryDecode( ArrayUtil.Reader reader ) {
        projectileId = reader.ReadInt64();
        damageRate = reader.ReadSingle();
        fireDelay = reader.ReadSingle();
        fireType = (FireType)reader.ReadInt32();
        var1 = reader.ReadSingle();
        var2 = reader.ReadSingle();
        var3 = reader.ReadSingle();
        var4 = reader.ReadSingle();
        dstDir = (DstDirection)reader.ReadInt32();
        dstValue1 = reader.ReadSingle();
        dstValue2 = reader.ReadSingle();
        dstValue3 = reader.ReadString();
        fireNum = reader.ReadInt32();
        projectileIdNum = reader.ReadInt32();
        heritateParentAttach = reader.ReadBool();
      }

      /// <summary>
      /// Slot 0 is the centre, range / 2. Each later slot steps by baseValue, with alternating
      /// sign, from the slot two before it (slot 1 from slot 0), plus jitter within a quarter step.
      /// Example numMax 4, range 8, first sign +: 4, ~6, ~2, ~8.
      /// </summary>
      public float[] GetOffsetCenterArroundTbl(int numMax, float range) {
        float[] tbl = new float[numMax];
        float baseValue = numMax > 0 ? range/numMax : range;
        // The first step's direction is picked at random from the parity of a 0..99 roll, then
        // flips after every slot.
        int offsetSign = (Random.Range(0,100)%2==0?1:-1);
        float dif = baseValue * 0.25f;
        for (int i = 0; i < numMax; i++) {
          if ( i == 0 ) {
            tbl[i] = range*0.5f;
          } else {
            int bwd = i < 2 ? 0 : i - 2;
            tbl[i] = tbl[bwd] + (baseValue*offsetSign) + Random.Range(-dif,dif);
            offsetSign*=-1;
          }
        }
        return tbl;
      }
      public float[] GetOffsetCenterRandomTbl(int numMax, float range) {
        // Draws 3 to 5 more random values than requested, moves the original first value to a
        // random slot (a no-op when that slot is 0), and puts range / 2 in slot 0. The result is
        // longer than numMax, and callers read the first numMax entries.
        int numMaxForRnd = numMax+Random.Range(3,6);
        float[] tbl = sysHelper.GetRandomOffsetTbl(numMaxForRnd, range);
        int rndIdx = Random.Range(0,numMaxForRnd);
        tbl[rndIdx] = tbl[0];
        tbl[0] = range*0.5f;
        return tbl;
      }
    };

    ///------------------------------------------------------------.
    /// <summary>
    /// 演出設定.
    /// </summary>
    public class Shake {
      /// <summary>
      /// Number of parallel shake slots; every array below is indexed by slot and sized by it.
      /// </summary>
      public const int PARAM_NUM = 3;
      /// <summary>
      /// A default Shake has no direction in any slot, so IsEnable is false and JSON encoding
      /// leaves it out.
      /// </summary>
      public Shake() : this(Direction.NONE) { }

      public enum Direction {
        NONE = 0,
        DIR_X = 1,
        DIR_Y = 2,
        DIR_XY = 3,
      }

      public sysShaker.Type[] shakeType = new sysShaker.Type[PARAM_NUM];
      public Direction[] direction = new Direction[PARAM_NUM];
      public float[] duration = new float[PARAM_NUM];
      public float[] power = new float[PARAM_NUM];
      public float[] hold = new float[PARAM_NUM];

      /// <summary>
      /// The slots get consecutive sysShaker.Type values starting at SHAKE_HERIZONTAL, so the
      /// result depends on that enum's order.
      /// </summary>
      public Shake(Direction dirc) {
        for ( int i = 0; i < PARAM_NUM; i++ ) {
          shakeType[i] = sysShaker.Type.SHAKE_HERIZONTAL + i;
          direction[i] = dirc;
        }
      }

      /// <summary>
      /// True when at least one slot has a direction; shake types and powers are ignored here.
      /// </summary>
      public bool IsEnable() {
        for ( int i = 0; i < PARAM_NUM; i++ ) {
          if ( direction[i] != Direction.NONE ) {
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// Issues one camera request per slot whose direction is set, putting power on x, y or both
      /// axes to match; each request gets its own Random.Range integer as its second argument.
      /// </summary>
      public void CameraShake() {
        for ( int i = 0; i < PARAM_NUM; i++ ) {
          switch(direction[i]) {
          case Direction.DIR_X:
            appCameraOperator.instance.RequestShakeX( shakeType[i], Random.Range(-65535, 65535), duration[i], new Vector3(power[i],0.0f,0.0f), hold[i] );
            break;
          case Direction.DIR_Y:
            appCameraOperator.instance.RequestShakeY( shakeType[i], Random.Range(-65535, 65535), duration[i], new Vector3(0.0f,power[i],0.0f), hold[i] );
            break;
          case Direction.DIR_XY:
            appCameraOperator.instance.RequestShake( shakeType[i], Random.Range(-65535, 65535), duration[i], new Vector3(power[i],power[i],0.0f), Vector3.up + Vector3.right, hold[i] );
            break;
          default:
            break;
          }
        }
      }

      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        for ( int i = 0; i < PARAM_NUM; i++ ) {
          // Two-digit suffixes give keys such as "duration00" and "power02"; Decode builds the
          // same keys.
          string key = i.ToString("00");
          json.AddField( "shakeType" + key, (int)shakeType[i] );
          json.AddField( "direction" + key, (int)direction[i] );
          json.AddField( "duration" + key, duration[i] );
          json.AddField( "power" + key, power[i] );
          json.AddField( "hold" + key, hold[i] );
        }
        return json;
      }

      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        for ( int i = 0; i < PARAM_NUM; i++ ) {
          string key = i.ToString("00");
          // A missing shake type becomes SHAKE_VERTICAL, unlike the constructor's consecutive
          // types, and a missing hold becomes 1.0.
          direction[i] = (Direction)json.GetFieldInt( "direction" + key, (int)Direction.NONE );
          shakeType[i] = (sysShaker.Type)json.GetFieldInt( "shakeType" + key, (int)sysShaker.Type.SHAKE_VERTICAL );
          duration[i] = json.GetFieldFloat( "duration" + key, 0.0f );
          power[i] = json.GetFieldFloat( "power" + key, 0.0f );
          hold[i] = json.GetFieldFloat( "hold" + key, 1.0f );
        }
        return true;
      }

      /// <summary>
      /// All three slots are written with five values each and no enable gate, so the reader takes
      /// them at fixed positions.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        for ( int i = 0; i < PARAM_NUM; i++ ) {
          writer.WriteInt32( (int)shakeType[i] );
          writer.WriteInt32( (int)direction[i] );
          writer.WriteSingle( duration[i] );
          writer.WriteSingle( power[i] );
          writer.WriteSingle( hold[i] );
        }
      }

      public void BinaryDecode( ArrayUtil.Reader reader ) {
        for ( int i = 0; i < PARAM_NUM; i++ ) {
          shakeType[i] = (sysShaker.Type)reader.ReadInt32();
          direction[i] = (Direction)reader.ReadInt32();
          duration[i] = reader.ReadSingle();
          power[i] = reader.ReadSingle();
          hold[i] = reader.ReadSingle();
        }
      }
    };

    /// <summary>
    /// 継承用エフェクト設定.
    /// </summary>
    public class Effect {
      /// <summary>
      /// Effect name; an empty or null value marks the slot unused, which also decides whether the
      /// binary form carries the remaining fields.
      /// </summary>
      public string effect;
      public Vector3 offset;
      public Vector3 scale;
      public float scaleTime;
      public sysUtil.RenderQueue renderQueue;

      public Effect() : this( string.Empty ) { }
      
      public Effect(string id) {
        effect = id;
      }

      public bool IsEnable() {
        return !string.IsNullOrEmpty( effect );
      }

      public EffectAttachType attachType;
      public string[] attrEffect;

      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField("effect", effect);
        json.AddField("offset", offset);
        json.AddField("scale", scale);
        json.AddField("scaleTime", scaleTime);
        json.AddField("renderQ", (int)renderQueue);
        json.AddField("attachType", (int)attachType);
        // Empty entries become empty JSON objects so the rest keep their positions; the array is
        // left out when no entry has a name.
        if ( attrEffect != null && attrEffect.Length > 0 ) {
          bool isSet = false;
          sysJson attrs = new sysJson( sysJson.Type.ARRAY );
          for ( int i = 0; i < attrEffect.Length; i++ ) {
            if ( !string.IsNullOrEmpty( attrEffect[i] ) ) {
              attrs.Add( attrEffect[i] );
              isSet = true;
            } else {
              attrs.Add( new sysJson( sysJson.Type.OBJECT ) );
            }
          }
          if ( isSet ) {
            json.AddField("attrEffect", attrs );
          }
        }
        return json;
      }

      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        // A missing "scale" becomes Vector3.one; the other fields fall back to GetField defaults.
        effect = json.GetFieldString("effect");
        offset = json.GetFieldVector3("offset");
        scale = json.GetFieldVector3("scale", Vector3.one);
        scaleTime = json.GetFieldFloat("scaleTime");
        renderQueue = (sysUtil.RenderQueue)json.GetFieldInt("renderQ");
        attachType = (EffectAttachType)json.GetFieldInt("attachType");
        if ( json.HasField("attrEffect") ) {
          sysJson attrs = json.GetField("attrEffect");
          if ( attrs != null && attrs.count > 0 ) {
            sysJson[] props = attrs.ToArray();
            // Sized to one less than AttrType.MAX, so slot i belongs to attribute i + 1, the same
            // mapping GetSoundId uses for sounds. Extra JSON entries are dropped and missing ones
            // become empty.
            attrEffect = new string[(int)appCommonParam.AttrType.MAX - 1];
            for ( int i = 0; i < attrEffect.Length; i++ ) {
              sysJson prop = i < props.Length ? props[i] : null;
              attrEffect[i] = string.Empty;
              if ( prop != null ) {
                attrEffect[i] = prop.str;
              }
            }
          }
        }
        return true;
      }

      /// <summary>
      /// The name always comes first; the remaining fields and the length-prefixed attribute list
      /// follow only when the name is set, with a 0 length for a null list.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteString(effect);
        if ( IsEnable() ) {
          writer.WriteVector3(offset);
          writer.WriteVector3(scale);
          writer.WriteSingle(scaleTime);
          writer.WriteInt32((int)renderQueue);
          writer.WriteInt32((int)attachType);
          if ( attrEffect != null ) {
            writer.WriteInt32( attrEffect.Length );
            for ( int i = 0; i < attrEffect.Length; i++ ) {
              writer.WriteString( attrEffect[i]  );
            }
          } else {
            writer.WriteInt32( 0 );
          }
        }
      }

      public void BinaryDecode( ArrayUtil.Reader reader ) {
        effect = reader.ReadString();
        // IsEnable is tested on the name just read, which matches the writer's gate. A length of 0
        // leaves attrEffect as it was.
        if ( IsEnable() ) {
          offset = reader.ReadVector3();
          scale = reader.ReadVector3();
          scaleTime = reader.ReadSingle();
          renderQueue = (sysUtil.RenderQueue)reader.ReadInt32();
          attachType = (EffectAttachType)reader.ReadInt32();
          int len = reader.ReadInt32();
          if ( len > 0 ) {
            attrEffect = new string[len];
            for ( int i = 0; i < attrEffect.Length; i++ ) {
              attrEffect[i] = reader.ReadString();
            }
          }
        }
      }
    };
    ///------------------------------------------------------------.
    /// <summary>
    /// 継承用リソース設定.
    /// </summary>
    public class ResourceParam {
      public ResourceParam() : this( ResourceType.None ) { }
      /// <summary>
      /// A new ResourceParam is unused (type None), with render priority FRONT, no attachment and
      /// an empty resource name.
      /// </summary>
      public ResourceParam(ResourceType type) {
        resType = type;
        effectPriority = sysUtil.RenderQueue.FRONT;
        effectAttach = EffectAttachType.NONE;
        resName = string.Empty;
        isHaveAnm = false;
        attrModel = null;
      }

      public ResourceType resType;
      public sysUtil.RenderQueue effectPriority;
      public EffectAttachType effectAttach;
      public string resName;
      public bool isHaveAnm;
      public string rotateTarget;
      public float rotateSpeed;
      public float baseSpeed;
      public Vector3 scale;
      public float scaleTime;
      public string[] attrModel;

      public bool IsEnable() {
        return ( resType != ResourceType.None );
      }
      
      /// <summary>
      /// A non-empty rotateTarget switches on the rotation fields in JSON.
      /// </summary>
      public bool IsEnableRotate() {
        return !string.IsNullOrEmpty( rotateTarget );
      }

      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField( "resourceType", (int)resType );
        json.AddField( "effectPri", (int)effectPriority );
        json.AddField( "effectAttach", (int)effectAttach );
        json.AddField( "resource", resName );
        // haveAnm is written only when true, and the rotation trio only when a rotation target is
        // set; Decode reads the trio under the same condition.
        if(isHaveAnm != false) {
          json.AddField( "haveAnm", isHaveAnm );
        }
        if ( IsEnableRotate() ) {
          json.AddField( "rotTarget", rotateTarget );
          json.AddField( "rotSpd", rotateSpeed );
          json.AddField( "baseSpd", baseSpeed );
        }
        json.AddField( "scale", scale );
        json.AddField( "scaleTime", scaleTime );
        if ( attrModel != null && attrModel.Length > 0 ) {
          bool isSet = false;
          sysJson attrs = new sysJson( sysJson.Type.ARRAY );
          for ( int i = 0; i < attrModel.Length; i++ ) {
            if ( !string.IsNullOrEmpty( attrModel[i] ) ) {
              attrs.Add( attrModel[i] );
              isSet = true;
            } else {
              attrs.Add( new sysJson( sysJson.Type.OBJECT ) );
            }
          }
          if ( isSet ) {
            json.AddField("attrModel", attrs );
          }
        }
        return json;
      }

      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        resType = (ResourceType)json.GetFieldInt( "resourceType", (int)ResourceType.None );
        effectPriority = (sysUtil.RenderQueue)json.GetFieldInt( "effectPri", (int)sysUtil.RenderQueue.FRONT );
        effectAttach = (EffectAttachType)json.GetFieldInt( "effectAttach", (int)EffectAttachType.NONE );
        resName = json.GetFieldString( "resource" );
        isHaveAnm = json.GetFieldBool( "haveAnm" );
        rotateTarget = json.GetFieldString( "rotTarget" );
        // Without a rotation target, rotateSpeed and baseSpeed keep whatever they held before this
        // call.
        if ( IsEnableRotate() ) {
          rotateSpeed = json.GetFieldFloat( "rotSpd" );
          baseSpeed = json.GetFieldFloat( "baseSpd" );
        }
        scale = json.GetFieldVector3( "scale", Vector3.one );
        scaleTime = json.GetFieldFloat( "scaleTime" );
        if ( json.HasField("attrModel") ) {
          sysJson attrs = json.GetField("attrModel");
          if ( attrs != null && attrs.count > 0 ) {
            sysJson[] props = attrs.ToArray();
            // Same attribute-slot layout as Effect.attrEffect: one less than AttrType.MAX, slot i
            // for attribute i + 1.
            attrModel = new string[(int)appCommonParam.AttrType.MAX - 1];
            for ( int i = 0; i < attrModel.Length; i++ ) {
              sysJson prop = i < props.Length ? props[i] : null;
              attrModel[i] = string.Empty;
              if ( prop != null ) {
                attrModel[i] = prop.str;
              }
            }
          }
        }
        return true;
      }

      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteInt32( (int)resType );
        // The type always comes first and the rest only for a used slot; inside, the rotation
        // fields are written whether or not a target is set.
        if ( resType != ResourceType.None ) {
          writer.WriteInt32( (int)effectPriority );
          writer.WriteInt32( (int)effectAttach );
          writer.WriteString( resName );
          writer.WriteBool( isHaveAnm );
          writer.WriteString( rotateTarget );
          writer.WriteSingle( rotateSpeed );
          writer.WriteSingle( baseSpeed );
          writer.WriteVector3( scale );
          writer.WriteSingle( scaleTime );
          if ( attrModel != null ) {
            writer.WriteInt32( attrModel.Length );
            for ( int i = 0; i < attrModel.Length; i++ ) {
              writer.WriteString( attrModel[i]  );
            }
          } else {
            writer.WriteInt32( 0 );
          }
        }
      }

      public void BinaryDecode( ArrayUtil.Reader reader ) {
        resType = (ResourceType)reader.ReadInt32();
        if ( resType != ResourceType.None ) {
          effectPriority = (sysUtil.RenderQueue)reader.ReadInt32();
          effectAttach = (EffectAttachType)reader.ReadInt32();
          resName = reader.ReadString();
          isHaveAnm = reader.ReadBool();
          rotateTarget = reader.ReadString();
          rotateSpeed = reader.ReadSingle();
          baseSpeed = reader.ReadSingle();
          scale = reader.ReadVector3();
          scaleTime = reader.ReadSingle();
          // The attribute list is length-prefixed; a length of 0 leaves attrModel as it was.
          int len = reader.ReadInt32();
          if ( len > 0 ) {
            attrModel = new string[len];
            for ( int i = 0; i < attrModel.Length; i++ ) {
              attrModel[i] = reader.ReadString();
            }
          }
        }
      }
    };

    ///------------------------------------------------------------.
    /// <summary>
    /// 当たり判定設定.
    /// </summary>
    public class ColliderParam {
      public ColliderParam() : this(ColliderType.None) { }
      /// <summary>
      /// A new collider is unused (None), with isEnableStart false.
      /// </summary>
      public ColliderParam(ColliderType type) {
        colType = type;
        isEnableStart = false;
      }
      public ColliderType colType;
      public bool isEnableStart;
      public bool isOBB;
      public bool isRotFix;

      public bool IsEnable() {
        return ( colType != ColliderType.None );
      }

      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField( "colType", (int)colType );
        json.AddField( "enable", isEnableStart );
        // The "OBB" key appears only when true; Decode gives a missing key false.
        if ( isOBB ) {
          json.AddField( "OBB", isOBB );
        }
        json.AddField( "rotFix", isRotFix );
        return json;
      }

      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        colType = (ColliderType)json.GetFieldInt( "colType", (int)ColliderType.None );
        isEnableStart = json.GetFieldBool( "enable" );
        isOBB = json.GetFieldBool( "OBB" );
        isRotFix = json.GetFieldBool( "rotFix" );
        return true;
      }

      /// <summary>
      /// Only the type for unused colliders; otherwise three flags follow in a fixed order that
      /// BinaryDecode matches.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteInt32( (int)colType );
        if ( IsEnable() ) {
          writer.WriteBool( isEnableStart );
          writer.WriteBool( isOBB );
          writer.WriteBool( isRotFix );
        }
      }

      public void BinaryDecode( ArrayUtil.Reader reader ) {
        colType = (ColliderType)reader.ReadInt32();
        if ( IsEnable() ) {
          isEnableStart = reader.ReadBool();
          isOBB = reader.ReadBool();
          isRotFix = reader.ReadBool();
        }
      }
    };

    ///------------------------------------------------------------.
    /// <summary>
    /// アクションの詳細パラメータ.
    /// </summary>
    public class ActionParamData {
      /// <summary>
      /// Three animation slots; JSON keys animation0 to animation2 appear only for slots with a
      /// resource name.
      /// </summary>
      public AnimationParam[] animation = new AnimationParam[]{
        new AnimationParam(), new AnimationParam(), new AnimationParam()
      };
      /// <summary>
      /// Three hit slots, always written to JSON as hit0 to hit2, enabled or not.
      /// </summary>
      public HitParam[] hit = new HitParam[]{
        new HitParam(), new HitParam(), new HitParam()
      };
      public BasicParam basicParam = new BasicParam();
      public HomingParam homingParam = new HomingParam();
      public EventParam eventParam = new EventParam();
      public SoundParam sound = new SoundParam();
      public AttackParam attack = new AttackParam();
      /// <summary>
      /// Eight tween slots and four generic parameters, each written to JSON under an indexed key
      /// only when enabled.
      /// </summary>
      public TweenParam[] tween = new TweenParam[]{
        new TweenParam(), new TweenParam(), new TweenParam(), new TweenParam(),
        new TweenParam(), new TweenParam(), new TweenParam(), new TweenParam()
      };
      public GenericParam[] genericParam = new GenericParam[]{
        new GenericParam(), new GenericParam(), new GenericParam(), new GenericParam()
      };

      public ActionParamData() {
      }

      // 表示用名称.
      public static string[] ConvertHomingType = new string[]{
        "なし", "デフォルト"
      };
      /// <summary>
      /// Display labels in the same order as TweenDataType, 16 names for its 16 values, so the enum
      /// value can serve as the index.
      /// </summary>
      public static string[] ConvertTweenDataType = new string[]{
        "なし", "ColorR", "ColorG", "ColorB", "ColorA", "ColorRGB",
        "PositionX", "PositionY", "PositionZ",
        "RotationX", "RotationY", "RotationZ",
        "ScaleX", "ScaleY", "ScaleZ", "ScaleXYZ"
      };

      /// <summary>
      /// Hits, basicParam, eventParam and attack are always written; animations, homing, sound,
      /// tweens and generic parameters only when enabled.
      /// </summary>
      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        for ( int i = 0; i < animation.Length; i++ ) {
          if ( animation[i].IsEnable() ) {
            json.AddField( "animation" + i, animation[i].Encode() );
          }
        }
        for ( int i = 0; i < hit.Length; i++ ) {
          json.AddField( "hit" + i, hit[i].Encode() );
        }
        json.AddField( "basicParam", basicParam.Encode() );
        if ( homingParam.IsEnable() ) {
          json.AddField( "homingParam", homingParam.Encode() );
        }
        json.AddField( "eventParam", eventParam.Encode() );
        if ( sound.IsEnable() ) {
          json.AddField( "sound", sound.Encode() );
        }
        json.AddField( "attack", attack.Encode() );
        for ( int i = 0; i < tween.Length; i++ ) {
          if ( tween[i].IsEnable() ) {
            json.AddField( "tween" + i, tween[i].Encode() );
          }
        }
        for ( int i = 0; i < genericParam.Length; i++ ) {
          if ( genericParam[i].IsEnable() ) {
            json.AddField( "genericParam" + i, genericParam[i].Encode() );
          }
        }
        return json;
      }

      /// <summary>
      /// Every slot is looked up by its indexed key; missing keys arrive as null and leave that
      /// part as constructed.
      /// </summary>
      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        for ( int i = 0; i < animation.Length; i++ ) {
          animation[i].Decode( json.GetField( "animation" + i ) );
        }
        for ( int i = 0; i < hit.Length; i++ ) {
          hit[i].Decode( json.GetField( "hit" + i ) );
        }
        basicParam.Decode( json.GetField( "basicParam" ) );
        homingParam.Decode( json.GetField( "homingParam" ) );
        eventParam.Decode( json.GetField( "eventParam" ) );
        sound.Decode( json.GetField( "sound" ) );
        attack.Decode( json.GetField( "attack" ) );
        for ( int i = 0; i < tween.Length; i++ ) {
          tween[i].Decode( json.GetField( "tween" + i ) );
        }
        for ( int i = 0; i < genericParam.Length; i++ ) {
          genericParam[i].Decode( json.GetField( "genericParam" + i ) );
        }
        return true;
      }

      /// <summary>
      /// Every part is written in a fixed order, each with its own internal gating, and
      /// BinaryDecode reads them in the same order.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        for ( int i = 0; i < animation.Length; i++ ) {
          animation[i].BinaryEncode( writer );
        }
        for ( int i = 0; i < hit.Length; i++ ) {
          hit[i].BinaryEncode( writer );
        }
        basicParam.BinaryEncode( writer );
        homingParam.BinaryEncode( writer );
        eventParam.BinaryEncode( writer );
        sound.BinaryEncode( writer );
        attack.BinaryEncode( writer );
        for ( int i = 0; i < tween.Length; i++ ) {
          tween[i].BinaryEncode( writer );
        }
        for ( int i = 0; i < genericParam.Length; i++ ) {
          genericParam[i].BinaryEncode( writer );
        }
      }

      public void BinaryDecode( ArrayUtil.Reader reader ) {
        for ( int i = 0; i < animation.Length; i++ ) {
          animation[i].BinaryDecode( reader );
        }
        for ( int i = 0; i < hit.Length; i++ ) {
          hit[i].BinaryDecode( reader );
        }
        basicParam.BinaryDecode( reader );
        homingParam.BinaryDecode( reader );
        eventParam.BinaryDecode( reader );
        sound.BinaryDecode( reader );
        attack.BinaryDecode( reader );
        for ( int i = 0; i < tween.Length; i++ ) {
          tween[i].BinaryDecode( reader );
        }
        for ( int i = 0; i < genericParam.Length; i++ ) {
          genericParam[i].BinaryDecode( reader );
        }
      }

      /// <summary>
      /// アニメーション設定.
      /// </summary>
      public class AnimationParam {
        public string resource;
        public bool loop;

        public AnimationParam( string res, bool lp ) {
          resource = res;
          loop = lp;
        }
        public AnimationParam() : this( string.Empty, false ) { }

        /// <summary>
        /// A non-empty resource name marks the slot used and decides whether the loop flag follows
        /// in binary.
        /// </summary>
        public bool IsEnable() {
          return !string.IsNullOrEmpty( resource );
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "resource", resource );
          json.AddField( "loop", loop );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          resource = json.GetFieldString( "resource", string.Empty );
          loop = json.GetFieldBool( "loop", false );
          return true;
        }

        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteString( resource );
          if ( IsEnable() ) {
            writer.WriteBool( loop );
          }
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          resource = reader.ReadString();
          if ( IsEnable() ) {
            loop = reader.ReadBool();
          }
        }
      }

      /// <summary>
      /// ヒット設定.
      /// </summary>
      public class HitParam {
        /// <summary>
        /// Radius is a per-axis Vector3; Decode defaults it to Vector3.one and multiHitCount to 1
        /// when keys are missing.
        /// </summary>
        public Vector3 radius;
        public Vector3 offset;
        public int multiHitCount;
        public float multiHitWait;
        public bool hitObject;
        public bool hitChara;

        public HitParam() {
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "radius", radius );
          json.AddField( "offset", offset );
          json.AddField( "multiHitCount", multiHitCount );
          json.AddField( "multiHitWait", multiHitWait );
          json.AddField( "hitObject", hitObject );
          json.AddField( "hitChara", hitChara );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          radius = json.GetFieldVector3( "radius", Vector3.one );
          offset = json.GetFieldVector3( "offset", Vector3.zero );
          multiHitCount = json.GetFieldInt( "multiHitCount", 1 );
          multiHitWait = json.GetFieldFloat( "multiHitWait", 0.0f );
          hitObject = json.GetFieldBool( "hitObject", false );
          hitChara = json.GetFieldBool( "hitChara", false );
          return true;
        }

        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteVector3( radius );
          writer.WriteVector3( offset );
          writer.WriteInt32( multiHitCount );
          writer.WriteSingle( multiHitWait );
          writer.WriteBool( hitObject );
          writer.WriteBool( hitChara );
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          radius = reader.ReadVector3();
          offset = reader.ReadVector3();
          multiHitCount = reader.ReadInt32();
          multiHitWait = reader.ReadSingle();
          hitObject = reader.ReadBool();
          hitChara = reader.ReadBool();
        }
      }

      /// <summary>
      /// 基本設定.
      /// </summary>
      public class BasicParam {
        public float startVelocity;
        public float additionalSpeed;
        public float brakeRate;
        public float gravityRate;
        public bool isOverrideStartVel;
        public bool isOverrideDirection;
        public bool isCalcDircCurrentPos;
        public Vector3 targetOffsetMin;
        public Vector3 targetOffsetMax;
        public appProjectile.UITypes uiType;
        public Vector3 uiOffset;
        /// <summary>
        /// timeScale and slowScale start at 1.0 in a new object and also default to 1.0 in Decode.
        /// </summary>
        public float timeScale = 1.0f;
        public float slowScale = 1.0f;

        public BasicParam() {
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "startVelocity", startVelocity );
          json.AddField( "timeScale", timeScale );
          json.AddField( "slowScale", slowScale );
          json.AddField( "additionalSpeed", additionalSpeed );
          json.AddField( "brakeRate", brakeRate );
          json.AddField( "gravityRate", gravityRate );
          json.AddField( "overRideSVel", isOverrideStartVel );
          json.AddField( "overrideDir", isOverrideDirection );
          // calcDircNowPos is written only when true; Decode yields false when it is absent.
          if ( isCalcDircCurrentPos ) {
            json.AddField( "calcDircNowPos", isCalcDircCurrentPos );
          }
          json.AddField( "targetOffsetMin", targetOffsetMin );
          json.AddField( "targetOffsetMax", targetOffsetMax );
          json.AddField( "uiType", (int)uiType );
          json.AddField( "uiOffset", uiOffset );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          startVelocity = json.GetFieldFloat( "startVelocity", 0.0f );
          timeScale = json.GetFieldFloat( "timeScale", 1.0f );
          slowScale = json.GetFieldFloat( "slowScale", 1.0f );
          // Missing keys take these defaults (additionalSpeed 1.0, brakeRate 0.5, gravityRate
          // 1.0), while a BasicParam that is never decoded keeps 0 in those fields.
          additionalSpeed = json.GetFieldFloat( "additionalSpeed", 1.0f );
          brakeRate = json.GetFieldFloat( "brakeRate", 0.5f );
          gravityRate = json.GetFieldFloat( "gravityRate", 1.0f );
          isOverrideStartVel = json.GetFieldBool( "overRideSVel", false );
          isOverrideDirection = json.GetFieldBool( "overrideDir", false );
          isCalcDircCurrentPos = json.GetFieldBool( "calcDircNowPos", false );
          targetOffsetMin = json.GetFieldVector3( "targetOffsetMin", Vector3.zero );
          targetOffsetMax = json.GetFieldVector3( "targetOffsetMax", Vector3.zero );
          uiType = (appProjectile.UITypes)json.GetFieldInt( "uiType", 0 );
          uiOffset = json.GetFieldVector3( "uiOffset", Vector3.zero );
          return true;
        }

        /// <summary>
        /// Thirteen values in a fixed order with no gate; BinaryDecode reads the same order.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteSingle( startVelocity );
          writer.WriteSingle( timeScale );
          writer.WriteSingle( slowScale );
          writer.WriteSingle( additionalSpeed );
          writer.WriteSingle( brakeRate );
          writer.WriteSingle( gravityRate );
          writer.WriteBool( isOverrideStartVel );
          writer.WriteBool( isOverrideDirection );
          writer.WriteBool( isCalcDircCurrentPos );
          writer.WriteVector3( targetOffsetMin );
          writer.WriteVector3( targetOffsetMax );
          writer.WriteInt32( (int)uiType );
          writer.WriteVector3( uiOffset );
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          startVelocity = reader.ReadSingle();
          timeScale = reader.ReadSingle();
          slowScale = reader.ReadSingle();
          additionalSpeed = reader.ReadSingle();
          brakeRate = reader.ReadSingle();
          gravityRate = reader.ReadSingle();
          isOverrideStartVel = reader.ReadBool();
          isOverrideDirection = reader.ReadBool();
          isCalcDircCurrentPos = reader.ReadBool();
          targetOffsetMin = reader.ReadVector3();
          targetOffsetMax = reader.ReadVector3();
          uiType = (appProjectile.UITypes)reader.ReadInt32();
          uiOffset = reader.ReadVector3();
        }
      }

      /// <summary>
      /// 追尾設定.
      /// </summary>
      public class HomingParam {
        public HomingType homingType;
        public float homingHorizonal;
        public float homingVertical;
        public string homingTarget;
        public bool homingTargetUpdate;
        public Vector3 homingOffset;
        public float homingViewRange;

        /// <summary>
        /// A new HomingParam is disabled; ActionParam.haveHoming and Data.haveHoming rely on that.
        /// </summary>
        public HomingParam() {
          homingType = HomingType.None;
        }

        public bool IsEnable() {
          return ( homingType != HomingType.None );
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "type", (int)homingType );
          json.AddField( "horizonal", homingHorizonal );
          json.AddField( "vertical", homingVertical );
          json.AddField( "target", homingTarget );
          json.AddField( "targetUpdate", homingTargetUpdate );
          json.AddField( "offset", homingOffset );
          json.AddField( "view", homingViewRange );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          homingType = (HomingType)json.GetFieldInt( "type", (int)HomingType.None );
          homingHorizonal = json.GetFieldFloat( "horizonal", 0.0f );
          homingVertical = json.GetFieldFloat( "vertical", 0.0f );
          homingTarget = json.GetFieldString( "target", string.Empty );
          homingTargetUpdate = json.GetFieldBool( "targetUpdate", false );
          homingOffset = json.GetFieldVector3( "offset", Vector3.zero );
          homingViewRange = json.GetFieldFloat( "view", 0.0f );
          return true;
        }

        /// <summary>
        /// The type always comes first; the six homing values follow only when homing is on.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( (int)homingType );
          if ( IsEnable() ) {
            writer.WriteSingle( homingHorizonal );
            writer.WriteSingle( homingVertical );
            writer.WriteString( homingTarget );
            writer.WriteBool( homingTargetUpdate );
            writer.WriteVector3( homingOffset );
            writer.WriteSingle( homingViewRange );
          }
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          homingType = (HomingType)reader.ReadInt32();
          if ( IsEnable() ) {
            homingHorizonal = reader.ReadSingle();
            homingVertical = reader.ReadSingle();
            homingTarget = reader.ReadString();
            homingTargetUpdate = reader.ReadBool();
            homingOffset = reader.ReadVector3();
            homingViewRange = reader.ReadSingle();
          }
        }
      }

      /// <summary>
      /// キャラ関連のイベント発火先.
      /// </summary>
      public class EventParamChara {
        public int onHit;
        public int success;
        public int ownerDamage;
        public int failure;
        public int justGuard;
        public int attacked;
        public int ownerDead;
        public int attackEnd;
        public int actNutral;
        public int actRun;
        public int actDash;
        public int actRunReset;
        public int actBackStep;
        public int actAttack;
        public int actChargeAttack;
        public int actCritical;
        public int actCounter;
        public int actDamage;
        public int actNockBack;
        public int actBlow;
        public int actConditionDamage;
        public int actDead;
        public int actAnger;
        public int actDramaStart;
        public int actGuard;
        public int actJump;
        public int actFall;
        public int actUniqueAttack;
        public int actJumpAttack;
        public int actRevive;
        public int actWin;
        public int actAirSwap;
        public int actAirLanding;
        public int actJumpComboAttack;
        public int attackTarget;

        /// <summary>
        /// -1 means unset for every field; IsEnable treats any value of 0 or more as set.
        /// </summary>
        public EventParamChara() {
          onHit = success = ownerDamage = failure = justGuard = attacked = ownerDead = attackEnd
            = actNutral = actRun = actDash = actRunReset = actBackStep = actAttack = actChargeAttack
            = actCritical = actCounter = actDamage = actNockBack = actBlow = actConditionDamage
            = actDead = actAnger = actDramaStart = actGuard = actJump = actFall = actUniqueAttack
            = actJumpAttack = actRevive = actWin = actAirSwap = actAirLanding = actJumpComboAttack
            = attackTarget = -1;
        }

        public bool IsEnable() {
          return onHit >= 0 || success >= 0 || ownerDamage >= 0 || failure >= 0 || justGuard >= 0
            || attacked >= 0 || ownerDead >= 0 || attackEnd >= 0 || actNutral >= 0 || actRun >= 0
            || actDash >= 0 || actRunReset >= 0 || actBackStep >= 0 || actAttack >= 0
            || actChargeAttack >= 0 || actCritical >= 0 || actCounter >= 0 || actDamage >= 0
            || actNockBack >= 0 || actBlow >= 0 || actConditionDamage >= 0 || actDead >= 0
            || actAnger >= 0 || actDramaStart >= 0 || actGuard >= 0 || actJump >= 0 || actFall >= 0
            || actUniqueAttack >= 0 || actJumpAttack >= 0 || actRevive >= 0 || actWin >= 0
            || actAirSwap >= 0 || actAirLanding >= 0 || actJumpComboAttack >= 0 || attackTarget >= 0;
        }

        /// <summary>
        /// All fields are written even when -1, so the JSON carries the full set.
        /// </summary>
        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "onHit", onHit );
          json.AddField( "success", success );
          json.AddField( "ownerDamage", ownerDamage );
          json.AddField( "failure", failure );
          json.AddField( "justGuard", justGuard );
          json.AddField( "attacked", attacked );
          json.AddField( "ownerDead", ownerDead );
          json.AddField( "attackEnd", attackEnd );
          json.AddField( "actNutral", actNutral );
          json.AddField( "actRun", actRun );
          json.AddField( "actDash", actDash );
          json.AddField( "actRunReset", actRunReset );
          json.AddField( "actBackStep", actBackStep );
          json.AddField( "actAttack", actAttack );
          json.AddField( "actChargeAttack", actChargeAttack );
          json.AddField( "actCritical", actCritical );
          json.AddField( "actCounter", actCounter );
          json.AddField( "actDamage", actDamage );
          json.AddField( "actNockBack", actNockBack );
          json.AddField( "actBlow", actBlow );
          json.AddField( "actConditionDamage", actConditionDamage );
          json.AddField( "actDead", actDead );
          json.AddField( "actAnger", actAnger );
          json.AddField( "actDramaStart", actDramaStart );
          json.AddField( "actGuard", actGuard );
          json.AddField( "actJump", actJump );
          json.AddField( "actFall", actFall );
          json.AddField( "actUniqueAttack", actUniqueAttack );
          json.AddField( "actJumpAttack", actJumpAttack );
          json.AddField( "actRevive", actRevive );
          json.AddField( "actWin", actWin );
          json.AddField( "actAirSwap", actAirSwap );
          json.AddField( "actAirLanding", actAirLanding );
          json.AddField( "actJumpComboAttack", actJumpComboAttack );
          json.AddField( "attackTarget", attackTarget );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          onHit = json.GetFieldInt( "onHit", -1 );
          success = json.GetFieldInt( "success", -1 );
          ownerDamage = json.GetFieldInt( "ownerDamage", -1 );
          failure = json.GetFieldInt( "failure", -1 );
          justGuard = json.GetFieldInt( "justGuard", -1 );
          attacked = json.GetFieldInt( "attacked", -1 );
          ownerDead = json.GetFieldInt( "ownerDead", -1 );
          attackEnd = json.GetFieldInt( "attackEnd", -1 );
          actNutral = json.GetFieldInt( "actNutral", -1 );
          actRun = json.GetFieldInt( "actRun", -1 );
          actDash = json.GetFieldInt( "actDash", -1 );
          actRunReset = json.GetFieldInt( "actRunReset", -1 );
          actBackStep = json.GetFieldInt( "actBackStep", -1 );
          actAttack = json.GetFieldInt( "actAttack", -1 );
          actChargeAttack = json.GetFieldInt( "actChargeAttack", -1 );
          actCritical = json.GetFieldInt( "actCritical", -1 );
          actCounter = json.GetFieldInt( "actCounter", -1 );
          actDamage = json.GetFieldInt( "actDamage", -1 );
          actNockBack = json.GetFieldInt( "actNockBack", -1 );
          actBlow = json.GetFieldInt( "actBlow", -1 );
          actConditionDamage = json.GetFieldInt( "actConditionDamage", -1 );
          actDead = json.GetFieldInt( "actDead", -1 );
          actAnger = json.GetFieldInt( "actAnger", -1 );
          actDramaStart = json.GetFieldInt( "actDramaStart", -1 );
          actGuard = json.GetFieldInt( "actGuard", -1 );
          actJump = json.GetFieldInt( "actJump", -1 );
          actFall = json.GetFieldInt( "actFall", -1 );
          actUniqueAttack = json.GetFieldInt( "actUniqueAttack", -1 );
          actJumpAttack = json.GetFieldInt( "actJumpAttack", -1 );
          actRevive = json.GetFieldInt( "actRevive", -1 );
          actWin = json.GetFieldInt( "actWin", -1 );
          actAirSwap = json.GetFieldInt( "actAirSwap", -1 );
          actAirLanding = json.GetFieldInt( "actAirLanding", -1 );
          actJumpComboAttack = json.GetFieldInt( "actJumpComboAttack", -1 );
          attackTarget = json.GetFieldInt( "attackTarget", -1 );
          return true;
        }

        /// <summary>
        /// Thirty-five Int32 values in declaration order, with no gate; BinaryDecode must keep the
        /// same sequence.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( onHit );
          writer.WriteInt32( success );
          writer.WriteInt32( ownerDamage );
          writer.WriteInt32( failure );
          writer.WriteInt32( justGuard );
          writer.WriteInt32( attacked );
          writer.WriteInt32( ownerDead );
          writer.WriteInt32( attackEnd );
          writer.WriteInt32( actNutral );
          writer.WriteInt32( actRun );
          writer.WriteInt32( actDash );
          writer.WriteInt32( actRunReset );
          writer.WriteInt32( actBackStep );
          writer.WriteInt32( actAttack );
          writer.WriteInt32( actChargeAttack );
          writer.WriteInt32( actCritical );
          writer.WriteInt32( actCounter );
          writer.WriteInt32( actDamage );
          writer.WriteInt32( actNockBack );
          writer.WriteInt32( actBlow );
          writer.WriteInt32( actConditionDamage );
          writer.WriteInt32( actDead );
          writer.WriteInt32( actAnger );
          writer.WriteInt32( actDramaStart );
          writer.WriteInt32( actGuard );
          writer.WriteInt32( actJump );
          writer.WriteInt32( actFall );
          writer.WriteInt32( actUniqueAttack );
          writer.WriteInt32( actJumpAttack );
          writer.WriteInt32( actRevive );
          writer.WriteInt32( actWin );
          writer.WriteInt32( actAirSwap );
          writer.WriteInt32( actAirLanding );
          writer.WriteInt32( actJumpComboAttack );
          writer.WriteInt32( attackTarget );
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          onHit = reader.ReadInt32();
          success = reader.ReadInt32();
          ownerDamage = reader.ReadInt32();
          failure = reader.ReadInt32();
          justGuard = reader.ReadInt32();
          attacked = reader.ReadInt32();
          ownerDead = reader.ReadInt32();
          attackEnd = reader.ReadInt32();
          actNutral = reader.ReadInt32();
          actRun = reader.ReadInt32();
          actDash = reader.ReadInt32();
          actRunReset = reader.ReadInt32();
          actBackStep = reader.ReadInt32();
          actAttack = reader.ReadInt32();
          actChargeAttack = reader.ReadInt32();
          actCritical = reader.ReadInt32();
          actCounter = reader.ReadInt32();
          actDamage = reader.ReadInt32();
          actNockBack = reader.ReadInt32();
          actBlow = reader.ReadInt32();
          actConditionDamage = reader.ReadInt32();
          actDead = reader.ReadInt32();
          actAnger = reader.ReadInt32();
          actDramaStart = reader.ReadInt32();
          actGuard = reader.ReadInt32();
          actJump = reader.ReadInt32();
          actFall = reader.ReadInt32();
          actUniqueAttack = reader.ReadInt32();
          actJumpAttack = reader.ReadInt32();
          actRevive = reader.ReadInt32();
          actWin = reader.ReadInt32();
          actAirSwap = reader.ReadInt32();
          actAirLanding = reader.ReadInt32();
          actJumpComboAttack = reader.ReadInt32();
          attackTarget = reader.ReadInt32();
        }
      }

      /// <summary>
      /// 地形関連のイベント発火先.
      /// </summary>
      public class EventParamWorld {
        public int hitWall;
        public int hitPlayerWall;
        public int hitFloor;
        public int hitRoof;

        /// <summary>
        /// All four start at -1, which IsEnable reads as unset.
        /// </summary>
        public EventParamWorld() {
          hitWall = hitPlayerWall = hitFloor = hitRoof = -1;
        }

        public bool IsEnable() {
          return hitWall >= 0 || hitPlayerWall >= 0 || hitFloor >= 0 || hitRoof >= 0;
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "hitWall", hitWall );
          json.AddField( "hitPlayerWall", hitPlayerWall );
          json.AddField( "hitFloor", hitFloor );
          json.AddField( "hitRoof", hitRoof );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          hitWall = json.GetFieldInt( "hitWall", -1 );
          hitPlayerWall = json.GetFieldInt( "hitPlayerWall", -1 );
          hitFloor = json.GetFieldInt( "hitFloor", -1 );
          hitRoof = json.GetFieldInt( "hitRoof", -1 );
          return true;
        }

        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( hitWall );
          writer.WriteInt32( hitPlayerWall );
          writer.WriteInt32( hitFloor );
          writer.WriteInt32( hitRoof );
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          hitWall = reader.ReadInt32();
          hitPlayerWall = reader.ReadInt32();
          hitFloor = reader.ReadInt32();
          hitRoof = reader.ReadInt32();
        }
      }

      /// <summary>
      /// タイマーのイベント発火先.
      /// </summary>
      public class EventParamTimer {
        /// <summary>
        /// Eight timer slots, each starting at -1.
        /// </summary>
        public int[] timer = new int[8];

        public EventParamTimer() {
          for ( int i = 0; i < timer.Length; i++ ) {
            timer[i] = -1;
          }
        }

        public bool IsEnable() {
          for ( int i = 0; i < timer.Length; i++ ) {
            if ( timer[i] >= 0 ) {
              return true;
            }
          }
          return false;
        }

        /// <summary>
        /// The values are nested under a "timer" object with keys timer0 to timer7.
        /// </summary>
        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          sysJson timerJson = new sysJson( sysJson.Type.OBJECT );
          for ( int i = 0; i < timer.Length; i++ ) {
            timerJson.AddField( "timer" + i, timer[i] );
          }
          json.AddField( "timer", timerJson );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          sysJson jsonDecode = json.GetField( "timer" );
          // ForEach supplies only the position; each value is read by the key "timer" plus that
          // position, and a missing key gives -1.
          sysJsonUtil.ForEach( jsonDecode, (int index, sysJson prop) => {
            timer[index] = jsonDecode.GetFieldInt( "timer" + index, -1 );
          });
          return true;
        }

        /// <summary>
        /// Length-prefixed: the count goes first, and BinaryDecode loops over it while writing into
        /// this fixed eight-slot array.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( timer.Length );
          for ( int i = 0; i < timer.Length; i++ ) {
            writer.WriteInt32( timer[i] );
          }
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          int len = reader.ReadInt32();
          for ( int i = 0; i < len; i++ ) {
            timer[i] = reader.ReadInt32();
          }
        }
      }

      /// <summary>
      /// その他のイベント発火先.
      /// </summary>
      public class EventParamOther {
        public int hp0;
        public int dist3D;
        public int dist2D;
        public int distHorizonal;
        public int distVertical;
        public int ownerRangeOut;
        public int animationEnd;
        public int moveEnd;
        public int generateEnd;
        public int requestOuter;
        public int touch;
        public int bound;

        /// <summary>
        /// All twelve fields start at -1.
        /// </summary>
        public EventParamOther() {
          hp0 = dist3D = dist2D = distHorizonal = distVertical = ownerRangeOut = animationEnd
            = moveEnd = generateEnd = requestOuter = touch = bound = -1;
        }

        public bool IsEnable() {
          return hp0 >= 0 || dist3D >= 0 || dist2D >= 0 || distHorizonal >= 0 || distVertical >= 0
            || ownerRangeOut >= 0 || animationEnd >= 0 || moveEnd >= 0 || requestOuter >= 0
            || touch >= 0 || bound >= 0;
        }

        /// <summary>
        /// Encode writes no generateEnd key, while Decode still reads one; EventParam.Decode copies
        /// any value other than -1 into eventGenerator.generate00End.
        /// </summary>
        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "hp0", hp0 );
          json.AddField( "dist3D", dist3D );
          json.AddField( "dist2D", dist2D );
          json.AddField( "distHorizonal", distHorizonal );
          json.AddField( "distVertical", distVertical );
          json.AddField( "ownerRangeOut", ownerRangeOut );
          json.AddField( "animationEnd", animationEnd );
          json.AddField( "moveEnd", moveEnd );
          json.AddField( "requestOuter", requestOuter );
          json.AddField( "touch", touch );
          json.AddField( "bound", bound );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          hp0 = json.GetFieldInt( "hp0", -1 );
          dist3D = json.GetFieldInt( "dist3D", -1 );
          dist2D = json.GetFieldInt( "dist2D", -1 );
          distHorizonal = json.GetFieldInt( "distHorizonal", -1 );
          distVertical = json.GetFieldInt( "distVertical", -1 );
          ownerRangeOut = json.GetFieldInt( "ownerRangeOut", -1 );
          animationEnd = json.GetFieldInt( "animationEnd", -1 );
          moveEnd = json.GetFieldInt( "moveEnd", -1 );
          generateEnd = json.GetFieldInt( "generateEnd", -1 );
          requestOuter = json.GetFieldInt( "requestOuter", -1 );
          touch = json.GetFieldInt( "touch", -1 );
          bound = json.GetFieldInt( "bound", -1 );
          return true;
        }

        /// <summary>
        /// The binary form does carry generateEnd, in ninth place, so the copy into generate00End
        /// repeats after every binary load.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( hp0 );
          writer.WriteInt32( dist3D );
          writer.WriteInt32( dist2D );
          writer.WriteInt32( distHorizonal );
          writer.WriteInt32( distVertical );
          writer.WriteInt32( ownerRangeOut );
          writer.WriteInt32( animationEnd );
          writer.WriteInt32( moveEnd );
          writer.WriteInt32( generateEnd );
          writer.WriteInt32( requestOuter );
          writer.WriteInt32( touch );
          writer.WriteInt32( bound );
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          hp0 = reader.ReadInt32();
          dist3D = reader.ReadInt32();
          dist2D = reader.ReadInt32();
          distHorizonal = reader.ReadInt32();
          distVertical = reader.ReadInt32();
          ownerRangeOut = reader.ReadInt32();
          animationEnd = reader.ReadInt32();
          moveEnd = reader.ReadInt32();
          generateEnd = reader.ReadInt32();
          requestOuter = reader.ReadInt32();
          touch = reader.ReadInt32();
          bound = reader.ReadInt32();
        }
      }

      /// <summary>
      /// 生成終了のイベント発火先.
      /// </summary>
      public class EventParamGenerator {
        public int generate00End;
        public int generate01End;
        public int generate02End;
        public int generate03End;
        public int generate04End;
        public int generateAllEnd;

        /// <summary>
        /// Five per-slot end fields, as many as Data.generators has slots, plus one for all slots;
        /// each starts at -1.
        /// </summary>
        public EventParamGenerator() {
          generate00End = generate01End = generate02End = generate03End = generate04End = generateAllEnd = -1;
        }

        public bool IsEnable() {
          return generate00End >= 0 || generate01End >= 0 || generate02End >= 0
            || generate03End >= 0 || generate04End >= 0 || generateAllEnd >= 0;
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "generate00End", generate00End );
          json.AddField( "generate01End", generate01End );
          json.AddField( "generate02End", generate02End );
          json.AddField( "generate03End", generate03End );
          json.AddField( "generate04End", generate04End );
          json.AddField( "generateAllEnd", generateAllEnd );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          generate00End = json.GetFieldInt( "generate00End", -1 );
          generate01End = json.GetFieldInt( "generate01End", -1 );
          generate02End = json.GetFieldInt( "generate02End", -1 );
          generate03End = json.GetFieldInt( "generate03End", -1 );
          generate04End = json.GetFieldInt( "generate04End", -1 );
          generateAllEnd = json.GetFieldInt( "generateAllEnd", -1 );
          return true;
        }

        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( generate00End );
          writer.WriteInt32( generate01End );
          writer.WriteInt32( generate02End );
          writer.WriteInt32( generate03End );
          writer.WriteInt32( generate04End );
          writer.WriteInt32( generateAllEnd );
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          generate00End = reader.ReadInt32();
          generate01End = reader.ReadInt32();
          generate02End = reader.ReadInt32();
          generate03End = reader.ReadInt32();
          generate04End = reader.ReadInt32();
          generateAllEnd = reader.ReadInt32();
        }
      }

      /// <summary>
      /// イベント発火設定.
      /// </summary>
      public class EventParam {
        public EventParamChara eventChara = new EventParamChara();
        public EventParamWorld eventWorld = new EventParamWorld();
        public EventParamTimer eventTimer = new EventParamTimer();
        public EventParamOther eventOther = new EventParamOther();
        public EventParamGenerator eventGenerator = new EventParamGenerator();

        public EventParam() {
        }

        /// <summary>
        /// A group goes into the JSON only when one of its fields is set; absent groups decode back
        /// to their -1 defaults.
        /// </summary>
        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          if ( eventChara.IsEnable() ) {
            json.AddField( "eventChara", eventChara.Encode() );
          }
          if ( eventWorld.IsEnable() ) {
            json.AddField( "eventWorld", eventWorld.Encode() );
          }
          if ( eventTimer.IsEnable() ) {
            json.AddField( "eventTimer", eventTimer.Encode() );
          }
          if ( eventOther.IsEnable() ) {
            json.AddField( "eventOther", eventOther.Encode() );
          }
          if ( eventGenerator.IsEnable() ) {
            json.AddField( "eventGenerator", eventGenerator.Encode() );
          }
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          eventChara.Decode( json.GetField( "eventChara" ) );
          eventWorld.Decode( json.GetField( "eventWorld" ) );
          eventTimer.Decode( json.GetField( "eventTimer" ) );
          eventOther.Decode( json.GetField( "eventOther" ) );
          eventGenerator.Decode( json.GetField( "eventGenerator" ) );
          // 過去データ互換.
          if ( eventOther != null && eventOther.generateEnd != -1 ) {
            eventGenerator.generate00End = eventOther.generateEnd;
          }
          return true;
        }

        /// <summary>
        /// The five groups are always written in this order, each with its full field set.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          eventChara.BinaryEncode( writer );
          eventWorld.BinaryEncode( writer );
          eventTimer.BinaryEncode( writer );
          eventOther.BinaryEncode( writer );
          eventGenerator.BinaryEncode( writer );
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          eventChara.BinaryDecode( reader );
          eventWorld.BinaryDecode( reader );
          eventTimer.BinaryDecode( reader );
          eventOther.BinaryDecode( reader );
          eventGenerator.BinaryDecode( reader );
          // 過去データ互換.
          if ( eventOther != null && eventOther.generateEnd != -1 ) {
            eventGenerator.generate00End = eventOther.generateEnd;
          }
        }
      }

      /// <summary>
      /// 状態変化設定.
      /// </summary>
      public class ConditionParam {
        public RANDOM_CATEGORY randomCategory;
        public float randomRate;
        public TIMING timing;
        public TARGET target;
        public CONDITION_ID condition;
        public float time;
        public float interval;
        public float rate;
        public ADD_MODE addMode;

        public ConditionParam() : this( CONDITION_ID.NONE ) { }
        public ConditionParam( CONDITION_ID id ) {
          condition = id;
        }

        /// <summary>
        /// Copies all nine fields one by one.
        /// </summary>
        public void Copy( ConditionParam src ) {
          randomCategory = src.randomCategory;
          randomRate = src.randomRate;
          timing = src.timing;
          target = src.target;
          condition = src.condition;
          time = src.time;
          interval = src.interval;
          rate = src.rate;
          addMode = src.addMode;
        }

        /// <summary>
        /// CONDITION_ID.NONE marks an unused slot; BinaryEncode writes only the id for such a slot.
        /// </summary>
        public bool IsEnable() {
          return ( condition != CONDITION_ID.NONE );
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "randomCategory", (int)randomCategory );
          json.AddField( "randomRate", randomRate );
          json.AddField( "timing", (int)timing );
          json.AddField( "target", (int)target );
          json.AddField( "condition", (int)condition );
          json.AddField( "time", time );
          json.AddField( "interval", interval );
          json.AddField( "rate", rate );
          json.AddField( "addMode", (int)addMode );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          // Missing keys give category A, rate 1.0, immediate timing, self as target, no
          // condition, rate 1.0 and ADD mode.
          randomCategory = (RANDOM_CATEGORY)json.GetFieldInt( "randomCategory", (int)RANDOM_CATEGORY.A );
          randomRate = json.GetFieldFloat( "randomRate", 1.0f );
          timing = (TIMING)json.GetFieldInt( "timing", (int)TIMING.IMMIDIATE );
          target = (TARGET)json.GetFieldInt( "target", (int)TARGET.SELF );
          condition = (CONDITION_ID)json.GetFieldInt( "condition", (int)CONDITION_ID.NONE );
          time = json.GetFieldFloat( "time", 0.0f );
          interval = json.GetFieldFloat( "interval", 0.0f );
          rate = json.GetFieldFloat( "rate", 1.0f );
          addMode = (ADD_MODE)json.GetFieldInt( "addMode", (int)ADD_MODE.ADD );
          return true;
        }

        /// <summary>
        /// The condition id comes first because BinaryDecode checks IsEnable on it before reading
        /// the other eight values.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( (int)condition );
          if ( IsEnable() ) {
            writer.WriteInt32( (int)randomCategory );
            writer.WriteSingle( randomRate );
            writer.WriteInt32( (int)timing );
            writer.WriteInt32( (int)target );
            writer.WriteSingle( time );
            writer.WriteSingle( interval );
            writer.WriteSingle( rate );
            writer.WriteInt32( (int)addMode );
          }
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          condition = (CONDITION_ID)reader.ReadInt32();
          if ( IsEnable() ) {
            randomCategory = (RANDOM_CATEGORY)reader.ReadInt32();
            randomRate = reader.ReadSingle();
            timing = (TIMING)reader.ReadInt32();
            target = (TARGET)reader.ReadInt32();
            time = reader.ReadSingle();
            interval = reader.ReadSingle();
            rate = reader.ReadSingle();
            addMode = (ADD_MODE)reader.ReadInt32();
          }
        }

        /// <summary>
        /// The explicit values are what gets stored, including the jumps to 10 and 11, so existing
        /// members must keep their numbers.
        /// </summary>
        public enum ADD_MODE {
          MULTIPLE = 0,
          MULTIPLEx2 = 1,
          ADD = 2,
          RATE = 3,
          FIX = 4,
          VALUE_ATK = 10,
          VALUE_LIFE = 11,
        }

        /// <summary>
        /// The explicit ids are stored as ints in JSON and binary, and NONE (0) marks an unused
        /// slot.
        /// </summary>
        public enum CONDITION_ID {
          NONE = 0,
          LIFE = 1,
          ATK = 2,
          ATKSPEED = 3,
          DEF = 4,
          HEAL = 5,
          MOVE = 6,
          CRT = 7,
          JUMP = 8,
          ANM = 9,
          GUARD_ACTION = 60,
          WEAPON_LV_MAX = 80,
          ABILITY = 81,
          RAVEN = 82,
          BERSERK = 83,
          WEAK_ALL = 84,
          DAMAGE_CUT = 100,
          IGNORE_DEF = 101,
          RECOVER_LIFE = 102,
          RECOVER_COND = 103,
          RECOVER_ANGER = 104,
          DAMAGE_RATE = 105,
          POISON = 200,
          SHOCK = 201,
          FREEZE = 202,
          DIZZY = 203,
          BURN = 204,
          WITHER = 205,
          PUNISHMENT = 206,
          WEATHER_RAIN = 300,
        }

        public enum RANDOM_CATEGORY {
          A = 0,
          B,
          C,
          D,
          E,
          F,
          G,
          H,
        }

        public enum TARGET {
          SELF = 0,
          ENEMY,
          TEAM,
        }

        public enum TIMING {
          IMMIDIATE = 0,
          DAMAGE,
        }
      }

      /// <summary>
      /// 攻撃設定.
      /// </summary>
      public class AttackParam {
        public appCommonParam.AttrType attackAttribute;
        public string damageReaction;
        public float reactionRateHorizonal;
        public float reactionRateVertical;
        public float damage;
        public appAttackParam.EffectType damageEffect;
        public string damageKind;
        public appAttackParam.DamageKind damageKindId;
        public bool guard;
        public bool rangeAttack;
        public appAttackParam.SeType hitSe;
        public int hitCntPerObj;
        public int hitCntTotal;
        public float hitInterval;
        public int hitStopAlly;
        public int hitStopEnemy;
        public bool hitElementsRecord;
        /// <summary>
        /// Five attribute-condition slots and eight general ones; JSON uses keys attr_cond0 to
        /// attr_cond4 and condition0 to condition7 for enabled slots only.
        /// </summary>
        public ConditionParam[] attr_condition = new ConditionParam[]{
          new ConditionParam(), new ConditionParam(), new ConditionParam(), new ConditionParam(), new ConditionParam()
        };
        public ConditionParam[] condition = new ConditionParam[]{
          new ConditionParam(), new ConditionParam(), new ConditionParam(), new ConditionParam(),
          new ConditionParam(), new ConditionParam(), new ConditionParam(), new ConditionParam()
        };

        public AttackParam() {
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "attackAttribute", (int)attackAttribute );
          json.AddField( "damageReaction", damageReaction );
          json.AddField( "reactionRateHorizonal", reactionRateHorizonal );
          json.AddField( "reactionRateVertical", reactionRateVertical );
          json.AddField( "damage", damage );
          json.AddField( "damageEffect", (int)damageEffect );
          json.AddField( "dmgKind", damageKind );
          json.AddField( "guard", guard );
          json.AddField( "rangeAttack", rangeAttack );
          json.AddField( "hitSe", (int)hitSe );
          json.AddField( "hitCntPerObj", hitCntPerObj );
          json.AddField( "hitCntTotal", hitCntTotal );
          json.AddField( "hitInterval", hitInterval );
          json.AddField( "hitStopAl", hitStopAlly );
          json.AddField( "hitStopEn", hitStopEnemy );
          json.AddField( "hitElementsRecord", hitElementsRecord );
          for ( int i = 0; i < attr_condition.Length; i++ ) {
            if ( attr_condition[i].IsEnable() ) {
              json.AddField( "attr_cond" + i, attr_condition[i].Encode() );
            }
          }
          for ( int i = 0; i < condition.Length; i++ ) {
            if ( condition[i].IsEnable() ) {
              json.AddField( "condition" + i, condition[i].Encode() );
            }
          }
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          attackAttribute = (appCommonParam.AttrType)json.GetFieldInt( "attackAttribute", 0 );
          damageReaction = json.GetFieldString( "damageReaction", string.Empty );
          reactionRateHorizonal = json.GetFieldFloat( "reactionRateHorizonal", 0.0f );
          reactionRateVertical = json.GetFieldFloat( "reactionRateVertical", 0.0f );
          // Missing keys default damage to 1.0, hit counts to -1 and rangeAttack to true;
          // damageEffect and hitSe fall back to the raw value 1.
          damage = json.GetFieldFloat( "damage", 1.0f );
          damageEffect = (appAttackParam.EffectType)json.GetFieldInt( "damageEffect", 1 );
          damageKind = json.GetFieldString( "dmgKind", appAttackParam.DamageKind.DEFAULT.ToString() );
          hitSe = (appAttackParam.SeType)json.GetFieldInt( "hitSe", 1 );
          hitCntPerObj = json.GetFieldInt( "hitCntPerObj", -1 );
          hitCntTotal = json.GetFieldInt( "hitCntTotal", -1 );
          hitInterval = json.GetFieldFloat( "hitInterval", 0.0f );
          hitStopAlly = json.GetFieldInt( "hitStopAl", 0 );
          hitStopEnemy = json.GetFieldInt( "hitStopEn", 0 );
          hitElementsRecord = json.GetFieldBool( "hitElementsRecord", false );
          guard = json.GetFieldBool( "guard", false );
          rangeAttack = json.GetFieldBool( "rangeAttack", true );
          for ( int i = 0; i < attr_condition.Length; i++ ) {
            attr_condition[i].Decode( json.GetField( "attr_cond" + i ) );
          }
          for ( int i = 0; i < condition.Length; i++ ) {
            condition[i].Decode( json.GetField( "condition" + i ) );
          }
          // damageKindId is derived from the name at the end of Decode.
          damageKindId = appAttackParam.GetDamageKind( damageKind );
          return true;
        }

        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( (int)attackAttribute );
          writer.WriteString( damageReaction );
          writer.WriteSingle( reactionRateHorizonal );
          writer.WriteSingle( reactionRateVertical );
          writer.WriteSingle( damage );
          writer.WriteInt32( (int)damageEffect );
          writer.WriteString( damageKind );
          writer.WriteBool( guard );
          writer.WriteBool( rangeAttack );
          writer.WriteInt32( (int)hitSe );
          writer.WriteInt32( hitCntPerObj );
          writer.WriteInt32( hitCntTotal );
          writer.WriteSingle( hitInterval );
          writer.WriteInt32( hitStopAlly );
          writer.WriteInt32( hitStopEnemy );
          writer.WriteBool( hitElementsRecord );
          // Each condition array is length-prefixed; BinaryDecode loops over the stored count
          // while writing into the fixed-size arrays.
          writer.WriteInt32( attr_condition.Length );
          for ( int i = 0; i < attr_condition.Length; i++ ) {
            attr_condition[i].BinaryEncode( writer );
          }
          writer.WriteInt32( condition.Length );
          for ( int i = 0; i < condition.Length; i++ ) {
            condition[i].BinaryEncode( writer );
          }
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          attackAttribute = (appCommonParam.AttrType)reader.ReadInt32();
          damageReaction = reader.ReadString();
          reactionRateHorizonal = reader.ReadSingle();
          reactionRateVertical = reader.ReadSingle();
          damage = reader.ReadSingle();
          damageEffect = (appAttackParam.EffectType)reader.ReadInt32();
          damageKind = reader.ReadString();
          guard = reader.ReadBool();
          rangeAttack = reader.ReadBool();
          hitSe = (appAttackParam.SeType)reader.ReadInt32();
          hitCntPerObj = reader.ReadInt32();
          hitCntTotal = reader.ReadInt32();
          hitInterval = reader.ReadSingle();
          hitStopAlly = reader.ReadInt32();
          hitStopEnemy = reader.ReadInt32();
          hitElementsRecord = reader.ReadBool();
          int len = reader.ReadInt32();
          for ( int i = 0; i < len; i++ ) {
            attr_condition[i].BinaryDecode( reader );
          }
          len = reader.ReadInt32();
          for ( int i = 0; i < len; i++ ) {
            condition[i].BinaryDecode( reader );
          }
        }
      }

      /// <summary>
      /// Tweenのキー.
      /// </summary>
      public class TweenKey {
        public float inTangent;
        public float outTangent;
        public float time;
        public float value;

        public TweenKey() {
        }
      }

      /// <summary>
      /// Tween設定.
      /// </summary>
      public class TweenParam {
        public TweenDataType m_Type;
        public int m_KeyNum;
        public AnimationCurve m_Curve;
        public float m_From;
        public float m_To;
        public TweenPlayStyle m_PlayStyle;
        public float m_Duration;
        public float m_StartDelay;
        public bool m_IgnoreTimeScale;

        /// <summary>
        /// Starts disabled with an empty curve; Decode and BinaryDecode add keys to this same curve
        /// object.
        /// </summary>
        public TweenParam() {
          m_Type = TweenDataType.None;
          m_Curve = new AnimationCurve();
        }

        public bool IsEnable() {
          return ( m_Type != TweenDataType.None );
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "type", (int)m_Type );
          // Keys are flattened into indexed fields (inTangent0, outTangent0, time0, value0, then
          // suffix 1 and so on) after a keyNum count; a disabled tween writes only its type.
          if ( IsEnable() ) {
            Keyframe[] keys = m_Curve.keys;
            json.AddField( "keyNum", keys.Length );
            for ( int i = 0; i < keys.Length; i++ ) {
              string idx = i.ToString();
              json.AddField( "inTangent" + idx, keys[i].inTangent );
              json.AddField( "outTangent" + idx, keys[i].outTangent );
              json.AddField( "time" + idx, keys[i].time );
              json.AddField( "value" + idx, keys[i].value );
            }
            json.AddField( "from", m_From );
            json.AddField( "to", m_To );
            json.AddField( "playStyle", (int)m_PlayStyle );
            json.AddField( "duration", m_Duration );
            json.AddField( "startDelay", m_StartDelay );
            json.AddField( "ignoreTimeScale", m_IgnoreTimeScale );
          }
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          m_Type = (TweenDataType)json.GetFieldInt( "type", (int)TweenDataType.None );
          if ( IsEnable() ) {
            // keyNum decides how many indexed key groups are read, and each key is added to
            // m_Curve as it stands.
            m_KeyNum = json.GetFieldInt( "keyNum", 0 );
            for ( int i = 0; i < m_KeyNum; i++ ) {
              string idx = i.ToString();
              float inTangent = json.GetFieldFloat( "inTangent" + idx );
              float outTangent = json.GetFieldFloat( "outTangent" + idx );
              float time = json.GetFieldFloat( "time" + idx );
              float value = json.GetFieldFloat( "value" + idx );
              Keyframe key = new Keyframe( time, value, inTangent, outTangent );
              m_Curve.AddKey( key );
            }
            m_From = json.GetFieldFloat( "from" );
            m_To = json.GetFieldFloat( "to" );
            m_PlayStyle = (TweenPlayStyle)json.GetFieldInt( "playStyle", (int)TweenPlayStyle.Once );
            m_Duration = json.GetFieldFloat( "duration" );
            m_StartDelay = json.GetFieldFloat( "startDelay" );
            m_IgnoreTimeScale = json.GetFieldBool( "ignoreTimeScale" );
          }
          return true;
        }

        /// <summary>
        /// The type always comes first; the key count, four floats per key and the playback
        /// settings follow only when enabled.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteInt32( (int)m_Type );
          if ( IsEnable() ) {
            Keyframe[] keys = m_Curve.keys;
            writer.WriteInt32( keys.Length );
            for ( int i = 0; i < keys.Length; i++ ) {
              writer.WriteSingle( keys[i].inTangent );
              writer.WriteSingle( keys[i].outTangent );
              writer.WriteSingle( keys[i].time );
              writer.WriteSingle( keys[i].value );
            }
            writer.WriteSingle( m_From );
            writer.WriteSingle( m_To );
            writer.WriteInt32( (int)m_PlayStyle );
            writer.WriteSingle( m_Duration );
            writer.WriteSingle( m_StartDelay );
            writer.WriteBool( m_IgnoreTimeScale );
          }
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          m_Type = (TweenDataType)reader.ReadInt32();
          if ( IsEnable() ) {
            m_KeyNum = reader.ReadInt32();
            for ( int i = 0; i < m_KeyNum; i++ ) {
              float inTangent = reader.ReadSingle();
              float outTangent = reader.ReadSingle();
              float time = reader.ReadSingle();
              float value = reader.ReadSingle();
              Keyframe key = new Keyframe( time, value, inTangent, outTangent );
              m_Curve.AddKey( key );
            }
            m_From = reader.ReadSingle();
            m_To = reader.ReadSingle();
            m_PlayStyle = (TweenPlayStyle)reader.ReadInt32();
            m_Duration = reader.ReadSingle();
            m_StartDelay = reader.ReadSingle();
            m_IgnoreTimeScale = reader.ReadBool();
          }
        }
      }

      /// <summary>
      /// 汎用パラメータ.
      /// </summary>
      public class GenericParam {
        public string name;
        public string comment;
        public float param;

        public GenericParam() : this( string.Empty ) { }
        public GenericParam( string name ) {
          this.name = name;
        }

        /// <summary>
        /// A non-empty name marks the slot used; JSON Encode skips unused slots while the binary
        /// form writes them all.
        /// </summary>
        public bool IsEnable() {
          return !string.IsNullOrEmpty( name );
        }

        public sysJson Encode() {
          sysJson json = new sysJson( sysJson.Type.OBJECT );
          json.AddField( "name", name );
          json.AddField( "comment", comment );
          json.AddField( "param", param );
          return json;
        }
        public bool Decode( sysJson json ) {
          if ( json == null ) {
            return false;
          }
          name = json.GetFieldString( "name", string.Empty );
          // A missing "param" becomes 1.0.
          param = json.GetFieldFloat( "param", 1.0f );
          return true;
        }

        /// <summary>
        /// Name, comment and value are written as a fixed triple for every slot.
        /// </summary>
        public void BinaryEncode( ArrayUtil.Writer writer ) {
          writer.WriteString( name );
          writer.WriteString( comment );
          writer.WriteSingle( param );
        }
        public void BinaryDecode( ArrayUtil.Reader reader ) {
          name = reader.ReadString();
          comment = reader.ReadString();
          param = reader.ReadSingle();
        }
      }

      /// <summary>
      /// None disables homing; ConvertHomingType lists labels in the same order.
      /// </summary>
      public enum HomingType {
        None = 0,   // なし.
        Default,    // デフォルト.
      }

      public enum TweenDataType {
        None = 0,
        ColorR,
        ColorG,
        ColorB,
        ColorA,
        ColorRGB,
        PositionX,
        PositionY,
        PositionZ,
        RotationX,
        RotationY,
        RotationZ,
        ScaleX,
        ScaleY,
        ScaleZ,
        ScaleXYZ,
      }

      /// <summary>
      /// Stored as int under "playStyle"; a missing key decodes as Once.
      /// </summary>
      public enum TweenPlayStyle {
        Once = 0,
        Loop,
        Pingpong,
      }
    };

    /// <summary>
    /// アクションパラメータ.
    /// </summary>
    public class ActionParam {
      public ActionParam(ActionType actType) {
        type = actType;
      }

      /// <summary>
      /// A default action has type Null, which disables the slot.
      /// </summary>
      public ActionParam() : this(ActionType.Null) {
      }

      public ActionType type;
      public float val01;
      public float val02;
      public float val03;
      public float val04;
      public float val05;
      public float val06;
      public float val07;
      public float val08;

      // アクションのパラメータ.
      public ActionParamData data = new ActionParamData();

      public bool IsEnable() {
        return ( type != ActionType.Null );
      }

      /// <summary>
      /// Checks the nested homing settings even when the action itself is disabled; Data.haveHoming
      /// adds the enable check.
      /// </summary>
      public bool haveHoming {
        get {
          return ( data.homingParam != null && data.homingParam.IsEnable() );
        }
      }

      /// <summary>
      /// Every field is written, including the full data block, whether or not the action is
      /// enabled.
      /// </summary>
      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField( "type", (int)type );
        json.AddField( "val01", val01 );
        json.AddField( "val02", val02 );
        json.AddField( "val03", val03 );
        json.AddField( "val04", val04 );
        json.AddField( "val05", val05 );
        json.AddField( "val06", val06 );
        json.AddField( "val07", val07 );
        json.AddField( "val08", val08 );
        json.AddField( "data", data.Encode() );
        return json;
      }
      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        // A missing "type" decodes as Straight, not Null, so such an entry counts as enabled.
        type = (ActionType)json.GetFieldInt( "type", (int)ActionType.Straight );
        val01 = json.GetFieldFloat( "val01" );
        val02 = json.GetFieldFloat( "val02" );
        val03 = json.GetFieldFloat( "val03" );
        val04 = json.GetFieldFloat( "val04" );
        val05 = json.GetFieldFloat( "val05" );
        val06 = json.GetFieldFloat( "val06" );
        val07 = json.GetFieldFloat( "val07" );
        val08 = json.GetFieldFloat( "val08" );
        data.Decode( json.GetField( "data" ) );
        return true;
      }

      /// <summary>
      /// No gate: the type, eight floats and the full data block are written for every slot,
      /// disabled ones included.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteInt32( (int)type );
        writer.WriteSingle( val01 );
        writer.WriteSingle( val02 );
        writer.WriteSingle( val03 );
        writer.WriteSingle( val04 );
        writer.WriteSingle( val05 );
        writer.WriteSingle( val06 );
        writer.WriteSingle( val07 );
        writer.WriteSingle( val08 );
        data.BinaryEncode( writer );
      }
      public void BinaryDecode( ArrayUtil.Reader reader ) {
        type = (ActionType)reader.ReadInt32();
        val01 = reader.ReadSingle();
        val02 = reader.ReadSingle();
        val03 = reader.ReadSingle();
        val04 = reader.ReadSingle();
        val05 = reader.ReadSingle();
        val06 = reader.ReadSingle();
        val07 = reader.ReadSingle();
        val08 = reader.ReadSingle();
        data.BinaryDecode(reader);
      }
    };
    
    /// <summary>
    /// 演出での敵味方の取得先決め.
    /// </summary>
    public class HitTarget {
      public appProjectile.HitTargetSide hitTargetSide;

      public HitTarget() {}

      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField( "side", (int)hitTargetSide );
        return json;
      }
      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        // A missing "side" gives HitTargetSide.Default.
        hitTargetSide = (appProjectile.HitTargetSide)json.GetFieldInt( "side", (int)appProjectile.HitTargetSide.Default );
        return true;
      }

      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteInt32( (int)hitTargetSide );
      }
      public void BinaryDecode( ArrayUtil.Reader reader ) {
        hitTargetSide = (appProjectile.HitTargetSide)reader.ReadInt32();
      }
    }
    
    /// <summary>
    /// 演出時に再生するSE情報.
    /// </summary>
    public class SoundParam {
      /// <summary>
      /// A default sound has an empty id and volume 0, so it starts disabled, with one repeat and
      /// no loop.
      /// </summary>
      public SoundParam() : this( string.Empty, 0.0f  ) {}
      public SoundParam(string id, float vol) {
        sound = id;
        volume = vol;
        repeatCount = 1;
        loop = false;
      }

      /// <summary>
      /// Both a name and a positive volume are needed, so a named sound at volume 0 counts as off.
      /// </summary>
      public bool IsEnable() {
        return ( !string.IsNullOrEmpty( sound ) && volume > 0.0f );
      }
      /// <summary>
      /// The first play (playCnt 0) waits for delay and later plays wait for playWait. Example with
      /// delay 0.5 and playWait 1.0: the first play fires at elapse 0.5, and later ones need 1.0.
      /// </summary>
      public bool CheckSEPlay( float elapse, int playCnt ) {
        if (playCnt == 0) {
          return ( elapse >= delay );
        }
        return ( elapse >= playWait );
      }
      /// <summary>
      /// An attribute from 1 to MAX - 1 selects attrSound[attr - 1] when that entry is non-empty;
      /// otherwise the base sound is kept. With baseString set and index 0 or more, "_" and a
      /// four-digit index are appended, so "se_hit" with index 7 becomes "se_hit_0007".
      /// </summary>
      public string GetSoundId( appCommonParam.AttrType attr, int index ) {
        
        string id = sound;
        if ( attrSound != null && attrSound.Length > 0 && 0 < (int)attr && (int)attr < (int)appCommonParam.AttrType.MAX ) {
          string attrId = attrSound[ (int)attr-1 ];
          if ( !string.IsNullOrEmpty( attrId ) ) {
            id = attrId;
          }
        }
        if ( baseString && index >= 0 ) {
          id += string.Format("_{0:0000}", index );
        }
        return id;
      }

      public string sound;
      public float delay;
      public int repeatCount;
      public float playWait;
      public float volume;
      public bool loop;
      public string[] attrSound;
      public float pitch;
      public bool baseString;
      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField( "sound", sound );
        json.AddField( "delay", delay );
        json.AddField( "repeatCount", repeatCount );
        json.AddField( "playWait", playWait );
        json.AddField( "volume", volume );
        json.AddField( "loop", loop );
        json.AddField( "pitch", pitch );
        json.AddField( "baseString", baseString );
        if ( attrSound != null && attrSound.Length > 0 ) {
          bool isSet = false;
          sysJson attrs = new sysJson( sysJson.Type.ARRAY );
          for ( int i = 0; i < attrSound.Length; i++ ) {
            if ( !string.IsNullOrEmpty( attrSound[i] ) ) {
              attrs.Add( attrSound[i] );
              isSet = true;
            } else {
              attrs.Add( new sysJson( sysJson.Type.OBJECT ) );
            }
          }
          if ( isSet ) {
            json.AddField("attrSound", attrs );
          }
        }
        return json;
      }

      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        sound = json.GetFieldString( "sound" );
        delay = json.GetFieldFloat( "delay" );
        repeatCount = json.GetFieldInt( "repeatCount" );
        playWait = json.GetFieldFloat( "playWait" );
        // A missing "volume" becomes 1.0, unlike the constructor's 0, so a decoded sound with a
        // name is enabled.
        volume = json.GetFieldFloat( "volume", 1.0f );
        loop = json.GetFieldBool( "loop" );
        pitch = json.GetFieldFloat( "pitch" );
        baseString = json.GetFieldBool( "baseString" );
        if ( json.HasField("attrSound") ) {
          sysJson attrs = json.GetField("attrSound");
          if ( attrs != null && attrs.count > 0 ) {
            sysJson[] props = attrs.ToArray();
            // Same attribute-slot layout as the effect and model lists: one less than
            // AttrType.MAX.
            attrSound = new string[(int)appCommonParam.AttrType.MAX - 1];
            for ( int i = 0; i < attrSound.Length; i++ ) {
              sysJson prop = i < props.Length ? props[i] : null;
              attrSound[i] = string.Empty;
              if ( prop != null ) {
                attrSound[i] = prop.str;
              }
            }
          }
        }
        return true;
      }

      /// <summary>
      /// Sound name and volume come first because BinaryDecode computes IsEnable from them before
      /// reading the gated fields.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteString(sound);
        writer.WriteSingle(volume);
        if ( IsEnable() ) {
          writer.WriteSingle(delay);
          writer.WriteInt32(repeatCount);
          writer.WriteSingle(playWait);
          writer.WriteBool(loop);
          writer.WriteSingle(pitch);
          writer.WriteBool(baseString);
          if ( attrSound != null ) {
            writer.WriteInt32( attrSound.Length );
            for ( int i = 0; i < attrSound.Length; i++ ) {
              writer.WriteString( attrSound[i]  );
            }
          } else {
            writer.WriteInt32( 0 );
          }
        }
      }

      public void BinaryDecode( ArrayUtil.Reader reader ) {
        sound = reader.ReadString();
        volume = reader.ReadSingle();
        if ( IsEnable() ) {
          delay = reader.ReadSingle();
          repeatCount = reader.ReadInt32();
          playWait = reader.ReadSingle();
          loop = reader.ReadBool();
          pitch = reader.ReadSingle();
          baseString = reader.ReadBool();
          // The stored length sizes a new attrSound; a length of 0 leaves the existing array as it
          // was.
          int len = reader.ReadInt32();
          if ( len > 0 ) {
            attrSound = new string[len];
            for ( int i = 0; i < len; i++ ) {
              attrSound[i] = reader.ReadString();
            }
          }
        }
      }
    };

    /// <summary>
    /// イベントパラメータ.
    /// </summary>
    public class EventParam {
      /// <summary>
      /// The default type None makes isValid false, so ProcessParam leaves the "event" key out of
      /// JSON.
      /// </summary>
      public EventParam() : this(EventType.None) { }
      public EventParam(EventType _type) {
        type = _type;
      }

      public enum EventType {
        None = 0,

        CreateObject,
      };

      /// <summary>
      /// 演出で子供オブジェクトを作成する種類.
      /// </summary>
      public enum CreateObjectType {
        None = 0,

        Chara,   // キャラ作成.
        Gimmick, // ギミック作成.
      }

      public EventType type;
      public CreateObjectType createObjType;
      public long createObjId;
      /// <summary>
      /// Level starts at 1, matching Decode's default for a missing "objLv".
      /// </summary>
      public int createObjLv = 1;
      /// <summary>
      /// 有効かどうか.
      /// </summary>
      public bool isValid {
        get {
          return ( type != EventType.None );
        }
      }

      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField( "type", (int)type );
        json.AddField( "objType", (int)createObjType );
        json.AddField( "objId", createObjId );
        json.AddField( "objLv", createObjLv );
        return json;
      }
      public bool Decode( sysJson json ) {
        // A null or empty object is refused, and the current values are kept.
        if ( json == null || json.count == 0 ) {
          return false;
        }
        type = (EventType)json.GetFieldInt( "type" );
        createObjType = (CreateObjectType)json.GetFieldInt( "objType" );
        createObjId = json.GetFieldLong( "objId" );
        createObjLv = json.GetFieldInt( "objLv", 1 );
        return true;
      }

      /// <summary>
      /// The type always comes first; object type, id and level follow only when the event is
      /// valid.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteInt32( (int)type );
        if ( isValid ) {
          writer.WriteInt32( (int)createObjType );
          writer.WriteInt64( createObjId );
          writer.WriteInt32( createObjLv );
        }
      }
      public void BinaryDecode( ArrayUtil.Reader reader ) {
        type = (EventType)reader.ReadInt32();
        if ( isValid ) {
          createObjType = (CreateObjectType)reader.ReadInt32();
          createObjId = reader.ReadInt64();
          createObjLv = reader.ReadInt32();
        }
      }
    };

    /// <summary>
    /// プロセスが発火した際に実行するパラメータ.
    /// </summary>
    public class ProcessParam {
      public ProcessParam() : this( ProcessType.Null ) { }
      public ProcessParam(ProcessType procType) {
        type = procType;
      }
      
      public ProcessType type;
      public int typeParam;
      public float timer;
      public float dist;
      /// <summary>
      /// -1 means no generator slot is targeted; Decode and BinaryDecode turn -1 into 0 for
      /// GeneratorAction processes.
      /// </summary>
      public int targetGenIdx = -1;
      public enum GeneretorCreateType {
        None = 0,     // 変更なし.
        EraseOther,   // 他のを消す.
      }
      public GeneretorCreateType genCreateType;

      /// <summary>
      /// Two effect slots and three sound slots; the sounds are written to JSON as sound0 to sound2
      /// even when disabled.
      /// </summary>
      public Effect[] effect = new Effect[]{
        new Effect(), new Effect()
      };
      public bool isClearResourceEffect;
      public SoundParam[] sound = new SoundParam[] {
        new SoundParam(), new SoundParam(), new SoundParam()
      };
      public HitActivate hitActivate = new HitActivate();
      public Shake shake = new Shake();
      public EventParam procEvent = new EventParam();
      
      /// <summary>
      /// Three disable flags and three enable flags, stored as individual atkDisable and atkEnable
      /// keys.
      /// </summary>
      public class HitActivate {
        public bool[] atkDisable = new bool[3];
        public bool[] atkEnable = new bool[3];
      }

      public bool IsEnable() {
        return ( type != ProcessType.Null );
      }

      /// <summary>
      /// The effects, shake and event are written only when enabled, while sounds, attack flags,
      /// genId and genType are always written.
      /// </summary>
      public sysJson Encode() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        json.AddField( "type", (int)type );
        json.AddField( "typeParam", typeParam );
        json.AddField( "timer", timer );
        json.AddField( "dist", dist );
        for ( int i = 0; i < effect.Length; i++ ) {
          if ( effect[i].IsEnable() ) {
            json.AddField( "effect" + i, effect[i].Encode() );
          }
        }
        json.AddField( "clearResEff", isClearResourceEffect );
        json.AddField( "sound0", sound[0].Encode() );
        json.AddField( "sound1", sound[1].Encode() );
        json.AddField( "sound2", sound[2].Encode() );
        json.AddField( "atkDisable0", hitActivate.atkDisable[0] );
        json.AddField( "atkDisable1", hitActivate.atkDisable[1] );
        json.AddField( "atkDisable2", hitActivate.atkDisable[2] );
        json.AddField( "atkEnable0", hitActivate.atkEnable[0] );
        json.AddField( "atkEnable1", hitActivate.atkEnable[1] );
        json.AddField( "atkEnable2", hitActivate.atkEnable[2] );
        if ( shake != null && shake.IsEnable() ) {
          json.AddField( "shake", shake.Encode() );
        }
        if ( procEvent.isValid ) {
          json.AddField( "event", procEvent.Encode() );
        }
        json.AddField( "genId", targetGenIdx );
        json.AddField( "genType", (int)genCreateType );
        return json;
      }
      public bool Decode( sysJson json ) {
        if ( json == null ) {
          return false;
        }
        // A missing "type" yields -1, which is ProcessType.Null, so an entry without a type stays
        // disabled.
        type = (ProcessType)json.GetFieldInt( "type", -1 );
        typeParam = json.GetFieldInt( "typeParam" );
        timer = json.GetFieldFloat( "timer" );
        dist = json.GetFieldFloat( "dist" );
        for ( int i = 0; i < effect.Length; i++ ) {
          effect[i].Decode( json.GetField( "effect" + i ) );
        }
        isClearResourceEffect = json.GetFieldBool( "clearResEff", false );
        sound[0].Decode( json.GetField( "sound0" ) );
        sound[1].Decode( json.GetField( "sound1" ) );
        sound[2].Decode( json.GetField( "sound2" ) );
        hitActivate.atkDisable[0] = json.GetFieldBool( "atkDisable0" );
        hitActivate.atkDisable[1] = json.GetFieldBool( "atkDisable1" );
        hitActivate.atkDisable[2] = json.GetFieldBool( "atkDisable2" );
        hitActivate.atkEnable[0] = json.GetFieldBool( "atkEnable0" );
        hitActivate.atkEnable[1] = json.GetFieldBool( "atkEnable1" );
        hitActivate.atkEnable[2] = json.GetFieldBool( "atkEnable2" );
        shake.Decode( json.GetField( "shake" ) );
        procEvent.Decode( json.GetField( "event" ) );
        
        targetGenIdx = json.GetFieldInt( "genId", -1 );
        // 発生アクションで指定無ければ強制0指定<=過去データ互換.
        if (targetGenIdx == -1 && type == ProcessType.GeneratorAction ) {
          targetGenIdx = 0;
        }
        genCreateType = (GeneretorCreateType)json.GetFieldInt( "genType" );

        return true;
      }

      /// <summary>
      /// For a disabled process only the type is written. Otherwise the effect list is
      /// length-prefixed and everything after it follows in a fixed order that BinaryDecode
      /// matches.
      /// </summary>
      public void BinaryEncode( ArrayUtil.Writer writer ) {
        writer.WriteInt32((int)type);
        if ( IsEnable() ) {
          writer.WriteInt32(typeParam);
          writer.WriteSingle(timer);
          writer.WriteSingle(dist);
          writer.WriteInt32(effect.Length);
          for (int i = 0; i < effect.Length; i++) {
            effect[i].BinaryEncode(writer);
          }
          writer.WriteBool(isClearResourceEffect);
          sound[0].BinaryEncode(writer);
          sound[1].BinaryEncode(writer);
          sound[2].BinaryEncode(writer);
          writer.WriteBool(hitActivate.atkDisable[0]);
          writer.WriteBool(hitActivate.atkDisable[1]);
          writer.WriteBool(hitActivate.atkDisable[2]);
          writer.WriteBool(hitActivate.atkEnable[0]);
          writer.WriteBool(hitActivate.atkEnable[1]);
          writer.WriteBool(hitActivate.atkEnable[2]);
          shake.BinaryEncode(writer);
          procEvent.BinaryEncode(writer);
          writer.WriteInt32(targetGenIdx);
          writer.WriteInt32((int)genCreateType);
        }
      }

      public void BinaryDecode( ArrayUtil.Reader reader ) {
        type = (ProcessType)reader.ReadInt32();
        if ( IsEnable() ) {
          typeParam = reader.ReadInt32();
          timer = reader.ReadSingle();
          dist = reader.ReadSingle();
          // The stored effect count drives the loop over this process's fixed two-slot effect
          // array.
          int len = reader.ReadInt32();
          for (int i = 0; i < len; i++) {
            effect[i].BinaryDecode(reader);
          }
          isClearResourceEffect = reader.ReadBool();
          sound[0].BinaryDecode(reader);
          sound[1].BinaryDecode(reader);
          sound[2].BinaryDecode(reader);
          hitActivate.atkDisable[0] = reader.ReadBool();
          hitActivate.atkDisable[1] = reader.ReadBool();
          hitActivate.atkDisable[2] = reader.ReadBool();
          hitActivate.atkEnable[0] = reader.ReadBool();
          hitActivate.atkEnable[1] = reader.ReadBool();
          hitActivate.atkEnable[2] = reader.ReadBool();
          shake.BinaryDecode(reader);
          procEvent.BinaryDecode(reader);
          
          targetGenIdx = reader.ReadInt32();
          // 発生アクションで指定無ければ強制0指定<=過去データ互換.
          if (targetGenIdx == -1 && type == ProcessType.GeneratorAction ) {
            targetGenIdx = 0;
          }
          genCreateType = (GeneretorCreateType)reader.ReadInt32();
        }
      }
      
      /// <summary>
      /// Null is -1 and the rest count from 0; these ints are what JSON "type" and the binary
      /// stream store.
      /// </summary>
      public enum ProcessType {
        Null = -1,                      // なし.

        Dead = 0,                       // 0:死亡.
        ChangeAction,                   // 1:パラメータをアクション開始時から変更.
        GeneratorAction,                // 2:発生アクションパラメータ.
        AttackLoopDisabled,             // 3:Hit判定の同じターゲットの繰り返し攻撃を禁止.
        EventOnly_TimeReset,            // 4:イベント実行(タイム初期化).
        EventOnly_TimeContinue,         // 5:イベント実行(タイム継続).
      };
    };
  };
}
