/*
 * A singleton component that survives scene loads and owns one scene manager. The manager is
 * created on first access through the property or in Initialize, whichever comes first. The sleep
 * setting is only stored here.
 */
using UnityEngine;

/// <summary>
/// ゲーム全体の管理(シーンマネージャーを持つ)。アプリ側は appGameManager で継承する。
/// </summary>
[AddComponentMenu( "Scripts/System/Game/sysGameManager" )]
public class sysGameManager : sysMonoSingleton<sysGameManager> {
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 画面スリープの設定
	/// </summary>
	public enum Sleep {
		NEVER_SLEEP,		// スリープしない
		SYSTEM_SETTING,		// 端末の設定に従う
	}

	// シーンマネージャー
	protected sysSceneManager m_SceneManager = null;

	// スリープ設定
	protected Sleep m_Sleep = Sleep.SYSTEM_SETTING;

	//============================================================================================================
	/// <summary>
	/// シーンマネージャー(無ければ生成する)
	/// </summary>
	public sysSceneManager sceneManager {
		get {
			if ( m_SceneManager == null ) {
				m_SceneManager = new sysSceneManager( this );
			}
			return m_SceneManager;
		}
	}

	/// <summary>
	/// 現在のスリープ設定
	/// </summary>
	public Sleep sleep {
		get { return m_Sleep; }
	}

	//------------------------------------------------------------------------------------------------------------
	public override void Initialize() {
		// Returns early once isInitialized is true, so DontDestroyOnLoad and scene manager
		// creation don't run again.
		if ( isInitialized ) {
			return;
		}
		base.Initialize();

		// ゲームマネージャーはシーンを跨いで残る
		DontDestroyOnLoad( gameObject );

		// If sceneManager was read before Initialize, the existing manager is kept rather than
		// replaced.
		if ( m_SceneManager == null ) {
			m_SceneManager = new sysSceneManager( this );
		}
	}

	/// <summary>
	/// 画面スリープの設定
	/// </summary>
	public virtual void SetSleep( Sleep sleep ) {
		// Only records the value; this method changes no device setting.
		m_Sleep = sleep;
	}
}
//============================================================================================================
//end.
