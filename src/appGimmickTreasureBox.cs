/*
 * Treasure box gimmick that stores drop items, launch powers and auto-open settings, and exposes
 * them through getters. Creators fill the drop list with SetDropParam, AddDropParam or the two
 * conversion helpers, and set launch powers either directly or with SetAutoPower, which picks a
 * sideways power from the box's position relative to the camera edges. SetupAction registers the
 * Nut and Dead actions on the box. GetDrawOffset and LateUpdateTransform both add the same
 * lens-shift height, so the reported offset and the drawn position rise together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class appGimmickTreasureBox : appGimmick 
{
	const float LENS_SHIFT_OFFSET_Y_MIN = 0f;
	/// <summary>
	/// Y offsets at the near (4.5) and far (11.5) ends of the depth range; depths in between are
	/// interpolated.
	/// </summary>
	const float LENS_SHIFT_OFFSET_Y_MAX_IN_MAXZ = 0.4f;
	const float LENS_SHIFT_OFFSET_Y_MAX_IN_MINZ = 0.1f;
	const float LENS_SHIFT_BASE_MIN = 0.216f;
	/// <summary>
	/// Works out to 0.9; a stage lens shift at or below 0.216 gives no offset, and one at or above
	/// 0.9 gives the full depth-based offset.
	/// </summary>
	const float LENS_SHIFT_BASE_MAX = LENS_SHIFT_BASE_MIN + 0.684f;
	const float LENS_SHIFT_Z_MIN = 4.5f;
	const float LENS_SHIFT_Z_MAX = 11.5f;

	float m_UpperPower = 0f;
	float m_ForwardPower = 0f;
	bool m_IsAutoOpen = false;
	float m_DelayOpenTime = 0f;
	bool m_IsForceDummyCrystal = false;
	appObjectElement m_CreatorElem = null;

	List<appObjectData.DropBase.Item> m_DropList = new List<appObjectData.DropBase.Item>();

	//-----------------------------------------------
	// 
	//-----------------------------------------------

	// オープンするまでの猶予時間.
	public float delayOpenTime {
		get { return m_DelayOpenTime; }
		set { m_DelayOpenTime = value; }
	}

	// ドロップのダミー水晶かどうかのフラグ.
	public bool IsForceDummyCrystal {
		get { return m_IsForceDummyCrystal; }
		set { m_IsForceDummyCrystal = value; }
	}

	// 箱を設置したエレメント.
	public appObjectElement creatorElem {
		get { return m_CreatorElem; }
	}

	//-----------------------------------------------
	// 
	//-----------------------------------------------

	/**
	 * 初期化.
	 */
	public override bool Initialize( appObjectElement element )
	{
		// On failure the box stays uninitialized and the action pause flag is not cleared.
		if ( !base.Initialize( element ) )
		{
			return false;
		}

		SetActionPause( false );

		return true;
	}

	public override Vector3 GetDrawOffset()
	{
		// The depth is added to the element offset here. LateUpdateTransform instead uses the draw
		// depth alone, so the two can pass different depths to GetLensShiftOffsetY.
		Vector3 offset = m_ElementBase.GetOffset();
		offset.z += GetDrawDepth();

		// Z値によって、レンズシフトを考慮したオフセットを求める
		offset.y += GetLensShiftOffsetY( offset.z );

		return offset;
	}

	float GetLensShiftOffsetY( float posZ )
	{
		// Example: posZ 8 gives zRate (8-4.5)/7 = 0.5 and lensShiftY 0.25. A stage lens shift of
		// 0.558 gives rate 0.5, so the result is 0.125.
		float zRate = Mathf.Clamp01((posZ - LENS_SHIFT_Z_MIN) / (LENS_SHIFT_Z_MAX - LENS_SHIFT_Z_MIN));
		float lensShiftY = Mathf.Lerp(LENS_SHIFT_OFFSET_Y_MAX_IN_MINZ, LENS_SHIFT_OFFSET_Y_MAX_IN_MAXZ, zRate);

		appTeam team = GetTeam();

		if (team != null && team.stageSetting != null)
		{
			float rate = (GetTeam().stageSetting.GetLensShiftY() - LENS_SHIFT_BASE_MIN) / (LENS_SHIFT_BASE_MAX - LENS_SHIFT_BASE_MIN);
			rate = Mathf.Clamp01(rate);
			return Mathf.Lerp(LENS_SHIFT_OFFSET_Y_MIN, lensShiftY, rate);
		}

		// Without a team or stage setting, the full depth-based offset is used.
		return lensShiftY;
	}

	protected override void LateUpdateTransform()
	{
		Vector3 position = m_ElementBase.GetPos();
		Vector3 scale = GetDrawScl();

		position.z = GetDrawDepth();

		// レンズシフトを考慮したオフセットを求める
		position.y += GetLensShiftOffsetY( position.z );

		if ( !m_SelectAnim.isEndAnim )
		{
			// While the select animation runs, its scale multiplies the draw scale component by
			// component.
			scale = Vector3.Scale( m_SelectAnim.Scale, scale );
		}

		// Shaker offset is subtracted after the element offset is added, so shaking moves the box
		// around its lens-shifted spot.
		m_Transform.localPosition = position + m_ElementBase.GetOffset() - m_Shaker.offset;
		m_Transform.localScale = scale;
	}

	protected override void SetupHit()
	{
		base.SetupHit();
		// The box takes no damage hits.
		SetDamageHitEnable(false);
	}

	protected override void SetupAction()
	{
		if ( m_Action != null )
		{
			m_Action.Add( new appGimmickTreasureBoxAction_Nut( this ) );
			m_Action.Add( new appGimmickTreasureBoxAction_Dead( this ) );
		}
	}

	public override appObjectData.DropBase.Box[] CreateDropItem( appCommonParam.DropType dropType )
	{
		// Drop contents are held in m_DropList and read with GetItemDropDatas, not through this
		// override.
		return null;
	}

	public void SetDropParam( appObjectData.DropBase.Item drop, appObjectElement creatorElem )
	{
		// The creator is recorded even when drop is null; only a non-null drop replaces the list.
		m_CreatorElem = creatorElem;

		if ( drop != null )
		{
			m_DropList.Clear();
			m_DropList.Add( drop );
		}
	}

	public void SetDropParam( appObjectData.DropBase.Item[] drops, appObjectElement creatorElem )
	{
		m_CreatorElem = creatorElem;

		if ( drops != null )
		{
			m_DropList.Clear();
			// Replaces the whole list. A null array keeps the old drops.
			m_DropList.AddRange( drops );
		}
	}

	public void AddDropParam( appObjectData.DropBase.Item drop )
	{
		if ( drop != null )
		{
			// Appends without checking for duplicates, so the same item added twice drops twice.
			m_DropList.Add( drop );
		}
	}

	public void AddDropParamCrystalShared( int sharedNum )
	{
		appObjectData.DropBase.Item param = new appObjectData.DropBase.Item();
		if ( param != null )
		{
			param.id   = 0;
			param.type = appCommonParam.ItemType.CRYSTAL_SHARD;
			param.cnt  = sharedNum;
			AddDropParam( param );
		}
	}

	public void AddDropParamFromItemParam( appNetworkElement.DataItem[] itemParams )
	{
		if ( itemParams == null || itemParams.Length == 0 ) return;
		for ( int i = 0, num = itemParams.Length; i < num; ++i ) {
			appObjectData.DropBase.Item param = new appObjectData.DropBase.Item();
			if ( param != null )
			{
				// Each network entry becomes one drop item with its id, type cast to ItemType, and
				// count.
				param.id   = itemParams[i].item_id;
				param.type = (appCommonParam.ItemType)itemParams[i].item_type;
				param.cnt  = itemParams[i].cnt;
				AddDropParam( param );
			}
		}
	}

	public void SetAutoPower()
	{
		// 上方向
		m_UpperPower = UnityEngine.Random.Range(15,22);
		// 前もしくは後ろ
		m_ForwardPower = UnityEngine.Random.Range(-4,4);

		//プレイヤーに近い方に飛ばす
		if( appCameraOperator.instance != null ){
			sysCameraBase camera = appCameraOperator.instance.GetCamera();
			if( camera != null )
			{
				Vector3 self      = GetPosOffset();
				Vector3 rightSide = camera.GetRightCenterWorldPoint( GetDrawDepth() );
				// Negative means the box is left of the camera's right-edge point at the box's
				// draw depth.
				float value       = self.x - rightSide.x;
				if( value < 0.0f ) {
					if( value > -4.0f ) {
						if( value < -1.0f ) {
							// Example: value -2.5 draws a float in -6 to 1.0. Within 1 unit of the
							// edge the range is -6 to -2.
							m_ForwardPower = UnityEngine.Random.Range( -6.0f, value * -0.4f );
						} else {
							m_ForwardPower = UnityEngine.Random.Range( -6, -1 );
						}
						return;
					}
				} else {
					//優先して左側に行く
					m_ForwardPower = UnityEngine.Random.Range( -6, -4 );
					return;
				}

				// Reached only when the box is 4 or more units left of the right edge.
				Vector3 leftSide  = camera.GetLeftCenterWorldPoint( GetDrawDepth() );
				value = self.x - leftSide.x;
				if( value > 0.0f ) {
					if( value < 4.0f ) {
						if( value > 1.0f ) {
							m_ForwardPower = UnityEngine.Random.Range( 6.0f, value * -0.4f );
						} else {
							m_ForwardPower = UnityEngine.Random.Range( 6, 1 );
						}
						return;
					}
				} else {
					//優先して右側に行く
					m_ForwardPower = UnityEngine.Random.Range( 6, 4 );
					return;
				}

				// At least 4 units inside both edges, the power is drawn again from -4 to 3.
				m_ForwardPower = UnityEngine.Random.Range(-4,4);
			}
		}
	}

	public void SetUpperPower( float value )
	{
		m_UpperPower = value;
	}

	public void SetForwardPower( float value )
	{
		m_ForwardPower = value;
	}

	public void SetAutoOpen( bool isAutoOpen, float time )
	{
		m_IsAutoOpen = isAutoOpen;
		// The delay is stored even when auto open is off.
		m_DelayOpenTime = time;
	}

	public void SetAutoOpen( bool isAutoOpen )
	{
		SetAutoOpen( isAutoOpen, 0.0f );
	}

	public appObjectData.DropBase.Item[] GetItemDropDatas()
	{
		// Returns a copy, so changes to the array do not touch the stored list.
		return m_DropList.ToArray();
	}

	public float GetUpperPower()
	{
		return m_UpperPower;
	}

	public float GetForwardPower()
	{
		return m_ForwardPower;
	}

	public bool IsAutoOpen()
	{
		return m_IsAutoOpen;
	}

	public override bool IsActionPause()
	{
		// The box never reports itself paused, whatever the flag set in Initialize.
		return false;
	}

	protected override void StateSetup_End( sysStateMachine state )
	{
		base.StateSetup_End( state );
		// A box that is not auto-opened plays the generate effect and is selected when setup ends.
		if( !m_IsAutoOpen ){
			CreateEffect_Ganerate();
			SelectOn(true);
		}
	}
}
