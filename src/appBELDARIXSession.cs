// Stand-in for the BELDARIX partner-app session: not rebuilt; there is never a session.
using System.Collections;

/// <summary>
/// 連携アプリのセッション (セッションは無い)
/// </summary>
public static class appBELDARIXSession
{
	/// <summary>
	/// 連携アプリから渡されたセッションがあるか
	/// </summary>
	public static bool HaveBELDARIXAppSession()
	{
		appDebugMenu.Log("beldarix > no partner-app session");
		return false;
	}

	/// <summary>
	/// アプリ復帰時のセッション確認 (割り込み処理; セッションは無い)
	/// </summary>
	public static IEnumerator Coroutine_Interrupt(object work)
	{
		appDebugMenu.Log("beldarix > resume: no partner-app session");
		yield break;
	}
}
