/*
 * Keeps a list of named jobs and starts each as a coroutine whenever the application resumes from
 * pause. Registering a name that is already used replaces the older job. Jobs stay registered
 * after they run, so they run again on every resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アプリ復帰時の割り込み処理の管理。登録された処理は復帰の度にコルーチンとして実行する。
/// </summary>
[AddComponentMenu( "Scripts/System/Game/sysInterruptManager" )]
public class sysInterruptManager : sysMonoSingleton<sysInterruptManager> {
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 割り込み処理
	/// </summary>
	public delegate IEnumerator InterruptFunc( object param );

	private class Job {
		public string name;
		public InterruptFunc func;
		public object param;
	}

	private List<Job> m_Jobs = new List<Job>();

	//============================================================================================================
	/// <summary>
	/// 割り込み処理の登録(同名は置き換え)
	/// </summary>
	public void AddJob( string name, InterruptFunc func, object param ) {
		// The old job with this name is removed and the new one goes to the end, so replacing a
		// job also moves it last in run order.
		m_Jobs.RemoveAll( ( Job j ) => { return j.name == name; } );
		Job job = new Job();
		job.name = name;
		job.func = func;
		job.param = param;
		m_Jobs.Add( job );
	}

	//------------------------------------------------------------------------------------------------------------
	private void OnApplicationPause( bool pause ) {
		// Only the resume call, with pause false, runs jobs.
		if ( pause ) {
			return;
		}
		// 復帰時に登録された処理を実行する
		for ( int i = 0; i < m_Jobs.Count; ++i ) {
			// A null func is skipped. A func returning null counts as nothing to run.
			if ( m_Jobs[i].func != null ) {
				IEnumerator e = m_Jobs[i].func( m_Jobs[i].param );
				if ( e != null ) {
					StartCoroutine( e );
				}
			}
		}
	}
}
//============================================================================================================
//end.
