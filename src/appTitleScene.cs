/*
 * Runs the title scene. On wake and on resume from pause it resets screen orientation. Initialize
 * sets the timer speed, creates the UI atlas references and starts the state flow. The setup state
 * pushes the title root view and waits until the current view layer reports opened, then requests
 * idle. Entering idle lets the view controller take events and leaving it pauses them again, while
 * Release destroys the atlas references made in Initialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// タイトルシーン
/// </summary>
[AddComponentMenu("Scripts/Scene/appTitleScene")]
public class appTitleScene : appScene
{
	private void OnApplicationPause(bool isPause)
	{
		// Only acts on resume, when isPause is false.
		if (!isPause)
		{
			ResetScreenOrientation();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		ResetScreenOrientation();
	}

	//-------------------------------------------
	// 読み込み処理
	//-------------------------------------------
	/// <summary>
	/// ロード.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield break;
	}

	/// <summary>
	/// シーンの初期化処理を行います
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		// The title always runs with the timer at speed 1, whatever rate was set before.
		sysTimerManager.SpeedRate = 1f;

		{
			// NGUIのアトラスの参照を作る
			appUIAtlasContainer.Create();

			// タイトルシーへの遷移開始
			this.Startup();
		}
	}

	public override void Release()
	{
		base.Release();

		appUIAtlasContainer.Destroy();
	}

	protected override void Update()
	{
		base.Update();

		if (!this.isInitialized)
		{
			return;
		}
	}

	//-------------------------------------------
	// ステート
	//-------------------------------------------
	/// <summary>
	/// ステートセットアップ処理
	/// </summary>
	/// <param name="state">Game state.</param>
	protected override void StateSetup_Begin(sysStateMachine state)
	{
		base.StateSetup_Begin(state);

		// タイトルのルートページを開く
		this.viewController.Push("titleRoot", new appTitleRootView("titleRoot"));
	}

	/// <summary>
	/// ステートセットアップ処理
	/// </summary>
	/// <param name="state">Game state.</param>
	protected override void StateSetup(sysStateMachine state)
	{
		// スクリーンLayerが開くのを待つ
		sysViewLayer screenLayer = this.viewController.GetCurrentLayer();
		// Polled on every setup tick; until the pushed layer exists and has opened, the scene
		// stays in setup.
		if (screenLayer != null && screenLayer.isOpened)
		{
			this.RequestState("idle");

		}
	}

	/// <summary>
	/// ステートセットアップ完了処理
	/// </summary>
	/// <param name="state">Game state.</param>
	protected override void StateSetup_End(sysStateMachine state)
	{
		base.StateSetup_End(state);
	}

	//--------------------------------------- 待機中

	protected override void StateIdle_Begin(sysStateMachine state)
	{
		this.viewController.eventPause = false;
	}

	protected override void StateIdle(sysStateMachine state)
	{
	}

	protected override void StateIdle_End(sysStateMachine state)
	{
		this.viewController.eventPause = true;
	}

}
