/*
 * Holds a name-keyed set of special attacks and converts it to and from JSON and binary. Each
 * attack points at an attack id, with optional generator settings and an optional buffer
 * condition. In JSON, attacks and buffers sit in separate "atk" and "buf" lists; buffer entries
 * carry the owning attack's name and are attached after the attacks are built, so the atk list is
 * processed first. The binary form instead writes each attack with its condition inline, behind a
 * presence flag. The dictionary stays null until something is added or decoded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
/*
 *  @class appSpecialParam
 *  @brief 変り技パラメータ
 */
public class appSpecialParam
{
    /*
     *  @class Attack
     *  @brief 攻撃
     */
    [System.Serializable]
    public class Attack
    {
        public string name;                                         //!< 名称
        public string attackId;                                     //!< 攻撃ID
        public appProjectileParam.Data.GeneratorParam.FireType genFireType; //!< イベント時の射出タイプ
        public float genTime;                                       //!< エイリアンの射出の秒数
        public int genNum;                                          //!< エイリアンの射出数
        public float genRange;                                      //!< エイリアンの射出の範囲
        /// <summary>
        /// Set to BUFFER whenever AddBuf, DecodeBuf or BinaryDecode creates a condition; stays NONE
        /// while condition is null.
        /// </summary>
        public ConditionType conditionType;                         //!< コンディション種別
        public appConditionProcessor condition;                     //!< コンディション
        /*
         *  初期化
         */
        public Attack()
        {
            name = null;
            attackId = null;
            genFireType = appProjectileParam.Data.GeneratorParam.FireType.NONE;
            genTime = 0;
            genNum = 0;
            genRange = 0f;
            conditionType = ConditionType.NONE;
            condition = null;
        }
        /*
         *  @param [in] key 攻撃名称
         *  @param [in] json JSON
         */
        public Attack(string key, IDictionary json)
            : this()
        {
            // The name comes from the caller, because Decode never reads it from the JSON.
            name = key;
            if( json != null )
            {
                Decode(json);
            }
        }
        /*
         *  @brief バッファ情報を追加
         *  @param [in] category カテゴリ
         *  @param [in] prob 発率
         *  @param [in] paramInfo パラメータ情報
         */
        public void AddBuf(int category, float prob, appConditionProcessor.ParamInfo paramInfo)
        {
            // The condition processor is created on the first buffer and reused for later ones.
            if (condition == null)
            {
                conditionType = ConditionType.BUFFER;
                condition = new appConditionProcessor();
            }
            condition.Add(category, prob, paramInfo);
        }
        /*
         *  @brief JSONへのエンコード
         */
        public IDictionary Encode()
        {
            // Buffer data is left out here; EncodeBuf produces it separately for the owner's buf
            // list.
            IDictionary dic = MiniJSONUtil.CreateDictionary();
            dic.Add("name", name);
            dic.Add("atk", attackId);
            dic.Add("etype", (int)genFireType);
            dic.Add("etime", genTime);
            dic.Add("enum", genNum);
            dic.Add("erange", genRange);
            return dic;
        }
        /*
         *  @brief バッファのJSONリストへのエンコード
         */
        public IList EncodeBuf()
        {
            if (condition != null)
            {
                // The attack name is passed along, and appSpecialParam.Decode routes buf entries
                // back to attacks by their name key.
                return condition.Encode(this.name);
            }
            return null;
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
            attackId = MiniJSONUtil.GetSafeString(json, "atk");
            // Generator fields are read only when etype is present. Otherwise they keep their
            // current values, which are NONE and zero after construction.
            if (json.Contains("etype"))
            {
                genFireType = (appProjectileParam.Data.GeneratorParam.FireType)MiniJSONUtil.GetSafeInt(json, "etype");
                genTime = MiniJSONUtil.GetSafeFloat(json, "etime");
                genNum = MiniJSONUtil.GetSafeInt(json, "enum");
                genRange = MiniJSONUtil.GetSafeFloat(json, "erange");
            }
        }
        /*
         *  @brief バッファ情報のJSONからデコード
         */
        public void DecodeBuf(IDictionary json)
        {
            if ( json == null || json.Count == 0 )
            {
                return;
            }
            if (condition == null)
            {
                conditionType = ConditionType.BUFFER;
                condition = new appConditionProcessor();
            }
            condition.Add(json);
        }
        /*
         *  @brief バイナリエンコード
         */
        public void BinaryEncode(ArrayUtil.Writer writer)
        {
            writer.WriteString(name);
            writer.WriteString(attackId);
            writer.WriteByte((int)genFireType);
            writer.WriteSingle(genTime);
            // genNum is stored as a 16-bit value, narrower than the int field.
            writer.WriteInt16(genNum);
            writer.WriteSingle(genRange);
            // A bool flag records whether a condition follows, so BinaryDecode knows whether to
            // read one.
            if (condition != null)
            {
                writer.WriteBool(true); // NotNull
                condition.BinaryEncode(writer);
            }
            else
            {
                writer.WriteBool(false);    // Null
            }
        }
        /*
         *  @brief バイナリデコード
         */
        public void BinaryDecode(ArrayUtil.Reader reader)
        {
            name = reader.ReadString();
            attackId = reader.ReadString();
            genFireType = (appProjectileParam.Data.GeneratorParam.FireType)reader.ReadByte();
            genTime = reader.ReadSingle();
            genNum = (int)reader.ReadInt16();
            genRange = reader.ReadSingle();

            bool notNull = reader.ReadBool();
            // When the flag is false, condition and conditionType are left as they were.
            if (notNull)    // NotNull
            {
                conditionType = ConditionType.BUFFER;
                condition = new appConditionProcessor();
                condition.BinaryDecode(reader);
            }
        }
    }
    /*
     *  @brief コンディションタイプ
     */
    public enum ConditionType
    {
        NONE = 0,
        BUFFER,
        MAX,
    }

    /// <summary>
    /// Keyed by Attack.name; null until AddAttack, Decode or BinaryDecode creates it.
    /// </summary>
    Dictionary<string, Attack> m_Attacks;
    /*
     *  @brief 初期化
     */
    public appSpecialParam()
    {
    }
    /*
     *  @brief JSONからの初期化
     *  @param [in] json JSON
     */
    public appSpecialParam(IDictionary json)
    {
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
            return m_Attacks != null && m_Attacks.Count > 0;
        }
    }
    /*
     *  @brief UI攻撃リストを取得
     */
    public Dictionary<string, Attack> attacks { get { return m_Attacks; } }
    /*
     *  @brief 攻撃パラメータを取得
     *  @param [in] key 攻撃名称
     */
    public Attack GetAttack(string key)
    {
        // Returns null both when no dictionary exists and when no attack has that name.
        if (m_Attacks != null)
        {
            Attack attack = null;
            if (m_Attacks.TryGetValue(key, out attack))
            {
                return attack;
            }
            return null;
        }
        return null;
    }
    /*
     *  @brief 攻撃を追加
     *  @param [in] attack 変り技用攻撃情報インスタンス
     */
    public void AddAttack(Attack attack)
    {
        if (m_Attacks == null)
        {
            m_Attacks = new Dictionary<string, Attack>();
        }
        if (m_Attacks != null)
        {
            // Remove then Add replaces any attack of the same name, so the last one added wins.
            // Decode does the opposite and keeps the first.
            m_Attacks.Remove(attack.name);
            m_Attacks.Add(attack.name, attack);
        }
    }
    /*
     *  @brief JSONへのエンコード
     */
    public IDictionary Encode()
    {
        IDictionary dic = MiniJSONUtil.CreateDictionary();
        // 攻撃
        IList attacks = MiniJSONUtil.CreateList();
        IList buffs = MiniJSONUtil.CreateList();

        // A null dictionary is treated as empty.
        var e = (IDictionaryEnumerator)(m_Attacks ?? new Dictionary<string, Attack>()).GetEnumerator();
        while(e.MoveNext())
        {
            Attack attack = (Attack)e.Value;
            if(attack != null)
            {
                IDictionary anm = attack.Encode();
                if (anm != null)
                {
                    attacks.Add(anm);
                }
                IList buff = attack.EncodeBuf();
                if (buff != null)
                {
                    // Every attack's buffer entries are flattened into one shared buf list.
                    for (int i = 0; i < buff.Count; i++)
                    {
                        buffs.Add(MiniJSONUtil.GetDictionary(buff, i));
                    }
                }
            }
        }
        // Empty lists are omitted, so an empty set encodes to an empty dictionary, which Decode
        // rejects by returning false.
        if (attacks.Count > 0)
        {
            dic.Add("atk", attacks);
        }
        // バッファ
        if (buffs.Count > 0)
        {
            dic.Add("buf", buffs);
        }
        return dic;
    }
    /*
     *  @brief JSONからデコード
     *  @param [in] json 入力
     */
    public bool Decode(IDictionary json)
    {
        if ( json == null || json.Count == 0)
        {
            return false;
        }
        // 攻撃
        IList attacks = null;
        attacks = MiniJSONUtil.GetSafeList(json, "atk");
        if (attacks != null && attacks.Count > 0)
        {
            // A non-empty atk list replaces the whole dictionary; a missing or empty one leaves
            // the current dictionary in place.
            m_Attacks = new Dictionary<string, Attack>();
            for (int i = 0; i < attacks.Count; ++i)
            {
                IDictionary attack = (IDictionary)attacks[i];
                string name = MiniJSONUtil.GetSafeString(attack, "name");
                // When two entries share a name, the first one is kept and later ones are skipped.
                if( !m_Attacks.ContainsKey(name) )
                {
                    Attack anm = new Attack(name, attack);
                    m_Attacks.Add(name, anm);
                }
            }
        }
        // バッファ
        IList buffs = null;
        // Runs after the atk pass because each buf entry is attached to an already decoded attack
        // named by its name key; entries with no matching attack are ignored.
        buffs = MiniJSONUtil.GetSafeList(json, "buf");
        if (buffs != null && buffs.Count > 0)
        {
            for (int i = 0; i < buffs.Count; ++i)
            {
                IDictionary buff = (IDictionary)buffs[i];
                string name = MiniJSONUtil.GetSafeString(buff, "name");
                Attack attack = null;
                if (m_Attacks.TryGetValue(name, out attack))
                {
                    attack.DecodeBuf(buff);
                }
            }
        }
        // Returns true for any non-empty input, even if neither list was present.
        return true;
    }
    /*
     *  @brief バイナリエンコード
     */
    public void BinaryEncode(ArrayUtil.Writer writer)
    {
        Attack[] attacks = m_Attacks != null ? m_Attacks.Values.ToArray() : null;
        if (attacks != null)
        {
            // The count is written as one byte, followed by the attacks in dictionary enumeration
            // order.
            writer.WriteByte(attacks.Length);
            for (int i = 0; i < attacks.Length; i++)
            {
                attacks[i].BinaryEncode(writer);
            }
        }
        else
        {
            writer.WriteByte(0);
        }
    }
    /*
     *  @brief バイナリデコード
     */
    public void BinaryDecode(ArrayUtil.Reader reader)
    {
        int count = reader.ReadByte();
        // A zero count leaves m_Attacks as it was.
        if (count > 0)
        {
            m_Attacks = new Dictionary<string, Attack>();
            for (int i = 0; i < count; ++i)
            {
                Attack attack = new Attack();
                attack.BinaryDecode(reader);
                // Names in the stream must be unique for Add; BinaryEncode writes dictionary
                // values, so they are.
                m_Attacks.Add(attack.name, attack);
            }
        }
    }
}
