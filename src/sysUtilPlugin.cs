// Stand-in for the game's native device plugin (sysUtilPlugin): version, UUID, clock, device names; URLs are only logged; the old app is the file old_app.bks under persistentDataPath (its text: the old app's migration answer, token=..&username=..&migRes=..&fid=..); the invite link the player came by is the file invitation.txt there (its text: the inviter's friend code).
using System;
using System.Diagnostics;
using System.IO;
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

	// 旧アプリのキーストアファイル(この端末に旧アプリがあるときだけ存在する)
	private static string OldBKSPath { get { return Path.Combine( Application.persistentDataPath, "old_app.bks" ); } }

	// 招待リンク(招待のURLからこの端末に来たときだけ存在する)
	private static string InvitationPath { get { return Path.Combine( Application.persistentDataPath, "invitation.txt" ); } }

	/// <summary>旧形式のキーストアファイルがあるか</summary>
	public static bool IsExistOldBKS()
	{
		bool exist = File.Exists( OldBKSPath );
		appDebugMenu.Log( "sysUtilPlugin > IsExistOldBKS " + exist );
		return exist;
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
	/// <summary>
	/// URLを開く(記録のみ)。移行のURLで旧アプリがあれば、旧アプリからの戻りとして
	/// その答えを PlayerPrefs (migrateProc, token, username, migRes, fid) に書く。
	/// 招待のリダイレクトで招待リンクがあれば、URLスキームでの戻りとして招待者のコードを PlayerPrefs (inviteProc, invitation) に書く
	/// </summary>
	public static void OpenURL( string url )
	{
		appDebugMenu.Log( "sysUtilPlugin > OpenURL " + url );
		if( url.EndsWith( "/redirect" ) && File.Exists( InvitationPath ) )
		{
			PlayerPrefs.SetString( "invitation", File.ReadAllText( InvitationPath ).Trim() );
			PlayerPrefs.SetInt( "inviteProc", 1 );
			appDebugMenu.Log( "sysUtilPlugin > returned from the invite link" );
			return;
		}
		if( !url.Contains( "://migrate/" ) || !File.Exists( OldBKSPath ) ) return;

		foreach( string pair in File.ReadAllText( OldBKSPath ).Trim().Split( '&' ) )
		{
			int eq = pair.IndexOf( '=' );
			if( eq > 0 ) PlayerPrefs.SetString( pair.Substring( 0, eq ), pair.Substring( eq + 1 ) );
		}
		PlayerPrefs.SetInt( "migrateProc", 1 );
		appDebugMenu.Log( "sysUtilPlugin > old app returned to migrate" );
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
