/*
 * Keeps the single scene instance that spawns, tracks and removes drop items, and runs the
 * factories that meter them out. Awake registers the instance and its appDropParamBehavior. On
 * each unpaused frame, Update destroys items flagged for deletion, ticks every factory and removes
 * the dead ones. CreateDropItem builds an item GameObject under this transform and picks its
 * prefab and scale by type. It points the item at a screen-space gather position read once from
 * the game UI's dummy objects. The CalcLerpCenter helpers give the raised midpoint used to curve
 * the item's flight there.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * ドロップアイテムを管理する
 *  
 */
[AddComponentMenu("Scripts/Application/DropItem/appDropItemManager")]
public class appDropItemManager : sysMonoBehaviour
{
    /**
     * ドロップアイテムの種類定義
     *  
     */
    public enum ItemType
    {
        /// <summary>
        /// The order matters: coins 0 to 2 index the factory's coin table directly, and every type
        /// indexes m_Prefabs. Shards follow on directly, so subtracting CRYSTAL_ID_OFFSET gives
        /// shard indices 0 to 2.
        /// </summary>
        COIN_L,    //コイン 大
        COIN_M,    //コイン 中
        COIN_S,    //コイン 小
        CRYSTAL_SHARD_L,  //クリスタルシャード 大
        CRYSTAL_SHARD_M,  //クリスタルシャード 中
        CRYSTAL_SHARD_S,  //クリスタルシャード 小
        CRYSTAL,        //クリスタル
        CRYSTAL_DUMMY,  //クリスタル ダミー
        MATERIAL,       //素材
        NONE,
    }

    /// <summary>
    /// A gather target: the dummy UI object and its position in screen pixels. The default at the
    /// right screen edge is overwritten in InitializeDropPos, the only place a Gather is created.
    /// </summary>
    private class Gather
    {
        public GameObject obj;
        public Vector2 pos = Vector2.right * (float)Screen.width;
    }

    /// <summary>
    /// With the current enum these work out to COIN_MAX 3, CRYSTAL_ID_OFFSET 3 and
    /// CRYSTAL_SHARD_MAX 5 + 1 - 3 = 3.
    /// </summary>
    public const int COIN_MAX       = (int)ItemType.COIN_S + 1;
    public const int CRYSTAL_SHARD_MAX = (int)ItemType.CRYSTAL_SHARD_S + 1 - CRYSTAL_ID_OFFSET;
    public const int CRYSTAL_ID_OFFSET= (int)ItemType.CRYSTAL_SHARD_L;

    //------------------------------------------
    // member
    //------------------------------------------
    private Transform    m_CacheTrans;

    private List<appDropItem> m_DropItemList    = new List<appDropItem>();
    private List<appDropItemFactory> m_FactoryList = new List<appDropItemFactory>();

    /// <summary>
    /// Read in Awake from this same GameObject; CreateDropItem, CheckTouch and CreateFactory use it
    /// without a null check.
    /// </summary>
    private appDropParamBehavior m_Param;

    /// <summary>
    /// Default upward lift of the curve midpoint, in screen pixels.
    /// </summary>
    private float DEFAULT_OFFSET_Y = 300f;

    // 吸い寄せ位置.
    private Gather m_Crystal;
    private Gather m_CrystalShard;
    private Gather m_Material;
    private Gather m_Coin;

    /// <summary>
    /// Set after the first lookup even if no dummies were found, so the search is not retried and
    /// the missing targets resolve to Vector2.zero.
    /// </summary>
    private bool m_PosInit = false;

    //------------------------------------------
    // member
    //------------------------------------------
    public GameObject[] m_Prefabs;

    //------------------------------------------
    // static
    //------------------------------------------
    private static appDropItemManager m_Instance = null;

    //------------------------------------------
    // property
    //------------------------------------------
    /**
     * ドロップアイテム数を取得
     */
    public int ItemCount{ get{ return m_DropItemList.Count; } }

    /**
     * ファクトリー数を取得
     */
    public int FactoryCount{ get{ return m_FactoryList.Count; } }

    /**
     * 稼働しているかを取得
     */
    public bool IsActive{ get{ return ((ItemCount + FactoryCount) > 0); } }

    /**
     * パラメータを取得
     */
    public appDropParamBehavior Param{ get{ return m_Param; } }

    /**
     * インスタンスを取得
     */
    public static appDropItemManager instance{ get{ return m_Instance; } }

    //------------------------------------------
    // MonoBehaviour method
    //------------------------------------------
    //=============================================
    /**
     * 初期化処理
     * 
     * @note    Instance作る
     */
    //=============================================
    private void Awake()
    {
        // The most recent manager to wake becomes the instance that every factory uses.
        m_CacheTrans = transform;
        m_Instance   = this;
        m_Param      = GetComponent<appDropParamBehavior>();
    }

    //=============================================
    /**
     * 開始
     */
    //=============================================
    private void Start()
    {
    }

    //=============================================
    /**
     * 更新処理
     * 
     */
    //=============================================
    private void Update()
    {
        // While paused, neither items nor factories advance.
        if(isPaused){ return; }

        {
            // 破棄フラグが立っているドロップアイテムを削除
            List<appDropItem> trsList = m_DropItemList.FindAll( o => { return o.IsDelete; } );
            // Flagged items are collected, removed from the list, then deactivated and destroyed,
            // so the list never holds a destroyed item.
            if(trsList.Count > 0)
            {
                m_DropItemList.RemoveAll( o => { return o.IsDelete; } );
                foreach( appDropItem drop in trsList )
                {
                    drop.gameObject.SetActive( false );
                    UnityEngine.GameObject.Destroy( drop.gameObject );
                }
                trsList.Clear();
            }
        }

        // ファクトリー更新 / 死んだやつ削除
        m_FactoryList.ForEach( o => { o.Update(); } );
        // A factory that finished or was released during this frame's update is removed in the
        // same frame.
        m_FactoryList.RemoveAll( o => { return o.IsDead; } );
    }
	
    //=============================================
	/**
	 * 削除
	 */
    //=============================================
    public override void Release ()
	{
		base.Release();

        // ファクトリーリストの破棄
        if(m_FactoryList != null && m_FactoryList.Count > 0)
        {
            // Factories are only marked dead and dropped; items already spawned stay in the list
            // and are cleared through Update.
            m_FactoryList.ForEach( o => { o.Release(); } );
            m_FactoryList.Clear();
        }
	}

    //=============================================
    /**
     * タッチ判定
     */
    //=============================================
    public void CheckTouch(Vector3 pos)
    {
        int touchCnt = 0;
        for(int i=0, max=m_DropItemList.Count; i<max; ++i)
        {
            if(m_DropItemList[i].CheckTouch(pos))
            {
                // Stops after touchMaxCnt items report a touch; e.g. with 3, later items are not
                // checked. A limit of 0 or less still stops only after the first touch.
                if(++touchCnt >= m_Param.touchMaxCnt)
                {
                    return;
                }
            }
        }
    }

    //=============================================
    /**
     * ダミーアイテム位置でドロップ位置を初期化
     */
    //=============================================
    private void InitializeDropPos()
    {
        const string PARENT_NAME = "Anchor_Center";
        const string DUMMIES_NAME= "Dummies";

        // Searches the first UIRoot for the game panel, then its Anchor_Center/Dummies child; if
        // any step is missing, no Gather is created.
        GameObject gameObj = GameObjectUtil.FindChildAll(UIRoot.list[0], "Panel_GameMain(Clone)");
        Transform parentTrans = (gameObj != null)? gameObj.transform.FindChild(PARENT_NAME) : null;
        if(parentTrans != null)
        {
            parentTrans = parentTrans.FindChild(DUMMIES_NAME);
        }

        // ダミーアイテム位置計算
        if(parentTrans != null)
        {
            // Converts UI units to pixels by width against a 1280 reference and moves the origin
            // from screen centre to bottom-left. Example: at 1920x1080, a dummy at local (400,
            // 200) gives sx 1.5 and screen (1560, 840). Y uses the same width-based factor.
            float sx = (float)Screen.width / 1280f;

            Transform dummyTrans;

            // ダミークリスタル
            dummyTrans = parentTrans.FindChild("DummyCrystal");
            if(dummyTrans != null)
            {
                Vector2 dummyPos = Vector2.zero;
                dummyPos.x = (dummyTrans.transform.localPosition.x * sx) + ((float)Screen.width * 0.5f);
                dummyPos.y = (dummyTrans.transform.localPosition.y * sx) + ((float)Screen.height * 0.5f);

                m_Crystal     = new Gather();
                m_Crystal.obj = dummyTrans.gameObject;
                m_Crystal.pos = dummyPos;
            }

            // ダミークリスタルシャード
            dummyTrans = parentTrans.FindChild("DummyCrystalShard");
            if(dummyTrans != null)
            {
                Vector2 dummyPos = Vector2.zero;
                dummyPos.x = (dummyTrans.transform.localPosition.x * sx) + ((float)Screen.width * 0.5f);
                dummyPos.y = (dummyTrans.transform.localPosition.y * sx) + ((float)Screen.height * 0.5f);

                m_CrystalShard     = new Gather();
                m_CrystalShard.obj = dummyTrans.gameObject;
                m_CrystalShard.pos = dummyPos;
            }

            // ダミー素材
            dummyTrans = parentTrans.FindChild("DummyMaterial");
            if(dummyTrans != null)
            {
                Vector2 dummyPos = Vector2.zero;
                dummyPos.x = (dummyTrans.transform.localPosition.x * sx) + ((float)Screen.width * 0.5f);
                dummyPos.y = (dummyTrans.transform.localPosition.y * sx) + ((float)Screen.height * 0.5f);

                m_Material     = new Gather();
                m_Material.obj = dummyTrans.gameObject;
                m_Material.pos = dummyPos;
            }

            // ダミーコイン
            dummyTrans = parentTrans.FindChild("DummyCoin");
            if(dummyTrans != null)
            {
                Vector2 dummyPos = Vector2.zero;
                dummyPos.x = (dummyTrans.transform.localPosition.x * sx) + ((float)Screen.width * 0.5f);
                dummyPos.y = (dummyTrans.transform.localPosition.y * sx) + ((float)Screen.height * 0.5f);

                m_Coin     = new Gather();
                m_Coin.obj = dummyTrans.gameObject;
                m_Coin.pos = dummyPos;
            }
        }

        m_PosInit = true;
    }

    //=============================================
    /**
     * 生成
     * 
     * @param(value)    コインで使うアイテムの価値
     * @param(id)       クリスタルで使うアイテムのId
     * @param(rarity)   クリスタルで使うアイテムのレアリティ
     */
    //=============================================
    public appDropItem CreateDropItem(ItemType type, float value, long id, int rarity)
    {
        // Overload without a curve midpoint; it passes Vector3.zero.
        return CreateDropItem(type, value, id, rarity, Vector3.zero);
    }
    public appDropItem CreateDropItem(ItemType type, float value, long id, int rarity, Vector3 lerpCenter)
    {
        if(m_PosInit == false)
        {
            InitializeDropPos();
        }

        GameObject obj = new GameObject("dropItem");
        if(obj != null)
        {
            obj.transform.parent        = m_CacheTrans;
            obj.transform.localPosition = Vector3.zero;

            appDropItem comp = obj.AddComponent<appDropItem>();
            if(comp != null)
            {
                // Added before setup so that Update removes it once it flags IsDelete.
                m_DropItemList.Add(comp);

                comp.SetItemType(type, value, id, rarity);
                comp.lerpCenterPos = lerpCenter;

                comp.DestPosGather = GetGatherDestPosition(type);
                // m_Prefabs must follow ItemType order, since the enum value is used as the array
                // index.
                comp.SetupModel(GameObject.Instantiate(m_Prefabs[(int)type]) as GameObject);
                switch(type)
                {
                    case ItemType.COIN_L:
                    {
                        comp.SetScale(m_Param.largeCoinSize, true);
                        break;
                    }
                    case ItemType.COIN_M:
                    {
                        comp.SetScale(m_Param.middleCoinSize, true);
                        break;
                    }
                    case ItemType.CRYSTAL:
                    case ItemType.CRYSTAL_DUMMY:
                    {
                        // Crystals are sized by rarity and pass false; COIN_S, shards and
                        // materials all fall through to the small coin size.
                        comp.SetScale(appDropItem.GetRarityScale(rarity), false);
                        break;
                    }

                    default:
                    {
                        comp.SetScale(m_Param.smallCoinSize, true);
                        break;
                    }
                }
            }

            return comp;
        }

        return null;
    }

    //=============================================
    /**
     * 吸着場所の中継地点を計算
     * 
     * @param(startPos)     UI座標指定の開始位置
     * @param(endPos)       UI座標指定の終端位置
     * @note    スクリーン座標の補間中点を計算
     */
    //=============================================
    public Vector2 CalcLerpCenter2D(Vector2 startPos, Vector2 endPos, float offsetY)
    {
        // Example: start (100, 100), end (500, 700) and offset 300 give the midpoint (300, 400)
        // lifted to (300, 700).
        return ((startPos + endPos) * 0.5f) + (Vector2.up * offsetY);
    }

    //=============================================
    /**
     * 吸着場所の中継地点を計算
     * 
     * @param(startPos)
     * @param(type)
     */
    //=============================================
    public Vector2 CalcLerpCenter2DFrom3D(Vector3 startPos, ItemType type)
    {
        return CalcLerpCenter2DFrom3D(startPos, type, DEFAULT_OFFSET_Y);
    }

    //=============================================
    /**
     * 吸着場所の中継地点を計算
     * 
     * @param(startPos)
     * @param(type)
     */
    //=============================================
    public Vector2 CalcLerpCenter2DFrom3D(Vector3 startPos, ItemType type, float offsetY)
    {
        // Camera.main projects the world position to pixels; converting to Vector2 discards the
        // depth.
        Vector2 screenPos = Camera.main.WorldToScreenPoint(startPos);
        return CalcLerpCenter2D(screenPos, GetGatherDestPosition(type), offsetY);
    }

    //=============================================
    /**
     * 生成
     * 
     * @note    Addして返してくれる
     */
    //=============================================
    public appDropItemFactory CreateFactory(int getCoinNum, int getDiaNum)
    {
        appDropItemFactory factory = new appDropItemFactory();
        if(factory != null)
        {
            // Spreads spawns over dropCreateTime, capped at 0.1 s. Example: 1.5 s for 30 gives
            // 0.05 s, while 10 gives 0.15, which is capped to 0.1. With a positive time and both
            // counts 0, the division gives infinity, which is also capped.
            float interval = m_Param.dropCreateTime / (float)(getCoinNum + getDiaNum) ;
            if(interval > 0.1f){ interval = 0.1f; }
            factory.SetCreateParam(m_Param.dropCreateTime, interval, m_Param.dropType);
            factory.RequestCreate(getCoinNum, getDiaNum);
            // The factory is not initialized here. The caller must call Initialize with the owner
            // position before the first spawn. Otherwise Create logs an error and items launch
            // from the world origin.
            m_FactoryList.Add(factory);
        }

        return factory;
    }

    /**
     * 吸い寄せ先をタイプから取得
     */
    public Vector2 GetGatherDestPosition( ItemType type)
    {
        // Gather positions are resolved lazily on first use.
        if(m_PosInit == false)
        {
            InitializeDropPos();
        }

        switch(type)
        {
            case ItemType.COIN_L:
            case ItemType.COIN_M:
            case ItemType.COIN_S:
            {
                // A missing dummy makes the item fly toward the screen's bottom-left corner.
                return (m_Coin != null)? m_Coin.pos : Vector2.zero;
            }

            case ItemType.CRYSTAL_SHARD_L:
            case ItemType.CRYSTAL_SHARD_M:
            case ItemType.CRYSTAL_SHARD_S:
            {
                return (m_CrystalShard != null)? m_CrystalShard.pos : Vector2.zero;
            }

            case ItemType.CRYSTAL:
            case ItemType.CRYSTAL_DUMMY:
            {
                return (m_Crystal != null)? m_Crystal.pos : Vector2.zero;
            }

            case ItemType.MATERIAL:
            {
                return (m_Material != null)? m_Material.pos : Vector2.zero;
            }

            default:
            {
                return Vector2.zero;
            }
        }
    }
}
