/*
 * Summons one character when an animation event arrives and returns the boss to neutral once that
 * character is gone. OnBegin loads loop timings and the summon id, level, offset and floor flag
 * from the work parameter. OnAnimation builds the spawn point, optionally snapped to the stage
 * floor, and calls the local team's Summon. Update advances m_PhaseElapse by the boss's experience
 * delta time, plays the NUT loop animation when UpdatePhase reports a change at animation end, and
 * watches the summoned element.
 */
using UnityEngine;

//----------------------------------------------------------------
/*!
	@brief	召喚アクション
*/
public class appBossAction_Summon : appBossAction_Attack 
{
	private string	m_SummonId 		= string.Empty;
	private int		m_SummonLv 		= 1;
	private Vector3	m_SummonOffset	= Vector3.zero;
	private bool		m_IsPlaceFloor;
	private bool		m_Summoned;
	private appCharaElement m_SummonElem;

	public appBossAction_Summon( appChara owner )
	: base( "summon", owner )
	{
	
	}

	//! 初期化
	public override bool Initialize(
		sysActionController controller
	)
	{
		if( !base.Initialize( controller ) ) {
			return( false );
		}

		return( true );
	}

	//! 解放
	public override void Release()
	{
		base.Release();
	}	

	public override void Update()
	{
		UpdateActionHelp();

		UpdateAdditionalProcess();

		//! ボスの特殊状態でのタイマーの進み具合で判定するように
        m_PhaseElapse += boss.GetExperienceDeltaTime();
		if( IsAnimEnd() ) {
			if( UpdatePhase() ) {
				// NOTE: 状態変化していれば、ループフレームに戻す
				if( m_Owner.GetAnim() != appCharaAnim.NUT ) {
					m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
				}
			}
		}
		
		// A null summon element counts as dead, so if Summon returned nothing the boss requests
		// neutral on the next update.
		if( this.m_Summoned ) {
			bool isDead = false;
			if( this.m_SummonElem == null ) {
				isDead = true;
			}
			else {
				isDead = this.m_SummonElem.isDead;
			}
			
			// 召喚したキャラが死亡したら抜ける
			// HACK: Replatformで確実にボス自身がNutに戻る処理の代わり
			if( isDead ) {
				this.boss.RequestActionNeutral();
			}
		}
	}
	
	/*!
		------------------------------------------------
		MSG_PROC_GAME
		------------------------------------------------
		@brief	姿勢変更(指定したタイプへは)できる？
		@param	[in]	actionType	変更先の姿勢タイプ
		　　　　[out]	none
		        [in,out]none
		@retval	false		変更できない
		@retval	true		変更できる
	*/
	public override bool IsActionChangeTo(
		appBossAction.Type actionType
	)
	{
		if( !base.IsActionChangeTo( actionType ) ) {
			return( false );
		}

		return( true );
	}

	/*!
		------------------------------------------------
		MSG_PROC_GAME
		------------------------------------------------
		@brief	姿勢変更(指定したタイプからは)できる？
		@param	[in]	actionType	変更元の姿勢タイプ
		　　　　[out]	none
		        [in,out]none
		@retval	false		変更できない
		@retval	true		変更できる
	*/
	public override bool IsActionChangeFrom(
		appBossAction.Type actionType
	)
	{
		if( !base.IsActionChangeFrom( actionType ) ) {
			return( false );
		}

		return( true );
	}
	
	/// <summary>
	/// Summons on every animation event routed here without examining the action argument,
	/// replacing m_SummonElem each time.
	/// </summary>
	public override void OnAnimation(sysAnimationEvent.Action action)
	{
		Vector3 summonPos = this.m_Owner.GetPos();
		// Floor snap: a vertical segment from 100 above to 100 below the owner is tested against
		// stage floors, and the lowest hit that has a line wins; for example, hits at y 3 and y -2
		// give -2.
		if( this.m_IsPlaceFloor ) {
		    sysHitObject[] hitObj = new sysHitObject[2];
		    
		    Vector3 p0, p1;
		    p0 = p1 = summonPos;
		    p0.y += 100.0f;
		    p1.y -= 100.0f;
		    int hitNum = sysHitController.defaultController.GeoHitCheckFloors( sysHitObject.Category.STAGE, p0, p1, ref hitObj );
		    if( 0 < hitNum ) {
		        float intersectionY = float.MaxValue;
		        for( int h = 0; h < hitNum; ++h )
		        {
		            sysHitObject.Result result = hitObj[h].result;
		            if( result.line != null && intersectionY > result.intersection.y ) {
		                intersectionY = result.intersection.y;
		            }
		        }
		        summonPos.y = intersectionY;
		    }
		}
        
        // The offset is added after the floor snap, so a y offset lifts the summon above the floor
        // that was found.
        summonPos += this.m_SummonOffset;
		this.m_SummonElem = appTeamManager.localTeam.Summon( this.m_Owner.GetSide(), this.m_SummonLv, this.m_SummonId, summonPos );
		this.m_Summoned = true;
	}
	
	public override void OnBegin()
	{
		base.OnBegin();
		
		// Cleared on entry so that a summon from an earlier activation does not trigger the
		// neutral request.
		this.m_Summoned = false;
		
		appBossActionWorkInfo workInfo = this.GetWork() as appBossActionWorkInfo;
		if( workInfo != null ) {
			appBossActionWorkInfoParam.SummonParam param = workInfo.actParam as appBossActionWorkInfoParam.SummonParam;
			if( param != null ) {
                // ループ時間設定
				if( param.loopParam != null ) {
					this.m_StartLoopTime 	= param.loopParam.startLoopTime;
					this.m_ReadyLoopTime	= param.loopParam.readyLoopTime;
					this.m_FireLoopTime		= param.loopParam.fireLoopTime;
					this.m_FinishLoopTime	= param.loopParam.finishLoopTime;
				}
			
				// Without a summon parameter the previous values stay, starting from an empty id,
				// level 1 and a zero offset.
				if( param.summonParam != null ) {
					this.m_SummonId		 = param.summonParam.charaId;
					this.m_SummonLv		 = param.summonParam.lv;
					this.m_SummonOffset	 = param.summonParam.offset;
					this.m_IsPlaceFloor  = param.summonParam.isFloor;
				}
			}
		}	

	}
	
	public override void OnEnd()
	{
		base.OnEnd();
				
	}
};
