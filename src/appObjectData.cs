/*
 * Holds the data for one object (base stats, a per-level parameter table, abilities, luck
 * abilities, attacks, special data and presentation settings) and converts it to and from JSON
 * dictionaries and a binary stream. There are two separate data sets. Decode/Encode and
 * BinaryDecode/BinaryEncode carry the parameter data. DecodeSetting/EncodeSetting and their binary
 * pair carry the class name, gambit template, assets, sounds, effects, work values and per-object
 * settings. Each binary writer and its reader must keep the same field order and widths, because
 * the stream has no keys to realign on. Level lookups depend on m_Params being sorted ascending by
 * level, and nested types are built through virtual Create methods so subclasses can substitute
 * their own.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アプリオブジェクトデータ
/// </summary>
public class appObjectData : appParamData
{
	// 基本情報
	protected appGambit.Template		m_GambitTemplate;							// 思考テンプレート
	protected appCommonParam.SpeciesType	m_SpeciesType;							// 種族
	protected appCommonParam.WeaponType	m_WeaponType;								// 武器種
	protected appCommonParam.AttrType	m_AttrType;									// 属性種類
	/// <summary>
	/// Starts at 1, which is also the value Decode uses when the base section has no "rare" key, so
	/// an object decoded without a rarity still reads as 1.
	/// </summary>
	protected int						m_Rarity = 1;								// レア度
	protected appCommonParam.RenderDepth	m_RenderDepth;							// レンダリング優先度
	/// <summary>
	/// Zero until decoded. JSON decoding uses 6.0 when the base section lacks "view", while binary
	/// decoding always reads the stored float.
	/// </summary>
	protected float						m_View;										// 視野
	protected long						m_GroupId;									// グループID
	/// <summary>
	/// Suffix that GetClassType appends to a default type name. While it is empty, GetClassType
	/// returns the default type unchanged. It is set from the settings data, not from the parameter
	/// data.
	/// </summary>
	protected string					m_ClassName = string.Empty;					// 可変クラス名
	protected float						m_ExtLifeMax;								// 限界突破時の体力増加量
	protected float						m_ExtAtkMax;								// 限界突破時の攻撃力増加量
	protected float						m_ExtSpdMax;								// 限界突破時の射撃精度上昇量
	protected int						m_CompExp;									// 図鑑経験値
	protected int						m_Price;									// 好感度

	// レベルパラメータ
	protected ParamBase[]				m_Params;

	// アビリティ配列
	protected appAbility.Type[]			m_Abilities;
	/// <summary>
	/// Abilities unlocked by a limit-break value. Each entry carries a luck threshold, an ability
	/// type, and a drop type and attribute that GetAcquisitionLuckAbilities uses to merge
	/// duplicates. Stays null when no entries were decoded.
	/// </summary>
	protected appAbility.LuckAbility[]	m_LuckAbilities;

	// 攻撃情報配列
	protected appAttackParam.Attack[]	m_Attacks;

	// チャージ情報
	protected appAttackParam.ChargeInfo	m_ChargeInfo = null;

	// 特殊情報
	protected appSpecialParam			m_SpecialParam;

	// アイテムドロップ
	protected DropBase					m_DropBase;

	// ゲーム向け便利設定
	AssetBase							m_AssetBase;
	/// <summary>
	/// Voice and sound asset names from the settings "sound" section; null when that section was
	/// absent.
	/// </summary>
	SoundBase							m_SoundBase;
	/// <summary>
	/// Effect definitions from the settings "effect" dictionary, one per key; GetEffect searches
	/// this array by the hash of the key.
	/// </summary>
	EffectBase[]						m_EffectBase;
	/// <summary>
	/// The dictionary reference decoded from the settings "work" section, stored as is rather than
	/// split into typed fields. Every GetWork accessor reads from it and returns its fallback while
	/// it is null.
	/// </summary>
	IDictionary							m_Work;
	/// <summary>
	/// Attack-count parameters from the settings "cntDisp" list; stays null unless that list is
	/// present and non-empty.
	/// </summary>
	protected appAttackCountParam		m_AttackCountParam = null;

	// 各オブジェクトごとの設定
	object[]							m_Settings;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appObjectData(int index, string key) : base(index, key)
	{
	}

	/// <summary>
	/// カテゴリーを取得
	/// </summary>
	public virtual int GetCategory()
	{
		// The base category is 0. Both Encode and EncodeSetting write this value under "category",
		// so overriding it changes both outputs.
		return 0;
	}

	/// <summary>
	/// クラス名を取得
	/// </summary>
	public string GetClassName()
	{
		return m_ClassName;
	}

	/// <summary>
	/// 思考テンプレートを取得
	/// </summary>
	public appGambit.Template GetGambitTemplate()
	{
		return m_GambitTemplate;
	}

	/// <summary>
	/// 種族を取得
	/// </summary>
	public appCommonParam.SpeciesType GetSpeciesType()
	{
		return m_SpeciesType;
	}

	/// <summary>
	/// 武器カテゴリを取得
	/// </summary>
	public appCommonParam.WeaponType GetWeaponType()
	{
		return m_WeaponType;
	}

	/// <summary>
	/// 属性を取得
	/// </summary>
	public appCommonParam.AttrType GetAttrType()
	{
		return m_AttrType;
	}

	/// <summary>
	/// レア度を取得
	/// </summary>
	public int GetRarity()
	{
		return m_Rarity;
	}


	/// <summary>
	/// レンダリングインデックスを取得
	/// </summary>
	public appCommonParam.RenderDepth GetRenderDepth()
	{
		return m_RenderDepth;
	}

	/// <summary>
	/// 視野を取得
	/// </summary>
	public float GetView()
	{
		return m_View;
	}

	/// <summary>
	/// グループIDを取得
	/// </summary>
	public long GetGroupId()
	{
		return m_GroupId;
	}

	public float GetExtLifeMax()
	{
		return m_ExtLifeMax;
	}

	public float GetExtAtkMax()
	{
		return m_ExtAtkMax;
	}

	public float GetExtSpdMax()
	{
		return m_ExtSpdMax;
	}

	/// <summary>
	/// 図鑑経験値を取得
	/// </summary>
	public int GetCompExp()
	{
		return m_CompExp;
	}

	/// <summary>
	/// 好感度を取得
	/// </summary>
	public int GetPrice()
	{
		return m_Price;
	}

	/// <summary>
	/// コメント
	/// </summary>
	public string comment { get; set; }

	/// <summary>
	/// 要素クラスタイプ情報を取得
	/// </summary>
	/// <param name="defaultType">デフォルトクラスタイプ</param>
	public Type GetClassType(Type defaultType)
	{
		if (!string.IsNullOrEmpty(m_ClassName)) {
			// Looks up a type named defaultType.Name followed by m_ClassName in the assembly of
			// this object's runtime type. For example, a default type Enemy with class name Boss
			// resolves the name EnemyBoss. Type.Name has no namespace, and Assembly.GetType
			// returns null when no such type exists, so the caller then gets null rather than the
			// default.
			return GetType().Assembly.GetType(defaultType.Name + m_ClassName);
		}
		return defaultType;
	}

	/// <summary>
	/// Factory hooks for level entries. The JSON decoder, the binary decoder and GetParamBase build
	/// every ParamBase through these overloads, so a subclass that overrides them gets its own
	/// parameter type everywhere.
	/// </summary>
	protected virtual ParamBase CreateParam()
	{
		return new ParamBase(this);
	}

	protected virtual ParamBase CreateParam(IDictionary json)
	{
		return new ParamBase(this, json);
	}

	protected virtual ParamBase CreateParam(int lv, IDictionary json)
	{
		return new ParamBase(this, lv, json);
	}

	protected virtual ParamBase CreateParam(int lv, ParamBase start, ParamBase end)
	{
		return new ParamBase(this, lv, start, end);
	}

	/// <summary>
	/// 指定レベルの必要経験値を取得
	/// </summary>
	public virtual long GetExp(int level)
	{
		// The base implementation has no experience curve and returns 0 for every level.
		// ParamBase.GetExp forwards here, so subclasses supply the real table.
		return 0;
	}

	/// <summary>
	/// 指定経験値のレベルを取得
	/// </summary>
	public virtual int GetLv(long exp)
	{
		// Returns level 1 for any experience in the base class; ParamBase.GetLv forwards here.
		return 1;
	}

	/// <summary>
	/// レベル上限値取得
	/// </summary>
	public int GetLvMax()
	{
		// Relies on m_Params being sorted ascending, so the last entry holds the cap. For example,
		// entries at levels 1, 10 and 20 give 20. Returns 0 when no level table was decoded.
		if (m_Params == null)
		{
			return 0;
		}

		return m_Params[m_Params.Length - 1].GetLv();
	}

	/// <summary>
	/// 指定レベルのパラメータを取得
	/// </summary>
	public ParamBase GetParamBase(int lv)
	{
		if (m_Params == null)
		{
			// Logs the object id and returns null when the level table is absent, so callers must
			// handle a null result.
			appDebugMenu.LogError("レベルパラメータが存在しません > " + GetId());
			return null;
		}

		// Any level at or below 1 returns the first entry directly, even if that entry's own level
		// is higher. Levels above the cap are clamped, so the search below always lands on a
		// stored entry or between two of them.
		if (lv <= 1)
		{
			return m_Params[0];
		}
		else
		if (lv > GetLvMax())
		{
			lv = GetLvMax();
		}

		int i;
		// Scans from the highest entry down and stops at the first entry whose level does not
		// exceed lv, which is the nearest stored level at or below the request. For example, with
		// entries at levels 1, 10 and 20, lv 15 stops at index 1 (level 10).
		for (i = m_Params.Length - 1; i >= 0; --i)
		{
			if (lv >= m_Params[i].GetLv())
			{
				break;
			}
		}

		// Reached only when lv is below every stored level, for instance a table starting at level
		// 5 asked for level 3. The lowest entry is used in that case.
		if (i < 0)
		{
			return m_Params[0];
		}

		// An exact match returns the stored entry itself, shared with every other caller, rather
		// than a new object.
		if (m_Params[i].GetLv() == lv)
		{
			return m_Params[i];
		}

		// Otherwise lv lies strictly between entry i and entry i+1. Index i+1 is in range because
		// the clamp above turns the top level into an exact match. A new interpolated entry is
		// built on each call. For example, lv 15 between levels 10 and 20 gives ratio 0.5, so life
		// values 100 and 200 yield 150.
		ParamBase hit = CreateParam(lv, m_Params[i], m_Params[i + 1]);

		return hit;
	}

	/// <summary>
	/// オブジェクトアビリティを取得
	/// </summary>
	public appAbility.Type[] GetAbilities()
	{
		return m_Abilities;
	}

	/// <summary>
	/// 限界突破アビリティを取得
	/// </summary>
	public appAbility.LuckAbility[] GetLuckAbilities()
	{
		return m_LuckAbilities;
	}

	/// <summary>
	/// 限界突破により獲得可能なアビリティを取得
	/// </summary>
	/// <param name="luck">限界突破値</param>
	public appAbility.LuckAbility[] GetAcquisitionLuckAbilities(int luck)
	{
		// Collects the luck abilities whose threshold the given luck value meets, and merges drop
		// abilities. Among entries with the same drop type (other than ABILITY) and the same
		// attribute, only the reached entry with the highest threshold is kept. Returns null, not
		// an empty array, when the object has no luck abilities.
		if (m_LuckAbilities != null)
		{
			List<appAbility.LuckAbility> acquisitionAbilityList = new List<appAbility.LuckAbility>();
			for (int i = 0; i < m_LuckAbilities.Length; i++)
			{
				if (luck >= m_LuckAbilities[i].luck)
				{
					bool addFlag = true;
					// Trace with luck 5 and entries A (drop X, Fire, luck 2), B (drop X, Fire,
					// luck 5) and C (drop ABILITY, luck 3). A is added. B matches A and has the
					// higher threshold, so A is removed and B is added. C is added. After sorting,
					// the result is C then B.
					for (int ability = 0; ability < acquisitionAbilityList.Count; ability++)
					{
						var target = acquisitionAbilityList[ability];
						// Abilities whose dropType is ABILITY are never treated as duplicates, so
						// every one of them that qualifies is kept.
						if (target.dropType != appAbility.DropType.ABILITY &&
							target.dropType == m_LuckAbilities[i].dropType &&
							target.dropAttr == m_LuckAbilities[i].dropAttr)
						{
							//ドロップアビリティで同一属性のものが存在する
							if (m_LuckAbilities[i].luck <= target.luck)
							{
								//同じ属性で限界突破値が大きい方のドロップアビリティを採用するため、リストに入れない
								addFlag = false;
							}
							else
							{
								//既にバッファされている同じ属性でドロップアビリティで限界突破値の小さい方を削除
								acquisitionAbilityList.RemoveAt(ability);
							}
							// Each insert first removes or rejects its match, so at most one
							// buffered entry can share a drop type and attribute, and the search
							// can stop at the first hit.
							break;
						}
					}

					if (addFlag != false)
					{
						acquisitionAbilityList.Add(m_LuckAbilities[i]);
					}
				}
			}

			// 限界突破値順に並べる
			CollectionUtil.StableSort<appAbility.LuckAbility>(acquisitionAbilityList, delegate (appAbility.LuckAbility x, appAbility.LuckAbility y) {
				return x.luck.CompareTo(y.luck);
			});

			return acquisitionAbilityList.ToArray();
		}
		return null;
	}

	/// <summary>
	/// 限界突破により未獲得のアビリティを取得
	/// </summary>
	/// <param name="luck">限界突破値</param>
	public appAbility.LuckAbility[] GetUnacquiredLuckAbilities(int luck)
	{
		if (m_LuckAbilities != null)
		{
			// Uses strict less-than, the complement of the acquisition test, so an entry whose
			// threshold equals luck counts as acquired. No drop merging happens here: every unmet
			// entry is returned, sorted by threshold.
			List<appAbility.LuckAbility> unacquiredAbilityList = new List<appAbility.LuckAbility>();
			for (int i = 0; i < m_LuckAbilities.Length; i++)
			{
				if (luck < m_LuckAbilities[i].luck)
				{
					unacquiredAbilityList.Add( m_LuckAbilities[i]);
				}
			}

			// 限界突破値順に並べる
			CollectionUtil.StableSort<appAbility.LuckAbility>(unacquiredAbilityList, delegate (appAbility.LuckAbility x, appAbility.LuckAbility y) {
				return x.luck.CompareTo(y.luck);
			});

			return unacquiredAbilityList.ToArray();
		}
		return null;
	}

	/// <summary>
	/// オブジェクトがアビリティを所有しているか
	/// </summary>
	public bool HasAbility(appAbility.Type abilityType)
	{
		// Linear search over the decoded ability array; returns false when no array was decoded.
		if (m_Abilities != null)
		{
			for (int i = 0; i < m_Abilities.Length; i++)
			{
				if (m_Abilities[i] == abilityType)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// オブジェクトが任意限界突破時アビリティを所有しているか
	/// </summary>
	public bool HasLuckAbility(appAbility.Type abilityType)
	{
		// Matches on ability type only and ignores thresholds, so it reports whether any luck
		// entry grants that type, whatever luck value is reached.
		if (m_LuckAbilities != null)
		{
			for (int i = 0; i < m_LuckAbilities.Length; i++)
			{
				if (m_LuckAbilities[i].type == abilityType)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// オブジェクトが任意限界突破時アビリティを所有しているか
	/// </summary>
	public bool HasLuckAbility(appAbility.DropType dropType, appCommonParam.AttrType attrType)
	{
		// Matches entries on drop type and attribute together, independent of the luck threshold
		// and the ability type.
		if (m_LuckAbilities != null)
		{
			for (int i = 0; i < m_LuckAbilities.Length; i++)
			{
				if (m_LuckAbilities[i].dropType == dropType && m_LuckAbilities[i].dropAttr == attrType)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// 攻撃内容数を取得
	/// </summary>
	public int GetAttackCount()
	{
		// Returns zero both when no attacks were decoded and when the array is empty.
		return m_Attacks != null ? m_Attacks.Length : 0;
	}

	/// <summary>
	/// 攻撃内容を取得
	/// </summary>
	public appAttackParam.Attack[] GetAttacks()
	{
		return m_Attacks;
	}

	/// <summary>
	/// チャージ情報を取得
	/// </summary>
	public appAttackParam.ChargeInfo GetChargeInfo()
	{
		return m_ChargeInfo;
	}

	protected virtual appAttackParam.Attack CreateAttack()
	{
		return new appAttackParam.Attack();
	}

	protected virtual appAttackParam.Attack CreateAttack(IDictionary json)
	{
		return new appAttackParam.Attack(json);
	}

	public virtual appAttackParam.Attack GetAttack(string name)
	{
		// Returns the first attack whose name is equal by ordinal string comparison. Returns null
		// when none matches or no attacks exist.
		if (m_Attacks != null)
		{
			for (int i = 0; i < m_Attacks.Length; i++)
			{
				if (m_Attacks[i].name == name)
				{
					return m_Attacks[i];
				}
			}
		}
		return null;
	}

	protected virtual appAttackParam.ChargeInfo CreateChargeInfo(IDictionary json)
	{
		return new appAttackParam.ChargeInfo(json);
	}

	/// <summary>
	/// 特殊情報参照
	/// </summary>
	public appSpecialParam GetSpecialParam()
	{
		return m_SpecialParam;
	}
	protected virtual appSpecialParam CreateSpecial()
	{
		return new appSpecialParam();
	}
	protected virtual appSpecialParam CreateSpecial(IDictionary json)
	{
		return new appSpecialParam(json);
	}

	/// <summary>
	/// ドロップアイテムを取得
	/// </summary>
	public DropBase GetDropBase()
	{
		return m_DropBase;
	}

	protected virtual DropBase CreateDrop(IList json)
	{
		return new DropBase(json);
	}

	protected virtual AssetBase CreateAsset(IDictionary json)
	{
		return new AssetBase(json);
	}

	protected virtual AssetBase CreateAsset()
	{
		return new AssetBase();
	}

	/// <summary>
	/// オブジェクトアセット取得
	/// </summary>
	public AssetBase GetAsset()
	{
		if (m_AssetBase != null)
		{
			return m_AssetBase;
		}
		return null;
	}

	protected virtual SoundBase CreateSound()
	{
		return new SoundBase();
	}

	/// <summary>
	/// This overload, CreateEffect(string, IDictionary) and CreateAttackCount(IList) are private
	/// and not virtual. JSON settings decoding therefore always builds the base types, while the
	/// binary path uses the overridable parameterless factories.
	/// </summary>
	SoundBase CreateSound(IDictionary json)
	{
		return new SoundBase(json);
	}

	/// <summary>
	/// オブジェクトサウンド取得
	/// </summary>
	public SoundBase GetSound()
	{
		return m_SoundBase;
	}

	protected virtual EffectBase CreateEffect()
	{
		return new EffectBase();
	}

	EffectBase CreateEffect(string key, IDictionary json)
	{
		return new EffectBase(key, json);
	}

	/// <summary>
	/// オブジェクトエフェクト取得
	/// </summary>
	public EffectBase GetEffect(string id)
	{
		if (m_EffectBase != null)
		{
			// Compares int hash codes instead of strings. Each EffectBase stores the hash of its
			// id when constructed from JSON or binary-decoded, and the first entry whose stored
			// hash equals the hash of id is returned.
			int hash = id.GetHashCode();
			for (int i = 0; i < m_EffectBase.Length; i++)
			{
				if (m_EffectBase[i].GetIdHash() == hash) {
					return m_EffectBase[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// ワークが存在するか
	/// </summary>
	public bool HasWork()
	{
		// True once DecodeSetting has seen a "work" key, or BinaryDecodeSetting has read a true
		// work flag.
		return (m_Work != null);
	}

	/// <summary>
	/// ワークのリストを取得
	/// </summary>
	public IList GetWorkList(string key)
	{
		// Every GetWork accessor follows the same pattern. With no work dictionary loaded, it
		// returns its fallback (null for lists and dictionaries) without a lookup. Otherwise the
		// key lookup and its default handling are left to MiniJSONUtil.
		var ret = (m_Work != null) ? MiniJSONUtil.GetSafeList(m_Work, key) : (IList)null;
		return ret;
	}
	/// <summary>
	/// ワークのディクショナリを取得
	/// </summary>
	public IDictionary GetWorkDictionary(string key)
	{
		var ret = (m_Work != null) ? MiniJSONUtil.GetSafeDictionary(m_Work, key) : (IDictionary)null;
		return ret;
	}
	/// <summary>
	/// ワークを取得(bool)
	/// </summary>
	public bool GetWorkBool(string key, bool defaultValue)
	{
		var ret = (m_Work != null) ? MiniJSONUtil.GetSafeBool(m_Work, key, defaultValue) : defaultValue;
		return ret;
	}
	/// <summary>
	/// ワークを取得(bool)
	/// </summary>
	public bool GetWorkBool(string key)
	{
		// Overloads without a default argument pass false, 0, string.Empty or a zero vector as the
		// fallback.
		var ret = (m_Work != null) ? MiniJSONUtil.GetSafeBool(m_Work, key, false) : false;
		return ret;
	}
	/// <summary>
	/// ワークを取得(int)
	/// </summary>
	public int GetWorkInt(string key, int defaultValue)
	{
		int ret = (m_Work != null) ? MiniJSONUtil.GetSafeInt(m_Work, key, defaultValue) : defaultValue;
		return ret;
	}
	/// <summary>
	/// ワークを取得(int)
	/// </summary>
	public int GetWorkInt(string key)
	{
		int ret = (m_Work != null) ? MiniJSONUtil.GetSafeInt(m_Work, key, 0) : 0;
		return ret;
	}
	/// <summary>
	/// ワークを取得(long)
	/// </summary>
	public long GetWorkLong(string key, long defaultValue)
	{
		long ret = (m_Work != null) ? MiniJSONUtil.GetSafeLong(m_Work, key, defaultValue) : defaultValue;
		return ret;
	}
	public long GetWorkLong(string key)
	{
		long ret = (m_Work != null) ? MiniJSONUtil.GetSafeLong(m_Work, key, 0) : 0;
		return ret;
	}
	/// <summary>
	/// ワークを取得(float)
	/// </summary>
	public float GetWorkFloat(string key, float defaultValue)
	{
		float ret = (m_Work != null) ? MiniJSONUtil.GetSafeFloat(m_Work, key, defaultValue) : defaultValue;
		return ret;
	}
	/// <summary>
	/// ワークを取得(float)
	/// </summary>
	public float GetWorkFloat(string key)
	{
		float ret = (m_Work != null) ? MiniJSONUtil.GetSafeFloat(m_Work, key, 0) : 0;
		return ret;
	}
	/// <summary>
	/// ワークを取得(string)
	/// </summary>
	public string GetWorkString(string key, string defaultValue)
	{
		string ret = (m_Work != null) ? MiniJSONUtil.GetSafeString(m_Work, key, defaultValue) : defaultValue;
		return ret;
	}
	/// <summary>
	/// ワークを取得(string)
	/// </summary>
	public string GetWorkString(string key)
	{
		string ret = (m_Work != null) ? MiniJSONUtil.GetSafeString(m_Work, key, string.Empty) : string.Empty;
		return ret;
	}
	/// <summary>
	/// ワークを取得(Vector2)
	/// </summary>
	public Vector2 GetWorkVector2(string key, Vector2 defaultValue)
	{
		Vector2 ret = (m_Work != null) ? MiniJSONUtil.GetSafeVector2(m_Work, key, defaultValue) : defaultValue;
		return ret;
	}
	/// <summary>
	/// ワークを取得(Vector2)
	/// </summary>
	public Vector2 GetWorkVector2(string key)
	{
		Vector2 ret = (m_Work != null) ? MiniJSONUtil.GetSafeVector2(m_Work, key, Vector2.zero) : Vector2.zero;
		return ret;
	}
	/// <summary>
	/// ワークを取得(Vector3)
	/// </summary>
	public Vector3 GetWorkVector3(string key, Vector3 defaultValue)
	{
		Vector3 ret = (m_Work != null) ? MiniJSONUtil.GetSafeVector3(m_Work, key, defaultValue) : defaultValue;
		return ret;
	}
	/// <summary>
	/// ワークを取得(Vector3)
	/// </summary>
	public Vector3 GetWorkVector3(string key)
	{
		Vector3 ret = (m_Work != null) ? MiniJSONUtil.GetSafeVector3(m_Work, key, Vector3.zero) : Vector3.zero;
		return ret;
	}

	protected virtual appAttackCountParam CreateAttackCount()
	{
		return new appAttackCountParam();
	}
	appAttackCountParam CreateAttackCount(IList json)
	{
		return new appAttackCountParam(json);
	}
	/// <summary>
	/// 攻撃回数パラメータを取得
	/// </summary>
	public appAttackCountParam GetAttackCountParam()
	{
		return m_AttackCountParam;
	}

	public int GetSettingNum()
	{
		// Returns zero when no settings were loaded. JSON settings decoding always stores an
		// array, possibly empty, while binary decoding leaves the field unchanged when the count
		// is zero.
		if (m_Settings != null) {
			return m_Settings.Length;
		}
		return 0;
	}

	public object GetSettingData(int index)
	{
		// A missing settings array returns null, as GetSettingNum returns zero.
		if (m_Settings != null && index >= 0 && index < m_Settings.Length) {
			return m_Settings[index];
		}
		return null;
	}

	public object[] GetSettingDatas()
	{
		// Returns the internal array itself, so writing through it changes this object's settings.
		return m_Settings;
	}

	/// <summary>
	/// エンコード
	/// </summary>
	/// <returns>The encode.</returns>
	public override IDictionary Encode()
	{
		// 処理開始
		IDictionary root = MiniJSONUtil.CreateDictionary();
		IDictionary obj = null;
		IList list = null;

		// The parameter JSON layout puts id, category and desc at the root and the scalar fields
		// under "base". It then adds optional "levels", "ability", "luck_abilities", "atk" and
		// "special" sections, which Decode reads back under the same keys.
		root.Add("id", GetIdToLong());
		root.Add("category", GetCategory());
		root.Add("desc", comment);
		obj = MiniJSONUtil.CreateDictionary();
		obj.Add("species", (int)m_SpeciesType);
		obj.Add("wep", (int)m_WeaponType);
		obj.Add("attr", (int)m_AttrType);
		obj.Add("rare", m_Rarity);
		obj.Add("pri", (int)m_RenderDepth);
		obj.Add("view", m_View);
		obj.Add("group_id", m_GroupId);
		obj.Add("ext_life_max", m_ExtLifeMax);
		obj.Add("ext_atk_max", m_ExtAtkMax);
		obj.Add("ext_spd_max", m_ExtSpdMax);
		obj.Add("comp_exp", m_CompExp);
		obj.Add("price", m_Price);
		root.Add("base", obj);

		obj = MiniJSONUtil.CreateDictionary();
		// Levels are written in the array's current order. Decode sorts them again, so their order
		// in the JSON does not matter on reading.
		if (m_Params != null)
		{
			var array = MiniJSONUtil.CreateList();
			for(int i=0; i<m_Params.Length; ++i)
			{
				array.Add(m_Params[i].Encode());
			}
			root.Add("levels", array);
		}
		// Abilities are nested as an object whose "list" holds each type as an int. A null or
		// empty array leaves the section out entirely.
		if (m_Abilities != null && m_Abilities.Length > 0)
		{
			obj = MiniJSONUtil.CreateDictionary();
			list = MiniJSONUtil.CreateList();

			for (int i = 0; i < m_Abilities.Length; i++)
			{
				list.Add((int)m_Abilities[i]);
			}
			obj.Add("list", list);

			root.Add("ability", obj);
		}
		if (m_LuckAbilities != null && m_LuckAbilities.Length > 0)
		{
			list = MiniJSONUtil.CreateList();
			for (int i = 0; i < m_LuckAbilities.Length; i++)
			{
				list.Add(m_LuckAbilities[i].Encode());
			}
			root.Add("luck_abilities", list);
		}
		if (m_Attacks != null && m_Attacks.Length > 0)
		{
			list = MiniJSONUtil.CreateList();
			for (int i = 0; i < m_Attacks.Length; i++)
			{
				list.Add(m_Attacks[i].Encode());
			}
			root.Add("atk", list);
		}
		if (m_SpecialParam != null)
		{
			root.Add("special", m_SpecialParam.Encode());
		}
		return root;
	}

	/// <summary>
	/// デコード
	/// </summary>
	/// <returns><c>true</c>, if decode was successful, <c>false</c> otherwise.</returns>
	/// <param name="json">JSON</param>
	public override bool Decode(IDictionary json)
	{
		// Base-class decoding must succeed first. If it fails, no field of this class is touched
		// and false is returned.
		if (!base.Decode(json))
		{
			return false;
		}

		IDictionary obj = null;
		IList list = null;

		// コメント
		comment = MiniJSONUtil.GetSafeString(json, "desc");

		// 基本情報
		obj = MiniJSONUtil.GetSafeDictionary(json, "base");
		// Each section below is applied only when it is present and non-empty, so a missing
		// section leaves the current field values in place instead of resetting them.
		if (obj != null && obj.Count > 0)
		{
			// Missing keys fall back to NONE for the enum fields, 1 for rarity, 6.0 for view and 0
			// for the group id, extension values, comp exp and price.
			m_SpeciesType = (appCommonParam.SpeciesType)MiniJSONUtil.GetSafeInt(obj, "species", (int)appCommonParam.SpeciesType.NONE);
			m_WeaponType = (appCommonParam.WeaponType)MiniJSONUtil.GetSafeInt(obj, "wep", (int)appCommonParam.WeaponType.NONE);
			m_AttrType = (appCommonParam.AttrType)MiniJSONUtil.GetSafeInt(obj, "attr", (int)appCommonParam.AttrType.NONE);
			m_Rarity = MiniJSONUtil.GetSafeInt(obj, "rare", 1);
			m_RenderDepth = (appCommonParam.RenderDepth)MiniJSONUtil.GetSafeInt(obj, "pri", (int)appCommonParam.RenderDepth.NONE);
			m_View = MiniJSONUtil.GetSafeFloat(obj, "view", 6.0f);
			m_GroupId = MiniJSONUtil.GetSafeLong(obj, "group_id", 0);
			m_ExtLifeMax = MiniJSONUtil.GetSafeFloat(obj, "ext_life_max", 0f);
			m_ExtAtkMax = MiniJSONUtil.GetSafeFloat(obj, "ext_atk_max", 0f);
			m_ExtSpdMax = MiniJSONUtil.GetSafeFloat(obj, "ext_spd_max", 0f);
			m_CompExp = MiniJSONUtil.GetSafeInt(obj, "comp_exp", 0);
			m_Price = MiniJSONUtil.GetSafeInt(obj, "price", 0);
		}

		// レベルパラメータ
		if (json.Contains("levels"))
		{
			list = MiniJSONUtil.GetSafeList(json, "levels");
			// Entries are sorted with ParamBase.Comparison after creation, so GetLvMax and
			// GetParamBase can assume ascending levels whatever the JSON order was.
			if (list != null && list.Count > 0)
			{
				List<ParamBase> paramList = new List<ParamBase>();
				for (int i = 0; i < list.Count; i++)
				{
					paramList.Add(CreateParam((IDictionary)list[i]));
				}
				paramList.Sort(ParamBase.Comparison);
				m_Params = paramList.ToArray();
			}
		}

		// アビリティ
		obj = MiniJSONUtil.GetSafeDictionary(json, "ability");
		if (obj != null && obj.Count > 0)
		{
			list = MiniJSONUtil.GetSafeList(obj, "list");
			if (list != null && list.Count > 0)
			{
				List<appAbility.Type> abilityTypeList = new List<appAbility.Type>();
				for (int i = 0; i < list.Count; i++)
				{
					appAbility.Type hit = (appAbility.Type)MiniJSONUtil.GetSafeInt(list, i);
					// Entries equal to NONE are dropped, so the stored array can be shorter than
					// the JSON list.
					if (hit != appAbility.Type.NONE)
					{
						abilityTypeList.Add(hit);
					}
				}
				m_Abilities = abilityTypeList.ToArray();
			}
		}

		// 任意限界突破
		list = MiniJSONUtil.GetSafeList(json, "luck_abilities");
		if (list != null && list.Count > 0)
		{
			List<appAbility.LuckAbility> luckAbilityList = new List<appAbility.LuckAbility>();
			for(int i=0; i<list.Count;++i)
			{
				// Each entry is built with the LuckAbility constructor rather than a virtual
				// factory, and entries of type NONE are discarded.
				var hit = new appAbility.LuckAbility((IDictionary)list[i]);
				// 不正配置チェック
				if( hit.type != appAbility.Type.NONE)
					luckAbilityList.Add(hit);
			}
			m_LuckAbilities = luckAbilityList.ToArray();
		}

		// 攻撃情報
		list = MiniJSONUtil.GetSafeList(json, "atk");
		// Attacks are built through the virtual CreateAttack, so subclasses supply their own
		// attack type. The JSON order is kept.
		if (list != null && list.Count > 0)
		{
			List<appAttackParam.Attack> attackList = new List<appAttackParam.Attack>();
			for (int i = 0; i < list.Count; i++)
			{
				attackList.Add(CreateAttack((IDictionary)list[i]));
			}
			m_Attacks = attackList.ToArray();
		}

		// 特殊情報
		obj = MiniJSONUtil.GetSafeDictionary(json, "special");
		if (obj != null && obj.Count > 0)
		{
			// Created only for a non-empty "special" dictionary; otherwise any earlier value
			// stays.
			m_SpecialParam = CreateSpecial(obj);
		}

		return true;
	}

	/// <summary>
	/// エンコード
	/// </summary>
	public virtual void BinaryEncode(ArrayUtil.Writer writer)
	{
		// Binary layout, read back by BinaryDecode in the same order and widths: the comment
		// string; species, weapon, attribute and rarity as bytes; render depth as Int16; then
		// view, group id, the three extension floats, comp exp and price. Changing any width here
		// needs the matching change in BinaryDecode.
		writer.WriteString(comment);
		writer.WriteByte((int)m_SpeciesType);
		writer.WriteByte((int)m_WeaponType);
		writer.WriteByte((int)m_AttrType);
		writer.WriteByte(m_Rarity);
		writer.WriteInt16((int)m_RenderDepth);
		writer.WriteSingle(m_View);
		writer.WriteInt64(m_GroupId);
		writer.WriteSingle(m_ExtLifeMax);
		writer.WriteSingle(m_ExtAtkMax);
		writer.WriteSingle(m_ExtSpdMax);
		writer.WriteInt32(m_CompExp);
		writer.WriteInt32(m_Price);

		// レベルパラメータ
		if (m_Params != null)
		{
			// Sorts m_Params in place before writing, so this call also reorders the live array.
			// The decoder then reads entries that are already ascending and does not sort them.
			ArrayUtil.StableSort<ParamBase>(m_Params, ParamBase.Comparison);
			// Array counts are written with WriteByte and read back with ReadByte. A null array is
			// written as count 0.
			writer.WriteByte(m_Params.Length);
			for(int i=0; i<m_Params.Length; ++i)
			{
				m_Params[i].BinaryEncode(writer);
			}
		}
		else
		{
			writer.WriteByte(0);
		}

		// アビリティ配列
		if (m_Abilities != null)
		{
			writer.WriteByte(m_Abilities.Length);
			for (int i = 0; i < m_Abilities.Length; i++)
			{
				writer.WriteInt16((int)m_Abilities[i]);
			}
		}
		else
		{
			writer.WriteByte(0);
		}

		// 任意限界突破アビリティ配列
		if (m_LuckAbilities != null)
		{
			writer.WriteByte(m_LuckAbilities.Length);
			for (int i = 0; i < m_LuckAbilities.Length; i++)
			{
				m_LuckAbilities[i].BinaryEncode(writer);
			}
		}
		else
		{
			writer.WriteByte(0);
		}

		// 攻撃情報
		if (m_Attacks != null)
		{
			writer.WriteByte(m_Attacks.Length);
			for (int i = 0; i < m_Attacks.Length; i++)
			{
				m_Attacks[i].BinaryEncode(writer);
			}
		}
		else
		{
			writer.WriteByte(0);
		}

		// 特殊情報
		if (m_SpecialParam != null)
		{
			// A bool flag comes before the special data so the reader knows whether to create and
			// decode one.
			writer.WriteBool(true);
			m_SpecialParam.BinaryEncode(writer);
		}
		else
		{
			writer.WriteBool(false);
		}
	}

	/// <summary>
	/// デコード
	/// </summary>
	public virtual void BinaryDecode(ArrayUtil.Reader reader)
	{
		// Mirror of BinaryEncode. Reading any field with a different width or order shifts every
		// later read in the stream.
		comment = reader.ReadString();
		m_SpeciesType = (appCommonParam.SpeciesType)reader.ReadByte();
		m_WeaponType = (appCommonParam.WeaponType)reader.ReadByte();
		m_AttrType = (appCommonParam.AttrType)reader.ReadByte();
		m_Rarity = reader.ReadByte();
		m_RenderDepth = (appCommonParam.RenderDepth)reader.ReadInt16();
		m_View = reader.ReadSingle();
		m_GroupId = reader.ReadInt64();
		m_ExtLifeMax = reader.ReadSingle();
		m_ExtAtkMax = reader.ReadSingle();
		m_ExtSpdMax = reader.ReadSingle();
		m_CompExp = reader.ReadInt32();
		m_Price = reader.ReadInt32();

		// レベルパラメータ
		int count = reader.ReadByte();
		// A zero count skips the section and leaves the field as it was, so an array written as
		// null stays null on a fresh object.
		if (0 < count)
		{
			m_Params = new ParamBase[count];
			for(int i=0; i<count; ++i)
			{
				// Each entry is created through the parameterless factory and then filled from the
				// stream, which keeps subclass parameter types.
				ParamBase param = CreateParam();
				param.BinaryDecode(reader);
				m_Params[i] = param;
			}
		}

		// アビリティ配列
		count = reader.ReadByte();
		if (0 < count)
		{
			m_Abilities = new appAbility.Type[count];
			for (int i = 0; i < m_Abilities.Length; i++)
			{
				m_Abilities[i] = (appAbility.Type)reader.ReadInt16();
			}
		}

		// 任意限界突破アビリティ配列
		count = reader.ReadByte();
		if (0 < count)
		{
			m_LuckAbilities = new appAbility.LuckAbility[count];
			for (int i = 0; i < m_LuckAbilities.Length; i++)
			{
				m_LuckAbilities[i] = new appAbility.LuckAbility();
				m_LuckAbilities[i].BinaryDecode(reader);
			}
		}

		// 攻撃情報
		count = reader.ReadByte();
		if (0 < count)
		{
			m_Attacks = new appAttackParam.Attack[count];
			for (int i = 0; i < m_Attacks.Length; i++)
			{
				appAttackParam.Attack attack = CreateAttack();
				attack.BinaryDecode(reader);
				m_Attacks[i] = attack;
			}
		}

		// 特殊情報
		if (reader.ReadBool())
		{
			m_SpecialParam = CreateSpecial();
			m_SpecialParam.BinaryDecode(reader);
		}
	}

	/// <summary>
	/// The settings JSON holds the root id and category and a "base" section with the class name
	/// and gambit template. Optional asset, sound, effect, work and cntDisp sections follow, and
	/// then each per-object setting is placed at the root under its own key.
	/// </summary>
	public virtual IDictionary EncodeSetting()
	{
		// 処理開始
		IDictionary root = MiniJSONUtil.CreateDictionary();
		root.Add("id", GetIdToLong());
		root.Add("category", GetCategory());

		IDictionary obj = MiniJSONUtil.CreateDictionary();
		obj.Add("class", m_ClassName);
		obj.Add("gambit", m_GambitTemplate.ToString());
		root.Add("base", obj);

		// アセット
		if (m_AssetBase != null) {
			root.Add("asset", m_AssetBase.Encode());
		}

		// サウンド
		if (m_SoundBase != null) {
			root.Add("sound", m_SoundBase.Encode());
		}

		// エフェクト
		if (m_EffectBase != null) {
			// Effects are written as one dictionary keyed by effect id, the shape DecodeSetting
			// turns back into one EffectBase per key.
			var effectBase = MiniJSONUtil.CreateDictionary();
			for (int i = 0; i < m_EffectBase.Length; i++) {
				effectBase.Add(m_EffectBase[i].GetId(), m_EffectBase[i].Encode());
			}
			root.Add("effect", effectBase);
		}

		// ワーク
		if (m_Work != null) {
			// The work dictionary is added as the same object, not as a copy.
			root.Add("work", m_Work);
		}
		if (m_AttackCountParam != null) {
			root.Add("cntDisp", m_AttackCountParam.Encode());
		}

		// 各オブジェクト設定
		if (m_Settings != null)
		{
			for (int i = 0; i < m_Settings.Length; i++)
			{
				// Each setting is placed at the root under its "bhkey" string. DecodeSetting later
				// meets it as an unrecognised root key and collects it as a setting again.
				var settingData = (IDictionary)m_Settings[i];
				if( settingData != null)
				{
					if( MiniJSONUtil.GetSafeString(settingData, "bhkey") == "Component")
					{
						// Component 部分だけ取り出して保存する
						root.Add("Component", settingData);
					}
					else
					{
						root.Add(MiniJSONUtil.GetSafeString(settingData, "bhkey"), settingData);
					}
				}
			}
		}
		return root;
	}

	public virtual bool DecodeSetting(IDictionary json)
	{
		// Returns false for a null or empty dictionary without changing any field.
		if (json == null || json.Count == 0)
		{
			return false;
		}

		IDictionary obj = null;
		IList list = null;

		List<object> settingList = new List<object>();
		// Keys are dispatched by name. Any other root key whose value has a runtime type equal to
		// sysUtil.TYPE_DICTIONARY becomes a per-object setting, in enumeration order. Scalar
		// values such as id and category are skipped.
		foreach (DictionaryEntry pair in json)
		{
			string key = (string)pair.Key;

			if (key == "base")
			{
				obj = (IDictionary)pair.Value;
				m_ClassName = MiniJSONUtil.GetSafeString(obj, "class");
				// The gambit name is resolved through appGambit.GetTemplate; EncodeSetting writes
				// it back with ToString.
				m_GambitTemplate = appGambit.GetTemplate(MiniJSONUtil.GetSafeString(obj, "gambit"));
			}
			else
			if (key == "asset")
			{
				m_AssetBase = CreateAsset((IDictionary)pair.Value);
			}
			else
			if (key == "sound")
			{
				m_SoundBase = CreateSound((IDictionary)pair.Value);
			}
			else
			if (key == "effect")
			{
				// Each key of the effect dictionary becomes the id of one EffectBase, which stores
				// the id's hash for GetEffect.
				obj = (IDictionary)pair.Value;
				List<EffectBase> effectList = new List<EffectBase>();
				foreach (DictionaryEntry pair_2 in obj)
				{
					effectList.Add(CreateEffect((string)pair_2.Key, (IDictionary)pair_2.Value));
				}
				m_EffectBase = effectList.ToArray();
			}
			else
			if (key == "cntDisp")
			{
				list = (IList)pair.Value;
				if (list != null && list.Count > 0)
				{
					// The attack-count parameters are built only from a non-empty list; otherwise
					// the earlier value is kept.
					m_AttackCountParam = CreateAttackCount(list);
				}
			}
			else
			if( key == "work")
			{
				m_Work = (IDictionary)pair.Value;
			}
			else
			{
				System.Type type = pair.Value.GetType();
				if (type == sysUtil.TYPE_DICTIONARY)
				{
					settingList.Add(pair.Value);
				}
			}
		}
		// The settings array is replaced on every successful call, with an empty array when no
		// extra dictionaries were found, so GetSettingNum then returns 0.
		m_Settings = settingList.ToArray();

		return true;
	}

	/// <summary>
	/// エンコード
	/// </summary>
	public virtual void BinaryEncodeSetting(ArrayUtil.Writer writer)
	{
		// Binary counterpart of EncodeSetting. BinaryDecodeSetting reads the same sequence: class
		// name and gambit name, flagged asset and sound blocks, effect count and entries, a
		// flagged work dictionary, flagged attack counts, then the settings count and
		// dictionaries.
		writer.WriteString(m_ClassName);
		writer.WriteString(m_GambitTemplate.ToString());

		// アセット配列
		if (m_AssetBase != null) {
			writer.WriteBool(true);
			m_AssetBase.BinaryEncode(writer);
		}
		else {
			writer.WriteBool(false);
		}

		// サウンド配列
		if (m_SoundBase != null) {
			writer.WriteBool(true);
			m_SoundBase.BinaryEncode(writer);
		}
		else {
			writer.WriteBool(false);
		}

		// エフェクト配列
		if (m_EffectBase != null) {
			writer.WriteByte(m_EffectBase.Length);
			for (int i = 0; i < m_EffectBase.Length; i++) {
				m_EffectBase[i].BinaryEncode(writer);
			}
		}
		else {
			writer.WriteByte(0);
		}

		// ワーク
		if (m_Work != null) {
			writer.WriteBool(true);
			// The work dictionary is serialized generically by ArrayUtil, matching the
			// ArrayUtil.BinaryDecode call in the reader.
			ArrayUtil.BinaryEncode(m_Work, writer);
		}
		else {
			writer.WriteBool(false);
		}

		// 攻撃回数パラメータ
		if (m_AttackCountParam != null) {
			writer.WriteBool(true);
			m_AttackCountParam.BinaryEncode(writer);
		}
		else {
			writer.WriteBool(false);
		}

		// 設定配列
		if (m_Settings != null)
		{
			writer.WriteByte(m_Settings.Length);
			for (int i = 0; i < m_Settings.Length; i++)
			{
				// Each setting is written as a dictionary through ArrayUtil, so the reader can
				// rebuild every entry as a string-keyed dictionary.
				IDictionary dictionary = (IDictionary)m_Settings[i];
				ArrayUtil.BinaryEncode(dictionary, writer);
			}
		}
		else
		{
			writer.WriteByte(0);
		}
	}

	/// <summary>
	/// デコード
	/// </summary>
	public virtual void BinaryDecodeSetting(ArrayUtil.Reader reader)
	{
		m_ClassName = reader.ReadString();
		// The gambit template is resolved by name, exactly as DecodeSetting does it.
		m_GambitTemplate = appGambit.GetTemplate(reader.ReadString());

		// アセット配列
		if (reader.ReadBool())
		{
			m_AssetBase = CreateAsset();
			m_AssetBase.BinaryDecode(reader);
		}

		// サウンド配列
		if (reader.ReadBool())
		{
			m_SoundBase = CreateSound();
			m_SoundBase.BinaryDecode(reader);
		}

		// エフェクト配列
		int count = reader.ReadByte();
		if (0 < count) {
			m_EffectBase = new EffectBase[count];
			for (int i = 0; i < count; ++i) {
				// Effects are created empty and then read. EffectBase.BinaryDecode sets both the
				// id and its hash, so GetEffect also works on binary-loaded data.
				m_EffectBase[i] = CreateEffect();
				m_EffectBase[i].BinaryDecode(reader);
			}
		}

		// ワーク
		if (reader.ReadBool()) {
			// A new string-keyed dictionary is created and filled in place by
			// ArrayUtil.BinaryDecode, replacing any earlier work data.
			m_Work = new Dictionary<string, object>();
			ArrayUtil.BinaryDecode(m_Work, reader);
		}

		// 攻撃回数パラメータ
		if (reader.ReadBool()) {
			m_AttackCountParam = CreateAttackCount();
			m_AttackCountParam.BinaryDecode(reader);
		}

		// 設定配列
		count = reader.ReadByte();
		if (0 < count)
		{
			m_Settings = new object[count];
			for (int i = 0; i < count; i++)
			{
				IDictionary dictionary = new Dictionary<string, object>();
				ArrayUtil.BinaryDecode(dictionary, reader);
				m_Settings[i] = dictionary;
			}
		}
	}

	/// <summary>
	/// キャラクター用レベルパラメータ(エネミーデータ用)
	/// </summary>
	public class ParamBase : sysCheatChecker.CheckSum
	{
		// オブジェクトデータ
		protected appObjectData					m_Root;

		// パラメータ
		protected float							m_Life;										// 体力
		protected float							m_Atk;										// 攻撃力
		protected float							m_AtkGimmick;								// ギミック攻撃力
		protected float							m_Def;										// 防御力
		protected float							m_Heal;										// 回復力
		protected float							m_AtkSpeed;									// 攻撃速度
		protected float							m_MoveSpeed;								// 移動スピード
		protected int							m_Lv = 1;									// レベル

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ParamBase(appObjectData root)
		{
			// Leaves every stat at zero and the level at 1; the binary decoder uses this before
			// BinaryDecode fills the fields.
			m_Root = root;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ParamBase(appObjectData root, IDictionary json)
		{
			m_Root = root;
			Decode(json);
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ParamBase(appObjectData root, int lv, IDictionary json)
		{
			m_Root = root;
			Decode(lv, json);
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ParamBase(appObjectData root, int lv, ParamBase start, ParamBase end)
		{
			m_Root = root;
			// The ratio is lv's position between the two stored levels. For example, start level
			// 10, end level 20 and lv 15 give (15-10)/(20-10) = 0.5. GetParamBase calls this only
			// with lv strictly between the two levels, which keeps the ratio inside (0, 1).
			float ratio = (float)(lv - start.m_Lv) / (float)(end.m_Lv - start.m_Lv);
			Decode(lv, start, end, ratio);
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public virtual IDictionary Encode()
		{
			// The keys here are the same ones Decode(IDictionary) reads, so an encoded entry
			// decodes back to the same level and stats.
			IDictionary json = new Dictionary<string, object>();
			json.Add("lv", m_Lv);
			json.Add("life", m_Life);
			json.Add("atk", m_Atk);
			json.Add("gatk", m_AtkGimmick);
			json.Add("def", m_Def);
			json.Add("heal", m_Heal);
			json.Add("spd", m_AtkSpeed);
			json.Add("mov", m_MoveSpeed);
			return json;
		}

		/// <summary>
		/// デコード
		/// </summary>
		protected virtual void Decode(IDictionary json)
		{
			m_Lv = MiniJSONUtil.GetSafeInt(json, "lv", 1);
			m_Life = MiniJSONUtil.GetSafeFloat(json, "life");
			m_Atk = MiniJSONUtil.GetSafeFloat(json, "atk");
			// Gimmick attack falls back to the normal attack when "gatk" is missing, which is why
			// m_Atk must be read first.
			m_AtkGimmick = MiniJSONUtil.GetSafeFloat(json, "gatk", m_Atk);
			m_Def = MiniJSONUtil.GetSafeFloat(json, "def");
			m_Heal = MiniJSONUtil.GetSafeFloat(json, "heal");
			m_AtkSpeed = MiniJSONUtil.GetSafeFloat(json, "spd");
			m_MoveSpeed = MiniJSONUtil.GetSafeFloat(json, "mov");
			// The checksum is recomputed only after every field is set, so it covers the final
			// values.
			CalcSum();
		}

		/// <summary>
		/// デコード
		/// </summary>
		protected virtual void Decode(int lv, IDictionary json)
		{
			// Same as the other JSON decode, except that the level comes from the argument and any
			// "lv" key is ignored.
			m_Lv = lv;
			m_Life = MiniJSONUtil.GetSafeFloat(json, "life");
			m_Atk = MiniJSONUtil.GetSafeFloat(json, "atk");
			m_AtkGimmick = MiniJSONUtil.GetSafeFloat(json, "gatk", m_Atk);
			m_Def = MiniJSONUtil.GetSafeFloat(json, "def");
			m_Heal = MiniJSONUtil.GetSafeFloat(json, "heal");
			m_AtkSpeed = MiniJSONUtil.GetSafeFloat(json, "spd");
			m_MoveSpeed = MiniJSONUtil.GetSafeFloat(json, "mov");
			CalcSum();
		}

		/// <summary>
		/// デコード
		/// </summary>
		protected virtual void Decode(int lv, ParamBase start, ParamBase end, float t)
		{
			m_Lv = lv;
			// t is [0-1]
			m_Life = Mathf.Floor(start.m_Life + (end.m_Life - start.m_Life) * t);
			// Each stat is interpolated linearly and then floored. For example, atk 33 at t 0 and
			// 48 at t 1 with t 0.5 gives 40.5, floored to 40. Speed stats are floored as well, so
			// interpolated speeds are whole numbers.
			m_Atk = Mathf.Floor(start.m_Atk + (end.m_Atk - start.m_Atk) * t);
			m_AtkGimmick = Mathf.Floor(start.m_AtkGimmick + (end.m_AtkGimmick - start.m_AtkGimmick) * t);
			m_Def = Mathf.Floor(start.m_Def + (end.m_Def - start.m_Def) * t);
			m_Heal = Mathf.Floor(start.m_Heal + (end.m_Heal - start.m_Heal) * t);
			m_AtkSpeed = Mathf.Floor(start.m_AtkSpeed + (end.m_AtkSpeed - start.m_AtkSpeed) * t);
			m_MoveSpeed = Mathf.Floor(start.m_MoveSpeed + (end.m_MoveSpeed - start.m_MoveSpeed) * t);
			CalcSum();
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public virtual void BinaryEncode(ArrayUtil.Writer writer)
		{
			// Writes the level as Int32, then the seven stats as singles; BinaryDecode reads them
			// in the same order.
			writer.WriteInt32(m_Lv);
			writer.WriteSingle(m_Life);
			writer.WriteSingle(m_Atk);
			writer.WriteSingle(m_AtkGimmick);
			writer.WriteSingle(m_Def);
			writer.WriteSingle(m_Heal);
			writer.WriteSingle(m_AtkSpeed);
			writer.WriteSingle(m_MoveSpeed);
		}

		/// <summary>
		/// デコード
		/// </summary>
		public virtual void BinaryDecode(ArrayUtil.Reader reader)
		{
			m_Lv = reader.ReadInt32();
			m_Life = reader.ReadSingle();
			m_Atk = reader.ReadSingle();
			m_AtkGimmick = reader.ReadSingle();
			m_Def = reader.ReadSingle();
			m_Heal = reader.ReadSingle();
			m_AtkSpeed = reader.ReadSingle();
			m_MoveSpeed = reader.ReadSingle();
			CalcSum();
		}

		/// <summary>
		/// 比較
		/// </summary>
		public static int Comparison(ParamBase a, ParamBase b)
		{
			// Orders entries by ascending level; both the JSON decode sort and the binary encode
			// sort use it.
			return a.m_Lv.CompareTo(b.m_Lv);
		}

		/// <summary>
		/// 文字列
		/// </summary>
		/// <returns>文字列</returns>
		public override string ToString()
		{
			// Concatenates the level and every stat in field order, with no separators.
			string text = m_Lv.ToString() + m_Life + m_Atk + m_AtkGimmick + m_Def + m_Heal + m_AtkSpeed + m_MoveSpeed;
			return text;
		}

		/// <summary>
		/// オブジェクトデータ
		/// </summary>
		public virtual appObjectData root
		{
			get { return m_Root; }
		}

		/// <summary>
		/// 指定レベルの必要経験値を取得
		/// </summary>
		public virtual long GetExp(int lv)
		{
			// The accessors that read m_Root forward to the owning object, so every level entry of
			// one object reports the same values for them. Only the level and the seven stats
			// belong to each entry.
			return m_Root.GetExp(lv);
		}

		/// <summary>
		/// 指定経験値のレベルを取得
		/// </summary>
		public virtual int GetLv(long exp)
		{
			return m_Root.GetLv(exp);
		}

		/// <summary>
		/// レベル上限値を取得
		/// </summary>
		public virtual int GetLvMax()
		{
			return m_Root.GetLvMax();
		}

		/// <summary>
		/// IDを取得
		/// </summary>
		public virtual string GetId()
		{
			return m_Root.GetId();
		}

		/// <summary>
		/// 種族を取得
		/// </summary>
		public appCommonParam.SpeciesType GetSpeciesType()
		{
			return m_Root.GetSpeciesType();
		}

		/// <summary>
		/// 武器カテゴリを取得
		/// </summary>
		public appCommonParam.WeaponType GetWeaponType()
		{
			return m_Root.GetWeaponType();
		}

		/// <summary>
		/// 属性を取得
		/// </summary>
		public appCommonParam.AttrType GetAttrType()
		{
			return m_Root.GetAttrType();
		}

		/// <summary>
		/// レア度を取得
		/// </summary>
		public int GetRarity()
		{
			return m_Root.GetRarity();
		}

		/// <summary>
		/// レンダリングインデックスを取得
		/// </summary>
		public appCommonParam.RenderDepth GetRenderDepth()
		{
			return m_Root.GetRenderDepth();
		}

		/// <summary>
		/// 視野を取得
		/// </summary>
		public float GetView()
		{
			return m_Root.GetView();
		}

		/// <summary>
		/// グループIDを取得
		/// </summary>
		public long GetGroupId()
		{
			return m_Root.GetGroupId();
		}

		public float GetExtLifeMax()
		{
			return m_Root.GetExtLifeMax();
		}

		public float GetExtAtkMax()
		{
			return m_Root.GetExtAtkMax();
		}

		public float GetExtSpdMax()
		{
			return m_Root.GetExtSpdMax();
		}

		/// <summary>
		/// 図鑑経験値を取得
		/// </summary>
		public int GetCompExp()
		{
			return m_Root.GetCompExp();
		}

		/// <summary>
		/// 好感度を取得
		/// </summary>
		public int GetPrice()
		{
			return m_Root.GetPrice();
		}
		/// <summary>
		/// レベルを取得
		/// </summary>
		public virtual int GetLv()
		{
			return m_Lv;
		}

		/// <summary>
		/// 体力を取得
		/// </summary>
		public virtual float GetLife()
		{
			return m_Life;
		}

		/// <summary>
		/// 攻撃力を取得
		/// </summary>
		public virtual float GetAtk()
		{
			return m_Atk;
		}

		/// <summary>
		/// ギミック攻撃力を取得
		/// </summary>
		public virtual float GetAtkGimmick()
		{
			return m_AtkGimmick;
		}

		/// <summary>
		/// 防御力を取得
		/// </summary>
		public virtual float GetDef()
		{
			return m_Def;
		}

		/// <summary>
		/// 回復力を取得
		/// </summary>
		public virtual float GetHeal()
		{
			return m_Heal;
		}

		/// <summary>
		/// 攻撃速度を取得
		/// </summary>
		public virtual float GetAtkSpeed()
		{
			return m_AtkSpeed;
		}

		/// <summary>
		/// 移動速度を取得
		/// </summary>
		public virtual float GetMoveSpeed()
		{
			return m_MoveSpeed;
		}

		/// <summary>
		/// 攻撃内容数を取得
		/// </summary>
		public int GetAttackCount()
		{
			return m_Root.GetAttackCount();
		}

		/// <summary>
		/// 攻撃内容を取得
		/// </summary>
		public appAttackParam.Attack[] GetAttacks()
		{
			return m_Root.GetAttacks();
		}

		/// <summary>
		/// チャージ情報を取得
		/// </summary>
		public appAttackParam.ChargeInfo GetChargeInfo()
		{
			return m_Root.GetChargeInfo();
		}

		/// <summary>
		/// 各種特殊パラメータ取得
		/// </summary>
		public appSpecialParam GetSpecialParam()
		{
			return m_Root.GetSpecialParam();
		}

		/// <summary>
		/// ドロップアイテム情報を取得
		/// </summary>
		public DropBase GetDropBase()
		{
			return m_Root.GetDropBase();
		}
	}

	/// <summary>
	/// ドロップアイテム情報
	/// </summary>
	public class DropBase : sysCheatChecker.CheckSum
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DropBase(IList json)
		{
			// Decoding a null or empty list keeps the initial empty box array.
			Decode(json);
		}

		/// <summary>
		/// 箱リストのクリア
		/// </summary>
		public void Clear()
		{
			// Replaces the box array with an empty one; the old Box objects themselves are not
			// modified.
			m_Boxes = new Box[0];
		}

		/// <summary>
		/// 箱の追加
		/// </summary>
		public void Add(Box box)
		{
			// Grows the array by one on each call, copying the existing boxes, then stores the new
			// box last.
			if (m_Boxes == null)
			{
				m_Boxes = new Box[1];
			}
			else
			{
				Array.Resize(ref m_Boxes, m_Boxes.Length + 1);
			}
			m_Boxes[m_Boxes.Length - 1] = box;
		}

		/// <summary>
		/// 箱の削除
		/// </summary>
		public void Remove(Box box)
		{
			if (m_Boxes != null)
			{
				// Removes only the first box that is the same reference, shifting later boxes down
				// one slot before shrinking the array. A box that is not present leaves the array
				// unchanged.
				for (int i = 0; i < m_Boxes.Length; ++i)
				{
					if (m_Boxes[i] == box)
					{
						for(int j = i; j < m_Boxes.Length - 1; ++j)
						{
							m_Boxes[j] = m_Boxes[j + 1];
						}
						Array.Resize(ref m_Boxes, m_Boxes.Length - 1);
						break;
					}
				}
			}
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public sysJson Encode()
		{
			//
			// [
			//  {
			//   "type": 0,			// (*int)宝箱種類
			//   "area": 1,			// (*int)エリア
			//   "rank": 2,			// (*int)ランク
			//   "prob": 1000,		// (*int)ドロップ率(1000 が 100%)
			//   "items": 
			//   [
			//    {
			//     "weight": 20,	// (*int)ドロップ判定に使用される重み
			//     "item_type": 0,	// (*int)ドロップアイテム種類
			//     "item_id": 1,	// (*int)ドロップアイテムID
			//     "cnt": 100		// (*int)ドロップ個数
			//    }
			//   ]
			//  }
			// ]
			//
			sysJson root = new sysJson(sysJson.Type.ARRAY);
			// Each item is validated before it is written. The first invalid weight, type, id or
			// count logs an error, and the whole encode returns null.
			for(int i=0; i<m_Boxes.Length; ++i)
			{
				Box box = m_Boxes[i];
				sysJson items = new sysJson(sysJson.Type.ARRAY);
				for(int j=0; j<box.items.Length; ++j)
				{
					Item item = box.items[j];
					sysJson json = new sysJson (sysJson.Type.OBJECT);
					if (item.weight <= 0)
					{
						Debug.LogError("appObjectData.Encode エラー : オブジェクトエンコード時に不正な値が見つかりました。\n"
							+ "m_Boxes[" + i + "].items[" + j + "].weight が不正(weight = " + item.weight + ")");
						return null;
					}
					if (item.type <= appCommonParam.ItemType.NONE)
					{
						Debug.LogError("appObjectData.Encode エラー : オブジェクトエンコード時に不正な値が見つかりました。\n"
							+ "m_Boxes[" + i + "].items[" + j + "].type が不正(type = " + item.type.ToString() + ")");
						return null;
					}
					// The types MONEY, COIN, CRYSTAL_SHARD and CRYSTAL may have an id of 0 or
					// less; every other type needs a positive id.
					if (item.type != appCommonParam.ItemType.MONEY && 
						item.type != appCommonParam.ItemType.COIN && 
						item.type != appCommonParam.ItemType.CRYSTAL_SHARD &&
						item.type != appCommonParam.ItemType.CRYSTAL && 
						item.id <= 0)
					{
						Debug.LogError("appObjectData.Encode エラー : オブジェクトエンコード時に不正な値が見つかりました。\n"
							+ "m_Boxes[" + i + "].items[" + j + "].id が不正(id = " + item.id + ")");
						return null;
					}
					if (item.cnt <= 0)
					{
						Debug.LogError("appObjectData.Encode エラー : オブジェクトエンコード時に不正な値が見つかりました。\n"
							+ "m_Boxes[" + i + "].items[" + j + "].cnt が不正(cnt = " + item.cnt + ")");
						return null;
					}
					json.AddField("weight"	, item.weight);
					json.AddField("item_type"	, (int)item.type);
					json.AddField("item_id"	, item.id);
					json.AddField("cnt"		, item.cnt);
					items.Add(json);
				}

				// A box whose item list is empty is left out of the output.
				if (items.count > 0)
				{
					sysJson box_json = new sysJson (sysJson.Type.OBJECT);
					box_json.AddField("type"	, (int)box.type);
					box_json.AddField("area"	, box.area);
					box_json.AddField("rank"	, box.rank);
					box_json.AddField("prob"	, box.prob);
					box_json.AddField("items"	, items);
					root.Add(box_json);
				}
			}
			return root;
		}

		/// <summary>
		/// デコード
		/// </summary>
		public void Decode (IList json)
		{
			// Null or empty input returns early and keeps the current boxes.
			if (json == null || json.Count == 0)
			{
				return;
			}

			List<Box> boxes = new List<Box>();
			for (int i = 0; i < json.Count; ++i)
			{
				IDictionary box_json = (IDictionary)json[i];
				IList items_json = MiniJSONUtil.GetSafeList(box_json, "items");
				// Boxes with no items are skipped entirely, so the decoded array can be shorter
				// than the input list.
				if (items_json == null || items_json.Count == 0)
				{
					continue;
				}

				List<Item> items = new List<Item>();
				for (int j = 0; j < items_json.Count; ++j)
				{
					// No validation happens on reading; the checks on weight, type, id and count
					// run only in Encode.
					IDictionary json_json = (IDictionary)items_json[j];
					Item item = new Item();
					item.weight	= MiniJSONUtil.GetSafeInt(json_json, "weight");
					item.type	= (appCommonParam.ItemType)MiniJSONUtil.GetSafeInt(json_json, "item_type");
					item.id		= MiniJSONUtil.GetSafeLong(json_json, "item_id");
					item.cnt	= MiniJSONUtil.GetSafeInt(json_json, "cnt");
					items.Add(item);
				}

				if (items.Count > 0)
				{
					Box box = new Box();
					box.type	= (appCommonParam.TreasureBoxType)MiniJSONUtil.GetSafeInt(box_json, "type");
					box.area	= MiniJSONUtil.GetSafeInt(box_json, "area");
					box.rank	= MiniJSONUtil.GetSafeInt(box_json, "rank");
					box.prob	= MiniJSONUtil.GetSafeInt(box_json, "prob");
					box.items	= items.ToArray();
					boxes.Add(box);
				}
			}
			m_Boxes = boxes.ToArray();
		}

		/// <summary>
		/// デコード
		/// </summary>
		public void Decode (sysJson json)
		{
			// Follows the same skipping rules as the IList overload, but reads boxes and items
			// through sysJson.dict and fields through GetFieldInt and GetFieldLong.
			if (json == null || json.count == 0)
			{
				return;
			}

			List<Box> boxes = new List<Box>();
			foreach (KeyValuePair<string, sysJson> box_pair in json.dict)
			{
				sysJson box_json = box_pair.Value;

				sysJson items_json = box_json.GetField("items");
				if (items_json == null || items_json.count == 0)
				{
					continue;
				}

				List<Item> items = new List<Item>();
				foreach (KeyValuePair<string, sysJson> item_pair in items_json.dict)
				{
					sysJson json_json = item_pair.Value;
					Item item = new Item();
					item.weight	= json_json.GetFieldInt("weight");
					item.type	= (appCommonParam.ItemType)json_json.GetFieldInt("item_type");
					item.id		= json_json.GetFieldLong("item_id");
					item.cnt	= json_json.GetFieldInt("cnt");
					items.Add(item);
				}

				if (items.Count > 0)
				{
					Box box = new Box();
					box.type	= (appCommonParam.TreasureBoxType)box_json.GetFieldInt("type");
					box.area	= box_json.GetFieldInt("area");
					box.rank	= box_json.GetFieldInt("rank");
					box.prob	= box_json.GetFieldInt("prob");
					box.items	= items.ToArray();
					boxes.Add(box);
				}
			}
			m_Boxes = boxes.ToArray();
		}

		/// <summary>
		/// 文字列
		/// </summary>
		/// <returns>文字列</returns>
		public override string ToString()
		{
			string text = string.Empty;
			// Builds text from each box's prob and type, followed by each item's weight, type, id
			// and count, with no separators.
			for (int i = 0; i < m_Boxes.Length; ++i)
			{
				Box box = m_Boxes[i];
				text += box.prob.ToString() + box.type;
				for (int j = 0; j < box.items.Length; ++j)
				{
					Item item = box.items[j];
					text += item.weight.ToString() + item.type + item.id + item.cnt;
				}
			}
			return text;
		}

		public Box[] GetBoxes()
		{
			return m_Boxes;
		}

		public Box GetBox(int index)
		{
			// Indexes the array directly, so the caller must pass an index below
			// GetBoxes().Length.
			return m_Boxes[index];
		}

		/// <summary>
		/// ドロップアイテムを取得
		/// </summary>
		public Box[] GetDrops(sysRandom random, appCommonParam.DropType dropType)
		{
			List<Box> boxes = new List<Box>();
			for (int i = 0; i < m_Boxes.Length; ++i)
			{
				Box box = m_Boxes[i];
				// One draw is taken for every box, including boxes the drop type filters out
				// later, so the sequence of random values does not depend on the filter. A box
				// passes when its prob is at least the draw. With 1000 meaning 100 percent, prob
				// 300 passes for draws up to 300.
				int drop = random.Range(0, 1000);
				if (box.prob >= drop)
				{
					// 死亡時宝箱判定
					if( dropType == appCommonParam.DropType.DEAD)
					{
						// 死亡時は通常宝箱のみ対象
						if (box.type != appCommonParam.TreasureBoxType.BOX01 &&
							box.type != appCommonParam.TreasureBoxType.BOX02)
							continue;
					}
					
					// ダメージ時宝箱
					if ( dropType == appCommonParam.DropType.DAMAGE)
					{
						// ダメージ時は取得出来るものが限られる
						if (box.type != appCommonParam.TreasureBoxType.DAMAGE_BOX_NORMAL &&
							box.type != appCommonParam.TreasureBoxType.DAMAGE_BOX_RARE )
							continue;
					}

					// Drop types other than DEAD and DAMAGE keep every box that passed its
					// probability check.
					boxes.Add(box);
				}
			}

			// Returns null rather than an empty array when nothing dropped.
			if (boxes.Count == 0)
			{
				return null;
			}

			if( dropType == appCommonParam.DropType.DAMAGE)
			{
				// ダメージはドロップ可能の宝箱リストからランダムで1つ選定
				int index = random.Range(0, boxes.Count);
				// For DAMAGE drops, one more random draw picks a single box from those that
				// passed, and the rest are discarded.
				Box work = boxes[index];
				boxes.Clear();
				boxes.Add(work);
			}
			return boxes.ToArray();
		}

		/// <summary>
		/// アイテム情報
		/// </summary>
		public class Item
		{
			/// <summary>
			/// ドロップ時に使用する重み(sysProbSelector<Item>クラスの重み情報)
			/// </summary>
			public int weight;

			/// <summary>
			/// ドロップアイテムタイプ
			/// </summary>
			public appCommonParam.ItemType type;

			/// <summary>
			/// ドロップアイテムID
			/// </summary>
			public long id;

			/// <summary>
			/// ドロップアイテム数
			/// </summary>
			public int cnt;
		}

		/// <summary>
		/// 箱情報
		/// </summary>
		public class Box
		{
			/// <summary>
			/// 宝箱種類
			/// </summary>
			public appCommonParam.TreasureBoxType type;

			/// <summary>
			/// エリア情報
			/// </summary>
			public int area;

			/// <summary>
			/// ランク情報
			/// </summary>
			public int rank;

			/// <summary>
			/// ドロップ率
			/// </summary>
			public int prob;

			/// <summary>
			/// ドロップアイテム情報
			/// </summary>
			public Item[] items;

			/// <summary>
			/// クリア
			/// </summary>
			public void Clear()
			{
				// Sets items to null rather than to an empty array. AddItem then starts a new
				// array, and GetDrop needs items added before it is used.
				items = null;
			}

			/// <summary>
			/// アイテムの追加
			/// </summary>
			public void AddItem(Item item)
			{
				// Grows items by one on each call and stores the new item last.
				if (items == null)
				{
					items = new Item[1];
				}
				else
				{
					Array.Resize(ref items, items.Length + 1);
				}
				items[items.Length - 1] = item;
			}

			/// <summary>
			/// アイテムの削除
			/// </summary>
			public void RemoveItem(Item item)
			{
				if (items != null)
				{
					// Removes only the first item that is the same reference, shifting later items
					// down one slot.
					for (int i = 0; i < items.Length; ++i)
					{
						if (items[i] == item)
						{
							for (int j = i; j < items.Length - 1; ++j)
							{
								items[j] = items[j + 1];
							}
							Array.Resize(ref items, items.Length - 1);
							break;
						}
					}
				}
			}

			/// <summary>
			/// ドロップアイテムを取得
			/// </summary>
			public Item GetDrop(sysRandom random)
			{
				// Builds a new weighted selector on each call, registers every item with its
				// weight, and lets the given random source choose one item.
				sysProbSelector<Item> selector = new sysProbSelector<Item>(null);
				selector.Initialize();
				selector.SetRandom(random);

				for (int i = 0; i < items.Length; ++i)
				{
					selector.Add(items[i], items[i].weight);
				}
				return selector.Select();
			}
		}
		
		/// <summary>
		/// ドロップ判定に使用するリスト
		/// </summary>
		protected DropBase.Box[]			m_Boxes = new DropBase.Box[0];
	}

	/// <summary>
	/// オブジェクトアセット情報
	/// </summary>
	public class AssetBase
	{
		/// <summary>
		/// ファイル名
		/// </summary>
		string								m_FileName;

		/// <summary>
		/// オブジェクト名
		/// </summary>
		string								m_ObjectName;

		/// <summary>
		/// モデルのアセット名配列
		/// </summary>
		string[]							m_ModelName;

		/// <summary>
		/// 破壊されたモデルのアセット名配列
		/// </summary>
		string[]							m_DeadModelName;

		/// <summary>
		/// アイコンのアセット名
		/// </summary>
		string								m_IconName;

		/// <summary>
		/// モデルらのスケール
		/// </summary>
		Vector3								m_Scl;

		public AssetBase()
		{
		}

		/// <summary>
		/// Decode returns early on null or empty input, leaving every field unset.
		/// </summary>
		public AssetBase(IDictionary json)
		{
			Decode(json);
		}

		public string GetFileName()
		{
			return m_FileName;
		}

		public string GetObjectName()
		{
			return m_ObjectName;
		}

		public string[] GetModelNames()
		{
			return m_ModelName;
		}

		public string[] GetDeadModelNames()
		{
			return m_DeadModelName;
		}

		public string GetIconName()
		{
			return m_IconName;
		}

		/// <summary>
		/// The derived names append fixed suffixes to the icon name: an icon "ch01" gives "ch01_2D"
		/// and "ch01_2D_low".
		/// </summary>
		public string Get2DOutGameName() { return m_IconName + "_2D"; }
		public string Get2DInGameName() { return m_IconName + "_2D_low"; }


		public Vector3 GetScl()
		{
			return m_Scl;
		}

		public string GetModelName(int n)
		{
			// Returns null when no model names were decoded or n is at or past the end.
			if(m_ModelName != null && n < m_ModelName.Length)
			{
				return m_ModelName[n];
			}
			return null;
		}

		public string GetDeadModelName(int n)
		{
			if(m_DeadModelName != null && n < m_DeadModelName.Length)
			{
				return m_DeadModelName[n];
			}
			return null;
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public IDictionary Encode()
		{
			IDictionary root = MiniJSONUtil.CreateDictionary();
			root.Add("file", m_FileName);
			root.Add("obj", m_ObjectName);
			root.Add("icon", m_IconName);
			// Scale is encoded through MiniJSONUtil.Encode; Decode reads it back with
			// GetSafeVector3, using Vector3.one as the fallback.
			root.Add("scl", MiniJSONUtil.Encode(m_Scl));
			// Model lists are written only when present. Decode leaves them null when the key is
			// missing or the list is empty.
			if(m_ModelName != null)
			{
				IList list = MiniJSONUtil.CreateList();
				for(int i=0; i<m_ModelName.Length; ++i)
				{
					list.Add(m_ModelName[i]);
				}
				root.Add("model", list);
			}
			if(m_DeadModelName != null)
			{
				IList list = MiniJSONUtil.CreateList();
				for(int i=0; i<m_DeadModelName.Length; ++i)
				{
					list.Add(m_DeadModelName[i]);
				}
				root.Add("dmodel", list);
			}
			return root;
		}

		/// <summary>
		/// デコード
		/// </summary>
		public void Decode(IDictionary json)
		{
			if (json == null || json.Count == 0)
			{
				return;
			}
			m_FileName		= MiniJSONUtil.GetSafeString(json, "file");
			m_ObjectName	= MiniJSONUtil.GetSafeString(json, "obj");
			m_IconName		= MiniJSONUtil.GetSafeString(json, "icon");
			m_Scl			= MiniJSONUtil.GetSafeVector3(json, "scl", Vector3.one);

			IList list = MiniJSONUtil.GetSafeList(json, "model");
			if (list != null && list.Count > 0)
			{
				m_ModelName = new string[list.Count];
				for (int i = 0; i < list.Count; ++i)
				{
					m_ModelName[i] = MiniJSONUtil.GetSafeString(list, i);
				}
			}

			list = MiniJSONUtil.GetSafeList(json, "dmodel");
			if (list != null && list.Count > 0)
			{
				m_DeadModelName = new string[list.Count];
				for (int i = 0; i < list.Count; ++i)
				{
					m_DeadModelName[i] = MiniJSONUtil.GetSafeString(list, i);
				}
			}
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public void BinaryEncode(ArrayUtil.Writer writer)
		{
			// Writes the three names and the scale, then each model list as a byte count followed
			// by its strings; BinaryDecode reads them in the same order.
			writer.WriteString(m_FileName);
			writer.WriteString(m_ObjectName);
			writer.WriteString(m_IconName);
			writer.WriteVector3(m_Scl);

			if (m_ModelName != null)
			{
				writer.WriteByte(m_ModelName.Length);
				for (int i = 0; i < m_ModelName.Length; ++i)
				{
					writer.WriteString(m_ModelName[i]);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			if (m_DeadModelName != null)
			{
				writer.WriteByte(m_DeadModelName.Length);
				for (int i = 0; i < m_DeadModelName.Length; ++i)
				{
					writer.WriteString(m_DeadModelName[i]);
				}
			}
			else
			{
				writer.WriteByte(0);
			}
		}

		/// <summary>
		/// デコード
		/// </summary>
		public void BinaryDecode(ArrayUtil.Reader reader)
		{
			m_FileName		= reader.ReadString();
			m_ObjectName	= reader.ReadString();
			m_IconName		= reader.ReadString();
			m_Scl			= reader.ReadVector3();

			// A zero count leaves the array null, so an empty list comes back as null rather than
			// as an empty array.
			int count = reader.ReadByte();
			if (0 < count)
			{
				m_ModelName = new string[count];
				for (int i = 0; i < m_ModelName.Length; ++i)
				{
					m_ModelName[i] = reader.ReadString();
				}
			}

			count = reader.ReadByte();
			if (0 < count)
			{
				m_DeadModelName = new string[count];
				for (int i = 0; i < m_DeadModelName.Length; ++i)
				{
					m_DeadModelName[i] = reader.ReadString();
				}
			}
		}
	}

	/// <summary>
	/// オブジェクトサウンド情報
	/// </summary>
	public class SoundBase
	{
		/// <summary>
		/// スペシャルスキルのボイス
		/// </summary>
		string								m_VoiceSS;

		/// <summary>
		/// ダメージのボイス
		/// </summary>
		string								m_VoiceDmg;

		/// <summary>
		/// 勝利時のボイス
		/// </summary>
		string								m_VoiceWin;

		/// <summary>
		/// リベンジバトル専用のボイス
		/// </summary>
		string								m_VoiceRev;

		/// <summary>
		/// サウンドのアセット名配列
		/// </summary>
		string[]							m_Works;

		public SoundBase( )
		{
		}

		public SoundBase(IDictionary json)
		{
			Decode(json);
		}

		public string GetVoiceSS()
		{
			return m_VoiceSS;
		}

		public string GetVoiceDmg()
		{
			return m_VoiceDmg;
		}

		public string GetVoiceWin()
		{
			return m_VoiceWin;
		}

		public string GetVoiceRev()
		{
			return m_VoiceRev;
		}

		/// <summary>
		/// Returns null when no sound work list exists or i is past its end.
		/// </summary>
		public string GetWork(int i)
		{
			if(m_Works != null && i < m_Works.Length)
			{
				return m_Works[i];
			}
			return null;
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public IDictionary Encode()
		{
			IDictionary root = MiniJSONUtil.CreateDictionary();

			// ボイス
			root.Add("voice_ss", m_VoiceSS);
			root.Add("voice_dmg", m_VoiceDmg);
			root.Add("voice_win", m_VoiceWin);
			root.Add("voice_rev", m_VoiceRev);

			//　ワーク
			if (m_Works != null)
			{
				IList list = MiniJSONUtil.CreateList();
				for(int i=0; i<m_Works.Length; ++i)
				{
					list.Add(m_Works[i]);
				}
				root.Add("works", list);
			}
			return root;
		}

		/// <summary>
		/// デコード
		/// </summary>
		public void Decode(IDictionary json)
		{
			if (json == null || json.Count == 0)
			{
				return;
			}
			m_VoiceSS	= MiniJSONUtil.GetSafeString(json, "voice_ss");
			m_VoiceDmg	= MiniJSONUtil.GetSafeString(json, "voice_dmg");
			m_VoiceWin	= MiniJSONUtil.GetSafeString(json, "voice_win");
			m_VoiceRev	= MiniJSONUtil.GetSafeString(json, "voice_rev");

			IList list	= MiniJSONUtil.GetSafeList(json, "works");
			// Unlike the model and effect lists, a present but empty "works" list yields a
			// zero-length array rather than null.
			if (list != null)
			{
				m_Works	= new string[list.Count];
				for ( int i = 0; i < list.Count; ++i )
				{
					m_Works[i]	= MiniJSONUtil.GetSafeString(list, i);
				}
			}

		}

		/// <summary>
		/// エンコード
		/// </summary>
		public void BinaryEncode(ArrayUtil.Writer writer)
		{
			writer.WriteString(m_VoiceSS);
			writer.WriteString(m_VoiceDmg);
			writer.WriteString(m_VoiceWin);
			writer.WriteString(m_VoiceRev);

			if (m_Works != null)
			{
				writer.WriteByte(m_Works.Length);
				for (int i = 0; i < m_Works.Length; ++i)
				{
					writer.WriteString(m_Works[i]);
				}
			}
			else
			{
				writer.WriteByte(0);
			}
		}

		/// <summary>
		/// デコード
		/// </summary>
		public void BinaryDecode(ArrayUtil.Reader reader)
		{
			m_VoiceSS		= reader.ReadString();
			m_VoiceDmg		= reader.ReadString();
			m_VoiceWin		= reader.ReadString();
			m_VoiceRev		= reader.ReadString();

			// A zero count leaves m_Works null, which GetWork treats the same as an empty list.
			int count = reader.ReadByte();
			if (0 < count)
			{
				m_Works = new string[count];
				for (int i = 0; i < m_Works.Length; ++i)
				{
					m_Works[i] = reader.ReadString();
				}
			}
		}
	}

	/// <summary>
	/// オブジェクトエフェクト情報
	/// </summary>
	public class EffectBase
	{
		/// <summary>
		/// 識別ID
		/// </summary>
		string								m_Id;

		/// <summary>
		/// 識別ID(ハッシュ値)
		/// </summary>
		int									m_IdHash;

		/// <summary>
		/// エフェクトのアセット名配列
		/// </summary>
		string[]							m_EffectName;

		/// <summary>
		/// Leaves the id null and the hash 0 until BinaryDecode sets both.
		/// </summary>
		public EffectBase()
		{
		}

		public EffectBase(string id, IDictionary json)
		{
			m_Id = id;
			// The hash is taken once here so GetEffect can compare ints. It is never serialized;
			// both load paths compute it from the id.
			m_IdHash = id.GetHashCode();
			Decode(json);
		}

		public string GetId()
		{
			return m_Id;
		}

		public int GetIdHash()
		{
			return m_IdHash;
		}

		public string[] GetEffectNames()
		{
			return m_EffectName;
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public IDictionary Encode()
		{
			IDictionary root = MiniJSONUtil.CreateDictionary();
			IList list = MiniJSONUtil.CreateList();
			// An empty "effect" list is still written when there are no names.
			if (m_EffectName != null)
			{
				for (int i = 0; i < m_EffectName.Length; ++i)
				{
					list.Add(m_EffectName[i]);
				}
			}
			root.Add("effect", list);
			return root;
		}

		/// <summary>
		/// デコード
		/// </summary>
		public void Decode(IDictionary json)
		{
			if (json == null || json.Count == 0)
			{
				return;
			}

			IList list = MiniJSONUtil.GetSafeList(json, "effect");
			if (list != null && list.Count > 0)
			{
				m_EffectName = new string[list.Count];
				for (int i = 0; i < list.Count; ++i)
				{
					m_EffectName[i] = MiniJSONUtil.GetSafeString(list, i);
				}
			}
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public void BinaryEncode(ArrayUtil.Writer writer)
		{
			// Only the id and names are written; the reader recomputes the hash from the id.
			writer.WriteString(m_Id);

			if (m_EffectName != null)
			{
				writer.WriteByte(m_EffectName.Length);
				for (int i = 0; i < m_EffectName.Length; ++i)
				{
					writer.WriteString(m_EffectName[i]);
				}
			}
			else
			{
				writer.WriteByte(0);
			}
		}

		/// <summary>
		/// デコード
		/// </summary>
		public void BinaryDecode(ArrayUtil.Reader reader)
		{
			m_Id = reader.ReadString();
			m_IdHash = m_Id.GetHashCode();

			int count = reader.ReadByte();
			// A zero count leaves m_EffectName null.
			if (0 < count)
			{
				m_EffectName = new string[count];
				for (int i = 0; i < m_EffectName.Length; ++i)
				{
					m_EffectName[i] = reader.ReadString();
				}
			}
		}
	}
}
