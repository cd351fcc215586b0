/*
 * Runs named states, each with optional begin, main and end callbacks, and gives each state an id
 * equal to the order in which it was registered. A request is stored and acted on at the start of
 * the next Update: the old state's end runs, then the change callback and the new state's begin,
 * then main, unless begin has asked for another state. proc, time and frameCount reset on every
 * change or Reset. Parent links let IsState also match any ancestor of the current state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ステートマシン。名前(と番号)で登録したステートを開始/更新/終了の関数で動かす。
/// RequestState の切り替えは次の Update で行い、古いステートの終了、新しいステートの開始、更新の順に呼ぶ。
/// 親を指定して登録したステートは親のサブステートとして扱う(IsState で親も一致する)。
/// </summary>
public class sysStateMachine {
	//------------------------------------------------------------------------------------------------------------
	public delegate void StateMethod( sysStateMachine state );

	// ステート開始時の proc の値
	public const int PROC_UPDATE = 0;

	// 親なし
	public const int NO_PARENT = -1;

	/// <summary>
	/// id is always the entry's index in m_States; parent is NO_PARENT or the id of another state.
	/// </summary>
	private class StateInfo {
		public int			id;
		public int			parent = NO_PARENT;
		public string		name;
		public StateMethod	begin;
		public StateMethod	main;
		public StateMethod	end;
	}

	/// <summary>
	/// m_Names maps a name to its index in m_States; entries are only removed by Initialize, so ids
	/// handed out earlier stay valid until then.
	/// </summary>
	private List<StateInfo>			m_States	= new List<StateInfo>();
	private Dictionary<string, int>	m_Names		= new Dictionary<string, int>();

	/// <summary>
	/// -1 means no state for m_Current, m_Prev and m_Request alike.
	/// </summary>
	private int		m_Current	= -1;
	private int		m_Prev		= -1;
	private int		m_Request	= -1;
	/// <summary>
	/// True from a change or Reset until the Update that calls begin; while it is set, a further
	/// change skips the end callback, because begin never ran.
	/// </summary>
	private bool	m_BeginPending = false;

	private StateMethod	m_ChangeCallback = null;
	private sysValueList m_ValueList = new sysValueList();

	// ステート内の進行番号(ステート開始時に 0)
	public int		proc = 0;
	// ステート開始からの経過時間
	public float	time = 0.0f;
	// ステート開始からのフレーム数
	public int		frameCount = 0;

	//============================================================================================================
	public sysStateMachine() {
	}

	/// <summary>
	/// ステートで共有する値
	/// </summary>
	public sysValueList valueList {
		get { return m_ValueList; }
	}

	/// <summary>
	/// 全ステートを消して初期状態にする
	/// </summary>
	public void Initialize() {
		m_States.Clear();
		m_Names.Clear();
		m_Current		= -1;
		m_Prev			= -1;
		m_Request		= -1;
		m_BeginPending	= false;
		proc			= 0;
		time			= 0.0f;
		frameCount		= 0;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// ステートの登録。同名のステートがあれば関数を置き換える。戻り値はステート番号
	/// </summary>
	public int AddState( int parent, string name, StateMethod begin, StateMethod main, StateMethod end ) {
		StateInfo info;
		int id;
		if ( m_Names.TryGetValue( name, out id ) ) {
			info = m_States[id];
		} else {
			id = m_States.Count;
			info = new StateInfo();
			info.id = id;
			info.name = name;
			m_States.Add( info );
			m_Names.Add( name, id );
		}
		// A state cannot be its own parent, and any negative parent becomes NO_PARENT;
		// re-registering a name keeps its id but replaces the parent and all three callbacks, even
		// with null.
		info.parent	= ( parent >= 0 && parent != id ) ? parent : NO_PARENT;
		info.begin	= begin;
		info.main	= main;
		info.end	= end;
		return id;
	}

	public int AddState( int parent, string name, StateMethod begin, StateMethod main ) {
		return AddState( parent, name, begin, main, null );
	}

	public int AddState( string name, StateMethod begin, StateMethod main, StateMethod end ) {
		return AddState( NO_PARENT, name, begin, main, end );
	}

	public int AddState( string name, StateMethod begin, StateMethod main ) {
		return AddState( NO_PARENT, name, begin, main, null );
	}

	public int AddState( string name, StateMethod begin ) {
		return AddState( NO_PARENT, name, begin, null, null );
	}

	public int AddState( string name ) {
		return AddState( NO_PARENT, name, null, null, null );
	}

	/// <summary>
	/// ステート変更時に呼ぶ関数
	/// </summary>
	public void SetChangeCallback( StateMethod callback ) {
		m_ChangeCallback = callback;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// ステート番号を取得(無ければ -1)
	/// </summary>
	public int GetStateId( string name ) {
		int id;
		if ( name != null && m_Names.TryGetValue( name, out id ) ) {
			return id;
		}
		return -1;
	}

	/// <summary>
	/// 次の Update でのステート変更を要求する
	/// </summary>
	public void RequestState( string name ) {
		int id = GetStateId( name );
		if ( id < 0 ) {
			Debug.LogError( "sysStateMachine : state not found > " + name );
			return;
		}
		// Only the last request before the next Update is acted on, because each call overwrites
		// m_Request.
		m_Request = id;
	}

	public void RequestState( int id ) {
		if ( id < 0 || id >= m_States.Count ) {
			Debug.LogError( "sysStateMachine : state not found > " + id );
			return;
		}
		m_Request = id;
	}

	/// <summary>
	/// ステートをすぐに設定する(今のステートの終了は呼ばない。開始は次の Update で呼ぶ)
	/// </summary>
	public void Reset( string name ) {
		// 未登録の名前なら「ステートなし」から始める（後の要求で本当のステートへ入る）
		Reset( GetStateId( name ) );
	}

	/// <summary>
	/// id is not checked here; with -1 the machine has no state and Update returns early until a
	/// request arrives. m_Prev takes the state being left.
	/// </summary>
	public void Reset( int id ) {
		m_Request		= -1;
		m_Prev			= m_Current;
		m_Current		= id;
		m_BeginPending	= true;
		proc			= 0;
		time			= 0.0f;
		frameCount		= 0;
	}

	//------------------------------------------------------------------------------------------------------------
	public void Update() {
		Update( false );
	}

	/// <summary>
	/// 更新。要求があれば切り替えてから、今のステートの更新関数を呼ぶ
	/// </summary>
	public void Update( bool force ) {
		if ( m_Request >= 0 ) {
			ChangeState();
		}

		if ( m_Current < 0 ) {
			return;
		}

		if ( m_BeginPending ) {
			m_BeginPending = false;
			if ( m_ChangeCallback != null ) {
				m_ChangeCallback( this );
			}
			StateInfo begin = m_States[m_Current];
			if ( begin.begin != null ) {
				begin.begin( this );
			}
			// 開始で別のステートが要求されたら更新は行わない
			if ( m_Request >= 0 || m_BeginPending ) {
				return;
			}
		}

		// Main runs in the same Update as begin. For example, after RequestState("A"), one Update
		// calls A.begin and then A.main, and leaves frameCount at 1.
		StateInfo info = m_States[m_Current];
		if ( info.main != null ) {
			info.main( this );
		}

		// time and frameCount only advance when main was reached, so an Update that stops after
		// begin leaves both at 0; time uses Unity's unscaled frame delta.
		time += Time.deltaTime;
		++frameCount;
	}

	private void ChangeState() {
		int target = m_Request;
		// When begin has not run yet (for example, Reset and then a request before any Update),
		// end is skipped for that state.
		if ( m_Current >= 0 && !m_BeginPending ) {
			StateInfo old = m_States[m_Current];
			if ( old.end != null ) {
				old.end( this );
			}
		}
		// 終了の中で別の要求が出ていなければ要求を消す
		if ( m_Request == target ) {
			m_Request = -1;
		}
		m_Prev			= m_Current;
		m_Current		= target;
		m_BeginPending	= true;
		proc			= 0;
		time			= 0.0f;
		frameCount		= 0;
	}

	//------------------------------------------------------------------------------------------------------------
	public int GetCurrentState() {
		return m_Current;
	}

	public int GetRequestState() {
		return m_Request;
	}

	public string GetCurrentStateName() {
		return GetStateName( m_Current );
	}

	public string GetPrevStateName() {
		return GetStateName( m_Prev );
	}

	public string GetRequestStateName() {
		return GetStateName( m_Request );
	}

	public string GetStateName( int id ) {
		if ( id >= 0 && id < m_States.Count ) {
			return m_States[id].name;
		}
		return string.Empty;
	}

	public float GetTime() {
		return time;
	}

	/// <summary>
	/// 今のステートが指定の名前か
	/// </summary>
	public bool EqualState( string name ) {
		return m_Current >= 0 && m_States[m_Current].name == name;
	}

	/// <summary>
	/// 今のステートか要求中のステートが指定の名前か
	/// </summary>
	public bool EqualStateAndReq( string name ) {
		if ( EqualState( name ) ) {
			return true;
		}
		// m_Request only ever holds ids checked by RequestState or -1, so this index is in range.
		return m_Request >= 0 && m_States[m_Request].name == name;
	}

	/// <summary>
	/// 今のステートが指定のステートか、そのサブステートか
	/// </summary>
	public bool IsState( int id ) {
		// Walks from the current state up through its parents. For example, with Battle (0) and
		// Attack (1, parent 0) and current 1, IsState(0) is true.
		int s = m_Current;
		int guard = m_States.Count;
		// guard allows at most Count + 1 steps, so a parent cycle such as A under B and B under A
		// ends with false instead of looping forever.
		while ( s >= 0 && guard-- >= 0 ) {
			if ( s == id ) {
				return true;
			}
			s = m_States[s].parent;
		}
		return false;
	}
}
//============================================================================================================
//end.
