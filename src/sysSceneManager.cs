using System.Collections;
using UnityEngine;

/// <summary>
/// シーンの切り替え管理。ゲームマネージャーが持ち、そのコルーチンで動く。
/// 切り替えでは古いシーンに通知して解放し、Unity のシーンを名前で読み込み、
/// 新しい sysScene を現在のシーンにして Activate() を呼ぶ。
/// </summary>
public class sysSceneManager {
	//------------------------------------------------------------------------------------------------------------
	private static sysSceneManager s_Instance = null;

	// コルーチンを動かすオブジェクト(ゲームマネージャー)
	private MonoBehaviour m_Owner = null;

	// 現在のシーン
	private sysScene m_Current = null;

	// 切り替え中
	private bool m_Changing = false;

	// 最後に要求したシーン名
	private string m_SceneName = string.Empty;

	//============================================================================================================
	/// <summary>
	/// インスタンス(無ければゲームマネージャーを生成して取得する)
	/// </summary>
	public static sysSceneManager instance {
		get {
			if ( s_Instance == null ) {
				sysGameManager gm = sysMonoSingleton<sysGameManager>.instance;
				if ( gm != null ) {
					return gm.sceneManager;
				}
			}
			return s_Instance;
		}
	}

	public static bool HasInstance() {
		return s_Instance != null;
	}

	/// <summary>
	/// 現在のシーン
	/// </summary>
	public sysScene current {
		get {
			if ( m_Current == null ) {
				return null;
			}
			return m_Current;
		}
	}

	/// <summary>
	/// 最後に要求したシーン名
	/// </summary>
	public string sceneName {
		get { return m_SceneName; }
	}

	//------------------------------------------------------------------------------------------------------------
	public sysSceneManager( MonoBehaviour owner ) {
		s_Instance	= this;
		m_Owner		= owner;
		if ( m_Owner != null ) {
			m_Owner.StartCoroutine( Watch() );
		}
	}

	/// <summary>
	/// シーン切り替え中か
	/// </summary>
	public bool IsSceneChange() {
		return m_Changing;
	}

	//------------------------------------------------------------------------------------------------------------
	public void PushScene( string name ) {
		PushScene( name, false );
	}

	/// <summary>
	/// シーンを切り替える(same は同じシーンの読み直し)
	/// </summary>
	public void PushScene( string name, bool same ) {
		ChangeScene( name );
	}

	public void ResetScene( string name ) {
		ResetScene( name, false );
	}

	/// <summary>
	/// シーンを切り替える(積まずに置き換える)
	/// </summary>
	public void ResetScene( string name, bool same ) {
		ChangeScene( name );
	}

	//------------------------------------------------------------------------------------------------------------
	private void ChangeScene( string name ) {
		if ( m_Changing ) {
			Debug.LogWarning( "scene change already running > " + m_SceneName + " / " + name );
			return;
		}
		m_Changing	= true;
		m_SceneName	= name;
		if ( m_Owner != null ) {
			m_Owner.StartCoroutine( Change( name ) );
		}
	}

	private IEnumerator Change( string name ) {
		// 古いシーンに通知して解放
		sysScene old = m_Current;
		if ( old != null ) {
			old.OnSceneChange();
			old.Release();
		}
		m_Current = null;

		// The loads and downloads the old scene left are cancelled (a failed one waits at the head for a cancel or retry)
		// and the change waits until none is in flight; then the loader unloads what is not dontDestroy
		if ( sysAsset.HasInstance() ) {
			while ( !sysAsset.instance.GetLoader().OnSceneChange() | !sysAsset.instance.GetDownloader().OnSceneChange() ) {
				yield return null;
			}
		}

		// Unity のシーンを読み込む(フレームの終わりに入れ替わる)
		Application.LoadLevel( name );

		// 新しいシーンが現れるまで待つ
		while ( true ) {
			yield return null;
			sysScene scene = Object.FindObjectOfType( typeof( sysScene ) ) as sysScene;
			if ( scene != null && !ReferenceEquals( scene, old ) ) {
				SetCurrent( scene );
				break;
			}
		}
		m_Changing = false;
	}

	// 現在のシーンが無ければシーン内から探して有効化する(最初のシーン用)
	private IEnumerator Watch() {
		while ( true ) {
			if ( !m_Changing && m_Current == null ) {
				sysScene scene = Object.FindObjectOfType( typeof( sysScene ) ) as sysScene;
				if ( scene != null ) {
					SetCurrent( scene );
				}
			}
			yield return null;
		}
	}

	private void SetCurrent( sysScene scene ) {
		m_Current = scene;
		// An app scene registers its interrupt jobs (run when the app comes back)
		appScene app = scene as appScene;
		if ( app != null ) {
			app.CreateInterrupt();
		}
		scene.Activate();
	}
}
//============================================================================================================
//end.
