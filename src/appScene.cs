/*
 * Base scene component shared by the app's scenes, built on sysScene. Preparation sets up the game
 * manager, player prefs and the built-in message, tips and common tables. Load then brings in
 * common assets, sound bundles and the downloaded parameter tables. Initialize starts the cheat
 * detectors with OnCheat as their callback. The state handlers run from load-post to setup to idle
 * and close the loading screen and tips between setup and idle. On a scene change a loading
 * window, and tips when requested, is opened, and the change is held until they have opened.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// オリジナルシーン
/// </summary>
[AddComponentMenu("Scripts/Game/appScene")]
public class appScene : sysScene {

	public GameObject lightRoot;

	/// <summary>
	/// Is map edit view.
	/// </summary>
	public static bool isMapEditView
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// シーン切り替え通知
	/// </summary>
	public override void OnSceneChange()
	{
		base.OnSceneChange();
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// だーうぁうど
	/// </summary>
	protected override IEnumerator Preparation()
	{
		// Initialize runs only when no game manager instance exists yet.
		if (!appGameManager.HasInstance())
		{
			appGameManager.instance.Initialize();
		}
		yield return null;

		appPlayerPrefs.Initialize();

		// Unlike the tables in Load, these tables are awaited one at a time, and each is loaded
		// only when not already valid.
		if (!appLocalMessageParam.isValid)
		{
			appLocalMessageParam.Initialize();
			yield return StartCoroutine(appLocalMessageParam.Load());
		}
		if (!appTipsParam.isValidBuiltin)
		{
			appTipsParam.InitializeBuiltin();
			yield return StartCoroutine(appTipsParam.LoadBuiltin());
		}

		if (!appCommonParam.isValid)
		{
			appCommonParam.Initialize();
			yield return StartCoroutine(appCommonParam.Load());
		}

		System.GC.Collect();

		m_SceneManager = sysMonoSingleton<sysGameManager>.instance.sceneManager;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected override IEnumerator Load()
	{
		// Common data and the sound bundles are awaited in order; the tables below then start
		// together.
		yield return StartCoroutine(appCommon.instance.LoadCommon());

		if (!appSoundManager.instance.IsSeBundle())
		{
			yield return StartCoroutine(appSoundManager.instance.LoadSe());
		}
		if (!appSoundManager.instance.IsVoiceBundle())
		{
			yield return StartCoroutine(appSoundManager.instance.LoadVoice());
		}

		// A table already valid from an earlier scene is not reloaded, and its loaded flag is what
		// the loop below checks.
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
		if (!appScoreParam.isValid)
		{
			appScoreParam.Initialize();
			StartCoroutine(appScoreParam.Load());
		}

		// Polls all fifteen loaded flags each frame. The yield comes before the loop test, so at
		// least one extra frame always passes.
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
			if (!appScoreParam.isLoaded)
			{
				loaded = false;
			}

			yield return null;

		} while (!loaded);
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		// チート検出作成
		sysMonoSingleton<sysCheatChecker>.instance.StartDetection(OnCheat);
		// Both detectors report to OnCheat, which the game scene overrides to log the cheat
		// instead.
		CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector.StartDetection(OnCheat);
	}

	/// <summary>
	/// 更新
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// The atlas container is updated each frame only when one exists.
		if (appUIAtlasContainer.HasInstance())
		{
			appUIAtlasContainer.instance.Update();
		}
	}

	/// <summary>
	/// フェードイン
	/// </summary>
	public void FadeIn()
	{
		if (NGUILoading.HasInstance())
		{
			// The loading window is destroyed only after its close event fires; the tips window is
			// closed separately.
			NGUIWindowBase windowBase = NGUILoading.instance.Disactivate();
			if (windowBase != null)
			{
				windowBase.AddEvent(NGUIWindowBase.EVENT_CLOSED, (desc) =>
				{
					NGUILoading.Destroy();
				});
			}
		}
		if (appTipsManager.HasInstance())
		{
			appTipsManager.CloseDeactivate();
		}
	}

	/// <summary>
	/// Pauses everything and shows an error window with only an OK button. Closing it returns to
	/// the title scene, destroys the window and lifts the pause.
	/// </summary>
	protected virtual void OnCheat()
	{
		// ポーズかける(通信中はpauseされない)
		sysPauseProc.PauseAll(true);

		NGUIWindowBase windowBase = appSystemWindow.Create(
			appSystemWindow.TYPE.HAVE_OK
		);
		if (windowBase != null)
		{
			windowBase.valueList.AddField("button", 0);
			windowBase.valueList.SetField("Title", "エラー");
			windowBase.valueList.SetField("Msg", "不正なメモリ改竄を検出しました");

			// 選択したらタイトルに戻る
			windowBase.AddEvent(NGUIWindowBase.EVENT_CLOSED, (desc) =>
			{
				sysSceneManager.instance.current.PushScene("title");
				appSystemWindow.Destroy();
				sysPauseProc.PauseAll(false);
			});
			// The Close button is hidden, so the window is dismissed only through the enter event,
			// which deactivates it.
			windowBase.SetChildActive("Close", false);
			windowBase.AddEvent(NGUIWindowBase.EVENT_ENTER, (desc) =>
			{
				appSystemWindow.instance.Disactivate();
			});
		}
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
	}

	/// <summary>
	/// ステート：セットアップ
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateSetup(sysStateMachine state)
	{
		RequestState("idle");
	}

	/// <summary>
	/// ステート：セットアップ終了
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateSetup_End(sysStateMachine state)
	{
		// The loading screen and tips close only when idle is the requested next state, so they
		// stay up if setup leads anywhere else.
		base.StateSetup_End(state);

		// セットアップとアイドルの間に挟んでいる
		if (NGUILoading.HasInstance() && m_State.GetRequestStateName() == "idle")
		{
			NGUIWindowBase windowBase = NGUILoading.instance.Disactivate();
			if (windowBase != null)
			{
				windowBase.AddEvent(NGUIWindowBase.EVENT_CLOSED, (desc) =>
				{
					NGUILoading.Destroy();
				});
			}
		}
		if (appTipsManager.HasInstance() && m_State.GetRequestStateName() == "idle")
		{
			appTipsManager.CloseDeactivate();
		}
	}

	/// <summary>
	/// ステート：シーンチェンジ開始
	/// </summary>
	protected override void StateSceneChanger_Begin()
	{
		base.StateSceneChanger_Begin();

		// A loading window is created only if none exists. Going to title uses loading_black.
		// Otherwise empty is used when tips will show, through m_TipsType or an already active
		// tips window, and loading is used in the remaining cases.
		if (!NGUILoading.HasInstance())
		{
			bool activeTips = appTipsManager.HasInstance() && !appTipsManager.Instance.IsInactive;
			string loadingType = "loading";

			// タイトル画面に戻る時はブラック
			if (nextScene == "title")
			{
				loadingType = "loading_black";
			}
			else
			{
				loadingType = (m_TipsType != -1 || activeTips) ? "empty" : "loading";
			}

			NGUILoading.Create(loadingType, true);
		}

		// An m_TipsType of -1 means no tips. Any other value is cast to a tips display type and
		// opens a big, random-order tips window with next and previous buttons.
		if (m_TipsType != -1)
		{
		    var activateParam = new appTipsManager.ActivateRequestParam();
			activateParam.ActiveButtonNext = true;
			activateParam.ActiveButtonPrev = true;
			activateParam.IsRandom = true;
			appTipsManager.CreateAndActive((appTipsParam.DispType)m_TipsType, appTipsManager.TipsWindowType.BIG_WINDOW, activateParam);
		}
	}

	/// <summary>
	/// ステート：シーンチェンジ
	/// </summary>
	protected override void StateSceneChanger()
	{
		// ロード画面の表示完了を待つ
		if (NGUILoading.HasInstance())
		{
			// The base scene change is held back each frame until the loading window, and the
			// requested tips window, report opened.
			NGUIWindowBase current = NGUILoading.instance.current;
			if (current != null && current.IsOpened() == false)
			{
				return;
			}
		}

		// Tipsも待つ
		if (m_TipsType != -1 && appTipsManager.HasInstance() && !appTipsManager.Instance.IsOpened)
		{
			return;
		}

		base.StateSceneChanger();
	}

	/// <summary>
	/// ステート：シーンチェンジ終了
	/// </summary>
	protected override void StateSceneChanger_End()
	{
		base.StateSceneChanger_End();
	}

	public virtual void CreateInterrupt()
	{
		// セッション復帰用
		if (sysInterruptManager.HasInstance())
		{
			// The session interrupt job is registered only when an interrupt manager already
			// exists.
			sysMonoSingleton<sysInterruptManager>.instance.AddJob("beldarixSession", new sysInterruptManager.InterruptFunc(appBELDARIXSession.Coroutine_Interrupt), null);
		}
	}

	/// <summary>
	/// 画面の向きを再設定
	/// </summary>
	public void ResetScreenOrientation()
	{
		// Assigning the property to itself runs its setter again with the stored value, so
		// whatever the setter applies is reapplied.
		appPlayerPrefs.ScreenReverse = appPlayerPrefs.ScreenReverse;
	}
}
