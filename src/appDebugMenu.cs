/*
 * Log, LogWarning and LogError each pass their text unchanged to UnityEngine.Debug at the matching
 * severity, so the rest of the app routes messages through one place.
 */
using UnityEngine;

/// <summary>
/// アプリケーションのログ出力(エンジンの Debug へ流す)
/// </summary>
public class appDebugMenu {
	//------------------------------------------------------------------------------------------------------------
	// 通常ログ
	public static void Log( string log ) {
		Debug.Log( log );
	}

	// 警告ログ
	public static void LogWarning( string log ) {
		Debug.LogWarning( log );
	}

	// エラーログ
	public static void LogError( string log ) {
		Debug.LogError( log );
	}
}
//============================================================================================================
//end.
