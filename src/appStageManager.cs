/*
 * Singleton that owns the stage objects under its own game object: normal stages, stage
 * accessories and at most one tracked stage background. Awake publishes the instance and
 * application quit clears it; Initialize deletes any existing children. The Create methods
 * instantiate objects under the root and record them. Destroy only unlinks an object and queues it
 * for the next Update, while DestroyImmediate destroys it at once. isValid is true only when every
 * tracked object reports valid.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// ステージ管理
/// </summary>
[AddComponentMenu("Scripts/Objects/Stage/appStageManager")]
public class appStageManager : sysMonoBehaviour
{
    /// <summary>
    /// Path prefixes; PATH_FAR is joined with a background ID to form the bundle path that
    /// appStageFar loads.
    /// </summary>
    public static string PATH_STAGE = "prefabs/stage/";
    public static string PATH_FAR = "prefabs/far/";

    /// <summary>ルートオブジェクト</summary>
    private GameObject m_Root = null;
    /// <summary>ステージ遠景</summary>
    private appObject m_StageFar = null;

	/// <summary>アタッチメントステージ配列</summary>
	private List<appObject> m_StageAccessorys = new List<appObject>();
	/// <summary>ステージ配列</summary>
	private List<appObject> m_Stages = new List<appObject>();
    /// <summary>削除配列</summary>
    private List<appObject> m_Removes = new List<appObject>();

    /// <summary>パラメータリスト</summary>
    [SerializeField]
    private sysValueList m_ValueList = new sysValueList();

	/// <summary>
	/// パラメータリスト取得
	/// </summary>
	public sysValueList valueList
    {
		get { return m_ValueList; }
    }

    /// <summary>
    /// ルートオブジェクト取得
    /// </summary>
    public GameObject root
    {
        get { return m_Root; }
    }

    /// <summary>
    /// 検証判定
    /// </summary>
    public bool isValid
    {
        get
        {
			// With no tracked objects and no background, this is true.
			for (int i = 0; i < m_StageAccessorys.Count; i++)
			{
				if (!m_StageAccessorys[i].isValid)
				{
					return false;
				}
			}
			for (int i = 0; i < m_Stages.Count; i++)
            {
                if (!m_Stages[i].isValid)
                {
                    return false;
                }
            }
			return (m_StageFar != null) ? m_StageFar.isValid : true;
			
        }
    }

    /// <summary>インスタンス</summary>
	private static appStageManager m_Instance = null;
    /// <summary>インスタンス取得</summary>
    public static appStageManager instance { get { return m_Instance; } }
    /// <summary>有効判定</summary>
	public static bool HasInstance() { return m_Instance != null; }

    /// <summary>
    /// アプリケーション終了
    /// </summary>
    void OnApplicationQuit()
    {
		m_Instance = null;
    }

    /// <summary>
    /// 初期化待機
    /// </summary>
    void Awake()
    {
        // Whichever manager wakes last becomes the instance.
        m_Instance = this;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public bool Initialize()
    {
        base.Initialize();

		m_Root = this.gameObject;

        //既存のオブジェクトを削除
        for (int i = m_Root.transform.childCount - 1; i >= 0; i--)
        {
            Object.DestroyImmediate(m_Root.transform.GetChild(i).gameObject);
        }

        return true;
    }

	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
		// ステージオブジェクト
		for (int i = 0; i < m_StageAccessorys.Count; i++)
		{
			// The backdrop is not in these lists, so it is destroyed separately below.
			appObjectUtil.DestroyImmediate(m_StageAccessorys[i]);
		}
		for (int i = 0; i < m_Stages.Count; i++)
		{
			appObjectUtil.DestroyImmediate(m_Stages[i]);
		}
		// m_StageFar is cleared so GetFar and isValid stop referring to the destroyed object.
		if (m_StageFar != null)
		{
			appObjectUtil.DestroyImmediate(m_StageFar);
			m_StageFar = null;
		}

		// 配列クリア
		m_StageAccessorys.Clear();
		m_Stages.Clear();
		m_Removes.Clear();

		base.Release();
	}
	
	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
    {
        // Update only flushes the removal queue, once the manager is initialized.
        if (!isInitialized)
        {
            return;
        }

        //削除オブジェクトを消す
        if (m_Removes.Count > 0)
        {
            for (int i = 0; i < m_Removes.Count; i++)
            {
                appObjectUtil.DestroyImmediate(m_Removes[i]);
            }
            m_Removes.Clear();
        }
    }

    /// <summary>
    /// ステージ遠景作成
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="x">X座標</param>
    /// <param name="y">Y座標</param>
    /// <returns>ステージ遠景</returns>
    public appStageFar CreateFar(string id, float x, float y)
    {
        // The far object is created at z 0 and replaces whatever m_StageFar held.
        m_StageFar = appObjectUtil.Create<appStageFar>(root.transform, id, new Vector3(x, y, 0.0f));
        return m_StageFar as appStageFar;
    }

    /// <summary>
    /// ステージアクセサリ作成
    /// </summary>
    /// <param name="name">名前</param>
    /// <param name="accessory">アクセサリ記述</param>
    /// <returns>ステージアクセサリ</returns>
    public appStageAccessory CreateAccessory(string name, sysJson accessory)
    {
		// The accessory description is applied before the object is tracked, and a failed creation
		// is neither tracked nor recorded.
		appStageAccessory accessory_ = appObjectUtil.Create<appStageAccessory>(root.transform, name, Vector3.zero);
		if (accessory_ != null)
        {
			accessory_.SetAccessory(accessory);
			m_StageAccessorys.Add(accessory_);
        }
		return accessory_;
    }

    /// <summary>
    /// ステージ作成
    /// </summary>
    /// <param name="playerId">プレイヤーID</param>
    /// <param name="id">ID</param>
	/// <param name="pos">座標</param>
    /// <returns>ステージ</returns>
	public appStage Create(int playerId, string id, Vector3 pos)
    {
        appObject stage = appObjectUtil.Create<appStage>(root.transform, id, pos);
        if (stage != null)
        {
            m_Stages.Add(stage);
        }
        return stage as appStage;
    }

    /// <summary>
    /// オブジェクト破棄
    /// </summary>
    /// <param name="obj">オブジェクト</param>
    public void Destroy(appObject obj)
    {
        // The object is unlinked at once, so isValid and GetList ignore it; the actual destruction
        // waits for the next Update. Removing an object a list does not hold changes nothing.
        if (m_StageFar == obj) m_StageFar = null;

		m_StageAccessorys.Remove(obj);
		m_Stages.Remove(obj);
        m_Removes.Add(obj);
    }

    /// <summary>
    /// オブジェクト即時破棄
    /// </summary>
    /// <param name="obj">オブジェクト</param>
    public void DestroyImmediate(appObject obj)
    {
        // Unlinks the object exactly as Destroy does, but destroys it immediately instead of
        // queuing it.
        if (m_StageFar == obj) m_StageFar = null;

		m_StageAccessorys.Remove(obj);
		m_Stages.Remove(obj);
        appObjectUtil.DestroyImmediate(obj);
    }

    /// <summary>
    /// リスト取得
    /// </summary>
    public List<appObject> GetList()
    {
        // Returns the manager's own list, so changes made by the caller change what the manager
        // tracks.
        return m_Stages;
    }

    /// <summary>
    /// ステージ遠景取得
    /// </summary>
    public appObject GetFar()
    {
        return m_StageFar;
    }

    /// <summary>
    /// ステージ遠景取得
    /// </summary>
    public string GetStageFarName()
    {
        // Empty when there is no background.
        return (m_StageFar != null) ? m_StageFar.GetId() : string.Empty;
    }
}
