/*
 * Zoom-out camera that starts at the operator's position and moves its z outward by a set offset
 * over one second. It leaves x and y alone except for clamping x to the range.
 */
using UnityEngine;
//! カメラズームアウト演出
public class appCameraZoomOut : sysCameraBase
{
	float		m_Elapse		= 0.0f;
	float		m_TimeMax		= 1f;
	Vector3		m_BasePos		= Vector3.zero;
	Vector3		m_Pos			= Vector3.zero;
	float		m_ZoomOffset	= 50f;
	float		m_MinX			= float.MinValue;
	float		m_MaxX			= float.MaxValue;

	//! コンストラクタ
	public appCameraZoomOut( string name ) : base( name )
	{
	}

	//! 初期化
	public override void Initialize()
	{
		base.Initialize();

		m_BasePos	= m_Pos		= appCameraOperator.instance.GetPos();
	}
	
	//! 更新
	public override void Update()
	{
		m_Elapse		+= sysTimerManager.DeltaTime;
		float	rate	= Mathf.Clamp01( m_Elapse / m_TimeMax );
		// The move is linear in time: with the default offset of 50, half a second in gives base z
		// plus 25, and after one second z stays at base plus the offset.
		m_Pos.z			= m_BasePos.z + m_ZoomOffset * rate;
	}
	
	//! 座標を取得
	public override Vector3 GetPos()
	{
		Vector3 pos	= m_Pos;
		return pos;
	}
	
	//! 座標をセット
	public override void SetPos( Vector3 pos )
	{
		m_Pos	= pos;
	}

	//! ズームオフセットをセット
	public void SetZoomOffset( float zoom )
	{
		m_ZoomOffset	= zoom;
	}

	//! カメラ移動可能領域を設定
	public override void SetRange( float minx, float miny, float maxx, float maxy )
	{
		// Only x is limited; the y bounds are ignored, and the current x is clamped at once.
		m_MinX	= minx;
		m_MaxX	= maxx;

		//範囲補正できるところは補正しておこう。
		if( m_Pos.x < m_MinX ) { 	m_Pos.x	= m_MinX; }
		if( m_Pos.x > m_MaxX ) { 	m_Pos.x	= m_MaxX; }
	}
	
	public override void SetRangeMinX( float minx )	{	m_MinX	= minx;	if( m_Pos.x < m_MinX ) { 	m_Pos.x	= m_MinX;	} }
	public override void SetRangeMaxX( float maxx )	{	m_MaxX	= maxx;	if( m_Pos.x > m_MaxX ) { 	m_Pos.x	= m_MaxX; }	}

	//! 移動しているか
	public override bool IsMove()
	{
		// Stays true until one second of time has built up.
		return m_Elapse < m_TimeMax;
	}
}
