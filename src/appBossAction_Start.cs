//----------------------------------------------------------------
/*!
	@brief	登場行動
*/
public class appBossAction_Start : appBossAction
{
    protected int m_CameraId = -1;

	public appBossAction_Start( appChara owner )
	: base( "startAct", appBossAction.Type.START, owner )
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

	/// <summary>
	/// Leaves for NUT once the start animation has finished. Hit detection is switched on only when
	/// the owner is an appCharaBoss with isEnableDisp, so other owners go to NUT without it being
	/// enabled here.
	/// </summary>
	public override void Update()
	{
		base.Update();
		
		bool isAnimEnd = false;
		
		if( this.m_Owner.IsAnimEnd() ) {
			isAnimEnd = true;
		}
        else if ( m_Owner.animation.GetAnim() == string.Empty ) {
             isAnimEnd = true;
        }
        
		if( isAnimEnd ) {
			appCharaBoss boss = this.m_Owner as appCharaBoss;
			if( boss != null && boss.isEnableDisp ) {
				this.m_Owner.SetDamageHitEnable( true );
				this.m_Owner.SetAttackHitEnable( true );
			}
	
			this.m_Owner.RequestAction( appCharaAction.Type.NUT );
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
	/// Always false: this action keeps updating wherever the caller checks IsUpdatePause.
	/// </summary>
	public override bool IsUpdatePause()
	{
		return false;
	}

	
	public override void OnBegin()
	{
        // The carryover buff is applied before base.OnBegin, and only for a local appCharaBoss.
        appCharaBoss enemy = this.m_Owner as appCharaBoss;
        if (enemy != null && enemy.isLocalObject) {
            enemy.ApplyCarryoverBuff();
        }

		base.OnBegin();
		
		if( enemy != null )
		{
			//	モデル表示
			//	ロアー（咆哮）開始
			if( enemy.isEnableDisp ) {
				// NOTE: 城とデバフゾーンだけ行動開始時にモデルを表示する
				if( !( this.m_Owner is appCharaBossCastle ) ) {
					this.m_Owner.SetDisp( true );						
				}
				
				// Owners flagged OPTION_NOT_BOSS skip the entrance: hits are enabled and NUT is
				// requested at once, and no roar animation is played below.
				if( this.m_Owner.element.IsOption( appObjectElement.OPTION_NOT_BOSS ) ) {
                    this.m_Owner.SetDamageHitEnable( true );
                    this.m_Owner.SetAttackHitEnable( true );
                    
                    this.m_Owner.RequestAction( appCharaAction.Type.NUT );
				}
			}

            if ( !this.m_Owner.element.IsOption( appObjectElement.OPTION_NOT_BOSS ) ) {
				string startActionAnim = appCharaAnim.ROAR;		// 咆哮
				
				// Act-group bosses play their own appear animation instead of the roar.
				if( this.m_Owner is appCharaBossActGrp ) {
					startActionAnim = "appear";		// NOTE: 専用アニメーション
				}
                this.m_Owner.PlayAnim( startActionAnim );
            }
			
			// Pushed here and popped in OnEnd, whether or not the boss is found among the current
			// area's boss elements.
			enemy.CameraPushFocus();
		}
		else {
			// Owners that are not appCharaBoss have no entrance and go to NUT straight away.
			this.m_Owner.RequestAction( appCharaAction.Type.NUT );
		}
		
        // Fires the appear event in every branch, including those that already requested NUT.
        this.m_Owner.element.OnGambitEvent( appGambitCondition.Type.OBJECT_APPEAR );		
	}
	
	public override void OnEnd()
	{
		base.OnEnd();

		// Records whether the loop below already popped the camera focus, so the fallback pops it
		// at most once.
		bool isFocusPopped = false;

		// ボス出現フラグをONにする
		appTeam team = appTeamManager.localTeam;
		if( team != null ) {
			appStageSetting stageSetting = team.stageSetting;
			if( stageSetting != null ) {
				appStageSetting.AreaInfo area = stageSetting.GetCurrentArea();
				if( area != null ) {
					int count = area.bossElements.Count;
					for( int i = 0; i < count; ++i ) {
						appBossElement bossElem = area.bossElements[i] as appBossElement;
						// Only the area element that matches this boss's own bossElem triggers the
						// appearance bookkeeping, and the loop stops at the first match.
						if( bossElem != null && this.boss != null && this.boss.bossElem == bossElem ) {
							this.boss.SetAppearedFlagOn();
							
							// BossActionGrp用の登場位置登録を行う(這い出し位置の登録など)
							if( this.isBossActGrp ) {
								this.bossActGrp.SetRegisterAppearPos(); 
							}

							// NOTE: ここで暴走ゲージを初期化しておく
							this.boss.InitializeAngerBar();

							if( this.boss.hasSyncAction ) {
								// Bosses with a sync action get a second anger bar initialization,
								// bound to the game view's enemy gauge.
								this.boss.InitializeAngerBar( this.boss.GameMainView.EnemyGauge );
							}

							// 登場同期要求を出す
							appCharaBoss.ConnectSyncStart( this.boss, (int)this.actionType );

							// カメラフォーカス終了
                            this.boss.CameraPopFocus();
							isFocusPopped = true;
							break;
						}
					}
				}
			}
		}
        
        if (!isFocusPopped && this.boss != null)
        {
            this.boss.CameraPopFocus();
        }

        // The flash schedule flag is cleared whether or not a matching element was found.
        if (boss != null && boss.GameMainView != null)
        {
            boss.GameMainView.SetScheduleFlagBossFlash(false);
        }
	}
};
