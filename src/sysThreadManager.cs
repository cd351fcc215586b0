/*
 * Runs work items on the thread pool through Task.Run and returns a Job for the caller to poll.
 * The Job carries input in work, which func may replace with its result, and an exception message
 * in error. m_End is set after func returns or throws, so once isEnd reads true the caller can
 * read work and error.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// 別スレッドでの処理の管理。AddJob した処理はワーカースレッドで動き、終わると isEnd が立つ。
/// 結果は Job.work / Job.error で受け取る。
/// </summary>
[AddComponentMenu( "Scripts/System/Common/sysThreadManager" )]
public class sysThreadManager : sysMonoSingleton<sysThreadManager> {
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 処理の単位
	/// </summary>
	public class Job {
		/// <summary>
		/// volatile so that a main-thread poll sees the value written by the worker thread.
		/// </summary>
		private volatile bool m_End = false;

		// 名前
		public string name;
		// 処理
		public Action<Job> func;
		// 処理に渡すデータと結果
		public object work;
		// エラー(無ければ null か空)
		public string error;

		public Job( string name, Action<Job> func, object work ) {
			this.name = name;
			this.func = func;
			this.work = work;
		}

		/// <summary>
		/// 終わったか
		/// </summary>
		public bool isEnd {
			get { return m_End; }
			set { m_End = value; }
		}

		public bool isDone {
			get { return m_End; }
		}

		// 処理を実行する(例外はエラーにする)
		public void Run() {
			try {
				if ( func != null ) {
					func( this );
				}
			} catch ( Exception e ) {
				// The message is prefixed with the job name, e.g. "load > " followed by the
				// exception text, and the end flag is still set afterwards.
				error = name + " > " + e.Message;
			}
			m_End = true;
		}
	}

	//============================================================================================================
	/// <summary>
	/// 処理を追加してワーカースレッドで実行する
	/// </summary>
	public Job AddJob( string name, Action<Job> func, object work ) {
		Job job = new Job( name, func, work );
		// Returns at once; by then the job may not have started, may be running or may already be
		// finished.
		Task.Run( (Action)job.Run );
		return job;
	}
}
//============================================================================================================
//end.
