using UnityEngine;

/// <summary>
/// ゲーム管理 (the sysGameManager of this game: sysMonoSingleton&lt;sysGameManager&gt; finds this object)
/// </summary>
[AddComponentMenu("Scripts/Application/appGameManager")]
public class appGameManager : sysGameManager
{
	/// <summary>
	/// アプリバージョン
	/// </summary>
	public const string VERSION = "1.0.0";

	//--------------------------------------------------------------------------------
	//	インスタンス.
	//--------------------------------------------------------------------------------
	private static appGameManager m_AppInstance = null;

	public static new appGameManager instance
	{
		get
		{
			if (m_AppInstance == null)
			{
				m_AppInstance = GameObject.FindObjectOfType(typeof(appGameManager)) as appGameManager;
				if (m_AppInstance == null)
				{
					GameObject obj = sysMonoSingletonUtil.CreateObject(typeof(appGameManager));
					if (obj != null)
					{
						m_AppInstance = obj.GetComponent<appGameManager>();
					}
					if (m_AppInstance == null)
					{
						// No prefab: the manager is built on a bare object.
						if (obj == null)
						{
							obj = new GameObject("appGameManager");
						}
						m_AppInstance = obj.AddComponent<appGameManager>();
					}
					GameObject.DontDestroyOnLoad(m_AppInstance.gameObject);
				}
			}
			return m_AppInstance;
		}
	}

	public static new bool HasInstance()
	{
		return m_AppInstance != null;
	}

	private float m_PauseTime = 0f;		// 中断した時刻
	private bool m_Paused = false;		// 中断中

	/// <summary>
	/// 初期化: アセット管理や各シーンが前提にする常駐物を作る
	/// </summary>
	public override void Initialize()
	{
		if (isInitialized) return;

		base.Initialize();

		GameObject.DontDestroyOnLoad(gameObject);

		// 起動時刻(時計改竄チェック用)
		appNetworkUtil.RegistClientTimeAtBoot();

		// アセット管理 (appAsset.loader は生成済みのインスタンスを読むため先に作る)
		appAsset asset = appAsset.instance;
		if (asset != null)
		{
			asset.Initialize();
		}

		// Interrupt jobs run when the app comes back (the scenes register them)
		sysInterruptManager interrupt = sysMonoSingleton<sysInterruptManager>.instance;

		// 共通データ
		appCommon common = appCommon.instance;
		if (common != null)
		{
			common.Initialize();
		}

		SetSleep(sysGameManager.Sleep.SYSTEM_SETTING);
	}

	/// <summary>
	/// スリープ設定
	/// </summary>
	public override void SetSleep(sysGameManager.Sleep sleep)
	{
		// No device here: the setting is kept only.
		base.SetSleep(sleep);
	}

	/// <summary>
	/// 戦闘中（ソロ）にアプリが中断されたら、その場の中断データを保存する。
	/// アプリがそのまま終了されても、次のタイトルで /quest/resume と再開ウィンドウから続きを始められる
	/// </summary>
	private void SuspendQuest()
	{
		if (sysSceneManager.instance == null || !appCommon.HasInstance()) return;
		appGameScene game = sysSceneManager.instance.current as appGameScene;
		if (game == null || game.viewController == null) return;
		sysViewBase view = game.viewController.GetView("gameMain");
		if (view == null || !view.isMainState) return;
		if (appCommon.instance.battleInfo.isMultiPlay) return;
		appTeam team = appTeamManager.localTeam;
		if (team == null || team.stageSetting == null) return;
		appPlayerPrefs.SetQuest(appStageSetting.Suspend(team.stageSetting));
		appPlayerPrefs.SaveSuspend();
	}

	/// <summary>
	/// アプリの中断/復帰
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			m_Paused = true;
			m_PauseTime = Time.realtimeSinceStartup;
			SuspendQuest();
			return;
		}
		if (!m_Paused) return;
		m_Paused = false;

		appDebugMenu.Log("application resume > slept " + (Time.realtimeSinceStartup - m_PauseTime) + "s");

		// ホームでは日付変更チェックをさせる
		if (sysSceneManager.instance != null)
		{
			appHomeScene home = sysSceneManager.instance.current as appHomeScene;
			if (home != null)
			{
				home.SetSlept();
			}
		}
	}
}
