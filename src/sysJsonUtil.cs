/*
 * Helpers around sysJson. DecodeThread packs the target and text into a DecodeWork and queues
 * Thread_Decode as a named job on the thread manager, or runs it at once when no manager exists.
 * Failures are reported through job.error instead of being thrown. ForEach walks the result of
 * ToArray with its index.
 */
using System;

/// <summary>
/// sysJson の補助
/// </summary>
public class sysJsonUtil {
	//------------------------------------------------------------------------------------------------------------
	private class DecodeWork {
		public sysJson target;
		public string text;
	}

	//============================================================================================================
	/// <summary>
	/// 文字列を解析して target に入れる処理を別スレッドで行う(スレッド管理が無ければその場で行う)
	/// </summary>
	public static sysThreadManager.Job DecodeThread( string name, sysJson target, string text ) {
		DecodeWork work = new DecodeWork();
		work.target = target;
		work.text = text;
		if ( sysThreadManager.HasInstance() ) {
			// The job is named "json[" + name + "]", and Thread_Decode reuses that name in its
			// error text.
			return sysThreadManager.instance.AddJob( "json[" + name + "]", Thread_Decode, work );
		}
		sysThreadManager.Job job = new sysThreadManager.Job( "json[" + name + "]", Thread_Decode, work );
		job.Run();
		return job;
	}

	private static void Thread_Decode( sysThreadManager.Job job ) {
		DecodeWork work = job.work as DecodeWork;
		if ( work == null || work.target == null ) {
			job.error = "json decode > no target";
			return;
		}
		// Parse fills the target in place. With name "master", a failure sets "json decode error >
		// json[master]".
		if ( !work.target.Parse( work.text ) ) {
			job.error = "json decode error > " + job.name;
		}
	}

	/// <summary>
	/// 配列(オブジェクトなら値)を番号付きで順に渡す
	/// </summary>
	public static void ForEach( sysJson json, Action<int, sysJson> action ) {
		if ( json == null || action == null ) {
			return;
		}
		sysJson[] items = json.ToArray();
		for ( int i = 0; i < items.Length; ++i ) {
			action( i, items[i] );
		}
	}
}
//============================================================================================================
//end.
