/*
 * Plays a sound effect once, when an assigned tweener's elapsed time reaches targetTime. The
 * tweener must be set through targetTweener; until then Update does nothing. Send marks the sound
 * as sent and disables the component, so the check stops.
 */
using UnityEngine;

/// <summary>
/// Tween開始から指定時間後にSEを再生
/// </summary>
public class UITweenViewMessage : MonoBehaviour
{
	public string seKey = string.Empty;
	public float  volume = 1.0f;
	public string eventGroup;
	public string eventType;
	public float targetTime = 1.0f; // アニメーション開始からの再生タイミング(秒)
	public sysValueList values = new sysValueList();
	
	UITweener m_TargetTweener;
	bool m_Sended = false;
	
	public UITweener targetTweener { set { m_TargetTweener = value; } }
	
	void Awake()
	{
		m_Sended = false;
		values.Initialize();
	}

	void Update()
	{
		if (m_Sended) return;
		
		if(m_TargetTweener != null)
		{
			// Elapsed time is the tween's progress factor times its duration. For example, a
			// duration of 2 and a factor of 0.6 give 1.2, which meets a targetTime of 1.0.
			float now_time = m_TargetTweener.tweenFactor * m_TargetTweener.duration;
			if( now_time >= targetTime )
			{
				Send();
			}
		}
	}
	
	void Send()
	{
		// The flag and enabled = false together stop further checks in Update.
		m_Sended = true;
		
		// コンポーネントを消す
		enabled = false;
		
		// SE再生
		PlaySound();
	}
	
	public void SetSESetting(string key, float vol)
	{
		seKey = key;
		volume = vol;
	}
	
	public void SetSESetting(string key)
	{
		SetSESetting(key, volume);
	}
	
	void PlaySound()
	{
		if (!string.IsNullOrEmpty(seKey))
		{
			sysMonoSingleton<sysSoundManager>.instance.PlaySE(seKey, volume);
		}
	}

}
