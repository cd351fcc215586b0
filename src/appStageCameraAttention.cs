/*
 * Attention camera that moves in a straight line from its set position to a target point and stops
 * there. Its state machine runs init, which requests going right away. Going fixes the direction
 * once and steps along it, and end marks completion, which IsMove reports.
 */
using UnityEngine;

/// <summary>
/// カメラの注目
/// </summary>
public class appStageCameraAttention : sysCameraBase
{
	private sysStateMachine			m_State			= null;
	
	private Vector3					m_TagPos		= Vector3.zero;
	private Vector3					m_Pos			= Vector3.zero;
	private Vector3					m_Dir			= Vector3.zero;

	float							m_MinX			= float.MinValue;
	float							m_MaxX			= float.MaxValue;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appStageCameraAttention( string name ) : base( name )
	{
		m_State			= new sysStateMachine();
		m_State.AddState( "init",	new sysStateMachine.StateMethod( StateInit_Begin ),		null,	null );
		m_State.AddState( "going",	new sysStateMachine.StateMethod( StateGoing_Begin ),	new sysStateMachine.StateMethod( StateGoing ),	null );
		m_State.AddState( "end",	new sysStateMachine.StateMethod( StateEnd_Begin ),		null,	null );
		m_State.Reset( "init" );
	}
	
	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		m_State.Update();
	}

	/// <summary>
	/// 座標をセット
	/// </summary>
	public override void SetPos( Vector3 pos )
	{
		m_Pos		= pos;
	}
	
	/// <summary>
	/// 座標を取得
	/// </summary>
	/// <returns></returns>
	public override Vector3 GetPos()
	{
		return m_Pos;
	}

	/// <summary>
	/// 目標位置をセット（Objectバージョン）
	/// </summary>
	public void SetTargetPos( GameObject obj, Vector3 offset )
	{
		m_TagPos	= obj.transform.position + offset;
	}
	
	/// <summary>
	/// 目標位置をセット（直接指定）
	/// </summary>
	public void SetTargetPos( Vector3 pos )
	{
		m_TagPos	= pos;
	}

	/// <summary>
	/// 目標位置をセット（座標＋オフセットで設定バージョン）
	/// </summary>
	public void SetTargetPos( Vector3 pos, Vector3 offset )
	{
		m_TagPos	= pos + offset;
	}

	/// <summary>
	/// カメラ移動可能領域を設定
	/// </summary>
	public override void SetRange( float minx, float miny, float maxx, float maxy )
	{
		m_MinX	= minx;
		m_MaxX	= maxx;
		
		// 範囲補正できるところは補正しておこう。
		if( m_Pos.x < m_MinX ) { 	m_Pos.x	= m_MinX;	}
		if( m_Pos.x > m_MaxX ) { 	m_Pos.x	= m_MaxX;	}
	}

	/// <summary>
	/// These only store the bound; StateGoing applies it to the target X on each step.
	/// </summary>
	public override void SetRangeMinX( float minx )	{	m_MinX	= minx;	}
	public override void SetRangeMaxX( float maxx )	{	m_MaxX	= maxx;	}


	#region State
	void StateInit_Begin( sysStateMachine state )
	{
		m_State.RequestState( "going" );
	}	

	void StateGoing_Begin( sysStateMachine state )
	{
		// The direction is fixed here, so SetPos and SetTargetPos need to be called before going
		// begins. If the target and position are the same, the zero direction ends the move on the
		// first step.
		m_Dir	= ( m_TagPos - m_Pos ).normalized;
	}

	void StateGoing( sysStateMachine state )
	{
		// Moves a fixed 0.3 units per update, regardless of frame time; only the target's X is
		// clamped, and this happens on every step.
		m_Pos	+= m_Dir * 0.3f;
		m_TagPos.x	= Mathf.Clamp( m_TagPos.x, m_MinX, m_MaxX );
		
		Vector3 dif		= m_TagPos - m_Pos;
		Vector3 nextDir	= dif.normalized;
		// The dot product of the original direction and the current direction to the target drops
		// to zero or below once the position reaches or passes the target.
		float	x		= Vector3.Dot( m_Dir, nextDir );
		// Once the camera reaches or passes the target, the camera snaps to the
		// target and ends.
		if( x <= 0f )
		{
			m_Pos	= m_TagPos;
			m_State.RequestState( "end" );
		}
	}

	void StateEnd_Begin( sysStateMachine state )
	{
		// 終了
	}
	#endregion // State


	/// <summary>
	/// 移動しているか
	/// </summary>
	public override bool IsMove()
	{
		return m_State.GetCurrentStateName() != "end";
	}
};
