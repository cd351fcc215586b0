/*
 * Builds and runs the projectile's hit volumes. SetupCollision creates one appAttackHit per
 * enabled collider entry, each holding a sphere, axis-aligned box or OBB marked as attack or
 * recover, and UpdateCollisionSize fits those shapes to the current action's hit size and offset.
 * Each frame UpdateCollision re-aims the OBBs from the move direction, then IsHitAttack collects
 * contacts and hands them to SendDamage, which builds a damage or recover message and may start
 * hit stop. The floor queries share m_hitObject as their result buffer, and m_AttackHit,
 * m_IsOBBHit and m_IsRecoverHit are indexed in step with colliderParam and the action hit data.
 */
#pragma warning disable 0168,0219		//0168:ワーニング表示抑制用  0219:ワーニング表示抑制用
#define PROJ_USE_TWEEN_ROT

using UnityEngine;
using System.Collections.Generic;


//---------------------------------------------.
// Attacker

public partial class appProjectile : sysMonoBehaviour
{
	/// <summary>
	/// Index i is shared by m_AttackHit, m_IsOBBHit, m_IsRecoverHit, colliderParam and the action
	/// hit array, so these must stay the same length. Entries that are null or disabled are
	/// skipped, so m_AttackHit[i] keeps its earlier value, and later loops null-check or re-check
	/// IsEnable.
	/// </summary>
	private void SetupCollision()
	{
		for( int i=0; i<m_OrgParam.colliderParam.Length; i++ ){
			appProjectileParam.Data.ColliderParam colData = m_OrgParam.colliderParam[i];
		    if( colData == null || !colData.IsEnable() ) continue;

			// プロジェクタイル用追加判定
			m_AttackHit[i] = this.CreateAttackHit();
			// The OBB flag is cleared first, and only cube types with isOBB set it again.
			// UpdateCollisionSize and UpdateOBB use the flag to choose between a rotated offset
			// and a plain one.
			m_IsOBBHit [i] = false;
			switch( colData.colType )
			{
			case appProjectileParam.Data.ColliderType.Sphere:
				m_AttackHit[i].Add( this.CreateAttackHit<sysHitObjectSphere2D>() );
				m_IsRecoverHit[i] = false;
				break;
			case appProjectileParam.Data.ColliderType.Cube:
				if( colData.isOBB ) {
					m_AttackHit[i].Add( this.CreateAttackHit<sysHitObjectOBB>() );
					m_IsOBBHit[i]  = true;
				}
				else {
					m_AttackHit[i].Add( this.CreateAttackHit<sysHitObjectAABB>() );
				}
				m_IsRecoverHit[i] = false;
				break;
			case appProjectileParam.Data.ColliderType.SphereRec:
				// Recover types build their shapes through CreateRecoverHit, so they carry the
				// PROJECTILE category and mask one damage category. m_IsRecoverHit then makes
				// SendDamage send a recover message instead of damage.
				m_AttackHit[i].Add( this.CreateRecoverHit<sysHitObjectSphere2D>() );
				m_IsRecoverHit[i] = true;
				break;
			case appProjectileParam.Data.ColliderType.CubeRec:
				if( colData.isOBB ) {
					m_AttackHit[i].Add( this.CreateRecoverHit<sysHitObjectOBB>() );
					m_IsOBBHit[i]  = true;
				}
				else {
					m_AttackHit[i].Add( this.CreateRecoverHit<sysHitObjectAABB>() );
				}
				m_IsRecoverHit[i] = true;
				break;
			}
			// Every new container starts with hits disabled. Only entries flagged isEnableStart
			// are enabled and activated here, and the rest wait for SetAttackHitCheck.
			m_AttackHit[i].SetHitEnableAll(false);

			// はじめからあたり判定あるかどうか.
			if( colData.isEnableStart ){
				m_AttackHit[i].SetEnable( true );
				m_AttackHit[i].Activate("attack");
			}
        }


        // Sizing reads m_AttackHit, so it must run after the loop has filled it. Setting
        // m_AttackHitCheck lets IsHitAttack run its checks.
        UpdateCollisionSize();


        m_AttackHitCheck = true;
    }


    //! ヒット判定用の当たり判定サイズ更新
    private void UpdateCollisionSize()
    {
		// Size and offset come from the current action's hit entry at the same index as the
		// collider. Switching m_NowAction therefore needs this method called again to resize.
		if( m_AttackHit == null )return;

        // プロジェクタイル用追加判定
		for( int i=0; i<m_AttackHit.Length; i++ ){
			// アタックインデックスから対象値を取得するデータ.
			appProjectileParam.Data.ColliderParam colData = m_OrgParam.colliderParam[i];
		    if( colData == null || !colData.IsEnable() ) continue;

		    Vector3 size = m_OrgParam.action[m_NowAction].data.hit[i].radius;
		    Vector3 offset = m_OrgParam.action[m_NowAction].data.hit[i].offset;

		    // A non-OBB box cannot rotate, so a cube that is not rotation-fixed swaps width and
		    // height when the projectile moves vertically. For example, size (4,1) with offset
		    // (2,0) becomes size (1,4) with offset (0,2) when moving up, and offset (0,-2) when
		    // moving down.
		    if( m_Direction.y != 0.0f ) {
				if( !colData.isRotFix && (colData.colType == appProjectileParam.Data.ColliderType.Cube || colData.colType == appProjectileParam.Data.ColliderType.CubeRec) )
				{
					// XYを入れ替える.
					if(!m_IsOBBHit [i]) {
						// The dot product with right is just m_Direction.x, so the swap happens
						// only when x is below Epsilon, meaning zero or leftward.
						if( Vector2.Dot((Vector2)m_Direction, (Vector2)Vector3.right)  < Mathf.Epsilon )
						{
							if( m_Direction.y > 0.0f )
							{
								// 左回転.
								float syu = size.x;
								size.x = size.y;
								size.y = syu;
								syu = offset.x;
								offset.x = offset.y;
								offset.y = syu;
							}
							else if( m_Direction.y < 0.0f )
							{
								// 右回転.
								float syu = size.x;
								size.x = size.y;
								size.y = syu;
								// The right-turn case negates the old x before storing it in y, so
								// a forward offset ends up below the centre instead of above it.
								syu = -offset.x;
								offset.x = offset.y;
								offset.y = syu;
							}
						}
					}
				}
			}
        	// Mirroring is applied after the swap, so left-facing projectiles put the offset on
        	// the opposite side of x.
        	if( isLeftDirc ) offset.x = -offset.x;
			switch( colData.colType )
			{
			case appProjectileParam.Data.ColliderType.Sphere:
			case appProjectileParam.Data.ColliderType.SphereRec:
	            // The configured x size is treated as a diameter, so 3 gives a radius of 1.5. Abs
	            // keeps a mirrored or negative size valid.
	            m_AttackHit[i].SetRadius( Mathf.Abs( size.x * 0.5f ));
				break;
			case appProjectileParam.Data.ColliderType.Cube:
			case appProjectileParam.Data.ColliderType.CubeRec:
				// Boxes get a fixed depth of 1 because hits are resolved in the XY plane.
				size.z = 1.0f;
				if(m_IsOBBHit[i]) {
					sysHitObjectOBB obb = m_AttackHit[i].hits[0] as sysHitObjectOBB;
					if( obb != null ) {
		            	// Abs is applied only when the first shape really is an OBB. Otherwise the
		            	// size is passed through with its sign.
		            	size.x = Mathf.Abs( size.x );        //  OBBの回転があるとサイズが負の値になることがあるため、回りくどいコードにしている
        		    	size.y = Mathf.Abs( size.y );
					}
				}
	            m_AttackHit[i].SetSize( size );
				break;
			}
			// OBB offsets are set by UpdateOBB, which rotates them with the move angle. The other
			// shapes take the swapped and mirrored offset directly.
			if( m_IsOBBHit[i] ) {
	            UpdateOBB( i );
	        }
	        else {
	        	m_AttackHit[i].SetOffset( offset );
			}
	        // The shape is recomputed at the current position with unit scale, so the new size
	        // takes effect before the next check.
	        m_AttackHit[i].Calc( GetPos(), Vector3.one, true );
		}
	}

	//-----------------------------------------------.
	//! アタックヒット生成
	public appAttackHit CreateAttackHit()
	{
		appAttackHit add = new appAttackHit();
		add.Initialize();
		return add;
    }
    /// <summary>
    /// Picks the shape's category and mask from m_HitTargetSide. Default with an owner copies the
    /// owner's attack category and mask. Enemy makes a player-side attack that hits enemy and
    /// gimmick damage shapes, and Ally makes an enemy-side attack that hits player damage shapes.
    /// </summary>
    public T CreateAttackHit<T>() where T : sysHitObject, new()
    {
		T add = new T();

		// This writes the field, not a local, so once an ownerless projectile becomes Enemy, every
		// later shape (recover shapes included) sees Enemy rather than Default.
		if(m_HitTargetSide == HitTargetSide.Default && m_OwnerElem == null) {
			m_HitTargetSide = HitTargetSide.Enemy;
		}

		sysHitObject.Category cat = sysHitObject.Category.PLAYER_ATTACK;
		sysHitObject.Category[] msk = new sysHitObject.Category[]{ sysHitObject.Category.ENEMY_DAMAGE, sysHitObject.Category.GIMMICK_DAMAGE };
		switch(m_HitTargetSide)
		{
			case HitTargetSide.Default:
				if(m_OwnerElem != null) {
					cat = m_OwnerElem.GetHitCategoryAttack();
					msk = m_OwnerElem.GetHitMaskAttack();
				}
				break;

			case HitTargetSide.Enemy:
				cat = sysHitObject.Category.PLAYER_ATTACK;
				msk = new sysHitObject.Category[]{ sysHitObject.Category.ENEMY_DAMAGE, sysHitObject.Category.GIMMICK_DAMAGE };
				break;

			case HitTargetSide.Ally:
				cat = sysHitObject.Category.ENEMY_ATTACK;
				msk = new sysHitObject.Category[]{ sysHitObject.Category.PLAYER_DAMAGE };
				break;
		}

		// Initialize comes before SetCategory and AddMask, and registers the shape under the
		// layer's hit controller with the "attack" tag.
		add.Initialize(m_ObjectLayer.hitController, "attack", m_OwnerElem);
		add.SetCategory(cat);
		add.AddMask(msk);

        return add;
    }
	/// <summary>
	/// Recover shapes always get category PROJECTILE and a single damage category as their mask, so
	/// they touch the receiving side's damage shapes. An ownerless Default projectile becomes Ally
	/// here and so targets PLAYER_DAMAGE.
	/// </summary>
	public T CreateRecoverHit<T>() where T : sysHitObject, new()
	{
		T add = new T();

		// If an attack shape was created earlier, it has already turned Default into Enemy, so
		// this branch is skipped and the mask becomes ENEMY_DAMAGE.
		if(m_HitTargetSide == HitTargetSide.Default && m_OwnerElem == null) {
			m_HitTargetSide = HitTargetSide.Ally;
		}

		sysHitObject.Category msk = sysHitObject.Category.PLAYER_DAMAGE;
		switch(m_HitTargetSide)
		{
			case HitTargetSide.Default:
				if(m_OwnerElem != null) {
					msk = m_OwnerElem.GetHitCategoryDamage();
				}
				break;

			case HitTargetSide.Enemy:
				msk = sysHitObject.Category.ENEMY_DAMAGE;
				break;

			case HitTargetSide.Ally:
				msk = sysHitObject.Category.PLAYER_DAMAGE;
				break;
		}

		add.Initialize(m_ObjectLayer.hitController, "recover", m_OwnerElem );
		add.SetCategory(sysHitObject.Category.PROJECTILE);
		add.AddMask(msk);

		return add;
	}
	//! 後始末
	protected virtual void ReleaseCollision()
	{
		// Each contained shape is released before its container. Nulling the array makes
		// UpdateCollisionSize, UpdateOBBAll and IsHitAttack return early afterwards. The loop runs
		// over colliderParam's length, so it relies on m_AttackHit having that length.
		if( m_AttackHit != null ){
			for( int i=0; i<m_OrgParam.colliderParam.Length; i++ ){
				if( m_AttackHit[i]!=null ){
					sysHitObject[] hits = m_AttackHit[i].hits;
					if( hits!=null && 0<hits.Length ){
						for( int j=0,cnt=hits.Length; j<cnt; j++ ){
							if( hits[j]!=null ){
								hits[j].Release();
							}
						}
					}
					m_AttackHit[i].Release();
				}
			}
			m_AttackHit = null;
		}
	}
	/// <summary>
	/// Facing right, the angle is atan2 of m_Move in degrees. Otherwise it is the sysMath angle
	/// plus 270, and the tween's z rotation is added in both cases. For example, facing right with
	/// m_Move (1,1) gives 45 degrees, and an offset of (2,0) becomes about (1.41,1.41). Indices
	/// that are not OBBs are left untouched.
	/// </summary>
	protected void UpdateOBB( int atkHitIndex ) {
	    if( m_IsOBBHit[atkHitIndex] ) {
	        // OBB のオイラー角を更新
	        float rot = 0;
			if( isRightDirc ) {
				rot = Mathf.Atan2( m_Move.y, m_Move.x )*Mathf.Rad2Deg;
			}
			else {
				rot = sysMath.GetRotEuler( m_Move ) + 270;	// move の角度が0以上になるとruniが左動き、それ以下なら右動きになるため、補正
			}

			// キャラクターの回転にプロジェクタイルを追従させる.
			rot += m_TweenRotation.z;

	        m_AttackHit[atkHitIndex].SetRot( 0, 0, rot );

			// OBB のオフセットを再設定
	        Vector3 atkOffset = m_OrgParam.action[m_NowAction].data.hit[atkHitIndex].offset;
			if( isLeftDirc ) atkOffset.x = -atkOffset.x;
			// The mirrored offset is rotated about z by the same angle as the box, so the box
			// stays at the same spot relative to the flight path.
			atkOffset = Quaternion.Euler( 0, 0, rot ) * atkOffset;
	        m_AttackHit[atkHitIndex].SetOffset( atkOffset );
	    }
	}
    //! OBB 更新(全アタックヒットをチェックする)
    protected void UpdateOBBAll()
    {
		if( m_AttackHit == null ) return;

        // プロジェクタイル用追加判定
		for( int i=0; i<m_AttackHit.Length; i++ ){
	        UpdateOBB( i );
		}
    }
    //! ヒット判定更新
    protected void UpdateCollision()
    {
        // OBBs are refreshed before IsHitAttack, so the contact test uses this frame's rotation
        // rather than the previous one.
        UpdateOBBAll();	// 最新の回転が反映されていないと、おかしな場所に判定がつくため、動いてきたカウンターなどが起点のタイルを打てないなどの現象がおきる

        m_IsHitAttack = IsHitAttack();

		// Bouncing reflects vertical speed scaled by m_BoundRate. For example, m_Move.y of -2 at
		// rate 0.5 becomes 1. IsHitFloor has already snapped the position onto the floor.
		if( m_EnableBound ) {
			if( IsHitFloor() ) {
				// 一定のレート分跳ね返る
				m_Move.y *= -m_BoundRate;
				// m_Gravity takes the reflected speed. When its magnitude drops below 0.1, only
				// m_Gravity is zeroed and m_Move.y keeps its value.
				m_Gravity = m_Move.y;
				m_OnBound = true;

				// 弾みが激しくならないように補間する
				if( Mathf.Abs(m_Gravity) < 0.1f )	// gravity 量やfloor チェックの関係上、0にはなりづらいようなので少し猶予をもたせ
				{
					// ほぼ動きを停止させる
					m_Gravity = 0;
				}
			}
		}
    }

    //  アタックヒットをセット
	public void SetAttackHitCheck( bool sw ) {
		// The flag is stored even when no containers exist, so IsHitAttack still honours it. It is
		// also pushed to every existing container's hits.
		m_AttackHitCheck = sw;

		if( m_AttackHit == null ) return;
		for( int i=0; i<m_OrgParam.colliderParam.Length; i++ ) {
			appAttackHit atk = m_AttackHit[i];
			if( atk == null ) continue;

			atk.SetHitEnableAll( m_AttackHitCheck );
		}
    }

	public void SetHitTarget( sysHitObject target ) {
		m_HitTarget = target;
	}

	/*!
	 * @brief 地面判定するカテゴリ
	 *  
	 */
	public void SetFloorCheckMask( List<sysHitObject.Category> masks ) {

		// 地面判定用のカテゴリを更新する

		m_FloorCheckMasks = masks;
		// The caller's list is stored by reference, not copied, so later edits to it change which
		// categories count as floor. The flag records that the masks were replaced.
		m_IsChangedFloorMask = true;
	}

	//! ヒットストップ中かを取得
	public virtual bool IsHitStop()
	{
		return m_HitStopActive;
	}

	//! 敵へのヒットチェック
	protected bool IsHitAttack()
	{
	    // Returns true when any damage or recover was sent during this call. Each container is
	    // moved to the current position and updated, and containers with no results are skipped.
	    // The method returns from the first container that has results, so later containers are
	    // not checked in that call.
	    if( !m_AttackHitCheck ) return false;
		if( m_AttackHit == null ) return false;

		appProjectileParam.Data.ActionParamData.AttackParam attack = m_OrgParam.action[m_NowAction].data.attack;

		for( int atkHitIndex=0; atkHitIndex<m_AttackHit.Length; ++atkHitIndex ){
			appAttackHit atk = m_AttackHit[atkHitIndex];
			if( atk == null ) continue;

			atk.Calc( GetPos() );
	    	atk.Update();
	    	if( atk.GetResultNum() <= 0 ) continue;

	    	int resultNum = atk.GetResultNum();
			// Single-target mode prefers the result for m_HitTarget. Failing that, it takes the
			// first result whose object differs from the owner's owner, and any result is accepted
			// when there is no owner.
			if( !attack.rangeAttack ) {
	            // 先ヒット1キャラのみ有効な場合
				sysHitController.Result result = atk.GetResult( m_HitTarget );
		        if(result == null) {
		        	sysHitController.Result[] results = atk.GetResults();
		        	for(int i=0; i<resultNum; i++) {
						sysHitController.Result master = results[i];
						if(master == null) continue;

						// 自分以外のオブジェクトから取得する.
						if(m_OwnerElem == null || (appObjectUtil.GetObject( master ) != null && m_OwnerElem.GetOwner() != appObjectUtil.GetObject( master )) ) {
							result = results[i];
							break;
						}
					}

					// @memo 2014/09/10 持ち主以外のオブジェクトでも見つけられなかったらプロジェクタイルの発生位置が悪い. (運用の問題)
		        }
                // result may still be null here, in which case SendDamage returns false.
                return SendDamage( atkHitIndex, result );
			}

			// Range mode sends to every result except the owner's own object. The returns are
			// ORed, so one successful send makes the call return true.
			bool ret = false;
			sysHitController.Result[] allResults = atk.GetResults();
			for(int i=0; i<resultNum; i++) {
				sysHitController.Result result = allResults[i];
				if( result == null ) continue;

	            // 複数ヒットキャラを有効な場合
				if(m_OwnerElem == null) {
		        	// @memo 2014/09/10 持ち主がいないのでチェック無しで.
		        	ret |= this.SendDamage( atkHitIndex, allResults[i] );
		        	continue;
				}
				if(m_OwnerElem != null && appObjectUtil.GetObject( result ) != null && m_OwnerElem.GetOwner() != appObjectUtil.GetObject( result ) ) {
			        ret |= this.SendDamage( atkHitIndex, allResults[i] );
			    }
			}
	        return ret;
        }

		return false;
	}

	//! 壁ヒットチェック.
	protected bool IsHitWall() {
		if( m_ObjectLayer.hitController != null ) {

			Vector3 pos = GetPos();
			float radius = 1.0f;
	        if( radius < 0 )
	            return false;

			// The wall test uses a fixed radius of 0.5 around the current position and checks only
			// against GIMMICK-category walls.
			if( m_ObjectLayer.hitController.GeoHitCheckWall( sysHitObject.Category.PROJECTILE, sysHitObject.Category.GIMMICK, pos, 0.5f ) != null ) {
	            return true;
	        }
		}

        return false;
	}

	//! 床との判定
	protected bool IsHitFloor()
	{
		// Runs only while falling, casting from the previous position to the current one against
		// m_FloorCheckMasks. For example, with prev y 1.0 and next y 0.5, the start becomes 1.01.
		// With floors at 0.8 and 0.6 the differences are -0.21 and -0.41, so the floor at 0.8 is
		// chosen and the projectile snaps to it.
		if( m_ObjectLayer.hitController != null ) {

			Vector3 pos = GetPosPrev();
			Vector3 nex = GetPos();

			// Rising or level movement returns false, so a projectile bouncing upward does not
			// detect the floor it just left.
			if( pos.y <= nex.y ) {
                return false;
			}

			// あたり判定用座標補正、0位置ぴったりでは判定に多分失敗、当たるタイルの持ち方によっては失敗するかもしれないので目安は入れておく
			pos.y += 0.01f;

			Vector3 intersection = nex;

		    // Results are written into the shared m_hitObject buffer, and only the first cnt
		    // entries are valid.
		    int cnt = m_ObjectLayer.hitController.GeoHitCheckFloors( sysHitObject.Category.PROJECTILE, m_FloorCheckMasks,
		   															 pos, nex, ref m_hitObject );
		    if( cnt > 0 ) {

				// 低い床を優先的に選ぶ
				float diffMin = float.MinValue;
		    	int targetIndex = -1;

		    	// 比較できなかった場合の、床ので最低
		    	float heightMin = float.MaxValue;
		    	int minIndex = 0;

				for( int i=0; i<cnt; ++i ) {

					sysHitObject.Result ret = m_hitObject[i].result;

					float di = ret.intersection.y;
					float diff = di - pos.y;

					// 高低差チェック
					// 0.0001の場合は初回アップデート時を除いて常に0.2fに満たない値が返ってくる(Unity仕様みたい)
					// diffMinが低い方を優先する場合は、diffMinが-0.0010.0001に等しいとき、prevPosよりdiMinが0になる、
					// ret.intersection = prevがnext
					const float ignoreHight = 0.2f;
					// diffMin starts at float.MinValue, so the first hit less than 0.2 above the
					// start wins, and each higher one within that limit replaces it.
					if( diff < ignoreHight && diffMin < diff ) {
						diffMin = diff;
						targetIndex = i;
					}

					// 最も低い床を選択
		            if( heightMin > ret.intersection.y ) {
		                heightMin = ret.intersection.y;
		                minIndex = i;
		            }
				}

				// 低い床を優先
				if( targetIndex != -1 ) {
					intersection = m_hitObject[targetIndex].result.intersection;
				}
				// 最も低い床
				else if( heightMin > intersection.y ) {
					intersection = m_hitObject[minIndex].result.intersection;
				}

				SetPosOffset( intersection );
				return true;
			}
		}

		return false;
	}
	/*!
	 * @brief 地面を探す
	 */
	public sysHitObject CheckFloor( ref Vector3 intersection, Vector3 orgPos, Vector3 orgPosNext )
	{
		// Same selection as IsHitFloor, but this returns the chosen hit object and changes no
		// position. intersection defaults to orgPosNext. The method returns null when the layer or
		// controller is missing, when nothing is hit, or when no floor qualifies and the lowest
		// floor is not above orgPosNext.
		Vector3 vecPos = orgPos;
		Vector3 vecPosNext = orgPosNext;

		intersection = orgPosNext;

		if( m_ObjectLayer == null ) {
			return null;
		}
		if( m_ObjectLayer.hitController == null ) {
			return null;
		}

		// The segment is stretched 100 units up and down and tested only against STAGE. For
		// example, from y 5 to 4 it runs from 105 to -96. With floors at 3 and 10 the differences
		// are -2 and 5, so the floor at 3 is returned.
		vecPos.y += 100.0f;
		vecPosNext.y -= 100.0f;

		// 低い床を優先的に選ぶ
		float diffMin = float.MinValue;
    	int targetIndex = -1;

    	// 比較できなかった場合の、床ので最低
    	float heightMin = float.MaxValue;
    	int minIndex = 0;

		int cnt = m_ObjectLayer.hitController.GeoHitCheckFloors(
				sysHitObject.Category.PROJECTILE,
				sysHitObject.Category.STAGE,
				vecPos,
				vecPosNext,
				ref m_hitObject );
	    if( cnt > 0 ) {

			for( int i=0; i<cnt; ++i ){

				sysHitObject.Result ret = m_hitObject[i].result;

				float di = ret.intersection.y;
				float diff = di - orgPos.y;

				// 高低差チェック
				// 0.0001の場合は初回アップデート時を除いて常に0.2fに満たない値が返ってくる(Unity仕様みたい)
				// diffMinが低い方を優先する場合は、diffMinが-0.0010.0001に等しいとき、prevPosよりdiMinが0になる、
				// ret.intersection = prevがnext
				const float ignoreHight = 0.2f;
				if( diff < ignoreHight && diffMin < diff ) {
					diffMin = diff;
					targetIndex = i;
				}

				// 最も低い床を選択
	            if( heightMin > ret.intersection.y ) {
					heightMin = ret.intersection.y;
					minIndex = i;
				}
        	}

			// 低い床を優先
			if( targetIndex != -1 ) {
				intersection = m_hitObject[targetIndex].result.intersection;
				return m_hitObject[targetIndex];
			}

			// 最も低い床
			if( heightMin > intersection.y ) {
				intersection = m_hitObject[minIndex].result.intersection;
				return m_hitObject[minIndex];
			}

		}

		return null;
	}
	/// <summary>
	/// Same selection as CheckFloor, but it casts the exact segment given and uses
	/// m_FloorCheckMasks instead of STAGE only.
	/// </summary>
	public sysHitObject CheckFloorNotOffset( ref Vector3 intersection, Vector3 orgPos, Vector3 orgPosNext )
	{
		Vector3 vecPos = orgPos;
		Vector3 vecPosNext = orgPosNext;

		intersection = orgPosNext;

		if( m_ObjectLayer == null ) {
			return null;
		}
		if( m_ObjectLayer.hitController == null ) {
			return null;
		}

		int cnt = m_ObjectLayer.hitController.GeoHitCheckFloors(
				sysHitObject.Category.PROJECTILE,
				m_FloorCheckMasks,
				vecPos,
				vecPosNext,
				ref m_hitObject );
	    if( cnt > 0 ) {

			// 低い床を優先的に選ぶ
			float diffMin = float.MinValue;
	    	int targetIndex = -1;

	    	// 比較できなかった場合の、床ので最低
	    	float heightMin = float.MaxValue;
	    	int minIndex = 0;

			for( int i=0; i<cnt; ++i ){

				sysHitObject.Result ret = m_hitObject[i].result;

				float di = ret.intersection.y;
				float diff = di - orgPos.y;

				// 高低差チェック
				// 0.0001の場合は初回アップデート時を除いて常に0.2fに満たない値が返ってくる(Unity仕様みたい)
				// diffMinが低い方を優先する場合は、diffMinが-0.0010.0001に等しいとき、prevPosよりdiMinが0になる、
				// ret.intersection = prevがnext
				const float ignoreHight = 0.2f;
				if( diff < ignoreHight && diffMin < diff ) {
					diffMin = diff;
					targetIndex = i;
				}

				// 最も低い床を選択
	            if( heightMin > ret.intersection.y ) {
					heightMin = ret.intersection.y;
					minIndex = i;
				}
        	}

			// 低い床を優先
			if( targetIndex != -1 ) {
				intersection = m_hitObject[targetIndex].result.intersection;
				return m_hitObject[targetIndex];
			}

			// 最も低い床
			if( heightMin > intersection.y ) {
				intersection = m_hitObject[minIndex].result.intersection;
				return m_hitObject[minIndex];
			}

		}

		return null;
	}

	/*!
	 * @brief 画面上限までの範囲内にある床を探す
	 */
	public void CheckTopScreen( ref Vector3 intersection, Vector3 orgPos )
	{
		// Keeps x and z from orgPos and replaces y with the world height of the screen's top edge,
		// lowered by the UI cut. Without a main camera, intersection stays equal to orgPos.
		Vector3 vecPos = orgPos;

		intersection = vecPos;

		Camera cmr = Camera.main;
	    if( cmr == null ) {
			return;
		}

	    // プレイヤーUIの死活エフェクトで使用している　HACK_10807_PHASE2	対応
        Vector3 vecScreenUp = new Vector3( 0, Screen.height - UIScreenSizeAdjust.cutVerticalHalf, -cmr.transform.position.z );
		// The screen-point z is the camera's negated z position, so the conversion lands on the
		// z=0 plane when the camera faces along +z.
		Vector3 vecWorldUp = cmr.ScreenToWorldPoint( vecScreenUp );
		intersection.y =vecWorldUp.y;
	}

	//! ダメージを送る.
	protected bool SendDamage( int atkHitIndex, sysHitController.Result result )
	{
		// Returns true once a damage or recover message has been sent. Contacts are rejected in
		// order: no owning appObject, an invincible target (which sets m_OnAttackFailure), failing
		// CheckHitCount, or not being the required AttackTarget.
		if( result == null ) return false;

		appObject hitedElem = appObjectUtil.GetOwner( result.obj );
		if( hitedElem == null ) {
			return false;
		}

		// invin中の場合
		if( hitedElem.IsInvin() ) {
			m_OnAttackFailure = true;
			return false;
		}


		if( CheckHitCount( appObjectUtil.GetObject(result) ) == false )
		{
			// ヒットしてはいけない条件ではじく
			return false;
		}

		// 攻撃対象キャラが非null かつ　ダメージ予定のキャラでない場合
		if( AttackTarget!=null && AttackTarget!=hitedElem.elementBase ){
			return false;
		}

		// The target is recorded before the condition-only branch, so buff-only hits are recorded
		// too, and each element is added once.
		if( m_OrgParam.action[ m_NowAction ].data.attack.hitElementsRecord && !m_HitElementsList.Contains( hitedElem.elementBase ) ) {
			m_HitElementsList.Add( hitedElem.elementBase );
		}

		// コンディション判定処理(ダメージは送らない)
		if( m_GenericParam_BufOnly && m_OwnerElemForCondition != null ) {

			if( m_ConditionProcessorOwner != null ) {
				appConditionProcessor.Result conditionResultOwner = m_ConditionProcessorOwner.UpdateDamage( m_OwnerElemForCondition );
				if( conditionResultOwner != null ) {
					conditionResultOwner.UpdateDamage( hitedElem );
				}
			}
			if( m_ConditionProcessorSelf != null ) {
				appConditionProcessor.Result conditionResultSelf = m_ConditionProcessorSelf.UpdateDamage( m_OwnerElemForCondition );
				if( conditionResultSelf != null ) {
					conditionResultSelf.UpdateDamage( hitedElem );
				}
			}

			return false;
		}


		appProjectileParam.Data.ActionParamData.AttackParam attack = m_OrgParam.action[ m_NowAction ].data.attack;
		appProjectileParam.Data.ActionParamData.HitParam hit = m_OrgParam.action[ m_NowAction ].data.hit[atkHitIndex];
		appAttackParam.Damage setDamage;
		// An attached attack parameter is used as-is except for its rate. Otherwise the damage is
		// built from the action's attack and hit data, with a multi-hit count and interval taken
		// per hit index.
		if( m_attackParam != null ) {
			// 武器からダメージパラメータが設定されている場合.
			setDamage = m_attackParam.damage;
			// m_DamageMarginRate scales the rate on both paths.
			setDamage.rate *= m_DamageMarginRate;
		}
		else {
			// 指定以外のダメージパラメータ.
			setDamage = new appAttackParam.Damage();
			// A NONE attribute falls back to the projectile's main attribute; a DEFAULT kind does the
			// same below.
			setDamage.attr = (int)attack.attackAttribute == (int)appCommonParam.AttrType.NONE ? m_MainAttrType : attack.attackAttribute;
			setDamage.dmgSe = attack.hitSe;
			setDamage.hitEffect = attack.damageEffect;
			setDamage.reaction = attack.damageReaction;
			setDamage.interval = hit.multiHitWait;
			setDamage.rate = attack.damage * m_DamageMarginRate;
			setDamage.num = hit.multiHitCount;
			setDamage.hitStop = attack.hitStopAlly;
			setDamage.hitStopEn = attack.hitStopEnemy;
			setDamage.kind = (int)attack.damageKindId == (int)appAttackParam.DamageKind.DEFAULT ? m_MainDmgKind : attack.damageKindId;
		}

		//	属性.
		if( appAttackParamUtil.IsHitEffectDefType( setDamage.hitEffect ) ){
			setDamage.hitEffect = appAttackParamUtil.GetHitEffectAttr( setDamage.hitEffect, setDamage.attr );
		}
		if( appAttackParamUtil.IsDmgSeDefType( setDamage.dmgSe ) ){
			setDamage.dmgSe = appAttackParamUtil.GetDmgSetAttr( setDamage.dmgSe, setDamage.attr );
		}

		//	送り主取得.
		appObject atkObj = (m_OwnerElem != null) ? m_OwnerElem.GetOwner() : null;

		//  ダメージ/回復
		if( m_IsRecoverHit[atkHitIndex] ) {
			// 回復

			RecoverMessage add;
			// A positive m_DamageMarginPowUnit gives a fixed LIFE_FIX heal of that power times
			// attack.damage. Otherwise attack.damage is sent as a LIFE recover.
			if (m_DamageMarginPowUnit > float.Epsilon)	// 浮動小数点の比較はまずいかも知れないので変えるべきなら変更.
			{
				add = new RecoverMessage (this, appObject.RecoverType.LIFE_FIX, hitedElem, atkObj, m_DamageMarginPowUnit * attack.damage);
			}
			else
			{
				add = new RecoverMessage(this, appObject.RecoverType.LIFE, hitedElem, atkObj, attack.damage );
	        }
	        hitedElem.SendRecover( add );
		}
		else
		{
			// ダメージ
			DamageMessage add = null;

			// Only the x component is set: the hit object's x minus the contact x, giving the side
			// the target was struck from.
			Vector3 targetdir = new Vector3(result.obj.GetPos().x - result.result.intersection.x, 0.0f, 0.0f );
			// When either margin power is positive, gimmicks receive the gimmick power and
			// everything else receives the unit power.
			if(m_DamageMarginPowUnit > float.Epsilon || m_DamageMarginPowGmk > float.Epsilon ) {
				if(hitedElem.isGimmick) {
					add = new DamageMessage(this, hitedElem, atkObj, m_DamageMarginPowGmk, setDamage, result.result.intersection, targetdir, m_DamageType );
				}
				else {
					add = new DamageMessage(this, hitedElem, atkObj, m_DamageMarginPowUnit, setDamage, result.result.intersection, targetdir, m_DamageType );
				}
			}
			else {
				add = new DamageMessage(this, hitedElem, atkObj, setDamage, result.result.intersection, targetdir, m_DamageType );
			}

			// ダメージ情報
			if( add != null ){
				add.damageRecord = m_CacheDamageRecord;
				add.Setup( result );
			}

			// コンディション判定
			if( m_OwnerElemForCondition != null ) {

				appConditionProcessor.Result conditionResultOwner = null;
				if( m_ConditionProcessorOwner != null ) {
					conditionResultOwner = m_ConditionProcessorOwner.UpdateDamage( m_OwnerElemForCondition );
				}

				appConditionProcessor.Result conditionResultSelf = null;
				if( m_ConditionProcessorSelf != null ) {
					conditionResultSelf = m_ConditionProcessorSelf.UpdateDamage( m_OwnerElemForCondition );
				}

				// When both processors return results, the self list is appended onto the owner
				// result's list in place, and that combined result is attached to the message.
				appConditionProcessor.Result tmpResult = conditionResultOwner;
				if( tmpResult != null && conditionResultSelf != null ) {

					int orgLength = tmpResult.list.Length;
					System.Array.Resize( ref tmpResult.list , tmpResult.list.Length + conditionResultSelf.list.Length );

					System.Array.Copy( conditionResultSelf.list, 0, tmpResult.list, orgLength, conditionResultSelf.list.Length );

				}
				else if( tmpResult == null && conditionResultSelf != null ) {
					tmpResult = conditionResultSelf;
				}

				add.condition = tmpResult;
			}

			// ダメージメッセージを送る.
			bool ret = hitedElem.SendDamage( add );

			// ヒットストップ反映
			if( m_EnableHitStop ) {
				// Hit stop uses hitStopAlly, and only when m_EnableHitStop is set. This branch is
				// reached only for damage, never for recover.
				SetHitStop( attack.hitStopAlly );
			}
		}

		// The return does not depend on what the target's SendDamage reported.
		return true;
	}

	//! ヒットストップの更新
	public virtual bool UpdateHitStop()
	{
		// Returns true while time remains, subtracting m_DeltaTime each call. For example, 0.05
		// with a delta of 0.02 returns true three times (0.03, 0.01, -0.01), and the fourth call
		// clears the state and returns false.
		if ( IsHitStop() )
		{
			if( m_HitStopTime > 0.0f )
			{
				m_HitStopTime -= m_DeltaTime;
				return true;
			}
			m_HitStopActive = false;
			m_HitStopTime = 0.0f;
		}
		return false;
	}

	//! ヒットストップの解除
	public virtual void ClearHitStop()
	{
		m_HitStopActive = false;
		m_HitStopTime = 0.0f;
	}

	//! ヒットストップをセット
	public virtual void SetHitStop( float time )
	{
		// A non-positive time is ignored. A positive time replaces any remaining time, even a
		// longer one.
		if( time > 0.0f )
		{
			m_HitStopActive = true;
			m_HitStopTime = time;
		}
	}

	//! ヒットストップをセット
	public virtual void SetHitStop( int frame )
	{
		if( frame > 0 )
		{
			// Frames are converted using the current m_DeltaTime, so 3 frames at 1/60 gives 0.05
			// seconds.
			m_HitStopActive = true;
			m_HitStopTime = frame * m_DeltaTime;
		}
	}

	//!	球の判定サイズを変更.
	public virtual void SetSphereHitSize( float size )
	{
		// Only sphere radii change, with size treated as a diameter, so 2 gives radius 1. Every
		// enabled container is recomputed at the current position, and the OBBs are then re-aimed.
		for( int i=0,cnt=m_AttackHit.Length; i<cnt; ++i ){
			// アタックインデックスから対象値を取得するデータ.
			appProjectileParam.Data.ColliderParam colData = m_OrgParam.colliderParam[i];
		    if( colData == null || !colData.IsEnable() ) continue;
			// 変更.
			switch( colData.colType )
			{
			case appProjectileParam.Data.ColliderType.Sphere:
			case appProjectileParam.Data.ColliderType.SphereRec:
	            m_AttackHit[i].SetRadius( Mathf.Abs( size * 0.5f ));
				break;
			}
	        m_AttackHit[i].Calc( GetPos(), Vector3.one, true );
		}
		// 更新.
		UpdateOBBAll();
	}

	public bool ThroughOwnerCheck {
		get{
			return m_throughOwnerCheck;
		}
		set{
			m_throughOwnerCheck = value;
		}
	}


	//!	共通で必要なイベント初期化.
	//!	派生クラスにて override して使用してください.
	protected virtual void InitializeEvents()
	{
		//	アクション終了時の座標.
		m_StartPosOnAction = GetPos();
		//	タイマー初期化.
		ResetTimer();
	}
}
