/*
 * Keeps the buffs, debuffs and status ailments on one appObject. Add merges a new condition with
 * the registered ones and queues it. Update then registers the queue into per-type lists, running
 * OnEvent_Begin, and ticks each entry until its time runs out or a callback or CheckRemove removes
 * it. OnEvent_End tears down a type's effect, sound, shader color and icon when the last entry of
 * that type goes. CalcValue and CalcDamageCut fold the active entries into stat values, and the
 * request, calc and event callbacks let the owner veto, rescale or react. ParamInfo is the
 * transfer form, with dictionary, JSON and binary encodings.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// バフ・デバフ付与/管理
/// </summary>
public class appCondition
{
	/// <summary>パラメータ加算方法</summary>
	public enum AddMode
	{
		/// <summary>
		/// CalcParam.Check adds MULTIPLE values into one factor applied to the base and MULTIPLEx2
		/// values into a second factor. It adds ADD values as a flat term and multiplies the
		/// absolute RATE values together. CalcParam.Get shows how the four terms combine.
		/// </summary>
		MULTIPLE	= 0,	// VALUE * RATE
		MULTIPLEx2	= 1,	// RATE + RATE + ...
		ADD			= 2,	// VALUE + VALUE + ...
		RATE		= 3,	// VALUE * VALUE * VALUE * ...
		/// <summary>
		/// Check adds nothing for FIX, VALUE_ATK or VALUE_LIFE, though it still marks the CalcParam
		/// valid. In OnEvent_Main, FIX switches the timed recovery types to their fixed recovery
		/// kinds.
		/// </summary>
		FIX			= 4,	// affect LIFE, ANGER
		/// <summary>
		/// VALUE_LIFE sets the damage base for POISON and BURN ticks in OnEvent_Main to the owner's
		/// maximum life; every other mode uses Param.atk instead.
		/// </summary>
		VALUE_ATK	= 10,     // ATKの割合 Param.atk * Info.value
		VALUE_LIFE	= 11,     // LIFEMAXの割合 LifeMax * Info.value
	}

	/// <summary>状態の種類</summary>
	public enum Type
	{
		/// <summary>
		/// Types are the keys of m_Params, so each type holds its own list of active Params; the
		/// numbers also travel as ints in ParamInfo encodings.
		/// </summary>
		NONE		= 0,	// なし

		LIFE		= 1,	// HP増減
		ATK			= 2,	// 攻撃力増減
		ATKSPEED	= 3,	// 攻撃速度増減
		DEF			= 4,	// 防御力増減
		HEAL		= 5,	// 回復力増減
		MOVE		= 6,	// 移動速度増減
		CRT			= 7,	// クリティカル確率増減
		JUMP		= 8,	// ジャンプ力増減
		ANM			= 9,	// モーション速度増減

		GUARD_ACTION		= 60,	// ジャスト・ガードをリリース
		WEAPON_LV_MAX		= 80,	// 武器レベル最大
		ABILITY				= 81,	// アビリティ
		RAVEN				= 82,	// 鴉（カラス)
		BERSERK				= 83,	// 狂暴
		WEAK_ALL			= 84,	// 全弱点出現

		DAMAGE_CUT	= 100,	// ダメージカット
		IGNORE_DEF	= 101,	// 防御無視
		RECOVER_LIFE= 102,	// 時間回復
		RECOVER_COND= 103,	// 状態異常回復
		RECOVER_ANGER=104,	// 怒り回復
		DAMAGE_RATE	= 105,	// 被ダメージ増減

		/// <summary>
		/// The seven types from POISON to PUNISHMENT are the ailments that ClearDebuff drops
		/// whatever their value; other types are dropped there only when their value is negative.
		/// </summary>
		POISON		= 200,	// 猛毒
		SHOCK		= 201,	// 感電
		FREEZE		= 202,	// 氷結
		DIZZY		= 203,	// 目眩
		BURN		= 204,	// 炎傷
		WITHER		= 205,	// 呪い
		PUNISHMENT	= 206,	// 粛清

		/// <summary>
		/// WEATHER_RAIN changes no stat here: OnEvent_Main only refreshes its icon on each tick,
		/// and AddBuffIcon hides that icon for owners holding the anti-rain ability.
		/// </summary>
		WEATHER_RAIN= 300,	// 天候「大雨」
	}

	// バフ・デバフ情報定義
	public class Param
	{
		/// <summary>
		/// Set by OnEvent_End when the entry is removed, so anything still holding the Param can
		/// tell it is no longer active.
		/// </summary>
		public bool end = false;

		public AddMode mode = AddMode.MULTIPLE;	// バフ・デバフ計算方法
		/// <summary>
		/// GetParam matches this sender index together with mode (or with value for ABILITY), and
		/// RemoveAll removes by it. POISON and BURN damage looks the index up to find the attacker.
		/// </summary>
		public int sender;			// バフ・デバフをかけてきた相手のインデックス
		public Type type = Type.NONE;	// バフ・デバフの種類
		/// <summary>
		/// frame and totalTime count up only after an entry survives its removal check in Update;
		/// totalTime also drives the color pulse of the status ailments.
		/// </summary>
		public int frame = 0;			// 経過フレーム数
		public float totalTime = 0;		// 継続時間
		/// <summary>
		/// Accumulates the frame delta; when it reaches interval, Update subtracts interval and
		/// runs one main tick.
		/// </summary>
		public float elapsedTime = 0;	// interval 計時用
		/// <summary>
		/// Remaining time in seconds, reduced by the frame delta each Update. CheckRemove drops the
		/// entry once it goes negative, or at exactly zero when interval is zero.
		/// </summary>
		public float time = 0;			// 影響時間
		/// <summary>
		/// Seconds between main ticks, measured against elapsedTime; zero or less runs the main
		/// tick every frame.
		/// </summary>
		public float interval = 0;		// 1秒の何分の1で更新処理をするか
		public float value = 0;			// バフ・デバフの引数
		/// <summary>
		/// Base for POISON and BURN damage outside VALUE_LIFE mode. Add stores it as 0, so that
		/// damage is non-zero only if atk is set on the Param after it is queued.
		/// </summary>
		public float atk = 0;			// for VALUE_?
		public IDictionary work;
		/// <summary>
		/// When true, OnEvent_Main skips the local POISON and BURN damage. Every Add overload that
		/// forwards to the full one passes false.
		/// </summary>
		public bool isSync = false;		// true=同期対象 false=同期しない false以外はAddメソッドから設定を行なう
		/// <summary>
		/// Checked after each main tick; returning false removes the entry in that same frame. Add
		/// never sets it, so it stays null unless assigned on the Param directly.
		/// </summary>
		public CondCallback callback;

		/// <summary></summary>
		public Param()
		{
		}

		/// <summary>内部処理用</summary>
		public bool isUp
		{
			// In RATE mode the value is a multiplier, so an absolute value of 1 or more counts as
			// up: -1.5 counts as up, 0.8 as down. Every other mode counts as up only when the
			// value is positive. The icon category, sprite and sound choices all rely on this.
			get
			{
				if (mode == AddMode.RATE)
				{
					if (UnityEngine.Mathf.Abs(value) >= 1.0f)
					{	// 値自体が1を超えていればON
						return true;
					}
					return false;
				}
				if (value > 0)
				{	// 値が正ならON
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Exact complement of isUp, so a value of zero counts as down.
		/// </summary>
		public bool isDown
		{
			get
			{
				return !isUp;
			}
		}
	}

	/// <summary>状態異常情報を算出する为のパラメータ</summary>
	public struct CalcParam
	{
		/// <summary>
		/// CalcValue applies Get only when this is true. Any call to Check, Multiple, MultipleX2,
		/// Add or Rate sets it, even for modes that add nothing.
		/// </summary>
		public bool isValid;
		/// <summary>
		/// After Clear, mul1, mul2 and add are 0 and rate is 1. A CalcParam built with new and
		/// never cleared has rate 0, which makes Get return 0.
		/// </summary>
		private float mul1;
		private float mul2;
		private float add;
		private float rate;


		/// <summary>初期化</summary>
		public void Clear()
		{
			// Must run before the first Check, because it sets rate to 1, the neutral factor for
			// multiplication.
			isValid	= false;
			mul1	= 0.0f;
			mul2	= 0.0f;
			add		= 0.0f;
			rate	= 1.0f;
		}

		/// <summary></summary>
		public void Multiple(float v)
		{
			// Multiple, MultipleX2, Add and Rate let the calc callback fold in extra modifiers
			// under the same rules that Check applies per mode.
			isValid = true;
			mul1	+= v;
		}

		/// <summary></summary>
		public void MultipleX2(float v)
		{
			isValid = true;
			mul2	+= v;
		}

		/// <summary></summary>
		public void Add(float v)
		{
			isValid = true;
			add		+= v;
		}

		/// <summary></summary>
		public void Rate(float v)
		{
			isValid = true;
			// Rate multiplies in the value as given, whereas Check multiplies in the absolute
			// value of RATE entries.
			rate	*= v;
		}

		/// <summary></summary>
		public void Check(Param param)
		{
			// Folds one registered entry into the totals by its mode; FIX, VALUE_ATK, VALUE_LIFE
			// and any other mode fall to default and change nothing but isValid.
			switch (param.mode)
			{
			case AddMode.MULTIPLE:
				mul1	+= param.value;
				break;

			case AddMode.MULTIPLEx2:
				mul2	+= param.value;
				break;

			case AddMode.ADD:
				add		+= param.value;
				break;

			case AddMode.RATE:
				// Takes the absolute value, so a RATE value of -1.5 scales the result by 1.5, the
				// same as +1.5.
				rate	*= (UnityEngine.Mathf.Abs(param.value));
				break;

			default:
				break;
			}
			isValid = true;
		}

		/// <summary></summary>
		public float Get(float value)
		{
			// Example: base 100 with MULTIPLE 0.2, two MULTIPLEx2 entries of 0.5, ADD 10 and RATE
			// 1.5 gives ((100 + 20) * (1 + 1.0) + 10) * 1.5 = 375. With only cleared totals, the
			// result equals the base.
			return ((value + value * mul1) * (1.0f + mul2) + add) * rate;
		}
	}

    // 有効をチェックして削除する条件
	public delegate bool CondCallback(Param param);

	// 受信登録情報
	public class ParamInfo
	{
		/// <summary>
		/// Carries the same settings as Add's arguments except the sender, which the receiving side
		/// supplies.
		/// </summary>
		public AddMode mode = AddMode.MULTIPLE;
		public Type type = Type.NONE;
		public float time = 0;
		public float interval = 0;
		public float value = 0;
		public IDictionary work = null;

		/// <summary></summary>
		public ParamInfo()
		{
		}

		/// <summary></summary>
		public ParamInfo(IDictionary json)
		{
			// A null source leaves every field at its default.
			if (json != null)
			{
				Decode(json);
			}
		}

		/// <summary></summary>
		public ParamInfo(sysJson json)
		{
			// Same as the dictionary constructor, but reads through sysJson.
			if (json != null)
			{
				Decode(json);
			}
		}

		/// <summary>エンコード(サーバー送信用）</summary>
		public virtual IDictionary Encode()
		{
			// Dictionary form for sending to the server. value goes under the key "rate" and
			// interval under "itvl", matching what Decode reads.
			IDictionary info = MiniJSONUtil.CreateDictionary();

			info.Add("type", (int)type);
			info.Add("mode", (int)mode);
			info.Add("time", time);
			info.Add("itvl", interval);
			info.Add("rate", this.value);
			// work is left out when null or empty, so a Decode of this output leaves work null.
			if (work != null && work.Count > 0)
			{
				info.Add("work", work);
			}
			return info;
		}

		/// <summary>デコード(サーバー受信用）</summary>
		public virtual void Decode(IDictionary json)
		{
			// The enum casts accept any int, whether or not it is a defined member.
			type = (Type)MiniJSONUtil.GetSafeInt(json, "type");
			mode = (AddMode)MiniJSONUtil.GetSafeInt(json, "mode");
			time = MiniJSONUtil.GetSafeFloat(json, "time");
			interval = MiniJSONUtil.GetSafeFloat(json, "itvl");
			this.value = MiniJSONUtil.GetSafeFloat(json, "rate");

			// ADDPOINT パラメータ解釈
			if (json.Contains("work"))
			{
				// work is the dictionary taken from json itself, and the loop below writes the
				// converted values back into it.
				work = MiniJSONUtil.GetSafeDictionary(json, "work");
				if (work != null)
				{
					// The keys are copied to an array first, so values can be reassigned without
					// enumerating the Keys collection while it changes.
					string[] keys = new string[work.Keys.Count];
					work.Keys.CopyTo(keys, 0);
					for (int i = keys.Length, k = 0; k < i; k++)
					{
						// String values become an int if they parse as one, else a float: "3"
						// becomes 3, "1.5" becomes 1.5f, and "abc" stays a string. Values that are
						// not strings are left as they are.
						if (work[keys[k]] is string)
						{	// 文字列ならなんとかいじって
							string convValue = (string)work[keys[k]];
							float flo = 0.0f;
							int v = 0;
							if (int.TryParse(convValue, out v))
							{	// まずintに
								work[keys[k]] = v;
							}
							else if (float.TryParse(convValue, out flo))
							{	// floatに
								work[keys[k]] = flo;
							}
						}
					}
				}
			}
		}

		/// <summary>デコード</summary>
		public virtual void Decode(sysJson json)
		{
			// Reads the same keys as the dictionary form, through sysJson.
			type = (Type)json.GetFieldInt("type");
			mode = (AddMode)json.GetFieldInt("mode");
			time = json.GetFieldFloat("time");
			interval = json.GetFieldFloat("itvl");
			this.value = json.GetFieldFloat("rate");

			// ADDPOINT パラメータ解釈
			if (json.HasField("work"))
			{
				// A fresh Dictionary<string, object> is made whenever the key exists, so an empty
				// work object still yields an empty, non-null dictionary.
				work = new Dictionary<string, object>();
				sysJson w = json.GetField("work");
				if (w != null && w.count > 0)
				{
					// Only bool and string entries are copied; numbers, objects and other JSON
					// kinds are left out of work.
					foreach (System.Collections.Generic.KeyValuePair<string, sysJson> v in w.dict)
					{
						if (v.Value.isBool)
						{	// bool
							work.Add(v.Key, v.Value.b);
						}
						else if (v.Value.isString)
						{	// それ以外
							string convValue = v.Value.str;
							float flo = 0.0f;
							int i = 0;
							// Same int-then-float conversion as the dictionary decoder, except
							// that strings which parse as neither are kept as the raw string.
							if (int.TryParse(convValue, out i))
							{	// まずintに
								work.Add(v.Key, i);
							}
							else if (float.TryParse(convValue, out flo))
							{	// floatに
								work.Add(v.Key, flo);
							}
							else
							{	// そうじゃないなら生
								work.Add(v.Key, convValue);
							}
						}
					}
				}
			}
		}

		/// <summary>エンコード(JSON）</summary>
		public virtual sysJson EncodeJson()
		{
			// work values go out as bools or strings, and Decode(sysJson) turns the strings back
			// into int or float by parsing them.
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("type", (int)type);
			json.AddField("mode", (int)mode);
			json.AddField("time", time);
			json.AddField("itvl", interval);
			json.AddField("rate", this.value);
			if (work != null && work.Count > 0)
			{
				sysJson wjson = new sysJson();
				// Requires work to be a Dictionary<string, object>; this cast throws for any other
				// IDictionary.
				Dictionary<string, object> fff = (Dictionary<string, object>)work;
				foreach (System.Collections.Generic.KeyValuePair<string, object> pp in fff)
				{
					if (pp.Value is bool)
					{
						wjson.AddField(pp.Key, (bool)pp.Value);
					}
					else if (pp.Value is float)
					{	// 小数点以下1桁の文字列で送る
						// Floats are written with one decimal, so 0.333 is sent as "0.3" and 2 as
						// "2.0". The receiver reads "2.0" back as float 2, because int parsing
						// fails on it.
						wjson.AddField(pp.Key, ((float)pp.Value).ToString("0.0"));
					}
					else if (pp.Value is int)
					{
						// Ints are sent as plain digit strings, which the decoder restores as int.
						// Values of any other type are skipped.
						wjson.AddField(pp.Key, ((int)pp.Value).ToString());
					}
					else if (pp.Value is string)
					{
						wjson.AddField(pp.Key, ((string)pp.Value));
					}
				}
				json.AddField("work", wjson);
			}
			return json;
		}

		/// <summary>エンコード(バイナリ列（主に通信用）)</summary>
		public virtual void BinaryEncode(ArrayUtil.Writer writer)
		{
			// The write order here must match BinaryDecode exactly: type, mode, time, interval,
			// value, then a flag and the work dictionary.
			writer.WriteByte((int)type);
			writer.WriteByte((int)mode);
			writer.WriteSingle(time);
			writer.WriteSingle(interval);
			writer.WriteSingle(this.value);
			// Unlike Encode, a work dictionary that is empty but not null is still written, with
			// the flag set to true.
			if (work != null)
			{
				writer.WriteBool(true);
				ArrayUtil.BinaryEncode(work, writer);
			}
			else
			{
				writer.WriteBool(false);
			}
		}

		/// <summary>デコード(バイナリ列（主に通信用）)</summary>
		public virtual void BinaryDecode(ArrayUtil.Reader reader)
		{
			// Reads back in the same order that BinaryEncode writes.
			type = (Type)reader.ReadByte();
			mode = (AddMode)reader.ReadByte();
			time = reader.ReadSingle();
			interval = reader.ReadSingle();
			this.value = reader.ReadSingle();

			// ADDPOINT
			bool contains = reader.ReadBool();
			// When the flag is false, work keeps its current value rather than being reset.
			if (contains)
			{
				work = new Dictionary<string, object>();
				ArrayUtil.BinaryDecode(work, reader);
			}
		}
	}

	/// <summary>コールバック</summary>
	public enum EventType
	{
		/// <summary>
		/// Stages for one entry: PREPARE when a queued entry finds no match in Update or when Add
		/// refreshes an existing entry, BEGIN when it is registered, MAIN on each interval tick,
		/// EVERY on each frame, and END on removal.
		/// </summary>
		PREPARE = 0,
		BEGIN,
		MAIN,
		EVERY,
		END,
	}


	/// <summary>リクエスト受け付け判定</summary>
	public delegate bool RequestCallback(Param param);

	/// <summary>計算コールバック</summary>
	public delegate void CalcCallback(Type type, ref CalcParam calcParam);

	/// <summary>条件コールバック</summary>
	public delegate void EventCallback(EventType ev, Param param);


	/// <summary>
	/// Negative sender indexes for conditions that come from no attacking object. They are stored
	/// in Param.sender, so GetParam and RemoveAll match on them.
	/// </summary>
	public static int	SENDER_WEATHER			= -1;	// 天候からのバフ・デバフ
	public static int	SENDER_GUARDACTION		= -2;	// ジャスト・ガードからのバフ付与
	public static int	SENDER_LUCKABILITY		= -3;	// ラッキー系アビリティからのバフ付与
	/// <summary>
	/// Shares -3 with SENDER_LUCKABILITY, so RemoveAll(-3) removes conditions from both origins.
	/// </summary>
	public static int	SENDER_ITEM				= -3;	// アイテム使用からのバフ付与

	/// <summary>
	/// When true, Update still runs but with a zero delta, so timers stop while the per-frame
	/// events keep firing.
	/// </summary>
	private bool				m_Pause = false;
	private appObject			m_Owner;			// 自分
	/// <summary>
	/// Set from the owner by SetOwner. It is null when the owner is not a boss, which turns off
	/// every boss-only branch.
	/// </summary>
	private appCharaBoss		m_Boss;				// ボス
	private RequestCallback		m_RequestCallback;	// バフ・デバフ有効チェック
	private CalcCallback		m_CalcCallback;		// 値修正
	/// <summary>
	/// Receives each EventType stage with its Param, before the built-in handling for that stage.
	/// </summary>
	private EventCallback		m_EventCallback;	// 状態異常ダメージ値の修正
	/// <summary>
	/// Resolved lazily by GetCharaIcon; it stays null for owners that are not players.
	/// </summary>
	private appUIIngameCharaIcon	m_OwnerCharaIcon;	// このアイコンにバフを掛ける

	/// <summary>
	/// Conditions waiting for the next Update. Add only queues them, so a condition takes effect
	/// from the next Update on.
	/// </summary>
	private List<Param>								m_Requests		= new List<Param>();
	/// <summary>
	/// Active conditions per type. Lists stay in the dictionary even after they are emptied, so
	/// HasType checks the count and not just the key.
	/// </summary>
	private Dictionary<Type, List<Param>>			m_Params		= new Dictionary<Type, List<Param>>();
	/// <summary>
	/// Holds at most one looping effect per type, shared by all entries of that type. It is created
	/// in OnEvent_Begin and stopped in OnEvent_End when the last entry of the type goes;
	/// m_SecondEffects holds the second BERSERK aura the same way.
	/// </summary>
	private Dictionary<Type, sysEffect>				m_Effects		= new Dictionary<Type, sysEffect>();
	/// <summary>
	/// Channel ids of looping sounds per type, kept so that OnEvent_End can stop them.
	/// </summary>
	private Dictionary<Type, int>					m_LoopSEs		= new Dictionary<Type, int>();
	private Dictionary<Type, sysEffect>				m_SecondEffects	= new Dictionary<Type, sysEffect>();

	/// <summary></summary>
	public void Initialize(appObject owner)
	{
		// Resets the queue and the registrations without running OnEvent_End, so effects, sounds
		// and icons already shown are not torn down here; Clear does that.
		m_Pause = false;
		SetOwner(owner);
		m_Requests.Clear();
		m_Params.Clear();
	}

	/// <summary></summary>
	public void Release()
	{
		m_Requests.Clear();
		m_Params.Clear();
	}

	/// <summary></summary>
	public void Clear()
	{
		// Unlike Release, every registered entry goes through Remove, so OnEvent_End runs and
		// cleans up effects, sounds, icons and abilities.
		m_Requests.Clear();
		System.Collections.Generic.Dictionary<Type, List<Param>>.ValueCollection val = m_Params.Values;
		foreach (List<Param> list in val)
		{
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					// Remove takes the entry out of this list, so i-- keeps the loop at index 0
					// until the list is empty.
					Remove(list[i]);
					i--;
				}
			}
		}
		m_Params.Clear();
	}

	/// <summary></summary>
	public void Update(float deltaTime)
	{
		// Paused updates still register requests and run per-frame events, but no timer advances.
		if (m_Pause)
		{
			deltaTime = 0.0f;
		}

		// Requests are registered only while the owner is alive. The queue is cleared below either
		// way, so requests made while the owner is dead are dropped.
		if (!m_Owner.IsDead())
		{
			//===============================================
			// 加算リクエスト優先
			//===============================================
			for (int i = 0; i < m_Requests.Count; i++)
			{
				Param pre = m_Requests[i];

				// A rejected request is skipped here and then lost when the queue is cleared.
				if (OnEvent_Request(pre) == false)
				{
					continue;
				}

				// 既に登録されているバフ・デバフとかぶっているもの消す
				if (pre != null)
				{
					// 同じのをかけてくるヤツがいれば
					Param param = GetParam(pre.sender, pre.mode, pre.value, pre.type);
					// A registered match with the same sender and mode (or the same value for
					// ABILITY) is replaced. The new entry takes over the old one's total time, and
					// the old one is removed, firing OnEvent_End, before the new one is added.
					// With no match, PREPARE is raised instead.
					if (param != null)
					{
						// 継続時間は継続する
						pre.totalTime = param.totalTime;
						// 定期更新中なら
						if (pre.interval > 0.0f)
						{
							// 定期更新
							pre.elapsedTime = param.elapsedTime;
						}
						Remove(param);
					}
					else
					{
						OnEvent_Prepare(pre);
					}

					// 条件データ登録
					List<Param> list = null;
					// Creates the per-type list on first use. This is the only place m_Params
					// gains keys, and it runs before the tick loop below enumerates the
					// dictionary.
					if (!m_Params.TryGetValue(pre.type, out list))
					{
						list = new List<Param>();
						m_Params.Add(pre.type, list);
					}
					list.Add(pre);

					// Begin runs after the entry is in its list, so HasType and CalcValue inside
					// it already see the new entry.
					OnEvent_Begin(pre);
				}
			}
		}
		m_Requests.Clear();

		//===============================================
		// バフ・デバフ更新
		//===============================================
		foreach (KeyValuePair<Type, List<Param>> dat in m_Params)
		{
			List<Param> list = dat.Value;
			for (int i = 0; i < list.Count; i++)
			{
				Param param = list[i];

				if (param != null)
				{
					//===============================================
					// 削除する/しないの判定
					//===============================================
					bool isDel = false;

					//===============================================
					// 定期更新判定
					//===============================================
					bool isUpdate = true;
					// Example with interval 1: Begin set elapsedTime to 1, so the first Update
					// runs a main tick and drops elapsedTime to 0. After another second of deltas
					// it reaches 1 again and the next tick runs.
					if (param.interval > 0f)
					{	// 0以下は毎フレーム
						if (param.elapsedTime >= param.interval)
						{
							param.elapsedTime -= param.interval;
						}
						else
						{	// まだ定期更新しないよ
							isUpdate = false;
						}
					}

					//===============================================
					// メイン更新
					//===============================================
					if (isUpdate)
					{
						OnEvent_Main(param);
						// The condition callback is asked only on frames that ran a main tick.
						if (param.callback != null && !param.callback(param))
						{
							isDel = true;
						}
					}

					//===============================================
					// 毎フレーム更新
					//===============================================
					OnEvent_MainEvery(param);

					// 削除判定
					if (isDel || CheckRemove(param))
					{
						// The removal check comes before the timers advance. An entry added with
						// time 0 and interval 0 still gets one main tick and one per-frame call,
						// then is removed in the same Update. i-- makes up for Remove shifting the
						// later entries down.
						Remove(param);
						i--;
						continue;
					}

					param.frame++;
					param.totalTime		+= deltaTime;	// 経過時間
					param.elapsedTime	+= deltaTime;	// 算出タイミング用
					param.time			-= deltaTime;

					// time は time - interval でマイナスに行くし終了なので
					// 補正を入れておく
					if (param.time < 0)
					{
						// When time overshoots below zero, the overshoot is taken back from
						// totalTime and elapsedTime. Example: time 0.01 with delta 0.016 gives
						// time -0.006, and totalTime grows by 0.010 instead of 0.016.
						param.totalTime		+= param.time;
						param.elapsedTime	+= param.time;
					}
				}
			}
		}
	}

	/// <summary>デバフを解除</summary>
	public bool ClearDebuff()
	{
		// Returns true if any pending or registered entry was cleared. Registered entries are not
		// removed here; they get time 0, and CheckRemove drops them in later Updates.
		bool isClear = false;
		// その前に、予約で吹っ飛ばさなくてはならないものを吹っ飛ばす
		for (int i = 0; i < m_Requests.Count; i++)
		{
			Param pre = m_Requests[i];
			// Pending requests of ailment types, or with a negative value, are dropped outright
			// before they can be registered.
			if (pre.type == appCondition.Type.POISON						// 状態異常系
				|| pre.type == appCondition.Type.SHOCK
				|| pre.type == appCondition.Type.FREEZE
				|| pre.type == appCondition.Type.DIZZY
				|| pre.type == appCondition.Type.BURN
				|| pre.type == appCondition.Type.WITHER
				|| pre.type == appCondition.Type.PUNISHMENT
				|| pre.value < 0)											// +-で+が正。-が負（まあ、編集すれば自然にそうなるんだけどね）
			{
				isClear = true;
				m_Requests.RemoveAt(i);
				i--;
			}
		}

		// デバフをぜんぶ解除
		//===============================================
		// バフ・デバフ更新
		//===============================================
		foreach (KeyValuePair<Type, List<Param>> dat in m_Params)
		{
			if (dat.Key == appCondition.Type.POISON
				|| dat.Key == appCondition.Type.SHOCK
				|| dat.Key == appCondition.Type.FREEZE
				|| dat.Key == appCondition.Type.DIZZY
				|| dat.Key == appCondition.Type.BURN
				|| dat.Key == appCondition.Type.WITHER
				|| dat.Key == appCondition.Type.PUNISHMENT
				)
			{	// 状態異常系
				List<Param> list = dat.Value;
				for (int i = 0; i < list.Count; i++)
				{
					isClear = true;
					list[i].time = 0.0f;	// ここで設定しておくと次のフレームで削除される
				}
			}
			else
			{	// それ以外はvalueがマイナスのものだけ
				// Other types count as debuffs only when their value is negative, so a RATE entry
				// of 0.5, which lowers a stat, is not cleared.
				List<Param> list = dat.Value;
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].value < 0)
					{
						isClear = true;
						list[i].time = 0.0f;	// ここで設定しておくと次のフレームで削除される
					}
				}
			}
		}
		return isClear;
	}

	/// <summary>更新のオン/オフ</summary>
	public void SetPause(bool sw)
	{
		m_Pause = sw;
	}

	/// <summary>オーナーをセット</summary>
	public void SetOwner(appObject owner)
	{
		m_Owner = owner;
		// Must be called whenever the owner changes, since all boss-only behavior depends on
		// m_Boss.
		m_Boss = m_Owner as appCharaBoss;
	}

	/// <summary>バフ・デバフ有効チェック</summary>
	public void SetRequestCallback(RequestCallback callback)
	{
		this.m_RequestCallback = callback;
	}

	/// <summary>計算修正</summary>
	public void SetCalcCallback(CalcCallback callback)
	{
		this.m_CalcCallback = callback;
	}

	/// <summary>状態異常ダメージ値の修正</summary>
	public void SetEventCallback(EventCallback callback)
	{
		this.m_EventCallback = callback;
	}

	/// <summary>登録済みのバフ・デバフの削除</summary>
	public void Remove(Param param)
	{
		List<Param> list = null;
		// Does nothing, not even OnEvent_End, when the type has no list. The entry leaves the list
		// before OnEvent_End runs, so End's HasType check sees only the entries that remain.
		if (m_Params.TryGetValue(param.type, out list))
		{
			list.Remove(param);
			m_Params[param.type].Remove(param);
			OnEvent_End(param);
		}
	}

	/// <summary>登録済みのバフ・デバフの削除</summary>
	public void Remove(Type type)
	{
		List<Param> list = null;
		if (m_Params.TryGetValue(type, out list))
		{
			Param param = null;
			for (int i = 0; i < list.Count; i++)
			{
				param = list[i];
				// Each pass removes the current first entry and fires OnEvent_End, and i-- holds
				// the index at 0 until the list is empty. HasType turns false only on the last
				// one, so the shared effect is torn down once.
				m_Params[type].Remove(param);
				OnEvent_End(param);
				i--;
			}
			list.Clear();
		}
	}

	/// <summary>登録済みのバフ・デバフの削除</summary>
	public void RemoveAll(int senderIndex)
	{
		List<Param> list = null;
		foreach (KeyValuePair<Type, List<Param>> dat in m_Params)
		{
			// Matches are collected into a separate list first, so the type's list can be edited
			// while walking that list; each match gets OnEvent_End.
			list = dat.Value.FindAll((Param o) => o.sender == senderIndex);
			if (list != null && list.Count > 0)
			{
				for (int i = 0, m = list.Count; i < m; i++)
				{
					dat.Value.Remove(list[i]);
					OnEvent_End(list[i]);
				}
			}
		}
	}

	/// <summary>バフ・デバフを追加</summary>
	public void Add(appObjectElement sender, ParamInfo info)
	{
		// A null sender gives appObject.INDEX_INVALID, which POISON and BURN treat as having no
		// attacker.
		appObject owner = sender == null ? null : sender.GetOwner();
		int senderIndex = sender == null ? appObject.INDEX_INVALID : sender.GetIndex();	// 付与する相手にセット（受信待ちパターンはAddCondition_Localへへ）
		Add(senderIndex, info.mode, info.type, info.time, info.interval, info.value, info.work, false);

		// ボスで同期対象
		if (IsSync(sender, info) && m_Boss != null)
		{
			// After the local add, a boss's condition is also sent to the other players as a
			// ParamInfo, unless IsSync rules it out.
			appBattleEvent.instance.BossCondition(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, sender, info);
		}
	}

	/// <summary>バフ・デバフを追加</summary>
	public void Add(int sender, ParamInfo info)
	{
		Add(sender, info.mode, info.type, info.time, info.interval, info.value, info.work, false);
	}

	/// <summary>バフ・デバフを追加</summary>
	public void Add(int sender, AddMode mode, Type type, float time, float value)
	{
		Add(sender, mode, type, time, 0.0f, value, null, false);
	}

	/// <summary>バフ・デバフを追加</summary>
	public void Add(int sender, AddMode mode, Type type, float time, float interval, float value)
	{
		Add(sender, mode, type, time, interval, value, null, false);
	}

	/// <summary>バフ・デバフを追加</summary>
	public void Add(int sender, AddMode mode, Type type, float time, float interval, float value, IDictionary work)
	{
		Add(sender, mode, type, time, interval, value, work, false);
	}

	/// <summary>バフ・デバフを追加</summary>
	public void Add(int sender, AddMode mode, Type type, float time, float interval, float value, IDictionary work, bool isSync)
	{
		// 狂暴化以外の狂暴状態異常で狂暴になる
		if (m_Boss != null && !m_Boss.isAnger)
		{
			// A boss that is not angry reacts to PUNISHMENT: the damage_reaction action is
			// requested only when no PUNISHMENT entry is registered yet.
			if (type == Type.PUNISHMENT)
			{
				// 狂暴化
				if (!HasType(Type.PUNISHMENT))
				{
					m_Owner.RequestAction("damage_reaction");
				}
			}
		}
		// 全弱点出現は無条件で追加
		if(type == Type.WEAK_ALL && (value <= 0.0f))
		{
			// 初めて受けるときにデバフ量を修正する
			value = 10.0f;
		}

		// isValid marks the new value as an increase. In RATE mode this needs an absolute value of
		// at least 1, except for DAMAGE_CUT, which needs only 0 or more; other modes need a
		// positive value. Before this point, a WEAK_ALL value of zero or less has already been
		// raised to 10.
		bool isValid = false;
		if (mode == AddMode.RATE)
		{
			if (type == Type.DAMAGE_CUT)
			{	// ダメージカットは-1としか比較できない…
				isValid = false;
				if (value >= 0)
				{
					isValid = true;
				}
			}
			else if (UnityEngine.Mathf.Abs(value) >= 1.0f)
			{	// 値自体が1を超えていればON
				isValid = true;
			}	
		}
		else
		{	// デバフもある
			if (value > 0)
			{	// 値が正ならON
				isValid = true;
			}
		}

		// 重複不可は影響値の大きい方を採用する
		if (type == Type.ATK
		 || type == Type.MOVE
		 || type == Type.DAMAGE_CUT
		 || type == Type.DAMAGE_RATE
		 )
		{
			// ATK, MOVE, DAMAGE_CUT and DAMAGE_RATE keep one merged entry per type. Among existing
			// entries of the same mode, an increase keeps the larger value and a decrease the
			// smaller one. The longest time of any existing entry wins, whatever its mode.
			// Example: an existing ATK MULTIPLE 0.3 for 5 s plus a new 0.2 for 10 s queues 0.3 for
			// 10 s.
			List<Param> prev = GetParamList(type);
			if (prev != null)
			{
				int count = prev.Count;
				for (int i = 0; i < count; i++)
				{
					if (prev[i].mode == mode)
					{
						switch (type)
						{
						case Type.ATK:
						case Type.MOVE:
						case Type.DAMAGE_CUT:
						case Type.DAMAGE_RATE:
							if (
								(isValid && prev[i].value > value) ||
								(!isValid && prev[i].value < value)
								)
							{	// 値の大きい方の値を採用する
								value = prev[i].value;
							}
							break;
						default:
							break;
						}
					}
					// 時間は長い方
					if (prev[i].time > time)
					{
						time = prev[i].time;
					}
				}
			}
			// All entries of the type are removed now, firing OnEvent_End, and the type's filter
			// and its icon in all four icon categories are cleared. Requests already waiting in
			// m_Requests are not merged here.
			Remove(type);
			RemoveForceBuffFilter (type);
			RemoveForceBuffIcon(type);
			// リクエスト登録
			Param param = null;
			param				= new Param();
			param.sender		= sender;
			param.mode			= mode;
			param.type			= type;
			param.time			= time;
			param.interval		= interval;
			param.value			= value;
			param.atk			= 0;
			param.work			= work;
			param.isSync		= isSync;
			// The merged entry always goes through the queue. In Update it finds no match, so it
			// gets PREPARE and BEGIN as a new condition.
			m_Requests.Add(param);
			return;
		}

		// 登録済み確認
		Param pre = GetParam(sender, mode, value, type);

		// すでに同じものが登録されているか調べて、時間を更新
		if (pre != null)
		{
			// 登録済み確認
			if (OnEvent_Request(pre) == true)
			{
				// 時間だけ更新
				pre.time		= time;
				// An existing entry from the same sender and mode (or the same value for ABILITY)
				// is refreshed in place if the request callback accepts it. Time, interval, value
				// and work are replaced, totalTime and elapsedTime keep running, and BEGIN is not
				// raised again.
				pre.interval	= interval;
				pre.value		= value;
				pre.work		= work;
				// PREPARE runs again for the refreshed entry, and the icon is set again with the
				// new time.
				OnEvent_Prepare(pre);
                AddBuffIcon(pre);
			}
			// Accepted or not, an existing match never queues a new request.
			return;
		}

		// リクエスト登録
		pre = new Param();
		pre.sender		= sender;
		pre.mode		= mode;
		pre.type		= type;
		pre.time		= time;
		pre.interval	= interval;
		pre.value		= value;
		pre.atk			= 0;
		pre.work		= work;
		pre.isSync		= isSync;
		// Any other request is queued as a new entry and becomes active on the next Update.
		m_Requests.Add(pre);
	}

	/// <summary>ダメージ</summary>
	public void UpdateDamage(Type type, float value)
	{
		// Treats value as a pool to wear down: each entry of the type loses value, and entries
		// that reach 0 or below are removed. Example: 30 left and 50 damage gives -20, so it is
		// removed. Removals are collected into a separate list because Remove edits this one.
		List<Param> list = GetParamList(type);
		if (list != null)
		{
			List<Param> remve = new List<Param>();
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				list[i].value -= value;
				if (list[i].value <= 0)
				{
					remve.Add(list[i]);
				}
			}
			count = remve.Count;
			for (int i = 0; i < count; i++)
			{
				Remove(remve[i]);
			}
		}
	}

	/// <summary>１つでも同じ状態異常になっているか</summary>
	public bool HasType(Type type)
	{
		List<Param> list = null;
		if (m_Params.TryGetValue(type, out list))
		{
			return (list.Count > 0);
		}
		return false;
	}

	/// <summary>複数数候補になっているか</summary>
	private bool IsSameType(Type type)
	{
		// ABILITY is the only type whose entries GetParam tells apart by value. One sender can
		// therefore hold several ABILITY entries with different values at once, while re-adding
		// the same value refreshes the existing entry.
		if (type == appCondition.Type.ABILITY)
		{	// 生存回復アビリティ
			return true;
		}
		return false;
	}

	/// <summary>パラメータリスト取得</summary>
	public List<Param> GetParamList(Type type)
	{
		List<Param> list = null;
		if (m_Params.TryGetValue(type, out list))
		{
			return list;
		}
		return null;
	}

	/// <summary>パラメータ取得</summary>
	public Param GetParam(Type type)
	{
		List<Param> list = null;
		if (m_Params.TryGetValue(type, out list))
		{
			if (list.Count > 0)
			{
				// Returns only the first registered entry; any others of the type are ignored
				// here.
				return list[0];
			}
		}
		return null;
	}

	/// <summary></summary>
	public Param GetParam(int sender, AddMode mode, float value, Type type)
	{
		List<Param> list = null;
		if (m_Params.TryGetValue(type, out list))
		{
			int index = -1;
			// Other types match on sender and mode, so the same sender adding a different value in
			// the same mode refreshes its earlier entry.
			if (!IsSameType(type))
			{	// sender==accessoryIndex, mode==1以上のときの用
				index = list.FindIndex((Param p) => (p.sender == sender && p.mode == mode));
			}
			else
			{	// 生存回復をvalueで判断したいので（アビリティで生存回復が複数起動すると、２つ目の値に上書きされるため)
				index = list.FindIndex((Param p) => (p.sender == sender && p.value == value));
			}
			if (index != -1)
			{
				return list[index];
			}
		}
		return null;
	}

	/// <summary>消す条件の確認</summary>
	public bool CheckRemove(Param param)
	{
		switch (param.type)
		{
			// A boss keeps BERSERK regardless of time while it has a current action that is
			// neither appBossAction_Nut nor appBossAction_SerialNut. With no boss or no action,
			// the normal time test applies.
			case Type.BERSERK:		// 狂暴状態
				if (m_Boss != null)
				{
					// 指定アクション中以外は狂暴状態を維持する
					if (m_Boss.action != null)
					{
						if (!(    m_Boss.action.current is appBossAction_Nut
							||  m_Boss.action.current is appBossAction_SerialNut)
						)
						{
							return false;
						}
					}
				}
				break;
		}
		// A negative time always removes the entry. Exactly 0 removes it only when interval is 0,
		// so an interval entry at 0 stays until an Update with a non-zero delta pushes it below 0.
		if (param.time < 0
			|| (param.time == 0 && param.interval == 0)
			)
		{ // timeは0で存在しないのはないし、0になって一周してないのもない
			return true;
		}
		return false;
	}

	/// <summary></summary>
	public bool IsSync(appObjectElement sender, ParamInfo info)
	{
		// Only the local copy of an object sends its conditions. A boss sends every type except
		// RAVEN, BERSERK and DIZZY, a non-boss ally sends all types, and any other owner sends
		// none.
		if (m_Owner.isLocalObject == false)
		{	// 受信側でのみ発生するもの
			return false;
		}
		if (m_Boss != null)
		{
			switch (info.type)
			{
				case Type.RAVEN:
				case Type.BERSERK:
				case Type.DIZZY:
					return false;
				default:
					return true;
			}
		}
		else if (m_Owner.isAlly)
		{
			return true;
		}
		return false;
	}

	/// <summary>パラメータ計算</summary>
	public float CalcValue(Type type, float value)
	{
		// CalcParam is a struct, so Clear must run to set rate to 1 before entries are folded in.
		// Example: base 100 with one ATK MULTIPLE 0.2 gives 120. A result below 0 is clamped to 0.
		CalcParam calcParam = new CalcParam();
		calcParam.Clear();
		List<Param> list = null;
		if (m_Params.TryGetValue(type, out list))
		{
			for (int i = 0; i < list.Count; i++)
			{
				calcParam.Check(list[i]);
			}
		}
		if (m_CalcCallback != null)
		{
			// The calc callback runs after the registered entries are folded in and may add more
			// terms through the CalcParam methods.
			m_CalcCallback(type, ref calcParam);
		}
		if (calcParam.isValid)
		{
			value = calcParam.Get(value);
			if (value < 0)
			{
				value = 0;
			}
		}
		return value;
	}


	/// <summary>条件の値のうち最大値を取得</summary>
	public float GetValueMax(Type type)
	{
		List<Param> list = null;
		if (m_Params.TryGetValue(type, out list))
		{
			// Starts at 0, so negative values never become the maximum; a type with only negative
			// entries, or with no list at all, returns 0.
			float max = 0;
			for (int i = 0; i < list.Count; i++)
			{
				Param pr = list[i];
				if (pr.value > max)
				{
					max = pr.value;
				}
			}
			return max;
		}
		return 0;
	}
	/// <summary>DEF調整（防御力を増減させる）</summary>
	public float CalcDamageCut()
	{
		// Multiplies 1 - value over all DAMAGE_CUT entries, whatever their mode. Example: entries
		// of 0.2 and 0.5 give 0.8 * 0.5 = 0.4, and a single -0.3 gives 1.3. With no entries the
		// result is 1.
		float rate = 1.0f;

		List<Param> list = null;
		if (m_Params.TryGetValue(Type.DAMAGE_CUT, out list))
		{
			for (int i = 0; i < list.Count; i++)
			{
				rate *= (1.0f - list[i].value);
			}
		}
		return rate;
	}

	/// <summary>バフ・デバフ有効チェック</summary>
	private bool OnEvent_Request(Param param)
	{
		// Without a request callback, every request is accepted.
		if (m_RequestCallback != null)
		{
			if (!m_RequestCallback(param))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>バフ・デバフを発生させる前に</summary>
	private void OnEvent_Prepare(Param param)
	{
		if (m_EventCallback != null)
		{
			m_EventCallback(EventType.PREPARE, param);
		}
	}
	/// <summary>デバフが発生したとき</summary>
	private void OnEvent_Begin(Param param)
	{
		// Order: the BEGIN callback, then sound, icon and filter, then the type's effect, which is
		// stored in m_Effects at the end.
		if (m_EventCallback != null)
		{
			m_EventCallback(EventType.BEGIN, param);
		}

		PlaySE(param);

		// アイコン
		AddBuffIcon(param);
		AddBuffFilter(param);

		// Every new entry except BERSERK resets the owner's animation speed to 1.
		if (param.type != appCondition.Type.BERSERK)
		{	// 狂暴元が変わったとき速度が変わってるとは限らない
			m_Owner.SetAnimSpeed(1.0f);
		}

		sysEffect eff = null;
		switch (param.type)
		{
			//======================================================
			// バフ系
			//======================================================
			case Type.ATK:
				string effNameAtk = "eff_buff_attackdown";
				// The direction comes from all active ATK entries, including this one:
				// CalcValue(ATK, 1) of 1 or more picks the up effect. CreateLoopEffect swaps out
				// an existing effect that has a different name.
				if (CalcValue(param.type, 1.0f) >= 1.0f)
				{
					effNameAtk = "eff_buff_attackup";
				}
				CreateLoopEffect(param, ref eff, effNameAtk);
				break;

			case Type.DEF:
				break;

			case Type.MOVE:
				string effNameMove = "eff_buff_speeddown";
				if (CalcValue(param.type, 1.0f) >= 1.0f)
				{
					effNameMove = "eff_buff_speedup";
				}
				CreateLoopEffect(param, ref eff, effNameMove);
				break;

			case Type.CRT:
				break;

			case Type.GUARD_ACTION:
				// 素殴りガード
				string effNameGA = string.Empty;
				// Values 1, 2 and 3 select the guard effect for that level.
				if (param.value == 1)
				{
					effNameGA = "Eff_action_justguard_Lv1";
				}
				else if (param.value == 2)
				{
					effNameGA = "Eff_action_justguard_Lv2";
				}
				else if (param.value == 3)
				{
					effNameGA = "Eff_action_justguard_Lv3";
				}
				CreateLoopEffect(param, ref eff, effNameGA);
				break;

			case Type.WEAPON_LV_MAX:
				// Created only while the type has no effect yet, so repeated adds keep the first
				// one.
				if (!m_Effects.ContainsKey(param.type))
				{
					eff = appEffectFactory.Create("eff_buff_weaponmax", m_Owner.gameObject.transform, true, false);
				}
				break;

			case Type.ABILITY:
				// Each ABILITY entry adds the ability cast from its value, and OnEvent_End removes
				// it again for that entry alone.
				m_Owner.ability.Add((appAbility.Type)param.value);
				string effNameAbility = "eff_buff_attackup";
				CreateLoopEffect(param, ref eff, effNameAbility);
				break;

			case Type.RAVEN:
				string effNameRaven = "eff_buff_attackup";
				CreateLoopEffect(param, ref eff, effNameRaven);
				break;

			case Type.BERSERK:		// 狂暴
				// BERSERK setup reads m_Boss.bossElem, which requires the owner to be a boss.
				appBossElement element = m_Boss.bossElem;
				try
				{
					m_Effects.TryGetValue(param.type, out eff);
					string effNameBer = "Eff_boss_mark_ferocity";
					// An existing mark with a different name is stopped and dropped; one with the
					// same name is kept and not created again.
					if (eff != null && eff.name != effNameBer)
					{
						if (!eff.IsDead())
						{
							eff.Stop();
						}
						eff = null;
						m_Effects.Remove(param.type);
					}

					sysEffect eff1;
					m_SecondEffects.TryGetValue(param.type, out eff1);
					string effNameBerSecond = "Eff_boss_ferocity";
					// Owners shorter than 3 m by GetBodyHeight get the small aura variant.
					if (m_Owner.GetBodyHeight() < 3.0f)
					{	// 3m以下なら衝撃波を小さく表示
						effNameBerSecond = "Eff_boss_ferocity_S";
					}
					if (eff1 != null && eff1.name != effNameBerSecond)
					{
						if (!eff1.IsDead())
						{
							eff1.Stop();
						}
						eff1 = null;
						m_SecondEffects.Remove(param.type);
					}

					// The mark attaches to the b_head bone when it is found, else to the owner's
					// root.
					if (eff == null)
					{	// "狂暴"のエフェクトは頭に乗る

						Transform parent = m_Owner.gameObject.transform;
						GameObject obj = GameObjectUtil.FindChildAll(m_Owner.gameObject, "b_head");
						if (obj != null)
						{
							parent = obj.transform;
						}
						eff = appEffectFactory.Create(effNameBer, parent, true, false);
						Vector3 pos = Vector3.zero;
						if (element != null)
						{
							pos = element.BerserkEffectOffset;
						}
						// Offsets every child of the effect, not the effect root, by the boss
						// element's BerserkEffectOffset; the offset is zero when the element is
						// null.
						for (int i = 0, m = eff.transform.childCount; i < m; i++)
						{
							Transform t = eff.transform.GetChild(i);
							if (t != null)
							{
								t.transform.localPosition = pos;
							}
						}
					}
					else
					{
						// An existing mark is reused, so eff is cleared to stop the Add at the end
						// from inserting a duplicate key into m_Effects.
						eff = null;
					}

					// The aura goes on b_hip, else b_body, else the root, and is stored in
					// m_SecondEffects here rather than at the end.
					if (eff1 == null)
					{	// オーラのエフェクトは腰か胴体に乗る
						Transform parent = m_Owner.gameObject.transform;
						GameObject obj = null;
						// 腰か胴体か
						obj = GameObjectUtil.FindChildAll(m_Owner.gameObject, "b_hip");
						if (obj == null)
						{	// 腰じゃないなら胴体
							obj = GameObjectUtil.FindChildAll(m_Owner.gameObject, "b_body");
						}
						if (obj != null)
						{
							parent = obj.transform;
						}
						eff1 = appEffectFactory.Create(effNameBerSecond, parent, true, false);
						Vector3 pos = Vector3.zero;
						if (element != null)
						{
							pos = element.BerserkAuraEffectOffset;
						}
						for (int i = 0, m = eff1.transform.childCount; i < m; i++)
						{
							Transform t = eff1.transform.GetChild(i);
							if (t != null)
							{
								t.transform.localPosition = pos;
							}
						}
						m_SecondEffects.Add(param.type, eff1);
					}
					else
					{
						eff1 = null;
					}
				}
				catch (System.Exception e)
				{
					appDebugMenu.LogError(e.ToString());
				}
				break;

			case Type.WEAK_ALL:
				// 弱点の表示
				if (m_Boss != null)
				{
					// Shows all weak points; OnEvent_End calls ChangeWeak when the last WEAK_ALL
					// entry ends.
					m_Boss.ActiveAllWeakPoint();
				}
				break;

			//======================================================
			// デバフ系
			//======================================================
			case Type.DAMAGE_CUT:
				if (!m_Effects.ContainsKey(param.type))
				{
					string effNameDmPrev = "eff_buff_damagecut";
					// This entry's sign picks the effect only when no DAMAGE_CUT effect exists
					// yet.
					if (param.value < 0)
					{
						effNameDmPrev = "eff_buff_defencedown";
					}
					CreateLoopEffect(param, ref eff, effNameDmPrev);
				}
				break;
			case Type.DAMAGE_RATE:
				if (!m_Effects.ContainsKey(param.type))
				{
					string effNameDm = "eff_buff_damagecut";
					// For DAMAGE_RATE, a combined multiplier of 1 or more means more damage taken,
					// hence the defence-down effect.
					if (CalcValue(param.type, 1.0f) >= 1.0f)
					{
						effNameDm = "eff_buff_defencedown";
					}
					CreateLoopEffect(param, ref eff, effNameDm);
				}
				break;

			case Type.RECOVER_LIFE:
				// Created once per type; later entries share the same effect.
				if (!m_Effects.ContainsKey(param.type))
				{
					// 効果は常にかかる
					eff = appEffectFactory.Create("eff_buff_timeheal", m_Owner.gameObject.transform, true, false);
				}
				break;

			case Type.RECOVER_ANGER:
				if (!m_Effects.ContainsKey(param.type))
				{
					// 効果は常にかかる
					eff = appEffectFactory.Create("eff_buff_timeheal", m_Owner.gameObject.transform, true, false);
				}
				break;

			case Type.POISON:	// 猛毒
			{
				// Bosses get their own effect name for each ailment.
				string effName = "Eff_state_poison";
				bool isBoss = false;
				if (m_Boss != null)
				{
					isBoss = true;
					effName = "Eff_boss_state_poison";
				}
				CreateLoopEffect(param, ref eff, effName, isBoss);
				break;
			}

			case Type.SHOCK:	// 感電
				break;

			case Type.FREEZE:	// 氷結
			{
				string effName = "Eff_state_cold";
				bool isBoss = false;
				if (m_Boss != null)
				{
					isBoss = true;
					effName = "Eff_boss_state_cold";
				}
				CreateLoopEffect(param, ref eff, effName, isBoss);
				break;
			}

			case Type.DIZZY:	// 目眩
				// An entry with no time left does not touch the camera. Only a timed dizzy on a
				// boss closes the playable popup, pushes the dizzy camera and resets berserk;
				// OnEvent_End pops the camera again.
				if (param.time <= 0.0f)
				{	// CutInシーケンスから呼ばれるときはエフェクトが追加されるので、
					// 「本当に目眩を発生」するときだけカメラを固定する
					break;
				}
				if (m_Boss != null)
				{
					// ポップアップの削除、カメラ設定、狂暴状態のリセット
					m_Boss.GameMainView.ClosePlayablePopup();
					m_Boss.CameraPushDizzy();
					m_Boss.BerserkReset();
				}
				break;

			case Type.BURN:	// 炎傷
				{
					string effName = "Eff_state_burn";
					bool isBoss = false;
					if (m_Boss != null)
					{
						isBoss = true;
						effName = "Eff_boss_state_burn";
					}
					CreateLoopEffect(param, ref eff, effName, isBoss);
					break;
				}

			case Type.WITHER:	// 呪い
			{
				string effName = "Eff_state_wither";
				bool isBoss = false;
				if (m_Boss != null)
				{
					isBoss = true;
					effName = "Eff_boss_state_wither";
				}
				CreateLoopEffect(param, ref eff, effName, isBoss);
				break;
			}

			case Type.PUNISHMENT:	// 粛清
			{
				string effName = "Eff_state_panish";
				bool isBoss = false;
				if (m_Boss != null)
				{
					isBoss = true;
					effName = "Eff_boss_state_panish";
				}
				CreateLoopEffect(param, ref eff, effName, isBoss);
				break;
			}
		}

		// eff is null when no effect was made or an existing one was reused, so each type is added
		// to m_Effects at most once.
		if (eff != null)
		{
			m_Effects.Add(param.type, eff);
		}

		if (param.interval > 0.0f)
		{	// 0f以下はEVERYで呼ばれる
			// Setting elapsedTime to interval makes the first tick in Update after registration
			// run the main step at once.
			param.elapsedTime = param.interval;	// OFFにしても初手が発生しないようにする
		}
	}

	/// <summary>バフ・デバフ呼び出し</summary>
	private void OnEvent_Main(Param param)
	{
		if (m_EventCallback != null)
		{
			m_EventCallback(EventType.MAIN, param);
		}
		switch (param.type)
		{
			case Type.RECOVER_LIFE:	// 時間回復
				// FIX mode sends the fixed recovery kind and other modes the plain one, with value
				// as the amount on each tick.
				if (param.mode == AddMode.FIX)
				{
					m_Owner.SendRecover(appObject.RecoverType.LIFE_FIX, null, param.value);
				}
				else
				{
					m_Owner.SendRecover(appObject.RecoverType.LIFE, null, param.value);
				}
				break;

			case Type.RECOVER_ANGER:	// 時間回復
				if (param.mode == AddMode.FIX)
				{
					m_Owner.SendRecover(appObject.RecoverType.ANGER_FIX, null, param.value);
				}
				else
				{
					m_Owner.SendRecover(appObject.RecoverType.ANGER, null, param.value);
				}
				break;

			case Type.POISON:	// 猛毒
				// 受信行がダメージを飛ばすのでいらない
				if (!param.isSync)
				{
					// Damage is dealt locally only when the entry is not marked isSync. It carries
					// no attribute and no hit stop, and the attacker is the sender's owner when
					// the index resolves, else null.
					appAttackParam.Damage dmg = new appAttackParam.Damage(null);
					appObject attacker = null;
					dmg.attr			= appCommonParam.AttrType.NONE;
					dmg.kind			= appAttackParam.DamageKind.POISON;
					dmg.dmgSe			= appAttackParam.SeType.COND_POISON;		// ダメージ
					dmg.hitEffect		= appAttackParam.EffectType.COND_POISON;	// ヒット！
						dmg.hitStop			= 0;
						dmg.hitStopEn		= 0;
					if (param.sender != appObject.INDEX_INVALID)
					{
						appObjectElement element = appObjectUtil.FindElement(param.sender);
						if (element != null)
						{
							attacker = element.GetOwner();
						}
					}
					// Example: with VALUE_LIFE, a maximum life of 5000 and value 0.02, each tick
					// deals 100 damage; with interval 1 that is once a second. Other modes use atk
					// * value.
					if (param.mode == AddMode.VALUE_LIFE)
					{
						m_Owner.SendDamage(attacker, m_Owner.GetLifeMax() * param.value, dmg, m_Owner.GetBodyCenter(), Vector3.zero, appObject.DamageType.CONDITION);
					}
					else
					{
						m_Owner.SendDamage(attacker, param.atk * param.value, dmg, m_Owner.GetBodyCenter(), Vector3.zero, appObject.DamageType.CONDITION);
					}
				}
				break;

			case Type.SHOCK:	// 感電
				break;

			case Type.FREEZE:	// 氷結
				break;

			case Type.DIZZY:	// 目眩
				break;

			case Type.BURN:	// 炎傷
				// 受信行がダメージを飛ばすのでいらない
				if (!param.isSync)
				{
					appAttackParam.Damage dmg = new appAttackParam.Damage(null);
					appObject attacker = null;
						dmg.attr			= appCommonParam.AttrType.NONE;
						dmg.kind			= appAttackParam.DamageKind.BURN;
						dmg.dmgSe			= appAttackParam.SeType.COND_BURN;			// ダメージ
						dmg.hitEffect		= appAttackParam.EffectType.COND_BURN;		// ヒット！
						dmg.hitStop			= 0;
						dmg.hitStopEn		= 0;
					if (param.sender != appObject.INDEX_INVALID)
					{
						appObjectElement element = appObjectUtil.FindElement(param.sender);
						if (element != null)
						{
							attacker = element.GetOwner();
						}
					}
					if (param.mode == AddMode.VALUE_LIFE)
					{
						m_Owner.SendDamage(attacker, m_Owner.GetLifeMax() * param.value, dmg, m_Owner.GetBodyCenter(), Vector3.zero, appObject.DamageType.CONDITION);
					}
					else
					{
						m_Owner.SendDamage(attacker, param.atk * param.value, dmg, m_Owner.GetBodyCenter(), Vector3.zero, appObject.DamageType.CONDITION);
					}
				}
				break;

			case Type.WITHER:	// 呪い
				break;

			case Type.PUNISHMENT:	// 粛清
				break;

			// 天候（頭アイコンをビミョーに光らせるときしか用がない）
			case Type.WEATHER_RAIN:
				// Weather only refreshes its icon on each tick.
				AddBuffIcon(param);
				break;
		}
	}

	/// <summary>バフ・デバフ呼び出し</summary>
	private void OnEvent_MainEvery(Param param)
	{
		if (m_EventCallback != null)
		{
			m_EventCallback(EventType.EVERY, param);
		}
		switch (param.type)
		{
			//======================================================
			// バフ系
			//======================================================
			case Type.RECOVER_COND:	// 状態異常回復
				// Runs every frame while a RECOVER_COND entry is active, so ailments and negative
				// entries are cleared as they arrive. An entry with a positive value does not
				// clear itself.
				ClearDebuff();
				break;

			case Type.BERSERK:		// 狂暴化
				// 角度を修正
				if (m_Boss != null)
				{	// 角度+Y方向の向きに合わせる
					// Builds the rotation from the boss's battle pose, adding 180 degrees on Y
					// when flipped and subtracting the angle offset on Z. It is applied to both
					// berserk effects every frame.
					Vector3 rotate = Vector3.zero;
					if (m_Boss.BattleModeDispFlipHH)
					{	// 半回転してるフェース
						rotate.y += 180.0f;
					}
					rotate.z -= m_Boss.BattleModeAngleOffset;

					if (m_Effects.ContainsKey(Type.BERSERK))
					{
						if (m_Effects[Type.BERSERK] != null)
						{
							m_Effects[Type.BERSERK].SetRot(rotate);
						}
					}
					if (m_SecondEffects.ContainsKey(Type.BERSERK))
					{
						if (m_SecondEffects[Type.BERSERK] != null)
						{
							m_SecondEffects[Type.BERSERK].SetRot(rotate);
						}
					}
				}
				break;

			//======================================================
			// デバフ系
			//======================================================
			case Type.POISON:	// 猛毒
				{
					// 紫色
					float ct = param.totalTime % 2.0f / 2.0f;
					// Color pulse: ct runs from 0 to 1 over every 2 seconds of totalTime, and
					// sin(ct * pi) rises from 0 to 1 and back. Example: totalTime 1.0 gives ct 0.5
					// and t 1, the base plus the full added color; totalTime 2.0 returns to the
					// base.
					float t = Mathf.Sin(ct * 180.0f * Mathf.Deg2Rad);
					UnityEngine.Color col = sysHelper.Color(70, 0, 128) + sysHelper.Color(70, 0, 127) * t;
					m_Owner.SetShaderColor("_condition_color", col);
				}
				break;

			case Type.SHOCK:	// 感電
				{
					// 個別のダメージモーションはもってない…
					if (m_Owner.isChara)
					{
						appChara chara = m_Owner as appChara;
						if (chara.isHero || chara.isSummon)
						{
							// Heroes and summons are asked for the condition damage action on
							// every frame the entry lasts.
							m_Owner.RequestAction(appCharaAction.Type.CONDITION_DAMAGE, param.type);
						}
					}
				}
				break;

			case Type.FREEZE:	// 氷結
				{
					// 青色
					float ct = param.totalTime % 2.0f / 2.0f;
					float t = Mathf.Sin(ct * 180.0f * Mathf.Deg2Rad);
					UnityEngine.Color col = sysHelper.Color(0, 0, 80) + sysHelper.Color(0, 80, 80) * t;
					m_Owner.SetShaderColor("_condition_color", col);
				}
				break;

			case Type.DIZZY:	// 目眩
				{
					if (m_Owner.isChara)
					{
						appChara chara = m_Owner as appChara;
						if (chara.isHero || chara.isSummon)
						{
							m_Owner.RequestAction(appCharaAction.Type.CONDITION_DAMAGE, param.type);
						}
						else if (chara.isBoss)
						{
							// Bosses of type appCharaBossActGrp get the boss action enum; other
							// bosses get the chara action enum.
							if (chara as appCharaBossActGrp != null)
							{	// キャラクター登録を行ったボスは
								// appCharaBossActGrp : appCharaBoss : appChara <<--- !
								// Bossは何故かchara.isBoss=trueだからBossAction
								m_Owner.RequestAction(appBossAction.Type.CONDITION_DAMAGE, param.type);
							}
							else
							{
								m_Owner.RequestAction(appCharaAction.Type.CONDITION_DAMAGE, param.type);
							}
						}
					}
				}
				break;

			case Type.BURN:	// 炎
				{
					float ct = param.totalTime % 2.0f / 2.0f;
					float t = Mathf.Sin(ct * 180.0f * Mathf.Deg2Rad);
					// Same 2-second pulse as poison, with a red tint.
					UnityEngine.Color col = sysHelper.Color(80, 0, 0) + sysHelper.Color(60, 0, 0) * t;
					m_Owner.SetShaderColor("_condition_color", col);
				}
				break;

			case Type.WITHER:	// 呪い
				{
					float ct = param.totalTime % 2.0f / 2.0f;
					float t = Mathf.Sin(ct * 180.0f * Mathf.Deg2Rad);
					UnityEngine.Color col = sysHelper.Color(0, 80, 0) + sysHelper.Color(0, 60, 0) * t;
					m_Owner.SetShaderColor("_condition_color", col);
				}
				break;

			case Type.PUNISHMENT:	// 粛清
				{
					float ct = param.totalTime % 2.0f / 2.0f;
					float t = Mathf.Sin(ct * 180.0f * Mathf.Deg2Rad);
					UnityEngine.Color col = sysHelper.Color(80, 60, 0) + sysHelper.Color(60, 40, 0) * t;
					m_Owner.SetShaderColor("_condition_color", col);
				}
				break;
		}
	}

	/// <summary>バフ・デバフが除去されたとき</summary>
	private void OnEvent_End(Param param)
	{
		// The END callback runs for every entry, but the shared teardown below runs only when no
		// entry of the type is left.
		if (m_EventCallback != null)
		{
			m_EventCallback(EventType.END, param);
		}
		if (!HasType(param.type))
		{
			m_Owner.SetAnimSpeed(1.0f);
			// Stops the type's effect if it is still alive and always forgets it, so the next
			// BEGIN creates a fresh one.
			if (m_Effects.ContainsKey(param.type))
			{
				sysEffect eff = m_Effects[param.type];
				if (eff != null && !eff.IsDead())
				{
					eff.Stop();
				}
				m_Effects.Remove(param.type);
			}
			if (m_SecondEffects.ContainsKey(param.type))
			{
				sysEffect eff = m_SecondEffects[param.type];
				if (eff != null && !eff.IsDead())
				{
					eff.Stop();
				}
				m_SecondEffects.Remove(param.type);
			}
			bool isResetShaderParam = false;
			switch (param.type)
			{
				//======================================================
				// バフ系
				//======================================================
				case Type.WEAK_ALL:
					// 弱点判定を解除
					if (m_Boss != null)
					{
						m_Boss.ChangeWeak();
					}
					break;

				//======================================================
				// デバフ系
				//======================================================
				case Type.POISON:	// 猛毒
					isResetShaderParam = true;
					break;

				case Type.SHOCK:	// 感電
					break;

				case Type.FREEZE:	// 氷結
				{
					isResetShaderParam = true;
					// 解除エフェクト
					string effName = "Eff_state_cold_release";
					bool isBoss = false;
					if (m_Boss != null)
					{
						isBoss = true;
						effName = "Eff_boss_state_cold_release";
					}
					// The freeze release effect is created and not stored; on a boss it is raised
					// to half the body height.
					sysEffect eff = appEffectFactory.Create(effName, m_Owner.gameObject.transform, false, false);
					if (isBoss)
					{
						if (eff != null)
						{
							eff.SetOffset(0f, m_Owner.GetBodyHeight() * 0.5f, 0f);
						}
					}
					break;
				}

				case Type.DIZZY:	// 目眩
					if (m_Boss != null)
					{
						m_Boss.CameraPopDizzy();
					}
					break;

				case Type.BURN:	// 炎傷
					isResetShaderParam = true;
					break;

				case Type.WITHER:	// 呪い
					isResetShaderParam = true;
					break;

				case Type.PUNISHMENT:	// 粛清
					isResetShaderParam = true;
					break;
			}
			if (isResetShaderParam)
			{
				// Ailments that pulsed the shader color reset it to mid grey.
				m_Owner.SetShaderColor("_condition_color", sysHelper.Color(128, 128, 128));
			}

			// SE止める
			if (m_LoopSEs.ContainsKey(param.type))
			{
				int sse = m_LoopSEs[param.type];
				// -1 marks a sound that failed to start; stopping is skipped, but the key is still
				// removed.
				if (sse != -1)
				{
					appSoundManager.instance.StopChannelSE(sse);
				}
				m_LoopSEs.Remove(param.type);
			}

			// アイコンの削除
			RemoveBuffIcon(param);
			RemoveBuffFilter(param);

			switch (param.type)
			{
				case Type.BERSERK:
					appSoundManager.instance.PlaySE("bBerserkEnd");
					break;
				case Type.FREEZE:
					appSoundManager.instance.PlaySE("aColdBurst");
					break;
			}
		}

		switch (param.type)
		{
			// ABILITY cleanup runs for each removed entry, even when others of the type remain,
			// because each entry added its own ability. Failures are logged, not thrown.
			case appCondition.Type.ABILITY:
				try
				{
					m_Owner.ability.Remove((appAbility.Type)param.value);
				}
				catch (System.Exception e)
				{
					appDebugMenu.LogError(e.ToString());
				}
				break;
		}
		param.end = true;
	}

	/// <summary>アイコン対象がセット済みか確認する。無いかったらセットを試みる</summary>
	private bool GetCharaIcon ()
	{
		// Caches the button of the owner's team member on the first success. Owners that are not
		// appCharaPlayer, or have no member, get false on every call, and no icon or filter work
		// is done for them.
		if (m_OwnerCharaIcon == null) {
			appCharaPlayer player = m_Owner as appCharaPlayer;
			if (player == null) {
				return false;
			}

			appTeamPlayer.Member member = player.GetMember ();
			if (member == null) {
				return false;
			}

			m_OwnerCharaIcon = member.GetButton ();
		}

		return m_OwnerCharaIcon != null;
	}

	private void AddBuffFilter(appCondition.Param param)
	{
		if (!GetCharaIcon ()) {
			return;
		}

		// A clear color means the type has no filter.
		UnityEngine.Color color = this.GetFilterColor (param);
		if (color == UnityEngine.Color.clear)
		{	// フィルター色セットがないものは色替え無しなので
			return;
		}

		appUIIngameCharaIcon.BuffFilterParam filterParam = new appUIIngameCharaIcon.BuffFilterParam();
		// The filter key is the type name, so there is one filter per type, and RemoveBuffFilter
		// and RemoveForceBuffFilter clear it by that key.
		filterParam.Key				= param.type.ToString();
		filterParam.ProcTime		= 0.0f;
		filterParam.FilterColor		= color;

		// 粛清はアルファを更新しない
		if(param.type == Type.PUNISHMENT)
		{
			filterParam.IsUpdateAlpha = false;
		}



		m_OwnerCharaIcon.AddBuffFilterParam(filterParam);
	}
	
	private void RemoveBuffFilter(appCondition.Param param)
	{	// フィルター登録をparam.typeで消しているので
		// paramの時点で情報が揃わないことは過去無し
		if (!GetCharaIcon ()) {
			return;
		}

		m_OwnerCharaIcon.RemoveBuffFilterParam(param.type.ToString());	// AddBuffFilterInfoのKEYがparam.typeになっているので
	}

	private void RemoveForceBuffFilter(Type type)
	{	// 更新でRemoveBuffFilter()はtypeのみの引数で更新しているので
		// Type.〜のみの引数で処理を作り、強制削除用とした
		if (!GetCharaIcon ()) {
			return;
		}
		m_OwnerCharaIcon.RemoveBuffFilterParam(type.ToString());
	}
	
	private UnityEngine.Color GetFilterColor(Param param)
	{
		// Poison, freeze, burn and wither get the peak of their pulse color from
		// OnEvent_MainEvery, and punishment gets a fixed color. Every other type returns clear and
		// so gets no filter.
		UnityEngine.Color color = UnityEngine.Color.clear;
		switch (param.type)
		{
			case Type.LIFE:	// HP増減
				break;

			case Type.ATK:	// 攻撃力増減
					break;

			case Type.ATKSPEED:	// 攻撃速度増減
					break;

			case Type.DEF:	// 防御力増減
					break;

			case Type.HEAL:	// 回復力増減
					break;

			case Type.MOVE:	// 移動速度増減
					break;

			case Type.CRT:	// クリティカル確率増減
					break;

			case Type.JUMP:	// ジャンプ力増減
					break;

			case Type.ANM:	// モーション速度増減
					break;

			case Type.GUARD_ACTION:
					break;

			case Type.WEAPON_LV_MAX:
					break;

			case Type.ABILITY:	// アビリティ
					break;

			case Type.RAVEN:	// 鴉（カラス)
					break;

			case Type.BERSERK:	// 狂暴
					break;

			case Type.DAMAGE_CUT:	// ダメージカット
					break;

			case Type.IGNORE_DEF:	// 防御無視
					break;

			case Type.RECOVER_LIFE:	// 時間回復
					break;

			case Type.RECOVER_COND:	// 状態異常回復
					break;

			case Type.RECOVER_ANGER:	// 怒り回復
					break;

		case Type.DAMAGE_RATE:	// 被ダメージ増減
			break;

			case Type.POISON:	// 猛毒
					color = sysHelper.Color(70, 0, 128) + sysHelper.Color(70, 0, 127);
					break;

			case Type.SHOCK:	// 感電
					break;

			case Type.FREEZE:	// 氷結
					color = sysHelper.Color(0, 0, 80) + sysHelper.Color(0, 80, 80);
					break;

			case Type.DIZZY:	// 目眩
					break;

			case Type.BURN:	// 炎傷
					color = sysHelper.Color(80, 0, 0) + sysHelper.Color(60, 0, 0);
					break;

			case Type.WITHER:	// 呪い
					color = sysHelper.Color(0, 80, 0) + sysHelper.Color(0, 60, 0);
					break;

			case Type.PUNISHMENT:	// 粛清
					color = sysHelper.Color(0, 0, 0);
					break;

			case Type.WEATHER_RAIN:	// 大雨
					break;
			default:
				break;
		}
		return color;
	}
	
	
	/// <summary>アイコン追加</summary>
	private void AddBuffIcon(Param param)
	{
		if (!GetCharaIcon ()) {
			return;
		}

		// アイコンタイプ 
		appUIIngameCharaIcon.BuffType buffType = GetIconType(param);
		// Types mapped to MAX have no icon.
		if (buffType == appUIIngameCharaIcon.BuffType.MAX) {
			return;
		}

		// スプライト名
		string sprite = GetIconSpriteName(param);
		if (string.IsNullOrEmpty(sprite)) {	// スプライトなし == アイコン化しない です
			return;
		}

		// アビリティ持ってる時は表示しないように
		if (param.type == Type.WEATHER_RAIN && m_Owner.ability.HasType(appAbility.Type.ANTI_WEATHER_RAIN)) {
			return;
		}

		// The icon key is the type name, and the entry's remaining time is passed along with it.
		m_OwnerCharaIcon.SetBuff(param.type.ToString(), param.type, buffType, param.time, sprite);
	}

	/// <summary>アイコン除去</summary>
	private void RemoveBuffIcon(Param param)
	{
		if (!GetCharaIcon ()) {
			return;
		}

		// Removal needs only the category, not a sprite, so types with a category but no sprite
		// still call RemoveBuff.
		appUIIngameCharaIcon.BuffType buffType = GetIconType(param);
		if (buffType == appUIIngameCharaIcon.BuffType.MAX) {
			return;
		}
		m_OwnerCharaIcon.RemoveBuff(param.type.ToString(), buffType);
	}
	
	/// <summary>アイコン除去</summary>
	private void RemoveForceBuffIcon(Type type)
	{
			if (!GetCharaIcon ()) {
			return;
		}
		// このタイプであれば
		m_OwnerCharaIcon.RemoveBuff(type.ToString(), appUIIngameCharaIcon.BuffType.POSITIVE);
		m_OwnerCharaIcon.RemoveBuff(type.ToString(), appUIIngameCharaIcon.BuffType.NEGATIVE);
		m_OwnerCharaIcon.RemoveBuff(type.ToString(), appUIIngameCharaIcon.BuffType.WEATHER);
		m_OwnerCharaIcon.RemoveBuff(type.ToString(), appUIIngameCharaIcon.BuffType.ABILITY);
	}

	/// <summary>アイコン種別取得</summary>
	private appUIIngameCharaIcon.BuffType GetIconType(Param param)
	{
		// Starts at MAX, meaning no icon; HEAL, RAVEN, BERSERK and DIZZY keep that value.
		appUIIngameCharaIcon.BuffType type = appUIIngameCharaIcon.BuffType.MAX;
		switch (param.type)
		{
			case Type.LIFE:	// HP増減
					// Stat types go by isUp: positive for an increase, negative for a decrease.
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.ATK:	// 攻撃力増減
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.ATKSPEED:	// 攻撃速度増減
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.DEF:	// 防御力増減
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.HEAL:	// 回復力増減
					break;

			case Type.MOVE:	// 移動速度増減
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.CRT:	// クリティカル確率増減
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.JUMP:	// ジャンプ力増減
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.ANM:	// モーション速度増減
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.GUARD_ACTION:
					type = appUIIngameCharaIcon.BuffType.ABILITY;
					break;

			case Type.WEAPON_LV_MAX:
					type = appUIIngameCharaIcon.BuffType.ABILITY;
					break;

			case Type.ABILITY:	// アビリティ
					type = appUIIngameCharaIcon.BuffType.ABILITY;
					break;

			case Type.RAVEN:	// 鴉（カラス)
					break;

			case Type.BERSERK:	// 狂暴
					break;

			case Type.DAMAGE_CUT:	// ダメージカット
					// DAMAGE_CUT goes by sign: zero or more counts as positive.
					if (param.value >= 0)
					{
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.IGNORE_DEF:	// 防御無視
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.RECOVER_LIFE:	// 時間回復
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.RECOVER_COND:	// 状態異常回復
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.RECOVER_ANGER:	// 怒り回復
					if (param.isUp)
					{	// 値が正ならON
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					else
					{
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					break;

			case Type.DAMAGE_RATE:	// 被ダメージ増減
					if (param.isUp)
					{	// UPはいずれも向かい風なのでNEGATIVE
						type = appUIIngameCharaIcon.BuffType.NEGATIVE;
					}
					else
					{	// DOWNはいずれも追い風なのでPOSITIVE
						type = appUIIngameCharaIcon.BuffType.POSITIVE;
					}
					break;

		case Type.POISON:	// 猛毒
			type = appUIIngameCharaIcon.BuffType.NEGATIVE;
			break;

		case Type.SHOCK:	// 感電
			// Shock is shown in the weather category.
			type = appUIIngameCharaIcon.BuffType.WEATHER;
			break;

		case Type.FREEZE:	// 氷結
			type = appUIIngameCharaIcon.BuffType.NEGATIVE;
			break;

		case Type.DIZZY:	// 目眩
			break;

		case Type.BURN:	// 炎傷
			type = appUIIngameCharaIcon.BuffType.NEGATIVE;
			break;

		case Type.WITHER:	// 呪い
			type = appUIIngameCharaIcon.BuffType.NEGATIVE;
			break;

		case Type.PUNISHMENT:	// 粛清
			type = appUIIngameCharaIcon.BuffType.NEGATIVE;
			break;

		case Type.WEATHER_RAIN:	// 大雨
			type = appUIIngameCharaIcon.BuffType.WEATHER;
			break;

		default:
				break;
	}
		return type;
	}

	/// <summary>アイコン画像名取得</summary>
	private string GetIconSpriteName(Param param)
	{
		// An empty name means no icon, and AddBuffIcon returns early on it.
		string str = string.Empty;
		switch (param.type)
		{
			case Type.LIFE:	// HP増減
					break;

		case Type.ATK:	// 攻撃力増減
			if (param.isUp)
			{
				str = "state_abnormal_attack_up";
			}
			else
			{
				str = "state_abnormal_attack_down";
			}
			break;

		case Type.ATKSPEED:	// 攻撃速度増減
			if (param.isUp)
			{
				str = "state_abnormal_speed_up";
			}
			else
			{
				str = "state_abnormal_speed_down";
			}
			break;

		case Type.DEF:	// 防御力増減
			if (param.isUp)
			{
				str = "state_abnormal_defense_up";
			}
			else
			{
				str = "state_abnormal_defense_down";
			}
			break;

		case Type.HEAL:	// 回復力増減
					break;

		case Type.MOVE:	// 移動速度増減
			if (param.isUp)
			{
				str = "state_abnormal_speed_up";
			}
			else
			{
				str = "state_abnormal_speed_down";
			}
			break;

		case Type.CRT:	// クリティカル確率増減
					break;

		case Type.JUMP:	// ジャンプ力増減
					break;

		case Type.ANM:	// モーション速度増減
			if (param.isUp)
			{
				str = "state_abnormal_speed_up";
			}
			else
			{
				str = "state_abnormal_speed_down";
			}
			break;

		case Type.GUARD_ACTION:
			str = "state_abnormal_jg";
			break;

		case Type.WEAPON_LV_MAX:
			str = "state_abnormal_ss";
			break;

		case Type.ABILITY:	// アビリティ
			// アビリティは殺しか幸運殺しかだけ表示する
			if (appAbility.IsKillerAbility((appAbility.Type)param.value) || appAbility.IsLuckKillerAbility((appAbility.Type)param.value))
			{
				str = "state_abnormal_racekiller";
			}
			break;

		case Type.RAVEN:	// 鴉（カラス)
					break;

		case Type.BERSERK:	// 狂暴
					break;

		case Type.DAMAGE_CUT:	// ダメージカット
			if (param.value >= 0)
			{
				str = "state_abnormal_defense_up";	// 被ダメージ減少
			}
			else
			{
				str = "state_abnormal_defense_down";	// 被ダメージ増加
			}
			break;

		case Type.IGNORE_DEF:	// 防御無視
					break;

		case Type.RECOVER_LIFE:	// 時間回復
			str = "state_abnormal_regeneration";
			break;

		case Type.RECOVER_COND:	// 状態異常回復
					break;

		case Type.RECOVER_ANGER:	// 怒り回復
					break;

		case Type.DAMAGE_RATE:	// 被ダメージ増減
			if (param.isUp)
			{
				str = "state_abnormal_defense_down";	// 「ダメージ増加中」と「防御力低下」に相当
			}
			else
			{
				str = "state_abnormal_defense_up";	// 「ダメージカット中」と「防御力上昇」に相当
			}
			break;

		case Type.POISON:	// 猛毒
			str = "state_abnormal_Poison";
			break;

		case Type.SHOCK:	// 感電
			str = "state_abnormal_shock";
			break;

		case Type.FREEZE:	// 氷結
			str = "state_abnormal_cold";
			break;

		case Type.DIZZY:	// 目眩
					break;

		case Type.BURN:	// 炎傷
			str = "state_abnormal_burn";
			break;

		case Type.WITHER:	// 呪い
			str = "state_abnormal_wither";
			break;

		case Type.PUNISHMENT:	// 粛清
			str = "state_abnormal_punishment";
			break;

		case Type.WEATHER_RAIN:	// 大雨
			str = "state_abnormal_heavy";
			break;

		default:
				break;
	}
		return str;
	}

	/// <summary>バフ・デバフエフェクト</summary>
	private void CreateLoopEffect(Param param, ref sysEffect effect, string effectName)
	{
		// Overload without the boss flag.
		CreateLoopEffect(param, ref effect, effectName, false);
	}

	/// <summary>バフ・デバフエフェクト</summary>
	private void CreateLoopEffect(Param param, ref sysEffect effect, string effectName, bool isBoss)
	{
		try
		{
			// すでに出ているエフェクトが複数回の付与の時
			m_Effects.TryGetValue(param.type, out effect);
			// An effect already stored for the type under another name is stopped and dropped. One
			// with the same name is kept and effect is set to null, so the caller does not add it
			// to m_Effects again. Only a newly created effect comes back non-null.
			if (effect != null && effect.name != effectName)
			{
                if (!effect.IsDead())
                {
                    effect.Stop();
                }
                effect = null;
				m_Effects.Remove(param.type);
			}

			if (effect == null)
			{
				Transform parent = m_Owner.gameObject.transform;
				GameObject obj = null;
				// 腰か胴体か
				obj = GameObjectUtil.FindChildAll(m_Owner.gameObject, "b_hip");
				if (obj == null)
				{	// 腰じゃないなら胴体
					obj = GameObjectUtil.FindChildAll(m_Owner.gameObject, "b_body");
				}
				if (obj != null)
				{
					parent = obj.transform;
				}

				effect = appEffectFactory.Create(effectName, parent, true, false);
			}
			else
			{
				effect = null;
			}
		}
		catch (System.Exception e)
		{
			// Exceptions are logged, and effect keeps whatever it held when the exception was
			// thrown.
			appDebugMenu.LogError(e.ToString());
		}
	}

	/// <summary>状態異常SEを鳴らす</summary>
	protected void PlaySE(Param param)
	{
		// Sounds play only when the owner is on the default layer; a null owner plays nothing.
		bool defaultLayerMatrix	= (m_Owner != null ? m_Owner.IsDefaultLayer() : false);	// 隔離されていないときだけ
		switch (param.type)
		{
			//======================================================
			// バフ系
			//======================================================
			case Type.ATK:	// 攻撃力増減
				if (defaultLayerMatrix)
				{
					if (param.isUp)
					{	// 値が正ならON
						appSoundManager.instance.PlaySE("statusUp2");
					}
					else
					{
						appSoundManager.instance.PlaySE("statusDown2");
					}
				}
				break;

			case Type.ATKSPEED:	// 攻撃速度増減
				if (defaultLayerMatrix)
				{
					if (param.isUp)
					{	// 値が正ならON
						appSoundManager.instance.PlaySE("statusUp2");
					}
					else
					{
						appSoundManager.instance.PlaySE("statusDown2");
					}
				}
				break;

			case Type.DEF:	// 防御力増減
				if (defaultLayerMatrix)
				{
					if (param.isUp)
					{	// 値が正ならON
						appSoundManager.instance.PlaySE("statusUp2");
					}
					else
					{
						appSoundManager.instance.PlaySE("statusDown2");
					}
				}
				break;

			case Type.MOVE:	// 移動速度増減
				if (defaultLayerMatrix)
				{
					if (param.isUp)
					{	// 値が正ならON
						appSoundManager.instance.PlaySE("statusUp2");
					}
					else
					{
						appSoundManager.instance.PlaySE("statusDown2");
					}
				}
				break;

			case Type.CRT:	// クリティカル確率増減
				if (defaultLayerMatrix)
				{
					if (param.isUp)
					{	// 値が正ならON
						appSoundManager.instance.PlaySE("statusUp2");
					}
					else
					{
						appSoundManager.instance.PlaySE("statusDown2");
					}
				}
				break;

			case Type.JUMP:	// ジャンプ力増減
				if (defaultLayerMatrix)
				{
					if (param.isUp)
					{	// 値が正ならON
						appSoundManager.instance.PlaySE("statusUp2");
					}
					else
					{
						appSoundManager.instance.PlaySE("statusDown2");
					}
				}
				break;

			case Type.GUARD_ACTION:
				if (defaultLayerMatrix)
				{
					if (param.value == 1.0f)
					{
						// Guard action levels 1, 2 and 3 set the pitch to 1, 1.5 and 2.
						appSoundManager.instance.PlaySE("statusUp2", 1.0f, 1.0f);	// (SE,volume,pich)
					}
					else if (param.value == 2.0f)
					{
						appSoundManager.instance.PlaySE("statusUp2", 1.0f, 1.5f);	// (SE,volume,pich)
					}
					else if (param.value == 3.0f)
					{
						appSoundManager.instance.PlaySE("statusUp2", 1.0f, 2.0f);	// (SE,volume,pich)
					}
				}
				break;

			case Type.WEAPON_LV_MAX:
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("statusUp2");
				}
				break;

			case Type.ABILITY:	// アビリティ
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("statusUp2");
				}
				break;

			case Type.RAVEN:	// 鴉（カラス)
				if (defaultLayerMatrix)
				{
					// A looping sound starts once per type and is stopped in OnEvent_End. A failed
					// start (-1) is not stored, so the next entry of the type tries again.
					if (m_LoopSEs.ContainsKey(param.type))
					{
						break;
					}
					int sse = appSoundManager.instance.PlaySE("statusUp2", true);
					if (sse != -1)
					{
						m_LoopSEs.Add(param.type, sse);
					}
				}
				break;

			case Type.BERSERK:	// 狂暴
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("bBerserkStart");
				}
				break;

			case Type.DAMAGE_CUT:	// ダメージカット
				if (defaultLayerMatrix)
				{
					if (param.value >= 0)
					{	// 値が正ならON
						appSoundManager.instance.PlaySE("statusUp2");
					}
					else
					{
						appSoundManager.instance.PlaySE("statusDown2");
					}
				}
				break;

			case Type.DAMAGE_RATE:	// 被ダメージ増減
				if (defaultLayerMatrix)
				{
					if (param.isUp)
					{	// 値が正ならON
						// More damage taken counts as a loss, so the up and down sounds are
						// swapped compared with the other stats.
						appSoundManager.instance.PlaySE("statusDown2");
					}
					else
					{
						appSoundManager.instance.PlaySE("statusUp2");
					}
				}
				break;

			//======================================================
			// デバフ系
			//======================================================
			case Type.RECOVER_COND:	// 状態異常回復
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("recoverLife");
				}
				break;

			case Type.POISON:	// 猛毒
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("aPoison");
				}
				break;

			case Type.SHOCK:	// 感電
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("hitShock");
				}
				break;

			case Type.FREEZE:	// 氷結
				if (defaultLayerMatrix)
				{
					if (m_LoopSEs.ContainsKey(param.type))
					{
						break;
					}
					int sse = appSoundManager.instance.PlaySE("aCold", true);
					if (sse != -1)
					{
						m_LoopSEs.Add(param.type, sse);
					}
				}
				break;

			case Type.DIZZY:	// 目眩
				break;
			case Type.BURN:	// 炎傷
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("aBurn");
				}
				break;

			case Type.WITHER:	// 呪い
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("aWither");
				}
				break;

			case Type.PUNISHMENT:	// 粛清
				if (defaultLayerMatrix)
				{
					appSoundManager.instance.PlaySE("aPunish");
				}
				break;
		}
	}
}
