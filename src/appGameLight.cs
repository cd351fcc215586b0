using UnityEngine;

/// <summary>
/// ゲーム光源管理
/// </summary>
[AddComponentMenu("Scripts/Game/Light/appGameLight")]
public class appGameLight : sysMonoBehaviour
{
	/** フォグ */								[SerializeField] private bool     m_Fog = false;						// フォグ.
	/** フォグカラー */							[SerializeField] private Color    m_FogColor = Color.white;				// フォグカラー.
	/** フォグモード */							[SerializeField] private FogMode  m_FogMode = FogMode.Linear;			// フォグモード.
	/** フォグ密度 */							[SerializeField] private float    m_FogDensity = 0.01f;					// フォグ密度.
	/** フォグ開始距離 */						[SerializeField] private float    m_FogStart =200.0f;					// フォグ開始距離.
	/** フォグ終了距離 */						[SerializeField] private float    m_FogEnd = 400.0f;					// フォグ終了距離.
	
	/** 環境光 */								[SerializeField] private Color	  m_AmbientLight = Color.white;			// 環境光.

	// プロパティ定義.
	private static appGameLight m_Instance = null;
	
	// プロパティ取得.
	public static appGameLight instance{ get{ return m_Instance; } }

	/// <summary>
	/// 起動時処理
	/// </summary>
	void OnEnable()
	{
		// Enabling a second instance deactivates the previous one, whose OnDisable then finds it
		// is no longer m_Instance and leaves the reference alone.
		if( m_Instance != null ){
			// 破棄
			m_Instance.gameObject.SetActive( false );
		}
		m_Instance = this;
	}

	/// <summary>
	/// 非起動時処理
	/// </summary>
	void OnDisable()
	{
		// Only clear the reference when it still points at this object, so that a newer instance
		// stays registered.
		if( m_Instance == this ){
			// 自身を参照から外す
			m_Instance = null;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected void Awake()
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
	}

	/// <summary>
	/// 終了
	/// </summary>
	public override void Release()
	{
		base.Release ();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	private void Update()
	{
	}

	/// <summary>
	/// Copies every serialized field into the global RenderSettings, which replaces the values of
	/// any other instance or the scene.
	/// </summary>
	private void RefreshRenderParam()
	{
		RenderSettings.fog				= m_Fog;
		RenderSettings.fogColor			= m_FogColor;
		RenderSettings.fogMode			= m_FogMode;
		RenderSettings.fogDensity		= m_FogDensity;
		RenderSettings.fogStartDistance	= m_FogStart;
		RenderSettings.fogEndDistance	= m_FogEnd;

		RenderSettings.ambientLight		= m_AmbientLight;
	}
}
