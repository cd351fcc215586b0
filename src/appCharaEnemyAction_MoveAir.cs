/*
 * Moves the owner in a straight line from its current position to a target. The target is picked
 * from the owner's MoveTargetList by the index in m_Work, and the move lasts the target's
 * MoveTime. When the time has passed, it requests the idle action. OnBegin checks the list, the
 * index, the stage and the area, and falls back to idle on any failure. It then resolves the
 * target by type: area-relative, absolute, or the spawn position of an enemy with a matching
 * reference id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class appCharaEnemyAction_MoveAir : appCharaAction
{
	/// <summary>
	/// The start and target positions are fixed in OnBegin. m_WorkPos is rewritten from them each
	/// frame.
	/// </summary>
	private Vector3 m_StartPos = Vector3.zero;
	private Vector3 m_WorkPos = Vector3.zero;
	private Vector3 m_TargetPos = Vector3.zero;
	
	private appCharaElement.MoveTargetInfo m_MoveTargetInfo;
	
	/// <summary>
	/// Holds the interpolated air height fed to the element each frame in air mode.
	/// </summary>
	private float m_WorkAirHeight;

	// Constructor/Destructor
	public appCharaEnemyAction_MoveAir( appChara owner ) : base( "moveAir", appCharaAction.Type.MOVE_AIR, owner )
	{
	}
	public appCharaEnemyAction_MoveAir( string name, appCharaAction.Type actType, appChara owner ) : base( name, actType, owner )
	{
	}

	// Member Functions
	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize( controller ) ) {
			return false;
		}
		return true;
	}
	public override void Release()
	{
		base.Release();
	}
	public override bool UpdateOperation()
	{
		appObject.OperationType operationType = m_Owner.element.GetOperationType();

		return false;
	}
	
	public override void Update()
	{
		base.Update();
		
		// The elapsed fraction of the move is capped at 1. For example, a timer of 1.5 with a
		// MoveTime of 2 gives 0.75.
		float timeRatio = m_Timer / m_MoveTargetInfo.MoveTime;
		if( timeRatio > 1.0f ) {
			timeRatio = 1.0f;
		}
		
		// In air mode, the air range is zeroed and the interpolated height goes to the element as
		// its air height. Only x and y are lerped, so z stays at the start value copied in
		// OnBegin.
		if( m_Owner.isAirMode ) {
			m_Owner.elementBase.SetAirRange( 0f );
			m_WorkAirHeight = Mathf.Lerp( m_StartPos.y, m_TargetPos.y, timeRatio );
			m_Owner.elementBase.SetAirHeight( m_WorkAirHeight );
			m_WorkPos.x = Mathf.Lerp( m_StartPos.x, m_TargetPos.x, timeRatio );
			m_WorkPos.y = m_WorkAirHeight;
			m_Owner.SetPos( m_WorkPos );
		}
		else {
			m_WorkPos = Vector3.Lerp( m_StartPos, m_TargetPos, timeRatio );
			m_Owner.SetPos( m_WorkPos );
		}
		
		// 移動終了
		if( m_Timer > m_MoveTargetInfo.MoveTime ) {
			m_Owner.RequestAction( appCharaAction.Type.NUT );
		}
	}

	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeTo( actionType ) ) {
			return false;
		}
		return true;
	}

	public override bool IsActionChangeFrom( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeFrom( actionType ) ) {
			return false;
		}
		return true;
	}

	public override void OnBegin()
	{
		List<appCharaElement.MoveTargetInfo> moveTargetList = m_Owner.element.MoveTargetList;
		// m_Work is cast to an int, so 2.0 picks the third entry.
		int targetIndex = (int)m_Work;
		// A missing list or an out-of-range index cancels the move before base.OnBegin runs.
		if( moveTargetList == null || targetIndex < 0 || targetIndex >= moveTargetList.Count ) {
			m_Owner.RequestAction( appCharaAction.Type.NUT );
			return;
		}

		appStageSetting ss = appTeamManager.localTeam.stageSetting;
		if( ss == null ) {
			m_Owner.RequestAction( appCharaAction.Type.NUT );
			return;
		}

		appStageSetting.AreaInfo areaInfo = ss.GetCurrentArea();
		if( areaInfo == null ) {
			m_Owner.RequestAction( appCharaAction.Type.NUT );
			return;
		}
		
		base.OnBegin();
		m_MoveTargetInfo = moveTargetList[ targetIndex ];

		m_StartPos = m_Owner.GetPos();
		m_WorkPos = m_StartPos;
		// The target stays at zero if the type matches no case, or if no attach target is found.
		m_TargetPos = Vector3.zero;
		m_WorkAirHeight = m_Owner.elementBase.GetAirHeight();

		switch( m_MoveTargetInfo.Type ) {
		case appCharaElement.MoveTargetType.AREA_RELATIVE:
			OnBeginForAreaRelative( areaInfo );
			break;
		case appCharaElement.MoveTargetType.ABSOLUTE:
			OnBeginForAbsolute();
			break;
		case appCharaElement.MoveTargetType.OBJECT_ATTACH:
			OnBeginForObjectAttach( areaInfo );
			break;
		}
	}

	public void OnBeginForAreaRelative( appStageSetting.AreaInfo areaInfo )
	{
		if( areaInfo == null ) {
			return;
		}

		// The area origin is offset plus start, and the target's Pos is relative to it. For
		// example, offset (10,0,0), start (5,2,0) and Pos (1,1,0) give (16,3,0).
		Vector3 areaPos = areaInfo.offset + areaInfo.start;
		m_TargetPos = areaPos + m_MoveTargetInfo.Pos;
	}

	public void OnBeginForAbsolute()
	{
		m_TargetPos = m_MoveTargetInfo.Pos;
	}

	public void OnBeginForObjectAttach( appStageSetting.AreaInfo areaInfo )
	{
		if( areaInfo == null ) {
			return;
		}
		
		// With a reference id set, the first enemy element whose RefId matches and whose owner is
		// an appCharaEnemy supplies the target. Its transform position is read once, so later
		// movement of that enemy is not followed.
		if( !String.IsNullOrEmpty( m_MoveTargetInfo.RefID ) ) {
			appObjectElement[] enemyElementList = areaInfo.elements.FindAll(
				( appObjectElement p ) =>
				{
					return p.isEnemy;
				}
			).ToArray();
			if( enemyElementList != null && enemyElementList.Length > 0 ) {
				for( int i = 0; i < enemyElementList.Length; i++ ) {
					appCharaElement chara = enemyElementList[ i ] as appCharaElement;
					if( chara != null ) {
						if( chara.RefId == m_MoveTargetInfo.RefID ) {
							// 初めて見つかったやつに引っ付く
							appCharaEnemy enemy = chara.GetOwner() as appCharaEnemy;
							if( enemy != null ) {
								m_TargetPos = enemy.transform.position;
								break;
							}
						}
					}
				}
			}
		}
	}

	public override void OnEnd()
	{
		base.OnEnd();
	}
}
