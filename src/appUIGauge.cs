using UnityEngine;

/// <summary>
/// 3D位置に追従するライフゲージ (Prefabs/UI/GamePlay/UIGauge)
/// The value is kept as a rate between min and max and shown on the first UISprite or UIProgressBar
/// under it.
/// </summary>
[AddComponentMenu("Scripts/Ui/appUIGauge")]
public class appUIGauge : appUI3D
{
	private float m_Value = 0f;		// 現在値
	private float m_Min = 0f;		// 最小値
	private float m_Max = 1f;		// 最大値
	private UIProgressBar m_Bar = null;
	private UISprite m_Sprite = null;

	public static string key
	{
		get
		{
			return "UIGauge";
		}
	}

	public static string loadPath
	{
		get
		{
			return "Prefabs/UI/GamePlay/" + appUIGauge.key;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_Bar = GetComponentInChildren<UIProgressBar>(true);
		if (m_Bar == null)
		{
			m_Sprite = GameObjectUtil.FindChildComponentAll<UISprite>(gameObject, "Front", true);
		}
	}

	/// <summary>
	/// 割合 (0..1)
	/// </summary>
	public float rate
	{
		get
		{
			if (m_Max <= m_Min) return 0f;
			return Mathf.Clamp01((m_Value - m_Min) / (m_Max - m_Min));
		}
	}

	/// <summary>
	/// 値の初期化して開く
	/// </summary>
	public void InitValue(float value, float min, float max)
	{
		m_Min = min;
		m_Max = max;
		SetValue(value);
		Open();
	}

	/// <summary>
	/// 値の設定
	/// </summary>
	public void SetValue(float value)
	{
		m_Value = value;
		if (m_Bar != null)
		{
			m_Bar.value = rate;
		}
		else if (m_Sprite != null)
		{
			m_Sprite.fillAmount = rate;
		}
	}

	/// <summary>
	/// 閉じて回収させる
	/// </summary>
	public override void Release()
	{
		base.Release();
		ImmediateRelease();
	}

	/// <summary>
	/// キャッシュから作る (無ければ null)
	/// </summary>
	public static appUIGauge Create()
	{
		GameObject cacheAlloc = appUIRootContainer.instance.GetCacheAlloc(appUIGauge.key);
		if (cacheAlloc == null)
		{
			Debug.LogError("ゲームオブジェクトインスタンス化エラー > " + appUIGauge.loadPath);
			return null;
		}
		appUIGauge gauge = cacheAlloc.GetComponent<appUIGauge>();
		if (gauge == null)
		{
			gauge = cacheAlloc.AddComponent<appUIGauge>();
		}
		gauge.Initialize();
		return gauge;
	}
}
