/*
 * Home-screen camera component driven by a three-state machine: init, idle and move. Callers queue
 * a move with RequestMoveStreight or RequestMoveLerp, which fill a single pending slot. The idle
 * state copies that request into the active move fields and switches to move, and the move state
 * goes back to idle on arrival. A request made during a move waits until idle resumes, and a newer
 * pending request replaces an older one.
 */
using UnityEngine;

public class appHomeCamera : MonoBehaviour
{
	public enum MoveType
	{
		/// <summary>
		/// STREIGHT moves over a fixed duration; LERP closes a fraction of the remaining distance
		/// on each update.
		/// </summary>
		STREIGHT	= 0,
		LERP,
	}

	private Camera					m_Camera		= null;
	private Vector3					m_InitPos		= Vector3.zero;

	private MoveType				m_MoveType		= MoveType.STREIGHT;
	private Vector3					m_BasePos		= Vector3.zero;
	private Vector3					m_TagPos		= Vector3.zero;
	private float					m_MoveDuration	= 0f;
	private float					m_LerpRate		= 0f;
	private float					m_EndThreshold	= 0f;

	private sysStateMachine			m_State			= null;
	/// <summary>
	/// Name of the pending state; an empty string means nothing is queued.
	/// </summary>
	private string					m_Request		= string.Empty;
	private int						m_InitState		= -1;
	private int						m_IdleState		= -1;
	private int						m_MoveState		= -1;

	private MoveType m_ReqMoveType = MoveType.STREIGHT;
	private Vector3 m_ReqTagPos = Vector3.zero;
	private float m_ReqMoveDuration = 0f;
	private float m_ReqLerpRate = 0f;
	private float m_ReqEndThreshold = 0f;

	public appHomeCamera()
	{
		m_State	= new sysStateMachine();
		m_State.Initialize();
			m_InitState	= m_State.AddState( "init", new sysStateMachine.StateMethod( StateInit_Begin ), new sysStateMachine.StateMethod( StateInit_Main ), new sysStateMachine.StateMethod( StateInit_End ) );
			m_IdleState	= m_State.AddState( "idle", new sysStateMachine.StateMethod( StateIdle_Begin ), new sysStateMachine.StateMethod( StateIdle_Main ), new sysStateMachine.StateMethod( StateIdle_End ) );
			m_MoveState	= m_State.AddState( "move", new sysStateMachine.StateMethod( StateMove_Begin ), new sysStateMachine.StateMethod( StateMove_Main ), new sysStateMachine.StateMethod( StateMove_End ) );
		// The init begin step requests idle right away, so init lasts only until the first
		// transition.
		m_State.Reset( "init" );
	}

	public Vector3 Position
	{
		get { return ( m_Camera != null ) ? m_Camera.transform.position : Vector3.zero; }
		private set { if( m_Camera != null ) { m_Camera.transform.position = value; } }
	}

	public Vector3 InitPos			{ get { return m_InitPos; } }
	/// <summary>
	/// A state counts as current when it is active, has been requested from the state machine, or
	/// is still pending in m_Request.
	/// </summary>
	public bool IsInitState			{ get { return ( m_State != null ) ? ( m_State.GetCurrentState() == m_InitState || m_State.GetRequestState() == m_InitState ) || m_Request == "init" : false; } }
	public bool IsIdleState			{ get { return ( m_State != null ) ? ( m_State.GetCurrentState() == m_IdleState || m_State.GetRequestState() == m_IdleState ) || m_Request == "idle" : false; } }
	public bool IsMoveState			{ get { return ( m_State != null ) ? ( m_State.GetCurrentState() == m_MoveState || m_State.GetRequestState() == m_MoveState ) || m_Request == "move" : false; } }

	//----------------------------------------------------------------
	// MonoBehaviour functions
	//----------------------------------------------------------------
	void Awake()
	{
		// If this object has no Camera component, Position reads as zero and writes to it are
		// ignored.
		Camera camera = gameObject.GetComponent<Camera>();
		if( camera != null ) {
			m_Camera	= camera;
			m_InitPos	= camera.transform.position;
		}
	}

	void Update()
	{
		if( m_State != null )
		{
			m_State.Update();
		}
	}

	//----------------------------------------------------------------
	// State: INIT
	//----------------------------------------------------------------
	void StateInit_Begin( sysStateMachine state )
	{
		state.RequestState( "idle" );
	}
	void StateInit_Main( sysStateMachine state )
	{

	}
	void StateInit_End( sysStateMachine state )
	{

	}


	//----------------------------------------------------------------
	// State: IDLE
	//----------------------------------------------------------------
	void StateIdle_Begin( sysStateMachine state )
	{

	}
	void StateIdle_Main( sysStateMachine state )
	{
		if( !string.IsNullOrEmpty( m_Request ) )
		{
			if( m_Request == "move" )
			{
				// The start point is taken when the move begins, not when it was requested.
				m_MoveType		= m_ReqMoveType;
				m_BasePos		= Position;
				m_TagPos		= m_ReqTagPos;
				m_MoveDuration	= m_ReqMoveDuration;
				m_LerpRate		= m_ReqLerpRate;
				m_EndThreshold	= m_ReqEndThreshold;
			}
			state.RequestState( m_Request );
			m_Request = string.Empty;
		}
	}
	void StateIdle_End( sysStateMachine state )
	{

	}

	//----------------------------------------------------------------
	// State: MOVE
	//----------------------------------------------------------------
	void StateMove_Begin( sysStateMachine state )
	{
	
	}
	void StateMove_Main( sysStateMachine state )
	{
		switch( m_MoveType )
		{
		case MoveType.STREIGHT:
			{
				float	elapsed	= state.time;
				// Example: duration 2 and time 0.5 give a ratio of 0.25. Lerp clamps any ratio
				// above 1, and the final snap puts the camera exactly on the target.
				float	ratio	= elapsed > 0 ? state.time / m_MoveDuration : 0;
				Position	= Vector3.Lerp( m_BasePos, m_TagPos, ratio );
				if( elapsed >= m_MoveDuration )
				{
					Position	= m_TagPos;
					state.RequestState( "idle" );
				}
			}
			break;
		case MoveType.LERP:
			{
				// This depends on the frame rate: with rate 0.1 and 10 units left, one update
				// leaves 9. The move ends once the remaining distance is under endThreshold;
				// comparing squared lengths avoids a square root.
				Position	= Vector3.Lerp( Position, m_TagPos, m_LerpRate );
				Vector3 diff	= m_TagPos - Position;
				float	length	= m_EndThreshold * m_EndThreshold;
				if( diff.sqrMagnitude < length )
				{
					Position	= m_TagPos;
					state.RequestState( "idle" );
				}
			}
			break;
		}
	}
	void StateMove_End( sysStateMachine state )
	{

	}



	//----------------------------------------------------------------
	// Request
	//----------------------------------------------------------------
	public void RequestMoveStreight( Vector3 tagPos, float duration )
	{
		m_Request		= "move";
		m_ReqMoveType	= MoveType.STREIGHT;
		m_ReqTagPos		= tagPos;
		// A duration of zero or less falls back to 1, which also keeps the ratio division away
		// from zero.
		m_ReqMoveDuration	= duration > 0 ? duration : 1f;
	} 

	public void RequestMoveLerp( Vector3 tagPos, float rate, float endThreshold )
	{
		m_Request		= "move";
		m_ReqMoveType	= MoveType.LERP;
		m_ReqTagPos		= tagPos;
		// A rate or threshold of zero or less falls back to 0.1; with a zero rate the camera would
		// never reach the target.
		m_ReqLerpRate		= rate > 0 ? rate : 0.1f;
		m_ReqEndThreshold	= endThreshold > 0 ? endThreshold : 0.1f;
	}

	public void Reset()
	{
		// Snaps to the position captured in Awake and requests idle. It does not clear a pending
		// m_Request, so a queued move still starts afterwards.
		SetPositionForce( m_InitPos );
		m_State.RequestState( "idle" );
	}

	// 強制的に移動させることが出来ます。
	public void SetPositionForce( Vector3 pos )
	{
		Position	= pos;
	}
}
