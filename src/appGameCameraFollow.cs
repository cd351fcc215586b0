/*
 * Follow camera that trails a character or a fixed point. Each Update eases the zoom, lens shift,
 * a screen-aspect Y offset and the X/Y position toward their targets. It uses CalcTarget to place
 * the target three quarters of the way across the screen, within an X range. The stored position
 * does not include the auto Y offset, which GetPos adds when read. The camera also sets the
 * stage's far background layer from its own Y. While disabled, the screen-edge world point getters
 * return a snapshot taken when the camera was disabled.
 */
using UnityEngine;

public class appGameCameraFollow : sysCameraBase
{
	#region Fields
	/// <summary>
	/// Default fraction of the remaining gap that position, lens shift and auto offset close on
	/// each call; the ChangeFollowTarget overloads without a rate use this value.
	/// </summary>
	private static float CAMERA_INTERP = 0.04f;

	//! 追尾するキャラ
	appChara			m_Chara				= null;
	/// <summary>
	/// m_AutoOffsetY is the goal, recomputed every update; m_TargetAutoOffsetY is the eased value
	/// that GetPos actually adds.
	/// </summary>
	float				m_AutoOffsetY		= 0f;
	float				m_TargetAutoOffsetY	= 0f;
	float				m_OffsetY			= 0f;
	//! 現在のズーム
	float				m_Zoom				= 0f;
	//! 目標のズーム
	float				m_ZoomTarget		= 0f;
	//! 移動可能X最小位置
	float				m_MinX				= 0f;
	//! 移動可能X最大位置
	float				m_MaxX				= 0f;
	//! 目標のキャラのY座標のオフセットを自動で変更
	bool				m_FlagAutoOffsetY	= false;
	//! カメラ値が更新できるならたつ
	bool				m_IsValid			= true;

	//! カメラが向かう目標中心座標
	Vector3				m_TargetPos			= Vector3.zero;
	//! 今のカメラー座標
	Vector3				m_Pos				= Vector3.zero;
	//! LensShiftの値
	Vector2				m_LensShiftValue	= Vector2.zero;
	//! 追尾レート
	float				m_InterpRate		= CAMERA_INTERP;

	//! 左上のワールド座標
	Vector3				m_LeftTopWorldPoint			= Vector3.zero;
	//! 左中のワールド座標
	Vector3				m_LeftCenterWorldPoint		= Vector3.zero;
	//! 左下のワールド座標
	Vector3				m_LeftBottomWorldPoint		= Vector3.zero;

	//! 上中のワールド座標
	Vector3				m_TopCenterWorldPoint		= Vector3.zero;
	//! 中央のワールド座標
	Vector3				m_CenterWorldPoint			= Vector3.zero;
	//! 下中のワールド座標
	Vector3				m_BottomCenterWorldPoint	= Vector3.zero;

	//! 右上のワールド座標
	Vector3				m_RightTopWorldPoint		= Vector3.zero;
	//! 右中のワールド座標
	Vector3				m_RightCenterWorldPoint		= Vector3.zero;
	//! 右下のワールド座標
	Vector3				m_RightBottomWorldPoint		= Vector3.zero;
	#endregion

	#region Functions
	//! コンストラクタ
	public appGameCameraFollow( string name ) : base( name )
	{
	}

	/// <summary>
	/// Returns a Y shift based on how far the screen aspect is from 1.778. Example: 2560x1080 gives
	/// 2.370 - 1.778 = 0.592. That is 0.71 without auto offset, or 0.948 plus zoom times 0.035 with
	/// it (zoom 20 adds 0.7, for 1.648).
	/// </summary>
	public static float	CalcOffsetY( bool autoOffset, float zoom ) {
		// アスペクト比を補正
		float mod = (float)Screen.width / (float)Screen.height - 1.778f;
		if( !autoOffset ) {
			return mod * 1.2f;
		}
		return mod * 1.6f + zoom * 0.035f;
	}

	//! 初期化
	public override void Initialize()
	{
		base.Initialize();
		
		m_MinX	= 0f;
		m_MaxX	= 50f;
	}
	
	//! 解放
	public override void Release()
	{
		base.Release();
	}

	//! 更新
	public override void Update()
	{
		// 60fps補正
		float delta	= sysTimerManager.DeltaTime;
		// The frame delta is capped at three times sysTimerManager.Fps, which limits the zoom step
		// after a long frame. At 0.016 the rate is 0.04, so each update closes 4% of the zoom gap.
		delta		= ( delta > sysTimerManager.Fps * 3f ) ? sysTimerManager.Fps * 3f : delta;
		float rate	= delta * 2.5f;

		m_Zoom		+= ( m_ZoomTarget - m_Zoom ) * rate;

		// Uses the eased zoom rather than the zoom goal, so the offset moves along with the zoom
		// change.
		m_AutoOffsetY	= CalcOffsetY( m_FlagAutoOffsetY, m_Zoom );	

		// ターゲット座標取得
		Vector3 target		= CalcTarget( false );
		
		// レンズシフト計算
		m_LensShift			= m_LensShift + ( m_LensShiftValue - m_LensShift ) * m_InterpRate;

		// オートサイズ用の補正
		m_TargetAutoOffsetY	+= ( m_AutoOffsetY - m_TargetAutoOffsetY ) * m_InterpRate;

		// 座標計算
		m_Pos.x		+= ( target.x - m_Pos.x ) * m_InterpRate;
		// Position, lens shift and auto offset move by a fixed fraction per call rather than per
		// second, so their speed depends on the frame rate.
		m_Pos.y		+= ( target.y - m_Pos.y ) * m_InterpRate;
		// Z is copied straight from the target, whose z is the already eased m_Zoom.
		m_Pos.z		= target.z;

		if( appStageManager.HasInstance() ) {
			appCameraOperator opecam = appCameraOperator.instance;
			if( opecam != null ) {
				appStageFar stagefar = appStageManager.instance.GetFar() as appStageFar;
				if( stagefar != null ) {
					Vector3 farpos = opecam.farOffset;
					// The far layer's Y is the operator's far offset plus this camera's Y times
					// farScale, plus 12 more when auto offset is on. This step is skipped unless a
					// stage manager, the operator and an appStageFar far layer all exist.
					farpos.y	+= m_Pos.y * opecam.farScale;
					if( m_FlagAutoOffsetY ) {
						farpos.y	+= 12f;
					}
					stagefar.SetCameraPos( farpos );
				}
			}
		}
	}

	/// <summary>
	/// With everyFollow true, m_OffsetY is always added to the target Y. With false, the current
	/// camera Y is kept while the followed character's IsFloorHitResult is false, which holds
	/// vertical tracking until then.
	/// </summary>
	public Vector3 CalcTarget( bool everyFollow )
	{
		Camera cam	= Camera.main;
	
		// 目標となるオブジェクトの座標を取得
		Vector3 target	= ( m_Chara != null ) ? m_Chara.GetGroundDownPos() : m_TargetPos;

		// カメラのZ座標
		float camZ		= m_Zoom;
		
		// 移動させたいスクリーン座標X
		float percent	= 0.75f;
		// At depth m_Zoom, this measures the world distance from the camera's X to the point 75%
		// across the screen. Adding that distance to the target X puts the target at that screen
		// point, and the result is then clamped to the X range.
		Vector3 screenpos	= new Vector3( Screen.width * percent, 0f, camZ );
		
		// スクリーン座標をワールド座標で取得
		Vector3 worldpos	= cam.ScreenToWorldPoint( screenpos );

		// 右端までのオフセットを取得
		float offsetx		= cam.transform.position.x - worldpos.x;

		// 目標となる地点を取得
		float actualx		= target.x + offsetx;
		float roty			= m_Pos.y;

		// 目標となる座標を作成
		Vector3 pos		= target;
		pos.x			= Mathf.Clamp( actualx, m_MinX, m_MaxX );
		if( !everyFollow  ) {
			if( m_Chara != null && !m_Chara.IsFloorHitResult() ) {
				pos.y		= roty;
			} else {
				pos.y		+= m_OffsetY;
			}
		} else {
			pos.y		+= m_OffsetY;
		}
		pos.z			= m_Zoom;

		return( pos );
	}

	//! X方向の移動可能な最小座標
	public override float GetRangeMinX()
	{
		return( m_MinX );
	}

	//! X方向の移動可能な最大座標
	public override float GetRangeMaxX()
	{
		return( m_MaxX );
	}

	//! カメラ移動可能領域を設定
	public override void SetRange( float minx, float miny, float maxx, float maxy )
	{
		// This clamps the stored position at once. SetRangeMinX and SetRangeMaxX below only store
		// the bound, which then takes effect through the clamp in CalcTarget.
		m_MinX	= minx;
		m_MaxX	= maxx;

		// 範囲補正できるところは補正しておこう。
		if( m_Pos.x < m_MinX ) { 	m_Pos.x	= m_MinX;	}
		if( m_Pos.x > m_MaxX ) { 	m_Pos.x	= m_MaxX;	}
	}
	
	public override void SetRangeMinX( float minx )	{	m_MinX = minx;	}
	public override void SetRangeMaxX( float maxx )	{	m_MaxX = maxx;	}

	//! 座標を取得
	public override Vector3 GetPos()
	{
		// m_Pos holds the position without the auto Y offset, which is added only here; values
		// passed to SetPos are likewise treated as having no offset.
		Vector3 pos	= m_Pos;
		pos.y		+= m_TargetAutoOffsetY;
		return pos;
	}

	//! 座標をセット
	public override void SetPos( Vector3 pos )
	{
		m_Pos	= pos;
	}

	//! ズームを取得
	public override float GetZoom()
	{
		// Returns the zoom goal, not the zoom as currently eased.
		return m_ZoomTarget;
	}

	//! ズームをセット
	public override void SetZoom( float zoom )
	{
		m_ZoomTarget	= zoom;
	}
	
	//! OffsetYを取得
	public override float GetOffsetY()
	{
		return m_OffsetY;
	}
	
	//! OffsetYをセット
	public override void SetOffsetY( float offset )
	{
		m_OffsetY	= offset;
	}
	
	//! レンズシフトの値をセット
	public override void SetLensShift( float x, float y )
	{
		// Sets only the goal; Update eases m_LensShift toward it by m_InterpRate on each call.
		m_LensShiftValue.x	= x;
		m_LensShiftValue.y	= y;
	}

	//! レンズシフトの値を滑らかに移動させずにセット
	public void SetLensShiftImmidiate( float x, float y )
	{
		m_LensShiftValue.x	= x;
		m_LensShiftValue.y	= y;
		m_LensShift			= m_LensShiftValue;
	}

	//! オートサイズフラグをセット
	public void SetAutoOffsetY( bool sw )
	{
		m_FlagAutoOffsetY	= sw;
	}

	//! オートサイズフラグをセット (直接代入)
	public void SetAutoOffsetYImmidiate( bool sw )
	{
		m_FlagAutoOffsetY	= sw;
		// Skips easing by jumping both the auto offset and the zoom to their final values for the
		// zoom goal.
		m_TargetAutoOffsetY	= CalcOffsetY( m_FlagAutoOffsetY, m_ZoomTarget );
		m_Zoom				= m_ZoomTarget;
	}

	//! オートサイズフラグを返す
	public bool GetAutoOffsetY()
	{
		return m_FlagAutoOffsetY;
	}
	
	//! 追尾するオブジェクトを変更
	public void ChangeFollowTarget( appChara chara, bool leap, float interpRate )
	{
		m_Chara			= chara;
		m_InterpRate	= interpRate;

		// With leap true, the camera glides to the new target at interpRate; with false, zoom and
		// position snap to it at once.
		if( !leap )
		{
			// カメラ補間のスピードが遅い(0.04)ので一気に移動
			m_Zoom		= m_ZoomTarget;
			m_Pos		= CalcTarget( true );
		}
	}

	//! 追尾するオブジェクトを変更
	public void ChangeFollowTarget( appChara chara, bool leap )
	{
		ChangeFollowTarget( chara, leap, CAMERA_INTERP );
	}
	//! 追尾するオブジェクトを変更
	public void ChangeFollowTarget( Vector3 target, bool leap, float interpRate )
	{
		m_Chara			= null;

		// 目標座標を設定
		m_TargetPos		= target;
		m_InterpRate	= interpRate;

		if( !leap )
		{
			// カメラ補間のスピードが遅い(0.04)ので一気に移動
			m_Zoom		= m_ZoomTarget;
			m_Pos		= CalcTarget( true );
		}
	}

	//! 追尾するオブジェクトを変更
	public void ChangeFollowTarget( Vector3 target, bool leap )
	{
		ChangeFollowTarget( target, leap, CAMERA_INTERP );
	}

	//! 指定された奥行(z)のスクリーンの左上の位置を取得します
	public override Vector3 GetLeftTopWorldPoint( float z )
	{
		// While disabled, returns the value captured in OnDisabled; the other eight edge getters
		// work the same way.
		if( !m_IsValid ) {
			return m_LeftTopWorldPoint;
		}
		return base.GetLeftTopWorldPoint( z );
	}

	//! 指定された奥行(z)のスクリーンの左中の位置を取得します
	public override Vector3 GetLeftCenterWorldPoint( float z )
	{
		if( !m_IsValid ) {
			return m_LeftCenterWorldPoint;
		}
		return base.GetLeftCenterWorldPoint( z );
	}

	//! 指定された奥行(z)のスクリーンの左下の位置を取得します
	public override Vector3 GetLeftBottomWorldPoint( float z )
	{
		if( !m_IsValid ) {
			return m_LeftBottomWorldPoint;
		}
		return base.GetLeftBottomWorldPoint( z );
	}

	//! 指定された奥行(z)のスクリーンの上中の位置を取得します
	public override Vector3 GetTopCenterWorldPoint( float z )
	{
		if( !m_IsValid ) {
			return m_TopCenterWorldPoint;
		}
		return base.GetTopCenterWorldPoint( z );
	}

	//! 指定された奥行(z)のスクリーンの中央の位置を取得します
	public override Vector3 GetCenterWorldPoint( float z )
	{
		if( !m_IsValid ) {
			return m_CenterWorldPoint;
		}
		return base.GetCenterWorldPoint( z );
	}

	//! 指定された奥行(z)のスクリーンの下中の位置を取得します
	public override Vector3 GetBottomCenterWorldPoint( float z )
	{
		if( !m_IsValid ) {
			return m_BottomCenterWorldPoint;
		}
		return base.GetBottomCenterWorldPoint( z );
	}

	//! 指定された奥行(z)のスクリーンの右上の位置を取得します
	public override Vector3 GetRightTopWorldPoint( float z )
	{
		if( !m_IsValid ) {
			return m_RightTopWorldPoint;
		}
		return base.GetRightTopWorldPoint( z );
	}

	//! 指定された奥行(z)のスクリーンの右中の位置を取得します
	public override Vector3 GetRightCenterWorldPoint( float z )
	{
		if( !m_IsValid ) {
			return m_RightCenterWorldPoint;
		}
		return base.GetRightCenterWorldPoint( z );
	}

	//! 指定された奥行(z)のスクリーンの右下の位置を取得します
	public override Vector3 GetRightBottomWorldPoint( float z )
	{
		if( !m_IsValid ) {
			return m_RightBottomWorldPoint;
		}
		return base.GetRightBottomWorldPoint( z );
	}

	//! カメラが有効になったとき
	public override void OnEnabled()
	{
		// Only the goal offset is recomputed here; the eased m_TargetAutoOffsetY keeps its old
		// value and moves toward the goal in later updates.
		m_AutoOffsetY	= CalcOffsetY( m_FlagAutoOffsetY, m_Zoom );
		m_IsValid		= true;		
	}

	//! カメラが無効になったとき
	public override void OnDisabled()
	{
		// Requires appTeamManager.localPlayer to be set. If the player has no object layer, the
		// snapshots keep whatever values they held before.
		appObjectLayer layer	= appTeamManager.localPlayer.GetObjectLayer();
		if( layer != null ) {
			Vector3	depth	= layer.GetDepth();
			// These calls run before m_IsValid is cleared, so they still query the base class and
			// capture live screen points at the layer's depth.
			m_LeftTopWorldPoint		= GetLeftTopWorldPoint( depth.z );
			m_LeftCenterWorldPoint	= GetLeftCenterWorldPoint( depth.z );
			m_LeftBottomWorldPoint	= GetLeftBottomWorldPoint( depth.z );
			m_TopCenterWorldPoint	= GetTopCenterWorldPoint( depth.z );
			m_CenterWorldPoint		= GetCenterWorldPoint( depth.z );
			m_BottomCenterWorldPoint= GetBottomCenterWorldPoint( depth.z );
			m_RightTopWorldPoint	= GetRightTopWorldPoint( depth.z );
			m_RightCenterWorldPoint	= GetRightCenterWorldPoint( depth.z );
			m_RightBottomWorldPoint	= GetRightBottomWorldPoint( depth.z );
		}
		m_IsValid	= false;
	}

	#endregion
}
