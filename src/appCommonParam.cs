/*
 * Holds game-wide tuning values, lookup tables and enums, and loads a two-section parameter file
 * into per-category key/value tables. Initialize allocates the category array. The Load coroutine
 * then reads params/common.txt and parses it as JSON, and Decode builds a CategoryTable for the
 * system and game sections. Load afterwards copies a set of game floats into the obscured static
 * fields. CategoryTable wraps each JSON value in a ConstBase subclass chosen by its runtime type,
 * and the GetConst helpers read through it, returning a type default when a table or key is
 * absent. The remaining helpers map enum values or names to depths, attribute multipliers, weapon
 * priority, range and sort order.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class appCommonParam
{
    // ステージカテゴリ数最大
    public const int STAGE_CATEGOTY_MAX = 4;

    // 熱血できるレアリティ
    public const int UNIT_LIFT_RARITY = 5;

    /// <summary>
    /// コンテンツラインできるレアリティ
    /// </summary>
    public const int CONTENT_LINE_ENABLE_RARITY = 5;

    /// <summary>
    /// 虹ゲージできるレアリティ
    /// </summary>
    public const int RAINBOW_ENABLE_RARITY = 6;


    /// <summary>
    /// 加護の最大数
    /// </summary>
    public static int LUCK_MAX = 199;

    /// <summary>
    /// 加護の拡張された最大数
    /// </summary>
    public static int LUCKEXT_MAX = 1199;

    /// <summary>
    /// プレイヤ数最大
    /// </summary>
    public static int PLAYER_MAX = 3;

    /// <summary>
    /// リバイブマックス
    /// </summary>
    public static int REVIVE_MAX = 3;

    /// <summary>
    /// レスキューマックス
    /// </summary>
    public static int RESCUE_MAX = 3;

    // ユーザ名の最大文字数
    public static int USER_NAME_LENGTH_MAX = 12;

    // ソート時の種族優先順位
    public static readonly SpeciesType[] SPECIES_SORT_PRIORITY_TABLE = new SpeciesType[] {
        SpeciesType.FAIRY   ,
        SpeciesType.HUMAN   ,
        SpeciesType.BEAST   ,
        SpeciesType.STONE   ,
        SpeciesType.EIDOLON ,
        SpeciesType.DEVIL   ,
        SpeciesType.SUBHUM  ,
        SpeciesType.ROBO    ,
        SpeciesType.GOD     ,
        SpeciesType.DRAGON  ,
        SpeciesType.GIMMICK ,
        SpeciesType.UNDEAD
    };

    // 武器種別が優先される順序
    static private int[] WEAPON_PRIORITY = new int[(int)WeaponType.MAX] {
        int.MaxValue,
        100,
        100,
        110,
        200,
        300,
        300,
        300,
    };

    // 天候リスト
    public static int INVALID_WEATHER_ID = 0;
    /// <summary>
    /// These int constants match WeatherReportId for 1 to 4, but WeatherType only for 1 to 3, since
    /// WeatherType.STORM is 6 while WEATHER_STORM is 4.
    /// </summary>
    public static int WEATHER_THUNDER = (1);
    public static int WEATHER_MIST    = (2);
    public static int WEATHER_RAIN    = (3);
    public static int WEATHER_STORM   = (4);

    // システム共通パラメータテーブル（params/common.txt）
    static CategoryTable[] m_CategoryTable = null;

    // 素早さの基準値
    public static ObscuredFloat MOV_SPEED_BASE = 1f;
    // ダッシュ移行時間
    public static ObscuredFloat RUN2DASH_TIME = 0.8f;
    // ダッシュ時間
    public static ObscuredFloat DASH_TIME = 0.5f;
    // ダメージ食らった時の振動間隔
    public static ObscuredFloat DAMAGE_SHAKE_INTERVAL = 0.2f;
    // ガードLv1時間
    public static ObscuredFloat GUARD_LV1_TIME = 10f;
    // ガードLv1バフ攻撃倍率
    public static ObscuredFloat GUARD_LV1_POW = 1.10f;
    // ガードLv1ダメージ削減割合
    public static ObscuredFloat GUARD_LV1_DMGCUT = 0.0f;
    // ガードLv2時間
    public static ObscuredFloat GUARD_LV2_TIME = 15f;
    // ガードLv2バフ攻撃倍率
    public static ObscuredFloat GUARD_LV2_POW = 1.20f;
    // ガードLv2ダメージ削減割合
    public static ObscuredFloat GUARD_LV2_DMGCUT = 0.0f;
    // ガードLv3時間
    public static ObscuredFloat GUARD_LV3_TIME = 20f;
    // ガードLv3バフ攻撃
    public static ObscuredFloat GUARD_LV3_POW = 1.30f;
    // ガードLv3ダメージ削減割合
    public static ObscuredFloat GUARD_LV3_DMGCUT = 0.0f;
    // ジャストガード時間
    public static ObscuredFloat JUSTGUARD_TIME = 0.1f;

    /// <summary>
    /// パラメータキー：スタミナ
    /// </summary>
    public static string STAMINA = "stmn";

    /// <summary>
    /// スタミナBOXの初期サイズ
    /// </summary>
    public static string FIRST_BOX = "first_box";

    /// <summary>
    /// スタミナBOXの最大サイズ
    /// </summary>
    public static string MAX_BOX = "max_box";

    /// <summary>
    /// スタミナBOXのサイズが上がるまでに必要なステージクリアした回数
    /// </summary>
    public static string ADD_BOX = "add_box";

    /// <summary>
    /// 契約書更新バージョン
    /// </summary>
    public static string CONTRACT_VER = "contract_ver";

    /// <summary>
    /// パラメータキー：購入制限フラグ
    /// </summary>
    public static string FORBID_BUY = "forbid_buy";

    /// <summary>
    /// パラメータキー：基準攻撃速度
    /// </summary>
    public static string ATTACK_SPEED = "atkspd";

    /// <summary>
    /// パラメータキー：熱血攻撃補正倍率
    /// </summary>
    public static string ANGER_ATTACK_VALUE = "angatk_val";

    /// <summary>
    /// パラメータキー：熱血ダメージ補正倍率
    /// </summary>
    public static string ANGER_DAMAGE_VALUE = "angdmg_val";

    /// <summary>
    /// パラメータキー：ガード時間猶予
    /// </summary>
    public static string GUARD_TIME = "guard_time";

    /// <summary>
    /// パラメータキー：ガード待ち時間
    /// </summary>
    public static string GUARD_WAIT = "guard_wait";

    /// <summary>
    /// パラメータキー：ガード時のダメージ削減割合
    /// </summary>
    public static string GUARD_DAMAGE_RATE = "guard_rate";

    /// <summary>
    /// パラメータキー：ジャンプの初速度
    /// </summary>
    public static string JUMP_SPEED = "jumpspd";

    /// <summary>
    /// パラメータキー：ジャンプの初速度（大ジャンプ時）
    /// </summary>
    public static string JUMP_SPEED_L = "jumpspd_l";

    /// <summary>
    /// パラメータキー：打ち上げの初速度
    /// </summary>
    public static string BLOW_UPPER_SPEED = "blowspd_up";

    /// <summary>
    /// パラメータキー：遠距離攻撃の可動域判定基準
    /// </summary>
    public static string LRANGE_CHECK_DIST = "lrange_checkdist";

    /// <summary>
    /// パラメータキー：遠距離攻撃の可動域までの移動時間
    /// </summary>
    public static string LRANGE_MOVE_TIME = "lrange_movetime";

    /// <summary>
    /// パラメータキー：ダメージ宝箱の出現レート
    /// </summary>
    public static string DAMAGE_TREASURE_RATE = "damage_treasure";

    /// <summary>
    /// パラメータキー：ボスBGM変更倍率
    /// </summary>
    public static string BOSS_BGM_CHANGE_RATE = "change_bgm_boss";


    /// <summary>
    /// 準備できているかどうか
    /// </summary>
    public static bool isValid
    {
        // Becomes true as soon as Initialize has allocated the category array, even before Load
        // has filled it, so the entries may still be null.
        get { return (m_CategoryTable != null); }
    }


    /// <summary>
    /// 共通パラメータの初期化
    /// </summary>
    public static void Initialize()
    {
        // Allocates one slot per Category below MAX, which gives two slots (SYSTEM and GAME), all
        // null until Decode fills them. Decode and every GetConst lookup index this array, so this
        // must run before them.
        m_CategoryTable = new CategoryTable[(int)Category.MAX];

        // The forced collection runs only when the safe-mode preference is set.
        if (appPlayerPrefs.GetSafeMode())
            GC.Collect();
    }

    /// <summary>
    /// 共通パラメータのローディング
    /// </summary>
    /// <returns></returns>
    public static IEnumerator Load()
    {
        string text;
        sysAssetLoader.RequestInfo req;

        // テキストロード
        req = appAsset.loader.LoadBuiltin("params/common.txt");
        // Polls the loader once per frame, resuming here until the request is no longer busy.
        while (req.isBusy == true)
        {
            yield return null;
        }

        text = req.GetText();
        if (!string.IsNullOrEmpty(text))
        {
            // A file holding a single JSON object is wrapped as [ {...} ], so Decode can always
            // take element zero of a list.
            if (text[0] != '[')
            {
                // 配列じゃなかったら配列にしてあげる
                System.Text.StringBuilder sb = new System.Text.StringBuilder(text);
                sb.Insert(0, '[');
                sb.Insert(sb.Length, ']');
                text = sb.ToString();
            }
            // On a decode failure the code only logs an error and carries on, so the reads below
            // fall back to type defaults.
            if (!Decode((IList)MiniJSON.Json.Deserialize(text)))
            {
                appDebugMenu.LogError("デコードに失敗 > " + req.name);
            }
        }
        else
        {
            appDebugMenu.LogError("ファイルロードに失敗 > " + req.name);
            // An empty or missing file logs an error and then yields forever, so a caller waiting
            // on this coroutine never gets past it.
            while (true)
            {
                yield return null;
            }
        }

        // 値の調整
        MOV_SPEED_BASE = (1f / GetConstFloat(appCommonParam.Category.GAME, "movspd"));
        // Each read overwrites the field's declared default. An absent key gives 0, not the value
        // shown on the field declaration.
        RUN2DASH_TIME = GetConstFloat(appCommonParam.Category.GAME, "run2dash_time");
        DASH_TIME = GetConstFloat(appCommonParam.Category.GAME, "dash_time");
        DAMAGE_SHAKE_INTERVAL = GetConstFloat(appCommonParam.Category.GAME, "damage_shake_interval");
        GUARD_LV1_TIME = GetConstFloat(appCommonParam.Category.GAME, "guard1_buf_time");
        GUARD_LV1_POW = GetConstFloat(appCommonParam.Category.GAME, "guard1_buf_pow");
        GUARD_LV1_DMGCUT = GetConstFloat(appCommonParam.Category.GAME, "guard1_dmgcut");
        GUARD_LV2_TIME = GetConstFloat(appCommonParam.Category.GAME, "guard2_buf_time");
        GUARD_LV2_POW = GetConstFloat(appCommonParam.Category.GAME, "guard2_buf_pow");
        GUARD_LV2_DMGCUT = GetConstFloat(appCommonParam.Category.GAME, "guard2_dmgcut");
        GUARD_LV3_TIME = GetConstFloat(appCommonParam.Category.GAME, "guard3_buf_time");
        GUARD_LV3_POW = GetConstFloat(appCommonParam.Category.GAME, "guard3_buf_pow");
        GUARD_LV3_DMGCUT = GetConstFloat(appCommonParam.Category.GAME, "guard3_dmgcut");
        JUSTGUARD_TIME = GetConstFloat(appCommonParam.Category.GAME, "justguard_time");

        // テキスト解放
        text = null;

        if (appPlayerPrefs.GetSafeMode())
            GC.Collect();
        req.Unload();
    }

    /// <summary>
    /// パース
    /// </summary>
    /// <param name="json"></param>
    static public bool Decode(IList json)
    {
        // Returns false without touching the tables when the parse gave null or an empty list;
        // Load only logs this.
        if (json == null || json.Count == 0)
        {
            // 対象がない場合はパースしない
            return false;
        }

        // データの解析
        IDictionary listBase = (IDictionary)json[0];
        // Only the first list element is read, and it must be a JSON object whose system and game
        // sections become the SYSTEM and GAME tables. A null or empty section gives a table whose
        // lookups all return null. Each call replaces both tables, and the call needs Initialize
        // to have run.
        m_CategoryTable[(int)Category.SYSTEM] = new CategoryTable("system", (IDictionary)listBase["system"]);
        m_CategoryTable[(int)Category.GAME] = new CategoryTable("game", (IDictionary)listBase["game"]);

        return true;
    }


    //---- public function -------------------------------------------------

    /// <summary>
    /// カテゴリテーブルの取得
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    public static CategoryTable GetCategoryTable(Category category)
    {
        // Returns the raw slot, which is null before Decode; unlike GetConst it does no null
        // handling.
        return m_CategoryTable[(int)category];
    }

    /// <summary>
    /// パラメータベースの取得
    /// </summary>
    /// <returns></returns>
    public static ConstBase GetConst(Category category, string key)
    {
        // A null slot returns null instead of throwing. That covers calls before Decode and
        // categories Decode does not fill, but the array itself must already exist.
        CategoryTable table = m_CategoryTable[(int)category];
        if (table != null)
            return table.GetConst(key);
        return null;
    }

    /// <summary>
    /// システム設定値の取得
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static bool GetConstBool(Category category, string key)
    {
        // Absent keys read as false. A number entry reads as true only when it equals exactly 1.
        ConstBase temp = GetConst(category, key);
        if (temp != null)
            return temp.GetBool();
        return false;
    }

    /// <summary>
    /// システム設定値の取得
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static int GetConstInt(Category category, string key)
    {
        // Absent keys read as 0. A float entry is truncated toward zero, so 2.7 gives 2 and -2.7
        // gives -2, and a bool entry gives 1 or 0.
        ConstBase temp = GetConst(category, key);
        if (temp != null)
            return temp.GetInt();
        return default(int);
    }

    /// <summary>
    /// システム設定値の取得
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static long GetConstLong(Category category, string key)
    {
        // Absent keys read as 0L, with the same conversions as GetConstInt but without the
        // narrowing of long entries to int.
        ConstBase temp = GetConst(category, key);
        if (temp != null)
            return temp.GetLong();
        return default(long);
    }

    /// <summary>
    /// システム設定値の取得
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static float GetConstFloat(Category category, string key)
    {
        // Absent keys read as 0f. Integer entries are converted to float and bool entries to 1 or
        // 0.
        ConstBase temp = GetConst(category, key);
        if (temp != null)
            return temp.GetFloat();
        return default(float);
    }

    /// <summary>
    /// システム設定値の取得
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string GetConstString(Category category, string key)
    {
        // Absent keys give an empty string. A key holding a non-string value gives that value's
        // ToString form, so a long 5 gives "5".
        ConstBase temp = GetConst(category, key);
        if (temp != null)
            return temp.GetString();
        return string.Empty;
    }

    /// <summary>
    /// 描画深度の取得
    /// </summary>
    /// <param name="renderDepth"></param>
    /// <returns></returns>
    public static float GetDepth(RenderDepth renderDepth)
    {
        // Takes the enum's integer value and scales it by 0.1, so PLAYER_1 (40) gives 4.0,
        // STAGE_FAR (-100) gives -10.0 and OBJECT_LAYER_3 (1000) gives 100.0.
        float wk = (int)renderDepth;
        return wk * 0.1f;
    }

    /// <summary>
    /// 属性タイプの取得
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static AttrType GetAttrType(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            // Matches by comparing the string hash code of the id with that of each enum name from
            // NONE up to DARK. The id is expected to spell the name exactly, for example "FIRE"
            // returns FIRE.
            int hash_id = id.GetHashCode();

            for (int i = 0; i < (int)AttrType.MAX; ++i)
            {
                AttrType check = (AttrType)i;
                if (hash_id == check.ToString().GetHashCode())
                {
                    return check;
                }
            }
        }
        // Null, empty or unmatched ids return NONE.
        return AttrType.NONE;
    }
    /// <summary>
    /// 属性相性表
    /// 行(第一添字)が攻撃側、列(第二添字)が被ダメージ側の属性となります。
    /// </summary>
    static float[,] ATTR_RATE = new float[(int)AttrType.MAX, (int)AttrType.MAX]
    {            /* none  火     水     森     光     闇*/
        /* X  */  { 1.0f, 1.0f,  1.0f,  1.0f,  1.0f,  1.0f },
        /* 火 */  { 1.0f, 1.0f,  0.7f,  1.3f,  1.0f,  1.0f },
        /* 水 */  { 1.0f, 1.3f,  1.0f,  0.7f,  1.0f,  1.0f },
        /* 森 */  { 1.0f, 0.7f,  1.3f,  1.0f,  1.0f,  1.0f },
        /* 光 */  { 1.0f, 1.0f,  1.0f,  1.0f,  1.0f,  1.3f },
        /* 闇 */  { 1.0f, 1.0f,  1.0f,  1.0f,  1.3f,  1.0f },
    };

    /// <summary>
    /// 属性補正値の算出
    /// </summary>
    static public float CalcAttrType(AttrType dmgType, AttrType atkType)
    {
        // ATTR_RATE rows are the attacker and columns the defender, so the second argument picks
        // the row. CalcAttrType(FOREST, FIRE) reads [1,3] = 1.3, and CalcAttrType(WATER, FIRE)
        // reads [1,2] = 0.7. Fire, water and forest form a cycle, light and dark each take 1.3
        // against the other, and NONE rows and columns are all 1.0.
        return ATTR_RATE[(int)atkType, (int)dmgType];
    }

    /// <summary>
    /// 武器種別の優先順位を取得
    /// </summary>
    static public int GetWeaponPriority(WeaponType weaponType)
    {
        // WEAPON_PRIORITY has one entry per WeaponType below MAX. NONE maps to int.MaxValue, SWORD
        // and AX to 100, SPEAR to 110, THROW to 200, and MAGIC, BOW and CANNON to 300. Passing MAX
        // or NUM, both 8, indexes past the end and throws IndexOutOfRangeException.
        return WEAPON_PRIORITY[(int)weaponType];
    }

    /// <summary>
    /// ジョブタイプの取得
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static JobType GetJobType(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            // Uses the same hash-code match as GetAttrType, over the names NONE through ESPER.
            // Null, empty or unmatched ids give NONE.
            int hash_id = id.GetHashCode();

            for (int i = 0; i < (int)JobType.MAX; ++i)
            {
                JobType check = (JobType)i;
                if (hash_id == check.ToString().GetHashCode())
                {
                    return check;
                }
            }
        }
        return JobType.NONE;
    }

    /// <summary>
    /// 武器種別と射程タイプのリンク
    /// </summary>
    public static RangeType GetRangeType(appCommonParam.WeaponType weaponType)
    {
        // Sword, axe, spear and throw map to SHORT; magic, bow and cannon map to LONG.
        if (weaponType == appCommonParam.WeaponType.SWORD ||
            weaponType == appCommonParam.WeaponType.AX ||
            weaponType == appCommonParam.WeaponType.SPEAR ||
            weaponType == appCommonParam.WeaponType.THROW)
        {
            return appCommonParam.RangeType.SHORT;
        }
        else if (weaponType == appCommonParam.WeaponType.MAGIC ||
            weaponType == appCommonParam.WeaponType.BOW ||
            weaponType == appCommonParam.WeaponType.CANNON)
        {
            return appCommonParam.RangeType.LONG;
        }
        // NONE and any other value also land here, so this method returns only SHORT or LONG,
        // never MIDDLE or NONE.
        return appCommonParam.RangeType.SHORT;
    }

    /// <summary>
    /// ソート優先度の取得
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static int GetSortPriorityFromSpecies(SpeciesType type)
    {
        // The result is the species' position in SPECIES_SORT_PRIORITY_TABLE, not its enum value,
        // so FAIRY gives 0, HUMAN 1 and UNDEAD 11. NONE and MAX are not in the table and get
        // int.MaxValue, which places them after every listed species in an ascending sort.
        int result = System.Array.FindIndex(SPECIES_SORT_PRIORITY_TABLE, o => o == type);
        return result >= 0 ? result : int.MaxValue;
    }

    //---- inner class(es) -------------------------------------------------

    /// <summary>
    /// パラメータベース
    /// </summary>
    public class ConstBase
    {
        /// <summary>
        /// Holds the JSON key. The constructor passes the raw value to the virtual Decode, which
        /// each subclass overrides to fill its own value field.
        /// </summary>
        string m_Id;

        /// <summary>
        /// Decode is a virtual call made from the base constructor, so it runs before the subclass
        /// constructor body. The subclass bodies are empty, and anything assigned there would
        /// overwrite the decoded value.
        /// </summary>
        public ConstBase(string key, object val)
        {
            m_Id = key;
            Decode(key, val);
        }

        public string GetId()
        {
            return m_Id;
        }

        /// <summary>
        /// The base getters return neutral values (null, false, 0). A subclass keeps them for any
        /// conversion it does not override, as ConstString does for its numeric and bool getters.
        /// </summary>
        public virtual string GetString()
        {
            return null;
        }

        public virtual bool GetBool()
        {
            return false;
        }

        public virtual int GetInt()
        {
            return 0;
        }

        public virtual long GetLong()
        {
            return 0;
        }

        public virtual float GetFloat()
        {
            return 0f;
        }

        public virtual void Decode(string key, object val)
        {

        }
    }

    /// <summary>
    /// パラメータbool
    /// </summary>
    public class ConstBool : ConstBase
    {
        /// <summary>
        /// Filled by Decode during base construction.
        /// </summary>
        bool m_Value;

        public ConstBool(string key, object var) : base(key, var)
        {

        }

        public override string GetString()
        {
            return m_Value.ToString();
        }

        public override bool GetBool()
        {
            return m_Value;
        }

        public override long GetLong()
        {
            // A bool converts to 1 or 0 in every numeric getter.
            return (m_Value ? 1 : 0);
        }

        public override int GetInt()
        {
            return (m_Value ? 1 : 0);
        }

        public override float GetFloat()
        {
            return (m_Value ? 1 : 0);
        }

        public override void Decode(string key, object var)
        {
            // Unboxing cast; CategoryTable builds this class only for values whose runtime type is
            // bool.
            m_Value = (bool)var;
        }
    }

    /// <summary>
    /// パラメータint
    /// </summary>
    public class ConstLong : ConstBase
    {
        /// <summary>
        /// Filled by Decode during base construction; it stays 0 when the boxed value is neither
        /// long nor int.
        /// </summary>
        long m_Value;

        public ConstLong(string key, object var) : base(key, var)
        {

        }

        public override string GetString()
        {
            return m_Value.ToString();
        }

        public override bool GetBool()
        {
            // Only exactly 1 reads as true; 0, 2 and -1 all read as false.
            return m_Value == 1;
        }

        public override long GetLong()
        {
            return m_Value;
        }

        public override int GetInt()
        {
            // Narrowing cast, so values outside the int range do not pass through unchanged.
            return (int)m_Value;
        }

        public override float GetFloat()
        {
            return (float)m_Value;
        }

        public override void Decode(string key, object var)
        {
            // Accepts a boxed long or a boxed int, widening the int; any other runtime type leaves
            // the value at 0.
            if (var.GetType() == typeof(long))
            {
                m_Value = (long)var;
            }
            else if (var.GetType() == typeof(int))
            {
                m_Value = (int)var;
            }
        }
    }

    /// <summary>
    /// パラメータfloat
    /// </summary>
    public class ConstFloat : ConstBase
    {
        /// <summary>
        /// Filled by Decode during base construction; it stays 0 when the boxed value is neither
        /// double nor float.
        /// </summary>
        float m_Value;

        public ConstFloat(string key, object var) : base(key, var)
        {

        }

        public override string GetString()
        {
            return m_Value.ToString();
        }

        public override bool GetBool()
        {
            // True only for exactly 1.0; 0.999 and 2.0 both read as false.
            return m_Value == 1f;
        }

        public override long GetLong()
        {
            // Casts truncate toward zero, so 2.7 gives 2 and -2.7 gives -2, here and in GetInt.
            return (long)m_Value;
        }

        public override int GetInt()
        {
            return (int)m_Value;
        }

        public override float GetFloat()
        {
            return m_Value;
        }

        public override void Decode(string key, object var)
        {
            // A boxed double is unboxed as double first and then narrowed to float, dropping
            // digits beyond float precision.
            if (var.GetType() == typeof(double))
            {
                m_Value = (float)(double)var;
            }
            else if (var.GetType() == typeof(float))
            {
                m_Value = (float)var;
            }
        }
    }

    /// <summary>
    /// パラメータstring
    /// </summary>
    public class ConstString : ConstBase
    {
        string m_Value;

        public ConstString(string key, object var) : base(key, var)
        {

        }

        /// <summary>
        /// Only string access is overridden; the bool and numeric getters come from ConstBase and
        /// give false or 0.
        /// </summary>
        public override string GetString()
        {
            return m_Value;
        }

        public override void Decode(string key, object var)
        {
            // Unboxing to string; CategoryTable reaches this only for values whose runtime type is
            // string.
            m_Value = (string)var;
        }
    }

    /// <summary>
    /// パラメータテーブル
    /// </summary>
    public class CategoryTable
    {
        /// <summary>
        /// Stays empty, and m_Consts stays null, when the section passed to Decode is null or
        /// empty.
        /// </summary>
        string m_Id = string.Empty;

        Dictionary<string, ConstBase> m_Consts;

        public CategoryTable(string key, IDictionary json)
        {
            Decode(key, json);
        }

        public string GetId()
        {
            return m_Id;
        }


        /// <summary>
        /// Returns null when the table came from an empty section or the key is absent. The static
        /// GetConst helpers turn that null into a type default.
        /// </summary>
        public ConstBase GetConst(string key)
        {
            if (m_Consts != null)
            {
                ConstBase temp = null;
                if (m_Consts.TryGetValue(key, out temp))
                    return temp;
            }
            return null;
        }

        public string GetString(string key)
        {
            return null;
        }

        public void Decode(string key, IDictionary json)
        {
            // A null or empty section leaves the table empty instead of throwing.
            if (json == null || json.Count == 0)
            {
                // 対象がない場合はパースしない
                return;
            }

            m_Id = key;
            // Each call builds a fresh dictionary, so calling Decode again replaces earlier
            // entries.
            m_Consts = new Dictionary<string, ConstBase>();

            IDictionaryEnumerator pEnum = json.GetEnumerator();
            while (pEnum.MoveNext())
            {
                string key2 = (string)pEnum.Key;
                // If a key is already present, the later value is skipped and the first one kept.
                if (!m_Consts.ContainsKey(key2))
                {
                    // The runtime type picks the subclass: int or long become ConstLong, float or
                    // double ConstFloat, bool ConstBool and string ConstString. Whether a number
                    // lands in ConstLong or ConstFloat therefore depends on the type the JSON
                    // parser produced, and the getters convert either way.
                    Type objType = pEnum.Value.GetType();
                    if ((objType == typeof(int)) || (objType == typeof(long)))
                    {
                        m_Consts.Add(key2, new ConstLong(key2, pEnum.Value));
                    }
                    else if ((objType == typeof(float)) || (objType == typeof(double)))
                    {
                        m_Consts.Add(key2, new ConstFloat(key2, pEnum.Value));
                    }
                    else if (objType == typeof(bool))
                    {
                        m_Consts.Add(key2, new ConstBool(key2, pEnum.Value));
                    }
                    else if (objType == typeof(string))
                    {
                        // Values of any other type, such as nested lists or objects, are not
                        // stored, so lookups for their keys return null.
                        m_Consts.Add(key2, new ConstString(key2, pEnum.Value));
                    }
                }
            }
        }
    }// class CategoryTable

    /// <summary>
    /// The values index m_CategoryTable; MAX is its length and not a real category.
    /// </summary>
    public enum Category
    {
        // システム
        SYSTEM,
        // ゲーム
        GAME,
        // 最大
        MAX,
    }

    // 描画深度
    public enum RenderDepth
    {
        /// <summary>
        /// GetDepth scales these values by 0.1. Several names share a value: NONE, STAGE_GROUND and
        /// OBJECT_LAYER_1 are all 0 and give the same depth.
        /// </summary>
        NONE = 0,

        STAGE_FAR = -100, //!< 背景（遠）
        STAGE_NEAR = -50, //!< 背景（近）

        STAGE_GROUND = 0, //!< 地面
        ENERGY_BOMB = 5,  //!< エネルギー爆発

        PLAYER_4 = 10,    //!< プレイヤー4
        PLAYER_3 = 20,    //!< プレイヤー3
        PLAYER_2 = 30,    //!< プレイヤー2
        PLAYER_1 = 40,    //!< プレイヤー1

        TREASUREBOX = 45,

        //プレイヤーとギミックの間に表示
        GIMMICK_NEAR = 50, //!< ギミック（近）

        /// <summary>
        /// The CHARA entries take consecutive values 56 to 63, which GetDepth turns into 5.6 to
        /// 6.3.
        /// </summary>
        CHARA_S = 56,
        CHARA_M = 57,
        CHARA_MM = 58,
        CHARA_ML = 59,
        CHARA_L = 60,
        CHARA_LM = 61,
        CHARA_LL = 62,
        CHARA_MBOSS = 63,

        GIMMICK_ATTACK = 80,

        // プレイヤギミックボスの間に表示
        GIMMICK = 90,    //!< ギミック

        CHARA_BOSS = 115,

        BACK_OFFSET = 70,

        DEBUG_PLANE = 180,

        /// <summary>
        /// The OBJECT_LAYER values step by 500, giving depths 0, 50 and 100.
        /// </summary>
        OBJECT_LAYER_1 = 0,
        OBJECT_LAYER_2 = 500,
        OBJECT_LAYER_3 = 1000,
    }

    /// <summary>
    /// NORMAL through HARD take 0 to 3, and DEBUG is set apart at 99.
    /// </summary>
    public enum StageCategory
    {
        NORMAL,
        EVENT,
        TICKET,
        HARD,
        DEBUG = 99,
    }

    public enum StageType
    {
        NORMAL = 0,

        KAME_FORECAST = 10,   // カメ予知
        KAME = 11,

        RARE_KAME_FORECAST = 12,   // レアカメ予知
        RARE_KAME = 13,

        TAS = 14,

        DAY = 20,

        ADVENT_4 = 30,      // 4人目降臨
        ADVENT_5 = 31,      // 5人目降臨

        BEGINNER_MULTI = 40, // 初心者マルチ

        DEBUG = -1
    }

    public enum StageResult
    {
        NONE,
        GAMECLEAR,
        GAMEOVER,
        TIMEOVER,
    }

    /// <summary>
    /// MAX and NUM share the value 8 and size WEAPON_PRIORITY; they are counts, not weapons.
    /// </summary>
    public enum WeaponType
    {
        NONE,
        SWORD,      // 剣
        AX,         // 斧
        SPEAR,      // 槍
        THROW,      // 投擲
        MAGIC,      // 魔法
        BOW,        // 弓
        CANNON,     // 銃砲
        MAX,
        NUM = MAX,  // 種類の数
    }

    public enum RenderLevel
    {
        LOW,
        HIGH,
    }

    public enum SexType
    {
        NONE = 0,
        MAN,
        WOMAN,
    }

    /// <summary>
    /// MAX and NUM, both 6, size both dimensions of ATTR_RATE and bound the name search in
    /// GetAttrType.
    /// </summary>
    public enum AttrType
    {
        NONE = 0,
        FIRE,     //!< 火
        WATER,      //!< 水
        FOREST,     //!< 森
        LIGHT,      //!< 光
        DARK,       //!< 闇
        MAX,
        NUM = MAX,  //!< 種類の数
    }

    public enum RangeType
    {
        NONE = 0,
        SHORT,      //!< 近距離
        MIDDLE,     //!< 中距離
        LONG,       //!< 遠距離

    }

    public enum QuestDifficult
    {
        NONE = 0,
        LEVEL_1,
        LEVEL_2,
        LEVEL_3,
        LEVEL_4,
        LEVEL_5,

    }

    public enum QuestReward
    {
        NONE = 0,
        PAY_STONE,

    }

    /// <summary>
    /// GIMMICK is 10, FAIRY starts at 100, and the following names count up to UNDEAD at 110, with
    /// MAX at 111. GetSortPriorityFromSpecies ranks by its own table order, not by these values.
    /// </summary>
    public enum SpeciesType
    {
        NONE = 0,
        GIMMICK = 10,
        FAIRY = 100,
        BEAST,
        STONE,
        EIDOLON,
        DEVIL,
        SUBHUM,
        ROBO,
        DRAGON,
        GOD,
        HUMAN,
        UNDEAD,

        MAX
    }

    /// <summary>
    /// Values run from NONE at 0 to ESPER at 25. MAX and NUM, both 26, bound the name search in
    /// GetJobType.
    /// </summary>
    public enum JobType
    {
        NONE = 0,

        FIGHTER, // ファイター
        WARRIOR, // ウォーリアー
        LANCER, // ランサー
        ARCHER, // アーチャー
        BLACK_MAGE, // 黒魔道士
        BERSERKER, // バーサーカー
        FENCER, // フェンサー
        ASSASSIN, // 暗殺者
        SAMURAI, // 侍
        GRAPPLER, // グラップラー
        REAPER,	// リーパー
        HOLY_KNIGHT, // 聖騎士
        SOLDIER, // 兵士
        GUARDIAN, // ガーディアン
        EXECUTIONER, // 処刑人
        SNIPER, // 狙撃手
        GUNNER, // ガンナー
        DESTROYER, // デストロイヤー
        CANNONEER, // 砲手
        SHOOTER, // シューター
        WHITE_MAGE, // 白魔道士
        SUMMONER, // 召喚士
        NECROMANCER, // ネクロマンサー
        NINJA, // 忍者
        ESPER, // エスパー

        MAX,
        NUM = MAX, // 種類の数
    }

    /// <summary>
    /// スピードクリアランク
    /// </summary>
    public enum SpeedClearRank
    {
        /// <summary>
        /// With NONE at -1, B, A and S take 0, 1 and 2, so the values rise from B to S.
        /// </summary>
        NONE = -1,
        B = 0,
        A = 1,
        S = 2,

    }

    public enum EventTypeId
    {
        NONE = 0,
        OPEN = 1,			//開放
        WEATHER = 2,		//天気
        TEXT = 3,			//文言
        EXP_DOUBLE = 4,		//経験値倍増
        GOLD_DOUBLE = 5,	//金倍増
        DROP_TRIPLE = 6,	//素材3倍
        STAMINA_HALF = 7,	//スタミナ消費半分
        DROP_DOUBLE = 8,	//ドロップ倍増
    }

    public enum ItemType
    {
        NONE = 0,
        MONEY = 1,    // ゴールド
        COIN = 2,    // コイン
        INGAME = 3,    // アイテム
        CHARA = 4,    // キャラクター
        BUILDUP = 5,    // 熱血練習パートナー
        EVOLUTION = 6,    // 真化素材
        QUEST_TICKET = 7,    // クエストチケット
        CRYSTAL_SHARD = 8,    // クリスタルシャード
        CRYSTAL = 9,    // クリスタル 
        FRIEND_POINT = 10,    // フレンドポイント 
        GACHA_TICKET = 11,    // ガチャチケット 

    }

    public enum CharaCategory
    {
        USER = 1,
        ENEMY = 2,
        BOSS = 3
    }

    public enum TreasureBoxType
    {
        NONE = 0,
        BOX01 = 1,  // 通常
        BOX02 = 2,  // 休憩
        DAMAGE_BOX_NORMAL = 3, // ダメージ通常
        DAMAGE_BOX_RARE = 4,   // ダメージレア

    }

    public enum DropType
    {
        NONE = 0,
        DEAD = 1,
        DAMAGE = 2,
        BLOW = 3,
    }

    public enum CollaboType
    {
        NONE = 0,
        MONST = 1,
    }

    public enum AttackType
    {
        NONE = 0,
        BARRAGE,
        CHARGE,
        MAX,
    }
        public enum QuestDispCond
    {
        SINGLE_MULTI = 0,    //いつも
        SINGLE = 1,		    //ソロのみ
        MULTI = 2,		    //マルチのみ

    }

    //天候
    public enum WeatherType
    {
        /// <summary>
        /// RAIN_4 and RAIN_6 sit between RAIN and STORM, which pushes STORM to 6.
        /// </summary>
        NONE = 0,
        THUNDER = 1,//雷
        MIST = 2,//霧
        RAIN = 3,
        RAIN_4 = 4,
        RAIN_6 = 5,
        STORM = 6,//嵐
    }

    public enum WeatherPatternId
    {
        /// <summary>
        /// With NONE at -1, PAT_A through PAT_H take 0 to 7.
        /// </summary>
        NONE = -1,
        PAT_A = 0,
        PAT_B = 1,
        PAT_C = 2,
        PAT_D = 3,
        PAT_E = 4,
        PAT_F = 5,
        PAT_G = 6,
        PAT_H = 7,
    }

    /// <summary>
    /// Values 1 to 4 name single weather kinds, 5 to 8 their SOMETIME_ variants, and 9 to 18
    /// combinations. MAX (19) is a count, not a report.
    /// </summary>
    public enum WeatherReportId
    {
        NONE = 0,
        THUNDER = 1,		    //雷
        MIST = 2,			//霧
        RAIN = 3,			//雨
        STORM = 4,			//嵐
        SOMETIME_THUNDER = 5,		//雷不定
        SOMETIME_MIST = 6,		    //霧不定
        SOMETIME_RAIN = 7,			//雨不定
        SOMETIME_STORM = 8,		//嵐不定
        THUNDER_MIST = 9,		//雷、霧不定
        THUNDER_RAIN = 10,			//雷、雨不定
        THUNDER_STORM = 11,		//雷、嵐不定
        MIST_RAIN = 12,			//霧、雨不定
        MIST_STORM = 13,		//霧、嵐不定
        RAIN_STORM = 14,			//雨、嵐不定
        THUNDER_MIST_RAIN = 15,		//雷、霧、雨不定
        THUNDER_MIST_STORM = 16,	//雷、霧、嵐不定
        THUNDER_RAIN_STORM = 17,	//雷、雨、嵐不定
        MIST_RAIN_STORM = 18,		//霧、雨、嵐不定
        MAX = 19
    }

    public enum WeatherLaunchType
    {
        NONE = 0,
        LEFT_INJECT = 1,		  // 左から注入
        RIGHT_INJECT = 2,         // 右から注入
    }

}
