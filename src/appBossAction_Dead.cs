/*
 * Runs a boss's death or escape sequence as a per-frame phase machine. OnBegin decides whether the
 * boss escapes, resets state, grants players invincibility and pushes a camera focus. Update then
 * steps from a camera wait, through an optional dizzy stagger, to a death, escape or dash-off
 * animation. Item drops go through DropProc, which drops once per sequence and waits out slow
 * motion. ChangePhaseEnd moves to END, raises the dead gambit condition and pops the camera focus
 * pushed in OnBegin. Owners that are not appCharaBoss skip the sequence and are destroyed in
 * OnBegin.
 */
using UnityEngine;

/*---------------------------------------------------------*/
/*                     BossAction dead                       */
/*---------------------------------------------------------*/

/**
 *  appBossAction_Dead
 */
public class appBossAction_Dead : appBossAction
{
	
	/*---------------------------------------------------------*/
	/* ** define                                               */
	
    protected enum PROC_ID
    {
		// === 一般有効 === //
        START_CAMERA_ACT,	// 開始

		// === 一般有効 === //
        WAIT_CAMERA_ACT,    // 待ち

		// === 一般有効 === // 
		FALL_START,		    // 落下開始

		// === 一般有効 === // 
		FALL_END,		    // 落下終了

		// === 一般有効 === //
		LAND_START,		    // 着地開始

		// === 一般有効 === //
		LAND_END,		    // 着地終了

		// === 一般有効 === //
		BACKWARD_START,		// フォワード起き上がり開始

		// === 一般有効 === //
		BACKWARD_END,		// フォワード起き上がり終了

		// === 一般有効 === //
		START_ENTRY_ANM,	// 登場アニメ開始

		// === 一般有効 === //
		WAIT_ENTRY_ANM,	    // 登場アニメ待ち

		// === 一般有効 === //
		WAIT_MOVE_OUT,		// 移動待ち

		// === 一般有効 === //
        END,				// 終了
    };

	
	/*---------------------------------------------------------*/
	/* ** local param                                    */
	
	protected PROC_ID m_Phase;			// フェーズ
	/// <summary>
	/// Set in OnBegin: true when escaping and the owner has no "escape" clip, so the boss dashes
	/// off instead.
	/// </summary>
	protected bool m_IsMoveOut = false;	// 移動するかどうか
	/// <summary>
	/// Read from the owner's OPTION_ESCAPE flag in OnBegin, and cleared there when the escape is
	/// cancelled after a game clear.
	/// </summary>
	protected bool m_IsEscape = false;	// 逃げるかどうか
	/// <summary>
	/// Guards DropProc so the dead drop is created at most once per sequence.
	/// </summary>
	protected bool m_IsDropped = false;	// ドロップしたか
	/// <summary>
	/// Raised in START_ENTRY_ANM on an escape and exposed through isProcEscape.
	/// </summary>
	protected bool m_IsStartEscape = false;	// 逃げる場合の制御フラグ

	
	/*---------------------------------------------------------*/
	/* ** Function                                       */

	public appBossAction_Dead(appChara owner)
    : base("dead", appBossAction.Type.DEAD, owner)
    {
    }
	
	/// <summary>
	/// 終了しているか
	/// </summary>
	public bool isProcEnd
	{
		// True once ChangePhaseEnd has run.
		get { return m_Phase == PROC_ID.END; }
	}

	/// <summary>
	/// Reports whether an escape has reached the point where the area's remaining elements were
	/// killed.
	/// </summary>
	public bool isProcEscape
	{
		get { return m_IsStartEscape; }
	}
	
	// Initialize
	public override bool Initialize( sysActionController controller )
	{
		// Fails when the base action fails to initialize; this class adds no setup of its own.
		if( !base.Initialize( controller ) == true )
		{
			return( false );
		}
		
		return( true );
	}
	
	// Release
	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// Picks the death clip: "dead" for an action-group owner that is not a normal boss, otherwise
	/// "killed" when the owner has it, and "bomb" as the last fallback.
	/// </summary>
	protected string GetDeadAnimName()
	{
		if (m_Owner is appCharaBossActGrp && !boss.isNormalBoss)
		{
			return "dead";
		}
		else if (m_Owner.HasAnim("killed"))
		{
			return "killed";
		}
		else
		{
			return "bomb";
		}
	}

    // Update
    public override void Update()
    {
        base.Update();

		if (m_Phase != PROC_ID.END)
		{
			// Buffs are stripped on every frame until the sequence ends, not only once in OnBegin.
			boss.OnDeadRemoveBuff();
		}

		// === フェーズ制御 === //
		switch(m_Phase)
		{
		case PROC_ID.START_CAMERA_ACT:		// 開始
			// The first frame only advances the phase, so the camera work gets one update before
			// the branch below runs.
			m_Phase = PROC_ID.WAIT_CAMERA_ACT;
			break;

		case PROC_ID.WAIT_CAMERA_ACT:		// 待ち
			// An escaping boss first plays the dizzy start and end clips and drops its items at
			// once; a dying boss goes straight to the death clip.
			if(m_IsEscape)
			{
				m_Phase = PROC_ID.BACKWARD_START;
				boss.PlayAnim( "dizzy_start", 1f );
                DropProc();
			}
			else
			{
				m_Phase = PROC_ID.START_ENTRY_ANM;
			}
			break;
			
		case PROC_ID.BACKWARD_START:		// フォワード起き上がり開始
			if( boss.IsAnimEnd() == true )
			{
				m_Phase = PROC_ID.BACKWARD_END;
				boss.PlayAnim( "dizzy_end", 1f );
			}
			break;

		case PROC_ID.BACKWARD_END:			// フォワード起き上がり終了
			if( boss.IsAnimEnd() == true )
			{
				m_Phase = PROC_ID.START_ENTRY_ANM;
			}
			break;

		case PROC_ID.START_ENTRY_ANM:		// 登場アニメ開始
			if(m_IsEscape)
			{
				m_IsStartEscape = true;
				// On escape, every living element in the current area is killed with drops
				// disabled, so nothing left behind yields items.
				appTeamManager.localTeam.stageSetting.GetCurrentArea().CallElement(delegate(appObjectElement o)
				{
					if (o.isAlive)
					{
						o.SetLife(0f, true);
						o.SetOption(appObjectElement.OPTION_DROPDISABLE);
					}
				});
			}

			// Castle owners are not made visible here; their phase is still set by the branch
			// below.
			if (!( m_Owner is appCharaBossCastle ))
			{
				// 表示
				m_Owner.SetDisp(true);
				m_Phase = PROC_ID.WAIT_ENTRY_ANM;
			}
			
			// OPTION_ESCAPE chooses the clip: a looping dash when no escape clip exists, the
			// escape clip otherwise, or the clip from GetDeadAnimName when not escaping.
			if(m_Owner.elementBase.IsOption(appObjectElement.OPTION_ESCAPE))
			{
				if(m_IsMoveOut)
				{
					m_Owner.PlayAnim("dash", 1f, true);
					m_Phase = PROC_ID.WAIT_MOVE_OUT;
				}
				else
				{
					m_Owner.PlayAnim( "escape", 1f );
					m_Phase = PROC_ID.WAIT_ENTRY_ANM;
				}
			}
			else
			{
				// 登場アニメ開始
				m_Owner.PlayAnim( GetDeadAnimName(), 1f );

				m_Phase = PROC_ID.WAIT_ENTRY_ANM;
			}
			break;
			
		case PROC_ID.WAIT_ENTRY_ANM:		// 登場アニメ待ち
			// Called on every frame of the wait, since DropProc holds off during slow motion and
			// then drops once.
			if(m_IsEscape == false)
			{
				DropProc();
			}

			bool bIsEnd = false;
			
			// Castle owners end at once; others end only after the clip finishes and no voice
			// containing "bos_" or "cha_" is still playing.
			if (m_Owner is appCharaBossCastle)
			{
				bIsEnd = true;
			}
			else if(m_Owner.IsAnimEnd() == true)
			{
				bIsEnd = true;

				if(appSoundManager.instance.IsPlayVOICEContains("bos_") == true)
				{
					bIsEnd = false;
				}
				if(appSoundManager.instance.IsPlayVOICEContains("cha_") == true)
				{
					bIsEnd = false;
				}
				
			}
			
			if(bIsEnd == true)
			{
				ChangePhaseEnd();
			}
			break;
			
		case PROC_ID.WAIT_MOVE_OUT:			// 移動待ち
			
			if(m_IsEscape == false)
			{
				DropProc();
			}

			bool bIsOut = false;
			if (m_Owner is appCharaBossCastle)
			{
				bIsOut = true;
			}
			else
			{
				// Each frame keeps the boss facing and moving right at the BOSS_ESCAPE_SPEED
				// value.
				m_Owner.SetDispDircRight();
				m_Owner.SetMoveDircRight();
				m_Owner.SetFowardSpeed(appCommon.instance.valueList.GetFieldFloat("BOSS_ESCAPE_SPEED"));
				appStageSetting currentStage = m_Owner.element.GetStageSetting();
				if (currentStage != null)
				{
					float posX = m_Owner.GetBaseObjectLayerPos().x;
					float radius = m_Owner.GetBodyRadius();
					float mostLeftPos = currentStage.GetMostLeftPos();
					// The boss is out once its body edge passes the stage's leftmost bound or a
					// point 5 units past its right bound. For example, with a right bound of 20
					// and a radius of 1, an x of 24 reaches 25 and counts as out.
					float rightPos = currentStage.GetRightPos() + 5f;
					if (posX - radius <= mostLeftPos || posX + radius >= rightPos)
					{
						bIsOut = true;
					}
				}

				// A voice line that is still playing holds the boss in this phase.
				if (appSoundManager.instance.IsPlayVOICEContains("bos_"))
				{
					bIsOut = false;
				}
				if (appSoundManager.instance.IsPlayVOICEContains("cha_"))
				{
					bIsOut = false;
				}
			}

			if (bIsOut == true)
			{
				ChangePhaseEnd();
			}
			break;
			
		case PROC_ID.END:					// 終了
			// An escaping boss removes its element here, on each frame it remains in END.
			if(m_Owner.elementBase.IsOption(appObjectElement.OPTION_ESCAPE))
			{
				m_Owner.element.Destroy();
			}
			break;
		}
    }

	/// <summary>
	/// Ends the sequence: sets END, raises the OBJECT_DEAD gambit condition and pops the camera
	/// focus pushed by OnBegin.
	/// </summary>
	protected virtual void ChangePhaseEnd()
	{
		// 終了
		m_Phase = PROC_ID.END;

		m_Owner.UpdateGambitForce(appGambitCondition.Type.OBJECT_DEAD);

		if (boss != null)
		{
			boss.CameraPopFocus();
		}
	}

    protected void DropProc()
    {
        DropProc(false);
    }

    /// <summary>
    /// Drops only on the default layer and only once. While slow motion is active it skips unless
    /// force is set, so a later call retries.
    /// </summary>
    protected void DropProc(bool force)
    {
        if (!m_Owner.IsDefaultLayer())
        {
            return;
        }
        
        if (m_IsDropped)
        {
            return;
        }

        bool isActiveSlow = sysTimerManager.isActiveSlow;
        if (force || !isActiveSlow)
        {
            m_Owner.CreateDropItem(appCommonParam.DropType.DEAD);
            m_IsDropped = true;
        }
    }
	
	/// <summary>
	/// actionへの遷移条件？
	/// </summary>
	public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		if( !base.IsActionChangeTo(actionType) )
		{
			return false;
		}

		return( true );
	}

	/// <summary>
	/// actionからの遷移条件？
	/// </summary>
	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		if( !base.IsActionChangeFrom(actionType) )
		{
			return false;
		}
		
		return( true );
	}
	
	/// <summary>
	/// OnBeginが呼ばれる少し前に呼ばれる
	/// </summary>
	public override void OnBegin()
	{
		// The escape flag is read before base.OnBegin and before the state reset below.
		m_IsEscape = m_Owner.elementBase.IsOption(appObjectElement.OPTION_ESCAPE);

		appCharaBoss charaBoss = m_Owner as appCharaBoss;
		if (charaBoss != null)
		{
			// After a game clear the escape is cancelled so the boss dies normally, clearing the
			// option and all conditions. The map whose name is compared here is the exception.
			if (m_IsEscape && charaBoss.GameMainView != null && charaBoss.GameMainView.IsGameClear() && 
				"normal/stage0001/map0001-01-01" != appTeamManager.localTeam.stageSetting.GetMapName())
			{
				m_Owner.elementBase.ResetOption(appObjectElement.OPTION_ESCAPE);
				m_IsEscape = false;
				m_Owner.condition.Clear();
			}
			charaBoss.OnDeadRemoveBuff();
		}

		// Removes the common checkpoint window of the boss dizzy type.
		appTeamManager.localTeam.RemoveCheckPointWindow(appCheckPoint.WindowMode.COMMON, appCheckPoint.Type.BOSS_DIZZY);
		
		// 基底
		base.OnBegin();
		// Reset after base.OnBegin so each new death sequence starts fresh and can drop once.
		m_IsDropped = false;
		m_Phase = PROC_ID.START_CAMERA_ACT;
		m_IsStartEscape = false;
		if(appTeamManager.localTeam != null)
		{
			// Every player object gets SetInvin(10f) as the sequence starts.
			appTeamManager.localTeam.CallPlayerObject( (obj) =>
			{
				obj.SetInvin( 10f );
			});
		}

		if (charaBoss != null)
		{
			if (!m_Owner.element.IsOption(appObjectElement.OPTION_NOT_BOSS))
			{
				appTeam team = m_Owner.GetTeam();
				// Only the leader, on the default layer and outside the last area, pauses the
				// battle and broadcasts the escape checkpoint with the battle timer; otherwise it
				// plays the bossAppear sound.
				if (team != null && m_Owner.IsDefaultLayer() && !m_Owner.element.IsLastArea() && appTeamManager.localPlayer.IsLeader())
				{
					if (m_IsEscape)
					{
						appCommon.instance.battleInfo.isPause = true;
						float time = (float)appCommon.instance.battleInfo.timer;
						appBattleEvent.instance.CheckPointBossEscape(appBattleEvent.ReceiverGroup.OTHERS,
							m_Owner.elementBase, time);
					}
					else
					{
						appSoundManager.instance.PlaySE("bossAppear");
					}

				}
			}
			// The dying boss stops taking damage and colliding with walls, and its boss wall is
			// released.
			m_Owner.SetDamageHitEnable(false);
			m_Owner.SetHitCheckWall(false);
			charaBoss.ReleaseBossWall();

			m_IsMoveOut = m_IsEscape && !m_Owner.HasAnim("escape");
			if (m_Owner.element.IsLastArea())
			{
				// In the last area the gambit condition is raised now and the boss flash is
				// enabled, before the animation finishes.
				m_Owner.UpdateGambitForce(appGambitCondition.Type.OBJECT_DEAD);
				if (charaBoss.GameMainView != null)
				{
					charaBoss.GameMainView.SetBossFlashEnable(true);
				}
			}

			// Paired with CameraPopFocus in ChangePhaseEnd.
			charaBoss.CameraPushFocus();
		}
		else
		{
			// Non-boss owners skip the phases and are destroyed at once.
			m_Owner.UpdateGambitForce(appGambitCondition.Type.OBJECT_DEAD);
			m_Owner.element.Destroy();
		}
	}
	
	/// <summary>
	/// アクションが終了する時に呼ばれる
	/// </summary>
	public override void OnEnd()
	{
		base.OnEnd();
	}
}
