// Stand-in for the game's native device plugin (sysUtilPlugin): version, UUID, clock, device names; URLs are only logged.
using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// 端末の機能を呼ぶプラグインの窓口
/// </summary>
public class sysUtilPlugin
{
	//------------------------------------------------------------------------------------------------------------
	// 起動からの経過時間
	private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

	// クライアント時間との差分(秒)
	private static long s_DifferenceClient = 0;

	//============================================================================================================
	/// <summary>
	/// アプリのバージョン。設定 GAME_BUNDLE_VERSION、無ければ defaultVersion
	/// </summary>
	public static string GetBundleVersion( string defaultVersion )
	{
		string version = Environment.GetEnvironmentVariable( "GAME_BUNDLE_VERSION" );
		if( string.IsNullOrEmpty( version ) ) version = defaultVersion;
		return version;
	}

	/// <summary>UUIDの作成</summary>
	public static string CreateUUID()
	{
		return Guid.NewGuid().ToString();
	}

	/// <summary>脱獄端末か(常に false)</summary>
	public static bool IsJailBreak()
	{
		return false;
	}

	/// <summary>旧形式のキーストアファイルがあるか(無し)</summary>
	public static bool IsExistOldBKS()
	{
		return false;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 端末の経過時間(秒)。時計の変更に影響されない
	/// </summary>
	public static long GetSystemClockElapse()
	{
		return (long)s_Clock.Elapsed.TotalSeconds + s_DifferenceClient;
	}

	/// <summary>
	/// クライアント時間の経過を記録し、以降の経過時間をそれに合わせる
	/// </summary>
	public static void SetDifferenceClient( long clientElapse )
	{
		s_DifferenceClient = clientElapse - (long)s_Clock.Elapsed.TotalSeconds;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>URLを開く(ここでは記録のみ)</summary>
	public static void OpenURL( string url )
	{
		appDebugMenu.Log( "sysUtilPlugin > OpenURL " + url );
	}

	/// <summary>端末のモデル名</summary>
	public static string GetDeviceModel()
	{
		return SystemInfo.deviceModel;
	}

	/// <summary>OSのバージョン</summary>
	public static string GetOsVersion()
	{
		return SystemInfo.operatingSystem;
	}

	/// <summary>
	/// 入力文字のチェック(端末側の置き換えは無いのでそのまま返す)
	/// </summary>
	public static string CheckInputText( string text, bool isMax )
	{
		return text;
	}
}
//============================================================================================================
//end.
