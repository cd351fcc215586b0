using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

/////////////////////////////////////////////////////////////////////////////////////
//
//  エフェクトを管理
//
/////////////////////////////////////////////////////////////////////////////////////
[AddComponentMenu("Scripts/Object/Projectile/appProjectileManager")]
public class appProjectileManager : sysMonoBehaviour
{
	private const string PROJECTILE_PATH = "FilesBuiltin/Prefabs/projectile/projectile_";

	[SerializeField]
	private sysValueList	m_ValueList = new sysValueList();
	private Transform		m_CacheTrans = null;

	private List<GameObject>	m_ObjectList = null;

	private Transform	m_CachePrefabRoot = null;
#region Field
	// インスタンス.
	private static appProjectileManager m_Instance = null;
#endregion Field
#region Accessor
	/// <summary>
	/// 値リスト.
	/// </summary>
	public sysValueList valueList { get { return m_ValueList; } }
	/// <summary>
	/// 有効か.
	/// </summary>
	public bool isValid { get { return true; } }
	/// <summary>
	/// インスタンス.
	/// </summary>
	public static appProjectileManager instance { get { return m_Instance; } }
#endregion Accessor

	/// <summary>
	/// アウェイク.
	/// </summary>
	private void Awake()
	{
		// インスタンスを設定.
		m_Instance = this;
		m_CacheTrans = transform;
		GameObject cache = new GameObject("cache");
		if(cache != null)
		{
			m_CachePrefabRoot = cache.transform;
			m_CachePrefabRoot.parent = m_CacheTrans;
		}
		// 相対位置初期化
		m_RelativeScrPos = Vector2.zero;
		Vector2 base_size = UIScreenSizeAdjust.baseScreenSize;

		if (base_size.x > 0) {
			m_RelativeScrPos.x = 640f * Screen.width / base_size.x;
		}
		if (base_size.y > 0) {
			m_RelativeScrPos.y = (720f * Screen.height / base_size.y) - (UIScreenSizeAdjust.cutVerticalHalf);
		}

	}

	/// <summary>
	/// 初期化
	/// </summary>
	public bool Initialize()
	{
		//	親クラスの処理
		base.Initialize();
		m_ObjectList = new List<GameObject>();
		appProjectile.ResetStatic();
		return		true;
	}

	/// <summary>リリース。</summary>
	public override void Release()
	{
		// オブジェクト削除.
		if( m_ObjectList != null ){
			for( int i = 0; i < m_ObjectList.Count; ++ i ){
				if( m_ObjectList[i] != null ){
					appProjectile projectile = m_ObjectList[i].GetComponent<appProjectile>();
					if(projectile != null){
						projectile.Release();
					}
					Destroy( m_ObjectList[i] );
				}
			}
			m_ObjectList.Clear();
			m_ObjectList = null;
		}
		m_LoadCaches.Clear();

		// 親クラスの処理.
		base.Release();
	}

	// 更新.
	public void Update()
	{
		if( isInitialized == false ){
			return;
		}

		if(IsIgnoreFollow() == false && IsUpdateWorldPos()){
			UpdateWorldBasePos();
		}

		// エフェクトListから外す.
		Transform tr = ( gameObject.transform );
		int chCnt = tr.childCount;
		for( int i = 0; i < chCnt; i ++ ){
			GameObject go = tr.GetChild(i).gameObject;
			appProjectile effComp = go.GetComponent<appProjectile>();
			if(effComp != null && effComp.IsDead() == true) {
				effComp.Release();
				m_ObjectList.Remove( go );
				Destroy( go );
			}
		}

		// キャッシュを更新.
		UpdateCache();
	}

	// 音量を設定.
	private static float s_VolumeRate = 1.0f;	
	public static float volumeRate { get { return s_VolumeRate; } }
	public void SetVolumeRate(float rate)
	{
		bool change = (s_VolumeRate != rate);
		s_VolumeRate = rate;
		if(change == true)
		{
			for( int i = 0, max = m_ObjectList.Count; i < max; i ++ )
			{
				if(m_ObjectList[i] != null)
				{
					appProjectile effComp = m_ObjectList[i].GetComponent<appProjectile>();
					if(effComp != null)
					{
						effComp.ChangeVolumeRate();
					}
				}
			}
		}
	}
#region 座標補正
	private float m_TmpOffsetPosY = 0f;
	public float tmpOffsetPosY { get { return m_TmpOffsetPosY; } }
	public void RegistCameraPos()
	{
		UpdateWorldBasePos();
	}

	/// <summary>
	/// ワールド座標系での基準。Yの値だけ使う想定。
	/// VSCameraでガイドラインに合うように補正する彼是は一通り終ってる前提。
	/// 端末ごとのサイズが未対応
	/// </summary>
	private void UpdateWorldBasePos()
	{
		// メインカメラが怪しいので更新
		if(m_CacheCam == null)
		{
			m_CacheCam = Camera.main;
		}
		if(m_FollowCam == null)
		{
			m_FollowCam = appCameraOperator.instance.GetCamera() as appGameCameraFollow;
		}
		Vector3 screenPos = Vector3.zero;// WorldPos
		Vector3 cameraScreenPos = new Vector3( m_RelativeScrPos.x,
											   m_RelativeScrPos.y,
											   -m_CacheCam.transform.position.z);	// 距離は単位をウインドウ高さピクセルを利用して、カメラのワールドposから抜く
		screenPos = m_CacheCam.ScreenToWorldPoint( cameraScreenPos );
		Transform camTr = m_CacheCam.transform;
		m_TmpOffsetPosY = (screenPos.y - camTr.position.y); // カメラ位置を相対的に
	}
	// ワールド更新を行う場合
	private bool IsUpdateWorldPos()
	{
		// メインカメラが怪しいので更新
		if(m_CacheCam == null)
		{
			m_CacheCam = Camera.main;
		}
		if(m_FollowCam == null && appCameraOperator.instance != null)
		{
			m_FollowCam = appCameraOperator.instance.GetCamera() as appGameCameraFollow;
		}
		if(m_CacheCam != null && m_FollowCam != null)
		{
			if(appCameraOperator.instance != null)
			{	// 演出カメラ系のチェック
				if(appCameraOperator.instance.isInterp == true)
				{
					return false;
				}
				sysCameraBase camera = appCameraOperator.instance.GetCamera();
				if(camera != null && camera is appGameCameraFollow == false )
				{
					return false;
				}
				if(appCameraOperator.instance.isLensShiftLocked == false)
				{	// カメラレンズがロックされていないなら常時更新
					return true;
				}
			}				
			return m_CacheCam.transform.position.z != m_FollowCam.GetZoom();
		}
		return false;
	}

	/// <summary>
	/// Follow外されているチェック。
	/// </summary>
	public bool IsIgnoreFollow()
	{
		// メインカメラが怪しいので更新
		if(m_CacheCam == null)
		{
			m_CacheCam = Camera.main;
		}
		if(m_FollowCam == null && appCameraOperator.instance != null)
		{
			m_FollowCam = appCameraOperator.instance.GetCamera() as appGameCameraFollow;
		}
		if(m_CacheCam != null && m_FollowCam != null && appCameraOperator.instance != null)
		{
			// 演出カメラ系のチェック
			sysCameraBase camera = appCameraOperator.instance.GetCamera();
			if(camera != null && camera is appGameCameraFollow == false )
			{
				return true;
			}
		}
		return false;
	}

	#endregion
	/// <summary>
	/// エフェクト設定.
	/// </summary>
	public appProjectile CreateProjectile(
		appObjectLayer objectLayer,
		appObject owner,
		Vector3 pos_offset, Vector3 target, long projectileId)
	{
		if(!appProjectileParam.CheckValidId(projectileId))
		{
			return null;
		}
		appProjectile projectile = _CreateCommon(projectileId);
		if(projectile != null){
			projectile.Initialize(objectLayer, owner != null ? owner.elementBase : null, pos_offset, target, appProjectileParam.datas[projectileId]);
		}
		return projectile;
	}

	/// <summary>
	/// エフェクト設定.
	/// ターゲット味方指定型.
	/// </summary>
	public appProjectile CreateProjectileTargetAlly(
		appObjectLayer objectLayer,
		appObjectElement ownerElement,
		Vector3 pos_offset, Vector3 target, long projectileId)
	{
		if(!appProjectileParam.CheckValidId(projectileId))
		{
			return null;
		}
		appProjectile projectile = _CreateCommon(projectileId);
		if(projectile != null){
			projectile.InitializeTargetAlly(objectLayer, ownerElement, pos_offset, target, appProjectileParam.datas[projectileId]);
		}
		return projectile;	
	}

	/// <summary>
	/// エフェクト設定.
	/// ターゲット敵指定型.
	/// </summary>
	public appProjectile CreateProjectileTargetEnemy(
		appObjectLayer objectLayer,
		appObjectElement ownerElement,
		Vector3 pos_offset, Vector3 target, long projectileId)
	{
		if(!appProjectileParam.CheckValidId(projectileId))
		{
			return null;
		}
		appProjectile projectile = _CreateCommon(projectileId);
		if(projectile != null){
			projectile.InitializeTargetEnemy(objectLayer, ownerElement, pos_offset, target, appProjectileParam.datas[projectileId]);
		}
		return projectile;
	}

	/// <summary>
	/// Noオーナー型プロジェクタイル
	/// </summary>
	public appProjectile CreateProjectileNoOwner(
		appObjectLayer objectLayer, appObjectElement elmForCond,
		Vector3 pos_offset, Vector3 target, long projectileId)
	{
		if(!appProjectileParam.CheckValidId(projectileId))
		{
			return null;
		}
		appProjectile projectile = _CreateCommon(projectileId);
		if(projectile != null){
			projectile.Initialize(objectLayer, null, elmForCond, pos_offset, target, appProjectileParam.datas[projectileId]);
		}
		return		projectile;

	}
	
	/// <summary>
	/// 生成共通
	/// </summary>
	private appProjectile _CreateCommon(long projectileId)
	{
		GameObject gObj = new GameObject(projectileId.ToString());
		if(gObj == null){
			return		null;
		}
		m_ObjectList.Add( gObj );
		
		gObj.transform.parent = m_CacheTrans;

		return gObj.AddComponent<appProjectile>();
	}


	/// <summary>キャッシュ更新。</summary>
	public void UpdateCache()
	{
		foreach (KeyValuePair<string, appProjectileManager.CacheInfo> kv in m_Caches)
		{
			appProjectileManager.CacheInfo c = kv.Value;
			if (c != null)
			{
				for (int i = 0; i < c.used.Count; i++)
				{
					GameObject model = c.used[i];
					if ((model == null) || !model.activeSelf)
					{
						c.used.RemoveAt(i);
						c.empty.Add(model);
					}
				}
			}
		}
	}

	private class CacheInfo
	{
		public string		name = string.Empty;
		public List<GameObject>	empty = new List<GameObject>();
		public List<GameObject>	used = new List<GameObject>();

		public CacheInfo(string _name)
		{
			name = _name;
		}

		/// <summary>初期化。</summary>
		public void Initialize()
		{
			// 使用予備リストのキャラモデルを非表示に.
			for (int i = 0; i < empty.Count; i++)
				empty[i].SetActive(false);
		}

		/// <summary>使用済み追加。</summary>
		public void AddUsed(GameObject model)
		{
			if (model == null) return;
			model.SetActive(true);
			used.Add(model);
		}

		/// <summary>予備から確保。</summary>
		public GameObject Alloc()
		{
			GameObject model = null;
			if (empty.Count > 0)
			{
				model = empty[0];
				empty.RemoveAt(0);

				while (model == null)
				{
					if (empty.Count == 0) return null;
					model = empty[0];
					empty.RemoveAt(0);
				}

				model.SetActive(true);
				used.Add(model);
				return model;
			}
			return model;
		}
	}

	// コンテンツ用の読み込まれたキャッシュの初期化
	public IEnumerator CacheLoad()
	{
		string[] cache_tbl = {
			"arrow",
			"arrowR",
		};

		ResourceRequest req = null;
		int i = 0;
		int max = cache_tbl.GetLength(0);

		for(; i < max; i ++)
		{
			string key = cache_tbl[i];
			string path = PROJECTILE_PATH + key;
			req = Resources.LoadAsync( path );
			if(req != null)
			{
				while(req.isDone == false)
				{
					yield return null;
				}
				m_LoadCaches.Add(key, req.asset);
			}
		}
	}

	/// <summary>キャッシュの取得(builtinから取)</summary>
	public GameObject GetCache(string key)
	{
		Object obj = null;
		if(m_LoadCaches.ContainsKey(key))
		{	// Cacheされているモデルがあったらそれを使う(必要ならロード待つ)
			obj = m_LoadCaches[key];
		}
		else if(obj == null)
		{
			obj = Resources.Load(PROJECTILE_PATH + key);
			if(obj != null)
			{
				m_LoadCaches.Add(key, obj); //適当に放り込んでおくことにする
			}
		}
		if(obj != null)
		{
			GameObject model = Instantiate(obj) as GameObject;
			if(model != null)
			{
				model.name = "projectile_" + key;
			}
			return model;
		}
		return null;
	}
	public GameObject GetCacheAlloc(string key)
	{
		CacheInfo cache = null;

		if (m_Caches.ContainsKey(key))
		{
			// リストが存在したらそこから継続確保.
			cache = m_Caches[key];
		}
		else
		{
			// 存在しない場合は新規にリストを作る.
			cache = new CacheInfo(key);
			m_Caches.Add(key, cache);
		}

		if(cache != null)
		{
			GameObject model1 = cache.Alloc();
			if (model1 != null)
			{
				return model1;
			}
			// キャラモデルを読み込んで追加.
			GameObject model2 = GetCache(key);
			if(model2 != null)
			{
				cache.AddUsed(model2);
				return model2;
			}
		}
		return null;
	}

	/// <summary>キャッシュの解放</summary>
	public void ReleaseCache(GameObject gobj)
	{
		if(gobj != null)
		{
			gobj.transform.parent = m_CachePrefabRoot;
			gobj.SetActive(false);
		}
	}

	// キャッシュ
	private Dictionary<string, CacheInfo> m_Caches = new Dictionary<string, CacheInfo>();
	private Dictionary<string, Object> m_LoadCaches = new Dictionary<string, Object>();
	
	// カメラ.
	private Camera m_CacheCam = null;
	private Vector2 m_RelativeScrPos = Vector2.zero;	// ウインドウズ約定を頂点化した画面上の座標。

	private appGameCameraFollow m_FollowCam = null;
}
