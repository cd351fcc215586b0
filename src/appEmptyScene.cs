using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Empty用シーン
/// </summary>
[AddComponentMenu("Scripts/Scene/appEmptyScene")]
public class appEmptyScene : appScene
{
	private IDictionary m_GuiJson = new Dictionary<string, object>();

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected override IEnumerator Load()
	{
		yield break;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		Startup();
	}

	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// 更新
	/// </summary>
	protected override void Update()
	{
		// The base update is skipped until initialization has finished, so the state machine
		// cannot run ahead of Startup.
		if (!isInitialized) {
			return;
		}

		base.Update();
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
		// Setup has nothing to build in this scene, so it moves straight on to idle.
		RequestState("idle");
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
	/// ステート：アイドル開始
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateIdle_Begin(sysStateMachine state)
	{
		// Startup is also called from Initialize, so entering idle calls it a second time.
		Startup();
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
	}
}
