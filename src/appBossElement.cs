/*
 * Holds a boss's setup data and three gauges that rise toward thresholds: anger, berserk and
 * dizzy. Setup seeds each gauge's current value randomly within its configured initial range. The
 * Update methods, called repeatedly, raise anger and berserk by delta time and let dizzy decay,
 * while the damage methods raise berserk and dizzy in proportion to the share of life removed.
 * When a threshold is reached, request flags are set, and the owning appCharaBoss reads them
 * through the Is*Max and is*Requested members. WorkEncode and WorkDecode persist only the
 * configuration, including four StageCameraBossParam sets, and never the current gauge values or
 * flags.
 */
using UnityEngine;

/**
 * ボス要素
 */
public class appBossElement : appCharaElement {
	
	/// <summary>
	/// Persisted under "bossai" and exposed through bossAiText; nothing else in this class reads
	/// it.
	/// </summary>
	protected string m_BossAiText = string.Empty;

	// ラスボスであるか.
	protected bool m_IsFinalTargetBoss = true;

	/// <summary>
	/// Reached only through IsSyncActionRequested and SetSyncActionRequested; it is not persisted.
	/// </summary>
	protected bool m_IsSyncActionRequested;

	// -----------------------
	// UI
	// -----------------------

	// ライフゲージの本数のオーバーライド
	protected bool m_EnableLifeGaugeCount;
	/// <summary>
	/// Used as stored only while m_EnableLifeGaugeCount is true; otherwise the BossLifeGaugeCount
	/// getter overwrites it on every read.
	/// </summary>
	protected int m_BossLifeGaugeCount;



	// -----------------------
	// ボスウォール
	// -----------------------

	protected bool m_IsEnableBossWall = true;
	protected float m_BossWallOffsetX;

	// -----------------------
	// 特殊
	// -----------------------
	protected bool m_IgnoreGimmickFloor = true;

	// -----------------------
	// anger
	// -----------------------

	protected float m_AddAngerPerSec = 1f;
	/// <summary>
	/// Setup draws the starting m_AngerValue between this and m_AngerFirstMax.
	/// </summary>
	protected float m_AngerFirstMin;
	protected float m_AngerFirstMax;
	/// <summary>
	/// Threshold for IsAngerMax, and the value SetAngerValueActivate jumps to.
	/// </summary>
	protected float m_AngerMax = 100f;
	/// <summary>
	/// Set only by SetAngerValueActivate and cleared only by ResetAngerFlagOnly; not persisted.
	/// </summary>
	protected bool m_IsAngerRequested = false;
	protected bool m_IsEnableAnger = true;
	protected bool m_IsEnableBerserk = true;

	// -----------------------
	// berserk
	// -----------------------

	protected float m_BerserkValue;
	/// <summary>
	/// Setup and ResetBerserkValues draw m_BerserkValue between this and m_BerserkFirstMax.
	/// </summary>
	protected float m_BerserkFirstMin;
	protected float m_BerserkFirstMax;
	protected float m_AddBerserkPerSec = 1f;
	/// <summary>
	/// Multiplier on the life-percentage that AddBerserkValueOnDamage adds per hit.
	/// </summary>
	protected float m_AddBerserkValueOnDamage = 1f;
	protected float m_BerserkMax = 100f;
	/// <summary>
	/// Set by CheckValue or SetBerserkValueActivate and cleared only by ResetBerserkValues; while
	/// it is set, IsBerserkMax stays true even if the value falls.
	/// </summary>
	protected bool m_IsBerserkRequested = false;
	/// <summary>
	/// Also forces IsBerserkMax true; enabling it through SetSyncBerserkValueActivate fills the
	/// gauge.
	/// </summary>
	protected bool m_IsSyncBerserkRequested = false;
	protected Vector3 m_BerserkEffectOffset = Vector3.zero;
	protected Vector3 m_BerserkAuraEffectOffset = Vector3.zero;
	/// <summary>
	/// Cleared by ResetBerserkValues along with the other berserk flags.
	/// </summary>
	protected bool m_IsBerserkActionRequested = false;

	// -----------------------
	// dizzy
	// -----------------------

	protected float m_DizzyAddRate = 1.0f;
	/// <summary>
	/// Points lost per second in UpdateDizzyValue; it is not persisted, so it stays 0.1 unless a
	/// subclass changes it.
	/// </summary>
	protected float m_DizzyDecay = 0.1f;
	protected float m_DizzyValue;
	protected float m_DizzyFirstMin;
	/// <summary>
	/// With the field defaults, the random start (at most 90) stays below m_DizzyMax (120), so
	/// IsDizzyMax is false right after Setup.
	/// </summary>
	protected float m_DizzyFirstMax = 90f;
	protected float m_DizzyMax = 120f;
	// Dizzyループをする回数.
	protected float m_DizzyLoopCount = 3f;
	/// <summary>
	/// Set only by SetDizzyValueActivate and cleared only by ResetDizzyValue.
	/// </summary>
	protected bool m_IsDizzyRequested = false;

	// -----------------------
	// Camera param
	// -----------------------

	public class StageCameraBossParam {

		/// <summary>
		/// These constants are the values Reset restores and the fallbacks both Decode overloads
		/// use for missing keys.
		/// </summary>
		public const float DEFINE_OFFSET_X = 0.0f;
		public const float DEFINE_OFFSET_Y = 0.0f;
		public const float DEFINE_OFFSET_Z = 0.0f;
		public const float DEFINE_DISTANCE = 200f;
		public const float DEFINE_WAITTIME = 0.0f;
		public const float DEFINE_MOVETIME = 1.0f;
		public const float DEFINE_FOCUSTIME = 0.0f;

		/* 追加分のパラメータ */
		public bool IsDisable = true;							// 無効な設定.
		public Vector3 TargetOffset = new Vector3(0.0f, 0.0f, 0.0f);	// Y軸方向にどの位置を撮るか.
		public bool IsAbsolute;									// パラメータが絶対値で渡されているか.

		// 以下は StageCameraParam にも存在したが、集中線特殊演出用のパラメータも含んでいたため、重複しないよう新たにこちらで定義し直し.
		public float Distance = DEFINE_DISTANCE;				// どれくらい引くか.
		public float WaitTime;							// 待ち時間.
		public float MoveTime = DEFINE_MOVETIME;                    // 移動時間.
		public float FocusTime;							// くっつけて移動する時間.

		/// <summary>
		/// Reset assigns the same values as the field initializers, so a default instance is a
		/// disabled set with a distance of 200 and a move time of 1.
		/// </summary>
		public StageCameraBossParam()
        {
			Reset();
        }

		public StageCameraBossParam(
			bool isDisable,
			Vector3 targetOffset,
			bool isAbsolute,
			float distance,
			float waitTime,
			float moveTime,
			float focusTime)
        {
			IsDisable = isDisable;
			TargetOffset = targetOffset;
			IsAbsolute = isAbsolute;
			Distance = distance;
			WaitTime = waitTime;
			MoveTime = moveTime;
			FocusTime = focusTime;
        }

		public void Reset() {
			IsDisable = true;
			TargetOffset = new Vector3(DEFINE_OFFSET_X, DEFINE_OFFSET_Y, DEFINE_OFFSET_Z);
			IsAbsolute = false;
			Distance = DEFINE_DISTANCE;
			WaitTime = DEFINE_WAITTIME;
			MoveTime = DEFINE_MOVETIME;
			FocusTime = DEFINE_FOCUSTIME;
		}

		/// <summary>
		/// Takes every field from param; Vector3 is a struct, so TargetOffset is copied rather than
		/// shared, and a null param throws NullReferenceException.
		/// </summary>
		public void Copy(StageCameraBossParam param)
        {
			IsDisable = param.IsDisable;
			TargetOffset = param.TargetOffset;
			IsAbsolute = param.IsAbsolute;
			Distance = param.Distance;
			WaitTime = param.WaitTime;
			MoveTime = param.MoveTime;
			FocusTime = param.FocusTime;
        }


		/// <summary>
		/// Writes the offset as three separate floats under the same keys that both Decode
		/// overloads read.
		/// </summary>
		public sysJson Encode()
        {
			sysJson data = new sysJson(sysJson.Type.OBJECT);

			data.AddField("isDisable", IsDisable);

			data.AddField("offsetX", TargetOffset.x);
			data.AddField("offsetY", TargetOffset.y);
			data.AddField("offsetZ", TargetOffset.z);

			data.AddField("isAbsolute", IsAbsolute);

			data.AddField("distance", Distance);
			data.AddField("waitTime", WaitTime);
			data.AddField("moveTime", MoveTime);
			data.AddField("focusTime", FocusTime);

			return data;
        }

		/// <summary>
		/// A null json leaves every field untouched; otherwise each field is read with its constant
		/// as the fallback, so a partial object resets absent fields instead of keeping their
		/// current values.
		/// </summary>
		public void Decode(sysJson json)
        {
			if(json != null)
            {
				IsDisable = json.GetFieldBool("isDisable", true);

				// TargetOffset is a field, so its components can be assigned in place here.
				TargetOffset.x = json.GetFieldFloat("offsetX", DEFINE_OFFSET_X);
				TargetOffset.y = json.GetFieldFloat("offsetY", DEFINE_OFFSET_Y);
				TargetOffset.z = json.GetFieldFloat("offsetZ", DEFINE_OFFSET_Z);

				IsAbsolute = json.GetFieldBool("isAbsolute", false);

				Distance = json.GetFieldFloat("distance", DEFINE_DISTANCE);
				WaitTime = json.GetFieldFloat("waitTime", DEFINE_WAITTIME);
				MoveTime = json.GetFieldFloat("moveTime", DEFINE_MOVETIME);
				FocusTime = json.GetFieldFloat("focusTime", DEFINE_FOCUSTIME);
			}
        }

        /// <summary>
        /// Same keys and fallbacks as the sysJson overload; WorkDecode uses this form.
        /// </summary>
        public void Decode(System.Collections.IDictionary json)
        {
            if (json != null)
            {
                IsDisable = MiniJSONUtil.GetSafeBool(json, "isDisable", true);

                TargetOffset.x = MiniJSONUtil.GetSafeFloat(json, "offsetX", DEFINE_OFFSET_X);
                TargetOffset.y = MiniJSONUtil.GetSafeFloat(json, "offsetY", DEFINE_OFFSET_Y);
                TargetOffset.z = MiniJSONUtil.GetSafeFloat(json, "offsetZ", DEFINE_OFFSET_Z);

                IsAbsolute = MiniJSONUtil.GetSafeBool(json, "isAbsolute", false);

                Distance = MiniJSONUtil.GetSafeFloat(json, "distance", DEFINE_DISTANCE);
                WaitTime = MiniJSONUtil.GetSafeFloat(json, "waitTime", DEFINE_WAITTIME);
                MoveTime = MiniJSONUtil.GetSafeFloat(json, "moveTime", DEFINE_MOVETIME);
                FocusTime = MiniJSONUtil.GetSafeFloat(json, "focusTime", DEFINE_FOCUSTIME);
            }
        }
    }

	/// <summary>
	/// Four separate instances owned by this element; the property setters replace the reference,
	/// so a caller passing an instance shares it.
	/// </summary>
	StageCameraBossParam m_CameraParamFocus = new StageCameraBossParam();
	StageCameraBossParam m_CameraParamDizzy = new StageCameraBossParam();
	StageCameraBossParam m_CameraParamAnger = new StageCameraBossParam();
	StageCameraBossParam m_CameraParamBerserk = new StageCameraBossParam();

	/**
	 * コンストラクタ
	 */
	public
	appBossElement(appCharaParam.Data data) : base(data) {
		
	}

	public string bossAiText {
		get {
			return m_BossAiText;
		}
		set {
			m_BossAiText = value;
		}
	}

	public bool IsFinalTargetBoss {
		get {
			return m_IsFinalTargetBoss;
		}
		set {
			m_IsFinalTargetBoss = value;
		}
	}

	/// ライフゲージの本数を固定値で表示するか
	public bool EnableLifeGaugeCount {
		get {
			return m_EnableLifeGaugeCount;
		}
		set {
			m_EnableLifeGaugeCount = value;
		}
	}
	/// ライフゲージの本数がオーバーライドされているならそちらを、そうでないならエリア数から計算する
	public int BossLifeGaugeCount {
		// Computes the gauge count as the remaining areas, then caps the result, and this cap also
		// applies to an override; for example, with 5 areas and m_AreaInfo.index 2, the result is
		// 3 bars. The getter writes the field, so WorkEncode stores whatever value was last
		// computed or set.
		get {
			if (!EnableLifeGaugeCount) {
				// エリア数から算出
				int areaNum = m_StageSetting.GetAreaNum();
				m_BossLifeGaugeCount = areaNum-m_AreaInfo.index;	
			}

			// 最大値制限
			if (m_BossLifeGaugeCount > appUIBossGauge.GAUGE_MAX) {
				m_BossLifeGaugeCount = appUIBossGauge.GAUGE_MAX;
			}
			return m_BossLifeGaugeCount;
		}
		set {
			m_BossLifeGaugeCount = value;
		}
	}
	
	/// ボスのステージ端付近で出現するブロック積みを有効にするかどうか
	public bool IsEnableBossWall {
		get {
			return m_IsEnableBossWall;
		}
		set {
			m_IsEnableBossWall = value;
		}
	}
	/// ボスのステージ端付近で出現するブロック積みのオフセット
	public float BossWallOffsetX {
		get {
			return m_BossWallOffsetX;
		}
		set {
			m_BossWallOffsetX = value;
		}
	}
	/// <summary>
	/// ギミック床オブジェクトの強制消滅を無効にする
	/// </summary>
	public bool IgnoreGimmickFloor {
		get {
			return m_IgnoreGimmickFloor;
		}
		set {
			m_IgnoreGimmickFloor = value;
		}
	}
	/// 怒り初期最小値
	public float angerFirstMin {
		get {
			return m_AngerFirstMin;
		}
		set {
			m_AngerFirstMin = value;
		}
	}
	/// 怒り初期最大値
	public float angerFirstMax {
		get {
			return m_AngerFirstMax;
		}
		set {
			m_AngerFirstMax = value;
		}
	}
	/// 怒り最大値
	public float angerMax {
		get {
			return m_AngerMax;
		}
		set {
			m_AngerMax = value;
		}
	}
	/// 怒り有効リクエストフラグ
	public bool isAngerRequested {
		get {
			return m_IsAngerRequested;
		}
	}
	/// 怒りが有効であるかどうか
	public bool isEnableAnger {
		get {
			return m_IsEnableAnger;
		}
		set {
			m_IsEnableAnger = value;
		}
	}
	/// Berserk 有効か
	public bool isEnableBerserk {
		get {
			return m_IsEnableBerserk;
		}
		set {
			m_IsEnableBerserk = value;
		}
	}
	/// 暴走値現在値
	public float berserkValue {
		get {
			return m_BerserkValue;
		}
	}
	/// 暴走値初期最小値
	public float berserkFirstMin {
		get {
			return m_BerserkFirstMin;
		}
		set {
			m_BerserkFirstMin = value;
		}
	}
	/// 暴走値初期最大値
	public float berserkFirstMax {
		get {
			return m_BerserkFirstMax;
		}
		set {
			m_BerserkFirstMax = value;
		}
	}
	/// 暴走値加算値
	public float addBerserkPerSec {
		get {
			return m_AddBerserkPerSec;
		}
		set {
			m_AddBerserkPerSec = value;
		}
	}
	/// ダメージ時の暴走値加算値
	public float addBerserkValueOnDamage {
		get {
			return m_AddBerserkValueOnDamage;
		}
		set {
			m_AddBerserkValueOnDamage = value;
		}
	}
	/// 暴走値最大値
	public float berserkMax {
		get {
			return m_BerserkMax;
		}
		set {
			m_BerserkMax = value;
		}
	}
	/// 暴走値有効リクエストフラグ
	public bool isBerserkRequested {
		get {
			return m_IsBerserkRequested;
		}
	}
	/// 暴走値同期リクエストフラグ
	public bool isSyncBerserkRequested {
		get {
			return m_IsSyncBerserkRequested;
		}
	}
	/// Berserk エネミーエフェクトオフセット位置
	public Vector3 BerserkEffectOffset {
		get {
			return m_BerserkEffectOffset;
		}
		set {
			m_BerserkEffectOffset = value;
		}
	}
	/// Berserk オーラエネミーエフェクトオフセット位置
	public Vector3 BerserkAuraEffectOffset {
		get {
			return m_BerserkAuraEffectOffset;
		}
		set {
			m_BerserkAuraEffectOffset = value;
		}
	}

	public bool IsBerserkActionRequested {
		get {
			return m_IsBerserkActionRequested;
		}
		set {
			m_IsBerserkActionRequested = value;
		}
	}

	/// ダメージ蓄積値初期最小値
	public float dizzyFirstMin {
		get {
			return m_DizzyFirstMin;
		}
		set {
			m_DizzyFirstMin = value;
		}
	}
	/// ダメージ蓄積値初期最大値
	public float dizzyFirstMax {
		get {
			return m_DizzyFirstMax;
		}
		set {
			m_DizzyFirstMax = value;
		}
	}
	/// ダメージ蓄積値最大値
	public float dizzyMax {
		get {
			return m_DizzyMax;
		}
		set {
			m_DizzyMax = value;
		}
	}
	/// Dizzyループをする回数.
	public float dizzyLoopCount {
		get {
			return m_DizzyLoopCount;
		}
		set {
			m_DizzyLoopCount = value;
		}
	}
	/// ダメージ蓄積値有効リクエストフラグ
	public bool isDizzyRequested {
		get {
			return m_IsDizzyRequested;
		}
	}

	/// カメラ 注目
	public StageCameraBossParam CameraParamFocus {
		get {
			return m_CameraParamFocus;
		}
		set {
			m_CameraParamFocus = value;
		}
	}

	/// カメラ ダメージ蓄積値
	public StageCameraBossParam CameraParamDizzy {
		get {
			return m_CameraParamDizzy;
		}
		set {
			m_CameraParamDizzy = value;
		}
	}

	/// カメラ 本領
	public StageCameraBossParam CameraParamAnger {
		get {
			return m_CameraParamAnger;
		}
		set {
			m_CameraParamAnger = value;
		}
	}

	/// カメラ Berserk
	public StageCameraBossParam CameraParamBerserk {
		get {
			return m_CameraParamBerserk;
		}
		set {
			m_CameraParamBerserk = value;
		}
	}

	/// <summary>
	/// Plain accessor pair for m_IsSyncActionRequested; this class reads the flag nowhere else.
	/// </summary>
	public bool IsSyncActionRequested() {
		return m_IsSyncActionRequested;
	}

	public void SetSyncActionRequested(bool flag) {
		m_IsSyncActionRequested = flag;
	}

	/**
	 * 初期化
	 */
	public override void Initialize(
		string localGuid,
		appObjectLayer objectLayer,
		appObject.Side side,
		int lv,
		string id
	) {
		base.Initialize(
			localGuid,
			objectLayer,
			side,
			lv,
			id
		);

	}

	/**
	 * セットアップ
	 */
	public override void Setup(appStageSetting.AreaInfo areaInfo) {
		// The base runs first, then all three gauges are re-rolled, which discards any value set
		// before Setup, for example through SetAngerValueParam.
		base.Setup(areaInfo);

		m_AngerValue = Random.Range(m_AngerFirstMin, m_AngerFirstMax);
		m_BerserkValue = Random.Range(m_BerserkFirstMin, m_BerserkFirstMax);
		m_DizzyValue = Random.Range(m_DizzyFirstMin, m_DizzyFirstMax);
	}

	/**
	 * 解放
	 */
	public override void Release() {
		base.Release();
	}

	/**
	 * 転送
	 */
	public override appObject Instantiate(bool ctrl) {
		return base.Instantiate(ctrl);
	}

	/**
	 * 破棄
	 */
	public override void Destroy() {
		base.Destroy();
	}

	/**
	 * Work エンコード
	 */
	public override sysJson WorkEncode() {
		// Current gauge values and request flags are left out; only the configuration and the four
		// camera sets are written.
		sysJson ret = base.WorkEncode();
		ret.AddField("bossai", m_BossAiText);
		ret.AddField("isFinalTargetBoss", m_IsFinalTargetBoss);
		ret.AddField("enableLifeGaugeCount", m_EnableLifeGaugeCount);
		ret.AddField("bossLifeGaugeCount", m_BossLifeGaugeCount);
		ret.AddField("isEnableBossWall", m_IsEnableBossWall);
		ret.AddField("bossWallOffsetX", m_BossWallOffsetX);
		ret.AddField("ignoreGimmickFloor", m_IgnoreGimmickFloor);

		ret.AddField("isEnableAnger", m_IsEnableAnger);
		ret.AddField("angFirstMin", m_AngerFirstMin);
		ret.AddField("angFirstMax", m_AngerFirstMax);
		ret.AddField("angMax", m_AngerMax);

		ret.AddField("isEnableBerserk", m_IsEnableBerserk);
		ret.AddField("berserkFirstMin", m_BerserkFirstMin);
		ret.AddField("berserkFirstMax", m_BerserkFirstMax);
		ret.AddField("addBerserkPerSec", m_AddBerserkPerSec);
		ret.AddField("addBerserkValueOnDamage", m_AddBerserkValueOnDamage);
		ret.AddField("berserkMax", m_BerserkMax);
		ret.AddField("berserkEffectOffset", m_BerserkEffectOffset);
		ret.AddField("berserkAuraEffectOffset", m_BerserkAuraEffectOffset);

		ret.AddField("dizFirstMin", m_DizzyFirstMin);
		ret.AddField("dizFirstMax", m_DizzyFirstMax);
		ret.AddField("dizMax", m_DizzyMax);
		ret.AddField("dizLoopCount", m_DizzyLoopCount);

		ret.AddField("cameraParamFocus", m_CameraParamFocus.Encode());
		ret.AddField("cameraParamDizzy", m_CameraParamDizzy.Encode());
		ret.AddField("cameraParamAnger", m_CameraParamAnger.Encode());
		ret.AddField("cameraParamBerserk", m_CameraParamBerserk.Encode());

		return ret;
	}

	/**
	 * Work デコード
	 */
	public override void WorkDecode(System.Collections.IDictionary json) {
		// A null or empty dictionary returns before base.WorkDecode, so neither this class nor the
		// base changes anything.
		if (json == null || json.Count == 0) return;
		base.WorkDecode(json);
		m_BossAiText = MiniJSONUtil.GetSafeString(json, "bossai");
		m_IsFinalTargetBoss = MiniJSONUtil.GetSafeBool(json, "isFinalTargetBoss", true);
		m_EnableLifeGaugeCount = MiniJSONUtil.GetSafeBool(json, "enableLifeGaugeCount", false);
		m_BossLifeGaugeCount = MiniJSONUtil.GetSafeInt(json, "bossLifeGaugeCount", 0);
		m_IsEnableBossWall = MiniJSONUtil.GetSafeBool(json, "isEnableBossWall", true);
		m_BossWallOffsetX = MiniJSONUtil.GetSafeFloat(json, "bossWallOffsetX", 0);
		// A missing key yields false here, while the field starts as true before decoding.
		m_IgnoreGimmickFloor = MiniJSONUtil.GetSafeBool(json, "ignoreGimmickFloor", false);

		m_IsEnableAnger = MiniJSONUtil.GetSafeBool(json, "isEnableAnger", true);
		m_AngerFirstMin = MiniJSONUtil.GetSafeFloat(json, "angFirstMin");
		m_AngerFirstMax = MiniJSONUtil.GetSafeFloat(json, "angFirstMax");
		m_AngerMax = MiniJSONUtil.GetSafeFloat(json, "angMax");

		m_IsEnableBerserk = MiniJSONUtil.GetSafeBool(json, "isEnableBerserk", true);
		m_BerserkFirstMin = MiniJSONUtil.GetSafeFloat(json, "berserkFirstMin", 0.0f);
		m_BerserkFirstMax = MiniJSONUtil.GetSafeFloat(json, "berserkFirstMax", 0.0f);
		m_AddBerserkPerSec = MiniJSONUtil.GetSafeFloat(json, "addBerserkPerSec", 1.0f);
		m_AddBerserkValueOnDamage = MiniJSONUtil.GetSafeFloat(json, "addBerserkValueOnDamage", 1.0f);
		m_BerserkMax = MiniJSONUtil.GetSafeFloat(json, "berserkMax", 100.0f);
		m_BerserkEffectOffset = MiniJSONUtil.GetSafeVector3(json, "berserkEffectOffset", Vector3.zero);
		m_BerserkAuraEffectOffset = MiniJSONUtil.GetSafeVector3(json, "berserkAuraEffectOffset", Vector3.zero);

		m_DizzyFirstMin = MiniJSONUtil.GetSafeFloat(json, "dizFirstMin");
		m_DizzyFirstMax = MiniJSONUtil.GetSafeFloat(json, "dizFirstMax");
		m_DizzyMax = MiniJSONUtil.GetSafeFloat(json, "dizMax");
		m_DizzyLoopCount = MiniJSONUtil.GetSafeFloat(json, "dizLoopCount");
		// A missing, or an explicit, 0 loop count becomes 3, matching the field's initial value.
		if(m_DizzyLoopCount == 0) {
			m_DizzyLoopCount = 3f;
		}

		// Decode ignores null, so if no dictionary is returned for a key, that camera set keeps
		// its current values.
		m_CameraParamFocus.Decode(MiniJSONUtil.GetDictionary(json, "cameraParamFocus"));
		m_CameraParamDizzy.Decode(MiniJSONUtil.GetDictionary(json, "cameraParamDizzy"));
		m_CameraParamAnger.Decode(MiniJSONUtil.GetDictionary(json, "cameraParamAnger"));
		m_CameraParamBerserk.Decode(MiniJSONUtil.GetDictionary(json, "cameraParamBerserk"));
	}

	/**
	 * 攻撃判定カテゴリを取得する
	 */
	public override sysHitObject.Category GetHitCategoryAttack() {
		// The boss's attacks form the enemy attack category and, per GetHitMaskAttack, collide
		// only with player damage areas; its damage area, in turn, accepts only player attacks.
		return sysHitObject.Category.ENEMY_ATTACK;
	}

	/**
	 * 攻撃判定マスクを取得する
	 */
	public override sysHitObject.Category[] GetHitMaskAttack() {
		return new sysHitObject.Category[]{sysHitObject.Category.PLAYER_DAMAGE};
	}

	/**
	 * ダメージ判定カテゴリを取得する
	 */
	public override sysHitObject.Category GetHitCategoryDamage() {
		return sysHitObject.Category.ENEMY_DAMAGE;
	}

	/**
	 * ダメージ判定マスクを取得する
	 */
	public override sysHitObject.Category[] GetHitMaskDamage() {
		return new sysHitObject.Category[]{sysHitObject.Category.PLAYER_ATTACK};
	}

	/**
	 * 接触判定カテゴリを取得する
	 */
	public override sysHitObject.Category GetHitCategoryBody() {
		return sysHitObject.Category.ENEMY_BODY;
	}

	/**
	 * 総合レベル取得
	 */
	public override int GetTotalLevel() {
		// Quest data adds a boss level bonus: level 10 with GetBossAddLv 3 gives 13; without quest
		// data, the plain level is returned.
		if(appCommon.instance.battleInfo.questData != null) {
			return m_Level + appCommon.instance.battleInfo.questData.GetBossAddLv();
		}
		return m_Level;
	}

	/**
	 * クラスタイプを取得する
	 */
	public override System.Type GetClassType() {
		// Asks the data for its class type, passing appCharaBoss as the type to use when the data
		// names none.
		return m_Data.GetClassType(typeof(appCharaBoss));
	}

	// -----------------------
	// anger
	// -----------------------

	/**
	 * 怒り判定
	 */
	public override bool IsAngerMax() {
		// No upper clamp is applied anywhere in this class, so the anger value can exceed
		// m_AngerMax.
		return m_AngerValue >= m_AngerMax;
	}

	/// 暴走値最大判定
	public bool IsBerserkMax() {
		// Either request flag wins over the numeric comparison.
		if(m_IsBerserkRequested) return true;
		if(m_IsSyncBerserkRequested) return true;
		return (m_BerserkValue >= m_BerserkMax);
	}

	/// ダメージ蓄積値最大判定
	public bool IsDizzyMax() {
		return (m_DizzyValue >= m_DizzyMax);
	}

	/// 怒りパラメータ設定
	public void SetAngerValueParam(float init, float addPerSec, float max) {
		// Overwrites the current value and the rate directly; the request flag is not touched.
		m_AngerValue = init;
		m_AddAngerPerSec = addPerSec;
		m_AngerMax = max;
	}

	/// 怒りをリセットする
	public void ResetAngerValueOnly() {
		m_AngerValue = 0.0f;
	}

	/// 怒りのリセット
	public void ResetAngerFlagOnly() {
		m_IsAngerRequested = false;
	}

	/// 怒り：現在の値が設定値よりも大きければ書き換える
	public void SetAngerValueIfBigger(float val) {
		// Only raises the value, never lowers it.
		if(m_AngerValue < val)  {
			m_AngerValue = val;
		}
	}

	public void UpdateAngerValue() {
		// No anger accrues while the owner has a PUNISHMENT condition.
		if(m_Owner != null &&
		   m_Owner.condition != null &&
		   m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null) {
			//罰ゲーム実行中は増やさない
			return;
		}

		// 怒り値
		appCharaBoss boss = m_Owner as appCharaBoss;
		// Anger grows only when the owner is an appCharaBoss whose hasSyncAction is true, at
		// m_AddAngerPerSec per second with no clamp.
		if(boss) {
			if (boss.hasSyncAction) {
				m_AngerValue += sysTimerManager.DeltaTime * m_AddAngerPerSec;
			}
		}
	}

	/// 怒りを有効に設定
	public void SetAngerValueActivate() {
		// Idempotent: once requested, further calls do not refill the value until
		// ResetAngerFlagOnly runs.
		if( !m_IsAngerRequested ) {
			m_AngerValue = m_AngerMax;
			m_IsAngerRequested = true;
		}
	}

	/// 暴走値のリセット
	public void ResetBerserkValues() {
		// Re-rolls the value like Setup does and clears all three berserk flags.
		m_BerserkValue = Random.Range(m_BerserkFirstMin, m_BerserkFirstMax);
		m_IsBerserkRequested = false;
		m_IsSyncBerserkRequested = false;
		m_IsBerserkActionRequested = false;
	}

	/// 暴走値：現在の値が設定値よりも大きければ書き換える
	public void SetBerserkValueIfBigger(float val) {
		if(m_BerserkValue < val)  {
			m_BerserkValue = val;
		}
	}

	public void UpdateBerserkValue() {
		if(m_Owner != null &&
		   m_Owner.condition != null &&
		   m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null) {
			//罰ゲーム実行中は増やさない
			return;
		}

		appCharaBoss boss = m_Owner as appCharaBoss;
		if( boss ) {
			// The gauge is held still while the BERSERK condition is active; CheckValue then
			// raises the request flag once the value reaches the maximum.
			if( !boss.condition.HasType(appCondition.Type.BERSERK) ) {
				m_BerserkValue += sysTimerManager.DeltaTime * m_AddBerserkPerSec;
				CheckValue();
			}
		}
	}

	/// ダメージ時の暴走値の加減算
	public void AddBerserkValueOnDamage(float damage, bool isWeak) {
		if(m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null) {
			//罰ゲーム実行中は増やさない
			return;
		}

		appCharaBoss boss = m_Owner as appCharaBoss;
		// Damage counts only for a real boss that is not angry, not OPTION_NOT_BOSS, and not in
		// DIZZY or BERSERK.
		if( boss != null &&
			!boss.isAnger &&
			!IsOption(appObjectElement.OPTION_NOT_BOSS) &&
			!boss.condition.HasType(appCondition.Type.DIZZY) &&
			!boss.condition.HasType(appCondition.Type.BERSERK) ) {
			float rate = 1.0f;
            // The team count is floored at 1 before the life rate is looked up.
            int bossTeam = 1;
            if (appTeamManager.instance != null)
            {
                if (appTeamManager.instance.GetTeamNum() > 1)
                {
                    bossTeam = appTeamManager.instance.GetTeamNum();
                }
            }
            rate = appCommon.GetBossLifeRate(bossTeam);

			// Converts damage to a percentage of the rate-scaled life: damage 500, GetLifeMax
			// 10000, rate 1 and multiplier 1 add 5; with rate 2, the life divisor halves and the
			// same hit adds 10.
			float add = damage / (GetLifeMax() / rate) * 100.0f * m_AddBerserkValueOnDamage;
			m_BerserkValue += add;
			CheckValue();
		}
	}

	/// 暴走値を有効に設定
	public void SetBerserkValueActivate() {
		if( !m_IsBerserkRequested ) {
			m_BerserkValue = m_BerserkMax;
			m_IsBerserkRequested = true;
		}
	}

	/// 暴走値を同期中に設定
	public void SetSyncBerserkValueActivate( bool flag ) {
		// Acts only on a change; turning the flag off does not clear m_IsBerserkRequested or reset
		// the value.
		if( m_IsSyncBerserkRequested != flag ) {
			m_IsSyncBerserkRequested = flag;
			
			if( m_IsSyncBerserkRequested ) {
				SetBerserkValueActivate();
			}
		}
	}

	/// 暴走値チェック
	void CheckValue() {
		// Clamps at 0 but not at the maximum; it can only set the request flag, never clear it.
		if( m_BerserkValue < 0.0f ) {
			m_BerserkValue = 0.0f;
		}

		if( m_BerserkValue >= m_BerserkMax ) {
			m_IsBerserkRequested = true;
		}
	}

	/// ダメージ蓄積初期値設定
	public void SetDizzyValueParam(float init, float max) {
		m_DizzyValue = init;
		m_DizzyMax = max;
	}

	/// ダメージ蓄積リセット
	public void ResetDizzyValue() {
		m_DizzyValue = 0.0f;
		m_IsDizzyRequested = false;
	}

	/// ダメージ蓄積現在値の更新
	public void UpdateDizzyValue() {
		// Decays only while below the maximum, so a gauge at or above the maximum stays there
		// until it is reset; at 0.1 per second, one minute removes 6 points.
		if( m_DizzyValue < m_DizzyMax ) {
			m_DizzyValue -= sysTimerManager.DeltaTime * m_DizzyDecay;
			if( m_DizzyValue < 0.0f ) {
				m_DizzyValue = 0.0f;
			}
		}
	}

	/// ダメージ蓄積をアクティベート
	public void SetDizzyValueActivate() {
		if(!IsOption(appObjectElement.OPTION_NOT_BOSS)) {
			// Setting it 10 above the maximum keeps IsDizzyMax true and stops UpdateDizzyValue
			// from decaying it.
			m_DizzyValue = (m_DizzyMax + 10.0f);
			m_IsDizzyRequested = true;
		}
	}
	/// <summary>
	/// Dizzy may accrue only for a real boss that is not angry, not OPTION_NOT_BOSS and not already
	/// DIZZY.
	/// </summary>
	private bool isDizziableBoss() {
		// ダメージ蓄積値を加算してよいか？
		appCharaBoss boss = m_Owner as appCharaBoss;
		return  (boss != null &&
				 !boss.isAnger &&
				 !IsOption(appObjectElement.OPTION_NOT_BOSS) &&
				 !boss.condition.HasType(appCondition.Type.DIZZY)
				 );
	}
	/// ダメージ蓄積現在値の加算（攻撃が当たったら）
	public void AddDizzyValue(float damage, bool isWeak) {
		// The rate is computed before the eligibility check, and hits that are not weak count
		// half: damage 1000, GetLifeMax 10000 and rate 1 on a normal hit add 1000/10000*0.5*100 =
		// 5 points, with no clamp at the maximum.
		float rate = appCommon.GetBossLifeRate(appTeamManager.instance.GetTeamNum());
		if(isWeak==false){
			rate*=0.5f;//弱点以外の場合、ダメージを半分でカウント
		}
		if(isDizziableBoss()) {
			m_DizzyValue += damage / GetLifeMax() * rate * 100.0f;
		}
	}

	/// ダメージ蓄積値現在値を0にリセット（別用途：手動リセット）
	public void SetDizzyValue0() {
		m_DizzyValue = 0;
	}

	/// ダメージ蓄積値現在値を半分加算（別用途：手動追加）
	public void AddDizzyValueHalf() {
		// Adds half the maximum, so two calls from 0 reach the maximum exactly.
		if(isDizziableBoss()) {
			m_DizzyValue += m_DizzyMax * 0.5f;
		}
	}

	/// ダメージ蓄積値現在値を最大値に設定（別用途：手動最大値）
	public void SetDizzyValueFull() {
		// Uses the same +10 margin as SetDizzyValueActivate, but does not set m_IsDizzyRequested.
		if(isDizziableBoss()) {
			m_DizzyValue = (m_DizzyMax + 10.0f);
		}
	}
}
