/*
 * A stage display object built on appObject. Initialize registers four states (init, idle, load,
 * setup) and resets to init, and Update steps that state machine only while the object is
 * initialized and not paused. The load state requests the stage asset only on the default object
 * layer. Setup then instantiates the stage prefab under root, plus a "_near001" prefab on HIGH
 * render level, builds animation, parameters and line hit geometry, and sets m_Valid. Position
 * lives in m_Pos with z cleared, and LateUpdate writes offset, position and draw depth into the
 * transform each frame.
 */
using UnityEngine;

/// <summary>
/// ステージ表示物
/// </summary>
[AddComponentMenu("Scripts/Objects/Stage/appStage")]
public class appStage : appObject
{
	/// <summary>
	/// Set through SetObjectLayer. GetBaseObjectLayerPos reads its offset and IsDefaultLayer
	/// compares against it, so it must be set before those run and before the load state begins.
	/// </summary>
	private appObjectLayer	m_ObjectLayer = null;	// 所属レイヤー.
	/// <summary>
	/// Supplies the hit geometry data read in SetupHit, which dereferences it for every non-dummy
	/// stage, so it must be set before setup ends; SetPos also refreshes its setting's left and
	/// right positions.
	/// </summary>
	private appStageSetting.AreaInfo m_AreaInfo = null;
	private bool			m_Dummy = false;

	private string			m_Id = string.Empty;		// ステージID.
	private appStageManager	m_Manager = null;
	private GameObject		m_Root = null;

	private bool			m_Disp = true;
	
	private Vector3			m_Pos = Vector3.zero;
	private Vector3			m_Offset = Vector3.zero;

	/// <summary>
	/// Forwards to the manager cached in Awake, so it relies on appStageManager.instance existing
	/// when Awake runs.
	/// </summary>
	public override sysValueList valueList { get { return m_Manager.valueList; } }
	public GameObject root { get { return m_Root; } }
	public override bool isStage { get { return true; } }

	public bool isDummy { get { return m_Dummy; } }
	
	public override string ToString()
	{
		return "stage_" + GetId();
	}



	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_Manager = appStageManager.instance;
	}

	/// <summary>初期化。</summary>
	public override bool Initialize(string stageId)
	{
		m_Initialize = true;
	
		SetPauseProc(sysPauseProc.Peek());
	
		m_Id = stageId;

		//---

		// ヒット初期化.
		SetAttackHitEnable(false);
		SetHitCheckGeo(false);

		// ステートを生成.
		m_State.SetChangeCallback(StateChange);
		m_State.AddState("init", null, StateInit, null);
		m_State.AddState("idle", StateIdle_Begin, StateIdle, StateIdle_End);
		m_State.AddState("load", StateLoad_Begin, StateLoad, StateLoad_End);
		m_State.AddState("setup", StateSetup_Begin, StateSetup, StateSetup_End);
		m_State.Reset("init");
		// Root is this object itself; the stage model and the near prefab are parented under it
		// during setup.
		m_Root = gameObject;
		
		return	true;
	}

	/// <summary>リリース。</summary>
	public override void Release()
	{
		base.Release();
	}

	/// <summary>更新。</summary>
	protected override void Update()
	{
		// Skips the state machine until Initialize has run and for as long as the object is
		// paused.
		if(isInitialized != true
		|| isPaused == true)
		{
			return;
		}

		// ステートの更新
		m_State.Update();
	}
	
	protected override void LateUpdate()
	{
		// m_Pos.z is overwritten with the draw depth every frame; for example offset (1,2,0),
		// position (5,0,0) and depth 10 give localPosition (6,2,10).
		m_Pos.z = GetDrawDepth();
		m_Transform.localPosition = m_Offset + m_Pos;

		// Non-immediate, so the hit Calc calls are forced only when m_HitUpdateForce has been
		// raised.
		UpdateHit(false);
	}
	
	public override void SetupDrawDepth()
	{
		m_DrawDepth = appCommonParam.GetDepth(appCommonParam.RenderDepth.NONE);
	}

#region 座標設定系
	/// <summary>
	/// ID毎にセットアップ
	/// </summary>
	public override string GetId() { return m_Id; }
	
	/// <summary>
	/// ヒット
	/// </summary>
	public void CreateHit()
	{
		SetupHit();
	}

	/// <summary>
	/// ヒット設定初期化.
	/// </summary>
	protected override void SetupHit()
	{
		// Dummy stages get no hit geometry at all.
		if(isDummy == true){
			return;
		}
		// An existing line hit component in the children is reused; one is added only when none is
		// found.
		m_HitGeo = gameObject.GetComponentInChildren<sysHitBehaviourGeoLine>();
		if( m_HitGeo == null ){
			// 直線
			m_HitGeo = gameObject.AddComponent<sysHitBehaviourGeoLine>();
		}
		m_HitGeo.Initialize(GetObjectLayer().hitController, m_AreaInfo.hitGeo);
		m_HitGeo.SetElement(m_ElementBase);	// アタックあたり判定を初期化.

		UpdateHit( true );
	}

	/// <summary>
	/// ヒットを更新.
	/// </summary>
	protected override void UpdateHit(bool immidiate)
	{
		// Hits use the draw position (position plus offset with depth added to z), not
		// GetPosOffset.
		Vector3 pos = GetPosDrawOffset();

		if(m_HitBox != null){
			m_HitBox.Calc( pos, GetDrawScl(), (immidiate || m_HitUpdateForce) );
		}
		if(m_HitGeo != null){
			m_HitGeo.Calc( pos, GetDrawScl(), (immidiate || m_HitUpdateForce) );
			if(immidiate == true){
				m_HitGeo.ClearMove();
			}
		}

		// The force flag is consumed by a single update.
		m_HitUpdateForce = false;
	}

#endregion

#region objレイヤー系
	/// <summary>
	/// オブジェクト名設定.
	/// </summary>
	public override string GetName() { return m_Id; }
#endregion
#region 表示系
	/// <summary>
	/// ダミーであることを明示。
	/// </summary>
	public void SetDummy(bool sw)
	{
		m_Dummy = sw;
	}

	/// <summary>
	/// 表示設定.
	/// </summary>
	/// <param name="sw">true:表示 false:非表示.</param>
	public override void SetDisp(bool sw)
	{
		// _SetDisp runs only when the value actually changes, so repeated calls with the same
		// value do nothing.
		if(m_Disp != sw){
			_SetDisp( sw );
			m_Disp = sw;	
		}
	}
	/// <summary>
	/// 表示取得.
	/// </summary>
	public override bool GetDisp() { return m_Disp; }
#endregion
#region 座標系
	/// <summary>オブジェクトレイヤー設定。</summary>
	public void SetObjectLayer(appObjectLayer objectLayer)
	{
		m_ObjectLayer = objectLayer;
	}

	/// <summary>オブジェクトレイヤー取得。</summary>
	public override appObjectLayer GetObjectLayer() { return m_ObjectLayer; }

	/// <summary>ステージ可動エリア情報の設定.</summary>
	public void SetAreaInfo(appStageSetting.AreaInfo areaInfo)
	{
		m_AreaInfo = areaInfo;
	}

	/// <summary>ステージ可動エリア情報の取得.</summary>
	public appStageSetting.AreaInfo GetAreaInfo() { return m_AreaInfo; }

	/// <summary>スケール取得。</summary>
	public override Vector3 GetScl()
	{
		return transform.localScale;
	}

	/// <summary>スケール取得。</summary>
	public override Vector3 GetDrawScl()
	{
		return transform.localScale;
	}

	/// <summary>位置設定。</summary>
	public override void SetPos(Vector3 pos)
	{
		// SetPos keeps only x and y, and LateUpdate supplies z from the draw depth.
		m_Pos.x = pos.x;
		m_Pos.y = pos.y;
		m_Pos.z = 0.0f;

		// Hits are recalculated immediately so collision matches the new position within the same
		// frame.
		UpdateHit(true);

		if(m_AreaInfo != null)
		{
			m_AreaInfo.setting.UpdateLeftPos();
			m_AreaInfo.setting.UpdateRightPos();
		}
	}
	/// <summary>位置取得。</summary>
	public override Vector3 GetPos()
	{
		return m_Pos;
	}
	/// <summary>位置取得。</summary>
	public override Vector3 GetBaseObjectLayerPos()
	{
		Vector3 pos = m_Pos;

		// Converts to layer-relative coordinates; for example position (100,50) with layer offset
		// (20,10) gives (80,40), and z is left unchanged.
		Vector3 vBaseObjectLayerPos = m_ObjectLayer.offset;
		pos.x -= vBaseObjectLayerPos.x;
		pos.y -= vBaseObjectLayerPos.y;

		return		pos;
	}
	/// <summary>
	/// オフセット値込みの座標.
	/// </summary>
	public override Vector3 GetPosOffset()
	{
		return m_Pos + m_Offset;
	}
	/// <summary>
	/// オフセット値込みの座標.
	/// </summary>
	public override Vector3 GetPosDrawOffset()
	{
		return m_Pos + GetDrawOffset();
	}

	/// <summary>
	/// 座標オフセット設定.
	/// </summary>
	public override void SetOffset(Vector3 offset)
	{
		m_Offset = offset;
	}
	/// <summary>
	/// 座標オフセットを取得.
	/// </summary>
	public override Vector3 GetOffset(){ return m_Offset; }
	/// <summary>
	/// 描画オフセットを取得。
	/// </summary>
	public override Vector3 GetDrawOffset()
	{
		Vector3 offset = m_Offset;
		offset.z += GetDrawDepth();
		return offset;
	}
	/// <summary>
	/// デフォルトレイヤーか判定.
	/// </summary>
	public override bool IsDefaultLayer() { return (m_ObjectLayer == appObjectLayer.defaultLayer); }
#endregion

	/// <summary>
	/// モデル設定。
	/// </summary>
	protected override void SetupModel()
	{
		if(m_DrawModel == null){
			m_DrawModel = m_Model;
		}
	}

	public override void ChangeModel(int n, bool effectDisp)
	{
	}

//--------------------------------------------------------------------------
#region ステート処理
	/// <summary>
	/// アイドル開始.
	/// </summary>
	protected override void StateIdle_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// アイドル処理.
	/// </summary>
	protected override void StateIdle(sysStateMachine state)
	{
	}

	/// <summary>
	/// アイドル終了.
	/// </summary>
	protected override void StateIdle_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// ロード開始.
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// On a non-default layer m_LoadRequest is not set here, so StateLoad moves straight to
		// setup and StateSetup_Begin returns early.
		if(IsDefaultLayer() == false)
		{	// デフォルトのオブジェクトレイヤーではない場合はモデルを持たない。
			return;
		}

		// ローダ処理.
		m_LoadRequest = appAsset.loader.Load(true, appStageManager.PATH_STAGE + GetId(), null);
	}

	/// <summary>
	/// ロード中.
	/// </summary>
	protected override void StateLoad(sysStateMachine state)
	{
		if(m_LoadRequest != null)
		{
			// ロード待ち.
			if(m_LoadRequest.isBusy == false)
			{
				RequestState("setup");
			}
		}
		else
		{
			RequestState("setup");
		}
	}

	/// <summary>
	/// ロード終了.
	/// </summary>
	protected override void StateLoad_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// セットアップ開始.
	/// </summary>
	protected override void StateSetup_Begin(sysStateMachine state)
	{
		base.StateSetup_Begin(state);

		if(m_LoadRequest == null)
		{	// ロード無しでスルー。
			return;
		}

		Object prefab = null;
		
		GameObject accessory = null;// ステージ奥のオブジェクト
		
		// Multi-play battles read a separate render level setting.
		appCommonParam.RenderLevel render_level = appCommon.instance.battleInfo.isMultiPlay ? appPlayerPrefs.GetRenderLevelMulti() : appPlayerPrefs.GetRenderLevel();
		if(render_level == appCommonParam.RenderLevel.HIGH)
		{
			// prefab確認(High描画)
			prefab = m_LoadRequest.LoadObject<GameObject>(GetId() + "_near001.prefab");
			// prefab反映
			if(prefab != null)
			{
				accessory = Instantiate(prefab) as GameObject;
				accessory.transform.parent = root.transform;
				accessory.transform.localPosition = Vector3.zero;
			}
		}
		// prefab確認
		prefab = m_LoadRequest.LoadObject<GameObject>(GetId() + ".prefab");
		// prefab反映
		if(prefab != null)
		{
			m_Model = Instantiate(prefab) as GameObject;
			m_Model.transform.parent = root.transform;
			m_Model.transform.localPosition = Vector3.zero;

			// The near prefab is reparented under the model so it follows the model.
			if(accessory != null)
			{
				// モデル以上にHigh描画が前面に必要なのでここで親設定.
				accessory.transform.SetParent(m_Model.transform);
			}
		
			// The model is hidden until StateSetup_End finishes building it.
			SetupModel();
			// 表示オフ.
			SetDisp(false);
		}
	}

	/// <summary>
	/// セットアップ中.
	/// </summary>
	protected override void StateSetup(sysStateMachine state)
	{
		RequestState("idle");
		
	}

	/// <summary>
	/// セットアップ終了.
	/// </summary>
	protected override void StateSetup_End(sysStateMachine state)
	{
		// The previous display state is saved and the stage is shown while animation, params and
		// hits are built, then restored; the final SetDisp(true) leaves the stage shown regardless
		// of the saved value.
		bool disp = GetDisp();
		SetDisp(true);	// 誰かのタイミング次第では、HideObj問題おこるかもしれないので表示する.
		
		// アニメ.
		SetupAnimation();
		// パラメータ.
		SetupParam();
		// ヒット取得.
		SetupHit();
		UpdateHit(true);

		if(m_Model != null)
		{
			m_Model.transform.localPosition = Vector3.zero;	
		}
		SetDisp(disp);

		// 準備OK.
		m_Valid = true;
		SetDisp(true);
	}
#endregion
}
