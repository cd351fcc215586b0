/*
 * Scene component for the home screen. It loads common assets, sound bundles and the parameter
 * tables, initializes the home character, effect and beginner-support singletons, and pushes the
 * home menu views. After loading, load-post starts the home atlas and optional purchase setup and
 * waits for them. Setup then clears leftover quest values and either returns to title or pushes
 * the home views, and idle follows once that layer opens. SetSlept marks that the app slept, and
 * Update then shows a next-day check view once the screen allows it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ホーム用シーン
/// </summary>
[AddComponentMenu("Scripts/Scene/appHomeScene")]
public class appHomeScene : appScene
{
	/// <summary>
	/// Set by SetSlept and cleared only when the day check passes, so Update retries the check
	/// every frame until it can run.
	/// </summary>
	private bool m_IsSlept = false;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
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

		// Initialize calls these instances with no null check, so each must exist; the camera is
		// set only once all are present.
		if (appHomeCharaManager.instance == null) return false;
		if (appEffectController.instance == null) return false;
		if (appUiEffectController.instance == null) return false;
		if (!appBeginnerSupport.HasInstance()) return false;

		// カメラリセットする
		SettingCamera();

		return true;
	}

	/// <summary>
	/// だーうぁうど
	/// </summary>
	protected override IEnumerator Load()
	{
		// Common data and the sound bundles are awaited one after another. Compared with the base
		// Load, this list adds the achievement, collection and crown tables and has no score
		// table.
		yield return StartCoroutine(appCommon.instance.LoadCommon());

		if (!appSoundManager.instance.IsSeBundle())
		{
			yield return StartCoroutine(appSoundManager.instance.LoadSe());
		}
		if (!appSoundManager.instance.IsVoiceBundle())
		{
			yield return StartCoroutine(appSoundManager.instance.LoadVoice());
		}

		// Each table not yet valid is initialized and its load started without waiting, so the
		// loads overlap; the loop below waits for all of them.
		if (!appMessageParam.isValid)
		{
			appMessageParam.Initialize();
			StartCoroutine(appMessageParam.Load());
		}
		if (!appPlayerParam.isValid)
		{
			appPlayerParam.Initialize();
			StartCoroutine(appPlayerParam.Load());
		}
		if (!appExpParam.isValid)
		{
			appExpParam.Initialize();
			StartCoroutine(appExpParam.Load());
		}
		if (!appRarityParam.isValid)
		{
			appRarityParam.Initialize();
			StartCoroutine(appRarityParam.Load());
		}
		if (!appAbilityParam.isValid)
		{
			appAbilityParam.Initialize();
			StartCoroutine(appAbilityParam.Load());
		}
		if (!appProductParam.isValid)
		{
			appProductParam.Initialize();
			StartCoroutine(appProductParam.Load());
		}
		if (!appBombEffectParam.isValid)
		{
			appBombEffectParam.Initialize();
			StartCoroutine(appBombEffectParam.Load());
		}
		if (!appWeatherParam.isValid)
		{
			appWeatherParam.Initialize();
			StartCoroutine(appWeatherParam.Load());
		}
		if (!appStageParam.isValid)
		{
			appStageParam.Initialize();
			StartCoroutine(appStageParam.Load());
		}
		if (!appCharaParam.isValid)
		{
			appCharaParam.Initialize();
			StartCoroutine(appCharaParam.Load());
		}
		if (!appBossParam.isValid)
		{
			appBossParam.Initialize();
			StartCoroutine(appBossParam.Load());
		}
		if (!appGimmickParam.isValid)
		{
			appGimmickParam.Initialize();
			StartCoroutine(appGimmickParam.Load());
		}
		if (!appItemParam.isValid)
		{
			appItemParam.Initialize();
			StartCoroutine(appItemParam.Load());
		}
		if (!appTipsParam.isValidDownload)
		{
			appTipsParam.InitializeDownload();
			StartCoroutine(appTipsParam.Load());
		}
		if (!appAchievementParam.isValid)
        {
            appAchievementParam.Initialize();
            StartCoroutine(appAchievementParam.Load());
        }
        if (!appCollectionParam.isValid)
        {
            appCollectionParam.Initialize();
            StartCoroutine(appCollectionParam.Load());
        }
        if(!appCrownParam.isValid)
        {
            appCrownParam.Initialize();
            StartCoroutine(appCrownParam.Load());
        }

		// Checks every loaded flag once per frame. Example: if only the crown table is still
		// loading, loaded ends false and the loop yields another frame. A load that never
		// completes keeps this coroutine waiting.
		bool loaded = false;
		do
		{
			loaded = true;
			if (!appMessageParam.isLoaded)
			{
				loaded = false;
			}
			if (!appPlayerParam.isLoaded)
			{
				loaded = false;
			}
			if (!appExpParam.isLoaded)
			{
				loaded = false;
			}
			if (!appRarityParam.isLoaded)
			{
				loaded = false;
			}
			if (!appAbilityParam.isLoaded)
			{
				loaded = false;
			}
			if (!appProductParam.isLoaded)
			{
				loaded = false;
			}
			if (!appBombEffectParam.isLoaded)
			{
				loaded = false;
			}
			if (!appWeatherParam.isLoaded)
			{
				loaded = false;
			}
			if (!appStageParam.isLoaded)
			{
				loaded = false;
			}
			if (!appCharaParam.isLoaded)
			{
				loaded = false;
			}
			if (!appBossParam.isLoaded)
			{
				loaded = false;
			}
			if (!appGimmickParam.isLoaded)
			{
				loaded = false;
			}
			if (!appItemParam.isLoaded)
			{
				loaded = false;
			}
			if (!appTipsParam.isDownloadLoaded)
			{
				loaded = false;
			}
			if (!appAchievementParam.isLoaded)
			{
				loaded = false;
			}
			if (!appCollectionParam.isLoaded)
			{
				loaded = false;
			}
            if (!appCrownParam.isLoaded)
            {
                loaded = false;
            }

            // The yield comes before the loop test, so Load takes at least one more frame even
            // when every table was already loaded.
            yield return null;

		} while (!loaded);
	}

	/// <summary>
	/// スリープ
	/// </summary>
	/// <param name="isPause">スリープ解除か</param>
	private void OnApplicationPause(bool isPause)
	{
		// スリープ解除後
		if (!isPause)
		{
			// カメラ設定を再設定
			SettingCamera();

			// 画面の向きを再設定
			ResetScreenOrientation();
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		// 時間の掛け算
		sysTimerManager.SpeedRate = 1.0f;

		// A home track that is already playing is not restarted.
		if (!appSoundManager.instance.IsPlayBGM("home"))
		{
			appSoundManager.instance.PlayBGM("home");
		}

		appHomeCharaManager.instance.Initialize();
		appEffectController.instance.Initialize();
		appUiEffectController.instance.Initialize();
		appBeginnerSupport.instance.Initialize();

		appUIAtlasContainer.Create();

		Startup();
	}

	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
		// Beginner support and home characters are released first. The effect controllers are
		// released only when an instance exists, and the atlas container is destroyed after the
		// base release.
		appBeginnerSupport.instance.Release();
		appHomeCharaManager.instance.Release();

		if (appUiEffectController.HasInstance()) appUiEffectController.instance.Release();
		if (sysEffectController.HasInstance()) appEffectController.instance.Release();

		base.Release();

		appUIAtlasContainer.Destroy();
	}

	/// <summary>
	/// 更新
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// base.Update runs before this check; the day check waits for initialization.
		if (!isInitialized) {
			return;
		}

		// 日跨ぎチェック
		if (m_IsSlept && CheckOpenCheckDayView()) {
			// 開いているViewがない場合
			if (this.viewController.GetCurrentView<appCheckNextDayView>() == null) {
				// Pushed only when no next-day view is already current, so repeated sleeps do not
				// stack it.
				viewController.Push("checkDay", new appCheckNextDayView("checkday"));
			}

			// Cleared once the check passes, even when a view was already open and nothing was
			// pushed.
			m_IsSlept = false;
		}
	}

	/// <summary>
	/// ステート：アイドル開始
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateIdle_Begin(sysStateMachine state)
	{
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
		// The home atlas load starts here and StateLoadPost waits for it. Purchase setup starts
		// only when the stored money-limit age is nonzero.
		appUIAtlasContainer.instance.AtlasLoad("atlas_home", true);
        if (appPlayerPrefs.GetMoneyLimitAge() != 0)
        {
            appPurchaseController.Instance.Initialize();
        }
    }

    /// <summary>
    /// ステート：ロード後
    /// </summary>
    /// <param name="state">ステート</param>
    protected override void StateLoadPost(sysStateMachine state)
	{
		bool flag = true;

		if (appUIAtlasContainer.instance.IsBusy())
		{
			flag = false;
		}

        // Setup is held back only while the purchase controller is initialized and not yet
        // finished; when it was never initialized, this check passes.
        if(appPurchaseController.Instance.IsInitialized && !appPurchaseController.Instance.IsEnd)
        {
            flag = false;
        }

		if (flag)
		{
			RequestState("setup");
		}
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

		// 必ずリセットするなァ
		// [起動してゲーム中に落としたらリセットされてなかった]ということが？
		appCommon.instance.battleInfo.ClearBackup();

		// クエストはクリアしているので。
		sysValueList valueList = appCommon.instance.valueList;
		// Quest, map, resume and multiplayer fields are reset so that a later game scene starts
		// clean; the game scene's PlayBGM reads quest and resume.
		valueList.SetField("quest", string.Empty);
		valueList.SetField("map", string.Empty);
		valueList.SetField("resume", false);
		valueList.SetField("multi", false);
		valueList.SetField("multi_rec", false);

		// When the day has changed or the stored UUID is invalid, the title scene is pushed
		// instead of the home views.
		if (appPlayerPrefs.IsPassNewDay())
		{
			sysSceneManager.instance.current.PushScene("title", true);
		}
		else if (!appPlayerPrefs.IsValidUuid())
		{
			appDebugMenu.LogError("UUIDが空です");
			sysSceneManager.instance.current.PushScene("title", true);
		}
		else
		{
			// Both views go into one layer under the homeMain key.
			viewController.Push("homeMain", new sysViewBase[]
			{
				new appCommonMenuView("commonInfo"),
				new appHomeMainView("homeMain"),
			});
		}
	}

	/// <summary>
	/// ステート：セットアップ
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateSetup(sysStateMachine state)
	{
		// Idle is requested once the current layer has opened.
		var layer = viewController.GetCurrentLayer();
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
	/// home用の為の設定
	/// </summary>
	public void SettingCamera()
	{
		if (Camera.main != null)
		{
			CameraPerspectiveEditor pCamera = Camera.main.GetComponent<CameraPerspectiveEditor>();
			if (pCamera != null)
			{
				// Dolly zoom grows with the screen scale ratio. A ratio of 1.0 gives 0 and 2.0
				// gives 0.18. Ratios of about 6.56 or more clamp to 1, and ratios below 1 clamp to
				// 0.
				float getScreenRatio = Mathf.Clamp01((UIScreenSizeAdjust.sclRatio - 1.0f) * 0.18f);
				pCamera.dollyZoom = getScreenRatio;
			}
		}
	}

	public void SetSlept()
	{
		// Marks the next-day check for Update, then tells an open invite view to resume.
		m_IsSlept = true;

        if (viewController != null)
        {
            appHomeOtherInviteView view = viewController.GetCurrentView<appHomeOtherInviteView>();
            if (view != null)
            {
                view.SetResume();
            }
        }
	}

	/// <summary>
	/// 日付更新ビューを開くかどうかチェック
	/// </summary>
	private bool CheckOpenCheckDayView()
	{
		// The next-day view waits while a network exchange is running or the purchase system is
		// initialized and busy.
		if (appNetwork.instance.IsConnecting) {
			return false;
		}

		// 課金システム初期化中なら作らない
		if (appPurchaseController.Instance.IsInitialized &&
			appPurchaseController.Instance.IsBusy) {
			return false;
		}

		sysViewLayer layer = viewController.GetCurrentLayer();
		if (layer == null) {
			return false;
		}

		// Only an opened layer without a gacha direction, gacha result or new unit view allows the
		// check; any of these defers it to a later frame.
		if (layer.isOpened) {
			// ホーム-ガチャ方向選択
			appHomeGachaDirectionView gachaDirectionView = layer.GetView<appHomeGachaDirectionView>();
			if (gachaDirectionView != null) {
				return false;
			}

			// ホーム-ガチャ結果
			appHomeGachaResultView gachaResultView = layer.GetView<appHomeGachaResultView>();
			if (gachaResultView != null) {
				return false;
			}

			// ホーム-新しく仲間になるキャラクター
			appNewUnitView newUnitView = layer.GetView<appNewUnitView>();
			if (newUnitView != null) {
				return false;
			}

			return true;
		}

		return false;
	}
}
