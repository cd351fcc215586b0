/*
 * Scene component for battle play. It checks that every battle manager singleton exists,
 * initializes them in a fixed order, and releases them when the scene ends. Once OnStart has
 * confirmed the managers, Initialize calls Startup to enter the state machine. The states run from
 * load-post to setup, where the main battle view is pushed, and then to idle once that view's
 * layer has opened. CacheLoad queues background loads and IsCacheLoaded polls them, so the first
 * must be called before the second. Static helpers forward events to the main view of the current
 * scene, and pause handling adds the real time spent asleep to the multiplayer battle timer.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// ゲーム用シーン
/// </summary>
[AddComponentMenu("Scripts/Scene/appGameScene")]
public class appGameScene : appScene
{
	/// <summary>
	/// Real time, taken from Time.realtimeSinceStartup, recorded when the app pauses and read back
	/// on resume to measure the sleep. It is held as an ObscuredFloat from the anti-cheat library.
	/// </summary>
	private ObscuredFloat m_SleepTime;

	/// <summary>
	/// スリープ
	/// </summary>
	/// <param name="pauseStatus">スリープ解除か</param>
	private void OnApplicationPause(bool pauseStatus)
	{
		// Unity passes true when the app goes to the background and false when it comes back.
		if (pauseStatus)
		{
			m_SleepTime = Time.realtimeSinceStartup;
		}
		else
		{
			if (appCommon.HasInstance())
			{
				appGameParam.BattleInfo info = appCommon.instance.battleInfo;
				// Only multiplayer battles get the sleep time added; single-player battles skip
				// it.
				if (info.isMultiPlay)
				{
					sysViewBase viewBase = viewController.GetView("gameMain");
					// Time is added only while the gameMain view exists and reports its main
					// state; otherwise the sleep is ignored.
					if (viewBase != null && viewBase.isMainState)
					{
						// Example: paused at 100.0 s and resumed at 112.5 s gives elaps 12.5, so
						// the battle timer advances by 12.5 s.
						float elaps = Time.realtimeSinceStartup - m_SleepTime;
						info.timer += elaps;
						appDebugMenu.Log("sleep elaps > " + elaps);
					}
				}
			}

			// Orientation is reset on every resume, whether or not time was added.
			ResetScreenOrientation();
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Load proc.
	/// </summary>
	protected override IEnumerator LoadPost()
	{
		// Projectile parameters load only when not already valid, and the coroutine waits for that
		// load to finish.
		if (!appProjectileParam.isValid)
		{
			appProjectileParam.Initialize();
			yield return StartCoroutine(appProjectileParam.Load());
		}
	}

	/// <summary>
	/// Opn start.
	/// </summary>
	protected override bool OnStart()
	{
		if (!base.OnStart())
		{
			return false;
		}

		// Initialize calls each of these instances with no null check, so a missing one stops the
		// start here instead.
		if (appCameraOperator.instance == null) return false;
		if (appStageManager.instance == null) return false;
		if (appCharaManager.instance == null) return false;
		if (appGimmickManager.instance == null) return false;
		if (appProjectileManager.instance == null) return false;
		if (appEffectController.instance == null) return false;
		if (appUiEffectController.instance == null) return false;
		if (appItemController.instance == null) return false;
		if (appTeamManager.instance == null) return false;
		if (appBattleEvent.instance == null) return false;
		if (appAttackController.instance == null) return false;

		return true;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		appObjectLayer.Create();

		appCameraOperator.instance.Initialize();
		appStageManager.instance.Initialize();
		appCharaManager.instance.Initialize();
		appGimmickManager.instance.Initialize();
		appProjectileManager.instance.Initialize();
		appEffectController.instance.Initialize();
		appUiEffectController.instance.Initialize();
		appItemController.instance.Initialize();
		appTeamManager.instance.Initialize();
		// The battle event takes the player list, so the team manager must be initialized before
		// it.
		appBattleEvent.instance.Initialize(appTeamManager.instance.GetPlayers());
		appAttackController.instance.Initialize();

		// フラッシュ画面
		sysFlash.Initialize();

		appUIAtlasContainer.Create();

		// Battle info is reset for the new battle and cleared again in Release.
		appCommon.instance.battleInfo.Initialize();

		sysMonoSingleton<sysSecurityLog>.instance.Initialize();

		// Startup comes last, after every manager and container is ready.
		Startup();
	}

	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
		// カメラ
		appCameraOperator.instance.Release();

		appObjectLayer.Destroy();

		appTeamManager.instance.Release();
		appBattleEvent.instance.Release();
		appAttackController.instance.Release();

		appStageManager.instance.Release();
		appGimmickManager.instance.Release();
		appCharaManager.instance.Release();
		appProjectileManager.instance.Release();

		// Unlike the managers above, these three are released only when an instance exists.
		if (appItemController.HasInstance())
		{
			appItemController.instance.Release();
		}
		if (appUiEffectController.HasInstance())
		{
			appUiEffectController.instance.Release();
		}
		if (sysEffectController.HasInstance())
		{
			appEffectController.instance.Release();
		}

		// The base release runs after the managers are released and before the atlas container and
		// battle info are cleared.
		base.Release();

		appUIAtlasContainer.Destroy();

		appCommon.instance.battleInfo.Clear();
	}

	/// <summary>
	/// 更新
	/// </summary>
	protected override void Update()
	{
		// base.Update runs even before initialization; only the flash update waits for
		// isInitialized.
		base.Update();

		if (!isInitialized)
		{
			return;
		}

		sysFlash.Update();
	}

	/// <summary>
	/// BGM再生
	/// </summary>
	public void PlayBGM()
	{
		// The default key stays when no quest, no stage data or an empty key is found.
		string bgmKey = "battle01";
		// ▼：クエストからBGMを取れるように動的に変更
		appStageParam.QuestData questData = null;
		// On resume the quest is looked up by the saved map id. If that finds nothing, or on a
		// fresh start, the quest field of the shared value list is used instead.
		if (appCommon.instance.valueList.GetFieldBool("resume"))
		{
			uint mapID = appPlayerPrefs.resumeData.map_id;
			questData = appStageParam.GetQuestDataFromMapId(mapID.ToString());
		}
		if (questData == null)
		{
			questData = appStageParam.GetQuestData(appCommon.instance.valueList.GetFieldString("quest"));
		}
		if (questData != null)
		{
			appStageParam.Data sparseData = questData.GetData();
			if (sparseData != null)
			{
				string key = sparseData.GetBgmKey();
				if (!string.IsNullOrEmpty(key))
				{
					bgmKey = key;
				}
			}
		}
		appSoundManager.instance.PlayBGM(bgmKey);
	}

	protected override void OnCheat()
	{
		sysMonoSingleton<sysSecurityLog>.instance.AddCheat();
	}

	/// <summary>
	/// キャッシュロード
	/// </summary>
	public void CacheLoad()
	{
		// In safe mode the projectile cache task is not queued at all.
		if (!appPlayerPrefs.GetSafeMode())
		{
			appCommon.instance.task.Add(
				"proj_cache",
				appProjectileManager.instance.CacheLoad()
			);
		}

		appCommon.instance.task.Add(
			"ui_cache",
			appUIRootContainer.instance.CacheLoad()
		);

		appUIAtlasContainer.instance.AtlasLoad("atlas_ingame", true);
		appUIAtlasContainer.instance.AtlasLoadBuiltin("atlas_item");
		// The fixed suffix makes the word atlas name atlas_word_ja.
		string wordSuffix = "_ja";
		appUIAtlasContainer.instance.AtlasLoad("atlas_word" + wordSuffix, true);
		appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);
	}

	/// <summary>
	/// キャッシュロード完了しているか
	/// </summary>
	/// <returns>キャッシュがロード完了したか</returns>
	public bool IsCacheLoaded()
	{
		// True only when neither cache task is still running and the atlas container is not busy.
		bool flag = true;

		if (appCommon.instance.task.IsRoutine("proj_cache"))
		{
			flag = false;
		}
		if (appCommon.instance.task.IsRoutine("ui_cache"))
		{
			flag = false;
		}
		if (appUIAtlasContainer.instance.IsBusy())
		{
			flag = false;
		}

		return flag;
	}

	/// <summary>
	/// ステート：アイドル開始
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateIdle_Begin(sysStateMachine state)
	{
		// View events run while the scene is idle; StateIdle_End pauses them again.
		viewController.eventPause = false;
	}

	/// <summary>
	/// ステート：アイドル
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateIdle(sysStateMachine state)
	{
	}

	/// <summary>
	/// ステート：アイドル終了
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateIdle_End(sysStateMachine state)
	{
		viewController.eventPause = true;
	}

	/// <summary>
	/// ステート：ロード後開始
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateLoadPost_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// ステート：ロード後
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateLoadPost(sysStateMachine state)
	{
		// No waiting happens in load-post here; setup is requested right away.
		RequestState("setup");
	}

	/// <summary>
	/// ステート：ロード後終了
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateLoadPost_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// ステート：セットアップ開始
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateSetup_Begin(sysStateMachine state)
	{
		base.StateSetup_Begin(state);

		// With a Photon manager instance present, appGameMultiView is pushed, otherwise
		// appGameMainView. Both go under the gameMain key that the static helpers below look up.
		if (!appPhotonManager.HasInstance())
		{
			viewController.Push("gameMain", new appGameMainView("gameMain"));
		}
		else
		{
			viewController.Push("gameMain", new appGameMultiView("gameMain"));
		}
	}

	/// <summary>
	/// ステート：セットアップ
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateSetup(sysStateMachine state)
	{
		// Polled each frame during setup, and idle is requested only once the top layer has
		// finished opening.
		var layer = viewController.GetLayerTop();
		if (layer != null && layer.isOpened)
		{
			RequestState("idle");
		}
	}

	/// <summary>
	/// ステート：セットアップ終了
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateSetup_End(sysStateMachine state)
	{
		base.StateSetup_End(state);
	}

	/// <summary>
	/// Returns false when the current scene is not a game scene or its gameMain view is not an
	/// appGameMainView; otherwise the view decides.
	/// </summary>
	public static bool IsStateContinue()
	{
		appGameScene scene = sysSceneManager.instance.current as appGameScene;
		if (scene != null)
		{
			sysViewLayer layer = scene.viewController.GetLayer("gameMain");
			if (layer != null)
			{
				appGameMainView view = layer.GetView("gameMain") as appGameMainView;
				if (view != null)
				{
					return view.IsGameContinue();
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Wraps isLocal in a message for the view's boss handler and does nothing when the view cannot
	/// be found.
	/// </summary>
	public static void OnBossAppear(bool isLocal)
	{
		appGameScene scene = sysSceneManager.instance.current as appGameScene;
		if (scene != null)
		{
			sysViewLayer layer = scene.viewController.GetLayer("gameMain");
			if (layer != null)
			{
				appGameMainView view = layer.GetView("gameMain") as appGameMainView;
				if (view != null)
				{
					var message = new sysEventController.Message(null);
					message.valueList.SetField("isLocal", isLocal);
					view.OnBossAppear(message);
				}
			}
		}
	}

	/// <summary>
	/// Forwards to the main view with a null message and does nothing when the view cannot be
	/// found.
	/// </summary>
	public static void OnWaveMoveEnd_BossNone()
	{
		appGameScene scene = sysSceneManager.instance.current as appGameScene;
		if (scene != null)
		{
			sysViewLayer layer = scene.viewController.GetLayer("gameMain");
			if (layer != null)
			{
				appGameMainView view = layer.GetView("gameMain") as appGameMainView;
				if (view != null)
				{
					view.OnWaveMoveEnd_BossNone(null);
				}
			}
		}
	}

	/// <summary>
	/// Walks only the direct children of this object and calls SetActive only on those whose own
	/// flag differs from isActive.
	/// </summary>
	public void SetActiveOnChildren(bool isActive)
	{
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			if (child != null)
			{
				if (child.gameObject.activeSelf != isActive)
				{
					child.gameObject.SetActive(isActive);
				}
			}
		}
	}
}
