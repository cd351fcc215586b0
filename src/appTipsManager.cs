/*
 * Runs the tips window as a persistent singleton. Instance finds or creates it, and
 * CreateAndActive goes through Activate, which loads the enabled entries for a display type, picks
 * the first index, sets up the close button and starts opening. Update drives OPENING, then OPENED
 * (advancing automatically), then CLOSING and INACTIVE, all on one timer. OnClose, CloseDeactivate
 * and Deactivate start the closing. Show only logs the title of the current entry.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tipsウィンドウ管理 (ロード中やリザルトで出すヒント)
/// The window shows one entry of appTipsParam at a time; opening and closing take OPEN_TIME seconds.
/// A child object "btn_close" takes the click of the close button when ActiveButtonClose is set.
/// </summary>
[AddComponentMenu("Scripts/Ui/appTipsManager")]
public class appTipsManager : MonoBehaviour
{
	/// <summary>
	/// ウィンドウの大きさ
	/// </summary>
	public enum TipsWindowType
	{
		BIG_WINDOW = 0,
		MEDIUM_WINDOW,
	}

	/// <summary>
	/// 表示要求の設定
	/// </summary>
	public class ActivateRequestParam
	{
		public bool ActiveButtonNext = false;	// 次へボタン
		public bool ActiveButtonPrev = false;	// 前へボタン
		public bool ActiveButtonClose = false;	// 閉じるボタン
		public bool ActiveCollider = false;		// 背面の入力を遮る
		public bool IsRandom = false;			// 最初の1件をランダムに選ぶ
		/// <summary>
		/// Auto change takes effect only when more than one entry is loaded.
		/// </summary>
		public bool IsAutoChange = true;		// 一定時間で次へ

		public ActivateRequestParam()
		{
		}
	}

	enum Phase
	{
		INACTIVE,
		OPENING,
		OPENED,
		CLOSING,
	}

	/// <summary>
	/// 閉じるボタン
	/// </summary>
	public class CloseButton : MonoBehaviour
	{
		/// <summary>
		/// Uses HasInstance so a click never creates a new manager through Instance.
		/// </summary>
		void OnClick()
		{
			if (appTipsManager.HasInstance())
			{
				appTipsManager.Instance.OnClose();
			}
		}
	}

	private const float OPEN_TIME = 0.25f;		// 開閉にかかる時間
	private const float CHANGE_TIME = 5.0f;		// 自動で次へ進む間隔

	private static appTipsManager m_Instance = null;

	private Phase m_Phase = Phase.INACTIVE;
	/// <summary>
	/// One timer serves opening, closing and auto change; it is reset on every phase change and
	/// every change of tip.
	/// </summary>
	private float m_Time = 0f;
	private List<appTipsParam.Data> m_Datas = new List<appTipsParam.Data>();
	/// <summary>
	/// Kept in range whenever m_Datas is not empty: it is set in Activate and wrapped with modulo
	/// in ChangePrev and ChangeNext.
	/// </summary>
	private int m_Index = 0;
	private TipsWindowType m_WindowType = TipsWindowType.BIG_WINDOW;
	private ActivateRequestParam m_Param = new ActivateRequestParam();
	private GameObject m_CloseButton = null;

	/// <summary>
	/// インスタンス (無ければ作る)
	/// </summary>
	public static appTipsManager Instance
	{
		get
		{
			// Found in the scene or created the first time; DontDestroyOnLoad is applied in both
			// cases, so it survives scene loads.
			if (m_Instance == null)
			{
				m_Instance = GameObject.FindObjectOfType(typeof(appTipsManager)) as appTipsManager;
				if (m_Instance == null)
				{
					GameObject obj = new GameObject("appTipsManager");
					m_Instance = obj.AddComponent<appTipsManager>();
				}
				GameObject.DontDestroyOnLoad(m_Instance.gameObject);
			}
			return m_Instance;
		}
	}

	/// <summary>
	/// Unlike Instance, this never creates a manager.
	/// </summary>
	public static bool HasInstance()
	{
		return m_Instance != null;
	}

	/// <summary>
	/// 表示していない
	/// </summary>
	public bool IsInactive { get { return m_Phase == Phase.INACTIVE; } }

	/// <summary>
	/// 開ききった
	/// </summary>
	public bool IsOpened { get { return m_Phase == Phase.OPENED; } }

	/// <summary>
	/// 閉じきった
	/// </summary>
	public bool IsClosed { get { return m_Phase == Phase.INACTIVE; } }

	/// <summary>
	/// 表示中のウィンドウ種別
	/// </summary>
	public TipsWindowType windowType { get { return m_WindowType; } }

	/// <summary>
	/// 表示中のTips (無ければ null)
	/// </summary>
	public appTipsParam.Data current
	{
		get
		{
			if (m_Datas.Count == 0) return null;
			return m_Datas[m_Index];
		}
	}

	/// <summary>
	/// 作って表示
	/// </summary>
	public static void CreateAndActive(appTipsParam.DispType dispType, TipsWindowType windowType, ActivateRequestParam param)
	{
		Instance.Activate(dispType, windowType, param);
	}

	/// <summary>
	/// 作って表示 (ダウンロード画面用; isDownloading はダウンロード窓の上に重ねる指定)
	/// </summary>
	public static void CreateAndActive(appTipsParam.DispType dispType, TipsWindowType windowType, ActivateRequestParam param, bool isDownloading)
	{
		Instance.Activate(dispType, windowType, param);
	}

	/// <summary>
	/// 閉じる (インスタンスが無ければ何もしない)
	/// </summary>
	public static void CloseDeactivate()
	{
		if (m_Instance == null) return;
		m_Instance.Deactivate();
	}

	/// <summary>
	/// 前のTips
	/// </summary>
	public void ChangePrev()
	{
		if (m_Datas.Count == 0) return;
		// Adding Count - 1 before the modulo keeps the result non-negative: with 3 entries, index
		// 0 becomes (0 + 2) % 3 = 2.
		m_Index = (m_Index + m_Datas.Count - 1) % m_Datas.Count;
		m_Time = 0f;
		Show();
	}

	/// <summary>
	/// 次のTips
	/// </summary>
	public void ChangeNext()
	{
		if (m_Datas.Count == 0) return;
		// Wraps around: with 3 entries, index 2 becomes 0.
		m_Index = (m_Index + 1) % m_Datas.Count;
		m_Time = 0f;
		Show();
	}

	/// <summary>
	/// 閉じるボタン
	/// </summary>
	public void OnClose()
	{
		// Ignored while closing or inactive, so a click does not restart the close.
		if (m_Phase == Phase.OPENING || m_Phase == Phase.OPENED)
		{
			Deactivate();
		}
	}

	private void Activate(appTipsParam.DispType dispType, TipsWindowType windowType, ActivateRequestParam param)
	{
		m_WindowType = windowType;
		// A null param falls back to the defaults: every button off and auto change on.
		m_Param = param ?? new ActivateRequestParam();

		m_Datas.Clear();
		appTipsParam.Data[] datas = GetDatas(dispType);
		if (datas != null)
		{
			for (int i = 0; i < datas.Length; i++)
			{
				// Null and disabled entries are dropped; if none remain, current is null and Show
				// does nothing, but the window still opens.
				if (datas[i] != null && datas[i].isEnable) m_Datas.Add(datas[i]);
			}
		}
		m_Index = 0;
		if (m_Param.IsRandom && m_Datas.Count > 0)
		{
			// The upper bound is exclusive, so the result is 0 to Count - 1.
			m_Index = UnityEngine.Random.Range(0, m_Datas.Count);
		}

		// The button is created once and reused by later activations.
		if (m_CloseButton == null)
		{
			m_CloseButton = new GameObject("btn_close");
			m_CloseButton.transform.parent = transform;
			m_CloseButton.AddComponent<CloseButton>();
		}
		m_CloseButton.SetActive(m_Param.ActiveButtonClose);

		// Activating again while OPENED keeps the window open and swaps its contents without
		// replaying the opening; from CLOSING it opens again.
		if (m_Phase != Phase.OPENED)
		{
			m_Phase = Phase.OPENING;
		}
		m_Time = 0f;
		Show();
	}

	private void Deactivate()
	{
		// Repeated calls while closing do not restart the close timer.
		if (m_Phase == Phase.INACTIVE || m_Phase == Phase.CLOSING) return;
		m_Phase = Phase.CLOSING;
		m_Time = 0f;
	}

	private static appTipsParam.Data[] GetDatas(appTipsParam.DispType dispType)
	{
		switch (dispType)
		{
		case appTipsParam.DispType.FIRST_DOWNLOAD:	return appTipsParam.firstDownload;
		case appTipsParam.DispType.ADD_DOWNLOAD:	return appTipsParam.addDownload;
		case appTipsParam.DispType.MULTI_WAIT:		return appTipsParam.multiWait;
		case appTipsParam.DispType.GAMEOVER:		return appTipsParam.gameover;
		}
		// Any other display type gives null, which leaves the list empty.
		return null;
	}

	private void Show()
	{
		appTipsParam.Data data = current;
		if (data == null) return;
		appDebugMenu.Log("tips > " + data.GetTitle());
	}

	void Update()
	{
		float delta = Time.deltaTime;
		switch (m_Phase)
		{
		case Phase.OPENING:
			m_Time += delta;
			if (m_Time >= OPEN_TIME)
			{
				m_Phase = Phase.OPENED;
				m_Time = 0f;
			}
			break;

		case Phase.OPENED:
			// With a single entry the timer does not run, so nothing changes.
			if (m_Param.IsAutoChange && m_Datas.Count > 1)
			{
				m_Time += delta;
				if (m_Time >= CHANGE_TIME)
				{
					ChangeNext();
				}
			}
			break;

		case Phase.CLOSING:
			m_Time += delta;
			if (m_Time >= OPEN_TIME)
			{
				m_Phase = Phase.INACTIVE;
				m_Time = 0f;
				// The close button is hidden only once the window is fully closed.
				if (m_CloseButton != null) m_CloseButton.SetActive(false);
			}
			break;
		}
	}

	void OnDestroy()
	{
		// Clears the reference only if this object is the singleton, so destroying a duplicate
		// keeps the live one.
		if (m_Instance == this) m_Instance = null;
	}
}
