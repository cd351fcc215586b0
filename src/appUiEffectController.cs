using UnityEngine;

/// <summary>
/// The UI effect controller of the battle and home scenes (Awake sets instance). Its effects
/// are placed under the UI root's 3D anchor when there is one.
/// </summary>
[AddComponentMenu("Scripts/Game/Effect/appUiEffectController")]
public class appUiEffectController : sysEffectController
{
	private static appUiEffectController m_Instance = null;

	public static appUiEffectController instance { get { return m_Instance; } }

	public static new bool HasInstance()
	{
		return m_Instance != null;
	}

	protected override bool isDefaultController { get { return false; } }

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
