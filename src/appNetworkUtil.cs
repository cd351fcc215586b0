/*
 * Static network helpers: login state, server-id validity (only positive ids count), time
 * differences from server-sent UNIX seconds, and a comparison of client elapsed time against the
 * system clock's elapsed time. RegistClientTimeAtBoot must run first for the elapsed values to
 * mean anything.
 */
using UnityEngine;

public static class appNetworkUtil
{
	public const long INVALID_SERVER_ID_64 = 0;
	public const int INVALID_SERVER_ID_32 = 0;

	private static long s_ClientTimeAtBoot = 0;

	///////////////////////////////////////////////////////////////////////////
	// static method
	///////////////////////////////////////////////////////////////////////////
	public static bool IsLogined()
	{
		return appNetwork.instance.haveSID;
	}

	public static bool IsValidServerId(long id)
	{
		// Zero and negative ids are invalid.
		return (id > INVALID_SERVER_ID_64);
	}

	public static bool IsValidServerId(int id)
	{
		return (id > INVALID_SERVER_ID_32);
	}

	///////////////////////////////////////////////////////////////////////////
	// 時間取得
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// サーバから送られたUNIX時間を引数に与えると、現在時刻からどれだけの時間差があるかを返す。
	/// </summary>
	/// <param name="timeFromServer">サーバから送られたUNIX時間</param>
	public static long GetElapsedTime(long timeFromServer)
	{
		long now = appNetworkElement.GetCurrentTime();

		// Returns how far the server time lies in the future, clamped at zero. For example, server
		// 1000 and now 940 gives 60; now 1010 gives 0.
		if(timeFromServer <= now)
		{
			return 0;
		}

		return timeFromServer - now;
	}

	/// <summary>
	/// サーバから送られたUNIX時間を引数に与えると、現在時刻からどれだけの時間差があるかを返す。
	/// (マイナス値も取得できる）
	/// </summary>
	public static long GetDifTime( long timeFromServer )
	{
		long now = appNetworkElement.GetCurrentTime();
		// Unclamped, so a server time already past gives a negative value.
		return timeFromServer - now;
	}

	/// <summary>
	/// クライアント起動時にクライアント時間を登録する。
	/// </summary>
	public static void RegistClientTimeAtBoot()
	{
		s_ClientTimeAtBoot = sysTimerManager.GetNowUnixSec();
	}

	/// <summary>
	/// クライアント起動時から現在までの経過時間（クライアント起動時刻を登録しておく必要があります）
	/// </summary>
	public static long GetClientTimeElapse()
	{
		// Before registration the boot time is 0, so this returns the full current UNIX seconds.
		return sysTimerManager.GetNowUnixSec() - s_ClientTimeAtBoot;
	}

	/// <summary>
	/// OSから取得してる絶対クロックとクライアント時刻にズレがあるかを返す
	/// </summary>
	public static bool CheckAbsoluteTimeAndClientTime()
	{
		long clientTimeElapse = appNetworkUtil.GetClientTimeElapse();
		long systemClockElapse = sysUtilPlugin.GetSystemClockElapse();
		// A gap over 5 seconds counts as a mismatch, and the client's elapsed time is passed to
		// the plugin.
		if (Mathf.Abs(systemClockElapse - clientTimeElapse) > 5f)
		{
			sysUtilPlugin.SetDifferenceClient(clientTimeElapse);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Same 5-second check, but only reports the mismatch without passing anything to the plugin.
	/// </summary>
	public static bool CheckOnlyAbsoluteTimeAndClientTime()
	{
		long clientTimeElapse = appNetworkUtil.GetClientTimeElapse();
		long systemClockElapse = sysUtilPlugin.GetSystemClockElapse();
		if (Mathf.Abs(systemClockElapse - clientTimeElapse) > 5f)
		{
			return true;
		}

		return false;
	}
}
