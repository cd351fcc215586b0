/*
 * Runs queued coroutines one after another, advancing by a single MoveNext per Update call. A
 * stack holds the running routine and any IEnumerator it yields, so a nested routine finishes
 * before its caller resumes. Yielding an AsyncOperation pauses stepping until isDone; any other
 * yielded value costs one step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// コルーチンの順番実行。Add した処理を Update ごとに1ステップずつ、追加順に一つずつ進める。
/// 処理が IEnumerator を返したらその中を先に進め、AsyncOperation なら終わるまで待つ。
/// </summary>
public class sysTask {
	//------------------------------------------------------------------------------------------------------------
	private List<IEnumerator> m_Queue = new List<IEnumerator>();
	/// <summary>
	/// The top of the stack is the enumerator being advanced; the entries below it are callers
	/// waiting for it.
	/// </summary>
	private Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
	private object m_Wait = null;

	//============================================================================================================
	public sysTask() {
	}

	/// <summary>
	/// 実行中か待っている処理があるか
	/// </summary>
	public bool isBusy {
		get { return m_Stack.Count > 0 || m_Queue.Count > 0; }
	}

	public void Initialize() {
		Reset();
	}

	/// <summary>
	/// 全ての処理を捨てる
	/// </summary>
	public void Reset() {
		m_Queue.Clear();
		m_Stack.Clear();
		m_Wait = null;
	}

	public void Add( IEnumerator routine ) {
		if ( routine != null ) {
			m_Queue.Add( routine );
		}
	}

	/// <summary>
	/// 1ステップ進める(まだ処理が残っていれば true)
	/// </summary>
	public bool Update() {
		Step();
		return isBusy;
	}

	private void Step() {
		if ( m_Wait != null ) {
			AsyncOperation op = m_Wait as AsyncOperation;
			if ( op != null && !op.isDone ) {
				return;
			}
			m_Wait = null;
		}
		if ( m_Stack.Count == 0 ) {
			if ( m_Queue.Count == 0 ) {
				return;
			}
			// Routines are taken in the order added, and the next one only starts once the stack
			// is empty.
			m_Stack.Push( m_Queue[0] );
			m_Queue.RemoveAt( 0 );
		}
		IEnumerator e = m_Stack.Peek();
		if ( e.MoveNext() ) {
			object current = e.Current;
			IEnumerator nested = current as IEnumerator;
			if ( nested != null ) {
				m_Stack.Push( nested );
			} else if ( current is AsyncOperation ) {
				m_Wait = current;
			}
		} else {
			// Popping uses up the step, so the caller resumes one Update later. For example, an
			// outer routine yielding a nested routine that yields once: Update 1 pushes nested,
			// Update 2 runs its yield, Update 3 pops it, Update 4 continues the outer routine.
			m_Stack.Pop();
		}
	}
}
//============================================================================================================
//end.
