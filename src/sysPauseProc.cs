/*
 * Keeps a static stack of pause groups above a default group that is never removed. Push adds a
 * new unpaused group on top, and Peek returns the top or, with an empty stack, the default. A
 * holder keeps whichever group it peeked. PauseAll sets one flag on the default and on every group
 * stacked at that moment, and a single group can also be set directly through isPaused.
 */
using System.Collections.Generic;

/// <summary>
/// ポーズの単位。Push で新しい単位を積み、PauseAll で積まれている単位を一斉に止める。
/// オブジェクトは生成時に Peek した単位を持ち、その単位が止まっている間は停止する。
/// </summary>
public class sysPauseProc {
	//------------------------------------------------------------------------------------------------------------
	private static sysPauseProc s_Default = new sysPauseProc( "default" );
	private static List<sysPauseProc> s_Stack = new List<sysPauseProc>();

	private string m_Id;
	private bool m_Paused;

	//============================================================================================================
	public sysPauseProc( string id ) {
		m_Id = id;
	}

	/// <summary>
	/// 識別子
	/// </summary>
	public string id {
		get { return m_Id; }
	}

	/// <summary>
	/// 停止中か
	/// </summary>
	public bool isPaused {
		get { return m_Paused; }
		set { m_Paused = value; }
	}

	/// <summary>
	/// 基底の単位(常に存在する)
	/// </summary>
	public static sysPauseProc Default {
		get { return s_Default; }
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 新しい単位を積む(停止していない状態で積まれる)
	/// </summary>
	public static sysPauseProc Push( string id ) {
		sysPauseProc proc = new sysPauseProc( id );
		s_Stack.Add( proc );
		return proc;
	}

	/// <summary>
	/// 指定 id の一番上の単位を外す
	/// </summary>
	public static void Pop( string id ) {
		for ( int i = s_Stack.Count - 1; i >= 0; --i ) {
			// Ids need not be unique; if two "menu" groups are stacked, only the newer one is
			// removed.
			if ( s_Stack[i].m_Id == id ) {
				s_Stack.RemoveAt( i );
				return;
			}
		}
	}

	public static void Pop( sysPauseProc proc ) {
		if ( proc != null ) {
			// Removes this exact instance wherever it sits, even below newer groups; an instance
			// not in the stack is ignored.
			s_Stack.Remove( proc );
		}
	}

	/// <summary>
	/// 一番上の単位(無ければ基底)
	/// </summary>
	public static sysPauseProc Peek() {
		if ( s_Stack.Count > 0 ) {
			return s_Stack[s_Stack.Count - 1];
		}
		return s_Default;
	}

	/// <summary>
	/// 今積まれている全ての単位の停止を切り替える
	/// </summary>
	public static void PauseAll( bool pause ) {
		// A group pushed after this call starts unpaused even right after everything was paused.
		s_Default.m_Paused = pause;
		for ( int i = 0; i < s_Stack.Count; ++i ) {
			s_Stack[i].m_Paused = pause;
		}
	}

	public override string ToString() {
		return m_Id;
	}
}
//============================================================================================================
//end.
