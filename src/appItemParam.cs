/*
 * Holds the game's item master data in static tables keyed by id string, and builds them from five
 * JSON parameter assets. Load is a coroutine that requests all five assets and parses each text on
 * a worker job through MiniJSONUtil. It then hands the resulting list to the matching Decode*Param
 * method, which rebuilds one table from scratch. Quest-item effects must be decoded before quest
 * items, because each EffectInfo looks up its effect by id in the effect table while it decodes.
 * Lookups turn ids into keys with long.ToString, and the *PathFromId helpers turn numeric ids into
 * display path strings.
 */
using System.Linq;

public static class appItemParam
{
	/// <summary>
	/// QuestEffectData sets this from the integer "type" field by a plain cast, so declaration
	/// order fixes each number: NONE is 0, RECOVER 1, and so on up to WEAPON_LV_CANNON at 12, with
	/// MAX at 13 after the last effect.
	/// </summary>
	public enum QuestEffectType
    {
        NONE = 0,		        // なし
        RECOVER,		        // 体力回復量増加
        ANGER_REC,		        // 怒り増加量増加
        ZENNY,			        // ゼニー取得量増加
        TREASURE,		        // 宝箱発生率増加
        BUFFER,			        // ステータス変化効果を短縮
        WEAPON_LV_SWORD,	    // 大剣強化レベルアップ加算値下限アップ
        WEAPON_LV_AX,		    // 斧強化レベルアップ加算値下限アップ
        WEAPON_LV_SPEAR,	    // 突剣強化レベルアップ加算値下限アップ
        WEAPON_LV_THROW,	    // 投具強化レベルアップ加算値下限アップ
        WEAPON_LV_MAGIC,	    // 魔法強化レベルアップ加算値下限アップ
        WEAPON_LV_BOW,		    // 弓強化レベルアップ加算値下限アップ
        WEAPON_LV_CANNON,	    // 砲撃強化レベルアップ加算値下限アップ
		MAX
	};

	/// <summary>
	/// Read from the integer "moveType" field by a cast, so 0, 1 and 2 map in declaration order.
	/// QuestData.Decode falls back to Stay when a moving type lacks a distance or a time.
	/// </summary>
	public enum QuestMoveType
	{
        Stay = 0,			    // 移動なし
        HorizontalMove,		    // 水平移動
        VerticalMove,		    // 垂直移動
    };

    // 探索中アイテムデータクラス
    public class QuestData : appParamData
    {
        /// <summary>
        /// One entry of a quest item's "change" list. It holds the id of an effect to switch to, a
        /// time value and a blink flag, plus the QuestEffectData resolved for that id.
        /// </summary>
        public class EffectInfo
        {
            /// <summary>
            /// Stored as the decimal string of the numeric "dst" field, so it has the same form as
            /// the effect table's keys, which are also built with long.ToString.
            /// </summary>
            public string changeDst = string.Empty;
            public float changeTime = 0.0f;
            public bool isBlink = false;
            /// <summary>
            /// Cached result of the effect lookup. It stays null when the id was not in the effect
            /// table at decode time.
            /// </summary>
            public appItemParam.QuestEffectData effData;

            /// <summary>
            /// Retries the lookup only while the cache is null, so an effect table filled after
            /// this entry was decoded is still picked up on a later call. Once the effect is found,
            /// the same object is returned with no further lookups.
            /// </summary>
            public appItemParam.QuestEffectData GetEffectData()
            {
                if (this.effData == null)
                {
                    this.effData = appItemParam.GetQuestEffectData(this.changeDst);
                }
                return this.effData;
            }
            /// <summary>
            /// Returns false and leaves every field untouched for a null or empty object. Otherwise
            /// missing keys fall back to dst 0, time 0 and no blink. Example: {"dst": 12, "time":
            /// 3.5} gives changeDst "12", changeTime 3.5 and isBlink false.
            /// </summary>
            public bool Decode(System.Collections.IDictionary json)
            {
                if (json == null || json.Count == 0)
                {
                    return false;
                }
                this.changeDst = MiniJSONUtil.GetSafeLong(json, "dst", 0).ToString();
                this.changeTime = MiniJSONUtil.GetSafeFloat(json, "time", 0.0f);
                this.isBlink = MiniJSONUtil.GetSafeBool(json, "isBlink", false);

                // The lookup runs now, so it finds the effect only if DecodeQuestEffectParam has
                // already filled the effect table; Load keeps that order.
                this.effData = appItemParam.GetQuestEffectData(this.changeDst);
                return true;
            }
            /// <summary>
            /// Same mapping as the dictionary overload, for a sysJson tree. Only null is rejected
            /// here, so an empty object yields the default values and returns true.
            /// </summary>
            public bool Decode(sysJson json)
            {
                if (json == null)
                {
                    return false;
                }
                this.changeDst = json.GetFieldLong("dst", 0).ToString();
                this.changeTime = json.GetFieldFloat("time", 0.0f);
                this.isBlink = json.GetFieldBool("isBlink", false);

                this.effData = appItemParam.GetQuestEffectData(this.changeDst);
                return true;
            }
        }

        /// <summary>
        /// Item data used during quests: the base block supplies a sound id and movement settings,
        /// and the change list supplies the effects the item can switch to. This field holds
        /// base.getSE and is empty when that key is missing.
        /// </summary>
        private string m_GetSe = string.Empty;
        private appItemParam.QuestMoveType m_MoveType = appItemParam.QuestMoveType.Stay;        // 移動タイプ
        private float m_MoveDist = 0.0f;        // 移動距離
        private float m_MoveTime = 0.0f;        // 滞在時間
        /// <summary>
        /// Stays null when the item has no non-empty "change" list, so callers of GetEffectDatas
        /// must handle null; the indexer already does.
        /// </summary>
        private appItemParam.QuestData.EffectInfo[] m_Effects = null;

        public QuestData(int index, string key) : base(index, key) { }

        public string GetSeId() { return m_GetSe; }
        public appItemParam.QuestMoveType GetMoveType() { return m_MoveType; }
        public float GetMoveDist() { return m_MoveDist; }
        public float GetMoveTime() { return m_MoveTime; }
        public appItemParam.QuestData.EffectInfo[] GetEffectDatas() { return m_Effects; }
        /// <summary>
        /// Returns null instead of throwing for a missing array or an index outside 0 to Length-1.
        /// For a two-entry array, both this[2] and this[-1] are null.
        /// </summary>
        public appItemParam.QuestData.EffectInfo this[int i]
        {
            get{
                if (this.m_Effects != null && i >= 0 && i < this.m_Effects.Length)
                {
                    return this.m_Effects[i];
                }
                return null;
            }
        }

        /// <summary>
        /// Text for the item is looked up in the ITEM message category by this item's id string.
        /// </summary>
        public appMessageParam.MessageArray GetMessageArray()
        {
            return appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, this.GetId());
        }
        /// <summary>
        /// Falls back to the id string both when no message entry exists and when its base name is
        /// null or empty.
        /// </summary>
        public override string GetName()
        {
            appMessageParam.MessageArray mes = this.GetMessageArray();
            if (mes != null)
            {
                string name = mes.GetString("base", "name");
                return (string.IsNullOrEmpty(name)) ? this.GetId() : name;
            }
            else
            {
                return this.GetId();
            }
        }
        /// <summary>
        /// Returns the message's base description as given, which may itself be empty; only a
        /// missing message array yields string.Empty here.
        /// </summary>
        public override string GetDesc()
        {
            appMessageParam.MessageArray mes = this.GetMessageArray();
            if (mes != null)
            {
                string desc = mes.GetString("base", "desc");
                return desc;
            }
            return string.Empty;
        }
        /// <summary>
        /// Runs the base-class decode first and returns false if it fails. Each block is read only
        /// when present and non-empty, so fields whose block is absent keep the values they already
        /// had.
        /// </summary>
        public override bool Decode(System.Collections.IDictionary json)
        {
            if (!base.Decode(json))
            {
                return false;
            }

            // For a newly built item, a missing or empty base block leaves the sound id empty and
            // the item stationary.
            System.Collections.IDictionary baseJson = MiniJSONUtil.GetDictionary(json, "base");
            if (baseJson != null && baseJson.Count > 0)
            {
                this.m_GetSe = MiniJSONUtil.GetSafeString(baseJson, "getSE", string.Empty);
                this.m_MoveType = (appItemParam.QuestMoveType)MiniJSONUtil.GetSafeInt(baseJson, "moveType", 0);
                this.m_MoveDist = MiniJSONUtil.GetSafeFloat(baseJson, "dist", 0.0f);
                this.m_MoveTime = MiniJSONUtil.GetSafeFloat(baseJson, "time", 0.0f);
            }

            // 不正な値はなしにする
            if (this.m_MoveType != appItemParam.QuestMoveType.Stay)
            {
                // A moving item needs both a distance and a time; if either is exactly zero, it is
                // treated as stationary. Example: moveType 2 with dist 4.0 and time 0 becomes
                // Stay, while dist 4.0 with time 1.5 stays VerticalMove.
                if (this.m_MoveDist == 0.0f || this.m_MoveTime == 0.0f)
                {
                    this.m_MoveType = appItemParam.QuestMoveType.Stay;
                }
            }

            // Each list element is cast to a dictionary and decoded into its own EffectInfo. The
            // Decode result is not checked, so an empty element still takes its slot with default
            // values.
            System.Collections.IList effJsons = MiniJSONUtil.GetList(json, "change");
            if (effJsons != null && effJsons.Count > 0)
            {
                // The array length equals the list count, so array indices follow the order of the
                // JSON list.
                this.m_Effects = new EffectInfo[effJsons.Count];
                for (int i = 0; i < effJsons.Count; ++i)
                {
                    appItemParam.QuestData.EffectInfo effInfo = new EffectInfo();
                    effInfo.Decode((System.Collections.IDictionary)effJsons[i]);
                    m_Effects[i] = effInfo;
                }
            }
            return true;
        }
        /// <summary>
        /// Mirror of the dictionary overload for sysJson input, with the same base-block reading,
        /// movement check and change-list decoding.
        /// </summary>
        public override bool Decode(sysJson json)
        {
            if (!base.Decode(json)) {
                return false;
            }

            sysJson baseJson = null;

            baseJson = json.GetField("base");
            if (baseJson != null && baseJson.count > 0)
            {
                this.m_GetSe = baseJson.GetFieldString("getSE", string.Empty);
                this.m_MoveType = (appItemParam.QuestMoveType)baseJson.GetFieldInt("moveType", 0);
                this.m_MoveDist = baseJson.GetFieldFloat("dist", 0.0f);
                this.m_MoveTime = baseJson.GetFieldFloat("time", 0.0f);
            }

            // 不正な値はなしにする
            if (this.m_MoveType != appItemParam.QuestMoveType.Stay)
            {
                // Same fallback to Stay for a zero distance or zero time as in the dictionary
                // overload.
                if (this.m_MoveDist == 0.0f || this.m_MoveTime == 0.0f)
                {
                    this.m_MoveType = appItemParam.QuestMoveType.Stay;
                }
            }

            baseJson = json.GetField("change");
            if (baseJson != null && baseJson.count > 0)
            {
                // The change node is flattened to an array, and each element is decoded in order
                // into an array sized by the node's count.
                sysJson[] cores = baseJson.ToArray();
                this.m_Effects = new EffectInfo[baseJson.count];
                for (int i = 0, len = this.m_Effects.Length; i < len; ++i) {
                    appItemParam.QuestData.EffectInfo effInfo = new EffectInfo();
                    effInfo.Decode(cores[i]);
                    m_Effects[i] = effInfo;
                }
            }
            return true;
        }
    }

    // 効果
    public class QuestEffectData : appParamData
    {
        /// <summary>
        /// Visual and gameplay data of one quest-item effect, stored in the effect table under its
        /// id and reached from quest items through EffectInfo.changeDst.
        /// </summary>
        protected string m_EffectName;
        protected UnityEngine.Vector3 m_Offset;
        /// <summary>
        /// Defaults to 1.0 both in the constructor and when base.size is missing, while the other
        /// numeric fields default to 0.
        /// </summary>
        protected float m_Size;
        /// <summary>
        /// Cast from base.type without a range check, so values outside the enum are kept as
        /// unnamed QuestEffectType values.
        /// </summary>
        protected appItemParam.QuestEffectType m_EffectType;
        protected float m_FloatAmt;
        /// <summary>
        /// Not set in the constructor, so it holds the field default 0 until Decode reads
        /// base.leaderAmt.
        /// </summary>
        protected float m_LeaderAmt;
        protected string m_GainEffect;      // 使えるようになったら取得する

        /// <summary>
        /// Created only when the "buf" data is present and non-empty; otherwise GetCondition
        /// returns null.
        /// </summary>
        protected appConditionProcessor m_Condition;

        public QuestEffectData(int index, string key) : base(index, key)
        {
            this.m_EffectName = string.Empty;
            this.m_Offset = UnityEngine.Vector3.zero;
            this.m_Size = 1.0f;
            this.m_EffectType = appItemParam.QuestEffectType.NONE;
            this.m_FloatAmt = 0.0f;
            this.m_GainEffect = string.Empty;

            this.m_Condition = null;
        }

        public string GetEffectName() { return this.m_EffectName; }
        public UnityEngine.Vector3 GetOffset() { return this.m_Offset; }
        public float GetSize() { return this.m_Size; }
        public appItemParam.QuestEffectType GetEffectType() { return this.m_EffectType; }
        public float GetFloatAmt() { return this.m_FloatAmt; }
        public float GetLeaderAmt() { return this.m_LeaderAmt; }
        public string GetGainEffect() { return this.m_GainEffect; }

        public appConditionProcessor GetCondition() { return this.m_Condition; }

        /// <summary>
        /// After the base decode, reads the base block with defaults that match the constructor. It
        /// then builds the condition processor from each dictionary in the "buf" list, in list
        /// order.
        /// </summary>
        public override bool Decode(System.Collections.IDictionary json)
        {
            if (!base.Decode(json)) {
                return false;
            }

            System.Collections.IDictionary baseJson = MiniJSONUtil.GetDictionary(json, "base");
            if (baseJson != null && baseJson.Count > 0)
            {
                this.m_EffectName = MiniJSONUtil.GetSafeString(baseJson, "name", string.Empty);
                this.m_Offset = MiniJSONUtil.GetSafeVector3(baseJson, "offset", UnityEngine.Vector3.zero);
                this.m_Size = MiniJSONUtil.GetSafeFloat(baseJson, "size", 1.0f);
                this.m_EffectType = (appItemParam.QuestEffectType)MiniJSONUtil.GetSafeInt(baseJson, "type", 0);
                this.m_FloatAmt = MiniJSONUtil.GetSafeFloat(baseJson, "amt", 0.0f);
                this.m_LeaderAmt = MiniJSONUtil.GetSafeFloat(baseJson, "leaderAmt", 0.0f);
                this.m_GainEffect = MiniJSONUtil.GetSafeString(baseJson, "gainEff", string.Empty);
            }
            // An absent or empty "buf" list leaves m_Condition null.
            if (json.Contains("buf"))
            {
                System.Collections.IList othJson = MiniJSONUtil.GetList(json, "buf");
                if (othJson != null && othJson.Count > 0)
                {
                    this.m_Condition = new appConditionProcessor();
                    for (int i = 0; i < othJson.Count; ++i)
                    {
                        this.m_Condition.Add((System.Collections.IDictionary)othJson[i]);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// sysJson form of the same decode. Here "buf" is read as an object, and each of its values
        /// is passed to the condition processor.
        /// </summary>
        public override bool Decode(sysJson json)
        {
            if (!base.Decode(json)) {
                return false;
            }

            sysJson baseJson = null;

            baseJson = json.GetField("base");
            if (baseJson != null && baseJson.count > 0)
            {
                this.m_EffectName = baseJson.GetFieldString("name", string.Empty);
                this.m_Offset = baseJson.GetFieldVector3("offset", UnityEngine.Vector3.zero);
                this.m_Size = baseJson.GetFieldFloat("size", 1.0f);
                this.m_EffectType = (appItemParam.QuestEffectType)baseJson.GetFieldInt("type", 0);
                this.m_FloatAmt = baseJson.GetFieldFloat("amt", 0.0f);
                this.m_LeaderAmt = baseJson.GetFieldFloat("leaderAmt", 0.0f);
                this.m_GainEffect = baseJson.GetFieldString("gainEff", string.Empty);
            }
            baseJson = json.GetField("buf");
            if (baseJson != null && baseJson.count > 0)
            {
                this.m_Condition = new appConditionProcessor();
                // Only the values are added; the keys of the "buf" object are not used.
                foreach (System.Collections.Generic.KeyValuePair<string, sysJson> pair in baseJson.dict) {
                    this.m_Condition.Add(pair.Value);
                }
            }
            return true;
        }
    }

    // 強化アイテムデータクラス
    public class BuildupData : appParamData
    {
        /// <summary>
        /// DecodeBuildupParam sets this from the top-level "category" field by a plain cast, not
        /// from the base block; only 0, 5 and 6 have names.
        /// </summary>
        public enum Category
        {
            NONE = 0,
            EXP = 5,
            TAS = 6,
        }

        /// <summary>
        /// Fixed at construction; Decode never changes it.
        /// </summary>
        private BuildupData.Category m_Category;       // カテゴリ
        private long m_Exp;             // 経験値
        private float m_Life;           // 体力（パラ増加値
        private float m_Pow;            // 力（パラ増加値）
        private float m_Speed;          // 速さ（パラ増加値）
        private appCommonParam.AttrType m_Attr;     // 属性
        /// <summary>
        /// Defaults to 1 when base.rare is missing inside the base block, while the stat fields
        /// default to 0.
        /// </summary>
        private int m_Rarity;           // レアリティ
        private string m_UiAtlas;     // 専用UIアトラス（表示用）
        private string m_UiThumbnail; // 専用UIサムネイル（表示用）

        /// <summary>
        /// The caller supplies the category because it is read outside the base block before Decode
        /// runs.
        /// </summary>
        public BuildupData(BuildupData.Category category, int index, string key) : base(index, key) {
            this.m_Category = category;
        }
        public BuildupData.Category GetCategory() { return m_Category; }
        public long GetExp() { return this.m_Exp; }
        public float GetLife() { return this.m_Life; }
        public float GetPow() { return this.m_Pow; }
        public float GetSpeed() { return this.m_Speed; }
        public appCommonParam.AttrType GetAttriType() { return this.m_Attr; }
        public int GetRarity() { return this.m_Rarity; }
        public string GetUiAtlas() { return this.m_UiAtlas; }
        public string GetUiThumbnail() { return this.m_UiThumbnail; }

        public appMessageParam.MessageArray GetMessageArray()
        {
            return appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, this.GetId());
        }
        /// <summary>
        /// Same fallback as the other item types: a missing message array or an empty name yields
        /// the id string.
        /// </summary>
        public override string GetName()
        {
            appMessageParam.MessageArray mes = this.GetMessageArray();
            if (mes != null)
            {
                string name = mes.GetString("base", "name");
                return (string.IsNullOrEmpty(name)) ? this.GetId() : name;
            }
            else
            {
                return this.GetId();
            }
        }
        public override string GetDesc()
        {
            appMessageParam.MessageArray mes = this.GetMessageArray();
            if (mes != null)
            {
                string desc = mes.GetString("base", "desc");
                return desc;
            }
            return string.Empty;
        }
        /// <summary>
        /// Reads only the base block. When that block is missing or empty, every field keeps its
        /// language default, so rarity is 0 rather than 1, because the fallback to 1 applies only
        /// inside the block.
        /// </summary>
        public override bool Decode(System.Collections.IDictionary json)
        {
            if (!base.Decode(json))
            {
                return false;
            }

            System.Collections.IDictionary baseJson = MiniJSONUtil.GetDictionary(json, "base");
            if (baseJson != null && baseJson.Count > 0)
            {
                this.m_Exp = MiniJSONUtil.GetSafeLong(baseJson, "exp", 0);
                this.m_Life = MiniJSONUtil.GetSafeFloat(baseJson, "life", 0.0f);
                this.m_Pow = MiniJSONUtil.GetSafeFloat(baseJson, "pow", 0.0f);
                this.m_Speed = MiniJSONUtil.GetSafeFloat(baseJson, "spd", 0.0f);
                // Cast without validation, so any integer becomes an AttrType value.
                this.m_Attr = (appCommonParam.AttrType)MiniJSONUtil.GetSafeInt(baseJson, "attr", 0);
                this.m_Rarity = MiniJSONUtil.GetSafeInt(baseJson, "rare", 1);
                this.m_UiAtlas = MiniJSONUtil.GetSafeString(baseJson, "ui_atlas", string.Empty);
                this.m_UiThumbnail = MiniJSONUtil.GetSafeString(baseJson, "ui_thum", string.Empty);
            }

            return true;
        }
        /// <summary>
        /// sysJson counterpart with the same keys and defaults.
        /// </summary>
        public override bool Decode(sysJson json)
        {
            if (!base.Decode(json)) {
                return false;
            }

            sysJson baseJson = null;

            baseJson = json.GetField("base");
            if (baseJson != null && baseJson.count > 0)
            {
                this.m_Exp = baseJson.GetFieldLong("exp", 0);
                this.m_Life = baseJson.GetFieldFloat("life", 0.0f);
                this.m_Pow = baseJson.GetFieldFloat("pow", 0.0f);
                this.m_Speed = baseJson.GetFieldFloat("spd", 0.0f);
                this.m_Attr = (appCommonParam.AttrType)baseJson.GetFieldInt("attr", 0);
                this.m_Rarity = baseJson.GetFieldInt("rare", 1);
                this.m_UiAtlas = baseJson.GetFieldString("ui_atlas", string.Empty);
                this.m_UiThumbnail = baseJson.GetFieldString("ui_thum", string.Empty);
            }

            return true;
        }
    }

    // 進化アイテムデータクラス
    public class EvolutionData : appParamData
    {
        /// <summary>
        /// Evolution item data: the base block gives display assets and rarity, and the optional
        /// exchange block gives the target item id and count.
        /// </summary>
        private string m_UiAtlas;       // 専用UIアトラス（表示用）
        private string m_UiThumbnail;   // 専用UIサムネイル（表示用）
        private int m_Rarity;           // レアリティ
        private int m_ExchangeId;       // 受け取り先のアイテムID
        private int m_RequireCnt;       // 受け取り先のアイテム数

        public EvolutionData(int index, string key) : base(index, key) { }
        public string GetUiAtlas() { return this.m_UiAtlas; }
        public string GetUiThumbnail() { return this.m_UiThumbnail; }
        public int GetRarity() { return this.m_Rarity; }
        public int GetExchangeId() { return this.m_ExchangeId; }
        public int GetRequireCnt() { return this.m_RequireCnt; }

        public appMessageParam.MessageArray GetMessageArray()
        {
            return appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, this.GetId());
        }
        public override string GetName()
        {
            appMessageParam.MessageArray mes = this.GetMessageArray();
            if (mes != null)
            {
                string name = mes.GetString("base", "name");
                return (string.IsNullOrEmpty(name)) ? this.GetId() : name;
            }
            else
            {
                return this.GetId();
            }
        }
        public override string GetDesc()
        {
            appMessageParam.MessageArray mes = this.GetMessageArray();
            if (mes != null)
            {
                string desc = mes.GetString("base", "desc");
                return desc;
            }
            return string.Empty;
        }
        /// <summary>
        /// The exchange values stay 0 when the exchange block is absent or empty.
        /// </summary>
        public override bool Decode(System.Collections.IDictionary json)
        {
            if (!base.Decode(json))
            {
                return false;
            }

            System.Collections.IDictionary baseJson = MiniJSONUtil.GetDictionary(json, "base");
            if (baseJson != null && baseJson.Count > 0)
            {
                this.m_UiAtlas = MiniJSONUtil.GetSafeString(baseJson, "ui_atlas", string.Empty);
                this.m_UiThumbnail = MiniJSONUtil.GetSafeString(baseJson, "ui_thum", string.Empty);
                this.m_Rarity = MiniJSONUtil.GetSafeInt(baseJson, "rare", 1);
            }

            if (json.Contains("exchange"))
            {
                baseJson = MiniJSONUtil.GetDictionary(json, "exchange");
                if (baseJson != null && baseJson.Count > 0)
                {
                    // Both long values are narrowed to int by the cast.
                    this.m_ExchangeId = (int)MiniJSONUtil.GetSafeLong(baseJson, "exchange_id");
                    this.m_RequireCnt = (int)MiniJSONUtil.GetSafeLong(baseJson, "require_cnt");
                }
            }
            return true;
        }
        /// <summary>
        /// Same as the dictionary overload, except that the exchange block is read whenever
        /// GetField returns a non-empty node, without a separate Contains check.
        /// </summary>
        public override bool Decode(sysJson json)
        {
            if (!base.Decode(json)) {
                return false;
            }

            sysJson baseJson = null;
            baseJson = json.GetField("base");
            if (baseJson != null && baseJson.count > 0)
            {
                this.m_UiAtlas = baseJson.GetFieldString("ui_atlas", string.Empty);
                this.m_UiThumbnail = baseJson.GetFieldString("ui_thum", string.Empty);
                this.m_Rarity = baseJson.GetFieldInt("rare", 1);
            }

            baseJson = json.GetField("exchange");
            if (baseJson != null && baseJson.count > 0)
            {
                this.m_ExchangeId = (int)baseJson.GetFieldLong("exchange_id");
                this.m_RequireCnt = (int)baseJson.GetFieldLong("require_cnt");
            }
            return true;
        }
    }

    // チケットデータクラス
    public class TicketData : appParamData
    {
        /// <summary>
        /// Ticket item data: an enabled flag and a stage id from the base block, plus display
        /// assets. When the base block is missing, the flag stays false and the stage id stays 0.
        /// </summary>
        private bool m_Enable;     // 有効フラグ
        private long m_StageId;    // ステージID
        private string m_UiAtlas;     // 専用UIアトラス（表示用）
        private string m_UiThumbnail; // 専用UIサムネイル（表示用）

        public TicketData(int index, string key) : base(index, key) { }

        public bool GetEnable() { return this.m_Enable; }
        public long GetStageId() { return this.m_StageId; }
        public string GetUiAtlas() { return this.m_UiAtlas; }
        public string GetUiThumbnail() { return this.m_UiThumbnail; }

        public appMessageParam.MessageArray GetMessageArray()
        {
            return appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, this.GetId());
        }
        public override string GetName()
        {
            appMessageParam.MessageArray mes = this.GetMessageArray();
            if (mes != null)
            {
                string name = mes.GetString("base", "name");
                return (string.IsNullOrEmpty(name)) ? this.GetId() : name;
            }
            else
            {
                return this.GetId();
            }
        }
        public override string GetDesc()
        {
            appMessageParam.MessageArray mes = this.GetMessageArray();
            if (mes != null)
            {
                string desc = mes.GetString("base", "desc");
                return desc;
            }
            return string.Empty;
        }
        public override bool Decode(System.Collections.IDictionary json)
        {
            if (!base.Decode(json))
            {
                return false;
            }

            System.Collections.IDictionary baseJson = MiniJSONUtil.GetDictionary(json, "base");
            if (baseJson != null && baseJson.Count > 0)
            {
                // A ticket counts as disabled when "enabled" is missing from the base block.
                this.m_Enable = MiniJSONUtil.GetSafeBool(baseJson, "enabled", false);
                this.m_StageId = MiniJSONUtil.GetSafeLong(baseJson, "stage_id", 0L);
                this.m_UiAtlas = MiniJSONUtil.GetSafeString(baseJson, "ui_atlas", string.Empty);
                this.m_UiThumbnail = MiniJSONUtil.GetSafeString(baseJson, "ui_thum", string.Empty);
            }

            return true;
        }
        public override bool Decode(sysJson json)
        {
            if (!base.Decode(json)) {
                return false;
            }

            sysJson baseJson = null;

            baseJson = json.GetField("base");
            if (baseJson != null && baseJson.count > 0)
            {
                this.m_Enable = baseJson.GetFieldBool("enabled", false);
                this.m_StageId = baseJson.GetFieldLong("stage_id", 0L);
                this.m_UiAtlas = baseJson.GetFieldString("ui_atlas", string.Empty);
                this.m_UiThumbnail = baseJson.GetFieldString("ui_thum", string.Empty);
            }
            return true;
        }
    }

    // データ
    private static bool m_Loaded = false;
    /// <summary>
    /// Becomes true only at the very end of Load, after all five tables are decoded; Clear and
    /// Initialize reset it to false.
    /// </summary>
    public static bool isLoaded { get { return m_Loaded; } }
    /// <summary>
    /// True only when the quest, buildup, evolution and ticket tables each hold at least one entry;
    /// the effect table is not checked. It reflects table contents, not whether Load has finished.
    /// </summary>
    public static bool isValid {
        get {
            return (
                m_QuestDatas.Count != 0 &&
                m_BuildupDatas.Count != 0 &&
                m_EvolutionDatas.Count != 0 &&
                m_TicketDatas.Count != 0);
        }
    }

    // 探索中アイテム
    private static System.Collections.Generic.Dictionary<string, appItemParam.QuestData> m_QuestDatas = new System.Collections.Generic.Dictionary<string, appItemParam.QuestData>();
    /// <summary>
    /// Returns the table object itself rather than a copy, so changes made through it affect every
    /// lookup in this class.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, appItemParam.QuestData> questDatas { get { return m_QuestDatas; } }

    // 探索中アイテムの効果
    // 探索中アイテムのchange.dstから参照。
    private static System.Collections.Generic.Dictionary<string, appItemParam.QuestEffectData> m_QuestEffectDatas = new System.Collections.Generic.Dictionary<string, appItemParam.QuestEffectData>();

    // 強化アイテム
    private static System.Collections.Generic.Dictionary<string, appItemParam.BuildupData> m_BuildupDatas = new System.Collections.Generic.Dictionary<string, appItemParam.BuildupData>();
    public static System.Collections.Generic.Dictionary<string, appItemParam.BuildupData> buildupDatas { get { return m_BuildupDatas; } }

    // 進化アイテム
    private static System.Collections.Generic.Dictionary<string, appItemParam.EvolutionData> m_EvolutionDatas = new System.Collections.Generic.Dictionary<string, appItemParam.EvolutionData>();
    public static System.Collections.Generic.Dictionary<string, appItemParam.EvolutionData> evolutionDatas { get { return m_EvolutionDatas; } }

    // チケット
    private static System.Collections.Generic.Dictionary<string, appItemParam.TicketData> m_TicketDatas = new System.Collections.Generic.Dictionary<string, appItemParam.TicketData>();
    public static System.Collections.Generic.Dictionary<string, appItemParam.TicketData> ticketDatas { get { return m_TicketDatas; } }

    /// <summary>
    /// Empties all five tables and marks the data as not loaded; Initialize performs exactly the
    /// same steps.
    /// </summary>
    public static void Clear()
    {
        m_Loaded = false;
        m_QuestDatas.Clear();
        m_QuestEffectDatas.Clear();
        m_BuildupDatas.Clear();
        m_EvolutionDatas.Clear();
        m_TicketDatas.Clear();
    }

    /// <summary>
    /// Resets to the same empty, not-loaded state as Clear, so it can be called before Load starts.
    /// </summary>
    public static void Initialize()
    {
        m_Loaded = false;
        m_QuestDatas.Clear();
        m_QuestEffectDatas.Clear();
        m_BuildupDatas.Clear();
        m_EvolutionDatas.Clear();
        m_TicketDatas.Clear();
    }

    /// <summary>
    /// Coroutine that is advanced once per frame; each file is parsed and decoded in a fixed order.
    /// Any missing text or decode error is logged once, after which the coroutine yields forever,
    /// so it never completes and isLoaded stays false.
    /// </summary>
    public static System.Collections.IEnumerator Load()
    {
		// All five requests are issued before any wait, so the files load in parallel; the loop
		// that follows yields until none of them is busy.
		var effect_req = appAsset.loader.Load("params/quest_item_effects");
		var item_req = appAsset.loader.Load("params/quest_items");
		var buildup_req = appAsset.loader.Load("params/buildup_items");
		var evolution_req = appAsset.loader.Load("params/evolution_items");
        var ticket_req = appAsset.loader.Load("params/ticket_items");

        while(item_req.isBusy || effect_req.isBusy || buildup_req.isBusy || evolution_req.isBusy || ticket_req.isBusy) yield return null;

		// One ThreadObject is reused for all five files. Text is set before each parse, the job
		// fills obj, and text is cleared afterwards to drop the raw string.
		MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();

		// JSON解析
		decode.text = effect_req.GetText();
		// An empty or missing text is treated as a load failure and stops the sequence here.
		if (!string.IsNullOrEmpty (decode.text)) {
			// Parsing runs as a job, and the coroutine polls isEnd once per frame. If no job is
			// returned, the code continues without waiting and reads decode.obj directly.
			var job = MiniJSONUtil.DecodeThread ("quest_item_effects", decode);
			if (job != null) {
                while (job.isEnd == false) yield return null;
			}
		} else {
			appDebugMenu.LogError ("ファイルロードに失敗 > " + effect_req.name);
            while (true) yield return null;
        }
		// 探索中アイテムエフェクト
		{
			// The parsed root is cast to IList, so it must be a JSON array; each element becomes
			// one effect entry.
			string error = DecodeQuestEffectParam ((System.Collections.IList)decode.obj);
			if (!string.IsNullOrEmpty (error)) {
				appDebugMenu.LogError ("item quest effect param error > " + error);
                while(true) yield return null;
            }
		}
        decode.text = null;
		// In safe mode, a full garbage collection runs after each file to release the parsed tree
		// and text before the next file is handled.
		if (appPlayerPrefs.GetSafeMode ()) {
			System.GC.Collect ();
		}

		// JSON解析
		decode.text = item_req.GetText();
		if (!string.IsNullOrEmpty (decode.text)) {
			var job = MiniJSONUtil.DecodeThread ("quest_items", decode);
			if (job != null) {
                while (job.isEnd == false) yield return null;
			}
		} else {
			appDebugMenu.LogError ("ファイルロードに失敗 > " + item_req.name);
            while (true) yield return null;
        }

		// 探索中アイテム
		{
			string error = DecodeQuestParam ((System.Collections.IList)decode.obj);
			if (!string.IsNullOrEmpty (error)) {
				appDebugMenu.LogError ("item quest param error > " + error);
                while(true) yield return null;
            }
		}
        decode.text = null;
		if (appPlayerPrefs.GetSafeMode ()) {
			System.GC.Collect ();
		}

		// JSON解析
		decode.text = buildup_req.GetText();
		if (!string.IsNullOrEmpty (decode.text)) {
			var job = MiniJSONUtil.DecodeThread ("buildup_items", decode);
			if (job != null) {
                while (job.isEnd == false) yield return null;
			}
		} else {
			appDebugMenu.LogError ("ファイルロードに失敗 > " + buildup_req.name);
            while (true) yield return null;
        }
		// 強化アイテム
		{
			string error = DecodeBuildupParam ((System.Collections.IList)decode.obj);
			if (!string.IsNullOrEmpty (error)) {
				appDebugMenu.LogError ("item buildup param error > " + error);
                while(true) yield return null;
            }
		}
        decode.text = null;
		if (appPlayerPrefs.GetSafeMode ()) {
			System.GC.Collect ();
		}

		// JSON解析
		decode.text = evolution_req.GetText();
		if (!string.IsNullOrEmpty (decode.text)) {
			var job = MiniJSONUtil.DecodeThread ("evolution_items", decode);
			if (job != null) {
                while (job.isEnd == false) yield return null;
			}	
		} else {
			appDebugMenu.LogError ("ファイルロードに失敗 > " + evolution_req.name);
            while (true) yield return null;
        }
		// 進化アイテム
		{
			string error = DecodeEvolutionParam ((System.Collections.IList)decode.obj);
			if (!string.IsNullOrEmpty (error)) {
				appDebugMenu.LogError ("item evolution param error > " + error);
                while(true) yield return null;
            }
		}
        decode.text = null;
		if (appPlayerPrefs.GetSafeMode ()) {
			System.GC.Collect ();
		}

		// JSON解析
		decode.text = ticket_req.GetText();
		if (!string.IsNullOrEmpty (decode.text)) {
			var job = MiniJSONUtil.DecodeThread ("ticket_items", decode);
			if (job != null) {
                while (job.isEnd == false) yield return null;
			}	
		} else {
			appDebugMenu.LogError ("ファイルロードに失敗 > " + ticket_req.name);
            while (true) yield return null;
        }
		// チケット
		{
			string error = DecodeTicketParam ((System.Collections.IList)decode.obj);
			if (!string.IsNullOrEmpty (error)) {
				appDebugMenu.LogError ("item ticket param error > " + error);
                while(true) yield return null;
            }
		}
        // ガベージコレクション
        decode.text = null;
		if (appPlayerPrefs.GetSafeMode ()) {
			System.GC.Collect ();
		}
        
        // Assets are released only after every file has decoded; after any failure above, the
        // coroutine stalls before this point and the assets stay loaded.
        effect_req.Unload();
        item_req.Unload();
        buildup_req.Unload();
        evolution_req.Unload();
        ticket_req.Unload();

        m_Loaded = true;

		appDebugMenu.Log ("item param > loaded");
    }

    // quest_items.jsonから値を取得
    public static int GetQuestDataNum()
    {
        // Number of quest items currently in the table; 0 before any load or after Clear.
        if (m_QuestDatas != null) {
            return m_QuestDatas.Count;
        }
        return 0;
    }
    /// <summary>
    /// Converts the id with long.ToString so it matches the keys built the same way in
    /// DecodeQuestParam; returns null when the id is absent.
    /// </summary>
    public static appItemParam.QuestData GetQuestData(long id)
    {
        appItemParam.QuestData data = null;
        if (m_QuestDatas.TryGetValue(id.ToString(), out data))
        {
            return data;
        }
        return null;
    }
    /// <summary>
    /// Uses the string exactly as given, so it must be in plain decimal form: "007" does not find
    /// the item stored under "7".
    /// </summary>
    public static appItemParam.QuestData GetQuestData(string charaId)
    {
        appItemParam.QuestData data = null;
        if (m_QuestDatas.TryGetValue(charaId, out data))
        {
            return data;
        }
        return null;
    }
    /// <summary>
    /// Returns a new array of the current values, so later table changes do not alter it.
    /// </summary>
    public static appItemParam.QuestData[] GetQuestDatas()
    {
        return m_QuestDatas.Values.ToArray();
    }
    
    // quest_item_effects.jsonから値を取得
    public static int GetQuestEffectDataNum()
    {
        if (m_QuestEffectDatas != null) {
            return m_QuestEffectDatas.Count;
        }
        return 0;
    }
    /// <summary>
    /// Converts the id the same way as the other lookups that take a long, then delegates to the
    /// string overload.
    /// </summary>
    public static appItemParam.QuestEffectData GetQuestEffectData(long id)
    {
        return GetQuestEffectData(id.ToString());
    }
    public static appItemParam.QuestEffectData GetQuestEffectData(string charaId)
    {
        appItemParam.QuestEffectData data = null;
        if (m_QuestEffectDatas.TryGetValue(charaId, out data))
        {
            return data;
        }
        return null;
    }
    public static appItemParam.QuestEffectData[] GetQuestEffectDatas()
    {
        return m_QuestEffectDatas.Values.ToArray();
    }

    // 探索中アイテムのid
    public static string[] GetQuestIds()
    {
        // Collects each stored item's own id rather than the dictionary keys, in the order the
        // dictionary enumerates its values.
        return m_QuestDatas.Values.Select(p => p.GetId()).ToArray();
    }
    public static string[] GetQuestIdsEx()
    {
        // Ids that parse as long are replaced by their path form, and others are kept as they are.
        // For quest items the path is just the number again, so "42" stays "42".
        string[] ids = GetQuestIds();
        for (int i = 0; i < ids.Length; ++i)
        {
            long id;
            if (long.TryParse(ids[i], out id))
            {
                ids[i] = GetQuestPathFromId(id, null);
            }
        }
        return ids;
    }
    /// <summary>
    /// path starts empty, so the first branch always runs: the result is name when it is non-empty,
    /// otherwise n in decimal. For example, (42, null) gives "42" and (42, "stone") gives "stone".
    /// </summary>
    public static string GetQuestPathFromId(long n, string name)
    {
        string path = string.Empty;
        if (string.IsNullOrEmpty(path))
        {
            path = string.IsNullOrEmpty(name) ? n.ToString() : name;
        }
        else
        {
            path = path + "/" + ((string.IsNullOrEmpty(name)) ? n.ToString() : name);
        }
        return path;
    }
    /// <summary>
    /// Returns string.Empty for text that is not a valid long, so an empty result means the input
    /// could not be parsed.
    /// </summary>
    public static string GetQuestPathFromId(string str)
    {
        long n = 0;
        if (long.TryParse(str, out n))
        {
            return GetQuestPathFromId(n, null);
        }
        return string.Empty;
    }

    // buildup_items.jsonから値を取得
    public static int GetBuildupDataNum()
    {
        if (m_BuildupDatas != null) {
            return m_BuildupDatas.Count;
        }
        return 0;
    }
    public static appItemParam.BuildupData GetBuildupData(long id)
    {
        appItemParam.BuildupData data = null;
        if (m_BuildupDatas.TryGetValue(id.ToString(), out data))
        {
            return data;
        }
        return null;
    }
    public static appItemParam.BuildupData GetBuildupData(string charaId)
    {
        appItemParam.BuildupData data = null;
        if (m_BuildupDatas.TryGetValue(charaId, out data))
        {
            return data;
        }
        return null;
    }
    public static appItemParam.BuildupData[] GetBuildupDatas()
    {
        return m_BuildupDatas.Values.ToArray();
    }
    
    // 強化アイテムのid
    public static string[] GetBuildupIds()
    {
        return m_BuildupDatas.Values.Select(p => p.GetId()).ToArray();
    }
    public static string[] GetBuildupIdsEx()
    {
        // Same replacement as GetQuestIdsEx, but here numeric ids become the grouped category
        // paths built by GetBuildupPathFromId.
        string[] ids = GetBuildupIds();
        for (int i = 0; i < ids.Length; ++i)
        {
            long id;
            if (long.TryParse(ids[i], out id))
            {
                ids[i] = GetBuildupPathFromId(id, null);
            }
        }
        return ids;
    }
    /// <summary>
    /// Splits the decimal id into digit groups: kind is the last digit, group is the tens digit,
    /// and category is the hundreds up to the hundred-thousands digits. Example: 152 gives kind 2,
    /// group 5 and category 1, so the path joins the category-1 label, the kind-2 label and "152"
    /// with slashes. 213 gives kind 3 and category 2, which becomes "タス/速/213".
    /// </summary>
    public static string GetBuildupPathFromId(long n, string name)
    {
        long kind = n % 10;
        long group = (n % 100 - kind) / 10;
        long category = (n % 1000000 - group * 10 - kind) / 100;

        string path = string.Empty;

        // カテゴリ部分
        if (category == 1)
        {
            // Category 1 adds a kind label for kinds 1 to 5, and the catch-all label for any other
            // kind digit, including 0 and 6 to 9.
            path += ("亀");

            if (kind == 1)
            {
                path += ("/火");
            }
            else if (kind == 2)
            {
                path += ("/水");
            }
            else if (kind == 3)
            {
                path += ("/木");
            }
            else if (kind == 4)
            {
                path += ("/光");
            }
            else if (kind == 5)
            {
                path += ("/闇");
            }
            else
            {
                path += ("/無");
            }
        }
        else if (category == 2)
        {
            // Category 2 adds a kind label only for kinds 1 to 3; any other kind digit leaves just
            // the category label, so 207 becomes "タス/207".
            path += ("タス");

            if (kind == 1)
            {
                path += ("/体");
            }
            else if (kind == 2)
            {
                path += ("/力");
            }
            else if (kind == 3)
            {
                path += ("/速");
            }
        }

        // Any category other than 1 or 2 leaves the path empty, so the result is only the name or
        // the number. For 5301 the category is 53 and the result is "5301".
        if (string.IsNullOrEmpty(path))
        {
            path = string.IsNullOrEmpty(name) ? n.ToString() : name;
        }
        else
        {
            path = path + "/" + ((string.IsNullOrEmpty(name)) ? n.ToString() : name);
        }
        return path;
    }
    public static string GetBuildupPathFromId(string str)
    {
        long n = 0;
        if (long.TryParse(str, out n))
        {
            return GetBuildupPathFromId(n, null);
        }
        return string.Empty;
    }

    // evolution_items.jsonから値を取得
    public static int GetEvolutionDataNum()
    {
        if (m_EvolutionDatas != null) {
            return m_EvolutionDatas.Count;
        }
        return 0;
    }
    public static appItemParam.EvolutionData GetEvolutionData(long id)
    {
        appItemParam.EvolutionData data = null;
        if (m_EvolutionDatas.TryGetValue(id.ToString(), out data))
        {
            return data;
        }
        return null;
    }
    public static appItemParam.EvolutionData GetEvolutionData(string charaId)
    {
        appItemParam.EvolutionData data = null;
        if (m_EvolutionDatas.TryGetValue(charaId, out data))
        {
            return data;
        }
        return null;
    }
    public static appItemParam.EvolutionData[] GetEvolutionDatas()
    {
        return m_EvolutionDatas.Values.ToArray();
    }
    
    // 進化アイテムのid
    public static string[] GetEvolutionIds()
    {
        return m_EvolutionDatas.Values.Select(p => p.GetId()).ToArray();
    }
    public static string[] GetEvolutionIdsEx()
    {
        string[] ids = GetEvolutionIds();
        for (int i = 0; i < ids.Length; ++i)
        {
            long id;
            if (long.TryParse(ids[i], out id))
            {
                ids[i] = GetEvolutionPathFromId(id, null);
            }
        }
        return ids;
    }
    /// <summary>
    /// Evolution ids have no grouping: the result is name, or n in decimal when name is null or
    /// empty.
    /// </summary>
    public static string GetEvolutionPathFromId(long n, string name)
    {
        return string.IsNullOrEmpty(name) ? n.ToString() : name;
    }
    public static string GetEvolutionPathFromId(string str)
    {
        long n = 0;
        if (long.TryParse(str, out n))
        {
            return GetEvolutionPathFromId(n, null);
        }
        return string.Empty;
    }

    // ticket_items.jsonから値を取得
    public static int GetTicketDataNum()
    {
        if (m_TicketDatas != null) {
            return m_TicketDatas.Count;
        }
        return 0;
    }
    public static appItemParam.TicketData GetTicketData(long id)
    {
        appItemParam.TicketData data = null;
        if (m_TicketDatas.TryGetValue(id.ToString(), out data))
        {
            return data;
        }
        return null;
    }
    public static appItemParam.TicketData GetTicketData(string charaId)
    {
        appItemParam.TicketData data = null;
        if (m_TicketDatas.TryGetValue(charaId, out data))
        {
            return data;
        }
        return null;
    }
    public static appItemParam.TicketData[] GetTicketDatas()
    {
        return m_TicketDatas.Values.ToArray();
    }
    
    // チケットアイテムのid
    public static string[] GetTicketIds()
    {
        return m_TicketDatas.Values.Select(p => p.GetId()).ToArray();
    }
    public static string[] GetTicketIdsEx()
    {
        string[] ids = GetTicketIds();
        for (int i = 0; i < ids.Length; ++i)
        {
            long id;
            if (long.TryParse(ids[i], out id))
            {
                ids[i] = GetTicketPathFromId(id, null);
            }
        }
        return ids;
    }
    /// <summary>
    /// Ticket paths work like evolution paths: the name if given, otherwise the number.
    /// </summary>
    public static string GetTicketPathFromId(long n, string name)
    {
        return string.IsNullOrEmpty(name) ? n.ToString() : name;
    }
    public static string GetTicketPathFromId(string str)
    {
        long n = 0;
        if (long.TryParse(str, out n))
        {
            return GetTicketPathFromId(n, null);
        }
        return string.Empty;
    }

    // スレッド版
    private static void Thread_DecodeQuestEffectParam(sysThreadManager.Job job)
    {
        // Job entry point that decodes from a parsed ThreadObject and reports the decode method's
        // message through job.error. A work object of another type leaves job.error untouched.
        MiniJSONUtil.ThreadObject work = job.work as MiniJSONUtil.ThreadObject;
        if (work == null) {
            return;
        }
        job.error = DecodeQuestEffectParam((System.Collections.IList)work.obj);

        if (string.IsNullOrEmpty(job.error) == false) {
            return;
        }
    }

    // 探索中アイテムエフェクト
    public static string DecodeQuestEffectParam(System.Collections.IList json)
    {
        // Returns an error message for a null or empty list before clearing, so the previous table
        // survives that failure. On success it returns null, even when single entries were
        // skipped.
        if (json == null || json.Count == 0) {
            return "item quest effect error!";
        }

        // Clearing here makes each successful call a full replacement of the table rather than a
        // merge.
        m_QuestEffectDatas.Clear();

        for (int i = 0; i < json.Count; ++i) {

            System.Collections.IDictionary obj = (System.Collections.IDictionary)json[i];
            // Null or empty elements are skipped without a warning.
            if (obj == null || obj.Count == 0) {
                continue;
            }
            long id = MiniJSONUtil.GetSafeLong(obj, "id");

            // データ作成
            string key = id.ToString();
            // The index is the table size when the entry is created, so it counts only entries
            // already accepted. With ids 10, 10, 11: the first 10 gets index 0, the duplicate gets
            // 1 and is dropped, and 11 also gets index 1.
            appItemParam.QuestEffectData addData = new appItemParam.QuestEffectData(m_QuestEffectDatas.Count, key);
            if (!addData.Decode(obj)) {
                appDebugMenu.LogWarning("アイテムデータデコードに失敗 > " + id);
            }
            else {
                // The first entry with a given id wins; later duplicates are only logged.
                if (m_QuestEffectDatas.ContainsKey(key)) {
                    appDebugMenu.LogWarning("同名のID値を持つアイテムデータが存在します > " + id);
                }
                else {
                    m_QuestEffectDatas.Add(key, addData);
                }
            }
        }
        return null;
    }

    // スレッド版
    private static void Thread_DecodeQuestParam(sysThreadManager.Job job)
    {
        // Same wrapper pattern as the effect job, calling DecodeQuestParam.
        MiniJSONUtil.ThreadObject work = job.work as MiniJSONUtil.ThreadObject;
        if (work == null) {
            return;
        }
        job.error = DecodeQuestParam((System.Collections.IList)work.obj);

        if (string.IsNullOrEmpty(job.error) == false) {
            return;
        }
    }

	// 探索アイテム
	public static string DecodeQuestParam(System.Collections.IList json)
	{
        // Same rules as the effect decode: an error string for a null or empty list, null
        // otherwise. It must run after DecodeQuestEffectParam so that each EffectInfo finds its
        // effect at decode time.
        if (json == null || json.Count == 0) {
            return "quest item param decode error!";
        }

		m_QuestDatas.Clear();

        for (int i = 0; i < json.Count; ++i)
        {
            System.Collections.IDictionary obj = (System.Collections.IDictionary)json[i];
            if (obj == null || obj.Count == 0) {
                continue;
            }
            long id = MiniJSONUtil.GetSafeLong(obj, "id");

            // データ作成
            string key = id.ToString();
            appItemParam.QuestData addData = new appItemParam.QuestData(m_QuestDatas.Count, key);
            if (!addData.Decode(obj)) {
                appDebugMenu.LogWarning("アイテムデータデコードに失敗 > " + id);
            }
            else {
                if (m_QuestDatas.ContainsKey(key)) {
                    appDebugMenu.LogWarning("同名のID値を持つアイテムデータが存在します > " + id);
                }
                else {
                    m_QuestDatas.Add(key, addData);
                }
            }
        }
        return null;
	}

    // スレッド版
    private static void Thread_DecodeBuildupParam(sysThreadManager.Job job)
    {
        // Same wrapper pattern, calling DecodeBuildupParam.
        MiniJSONUtil.ThreadObject work = job.work as MiniJSONUtil.ThreadObject;
        if (work == null) {
            return;
        }
        job.error = DecodeBuildupParam((System.Collections.IList)work.obj);

        if (string.IsNullOrEmpty(job.error) == false) {
            return;
        }
    }

    // 強化アイテム
    public static string DecodeBuildupParam(System.Collections.IList json)
    {
        if (json == null || json.Count == 0) {
            return "item buildup decode error!";
        }

        m_BuildupDatas.Clear();

        for (int i = 0; i < json.Count; ++i)
        {
            System.Collections.IDictionary obj = (System.Collections.IDictionary)json[i];
            if (obj == null || obj.Count == 0) {
                continue;
            }
            long id = MiniJSONUtil.GetSafeLong(obj, "id");
            // The category is read from the top level of each entry, next to the id, and passed to
            // the constructor before Decode reads the base block.
            int category = MiniJSONUtil.GetSafeInt(obj, "category");

            // データ作成
            string key = id.ToString();
            appItemParam.BuildupData addData = new appItemParam.BuildupData((appItemParam.BuildupData.Category)category, m_BuildupDatas.Count, key);
            if (!addData.Decode(obj)) {
                appDebugMenu.LogWarning("アイテムデータデコードに失敗 > " + id);
            }
            else {
                if (m_BuildupDatas.ContainsKey(key)) {
                    appDebugMenu.LogWarning("同名のID値を持つアイテムデータが存在します > " + id);
                }
                else {
                    m_BuildupDatas.Add(key, addData);
                }
            }
        }
        return null;
    }

    // スレッド版
    private static void Thread_DecodeEvolutionParam(sysThreadManager.Job job)
    {
        // Same wrapper pattern, calling DecodeEvolutionParam.
        MiniJSONUtil.ThreadObject work = job.work as MiniJSONUtil.ThreadObject;
        if (work == null) {
            return;
        }
        job.error = DecodeEvolutionParam((System.Collections.IList)work.obj);

        if (string.IsNullOrEmpty(job.error) == false) {
            return;
        }
    }

    // 進化アイテム
    public static string DecodeEvolutionParam(System.Collections.IList json)
    {
        // Same rebuild pattern as the other tables: reject an empty list, clear, then add each
        // valid entry once by id.
        if (json == null || json.Count == 0) {
            return "item evolution decode error!";
        }

        m_EvolutionDatas.Clear();

        for (int i = 0; i < json.Count; ++i)
        {
            System.Collections.IDictionary obj = (System.Collections.IDictionary)json[i];
            if (obj == null || obj.Count == 0) {
                continue;
            }

            long id = MiniJSONUtil.GetSafeLong(obj, "id");

            // データ作成
            string key = id.ToString();
            appItemParam.EvolutionData addData = new appItemParam.EvolutionData(m_EvolutionDatas.Count, key);
            if (!addData.Decode(obj)) {
                appDebugMenu.LogWarning("アイテムデータデコードに失敗 > " + id);
            }
            else {
                if (m_EvolutionDatas.ContainsKey(key)) {
                    appDebugMenu.LogWarning("同名のID値を持つアイテムデータが存在します > " + id);
                }
                else {
                    m_EvolutionDatas.Add(key, addData);
                }
            }

        }

        return null;
    }

    // スレッド版
    private static void Thread_DecodeTicketParam(sysThreadManager.Job job)
    {
        // Same wrapper pattern, calling DecodeTicketParam.
        MiniJSONUtil.ThreadObject work = job.work as MiniJSONUtil.ThreadObject;
        if (work == null) {
            return;
        }
        job.error = DecodeTicketParam((System.Collections.IList)work.obj);

        if (string.IsNullOrEmpty(job.error) == false) {
            return;
        }
    }

    // チケット
    public static string DecodeTicketParam(System.Collections.IList json)
    {
        // Same rebuild pattern, filling the ticket table; entries that fail to decode or repeat an
        // id are logged and left out.
        if (json == null || json.Count == 0) {
            return "item ticket decode error!";
        }

        m_TicketDatas.Clear();

        for (int i = 0; i < json.Count; ++i) {
            System.Collections.IDictionary obj = (System.Collections.IDictionary)json[i];
            if (obj == null || obj.Count == 0) {
                continue;
            }
            long id = MiniJSONUtil.GetSafeLong(obj, "id");

            // データ作成
            string key = id.ToString();
            appItemParam.TicketData addData = new appItemParam.TicketData(m_TicketDatas.Count, key);
            if (!addData.Decode(obj)) {
                appDebugMenu.LogWarning("アイテムデータデコードに失敗 > " + id);
            }
            else {
                if (m_TicketDatas.ContainsKey(key)) {
                    appDebugMenu.LogWarning("同名のID値を持つアイテムデータが存在します > " + id);
                }
                else {
                    m_TicketDatas.Add(key, addData);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Extension method on QuestMoveType: any value other than Stay counts as moving, including
    /// unnamed values cast from data.
    /// </summary>
    public static bool IsMove(this appItemParam.QuestMoveType self)
    {
        return self != QuestMoveType.Stay;
    }
}
