/*
 * Tracks the abilities one game object holds and turns them into combat multipliers and display
 * text. Each ability Type maps to a reference-counted ParamList in m_Dict, and four counters
 * record whether any killer, attribute-guard, condition-guard or damage-nullifying type is held,
 * so the static Calc methods can skip whole branches cheaply. Category checks rely on the numeric
 * ranges of Type, given by the TOP/LAST constants, so new enum values must fall inside the right
 * range. Static helpers build names and descriptions from appMessageParam, and lazily built
 * dictionaries give each Type a sort position for display. LuckAbility carries one rolled ability
 * through JSON and binary encoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;

public class appAbility {
	/// <summary>
	/// Picks which message set GetName and GetDesc use for drop entries, and tells LuckAbility
	/// whether to describe an ability or a drop.
	/// </summary>
	public enum DropType {
		// 能力付与
		ABILITY,
		// キャラクターのドロップ
		DROP_CHARA,
		// 進化素材ドロップ
		DROP_EVO,
	}

	/// <summary>
	/// Inclusive range 50..128 covering every KILLER_ value, including the attribute killers
	/// 124..128; IsKillerAbility and the m_HasKiller counter use it.
	/// </summary>
	private const int TYPE_KILLER_TOP          = 50;
	private const int TYPE_KILLER_LAST         = 128;

	/// <summary>
	/// Inclusive range 150..154, exactly GUARD_FIRE through GUARD_DARK, which is what CalcGuard's
	/// attribute switch reads.
	/// </summary>
	private const int TYPE_GUARD_TOP           = 150;
	private const int TYPE_GUARD_LAST          = 154;

	/// <summary>
	/// Inclusive range 200..211; GUARD_WEAK_ALL and GUARD_WEAK_ALL_F (220, 221) fall outside it and
	/// so never raise m_HasGuardCondition.
	/// </summary>
	private const int TYPE_GUARD_CONDITION_TOP  = 200;
	private const int TYPE_GUARD_CONDITION_LAST = 211;

	/// <summary>
	/// Inclusive range 230..244, matching ANTI_DAMAGE_FLOOR through ANTI_DAMAGE_MAGIC_DARK that
	/// AntiDamage checks.
	/// </summary>
	private const int TYPE_ANTI_DAMAGE_TOP      = 230;
	private const int TYPE_ANTI_DAMAGE_LAST     = 244;

	// リーダースキル
	private const int TYPE_LEADERACTION_TOP     = 290;
	/// <summary>
	/// Inclusive 290..292; IsLeaderAbility uses it, and IsOpenAbility is its negation.
	/// </summary>
	private const int TYPE_LEADERACTION_LAST    = 292;

	// 獲得スキル
	private const int TYPE_LUCK_TOP					= 300;
	/// <summary>
	/// Spans 300..370, so IsLuckAbility is true for every LUCK_ value in the enum, from
	/// LUCK_KILLER_FAIRY to LUCK_DROP.
	/// </summary>
	private const int TYPE_LUCK_LAST				= 370;

	// 獲得能力 敵種族
	private const int TYPE_LUCKKILLER_TOP			= 300;
	/// <summary>
	/// IsLuckKillerAbility pairs this upper bound with TYPE_LUCK_TOP, which has the same value 300,
	/// giving the species and attribute luck killers 300..316.
	/// </summary>
	private const int TYPE_LUCKKILLER_LAST			= 316;
	// 獲得スキル MAX_CENTER回復
	private const int TYPE_LUCKRECOVER_TOP			= 330;
	/// <summary>
	/// Covers LUCK_RECOVER_ANGER and LUCK_RECOVER_BRAVEBALL; IsLuckStageAbility tests it.
	/// </summary>
	private const int TYPE_LUCKRECOVER_LAST			= 331;
	// 獲得スキル 武器攻撃
	private const int TYPE_LUCKWEAPON_TOP			= 340;
	/// <summary>
	/// The weapon-level range 340..346; GetName(Type, float) formats only these types with an
	/// integer value, and IsLuckStageAbility and IsLuckStageWeaponAbility both test it.
	/// </summary>
	private const int TYPE_LUCKWEAPON_LAST			= 346;
	// 獲得スキル WAVE開始
	private const int TYPE_LUCKWAVESTART_TOP		= 350;
	/// <summary>
	/// Used by IsLuckWaveAbility for the five LUCK_WAVESTART_ types.
	/// </summary>
	private const int TYPE_LUCKWAVESTART_LAST		= 354;
	// 獲得スキル ENEMY反応
	private const int TYPE_LUCKACTION_TOP			= 360;
	private const int TYPE_LUCKACTION_LAST			= 362;
	// 獲得スキル ドロップ
	private const int TYPE_LUCKDROP_TOP				= 370;
	/// <summary>
	/// TOP equals LAST, so IsLuckDropAbility is true only for LUCK_DROP.
	/// </summary>
	private const int TYPE_LUCKDROP_LAST			= 370;

	/// <summary>
	/// Set by Initialize or SetOwner and handed back by GetOwner.
	/// </summary>
	private appObject								m_Owner    = null;

	/// <summary>
	/// Incremented by Add and decremented by Remove once per call for types in the matching range,
	/// so they count references, not distinct types. The Has* methods only test them for being
	/// above zero.
	/// </summary>
	private int										m_HasKiller         = 0;
	private int										m_HasGuard          = 0;
	private int										m_HasGuardCondition = 0;
	private int										m_HasAntiDamage     = 0;

	/// <summary>
	/// One entry per distinct Type; repeated Adds share the entry and raise its refCount instead of
	/// creating a second one.
	/// </summary>
	private Dictionary<Type, ParamList>				m_Dict     = new Dictionary<Type, ParamList>();

	public appAbility() {
		// nop.
	}

	/// <summary>
	/// Display order for ordinary abilities: the array index is the priority, so earlier entries
	/// sort first. InitializeAbilityPriority turns it into a lookup dictionary.
	/// </summary>
	public static Type[] SORT_PRIORITY_TABLE = new Type[]{
		Type.GUARD_SHOCK_F,
		Type.ANTI_WEATHER_THUNDER,
		Type.ANTI_WEATHER_RAIN,
		Type.ANTI_WEATHER_MIST,
		Type.ANTI_WEATHER_STORM,

		Type.ANTI_DAMAGE_FLOOR,
		Type.ANTI_DAMAGE_POISON,
		Type.ANTI_DAMAGE_EXPLOSION,
		Type.ANTI_DAMAGE_NEEDLE,
		Type.ANTI_DAMAGE_SHOCK,
		Type.ANTI_DAMAGE_FREEZE,
		Type.ANTI_DAMAGE_ARROW,
		Type.ANTI_DAMAGE_SLASH,
		Type.ANTI_DAMAGE_STRIKE,
		Type.ANTI_DAMAGE_STAB,
		Type.ANTI_DAMAGE_MAGIC_FIRE,
		Type.ANTI_DAMAGE_MAGIC_WATER,
		Type.ANTI_DAMAGE_MAGIC_FOREST,
		Type.ANTI_DAMAGE_MAGIC_LIGHT,
		Type.ANTI_DAMAGE_MAGIC_DARK,

		Type.ACTION_BACKSTEP_INVIN,
		Type.ACTION_GUARD,
		Type.ACTION_GUARD_NOKCBACK,
		Type.ACTION_SUPERARMOR,

		Type.KILLER_FAIRY,
		Type.KILLER_FAIRY_M,
		Type.KILLER_FAIRY_L,
		Type.KILLER_FAIRY_EL,

		Type.KILLER_BEAST,
		Type.KILLER_BEAST_M,
		Type.KILLER_BEAST_L,
		Type.KILLER_BEAST_EL,

		Type.KILLER_STONE,
		Type.KILLER_STONE_M,
		Type.KILLER_STONE_L,
		Type.KILLER_STONE_EL,

		Type.KILLER_EIDOLON,
		Type.KILLER_EIDOLON_M,
		Type.KILLER_EIDOLON_L,
		Type.KILLER_EIDOLON_EL,

		Type.KILLER_DEVIL,
		Type.KILLER_DEVIL_M,
		Type.KILLER_DEVIL_L,
		Type.KILLER_DEVIL_EL,

		Type.KILLER_SUBHUM,
		Type.KILLER_SUBHUM_M,
		Type.KILLER_SUBHUM_L,
		Type.KILLER_SUBHUM_EL,

		Type.KILLER_ROBOT,
		Type.KILLER_ROBOT_M,
		Type.KILLER_ROBOT_L,
		Type.KILLER_ROBOT_EL,

		Type.KILLER_DRAGON,
		Type.KILLER_DRAGON_M,
		Type.KILLER_DRAGON_L,
		Type.KILLER_DRAGON_EL,

		Type.KILLER_GOD,
		Type.KILLER_GOD_M,
		Type.KILLER_GOD_L,
		Type.KILLER_GOD_EL,

		Type.KILLER_HUMAN,
		Type.KILLER_HUMAN_M,
		Type.KILLER_HUMAN_L,
		Type.KILLER_HUMAN_EL,

		Type.KILLER_UNDEAD,
		Type.KILLER_UNDEAD_M,
		Type.KILLER_UNDEAD_L,
		Type.KILLER_UNDEAD_EL,

		Type.KILLER_GIMMICK,
		Type.KILLER_GIMMICK_M,
		Type.KILLER_GIMMICK_L,
		Type.KILLER_GIMMICK_EL,

		Type.KILLER_FIRE,
		Type.KILLER_WATER,
		Type.KILLER_FOREST,
		Type.KILLER_LIGHT,
		Type.KILLER_DARK,
		Type.GUARD_FIRE,
		Type.GUARD_WATER,
		Type.GUARD_FOREST,
		Type.GUARD_LIGHT,
		Type.GUARD_DARK,
	};

	// リーダースキル表示順
	public static Type[] SORT_PRIORITY_TABLE_LEADER_SKILL = new Type[] {
		Type.LEADERACTION_DASHATTACK,
		Type.LEADERACTION_JUMPATTACK,
		Type.LEADERACTION_GUARDBUFF,
		Type.LUCK_KILLER_FAIRY,
		Type.LUCK_KILLER_BEAST,
		Type.LUCK_KILLER_STONE,
		Type.LUCK_KILLER_EIDOLON,
		Type.LUCK_KILLER_DEVIL,
		Type.LUCK_KILLER_SUBHUM,
		Type.LUCK_KILLER_ROBO,
		Type.LUCK_KILLER_DRAGON,
		Type.LUCK_KILLER_GOD,
		Type.LUCK_KILLER_HUMAN,
		Type.LUCK_KILLER_UNDEAD,
		Type.LUCK_KILLER_GIMMICK,
		Type.LUCK_KILLER_FIRE,
		Type.LUCK_KILLER_WATER,
		Type.LUCK_KILLER_FOREST,
		Type.LUCK_KILLER_LIGHT,
		Type.LUCK_KILLER_DARK,
		Type.LUCK_RECOVER_ANGER,
		Type.LUCK_RECOVER_BRAVEBALL,
		Type.LUCK_WEAPONLV_SWORD,
		Type.LUCK_WEAPONLV_AX,
		Type.LUCK_WEAPONLV_SPEAR,
		Type.LUCK_WEAPONLV_THROW,
		Type.LUCK_WEAPONLV_MAGIC,
		Type.LUCK_WEAPONLV_BOW,
		Type.LUCK_WEAPONLV_CANNON,
		Type.LUCK_WAVESTART_ATK,
		Type.LUCK_WAVESTART_DAMAGE_CUT,
		Type.LUCK_WAVESTART_MOVE,
		Type.LUCK_WAVESTART_RECOVER_LIFE,
		Type.LUCK_WAVESTART_RECOVER_ANGER,
		Type.LUCK_DASHATTACK,
		Type.LUCK_JUMPATTACK,
		Type.LUCK_GUARDBUFF,
		Type.LUCK_DROP,
	};

	// 現在の表示優先度
	private static Dictionary<Type, int> abilityPriorityDict = null;

	// 現在のリーダースキルの表示優先度
	private static Dictionary<Type, int> leaderSkillPriorityDict = null;

	//アビリティテーブルを返す
	public Dictionary<Type, ParamList> GetDict() {
		// Returns the live dictionary, not a copy, so callers that change it also change what the
		// Has*, GetValue and Calc methods see.
		return m_Dict;
	}
	//ParamListを配列で返す
	public ParamList[] ToArray() {
		// Builds a new array from the dictionary values; the ParamList objects inside are the same
		// instances held in m_Dict.
		return m_Dict.Values.ToArray();
	}

	public void Initialize(appObject owner) {
		// 能力は常にオブジェクトから登録する
		SetOwner(owner);
		// Empties the table before adding the owner's base abilities, so an earlier Initialize
		// leaves none of its entries behind.
		m_Dict.Clear();
		Add(owner.elementBase.dataBase.GetAbilities());
	}

	public void Release() {
		m_Dict.Clear();
	}

	public void Clear() {
		m_Dict.Clear();
	}

	public static Type GetType(string id) {
		try {
			// Enum.Parse matches the enum member name, and numeric strings also parse. Any parse
			// failure, including a null or empty id, is caught and turned into Type.NONE.
			return (Type)System.Enum.Parse(typeof(Type), id);
		} catch {
			return Type.NONE;
		}
	}

	public appObject GetOwner() {
		return m_Owner;
	}

	public void SetOwner(appObject owner) {
		m_Owner = owner;
	}

	/// <summary>
	/// A null array adds nothing. A type listed twice takes one entry whose refCount becomes 2.
	/// </summary>
	public void Add(Type[] types) {
		if(types != null) {
			for(int i = 0; i < types.Length; i++) {
				Add(types[i]);
			}
		}
	}

	/// <summary>
	/// Luck is used only when the type is first added, to compute ParamList.value. Later Adds of
	/// the same type ignore the luck argument and only raise the reference count.
	/// </summary>
	public void Add(Type type, int luck) {
		ParamList param = null;
		if(m_Dict.TryGetValue(type, out param) == false) {
			// If appAbilityParam has no data for the type, no entry is created, and HasType,
			// GetValue1 and CalcKiller then treat the type as absent.
			appAbilityParam.Data data = appAbilityParam.GetData(type);
			if(data != null) {
				param = new ParamList(type, data, luck);
				m_Dict.Add(type, param);
				// Each newly created entry's data is also passed to sysCheatChecker.Add; GetValue1
				// and GetValue2 do the same on every read.
				sysCheatChecker.Add(data);
			}
		} else {
			// The existing entry keeps its first luck-derived value; only refCount grows.
			param.Inc();
		}

		// Both table killers (50..128) and luck killers (300..316) feed the same counter, so
		// CalcKiller runs when either kind is present.
		if(IsKillerAbility(type) == true || IsLuckKillerAbility(type) == true) {
			m_HasKiller++;
		}

		if(TYPE_GUARD_TOP <= (int)type && (int)type <= TYPE_GUARD_LAST) {
			m_HasGuard++;
		}

		if(TYPE_GUARD_CONDITION_TOP <= (int)type && (int)type <= TYPE_GUARD_CONDITION_LAST) {
			m_HasGuardCondition++;
		}

		if(TYPE_ANTI_DAMAGE_TOP <= (int)type && (int)type <= TYPE_ANTI_DAMAGE_LAST) {
			m_HasAntiDamage++;
		}
	}

	public void Add(Type type) {
		this.Add(type, 0);
	}

	/// <summary>
	/// Undoes one Add. A type that is not in the table is ignored, and none of the counters change.
	/// </summary>
	public void Remove(Type type) {
		ParamList param = null;
		if(m_Dict.TryGetValue(type, out param) == true) {
			param.Dec();

			// The entry leaves the table only when its last reference is gone. For example, after
			// two Adds, the first Remove leaves refCount 1 and the type is still held.
			if(param.isValid == false) {
				m_Dict.Remove(type);
			}

			// The counters are decremented in step with Add, one per Remove of a held type, so
			// calling Add and Remove in pairs keeps them matched to the table.
			if(IsKillerAbility(type) == true || IsLuckKillerAbility(type) == true) {
				m_HasKiller--;
			}

			if(TYPE_GUARD_TOP <= (int)type && (int)type <= TYPE_GUARD_LAST) {
				m_HasGuard--;
			}

			if(TYPE_GUARD_CONDITION_TOP <= (int)type && (int)type <= TYPE_GUARD_CONDITION_LAST) {
				m_HasGuardCondition--;
			}

			if(TYPE_ANTI_DAMAGE_TOP <= (int)type && (int)type <= TYPE_ANTI_DAMAGE_LAST) {
				m_HasAntiDamage--;
			}
		}
	}

	/// <summary>
	/// True while at least one killer or luck killer reference is held. CalcKiller uses it as an
	/// early exit.
	/// </summary>
	public bool HasKiller() {
		return(m_HasKiller > 0);
	}

	public bool HasGuard() {
		return(m_HasGuard > 0);
	}

	public bool HasGuardCondition() {
		return(m_HasGuardCondition > 0);
	}

	public bool HasAntiDamage() {
		return(m_HasAntiDamage > 0);
	}

	/// <summary>
	/// Presence is the only test; the reference count does not matter here.
	/// </summary>
	public bool HasType(Type type) {
		if(m_Dict.ContainsKey(type) == true) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the shared ParamList or null when the type is not held.
	/// </summary>
	public ParamList GetParam(Type type) {
		ParamList param = null;
		if(m_Dict.TryGetValue(type, out param) == true) {
			return param;
		}
		return null;
	}

	/// <summary>
	/// Returns the table value from the data (not the luck-derived ParamList.value), or 0 when the
	/// type is not held.
	/// </summary>
	public float GetValue1(Type type) {
		ParamList param = null;
		if(m_Dict.TryGetValue(type, out param) == true) {
			sysCheatChecker.Add(param.data);
			return param.data.GetValue1();
		}
		return 0.0f;
	}

	/// <summary>
	/// Same lookup as GetValue1 but reads the data's second value; also 0 when absent.
	/// </summary>
	public float GetValue2(Type type) {
		ParamList param = null;
		if(m_Dict.TryGetValue(type, out param) == true) {
			sysCheatChecker.Add(param.data);
			return param.data.GetValue2();
		}
		return 0.0f;
	}

	public static string GetName(Type ability) {
		// Looks the name up under the enum member name with the "base" set and the "name" key.
		return appMessageParam.GetString(appMessageParam.Category.ABILITY, ability.ToString(), "base", "name");
	}

	/// <summary>
	/// The value is put into the name only for weapon-level luck types, cast to int so a fraction
	/// is dropped: 3.7 formats as 3. Other types return the plain name.
	/// </summary>
	public static string GetName(Type ability, float value) {
		string valueText = appMessageParam.GetString(appMessageParam.Category.ABILITY, ability.ToString(), "base", "name");
		if(TYPE_LUCKWEAPON_TOP <= (int)ability && (int)ability <= TYPE_LUCKWEAPON_LAST) {
			valueText = string.Format(valueText, (int)value);
		}
		return valueText;
	}

	/// <summary>
	/// Names come back in the same order as the input; a null array throws because Length is read
	/// directly.
	/// </summary>
	public static string[] GetNames(Type[] abilites) {
		List<string> names = new List<string>();

		for(int i = 0; i < abilites.Length; i++){
			names.Add(GetName(abilites[i]));
		}

		return names.ToArray();
	}

	public static string GetDesc(Type ability) {
		return appMessageParam.GetString(appMessageParam.Category.ABILITY, ability.ToString(), "base", "desc");
	}

	/// <summary>
	/// Fills the description template only for luck types with a non-empty template; other types
	/// return the raw text.
	/// </summary>
	public static string GetDesc(Type ability, float value) {
		// スキルのポテンシャル 能力表示
		// LUCK_RECOVER_ANGERのみ1/1000対応
		if(ability == Type.LUCK_RECOVER_ANGER){
			// LUCK_RECOVER_ANGER values are held in thousandths, so 2500 becomes 2.5 before being
			// formatted.
			value *= 0.001f;
		}

		string desc = appMessageParam.GetString(appMessageParam.Category.ABILITY, ability.ToString(), "base", "desc");
		if(string.IsNullOrEmpty(desc) == false && IsLuckAbility(ability) == true) {
			// The value passes through sysMath.RoundDown with 1 as its second argument before it
			// fills placeholder {0}.
			desc = string.Format(desc, sysMath.RoundDown(value, 1));
		}
		return desc;
	}

	/// <summary>
	/// The message key joins attribute and drop type, for example FIRE with DROP_EVO gives
	/// "FIRE_DROP_EVO". A missing message set yields string.Empty.
	/// </summary>
	public static string GetName(DropType ability, appCommonParam.AttrType attrType, float value) {
		appMessageParam.MessageSet message = appMessageParam.GetMessageSet(appMessageParam.Category.ABILITY, attrType.ToString()+"_"+ability.ToString(), "base");
		if(message != null) {
			string result = message.GetString("name");
			string name_ext = message.GetString("name_ext");
			if(string.IsNullOrEmpty(name_ext) == false){
				// name_ext has the form "labels:thresholds", each side comma-separated, such as
				// "S,M,L:0,10,50". Anything other than exactly one colon, or lists of different
				// lengths, leaves the name unformatted.
				string[] nameSplit = name_ext.Split(':');
				if(nameSplit.Length == 2){
					string[] values = nameSplit[0].Split(',');
					string[] keys   = nameSplit[1].Split(',');
					if(values.Length == keys.Length){
						int index = 0;
						float refValue = 0f;
						// Keeps the last index whose threshold the value reaches. With thresholds
						// 0,10,50 and value 25, indexes 0 and 1 match, so label "M" is chosen. If
						// none match, index 0 is used.
						for(int a = 0; a < keys.Length; a++){
							// A threshold that fails to parse leaves refValue at 0, so any
							// non-negative value matches that position.
							float.TryParse(keys[a], out refValue);
							// この境界以上であれば
							if(value >= refValue){
								index = a;
							}
						}
						// Only placeholder {0} is filled, with the chosen label text, not the
						// number.
						result = string.Format(result, values[index]);
					}
				}
			}
			return result;
		}
		return string.Empty;
	}

	/// <summary>
	/// Works like the drop GetName but reads "desc" and "desc_ext". When desc_ext is empty, the raw
	/// value is formatted in instead of a label.
	/// </summary>
	public static string GetDesc(DropType ability, appCommonParam.AttrType attrType, float value) {
		appMessageParam.MessageSet message = appMessageParam.GetMessageSet(appMessageParam.Category.ABILITY, attrType.ToString()+"_"+ability.ToString(), "base");
		if(message != null) {
			string result = message.GetString("desc");
			string desc_ext = message.GetString("desc_ext");
			if(string.IsNullOrEmpty(desc_ext) == false){
				string[] descSplit = desc_ext.Split(':');
				if(descSplit.Length == 2){
					string[] values = descSplit[0].Split(',');
					string[] keys   = descSplit[1].Split(',');
					if(values.Length == keys.Length){
						int index = 0;
						float refValue = 0f;
						for(int a = 0; a < keys.Length; a++){
							float.TryParse(keys[a], out refValue);
							// この境界以上であれば
							if(value >= refValue){
								index = a;
							}
						}
						result = string.Format(result, values[index]);
					}
				}
			} else {
				// The numeric fallback passes the value through sysMath.RoundDown with 1 before
				// formatting; GetName has no such fallback and returns the unformatted name.
				result = string.Format(result, sysMath.RoundDown(value, 1));
			}
			return result;
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns a multiplier where 1.0 means no change; the ability's value1 is a percentage, so a
	/// value1 of 60 gives 0.6.
	/// </summary>
	public static float CalcActionGuard(appAbility ability, appObject.DamageMessage.Param msg) {
		float rate = 100.0f;

		// ACTION_GUARD is checked first, so when both guard types are held,
		// ACTION_GUARD_NOKCBACK's value is ignored.
		if(ability.HasType(Type.ACTION_GUARD) == true) {
			rate = ability.GetValue1(Type.ACTION_GUARD);
		} else if(ability.HasType(Type.ACTION_GUARD_NOKCBACK) == true) {
			rate = ability.GetValue1(Type.ACTION_GUARD_NOKCBACK);
		}

		return rate * 0.01f;
	}

	/// <summary>
	/// Returns 1 plus the summed killer percentages that apply to the target element's species and
	/// attribute; 1.0 when nothing applies.
	/// </summary>
	public static float CalcKiller(appObjectElement element, appAbility ability) {
		if(ability.HasKiller() == false) {
			// キラー能力を持たない場合は無効
			return 1.0f;
		}

		// The target's species and attribute are read separately, so one target can gain both a
		// species bonus and an attribute bonus.
		appCommonParam.SpeciesType speciesType = element.GetSpeciesType();
		appCommonParam.AttrType attrType = element.GetAttrType();

		ParamList param = null;
		float value = 0f;
		// Species that have no case here, and any value outside the listed ones, add no species
		// bonus.
		switch(speciesType) {
			case appCommonParam.SpeciesType.GIMMICK:
				// Only the strongest held tier counts, checked from EL down to base: holding
				// KILLER_GIMMICK_L and KILLER_GIMMICK gives only the L value.
				if(ability.m_Dict.TryGetValue(Type.KILLER_GIMMICK_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_GIMMICK_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_GIMMICK_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_GIMMICK, out param) == true) {
					value += param.data.GetValue1();
				}
				// The luck killer stacks on top of the tier bonus and uses ParamList.value, which
				// was fixed from luck when the type was first added, not the table value1.
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_GIMMICK, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.FAIRY:
				if(ability.m_Dict.TryGetValue(Type.KILLER_FAIRY_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_FAIRY_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_FAIRY_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_FAIRY, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_FAIRY, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.BEAST:
				if(ability.m_Dict.TryGetValue(Type.KILLER_BEAST_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_BEAST_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_BEAST_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_BEAST, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_BEAST, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.STONE:
				if(ability.m_Dict.TryGetValue(Type.KILLER_STONE_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_STONE_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_STONE_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_STONE, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_STONE, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.EIDOLON:
				if(ability.m_Dict.TryGetValue(Type.KILLER_EIDOLON_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_EIDOLON_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_EIDOLON_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_EIDOLON, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_EIDOLON, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.DEVIL:
				if(ability.m_Dict.TryGetValue(Type.KILLER_DEVIL_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_DEVIL_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_DEVIL_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_DEVIL, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_DEVIL, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.SUBHUM:
				if(ability.m_Dict.TryGetValue(Type.KILLER_SUBHUM_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_SUBHUM_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_SUBHUM_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_SUBHUM, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_SUBHUM, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.ROBO:
				if(ability.m_Dict.TryGetValue(Type.KILLER_ROBOT_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_ROBOT_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_ROBOT_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_ROBOT, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_ROBO, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.DRAGON:
				if(ability.m_Dict.TryGetValue(Type.KILLER_DRAGON_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_DRAGON_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_DRAGON_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_DRAGON, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_DRAGON, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.GOD:
				if(ability.m_Dict.TryGetValue(Type.KILLER_GOD_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_GOD_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_GOD_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_GOD, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_GOD, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.HUMAN:
				if(ability.m_Dict.TryGetValue(Type.KILLER_HUMAN_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_HUMAN_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_HUMAN_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_HUMAN, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_HUMAN, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.SpeciesType.UNDEAD:
				if(ability.m_Dict.TryGetValue(Type.KILLER_UNDEAD_EL, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_UNDEAD_L, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_UNDEAD_M, out param) == true) {
					value += param.data.GetValue1();
				} else if(ability.m_Dict.TryGetValue(Type.KILLER_UNDEAD, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_UNDEAD, out param) == true) {
					value += param.value;
				}
				break;
		}

		// Attribute killers are summed after the species bonus. Each attribute has one table
		// killer and one luck killer, and both can apply.
		switch(attrType) {
			case appCommonParam.AttrType.FIRE:
				if(ability.m_Dict.TryGetValue(Type.KILLER_FIRE, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_FIRE, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.AttrType.WATER:
				if(ability.m_Dict.TryGetValue(Type.KILLER_WATER, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_WATER, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.AttrType.FOREST:
				if(ability.m_Dict.TryGetValue(Type.KILLER_FOREST, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_FOREST, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.AttrType.LIGHT:
				if(ability.m_Dict.TryGetValue(Type.KILLER_LIGHT, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_LIGHT, out param) == true) {
					value += param.value;
				}
				break;
			case appCommonParam.AttrType.DARK:
				if(ability.m_Dict.TryGetValue(Type.KILLER_DARK, out param) == true) {
					value += param.data.GetValue1();
				}
				if(ability.m_Dict.TryGetValue(Type.LUCK_KILLER_DARK, out param) == true) {
					value += param.value;
				}
				break;
		}

		// 1に%で足しながらやっていく(===乗算にしたい場合は書き換えて貰えればOK
		float temp_share = value * 0.01f;
		// The sum is added on top of 1, not multiplied. KILLER_DRAGON_L at 30, LUCK_KILLER_DRAGON
		// at 5 and KILLER_FIRE at 10 against a fire dragon give 45, so 1.45.
		return 1.0f + temp_share;
	}

	/// <summary>
	/// Returns the incoming-damage multiplier from guard abilities: 0 when the damage is nullified,
	/// otherwise the smaller of the attribute-guard percentage and the condition-guard percentage,
	/// divided by 100.
	/// </summary>
	public static float CalcGuard(appAbility ability, appObject.DamageMessage.Param msg) {
		// Full nullification is decided first, so no partial guard can replace a 0 from
		// AntiDamage.
		if(AntiDamage(ability, msg) == true) {
			return 0.0f;
		}

		float rate = 100.0f;

		// Without an attribute guard, or for an attribute with no case, rate stays at 100, meaning
		// no reduction from this step.
		if(ability.HasGuard() == true) {
			ParamList param = null;

			switch(msg.dmg.attr) {
				case appCommonParam.AttrType.FIRE:
					if(ability.m_Dict.TryGetValue(Type.GUARD_FIRE, out param) == true) {
						rate = param.data.GetValue1();
					}
					break;
				case appCommonParam.AttrType.WATER:
					if(ability.m_Dict.TryGetValue(Type.GUARD_WATER, out param) == true) {
						rate = param.data.GetValue1();
					}
					break;
				case appCommonParam.AttrType.FOREST:
					if(ability.m_Dict.TryGetValue(Type.GUARD_FOREST, out param) == true) {
						rate = param.data.GetValue1();
					}
					break;
				case appCommonParam.AttrType.LIGHT:
					if(ability.m_Dict.TryGetValue(Type.GUARD_LIGHT, out param) == true) {
						rate = param.data.GetValue1();
					}
					break;
				case appCommonParam.AttrType.DARK:
					if(ability.m_Dict.TryGetValue(Type.GUARD_DARK, out param) == true) {
						rate = param.data.GetValue1();
					}
					break;
			}
		}

		float rate2 = 100.0f;

		// All condition checks, including ANTI_WEATHER_THUNDER, run only when some type in
		// 200..211 is held. Burn, wither and punishment guards are counted but not consulted here.
		if(ability.HasGuardCondition() == true) {
			if(msg.dmg.kind == appAttackParam.DamageKind.POISON) {
				// 毒
				if(ability.HasType(Type.GUARD_POISON_F) == true) {
					return 0.0f;
				} else if(ability.HasType(Type.GUARD_POISON) == true) {
					rate2 = ability.GetValue1(Type.GUARD_POISON);
				}
			} else if(msg.dmg.kind == appAttackParam.DamageKind.SHOCK) {
				// 感電
				// 時間操作中は感電しない
				if(ability.HasType(Type.ANTI_WEATHER_THUNDER) == true) {
					return 0.0f;
				} else if(ability.HasType(Type.GUARD_SHOCK_F) == true) {
					return 0.0f;
				} else if(ability.HasType(Type.GUARD_SHOCK) == true) {
					rate2 = ability.GetValue1(Type.GUARD_SHOCK);
				}
			} else if(msg.dmg.kind == appAttackParam.DamageKind.FREEZE) {
				// 凍結
				if(ability.HasType(Type.GUARD_FREEZE_F) == true) {
					return 0.0f;
				} else if(ability.HasType(Type.GUARD_FREEZE) == true) {
					rate2 = ability.GetValue1(Type.GUARD_FREEZE);
				}
			}
		}

		// The two percentages are not combined; the lower one wins. GUARD_FIRE at 70 and
		// GUARD_POISON at 50 against fire poison damage give 0.5.
		if(rate2 < rate) {
			rate = rate2;
		}

		return rate * 0.01f;
	}

	/// <summary>
	/// True when a held ANTI_DAMAGE_ type nullifies this damage kind. The whole check is skipped
	/// unless m_HasAntiDamage is above zero.
	/// </summary>
	public static bool AntiDamage(appAbility ability, appObject.DamageMessage.Param msg) {
		ParamList param = null;
		if(ability.HasAntiDamage() == true) {
			// ANTI_DAMAGE_FLOOR has no fixed kind; its data lists damage kind numbers in GetExcs,
			// and a match with the incoming kind nullifies. A null list matches nothing.
			if(ability.m_Dict.TryGetValue(Type.ANTI_DAMAGE_FLOOR, out param) == true) {
				int[] excs = param.data.GetExcs();
				if(excs != null) {
					for(int i = 0; i < excs.Length; i++) {
						if(excs[i] == (int)msg.dmg.kind) {
							// 床ダメージなので無効化
							return true;
						}
					}
				}
			}

			// Each remaining kind maps to one ANTI_DAMAGE_ type; any kind without a case falls
			// through to false.
			switch(msg.dmg.kind) {
				case appAttackParam.DamageKind.POISON:							// 毒
					return (ability.HasType(Type.ANTI_DAMAGE_POISON));
				case appAttackParam.DamageKind.EXPLOSION:						// 爆発
					return (ability.HasType(Type.ANTI_DAMAGE_EXPLOSION));
				case appAttackParam.DamageKind.NEEDLE:							// 針
					return (ability.HasType(Type.ANTI_DAMAGE_NEEDLE));
				case appAttackParam.DamageKind.SHOCK:							// 感電
					return (ability.HasType(Type.ANTI_DAMAGE_SHOCK));
				case appAttackParam.DamageKind.FREEZE:							// 凍結
					return (ability.HasType(Type.ANTI_DAMAGE_FREEZE));
				case appAttackParam.DamageKind.ARROW:							// 弓
					return (ability.HasType(Type.ANTI_DAMAGE_ARROW));
				case appAttackParam.DamageKind.SLASH:							// 斬
					return (ability.HasType(Type.ANTI_DAMAGE_SLASH));
				case appAttackParam.DamageKind.STRIKE:							// 打
					return (ability.HasType(Type.ANTI_DAMAGE_STRIKE));
				case appAttackParam.DamageKind.STAB:							// 突
					return (ability.HasType(Type.ANTI_DAMAGE_STAB));
				case appAttackParam.DamageKind.MAGIC_FIRE:						// 魔法(火)
					return (ability.HasType(Type.ANTI_DAMAGE_MAGIC_FIRE));
				case appAttackParam.DamageKind.MAGIC_WATER:						// 魔法(水)
					return (ability.HasType(Type.ANTI_DAMAGE_MAGIC_WATER));
				case appAttackParam.DamageKind.MAGIC_FOREST:					// 魔法(森)
					return (ability.HasType(Type.ANTI_DAMAGE_MAGIC_FOREST));
				case appAttackParam.DamageKind.MAGIC_LIGHT:						// 魔法(光)
					return (ability.HasType(Type.ANTI_DAMAGE_MAGIC_LIGHT));
				case appAttackParam.DamageKind.MAGIC_DARK:						// 魔法(闇)
					return (ability.HasType(Type.ANTI_DAMAGE_MAGIC_DARK));
			}
		}
		return false;
	}

	/// <summary>
	/// Every type outside the leader-action range counts as open.
	/// </summary>
	public static bool IsOpenAbility(Type type) {
		if(IsLeaderAbility(type) == true) {
			return false;
		}

		return true;
	}

	public static bool IsLeaderAbility(Type type) {
		if(TYPE_LEADERACTION_TOP <= (int)type && (int)type <= TYPE_LEADERACTION_LAST) {
			return true;
		}
		return false;
	}

	// 汎用スキル
	public static bool IsLuckAbility(Type type) {
		if(TYPE_LUCK_TOP <= (int)type && (int)type <= TYPE_LUCK_LAST) {
			return true;
		}
		return false;
	}

	// 汎用スキル
	public static bool IsLuckKillerAbility(Type type) {
		// TYPE_LUCK_TOP serves as the lower bound here and has the same value as
		// TYPE_LUCKKILLER_TOP, so the range is 300..316.
		if(TYPE_LUCK_TOP <= (int)type && (int)type <= TYPE_LUCKKILLER_LAST) {
			return true;
		}
		return false;
	}

	// 汎用スキル(ステージ効果系)
	public static bool IsLuckStageAbility(Type type) {
		// Covers recover types 330..331 and weapon-level types 340..346 only; wave-start and drop
		// luck types are not included.
		if(TYPE_LUCKRECOVER_TOP <= (int)type && (int)type <= TYPE_LUCKRECOVER_LAST) {
			return true;
		}
		if(TYPE_LUCKWEAPON_TOP <= (int)type && (int)type <= TYPE_LUCKWEAPON_LAST) {
			return true;
		}
		return false;
	}

	// 汎用スキル(ステージ効果系)
	public static bool IsLuckStageWeaponAbility(Type type) {
		if(TYPE_LUCKWEAPON_TOP <= (int)type && (int)type <= TYPE_LUCKWEAPON_LAST) {
			return true;
		}
		return false;
	}

	// 汎用スキル(ステージ効果系)
	public static bool IsLuckWaveAbility(Type type) {
		if(TYPE_LUCKWAVESTART_TOP <= (int)type && (int)type <= TYPE_LUCKWAVESTART_LAST) {
			return true;
		}
		return false;
	}

	public static bool IsLuckDropAbility(Type type) {
		if(TYPE_LUCKDROP_TOP <= (int)type && (int)type <= TYPE_LUCKDROP_LAST) {
			return true;
		}
		return false;
	}

	public static bool IsKillerAbility(Type type) {
		if(TYPE_KILLER_TOP <= (int)type && (int)type <= TYPE_KILLER_LAST) {
			return true;
		}
		return false;
	}

	public static bool IsAntiAbility(Type type) {
		if(TYPE_ANTI_DAMAGE_TOP <= (int)type && (int)type <= TYPE_ANTI_DAMAGE_LAST) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the lookup from SORT_PRIORITY_TABLE each time it is called;
	/// GetSortPriorityFromAbilityType calls it only while the dictionary is still null.
	/// </summary>
	public static void InitializeAbilityPriority() {
		abilityPriorityDict = new Dictionary<Type, int>();
		abilityPriorityDict.Clear();

		for(int i = 0; SORT_PRIORITY_TABLE != null && i < SORT_PRIORITY_TABLE.Length; i++){
			Type type = SORT_PRIORITY_TABLE[i];
			// If a type is listed twice, its first index is kept, so the earlier position wins.
			if (!abilityPriorityDict.ContainsKey(type)) {
				abilityPriorityDict.Add(type, i);
			}
		}
	}
	/// <summary>
	/// Same build as InitializeAbilityPriority, for the leader skill table.
	/// </summary>
	public static void InitializeLeaderSkillPriority() {
		leaderSkillPriorityDict = new Dictionary<Type, int>();
		leaderSkillPriorityDict.Clear();

		for(int i = 0; SORT_PRIORITY_TABLE_LEADER_SKILL != null && i < SORT_PRIORITY_TABLE_LEADER_SKILL.Length; i++){
			Type type = SORT_PRIORITY_TABLE_LEADER_SKILL[i];
			if (!leaderSkillPriorityDict.ContainsKey(type)) {
				leaderSkillPriorityDict.Add(type, i);
			}
		}
	}

	// 特定の能力がどの程度メッセージ優先度が高いかを取得
	public static int GetSortPriorityFromAbilityType(Type type){
		// 能力優先度表示に差し替え

		if( abilityPriorityDict == null ){
			// Built lazily on first lookup and then kept in a static field shared by all
			// instances.
			InitializeAbilityPriority();
		}

		// 配列取得に失敗してたら
		if (abilityPriorityDict == null) {
			return int.MaxValue;
		}
		// 優先度テーブルにないTYPEは最後尾
		if (!abilityPriorityDict.ContainsKey(type)) {
			// Types missing from the table get int.MaxValue, so an ascending sort puts them after
			// every listed type.
			return int.MaxValue;
		}
		// The result is the array index: ANTI_WEATHER_THUNDER, the second entry, returns 1.
		int target = abilityPriorityDict[type];
		return target;
	}

	// 特定のリーダースキルがどの程度メッセージ優先度が高いかを取得
	public static int GetSortPriorityFromLeaderSkillType(Type type){
		// 能力優先度表示に差し替え

		if( leaderSkillPriorityDict == null ){
			// Lazy build as in the ability lookup; types absent from the leader table also return
			// int.MaxValue.
			InitializeLeaderSkillPriority();
		}

		// 配列取得に失敗してたら
		if (leaderSkillPriorityDict == null) {
			return int.MaxValue;
		}

		if (!leaderSkillPriorityDict.ContainsKey(type)) {
			return int.MaxValue;
		}
		int target = leaderSkillPriorityDict[type];
		return target;
	}

	/// <summary>
	/// The numeric values matter: every category test compares against TOP/LAST ranges, and
	/// LuckAbility stores the value as an int. A new value must sit inside the range of its
	/// category and keep existing numbers unchanged.
	/// </summary>
	public enum Type {
		NONE                   = 0,

		// ここから行動能力
		ACTION_EMPTY_000       = 20,
		ACTION_EMPTY_001       = 21,
		ACTION_EMPTY_002       = 22,
		ACTION_BACKSTEP_INVIN  = 23,								// バックステップ中無敵
		ACTION_EMPTY_003       = 24,
		ACTION_EMPTY_004       = 25,
		ACTION_EMPTY_005       = 26,
		ACTION_GUARD           = 27,								// ダメージ軽減
		ACTION_GUARD_NOKCBACK  = 28,								// ダメージ軽減(ノックバック無効付き)
		ACTION_SUPERARMOR      = 29,								// アーマーブレイク無効
		ACTION_EMPTY_006       = 30,
		ACTION_EMPTY_007       = 31,

		KILLER_FAIRY           = 50,
		KILLER_FAIRY_M         = 51,
		KILLER_FAIRY_L         = 52,
		KILLER_FAIRY_EL        = 53,

		KILLER_BEAST           = 54,
		KILLER_BEAST_M         = 55,
		KILLER_BEAST_L         = 56,
		KILLER_BEAST_EL        = 57,

		KILLER_STONE           = 58,
		KILLER_STONE_M         = 59,
		KILLER_STONE_L         = 60,
		KILLER_STONE_EL        = 61,

		KILLER_EIDOLON         = 62,
		KILLER_EIDOLON_M       = 63,
		KILLER_EIDOLON_L       = 64,
		KILLER_EIDOLON_EL      = 65,

		KILLER_DEVIL           = 66,
		KILLER_DEVIL_M         = 67,
		KILLER_DEVIL_L         = 68,
		KILLER_DEVIL_EL        = 69,

		KILLER_SUBHUM          = 70,
		KILLER_SUBHUM_M        = 71,
		KILLER_SUBHUM_L        = 72,
		KILLER_SUBHUM_EL       = 73,

		KILLER_ROBOT           = 74,
		KILLER_ROBOT_M         = 75,
		KILLER_ROBOT_L         = 76,
		KILLER_ROBOT_EL        = 77,

		KILLER_DRAGON          = 78,
		KILLER_DRAGON_M        = 79,
		KILLER_DRAGON_L        = 80,
		KILLER_DRAGON_EL       = 81,

		KILLER_GOD             = 82,
		KILLER_GOD_M           = 83,
		KILLER_GOD_L           = 84,
		KILLER_GOD_EL          = 85,

		KILLER_HUMAN           = 86,
		KILLER_HUMAN_M         = 87,
		KILLER_HUMAN_L         = 88,
		KILLER_HUMAN_EL        = 89,

		KILLER_UNDEAD          = 90,
		KILLER_UNDEAD_M        = 91,
		KILLER_UNDEAD_L        = 92,
		KILLER_UNDEAD_EL       = 93,

		/// <summary>
		/// Gimmick killers start at 120 after a gap, but still fall inside the 50..128 killer
		/// range.
		/// </summary>
		KILLER_GIMMICK         = 120,
		KILLER_GIMMICK_M       = 121,
		KILLER_GIMMICK_L       = 122,
		KILLER_GIMMICK_EL      = 123,

		KILLER_FIRE            = 124,
		KILLER_WATER           = 125,
		KILLER_FOREST          = 126,
		KILLER_LIGHT           = 127,
		KILLER_DARK            = 128,

		GUARD_FIRE             = 150,
		GUARD_WATER            = 151,
		GUARD_FOREST           = 152,
		GUARD_LIGHT            = 153,
		GUARD_DARK             = 154,

		GUARD_SHOCK            = 200,               		// 感電ダメージ軽減
		GUARD_SHOCK_F          = 201,
		GUARD_FREEZE           = 202,               		// 凍結ダメージ軽減
		GUARD_FREEZE_F         = 203,
		GUARD_POISON           = 204,               		// 毒ダメージ軽減
		GUARD_POISON_F         = 205,
		GUARD_BURN             = 206,               		// 炎上中にダメージ軽減
		GUARD_BURN_F           = 207,               		// 炎上中のダメージ無効
		GUARD_WITHER           = 208,						// 衰弱中にダメージ軽減  
		GUARD_WITHER_F         = 209,						// 衰弱中のダメージ無効
		GUARD_PUNISHMENT       = 210,						// 罰則の被ダメージ軽減率始動
		GUARD_PUNISHMENT_F     = 211,						// 罰則の被ダメージ無効始動
		/// <summary>
		/// 220 and 221 fall outside TYPE_GUARD_CONDITION_LAST (211), so no category counter tracks
		/// these two.
		/// </summary>
		GUARD_WEAK_ALL         = 220,						// 倒された際のステータス減少Downで軽減 
		GUARD_WEAK_ALL_F       = 221,						// 倒された際のステータス減少対策

		ANTI_DAMAGE_FLOOR      = 230,						// 床ダメージ無効 
		ANTI_DAMAGE_POISON     = 231,						// 毒ダメージ無効 
		ANTI_DAMAGE_EXPLOSION  = 232,						// 爆発ダメージ無効
		ANTI_DAMAGE_NEEDLE     = 233,						// 針ダメージ無効 
		ANTI_DAMAGE_SHOCK      = 234,						// 感電ダメージ無効 
		ANTI_DAMAGE_FREEZE     = 235,						// 凍結ダメージ無効 
		ANTI_DAMAGE_ARROW      = 236,						// 矢ダメージ無効 
		ANTI_DAMAGE_SLASH      = 237,						// 斬ダメージ無効 
		ANTI_DAMAGE_STRIKE     = 238,						// 打ダメージ無効 
		ANTI_DAMAGE_STAB       = 239,						// 突ダメージ無効 
		ANTI_DAMAGE_MAGIC_FIRE = 240,						// 火属性魔法ダメージ無効 
		ANTI_DAMAGE_MAGIC_WATER  = 241,						// 水属性魔法ダメージ無効 
		ANTI_DAMAGE_MAGIC_FOREST = 242,						// 森属性魔法ダメージ無効 
		ANTI_DAMAGE_MAGIC_LIGHT = 243,						// 光属性魔法ダメージ無効 
		ANTI_DAMAGE_MAGIC_DARK = 244,						// 闇属性魔法ダメージ無効 

		/// <summary>
		/// 260..263 sit in no category range; CalcGuard checks only ANTI_WEATHER_THUNDER, and
		/// directly by type.
		/// </summary>
		ANTI_WEATHER_RAIN      = 260,
		ANTI_WEATHER_THUNDER   = 261,
		ANTI_WEATHER_MIST      = 262,
		ANTI_WEATHER_STORM     = 263,

		// リーダースキル
		LEADERACTION_DASHATTACK    = 290,
		LEADERACTION_JUMPATTACK    = 291,
		LEADERACTION_GUARDBUFF     = 292,

		// 汎用スキル
		// 敵種族別攻撃力アップ
		LUCK_KILLER_FAIRY = 300,
		LUCK_KILLER_BEAST = 301,
		LUCK_KILLER_STONE = 302,
		LUCK_KILLER_EIDOLON = 303,
		LUCK_KILLER_DEVIL = 304,
		LUCK_KILLER_SUBHUM = 305,
		LUCK_KILLER_ROBO = 306,
		LUCK_KILLER_DRAGON = 307,
		LUCK_KILLER_GOD = 308,
		LUCK_KILLER_HUMAN = 309,
		LUCK_KILLER_UNDEAD = 310,
		LUCK_KILLER_GIMMICK = 311,

		// 属性別攻撃力アップ
		LUCK_KILLER_FIRE = 312,
		LUCK_KILLER_WATER = 313,
		LUCK_KILLER_FOREST = 314,
		LUCK_KILLER_LIGHT = 315,
		LUCK_KILLER_DARK = 316,

		// 回復(回復ボール)
		LUCK_RECOVER_ANGER = 330,
		LUCK_RECOVER_BRAVEBALL = 331,
		// 攻撃力
		LUCK_WEAPONLV_SWORD = 340,
		LUCK_WEAPONLV_AX = 341,
		LUCK_WEAPONLV_SPEAR = 342,
		LUCK_WEAPONLV_THROW = 343,
		LUCK_WEAPONLV_MAGIC = 344,
		LUCK_WEAPONLV_BOW = 345,
		LUCK_WEAPONLV_CANNON = 346,

		// wave開始5秒間
		LUCK_WAVESTART_ATK = 350,
		LUCK_WAVESTART_DAMAGE_CUT = 351,
		LUCK_WAVESTART_MOVE = 352,
		LUCK_WAVESTART_RECOVER_LIFE = 353,
		LUCK_WAVESTART_RECOVER_ANGER = 354,

		LUCK_DASHATTACK = 360,
		LUCK_JUMPATTACK = 361,
		LUCK_GUARDBUFF = 362,

		// ドロップ確率上昇(ステージリザルトの宝箱で関数を使用しているから定数はそちらへ移動)
		LUCK_DROP           = 370,

		MAX                 = 400,
	}

	/// <summary>
	/// One rolled ability or drop entry with its luck. It turns into text through the static
	/// GetName and GetDesc, and it round-trips through JSON dictionaries and the binary writer and
	/// reader.
	/// </summary>
	public class LuckAbility {
		public int luck = 0;
		public Type type = Type.NONE;
		public DropType dropType = DropType.ABILITY;	// ドロップ時だけ使用する
		public appCommonParam.AttrType dropAttr = appCommonParam.AttrType.NONE;	// ドロップ時だけ使用する
		public int dropValue = 0;						// ドロップ時だけ使用する

		public LuckAbility() {
			// nop.
		}
		public LuckAbility(IDictionary dict) {
			Decode(dict);
		}
		public appAbilityParam.Data GetData() {
			return appAbilityParam.GetData(type);
		}

		/// <summary>
		/// Drop entries are described from dropType, dropAttr and dropValue, and the value argument
		/// is ignored for them.
		/// </summary>
		private string _GetName(float value) {
			if(dropType == DropType.ABILITY) {
				return appAbility.GetName(type, value);
			} else {
				return appAbility.GetName(dropType, dropAttr, dropValue);
			}
		}

		public string GetName() {
			appAbilityParam.Data data = appAbilityParam.GetData(type);
			if( data != null ) {
				// The ability data turns the stored luck into the value that fills the text. With
				// no data for the type, even drop entries return string.Empty.
				return _GetName(data.GetValue(luck));
			}
			return string.Empty;
		}

		public string GetName(int value) {
			appAbilityParam.Data data = appAbilityParam.GetData(type);
			if( data != null ) {
				// The requested value is raised to at least luck, so asking with 1 when luck is 3
				// still shows the luck 3 value.
				if(value < luck) {
					value = luck;
				}
				return _GetName(data.GetValue(value));
			}
			return string.Empty;
		}

		private string _GetDesc(float value) {
			if(dropType == DropType.ABILITY) {
				return appAbility.GetDesc(type, value);
			} else {
				return appAbility.GetDesc(dropType, dropAttr, dropValue);
			}
		}

		public string GetDesc() {
			appAbilityParam.Data data = appAbilityParam.GetData(type);
			if( data != null ) {
				return _GetDesc(data.GetValue(luck));
			}
			return string.Empty;
		}

		public string GetDesc(int value) {
			appAbilityParam.Data data = appAbilityParam.GetData(type);
			if( data != null ) {
				if(value < luck) {
					value = luck;
				}
				return _GetDesc(data.GetValue(value));
			}
			return string.Empty;
		}

		/// <summary>
		/// Keys must match those read in Decode; enums are written as their int values.
		/// </summary>
		public IDictionary Encode() {
			IDictionary dict = MiniJSONUtil.CreateDictionary();
			dict.Add("luck",       luck);
			dict.Add("ability_id", (int)type);
			dict.Add("type",       (int)dropType);
			dict.Add("attr",       (int)dropAttr);
			dict.Add("value",      dropValue);
			return dict;
		}

		public void Decode(IDictionary dict) {
			// A missing "luck" key defaults to 1, while ParamList builds from whatever luck Add
			// receives.
			luck       = MiniJSONUtil.GetSafeInt(dict, "luck", 1);
			type       = (Type)MiniJSONUtil.GetSafeInt(dict, "ability_id", (int)Type.NONE);
			dropType   = (DropType)MiniJSONUtil.GetSafeInt(dict, "type", (int)DropType.ABILITY);
			dropAttr   = (appCommonParam.AttrType)MiniJSONUtil.GetSafeInt(dict, "attr", (int)appCommonParam.AttrType.NONE);
			dropValue  = MiniJSONUtil.GetSafeInt(dict, "value", 0);
		}

		/// <summary>
		/// Writes luck, type and dropValue with WriteInt16 and the two enums with WriteByte, in
		/// this order; BinaryDecode reads back the same sequence.
		/// </summary>
		public void BinaryEncode(ArrayUtil.Writer writer) {
			writer.WriteInt16(luck);
			writer.WriteInt16((int)type);
			writer.WriteByte((int)dropType);
			writer.WriteByte((int)dropAttr);
			writer.WriteInt16(dropValue);
		}

		/// <summary>
		/// Reads fields in exactly the order BinaryEncode writes them; changing one side alone
		/// misaligns every later field.
		/// </summary>
		public void BinaryDecode(ArrayUtil.Reader reader) {
			luck      = reader.ReadInt16();
			type      = (Type)reader.ReadInt16();
			dropType  = (DropType)reader.ReadByte();
			dropAttr  = (appCommonParam.AttrType)reader.ReadByte();
			dropValue = reader.ReadInt16();
		}
	}

	/// <summary>
	/// Shared table entry for one ability Type: its data, the luck-derived value, and how many Adds
	/// currently hold it.
	/// </summary>
	public class ParamList {
		public appAbilityParam.Data data = null;
		public float value               = 0;
		public int refCount              = 0;

		public ParamList(Type type, appAbilityParam.Data _data, int _luck) {
			data     = _data;
			// The luck value is turned into a number once, here; CalcKiller adds this value for
			// luck killers, and later Adds never recompute it.
			value    = _data.GetValue(_luck);
			// A new entry starts with refCount 1, standing for the Add that created it.
			Inc();
		}

		/// <summary>
		/// Remove drops the entry from the table when this becomes false, that is, when refCount
		/// falls to zero or below.
		/// </summary>
		public bool isValid {
			get { return(refCount > 0); }
		}

		public void Inc() {
			refCount++;
		}

		public void Dec() {
			refCount--;
		}
	}
}
