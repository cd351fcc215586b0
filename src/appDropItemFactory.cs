/*
 * Spreads a requested coin and crystal-shard drop over time, spawning one drop item per interval
 * through appDropItemManager until every planned value has been handed out. RequestCreate splits
 * the totals into per-size CreateInfo budgets, and Initialize fixes the spawn point and ground
 * height. The manager then calls Update each frame, which drives Create. Create picks a type with
 * DecideDropItemType, takes the next chunk of value and launches the item with a random or
 * sine-shaped horizontal velocity. Once every budget is exhausted the factory marks itself dead so
 * the manager can drop it.
 */
using UnityEngine;
using System;

//ドロップアイテムを生成する基底クラス
[AddComponentMenu("Scripts/Application/DropItem/appDropItemFactory")]
public class appDropItemFactory
{
    //パラメータ
    public class CreateParam
    {
        /// <summary>
        /// SIN_X sweeps the horizontal launch speed along a sine of elapsed time; RANDOM picks it
        /// uniformly between -velX and velX.
        /// </summary>
        public enum CreateType{ RANDOM, SIN_X }
        public CreateType createType;    //生成方法
        /// <summary>
        /// Seconds between spawns; Update can spawn several items in one frame when the frame is
        /// longer than this.
        /// </summary>
        public float interval = 0.1f;    //次のアイテム生成インターバル
        /// <summary>
        /// Only used by SIN_X to normalise elapsed time into the sine phase; it does not stop
        /// spawning, which ends only when the budgets run out.
        /// </summary>
        public float createTime = 1.5f;  //全アイテム生成全体時間
    }

    //生成情報
    public class CreateInfo
    {
        /// <summary>
        /// Budget for one item size: m_TotalValue is handed out in chunks of at most m_Value, and
        /// m_CreatedValue counts how much has gone out so far.
        /// </summary>
        private int m_CreatedValue;
        private int m_TotalValue;
        private int m_Value;

        public CreateInfo(int totalValue, int value)
        {
            m_CreatedValue = 0;
            m_TotalValue = totalValue;
            m_Value = value;
        }

        public int Created{ get{ return m_CreatedValue; } }
        public int Total{ get{ return m_TotalValue; } }
        /// <summary>
        /// True from the start when the total is 0 or less.
        /// </summary>
        public bool IsEnd{ get{ return m_CreatedValue >= m_TotalValue; } }

        /// <summary>
        /// Returns the next chunk, capped by what remains, and counts it as created. Example: total
        /// 250 with value 100 yields 100, 100, then 50, after which IsEnd is true.
        /// </summary>
        public int GetValue()
        {
            int valueTmp = (m_TotalValue - m_CreatedValue);
            if(valueTmp > m_Value){ valueTmp = m_Value; }
            m_CreatedValue += valueTmp;
            return valueTmp;
        }
    };

    //------------------------------------------
    // const
    //------------------------------------------
    private const float ROTATE_DURATION_MIN   = 0.1f;
    /// <summary>
    /// Range for the random tween duration given to each spawned item; the minimum also replaces a
    /// zero passed to CreateInterval.
    /// </summary>
    private const float ROTATE_DURATION_MAX   = 0.2f;

    //------------------------------------------
    // member
    //------------------------------------------
    [SerializeField] protected CreateParam m_Param = new CreateParam();

    /// <summary>
    /// m_CreatedElapse is the time since the last spawn batch and is reset after each batch;
    /// m_TotalElapse keeps growing and feeds the SIN_X phase.
    /// </summary>
    private float m_CreatedElapse;
    private float m_TotalElapse;
    private bool  m_IsInitialize;
    /// <summary>
    /// Set when all budgets are done or by Release; after that Update returns at once and the
    /// manager removes the factory.
    /// </summary>
    private bool  m_IsDead;

    private Vector3 m_OwnerPos = Vector3.zero;

    /// <summary>
    /// Height passed to every spawned item, taken from the floor hit found in Initialize, or else
    /// the owner's own Y.
    /// </summary>
    private float m_GroundPosY;

    // 向かい判定に使う.
    private appObjectLayer m_objectLayer;

// 向かい判定で使う.
    protected sysHitObject[] m_hitObject = new sysHitObject[2];

    /// <summary>
    /// Per-size budgets in ItemType order: coins are indexed by their enum value, shards by their
    /// value minus CRYSTAL_ID_OFFSET. Entries stay null until RequestCreate receives a positive
    /// total, and null entries count as finished.
    /// </summary>
    private CreateInfo[] m_CoinCreateTbl = new CreateInfo[appDropItemManager.COIN_MAX];
    private CreateInfo[] m_CrystalCreateTbl = new CreateInfo[appDropItemManager.CRYSTAL_SHARD_MAX];

    /// <summary>
    /// Copied onto each item as it spawns, so changing it later does not affect items already
    /// created.
    /// </summary>
    private bool m_isAutoCollect = false;  // 自動回収フラグ false=通常, true=画面外の場合削除する

    //------------------------------------------
    // property
    //------------------------------------------
    //=============================================
    /**
	 * 死んだフラグ
	 * 
	 * @return	true=死んだ
	 */
    //=============================================
    public bool IsDead{ get{ return m_IsDead; } }

    /**
     * 生成間隔を設定
     * 
     * @note    setのみ.
     */
    public float CreateInterval{ set{ m_Param.interval = (value == 0f)? ROTATE_DURATION_MIN : value; } }

    /**
     * 生成時間を設定
     * 
     * @note    setのみ.
     */
    public float CreateTime{ set{ m_Param.createTime = value; } }

    /**
     * 位置を取得
     * 
     * @note    getのみ
     */
    public Vector3 OwnerPos{ get{ return m_OwnerPos; } }

    /**
     * 退避アニメーション終了後、画面外の場合削除する
    */
    public bool setAutoCollect
    {
        // Initialize(Vector3) resets this flag to false, so it must be set after that call to take
        // effect.
        set { this.m_isAutoCollect = value; }
    }

    //=============================================
    /**
	 * 更新
	 */
    //=============================================
    public void Update()
    {
        if(IsDead){ return; }

        //------------------------------------------
        // Coin
        //------------------------------------------
        // 取得時間をDecrement.
        m_CoinDropTime -= sysTimerManager.DeltaTime;
        // クランプ.
        if(m_CoinDropTime < 0f){ m_CoinDropTime = 0f; }

        //------------------------------------------
        // Item生成
        //------------------------------------------
        float interval = m_Param.interval;
        // Both elapse counters advance by the same frame delta.
        float delta    = sysTimerManager.DeltaTime;

        m_TotalElapse  += delta;
        m_CreatedElapse+= delta;

        // Example: with interval 0.05, a 0.12 s frame spawns floor(0.12 / 0.05) = 2 items at once,
        // while 0.03 s frames accumulate until 0.05 s has built up and then spawn one. Any time
        // beyond the interval is dropped when the counter resets.
        if(m_CreatedElapse >= interval)
        {
            // インターバルを超える時間が来ている
            if(delta > interval)
            {
                int createCnt = Mathf.FloorToInt(delta / m_Param.interval);
                for(int i=0; i<createCnt; ++i)
                {
                    Create();
                }
            }
            else
            {
                Create();
            }
            m_CreatedElapse = 0f;
           
            // The end check runs only on spawn frames, so a factory with no budgets still lives
            // until its first interval passes and then dies without spawning anything.
            if(IsEndCreateAll())
            {
                m_IsDead = true;
            }
        }
    }

    //=============================================
    /**
     * 初期化
     */
    //=============================================
    public void Initialize(Vector3 ownerPos)
    {
        // アイテムを配置する高さ決め.
        {
            // Ground height defaults to the owner's Y and is replaced by the lowest floor hit
            // found within 100 units above or below the owner.
            m_OwnerPos   = ownerPos;

            Vector3 intersection = Vector3.zero;

            m_GroundPosY = m_OwnerPos.y;
            
            // 地形へのレイを飛ばして出た値を採用.
            sysHitObject result = CheckFloor( ref intersection, m_OwnerPos, m_OwnerPos );
            if ( result != null ) {
                m_GroundPosY = intersection.y;
            }
        }

        appEffectFactory.Create("eff_moneyshine", ownerPos);

        // These resets are why setAutoCollect has to be applied after this call.
        m_isAutoCollect = false;
        m_CoinDropTime  = 0f;

        Initialize();
    }

    //=============================================
    /**
     * 初期化
     */
    //=============================================
    private void Initialize()
    {
        // Create only checks this flag to log an error; it still spawns items when the flag is
        // unset.
        m_IsInitialize = true;
    }

    //=============================================
    /**
     * 強制削除処理
     * 途中で破棄されるもの宣言
     */
    //=============================================
    public void Release()
    {
        m_IsDead = true;
    }

    //=============================================
    /**
     * 生成
     */
    //=============================================
    private void Create()
    {
        if(!m_IsInitialize)
        {
            appDebugMenu.LogError("appDropItemfactory >> Initialize() 前に Create()が呼ばれた");
        }

        appDropItemManager.ItemType type = DecideDropItemType();

        if(type == appDropItemManager.ItemType.NONE){ return; }

        CreateInfo info = null;
        switch(type)
        {
            case appDropItemManager.ItemType.CRYSTAL_SHARD_L:
            case appDropItemManager.ItemType.CRYSTAL_SHARD_M:
            case appDropItemManager.ItemType.CRYSTAL_SHARD_S:
            {
                // Shards map to their table by subtracting the offset, e.g. CRYSTAL_SHARD_M (4)
                // minus 3 gives index 1.
                int idx = ((int)type) - appDropItemManager.CRYSTAL_ID_OFFSET;
                if(idx >= 0 && idx < m_CrystalCreateTbl.Length)
                {
                    // m_CoinDropTime is re-armed to a random 0 to 0.1 s only after Update has
                    // counted it down to zero.
                    if(m_CoinDropTime <= 0)
                    {
                        m_CoinDropTime = UnityEngine.Random.Range(0.0f, 0.1f);
                    }
                    info = m_CrystalCreateTbl[idx];
                }
                break;
            }

            case appDropItemManager.ItemType.COIN_L:
            case appDropItemManager.ItemType.COIN_M:
            case appDropItemManager.ItemType.COIN_S:
            {
                // Coin types index the coin table directly with their enum value, 0 to 2.
                if((int)type >= 0 && (int)type < m_CoinCreateTbl.Length)
                {
                    if(m_CoinDropTime <= 0)
                    {
                        m_CoinDropTime = UnityEngine.Random.Range(0.0f, 0.1f);
                    }
                    info = m_CoinCreateTbl[(int)type];
                }
                break;
            }
        }

        // A type with no budget entry spawns nothing and consumes no value.
        if(info == null){ return; }
        appDropItemManager dropIteMmgr = appDropItemManager.instance;
        if(dropIteMmgr == null)
        {
            appDebugMenu.LogError("ドロップアイテム管理がnull");
            return;
        }

        // GetValue runs before the result is checked, so the chunk counts as created even when no
        // item comes back. The id and rarity are 0. The curve midpoint runs from the owner
        // position toward the gather point for this type.
        appDropItem item = dropIteMmgr.CreateDropItem(type, info.GetValue(), 0, 0, appDropItemManager.instance.CalcLerpCenter2DFrom3D(m_OwnerPos, type));
        if(item != null)
        {
            // アイテムへパラメータ適用
            appDropParamBehavior param = dropIteMmgr.Param;
            float velX = 0.0f, velYmin = 0.0f, velYmax = 0.0f;
            // Without parameters all speeds stay 0 and items launch with no velocity.
            if(param != null)
            {
                velX    = param.velX;
                velYmin = param.velYMin;
                velYmax = param.velYMax;
            }

            if(m_Param.createType == CreateParam.CreateType.SIN_X)
            {
                // Example: createTime 1.5 with 0.75 s elapsed gives ratio 0.5 and radian 2.4π, so
                // velX is scaled by sin(0.4π), about 0.95. Over the whole createTime the sweep
                // makes 2.4 sine cycles.
                float ratio = m_TotalElapse / m_Param.createTime;
                float radian= (Mathf.PI * 2f) * ratio * 2.4f;
                velX = velX * Mathf.Sin(radian);
                item.Initialize(m_OwnerPos, new Vector3(velX, UnityEngine.Random.Range(velYmin, velYmax), 0), m_GroundPosY);
            }
            else if(m_Param.createType == CreateParam.CreateType.RANDOM)
            {
                item.Initialize(m_OwnerPos, new Vector3(UnityEngine.Random.Range(-velX, velX), UnityEngine.Random.Range(velYmin, velYmax), 0f), m_GroundPosY);
            }

            // EffectのScaleモーションを再生
            UITweener[] tweenArray = item.GetComponentsInChildren<UITweener>();
            if(tweenArray != null && tweenArray.Length > 0)
            {
                foreach(UITweener tween in tweenArray)
                {
                    // Each tween gets its own random duration, so the spawned items do not pulse
                    // in step.
                    tween.duration = UnityEngine.Random.Range(ROTATE_DURATION_MIN, ROTATE_DURATION_MAX);
                }
            }

            item.setAutoCollect = this.m_isAutoCollect;
        }
    }

    //=============================================
	/**
	 * 床判定
	 */
	//=============================================
	public sysHitObject CheckFloor(ref Vector3 intersection, Vector3 orgPos, Vector3 orgPosNext )
    {
        // レイを飛ばす距離.
        Vector3 SCAN_OFFSET = new Vector3( 0, 100, 0 );

        Vector3 start = orgPos;
        Vector3 end   = orgPosNext;

        // The intersection falls back to the target position when no floor is hit.
        intersection = orgPosNext;

        // Uses the default layer lazily; if there is none, or it has no hit controller, the check
        // returns null.
        if ( m_objectLayer == null ) {
            m_objectLayer = appObjectLayer.defaultLayer;
        }

        if ( m_objectLayer != null &&
             m_objectLayer.hitController != null ) {

            // Scans from 100 units above orgPos to 100 units below orgPosNext, so with equal
            // positions, as in Initialize, the ray covers 200 units centred on the point.
            start.y = orgPos.y + SCAN_OFFSET.y;
            end.y   = orgPosNext.y  - SCAN_OFFSET.y;
   
            // スキャンして検出した物体数.
            int hitCount =
                m_objectLayer.hitController.GeoHitCheckFloors(
                    sysHitObject.Category.PROJECTILE,       // カテゴリ.
                    sysHitObject.Category.STAGE,            // マスク属性.
                    start,                                  // 始点.
                    end,                                    // 終点.
                    ref m_hitObject                         // 出力された場所が入る.
                );

            // 衝突したので、y座標を変更する.
            if ( hitCount > 0 ) {
                // 値が小さいものを探す.
                float maxY = float.MaxValue;
                // maxY holds the lowest Y seen so far; e.g. hits at Y 5 and Y -2 select the one at
                // -2.
                int index = 0;
                for ( int i = 0; i < hitCount; ++i ) {
                    sysHitObject.Result result  = m_hitObject[ i ].result;
                    // より地面に近いものをチョイス.
                    if ( maxY > result.intersection.y ) {
                        maxY = result.intersection.y;
                        index = i;
                    }
                }

               
                // 交点をセット.
                intersection = m_hitObject[ index ].result.intersection; 

                return m_hitObject[ index ] ;
            }
        }

        return null;
    }

    //=============================================
    /**
     * 生成するアイテムの決定
     */
    //=============================================
    private appDropItemManager.ItemType DecideDropItemType()
    {
        if(!IsEndCreateCrystalShard())
        {
            // Shards come first once the coins are used up. Before that they come on a roll of
            // about 1 in 50 (a random int from 3 to 7443 that divides by 50), which scatters them
            // among the coins. Within each group, large drains before medium and medium before
            // small.
            if(IsEndCreateCoin() || ((UnityEngine.Random.Range(3, 7444) % 50)==0))
            {
                for(int i=0; i<appDropItemManager.CRYSTAL_SHARD_MAX; ++i)
                {
                    if(m_CrystalCreateTbl[i] == null){ continue; }
                    if(m_CrystalCreateTbl[i].IsEnd){ continue; }
                    return (appDropItemManager.ItemType)(appDropItemManager.CRYSTAL_ID_OFFSET + i);
                }
            }
        }

        for(int i=0; i<appDropItemManager.COIN_MAX; ++i)
        {
            if(m_CoinCreateTbl[i] == null){ continue; }
            if(m_CoinCreateTbl[i].IsEnd){ continue; }
            // A coin's table index equals its ItemType value.
            return (appDropItemManager.ItemType)i;
        }

        // Returned only when no unfinished budget is left; Create then does nothing.
        return appDropItemManager.ItemType.NONE;
    }

    //=============================================
    /**
	 * 生成情報を設定
     * 
     * @param(createTime)   生成全体時間
     * @param(interval)     生成インターバル
     * @param(createType)   生成タイプ
	 */
    //=============================================
    public void SetCreateParam(float createTime, float interval, CreateParam.CreateType createType)
    {
        // Unlike the CreateInterval setter, a zero interval is stored as given here.
        m_Param.createTime = createTime;
        m_Param.interval   = interval;
        m_Param.createType = createType;
    }

    //=============================================
    /**
	 * ドロップ生成リクエスト
	 */
    //=============================================
    public void RequestCreate(int totalCoin, int totalCrystalShard)
    {
        // Non-positive totals leave the matching table as it was; a positive total replaces it and
        // restarts its progress.
        if(totalCoin > 0){ CalcDropCoin(totalCoin); }
        if(totalCrystalShard > 0){ CalcDropCrystalShard(totalCrystalShard); }
    }

    //=============================================
    /**
     * コインの生成情報を計算
     */
    //=============================================
    private void CalcDropCoin(int total)
    {
        // Returns without building budgets when the manager or its parameters are missing, leaving
        // the table null and therefore counted as finished.
        if(appDropItemManager.instance == null){ return; }
        appDropParamBehavior param = appDropItemManager.instance.Param;
        if(param == null){ return; }

        // Entry i is used as the total value for size i in enum order (large, middle, small), and
        // coinSizeTbl gives the value each item of that size carries.
        int[] coinNumArray = param.CalcDropCoinAmount(total);

        int[] coinSizeTbl = new int[]{
            param.largeCoinValue,
            param.middleCoinValue,
            param.smallCoinValue,
        };
        for(int i=appDropItemManager.COIN_MAX-1; i>=0; --i)
        {
            m_CoinCreateTbl[i] = new CreateInfo(coinNumArray[i], coinSizeTbl[i]);
        }
    }

    //=============================================
    /**
     * クリスタルシャードの生成情報を計算
     */
    //=============================================
    private void CalcDropCrystalShard(int total)
    {
        if(appDropItemManager.instance == null){ return; }
        appDropParamBehavior param = appDropItemManager.instance.Param;
        if(param == null){ return; }

        // Same layout as the coin case: per-size totals in large, middle, small order, paired with
        // the value per shard.
        int[] numArray = param.CalcDropCrystalShardAmount(total);

        int[] sizeTbl = new int[]{
            param.largeCrystalSValue,
            param.middleCrystalSValue,
            param.smallCrystalSValue,
        };
        for(int i=appDropItemManager.CRYSTAL_SHARD_MAX-1; i>=0; --i)
        {
            m_CrystalCreateTbl[i] = new CreateInfo(numArray[i], sizeTbl[i]);
        }
    }

    //=============================================
    /**
     * コインの生成が全て終わっているか
     */
    //=============================================
    public bool IsEndCreateCoin()
    {
        // Null entries are skipped, so with no coin table at all this reports true.
        for(int i=0; i<appDropItemManager.COIN_MAX; ++i)
        {
            if(m_CoinCreateTbl[i] == null){ continue; }
            if(m_CoinCreateTbl[i].IsEnd){ continue; }
            return false;
        }
        return true;
    }

    //=============================================
    /**
     * クリスタルシャードの生成が全て終わっているか
     */
    //=============================================
    public bool IsEndCreateCrystalShard()
    {
        for(int i=0; i<appDropItemManager.CRYSTAL_SHARD_MAX; ++i)
        {
            if(m_CrystalCreateTbl[i] == null){ continue; }
            if(m_CrystalCreateTbl[i].IsEnd){ continue; }
            return false;
        }
        return true;
    }

    //=============================================
    /**
     * 全ての生成が終わっているか
     */
    //=============================================
    public bool IsEndCreateAll()
    {
        // This is the condition Update uses to mark the factory dead.
        return IsEndCreateCrystalShard() && IsEndCreateCoin();
    }

    /// <summary>
    /// Counts down in Update, clamped at 0, and is re-armed in Create.
    /// </summary>
    private float m_CoinDropTime;
}
