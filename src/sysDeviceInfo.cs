// Stand-in for the game's native device info (sysDeviceInfo): the system clock and a full battery.
using System;

/// <summary>
/// 端末情報
/// </summary>
public class sysDeviceInfo
{
	//============================================================================================================
	/// <summary>端末の現在時刻</summary>
	public static DateTime GetCurrentDateTime()
	{
		return DateTime.Now;
	}

	/// <summary>電池残量(0～100)。電池は無いので満タン</summary>
	public static int GetBattery()
	{
		return 100;
	}
}
//============================================================================================================
//end.
