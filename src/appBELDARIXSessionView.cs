using UnityEngine;

/// <summary>
/// 連携アプリのセッション確認 (セッションは無いのですぐ閉じる)
/// </summary>
public class appBELDARIXSessionView : sysViewBase
{
	public appBELDARIXSessionView(string id) : base(id)
	{
	}

	protected override void StateMain_Main(sysStateMachine state)
	{
		base.StateMain_Main(state);
		// No partner-app session exists, so there is no token to ask for.
		if (!appBELDARIXSession.HaveBELDARIXAppSession())
		{
			viewController.Pop();
		}
	}
}
