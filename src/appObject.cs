/*
 * Runs one persistent in-game object on top of an appObjectElement, which holds its position,
 * life, options and data, so most getters and setters here pass straight through to m_ElementBase.
 * Initialize(element) registers the init, load, setup and idle states and resets to init. Until
 * StateSetup_End sets m_Valid, Update only advances that state machine. After that, each frame
 * runs conditions, slow and hit-stop timers, attack hits, the queued damage and recovery messages,
 * gambit AI, the action controller and the movement step. Within that step, CalcMove builds a
 * displacement and CheckHit resolves it against walls and floors. LateUpdate then plays animation,
 * writes the transform, moves hit volumes, runs colour flushes and follows the UI. Damage and
 * healing are never applied on arrival: senders enqueue DamageMessage or RecoverMessage objects,
 * UpdateDamage consumes them, and death moves from a reserved stage to the dead stage across
 * frames.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// ゲーム中オブジェクトの共通処理
///   ここでのオブジェクトとは、
///     キャラクタ
///     ギミック
///     ステージ
///     エフェクト
///   等の常設オブジェクトを指します
///   テンポラリーなプロジェクタイルやダメージ数等は担当になりません
/// </summary>
[AddComponentMenu("Scripts/Objects/Common/appObject")]
public class appObject : sysMonoBehaviour
{
    /// <summary>
    /// 依存関係
    /// </summary>
    /// <remarks>
    /// パブリック変数
    /// </remarks>
    public static float	ACCEL_MAX    = 2.0f;
    /// <summary>
    /// Default downward acceleration per second squared. GetGravity returns it whenever no
    /// per-object override is set. CalcMove multiplies it by the scaled frame time, and doubles
    /// that again in rain or while withered.
    /// </summary>
    public static float	GRAVITY     = -49.0f;
    /// <summary>
    /// Default brake factor for horizontal motion. CalcMove turns it into a resistance of speed ×
    /// (1 − break) × 60 per second, so at 60 frames per second each frame removes 80 percent of the
    /// starting speed when the factor is 0.2.
    /// </summary>
    public static float MOVE_BREAK  = 0.2f;
    /// <summary>
    /// Sentinel index value of −1, for code that needs to mark an index as unset.
    /// </summary>
    public static int   INDEX_INVALID = -1;
    /// <summary>
    /// Global multiplier applied in OnDamageImpl to every computed hit before OnDamageReaction sees
    /// it; at 1.0 damage passes through unchanged.
    /// </summary>
    public static float DAMAGE_RATE =  1.0f;
    /// <summary>
    /// Global multiplier applied in OnRecoverImpl to every recovery tick before OnRecoverReaction
    /// and OnRecoverLife use it.
    /// </summary>
    public static float RECOVER_RATE = 1.0f;

    /// <summary>
    /// Seconds of invincibility that OnDamageReaction grants after any hit with positive damage.
    /// While that time runs, SendDamage refuses new damage messages.
    /// </summary>
    public static float INVIN_TIME = 0.1f;

    /// <summary>
    /// 攻撃ＩＤ
    /// </summary>
    public static string ATTACKID               = "default";
    /// <summary>
    /// Fixed attack identifier strings. Each is a plain key for attack lookups such as the attackId
    /// passed to SetupAttackCount.
    /// </summary>
    public static string ATTACKID_JUMP          = "jumpatk";
    public static string ATTACKID_CHARGE        = "charge";
    public static string ATTACKID_CRITICAL      = "critical";
    public static string ATTACKID_ANGER         = "anger";
    public static string ATTACKID_GUARD_COUNTER = "guard_counter";
    public static string ATTACKID_BACKSTEP      = "backstep";

    /// <summary>
    /// ロード依存関係
    /// </summary>
    protected sysAssetLoader.RequestInfo       m_LoadRequest = null;
    /// <summary>
    /// Asset request scoped to this object. SetupSound pulls AudioClips from it and skips all voice
    /// setup when it is null; StateSetup_End drops the reference once setup is done, and
    /// m_LoadRequest stays behind for later prefab loads.
    /// </summary>
    protected sysAssetLoader.ObjectRequestInfo m_ObjectRequest = null;
    /// <summary>
    /// Loaded asset reference kept only until setup completes; both StateSetup_End and Release set
    /// it back to null.
    /// </summary>
    protected Object                           m_LoadObject = null;
    /// <summary>
    /// Flag that this class sets to false at construction and never changes.
    /// </summary>
    protected bool                             m_NoData = false;

    /// <summary>
    /// Both NODATA_ properties return an empty string here; subclasses can override them to supply
    /// names.
    /// </summary>
    public virtual string NODATA_FILE   { get{ return string.Empty; } }
    public virtual string NODATA_OBJECT { get{ return string.Empty; } }

    /// <summary>
    /// False until StateSetup_End completes. While it is false, Update only steps the state machine
    /// and LateUpdate returns at once, so no movement, AI or damage runs during loading.
    /// </summary>
    public virtual bool isValid { get{ return m_Valid; } }
    /// <summary>
    /// True unless the element carries OPTION_HIDE. A hidden object gets no gravity, drops, gambit
    /// or action requests, and LateUpdate only repositions its transform.
    /// </summary>
    public virtual bool isEnableDisp{ get{ return !m_ElementBase.IsOption( appObjectElement.OPTION_HIDE ); } }
    /// <summary>
    /// Returns null here; subclasses that carry a value list override it.
    /// </summary>
    public virtual sysValueList valueList { get{ return null; } }
    /// <summary>
    /// Element backing this object; assigned in Initialize and read by nearly every member below.
    /// </summary>
    public appObjectElement elementBase { get{ return m_ElementBase; } }
    /// <summary>
    /// 描画系依存関係
    /// </summary>
    protected GameObject  m_Model = null;
    /// <summary>
    /// Transform cached in Awake so that LateUpdateTransform does not query it every frame.
    /// </summary>
    protected Transform   m_Transform = null;

    /// <summary>
    /// Index of the model currently shown. SetupModel sets it to 0, and ChangeDeadModel sets it to
    /// −1 so that a later ChangeModel to any index, 0 included, is not skipped as "already shown".
    /// </summary>
    protected int         m_DrawModelNum = 0;
    /// <summary>
    /// Child object actually rendered. SetupModel falls back to the whole m_Model when the asset
    /// lists no model names. _SetDisp, SetupMaterial and the shader calls act on this object.
    /// </summary>
    protected GameObject  m_DrawModel = null;
    /// <summary>
    /// Direct children of m_Model, captured by SetupModel only when the asset lists model names;
    /// ChangeModel and ChangeDeadModel switch between them by object name.
    /// </summary>
    protected GameObject[]m_DrawModels = null;
    /// <summary>
    /// Z value used only for drawing. LateUpdateTransform and GetDrawOffset use it in place of the
    /// element's own z. SetupDrawDepth fills it from the element only while it is still exactly 0.
    /// </summary>
    protected float       m_DrawDepth = 0.0f;

    /// <summary>
    /// 静的依存関係
    /// </summary>
    protected appObjectElement m_ElementBase = null;

    /// <summary>
    /// Lifecycle state machine. Initialize registers init, idle, load and setup on it, and Update
    /// calls its Update every frame, including before the object becomes valid.
    /// </summary>
    protected sysStateMachine m_State = new sysStateMachine();
    /// <summary>
    /// Backing field for isValid; only StateSetup_End sets it to true.
    /// </summary>
    protected bool  m_Valid = false;
    /// <summary>
    /// When set, CalcMove and CheckHit both return at once, so position changes only through direct
    /// SetPos calls.
    /// </summary>
    protected bool   m_FlagStatic = false;      ///<静的フラグ
    /// <summary>
    /// IsActionPause ORs this with "element not controlled". A paused object skips AI, freezes
    /// condition timers and cannot die in UpdateDamage.
    /// </summary>
    protected bool   m_FlagActionPause = false; ///<行動停止フラグ
    /// <summary>
    /// Set once life drops to 0.01 or below and OnDeadReserve has run, so the reserve step happens
    /// only once. OnRevive clears it.
    /// </summary>
    protected bool   m_FlagDeadReserve = false; ///<死亡予約フラグ
    /// <summary>
    /// Set in UpdateDamage just before OnDead. IsAlive, IsDead, CalcMove gravity and AI gating all
    /// read it.
    /// </summary>
    protected bool   m_FlagDead = false;        ///<死亡フラグ
    /// <summary>
    /// Set by SetForceDead, which OnDeadReserve also calls. The next UpdateDamage outside action
    /// pause and direction then sets life to 0 and runs OnDead.
    /// </summary>
    protected bool   m_FlagForceDead = false;   ///<死亡直行フラグ
    /// <summary>
    /// Set by SetWinFlagOn and read through GetWinFlag; OnRevive clears it.
    /// </summary>
    protected bool   m_FlagWin = false;         ///<勝利モーションフラグ
    /// <summary>
    /// While set, CheckHit probes 100 units straight down every frame and snaps onto whatever floor
    /// it finds, zeroing vertical speed.
    /// </summary>
    protected bool   m_FlagForceGround = false; ///<強制着地フラグ
    /// <summary>
    /// Ignore-gravity request. IsIgnoreGrv also returns true when the element has OPTION_IGNOREGRV,
    /// so clearing this flag alone does not restore gravity.
    /// </summary>
    protected bool   m_FlagIgnoreGrv = false;   ///<重力無視状態フラグ

    /// <summary>
    /// コンポーネント群
    /// </summary>
    protected sysComponentBehaviour m_Component = null;
    /// <summary>
    /// AABB hit behaviour found under this object by SetupHit. It owns the "body", "damage" and
    /// "attack" volumes, and IsTouch and SetBodyHitEnable use it.
    /// </summary>
    protected sysHitBehaviourAABB m_HitBox = null;
    /// <summary>
    /// Geometry line hit behaviour. CheckHit puts it to sleep while it moves the object and wakes
    /// it afterwards; the animation events GEOHIT_ON and GEOHIT_OFF toggle it.
    /// </summary>
    protected sysHitBehaviourGeoLine m_HitGeo = null;
    /// <summary>
    /// Terrain query object that SetupHit creates, masked to STAGE and GIMMICK. Until it exists,
    /// CheckHit leaves the position unchanged and the floor probes return null.
    /// </summary>
    protected sysHitGeoReceiver m_HitGeoReceiver = null;

    /// <summary>
    /// Wrapper around the first legacy Animation component found in children; it stays null when
    /// none exists, and every animation helper checks for that.
    /// </summary>
    protected sysAnimation m_Animation = null;
    /// <summary>
    /// Action controller that InitializeAction creates. Update drives it after the state machine
    /// and passes it the hit-stop flag.
    /// </summary>
    protected sysActionController m_Action = null;

    /// <summary>
    /// タイマー
    /// </summary>
    protected float m_TimerRate = 1.0f; ///<基本タイマースケール
    /// <summary>
    /// Slow factor that UpdateSlow recomputes every controlled frame. It is 1 when no slow is
    /// active and eases toward m_SlowRate inside a slow window.
    /// </summary>
    protected float m_TimerSlow = 1.0f; ///<スロウタイマースケール
    /// <summary>
    /// Seconds elapsed in the current slow; SetSlow resets it to 0.
    /// </summary>
    protected float m_SlowNowTime = 0.0f; 
    /// <summary>
    /// Total slow duration. IsSlow is true while it is above 0, and UpdateSlow zeroes it when the
    /// elapsed time reaches it.
    /// </summary>
    protected float m_SlowTime = 0.0f;    ///<スロウ時間
    /// <summary>
    /// End of the ease-in phase. Before this time the factor blends linearly from 1 toward
    /// m_SlowRate.
    /// </summary>
    protected float m_SlowTime_S = 0.0f;  ///<スロウ時間(スロー開始)
    /// <summary>
    /// Start of the ease-out phase. After this time the factor blends linearly back from m_SlowRate
    /// to 1.
    /// </summary>
    protected float m_SlowTime_E = 0.0f;  ///<スロウ時間(スロー終了)
    /// <summary>
    /// Target time factor during the full-strength part of a slow; for example 0.3 runs movement
    /// and animation at 30 percent speed.
    /// </summary>
    protected float m_SlowRate = 0.0f;    ///<スロウレート

    /// <summary>
    /// Effective time scale, the base rate times the slow factor; rate 1 and slow 0.5 give 0.5.
    /// CalcMove scales its frame time by this value, and LateUpdate passes it to the animation.
    /// </summary>
    public float timerRate{ get { return m_TimerRate * m_TimerSlow; } }

    /// <summary>
    /// 判定
    /// </summary>
    protected float  m_BodyRadius = 0.0f;       ///<体の半径
    /// <summary>
    /// Body height taken from the "body" AABB. The life gauge, damage record, attack count and
    /// guard effect offsets are based on it.
    /// </summary>
    protected float  m_BodyHeight = 0.0f;       ///<体の高さ
    /// <summary>
    /// Offset of the "body" AABB. GetBodyCenter uses only its y component.
    /// </summary>
    protected Vector3 m_BodyOffset = Vector3.zero;///<体のオフセット

    /// <summary>
    /// 移動
    /// </summary>
    protected bool    m_OverrideGravity = false;
    /// <summary>
    /// Per-object gravity value, used only while m_OverrideGravity is set; ResetGravity restores it
    /// to GRAVITY.
    /// </summary>
    protected float   m_Gravity         = GRAVITY;
    /// <summary>
    /// Pending vertical speed, for example from a jump. CalcMove copies it into m_UpperSpeed and
    /// clears it, but only on a frame where gravity applies.
    /// </summary>
    protected float   m_UpperSpeedReq   = 0.0f;
    /// <summary>
    /// Current vertical speed. Gravity is added to it each frame, and floor contact and
    /// ResetUpperMove set it back to 0.
    /// </summary>
    protected float   m_UpperSpeed      = 0.0f;
    /// <summary>
    /// Pending horizontal speed magnitude. CalcMove takes its sign from m_MoveDirc.x, so the caller
    /// passes a positive value and sets the direction separately.
    /// </summary>
    protected float   m_ForwardSpeedReq = 0.0f;
    /// <summary>
    /// Current signed horizontal speed. Resistance decays it after the request frame, and CalcMove
    /// zeroes it once it crosses zero.
    /// </summary>
    protected float   m_ForwardSpeed    = 0.0f;
    /// <summary>
    /// Deceleration per second with the same sign as the speed it brakes; it is computed only on
    /// the frame a forward request starts.
    /// </summary>
    protected float   m_MoveResist      = 0.0f;
    /// <summary>
    /// Movement direction; only the sign of x matters to CalcMove.
    /// </summary>
    protected Vector3 m_MoveDirc        = Vector3.zero;
    /// <summary>
    /// Displacement for this frame. CalcMove builds it, a moving floor's motion may be added to it,
    /// and CheckHit consumes it.
    /// </summary>
    protected Vector3 m_MoveVct         = Vector3.zero;
    /// <summary>
    /// One-shot flag. When set, the next CalcMove uses m_MoveVctValue verbatim in place of gravity
    /// and friction, then clears the flag.
    /// </summary>
    protected bool    m_MoveVctReq      = false;
    /// <summary>
    /// Fixed displacement consumed by the one-shot path; it is reset to zero after use or by
    /// ResetMoveVct.
    /// </summary>
    protected Vector3 m_MoveVctValue    = Vector3.zero;
    /// <summary>
    /// Brake factor for the current horizontal move. SetFowardSpeed sets it, and CalcMove restores
    /// MOVE_BREAK once motion stops.
    /// </summary>
    protected float   m_MoveVctBreak    = MOVE_BREAK;
    /// <summary>
    /// True while an air-mode object hovers at its flying height instead of falling; SetAirFlying
    /// forces it false outside air mode.
    /// </summary>
    protected bool    m_AirFlying       = false;
    /// <summary>
    /// True while a hovering object is still closing in on its hover height; isAirWait reports the
    /// opposite.
    /// </summary>
    protected bool    m_AirMoving       = false;
    /// <summary>
    /// Position captured in OnDead; OnRevive moves the object back there.
    /// </summary>
    protected Vector3 m_DeadPos         = Vector3.zero;

    /// <summary>
    /// 地形判定
    /// </summary>
    protected bool    m_HitUpdateForce  = false;
    /// <summary>
    /// Flag that nothing here reads or sets after it is initialised.
    /// </summary>
    protected bool    m_HitCheckAttack  = false;
    /// <summary>
    /// Enables wall probing in CheckHitWall. Toggling it also clears m_WallFreeze so the next
    /// CheckHit probes again.
    /// </summary>
    protected bool    m_HitCheckWall    = false;
    /// <summary>
    /// Enables floor probing for ground-mode movement in CheckHit. Initialize turns it off, and
    /// OnRevive turns it back on.
    /// </summary>
    protected bool    m_HitCheckFloor   = false;
    /// <summary>
    /// Most recent wall contact. CheckHit clears it at the start of every pass and fills it only
    /// when a wall probe hits.
    /// </summary>
    protected sysHitObject.Result m_WallHit  = default( sysHitObject.Result );
    /// <summary>
    /// Most recent floor contact. Its owner is used to carry the object along on moving floors, and
    /// its line gives the floor slope for floor-following projectiles.
    /// </summary>
    protected sysHitObject.Result m_FloorHit = default( sysHitObject.Result );
    /// <summary>
    /// Set after a wall probe finds nothing, so later passes skip probing. It is cleared by any
    /// horizontal motion, SetPos, a one-shot move or ForcetHitUpdate.
    /// </summary>
    protected bool    m_WallFreeze      = false;
    /// <summary>
    /// Set after landing, so later passes keep the object in place instead of probing. It is
    /// cleared whenever horizontal motion, a jump or the floor's owner may change the answer.
    /// </summary>
    protected bool    m_FloorFreeze     = false;

    /// <summary>
    /// ヒットストップ・無敵
    /// </summary>
    protected bool    m_HitStopEnable   = false;
    /// <summary>
    /// Remaining hit-stop seconds; UpdateHitStop counts it down with unscaled frame time.
    /// </summary>
    protected float   m_HitStopTime     = 0.0f;
    /// <summary>
    /// Backing flag for IsInvin. It is checked when a damage message is enqueued, not when the
    /// message is processed.
    /// </summary>
    protected bool    m_InvinEnable     = false;
    /// <summary>
    /// Remaining invincibility seconds; UpdateInvin counts it down and clears m_InvinEnable once it
    /// is used up.
    /// </summary>
    protected float   m_InvinTime       = 0.0f;

    /// <summary>
    /// Shake source for this object. LateUpdateTransform subtracts its offset from the drawn
    /// position, and OnDamageShake starts it on a hit.
    /// </summary>
    protected sysShaker m_Shaker = new sysShaker();

    /// <summary>
    /// 攻撃カウント
    /// </summary>
    protected float   m_CountdownElapse     = 0.0f;
    /// <summary>
    /// Seconds the attack countdown stays visible before the attack. SetupAttackCount derives it
    /// from attack data, and OverwriteCountdown may replace it.
    /// </summary>
    protected float   m_CountdownDispTime   = 3.0f;
    /// <summary>
    /// Elapsed time at which the countdown display starts; it is clamped to at least 0.
    /// </summary>
    protected float   m_CountdownStartTime  = 1.0f;
    /// <summary>
    /// Time offset from the attack-count data. OverwriteCountdown subtracts it from the new time.
    /// </summary>
    protected float   m_CountdownOffsetTime = 0.5f;
    /// <summary>
    /// True once SetupAttackCount has found an info entry. SetupAttackCount clears it first, and
    /// OverwriteCountdown requires it.
    /// </summary>
    protected bool    m_CountDownEnabled    = false;
    /// <summary>
    /// Set by OverwriteCountdown when it accepted the override; nothing here reads it.
    /// </summary>
    protected bool    m_IsDispCountdown     = false;

    /// <summary>
    /// Acceleration value that this class initialises to 1 and does not read.
    /// </summary>
    protected float   m_Accel = 1.0f;

    public sysHitGeoReceiver hitGeoReceiver { get { return m_HitGeoReceiver; } }

    /// <summary>
    /// アニメーション
    /// </summary>
    public sysAnimation animation { get { return m_Animation; } }

    /// <summary>
    /// 行動
    /// </summary>
    public sysActionController action { get { return m_Action; } }

    /// <summary>
    /// ターゲット
    /// </summary>
    protected appTarget m_Target = new appTarget();

    public appTarget target { get { return m_Target; } }

    /// <summary>
    /// 能力
    /// </summary>
    protected appAbility m_Ability = new appAbility();

    public appAbility ability { get { return m_Ability; } }

    /// <summary>
    /// 状態
    /// </summary>
    protected appCondition m_Condition = new appCondition();

    public appCondition condition { get{ return m_Condition; } }

    /// <summary>
    /// 被ダメージ情報
    /// </summary>
    protected appDamageHit m_DamageHit = new appDamageHit();
    
    public appDamageHit damageHit { get { return m_DamageHit; } }

    /// <summary>
    /// 攻撃情報
    /// </summary>
    protected appAttackHit m_AttackHit = new appAttackHit();

    public appAttackHit attackHit { get { return m_AttackHit; } }

    /// <summary>
    /// Whether the element belongs to the local team. Recovery SE, the appear SE and the flexible
    /// dropper hooks are gated on it.
    /// </summary>
    public virtual bool isLocalObject{ get { return m_ElementBase.IsLocalTeam(); } }

    public bool isAlly { get { return m_ElementBase.isAlly; } }
    public bool isEnemy { get { return m_ElementBase.isEnemy; } }
    public bool isChara { get { return m_ElementBase.isChara; } }
    public bool isGimmick { get { return m_ElementBase.isGimmick; } }
    /// <summary>
    /// The three stage flags are always false here; stage subclasses override them.
    /// </summary>
    public virtual bool isStage { get { return false; } }
    public virtual bool isStageFar { get { return false; } }
    public virtual bool isStageAccessory { get { return false; } }


    /// <summary>
    /// 移動モード
    /// </summary>
    public bool isGroundMode { get { return m_ElementBase.isGroundMode; } }
    public bool isAirMode { get { return m_ElementBase.isAirMode; } }
    public bool isAirFlying { get { return m_AirFlying; } }
    /// <summary>
    /// True once a hovering object has settled near its hover height, or when it is not hovering at
    /// all.
    /// </summary>
    public bool isAirWait { get { return !m_AirMoving; } }

    public bool HitCheckWall { get { return m_HitCheckWall; } }
    public bool HitCheckFloor { get { return m_HitCheckFloor; } }
    public sysShaker shaker { get { return m_Shaker; } }
    public sysRandom Random { get { return m_ElementBase.Random; } }
    public bool isEditFreeze { get { return m_ElementBase.isEditFreeze; } }

    /// <summary>
    /// Set the first time UpdateGambit sees the element has a gambit, so InitializeGambitCoroutine
    /// runs only once per object.
    /// </summary>
    public bool isGambitInitialized { get; set; }
    /// <summary>
    /// Set when the gambit tree contains a command of type 64 or higher. RequestAction then treats
    /// action type 1 specially while this is true.
    /// </summary>
    public bool isGambitCoroutine { get; set; }

    /// <summary>
    /// Whole seconds left on the countdown, rounded up. With elapse 7.2, start 6.5 and disp 3: 3 −
    /// 0.7 = 2.3, which rounds up to 3.
    /// </summary>
    protected float dispTime { get { return Mathf.CeilToInt( m_CountdownDispTime - ( m_CountdownElapse - m_CountdownStartTime ) ); } }

    /// <summary>
    /// 起動時
    /// </summary>
    protected virtual void Awake()
    {
        // Caches the transform before Initialize or any update can use it.
        m_Transform = transform;
    }

    /// <summary>
    /// キャラクタ初期化
    /// </summary>
    public virtual bool Initialize( appObjectElement element )
    {
        // Base initialisation runs first, before the element is stored or any state is registered.
        base.Initialize();

        /// 静的依存関係
        m_ElementBase = element;

        // Sub-objects are reset in order. SetAttackHitEnable relies on m_AttackHit having been
        // initialised just before it.
        m_Target.Initialize();

        // ダメージ判定
        m_DamageHit.Initialize();
        // 攻撃判定
        m_AttackHit.Initialize();
        // Attack hits stay off until an action enables them.
        SetAttackHitEnable( false );
        
        // 地形判定
        SetHitCheckGeo( false );
        
        // The change callback is set before any state is added or reset, so the first transition
        // already reaches StateChange.
        m_State.SetChangeCallback( new sysStateMachine.StateMethod( StateChange ) );
        // "init" has no begin or end handler. Its update, StateInit, immediately requests "load",
        // giving the chain init → load → setup → idle.
        m_State.AddState( "init", null,                    new sysStateMachine.StateMethod( StateInit ),    null );
        m_State.AddState( "idle", new sysStateMachine.StateMethod( StateIdle_Begin ), new sysStateMachine.StateMethod( StateIdle ), new sysStateMachine.StateMethod( StateIdle_End ) );
        m_State.AddState( "load", new sysStateMachine.StateMethod( StateLoad_Begin ), new sysStateMachine.StateMethod( StateLoad ), new sysStateMachine.StateMethod( StateLoad_End ) );
        m_State.AddState( "setup", new sysStateMachine.StateMethod( StateSetup_Begin ), new sysStateMachine.StateMethod( StateSetup ), new sysStateMachine.StateMethod( StateSetup_End ) );
        
        /// 各種初期化
        InitializeParam();
        // The Initialize* hooks run before the state machine is reset. InitializeCondition wires
        // the condition callbacks that IsConditionRequest and OnCondition rely on.
        InitializeAbility();
        InitializeCondition();
        InitializeAttack();
        InitializeDamage();
        InitializeEffect();
        InitializeSelect();
        InitializeSound();
        // Resetting to "init" must come after every AddState, because the machine can only enter a
        // registered state.
        m_State.Reset( "init" );

        return true;
    }
    
    /// <summary>
    /// キャラクタ初期化
    /// </summary>
    public virtual bool Initialize( string id )
    {
        // Ignores the id and passes a null element, so m_ElementBase stays null until something
        // else assigns it. Members that read the element need that to happen first.
        return Initialize( (appObjectElement)null );
    }

    /// <summary>
    /// キャラクタ解放
    /// </summary>
    public override void Release()
    {
        // Subsystems are released first, while the element is still intact, because several of
        // them still read it, for example the weak labels and the life gauge.
        ReleaseSound();
        ReleaseSelect();
        ReleaseEffect();
        ReleaseCondition();
        ReleaseAttack();
        ReleaseDamage();
        ReleaseAction();
        ReleaseHit();
        ReleaseUi();

        // The element is released only after every subsystem that references it.
        if( m_ElementBase != null )
        {
            m_ElementBase.Release();
        }

        // Loaded references are dropped and the bundle request is unloaded last, just before the
        // base class releases itself.
        m_LoadObject = null;
        m_ObjectRequest = null;
        if( m_LoadRequest != null )
        {
            m_LoadRequest.Unload();
            m_LoadRequest = null;
        }
        base.Release();
    }
    /// <summary>
    /// キャラクタ更新
    /// </summary>
    protected virtual void Update()
    {
        // Nothing runs before base initialisation has completed.
        if( !isInitialized ) { return; }
        // While paused, only UI positions follow; timers, AI and movement all hold still.
        if( isPaused ) { OnPaused(); return; } // ポーズ中

        // The direction task advances every frame, even before the object is valid. Once its
        // Update reports false it is dropped, which makes IsDirection false again.
        if (m_TaskDirection != null && !m_TaskDirection.Update())
        {
            m_TaskDirection = null;
        }

        // Before setup completes, or while the element is not under control, only the state
        // machine runs. This is how load and setup progress.
        if ( !isValid || !m_ElementBase.IsCtrl() )
        {
            m_State.Update();
            return;
        }

        // Condition timers receive zero time while actions are paused, so durations do not expire
        // during cutscenes.
        m_Condition.Update(IsActionPause() ? 0.0f : sysTimerManager.DeltaTime);

        // The slow factor is recomputed first so that timerRate is current for the rest of the
        // frame.
        UpdateSlow();
        // Under hit stop, attack hits are not updated, the action controller is told it is
        // stopped, and movement and terrain checks are skipped. Damage and AI still run.
        bool isHitStop = UpdateHitStop();
        UpdateInvin();
        if( !isHitStop )
        {
            UpdateAttack();
        }
        // Queued damage and recovery are processed even during hit stop, so hits that land in the
        // freeze still count.
        UpdateDamage();

        // Gambit AI is evaluated before the dead and freeze checks, so its commands run even for
        // dead or frozen objects.
        UpdateGambit();
        // Interrupts and AI run only for living, unfrozen objects. AI additionally needs control
        // and an element without the sleep option.
        if( !IsDead() && m_Condition.GetParam( appCondition.Type.FREEZE ) == null )
        {
            InterruptAction();
            if( !IsActionPause() && !m_ElementBase.IsOption( appObjectElement.OPTION_SLEEP ) )
            {
                UpdateAi();
            }
        }
        // The state machine steps after AI, so states see this frame's AI requests.
        m_State.Update();

        // A frozen object's action controller does not advance.
        if( m_Action != null && m_Condition.GetParam( appCondition.Type.FREEZE ) == null )
        {
            m_Action.Update( isHitStop );
        }

        // The shaker advances every controlled frame, hit stop included, so shakes keep decaying.
        m_Shaker.Update();
        // Control is checked again after AI and actions have run. CalcMove must come before
        // CheckHit, because CheckHit consumes the m_MoveVct that CalcMove builds.
        if( !isHitStop && m_ElementBase.IsCtrl() )
        {
            CalcMove();
            CheckHit();
        }
    }
    /// <summary>
    /// キャラクタ遅延更新
    /// </summary>
    protected virtual void LateUpdate()
    {
        // LateUpdate does nothing until the object is initialised, unpaused and valid.
        if( !isInitialized ) { return; }
        if( isPaused ) { return; }
        if( !isValid ) { return; }

        // Hidden objects only keep their transform in sync; no animation, hit volumes, colour or
        // UI updates happen.
        if( !isEnableDisp )
        {
            LateUpdateTransform();
            return;
        }

        // Animation holds during hit stop and freeze, and otherwise advances at the combined base
        // and slow rate.
        if( !IsHitStop() && m_Condition.GetParam( appCondition.Type.FREEZE ) == null )
        {
            if( m_Animation != null ) { m_Animation.Update( timerRate ); }
        }
        // Only living objects are checked for falling out of the world.
        if( IsAlive() )
        {
            LateUpdateForceDead();
        }
        // The transform is written before UpdateHit, so that hit volumes and the visible model
        // agree for this frame.
        LateUpdateTransform();

        // Non-immediate update: the hit boxes follow the position CheckHit settled on this frame.
        UpdateHit( false );

        // Colour flushes run after the transform update; subclass work and UI come last so they
        // see final positions.
        UpdateSelect();
        LateUpdateImpl();

        LateUpdateUi();
    }
    protected virtual void LateUpdateTransform()
    {
        // Builds the drawn transform from the element's position, replacing z with the draw depth
        // and mirroring x scale when facing left.
        Vector3 pos = m_ElementBase.GetPos();
        Vector3 scl = GetDrawScl();
        pos.z = GetDrawDepth();
        
        // While the selection animation is playing, its scale multiplies the facing scale
        // component by component.
        if( !m_SelectAnim.isEndAnim )
        {
            scl = Vector3.Scale( m_SelectAnim.Scale, scl );
        }

		// Final position is the element position plus the element offset minus the shake offset.
		// For example, (2, 1) with offset (0, 0.5) and shake (0.1, 0) draws at (1.9, 1.5).
		m_Transform.localPosition = pos + m_ElementBase.GetOffset() - m_Shaker.offset;
        m_Transform.localScale    = scl;
    }
    protected virtual void LateUpdateForceDead()
    {
        // Any living object that falls below y = −100 is flagged for forced death, and
        // UpdateDamage finishes it on a later frame.
        if( m_ElementBase.GetPos().y < -100.0f ) { SetForceDead( true ); }
    }
    protected virtual void LateUpdateImpl(){}

    /// <summary>
    /// 移動ベクトル計算
    /// </summary>
    public virtual void CalcMove()
    {
        // Static objects keep m_MoveVct unchanged, and CheckHit also returns early for them.
        if( m_FlagStatic ) { return; }

        // A one-shot vector bypasses gravity and friction for one frame. Both terrain freezes are
        // cleared so CheckHit probes along the new path, and the stored speeds are left as they
        // were.
        if( m_MoveVctReq )
        {
            m_WallFreeze  = false;
            m_FloorFreeze = false;
            m_MoveVctReq  = false;
            m_MoveVct     = m_MoveVctValue;
            m_MoveVctValue  = Vector3.zero;
            return;
        }

        // Game delta time scaled by timerRate, so a 0.5 slow halves both gravity and horizontal
        // travel.
        float deltaTime = sysTimerManager.DeltaTime * timerRate;

        // The displacement is rebuilt from scratch each frame; only the stored speeds carry over
        // between frames.
        m_MoveVct = Vector3.zero;
        // 下移動
        if( isEnableDisp && !m_ElementBase.IsOption( appObjectElement.OPTION_SLEEP ) )
        {
            bool gravitEnable = false;
            // Ground mode normally falls unless gravity is ignored, but a dead object always falls
            // even with gravity ignored.
            if( isGroundMode )
            {
                if( IsDead() || !IsIgnoreGrv() )
                {
                    gravitEnable = true;
                }
            }
            else
            {
                // Cleared every air-mode frame and set again below only while the hover correction
                // is still large.
                m_AirMoving = false;

                if( !m_AirFlying )
                {
                    gravitEnable = true;
                }
                else
                {
                    // Hovering moves 5 percent of the vertical gap to the hover point per frame. A
                    // gap of 2 gives 0.1, and the object counts as moving while the step exceeds
                    // 0.025, that is while the gap is above 0.5.
                    Vector3 p1 = m_ElementBase.GetPos();
                    Vector3 p2 = GetAirPos();
                    m_MoveVct.y = ( p2.y - p1.y ) * 0.05f;
                    if( Mathf.Abs( m_MoveVct.y ) > 0.025f )
                    {
                        m_AirMoving = true;
                    }
                }
            }

            if( gravitEnable )
            {
                // Gravity becomes a speed change for this frame: −49 × (1/60) ≈ −0.82 per frame at
                // normal rate.
                float gravity = GetGravity();
                gravity *= deltaTime;

                // 雨天時は重力UP
                float weatherRate = 1f;
                // Rain doubles gravity unless the object has ANTI_WEATHER_RAIN.
                if( m_Condition.HasType( appCondition.Type.WEATHER_RAIN ) && !m_Ability.HasType( appAbility.Type.ANTI_WEATHER_RAIN ) )
                {
                    weatherRate = 2f;
                }
                // プレイヤーの場合は衰弱化で重力
                appCharaElement chara_elm = elementBase as appCharaElement;
                // Wither on a non-boss character element also sets the factor to 2. It replaces
                // the rain factor rather than multiplying it, so both together still give 2.
                if( chara_elm != null && !chara_elm.isBoss && m_Condition.GetParam( appCondition.Type.WITHER ) != null )
                {
                    weatherRate = 2f;
                }
                
                gravity *= weatherRate;
                // A pending vertical speed replaces the current one once, for example a jump of
                // 10. Freezes are cleared so the next CheckHit probes walls and floor again.
                if( m_UpperSpeedReq != 0 )
                {
                    m_UpperSpeed      = m_UpperSpeedReq;
                    m_UpperSpeedReq  = 0;
                    m_WallFreeze     = false; // 横移動なので壁判定リセット
                    m_FloorFreeze    = false; // 空中に持ちあがったので地面判定リセット
                }
                // Semi-implicit step: speed first, then position. With speed 10, gravity −49 and
                // dt 1/60, speed becomes 9.18 and the object rises about 0.153.
                m_UpperSpeed += gravity;
                m_MoveVct.y  = m_UpperSpeed * deltaTime;
            }
        }

        // 横移動
        float forward = 0.0f;
        // A new forward request sets the speed directly and derives the braking used on later
        // frames.
        if( m_ForwardSpeedReq != 0 )
        {
            // Direction comes only from the sign of m_MoveDirc.x. Any x of 0 or less, an unset
            // zero direction included, moves left.
            if( m_MoveDirc.x > 0 ){ m_ForwardSpeed = m_ForwardSpeedReq; }
            else                  { m_ForwardSpeed = -m_ForwardSpeedReq; }
            
            // Resistance per second. With speed 6 and break 0.2 it is 6 × 0.8 × 60 = 288, so at 60
            // frames per second the frames move 6/60, then 1.2/60, then stop.
            m_MoveResist     = m_ForwardSpeed * ( 1.0f - m_MoveVctBreak ) * 60.0f; // 秒間にかかる抵抗量
            m_ForwardSpeedReq = 0;
            forward = m_ForwardSpeed;
        }
        else
        {
            // Later frames decay the speed linearly. Because the resistance shares the speed's
            // sign, this always brakes toward zero.
            m_ForwardSpeed -= m_MoveResist * deltaTime;
            // Overshooting zero clamps to 0, so braking never reverses the object.
            if( ( m_MoveResist > 0 && m_ForwardSpeed < 0 ) || ( m_MoveResist < 0 && m_ForwardSpeed > 0 ) )
            {
                m_ForwardSpeed = 0;
            }
            forward = m_ForwardSpeed;
        }

        // Only real horizontal motion clears the wall freeze, so a stationary object stops probing
        // walls.
        if( Mathf.Abs( forward ) > float.Epsilon )
        {
            m_WallFreeze = false; // 横移動なので壁判定リセット
            m_MoveVct.x = forward * deltaTime;
        }
        else
        {
            // Once motion stops, the speed is zeroed and the brake factor returns to its default
            // for the next request.
            m_ForwardSpeed = 0;
            m_MoveVct.x  = 0;
            m_MoveVctBreak = appObject.MOVE_BREAK;
        }
    }
    /// <summary>
    /// タッチ判定
    /// </summary>
    public bool IsTouch( Ray ray )
    {
        // Ray test against the "body" volume only; the result is false when no hit behaviour was
        // found.
        if( m_HitBox != null )
        {
            return m_HitBox.IsTouch( "body", ray );
        }
        return false;
    }

    
    
    
    #region base.パラメータ系
    /// <summary>
    /// キャラクタ要素生成
    /// </summary>
    public virtual void InitializeParam()
    {
    }
    /// <summary>
    /// キャラクタ要素セットアップ
    /// </summary>
    public virtual void SetupParam()
    {
        // Setup-time parameter hook; here it only fills in the draw depth.
        SetupDrawDepth();
    }

    public virtual void SetupDrawDepth()
    {
        // The element's depth applies only when no depth was set yet. A SetDrawDepth before setup
        // wins, although an explicit depth of 0 is indistinguishable from unset.
        if( m_DrawDepth == 0.0f ) { m_DrawDepth = m_ElementBase.GetDepth(); }
    }

    /// <summary>
    /// ＩＤを取得する
    /// </summary>
    public virtual string GetId()
    {
        // Identity, team, player and layer queries below all read from the element without change.
        return m_ElementBase.GetId();
    }
    public virtual appTeam GetTeam()
    {
        return m_ElementBase.GetTeam();
    }
    public virtual appTeamPlayer GetPlayer()
    {
        return m_ElementBase.GetPlayer();
    }
    public virtual appTeamPlayer.Member GetMember()
    {
        return m_ElementBase.GetMember();
    }
    public virtual appTeamPlayer.Operation GetPlayerOperation()
    {
        return m_ElementBase.GetPlayerOperation();
    }

    /// <summary>
    /// オブジェクトレイヤー情報系
    /// </summary>
    public virtual appObjectLayer GetObjectLayer()
    {
        return m_ElementBase.GetObjectLayer();
    }
    public virtual Vector3 GetObjectLayerOffset()
    {
        return m_ElementBase.GetObjectLayerOffset();
    }

    public int GetIndex()
    {
        return m_ElementBase.GetIndex();
    }

    /// <summary>
    /// レベル操作
    /// </summary>
    public virtual void SetLevel( int level )
    {
        m_ElementBase.SetLevel( level );
    }
    public virtual int GetLevel()
    {
        return m_ElementBase.GetLevel();
    }
    public virtual int GetLevelMax()
    {
        return m_ElementBase.GetLevelMax();
    }

    /// <summary>
    /// レンジタイプを取得する
    /// </summary>
    public virtual appCommonParam.RangeType GetRangeType()
    {
        return m_ElementBase.GetRangeType();
    }

    /// <summary>
    /// 最大ライフを取得する
    /// </summary>
    public virtual float GetLifeMax()
    {
        return m_ElementBase.GetLifeMax();
    }
    public virtual float GetAngerMax()
    {
        return 0.0f;
    }

    /// <summary>
    /// ステータスを取得する
    /// </summary>
    public virtual float GetAtk()
    {
        // Attack power passes the ATK condition, then WITHER, and is floored at 1, so a heavily
        // debuffed 0.4 becomes 1. DamageMessage.Param uses it against non-gimmick targets.
        float atk = m_ElementBase.GetAtk();
        atk = m_Condition.CalcValue( appCondition.Type.ATK, atk );
        atk = m_Condition.CalcValue( appCondition.Type.WITHER, atk ); // 衰弱により攻撃力低下
        if( atk <= 1f ) atk = 1f;

        return atk;
    }
    public virtual float GetAtkGimmick()
    {
        // Same pipeline as GetAtk but from the gimmick attack stat. DamageMessage.Param uses it
        // when the target is a gimmick.
        float atk = m_ElementBase.GetAtkGimmick();
        atk = m_Condition.CalcValue( appCondition.Type.ATK, atk );
        atk = m_Condition.CalcValue( appCondition.Type.WITHER, atk ); // 衰弱により攻撃力低下
        if( atk <= 1f ) atk = 1f;
        
        return atk;
    }
    public float GetDef()
    {
        // Defence applies only the DEF condition, with no floor.
        float def = m_ElementBase.GetDef();
        def = m_Condition.CalcValue( appCondition.Type.DEF, def );
        return def;
    }
    public virtual float GetHeal()
    {
        // Healing stat after the HEAL condition.
        return m_Condition.CalcValue( appCondition.Type.HEAL, m_ElementBase.GetHeal() );
    }
    public virtual float GetJumpHeight()
    {
        // Applies the JUMP condition to 1.0, so the result is a jump multiplier rather than a
        // height.
        return m_Condition.CalcValue( appCondition.Type.JUMP, 1.0f );
    }
    public virtual float GetAtkSpeed()
    {
        return m_ElementBase.GetAtkSpeed();
    }
    public virtual float GetMoveSpeed()
    {
        // Move speed passes MOVE, then WITHER, then rain. The rain step is skipped for objects
        // with ANTI_WEATHER_RAIN.
        float move = m_ElementBase.GetMoveSpeed();
        move = m_Condition.CalcValue( appCondition.Type.MOVE, move );
        move = m_Condition.CalcValue( appCondition.Type.WITHER, move ); // 衰弱により移動力超低下

        if( m_Ability.HasType( appAbility.Type.ANTI_WEATHER_RAIN ) )
        {
            return move;
        }
        return m_Condition.CalcValue( appCondition.Type.WEATHER_RAIN, move );
    }
    public virtual float GetAnmSpeed( float defaultValue )
    {
        float value = defaultValue;
        // Animation speed after the ANM condition. Every SetAnimSpeed variant routes through here.
        value = m_Condition.CalcValue( appCondition.Type.ANM, value );
        return value;
    }
    public virtual float GetView()
    {
        return m_ElementBase.GetView();
    }

    /// <summary>
    /// 必殺技情報の取得
    /// </summary>
    public virtual appSpecialParam GetSpecialParam()
    {
        // Special-move data comes from the element's parameter block.
        return m_ElementBase.paramBase.GetSpecialParam();
    }

    /// <summary>
    /// 武器種別を取得する
    /// </summary>
    public virtual appCommonParam.WeaponType GetWeaponType()
    {
        return m_ElementBase.GetWeaponType();
    }

    /// <summary>
    /// コンポーネント
    /// </summary>
    public virtual void SetupComponent()
    {
        // Builds components on m_Model from the element's setting entries. The name passed along
        // is the asset's object name when the asset exists, otherwise the id.
        appObjectData objcdata = m_ElementBase.dataBase;
        if( objcdata != null )
        {
            string path = GetId();
            appObjectData.AssetBase asset = m_ElementBase.dataBase.GetAsset();
            if( asset != null )
            {
                path = asset.GetObjectName();
            }
            
            for( int i = 0, max = objcdata.GetSettingNum(); i < max; i++ )
            {
                // Each setting entry is treated as a JSON dictionary; its "bhkey" decides how the
                // entry is handled.
                IDictionary jsonData = (IDictionary) objcdata.GetSettingData(i);
                 if( MiniJSONUtil.GetSafeString( jsonData, "bhkey" ) == "Component" )
                 {
                     // "Component" entries need the bundle request, and each item in "obj" becomes
                     // a sysComponent imported from JSON and set up on the model. Without a
                     // request, an error is logged and the entry is skipped.
                     if (m_LoadRequest != null)
                     {
                         IList jsonObjList = MiniJSONUtil.GetSafeList(jsonData, "obj");
                         if( jsonObjList != null && jsonObjList.Count > 0 )
                         {
                             for (int j = 0; j < jsonObjList.Count; j++)
                             {
                                 sysComponent component = new sysComponent();
                                 component.Import((IDictionary)jsonObjList[j]);
                                 component.Setup(m_Model, m_LoadRequest, path);
                             }
                         }
                     }
                     else
                     {
                        appDebugMenu.LogError( "旧仕様でのコンポーネントロード" );
                     }
                 }
                 else
                 {
                     // Any other entry is handed to sysJsonBehaviour, which attaches a component
                     // to the model from the same dictionary.
                     sysJsonBehaviour.AddComponent(m_Model, jsonData);
                }
            }
        }
    }

    /// <summary>
    /// 能力
    /// </summary>
    public virtual void InitializeAbility()
    {
        // The ability set receives this object as its owner; HasAbility and the guard checks below
        // query it.
        m_Ability.Initialize( this );
    }
    public virtual bool HasAbility( appAbility.Type type )
    {
        return m_Ability.HasType( type );
    }
    public virtual float GetAbilityValue1( appAbility.Type type )
    {
        return m_Ability.GetValue1( type );
    }
    public virtual float GetAbilityValue2( appAbility.Type type )
    {
        return m_Ability.GetValue2( type );
    }

    public virtual appObjectData.DropBase.Box[] CreateDropItem( appCommonParam.DropType dropType )
    {
        // Drops are created only on the default layer, for visible, non-sleeping objects that have
        // drop data. DROPFIX overrides DROPDISABLE.
        if( !IsDefaultLayer() ) return null; // ローカル以外では出さない
        if( !isEnableDisp ){ return null; }
        if( m_ElementBase.IsOption( appObjectElement.OPTION_SLEEP ) ) { return null; }
        if( !m_ElementBase.IsOption(appObjectElement.OPTION_DROPFIX) && m_ElementBase.IsOption( appObjectElement.OPTION_DROPDISABLE ) ){ return null; }
        if( elementBase.dropBase == null ){ return null; }

        bool flag = false;
        
        // ダメージドロップ
        if( dropType == appCommonParam.DropType.DAMAGE )
        {
            // A damage drop rolls 0–100 against the configured rate, so a rate of 30 gives roughly
            // a 30 percent chance per processed hit.
            if( Random.Range( 0.0f, 100.0f ) > appCommonParam.GetConstFloat( appCommonParam.Category.GAME, appCommonParam.DAMAGE_TREASURE_RATE ) )
            {
                return null;
            }
            flag = true;
        }
        
        // 撃破ドロップ
        if( dropType == appCommonParam.DropType.DEAD )
        {
            // A death drop is always attempted.
            flag = true;
        }
        
        if( flag )
        {
            // The boxes come from the element's drop data for this drop type; an empty result
            // produces nothing.
            appObjectData.DropBase.Box[] boxes = appGimmickUtil.GetDropBoxes( elementBase, dropType );
            if( boxes != null && boxes.Length > 0 )
            {
                // A drop needs the element's area, because the boxes are created as gimmicks
                // inside it.
                appStageSetting.AreaInfo area = elementBase.GetAreaInfo();
                if( area != null )
                {
                    // Delay for automatic opening, staggered by 0.1–0.2 s per created box, so
                    // three boxes open at 0, about 0.15 and about 0.3 seconds.
                    float baseTimerMax = 0.0f;
                    for( int i = 0; i < boxes.Length; i++ )
                    {
                        appObjectData.DropBase.Box box = boxes[i];

                        string gimmickId = string.Empty;
                        // Each box type maps to a fixed gimmick id; types not listed here are
                        // skipped.
                        switch( box.type )
                        {
                        case appCommonParam.TreasureBoxType.BOX01:          gimmickId = "23100004"; break;
                        case appCommonParam.TreasureBoxType.BOX02:          gimmickId = "23100104"; break;
                        case appCommonParam.TreasureBoxType.DAMAGE_BOX_NORMAL:  gimmickId = "23100104"; break;
                        case appCommonParam.TreasureBoxType.DAMAGE_BOX_RARE:    gimmickId = "23100004"; break;
                        }

                        if( string.IsNullOrEmpty( gimmickId ) ){ continue; }

                        // The box spawns at this object's position as a dynamic element and is
                        // instantiated at once.
                        appGimmickElement gimmickElement = area.CreateElementGimmick( "dynamic_element", 1, gimmickId, GetPos(), null );
                        if( gimmickElement == null ){ continue; }

                        gimmickElement.SetDynamic( true );
                        gimmickElement.Instantiate( true );
                        
                        // Drop parameters are set only when the spawned owner is a treasure-box
                        // gimmick; any other owner is left as spawned.
                        appGimmickTreasureBox gimmick = gimmickElement.GetOwner() as appGimmickTreasureBox;
                        if( gimmick != null )
                        {
                            appObjectData.DropBase.Item dropItem = appGimmickUtil.GetDropItem( gimmickElement, box );
                            gimmick.SetDropParam( dropItem, elementBase );
                            // チェックポイントによる死亡ならあたり飛び散りをキャンセル
                            if( elementBase.IsOption( appObjectElement.OPTION_CHECKPOINT ) )
                            {
                                gimmick.SetUpperPower( 0.0f );
                                gimmick.SetForwardPower( 0.0f );
                            }
                            else
                            {
                                gimmick.SetAutoPower();
                            }
                            
                            // Auto-open delay, with the draw depth matched to this object so the
                            // box renders in the same plane.
                            gimmick.SetAutoOpen( true, baseTimerMax );
                            gimmick.SetDrawDepth( GetDrawDepth() );

                            // Each configured item is recorded in the battle info.
                            appCommon.instance.battleInfo.AddDropItemData( dropItem );
                            
                            baseTimerMax += Random.Range( 0.1f, 0.2f );
                        }
                    }
                    // Returns the full box array once an area exists, including boxes that were
                    // skipped or failed to spawn.
                    return boxes;
                }
            }
        }
        
        return null;
    }
    #endregion

    
    
    
    #region ステータス
    /// <summary>
    /// 強制死亡設定
    /// </summary>
    public virtual void SetForceDead( bool sw )
    {
        // Only sets the flag. UpdateDamage performs the death on its next pass where actions are
        // not paused and no direction is running.
        m_FlagForceDead = true;
    }

    /// <summary>
    /// LIFE 0 で死亡場合の遷移
    /// </summary>
    public virtual void SetLife( float life, bool force )
    {
        // Life is clamped to the maximum before it reaches the element; there is no lower clamp
        // here. The first overload passes −1 in place of a sender.
        if( life >= GetLifeMax() ) { life = GetLifeMax(); }
        m_ElementBase.SetLife( -1, life, force );
    }

    /// <summary>
    /// LIFE 0 で死亡場合の遷移
    /// </summary>
    public virtual void SetLife( appObjectElement senderElement, float life, bool force )
    {
        if( life >= GetLifeMax() ) { life = GetLifeMax(); }
        m_ElementBase.SetLife( senderElement, life, force );
    }
    /// <summary>
    /// ライフを取得する
    /// </summary>
    public virtual float GetLife()
    {
        return m_ElementBase.GetLife();
    }
    
    /// <summary>
    /// アンガーを設定する
    /// </summary>
    public virtual void SetAnger( float anger )
    {
        m_ElementBase.SetAnger( anger );
    }
    /// <summary>
    /// アンガーを取得する
    /// </summary>
    public virtual float GetAnger()
    {
        return m_ElementBase.GetAnger();
    }

    
    
    
    /// <summary>
    /// 移動ベクトルをクリア
    /// </summary>
    public void ResetMove()
    {
        // Clears pending and current speeds, the direction and this frame's displacement.
        ResetForwardMove();
        ResetUpperMove();
        m_MoveDirc  = Vector3.zero;
        m_MoveVct   = Vector3.zero;
    }
    /// <summary>
    /// 前方移動ベクトルをクリア
    /// </summary>
    public void ResetForwardMove()
    {
        // Stops horizontal motion at once, including any pending request.
        m_ForwardSpeedReq = 0.0f;
        m_ForwardSpeed     = 0.0f;
    }
    /// <summary>
    /// 上方移動ベクトルをクリア
    /// </summary>
    public void ResetUpperMove()
    {
        // Stops vertical motion. CheckHit calls this on landing and whenever a floor snap takes
        // over.
        m_UpperSpeedReq = 0.0f;
        m_UpperSpeed     = 0.0f;
    }
    /// <summary>
    /// 移動方向転換
    /// </summary>
    public void SetMoveDirc( Vector3 dirc )
    {
        // Only the sign of x affects CalcMove.
        m_MoveDirc = dirc;
    }
    /// <summary>
    /// 移動方向転換・右
    /// </summary>
    public void SetMoveDircRight()
    {
        m_MoveDirc.x = 1.0f;
        m_MoveDirc.y = 0.0f;
        m_MoveDirc.z = 0.0f;
    }
    /// <summary>
    /// 移動方向転換・左
    /// </summary>
    public void SetMoveDircLeft()
    {
        m_MoveDirc.x = -1.0f;
        m_MoveDirc.y = 0.0f;
        m_MoveDirc.z = 0.0f;
    }
    public Vector3 GetMoveDirc()
    {
        return m_MoveDirc;
    }
    /// <summary>
    /// 上方移動速度
    /// </summary>
    public void SetUpperSpeed( float speed )
    {
        // Queued only. CalcMove applies it on the next frame in which gravity is active for this
        // object.
        m_UpperSpeedReq = speed;
    }
    public float GetUpperSpeed()
    {
        return m_UpperSpeed;
    }
    public float GetUpperSpeedReq()
    {
        return m_UpperSpeedReq;
    }
    /// <summary>
    /// 前方移動速度
    /// </summary>
    public void SetFowardSpeed( float speed )
    {
        // Uses the default brake. The two-argument overload lets a caller pick a different brake,
        // for example from an animation event.
        m_ForwardSpeedReq   = speed;
        m_MoveVctBreak = appObject.MOVE_BREAK;
    }
    public void SetFowardSpeed( float speed, float speedBreak )
    {
        m_ForwardSpeedReq   = speed;
        m_MoveVctBreak = speedBreak;
    }
    public float GetForwardSpeed()
    {
        return m_ForwardSpeed;
    }
    public float GetForwardSpeedReq()
    {
        return m_ForwardSpeedReq;
    }
    /// <summary>
    /// 固定ベクトル
    /// </summary>
    public void SetMoveVct( Vector3 vct )
    {
        // Queues a one-shot displacement that replaces gravity and friction for the next CalcMove
        // only.
        m_MoveVctReq   = true;
        m_MoveVctValue = vct;
    }
    public void ResetMoveVct()
    {
        m_MoveVctReq   = false;
        m_MoveVctValue = Vector3.zero;
    }
    /// <summary>
    /// 平面移動モード
    /// </summary>
    public void SetMoveModeGround()
    {
        // Switching to ground mode activates the "attack" hit set and drops any hover flags.
        SetAttackActivate( "attack" );
        m_ElementBase.SetMoveMode( appObjectElement.MoveMode.GROUND );
        SetAirFlying( false );
    }
    /// <summary>
    /// 空中移動モード
    /// </summary>
    public void SetMoveModeAir()
    {
        // Air mode needs a JUMP_AIR animation; without one the call does nothing. On success the
        // "airattack" hit set is activated and hovering starts.
        if( !HasAnim( appCharaAnim.JUMP_AIR ) ) { return; };
        SetAttackActivate( "airattack" );
        m_ElementBase.SetMoveMode( appObjectElement.MoveMode.AIR );
        SetAirFlying( true );
    }
    /// <summary>
    /// Hover flags can only be true in air mode; in any other mode both are forced false.
    /// </summary>
    public void SetAirFlying( bool sw )
    {
        if( m_ElementBase.isAirMode )
        {
            m_AirFlying = sw;
            m_AirMoving = sw;
        }
        else
        {
            m_AirFlying = false;
            m_AirMoving = false;
        }
    }
    /// <summary>
    /// 地形判定上の座標を取得
    /// </summary>
    public Vector3 GetAirPos()
    {
        // Hover target: the floor within 1 unit below plus the element's air height. When no floor
        // is that close, the current position is returned unchanged.
        Vector3 pos     = m_ElementBase.GetPos();
        Vector3 res     = pos;

        // 中心から真下
        sysHitObject target = CheckHitFloorDown( ref res, pos, -1.0f, GetBodyRadius() );
        if( target != null )
        {
            pos.y = res.y + m_ElementBase.GetMoveAirHeight();
        }

        return pos;
    }

    /// <summary>
    /// 地形判定上の座標を取得
    /// </summary>
    public Vector3 GetGroundPos()
    {
        // Probes 100 units straight down and returns the floor point, or the current position when
        // nothing is hit.
        Vector3 pos     = m_ElementBase.GetPos();
        Vector3 res     = pos;

        // 中心から真下
        sysHitObject target = CheckHitFloor( ref res, pos, -100.0f, GetBodyRadius() );
        if( target != null )
        {
            pos.y = res.y;
        }

        return pos;
    }

    /// <summary>
    /// 地形判定上の座標を取得
    /// </summary>
    public Vector3 GetGroundDownPos()
    {
        // Like GetGroundPos but uses CheckFloorDown over only 1 unit.
        Vector3 pos     = m_ElementBase.GetPos();
        Vector3 res     = pos;
        
        // 中心から真下
        sysHitObject target = CheckHitFloorDown( ref res, pos, -1.0f, GetBodyRadius() );
        if( target != null )
        {
            pos.y = res.y;
        }

        return pos;
    }

    #endregion

    
    
    
    #region bd3.HIT系処理
    /// <summary>
    /// 新ヒット処理
    /// </summary>
    protected virtual void SetupHit()
    {
        // Hit controllers come from the object layer, so hits only interact within the same layer.
        appObjectLayer layer = GetObjectLayer();

        // 新ヒットインスタンス取得
        m_HitBox = GetComponentInChildren<sysHitBehaviourAABB>();
        if( m_HitBox != null )
        {
            m_HitBox.Initialize( layer.hitController );
            m_HitBox.SetElement( m_ElementBase );

            // 体の判定
            // 最初の１つのみ(ダメージ判定とのかみ合わせ)
            sysHitObjectAABB body = m_HitBox.GetHitObject<sysHitObjectAABB>( "body" );
            if( body != null )
            {
                body.SetCategory( m_ElementBase.GetHitCategoryBody() );
                body.ClearMask();
                m_BodyRadius = body.size.x * 0.5f;
                m_BodyHeight = body.size.y;
                m_BodyOffset = body.GetOffset();
            }
            
            // 被ダメージ判定
            sysHitObjectAABB[] damage = m_HitBox.GetHitObjects<sysHitObjectAABB>( "damage" );
            if( m_DamageHit != null )
            {
                m_DamageHit.Add( damage );
                m_DamageHit.SetCategory( m_ElementBase.GetHitCategoryDamage() );
                m_DamageHit.ClearMask();
                m_DamageHit.AddMask( m_ElementBase.GetHitMaskDamage() );
                m_DamageHit.SetIgnore( m_ElementBase.IsOption( appObjectElement.OPTION_SLEEP | appObjectElement.OPTION_DAMAGEHIT_DISABLE ) );
                m_DamageHit.SetEnable( false );
            }
            
            // 攻撃判定
            sysHitObjectAABB[] attack = m_HitBox.GetHitObjects<sysHitObjectAABB>( "attack" );
            if( attack.Length > 0 )
            {
                for( int i = 0; i < attack.Length; i++ )
                {
                    if( attack[i] != null )
                    {
                        AttackHitWork work = new AttackHitWork();
                        work.weaponType = m_ElementBase.GetWeaponType();
                        work.rangeType  = m_ElementBase.GetRangeType();
                        attack[i].SetUserObject( work );
                    }
                }
                
                m_AttackHit.Add( attack );
                SetupAttackHit();
                m_AttackHit.SetCategory( m_ElementBase.GetHitCategoryAttack() );
                m_AttackHit.ClearMask();
                m_AttackHit.AddMask( m_ElementBase.GetHitMaskAttack() );
                m_AttackHit.SetHitEnableAll( false );
            }
        }
        
        // Geometry lines share the same hit controller as the AABB volumes.
        m_HitGeo = GetComponentInChildren<sysHitBehaviourGeoLine>();
        if( m_HitGeo != null )
        {
            m_HitGeo.Initialize( layer.hitController );
            m_HitGeo.SetElement( m_ElementBase );
        }

        // The terrain receiver is always created and queries only STAGE and GIMMICK geometry.
        m_HitGeoReceiver = new sysHitGeoReceiver();
        if( m_HitGeoReceiver != null )
        {
            m_HitGeoReceiver.Initialize( layer.hitController );
            m_HitGeoReceiver.SetCategory( m_ElementBase.GetHitCategoryBody() );
            m_HitGeoReceiver.AddMask( new sysHitObject.Category[]{ sysHitObject.Category.STAGE, sysHitObject.Category.GIMMICK } );
        }

        // Per-hit data such as damage rates is parsed before the first immediate update places the
        // volumes.
        SetupHitWork();
        
        UpdateHit( true );
        // Weak-point labels are created only for visible objects.
        if( isEnableDisp )
        {
            CreateUiWeakLabel();
        }
    }

    protected virtual void SetupAttackHit()
    {
    }
    
    // ダメージヒットに対して追加ワーク設定
    protected virtual void SetupHitWork()
    {
        // Each damage volume's user data is a '|'-separated list. A segment containing "rate" has
        // its bracketed value parsed, so "weak|rate[1.5]" gives dmgRate 1.5.
        if( m_DamageHit.hits == null ) { return; }

        for( int i = 0; i < m_DamageHit.hits.Length; i++ )
        {
            sysHitObject hitObj = m_DamageHit.hits[i];
            string hitData = hitObj.GetUserData();
            if( string.IsNullOrEmpty( hitData ) ) { continue; }
            
            // The HitWork is created on demand and shared with CreateUiWeakLabel, which attaches
            // its label to the same object.
            HitWork work = hitObj.GetUserObject<HitWork>();
            if( work == null )
            {
                work = new HitWork();
                hitObj.SetUserObject( work );
            }
                
            string[] setupList = hitData.Split( '|' );
            for( int j = 0; j < setupList.Length; j++ )
            {
                if( setupList[j].IndexOf( "rate" ) != -1 ) // ダメージ倍率
                {
                    string rate = sysHelper.GetStringPickup( setupList[j], '[', ']' );
                    float tmpRate = 1.0f;
                    float.TryParse( rate, out tmpRate );
                    work.dmgRate = tmpRate;
                }
            }
        }
    }
    /// <summary>
    /// 新ヒット廃棄
    /// </summary>
    protected virtual void ReleaseHit()
    {
        // Hit behaviours are released. m_AttackHit is then nulled, so later attack calls on this
        // object will find it null.
        if( m_HitBox != null ){ m_HitBox.Release(); }
        if( m_HitGeo != null ){ m_HitGeo.Release(); }
        if( m_HitGeoReceiver != null ){ m_HitGeoReceiver.Release(); }
        if( m_AttackHit != null )
        {
            m_AttackHit.Release();
            m_AttackHit = null;
        }
    }
    /// <summary>
    /// 地形判定フラグ
    /// </summary>
    public virtual void SetHitCheckGeo( bool sw )
    {
        // Sets wall and floor probing together. Each setter clears its freeze so the change takes
        // effect on the next CheckHit.
        SetHitCheckWall( sw );
        SetHitCheckFloor( sw );
    }
    public virtual void SetHitCheckWall( bool sw )
    {
        m_WallFreeze        = false;
        m_HitCheckWall      = sw;
    }
    public virtual void SetHitCheckFloor( bool sw )
    {
        m_FloorFreeze       = false;
        m_HitCheckFloor     = sw;
    }
    /// <summary>
    /// 地形判定フリーズを解除する
    /// </summary>
    public virtual void ForcetHitUpdate()
    {
        // Clears both terrain freezes so the next CheckHit probes again.
        m_WallFreeze        = false;
        m_FloorFreeze       = false;
    }
    /// <summary>
    /// ヒット位置を即時更新する
    /// </summary>
    /// <remarks>
    /// Visible=falseの親がついていたりすると内部処理による即時更新ができないので
    /// 一回フリーズ解除してから更新タイミングを外的にあわせてやります
    /// </remarks>
    public virtual void HitUpdateForce()
    {
        // Consumed by the next UpdateHit, which passes "immediate" to both hit behaviours and then
        // clears the flag.
        m_HitUpdateForce = true;
    }

    /// <summary>
    /// 感知判定有効化
    /// </summary>
    public virtual void SetAttackActivate( string name )
    {
        // Switches the active attack hit set by name, for example "attack" on the ground or
        // "airattack" in the air.
        m_AttackHit.Activate( name );
    }

    /// <summary>
    /// 標準の感知判定有効化
    /// </summary>
    public virtual void SetDefaultAttackActivate()
    {
        SetAttackActivate( "attack" );
    }

    /// <summary>
    /// 攻撃判定有効化
    /// </summary>
    public virtual void SetAttackHitEnable( bool sw )
    {
        m_AttackHit.SetEnable( sw );
    }
    /// <summary>
    /// 被ダメージ判定の取得
    /// </summary>
    public virtual sysHitObject GetDamageHit( int nameHash )
    {
        return m_DamageHit.GetHit( nameHash );
    }
    /// <summary>
    /// 弱点ダメージ判定の取得
    /// </summary>
    public virtual sysHitObject[] GetWeakDamageHits()
    {
        // Collects damage volumes whose user data contains "weak", so names such as "weak" or
        // "weak2" qualify. Returns null when there are no damage volumes, and an empty array when
        // none match.
        if( m_DamageHit.hits != null )
        {
            List<sysHitObject> hits = new List<sysHitObject>();
            for( int i = 0; i < m_DamageHit.hits.Length; i++ )
            {
                if( m_DamageHit.hits[i].GetUserData().IndexOf( "weak" ) != -1 ) //weak or weakN
                {
                    hits.Add( m_DamageHit.hits[i] );
                }
            }
            return hits.ToArray();
        }
        
        return null;
    }
    /// <summary>
    /// 被ダメージ判定
    /// </summary>
    public virtual void SetDamageHitEnable( bool sw )
    {
        // Turning damage hits on also shows the active weak labels; turning them off hides every
        // label.
        m_DamageHit.SetEnable( sw );
        
        SetUiWeakLabelEnable( sw );
    }
    /// <summary>
    /// The named variant toggles a single damage volume and leaves the labels alone.
    /// </summary>
    public virtual void SetDamageHitEnable( bool sw, string name )
    {
        if( m_DamageHit != null )
        {
            if( sw ) { m_DamageHit.EnableHit( name ); }
            else     { m_DamageHit.DisableHit( name ); }
        }
    }

    /// <summary>
    /// 被ダメージ判定（移動）
    /// </summary>
    public virtual void SetBodyHitEnable( bool sw )
    {
        // Toggles the "body" volume used for touch and body contact.
        if( m_HitBox != null )
        {
            if( sw ) { m_HitBox.EnableHit( "body" ); }
            else     { m_HitBox.DisableHit( "body" ); }
        }
    }

    /// <summary>
    /// 地形判定（移動）
    /// </summary>
    public virtual void SetGeoHitEnable( bool sw )
    {
        if( m_HitGeo != null )
        {
            if( sw ) { m_HitGeo.EnableHit(); }
            else     { m_HitGeo.DisableHit(); }
        }
    }
    public virtual void SetGeoHitEnable( bool sw, string name )
    {
        if( m_HitGeo != null )
        {
            if( sw ) { m_HitGeo.EnableHit( name ); }
            else     { m_HitGeo.DisableHit( name ); }
        }
    }
    public virtual sysHitObjectGeoLine GetGeoHitObject( string name )
    {
        if( m_HitGeo != null )
        {
            return m_HitGeo.GetHitObject( name ) as sysHitObjectGeoLine;
        }
        return null;
    }
    public virtual void SetGeoHitMove( bool sw )
    {
        if( m_HitGeo != null )
        {
            m_HitGeo.SetMoveHit( sw );
        }
    }

    /// <summary>
    /// 横移動地形判定
    /// </summary>
    public virtual sysHitObject.Result GetWallHitResult()
    {
        return m_WallHit;
    }
    public virtual bool IsWallHitResult()
    {
        return m_WallHit.isHit;
    }

    /// <summary>
    /// 縦移動地形判定
    /// </summary>
    public virtual sysHitObject.Result GetFloorHitResult()
    {
        return m_FloorHit;
    }
    public virtual bool IsFloorHitResult()
    {
        return m_FloorHit.isHit;
    }
    public virtual sysHitObject.GeoLine GetFloorHitResultLine()
    {
        return m_FloorHit.line;
    }
    
    
    /// <summary>
    /// Reports whether the damage hit group is currently enabled.
    /// </summary>
    public virtual bool IsDamageHitEnable()
    {
        return m_DamageHit.IsEnable();
    }
    #endregion

    #region bd3.追加あたり判定チェック系処理
    /// <summary>
    /// 移動ベクトルに基づいた地形・オブジェクトとのあたり判定
    /// </summary>
    protected virtual void CheckHit()
    {
        // Resolves this frame's m_MoveVct against terrain and writes the result to the element.
        // Static objects skip it.
        if (m_FlagStatic)
        {
            return;
        }

        // The geometry line sleeps while the position is rewritten, then wakes at the end.
        if (m_HitGeo != null)
        {
            // 座標をリセットするので地形判定は機能しない
            m_HitGeo.SetSleep(true);
        }

        // Wall contact is per frame; only a hit in this pass sets it again.
        m_WallHit.Clear();

        // Standing on a moving owner adds its motion, so the object rides platforms.
        if (m_FloorHit.owner != null && m_FloorHit.owner.isMove)
        {
            m_MoveVct += m_FloorHit.owner.GetMove();
        }

        // Horizontal motion, having no floor, or a floor whose owner updated all invalidate the
        // cached terrain answers.
        if (Mathf.Abs(m_MoveVct.x) > float.Epsilon ||
            m_FloorHit.owner == null || m_FloorHit.owner.isUpdate)
        {
            m_WallFreeze = false;
            m_FloorFreeze = false;
        }

        Vector3 pos = m_ElementBase.GetPos();

        // Without a terrain receiver the position stays as it was, so m_MoveVct is discarded.
        if (m_HitGeoReceiver != null)
        {
            // Starts at pos, so any branch that sets only some components keeps the rest.
            Vector3 resVct = pos;
            float currZ = pos.z;
            sysHitObject result = null;

            //横壁チェック
            if (!m_WallFreeze)
            {
                // The wall probe runs over the horizontal step using the body radius.
                result = CheckHitWall(ref resVct, pos, m_MoveVct.x, GetBodyRadius());

                if (result != null)
                {
                    m_WallHit = result.result;
                    m_FloorFreeze = false; // 横移動したので地面判定フリーズ解除

                    // On a wall hit the object moves only 30 percent of the way to the returned
                    // point. From x 0 toward an intersection at 1 it ends at 0.3, easing against
                    // the wall.
                    pos += ((resVct - pos) * 0.3f);
                }
                else
                {
                    // No wall means later passes may skip probing, and the probe's end point is
                    // taken as the new position.
                    m_WallFreeze = true;
                    pos = resVct;
                }
            }
            else
            {
                // The freeze survives to here only when horizontal motion is zero, so keeping the
                // current position loses nothing.
                pos = resVct;
            }

            // 横壁がチェックできたら、次に地面か空中か判定しよーぜ！

            if (IsIgnoreGrv())
            {
                m_FloorFreeze = false;
                m_FloorHit.Clear();
                resVct.x = pos.x;
                resVct.y = pos.y + m_MoveVct.y;
                resVct.z = pos.z;
            }
            else if (m_FlagForceGround)
            {
                // Forced grounding snaps to any floor up to 100 units below; if there is none, the
                // object falls by this frame's step. Either way vertical speed is cleared.
                result = CheckHitFloor(ref resVct, pos, -100.0f, GetBodyRadius());
                if (result != null)
                {
                    m_FloorFreeze = false;
                    m_FloorHit = result.result;
                    resVct.x = pos.x;
                    resVct.z = pos.z;

                    ResetUpperMove();
                }
                else
                {
                    m_FloorFreeze = false;
                    m_FloorHit.Clear();
                    resVct.x = pos.x;
                    resVct.y = pos.y + m_MoveVct.y;
                    resVct.z = pos.z;

                    ResetUpperMove();
                }
            }
            else if (isGroundMode || !m_AirFlying)
            {
                if (!m_FloorFreeze)
                {
                    // フリーズしてないから地面チェックしていいよ
                    m_FloorHit.Clear();

                    // The floor is probed only when moving down or nearly still (y < 0.01). A
                    // rising jump step of 0.15 skips the probe, so the object passes up through
                    // floors.
                    if (m_HitCheckFloor && m_MoveVct.y < 0.01f)
                    {
                        // A landing freezes the floor and zeroes vertical speed; the result point
                        // becomes the new position.
                        result = CheckHitFloor(ref resVct, pos, m_MoveVct.y, GetBodyRadius());
                        if (result != null)
                        {
                            m_FloorHit = result.result;
                            m_FloorFreeze = true;

                            ResetUpperMove();
                        }
                        else
                        {
                            // A miss simply falls by the step.
                            resVct.y = pos.y + m_MoveVct.y;
                        }
                    }
                    else
                    {
                        // With floor probing off or while rising, the vertical step is applied as
                        // is.
                        resVct.x = pos.x;
                        resVct.y = pos.y + m_MoveVct.y;
                        resVct.z = pos.z;
                    }

                }
                else
                {
                    // A frozen floor keeps the object exactly in place and keeps vertical speed at
                    // zero.
                    if (m_HitCheckFloor)
                    {
                        // 地面チェックしていいけど、フリーズしてたら固定だよ
                        resVct.x = pos.x;
                        resVct.y = pos.y;
                        resVct.z = pos.z;

                        ResetUpperMove();
                    }
                }
            }
            else
            {
                // 空中移動なので地面はチェックしない
                m_FloorFreeze    = false ;
                m_FloorHit.Clear();

                resVct.x = pos.x;
                resVct.y = pos.y + m_MoveVct.y;
                resVct.z = pos.z;

                ResetUpperMove();
            }

            // 原因不明のZ率が発生するので地面検索の後に吸い取る。
            pos = resVct;
            pos.z = currZ;
        }

        // Writes to the element directly rather than through SetPos, so the freezes chosen above
        // are not cleared again.
        m_ElementBase.SetPos( pos );

        if( m_HitGeo != null )
        {
            // The geometry line wakes up only after the new position has been set.
            m_HitGeo.SetSleep( false );
        }
    }
    /// <summary>
    /// X補正つき横壁取得
    /// </summary>
    public virtual sysHitObject CheckHitWall( ref Vector3 intersection, Vector3 pos, float vctX, float radius )
    {
        // With wall probing off, the intersection is just the end of the horizontal step and null
        // is returned.
        if( !m_HitCheckWall )
        {
            intersection.x = pos.x + vctX;
            intersection.y = pos.y;
            intersection.z = pos.z;
            return null;
        }

        // A zero radius is treated the same as probing off.
        if( radius == 0 )
        {
            intersection.x = pos.x + vctX;
            intersection.y = pos.y;
            intersection.z = pos.z;
            return null;
        }
        
        if( m_HitGeoReceiver != null )
        {
            // The probe runs 0.1 above the feet so the floor line is not mistaken for a wall; the
            // result is lowered back afterwards.
            pos.y += 0.1f;
            sysHitObject result = m_HitGeoReceiver.CheckWall( ref intersection, pos, pos + new Vector3( vctX, 0.0f, 0.0f ), radius );
            intersection.y -= 0.1f;

            if( result != null )
            {
                return result;
            }
        }
        else
        {
            // Without a receiver, the step end becomes the intersection.
            intersection.x = pos.x + vctX;
            intersection.y = pos.y;
            intersection.z = pos.z;
        }

        return null;
    }
    public virtual sysHitObject CheckHitWall( float vctX )
    {
        // Probes from the body's back edge to the step end. At x 5 with radius 0.5 and step 1, the
        // segment runs from 4.5 to 6.0. Only the hit object is returned; the intersection is
        // discarded.
        Vector3 vct = Vector3.zero;
        Vector3 pos = m_ElementBase.GetPos();
        float radius = GetBodyRadius();
        if( vctX > 0 )
        {
            pos.x -= radius;
            vctX  += radius;
        }
        else
        {
            pos.x += radius;
            vctX  -= radius;
        }

        return CheckHitWall( ref vct, pos, vctX, radius );
    }

    /// <summary>
    /// 地形床を取得
    /// </summary>
    public virtual sysHitObject CheckHitFloor( ref Vector3 intersection, Vector3 pos, float vctY, float size )
    {
        if( m_HitGeoReceiver != null )
        {
            // Segment from pos to pos + vctY. Returns null without a receiver or a hit; size is
            // not used.
            sysHitObject result = m_HitGeoReceiver.CheckFloor( ref intersection, pos, pos + new Vector3( 0, vctY, 0 ) );
            if( result != null )
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// 地形床を取得
    /// </summary>
    public virtual sysHitObject CheckHitFloorDown( ref Vector3 intersection, Vector3 pos, float vctY, float size )
    {
        if( m_HitGeoReceiver != null )
        {
            // Same as CheckHitFloor but uses the receiver's downward-only query.
            sysHitObject result = m_HitGeoReceiver.CheckFloorDown( ref intersection, pos, pos + new Vector3( 0, vctY, 0 ) );
            if( result != null )
            {
                return result;
            }
        }
        return null;
    }

    #endregion

    
    
    
    #region bd3.肉体制御
    /// <summary>
    /// ヒット情報更新
    /// </summary>
    protected virtual void UpdateHit( bool immidiate )
    {
        // Volumes follow the element position plus offset and draw depth, scaled with facing so
        // they mirror with the model.
        Vector3 pos = GetPosDrawOffset();
        if( m_HitBox != null )
        {
            m_HitBox.Calc( pos, GetDrawScl(), ( immidiate || m_HitUpdateForce ) );
        }
        if( m_HitGeo != null )
        {
            m_HitGeo.Calc( pos, GetDrawScl(), ( immidiate || m_HitUpdateForce ) );
            // After an immediate placement the geometry line's accumulated motion is cleared, so
            // the jump is not carried into the next update.
            if( immidiate )
            {
                m_HitGeo.ClearMove();
            }
        }
        // A forced update lasts one call only.
        m_HitUpdateForce = false;
    }
    #endregion
    
    
    
    
    #region ビジュアルと制御
    /// <summary>
    /// ビジュアル処理生成
    /// </summary>
    protected virtual void SetupAnimation()
    {
        // Only the first legacy Animation in children is wrapped, with autoplay off so that
        // playback is driven by sysAnimation.
        Animation anim = GetComponentInChildren<Animation>();
        if( anim != null )
        {
            anim.playAutomatically = false;
            m_Animation = new sysAnimation();
            m_Animation.Initialize( anim );

            // Animation events are routed into OnAnimationEvent through the event behaviour, when
            // one is present.
            sysAnimationEventBehaviour animEvent = GetComponentInChildren<sysAnimationEventBehaviour>();
            if( animEvent != null )
            {
                animEvent.Initialize( OnAnimationEvent );
                m_Animation.SetAnimEvent( animEvent.animationEvent );
            }
        }
    }
    /// <summary>
    /// アニメーションを取得する
    /// </summary>
    public virtual string GetAnim()
    {
        // Returns an empty string when there is no animation.
        if( m_Animation != null ) { return m_Animation.GetAnim(); }
        return string.Empty;
    }
    /// <summary>
    /// アニメーション設定
    /// </summary>
    public virtual void PlayAnim( string key )
    {
        if( m_Animation != null ) { m_Animation.SetAnim( key ); }
    }
    /// <summary>
    /// The speed passes through GetAnmSpeed, so ANM conditions scale every requested speed.
    /// </summary>
    public virtual void PlayAnim( string key, float speed )
    {
        if( m_Animation != null )
        {
            m_Animation.SetAnim( key );
            SetAnimSpeed( speed );
        }
    }
    public virtual void PlayAnim( string key, float speed, bool loop )
    {
        if( m_Animation != null )
        {
            m_Animation.SetAnim( key );
            // Choosing loop sets WrapMode.Loop, otherwise the animation plays once.
            m_Animation.SetWrapMode( loop ? WrapMode.Loop : WrapMode.Once );
            SetAnimSpeed( speed );
        }
    }
    /// <summary>
    /// アニメーション停止
    /// </summary>
    public virtual void PauseAnim( bool sw )
    {
        if( m_Animation != null )
        {
            if( sw ) { m_Animation.Stop(); }
            else     { m_Animation.Play(); }
        }
    }
    public virtual void SetAnimSpeed( float speed )
    {
        if( m_Animation != null ) { m_Animation.SetSpeed( GetAnmSpeed( speed ) ); }
    }
    public virtual void SetAnimSpeedFromMoveSpeed( float speed )
    {
        // Half of the condition-adjusted speed: a move speed of 1.0 plays at 0.5 before ANM
        // conditions.
        if( m_Animation != null ) { m_Animation.SetSpeed( GetAnmSpeed( speed ) / 2.0f ); }
    }
    /// <summary>
    /// アニメーションの長さ
    /// </summary>
    /// <remarks>
    /// maxTime + 再生速度
    /// </remarks>
    public virtual void SetAnimSpeedRate( float maxTime )
    {
        if( m_Animation != null )
        {
            // The animation first derives a speed from the target length, then the ANM condition
            // is applied on top of that derived speed.
            m_Animation.SetSpeedRate( maxTime );
            m_Animation.SetSpeed( GetAnmSpeed( m_Animation.GetSpeed() ) );
        }
    }
    /// <summary>
    /// アニメーションが終了しているか
    /// </summary>
    public virtual bool IsAnimEnd()
    {
        // With no animation this reports finished, so waits on animation end do not hang.
        if( m_Animation != null ) { return m_Animation.IsEnd(); }
        return true;
    }

    /// <summary>
    /// アニメーションがラベル終了してみるか
    /// </summary>
    public virtual bool IsAnimLoopEnd()
    {
        // Also true when there is no animation.
        if( m_Animation != null ) { return m_Animation.IsLoopEnd(); }
        return true;
    }

    /// <summary>
    /// アニメーションを持っているか
    /// </summary>
    public virtual bool HasAnim( string name )
    {
        if( m_Animation != null ) { return m_Animation.HasAnim( name ); }
        return false;
    }

    #endregion

    
    
    #region 行動生成
    /// <summary>
    /// 行動を初期化する
    /// </summary>
    protected virtual bool InitializeAction( int actionNum )
    {
        // Replaces any previous controller with a fresh one sized to actionNum.
        m_Action = new sysActionController();
        m_Action.Initialize( actionNum );
        return true;
    }

    protected virtual void SetupAction()
    {
    }

    protected virtual void ReleaseAction()
    {
        // The controller is released and nulled; every action helper below checks for null.
        if( m_Action != null ) 
        {
            m_Action.Release();
            m_Action = null;
        }
    }
    #endregion

    
    
    
    
    #region 行動制御ルーチン
    /// <summary>
    /// 行動を追加する
    /// </summary>
    public virtual void AddAction( sysActionBase action )
    {
        // Ignored when there is no controller.
        if( m_Action != null ) { m_Action.Add( action ); }
    }

    /// <summary>
    /// 行動停止
    /// </summary>
    /// <remarks>
    /// 何度も行動をリクエストする行動を止める(演出や模様替えデバック等)
    /// </remarks>
    public virtual void SetActionPause( bool sw )
    {
        // Paused actions also block AI and death, and freeze condition timers, through
        // IsActionPause.
        m_FlagActionPause = sw;
    }

    /// <summary>
    /// 行動を開始する
    /// </summary>
    public virtual bool RequestAction( object actionType, object work )
    {
        if( m_Action != null )
        {
            // Hidden objects accept no normal requests. The Force variants below skip this check.
            if( !isEnableDisp) { return false; }
            if( m_Action.Request( (int)actionType, work ) )
            {
                // For coroutine-driven gambits, an accepted type-1 request switches the operation
                // to STOP, and an enemy's AI is set to NONE as well.
                if (isGambitCoroutine && (int)actionType == 1)
                {
                    var chara = this as appChara;
                    if (chara)
                    {
                        chara.element.SetOperationType(OperationType.STOP);
                        var enemy = chara as appCharaEnemy;
                        if (enemy)
                        {
                            enemy.SetAi(appCharaEnemy.Ai.NONE);
                        }
                    }
                    else
                    {
                        var gimmick = this as appGimmick;
                        if (gimmick)
                        {
                            gimmick.element.SetOperationType(OperationType.STOP);
                        }
                    }
                }

                return true;
            }
        }
        return false;
    }
    public virtual bool RequestAction( object actionType )
    {
        // Same as the two-argument form with null work.
        return RequestAction( actionType, null );
    }
    public virtual bool RequestAction( string actionName, object work )
    {
        if( m_Action != null )
        {
            if( !isEnableDisp) { return false; }
            return m_Action.Request( actionName, work );
        }
        return false;
    }
    public virtual bool RequestAction( string actionName )
    {
        if( m_Action != null )
        {
            if( !isEnableDisp) { return false; }
            // A name such as "move:left" is split at the colon into action "move" with the string
            // "left" as work; empty pieces are dropped.
            if( actionName.IndexOf( ":" ) == -1 )
            {
                return m_Action.Request( actionName, null );
            }
            else
            {
                string[] param = actionName.Split( new char[]{ ':' }, System.StringSplitOptions.RemoveEmptyEntries );
                return m_Action.Request( param[0], param[1] );
            }
        }
        return false;
    }

    /// <summary>
    /// リクエスト優先度を最優先にして行動を開始する
    /// </summary>
    public virtual bool RequestActionForce( object actionType, object work )
    {
        // Forced requests go through the controller's priority path and ignore visibility.
        if( m_Action != null ) { return m_Action.RequestForce( (int)actionType, work ); }
        return false;
    }
    public virtual bool RequestActionForce( object actionType )
    {
        return RequestActionForce( actionType, null );
    }
    public virtual bool RequestActionForce( string actionName, object work )
    {
        if( m_Action != null ) { return m_Action.RequestForce( actionName, work ); }
        return false;
    }
    public virtual bool RequestActionForce( string actionName )
    {
        if( m_Action != null )
        {
            if( actionName.IndexOf( ":" ) == -1 )
            {
                return m_Action.RequestForce( actionName, null );
            }
            else
            {
                string[] param = actionName.Split( new char[]{ ':' }, System.StringSplitOptions.RemoveEmptyEntries );
                return m_Action.RequestForce( param[0], param[1] );
            }
        }
        return false;
    }

    /// <summary>
    /// 行動情報の取得
    /// </summary>
    public virtual int GetActionType()
    {
        // Returns 0 when there is no controller.
        if( m_Action != null ) { return m_Action.GetActionType(); }
        return 0;
    }
    
    /// <summary>
    /// 行動しているか
    /// </summary>
    public virtual bool IsAction( object actionType )
    {
        if( m_Action != null ) { return m_Action.IsAction( (int)actionType ); }
        return false;
    }
    
    /// <summary>
    /// 行動をリクエストしているか
    /// </summary>
    /// <remarks>
    /// AIで遷移待ちしているか調べるのに使用する
    /// </remarks>
    public virtual bool IsActionRequest( object actionType )
    {
        if( m_Action != null ) { return m_Action.IsAction( (int)actionType ); }
        return false;
    }
    
    /// <summary>
    /// 行動を持っているか
    /// </summary>
    public virtual bool HasAction( object actionType )
    {
        // False without a controller.
        if( m_Action != null ) { return m_Action.HasAction( (int)actionType ); }
        return false;
    }

    /// <summary>
    /// 行動パラメータを取得する
    /// </summary>
    public virtual sysActionBase GetAction()
    {
        if( m_Action != null ) { return m_Action.GetAction(); }
        return null;
    }

    /// <summary>
    /// 行動パラメータを取得する
    /// </summary>
    public virtual sysActionBase GetAction( object actionType )
    {
        if( m_Action != null ) { return m_Action.GetAction( (int)actionType ); }
        return null;
    }
    #endregion

    
    
    
    #region 行動制御
    /// <summary>
    /// 割り込み処理
    /// </summary>
    protected virtual void InterruptAction() {}
    #endregion


    /// <summary>
    /// AIパラメータ
    /// </summary>
    #region AI
    /// <summary>
    /// Gambit
    /// </summary>
    /// <param name="sw"></param>
    public virtual void SetGambitPause(bool sw)
    {
        // Gambit pausing is stored on the element.
        m_ElementBase.SetGambitPause( sw );
    }

    #region Gambit コルーチン
    /// <summary>
    /// Saves a parent node and the index of the child being visited, so GambitCoroutine can return
    /// to the next sibling after finishing a nested branch.
    /// </summary>
    class ParamStack
    {
        internal appGambit.Param gambit;
        internal int i;

        internal ParamStack(appGambit.Param gb, int id)
        {
            gambit = gb;
            i = id;
        }
    }

    /// <summary>
    /// Stack of parent positions for the coroutine's descent; UpdateGambitCoroutine clears it
    /// whenever the coroutine restarts.
    /// </summary>
    private Stack<ParamStack> m_ParamStack = new Stack<ParamStack>();
    /// <summary>
    /// Running gambit coroutine; it stays null when no command in the tree has type 64 or higher.
    /// </summary>
    private System.Collections.IEnumerator m_GambitCoroutine = null;
    /// <summary>
    /// Commands chosen for this frame. UpdateGambit executes them against the element and then sets
    /// this back to null.
    /// </summary>
    private List<appGambitCommand> m_CommandList = null;
    /// <summary>
    /// Set by CO_CONTINUE or when the walk finishes; the next UpdateGambitCoroutine then starts a
    /// fresh walk.
    /// </summary>
    private bool isGambitCoroutineRestart = false;
    /// <summary>
    /// OBJECT_DEAD gambit node found during the scan. Its commands override the coroutine's choice
    /// while it and its condition are enabled.
    /// </summary>
    private appGambit.Param m_GambitDead = null;

    /// <summary>
    /// コルーチン使用AIの処理有無を判断する
    /// </summary>
    /// <param name="param"> </param>
    /// <param name="flg"></param>
    private void CheckGambitCoroutine(appGambit.Param param, ref bool flg)
    {
        // Depth-first scan of enabled nodes. Leaves with an OBJECT_DEAD condition are recorded,
        // and the first command of type 64 or higher sets flg and stops the scan, so dead nodes
        // after it are not recorded.
        if (param != null && param.enabled)
        {
            if (param.childs != null)
            {
                for (int i = 0; i < param.childs.Length; ++i)
                {
                    CheckGambitCoroutine(param.childs[i], ref flg);
                    if (flg)
                    {
                        break;
                    }
                }
            }
            else if (!flg)
            {
                foreach (var cmd in param.cmd)
                {
                    if (param.cond.GetConditionType() == appGambitCondition.Type.OBJECT_DEAD)
                    {
                        m_GambitDead = param;
                    }

                    if ((int)cmd.GetCommandType() >= 64)
                    {
                        flg = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// GambitのAIをコルーチンで実行
    /// </summary>
    private System.Collections.IEnumerator GambitCoroutine() 
    {
        // Walks the top-level gambit list in order, one frame per yield. Between yields,
        // UpdateGambit runs whatever m_CommandList holds.
        List<appGambit.Param> lst = m_ElementBase.gambit.List;
        for (int j = 0; j < lst.Count; ++j)
        {
            appGambit.Param p = lst[j];
            int i = 0;
            bool isRestart = true;
            // The restart loop lets the walk descend into a child branch or climb back out without
            // advancing j.
            while (isRestart)
            {
                isRestart = false;
                // Disabled nodes, or nodes whose condition is not enabled, are skipped.
                if (p.enabled && p.cond.enabled)
                {
                    if (p.childs != null)
                    {
                        bool isInclement = true;
                        while (i < p.childs.Length)
                        {
                            appGambit.Param child_p = p.childs[i];
                            if (child_p.enabled && child_p.cond.enabled)
                            {
                                if (child_p.childs == null)
                                {
                                    // A leaf child offers its command list for execution at the
                                    // next yield.
                                    m_CommandList = child_p.cmd;
                                    bool isCoroutine = false;
                                    foreach (appGambitCommand cmd in child_p.cmd)
                                    {
                                        switch (cmd.GetGambitType)
                                        {
                                            // CO_CONTINUE asks for a full restart. The list set
                                            // above still executes this frame, and the next frame
                                            // starts again at the top.
                                            case appGambitCommand.Type.CO_CONTINUE:
                                                isCoroutine = true;
                                                isGambitCoroutineRestart = true;
                                                yield return null;
                                                break;
                                            // CO_WAIT_HERE keeps i on the same child, so that leaf
                                            // is offered again next frame.
                                            case appGambitCommand.Type.CO_WAIT_HERE:
                                                isInclement = false;
                                                isCoroutine = true;
                                                yield return null;
                                                break;
                                        }
                                    }
                                    // A plain leaf takes two frames: its commands run on the
                                    // first, and the second is idle because the list was cleared.
                                    if (!isCoroutine)
                                    {
                                        yield return null;
                                        yield return null;
                                    }
                                }
                                else
                                {
                                    // A child with children of its own is entered: the current
                                    // node and index are pushed and the loop restarts at its first
                                    // child.
                                    m_ParamStack.Push(new ParamStack(p, i));
                                    p = child_p;
                                    i = 0;
                                    isRestart = true;
                                    break;
                                }
                            }
                            if (isInclement)
                            {
                                ++i;
                            }
                            else
                            {
                                isInclement = true;
                            }
                        }
                        // Once a nested branch is exhausted, the walk pops back to its parent and
                        // continues with the next sibling.
                        if (!isRestart && m_CommandList == null && 0 < m_ParamStack.Count)
                        {
                            ParamStack gs = m_ParamStack.Pop();
                            p = gs.gambit;
                            i = gs.i + 1;
                            isRestart = true;
                        }
                    }
                    else
                    {
                        // A top-level leaf is handled the same way; CO_WAIT_HERE steps j back so
                        // the same entry repeats next frame.
                        m_CommandList = p.cmd;

                        bool isCoroutine = false;
                        foreach (var cmd in p.cmd)
                        {
                            switch (cmd.GetGambitType)
                            {
                                case appGambitCommand.Type.CO_CONTINUE:
                                    isCoroutine = true;
                                    isGambitCoroutineRestart = true;
                                    yield return null;
                                    break;
                                case appGambitCommand.Type.CO_WAIT_HERE:
                                    --j;
                                    isCoroutine = true;
                                    yield return null;
                                    break;
                            }
                        }
                        if (!isCoroutine)
                        {
                            yield return null;
                            yield return null;
                        }
                    }
                }
            }
        }

        // Reaching the end asks UpdateGambitCoroutine to rebuild the walk, so the tree loops
        // indefinitely.
        isGambitCoroutineRestart = true;
    }

    private void InitializeGambitCoroutine()
    {
        // The coroutine is only used when some command has type 64 or higher; otherwise the
        // element evaluates the gambit each frame.
        bool flg = false;
        for (int i = 0, max = m_ElementBase.gambit.List.Count; i < max; ++i)
        {
            CheckGambitCoroutine(m_ElementBase.gambit.List[i], ref flg);
            if (flg)
            {
                isGambitCoroutine = true;
                m_GambitCoroutine = GambitCoroutine();
                break;
            }
        }
    }

    private void UpdateGambitCoroutine()
    {
        // Steps the walk one yield. A restart request discards the old iterator and its stack.
        // Commands already placed in m_CommandList still run this frame.
        m_GambitCoroutine.MoveNext();

        if (isGambitCoroutineRestart)
        {
            isGambitCoroutineRestart = false;
            m_ParamStack.Clear();
            m_GambitCoroutine = GambitCoroutine();
        }
        else if (m_GambitDead != null && m_GambitDead.enabled && m_GambitDead.cond.enabled)
        {
            // An enabled dead-condition node replaces whatever the walk chose this frame.
            m_CommandList = m_GambitDead.cmd;
        }
    }
    #endregion

    /// <summary>
    /// AI実行
    /// </summary>
    protected virtual void UpdateGambit()
    {
        // Hidden or sleeping objects run no gambit.
        if( !isEnableDisp || m_ElementBase.IsOption( appObjectElement.OPTION_SLEEP ) )
        {
            return;
        }

        // Lazy one-time setup, done only when the element actually has a gambit.
        if( m_ElementBase.gambit != null && !isGambitInitialized)
        {
            isGambitInitialized = true;
            InitializeGambitCoroutine();
        }

        // gambit初回に何故か例外が出るので初期化後にする
        if (isGambitInitialized)
        {
            // Coroutine objects step their walk; others ask the element for commands without
            // forcing.
            if (m_GambitCoroutine != null)
            {
                UpdateGambitCoroutine();
            }
            else
            {
                m_CommandList = m_ElementBase.UpdateGambit( false );
            }

            // Commands execute against the element and are cleared, so each list runs exactly
            // once.
            if (m_CommandList != null)
            {
                foreach (appGambitCommand cmd in m_CommandList)
                {
                    cmd.Execute(m_ElementBase);
                }
                m_CommandList = null;
            }
        }
    }

    /// <summary>
    /// AI強制実行
    /// </summary>
    public virtual void UpdateGambitForce( appGambitCondition.Type conditionType )
    {
        // Forced evaluation for one condition type. The element is notified of the event first,
        // and this runs regardless of visibility or sleep.
        m_ElementBase.OnGambitEvent( conditionType );
        List<appGambitCommand> cmdList = m_ElementBase.UpdateGambit( true, conditionType );
        if( cmdList != null )
        {
            foreach( appGambitCommand cmd in cmdList )
            {
                cmd.Execute( m_ElementBase );
            }
        }
    }
    
    /// <summary>
    /// AI更新
    /// </summary>
    /// <remarks>
    /// AIが固有に書き換える必要があるところ
    /// ほとんどのキャラクタがこのロジックを通るため慎重に
    /// </remarks>
    protected virtual void UpdateAi() {}

    /// <summary>
    /// 被ダメージ時AI更新
    /// </summary>
    /// <remarks>
    /// 被ダメージ時の属性攻撃発動を優先
    /// </remarks>
    protected virtual void UpdateAi_OnDamage( DamageMessageRegister msgReg ) {}

    #endregion

    
    
    
    #region 特性情報
    /// <summary>
    /// 名前を取得する
    /// </summary>
    public virtual string GetName()
    {
        return m_ElementBase.GetName();
    }
    public string GetDesc()
    {
        return m_ElementBase.GetDesc();
    }

    /// <summary>
    /// 制御フラグ
    /// </summary>
    public virtual void SetCtrl( bool sw )
    {
        // Control lives on the element; losing it counts as action pause.
        m_ElementBase.SetCtrl( sw );
    }

    /// <summary>
    /// 表示フラグ設定
    /// </summary>
    public virtual void SetDisp( bool sw )
    {
        // Acts only on a real change; renderers are switched before the element's flag is updated.
        if( m_ElementBase.IsDisp() != sw )
        {
            _SetDisp( sw );
            m_ElementBase.SetDisp( sw );
        }
    }
    protected virtual void _SetDisp( bool sw )
    {
        // Affects the active draw model, or the whole model when none is set. Only mesh renderers,
        // skinned mesh renderers and sysEffectParticle components are switched.
        GameObject obj = m_DrawModel != null ? m_DrawModel : m_Model;
        if( obj != null )
        {
            if( sw )
            {
                MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();
                for( int i = 0; i < renderers.Length; i++ )
                {
                    renderers[i].enabled = true;
                }

                SkinnedMeshRenderer[] sRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
                for( int i = 0; i < sRenderers.Length; i++ )
                {
                    sRenderers[i].enabled = true;
                }
                
                sysEffectParticle[] particles = obj.GetComponentsInChildren<sysEffectParticle>();
                for( int i = 0; i < particles.Length; i++ )
                {
                    particles[i].DrawEnable();
                }
            }
            else
            {
                MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();
                for( int i = 0; i < renderers.Length; i++ )
                {
                    renderers[i].enabled = false;
                }
                
                SkinnedMeshRenderer[] sRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
                for( int i = 0; i < sRenderers.Length; i++ )
                {
                    sRenderers[i].enabled = false;
                }
                
                sysEffectParticle[] particles = obj.GetComponentsInChildren<sysEffectParticle>();
                for( int i = 0; i < particles.Length; i++ )
                {
                    particles[i].DrawDisable();
                }
            }
        }
    }

    /// <summary>
    /// 表示フラグ取得
    /// </summary>
    public virtual bool GetDisp()
    {
        return m_ElementBase.IsDisp();
    }
    
    /// <summary>
    /// 対象種別を取得
    /// </summary>
    public Side GetSide()
    {
        return m_ElementBase.GetSide();
    }
    public Side GetReverseSide()
    {
        return m_ElementBase.GetReverseSide();
    }
    
    /// <summary>
    /// 種別を取得
    /// </summary>
    public Type GetType()
    {
        // Returns the element's object kind (appObject.Type). Calls made through a plain object
        // reference still reach System.Object.GetType.
        return m_ElementBase.GetType();
    }

    /// <summary>
    /// 座標位置を設定する
    /// </summary>
    public virtual void SetPos( Vector3 pos )
    {
        // An actual move clears both terrain freezes so the next CheckHit re-probes at the new
        // spot.
        if( m_ElementBase.GetPos() != pos )
        {
            m_WallFreeze  = false;
            m_FloorFreeze = false;
        }
        m_ElementBase.SetPos( pos );
    }
    public virtual void SetPos( Vector2 pos )
    {
        // The Vector2 overload and SetPosX/SetPosY write to the element without clearing the
        // freezes.
        m_ElementBase.SetPos( pos );
    }
    
    public virtual void SetPosX( float x )
    {
        m_ElementBase.SetPosX( x );
    }
    public virtual void SetPosY( float y )
    {
        m_ElementBase.SetPosY( y );
    }

    /// <summary>
    /// 座標位置を取得する
    /// </summary>
    public virtual Vector3 GetPos()
    {
        return m_ElementBase.GetPos();
    }

    /// <summary>
    /// 座標位置取得
    /// </summary>
    public virtual Vector3 GetBaseObjectLayerPos()
    {
        return m_ElementBase.GetBaseObjectLayerPos();
    }
    public virtual Vector3 GetBaseObjectLayerPos( Vector3 pos )
    {
        return m_ElementBase.GetBaseObjectLayerPos( pos );
    }

    /// <summary>
    /// AIによるパターン表示オフセット
    /// </summary>
    public virtual Vector3 GetPosOffset()
    {
        return m_ElementBase.GetPosOffset();
    }

    /// <summary>
    /// パターン表示オフセットを加味した座標位置を取得する
    /// </summary>
    public virtual Vector3 GetPosDrawOffset()
    {
        // Element position plus offset, with the draw depth added to z. Hit volumes and effects
        // use this position.
        return m_ElementBase.GetPos() + GetDrawOffset();
    }

    /// <summary>
    /// 表示オフセットを設定する
    /// </summary>
    public virtual void SetOffset( Vector3 offset )
    {
        m_ElementBase.SetOffset( offset );
    }

    /// <summary>
    /// 表示オフセットを取得する
    /// </summary>
    public virtual Vector3 GetOffset()
    {
        return m_ElementBase.GetOffset();
    }

    /// <summary>
    /// モーション、前方向を加味した表示オフセットを取得
    /// </summary>
    public virtual Vector3 GetDrawOffset()
    {
        // Draw depth goes into z so that effects and hits line up with the drawn model.
        Vector3 offset = m_ElementBase.GetOffset();
        offset.z += GetDrawDepth();
        return offset;
    }

    /// <summary>
    /// 表示スケールを設定する
    /// </summary>
    public virtual void SetScl( Vector3 scl )
    {
        m_ElementBase.SetScl( scl );
    }
    public virtual void SetScl( float x, float y, float z )
    {
        m_ElementBase.SetScl( x, y, z );
    }

    /// <summary>
    /// 表示スケールを取得する
    /// </summary>
    public virtual Vector3 GetScl()
    {
        return m_ElementBase.GetScl();
    }

    /// <summary>
    /// 表示スケールを取得する
    /// </summary>
    public virtual Vector3 GetDrawScl()
    {
        // Mirrors x when facing left: a scale of (1, 1, 1) becomes (−1, 1, 1).
        Vector3 scl = m_ElementBase.GetScl();
    
        if( IsDispDircLeft() )
        {
            scl.x *= -1.0f;
        }
    
        return scl;
    }

    /// <summary>
    /// 表示専用奥行きの変更
    /// </summary>
    public virtual void SetDrawDepth( float depth )
    {
        // Overrides the element depth; SetupDrawDepth keeps any non-zero value set here.
        m_DrawDepth = depth;
    }
    /// <summary>
    /// 表示専用奥行き方向を取得
    /// </summary>
    public virtual float GetDrawDepth()
    {
        return m_DrawDepth;
    }

    /// <summary>
    /// 表示ベクトルを設定する
    /// </summary>
    public void SetDispDirc( Vector3 dirc )
    {
        m_ElementBase.SetDispDirc( dirc );
    }
    /// <summary>
    /// 表示ベクトルを設定する：右
    /// </summary>
    public void SetDispDircRight()
    {
        m_ElementBase.SetDispDircRight();
    }
    /// <summary>
    /// 表示ベクトルを設定する：左
    /// </summary>
    public void SetDispDircLeft()
    {
        m_ElementBase.SetDispDircLeft();
    }
    public void ReverseDispDirc()
    {
        m_ElementBase.ReverseDispDirc();
    }
    /// <summary>
    /// 表示ベクトルを取得する
    /// </summary>
    public Vector3 GetDispDirc()
    {
        return m_ElementBase.GetDispDirc();
    }
    /// <summary>
    /// 表示ベクトルを反転して取得する
    /// </summary>
    public Vector3 GetReverseDispDirc()
    {
        // Flips only x, so (1, 0, 0) becomes (−1, 0, 0).
        Vector3 dirc = GetDispDirc();
        dirc.x *= -1.0f;
        return dirc;
    }

    /// <summary>
    /// 判定半径を設定する
    /// </summary>
    public void SetBodyRadius( float size )
    {
        m_BodyRadius = size;
    }
    /// <summary>
    /// 判定半径を取得する
    /// </summary>
    public float GetBodyRadius()
    {
        return m_BodyRadius;
    }
    public void SetBodyHeight( float height )
    {
        m_BodyHeight = height;
    }
    public float GetBodyHeight()
    {
        return m_BodyHeight;
    }
    /// <summary>
    /// 攻撃力判定中心座標を取得する
    /// </summary>
    public Vector3 GetBodyCenter()
    {
        // Only the y of the body offset is applied, so the centre sits straight above the element
        // position.
        Vector3 pos = m_ElementBase.GetPos();
        pos.y += m_BodyOffset.y;
        return pos;
    }
    public Vector3 GetBodyCenter( float heightRate )
    {
        // Scales the body-centre height. An offset y of 1 with rate 0.2 gives 0.2 above the feet,
        // which ChangeModel uses for its effects.
        Vector3 pos = m_ElementBase.GetPos();
        pos.y += ( m_BodyOffset.y * heightRate );
        return pos;
    }
    public Vector3 GetBodyOffset()
    {
        return m_BodyOffset;
    }


    /// <summary>
    /// 勝利フラグの操作
    /// </summary>
    public void SetWinFlagOn()
    {
        m_FlagWin = true;
    }

    public bool GetWinFlag()
    {
        return m_FlagWin;
    }

    /// <summary>
    /// 強制着地
    /// <remarks>ダイアログ時にオブジェクトが浮かないように</remarks>
    /// </summary>
    public void SetForceGround( bool sw )
    {
        // CheckHit snaps to the ground every frame while this flag is set.
        m_FlagForceGround = sw;
    }
    public bool GetForceGround()
    {
        return m_FlagForceGround;
    }

    /// <summary>
    /// 重力無視状態
    /// </summary>
    public void SetIgnoreGrv( bool sw )
    {
        m_FlagIgnoreGrv = sw;
    }
    public bool GetIgnoreGrv()
    {
        return m_FlagIgnoreGrv;
    }

    /// <summary>
    /// キャラごと重力
    /// </summary>
    public void SetGravity( bool flag, float value)
    {
        // The value is stored even when the flag is false, but GetGravity ignores it until the
        // override is on.
        m_OverrideGravity = flag;
        m_Gravity = value;
    }
    public void SetGravity( float value )
    {
        m_OverrideGravity = true;
        m_Gravity = value;
    }
    public float GetGravity()
    {
        // Without an override, the shared GRAVITY constant applies.
        return m_OverrideGravity ? m_Gravity : GRAVITY;
    }
    public void ResetGravity()
    {
        m_OverrideGravity = false;
        m_Gravity = GRAVITY;
    }

    /// <summary>
    /// ローカル情報
    /// </summary>
    public virtual bool IsDefaultLayer()
    {
        return m_ElementBase.IsDefaultLayer();
    }
    public bool IsLocalTeam()
    {
        return m_ElementBase.IsLocalTeam();
    }
    public bool IsLocalPlayer()
    {
        return m_ElementBase.IsLocalPlayer();
    }

    /// <summary>
    /// 移動ベクトルは右方向か
    /// </summary>
    public bool IsDispDircRight()
    {
        return m_ElementBase.IsDispDircRight();
    }

    /// <summary>
    /// 移動ベクトルは左方向か
    /// </summary>
    public bool IsDispDircLeft()
    {
        return m_ElementBase.IsDispDircLeft();
    }

    /// <summary>
    /// 生存してるよ
    /// </summary>
    public bool IsAlive()
    {
        return !m_FlagDead;
    }
    /// <summary>
    /// 死亡しちゃったよ
    /// </summary>
    public bool IsDead()
    {
        return m_FlagDead;
    }
    /// <summary>
    /// 行動を制御出来ない状態？
    /// </summary>
    public virtual bool IsActionPause()
    {
        // Paused when explicitly paused or when the element is not under control.
        return ( m_FlagActionPause || !m_ElementBase.IsCtrl() );
    }
    /// <summary>
    /// 演出中？
    /// </summary>
    public virtual bool IsDirection()
    {
        // True while a direction task is running; UpdateDamage will not let the object die during
        // it.
        return m_TaskDirection != null;
    }
    /// <summary>
    /// 同時攻撃制御条件
    /// </summary>
    public virtual bool IsMultiReceive()
    {
        // Accepts simultaneous hits only while free to act and not inside a direction.
        return !IsActionPause() && !IsDirection();
    }
    /// <summary>
    /// 重力を無視する状態にあるか
    /// </summary>
    public bool IsIgnoreGrv()
    {
        // The element option overrides the local flag.
        if( m_ElementBase.IsOption( appObjectElement.OPTION_IGNOREGRV ) ) { return true; }
        return m_FlagIgnoreGrv;
    }
    #endregion

    
    
    #region ３Dデータの制御
    /// <summary>
    /// 死亡時モデルを持っているか
    /// </summary>
    public virtual bool HasDeadModel( int n )
    {
        // Compares each draw model's name with the n-th dead-model name; n must be within that
        // name list.
        if( m_Model == null ) { return false; }

        appObjectData.AssetBase asset = m_ElementBase.dataBase.GetAsset();
        if( asset != null )
        {
            string[] deadModelNames = asset.GetDeadModelNames();
            if( deadModelNames != null && deadModelNames.Length > 0 )
            {
                for( int i = 0; i < m_DrawModels.Length; i++ )
                {
                    if( m_DrawModels[i].name == deadModelNames[n] )
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// モデルのセットアップ
    /// </summary>
    protected virtual void SetupModel()
    {
        // When the asset lists model names, every child of the model becomes a draw model. Only
        // the first child stays active.
        if( m_Model == null ) { return; }

        appObjectData.AssetBase asset = m_ElementBase.dataBase.GetAsset();
        if( asset != null )
        {
            string[] modelNames = asset.GetModelNames();
            if( modelNames != null && modelNames.Length > 0 )
            {
                m_DrawModels = new GameObject[m_Model.transform.childCount];
                for( int i = 0; i < m_Model.transform.childCount; i++ )
                {
                    m_DrawModels[i] = m_Model.transform.GetChild( i ).gameObject;
                }

                for( int i = 1; i < m_DrawModels.Length; i++ )
                {
                    m_DrawModels[i].SetActive( false );
                }
                
                m_DrawModelNum  = 0;
                m_DrawModel     = m_DrawModels[0];
            }
        }
        
        // Without named models the whole model is drawn, so m_DrawModel is never null after setup
        // when a model exists.
        if( m_DrawModel == null )
        {
            m_DrawModel = m_Model;
        }
        
        // Material caching must follow the draw-model choice, because it reads that model's
        // renderers.
        SetupMaterial();
    }
    
    /// <summary>
    /// 描画対象モデルを切り替える
    /// </summary>
    public virtual void ChangeModel( int n, bool effectDisp )
    {
        // Needs named draw models; requesting the index already shown does nothing.
        if( m_DrawModels == null || m_DrawModels.Length == 0 ) { return; }
        if( m_DrawModelNum == n ) { return; } // 表示中のモデルへの変更は無視

        // The index is stored before the name lookup, so an empty name still counts as switched.
        m_DrawModelNum = n;
        appObjectData.AssetBase asset = m_ElementBase.dataBase.GetAsset();
        if( asset != null )
        {
            string name = asset.GetModelName( n );
            if( !string.IsNullOrEmpty( name ) )
            {
                // The child whose name matches becomes the draw model and is activated; all others
                // are deactivated.
                for( int i = 0; i < m_DrawModels.Length; i++ )
                {
                    if( m_DrawModels[i].name == name )
                    {
                        m_DrawModel = m_DrawModels[i];
                        m_DrawModels[i].SetActive( true );
                    }
                    else
                    {
                        m_DrawModels[i].SetActive( false );
                    }
                }
                
                // Reapplies the element's visibility to the newly active model.
                _SetDisp( m_ElementBase.IsDisp() );
            }
        }
        
        // Shader setters work on cached materials, so the cache is refreshed for the new model.
        SetupMaterial();

        if( effectDisp )
        {
            appObjectData.EffectBase effectBase = m_ElementBase.dataBase.GetEffect( m_DrawModel.name );
            if( effectBase != null )
            {
                string[] names = effectBase.GetEffectNames();
                if( names != null )
                {
                    for( int i = 0; i < names.Length; i++ )
                    {
                        // Each listed effect spawns at 20 percent of body height plus the draw
                        // offset.
                        sysEffect effect = appEffectFactory.Create( names[i], GetBodyCenter( 0.2f ) + GetDrawOffset() );
                        if( effect != null )
                        {
                            if( effect.IsLoopFlag() )
                            {
                                // Looping effects are stopped after one second, so a switch effect
                                // cannot loop forever.
                                effect.SetEventUpdate( ( eff )=>
                                {
                                    if( eff.GetTime() > 1.0f ) { eff.Stop(); }
                                } );
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// 描画対象死亡時モデルを切り替える
    /// </summary>
    public virtual void ChangeDeadModel( int n )
    {
        if( m_DrawModels == null || m_DrawModels.Length == 0 ) { return; }

        // Set to −1 so that any following ChangeModel call is not skipped as a no-op.
        m_DrawModelNum = -1;
        appObjectData.AssetBase asset = m_ElementBase.dataBase.GetAsset();
        if( asset != null )
        {
            string name = asset.GetDeadModelName( n );
            if( !string.IsNullOrEmpty( name ) )
            {
                for( int i = 0; i < m_DrawModels.Length; i++ )
                {
                    if( m_DrawModels[i].name == name )
                    {
                        m_DrawModel = m_DrawModels[i];
                        m_DrawModels[i].SetActive( true );
                    }
                    else
                    {
                        m_DrawModels[i].SetActive( false );
                    }
                }
                
                _SetDisp( m_ElementBase.IsDisp() );
            }
        }
        
        SetupMaterial();
    }
    
    public virtual void SetupMaterial()
    {
        if( m_DrawModel == null ) { return; }
        
        // Rebuilds the material cache from the current draw model's mesh and skinned renderers.
        // Reading Renderer.materials gives per-renderer instances in Unity, so later colour
        // changes affect only this object.
        m_Materials.Clear();

        MeshRenderer[] renderers = m_DrawModel.GetComponentsInChildren<MeshRenderer>();
        foreach( var renderer in renderers )
        {
            for( int i = 0; i < renderer.materials.Length; i++ )
            {
                m_Materials.Add( renderer.materials[i] );
            }
        }

        SkinnedMeshRenderer[] sRenderers = m_DrawModel.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach( var sRenderer in sRenderers )
        {
            for( int i = 0; i < sRenderer.materials.Length; i++ )
            {
                m_Materials.Add( sRenderer.materials[i] );
            }
        }
    }

    /// <summary>
    /// 利用シェーダーの変更
    /// </summary>
    public virtual string ChangeShader( string shaderName )
    {
        // Looks the shader up by name and gives up when it is missing or unsupported. Every shown
        // path returns an empty string.
        if( m_Model == null ) { return string.Empty; }

        // シェーダを探す。
        Shader shader = Shader.Find( shaderName );
        if( shader == null || !shader.isSupported ) { return string.Empty; }
        
        string stringResult = string.Empty;

        // Each material gets the new shader and is recached, so later SetShader* calls reach the
        // changed materials.
        m_Materials.Clear();

        MeshRenderer[] renderers = m_DrawModel.GetComponentsInChildren<MeshRenderer>();
        foreach( var renderer in renderers )
        {
            for( int i = 0; i < renderer.materials.Length; i++ )
            {
                renderer.materials[i].shader = shader;
                m_Materials.Add( renderer.materials[i] );
            }
        }

        SkinnedMeshRenderer[] sRenderers = m_DrawModel.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach( var sRenderer in sRenderers )
        {
            for( int i = 0; i < sRenderer.materials.Length; i++ )
            {
                sRenderer.materials[i].shader = shader;
                m_Materials.Add( sRenderer.materials[i] );
            }
        }
        
        return stringResult;
    }
    
    /// <summary>
    /// 利用シェーダーの変更：Boolean
    /// </summary>
    public virtual void SetShaderValue( string propName, bool sw )
    {
        for( int i = 0; i < m_Materials.Count; i++ )
        {
            Material mat = m_Materials[i];
            
            // Shader flags are floats: true writes 1 and false writes 0.
            mat.SetFloat(  propName, sw ? 1 : 0 );
        }
    }
    
    /// <summary>
    /// 利用シェーダーの変更：色
    /// </summary>
    public virtual void SetShaderColor( string propName, Color col )
    {
        for( int i = 0; i < m_Materials.Count; i++ )
        {
            Material mat = m_Materials[i];

            // Colour flushes and selection edits write through here to every cached material.
            mat.SetColor( propName, col );
        }
    }
    
    /// <summary>
    /// 利用シェーダーの変更
    /// </summary>
    public virtual void SetShaderProperty( string key, int n )
    {
        for( int i = 0; i < m_Materials.Count; i++ )
        {
            Material mat = m_Materials[i];
            
            mat.SetInt( key, n );
        }
    }

    public virtual void ChangeShaderQuality( appCommonParam.RenderLevel level )
    {
    }
    
    #endregion

    
    
    
    #region イベント
    /// <summary>
    /// 演出系依存関係
    /// </summary>
    protected sysTask m_TaskDirection = null;

    /// <summary>
    /// 演出追加
    /// </summary>
    public virtual void AddDirection( System.Collections.IEnumerator proc )
    {
        // The task is created lazily. Update drops it once it reports completion, so a later call
        // starts a fresh task.
        if( m_TaskDirection == null ) { m_TaskDirection = new sysTask(); }
        m_TaskDirection.Add( proc );
    }
    
    /// <summary>
    /// 攻撃カウントの初期化
    /// @param attackId : 攻撃カウントにおける攻撃種別のID
    /// @return         : 引数のidに相当する攻撃(appAttackCountParam.Info)
    /// </summary>
    public appAttackCountParam.Info SetupAttackCount( string attackId )
    {
        // 一旦攻撃カウントを無かったことにする
        m_CountDownEnabled = false;
        // The countdown is disabled first, so a missing data entry leaves it off.
        if( elementBase.dataBase == null ) { return null; }

        appAttackCountParam attackCount = elementBase.dataBase.GetAttackCountParam();
        if( attackCount == null ) { return null; }

        appAttackCountParam.Info info = attackCount.GetInfo( attackId );
        if( info != null )
        {
            // Display window: with interval 10, display 3 and offset 0.5, the countdown starts at
            // 6.5 s.
            m_CountdownDispTime   = info.dispTime;
            // NOTE : CalcAttackInterval 必ずオーバーライドしてください。
            float attackInterval  = CalcAttackInterval();
            // CalcAttackInterval returns 0 in this base class, so without an override the start is
            // negative and the clamp below applies.
            m_CountdownStartTime  = attackInterval - m_CountdownDispTime - info.timeOffset;
            m_CountdownOffsetTime = info.timeOffset;
            
            // A start time at or below zero is clamped. With interval 3, display 3 and offset 0.5,
            // the start becomes 0 and the display time shrinks to 2.5.
            if( m_CountdownStartTime <= 0.0f )
            {
                m_CountdownStartTime =   0.0f;
                m_CountdownDispTime  = attackInterval - info.timeOffset;
            }

            // Elapsed time restarts here. Subclasses reset it again through
            // ResetAttackCountElapse.
            m_CountdownElapse = 0.0f; // AIキャラが攻撃する時間が来た際に、リセットします。
            m_CountDownEnabled = true;

            // 攻撃カウント表示初期化
            CreateUiAttackCount();
            if( m_AttackCount != null )
            {
                // UI is created on demand and starts at the full display time.
                m_AttackCount.SetOffset2D( info.posOffset );
                m_AttackCount.SetValue( m_CountdownDispTime );
            }
        }

        return info;
    }

    /// <summary>
    /// 攻撃カウントの初期化処理が呼ばれるたびに攻撃間隔を返す
    /// @return     : 攻撃間隔
    /// NOTE        : 必ずオーバーライドしてください。
    /// </summary>
    protected virtual float CalcAttackInterval()
    {
        // Base interval is 0; subclasses supply the real value.
        return 0.0f;
    }

    /// <summary>
    /// 攻撃カウントの更新
    /// </summary>
    public virtual void UpdateAttackCount()
    {
        // Elapsed time follows condition-adjusted time, so berserk speeds the countdown up and
        // freeze stops it.
        m_CountdownElapse += GetExperienceDeltaTime();

        float dispTimeIndicate = dispTime;
        // The label shows while the rounded value is between 0 and the display time. With start
        // 6.5 and display 3, elapse 6.0 gives 4 (hidden), 9.8 gives 1, and 11 gives −1 (hidden).
        DispUiAttackCount( 0.0f <= dispTimeIndicate && dispTimeIndicate <= m_CountdownDispTime, dispTimeIndicate );
    }

    /// <summary>
    /// 現在の状態を参照して時間経過を取得する
    /// </summary>
    /// <returns>時間経過量</returns>
    public virtual float GetExperienceDeltaTime()
    {
        // Converts frame time into this object's experienced time from BERSERK, WITHER and FREEZE.
        float deltaTime = sysTimerManager.DeltaTime;
        float fastRate = 0.0f;
        float fastRateRev = 0.0f;
        float fastAdd = 0.0f;
        float fastMul = 1.0f;

        /// 時間の増減処理のありそうな状態だけ参照する

        appCondition.Param pm_berserk = m_Condition.GetParam( appCondition.Type.BERSERK );
        // 時間の増加がある
        if( pm_berserk != null && pm_berserk.work != null )
        {
            // The berserk "anmspd" value is read from the condition's work data, defaulting to 0.
            float an_speed = (float)(MiniJSONUtil.GetSafeFloat( pm_berserk.work, "anmspd", 0 ));

            // ADD adds seconds per frame, MULTIPLEx2 adds to a (1 + x) factor and RATE multiplies.
            // A mode equal to the enum's zero value that matches none of these adds x as a
            // fraction.
            switch( pm_berserk.mode )
            {
            case appCondition.AddMode.ADD: fastAdd += an_speed; break;
            case appCondition.AddMode.MULTIPLEx2: fastRate += an_speed; break;
            case appCondition.AddMode.RATE: fastMul *= an_speed; break;
            default:
                if( pm_berserk.mode == default( appCondition.AddMode ) ) { fastRateRev += an_speed; }
                break;
            }
        }

        /// 状態による時間変化の反映適用
        deltaTime = ( ( ( deltaTime + ( deltaTime * fastRateRev ) ) * ( 1f + fastRate ) ) + fastAdd ) * fastMul;

        // 衰弱状態であるなら、状態による時間変化の反映適用後その値を減速させます。
        deltaTime = m_Condition.CalcValue( appCondition.Type.WITHER, deltaTime );

        appCondition.Param pm_freeze = m_Condition.GetParam( appCondition.Type.FREEZE );

        if( pm_freeze != null )
        {
            // Freeze stops experienced time completely, after any wither adjustment.
            deltaTime = 0.0f;
        }

        return deltaTime;
    }

    /// <summary>
    /// カウントダウンで利用するパラメーターの上書き
    /// </summary>
    /// <param name="t">表示を開始する基準時間</param>
    /// <param name="ofs_x">X値描画オフセット</param>
    /// <param name="col">文字描画カラー</param>
    public void OverwriteCountdown( float t, float ofs_x, Color col )
    {
        // Accepted only while a countdown is enabled and its label exists and is enabled.
        m_IsDispCountdown = false;

        if( m_CountDownEnabled && m_AttackCount && m_AttackCount.enabled )
        {
            // The new display time is t minus the stored offset. At t 5 and offset 0.5 it is 4.5;
            // anything under 2 seconds is rejected.
            m_CountdownDispTime = t - m_CountdownOffsetTime;

            if( 2.0f <= m_CountdownDispTime )
            {
                // Start and elapse both reset, so the display begins at once.
                m_CountdownStartTime = m_CountdownElapse = 0.0f;
                m_IsDispCountdown = true;
                if( m_AttackCount )
                {
                    // An x offset of float.MaxValue means "use the default" of −3; y sits at half
                    // the body height.
                    m_AttackCount.SetOffset3D( new Vector3( ofs_x == float.MaxValue ? -3.0f : ofs_x, GetBodyHeight() * 0.5f ) );
                    m_AttackCount.SetColor( col );
                }
            }
        }
    }

    /// <summary>
    /// 攻撃カウントをリセット(0f)する
    /// </summary>
    public virtual void ResetAttackCountElapse()
    {
        m_CountdownElapse = 0f;
    }

    /// <summary>
    /// ポーズ中処理
    /// </summary>
    protected virtual void OnPaused()
    {
        // During a pause, only UI positions follow the object.
        LateUpdateUi();
    }
    /// <summary>
    /// 死亡話予約処理
    /// </summary>
    protected virtual void OnDeadReserve()
    {
        // Records who dealt the killing hit from this frame's register, then flags forced death so
        // the next UpdateDamage completes it.
        SetDeadSender( m_DamageMessageReg.sender, m_DamageMessageReg.type );
        SetForceDead( true );
        if( IsDefaultLayer() )
        {
            // The death is broadcast to other receivers only from the default layer.
            appBattleEvent.instance.ObjectDead( appBattleEvent.ReceiverGroup.OTHERS, m_ElementBase, m_DamageMessageReg.sender, m_DamageMessageReg.type );
        }
    }
    /// <summary>
    /// 死亡時処理
    /// </summary>
    protected virtual void OnDead()
    {
        // ターゲットをリセット
        m_Target.Clear();

        // 状態を解除
        m_Condition.Clear();

        // 被ダメージ判定を初期化
        SetDamageHitEnable( false );

        // ドロップアイテムの設置
        if( !isEnableDisp )
        {
            // A hidden object is destroyed outright; a visible one drops loot on the default
            // layer.
            m_ElementBase.Destroy();
        }
        else
        {
            if( IsDefaultLayer() )
            {
                CreateDropItem( appCommonParam.DropType.DEAD );
            }
        }

        // Remembered so that OnRevive can put the object back where it died.
        m_DeadPos = GetPos();

        // 不正改造の確認
        m_ElementBase.paramBase.CheatScan();
    }

    /// <summary>
    /// 生き返る処理
    /// </summary>
    public virtual void OnRevive()
    {
        // 死亡してる場合は、生き返らせる
        if( IsDead() )
        {
            // Only a dead object has its hits, terrain checks and motion restored and is moved
            // back to its death position.
            SetDamageHitEnable( true );
            SetHitCheckGeo( true );
            SetHitCheckFloor( true );
            ResetMove();
            SetPos( m_DeadPos );
        }

        // フラグ初期化
        m_FlagDeadReserve = false;
        m_FlagDead = false;
        m_FlagForceDead = false;
        m_FlagWin = false;

        m_ElementBase.ResetDynamicOption();
        SetLife( GetLifeMax(), true );
    }

    /// <summary>
    /// gambit発生がイベント時処理
    /// </summary>
    public virtual void OnGambitEvent( appGambitCommand.Type gambitType )
    {
        // 非アクティブなら有効にする
        if ( !m_ElementBase.IsActive() )
        {
            // Gambit events first wake an inactive element.
            m_ElementBase.SetActive(true);
        }

        if (gambitType == appGambitCommand.Type.DEAD)
        {
            // A living object killed by a gambit command gets drops disabled, so no loot appears.
            // Life 0 then lets UpdateDamage reserve the death.
            if (IsAlive())
            {
                m_ElementBase.SetOption(appObjectElement.OPTION_DROPDISABLE);
            }
            SetLife( 0, true );
        }
    }

    /// <summary>
    /// 行動開始時の通知
    /// </summary>
    public virtual void OnActionBegin( int actionType )
    {
    }

    /// <summary>
    /// 行動終了時の通知
    /// </summary>
    public virtual void OnActionEnd( int actionType )
    {
    }

    /// <summary>
    /// バンドルリソースロード
    /// </summary>
    public GameObject LoadRequest( string name )
    {
        // Requires m_LoadRequest. Loads "<name>.prefab" from the request.
        return m_LoadRequest.LoadObject< GameObject >( name + ".prefab" );
    }
    public GameObject LoadRequestAddBandleName( string name )
    {
        // Prefixes the bundle name with an underscore: bundle "abc" and name "def" load
        // "abc_def.prefab". The NonUnderbar variant would load "abcdef.prefab".
        return m_LoadRequest.LoadObject< GameObject >( m_LoadRequest.name + "_" + name + ".prefab" );
    }
    public GameObject LoadRequestAddBandleNameNonUnderbar(string name)
    {
        return m_LoadRequest.LoadObject<GameObject>(m_LoadRequest.name + name + ".prefab");
    }

    /// <summary>
    /// スナップショット-サスペンド処理
    /// </summary>
    public virtual void OnSuspend( IDictionary json )
    {
    }
    public virtual void OnSuspendOld( sysJson json )
    {
    }
    /// <summary>
    /// スナップショット-リジューム処理
    /// </summary>
    public virtual void OnResume( IDictionary json )
    {
        // A resumed object with zero life is hidden and cannot drop items.
        if( m_ElementBase == null ) { return; }
        if( m_ElementBase.GetLife() == 0 )
        {
            SetDisp( false );
            m_ElementBase.SetOption( appObjectElement.OPTION_DROPDISABLE );
        }
    }
    public virtual void OnResume( sysJson json )
    {
        if( m_ElementBase == null ) { return; }
        if( m_ElementBase.GetLife() == 0 )
        {
            SetDisp( false );
            m_ElementBase.SetOption( appObjectElement.OPTION_DROPDISABLE );
        }
    }
    #endregion
    
    
    #region ステートマシン
    /// <summary>
    /// ステート要求
    /// </summary>
    public void RequestState( string stateName )
    {
        // Requests a transition; the state machine carries it out when it next updates.
        m_State.RequestState( stateName );
    }

    /// <summary>
    /// ステートマシン・ステート変更コールバック
    /// </summary>
    protected virtual void StateChange( sysStateMachine state )
    {
    }

    /// <summary>
    /// ステート・初期化
    /// </summary>
    protected virtual void StateInit( sysStateMachine state )
    {
        // Leaves "init" on its first update.
        RequestState( "load" );
    }
    
    /// <summary>
    /// ステート・アイドル開始
    /// </summary>
    protected virtual void StateIdle_Begin( sysStateMachine state )
    {
    }

    /// <summary>
    /// ステート・アイドル
    /// </summary>
    protected virtual void StateIdle( sysStateMachine state )
    {
    }
    
    /// <summary>
    /// ステート・アイドル終了
    /// </summary>
    protected virtual void StateIdle_End( sysStateMachine state )
    {
    }

    /// <summary>
    /// ステート・ロード開始
    /// </summary>
    protected virtual void StateLoad_Begin( sysStateMachine state )
    {
    }
    
    /// <summary>
    /// ステート・ロード
    /// </summary>
    protected virtual void StateLoad( sysStateMachine state )
    {
        // Waits until the bundle request is no longer busy; with no request, setup follows at
        // once.
        if( m_LoadRequest != null )
        {
            if( !m_LoadRequest.isBusy )
            {
                RequestState( "setup" );
            }
        }
        else
        {
            RequestState( "setup" );
        }
    }
    
    /// <summary>
    /// ステート・ロード終了
    /// </summary>
    protected virtual void StateLoad_End( sysStateMachine state )
    {
    }
    
    /// <summary>
    /// ステート・セットアップ開始
    /// </summary>
    protected virtual void StateSetup_Begin( sysStateMachine state )
    {
    }

    /// <summary>
    /// ステート・セットアップ
    /// </summary>
    protected virtual void StateSetup( sysStateMachine state )
    {
        // Setup itself completes in StateSetup_End, which is registered as the end handler of
        // "setup" and so runs as this transition happens.
        RequestState( "idle" );
    }
    
    /// <summary>
    /// ステート・セットアップ終了
    /// </summary>
    protected virtual void StateSetup_End( sysStateMachine state )
    {
        // The object is forced visible during setup so components and renderers are in a known
        // state, then restored to its previous visibility.
        bool isDisp = GetDisp();
        SetDisp( true );
        SetupComponent();
        SetupAnimation();
        // Hits are built, placed immediately and resolved against terrain before parameters,
        // attacks, actions and sound are set up.
        SetupHit();
        UpdateHit(true);
        CheckHit();
        SetupParam();
        SetupAttackParam();
        SetupAction();
        SetupSound();
        if( m_Model != null )
        {
            // The model is re-centred under this object.
            m_Model.transform.localPosition = Vector3.zero;
        }

        // The appear event fires once per setup.
        UpdateGambitForce( appGambitCondition.Type.OBJECT_APPEAR_ONEOF );

        // Objects flagged for default air mode start at their hover height.
        if (m_ElementBase.IsOption(appObjectElement.OPTION_DEFAULTAIRMODE))
        {
            m_ElementBase.SetPos(GetAirPos());
            SetMoveModeAir();
        }

        SetDisp(isDisp);

        m_ElementBase.paramBase.CheatScan();
        // From the next frame, Update runs the full per-frame processing.
        m_Valid = true;

        // Setup-only references are dropped; m_LoadRequest stays for later prefab loads.
        m_ObjectRequest = null;
		m_LoadObject = null;
	}
    #endregion
    
    
    
    #region デバック
    /// <summary>
    /// Conditional on UNITY_EDITOR, so calls to these helpers are omitted from builds without that
    /// symbol.
    /// </summary>
    [System.Diagnostics.Conditional( "UNITY_EDITOR" )]
    public void ActionDebugLog( string str, bool trace_fla )
    {
    }

    /// <summary>
    /// ActionDebugウインドウが開いてる場合に 閉じる
    /// </summary>
    [System.Diagnostics.Conditional( "UNITY_EDITOR" )]
    public void CloseWindow()
    {
    }
    #endregion
    
    
    
    #region アニメーションイベント
    /// <summary>
    /// アニメーションイベント全般
    /// </summary>
    public virtual void OnAnimationEvent( sysAnimationEvent.Action action )
    {
        // Dispatches by event type; unknown types are ignored.
        switch( action.type )
        {
        case sysAnimationEvent.ActionType.ATTACK:  OnAnimationEvent_Attack(action); break;
        case sysAnimationEvent.ActionType.EFFECT:  OnAnimationEvent_Effect(action); break;
        case sysAnimationEvent.ActionType.SE:      OnAnimationEvent_Se(action);     break;
        case sysAnimationEvent.ActionType.VOICE:   OnAnimationEvent_Voice(action);  break;
        case sysAnimationEvent.ActionType.OTHER:   OnAnimationEvent_Other(action);  break;
        }
    }

    /// <summary>
    /// アニメーションイベント・攻撃発動
    /// </summary>
    public virtual void OnAnimationEvent_Attack( sysAnimationEvent.Action action )
    {
        // The attack fires from AttackInfo first, then the current action is notified. m_Action
        // must exist.
        OnAttack();

        if( m_Action.current != null ) { m_Action.current.OnAnimation_Attack( action ); }
    }

    /// <summary>
    /// アニメーションイベント・エフェクト制御
    /// </summary>

    public virtual void OnAnimationEvent_Effect( sysAnimationEvent.Action action )
    {
        // The parameters are the effect key, an offset, a z rotation and an optional child to
        // attach to by name.
        sysValueList param = action.valueList;
        string key         = param.GetFieldString( "effect" );
        Vector3 ofs        = param.GetFieldVector3( "offset" );
        float rot          = param.GetFieldFloat( "rot" );
        Transform trans    = null;

        // The attach child is searched for anywhere under this object; when it is not found, the
        // effect spawns at the draw position.
        if( param.HasField( "attach" ) )
        {
            string attachName = param.GetFieldString( "attach", null );
            GameObject obj = GameObjectUtil.FindChildAll( gameObject, attachName );
            if( obj != null )
            {
                trans = obj.transform;
            }
        }
        
        // Modes: 1 plays and registers the effect, 2 stops a registered effect, 3 limits a
        // registered effect's lifetime, and any other value plays without registering.
        int mode = action.valueList.GetFieldInt( "mode" );
        if( mode == 1 ) // 再生
        {
            // 用途不明のイベントはリストによって制御できる
            string enum_str = action.valueList.GetFieldString( "enum" );
            // An "enum" string picks the slot; an unknown string falls back to NONE.
            Effect type = GetEffectType( enum_str );

            switch( type )
            {
            // 武器再生
            case Effect.ATTACK:
                if( trans != null )
                {
                    // Attack and trail effects need the attach child and are created as its
                    // children.
                    CreateEffect_Attack( key, trans, ofs, rot );
                }
                break;
                
                // 武器軌跡
            case Effect.ATTACK_TRAIL:
                if( trans != null )
                {
                    CreateEffect_AttackTrail( key, trans, ofs, rot );
                }
                break;

                // 足跡
            case Effect.FOOT_SMOKE:
                // Foot smoke ignores the key and uses a fixed effect at this object.
                CreateEffect_FootSmoke();
                break;

                // ダッシュ
            case Effect.DASH:
                if( trans != null )
                {
                    Vector3 dirc = param.GetFieldVector3( "dirc" );
                    CreateEffect_Dash( key, trans, dirc );
                }
                break;
                
            default:
                if( trans != null )
                {
                    // The sync flags decide whether the effect follows the attach point's position
                    // and rotation.
                    bool syncPos = param.GetFieldBool( "syncPos", false );
                    bool syncRot = param.GetFieldBool( "syncRot", false );
                    bool syncDirc = param.GetFieldBool( "syncDirc", false );
                    sysEffect effect = appEffectFactory.Create( key, trans, syncPos, syncRot );
                    if( effect != null )
                    {
                        // Facing left mirrors the x offset and turns the effect 180° around Y.
                        if( syncDirc && IsDispDircLeft() )
                        {
                            effect.SetOffset( new Vector3( ofs.x * -1f, ofs.y, ofs.z ) );
                            effect.SetRot( new Vector3( 0.0f, 180f, rot ) );
                        }
                        else
                        {
                            effect.SetOffset( ofs );
                            effect.SetRot( rot );
                        }
                        // Registering stores the effect in its slot so modes 2 and 3 can find it
                        // later.
                        RegisterEffect( type, effect );
                    }
                }
                else
                {
                    sysEffect effect = appEffectFactory.Create( key, GetPosDrawOffset() );
                    if( effect != null )
                    {
                        bool syncDirc = param.GetFieldBool( "syncDirc", false );
                        if( syncDirc && IsDispDircLeft() )
                        {
                            effect.SetOffset( new Vector3( ofs.x * -1f, ofs.y, ofs.z ) );
                            effect.SetRot( new Vector3( 0.0f, 180f, rot ) );
                        }
                        else
                        {
                            effect.SetOffset( ofs );
                            effect.SetRot( rot );
                        }
                        RegisterEffect( type, effect );
                    }
                }
                break;
            }
        }
        else if( mode == 2 ) // 停止
        {
            // 停止は必ず登録して使用
            string enum_str = action.valueList.GetFieldString( "enum" );
            Effect type = GetEffectType( enum_str );
            // Stops and clears whatever is registered in the slot.
            RemovetEffect( type );
        }
        else if( mode == 3 ) // 時間
        {
            // 停止は必ず登録して使用
            string enum_str = action.valueList.GetFieldString( "enum" );
            float time = action.valueList.GetFieldFloat( "time" );
            Effect type = GetEffectType( enum_str );
            sysEffect effect = GetEffect( type );
            if( effect != null )
            {
                // Stops the registered effect once its own time exceeds the given value; a time of
                // 0.5 gives half a second.
                effect.SetEventUpdate( ( eff ) =>
                {
                    if( eff.GetTime() > time ) { eff.Stop(); }
                } );
            }
        }
        else
        {
            // デフォルトの処理
            if( trans != null )
            {
                bool syncPos = param.GetFieldBool( "syncPos", false );
                bool syncRot = param.GetFieldBool( "syncRot", false );
                bool syncDirc = param.GetFieldBool( "syncDirc", false );
                sysEffect effect = appEffectFactory.Create( key, trans, syncPos, syncRot );
                if( effect != null )
                {
                    if( syncDirc && IsDispDircLeft() )
                    {
                        effect.SetOffset( new Vector3( ofs.x * -1f, ofs.y, ofs.z ) );
                        effect.SetRot( new Vector3( 0.0f, 180f, rot ) );
                    }
                    else
                    {
                        effect.SetOffset( ofs );
                        effect.SetRot( rot );
                    }
                }
            }
            else
            {
                sysEffect effect = appEffectFactory.Create( key, GetPosDrawOffset() );
                if( effect != null )
                {
                    bool syncDirc = param.GetFieldBool( "syncDirc", false );
                    if( syncDirc && IsDispDircLeft() )
                    {
                        effect.SetOffset( new Vector3( ofs.x * -1f, ofs.y, ofs.z ) );
                        effect.SetRot( new Vector3( 0.0f, 180f, rot ) );
                    }
                    else
                    {
                        effect.SetOffset( ofs );
                        effect.SetRot( rot );
                    }
                }
            }
        }
    }

    /// <summary>
    /// アニメーションイベント・効果音
    /// </summary>
    public virtual void OnAnimationEvent_Se( sysAnimationEvent.Action action )
    {
        if( action.valueList == null )
        {
            appDebugMenu.LogWarning( "SEイベントの変数リストが存在しません" );
            return;
        }
        // Sound effects play only on the default layer.
        if( !IsDefaultLayer() ) { return; }
        
        int type = action.valueList.GetFieldInt( "value", 0 );
        string seName = action.valueList.GetFieldString( "name" );
        float volume = 1f;
        // A "value" of 1 restricts the sound to the local last area.
        if( type == 1 && !appStageSetting.IsLocalLastArea() ) { return; }
        
        // Volume defaults to 1 unless the event supplies one.
        if( action.valueList.HasField( "volume" ) )
        {
            volume = action.valueList.GetFieldFloat( "volume" );
        }
        
        if( !string.IsNullOrEmpty( seName))
        {
            appSoundManager.instance.PlaySE( seName, volume );
        }
    }

    /// <summary>
    /// アニメーションイベント・ボイス
    /// </summary>
    public virtual void OnAnimationEvent_Voice( sysAnimationEvent.Action action )
    {
        if( action.valueList == null )
        {
            appDebugMenu.LogWarning( "VOICEイベントの変数リストが存在しません" );
            return;
        }
        if( !IsDefaultLayer() ) { return; }

        string voiceName = action.valueList.GetFieldString( "name" );
        float volume = 1f;

        if( action.valueList.HasField( "volume" ) )
        {
            volume = action.valueList.GetFieldFloat( "volume" );
        }
        
        if( !string.IsNullOrEmpty( voiceName ) )
        {
            // Played through PlayVOICE(string), which prefers clips loaded with this object.
            PlayVOICE( voiceName, volume );
        }
    }

    /// <summary>
    /// アニメーションイベント・その他
    /// </summary>
    public virtual void OnAnimationEvent_Other( sysAnimationEvent.Action action )
    {
        if( action.valueList == null )
        {
            appDebugMenu.LogWarning( "アニメーションイベントの変数リストが存在しません" );
            return;
        }

        // The "type" integer maps onto AnimtationEvent_OtherType.
        AnimtationEvent_OtherType type = (AnimtationEvent_OtherType)action.valueList.GetFieldInt( "type" );
        switch( type )
        {
        case AnimtationEvent_OtherType.GEOHIT_ON:
            {
                // A "hit" name targets one geometry line; without one, all lines are toggled.
                string name = action.valueList.GetFieldString( "hit" );
                if( !string.IsNullOrEmpty( name ) )
                {
                    SetGeoHitEnable( true, name );
                }
                else
                {
                    SetGeoHitEnable( true );
                }
                break;
            }
        case AnimtationEvent_OtherType.GEOHIT_OFF:
            {
                string name = action.valueList.GetFieldString( "hit" );
                if( !string.IsNullOrEmpty( name ) )
                {
                    SetGeoHitEnable( false, name );
                }
                else
                {
                    SetGeoHitEnable( false );
                }
                break;
            }

        case AnimtationEvent_OtherType.DAMAGEHIT_ON:
            {
                // A "hit" name toggles one damage volume; without one, the whole group and the
                // weak labels are toggled.
                string name = action.valueList.GetFieldString( "hit" );
                if( !string.IsNullOrEmpty( name ) )
                {
                    SetDamageHitEnable( true, name );
                }
                else
                {
                    SetDamageHitEnable( true );
                }
                break;
            }

        case AnimtationEvent_OtherType.DAMAGEHIT_OFF:
            {
                string name = action.valueList.GetFieldString( "hit" );
                if( !string.IsNullOrEmpty( name ) )
                {
                    SetDamageHitEnable( false, name );
                }
                else
                {
                    SetDamageHitEnable( false );
                }
                break;
            }

        case AnimtationEvent_OtherType.ACTION_EVENT: { OnAnimationEvent_Action( action ); break; }
        case AnimtationEvent_OtherType.MOVE:         { OnAnimationEvent_Move( action );   break; }
        case AnimtationEvent_OtherType.MOVE_FORWARDSTOP: { ResetForwardMove(); break; }
        case AnimtationEvent_OtherType.MOVE_UPPERSTOP: { ResetUpperMove(); break; }
        case AnimtationEvent_OtherType.CAMERA_SHAKE: { OnAnimationEvent_CameraShake( action ); break; }
        case AnimtationEvent_OtherType.REMOVE_PROJECTILE:
        {
            // Kills the most recent projectile this object created and forgets it.
            if( m_Projectile != null )
            {
                m_Projectile.ForceDead();
                m_Projectile = null;
            }
            break;
        }
        
        case AnimtationEvent_OtherType.REQUEST_PROJECTILE_EVENT:
        {
            if( m_Projectile != null )
            {
                // Forwards an outer request to the live projectile, if there is one.
                m_Projectile.RequestOuter();
            }
            break;
        }
        }
    }
    /// <summary>
    /// アニメーションイベント・アクション
    /// </summary>
    public virtual void OnAnimationEvent_Action( sysAnimationEvent.Action action )
    {
        // Passes the event to the current action, if any. m_Action must exist.
        if( m_Action.current != null ) { m_Action.current.OnAnimation( action ); }
    }
    /// <summary>
    /// アニメーションイベント・移動
    /// </summary>
    public virtual void OnAnimationEvent_Move( sysAnimationEvent.Action action )
    {
        // Starts a forward move from the event. Speeds at or below epsilon are ignored.
        bool back = action.valueList.GetFieldBool( "back" );
        float speed = action.valueList.GetFieldFloat( "speed" );
        float speedBreak = action.valueList.GetFieldFloat( "break" );

        if( speed > float.Epsilon  )
        {
            // Direction follows the side, not the facing: allies move right and others left, and
            // "back" reverses that.
            if( back )
            {
                if( isAlly )   { SetMoveDircLeft(); }
                else        { SetMoveDircRight(); }
            }
            else
            {
                if( isAlly )   { SetMoveDircRight(); }
                else        { SetMoveDircLeft(); }
            }

            // A break value overrides the default braking for this move only.
            if( speedBreak > float.Epsilon )
            {
                SetFowardSpeed( speed, speedBreak );
            }
            else
            {
                SetFowardSpeed( speed );
            }
       }

    }

    public virtual void OnAnimationEvent_CameraShake( sysAnimationEvent.Action action )
    {
        // Camera shakes are requested only from the default layer.
        if( !IsDefaultLayer() ) { return; }

        string mode = action.valueList.GetFieldString( "mode" );
        if( mode == "X" )
        {
            // Both axes combine a random shake and a spring shake with their own strength and
            // hold, each seeded randomly.
            float time = action.valueList.GetFieldFloat( "time", 0.5f );
            float rpow = action.valueList.GetFieldFloat( "rpow", 0.9f );
            float spow = action.valueList.GetFieldFloat( "spow", 0.9f );
            float rhold = action.valueList.GetFieldFloat( "rhold", 0.9f );
            float shold = action.valueList.GetFieldFloat( "shold", 0.7f );
            appCameraOperator.instance.RequestShakeX( sysShaker.Type.RANDOM, Random.Range( -65535, 65535 ), time, new Vector3( rpow, 0f, 0f ), rhold );
            appCameraOperator.instance.RequestShakeX( sysShaker.Type.SPRING, Random.Range( -65535, 65535 ), time, new Vector3( spow, 0f, 0f ), shold );
        }
        else if( mode == "Y" )
        {
            float time = action.valueList.GetFieldFloat( "time", 0.5f );
            float rpow = action.valueList.GetFieldFloat( "rpow", 0.9f );
            float spow = action.valueList.GetFieldFloat( "spow", 0.9f );
            float rhold = action.valueList.GetFieldFloat( "rhold", 0.9f );
            float shold = action.valueList.GetFieldFloat( "shold", 0.7f );
            appCameraOperator.instance.RequestShakeY( sysShaker.Type.RANDOM, Random.Range( -65535, 65535 ), time, new Vector3( 0f, rpow, 0f ), rhold );
            appCameraOperator.instance.RequestShakeY( sysShaker.Type.SPRING, Random.Range( -65535, 65535 ), time, new Vector3( 0f, spow, 0f ), shold );
        }
    }
    #endregion
    
    
    #region 攻撃処理
    /// <summary>
    /// 依存関係
    /// </summary>
    protected Dictionary<string, AttackParam> m_AttackParams = new Dictionary<string, AttackParam>();

    /// <summary>
    /// Most recent projectile spawned by this object; REMOVE_PROJECTILE and
    /// REQUEST_PROJECTILE_EVENT act on it.
    /// </summary>
    public  appProjectile                               projectile           { get{ return m_Projectile; } set{ m_Projectile = value; } }

    /// <summary>
    /// 攻撃情報の初期化
    /// </summary>
    public virtual void InitializeAttack()
    {
        // 現在は１つのみ
        m_AttackInfo      = new AttackInfo[1];
        // Starts with one slot; SetAttackInfo enlarges the array when a higher index is used.
        m_AttackInfo[ 0 ] = new AttackInfo();

        ResetAttackWaitTime();
    }

    /// <summary>
    /// ワザパラメータ初期化
    /// </summary>
    protected void SetupAttackParam( GameObject attack_owner )
    {
        // Builds one AttackParam per attack name from the element's parameters. A duplicate name
        // is logged and the first entry is kept.
        appObjectData.ParamBase prm = m_ElementBase.paramBase;
        if( prm != null )
        {
            // 攻撃パラメータ化
            if( prm.GetAttackCount() > 0 )
            {
                foreach( appAttackParam.Attack attack in prm.GetAttacks() )
                {
                    if( m_AttackParams.ContainsKey( attack.name ) )
                    {
                        appDebugMenu.LogError( "同名の攻撃ＩＤが設定されています > name=" + GetName() + "(" + GetId() + "), attackId=" + attack.name );
                    }
                    else
                    {
                        m_AttackParams.Add( attack.name, new AttackParam( attack_owner, attack ) );
                    }
                }
            }
        }
    }

    /// <summary>
    /// ワザパラメータ初期化
    /// </summary>
    public virtual void SetupAttackParam()
    {
        // Uses this GameObject as the owner in which attach children are searched.
        SetupAttackParam( gameObject );
    }

    /// <summary>
    /// 攻撃情報の廃棄
    /// </summary>
    public virtual void ReleaseAttack(){}
 
    /// <summary>
    /// 攻撃更新
    /// </summary>
    public virtual void UpdateAttack()
    {
        // Attack hit results refresh every frame except during hit stop.
        if (m_AttackHit != null)
        {
            m_AttackHit.Update();
        }
    }

    /// <summary>
    /// 攻撃する事をリクエストする
    /// </summary>
    public virtual bool RequestAttackAction( object work ) { return false; }

    /// <summary>
    /// 攻撃する事をリクエストする
    /// </summary>
    public bool RequestAttackAction() 
    {
        bool res = RequestAttackAction( null );
        
        return res;
    }
    /// <summary>
    /// 攻撃ＩＤを取得する
    /// </summary>
    public string GetAttackId()
    {
        return m_ElementBase.GetAttackId();
    }    

    /// <summary>
    /// 攻撃パラメータ辞書を取得する
    /// </summary>
    public virtual Dictionary<string,AttackParam> GetAttackDictionary()
    {
        return m_AttackParams;
    }
    /// <summary>
    /// 攻撃パラメータを取得する
    /// </summary>
    public virtual AttackParam GetAttackParam( string name )
    {
        // Returns null for empty or unknown names.
        if( string.IsNullOrEmpty( name ) ) { return null; }
        if( !m_AttackParams.ContainsKey( name ) ) { return null; }
        return m_AttackParams[name];
    }

    /// <summary>
    /// 攻撃ウェイトを更新する
    /// </summary>
    public virtual void UpdateAttackWaitTime()
    {
        // Wait time uses raw frame time, unaffected by slow or conditions.
        m_AttackWaitTime += sysTimerManager.DeltaTime;
    }
    /// <summary>
    /// 攻撃ウェイトをリセットする
    /// </summary>
    public virtual void ResetAttackWaitTime()
    {
        m_AttackWaitTime = 0.0f;
    }

    /// <summary>
    /// 攻撃連続処理の段階
    /// </summary>
    public virtual float GetAttackWaitTime()
    {
        return m_AttackWaitTime;
    }
    public virtual int GetAttackCombo()
    {
        return m_AttackCombo;
    }
    public virtual void AddAttackCombo()
    {
        m_AttackCombo ++;
    }
    public virtual void ClearAttackCombo()
    {
        // The combo counter restarts at 1, not 0.
        m_AttackCombo = 1;
    }
    /// <summary>
    /// 攻撃パラメータを持っているか
    /// </summary>
    public virtual bool IsAttackParam( string name )
    {
        if( !m_AttackParams.ContainsKey( name ) ) { return false; }
        return true;
    }
    /// <summary>
    /// 攻撃対象がいる判定
    /// </summary>
    public virtual bool IsAttackTarget()
    {
        // True when the attack volumes currently report any hit.
        if( m_AttackHit.GetResultNum() > 0 ) { return true; }
        return false;
    }
    public virtual bool IsAttackTarget( bool idDircRight )
    {
        // Filters the results to those in the given direction from this position.
        if( m_AttackHit.GetResult( GetPos(), idDircRight ) != null ) { return true; }
        return false;
    }
    
    /// <summary>
    /// 自動攻撃した際のチェック項目
    /// </summary>
    public virtual bool IsAutoAttack()
    {
        if( IsAttackTarget() ) { return true; }
        return false;
    }
    #endregion
    
    
    
    #region 攻撃情報
    /// <summary>
    /// 攻撃インパクト情報を取得する
    /// </summary>
    protected AttackInfo[] m_AttackInfo = null;
    /// <summary>
    /// Time since the last ResetAttackWaitTime.
    /// </summary>
    protected float m_AttackWaitTime = 0.0f;
    /// <summary>
    /// Combo step, starting at 1.
    /// </summary>
    protected int m_AttackCombo = 1;

    /// <summary>
    /// 弾の取得
    /// </summary>
    protected appProjectile m_Projectile = null;


	/// <summary>
	/// Clears every slot but keeps the array size.
	/// </summary>
	public virtual void ClearAttackInfo()
    {
        if( m_AttackInfo != null )
        {
            for( int i = 0; i < m_AttackInfo.Length; i++ )
            {
                if( m_AttackInfo[i] != null )
                {
                    m_AttackInfo[i].Clear();
                }
            }
        }
    }

    public virtual AttackInfo SetAttackInfo( int n, appObject.DamageType damageType, appSpecialParam.Attack specialParam, AttackParam attackParam,  appAttackHit attackHit, Vector3 attackPos )
    {
        // A null array, for example after SetAttackInfo(null), makes this return null.
        if( m_AttackInfo != null )
        {
            if( m_AttackInfo.Length <= n )
            {
                // Grows to n + 1 and fills new slots: with length 1 and n = 2, slots 1 and 2 are
                // created.
                System.Array.Resize( ref m_AttackInfo, n+1 );
                for( int i = 0; i < m_AttackInfo.Length; i++ )
                {
                    if( m_AttackInfo[i] == null )
                    {
                        m_AttackInfo[i] = new AttackInfo();
                    }
                }
            }
            
            m_AttackInfo[n].damageType    = damageType;
            m_AttackInfo[n].specialParam  = specialParam;
            m_AttackInfo[n].attackParam   = attackParam;
            m_AttackInfo[n].attackHit     = attackHit;
            m_AttackInfo[n].attackPos     = attackPos;
            // The damage rate is reset to 1 on every assignment.
            m_AttackInfo[n].damageRate    = 1.0f;

            return m_AttackInfo[n];
        }
        return null;
    }

    public virtual AttackInfo SetAttackInfo( int n, appObject.DamageType damageType, AttackParam attackParam,  appAttackHit attackHit, Vector3 attackPos )
    {
        return SetAttackInfo( n, damageType, null, attackParam, attackHit, attackPos );
    }

    public virtual AttackInfo SetAttackInfo( int n, appObject.DamageType damageType, AttackParam attackParam,  appAttackHit attackHit )
    {
        return SetAttackInfo( n, damageType, null, attackParam, attackHit, Vector3.zero );
    }
    public virtual AttackInfo SetAttackInfo( DamageType damageType, AttackParam attackParam,  appAttackHit attackHit, Vector3 attackPos )
    {
        return SetAttackInfo( 0, damageType, null, attackParam, attackHit, attackPos );
    }
    public virtual AttackInfo SetAttackInfo( DamageType damageType, AttackParam attackParam,  appAttackHit attackHit )
    {
        return SetAttackInfo( 0, damageType, null, attackParam, attackHit, Vector3.zero );
    }
    public virtual AttackInfo SetAttackInfo( DamageType damageType, appSpecialParam.Attack specialParam, AttackParam attackParam,  appAttackHit attackHit )
    {
        return SetAttackInfo( 0, damageType, specialParam, attackParam, attackHit, Vector3.zero );
    }
    public virtual void SetAttackInfo( AttackInfo[] info )
    {
        // Replaces the whole array. Callers then own the slot layout, and null disables OnAttack.
        m_AttackInfo = info;
    }

    /// <summary>
    /// アタック時処理
    /// </summary>
    protected virtual void Attack( AttackInfo atkInfo )
    {
        AttackParam atkParam = atkInfo.attackParam;
        appSpecialParam.Attack special = atkInfo.specialParam;

        // A disabled attack parameter produces nothing.
        if( atkParam.param.enabled == false ) { return; }
        
        // プロジェクタイル攻撃
        if( atkParam.param.damageProjectile.isValid )
        {
            appAttackParam.DamageProjectile dmgProj = atkParam.param.damageProjectile;

            // Projectiles start at the draw position, or at the attach child's world position when
            // one is configured.
            Vector3 pos    = GetPosDrawOffset();
            Vector3 offset = dmgProj.posOffset;
            Vector3 target = pos;
            Vector3 dofs   = dmgProj.targetOffset;
            GameObject attachObj = null;
            sysHitController.Result hitResult = null;


            // attachがセットされている場合は、その座標を起点にする。
            bool isDofsApplyDisableFlag = false;

            attachObj = atkParam.attachObj;
            if( attachObj != null )
            {
                pos = attachObj.transform.position;
            }
            
            // The spawn offset mirrors with facing.
            if( IsDispDircLeft() ) { offset.x *= -1f; }
            pos += offset;
            
            // DIRC aims along the target offset, mirrored with facing. A zero offset becomes a
            // tiny +x step so the direction is defined.
            if( dmgProj.targetType == appAttackParam.DamageProjectile.TargetType.DIRC )
            {
                target = pos;
                if( dofs == Vector3.zero ) { dofs.x = 0.001f; } // 向きを決めるのでゼロだと困る
                if( IsDispDircLeft()  ) { dofs.x *= -1f; }
                target += dofs;
                isDofsApplyDisableFlag = true;
            }
            else if( dmgProj.targetType == appAttackParam.DamageProjectile.TargetType.DIRC_WORLD )
            {
                // DIRC_WORLD uses the offset without mirroring.
                target = pos + dofs;
                isDofsApplyDisableFlag = true;
            }
            else if( dmgProj.targetType == appAttackParam.DamageProjectile.TargetType.DIRC_DISP )
            {
                // DIRC_DISP aims a hundredth of a unit along the facing vector.
                target = pos + GetDispDirc() * 0.01f;
                isDofsApplyDisableFlag = true;
            }
            else if( dmgProj.targetType == appAttackParam.DamageProjectile.TargetType.AREA_BASE )
            {
                // AREA_BASE aims at the area's offset plus start plus the target offset.
                appStageSetting.AreaInfo info = elementBase.GetAreaInfo();
                if( info != null )
                {
                    target = info.offset + info.start + dofs;
                }
                isDofsApplyDisableFlag = true;
            }
            else
            {
                bool isBossActGrpNice_Bow = false;
                
                // ロックしてたらロックした対象を狙う。
                if( atkInfo.attackHit != null )
                {
                    // Otherwise the attack aims at the locked hit in the facing direction, if that
                    // object is alive.
                    hitResult = atkInfo.attackHit.GetResultAi( GetPos(), IsDispDircRight() );
                    if( hitResult != null && appObjectUtil.IsAlive( hitResult ) )
                    {
                        target = hitResult.result.intersection;
                    }
                    else // こっちもだめなら逆を見る
                    {
                        // Boss groups that flip their display or use an angle offset, and the
                        // nine-tails boss, retry the lock in the opposite direction.
                        appCharaBossActGrp chkEnemyObj = this as appCharaBossActGrp;
                        if( chkEnemyObj != null )
                        {
                            if( chkEnemyObj.BattleModeDispFlipHH || chkEnemyObj.BattleModeAngleOffset != 0f )
                            {
                                isBossActGrpNice_Bow = true;
                            }

                            // 判定チェック逆のまま
                            if( chkEnemyObj is appCharaBossNineTails )
                            {
                                isBossActGrpNice_Bow = true;
                            }

                            if( isBossActGrpNice_Bow )
                            {
                                hitResult = atkInfo.attackHit.GetResultAi( GetPos(), !IsDispDircRight() );
                                if( hitResult != null && appObjectUtil.IsAlive( hitResult ) )
                                {
                                    target = hitResult.result.intersection;
                                }
                            }
                        }
                    }
                }

                if( hitResult == null )
                {
                    // Without a lock, the shot goes to an explicit attackPos, then to the attack
                    // hit's range, and otherwise the attack is abandoned.
                    if( atkInfo.attackPos != Vector3.zero )
                    {
                        target = atkInfo.attackPos;
                    }
                    else
                    if( atkInfo.attackHit != null )
                    {
                        // 方向は初期位置オフセット適用とする。
                        target = atkInfo.attackHit.GetRange( GetPosOffset(), IsDispDircRight() );
                        isDofsApplyDisableFlag = true;
                    }
                    else
                    {
                        return;
                    }
                }
                
                // The target offset mirrors when facing left; for the reversed boss case it
                // mirrors when facing right instead.
                if( ( !isBossActGrpNice_Bow && IsDispDircLeft() ) || ( isBossActGrpNice_Bow && !IsDispDircLeft() ) )
                {
                    dofs.x *= -1f;
                }
                target += dofs;

                // MINE spawns at the target and continues along the same vector: from (0, 0)
                // toward (3, 1) it spawns at (3, 1) aimed at (6, 2).
                if( dmgProj.posType == appAttackParam.DamageProjectile.PosType.MINE )
                {
                    Vector3 vct = target - pos;
                    pos = target;
                    target = pos + vct;
                    isDofsApplyDisableFlag = false;
                }
            }

            if( isDofsApplyDisableFlag )
            {
                // Floor-following shots aim along the floor tangent for the facing. A flat floor
                // with normal (0, 1) gives (1, 0) facing right and (−1, 0) facing left.
                if( dmgProj.followFloor )
                {
                    Vector3 vct = target - pos;
                    sysHitObject.GeoLine line = GetFloorHitResultLine();
                    if( line != null )
                    {
                        Vector3 norm = line.norm;
                        Vector3 cent = norm;
                        if( IsDispDircRight() )
                        {
                            cent.x = norm.y;
                            cent.y = -1f * norm.x;
                        }
                        else if( IsDispDircLeft() )
                        {
                            cent.x = -1f * norm.y;
                            cent.y = norm.x;
                        }
                        vct = Quaternion.Euler( 0f, 0f, -( sysMath.GetRotEuler( vct ) - 90f ) ) * cent;
                        vct = cent; 
                        // The target is one unit along that tangent from the spawn point.
                        target = pos + vct.normalized;
                    }
                }
            }

            // The attach object is passed on only for ATTACH position types.
            if( dmgProj.posType != appAttackParam.DamageProjectile.PosType.ATTACH ) { attachObj = null; }

            AttackProjectile( atkInfo, special, atkParam, attachObj, pos, target, hitResult );
        }
        // ダイレクト攻撃
        else if( atkInfo.attackHit != null && atkParam.param.damage.dmgType == appAttackParam.DamageType.RANGE )
        {
            // 範囲ダメージ
            for( int i = 0; i < atkInfo.attackHit.GetResultNum(); i++ )
            {
                // Range attacks damage every living object in the attack volumes.
                sysHitController.Result hitResult = atkInfo.attackHit.GetResult( i );
                if( hitResult != null && appObjectUtil.IsAlive( hitResult ) )
                {
                    AttackDirect( atkInfo, special, atkParam, hitResult );
                }
            }
        }
        else
        {
            // 単発ダメージ
            sysHitController.Result hitResult = null;
            if( atkInfo.attackHit != null )
            {
                // Single attacks damage only the locked target in the facing direction.
                hitResult = atkInfo.attackHit.GetResultAi( GetPos(), IsDispDircRight() );
                if( hitResult != null && appObjectUtil.IsAlive( hitResult ) )
                {
                    AttackDirect( atkInfo, special, atkParam, hitResult );
                }
            }
        }
    }

    /// <summary>
    /// 攻撃(プロジェクタイル)
    /// </summary>
    protected virtual void AttackProjectile( AttackInfo attakInfo, appSpecialParam.Attack special, AttackParam atkParam, GameObject attach, Vector3 pos, Vector3 target, sysHitController.Result hitResult )
    {
        // Without a special, or with fire type NONE, a single projectile is created; otherwise a
        // generator is created.
        if( special == null || special.genFireType == appProjectileParam.Data.GeneratorParam.FireType.NONE )
        {
            m_Projectile = CreateProjectile( special, atkParam, attach, pos, target, hitResult );
            if( m_Projectile != null )
            {
                m_Projectile.SetDamageType( attakInfo.damageType );
                
                // Only the local player's projectiles carry a damage rate, combining the
                // AttackInfo rate and the projectile rate; others get 0.
                m_Projectile.SetDamageMarginRate( IsLocalPlayer() ? attakInfo.damageRate * atkParam.param.damageProjectile.rate : 0 );
                m_Projectile.SetAttackAttribute( m_ElementBase.GetAttrType() );

                if( special != null )
                {
                    appConditionProcessor.Result impact = null;
                    if( special != null )
                    {
                        // BUFFER specials apply their condition to this object immediately. Its
                        // effect is pushed once the projectile owns the condition.
                        if( special.conditionType == appSpecialParam.ConditionType.BUFFER )
                        {
                            impact = special.condition.UpdateImmidiate( m_ElementBase );
                        }
                    }
                    
                    m_Projectile.SetConditionOwner( special.condition );

                    if( impact != null )
                    {
                        impact.UpdateImmidiate();
                    }
                }
                
                // Attached projectiles keep their offset from the attach transform so they move
                // with it.
                if( attach != null )
                {
                    Vector3 vct = pos - attach.transform.position;
                    m_Projectile.SetTransform( attach.transform, vct );
                }
            }
        }
        else
        {
            m_Projectile = CreateProjectileGenerator( special, atkParam, attach, pos, target, hitResult );
            if( m_Projectile != null )
            {
                m_Projectile.SetDamageMarginRate( IsLocalPlayer() ? attakInfo.damageRate * atkParam.param.damageProjectile.rate : 0 );
                m_Projectile.SetAttackAttribute( m_ElementBase.GetAttrType() );

                if( special != null )
                {
                    appConditionProcessor.Result impact = null;
                    if( special != null )
                    {
                        if( special.conditionType == appSpecialParam.ConditionType.BUFFER )
                        {
                            impact = special.condition.UpdateImmidiate( m_ElementBase );
                        }
                    }
                    
                    m_Projectile.SetConditionOwner( special.condition );
                    
                    if( impact != null )
                    {
                        impact.UpdateImmidiate();
                    }
                }
                
                if( attach != null )
                {
                    Vector3 vct = pos - attach.transform.position;
                    m_Projectile.SetTransform( attach.transform, vct );
                }
                // An ally with a target passes that target's object kind to the generator. The
                // interval is genTime / genNum, so 2 s and 4 shots give one shot every 0.5 s.
                if( GetSide() == Side.ALLY && hitResult != null && appObjectUtil.GetObject( hitResult ) != null )
                {
                    Type type = appObjectUtil.GetObject( hitResult ).GetType();
                    m_Projectile.SetGeneratorParam( atkParam.param.damageProjectile.id, special.genNum, special.genFireType, special.genTime / special.genNum, special.genRange, type );
                }
                else
                {
                    m_Projectile.SetGeneratorParam( atkParam.param.damageProjectile.id, special.genNum, special.genFireType, special.genTime / special.genNum, special.genRange );
                }
            }
        }

        // プロジェクタイル共通初期化
        if( m_Projectile != null )
        {
            // ロックオンターゲット通知
            if( m_Projectile.haveHorming )
            {
                if( hitResult != null )
                {
                    m_Projectile.SetHomingTarget( appObjectUtil.GetObject( hitResult ) );
                }
                else
                {
                    appObject object_near = appObjectUtil.GetObjectNear
                                            (
                                             this.GetObjectLayer().GetCharaList( this.GetReverseSide() ),
                                             this.GetPos(),
                                             ( p ) => { return p.IsAlive(); } 
                                            );
                    if( object_near != null )
                    {
                        m_Projectile.SetHomingTarget( object_near );
                    }
                }
            }

            // ダメージ表示
            if( attakInfo.damageType == DamageType.ANGER || atkParam.param.name.Contains( "_lv5" ) )
            {
                CreateDamageRecord( attakInfo.damageType, m_Projectile, 0f );
            }
        }
    }

    /// <summary>
    /// 攻撃(ダイレクト)
    /// </summary>
    protected virtual void AttackDirect( AttackInfo attakInfo, appSpecialParam.Attack special, AttackParam atkParam, sysHitController.Result hitResult )
    {
        // 状態発生処理
        appConditionProcessor.Result impact = null;
        // BUFFER specials update their condition on this object before the damage is sent.
        if( special != null && special.conditionType == appSpecialParam.ConditionType.BUFFER )
        {
            impact = special.condition.Update( m_ElementBase );
        }

        // The damage is sent to the hit object; the returned message is scaled by the AttackInfo
        // rate when a message comes back.
        DamageMessage damageMsg = appObjectUtil.SendDamage
                                  ( 
                                      hitResult, 
                                      this, 
                                      atkParam.param.damage, 
                                      impact,
                                      attakInfo.damageType 
                                  );
        if( damageMsg != null )
        {
            damageMsg.MulDamageRate( attakInfo.damageRate );
        }
        if( impact != null )
        {
            impact.UpdateImmidiate();
        }
    }

    /// <summary>
    /// プロジェクタイル生成
    /// </summary>
    protected virtual appProjectile CreateProjectile( appSpecialParam.Attack special, AttackParam atkParam, GameObject attach, Vector3 pos, Vector3 target, sysHitController.Result hitResult )
    {
        // Creates a projectile from the attack's projectile id on this object's layer.
        return appProjectileManager.instance.CreateProjectile( GetObjectLayer(), this, pos, target, atkParam.param.damageProjectile.id );
    }

    /// <summary>
    /// プロジェクタイル(ジェネレーター)生成
    /// </summary>
    protected virtual appProjectile CreateProjectileGenerator( appSpecialParam.Attack special, AttackParam atkParam, GameObject attach, Vector3 pos, Vector3 target, sysHitController.Result hitResult )
    {
        // Generators always use this fixed projectile id, whatever atkParam holds.
        return appProjectileManager.instance.CreateProjectile( GetObjectLayer(), this, pos, target, 38100200L );
    }
    
    /// <summary>
    /// 攻撃判定イベント
    /// </summary>
    public virtual void OnAttack() 
    {
        // Runs every valid slot in order; a slot is valid when it has either a normal or a special
        // parameter.
        if( m_AttackInfo == null || m_AttackInfo.Length == 0 ) { return; }

        for( int i = 0; i < m_AttackInfo.Length; i++ )
        {
            if( m_AttackInfo[ i ] != null && m_AttackInfo[ i ].isValid )
            {
                Attack( m_AttackInfo[ i ] );
            }
        }
    }
    #endregion
    
    
    
    #region 攻撃状態
    public virtual void InitializeCondition()
    {
        // Conditions are bound to this object and its callbacks: the request filter, calculation
        // and event handlers.
        m_Condition.Initialize( this );
        m_Condition.SetRequestCallback( new appCondition.RequestCallback( IsConditionRequest ) );
        m_Condition.SetCalcCallback( new appCondition.CalcCallback( OnConditionCalc ) );
        m_Condition.SetEventCallback( new appCondition.EventCallback( OnCondition ) );
    }

    public virtual void SetupCondition()
    {
    }
    
    public virtual void ReleaseCondition()
    {
    }

    /// <summary>
    /// Filters conditions before they are applied; false rejects the condition entirely.
    /// </summary>
    private bool IsConditionRequest( appCondition.Param param )
    {
        // 短期な状態異常は防げる
        if( m_Ability.HasGuardCondition() )
        {
            // Full-guard abilities block their condition outright. Shock is also blocked by
            // ANTI_WEATHER_THUNDER.
            if( param.type == appCondition.Type.POISON )      { if( m_Ability.HasType( appAbility.Type.GUARD_POISON_F ) )           { return false; }}
            else if( param.type == appCondition.Type.SHOCK )  { if( m_Ability.HasType( appAbility.Type.ANTI_WEATHER_THUNDER ) )      { return false; }
                                                                if( m_Ability.HasType( appAbility.Type.GUARD_SHOCK_F ) )            { return false; }}
            else if( param.type == appCondition.Type.FREEZE ) { if( m_Ability.HasType( appAbility.Type.GUARD_FREEZE_F ) )           { return false; }}
            else if( param.type == appCondition.Type.BURN  )  { if( m_Ability.HasType( appAbility.Type.GUARD_BURN_F ) )             { return false; }}
            else if( param.type == appCondition.Type.WITHER ) { if( m_Ability.HasType( appAbility.Type.GUARD_WITHER_F ) )            { return false; }}
            else if( param.type == appCondition.Type.PUNISHMENT ) { if( m_Ability.HasType( appAbility.Type.GUARD_PUNISHMENT_F ) )    { return false; }}
        }
        
        // WEAK_ALL applies only to bosses, and a boss with GUARD_WEAK_ALL_F blocks it too.
        if( param.type == appCondition.Type.WEAK_ALL )
        {
            if( this is appCharaBoss )
            {
                if( m_Ability.HasType( appAbility.Type.GUARD_WEAK_ALL_F ) ) 
                { 
                    return false; 
                }
            }
            else
            {
                // ボス以外は受けない
                return false;
            }
        }
        
        return true;
    }
    
    protected virtual void OnConditionCalc( appCondition.Type type, ref appCondition.CalcParam calc )
    {
    }

    /// <summary>
    /// Routes condition events to the per-phase hooks below.
    /// </summary>
    private void OnCondition( appCondition.EventType ev, appCondition.Param param )
    {
        switch( ev )
        {
        case appCondition.EventType.PREPARE:  OnCondition_Prepare(param);  break;
        case appCondition.EventType.BEGIN:    OnCondition_Begin(param);    break;
        case appCondition.EventType.MAIN:     OnCondition_Main(param);     break;
        case appCondition.EventType.EVERY:    OnCondition_Every(param);    break;
        case appCondition.EventType.END:      OnCondition_End(param);      break;
        }
    }

    /// <summary>
    /// 状態：発生時イベント(マニュアルに沿わない特殊処理
    /// </summary>
    protected virtual void OnCondition_Prepare( appCondition.Param param )
    {
        // Partial guards scale the duration by a percentage: a value of 40 turns a 10 s condition
        // into 4 s.
        if( m_Ability.HasGuardCondition() )
        {
            if( param.type == appCondition.Type.POISON )
            {
                if( m_Ability.HasType( appAbility.Type.GUARD_POISON ) ) 
                {
                    float rate = m_Ability.GetValue1( appAbility.Type.GUARD_POISON );
                    param.time *= rate / 100.0f;
                }
            }
            else if( param.type == appCondition.Type.SHOCK )
            {
                if( m_Ability.HasType( appAbility.Type.ANTI_WEATHER_THUNDER ) )
                {
                    // ANTI_WEATHER_THUNDER reduces a shock to zero duration.
                    param.time = 0.0f;
                }
                else if( m_Ability.HasType( appAbility.Type.GUARD_SHOCK ) )
                {
                    float rate = m_Ability.GetValue1( appAbility.Type.GUARD_SHOCK );
                    param.time *= rate / 100.0f;
                }
            }
            else if( param.type == appCondition.Type.FREEZE )
            {
                if( m_Ability.HasType( appAbility.Type.GUARD_FREEZE ) )
                {
                    float rate = m_Ability.GetValue1( appAbility.Type.GUARD_FREEZE );
                    param.time *= rate / 100.0f;
                }
            }
            else if( param.type == appCondition.Type.BURN )
            {
                if( m_Ability.HasType( appAbility.Type.GUARD_BURN ) )
                {
                    float rate = m_Ability.GetValue1( appAbility.Type.GUARD_BURN );
                    param.time *= rate / 100.0f;
                }
            }
            else if( param.type == appCondition.Type.WITHER )
            {
                if( m_Ability.HasType( appAbility.Type.GUARD_WITHER ) )
                {
                    float rate = m_Ability.GetValue1( appAbility.Type.GUARD_WITHER );
                    param.time *= rate / 100.0f;
                }
            }
            else if( param.type == appCondition.Type.PUNISHMENT )
            {
                if( m_Ability.HasType( appAbility.Type.GUARD_PUNISHMENT ) )
                {
                    float rate = m_Ability.GetValue1( appAbility.Type.GUARD_PUNISHMENT );
                    param.time *= rate / 100.0f;
                }
            }
        }

        // WEAK_ALL duration is shortened only for bosses with the partial guard.
        if( param.type == appCondition.Type.WEAK_ALL && this is appCharaBoss )
        {
            if( m_Ability.HasType( appAbility.Type.GUARD_WEAK_ALL ) ) 
            {
                float rate = m_Ability.GetValue1( appAbility.Type.GUARD_WEAK_ALL );
                param.time *= rate / 100.0f;
            }
        }
    }
    
    /// <summary>
    /// 状態：開始時
    /// </summary>
    protected virtual void OnCondition_Begin( appCondition.Param param )
    {
    }
    
    /// <summary>
    /// 状態：継続中イベント
    /// </summary>
    protected virtual void OnCondition_Main( appCondition.Param param )
    {
    }

    /// <summary>
    /// 状態：周期イベント
    /// </summary>
    protected virtual void OnCondition_Every( appCondition.Param param )
    {
    }
    
    /// <summary>
    /// 状態：効果時間経過イベント
    /// </summary>
    protected virtual void OnCondition_End( appCondition.Param param )
    {
    }
    #endregion
    
    
    
    #region 攻撃ダメージ
    /// <summary>
    /// ダメージ依存関係
    /// </summary>
    protected List<RecoverMessage>  m_RecoverMessages  = new List<RecoverMessage>();
    /// <summary>
    /// Damage messages queued by SendDamage. They persist across frames until every hit in them has
    /// fired.
    /// </summary>
    protected List<DamageMessage>   m_DamageMessages   = new List<DamageMessage>();
    /// <summary>
    /// Snapshot of the first damage this frame, or of the message whose reaction action was
    /// accepted; death and post-damage reactions read it.
    /// </summary>
    protected DamageMessageRegister m_DamageMessageReg = new DamageMessageRegister();
    /// <summary>
    /// The sender of the killing damage, stored by SetDeadSender.
    /// </summary>
    protected appObject             m_DeadSender       = null;
    /// <summary>
    /// Damage type of the killing hit; IsDeadCritical checks it.
    /// </summary>
    protected DamageType            m_DeadDamageType   = DamageType.NORMAL;

    /// <summary>
    /// ダメージ情報の初期化
    /// </summary>
    public virtual void InitializeDamage()
    {
        // Both message queues start empty.
        m_RecoverMessages.Clear();
        m_DamageMessages.Clear();
    }
    /// <summary>
    /// ダメージ情報の解放
    /// </summary>
    public virtual void ReleaseDamage()
    {
        m_RecoverMessages.Clear();
        m_DamageMessages.Clear();
    }

    /// <summary>
    /// ヒットストップ更新
    /// </summary>
    public virtual bool UpdateHitStop()
    {
        // Counts down with raw frame time and returns true while time remained before the
        // subtraction. The first call after it runs out clears the stop and returns false.
        if( m_HitStopEnable )
        {
            if( m_HitStopTime > 0.0f )
            {
                m_HitStopTime -= sysTimerManager.DeltaTime;
                return true;
            }
            else
            {
                m_HitStopEnable = false;
                m_HitStopTime = 0.0f;
            }
        }
        return false;
    }
    
    /// <summary>
    /// 無敵更新
    /// </summary>
    public virtual bool UpdateInvin()
    {
        // Same countdown for invincibility; Update ignores the return value.
        if( IsInvin() )
        {
            if( m_InvinTime > 0.0f )
            {
                m_InvinTime -= sysTimerManager.DeltaTime;
                return true;
            }
            else
            {
                m_InvinEnable = false;
                m_InvinTime = 0.0f;
            }
        }
        return false;
    }

    /// <summary>
    /// スロウ更新
    /// </summary>
    public virtual bool UpdateSlow()
    {
        // Full slow between the ease phases. With time 1, start 0.2, end 0.8 and rate 0.3, the
        // factor is 0.65 at 0.1 s, 0.3 at 0.5 s and 0.65 at 0.9 s.
        m_TimerSlow = 1.0f;
        
        if( IsSlow() )
        {
            m_SlowNowTime += sysTimerManager.DeltaTime;
            
            if( m_SlowNowTime >= m_SlowTime )
            {
                m_SlowTime = 0.0f;
            }
            else
            {
                float sTime  = 1.0f;
                m_TimerSlow = m_SlowRate;
                
                if( m_SlowNowTime < m_SlowTime_S )
                {
                    float rate = m_SlowNowTime / m_SlowTime_S;
                    m_TimerSlow = sTime + ( m_SlowRate - sTime ) * rate;
                }
                else if( m_SlowNowTime > m_SlowTime_E )
                {
                    float rate = ( m_SlowNowTime - m_SlowTime_E ) / ( m_SlowTime - m_SlowTime_E );
                    m_TimerSlow = m_SlowRate + ( sTime - m_SlowRate ) * rate;
                }
            }
        }
        // Always returns false.
        return false;
    }

    /// <summary>
    /// ダメージ更新
    /// </summary>
    public virtual void UpdateDamage()
    {
        // Recovery is processed before damage in the same frame.
        if( m_RecoverMessages.Count > 0 )
        {
            OnRecover( m_RecoverMessages );
        }
        
        if( m_DamageMessages.Count > 0 )
        {
            // The register is cleared each frame that has damage, so it reflects only this frame's
            // messages.
            m_DamageMessageReg.Clear();
            OnDamage( m_DamageMessages );
        }
        
        // 行動制御中又は演出中は死亡させない
        if( IsActionPause() || IsDirection() ){ return; }

        if( !m_FlagDead )
        {
            // Forced death completes immediately: life 0, the dead flag, then OnDead.
            if( m_FlagForceDead )
            {
                SetLife( 0, true );
                m_FlagDead = true;
                OnDead();
            }
            else
            {
                // A life of 0.01 or below reserves death once. OnDeadReserve sets the forced flag,
                // so OnDead follows on a later unpaused pass.
                if( !m_FlagDeadReserve && GetLife() <= 0.01f )
                {
                    SetLife( 0, true );
                    m_FlagDeadReserve = true;
                    OnDeadReserve();
                }
            }
        }
    }

    /// <summary>
    /// 回復メッセージ送信
    /// </summary>
    public virtual void SendRecover( RecoverMessage msg )
    {
        // Queued only; OnRecover processes it during UpdateDamage.
        m_RecoverMessages.Add( msg );
    }
    
    public RecoverMessage SendRecover( RecoverType type, appObject sender, float heal )
    {
        // Convenience form that builds an instant message.
        RecoverMessage msg = new RecoverMessage( type, this, sender, heal );
        SendRecover( msg );
        return msg;
    }

    /// <summary>
    /// ダメージメッセージ送信
    /// </summary>
    public virtual bool SendDamage( DamageMessage msg )
    {
        // Rejected while invincible. The convenience overloads still return the message they
        // built.
        if( !IsInvin() )
        {
            m_DamageMessages.Add( msg );
            return true;
        }
        return false;
    }
    
    public DamageMessage SendDamage( appObject sender, float pow, appAttackParam.Damage dmg, Vector3 pos, Vector3 dirc, DamageType damageType )
    {
        // A pow of 0 derives damage from the sender's attack stat; otherwise the given pow is
        // used.
        DamageMessage msg = pow == 0 ? new DamageMessage( this, sender, dmg, pos, dirc, damageType ) : new DamageMessage( this, sender, pow, dmg, pos, dirc, damageType );
        SendDamage( msg );
        return msg;
    }
    
    public DamageMessage SendDamage( appObject sender, float pow, appAttackParam.Damage dmg, Vector3 pos, Vector3 dirc, appConditionProcessor.Result condition, DamageType damageType )
    {
        DamageMessage msg = pow == 0 ? new DamageMessage( this, sender, dmg, pos, dirc, damageType ) : new DamageMessage( this, sender, pow, dmg, pos, dirc, damageType );
        msg.condition = condition;
        SendDamage( msg );
        return msg;
    }
    
    /// <summary>
    /// 弱点処理
    /// </summary>
    public void NoWeakPoint()
    {
        // Hides every weak label and its display.
        if( m_WeakLabels != null )
        {
            for( int i = 0; i < m_WeakLabels.Length; i++ )
            {
                m_WeakLabels[i].SetActive( false );
            }
            
            SetUiWeakLabelEnable( false );
        }
    }
    
    public void ChangeWeakPoint( int on )
    {
        // WEAK_ALL shows every weak point; otherwise only the chosen index is shown. An index past
        // the end is logged and nothing is shown.
        if( condition.HasType( appCondition.Type.WEAK_ALL ) )
        {
            ActiveAllWeakPoint();
        }
        else
        {
            if( m_WeakLabels != null )
            {
                NoWeakPoint();
    
                if( on < m_WeakLabels.Length )
                {
                    m_WeakId = on;
                    m_WeakLabels[m_WeakId].SetActive( true );
                    SetUiWeakLabelEnable( true );
                }
                else
                {
                    appDebugMenu.LogError( "弱点変更時に存在しない弱点を指定されました。" );
                }
            }
        }
    }
    
    public virtual void ChangeWeak()
    {
        if( condition.HasType( appCondition.Type.WEAK_ALL ) )
        {
            ActiveAllWeakPoint();
        }
        else
        {
            // Re-rolls the weak point with weights of 50 for the current index and 100 for the
            // others. With three labels, the current one stays 20 percent of the time. The
            // previous visibility carries over.
            if( m_WeakLabels != null && !m_ElementBase.IsOption( appObjectElement.OPTION_WEAKAUTO_DISABLE ) )
            {
                bool disp = false;
                if( m_WeakId < m_WeakLabels.Length )
                {
                    disp = m_WeakLabels[m_WeakId].IsDisp();
                }
    
                sysProbSelector<int> selector = new sysProbSelector<int>( (p1,p2) => { return p1 == p2; } );
                selector.Initialize();
                for( int i = 0; i < m_WeakLabels.Length; i++ )
                {
                    m_WeakLabels[i].SetActive( false );
                    selector.Add( i, m_WeakId == i ? 50.0f : 100.0f );
                }
    
                m_WeakId = selector.Select();
                m_WeakLabels[m_WeakId].SetActive( disp );
                SetUiWeakLabelEnable( disp );
            }
        }
    }

    /// <summary>
    /// Turns on every label and the label display.
    /// </summary>
    public void ActiveAllWeakPoint()
    {
        if( m_WeakLabels != null )
        {
            for( int i = 0; i < m_WeakLabels.Length; i++ )
            {
                m_WeakLabels[i].SetActive(true);
                SetUiWeakLabelEnable(true);
            }
        }
    }
    
    /// <summary>
    /// A hit object counts as weak only when it carries an active label.
    /// </summary>
    public virtual bool IsWeak( sysHitObject obj )
    {
        if( m_WeakLabels != null )
        {
            for( int i = 0; i < m_WeakLabels.Length; i++ )
            {
                if( m_WeakLabels[i].IsActive() &&
                    m_WeakLabels[i].GetAttachObject() == obj )
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// スロウ処理
    /// </summary>
    public void SetSlow( float time, float time_s, float time_e, float rate )
    {
        // Restarts the slow from zero with the given phases.
        m_SlowNowTime = 0.0f;
        m_SlowTime      = time;
        m_SlowTime_S    = time_s;
        m_SlowTime_E    = time_e;
        m_SlowRate      = rate;
    }
    public void SetSlow( float time, float rate )
    {
        // Full-strength slow over the whole time with no easing.
        SetSlow( time, 0, time, rate );
    }
    public void SetSlow( float time, float time_e, float rate )
    {
        // Full-strength slow from the start, easing back to normal after time_e.
        SetSlow( time, 0, time_e, rate );
    }
    public void ResetSlow()
    {
        // Ends the slow; UpdateSlow returns the factor to 1 on its next call.
        m_SlowTime = 0.0f;
    }

    /// <summary>
    /// ダメージ情報の生成
    /// </summary>
    protected virtual DamageRecord CreateDamageRecord( DamageType type, appProjectile proj, float time )
    {
        // The end time is real time, unaffected by game timers. A linked projectile keeps the
        // record alive until it dies.
        DamageRecord record = new DamageRecord();
        record.endTime = UnityEngine.Time.realtimeSinceStartup + time;
        if( proj != null )
        {
            record.projectiles.Add( proj );
            proj.SetDamageRecord( record );
        }
        return record;
    }

    /// <summary>
    /// ヒットストップ設定をクリアします
    /// </summary>
    public virtual void ClearHitStop()
    {
        m_HitStopEnable = false;
        m_HitStopTime = 0;
    }

    /// <summary>
    /// ヒットストップ設定:秒
    /// </summary>
    public virtual void SetHitStop( float time )
    {
        // Non-positive times are ignored; a positive time replaces whatever remains.
        if( time > 0 )
        {
            m_HitStopEnable = true;
            m_HitStopTime = time;
        }
    }

    /// <summary>
    /// ヒットストップ設定:フレーム数
    /// </summary>
    public virtual void SetHitStop( int frame )
    {
        if( frame > 0 )
        {
            m_HitStopEnable = true;
            // Frames are converted with the current frame time: 3 frames at 1/60 give 0.05 s.
            m_HitStopTime = frame * sysTimerManager.DeltaTime;
        }
    }
    
    /// <summary>
    /// ヒットストップ時間を取得する
    /// </summary>
    public virtual float GetHitStop()
    {
        return m_HitStopEnable ? m_HitStopTime : 0f;
    }

    /// <summary>
    /// 無敵時間を設定する
    /// </summary>
    public virtual void SetInvin( float time )
    {
        // Overrides any remaining invincibility.
        m_InvinEnable = true;
        m_InvinTime = time;
    }
    /// <summary>
    /// 無敵時間を設定する：フレーム数
    /// </summary>
    public virtual void SetInvin( int frame )
    {
        m_InvinEnable = true;
        m_InvinTime = frame * sysTimerManager.DeltaTime;
    }

    public DamageMessageRegister GetDamageMessageRegister()
    {
        return m_DamageMessageReg;
    }        
    public virtual void SetDeadSender( appObject sender, DamageType damageType )
    {
        m_DeadSender = sender;
        m_DeadDamageType = damageType;
    }
    public virtual appObject GetDeadSender()
    {
        return m_DeadSender;
    }
    public virtual bool IsDeadCritical()
    {
        // True when the killing hit was CRITICAL.
        return m_DeadDamageType == DamageType.CRITICAL;
    }
    public virtual bool IsHitStop()
    {
        return m_HitStopEnable;
    }
    public virtual bool IsInvin()
    {
        return m_InvinEnable;
    }
    public virtual bool IsSlow()
    {
        return m_SlowTime > 0.0f;
    }
    public virtual bool IsSendRecover()
    {
        return m_RecoverMessages.Count > 0 ? true : false;
    }
    public virtual bool IsSendDamage()
    {
        return m_DamageMessages.Count > 0 ? true : false;
    }

    /// <summary>
    /// 回復処理
    /// </summary>
    protected virtual void OnRecover( List<RecoverMessage> msgs )
    {
        // Applies each message's tick, if due, and removes expired messages, calling RemoveEvent
        // first. The index steps back after a removal.
        float life = 0.0f;
        for( int i = 0; i < msgs.Count; i++ )
        {
            life = OnRecoverImpl( msgs[i] );
            if( life > 0.0f )
            {
                OnRecoverLife( msgs[i], life );
            }

            if( !msgs[i].isValid )
            {
                msgs[i].RemoveEvent();
                msgs.RemoveAt( i );
                i--;
            }
        }
    }

    protected virtual float OnRecoverImpl( RecoverMessage msg )
    {
        // A tick fires once the timer reaches interval × ticks done. An instant message (interval
        // 0, max 0) fires on its first frame, then becomes invalid and is removed.
        msg.timer += sysTimerManager.DeltaTime;
        if( msg.timer >= msg.interval * msg.num )
        {
            float recover = OnRecoverValue( msg ) * RECOVER_RATE;
            recover = OnRecoverReaction( msg, recover );
            msg.RecoverEvent();
            msg.num ++;
            return recover;
        }

        return 0.0f;
    }
    protected virtual float OnRecoverValue( RecoverMessage msg )
    {
        // LIFE and ANGER heal a fraction of the maximum, so 0.25 of 400 gives 100; the FIX types
        // heal the absolute value.
        float recover = msg.heal;
        if( msg.type == RecoverType.LIFE )
        {
            recover *= GetLifeMax();
        }
        else if( msg.type == RecoverType.ANGER )
        {
            recover *= GetAngerMax();
        }

        return recover;
    }
    protected virtual float OnRecoverReaction( RecoverMessage msg, float recover )
    {
        // Plays a sound on the default layer and always shows the heal effect. Life recoveries
        // also get a number popup.
        if( IsDefaultLayer() )
        {
            appSoundManager.instance.PlaySE( "recoverLife" );
        }
        CreateEffect_Heal();
        if( msg.isLife )
        {
            OnRecoverDisp( recover );
        }

        return recover;
    }
    public virtual void OnRecoverLife( RecoverMessage msg, float recover )
    {
        // Life recovery uses forced SetLife, clamped at the maximum; anger adds directly.
        if( msg.isLife )
        {
            SetLife( GetLife() + recover, true );
        }
        else if( msg.isAnger )
        {
            SetAnger( GetAnger() + recover );
        }
    }
    public virtual void OnRecoverDisp( float recover )
    {
        // Recovery numbers appear only for the local team, at a random height within the body
        // radius, truncated to an integer.
        if(!IsLocalTeam())
        {
            return;
        }
        Vector3 pos = GetBodyCenter();
        float   rds = GetBodyRadius();
        pos.y += Random.Range( -rds, rds );

        appUIDamageCount.Create( pos, appUIDamageCount.Type.Recover, (int)recover, GetSide() );
    }

    /// <summary>
    /// ダメージ処理
    /// </summary>
    protected virtual void OnDamage( List<DamageMessage> msgs )
    {
        // Sums every hit due this frame, keeps multi-hit messages queued and removes finished or
        // null ones.
        float damage = 0.0f;
        for( int i = 0; i < msgs.Count; i++ )
        {
            if( msgs[i] != null )
            {
                float tmp_damage = OnDamageImpl( msgs[ i ] );

                // A boss sender records the damage it dealt. While this object is guarding, guard
                // damage is recorded too, and a just guard records at least 1.
                appCharaBoss chara_boss = ( msgs[i].sender as appCharaBoss );
                if( chara_boss != null )
                {
                    chara_boss.AddSendDamageSum( tmp_damage );
                    appCharaAction_Guard chara_boss_action_guard = ( action.current as appCharaAction_Guard );
                    if( chara_boss_action_guard != null )
                    {
                        chara_boss.AddSendGuardDamageSum( tmp_damage );
                        if (chara_boss_action_guard.GetJustGuard() > 0)
                        {
                            chara_boss.AddSendJustGuardDamageSum(tmp_damage > 0 ? tmp_damage : 1);
                        }
                    }
                }
                damage += tmp_damage;

                if( !msgs[ i ].isValid )
                {
                    msgs[i].RemoveEvent();
                    msgs.RemoveAt( i );
                    i--;
                }
            }
            else
            {
                msgs.RemoveAt( i );
                i--;
            }
        }

        // HPを実際に減少する
        if( damage > 0.0f )
        {
            // Life is reduced once per frame by the total, after every per-message reaction.
            OnDamageLifeDown( m_DamageMessageReg, damage );
        }
        
        // 被ダメージイベント
        if( m_DamageMessageReg.isValid )
        {
            // The post-damage reaction runs once per frame from the register snapshot.
            OnDamageReactionPost( m_DamageMessageReg );
        }
    }
    
    protected virtual float OnDamageImpl( DamageMessage msg )
    {
        // The timer starts at the interval, so the first hit fires immediately. With interval 0.2
        // and num 3, hits land at 0, 0.2 and 0.4 s.
        DamageMessage.Param param = msg.current;
        msg.timer += sysTimerManager.DeltaTime;
        if( msg.timer >= param.dmg.interval )
        {
            msg.timer -= param.dmg.interval;

            float damage = OnDamageValue( msg ) * DAMAGE_RATE;
            damage = OnDamageReaction( msg, damage );
            msg.DamageEvent( this );
            param.hitNum ++;

            // After the configured number of hits, the message moves to its next parameter; with
            // one parameter it then becomes invalid.
            if( param.hitNum >= param.dmg.num )
            {
                msg.activeNo ++;
            }

            return damage;
        }
        return 0;
    }
    protected virtual float OnDamageValue( DamageMessage msg )
    {
        DamageMessage.Param param = msg.current;
        // Zero power, or a receiver off the default layer, yields no damage.
        if( param.pow == 0.0f ) { return 0f; }
        if( !IsDefaultLayer() ) { return 0f; }

        float   pow     = param.pow;
        float   atkRate = 1.0f;
        float   impRate = 1.0f;
        float   attrRate = 1.0f;
        float   killerRate = 1.0f;
        float   ownerRate = 1.0f;

        // 防護力率
        ownerRate = appAbility.CalcGuard(m_Ability, msg.current);

        // 属性毎の攻撃有効度（有利不利など）
        attrRate = appCommonParam.CalcAttrType(m_ElementBase.GetAttrType(), msg.current.dmg.attr);
        
        // Condition damage skips sender, variance, attribute, cut and weak-point scaling; only the
        // guard factor applies.
        if( msg.type != appObject.DamageType.CONDITION )
        {
            // 状態異常時はアタック生成者と無関係にダメージが発生するので考慮しない
            if( msg.sender != null )
            {
                // マルチでは攻撃を受けるキャラが自分が操作しているキャラのみダメージ計算する
                appTeamPlayer teamPlayer = msg.sender.GetPlayer(); // ロードで死ぬ時があるので回避
                if( teamPlayer != null )
                {
                    // In multiplayer, only the side whose sender is local computes the damage.
                    if( !teamPlayer.isLocal )
                    {
                        return 0f;
                    }
                }

                // 球の持ち主の種族と当たっているオブジェクトの種族で倍率変化             
                killerRate = appAbility.CalcKiller(m_ElementBase, msg.sender.ability);
            }

            // 基礎保証分のダメージをランダムで追加
            pow *= Random.Range( 1.0f, 1.01f );
            
            // 属性有利不利
            pow *= attrRate;

            // ランク差補正値
            pow *= killerRate;

            //併用攻撃インパクト倍率
            pow *= impRate;

            //最終攻撃力補正率
            pow *= atkRate;

            // 総ダメカット率 の反映
            {
                // A negative cut rate is clamped to 0, which removes the damage.
                float all_damage_cut = m_Condition.CalcDamageCut();
                if( all_damage_cut < 0 ) all_damage_cut = 0;
                pow *= all_damage_cut;
            }

            // 総ダメ上昇率の反映処理
            {
                pow = m_Condition.CalcValue( appCondition.Type.DAMAGE_RATE, pow );
                if( pow < 0f ) pow = 1f;
            }
        }
        
        // 防護力計算
        pow *= ownerRate;


        if( msg.type != appObject.DamageType.CONDITION )
        {
            // ダメージ倍率
            if( msg.isWeak ){ pow *= 3.0f; }
            // Weak points triple the damage, and the volume's own rate multiplies it; the killer
            // rate is stored for effect selection.
            if( msg.hasDamageRate ) { pow *= msg.damageRate; };
            msg.killerRate = killerRate;
        }
        
        return pow;
    }

    public virtual void OnDamageLifeDown( DamageMessageRegister msgReg, float damage )
    {
        // Life loss is delegated to the element along with the register.
        m_ElementBase.SendDamage( msgReg, damage );
    }

    protected virtual float OnDamageReaction( DamageMessage msg, float damage )
    {
        // The first message processed this frame fills the register.
        if( !m_DamageMessageReg.isValid ) { m_DamageMessageReg.SetMessage( msg, damage ); }

        // AIからのガード割り込み対応
        bool isGuard = false;
        // Guarding is detected from the current action; condition damage never counts as guarded.
        if( IsAction( appCharaAction.Type.GUARD ) ) 
        {
            isGuard = true;
        }

        // 状態異常ダメージはガード扱いにしない
        if( msg.type == DamageType.CONDITION )
        {
            isGuard = false;
        }
        
        // 音・エフェクトなどのリアクション
        if( IsDefaultLayer() )
        {
            // Hit sounds play only on the default layer.
            OnDamageReactionSe( msg, isGuard, damage );
        }

        if( isGuard )
        {
            CreateEffect_Hit( appAttackParam.EffectType.GUARD, msg.pos, msg.vct );
        }
        else
        {
            //［支配された］エフェクトは優先
            if (msg.killerRate > 1.0f)
            {
                CreateEffect_Hit(appAttackParam.EffectType.KILLER, msg.pos, msg.vct);
            }
            else if( msg.current.dmg.hitEffect != appAttackParam.EffectType.NONE )
            {
                appAttackParam.EffectType type = msg.current.dmg.hitEffect;
                // 味方が受けた場合は敵用のHitエフェクトを使う。
                if( isAlly ) { type = ( type == appAttackParam.EffectType.DEFAULT ) ? appAttackParam.EffectType.ENEMY_SWORD : type; }
                if( isAlly ) { type = ( type == appAttackParam.EffectType.ARROW   ) ? appAttackParam.EffectType.ENEMY_ARROW : type; }
                CreateEffect_Hit(  type  , msg.pos, msg.vct);
            }

            if (msg.isWeak)
            {
                // Weak-point hits add a critical effect on top.
                CreateEffect_Hit(appAttackParam.EffectType.CRITICAL, msg.pos, msg.vct);
            }
        }

        // アクション要求遷移
        {
            // 攻撃を受けた後の動作を制御する
            bool actionEnable = true;
            // Super armor or freeze suppresses the damage reaction action; an accepted reaction
            // overwrites the register with this message.
            if( m_Ability.HasType( appAbility.Type.ACTION_SUPERARMOR ) ) { actionEnable = false; }
            if( m_Condition.GetParam( appCondition.Type.FREEZE ) != null ) { actionEnable = false; }

            if( actionEnable )
            {
                if( !string.IsNullOrEmpty( msg.current.dmg.reaction ) && RequestAction( msg.current.dmg.reaction ) )
                {
                    m_DamageMessageReg.SetMessage( msg, damage );
                }
            }
        }
        
        // 状態処理
        if( msg.condition != null )
        {
            // Conditions carried by the hit are applied to this object here.
            msg.condition.UpdateDamage( this );
        }

        if( damage > 0.0f )
        {
            // 最後に無敵化
            SetInvin( INVIN_TIME );

            // ダメージ記録
            OnDamageRecord( msg, damage );

            // ダメージ表現
            if( msg.sender == null || msg.sender.IsDefaultLayer() )
            {
                // Numbers show only when there is no sender or the sender is on the default layer.
                OnDamageDisp( msg, damage );
            }
        }
        
        return damage;
    }
    
    protected virtual void OnDamageReactionSe( DamageMessage msg, bool isGuard, float damage )
    {
        // サウンド
        if( isGuard )
        {
            // Guarded hits always play the guard sound.
            appSoundManager.instance.PlaySE( appAttackParam.GetSeName( appAttackParam.SeType.HIT_GUARD ) );
        }
        else
        {
            if( msg.current.dmg.dmgSe != appAttackParam.SeType.NONE )
            {
                // REFLECT plays its own sound; otherwise weak points override, and gimmicks use
                // the gimmick hit sound.
                if( msg.current.dmg.dmgSe != appAttackParam.SeType.REFLECT )
                {
                    if( isGimmick )
                    {
                        if( msg.isWeak )
                        {
                            appSoundManager.instance.PlaySE( appAttackParam.GetSeName( appAttackParam.SeType.HIT_WEAK_POINT ) );
                        }
                        else
	                    {
	                        appSoundManager.instance.PlaySE( appAttackParam.GetSeName( appAttackParam.SeType.HIT_GIMMICK ) );
	                    }
                    }
                    else
                    {
                        if( msg.isWeak )
                        {
                            appSoundManager.instance.PlaySE( appAttackParam.GetSeName( appAttackParam.SeType.HIT_WEAK_POINT ) );
                        }
                        else
	                    {
	                        appSoundManager.instance.PlaySE( appAttackParam.GetSeName( msg.current.dmg.dmgSe ) );
	                    }
                    }
                }
                else
                {
                    appSoundManager.instance.PlaySE( appAttackParam.GetSeName( msg.current.dmg.dmgSe ) );
                }
            }

            // 声処理
            if( GetLife() - damage > 0.0f && Random.Range( 0, 100 ) < 10 )
            {
                PlayVOICE( Sound.VOICE_DMG );
            }
        }
    }

    public virtual void OnDamageDisp( DamageMessage msg, float damage )
    {
        if( !IsDefaultLayer() ) { return; }
        // Enemies show numbers only with OPTION_DAMAGEDISP_ENABLE and update their life gauge
        // first.
        if( isEnemy ){

            if( !m_ElementBase.IsOption( appObjectElement.OPTION_DAMAGEDISP_ENABLE ) ) { return; }

            // 自分のライフを減らす
            if( !IsDead() ){ DispUiLifeGauge( damage ); }
        }

        // カラー設定 毒・凍結・火傷の場合は行わない
        if( damage > 0f )
        {
            appAttackParam.DamageKind kind = msg.current.dmg.kind;
            // Poison, freeze and burn hits do not flash; weak-point hits flash using the label's
            // colour property.
            if( !( kind == appAttackParam.DamageKind.POISON || 
                    kind == appAttackParam.DamageKind.FREEZE || 
                    kind == appAttackParam.DamageKind.BURN ) )
            {
                if( msg.isWeak )
                {
                    if( isAlly ) { SetColorFlush( msg.weakColorName, Color.red, 0.5f ); }
                    else         { SetColorFlush( msg.weakColorName, sysHelper.Color( 90, 90, 90 ), 0.5f ); }
                }
                else
                {
                    if( isAlly ) { SetColorFlush( Color.red, 0.5f ); }
                    else         { SetColorFlush( sysHelper.Color( 90, 90, 90 ), 0.5f ); }
                }
            }
        }

        // ダメージ飛び散り表現を生成 発生場所が足下なので少し上げて調整する
        Vector3 pos = GetBodyCenter();
        float size = GetBodyRadius();
        pos.y += Random.Range( -size, size );
        
        // ダメージ数表示位置はヒット位置から上乗せのみで調整
        if( null != msg )
        {
            // The number pops near the hit point, within ±0.8 in x and 0.1–0.8 above in y.
            float  tmp_offset_x = 0.8f;
            float  tmp_offset_y = 0.8f;
            pos = msg.pos;
            pos.x += Random.Range( -tmp_offset_x, tmp_offset_x );
            pos.y += Random.Range( +0.1f, tmp_offset_y );
        }
        
        appUIDamageCount.Type type = appUIDamageCount.Type.Default;
        // The later checks win: a low rate overrides high, and a guard always shows as low.
        if( msg.type != appObject.DamageType.CONDITION )
        {
            if( msg.type == appObject.DamageType.CRITICAL )  { type = appUIDamageCount.Type.Critical; }
            if( msg.isWeak )                                 { type = appUIDamageCount.Type.High; }
            if( msg.isDamageRateHigh )                       { type = appUIDamageCount.Type.High; }
            if( msg.isDamageRateRow )                        { type = appUIDamageCount.Type.Low; } 
            // ガード時ダメージ可視化
            if( IsAction( appCharaAction.Type.GUARD ) )      { type = appUIDamageCount.Type.Low; }
        }
        
        // ダメージ数表示生成
        appUIDamageCount.Create( pos, type, (int)damage, GetSide() );
        
        if( !isEnemy )
        {
            // Non-enemies also trigger the screen damage flash.
            appDamageFlashController.Add( damage, 0.5f );
        }
    }

    public virtual void OnDamageRecord( DamageMessage msg, float damage )
    {
        // Records accumulate damage. The first hit fixes the display base to the left by 0.75
        // radius and the height; bodies 4 or taller use half their height, so height 5 gives 2.5.
        if( msg.damageRecord == null ) { return; }

        msg.damageRecord.total += damage;
        if( msg.damageRecord.height < 0f )
        {
            float rds = GetBodyRadius();
            Vector3 basePos = GetPos();
            basePos.x -= rds * 0.75f;
            
            float hg = 1f;
            float bd = GetBodyHeight();
            if( bd >= 4f )
            {
                hg = 0.5f;
            }
            msg.damageRecord.basePos = basePos;
            msg.damageRecord.height  = bd * hg;
        }
    }

    protected virtual void OnDamageReactionPost( DamageMessageRegister msgReg )
    {
        // ＡＩ更新「ダメージ
        if( !IsDead() && !IsActionPause() )
        {
            UpdateAi_OnDamage( msgReg );
        }

        // 画面振動
        OnDamageShake( msgReg );
        
        // 攻撃した側にもヒットストップを送る
        if( msgReg.sender != null )
        {
            // The sender also stops for the hit-stop time. A hitStopEn of −1 gives the receiver
            // the same stop; any other value is used for the receiver alone.
            msgReg.sender.SetHitStop( msgReg.param.dmg.hitStop );
        }

        // ヒットストップ設定
        SetHitStop( msgReg.param.dmg.hitStopEn == -1 ? msgReg.param.dmg.hitStop : msgReg.param.dmg.hitStopEn );
        
        // Every processed damage frame may roll a damage drop.
        CreateDropItem( appCommonParam.DropType.DAMAGE );

        // メインキャラが被ダメージ時
        if( isLocalObject )
        {
            // For the local object, a hit from a non-ally reports damage to the flexible dropper;
            // any other sender, none included, reports an attack at this position.
            if( msgReg.sender != null && !msgReg.sender.isAlly )
            {
                appFlexibleDroper.OnDamage = true;
                appFlexibleDroper.Damage = msgReg.damage;
            }
            else
            {
                appFlexibleDroper.OnAttack = true;
                appFlexibleDroper.OnAttackPos = GetPos();
            }
        }
        
        // The element is told about the damage last, after all reactions.
        m_ElementBase.OnGambitEvent( appGambitCondition.Type.OBJECT_DAMAGE );
    }

    /// <summary>
    /// ダメージシェイク開始
    /// </summary>
    protected virtual void OnDamageShake( DamageMessageRegister msgReg )
    {
        // Skipped while the shaker is locked. A random jitter of 20 percent of the radius combines
        // with a spring pushed opposite the hit direction at 50 percent of the radius.
        if( !m_Shaker.IsLock() )
        {
            m_Shaker.Reset();
            m_Shaker.Shake( sysShaker.Type.RANDOM, Random.Range( -65535, 65535 ), 0.1f, new Vector3( m_BodyRadius * 0.2f, 0.01f, 0.0f ), Vector3.zero, new Vector3( 1.0f, 1.0f, 0.0f ), 0.95f );
            m_Shaker.Shake( sysShaker.Type.SPRING, Random.Range( -65535, 65535 ), 0.1f, new Vector3( m_BodyRadius * 0.5f, 0.0f, 0.0f ), Vector3.zero, new Vector3( -msgReg.vct.x, 1.0f, 0.0f ), 0.8f );
        }
    }

    #endregion
    
    
    
    #region エフェクト
    /// <summary>
    /// エフェクト管理
    /// </summary>
    private sysEffect[] m_Effects = new sysEffect[ (int)Effect.MAX ];

    /// <summary>
    /// 初期化処理
    /// </summary>
    public virtual void InitializeEffect()
    {
    }

    /// <summary>
    /// 解放処理
    /// </summary>
    /// <remarks>
    /// 監視すると連動で死んでバグると困る
    /// </remarks>
    public virtual void ReleaseEffect()
    {
        // Every sysEffect under this object is returned to the effect controller, not just those
        // in the tracked slots.
        sysEffect[] effects = gameObject.GetComponentsInChildren< sysEffect >();
        if( effects != null )
        {
            for( int i = 0; i < effects.Length; i++ )
            {
                appEffectController.instance.ReleaseEffect( effects[i] );
            }
        }
    }

    /// <summary>
    /// エフェクト生成
    /// </summary>
    public sysEffect CreateEffect( string id, Vector3 pos, Vector3 dirc )
    {
        sysEffect effect = appEffectFactory.Create( id, pos, dirc );
        return effect;
    }

    /// <summary>
    /// エフェクト生成
    /// </summary>
    public sysEffect CreateEffect( string id, Vector3 pos )
    {
        sysEffect effect = appEffectFactory.Create( id, pos );
        return effect;
    }

    /// <summary>
    /// エフェクト制作：回復
    /// </summary>
    public sysEffect CreateEffect_Heal()
    {
        // The heal effect follows this object's transform and occupies the HEAL slot.
        sysEffect effect = appEffectFactory.Create( "eff_heal", GetPosDrawOffset() );
        if( effect != null )
        {
            effect.Attach( this.transform, true, false );
            m_Effects[ (int)Effect.HEAL ] = effect;
        }
        return effect;
    }

    /// <summary>
    /// エフェクト制作：エネミー出現(味方は宝箱出現)
    /// </summary>
    public sysEffect CreateEffect_Ganerate()
    {
        // Allies use the treasure-box appear effect and sound. Local enemies play the appear sound
        // only after the stage has finished loading.
        string effectName = "eff_enemy_appear";
        if( isAlly )   
        { 
            effectName = "eff_treasurebox_appear"; 
            appSoundManager.instance.PlaySE( "recoverLife", 0.25f );
        }
        else if( isLocalObject )
        {
            // ロード直後は出現時SEを出さない
            appStageSetting setting = m_ElementBase.GetStageSetting();
            if( setting != null )
            {
                if( setting.IsTaskLoaded() )
                {
                    appSoundManager.instance.PlaySE( "sGimicAppear", 1f );
                }
            }
        }

        sysEffect effect = appEffectFactory.Create( effectName, GetPosDrawOffset() );
        return effect;
    }

    /// <summary>
    /// エフェクト制作：攻撃ヒット
    /// </summary>
    public sysEffect CreateEffect_Hit( appAttackParam.EffectType effType, Vector3 pos, Vector3 dirc )
    {
        // Hit effects jitter up to ±0.5 in x and y.
        pos.x += Random.Range( -0.5f, 0.5f );
        pos.y += Random.Range( -0.5f, 0.5f );
        sysEffect effect = appEffectFactory.Create( appAttackParam.GetEffectName( effType ), pos, dirc );
        if( effect != null )
        {
            m_Effects[ (int)Effect.HIT ] = effect;
        }
        return effect;
    }

    /// <summary>
    /// エフェクト制作：防御
    /// </summary>
    public sysEffect CreateEffect_Guard( string id, Transform transform, Vector3 dirc )
    {
        if( transform == null )
        {
            // Without a transform, the effect attaches to the "b_hip" child when it exists.
            GameObject tmp_transform = GameObjectUtil.FindChildAll( gameObject, "b_hip" );
            if( tmp_transform != null )
            {
                transform = tmp_transform.transform;
            }
        }
        // The angle is atan2(y, −x): direction (1, 0) gives 180° and (−1, 0) gives 0°.
        float degree = Mathf.Atan2( dirc.y, -dirc.x ) * Mathf.Rad2Deg;
        sysEffect effect = appEffectFactory.Create( id, transform, true, false );
        if( effect != null )
        {
            // Raised to 40 percent of body height.
            effect.SetOffset( new Vector3( 0.0f, GetBodyHeight() * 0.4f, 0f ) );
            effect.SetRotZ( degree );
            m_Effects[ (int)Effect.GUARD ] = effect;
        }
        return effect;
    }

    /// <summary>
    /// エフェクト制作：ジャストガード
    /// </summary>
    public sysEffect CreateEffect_JustGuard( string id, Transform transform, Vector3 dirc )
    {
        if( transform == null )
        {
            GameObject tmp_transform = GameObjectUtil.FindChildAll( gameObject, "b_hip" );
            if( tmp_transform != null )
            {
                transform = tmp_transform.transform;
            }
        }
        
        float degree = Mathf.Atan2( dirc.y, -dirc.x ) * Mathf.Rad2Deg;
        sysEffect effect = appEffectFactory.Create( id, transform, true, false );
        if( effect != null )
        {
            effect.SetOffset( new Vector3( 0.0f, GetBodyHeight() * 0.4f, 0f ) );
            effect.SetRotZ( degree );
            m_Effects[ (int)Effect.JUSTGUARD ] = effect;
        }
        return effect;
    }

    /// <summary>
    /// エフェクト制作：ジャストガードレベルアップ
    /// </summary>
    public sysEffect CreateEffect_GuardLvUp( Transform transform, Vector3 dirc )
    {
        if( transform == null )
        {
            GameObject tmp_transform = GameObjectUtil.FindChildAll( gameObject, "b_hip" );
            if( tmp_transform != null )
            {
                transform = tmp_transform.transform;
            }
        }
        
        sysEffect effect = appEffectFactory.Create( "Eff_action_justguard_Lvup", transform, true, false );
        if( effect != null )
        {
            // Offset slightly forward and up in proportion to the body.
            effect.SetOffset( new Vector3( GetBodyRadius() * 0.15f, GetBodyHeight() * 0.1f, 0f ) );
            m_Effects[ (int)Effect.GUARD_LVUP ] = effect;
        }
        
        return effect;
    }

    /// <summary>
    /// エフェクト制作：攻撃
    /// </summary>
    public sysEffect CreateEffect_Attack( string id, Transform transform, Vector3 offset, float rot )
    {
        // Created as a child of the given transform with its own offset and rotation.
        sysEffect effect = appEffectFactory.CreateChild( id, transform, offset, rot );
        if( effect != null )
        {
            m_Effects[ (int)Effect.ATTACK ] = effect;
        }
        return effect;
    }

    /// <summary>
    /// エフェクト制作：攻撃軌跡
    /// </summary>
    public sysEffect CreateEffect_AttackTrail( string id, Transform transform, Vector3 offset, float rot )
    {
        sysEffect effect = appEffectFactory.CreateChild( id, transform, offset, rot );
        if( effect != null )
        {
            m_Effects[ (int)Effect.ATTACK_TRAIL ] = effect;
        }
        return effect;
    }

    /// <summary>
    /// エフェクト制作：足跡
    /// </summary>
    public sysEffect CreateEffect_FootSmoke()
    {
        // Dust faces opposite to the facing direction.
        Vector3 dirc = GetReverseDispDirc();
        float degree = Mathf.Atan2( dirc.y, -dirc.x ) * Mathf.Rad2Deg;
        sysEffect effect = appEffectFactory.Create( "eff_traildust_normal", transform, true, false );
        if( effect != null )
        {
            effect.SetRot( degree );
            m_Effects[ (int)Effect.FOOT_SMOKE ] = effect;
        }
        return effect;
    }

    /// <summary>
    /// エフェクト制作：ダッシュ
    /// </summary>
    public sysEffect CreateEffect_Dash( string id, Transform transform, Vector3 dirc )
    {
        if( transform == null )
        {
            GameObject tmp_transform = GameObjectUtil.FindChildAll( gameObject, "b_hip" );
            if( tmp_transform != null )
            {
                transform = tmp_transform.transform;
            }
        }
        
        float degree = Mathf.Atan2( dirc.y, -dirc.x ) * Mathf.Rad2Deg;
        // Dash effects do not follow position, unlike the guard effects.
        sysEffect effect = appEffectFactory.Create( id, transform, false, false );
        if( effect != null )
        {
            effect.SetRotZ( degree );
            m_Effects[ (int)Effect.DASH ] = effect;
        }
        return effect;
    }

    /// <summary>
    /// エフェクト制作：チャンス
    /// </summary>
    public sysEffect CreateEffect_Chance( string id, Transform transform, Vector3 dirc )
    {
        if( transform == null )
        {
            GameObject tmp_transform = GameObjectUtil.FindChildAll( gameObject, "b_hip" );
            if( tmp_transform != null )
            {
                transform = tmp_transform.transform;
            }
        }

        sysEffect effect = appEffectFactory.Create( id, transform, true, false );
        if( effect != null )
        {
            effect.SetOffset( new Vector3( GetBodyRadius() * 0.15f, GetBodyHeight() * 0.1f, 0f ) );
            m_Effects[ (int)Effect.CHANCE ] = effect;
        }
        
        return effect;
    }

    /// <summary>
    /// エフェクト制作：プレイヤーマーク
    /// </summary>
    public sysEffect CreateEffect_PlayerMark( string id, Transform transform, Vector3 dirc )
    {
        if( transform == null ){
            // Player marks attach to "b_head" by default and float half a unit above the body
            // height.
            GameObject tmp_transform = GameObjectUtil.FindChildAll( this.gameObject, "b_head" );
            if( tmp_transform != null ) { transform = tmp_transform.transform; }
        }
        
        sysEffect effect = appEffectFactory.Create( id, transform, true, false );
        if( effect != null )
        {
            effect.SetOffset( new Vector3( 0.0f, GetBodyHeight() + 0.5f, 0f ) );
            m_Effects[ (int)Effect.PLAYER_MARK ] = effect;
        }
        
        return effect;
    }
    
    /// <summary>
    /// エフェクト管理
    /// </summary>
    public static Effect GetEffectType( string enumStr )
    {
        // Enum.Parse accepts member names and numeric strings; anything invalid logs a warning and
        // yields NONE.
        if( !string.IsNullOrEmpty( enumStr ) )
        {
            try
            {
                return ( Effect )( int )System.Enum.Parse( typeof( Effect ), enumStr );
            }
            catch( System.Exception error )
            {
                Debug.LogWarning( "GetEffectType > " + error.Message );
                return Effect.NONE;
            }
        }
        return Effect.NONE;
    }
    public void RegisterEffect( Effect effectType, sysEffect effect )
    {
        // Overwrites the slot without stopping the previous effect.
        m_Effects[ (int)effectType ] = effect;
    }
    public sysEffect GetEffect( Effect eff )
    {
        return m_Effects[ (int)eff ];
    }
    public void RemovetEffect( Effect eff )
    {
        // Stops and forgets the slot's effect.
        if( m_Effects[ (int)eff ] != null )
        {
            m_Effects[ (int)eff ].Stop();
            m_Effects[ (int)eff ] = null;
        }
    }
    public bool HasEffect( Effect eff )
    {
        // True only for a live effect that is neither stopped nor dead.
        sysEffect effect = m_Effects[ (int)eff ];
        if( effect != null && !effect.IsStop() && !effect.IsDead() ) { return true; }
        return false;
    }
    #endregion
    
    
    
    #region 色替え制御
    /// <summary>
    /// 選択依存変数
    /// </summary>
    protected appSelectAnimation m_SelectAnim = new appSelectAnimation();
    
    /// <summary>
    /// Colour animation state: proc moves 0 → 10 → 20, time accumulates, and the colour and period
    /// describe the pulse.
    /// </summary>
    protected class ColorParam
    {
        public bool             req = false;
        public float            time;
        public int              proc;
        
        public string           shaderName;
        public string           colorName;

        public Color            selectColor;        
        public float            selectTimeMax;
    }

    /// <summary>
    /// Selection highlight parameters; SetSelectEdit creates the entry on first use and updates it
    /// afterwards.
    /// </summary>
    protected  ColorParam m_SelectEdit = null;
    /// <summary>
    /// Active colour flushes. UpdateSelect advances them all and removes those that finish.
    /// </summary>
    protected  List<ColorParam> m_FlushColor = new List<ColorParam>();
    /// <summary>
    /// マテリアルリスト
    /// </summary>
    protected List<Material> m_Materials = new List<Material>();

    /// <summary>
    /// 色替え情報の初期化
    /// </summary>
    protected virtual void InitializeSelect()
    {
        // Resets the selection scale animation.
        m_SelectAnim.Initialize();
    }

    /// <summary>
    /// 色替え情報の解放
    /// </summary>
    protected virtual void ReleaseSelect()
    {
    }

    /// <summary>
    /// 色替え情報の更新
    /// </summary>
    protected virtual void UpdateSelect()
    {
        // Flush time uses raw frame time. Finished entries are removed and the loop bounds are
        // refreshed.
        m_SelectAnim.Update();
        
        if( m_FlushColor.Count > 0 )
        {
            float deltaTime = sysTimerManager.DeltaTime;
            for( int i = 0, max = m_FlushColor.Count; i < max; i++ )
            {
                m_FlushColor[i].time += deltaTime;
                
                if( !SelectStateFlush( m_FlushColor[i] ) )
                {
                    m_FlushColor.RemoveAt( i );
                    max = m_FlushColor.Count;
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// ターゲット枠を有効化する
    /// </summary>
    public void SelectOn( bool anim )
    {
        if( m_SelectAnim != null )
        {
            if( anim )
            {
                // The animated variant plays a timed select and then immediately queues SelectOff.
                m_SelectAnim.SelectOn( 0.4f, 0.2f, 0.6f );
                m_SelectAnim.SelectOff();
            }
            else
            {
                m_SelectAnim.SelectOn();
            }
        }
    }
    /// <summary>
    /// ターゲット枠を無効化する
    /// </summary>
    public void SelectOff()
    {
        if( m_SelectAnim != null )
        {
            m_SelectAnim.SelectOff();
        }
    }
    
    /// <summary>
    /// ターゲット枠演出
    /// </summary>
    public void SetSelectEdit( Color col, float time )
    {
        // Requests a selection pulse with the given colour and period, reusing the existing entry.
        if( m_SelectEdit == null )
        {
            m_SelectEdit = new ColorParam();
            m_SelectEdit.req = true;
            m_SelectEdit.proc = 0;
            m_SelectEdit.selectColor   = col;
            m_SelectEdit.selectTimeMax = time;
        }
        else
        {
            m_SelectEdit.req = true;
            m_SelectEdit.selectColor   = col;
            m_SelectEdit.selectTimeMax = time;
        }
    }
    
    /// <summary>
    /// 色フラッシュ演出
    /// </summary>
    public void SetColorFlush( Color col, float time )
    {
        // Each call adds its own entry on "_damage_color". Overlapping flushes all write the same
        // property, so the last entry in the list wins each frame.
        ColorParam param = new ColorParam();
        param.req = true;
        param.proc = 0;
        param.colorName = "_damage_color";
        param.selectColor   = col;
        param.selectTimeMax = time;
        
        m_FlushColor.Add( param );
    }
    public void SetColorFlush( string colorName, Color col, float time )
    {
        // Named flushes are ignored when the property name is empty.
        if( string.IsNullOrEmpty( colorName ) )
        {
            return;
        }

        ColorParam param = new ColorParam();
        param.req = true;
        param.proc = 0;
        param.colorName = colorName;
        param.selectColor   = col;
        param.selectTimeMax = time;
        
        m_FlushColor.Add( param );
    }

    protected bool SelectStateEditor( ColorParam param )
    {
        // The first call only moves to the running state, so colour starts changing on the next
        // frame.
        switch( param.proc )
        {
        case 0:
            param.proc = 10;
            break;
            
        case 10:
            if( !param.req )
            {
                param.proc = 20;
            }

            // Pulses with sin over each period, from 0 to 1 and back to 0, repeating while
            // requested; half a period gives full colour.
            float rate = param.time / param.selectTimeMax;
            if( rate > 1.0f )
            {
                rate = 1.0f;
                param.time -= param.selectTimeMax;
            }
            rate = Mathf.Sin( rate * 180.0f * Mathf.Deg2Rad );
            
            Color col = new Color( param.selectColor.r * rate, param.selectColor.g * rate, param.selectColor.b * rate, param.selectColor.a );
            SetShaderColor( "_condition_color", col );
            break;
            
        case 20:
            // Ends by writing mid-grey (0.5) to the condition colour.
            SetShaderColor( "_condition_color", new Color( 0.5f, 0.5f, 0.5f, 1f ) );
            return false;
        }
        return true;
    }
    protected bool SelectStateFlush( ColorParam param )
    {
        switch( param.proc )
        {
        case 0:
            param.proc = 10;
            break;
            
        case 10:
            // |cos(rate × 270°)| gives two flashes: 1 at the start, 0 at one third, 1 at two
            // thirds and 0 at the end.
            float rate = param.time / param.selectTimeMax;
            if( rate > 1.0f )
            {
                rate = 1.0f;
                param.proc = 20;
            }
            rate = Mathf.Abs( Mathf.Cos( rate * 270.0f * Mathf.Deg2Rad ) );
            
            Color col = new Color( param.selectColor.r * rate, param.selectColor.g * rate, param.selectColor.b * rate, param.selectColor.a );
            SetShaderColor( param.colorName, col );
            break;
            
        case 20:
            // Finishes by writing black, which clears the flush.
            SetShaderColor( param.colorName, Color.black );
            return false;
        }
        return true;
    }

    #endregion
    
    
    
    #region 音声制御
    /// <summary>
    /// 音録データ
    /// </summary>
    public enum Sound
    {
        /// <summary>
        /// Voice slots. MAX sizes the clip array.
        /// </summary>
        VOICE_DMG,
        VOICE_WIN,
        VOICE_SS,
        VOICE_REV,
        MAX
    }

    /// <summary>
    /// オーディオデータ
    /// </summary>
    private AudioClip[] m_Clips;
    /// <summary>
    /// ボイスディクショナリ
    /// </summary>
    private Dictionary<string, AudioClip> m_ClipDict;

    /// <summary>
    /// 音声情報の初期化
    /// </summary>
    public virtual void InitializeSound()
    {
    }

    /// <summary>
    /// 音声情報の解放
    /// </summary>
    public virtual void ReleaseSound()
    {
        // Stops every clip this object loaded before dropping the references.
        if( m_Clips != null )
        {
            for( int i = 0; i < m_Clips.Length; i++ )
            {
                if( m_Clips[i] != null )
                {
                    sysMonoSingleton<sysSoundManager>.instance.StopVOICE( m_Clips[i] );
                }
            }
            m_Clips = null;
        }
        if( m_ClipDict != null && m_ClipDict.Count > 0 )
        {
            System.Collections.IDictionaryEnumerator enumerator = m_ClipDict.GetEnumerator();
            while( enumerator.MoveNext() )
            {
                if( enumerator.Value != null )
                {
                    sysMonoSingleton<sysSoundManager>.instance.StopVOICE( enumerator.Value as AudioClip );
                }
            }
            m_ClipDict.Clear();
            m_ClipDict = null;
        }
    }

    /// <summary>
    /// 音声情報の生成
    /// </summary>
    public virtual void SetupSound()
    {
        // Needs both the object's asset request and sound data.
        if( m_ObjectRequest == null ) { return; }

        appObjectData.SoundBase soundBase = m_ElementBase.dataBase.GetSound();
        if( soundBase == null ) { return; }
        
        AudioClip[] clips = m_ObjectRequest.Get< AudioClip >();
        if( clips != null && clips.Length > 0 )
        {
            // Clips are keyed by lower-case name; two clip names that differ only by case make
            // Dictionary.Add throw.
            m_ClipDict = new Dictionary<string, AudioClip>();
            for( int i = 0; i < clips.Length; i++ )
            {
                m_ClipDict.Add( clips[i].name.ToLower(), clips[i] );
            }
        }

        // Named voice slots load "<name>.ogg" from the request; missing clips are skipped.
        AddAudoiClip( Sound.VOICE_DMG, m_ObjectRequest.Get<AudioClip>( soundBase.GetVoiceDmg() + ".ogg" ) );
        AddAudoiClip( Sound.VOICE_WIN, m_ObjectRequest.Get<AudioClip>( soundBase.GetVoiceWin() + ".ogg" ) );
        AddAudoiClip( Sound.VOICE_SS,  m_ObjectRequest.Get<AudioClip>( soundBase.GetVoiceSS() + ".ogg"  ) );
        AddAudoiClip( Sound.VOICE_REV, m_ObjectRequest.Get<AudioClip>( soundBase.GetVoiceRev() + ".ogg" ) );
    }
    
    /// <summary>
    /// 音声情報の追加
    /// </summary>
    private void AddAudoiClip( Sound value, AudioClip clip )
    {
        // Null clips are ignored, and the slot array is created on first use.
        if( clip == null ) { return; }

        if( m_Clips == null ){ m_Clips = new AudioClip[ (int)Sound.MAX ]; }
        m_Clips[ (int)value ] = clip;
    }
    
    /// <summary>
    /// 音声再生
    /// </summary>
    public void PlayVOICE( Sound value, float volume )
    {
        // Without a loaded clip, the voice is played by name through the sound manager.
        if( m_Clips == null ||
           m_Clips[ (int)value ] == null )
        {
            appObjectData.SoundBase soundBase = m_ElementBase.dataBase.GetSound();
            if( soundBase != null )
            {
                switch( value )
                {
                case Sound.VOICE_DMG: appSoundManager.instance.PlayVOICE( soundBase.GetVoiceDmg(), volume ); break;
                case Sound.VOICE_WIN: appSoundManager.instance.PlayVOICE( soundBase.GetVoiceWin(), volume ); break;
                case Sound.VOICE_SS:  appSoundManager.instance.PlayVOICE( soundBase.GetVoiceSS(),  volume ); break;
                case Sound.VOICE_REV: appSoundManager.instance.PlayVOICE( soundBase.GetVoiceRev(), volume ); break;
                }
            }
        }
        else
        {
            appSoundManager.instance.PlayVOICE( m_Clips[ (int)value ], volume );
        }
    }
    public void PlayVOICE( Sound value )
    {
        PlayVOICE( value, 1.0f );
    }
    
    /// <summary>
    /// 音声再生
    /// </summary>
    public void PlayVOICE( string name, float volume )
    {
        // Looks the name up case-insensitively among this object's clips, falling back to name
        // playback.
        string lowerCase = name.ToLower();
        AudioClip clip = null;
        
        if( m_ClipDict != null && m_ClipDict.TryGetValue( lowerCase, out clip ) )
        {
            appSoundManager.instance.PlayVOICE( clip, volume );
        }
        else
        {
            appSoundManager.instance.PlayVOICE( name, volume );
        }
    }
    public void PlayVOICE( string name )
    {
        PlayVOICE( name, 1.0f );
    }
    
    /// <summary>
    /// 登録先カテゴリに音声が登録されているか
    /// </summary>
    public bool IsAudoiClip( string name )
    {
        // Exact key lookup, so a mixed-case name misses the lower-case keys.
        if( m_ClipDict != null )
        {
            return m_ClipDict.ContainsKey( name );
        }
        return false;
    }
    #endregion


    #region UI系
    /// <summary>
    /// Index of the active weak label, or −1 before any is chosen.
    /// </summary>
    protected int                     m_WeakId = -1;
    /// <summary>
    /// One label per weak damage volume, in the order GetWeakDamageHits returns them.
    /// </summary>
    protected appUIWeakLabel[]        m_WeakLabels = null;
    /// <summary>
    /// Enemy life gauge, created lazily on the first displayed hit.
    /// </summary>
    protected appUIGauge              m_LifeGauge = null;
    /// <summary>
    /// Attack countdown label; it releases itself automatically.
    /// </summary>
    protected appUICountText          m_AttackCount = null;
    /// <summary>
    /// Reused special damage counter.
    /// </summary>
    protected appUISpecialDamageCount m_DamageCounter = null;
    protected appUIPlayerCount        m_PlayerCount = null;

    public virtual void InitializeUi()
    {
    }

    public virtual void ReleaseUi()
    {
        // All UI is released; counters are nulled so they are recreated later if needed.
        ReleaseUiWeakLabel();
        ReleaseUiAttackCount();
        ReleaseUiLifeGauge();

        if( m_DamageCounter != null )
        {
            m_DamageCounter.Release();
            m_DamageCounter = null;
        }

        if( m_PlayerCount != null )
        {
            m_PlayerCount.Release();
        }
        m_PlayerCount = null;
    }

    public virtual void LateUpdateUi()
    {
        // An open gauge follows the object. Multi-life objects also refresh its value every frame.
        if( m_LifeGauge != null && m_LifeGauge.OpenCloseCtrl.IsOpen )
        {
            m_LifeGauge.SetPos3D( GetPosDrawOffset() );

            // 複数行Ｌｉｆｅに対応です。
            if( m_ElementBase.IsOption( appObjectElement.OPTION_MULTILIFE ) )
            {
                m_LifeGauge.SetValue( GetLife() );
            }
        }
    }

    public virtual void CreateUiWeakLabel()
    {
        // Weak labels exist only on the default layer.
        if( !IsDefaultLayer() ) { return; }
        
        sysHitObject[] weakHits = GetWeakDamageHits();
        if( weakHits != null && weakHits.Length > 0 )
        {
            m_WeakLabels = new appUIWeakLabel[weakHits.Length];
            for( int i = 0; i < weakHits.Length; i++ )
            {
                // Each label is stored in the volume's HitWork, which makes isWeak read the
                // label's active state.
                HitWork work = weakHits[i].GetUserObject<HitWork>();
                if( work == null )
                {
                    work = new HitWork();
                    weakHits[i].SetUserObject( work );
                }
                m_WeakLabels[i] = work.weakLabel = appUIWeakLabel.Create( weakHits[i] );
            }
            
            // One weak point is chosen at random and activated.
            m_WeakId = Random.Range( 0, weakHits.Length );
            m_WeakLabels[m_WeakId].SetActive( true );
        }
    }

    public virtual void ReleaseUiWeakLabel()
    {
        if( m_WeakLabels != null )
        {
            for( int i = 0; i < m_WeakLabels.Length; i++ )
            {
                appUIWeakLabel.Destroy( m_WeakLabels[i] );
            }
        }
    }

    public virtual void SetUiWeakLabelEnable( bool sw )
    {
        if( m_WeakLabels != null )
        {
            // Showing reveals only active labels; hiding hides them all.
            if( sw )
            {
                for( int i = 0; i < m_WeakLabels.Length; i++ )
                {
                    if( m_WeakLabels[i].IsActive() )
                    {
                        m_WeakLabels[i].SetDisp( true );
                    }
                    else
                    {
                        m_WeakLabels[i].SetDisp( false );
                    }
                }
            }
            else
            {
                for( int i = 0; i < m_WeakLabels.Length; i++ )
                {
                    m_WeakLabels[i].SetDisp( sw );
                }
            }
        }
    }
    
    public virtual bool CreateUiLifeGauge()
    {
        // No gauge with OPTION_LIFEGUAGE_DISPOFF, off the default layer, or when one already
        // exists.
        if( m_ElementBase.IsOption( appObjectElement.OPTION_LIFEGUAGE_DISPOFF ) ) { return false; } // OPTION_LIFEGUAGE_DISPOFF が設定されていたらライフゲージ出さない

        if( !IsDefaultLayer() ) { return false; }
        if( m_LifeGauge != null ) { return false; }
        m_LifeGauge = appUIGauge.Create();
        if( m_LifeGauge != null )
        {
            Vector3 ofs = Vector3.zero;
            appObjectData data = m_ElementBase.dataBase;
            if( data != null )
            {
                ofs = (Vector3)elementBase.dataBase.GetWorkVector2( "gaugeOfs" );
            }
            // The gauge sits above the head at body height × scale y × 1.2 plus "gaugeOfs": height
            // 2 at scale 1 gives 2.4.
            ofs.y += GetBodyHeight() * GetScl().y * 1.2f;
            m_LifeGauge.SetOffset3D( ofs );
            m_LifeGauge.InitValue( GetLife(), 0.0f, GetLifeMax() );
            // The gauge is moved under the 3D NGUI anchor.
            NGUIUtil.ChangeParentNGUI( m_LifeGauge.transform, appUIRootContainer.Anchor3D );
        }
        return true;
    }

    public virtual void ReleaseUiLifeGauge()
    {
        if( m_LifeGauge != null )
        {
            m_LifeGauge.Release();
        }
        m_LifeGauge = null;
    }

    public virtual void DispUiLifeGauge( float damage )
    {
        if( IsDead() ) { return; }
        // Lethal hits do not show. Life has not dropped yet at this point, so the gauge shows life
        // minus this hit.
        if( GetLife() <= damage ) { return; }
        
        if( m_LifeGauge == null )
        {
            if( !CreateUiLifeGauge() ) { return; }
        }
        m_LifeGauge.SetValue( GetLife() - damage );
        m_LifeGauge.SetPos3D( GetPos() );
    }

    public virtual bool IsUiLifeGaugeOpen()
    {
        if( m_LifeGauge != null )
        {
            return m_LifeGauge.OpenCloseCtrl.IsOpened;
        }
        return false;
    }
    
    /// <summary>
    /// Only on the default layer, and only one instance.
    /// </summary>
    public virtual void CreateUiAttackCount()
    {
        if( !IsDefaultLayer() ) { return; }

        if( m_AttackCount != null ) { return; }
        
        m_AttackCount = appUICountText.Create();

        if( m_AttackCount != null )
        {
            m_AttackCount.SetPos( GetPos() );
            m_AttackCount.SetOffset3D( new Vector3( 0, GetBodyHeight() * 1.0f, 0.0f ) );

            m_AttackCount.SetAutoRelease();
        }
    }
    
    public virtual void ReleaseUiAttackCount()
    {
        if( m_AttackCount != null )
        {
            m_AttackCount.Release();
            m_AttackCount.ImmediateRelease();
        }
        m_AttackCount = null;
    }

    public virtual void DispUiAttackCount( bool isDisp, float value )
    {
        // Dead objects show no countdown.
        if( IsDead() ) { return; }
        if( m_AttackCount == null )
        {
            CreateUiAttackCount();
        }
        
        if( m_AttackCount != null )
        {
            m_AttackCount.gameObject.SetActive( isDisp );
            if( isDisp )
            {
                m_AttackCount.SetValue( value );
                m_AttackCount.SetPos( GetPos() );
            }
        }
    }
    
    public virtual void CreateUiDamageRecord( DamageRecord dmgRec )
    {
        appUISpecialDamageCount obj = null;
        // An existing counter is reused, and reactivated through the UI root when it is inactive.
        if( m_DamageCounter != null )
        {
            obj = m_DamageCounter;
            if( !obj.IsActive )
            {
               appUIRootContainer.instance.Reuse( appUISpecialDamageCount.key, obj );
            }
        }
        else
        {
            obj = appUISpecialDamageCount.CreateNew();
            if( obj == null ) { return; }

            string objId = GetId();
            int charaId = -1;
            // A numeric id is also passed as the character parameter id.
            if( int.TryParse( objId, out charaId ) )
            {
                obj.SetCharaParamId( charaId );
            }
            obj.SetOwner( elementBase );
        }
        
        obj.AddDamageRecord( dmgRec );
        m_DamageCounter = obj;
    }
    public virtual void CreateUiPlayerCount()
    {        
        appTeam team = GetTeam();
        
        // チームが登録されていない場合はとりあえず赤グループ
        int sign = ( team != null ) ? team.GetIndex() : 0;
        
        m_PlayerCount = appUIPlayerCount.CreateNew();
        if(m_PlayerCount != null)
        {
    		m_PlayerCount.SetCharaElement( elementBase, sign );
        }
    }
    
    public virtual bool ReleaseUiPlayerCount()
    {
        if( m_PlayerCount == null ) { return false; }
        
        m_PlayerCount.Release();
        
        return true;
    }
    #endregion

    #region 種別
    /// <summary>
    /// アニメーションイベント・その他の種別
    /// </summary>
    public enum AnimtationEvent_OtherType
    {
        /// <summary>
        /// Values come from the "type" integer of OTHER animation events.
        /// </summary>
        NONE = 0,
        GEOHIT_ON = 1,
        GEOHIT_OFF = 2,
        ACTION_EVENT = 3,
        MOVE = 4,
        MOVE_FORWARDSTOP = 5,
        MOVE_UPPERSTOP = 6,
        CAMERA_SHAKE = 7,
        REMOVE_PROJECTILE = 8,
        DAMAGEHIT_ON = 9,
        DAMAGEHIT_OFF = 10,
        REQUEST_PROJECTILE_EVENT = 11,
    }

    /// <summary>
    /// ダメージ種別
    /// </summary>
    public enum DamageType
    {
        /// <summary>
        /// CONDITION damage skips most scaling in OnDamageValue; CRITICAL shows the critical number
        /// style and marks a critical death.
        /// </summary>
        NORMAL = 0,
        CONDITION = 1,
        JUMP = 2,
        CRITICAL = 3,
        ANGER = 4,
        DASH = 5,
        JUMPCOMBO = 6,
    }

    /// <summary>
    /// エフェクト種別
    /// </summary>
    public enum Effect
    {
        /// <summary>
        /// Slot indices into m_Effects. MAX sizes the array, and ANM1–ANM10 are free slots for
        /// animation-event effects chosen by name.
        /// </summary>
        NONE = 0,
        HEAL = 1,
        HIT = 2,
        GUARD = 3,
        JUSTGUARD = 4,
        PLAYER_MARK = 5,
        ATTACK = 6,
        ATTACK_TRAIL = 7,
        FOOT_SMOKE = 8,
        DASH = 9,
        CHANCE = 10,
        GUARD_LVUP = 11,
        ANM1 = 12,
        ANM2 = 13,
        ANM3 = 14,
        ANM4 = 15,
        ANM5 = 16,
        ANM6 = 17,
        ANM7 = 18,
        ANM8 = 19,
        ANM9 = 20,
        ANM10 = 21,
        MAX = 22,
    }

    /// <summary>
    /// 移動種別
    /// </summary>
    public enum MoveType
    {
        DEFAULT = 0,
        FIXATION = 1,
    }

    /// <summary>
    /// 操作種別
    /// </summary>
    public enum OperationType
    {
        MOVE_LEFT = 0,
        MOVE_RIGHT = 1,
        DASH_LEFT = 2,
        DASH_RIGHT = 3,
        BACKSTEP = 4,
        ATTACK_1 = 5,
        ATTACK_2 = 6,
        ATTACK_3 = 7,
        CHARGE = 8,
        GUARD = 9,
        JUMP = 10,
        STOP = 11,
    }

    /// <summary>
    /// 回復種別
    /// </summary>
    public enum RecoverType
    {
        /// <summary>
        /// LIFE and ANGER heal a fraction of the maximum; the FIX types heal absolute amounts.
        /// </summary>
        LIFE = 0,
        LIFE_FIX = 1,
        ANGER = 2,
        ANGER_FIX = 3,
    }

    /// <summary>
    /// 陣営
    /// </summary>
    public enum Side
    {
        NONE = 0,
        ALLY = 1,
        ENEMY = 2,
    }

    /// <summary>
    /// オブジェクト種別
    /// </summary>
    public enum Type
    {
        NONE = 0,
        CHARA = 1,
        GIMMICK = 2,
        STAGE = 3,
        STAGE_FAR = 4,
        STAGE_ACCE = 5,
        MAX = 6,
    }
    #endregion

    /// <summary>
    /// 攻撃情報
    /// </summary>
    public class AttackParam
    {
        /// <summary>
        /// Owner searched for the attach child.
        /// </summary>
        public readonly GameObject owner;
        public readonly appAttackParam.Attack param = null;

        public GameObject attachObj = null;

        public AttackParam( GameObject owner, appAttackParam.Attack attack )
        {
            this.owner  = owner;
            this.param  = attack;

            // The attach child is looked up only for valid projectile attacks that name one.
            if(( attack.damageProjectile.isValid )&&( !string.IsNullOrEmpty( attack.damageProjectile.attach ) ))
            {
                attachObj = GameObjectUtil.FindChildAll(owner, attack.damageProjectile.attach);
            }
        }
    }

    public class AttackInfo
    {
        public bool     isValid{
            get
            {
                // A slot is valid when it has a normal or a special parameter; OnAttack skips
                // invalid slots.
                if( attackParam != null || specialParam != null ) { return true; }
                return false;
            }
        }
        public bool    isNormal{
            get
            {
                return ( attackParam.param != null );
            }
        }
        public bool    isSpecial{
            get
            {
                return ( specialParam != null );
            }
        }

        /// <summary>
        /// Per-slot attack data that OnAttack and Attack read when the animation event fires.
        /// </summary>
        public appObject.DamageType damageType = DamageType.NORMAL;
        public appSpecialParam.Attack specialParam = null;
        public AttackParam attackParam = null;
        public appAttackHit attackHit = null;
        public Vector3 attackPos = Vector3.zero;
        public float damageRate = 1.0f;

        public void Clear()
        {
            // Restores the defaults, including a damage rate of 1.
            damageType = appObject.DamageType.NORMAL;
            specialParam = null;
            attackParam = null;
            attackHit = null;
            attackPos = Vector3.zero;
            damageRate = 1.0f;
        }
    }

    /// <summary>
    /// ダメージ情報
    /// </summary>
    public class DamageRecord
    {
        /// <summary>
        /// Accumulates damage for a special damage counter until its projectiles and end time are
        /// done.
        /// </summary>
        public appObject.DamageType type = DamageType.NORMAL;   // 発生原因タイプ
        public float                total = 0f;                 // 合計ダメージ
        public float                endTime = 0f;               // 終了時間
        public Vector2              basePos = Vector2.zero;     // 表示座標
        /// <summary>
        /// −1 means "not yet positioned"; OnDamageRecord fills it on the first hit.
        /// </summary>
        public float                height = -1f;               // Y座標位置上乗せ(どのくらい上に表示するか細かく調整できる)
        public List<appProjectile>  projectiles = new List<appProjectile>();

        /// <summary>
        /// 死亡しているか？
        /// </summary>
        public bool IsDead()
        {
            // 弾が残っている場合は、消さない
            if( projectiles != null && projectiles.Count > 0 )
            {
                // Any live projectile keeps the record alive.
                foreach( var proj in projectiles )
                {
                    if( proj != null && !proj.IsDead() ) { return false; } // 非null且つ非deadの場合限定。
                }
            }
            
            // After the projectiles, the real-time end time must also pass.
            if( Time.realtimeSinceStartup < endTime ) { return false; }
            
            return true;
        }
    }

    /// <summary>
    /// 弱点ワーク
    /// </summary>
    public class HitWork
    {
        /// <summary>
        /// Per-volume data: the weak label and a damage rate stored in the imported ObscuredFloat
        /// type, which converts implicitly to float.
        /// </summary>
        public appUIWeakLabel weakLabel = null;
        public ObscuredFloat  dmgRate = 1.0f;

        /// <summary>
        /// Weak only while the attached label is active.
        /// </summary>
        public bool  isWeak{ get{ return ( weakLabel != null && weakLabel.IsActive() ); } }
        public string weakColorName{ get{ return isWeak ? weakLabel.GetColorName() : null; } }
        /// <summary>
        /// The three rate flags compare the rate with 1: below is low, above is high.
        /// </summary>
        public bool  isDamageRateDef{ get{ return ( (float)dmgRate == 1.0f ); } }
        public bool  isDamageRateRow{ get{ return ( (float)dmgRate <  1.0f ); } }
        public bool  isDamageRateHigh{ get{ return ( (float)dmgRate >  1.0f ); } }
        public float damageRate{ get{ return dmgRate; } }
    }
    public class AttackHitWork
    {
        /// <summary>
        /// Defaults for attack volumes; SetupHit overwrites them from the element.
        /// </summary>
        public appCommonParam.WeaponType weaponType = appCommonParam.WeaponType.SWORD;
        public appCommonParam.RangeType rangeType = appCommonParam.RangeType.SHORT;
    }

    /// <summary>
    /// ダメージメッセージ
    /// </summary>
    public class DamageMessage
    {
        /// <summary>
        /// Damage type, which selects the scaling and display rules.
        /// </summary>
        public appObject.DamageType type;

        public appObject sender;
        public appObject.HitWork work;
        /// <summary>
        /// ダメージ発生元倍率
        /// </summary>
    	public float killerRate { get; set; }

        public Vector3 pos;
        public Vector3 vct;
        /// <summary>
        /// Damage phases; activeNo selects the current one, and the message is valid until it
        /// passes the last.
        /// </summary>
        public Param[] param;
        public int activeNo;
        /// <summary>
        /// Time toward the next hit of the current phase.
        /// </summary>
        public float timer;

        public appConditionProcessor.Result condition{ get; set; }
        public appObject.DamageRecord damageRecord{ get; set; }
        public bool isValid{ get{ return ( param != null && activeNo < param.Length ); } }
        public Param current{ get{ return param[ activeNo ]; } }
        /// <summary>
        /// Weak-point and rate information comes from the hit volume's HitWork, set by Setup.
        /// </summary>
        public bool isWeak{ get{ return ( work != null ? work.isWeak : false ); } }
        public string weakColorName{ get{ return ( isWeak ? work.weakLabel.GetColorName() : null ); } }
        /// <summary>
        /// The volume rate applies only when a HitWork is present.
        /// </summary>
        public bool hasDamageRate{ get{ return work != null; } }
        public bool isDamageRateDef{ get{ return ( work != null ? work.isDamageRateDef : true ); } }
        public bool isDamageRateRow{ get{ return ( work != null ? work.isDamageRateRow : false ); } }
        public bool isDamageRateHigh{ get{ return ( work != null ? work.isDamageRateHigh: false ); } }
        public float damageRate{ get{ return ( work != null ? work.damageRate : 1.0f ); } }

        /// <summary>
        /// ダメージ情報
        /// </summary>
        public class Param
        {
            public appAttackParam.Damage dmg;
            public int    hitNum;
            public float pow;

            /// <summary>
            /// Per-hit power is the sender's attack (its gimmick attack against gimmicks) × rate /
            /// num, so attack 50, rate 1.2 and 3 hits give 20 per hit. Without a sender the power
            /// is 1 divided by num.
            /// </summary>
            public Param( appObject target, appObject sender, appAttackParam.Damage _dmg )
            {
                dmg = _dmg;
                hitNum = 0;
                if( sender != null )
                {
                    pow     = ( target.isGimmick ? sender.GetAtkGimmick() : sender.GetAtk() ) * dmg.rate;
                }
                else
                {
                    pow     = 1.0f;
                }
                if( dmg.num > 0 ){ pow *= 1.0f / dmg.num; }
            }

            /// <summary>
            /// An explicit power is scaled by rate and split across the hits the same way.
            /// </summary>
            public Param( appObject target, float _pow, appAttackParam.Damage _dmg )
            {
                dmg = _dmg;
                hitNum = 0;
                pow     = _pow * dmg.rate;
                if( dmg.num > 0 ){ pow *= 1.0f / dmg.num; }
            }
        }

        public DamageMessage( appObject target, appObject _sender, appAttackParam.Damage _dmg, Vector3 _pos, Vector3 _vct, appObject.DamageType _damageType )
        {
            type   = _damageType;
            sender = _sender;
            pos    = _pos;
            vct    = _vct;
            param  = new Param[ 1 ];
            param[ 0 ] = new Param( target, sender, _dmg );
            activeNo   = 0; // マルチダメージ時に何個目のダメージかを把握している
            // The timer starts full so the first hit applies on the next damage pass.
            timer      = current.dmg.interval;
        }

        public DamageMessage( appObject target, appObject _sender, float _pow, appAttackParam.Damage _dmg, Vector3 _pos, Vector3 _vct, appObject.DamageType _damageType )
        {
            type   = _damageType;
            sender = _sender;
            pos    = _pos;
            vct    = _vct;
            param  = new Param[ 1 ];
            param[ 0 ] = new Param( target, _pow, _dmg );
            activeNo   = 0; // マルチダメージ時に何個目のダメージかを把握している
            timer      = current.dmg.interval;
        }

        public DamageMessage( appObject target, float _pow, appAttackParam.Damage _dmg, Vector3 _pos, Vector3 _vct, appObject.DamageType _damageType )
        {
            type   = _damageType;
            sender = null;
            pos    = _pos;
            vct    = _vct;
            param  = new Param[ 1 ];
            param[ 0 ] = new Param( target, _pow, _dmg );
            activeNo   = 0; // マルチダメージ時に何個目のダメージかを把握している
            timer      = current.dmg.interval;
        }

        /// <summary>
        /// ダメージの発動
        /// </summary>
        public virtual void DamageEvent( appObject target )
        {
        }
        /// <summary>
        /// システム上での削除時
        /// </summary>
        public virtual void RemoveEvent()
        {
        }
        
        public void Setup( sysHitController.Result hitResult )
        {
            // Binds the hit volume's HitWork; a volume without one leaves work null.
            work = (HitWork)( hitResult.obj.GetUserObject<HitWork>() );
        }
        public void MulDamageRate( float dmgRate )
        {
            // Scales every phase's rate and power, as AttackDirect does with the AttackInfo rate.
            if( param != null )
            {
                for( int i = 0; i < param.Length; i++ )
                {
                    param[ i ].dmg.rate *= dmgRate;
                    param[ i ].pow      *= dmgRate;
                }
            }
        }
    }

    /// <summary>
    /// ダメージ登録
    /// </summary>
    public class DamageMessageRegister
    {
        public appObject.DamageType type;

        public appObject sender;
        public appObject.HitWork work;
        public Vector3 pos;
        public Vector3 vct;
        public appObject.DamageMessage.Param param;
        public float damage;

        /// <summary>
        /// Valid once a message has been recorded this frame.
        /// </summary>
        public bool isValid{ get{ return ( param != null ); } }
        public bool isWeak{ get{ return ( work != null ? work.isWeak : false ); } }
        public bool isDamageRateDef{ get{ return ( work != null ? work.isDamageRateDef : true ); } }
        public bool isDamageRateRow{ get{ return ( work != null ? work.isDamageRateRow : false ); } }
        public bool isDamageRateHigh{ get{ return ( work != null ? work.isDamageRateHigh: false ); } }

        public void Clear()
        {
            // Clear resets only the sender and param; the other fields keep stale values until the
            // next SetMessage.
            sender = null;
            param = null;
        }
        public void SetMessage( appObject.DamageMessage _msg, float _damage )
        {
            // Copies the message's current phase and the computed damage.
            type  = _msg.type;
            sender = _msg.sender;
            work  = _msg.work;
            pos    = _msg.pos;
            vct    = _msg.vct;
            param  = _msg.current;
            damage = _damage;
        }
    }


    /// <summary>
    /// 回復メッセージ
    /// </summary>
    public class RecoverMessage
    {
        public appObject.RecoverType type;

        public appObject sender;
        public float heal;
        public float interval;
        public float timeMax;

        public float timer;
        public int num;

        /// <summary>
        /// Valid while heal is positive and the timer has not reached the maximum time.
        /// </summary>
        public bool  isValid{ get{
            return ( heal > 0 && ( timer < timeMax ) ) ? true : false; } }

        /// <summary>
        /// The life and anger flags group the fraction and fixed variants together.
        /// </summary>
        public bool isLife{ get{ return ( type == appObject.RecoverType.LIFE || type == appObject.RecoverType.LIFE_FIX ); } }
        public bool isAnger{ get{ return ( type == appObject.RecoverType.ANGER || type == appObject.RecoverType.ANGER_FIX ); } }

        public RecoverMessage( appObject.RecoverType _type, appObject owner, appObject _sender, float _heal, float _interval, float _time )
        {
            type   = _type;
            sender = _sender;
            // Periodic healing splits the total across ticks: 0.5 over 5 s every 1 s gives 0.1 per
            // tick.
            heal   = _heal * ( _interval / _time );
            interval = _interval;
            timeMax  = _time;

            // The timer starts at one interval, so the first tick fires at once.
            timer  = _interval;
            num    = 0;
        }
        public RecoverMessage( appObject.RecoverType _type, appObject owner, appObject _sender, float _heal )
        {
            type   = _type;
            sender = _sender;
            // The instant form has zero interval and time, so it fires one tick and then becomes
            // invalid.
            heal   = _heal;
            interval   = 0;
            timeMax    = 0;

            timer  = 0.0f;
            num    = 0;
        }

        public virtual void RecoverEvent(){}
        public virtual void RemoveEvent(){}
    }
}
