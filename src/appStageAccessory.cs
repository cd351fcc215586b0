/*
 * Holds a stage's props. SetAccessory turns a JSON array into ModelInfo entries carrying an id and
 * a position. The load state requests a builtin file from a fixed path, and setup instantiates
 * each entry's prefab under root at its stored position before marking the object valid. Release
 * destroys those instances through ClearAccessory.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ステージ表示物・小道具
/// 小汚くて申し訳ない。
/// 座標の　取得・設定位置で　誤差が生じない範囲なら問題ないので、
/// 基本的に　相対値のみの座標が取れると考えていただければ。尚、回転・スケールは一律でステージ依存。
/// </summary>
[AddComponentMenu("Scripts/Objects/Stage/appStageAccessory")]
public class appStageAccessory : appObject
{
	private string			m_Id = string.Empty;		// ステージID.
	private appStageManager	m_Manager = null;
	private GameObject		m_Root = null;

	/// <summary>
	/// Filled by SetAccessory, given instances in StateSetup_Begin and emptied by ClearAccessory.
	/// </summary>
	private List<ModelInfo> m_Accessorys = new List<ModelInfo>();

	private bool			m_Disp = true;

	private Vector3			m_Pos = Vector3.zero;
	private Vector3			m_Offset = Vector3.zero;

	public override sysValueList valueList { get { return m_Manager.valueList; } }
	public GameObject root { get { return m_Root; } }
	
	public override bool isStageAccessory { get { return true; } }

	public override string ToString()
	{
		return "stageacce_" + GetId();
	}


	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_Manager = appStageManager.instance;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param Name="stageId">ステージのID(見ないけど)</param>
	public override bool Initialize(string stageId)
	{
		m_Initialize = true;
		SetPauseProc(sysPauseProc.Peek());

		// Only returned by GetId and ToString; loading uses the fixed accessory path, not this id.
		m_Id = stageId;		// ステージ情報(ステージ名+小道具番号？)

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
		m_Root = gameObject;
		
		return	true;
	}

	public override void Release()
	{
		// Instantiated props are destroyed before the base release runs.
		ClearAccessory();
		base.Release();
	}

	protected override void Update()
	{
		if(isInitialized != true
		|| isPaused == true)
		{
			return;
		}

		// ステートの更新
		m_State.Update();
	}

	/// <summary>
	///  位置の設定はここでやるよ(父の回転はいじらない)
	/// </summary>
	protected override void LateUpdate()
	{
		// Only m_Pos is written and z is forced to 0; m_Offset is not applied here, and rotation
		// and scale are left as set by the parent.
		m_Pos.z = 0.0f;
		m_Transform.localPosition = m_Pos;

	}
	/// <summary>
	/// 小道具データの設定
	/// </summary>
	public void SetAccessory(sysJson accessory)
	{
		// A null or empty array adds nothing; otherwise entries are appended to any already
		// present, so two calls accumulate both sets.
		if(accessory == null || accessory.count == 0)
		{
			return;
		}

		sysJson[] accessorys = accessory.ToArray();
		for(int i = 0; i < accessorys.Length; i++)
		{
			ModelInfo model = new ModelInfo();
			model.id = accessorys[i].GetFieldString("id");
			model.pos = accessorys[i].GetFieldVector3("pos");

			m_Accessorys.Add(model);
		}
	}
	/// <summary>
	/// 小道具データのクリア
	/// </summary>
	public void ClearAccessory()
	{
		// リソースをクリア
		for(int i = 0; i < m_Accessorys.Count; i++)
		{
			ModelInfo accessory = m_Accessorys[i];
			// Entries whose prefab was not found have no model and are skipped.
			if(accessory.model != null)
			{
				Destroy(accessory.model);
				accessory.model = null;
			}
		}
		m_Accessorys.Clear();
	}

	/// <summary>
	/// 表示設定.
	/// </summary>
	/// <param name="sw">true:表示 false:非表示.</param>
	public override void SetDisp(bool sw)
	{
		if(m_Disp != sw)
		{
			// Only records the flag; unlike appStage, no visibility change is made here.
			m_Disp = sw;
		}
	}
	/// <summary>
	/// 表示取得.
	/// </summary>
	public override bool GetDisp() { return m_Disp; }

	public override void SetPos(Vector3 pos)
	{
		m_Pos = pos;
	}
	public override Vector3 GetPos()
	{
		return m_Pos;
	}
	/// <summary>
	/// Returns m_Pos unchanged, with no object layer offset subtracted.
	/// </summary>
	public override Vector3 GetBaseObjectLayerPos()
	{
		return m_Pos;
	}
	public override Vector3 GetPosOffset()
	{
		return m_Pos + m_Offset;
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
	public override Vector3 GetOffset()
	{
		return m_Offset;
	}
	public override void SetupParam()
	{

	}
	/// <summary>
	/// ステージ名取得
	/// </summary>
	public override string GetId() { return m_Id; }
	
	protected override void SetupHit()
	{}
	protected override void SetupModel()
	{}

	public override void ChangeModel(int n, bool effectDisp)
	{}

    //-----------------------------------------------------------------
    #region ステート処理
	protected override void StateIdle_Begin(sysStateMachine state)
	{
	}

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
	/// StateLoad開始。
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// ローダ処理.
		m_LoadRequest = appAsset.loader.LoadBuiltinFile(true, PATH_STAGE_ACCESSORY, null);	// UnityRootPatch型
	}

	protected override void StateSetup_Begin (sysStateMachine state)
	{
		Object prefab = null;
		
		for(int i = 0; i < m_Accessorys.Count; i++)
		{
			ModelInfo accessory = m_Accessorys[i];
			prefab = null;
			// prefab確認
			if(m_LoadRequest != null)
			{
				// Prefabs are looked up as id plus ".prefab"; when m_LoadRequest is null or the
				// lookup fails, the entry keeps a null model.
				prefab = m_LoadRequest.LoadObject<GameObject>(accessory.id + ".prefab");
			}
			// prefab反映
			if(prefab != null)
			{
				accessory.model = Instantiate(prefab) as GameObject;
				accessory.model.name = accessory.id;				
				accessory.model.transform.parent = root.transform;
				// The stored position is local to root, so props move with the stage object.
				accessory.model.transform.localPosition = accessory.pos;
			}
		}
	}

	/// <summary>
	/// ステートセットアップ
	/// </summary>
	protected override void StateSetup(sysStateMachine state)
	{
		// 準備OK
		RequestState("idle");
	}

	protected override void StateSetup_End (sysStateMachine state)
	{
		//---
		// 準備が完了.
		m_Valid = true;
	}
    #endregion

	/// <summary>
	/// 小道具用対象済みデータの管理用
	/// </summary>
	public class ModelInfo
	{
		public string id = null;
		public Vector3 pos = Vector3.zero;
		/// <summary>
		/// Stays null until setup instantiates the prefab, and is reset to null when ClearAccessory
		/// destroys it.
		/// </summary>
		public GameObject model = null;
	}	

	private const string PATH_STAGE_ACCESSORY = "prefabs/stage/accessory";

}
