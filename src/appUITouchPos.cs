/*
 * Create takes a cached instance, places it at the screen position and opens it with a half-second
 * timer. Update counts the timer down with sysTimerManager time; on reaching zero it marks the
 * marker for automatic release and closes it.
 */
using UnityEngine;

/// <summary>
/// Marker shown where the battle screen was tapped; it closes itself after a short time.
/// </summary>
[AddComponentMenu("Scripts/Ui/appUITouchPos")]
public class appUITouchPos : appUI3D
{
	// 表示時間
	private const float DISP_TIME = 0.5f;

	private float m_Timer = 0f;

	public static string key
	{
		get { return "UITouchPos"; }
	}

	public static string loadPath
	{
		get { return "Prefabs/UI/GamePlay/" + key; }
	}

	public bool IsActive
	{
		get { return gameObject.activeSelf; }
	}

	/// <summary>
	/// タッチ位置(スクリーン座標)に表示
	/// </summary>
	public static appUITouchPos Create(Vector2 screenPos)
	{
		if(appUIRootContainer.instance == null)
		{
			return null;
		}
		GameObject obj = appUIRootContainer.instance.GetCacheAlloc(key);
		if(obj == null)
		{
			return null;
		}
		appUITouchPos component = obj.GetComponent<appUITouchPos>();
		if(component != null)
		{
			obj.SetActive(true);
			component.Initialize();
			component.SetScrPos(screenPos);
			component.m_Timer = DISP_TIME;
			component.Open();
		}
		return component;
	}

	void Update()
	{
		if(m_Timer <= 0f)
		{
			return;
		}
		// Closing happens once per display, because the timer then stays at or below zero and the
		// early return stops further work.
		m_Timer -= sysTimerManager.DeltaTime;
		if(m_Timer <= 0f)
		{
			SetAutoRelease();
			Close();
		}
	}
}
