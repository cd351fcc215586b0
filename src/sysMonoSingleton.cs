/*
 * Generic lazy singleton for components. The getter first looks for a T in the loaded scenes. Only
 * when none is found does it ask sysMonoSingletonUtil for the most derived type to create, take
 * the T component from it and call Initialize. Initialize also claims the static slot for an
 * object that starts on its own. OnDestroy clears the slot only when the destroyed object is the
 * held one, so destroying a duplicate leaves the reference intact.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour のシングルトン。instance で初めて参照された時に、シーン内の同型(派生を含む)を探し、
/// 無ければ Resources "Singleton/型名" から(無ければ空のオブジェクトとして)生成する。
/// </summary>
public class sysMonoSingleton<T> : sysMonoBehaviour where T : MonoBehaviour {
	//------------------------------------------------------------------------------------------------------------
	protected static T m_Instance = null;

	//============================================================================================================
	/// <summary>
	/// インスタンス(無ければ生成して初期化する)
	/// </summary>
	public static T instance {
		get {
			if ( m_Instance == null ) {
				m_Instance = Object.FindObjectOfType( typeof( T ) ) as T;
				if ( m_Instance == null ) {
					GameObject obj = sysMonoSingletonUtil.CreateObject( sysMonoSingletonUtil.GetCreateType( typeof( T ) ) );
					m_Instance = obj.GetComponent( typeof( T ) ) as T;
					if ( m_Instance == null ) {
						Debug.LogError( "Non component > Singleton/" + typeof( T ).Name );
						return null;
					}
					sysMonoBehaviour mb = m_Instance as sysMonoBehaviour;
					if ( mb != null && !mb.isInitialized ) {
						mb.Initialize();
					}
				} else {
					// An object found in the scene is kept across loads here, but unlike a created
					// one it is not initialized by the getter.
					Object.DontDestroyOnLoad( m_Instance.gameObject );
				}
			}
			return m_Instance;
		}
	}

	/// <summary>
	/// インスタンスが存在するか(生成はしない)
	/// </summary>
	public static bool HasInstance() {
		return m_Instance != null;
	}

	//------------------------------------------------------------------------------------------------------------
	public override void Initialize() {
		base.Initialize();
		if ( m_Instance == null ) {
			// An instance that is already held is kept; a second object initialized later does not
			// replace it.
			m_Instance = this as T;
		}
	}

	/// <summary>
	/// シーン読み込み完了の通知
	/// </summary>
	public virtual void OnSceneLoaded( int level ) {
	}

	// エンジンからのシーン読み込み完了通知
	private void OnLevelWasLoaded( int level ) {
		OnSceneLoaded( level );
	}

	/// <summary>
	/// 毎フレームの更新
	/// </summary>
	protected virtual void Update() {
	}

	protected virtual void OnDestroy() {
		if ( ReferenceEquals( m_Instance, this ) ) {
			m_Instance = null;
		}
	}
}
//============================================================================================================
//end.
