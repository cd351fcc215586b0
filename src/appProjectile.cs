/**
 *	@file	appProjectile.cs
 * 	@brief	飛翔体アプリ用のクラス
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 飛翔体クラス
/// </summary>
[Serializable]
[AddComponentMenu("Scripts/Projectile/appProjectile")]
public partial class appProjectile : sysMonoBehaviour
{
	// パブリック定数
    protected const float	GRAVITY				= 9.8f;
	
	/// <summary>
	/// 放物線専用の重力値
	/// </summary>
	private  const float	PARABOLA_GRAVITY = 9.8f * 3f;
	
	/// <summary>
	/// Tween処理の最大数 
	/// </summary>
	private const int		TWEEN_MAX = 8;

	/// <summary>
	/// 位置オフセット.
	/// </summary>
    protected bool  m_PosUpdate = false;
    /// <summary>
    /// Cache for GetPos: it is refreshed on every call while a source transform is set, and
    /// otherwise only when m_PosUpdate is raised, so it returns the last computed position in
    /// between.
    /// </summary>
    protected Vector3 m_BackupPos;
    /// <summary>
    /// 位置オフセット.
    /// </summary>
    protected Vector3 m_PosOffset;
	/// <summary>
	/// 位置オフセット.
	/// </summary>
	protected Vector3 m_PosOffset2;
	/// <summary>
	/// ラグ計算用の位置オフセット
	/// </summary>
	protected Vector3 m_PosOffsetPrev;
    /// <summary>
    /// 開始地点.
    /// </summary>
    protected Vector3 m_StartPos;
    /// <summary>
    /// 終了地点.
    /// </summary>
    protected Vector3 m_Target;
    /// <summary>
    /// 発射方向.
    /// </summary>
    protected Vector3 m_Direction;
    /// <summary>
    /// 移動値.
    /// </summary>
    protected Vector3 m_Move;
    /// <summary>
    /// 移動量スカラー.
    /// </summary>
    protected float m_Velocity;
    /// <summary>
    /// 経過時間取得用のデルタタイム.
    /// </summary>
    protected float m_DeltaTime;

	// タイムスケール.
	protected float m_TimeScaleFromParam;
	/// <summary>
	/// The elapsed time and duration of a timed SetTimeScale call. A negative duration means no
	/// timer is running, so the current rate stays until it is set again.
	/// </summary>
	protected float m_TimeScaleElapse; // 経過.
	protected float m_TimeScaleDist; // 効果時間.
	protected float m_TimeScale;

	// スロースケール.
	protected float m_SlowScaleFromParam;
	/// <summary>
	/// Works the same way as the time scale fields, for the slow rate set by SetSlow.
	/// </summary>
	protected float m_SlowScaleElapse; // 経過.
	protected float m_SlowScaleDist; // 効果時間.
	protected float m_SlowScale;

    /// <summary>
    /// 発射者.
    /// </summary>
    protected appObjectElement m_OwnerElem;
	/// <summary>
	/// The element used for condition checks. The five-argument Initialize sets it to the same
	/// element as the owner.
	/// </summary>
	protected appObjectElement m_OwnerElemForCondition;
	
    /// <summary>
    /// 破棄要求判定.
    /// </summary>
    protected bool m_Dead = false;
	
    /// <summary>
    /// 飛翔パラメーター.
    /// </summary>
    protected appProjectileParam.Data m_OrgParam;
	
    /// <summary>
    /// 飛翔体の座標コンポーネント.
    /// </summary>
    protected Transform m_CacheTrans;
		
	protected appObjectLayer m_ObjectLayer;
	protected appAttackParam.DamageKind m_MainDmgKind;
    protected appCommonParam.AttrType m_MainAttrType;
    protected appObject.DamageType m_DamageType;
	protected appAttackParam.Attack m_attackParam;
	protected float m_DamageMarginPowUnit;
	protected float m_DamageMarginPowGmk;
	protected float m_DamageMarginRate;

	protected Transform m_SrcTrans;
	protected Vector3 m_SyncOffset = Vector3.zero;
	
	protected appConditionProcessor m_ConditionProcessorOwner;
	protected appConditionProcessor m_ConditionProcessorSelf;
	
	/// <summary>
	/// A value of zero or less means unlimited hits (see isHitTotalInfinity and
	/// isHitPerObjectInfinity). Initialize starts both counts at -1.
	/// </summary>
	protected int m_HitCntTotalNum;
	protected int m_HitCntPerObjectNum;
	protected float m_HitInterval;
	
	/// <summary>
	/// Chooses which of Update or UpdateFromOuter drives _Update. The other one returns at once, so
	/// a frame is never stepped twice.
	/// </summary>
	private bool m_IsUpdateFromOuter;
	
	protected bool m_RequestOuter;
	
	protected bool m_EnableHitStop;
	protected bool m_HitStopActive = false;
	protected float m_HitStopTime;
	
	protected bool m_EnableBound;
	protected float m_BoundRate = 1.0f; // 跳ね返り倍率.
	protected appObjectElement m_HomingTarget;
	protected float m_HomingRateX = 1.0f;
	protected float m_HomingRateY = 1.0f;
	protected bool m_DirectionHalf = false;
	
	protected Vector3 m_Scale = Vector3.one;
	protected Vector3 m_Rotate;
	
	protected appProjectile.HitTargetSide m_HitTargetSide;

	private appUIProjectile m_ProjectileUI;
	protected bool m_IsRangeAttackMaster;
	
	protected appProjectileParam.Data.GeneratorParam[]	m_TempGeneratorParams;
	
	/////////////////////////////////////////////////
	/// パブリック変数ここから
	/// 
	
	public bool IsGenerateIdFromWeaponLevel{ get; set;}
	
	/// <summary>
	/// 開始位置.
	/// </summary>
    public Vector3 StartPos{
		get{
			return m_StartPos;
		}
	}
	
	/// <summary>
	/// 終了位置.
	/// </summary>
    public Vector3 Target{
		get{
			return m_Target;
		}
	}

	/// <summary>
	/// タイムスケール
	/// </summary>
	public float TimeScale{
		get{
			return m_TimeScale;
		}
	}

	/// <summary>
	/// スロースケール
	/// </summary>
	public float SlowScale{
		get{
			return m_SlowScale;
		}
	}
	
	
	
	/////////////////////////////////////////////////
	/// パブリック変数ここまで
	/// 
    /// 
    
	protected List<appProjectile.HitCountInfo>	m_HitCntTbl;
	/// <summary>
	/// Hit bookkeeping. m_HitCntTbl holds one entry per object, and m_HitCntTotal holds the
	/// combined count. Initialize rebuilds both.
	/// </summary>
	protected appProjectile.HitCountInfo		m_HitCntTotal;
	

	/// <summary>
	/// State for the start sound. It is still pending, how many times it has played, the time since
	/// the last play, the channel it plays on, the id on that channel and its base volume. Pause,
	/// volume change and stop calls all use the same channel and id.
	/// </summary>
	private bool	m_IsOnStartSE = true;
	private int	m_OnStartSEPlayCount = 0;
	private float	m_OnStartSEElapse = 0;
	private int	m_OnStartSEChannel = sysSoundManager.INVALID_CHANNEL;
	private string	m_OnStartSESoundId = string.Empty;
	private float	m_OnStartSEVolume = 1.0f;

	protected appObject.DamageRecord m_CacheDamageRecord;

	/// <summary>
	/// Recomputed at the start of every unpaused _Update call from the parameter rates and the
	/// timed rates.
	/// </summary>
	private float m_FinalTimeScale;
	private float m_FinalSlowScale;
	private float m_FinalScale;
    private float m_ActionTimeScale;
    private bool  m_PrePause = false;
    private bool  m_GenericParam_IgnoreGimmick = false;
    private bool m_GenericParam_BufOnly;
    /*********************************************************
     *  自動補完用追加変数
     ********************************************************/
    [SerializeField] protected int                        m_NowAction;
    /// <summary>
    /// Serialized so the current action index and gravity show in the inspector.
    /// </summary>
    [SerializeField] protected float                      m_Gravity;

    protected PlayActionFunc     m_PlayAction               = null;

	/// <summary>
	/// SE用の経過時間.
	/// </summary>
	protected float m_seElapse = 0.0f;
	/// <summary>
	/// SEカウント.
	/// </summary>
	protected int   m_sePlayCount = 0;
	/// <summary>
	/// SE用チャンネル.
	/// </summary>
	protected int m_seChannel = sysSoundManager.INVALID_CHANNEL;
	/// <summary>
	/// SE用SoundID.
	/// </summary>
	protected string m_seSoundId = string.Empty;

	/// <summary>
	/// SE用ボリューム.
	/// </summary>
	protected float m_seVolume = 1.0f;

	/// <summary>
	/// SE再生用SoundID(属性考慮無し).
	/// </summary>
	protected string m_seSoundIdBase = string.Empty;

	/// <summary>
    /// アクション切り替え後の経過時間.
    /// </summary>
    protected float             m_ActionTime;
	
	private AutoSearchParam		m_AutoSearchParam = null;
	
	private	HermiteParam		m_HermiteParam = null;
	private BezierParam			m_BezierParam = null;	
	private TouchData			m_TouchData = null;
	
	/// <summary>
	///	スプライン補完クラス. 
	/// </summary>
	private appProjectile.SplineCalculator m_SplineCulculator = null;
	
	/**
	 *	アクション変更数
	 */
	private	int					m_ChangeActionNum;

	/**
	 * 生成要求中obj配列インデックス. 
	 */
	protected int						m_GeneratedIndex = -1;
	
	/**
	 *	HIT判定.
	 */
	protected sysHitObject[]			m_hitObject = new sysHitObject[2];
	/// <summary>
	/// Three parallel slots: the hit component, a recover flag and an OBB flag. Index i in one
	/// array belongs with index i in the other two.
	/// </summary>
	[SerializeField] protected appAttackHit[]	m_AttackHit = new appAttackHit[3];
	[SerializeField] protected bool[]			m_IsRecoverHit = new bool[3];
	protected bool[]					m_IsOBBHit = new bool[3];
	private bool m_IsHitAttack;
	private bool m_IsHitSuccess;
	
	/**
	 *  アタック終了と同時にインスタンスを削除するか
	 */
	private bool						m_AttackHitCheck = true;
	
	protected sysHitObject				m_HitTarget;
	
	/// <summary>
	/// 床と判定する対象
	/// </summary>
	private List<sysHitObject.Category>	m_FloorCheckMasks = new List<sysHitObject.Category>{ sysHitObject.Category.STAGE, sysHitObject.Category.GIMMICK };
	/// <summary>
	/// 床との地形判定のマスクを変更したか.
	/// </summary>
	private bool						m_IsChangedFloorMask;
	/**
	 *	飛翔体が当たった対象を保持しておくリスト. 
	 */
	private List<appObjectElement>		m_HitElementsList = new List<appObjectElement>();

	/// <summary>
	/// 当たり判定に使用する対象player 制御用 特定の対象のみ使用したい 魔法陣を敵を使用するのではなく、位置だけ使いたい
	/// </summary>
	private appObjectElement			m_AttackTarget = null;
	/// <summary>
	/// When true, _Update moves m_StartPos to the attack target's position each frame.
	/// </summary>
	private bool						m_AttackTargetSync = false;
	

	protected Vector3				m_StartPosOnAction = Vector3.zero;
	
	protected float					m_EventElapse = 0.0f;
	
	protected bool					m_throughOwnerCheck = false;

	/// <summary>
	/// HACK : 第一段階 のattachオブジェクトからmain_objectに切り替わるタイミングによって すり抜けがおこるのを修正
	/// </summary>
	protected bool					m_OnBound = false;

	/// <summary>
	/// HACK : 第一段階 走行が停止するタイミング あたり判定が消えるのを防ぐ
	/// </summary>
	protected bool					m_OnAttackFailure = false;

	protected Vector3				m_MoveStopPosOffset = Vector3.zero;

	private EventDelegate m_EventDelegate;

	/// <summary>
	/// generator 管理 
	/// </summary>
	private bool							m_GeneratorUpdate = false;
	/// <summary>
	/// The generators that UpdateGenerate steps while IsGeneratorUpdate is true.
	/// </summary>
	private List<GeneratorController>		m_GeneCtrls = new List<GeneratorController>();
	
	private appProjectile.ModelInfo[] m_ResourceModel;
	private appProjectile.EffectData[] m_ResourceEffect;
	private List<appProjectile.ModelInfo> m_AddModels = new List<ModelInfo>();
	private List<appProjectile.EffectData> m_AddEffects = new List<EffectData>();
	private UpdateResourceTransformDelegate m_UpdateResourceTransform;

	private List<TweenFloat> m_TweenList = new List<TweenFloat>();
	private Vector3 m_TweenPosition = Vector3.zero;
	private Vector3 m_TweenRotation = Vector3.zero;
	private Vector3 m_TweenScale = Vector3.one;
	private Color	m_TweenColor = Color.white;

	/// <summary>
	/// tweenパラメータを更新するためのデリゲート
	/// </summary>
	private TweenUpdateDelegate m_TweenUpdateDelegate;

	/// <summary>
	/// Gets the pos offset.
	/// </summary>
	/// <value>The pos offset.</value>
	protected Vector3 PosOffset
	{
		get
		{
			return this.m_PosOffset;
		}
		set
		{
            // The setter raises m_PosUpdate, so the next GetPos call rebuilds the cached position.
            // Writing m_PosOffset directly skips this unless the flag is set by hand.
            this.m_PosOffset = value;
			this.m_PosUpdate = true;
		}
	}
	
	protected Vector3 PosOffset2
	{
		get
		{
			return this.m_PosOffset2;
		}
		set
		{
            this.m_PosOffset2 = value;
			this.m_PosUpdate = true;
		}
	}
    
    protected Transform ownTrans
    {
        get
        {
            return this.m_CacheTrans;
        }
    }
    
    protected bool isHitPerObjectInfinity
    {
        get
        {
            // Zero or a negative value means there is no per-object hit limit.
            return m_HitCntPerObjectNum <= 0;
        }
    }
    
    protected bool isHitTotalInfinity
    {
        get
        {
            return m_HitCntTotalNum <= 0;
        }
    }
    
    /*********************************************************
     *  自動補完用追加変数
     ********************************************************/
    
    
    public bool isLeftDirc
    {
        get
        {
            // A direction with x exactly 0, such as the zero vector from a target equal to the
            // start, counts as right, not left.
            return m_Direction.x < 0;
        }
    }
    
    public bool isRightDirc
    {
        get
        {
            return 0 <= m_Direction.x;
        }
    }
    
    public Vector3 targetPos
    {
        get
        {
            return m_Target;
        }
    }	
	
	
    public appObjectElement ownerElem
    {
        get
        {
            return this.m_OwnerElem;
        }
    }
	
	public appObjectElement ownerCondElem
	{
		get
		{
			return this.m_OwnerElemForCondition;
		}
	}

    public Vector3 direction
    {
        get
        {
            return this.m_Direction;
        }
    }

    public appProjectile.HitTargetSide hitTargetSide
    {
        get
        {
            return m_HitTargetSide;
        }
    }
    
    public appObjectLayer objectLayer
    {
        get
        {
            return m_ObjectLayer;
        }
    }

    public long OwnIdentifier()
    {
        return m_OrgParam.ownIdentifier;
    }

    /// <summary>
    /// 現在のアクションが停止中か.
    /// </summary>
    public bool isCurrentStop
    {
        get
        {
            // Reads the action at m_NowAction, so the index must be valid for m_OrgParam.action.
            return m_OrgParam.action[m_NowAction].type == appProjectileParam.Data.ActionType.Stop;
        }
    }

    /// <summary>
    /// ホーミングを持っているか（ジェネレーター含む）.
    /// </summary>
    public bool haveHorming
    {
        get
        {
            if( m_OrgParam.haveHoming )
            {
                return true;
            }
            // Returns true if the projectile's own parameter has homing, or if any enabled
            // generator entry does. Null or disabled entries are skipped.
            if( m_TempGeneratorParams != null && m_TempGeneratorParams.Length > 0 )
            {
                for( int i = 0; i < m_TempGeneratorParams.Length; ++i )
                {
                    appProjectileParam.Data.GeneratorParam generator = m_TempGeneratorParams[ i ];
                    if( generator != null && generator.IsEnable() && generator.haveHoming )
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public bool isHitAttack
    {
        get
        {
            return m_IsHitAttack;
        }
    }

    public Transform srcTrans
    {
        get
        {
            return m_SrcTrans;
        }
    }
	
	/// <summary>
	/// 初期化（敵の座標を指定する場合）.
	/// </summary>
	/// <param name="objectLayer">オブジェクト描画レイヤー（このレイヤーによってCameraを選ぶ）</param>
	/// <param name="element">Element.</param>
	/// <param name="pos_offset">発射地点.</param>
	/// <param name="target">飛翔目標地点.</param>
	/// <param name="param">Parameter.</param>
	public virtual void InitializeTargetEnemy( appObjectLayer objectLayer, appObjectElement element, Vector3 pos_offset, Vector3 target, appProjectileParam.Data param )
	{
		// The side is set before Initialize runs, so setup code called from there can already read
		// it.
		m_HitTargetSide = appProjectile.HitTargetSide.Enemy;
		Initialize( objectLayer, element, pos_offset, target, param );
	}

	public virtual void InitializeTargetAlly( appObjectLayer objectLayer, appObjectElement element, Vector3 pos_offset, Vector3 target, appProjectileParam.Data param )
	{
		m_HitTargetSide = appProjectile.HitTargetSide.Ally;
		Initialize( objectLayer, element, pos_offset, target, param );
	}
	
	/// <summary>
	/// 目標地点の調整.
	/// </summary>
	private void AdjustTarget()
	{
        // "16-2-1-1"～"16-2-1-12"はすり抜けるバグ採用仕様！
        if(33210100L <= m_OrgParam.ownIdentifier && m_OrgParam.ownIdentifier <= 33210111L)
        {
            // For these identifiers, the generators array must hold at least one entry. The floor
            // snap runs only when the first generator is disabled.
            if(m_OrgParam.generators[0].IsEnable() == false)
            {
                Vector3 check_dir = m_Target-m_StartPos;
                check_dir.z = 0.0f;
                // 飛翔目標地点が発射地点以上の高さにある、
                // もしくは、発射地点と飛翔目標地点の距離が短すぎる、
                // もしくは、Y軸の距離が短すぎる場合に発動する。
                if(m_Target.y >= m_StartPos.y || check_dir.magnitude < 1.0f || Mathf.Abs(check_dir.y) < 0.2f)
                {
                    // A vertical probe is sent from 100 units above the target to 100 units below
                    // it. If a floor is hit, only the target's y moves onto it. Example: start
                    // (0,5) and target (3,6). The target is higher, so the check runs, and a floor
                    // found at y=1 turns the target into (3,1). If nothing is hit, the target is
                    // left as it was.
                    Vector3 hit_point = m_Target;
                    Vector3 up    = m_Target;
                    Vector3 down  = m_Target;
                    up.y+=100;
                    down.y-=100;
                    sysHitObject hit = CheckFloor(ref hit_point, up, down);
                    if( null != hit )
                    {
                        m_Target.y = hit_point.y;
                    }
                }
            }
        }
	}
	
	public virtual void Initialize( appObjectLayer objectLayer, appObjectElement element, Vector3 pos_offset, Vector3 target, appProjectileParam.Data param )
	{
		// The owner also serves as the condition element.
		Initialize(objectLayer, element, element, pos_offset, target, param );
	}
    public virtual void Initialize( appObjectLayer objectLayer, appObjectElement element, appObjectElement elemForCond, Vector3 pos_offset, Vector3 target, appProjectileParam.Data param )
    {
        // A null layer becomes the default layer. That makes IsDefaultLayer true, so sounds and
        // camera shake are allowed.
        this.m_ObjectLayer = objectLayer == null ? appObjectLayer.defaultLayer : objectLayer;
        this.m_OwnerElem = element;
		this.m_OwnerElemForCondition = elemForCond;
		
        this.m_OrgParam = param;
        this.m_StartPos = pos_offset;
		// Both offsets are set through their properties so m_PosUpdate is raised and the first
		// GetPos call builds the position from m_StartPos.
		PosOffset	= Vector3.zero;
		PosOffset2	= Vector3.zero;
        // The target takes the start's z, so all movement stays in the plane of the launch point.
        this.m_Target = new Vector3( target.x, target.y, pos_offset.z );

		// The target is adjusted before the direction is computed, so the direction points at the
		// snapped target. Example: start (0,5,0) and snapped target (3,1,0) give direction
		// (0.6,-0.8,0).
		AdjustTarget();

        this.m_Direction = (this.m_Target - pos_offset).normalized;
        
        this.m_DamageType = appObject.DamageType.NORMAL;
        m_DamageMarginPowUnit = 0.0f;
        m_DamageMarginPowGmk = 0.0f;
        m_DamageMarginRate = 1.0f;
		m_attackParam = null;
        // -1 makes both hit limits unlimited until SetHitCountTotal or SetHitCountPerObject is
        // called.
        m_HitCntTotalNum = -1;
        m_HitCntPerObjectNum = -1;
        m_HitInterval = 0.0f;	
		
        m_HitCntTbl = new List<appProjectile.HitCountInfo>();
        m_HitCntTotal = new appProjectile.HitCountInfo();
        m_HitCntTotal.Clear();

		m_EnableHitStop = m_OrgParam.hitStop;
		
		m_EnableBound = m_OrgParam.bound;
        m_BoundRate = m_OrgParam.boundRate;
		
		m_MainAttrType = m_OrgParam.mainAttr;
		m_MainDmgKind = m_OrgParam.mainDmgKindId;
		
		m_HomingTarget = null;
		m_HomingRateX = 1.0f;
		m_HomingRateY = 1.0f;
		
		m_IsOnStartSE		= true;
		m_OnStartSEElapse 	= 0.0f;
		m_OnStartSEPlayCount= 0;

		// Every rate starts at 1 and every timer at -1, which means inactive, so the first frame
		// runs at normal speed.
		m_TimeScaleFromParam = m_TimeScale = 1.0f;
		m_TimeScaleDist = -1.0f;
		m_TimeScaleElapse = 0.0f;

		m_SlowScaleFromParam = m_SlowScale = 1.0f;
		m_SlowScaleDist = -1.0f;
		m_SlowScaleElapse = 0.0f;

		_Initialize();
	}
	
	private void _Initialize()
	{
		// The transform is cached and the action index is set before the other steps.
		// CheckGenericParam reads action[m_NowAction], and UpdateTransform writes through
		// ownTrans.
		this.m_CacheTrans = this.transform;
		this.m_NowAction = this.m_OrgParam.startAction;
		
		this.m_ConditionProcessorSelf = new appConditionProcessor();
		
		CheckGenericParam();
		SetupResource();
		OnStartAction(true);
		InitializeEvents();
		SetupCollision();
		SetupGenerator( m_OrgParam.generators );
		
		// This runs after CheckGenericParam has set the flag. Floor checks then test only stage
		// geometry and leave gimmicks out.
		if(m_GenericParam_IgnoreGimmick){
			m_FloorCheckMasks = new List<sysHitObject.Category>{ sysHitObject.Category.STAGE };
		}

		UpdateTransform(true);
		ActivateResourceEffect();
		
		// The camera shakes only for projectiles on the default layer.
		if(IsDefaultLayer())
		{
			if (m_OrgParam.shake != null && m_OrgParam.shake.IsEnable())
			{
				m_OrgParam.shake.CameraShake();
			}
		}
	}

	public override void Release()
    {
		// Release plays the disappear sound on the default layer, frees collision and resources,
		// and then stops a looping start sound. The channel handle is reset there, so a later stop
		// call does nothing.
		if(m_OrgParam.soundOnDead != null && m_OrgParam.soundOnDead.IsEnable() == true && IsDefaultLayer() == true)
		{
			// 消滅時のSE.
			appSoundManager.instance.PlaySE( m_OrgParam.soundOnDead.GetSoundId(m_MainAttrType,GetGeneratedIndex()), m_OrgParam.soundOnDead.volume*appProjectileManager.volumeRate,1.0f+m_OrgParam.soundOnDead.pitch*GetGeneratedIndex() );			
		}
	    
		ReleaseCollision();
		ReleaseResource();
		CheckAndStopLoopSE(m_OrgParam.soundOnStart, ref m_OnStartSEChannel);
		this.ResetSE();
	}

	/// <summary>
	/// ポーズ開始時に呼び出し.
	/// </summary>
	protected virtual void OnPauseStart()
	{
		// A channel that is already paused here is not paused twice, but its handle is kept, so it
		// is still resumed at pause end and stopped at death or release.
		if( m_OnStartSEChannel != sysSoundManager.INVALID_CHANNEL ){
			// A channel that is already paused is not paused a second time.
			if(!appSoundManager.instance.IsPauseSE( m_OnStartSEChannel, m_OnStartSESoundId ))
			{
				appSoundManager.instance.PauseSE( m_OnStartSEChannel, m_OnStartSESoundId );
			}
		}
		if( m_seChannel != sysSoundManager.INVALID_CHANNEL ){
			if(!appSoundManager.instance.IsPauseSE( m_seChannel, m_seSoundId ))
			{
				appSoundManager.instance.PauseSE( m_seChannel, m_seSoundId );
			}
		}
	}
	
	/// <summary>
	/// ポーズ終了時に呼び出し.
	/// </summary>
	protected virtual void OnPauseEnd()
	{
		if( m_OnStartSEChannel != sysSoundManager.INVALID_CHANNEL )
		{
			// Only channels that are still paused are resumed.
			if(appSoundManager.instance.IsPauseSE( m_OnStartSEChannel, m_OnStartSESoundId ))
			{
				appSoundManager.instance.ResumeSE( m_OnStartSEChannel, m_OnStartSESoundId );
			}
		}
		if( m_seChannel != sysSoundManager.INVALID_CHANNEL )
		{
			if(appSoundManager.instance.IsPauseSE( m_seChannel, m_seSoundId ))
			{
				appSoundManager.instance.ResumeSE( m_seChannel, m_seSoundId );
			}
		}
	}
	
	/// <summary>
	/// 飛翔体のボリュームを変更.
	/// </summary>
	public void ChangeVolumeRate()
	{
		// SE開始時.
		if( m_OnStartSEChannel != sysSoundManager.INVALID_CHANNEL )
		{
			// The new volume is the stored base volume times the manager's global rate. Example:
			// base 0.8 and rate 0.5 give 0.4.
			appSoundManager.instance.SetVolumeSE( m_OnStartSEChannel, m_OnStartSESoundId, m_OnStartSEVolume*appProjectileManager.volumeRate );
		}
		// アクション中.
		if( m_seChannel != sysSoundManager.INVALID_CHANNEL )
		{
			appSoundManager.instance.SetVolumeSE( m_seChannel, m_seSoundId, m_seVolume*appProjectileManager.volumeRate );
		}
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	protected void Update () 
    {
		_Update( false );
	}

	public void UpdateFromOuter()
	{
		_Update( true );
	}

	protected void _Update(bool isOuter)
	{
		// Only one of Update or UpdateFromOuter moves the projectile, depending on
		// m_IsUpdateFromOuter.
		if( this.m_IsUpdateFromOuter != isOuter ){ return; }

		m_DeltaTime = sysTimerManager.DeltaTime;

		// Example: parameter time rate 1, timed rate 0.5, parameter slow rate 1 and slow rate 0.5
		// give a final scale of 0.25. With a delta of 0.016, m_ActionTimeScale becomes 0.004.
		m_FinalTimeScale = m_TimeScaleFromParam * m_TimeScale;
		m_FinalSlowScale = m_SlowScaleFromParam * m_SlowScale;
		m_FinalScale = m_FinalTimeScale * m_FinalSlowScale;
		
		m_ActionTimeScale = m_FinalScale * m_DeltaTime;
		
		//	ポーズ
		bool onStartPause =!( m_PrePause == base.isPaused );
        if(isPaused == true)
        {
			if( onStartPause == true )
			{
				OnPauseStart();
				m_PrePause = base.isPaused;
			}
            // Paused frames stop here, before the death check, movement or sound timing, so
            // nothing moves while paused.
            return;
        }
		else
		{
			if( onStartPause == true )
			{
				OnPauseEnd();
				m_PrePause = base.isPaused;
			}
		}
		
		if( IsDead() ){ return; }

		// The start point follows the attack target. Raising m_PosUpdate makes GetPos rebuild the
		// position from the new start point.
		if( AttackTargetSync ){
			m_StartPos =  GetElementTruePosNoRandom( AttackTarget );
			m_PosUpdate = true;
		}
		
		// 開始時SE.
		if( m_IsOnStartSE )
		{
			UpdateOnStartSE();
		}
		
		bool requestOuter = false;
		
		if( IsHitStop() )
		{
			// After hit stop time advances, the projectile may still be stopped. If so, movement,
			// generators, events, tweens and the transform are all skipped this frame. If hit stop
			// ended in this call, they run in the same frame.
			UpdateHitStop();
			requestOuter = IsHitStop();
		}
		
		if( !requestOuter )
		{
			// The combined offset is saved before Action changes it, so the previous frame's
			// offset is still available for lag calculations.
			m_PosOffsetPrev = PosOffset + PosOffset2;

			Action();
			
			if(this.IsGeneratorUpdate){
				UpdateGenerate();
			}
			Events();
			
			UpdateTween(m_DeltaTime, m_FinalScale);
			UpdateTransform();
			
			if( this.m_ProjectileUI != null ){
				// The UI marker follows the projectile's position plus the current action's UI
				// offset.
				this.m_ProjectileUI.SetPos( this.GetPos() + this.m_OrgParam.action[ this.m_NowAction ].data.basicParam.uiOffset );
			}
		}
	}
	
	protected void UpdateOnStartSE(){
		if( m_OrgParam.soundOnStart == null || !m_OrgParam.soundOnStart.IsEnable() )
		{
			m_IsOnStartSE = false;
			return;
		}
		
		appProjectileParam.Data.SoundParam soundParam = m_OrgParam.soundOnStart;
		
		// Once repeatCount plays are done, start sounds stop being checked.
		if( m_OnStartSEPlayCount >= soundParam.repeatCount )
		{
			m_IsOnStartSE = false;
			return;
		}
		
		string soundId = soundParam.GetSoundId(m_MainAttrType,GetGeneratedIndex());
		// These checks run only before the first play. An empty sound id or a non-default layer
		// cancels start sounds for the rest of the projectile's life.
		if( m_OnStartSEPlayCount == 0 )
		{
			if( string.IsNullOrEmpty( soundId ) )
			{
				m_IsOnStartSE = false;
				return;
			}
			if( !IsDefaultLayer() )
			{
				m_IsOnStartSE = false;
				return;
			}
		}
		
		// The timer uses the time scale but not the slow scale. It goes back to 0 after each play,
		// so CheckSEPlay gets the time since the last play.
		m_OnStartSEElapse += m_DeltaTime*m_FinalTimeScale;
		if( soundParam.CheckSEPlay( m_OnStartSEElapse, m_OnStartSEPlayCount ) )
		{
			m_OnStartSEVolume = soundParam.volume;
			if( soundParam.loop )
			{
				m_OnStartSEChannel = appSoundManager.instance.PlaySE( soundId, m_OnStartSEVolume*appProjectileManager.volumeRate, true );
			}
			else
			{
				// The pitch rises with the generated index. Example: pitch 0.1 at index 2 plays at
				// 1.2.
				m_OnStartSEChannel = appSoundManager.instance.PlaySE( soundId, m_OnStartSEVolume*appProjectileManager.volumeRate, 1.0f+soundParam.pitch*GetGeneratedIndex() );
			}			
			
			m_OnStartSEPlayCount++;
			m_OnStartSEElapse = 0;
			
			m_OnStartSESoundId = soundId;
			
			// A looping sound is started only once. Its channel stays stored so pause, volume and
			// stop calls can reach it.
			if( soundParam.loop )
			{
				m_IsOnStartSE = false;
			}
		}
	}
	
	protected void UpdateTransform()
	{
		UpdateTransform( false );
	}
	
	protected void UpdateTransform( bool isForce )
	{
        // The position comes from GetPos and the scale from the tween. The local rotation set here
        // is then overwritten by the world rotation below, unless a resource delegate is
        // installed.
        ownTrans.localPosition = this.GetPos();
		ownTrans.localScale    = this.m_TweenScale;
        ownTrans.localRotation = Quaternion.Euler(m_TweenRotation);
		
		if( m_UpdateResourceTransform == null ){
			// The z rotation is the heading of m_Move. Example: a move of (1,1) gives 45°. With
			// m_DirectionHalf set, a leftward move is flipped, so (-1,0) gives 0° instead of 180°.
			// A zero move gives 0°.
			Vector3 dir = m_Move;
			if( m_DirectionHalf && m_Move.x < 0 ){
				dir *= -1;
			}
	        switch(m_OrgParam.action[m_NowAction].type)
	        {
			case appProjectileParam.Data.ActionType.TouchTracking:
				ownTrans.rotation = Quaternion.Euler( 0.0f+m_TweenRotation.x, 0.0f+m_TweenRotation.y, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg +m_TweenRotation.z );
				break;
	        default:
				ownTrans.rotation = Quaternion.Euler( 0.0f+m_TweenRotation.x, 0.0f+m_TweenRotation.y, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg +m_TweenRotation.z );
				break;
	        }
		}
		else
		{
			// When resources install a delegate, it takes over model and rotation updates.
			m_UpdateResourceTransform( isForce );
		}

		UpdateEffect();
	}
	
	protected void UpdateResourceTransformRotation( bool isForce )
	{
		// Only the model is updated. The rotation set in UpdateTransform is not replaced.
		UpdateModel();
	}

	protected void UpdateResourceTransform( bool isForce )
	{
		UpdateModel();
		// The rotation follows m_Move plus the tween rotation, without the m_DirectionHalf flip.
		ownTrans.rotation = Quaternion.Euler( 0.0f+m_TweenRotation.x, 0.0f+m_TweenRotation.y, Mathf.Atan2(m_Move.y, m_Move.x) * Mathf.Rad2Deg +m_TweenRotation.z );
	}
	
    
	/// <summary>
	/// タイムスケールの変更
	/// </summary>
	public void SetTimeScale( float rate )
	{
		// A duration of 0 means the rate is cleared on the first UpdateTimeScale call, once the
		// elapsed time reaches 0.
		SetTimeScale( 0, rate );
	}

	/// <summary>
	/// タイムスケールの変更
	/// </summary>
	public void SetTimeScale( float time, float rate )
	{
		// The timer starts over on every call. A negative time keeps the rate until it is changed
		// again, because UpdateTimeScale returns early.
		m_TimeScaleElapse = 0;
		m_TimeScaleDist = time;
		m_TimeScale = rate;
	}
	
	/// <summary>
	/// タイムスケール更新.
	/// </summary>
	protected virtual void UpdateTimeScale()
	{
		if( m_TimeScaleDist < 0 ){ return; }

		// Elapsed time uses the raw delta, so a rate below 1 does not stretch its own duration.
		// Example: time 2 and rate 0.5 return to 1 after about 2 seconds.
		m_TimeScaleElapse += m_DeltaTime;
		if( m_TimeScaleElapse >= m_TimeScaleDist )
		{
			m_TimeScale = 1.0f;
			m_TimeScaleDist = -1.0f;
		}
	}

	/// <summary>
	/// スロースケールの変更
	/// </summary>
	public void SetSlow( float rate )
	{
		SetSlow( 0, rate );
	}

	/// <summary>
	/// スロースケールの変更
	/// </summary>
	public void SetSlow( float time, float rate )
	{
		m_SlowScaleElapse = 0;
		m_SlowScaleDist = time;
		m_SlowScale = rate;
	}
	
	/// <summary>
	/// スロースケール更新.
	/// </summary>
	protected virtual void UpdateSlowScale()
	{
		if( m_SlowScaleDist < 0 ){ return; }

		// Works like UpdateTimeScale. It returns to 1 once the elapsed raw time reaches the
		// duration.
		m_SlowScaleElapse += m_DeltaTime;
		if( m_SlowScaleElapse >= m_SlowScaleDist )
		{
			m_SlowScale = 1.0f;
			m_SlowScaleDist = -1.0f;
		}
	}

	/// <summary>
	/// シーン開始時のみ実行されるパラメーター.
	/// </summary>
	private void CheckGenericParam()
	{
		appProjectileParam.Data.ActionParamData.GenericParam[] data = m_OrgParam.action[m_NowAction].data.genericParam;
		// Reads four fixed entries, so the start action's genericParam must have at least four.
		// Matching flags are only set here, never cleared.
		for( int i = 0; i < 4; ++i )
		{
			switch( data[ i ].name )
			{
				case "HIT_IGNORE_GIMMICK":
					m_GenericParam_IgnoreGimmick = true;
				break;
				case "BUF_ONLY" :
					m_GenericParam_BufOnly = true;
				break;
			}
		}
	}
	
	#region 公開処理
	
	public bool IsDefaultLayer() 
	{
		return this.m_ObjectLayer == appObjectLayer.defaultLayer;
	}

	public bool IsDead()
	{
		return m_Dead;
	}

	/// <summary>
	/// 強制的に飛翔体を消滅させる.
	/// </summary>
	public void ForceDead()
	{
		// The flag is set first, so _Update stops right after its pause handling from the next
		// call on.
		m_Dead = true;
		
		if( m_ProjectileUI )
		{
			// The UI is released and the reference cleared, so a second ForceDead call skips this
			// step.
			m_ProjectileUI.ImmediateRelease();
			m_ProjectileUI = null;
		}
		
		if(m_OrgParam.soundOnDead != null && m_OrgParam.soundOnDead.IsEnable() == true && IsDefaultLayer() == true)
		{
			// 消滅時のSE.
			appSoundManager.instance.PlaySE( m_OrgParam.soundOnDead.GetSoundId(m_MainAttrType,GetGeneratedIndex()), m_OrgParam.soundOnDead.volume*appProjectileManager.volumeRate, 1.0f+m_OrgParam.soundOnDead.pitch*GetGeneratedIndex() );
		}
		
		// Only a looping start sound is stopped. A one-shot sound plays to its end.
		CheckAndStopLoopSE(m_OrgParam.soundOnStart, ref m_OnStartSEChannel);
	}
	
	/// <summary>
	/// SEがloopしているかを確認して停止.
	/// </summary>
	private void CheckAndStopLoopSE(appProjectileParam.Data.SoundParam soundParam, ref int channel)
	{
		// The stop happens only when the parameter is enabled, set to loop, and a channel is held.
		// After stopping, the channel is set to invalid, so repeat calls do nothing. An empty
		// sound id leaves the channel as it is.
		if( soundParam != null && soundParam.IsEnable() && soundParam.loop && channel != sysSoundManager.INVALID_CHANNEL )
		{
			string soundId = soundParam.GetSoundId(m_MainAttrType,GetGeneratedIndex());
			if( !string.IsNullOrEmpty(soundId) )
			{
				appSoundManager.instance.StopChannelSE( channel, soundId );
				channel = sysSoundManager.INVALID_CHANNEL;
			}
		}
	}

	/// <summary>
	/// 飛翔体の発射位置Transformをセット.
	/// </summary>
	public void SetTransform( Transform trans, Vector3 offset )
	{
		// With a source transform set, GetPos adds its position and m_SyncOffset on every call, so
		// the projectile follows it.
		m_SrcTrans = trans;
		m_SyncOffset = offset;

		// 外から渡されたTransformと同期する際は入力エフェクトと位置を合わせるorientationを合わせる.
		if( m_SrcTrans != null && m_ResourceEffect != null && m_ResourceEffect.Length > 0 )
		{
			for( int i = 0; i < m_ResourceEffect.Length; ++i ){
				if( m_ResourceEffect[ i ] == null ){ continue; }
				// Effects are attached to the source transform using the sync offset. The
				// collision size is refreshed only when at least one effect exists.
				m_ResourceEffect[ i ].Attach( m_SrcTrans, m_SyncOffset, true, false );
			}

			// 飛翔体の衝突対象へのオフセットを更新.
			UpdateCollisionSize();
		}
	}

	public void SetTransform( Transform trans )
	{
		SetTransform( trans, Vector3.zero );
	}

	/// <summary>
	/// ダメージ履歴のセット.
	/// </summary>
	public void SetDamageRecord( appObject.DamageRecord dmgRec )
	{
		m_CacheDamageRecord = dmgRec;
	}

	/// <summary>
	/// 攻撃力をセット.
	/// </summary>
	public void SetAttackParam( appAttackParam.Attack attackParam )
	{
		m_attackParam = attackParam;
	}
	
	public void SetDamageMarginPow( float powUnit, float powGmk )
	{
		m_DamageMarginPowUnit = powUnit;
		m_DamageMarginPowGmk = powGmk;
	}
	
	public void SetDamageMarginRate( float rate )
	{
		m_DamageMarginRate = rate;	
	}
	
	public void SetDamageType( appObject.DamageType damageType )
	{
		m_DamageType = damageType;
	}
	
	public void SetConditionOwner( appConditionProcessor condition )
	{
		// A null condition keeps the owner processor that was already set.
		if( condition != null )
		{
			m_ConditionProcessorOwner = condition;
		}
	}
	
	public void RequestOuter()
	{
		m_RequestOuter = true;
	}
	
	public void SetEnableHitStop( bool enable )
	{
		m_EnableHitStop = enable;
	}
	
	public void SetEnableBound( bool enable )
	{
		// The current rate is kept.
		SetEnableBound( enable, this.m_BoundRate );
	}
	
	public void SetEnableBound( bool enable, float rate )
	{
		this.m_EnableBound = enable;
        // The rate changes only when bounce is being enabled. Disabling bounce keeps the old rate
        // for later.
        if(this.m_EnableBound == true)
        {
			m_BoundRate = rate;
		}
	}
	
	public void SetRangeAttack( bool enable )
	{
		m_IsRangeAttackMaster = enable;
	}
    
    /// <summary>
    /// ホーミング処理.
    /// </summary>
    /// <param name='target'>
    /// 標的.
    /// </param>
    public void SetHomingTarget(appObject target)
    {
        if (null != target)
        {
            SetHomingTarget(target.elementBase);
        }
    }
    
    /// <summary>
    /// ホーミング処理.
    /// </summary>
    /// <param name='target'>
    /// 標的.
    /// </param>
    public void SetHomingTarget( appObjectElement target )
    {
        this.m_HomingTarget = target;
    }
    
    public void SetHormingRate(float rateX, float rateY)
    {
        this.m_HomingRateX = rateX;
        this.m_HomingRateY = rateY;
    }
    
    public void SetHomingTarget( appObject target, float rateX, float rateY )
    {
        if (null != target)
        {
            // The rates are applied even when the target is null.
            SetHomingTarget( target.elementBase );
        }
        SetHormingRate( rateX, rateY );
    }

	public void SetHitCountPerObject( int count, float interval )
	{
		m_HitCntPerObjectNum = count;
		// Both hit setters write the same interval, so the last call decides it. A count of zero
		// or less means unlimited.
		m_HitInterval = interval;
	}
	
	public void SetHitCountTotal( int count, float interval )
	{
		m_HitCntTotalNum = count;
		m_HitInterval = interval;
	}
	
	public void SetAttackAttribute( appCommonParam.AttrType attr )
	{
		// 無い属性が指定された場合はスキップ.
		if( attr == appCommonParam.AttrType.MAX )
		{
			return;
		}
		
		// 無いならセットする.
		if( m_MainAttrType == appCommonParam.AttrType.NONE || m_MainAttrType == appCommonParam.AttrType.MAX )
		{
			// 属性が変わる場合はエフェクトをリフレッシュして属性を変える.
			if( m_MainAttrType != attr )
			{
				m_MainAttrType = attr;
				
				// Resources are rebuilt in this order: released, set up again, then activated. The
				// animation and action condition are then replayed for the current action, so
				// attribute-based effects and sounds match the new attribute.
				ReleaseResource();
				SetupResource();
				ActivateResourceEffect();
				
				PlayAnimation( m_OrgParam.action[m_NowAction] );
				
				SetupProjActionCondition( m_OrgParam.action[m_NowAction] );
			}
		}
	}
	
	public void SetDamageKind( appAttackParam.DamageKind dmgKind )
	{
		// MAX is ignored and the current kind is kept.
		if( dmgKind == appAttackParam.DamageKind.MAX )
		{
			return;
		}
		
		if( m_MainDmgKind != dmgKind )
		{
			m_MainDmgKind = dmgKind;
		}
	}

	/// <summary>
	/// オフセットを座標からセット.
	/// </summary>
	private void SetPosOffset( Vector3 pos )
	{
		if( m_SrcTrans != null )
		{
			// @note m_SyncOffset は外部Transformとの同期用であり、自身の座標とは関係ないpos_offset側に入れてはならない.
			m_PosOffset = pos - m_SrcTrans.position - this.m_SyncOffset;
		}
		else
		{
			m_PosOffset = pos - m_StartPos;
		}

		// Unlike SetPos, z is flattened, and the field is written directly, so the update flag is
		// raised by hand.
		m_PosOffset.z = 0;
		m_PosUpdate = true;
	}

	/// <summary>
	/// 座標のセット.
	/// </summary>
	public void SetPos( Vector3 pos )
	{
		if( m_SrcTrans != null )
		{
			// @note m_SyncOffset は外部Transformとの同期用であり、自身の座標とは関係ないpos_offset側に入れてはならない.
			this.PosOffset = pos - m_SrcTrans.position - this.m_SyncOffset;
		}
		else
		{
			this.PosOffset = pos - m_StartPos;
		}
	}

	/// <summary>
	/// 座標の取得.
	/// </summary>
	public Vector3 GetPos()
	{
		if( m_SrcTrans != null )
		{
			// With a source, the position is recomputed on every call. Example: source (10,0,0),
			// sync (0,1,0), offsets (2,0,0) and zero, and no tween give (12,1,0).
			m_BackupPos =  m_SrcTrans.position + this.m_SyncOffset + this.PosOffset + this.PosOffset2 + m_TweenPosition;
		}
		else if( m_PosUpdate )
		{
			// Without a source, the sum is rebuilt only after a flagged change. Example: start
			// (1,2,0) and offset (3,0,0) give (4,2,0), and that value is returned until the flag
			// is raised again.
			m_BackupPos =  m_StartPos + this.PosOffset + this.PosOffset2 + m_TweenPosition;
            m_PosUpdate = false;
		}
		
		return m_BackupPos;
	}
	#endregion
}
