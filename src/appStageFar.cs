/*
 * A stage background object that loads a prefab from an asset bundle named by its ID and keeps it
 * positioned behind the scene. Initialize registers init, idle, load and setup states and resets
 * to init, with hits turned off. Load requests the bundle under PATH_FAR and moves to setup once
 * the request is no longer busy. Setup instantiates the prefab under this object, finds a child
 * named "plane" and, after one update, moves to idle. Position setters only store m_Pos;
 * LateUpdate applies it each frame with z replaced by the stage-far draw depth, and places the
 * plane at that position plus the camera position.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// 遠景
/// </summary>
[AddComponentMenu("Scripts/Objects/Stage/appStageFar")]
public class appStageFar : appObject
{
    /// <summary>マネージャ</summary>
	private appStageManager m_Manager = null;
    /// <summary>適用中のID（アセットブンドル名）</summary>
    private string m_Id = string.Empty;
    /// <summary>ルートオブジェクト</summary>
    private GameObject m_Root = null;
    /// <summary>表示・非表示</summary>
	private bool m_Disp = true;
    /// <summary>座標</summary>
	private Vector3 m_Pos = Vector3.zero;
    /// <summary>オフセット</summary>
	private Vector3 m_Offset = Vector3.zero;
    /// <summary>カメラ座標</summary>
	private Vector3 m_CameraPos = Vector3.zero;
    /// <summary>板ポリゴントランスフォーム</summary>
	private Transform m_Plane;

	/// <summary>
	/// パラメータリスト取得
	/// </summary>
	public override sysValueList valueList
    {
		// Delegates to the manager captured in Awake; if no manager instance existed then,
		// m_Manager is null and this throws.
		get { return m_Manager.valueList; }
    }

    /// <summary>
    /// ルートオブジェクト取得
    /// </summary>
    public GameObject root
    {
        get { return m_Root; }
    }

    /// <summary>
    /// ステージ遠景
    /// </summary>
    public override bool isStageFar
    {
        get { return true; }
    }

    /// <summary>
    /// 文字列取得
    /// </summary>
    public override string ToString()
    {
        return "stagefar_" + GetId();
    }

    /// <summary>
    /// 初期化待機
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Taken once, so the manager's Awake must already have run.
        m_Manager = appStageManager.instance;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="stageId">ステージID</param>
    /// <returns>判定</returns>
    public override bool Initialize(string stageId)
    {
        m_Initialize = true;

        SetPauseProc(sysPauseProc.Peek());

        m_Id = stageId;

        //当たり判定を無効にする
        SetAttackHitEnable(false);
        // Both hit checks are switched off, so the background takes part in no collision.
        SetHitCheckGeo(false);

        //ステート初期化
		m_State.SetChangeCallback(StateChange);
		// Flow through these states: load moves to setup when its request finishes, and setup
		// moves to idle on its first update.
		m_State.AddState("init", null, StateInit, null);
		m_State.AddState("idle", StateIdle_Begin, StateIdle, StateIdle_End);
		m_State.AddState("load", StateLoad_Begin, StateLoad, StateLoad_End);
		m_State.AddState("setup", StateSetup_Begin, StateSetup, StateSetup_End);
		m_State.Reset("init");

		// The object itself is the root, so the loaded model is parented directly under it.
		m_Root = this.gameObject;

        return true;
    }

    /// <summary>
    /// 解放
    /// </summary>
    public override void Release()
    {
        base.Release();
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected override void Update()
    {
        if (!isInitialized || isPaused)
        {
            return;
        }

        m_State.Update();
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected override void LateUpdate()
    {
        // Any z given to SetPos is replaced here by the draw depth each frame, and GetPos then
        // reports that depth; this runs even before initialisation.
        m_Pos.z = GetDrawDepth();
        m_Transform.localPosition = m_Pos;

        if (m_Plane != null)
        {
            // The plane is offset by the camera position set through SetCameraPos, in its parent's
            // local space.
            m_Plane.localPosition = m_Pos + m_CameraPos;
        }
    }

    /// <summary>
    /// 名前取得
    /// </summary>
    public override string GetName()
    {
        return m_Id;
    }

    /// <summary>
    /// 描画設定
    /// </summary>
    public override void SetDisp(bool sw)
    {
        // _SetDisp is skipped when the flag already matches, so m_Disp must mirror the real
        // display state.
        if (m_Disp != sw)
        {
            _SetDisp(sw);
            m_Disp = sw;
        }  
    }

    /// <summary>
    /// 描画取得
    /// </summary>
    public override bool GetDisp()
    {
        return m_Disp;
    }

    /// <summary>
    /// スケール取得
    /// </summary>
    public override Vector3 GetScl()
    {
        return transform.localScale;
    }

    /// <summary>
    /// スケール取得
    /// </summary>
    public override Vector3 GetDrawScl()
    {
        return transform.localScale;
    }

    /// <summary>
    /// 座標設定
    /// </summary>
    /// <param name="pos">座標</param>
    public override void SetPos(Vector3 pos)
    {
		m_Pos = pos;
    }

    /// <summary>
    /// 座標設定
    /// </summary>
    /// <param name="pos">座標</param>
    public override void SetPos(Vector2 pos)
    {
        // The Vector2 converts with z 0, which LateUpdate then replaces.
        m_Pos = pos;
    }

    /// <summary>
    /// X座標設定
    /// </summary>
    /// <param name="x">X座標</param>
    public override void SetPosX(float x)
    {
        m_Pos.x = x;
    }

    /// <summary>
    /// Y座標設定
    /// </summary>
    /// <param name="y">Y座標</param>
    public override void SetPosY(float y)
    {
        m_Pos.y = y;
    }

    /// <summary>
    /// 座標取得
    /// </summary>
    public override Vector3 GetPos()
    {
        return m_Pos;
    }

	/// <summary>
	/// ベースレイヤーの座標取得
	/// </summary>
	public override Vector3 GetBaseObjectLayerPos()
	{
		return m_Pos;
	}

    /// <summary>
    /// オフセット座標取得
    /// </summary>
    public override Vector3 GetPosOffset()
    {
        return m_Pos + m_Offset;
    }

    /// <summary>
    /// オフセット座標取得
    /// </summary>
    public override Vector3 GetPosDrawOffset()
    {
        // Through GetDrawOffset the depth is added on top of m_Pos.z; with m_Pos.z 0, offset z 1
        // and depth 5, the result's z is 6.
        return m_Pos + GetDrawOffset();
    }

    /// <summary>
    /// オフセット設定
    /// </summary>
    /// <param name="offset">オフセット</param>
    public override void SetOffset(Vector3 offset)
    {
        m_Offset = offset;
    }

    /// <summary>
    /// オフセット取得
    /// </summary>
    public override Vector3 GetOffset()
    {
        return m_Offset;
    }

    /// <summary>
    /// オフセット取得
    /// </summary>
    public override Vector3 GetDrawOffset()
    {
        Vector3 ret = m_Offset;
        ret.z += GetDrawDepth();
        return ret;
    }

	/// <summary>
	/// カメラ座標設定
	/// </summary>
	public void SetCameraPos(Vector3 value)
	{
		m_CameraPos = value;
	}

    /// <summary>
    /// 描画深度登録
    /// </summary>
    public override void SetupDrawDepth()
    {
        // Depth comes from the shared STAGE_FAR render depth.
        m_DrawDepth = appCommonParam.GetDepth(appCommonParam.RenderDepth.STAGE_FAR);
    }

    /// <summary>
    /// ID取得
    /// </summary>
    public override string GetId()
    {
        return m_Id;
    }

    /// <summary>
    /// 当たり判定セットアップ
    /// </summary>
    protected override void SetupHit()
    {
    }

    /// <summary>
    /// モデルセットアップ
    /// </summary>
    protected override void SetupModel()
    {
        // Falls back to m_Model when no draw model is set; without a "plane" child, m_Plane stays
        // null and LateUpdate moves only the root.
        if (m_DrawModel == null) m_DrawModel = m_Model;

        if (m_DrawModel != null)
        {
            GameObject g = GameObjectUtil.FindChild(m_DrawModel, "plane");
            if (g != null)
            {
            	m_Plane = g.transform;
            }
        }
    }

    /// <summary>
    /// モデル切り替え
    /// </summary>
    /// <param name="n">モデル番号</param>
    /// <param name="effectDisp">エフェクト表示</param>
    public override void ChangeModel(int n, bool effectDisp)
    {
    }

    /// <summary>
    /// ステート：アイドル開始
    /// </summary>
    protected override void StateIdle_Begin(sysStateMachine state)
    {
    }

    /// <summary>
    /// ステート：アイドル
    /// </summary>
    protected override void StateIdle(sysStateMachine state)
    {
    }

    /// <summary>
    /// ステート：アイドル終了
    /// </summary>
    protected override void StateIdle_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// ステート：読み込み開始
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The bundle path is PATH_FAR plus the ID; for example, ID "far01" loads
        // "prefabs/far/far01".
        m_LoadRequest = appAsset.loader.LoadAssetBundle(true, appStageManager.PATH_FAR + GetId(), null);
    }

    /// <summary>
    /// ステート：読み込み
    /// </summary>
    protected override void StateLoad(sysStateMachine state)
    {
        // A null request never leaves this state.
        if ((m_LoadRequest != null) && (!m_LoadRequest.isBusy))
        {
			RequestState("setup");
        }
    }

    /// <summary>
    /// ステート：読み込み終了
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// ステート：セットアップ開始
    /// </summary>
    protected override void StateSetup_Begin(sysStateMachine state)
    {
        base.StateSetup_Begin(state);

		Object asset = null;
        if (m_LoadRequest != null)
        {
			// Inside the bundle, the prefab is named after the ID with a ".prefab" extension.
			asset = m_LoadRequest.LoadObject<GameObject>(GetId() + ".prefab");
        }
        if (asset != null)
        {
            m_Model = Object.Instantiate(asset) as GameObject;
            m_Model.transform.parent = root.transform;
            m_Model.transform.localPosition = Vector3.zero;

            SetupModel();

            // Kept hidden until setup ends; if the prefab was not found, there is no model, but
            // the flow still continues to idle.
            SetDisp(false);
        }
    }

    /// <summary>
    /// ステート：セットアップ
    /// </summary>
    protected override void StateSetup(sysStateMachine state)
    {
        // Setup lasts a single update.
        RequestState("idle");
    }

    /// <summary>
    /// ステート：セットアップ終了
    /// </summary>
    protected override void StateSetup_End(sysStateMachine state)
    {
        // Display is forced on while animation and parameters are set up, then the saved state is
        // restored, but the final call shows the object regardless.
        bool disp = GetDisp();
        SetDisp(true);

        SetupAnimation();
        SetupParam();

        if (m_Model != null)
        {
            m_Model.transform.localPosition = Vector3.zero;
        }

        SetDisp(disp);

        // Set only once setup has ended.
        m_Valid = true;
        SetDisp(true);
    }
}
