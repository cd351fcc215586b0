using UnityEngine;

/// <summary>
/// ゲームの MonoBehaviour の基底(初期化状態とポーズ単位を持つ)
/// </summary>
public class sysMonoBehaviour : MonoBehaviour {
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// カメラのパース調整(メインカメラに付ける)
	/// </summary>
	public class CameraPerspectiveEditor : MonoBehaviour {
		// ドリーズーム量
		public float dollyZoom = 0.0f;
	}

	//------------------------------------------------------------------------------------------------------------
	// 初期化済みか
	protected bool m_Initialize = false;

	// ポーズ単位(生成時に一番上の単位を持つ。sysPauseProc)
	protected sysPauseProc m_PauseProc = sysPauseProc.Peek();

	//============================================================================================================
	/// <summary>
	/// 初期化済みか(m_Initialize と同じ)
	/// </summary>
	protected bool m_IsInitialized {
		get { return m_Initialize; }
		set { m_Initialize = value; }
	}

	/// <summary>
	/// ポーズ中か(isPaused と同じ)
	/// </summary>
	protected bool m_IsPaused {
		get { return isPaused; }
	}

	/// <summary>
	/// 初期化済みか
	/// </summary>
	public bool isInitialized {
		get { return m_Initialize; }
	}

	/// <summary>
	/// ポーズ中か(持っているポーズ単位が停止しているか)
	/// </summary>
	public bool isPaused {
		get { return m_PauseProc != null && m_PauseProc.isPaused; }
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 初期化
	/// </summary>
	public virtual void Initialize() {
		m_Initialize = true;
		// 初期化時の一番上のポーズ単位を持ち直す(プールから再利用される物など)
		m_PauseProc = sysPauseProc.Peek();
	}

	/// <summary>
	/// 解放
	/// </summary>
	public virtual void Release() {
		m_Initialize = false;
	}

	/// <summary>
	/// 初期状態に戻す
	/// </summary>
	public virtual void Reset() {
	}

	/// <summary>
	/// シーンが切り替わる直前に呼ばれる
	/// </summary>
	public virtual void OnSceneChange() {
	}

	/// <summary>
	/// ポーズ単位を設定
	/// </summary>
	public void SetPauseProc( sysPauseProc proc ) {
		m_PauseProc = proc;
	}
}
//============================================================================================================
//end.
