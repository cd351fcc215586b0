using UnityEngine;

/// <summary>
/// The battle and home scenes' 3D effect controller (the scene holds it; Awake sets instance).
/// </summary>
[AddComponentMenu("Scripts/Game/Effect/appEffectController")]
public class appEffectController : sysEffectController
{
	private static appEffectController m_Instance = null;

	public static appEffectController instance { get { return m_Instance; } }

	protected override void Awake()
	{
		base.Awake();
		m_Instance = this;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if(m_Instance == this)
		{
			m_Instance = null;
		}
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	public override void Release()
	{
		base.Release();
	}
}
