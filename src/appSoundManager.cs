/*
 * Provides the game's sound manager singleton over sysSoundManager. The instance getter finds an
 * existing manager or creates and initializes one. Initialize builds the BGM, SE and voice tables
 * and sets the master volumes.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Game/Sound/appSoundManager")]
public class appSoundManager : sysSoundManager 
{
	protected static new appSoundManager m_Instance = null;
	public static new appSoundManager instance
	{
		get
		{
			if (m_Instance == null)
			{
				// An instance already in the scene is reused as found; only a newly created one
				// gets Initialize called here.
				m_Instance = FindObjectOfType(typeof(appSoundManager)) as appSoundManager;
				if (m_Instance == null)
				{
					GameObject obj = sysMonoSingletonUtil.CreateObject(typeof(appSoundManager));
					if (obj != null)
					{
						m_Instance = obj.GetComponent<appSoundManager>();
						if (m_Instance == null)
						{
							Debug.LogError("Non component > Singleton/appSoundManager");
							Application.Quit();
						}

						m_Instance.Initialize();
					}
				}
			}

			return m_Instance;
		}
	}

	/// <summary>
	/// Checks only the cached field, so unlike instance it never searches for or creates a manager.
	/// </summary>
	public static new bool HasInstance()
	{
		return (m_Instance != null);
	}

	//------------------------------------------------
	//!@brief 初期化
	//------------------------------------------------
	public override void Initialize()
	{
		if (this.isInitialized)
		{
			return;
		}

		base.Initialize();

		// サウンド
		if (m_SourceUsed != null)
		{
			m_SourceUsed.CreateTableBGM();
			m_SourceUsed.CreateTableSE();
			m_SourceUsed.CreateTableVOICE();
		}

		// GUIで指定された値で再設定しておく
		this.SetMasterVolumeBGM(0.4f);
		this.SetMasterVolumeSE(1f);
		this.SetMasterVolumeVOICE(1f);

	}

}
