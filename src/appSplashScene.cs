using System.Collections;
using UnityEngine;

/// <summary>
/// オープニング用シーン
/// </summary>
[AddComponentMenu("Scripts/Scene/appSplashScene")]
public class appSplashScene : appScene
{

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

        // The error-reporting setup is created here, in the earliest scene, right after the base
        // Awake.
        appBugsnagSetup.CreateInstance();
	}

	/// <summary>
	/// だーうぁうど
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
		if (!isInitialized)
		{
			return;
		}

		base.Update();
	}

	/// <summary>
	/// ステート：アイドル開始
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateIdle_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// ステート：アイドル
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateIdle(sysStateMachine state)
	{
		switch (state.proc)
		{
			case 0:
				state.proc = 20;
				break;
			case 20:
				// Moves on at the first touch, or once the idle state has run for more than 0.9
				// seconds, whichever comes first.
				if (sysInputManager.IsTouchDown() || state.time > 0.9f)
				{
					PushScene("title");
					// Moving to 30 stops PushScene("title") from being called again on later
					// frames.
					state.proc = 30;
				}
				break;
			case 30:
				break;
		}
	}

	/// <summary>
	/// ステート：アイドル終了
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateIdle_End(sysStateMachine state)
	{
	}
}
