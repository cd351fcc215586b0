/*
 * Holds the data for one attack and its hit feedback, and converts it between a flat JSON
 * dictionary and a compact binary stream. Attack carries timing fields plus two payloads, a Damage
 * and a DamageProjectile, but serializes only one of them: the projectile when its id is non-zero
 * on encode, or when the "proj" key is present on decode. ChargeInfo maps how long a charge was
 * held onto one of two attack ids. The static helpers turn sound and effect enum values to and
 * from names, using tables indexed by enum value that must therefore stay in enum order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 *  @class appAttackParam
 *  @brief アプリケーション攻撃パラメータ
 */
public class appAttackParam
{
    /*
     *  @enum DamageKind
     *  @brief ダメージ種別
     */
    public enum DamageKind
    {
        DEFAULT     ,
        POISON      , // 毒
        EXPLOSION   , // 爆発
        NEEDLE      , // 針
        SHOCK       , // 電撃
        FREEZE      , // 凍結

        ARROW       , // 弓
        SLASH       , // 剣
        STRIKE      , // 斧
        STAB        , // 槍
        
        MAGIC_FIRE  ,
        MAGIC_WATER ,
        MAGIC_FOREST,
        MAGIC_LIGHT ,
        MAGIC_DARK  ,

        BURN        , // 火達磨

        /// <summary>
        /// MAX is a count rather than a kind; GetDamageKind can still return it, because Enum.Parse
        /// accepts the name "MAX".
        /// </summary>
        MAX         ,
    }
    /*
     *  @enum DamageType
     *  @brief ダメージの種別
     */
    public enum DamageType
    {
        /// <summary>
        /// Stored as one byte by Damage.BinaryEncode and as an int in JSON, so the explicit values
        /// are the saved form.
        /// </summary>
        ONEOF = 0,  //!< 単体
        RANGE = 1,  //!< 範囲

        MAX
    }
    /*
     *  @enum EffectType
     *  @brief 攻撃エフェクトの種別
     */
    public enum EffectType
    {
        /// <summary>
        /// Each value is the index into m_EffectTbl and is stored as one byte in Damage data, so
        /// inserting a member shifts every later effect in both the table and saved parameters.
        /// </summary>
        NONE         ,  // 0
        DEFAULT      ,  // 1
        ARROW        ,  // 2

        NORMAL       ,  // 3
        CRITICAL     ,  // 4
        ICE          ,  // 5
        THUNDER      ,  // 6

        GUARD        ,  // 7
        JUSTGUARD    ,  // 8

        /// <summary>
        /// MAGIC_DEF through MAGIC_DARK must stay consecutive: GetHitEffectAttr adds an attribute
        /// value to MAGIC_DEF to pick the element variant, and IsHitEffectDefType tests for
        /// MAGIC_DEF alone.
        /// </summary>
        MAGIC_DEF    ,  // 9  : 魔法（属性なし）
        MAGIC_FIRE   ,  // 10 : 魔法（火）
        MAGIC_ICE    ,  // 11 : 魔法（水）
        MAGIC_WOOD   ,  // 12 : 魔法（森）
        MAGIC_SHINE  ,  // 13 : 魔法（光）
        MAGIC_DARK   ,  // 14 : 魔法（闇）

        TEXT_GA      ,  // 15

        ST_IMPACT    ,  // 16

        FIGHTER_L    ,  // 17 : ファイター攻撃時
        FIGHTER_S    ,  // 18 : ファイター攻撃時

        ENEMY_SWORD  ,  // 19 : 敵からの攻撃（剣）
        ENEMY_ARROW  ,  // 20 : 敵からの攻撃（弓）
    
        KILLER       ,  // 21 : キラー攻撃

        COND_POISON  ,  // 22 : 毒状態の継続ダメージ
        COND_BURN    ,  // 23 : 炎上状態の継続ダメージ
        
        MAX          ,
    }
    /*
     *  @enum SeType
     *  @brief SE種別
     */
    public enum SeType
    {
        /// <summary>
        /// Each value is the index into m_SeTbl and is stored as one byte in Damage data, so the
        /// enum and the table have to grow together, in the same order.
        /// </summary>
        NONE = 0,
        DEFAULT,

        HIT_GUARD,
        HIT_JUSTGUARD,
        HIT_CANNON,
        HIT_CRITICAL,

        HIT_ENEMY,
        HIT_GIMMICK,

        ATK_ARROW,
        ATK_GUN,
        ATK_CANNON,
        ATK_COUNTER,

        REFLECT,

        HIT_DMGSMALL,
        HIT_DMGMIDDLE,
        HIT_DMGLARGE,

        HIT_SWORD_S,
        HIT_SWORD_M,
        HIT_SWORD_L,

        HIT_AX_S,
        HIT_AX_M,
        HIT_AX_L,

        HIT_LANCE_S,
        HIT_LANCE_M,
        HIT_LANCE_L,

        HIT_ARROW_S,
        HIT_ARROW_M,
        HIT_ARROW_L,

        HIT_THROW_S,
        HIT_THROW_M,
        HIT_THROW_L,

        HIT_WEAK_POINT,
        HIT_NEEDLE,
        HIT_GUARD2,
        HIT_STDWN,
        HIT_BOMB_S,
        HIT_THUNDER_L,
        HIT_DMGF,
        HIT_ELANCE,
        /// <summary>
        /// HIT_MGS_DEF through HIT_MGS_DARK must stay consecutive, because GetDmgSetAttr adds an
        /// attribute value to HIT_MGS_DEF to reach the element sound.
        /// </summary>
        HIT_MGS_DEF,
        HIT_MGS_FIRE,
        HIT_MGS_ICE,
        HIT_MGS_WOOD,
        HIT_MGS_LIGHT,
        HIT_MGS_DARK,
        HIT_FIGHTER,
        HIT_FIGHTER_CRT,
        HIT_FANNEL,

        COND_POISON,
        COND_BURN,

        HIT_MONST,      // 敵攻撃
        HIT_MONST_CRT,  // 敵クリティカル攻撃

        MAX,
    }

    /*
     *  @class ChargeInfo
     *  @brief チャージ情報
     */
    public class ChargeInfo
    {
        float m_Time;           //!< 最大チャージ時間
        /// <summary>
        /// Derived in Decode as the first level's rate times m_Time; for example, chtime 2 and ch1
        /// 0.5 give 1, which is the earliest time that yields an attack id.
        /// </summary>
        float m_StartTime;      //!< 開始時間
        /// <summary>
        /// Decode always allocates two entries, and GetAttackId iterates over the array length.
        /// </summary>
        Param[] m_Params;       //!< し採決した攻撃パラメータ、配列サイズはチャージレベル数

        //!< パラメータ
        public struct Param
        {
            /// <summary>
            /// This is the fraction of maxTime at which the level is reached. Decode uses 99 when
            /// the key is missing; the clamped ratio in GetAttackId is at most 1, so such a level
            /// is never chosen.
            /// </summary>
            public float rate;  //!< 到達割合
            public string id;   //!< 使用する攻撃パラメータID
        }
        /*
         *  使用するチャージ時間を取得
         */
        public float maxTime { get { return m_Time; } }
        /*
         *  使用するチャージパラメータを取得
         */
        public Param[] param { get { return m_Params; } }
        /*
         *  @brief ChargeInfoの初期化
         */
        public ChargeInfo()
        {
        }
        /*
         *  @brief JSONからの初期化
         *  @param (json) JSONの参照
         */
        public ChargeInfo(IDictionary json)
        {
            Decode(json);
        }
        /*
         *  @brief 有効判定
         */
        public bool isValid
        {
            get {
                // Only the first level's id is checked. The default constructor leaves m_Params
                // null, so a ChargeInfo built without JSON is invalid.
                return m_Params != null && !string.IsNullOrEmpty(m_Params[0].id);
            }
        }
        /*
         *  @brief チャージ開始判定
         */
        public bool IsChargeOn(float time)
        {
            // Any positive time counts as charging once params exist. The level thresholds are not
            // consulted here; GetAttackId decides whether a level was actually reached.
            if ( m_Params == null || time < float.Epsilon )
            {
                return false;
            }
            return true;
        }
        /*
         *  @brief チャージ時間から使用する攻撃パラメータを取得
         *  @param [in] time チャージ時間
         */
        public string GetAttackId(float time)
        {
            // Times before the first threshold give null. Example with chtime 2, ch1 0.5, ch2 1:
            // m_StartTime is 1, so time 0.5 returns null.
            if (m_Params == null || time < m_StartTime)
            {
                return null;
            }

            // Continuing the example, time 1.5 gives a ratio of 0.75, and time 3 gives 1.5, which
            // is clamped to 1.
            float rate = time / m_Time;

            if (rate > 1f)
            {
                rate = 1f;
            }

            // Scans from the last level down and returns the first whose rate is at or below the
            // ratio, so the highest reached level wins. A ratio of 0.75 skips level 2 (rate 1) and
            // returns chatk1, while a ratio of 1 returns chatk2.
            for (int i = m_Params.Length; i > 0; --i)
            {
                if (m_Params[i-1].rate <= rate)
                {
                    return m_Params[i-1].id;
                }
            }
            // Reached when no level qualifies. This includes time 0 with chtime 0: m_StartTime is
            // 0 and the ratio is NaN, so every comparison fails.
            return null;
        }
        /*
         *  @brief JSON Decode
         */
        public void Decode(IDictionary json)
        {
            // Null or empty input keeps the previous state, including a null m_Params.
            if ( json == null || json.Count == 0 )
            {
                return;
            }
            m_Time = MiniJSONUtil.GetSafeFloat(json, "chtime");
            m_Params = new Param[2];

            m_Params[0] = new Param();
            m_Params[0].rate = MiniJSONUtil.GetSafeFloat(json, "ch1", 99f);
            m_Params[0].id = MiniJSONUtil.GetSafeString(json, "chatk1", null);
            m_Params[1] = new Param();
            m_Params[1].rate = MiniJSONUtil.GetSafeFloat(json, "ch2", 99f);
            m_Params[1].id = MiniJSONUtil.GetSafeString(json, "chatk2", null);

            // Must run after m_Time and level 1's rate are set, because it combines both values.
            m_StartTime = m_Params[0].rate * m_Time;
        }
        /*
         *  @brief JSON Encode
         */
        public sysJson Encode()
        {
            return null;
        }
    }

    /*
     *  @class Attack
     *  @brief 攻撃パラメータ
     */
    public class Attack
    {
        public string name;				// 攻撃名
        public bool enabled;
        public string anmName;			// 攻撃モーション名
        public float speed;             // 攻撃再生速度
        public float interval;			// 攻撃の間隔
        public float chargeTime;
        public Damage damage;           // ダメージ情報
        public DamageProjectile damageProjectile; // プロジェクタイル

        /*
         *  @brief 初期化
         */
        public Attack()
        {
            name = string.Empty;
            enabled = false;
            anmName = "default";
            speed = 1f;
            interval = 0;
            // The defaults are a Damage with num 1, which is valid, and a projectile with id 0,
            // which is invalid, so a default attack encodes its damage fields.
            damage = new Damage(null);
            damageProjectile = new DamageProjectile(null);
        }
        public Attack(string _name)
            : this()
        {
            name = _name;
        }
        /*
         *  @breif JSONからの初期化
         *  @param [in] json JSON
         */
        public Attack(IDictionary json)
        {
            // Does not chain to this(), so damage and damageProjectile start as zeroed structs
            // (num 0, id 0) rather than the defaults above, and Decode fills only the payload its
            // JSON selects.
            Decode(json);
        }
        /*
         *  @brief JSONへのエンコード
         */
        public IDictionary Encode()
        {
            IDictionary dic = MiniJSONUtil.CreateDictionary();
            dic.Add("name", name);
            dic.Add("valid", enabled);
            dic.Add("anm", anmName);
            dic.Add("spd", speed);
            dic.Add("itvl", interval);
            dic.Add("charge", chargeTime);

			// Payload keys are merged into the same flat dictionary as the attack fields, which is
			// the shape Decode reads. Their names must therefore stay distinct from name, valid,
			// anm, spd, itvl and charge.
			if (damageProjectile.isValid) {
                IDictionary proj = damageProjectile.Encode();
                if (proj != null)
                {
                    var e = proj.GetEnumerator();
                    while (e.MoveNext()) {
                        dic.Add(e.Key, e.Value);
                    }
                }
            } else {
			    IDictionary dmg = damage.Encode();
                if (dmg != null)
                {
                    var e = dmg.GetEnumerator();
                    while (e.MoveNext()) {
                        dic.Add(e.Key, e.Value);
                    }
                }
            }
            return dic;
        }
        /*
         *  @brief JSONからデコード
         *  @param [in] json 入力
         */
		public void Decode (IDictionary json)
		{
            if ( json == null || json.Count == 0)
            {
                return;
            }
            name = MiniJSONUtil.GetSafeString(json, "name");
            enabled = MiniJSONUtil.GetSafeBool(json, "valid");
            anmName = MiniJSONUtil.GetSafeString(json, "anm");
            speed = MiniJSONUtil.GetSafeFloat(json, "spd");
            interval = MiniJSONUtil.GetSafeFloat(json, "itvl");
            chargeTime = MiniJSONUtil.GetSafeFloat(json, "charge");
			// A zero speed is replaced by 1, matching the default constructor.
			if(speed==0f){
				speed=1f;
			}

            // The presence of proj selects the projectile payload. Encode writes proj only for a
            // valid projectile, so a JSON round trip picks the same payload. The whole dictionary
            // is passed down because payload keys sit beside the attack fields.
            if (json.Contains("proj")) {
                damageProjectile.Decode(json);
            } else {
                damage.Decode(json);
            }
		}
        /*
         *  @brief バイナリエンコード
         */
        public void BinaryEncode(ArrayUtil.Writer writer)
        {
            writer.WriteString(name);
            writer.WriteBool(enabled);
            writer.WriteString(anmName);
            writer.WriteSingle(speed);
            writer.WriteSingle(interval);
            writer.WriteSingle(chargeTime);
            // A one-byte tag precedes the payload, 0 for a projectile and 1 for damage. The field
            // order here must match BinaryDecode exactly.
            if (damageProjectile.isValid)
            {
                writer.WriteByte(0);    // DamageProjectile
                damageProjectile.BinaryEncode(writer);
            }
            else
            {
                writer.WriteByte(1);    // Damage
                damage.BinaryEncode(writer);
            }
        }
        /*
         *  @brief バイナリデコード
         */
        public void BinaryDecode(ArrayUtil.Reader reader)
        {
            name = reader.ReadString();
            enabled = reader.ReadBool();
            anmName = reader.ReadString();
            speed = reader.ReadSingle();
            interval = reader.ReadSingle();
            chargeTime = reader.ReadSingle();
            // A tag other than 0 or 1 decodes neither payload and reads no further bytes.
            byte typeId = reader.ReadByte();
            if (typeId == 0)
            {
                damageProjectile.BinaryDecode(reader);
            }
            else if (typeId == 1)
            {
                damage.BinaryDecode(reader);
            }
        }
    }

    /*
     *  @struct DamageProjectile
     *	@brief プロジェクタイル情報
     */
    public struct DamageProjectile
    {
        public enum PosType
        {
            ARROW = 0,
            MINE,
            ATTACH,
        }
        public enum TargetType
        {
            DIRC = 0,
            DIRC_WORLD,
            DIRC_DISP,
            ENEMY,
            AREA_BASE,
        }
        public string attach;               //!< for AXATTACH
        public long id;                     //!< 射出するプロジェクタイルパラメータID、使用しない場合は0
        public PosType posType;             //!< 射出位置
        public Vector2 posOffset;           //!< 射出位置オフセット
        public TargetType targetType;       //!< 狙う先
        public Vector2 targetOffset;        //!< 狙う先までのオフセット
        public float rate;                  //!< プレイヤーのプロジェクタイルに対する影響倍率 [0, 1]
        public bool followFloor;

        /*
         *  @brief 初期化
         */
        public DamageProjectile(IDictionary json)
        {
            attach = null;
            id = 0;
            posType = PosType.ARROW;
            posOffset = Vector2.zero;
            targetType = TargetType.DIRC;
            targetOffset = Vector2.zero;
            rate = 1f;
            followFloor = false;
            if (json != null)
            {
                Decode(json);
            }
        }
        /*
         *  @brief 有効判定
         */
        public bool isValid
        {
            get {
                // A zero id means no projectile; Attack uses this to choose which payload to
                // serialize.
                return id != 0;
            }
        }
        /***
         *  @brief JSONへのエンコード
         */
        public IDictionary Encode()
        {
            IDictionary dic = MiniJSONUtil.CreateDictionary();
            // proj is written even when zero, but Attack calls this only for a non-zero id, and
            // Attack.Decode tests for this key's presence.
            dic.Add("proj", id);
            dic.Add("cnct", this.attach);
            dic.Add("ptype", (int)posType);
            dic.Add("poff", MiniJSONUtil.Encode(posOffset));
            dic.Add("ttype", (int)targetType);
            dic.Add("toff", MiniJSONUtil.Encode(targetOffset));
            dic.Add("rate", rate);
            dic.Add("followFloor", followFloor);
            return dic;
        }
        /*
         *  @brief JSONデコード
         */
        public void Decode(IDictionary json)
        {
            if ( json == null || json.Count == 0)
            {
                return;
            }
            // Every field is overwritten from the dictionary, replacing the constructor defaults.
            id = MiniJSONUtil.GetSafeLong(json, "proj");
            attach = MiniJSONUtil.GetSafeString(json, "cnct");
            posType = (PosType)MiniJSONUtil.GetSafeInt(json, "ptype");
            posOffset = MiniJSONUtil.GetSafeVector2(json, "poff");
            targetType = (TargetType)MiniJSONUtil.GetSafeInt(json, "ttype");
            targetOffset = MiniJSONUtil.GetSafeVector2(json, "toff");
            rate = MiniJSONUtil.GetSafeFloat(json, "rate");
            followFloor = MiniJSONUtil.GetSafeBool(json, "followFloor");
        }
        /*
         *  @brief バイナリエンコード
         */
        public void BinaryEncode(ArrayUtil.Writer writer)
        {
            writer.WriteInt64(id);
            writer.WriteString(attach);
            // Both enum values are stored as one byte each, matching the byte casts in
            // BinaryDecode.
            writer.WriteByte((int)posType);
            writer.WriteVector2(posOffset);
            writer.WriteByte((int)targetType);
            writer.WriteVector2(targetOffset);
            writer.WriteSingle(rate);
            writer.WriteBool(followFloor);
        }
        /*
         *  @brief バイナリデコード
         */
        public void BinaryDecode(ArrayUtil.Reader reader)
        {
            id = reader.ReadInt64();
            attach = reader.ReadString();
            posType = (PosType)reader.ReadByte();
            posOffset = reader.ReadVector2();
            targetType = (TargetType)reader.ReadByte();
            targetOffset = reader.ReadVector2();
            rate = reader.ReadSingle();
            followFloor = reader.ReadBool();
        }
    }

    /*
     *  @struct Damage
     *  @brief ダメージパラメータ
     */
    public struct Damage
    {
        public appCommonParam.AttrType attr;                        //!< ダメージ種の属性
        public DamageKind kind;                                     //!< ダメージ種別
        public DamageType dmgType;                                  //!< ダメージ範囲の指定
        public SeType dmgSe;                                        //!< ダメージ時のSE
        public EffectType hitEffect;                                //!< ヒット時のエフェクト
        public string reaction;                                     //!< ヒット時のリアクションID
        public float interval;                                      //!< 攻撃間の間隔
        public float rate;                                          //!< ダメージ率
        public int num;                                             //!< 攻撃対象の最大数
        public int hitStop;                                         //!< ダメージ時のヒットストップ時間
        public int hitStopEn;                                       //!< ダメージ時の敵へのヒットストップ

        // 初期化
        public Damage(IDictionary json)
        {
            attr = appCommonParam.AttrType.NONE;
            kind = DamageKind.DEFAULT;
            dmgType = DamageType.ONEOF;
            dmgSe = SeType.DEFAULT;
            hitEffect = EffectType.NORMAL;
            reaction = "damage";
            interval = 0.1f;
            rate = 1f;
            num = 1;
            hitStop = 4;
            // -1 is the default enemy hit stop. BinaryDecode reads it back as a signed byte, so it
            // survives a binary round trip.
            hitStopEn = -1;
            if (json != null)
            {
                Decode(json);
            }
        }
        // @brief 有効判定
        public bool isValid
        {
            get {
                // num is the maximum number of targets. A zeroed struct, such as the one left by
                // Attack's JSON constructor, has num 0 and is invalid.
                return num > 0;
            }
        }
        // JSONへのエンコード
        public IDictionary Encode()
        {
            IDictionary dic = MiniJSONUtil.CreateDictionary();
            // The key rate is shared with DamageProjectile.Encode, which is harmless only because
            // Attack merges just one of the two payloads.
            dic.Add("attr", (int)attr);
            dic.Add("kind", (int)kind);
            dic.Add("type", (int)dmgType);
            dic.Add("se", (int)dmgSe);
            dic.Add("eff", (int)hitEffect);
            dic.Add("reac", reaction);
            dic.Add("rate", rate);
            dic.Add("hitvl", interval);
            dic.Add("hnum", num);
            dic.Add("hstop", hitStop);
            dic.Add("hstop2", hitStopEn);
            return dic;
        }
        /*
         *  @brief JSONデコード
         *  @param [in] json 入力
         */
        public void Decode(IDictionary json)
        {
            if ( json == null || json.Count == 0)
            {
                return;
            }
            attr = (appCommonParam.AttrType)MiniJSONUtil.GetSafeInt(json, "attr");
            kind = (DamageKind)MiniJSONUtil.GetSafeInt(json, "kind");
            dmgType = (DamageType)MiniJSONUtil.GetSafeInt(json, "type");
            dmgSe = (SeType)MiniJSONUtil.GetSafeInt(json, "se");
            hitEffect = (EffectType)MiniJSONUtil.GetSafeInt(json, "eff");
            reaction = MiniJSONUtil.GetSafeString(json, "reac");
            rate = MiniJSONUtil.GetSafeFloat(json, "rate");
            interval = MiniJSONUtil.GetSafeFloat(json, "hitvl");
            num = MiniJSONUtil.GetSafeInt(json, "hnum");
            hitStop = MiniJSONUtil.GetSafeInt(json, "hstop");
            hitStopEn = MiniJSONUtil.GetSafeInt(json, "hstop2");
        }
        /*
         *  @brief バイナリエンコード
         */
        public void BinaryEncode(ArrayUtil.Writer writer)
        {
            // Enum fields, num and hitStop are each written as a single byte, so their values must
            // fit in one byte.
            writer.WriteByte((int)attr);
            writer.WriteByte((int)kind);
            writer.WriteByte((int)dmgType);
            writer.WriteByte((int)dmgSe);
            writer.WriteByte((int)hitEffect);
            writer.WriteString(reaction);
            writer.WriteSingle(rate);
            writer.WriteSingle(interval);
            writer.WriteByte(num);
            writer.WriteByte(hitStop);
            writer.WriteByte(hitStopEn);
        }
        /*
         *  @brief バイナリデコード
         */
        public void BinaryDecode(ArrayUtil.Reader reader)
        {
            attr = (appCommonParam.AttrType)reader.ReadByte();
            kind = (DamageKind)reader.ReadByte();
            dmgType = (DamageType)reader.ReadByte();
            dmgSe = (SeType)reader.ReadByte();
            hitEffect = (EffectType)reader.ReadByte();
            reaction = reader.ReadString();
            rate = reader.ReadSingle();
            interval = reader.ReadSingle();
            num = reader.ReadByte();
            hitStop = reader.ReadByte();
            // The sbyte cast reinterprets the byte as signed, so 0xFF becomes -1. num and hitStop
            // above are read unsigned, in the range 0 to 255.
            hitStopEn = (sbyte)reader.ReadByte();
        }
    }
    /*
     *  @brief ダメージ種別名から種別に変換
     */
    public static DamageKind GetDamageKind(string id)
    {
        // Parses the enum member name case-sensitively. Enum.Parse also accepts numeric text, so
        // "3" gives NEEDLE. Any failure is logged and maps to DEFAULT.
        if (!string.IsNullOrEmpty(id))
        {
            try
            {
                return (DamageKind)System.Enum.Parse(typeof(DamageKind), id);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.Log(e);
                return DamageKind.DEFAULT;
            }
        }
        return DamageKind.DEFAULT;
    }
    /*
     *  @brief SE名からSE種別に変換
     */
    public static SeType GetSeType(string id)
    {
        if( !string.IsNullOrEmpty(id) )
        {
            // Matches the enum member name, not the table's sound name: "HIT_GUARD" yields
            // HIT_GUARD while "hitGuard" yields NONE. The test compares string hash codes against
            // each member below MAX.
            int hashId = id.GetHashCode();
            for (int i = 0; i < (int)SeType.MAX; ++i)
            {
                SeType type = (SeType)i;
                if( hashId == type.ToString().GetHashCode() )
                {
                    return type;
                }
            }
        }
        return SeType.NONE;
    }
    /*
     *  @brief SE種別からSE名に変換
     */
    public static string GetSeName(SeType type)
    {
        int id = (int)type;
        // The enum value is the table index. Values at or beyond the table length return an empty
        // string.
        if (id < m_SeTbl.Length)
        {
            return m_SeTbl[id];
        }
        return string.Empty;
    }
    /*
     *  @brief エフェクト名からエフェクト種別に変換
     */
    public static EffectType GetEffectType(string id)
    {
        if( !string.IsNullOrEmpty(id) )
        {
            // Works like GetSeType: it compares hash codes of enum member names, so an effect
            // asset name from m_EffectTbl maps to NONE.
            int hashId = id.GetHashCode();
            for (int i = 0; i < (int)EffectType.MAX; ++i)
            {
                EffectType type = (EffectType)i;
                if( hashId == type.ToString().GetHashCode() )
                {
                    return type;
                }
            }
        }
        return EffectType.NONE;
    }
    /*
     *  @brief エフェクト種別からエフェクト名に変換
     */
    public static string GetEffectName(EffectType type)
    {
        int id = (int)type;
        // The enum value indexes m_EffectTbl directly; several types share one name, for example
        // DEFAULT and ARROW.
        if (id < m_EffectTbl.Length)
        {
            return m_EffectTbl[id];
        }
        return string.Empty;
    }

    ///< SE名テーブル
    static string[] m_SeTbl = new string[]{
        string.Empty,
        "atkEnemy",

        "hitGuard",
        "hitJustGuard",
        "hitCannon",
        "atkCritical",
        
        "atkEnemy",
        "atkObject",
        
        "atkArrow",
        "atkGun",
        "atkCannon",
        "atkCounter",
        "reflect",
        "dmgS",
        "dmgM",
        "dmgL",
        "swordAtkS",
        "swordAtkM",
        "swordAtkL",
        "axAtkS",
        "axAtkM",
        "axAtkL",
        "lanceAtkS",
        "lanceAtkM",
        "lanceAtkL",
        "arrowAtkS",
        "arrowAtkM",
        "arrowAtkL",
        "throwAtkS",
        "throwAtkM",
        "throwAtkL",
        "hitWeak",
        "hitNeedleWood",
        "guard2",
        "statusDown3",
        "bombAtkS",
        "hitShock",
        "damegeFieldhit",
        "electricLanceHit",
        "fireMgcShot",
        "fireMgcShot",
        "iceMgcShot",
        "woodMgcShot",
        "lightMgcShot",
        "darkMgcShot",
        "cFighterHit",
        "cFighterCritical",
        "cFunnelHit",
        
        // HIT_CONDITION（コンディション用）
        "aPoisonHit",
        "aBurnHit",
        
        // HIT_MONST
        "mSsHit",
        "mSsFinish",
    };
    /*
     *  @brief エフェクトテーブル
     */
    static string[] m_EffectTbl = new string[]{
        string.Empty,
        "eff_hit_normal",
        "eff_hit_normal",
        
        "eff_hit_sword01_n",
        "eff_hit_critical",
        
        "eff_hit_normal",
        "eff_thundershock",
        
        "eff_hit_guard",
        "eff_hit_justguard",

        "eff_hit_mg_fire",
        "eff_hit_mg_fire",
        "eff_hit_mg_ice",
        "eff_hit_mg_wood",
        "eff_hit_mg_shine",
        "eff_hit_mg_dark",

        "Eff_genki_soundeffect",

        "eff_arrow_ST_impact",

        "eff_hit_Ft_L",
        "eff_hit_Ft_S",

        "Eff_enemy_hit_sword",
        "Eff_enemy_hit_arrow",

        "Eff_hit_killer_sword",

        "Eff_hit_statedown",
        "Eff_hit_statedown",
    };
}
