/*
 * Static helpers for game time and wall-clock time. DeltaTime scales Unity's frame delta by a
 * global speed rate and, while a slow-down window is active, also by a slow rate; DeltaFall
 * applies only the speed rate. The slow window is measured in real time since startup, so it runs
 * out on schedule even while the game is slowed. The rest converts between DateTime and Unix
 * seconds or milliseconds.
 */
using System;
using UnityEngine;

/// <summary>
/// 時間管理(フレーム時間と実時間)
/// </summary>
[AddComponentMenu( "Scripts/System/Common/sysTimerManager" )]
public class sysTimerManager : sysMonoSingleton<sysTimerManager> {
	//------------------------------------------------------------------------------------------------------------
	private static readonly DateTime UNIX_EPOCH = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

	// 基準のフレームレート
	public const float FRAME_RATE = 60.0f;

	// ゲーム速度の倍率
	private static float s_SpeedRate = 1.0f;

	// スロー
	private static float s_SlowRate = 1.0f;
	/// <summary>
	/// -1 means no slow-down has been set, so isActiveSlow stays false until SetSlow is called.
	/// </summary>
	private static float s_SlowEnd = -1.0f;

	//============================================================================================================
	/// <summary>
	/// ゲーム速度の倍率
	/// </summary>
	public static float SpeedRate {
		get { return s_SpeedRate; }
		set { s_SpeedRate = value; }
	}

	/// <summary>
	/// スロー中か
	/// </summary>
	public static bool isActiveSlow {
		// Real time since startup is not scaled, so the window length does not depend on the slow
		// rate itself.
		get { return s_SlowEnd >= 0.0f && Time.realtimeSinceStartup < s_SlowEnd; }
	}

	/// <summary>
	/// ゲーム内の1フレームの経過時間(速度倍率とスローを掛けたもの)
	/// </summary>
	public static float DeltaTime {
		get {
			float rate = s_SpeedRate;
			if ( isActiveSlow ) {
				rate *= s_SlowRate;
			}
			// Example: with SpeedRate 2, SetSlow(1.5f, 0.25f) and a 0.016 s frame, this gives
			// 0.008 for the next 1.5 real seconds and 0.032 after that.
			return Time.deltaTime * rate;
		}
	}

	/// <summary>
	/// 落下用の経過時間(スローの影響を受けない)
	/// </summary>
	public static float DeltaFall {
		get { return Time.deltaTime * s_SpeedRate; }
	}

	/// <summary>
	/// 基準の1フレームの秒数
	/// </summary>
	public static float Fps {
		// 1 / 60, about 0.0167 seconds.
		get { return 1.0f / FRAME_RATE; }
	}

	/// <summary>
	/// 基準のフレームレート
	/// </summary>
	public static float FrameRate {
		get { return FRAME_RATE; }
	}

	/// <summary>
	/// 起動からの経過秒数
	/// </summary>
	public static float SinceTime {
		get { return Time.realtimeSinceStartup; }
	}

	//============================================================================================================
	/// <summary>
	/// 一定時間スローにする
	/// </summary>
	public void SetSlow( float time, float rate ) {
		s_SlowRate	= rate;
		// Calling again replaces the rate and restarts the window from now.
		s_SlowEnd	= Time.realtimeSinceStartup + time;
	}

	//------------------------------------------------------------------------------------------------------------
	// 現在時刻のティック
	public static long GetNowTick() {
		return DateTime.Now.Ticks;
	}

	// 現在時刻(ミリ秒, ローカルの DateTime から)
	public static long GetNowMilliSec() {
		// Counted from DateTime's zero in local time, not from the Unix epoch, so it is not
		// comparable with GetNowUnixMilliSec.
		return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
	}

	// 現在の UNIX 時間(秒)
	public static long GetNowUnixSec() {
		return GetUnixSec( DateTime.UtcNow );
	}

	// 現在の UNIX 時間(ミリ秒)
	public static long GetNowUnixMilliSec() {
		return GetUnixMilliSec( DateTime.UtcNow );
	}

	// 日時を UNIX 時間(秒)に
	public static long GetUnixSec( DateTime time ) {
		// A DateTime of unspecified kind is treated as local by ToUniversalTime, and the cast
		// truncates; for example, 1970-01-01 00:01:30.9 UTC gives 90.
		return (long)( time.ToUniversalTime() - UNIX_EPOCH ).TotalSeconds;
	}

	// 日時を UNIX 時間(ミリ秒)に
	public static long GetUnixMilliSec( DateTime time ) {
		return (long)( time.ToUniversalTime() - UNIX_EPOCH ).TotalMilliseconds;
	}

	// UNIX 時間(秒)をローカル日時に
	public static DateTime GetTimeFromUnixSec( long sec ) {
		// Reverses GetUnixSec to whole seconds and returns local time.
		return UNIX_EPOCH.AddSeconds( sec ).ToLocalTime();
	}
}
//============================================================================================================
//end.
