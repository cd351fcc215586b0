// Stand-in for Google Play Games sign-in: not rebuilt; the player is never signed in.

/// <summary>
/// Google Play Games 連携 (サインインできないもの)
/// </summary>
public class appGooglePlayGamesUtility
{
	private static appGooglePlayGamesUtility m_Instance = null;

	private bool m_Error = false;	// 最後の処理が失敗した

	public static appGooglePlayGamesUtility Instance
	{
		get
		{
			if (m_Instance == null) m_Instance = new appGooglePlayGamesUtility();
			return m_Instance;
		}
	}

	/// <summary>
	/// 処理中 (すぐに終わる)
	/// </summary>
	public bool IsBusy { get { return false; } }

	/// <summary>
	/// サインインしている
	/// </summary>
	public bool IsSignin { get { return false; } }

	/// <summary>
	/// 最後の処理が失敗した
	/// </summary>
	public bool IsError { get { return m_Error; } }

	/// <summary>
	/// 引き継ぎ元のユーザー名
	/// </summary>
	public string OldUserName { get { return string.Empty; } }

	/// <summary>
	/// 引き継ぎ元のランク
	/// </summary>
	public int OldUserRank { get { return 0; } }

	/// <summary>
	/// サインイン (できない)
	/// </summary>
	public void Signin()
	{
		m_Error = false;
		appDebugMenu.Log("google play games > sign-in unavailable");
	}

	/// <summary>
	/// 引き継ぎデータの取得 (サインインしていないので失敗)
	/// </summary>
	public void Restore()
	{
		m_Error = true;
	}

	/// <summary>
	/// 引き継ぎの適用 (サインインしていないので失敗)
	/// </summary>
	public void RestoreApply(int id)
	{
		m_Error = true;
	}
}
