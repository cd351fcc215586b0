/*
 * Drives the special-attack sequence on top of the normal attack flow. OnBegin makes the team
 * invincible, swaps any cut-in or boss camera for a new cut-in camera and saves the draw depth.
 * Each Update frame then moves m_AngerPhase through START, ACTIVATE and WAIT: the view's cut-in
 * starts, the code waits for it to end, pops its own camera, restores the depth and calls
 * element.ActuateAnger. OnEnd also restores the depth and pops the camera if it is still on top,
 * so an interrupted sequence is cleaned up.
 */
using UnityEngine;

/// <summary>
/// 怒り状態.
/// </summary>
public class appCharaAction_Anger : appCharaAction_Attack
{
	/// <summary>
	/// アンガー側の状態.
	/// </summary>
	enum AngerPhase
	{
		NONE,
		START,		// スタート.
		ACTIVATE,	// 動作開始.
		WAIT,		// 終了待機.
	};
	/// <summary>
	/// Runs alongside the inherited m_Phase; NONE means the cut-in sequence is over, or never
	/// began, and the action behaves like a plain attack.
	/// </summary>
	private AngerPhase m_AngerPhase;

	/// <summary>
	/// Added to the PLAYER_4 render depth so the owner draws slightly in front of that layer during
	/// the cut-in.
	/// </summary>
	private const float CUTIN_DRAW_DEPTH_OFFSET				= -0.1f;	// カットイン演出時の、キャラクターの描画オフセット
	/// <summary>
	/// Saved in OnBegin and written back both when the cut-in ends and in OnEnd, whichever comes
	/// first.
	/// </summary>
	private float			m_BaseDrawDepth;							// カットイン演出前のキャラクター描画深度
	/// <summary>
	/// -1 means this action holds no pushed camera; otherwise it is the id returned by PushCamera,
	/// checked before any pop.
	/// </summary>
	private int				m_CameraId = -1;

	public appCharaAction_Anger(appChara owner) : base("anger", appCharaAction.Type.ANGER, owner) { }

    public override bool Initialize(sysActionController controller)
    {
    	if(!base.Initialize(controller)){
			return false;
		}
        return true;
    }
    
	public override void Release()
	{
		base.Release();
	}

    /// <summary>
    /// Blocks every operation-driven action change until the cut-in has finished and the inherited
    /// attack has reached WAIT; only then does the normal attack input handling apply.
    /// </summary>
    public override bool UpdateOperation()
    {
    	if(m_AngerPhase != AngerPhase.NONE){
    		return false;
		}
    	if(m_Phase != Phase.WAIT){
    		return false;
		}
    	return base.UpdateOperation();
    }
    
    public override void Update()
    {
    	base.Update();

		// 無敵動作.
		bool invin = true;
		// invin starts true, so every phase except NONE keeps the team invincible for the frame.
		switch(m_AngerPhase){
		case AngerPhase.NONE:
			invin = false;
			break;
		case AngerPhase.START:
			// Fallback for split start/loop/end animations: if no animation event has moved the
			// phase on, it advances once GetTimer() exceeds sysTimerManager.Fps * 4.
			if(isDivide && GetTimer() > sysTimerManager.Fps * 4.0f){
				m_AngerPhase = AngerPhase.ACTIVATE;
			}
			break;
		case AngerPhase.ACTIVATE:
			{
				// カットイン処理.
				do {
					appGameScene gameScene = sysSceneManager.instance.current as appGameScene;
					// Breaking out leaves the phase at ACTIVATE, so the cut-in is tried again next
					// frame.
					if(gameScene == null){
						break;
					}

					appGameMainView mainView = gameScene.viewController.GetCurrentLayer().GetView<appGameMainView>();
					if(mainView == null){
						// appGameMultiView is stored in an appGameMainView variable, so either
						// view type can run the cut-in.
						mainView = gameScene.viewController.GetCurrentLayer().GetView<appGameMultiView>();
					}
					if(mainView != null){
                        float depth = appCommonParam.GetDepth(appCommonParam.RenderDepth.PLAYER_4) + CUTIN_DRAW_DEPTH_OFFSET;
                        m_Owner.SetDrawDepth(depth);
                        mainView.StartCutin(m_Owner);
					}

					// The phase moves to WAIT even when no view was found; WAIT then keeps
					// breaking until a view reports the cut-in has ended.
					m_AngerPhase = AngerPhase.WAIT;
				} while(false);
			}
			break;
		case AngerPhase.WAIT:
			{
				// カットイン待ち.
				do {
					appGameScene gameScene = sysSceneManager.instance.current as appGameScene;
					if(gameScene == null){
						break;
					}

                    appGameMainView view = gameScene.viewController.GetCurrentLayer().GetView<appGameMainView>();
                    if(view == null){
						view = gameScene.viewController.GetCurrentLayer().GetView<appGameMultiView>();
					}
					if(view == null){
						break;
					}
					if(!view.IsEndCutin()){
						break;
					}

					appStageCameraCutin cutinCamera = appCameraOperator.instance.GetCamera() as appStageCameraCutin;
					if(cutinCamera != null){
						// Pops only when the top camera is the one this action pushed, so a camera
						// pushed since then is left alone.
						if(cutinCamera.GetUniqId() == m_CameraId){
							m_CameraId = -1;
							appCameraOperator.instance.PopCamera();
							appCameraOperator.instance.UnlockLensShift();
						}
					}

					m_Owner.SetDrawDepth(m_BaseDrawDepth);

					// 怒り状態発動.
					if (m_Owner.element != null)
					{
						m_Owner.element.ActuateAnger();
					}
					// Back to NONE, which ends the forced invincibility and lets UpdateOperation
					// hand over to the base class.
					m_AngerPhase = AngerPhase.NONE;
				} while(false);
			}
			break;
		}
		// Applied every frame because SetInvin(1) is renewed here rather than set once; team
		// members get it through CallPlayerObject, and a teamless owner gets it directly.
		if(invin){
			appTeam team = m_Owner.GetTeam();
			if(team != null){
				team.CallPlayerObject(delegate(appObject obj){
					obj.SetInvin(1);
				});
			}
			else{
				m_Owner.SetInvin(1);
			}
		}
	}
    
	protected override appObject.DamageType GetDamageType()
	{
		return appObject.DamageType.ANGER;
	}

    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
    	if(!base.IsActionChangeTo(actionType)){
    		return false;
		}
    	return true;
    }
    
	public override bool IsActionChangeFrom(appCharaAction.Type actionType)
	{
		if(!base.IsActionChangeFrom(actionType)){
			return false;
		}

		appCharaElement element = m_Owner.element;
		// A null element skips this check; otherwise the anger gauge must be full.
		if(element != null && !element.IsAngerMax()){
			return false;
		}

		if(actionType == appCharaAction.Type.BLOW
		|| actionType == appCharaAction.Type.NOCKBACK
		|| actionType == appCharaAction.Type.CONDITION_DAMAGE
		){
			return false;
		}
		
		return true;
	}
	
	protected override string GetBaseAttackId()
	{
		return appObject.ATTACKID_ANGER;
	}

	protected override string GetAttackId()
	{
		string id = GetBaseAttackId();
		if(id == null){
	    	return null;
	    }
		appTeamPlayer.Operation operation = m_Owner.GetPlayerOperation();
		if(operation != null){
			int lv = operation.GetWeaponLv(m_Owner.GetWeaponType());
			// Only two variants exist: a weapon at WEAPON_LV_MAX gives the anger id plus "_lv2",
			// and any lower level gives "_lv1".
			if(lv == appTeamPlayer.Operation.WEAPON_LV_MAX){
				lv = 2;
			}
			else{
				lv = 1;
			}
			string id2 = id + "_lv" + lv;
			// Falls back to the plain id when no attack parameter exists for the level-suffixed
			// one.
			if(IsAttackParam(id2)){
				return id2;
			}
		}
		return id;
	}

	protected override bool PlayAttackAnm(appObject.AttackParam attackParam, bool combo)
	{
		string anm = attackParam.param.anmName;
		// Unlike the base class, a single clip named exactly anmName means ONEOF mode; otherwise
		// the "_start" clip and DIVIDE mode are used. If neither clip exists, the error is logged
		// and false is returned.
		if(!m_Owner.HasAnim(anm)){
			anm += "_start";
			m_Mode = Mode.DIVIDE;
			if(!m_Owner.HasAnim(anm)){
				appDebugMenu.LogError("攻撃モーションが存在しません > " + m_Owner.GetId() + ": anm=" + anm);
				return false;
			}
		}
		else{
			m_Mode = Mode.ONEOF;
		}
		m_Owner.ClearAttackCombo();
		m_Owner.PlayAnim(anm, 1.0f);
		return true;
	}

	public override void OnAnimation(sysAnimationEvent.Action action)
	{
		// Any animation event during START starts the cut-in; events in other phases are ignored.
		if(m_AngerPhase == AngerPhase.START){
			m_AngerPhase = AngerPhase.ACTIVATE;
		}
	}

    public override void OnBegin()
    {
    	base.OnBegin();
    	// ストライクショット使用回数を記録
    	sysMonoSingleton<sysSecurityLog>.instance.AddStrikeShotNum(m_Owner);
    	// 無敵.
    	appTeam team = m_Owner.GetTeam();
    	if(team != null){
    		team.CallPlayerObject(delegate(appObject obj){
    			obj.SetInvin(1);
    		});
    	}
    	else{
    		m_Owner.SetInvin(1);
    	}

		if(m_Owner.IsDefaultLayer()){
			appSoundManager.instance.PlaySE("spAttack");
			m_Owner.PlayVOICE(appObject.Sound.VOICE_SS);
		}

		// キャラクターのヘッドにストライクショット演出を追加.
		GameObject head = GameObjectUtil.FindChildAll(m_Owner.transform, "b_head");
		if(head != null){
			appEffectFactory.Create("eff_special_start", head.transform, true);
		}

        // アンガーインジケーター停止.
        m_Owner.ResetOperationTime();

        // カットイン演出用カメラの抹消.
        if(appCameraOperator.instance.GetCamera<appStageCameraCutin>() != null
        || appCameraOperator.instance.GetCamera<appStageCameraBossFocus>() != null
        || appCameraOperator.instance.GetCamera<appStageCameraBossDizzy>() != null
        || appCameraOperator.instance.GetCamera<appStageCameraBossAnger>() != null
        ){
            // Removes an existing cut-in or boss-focus camera first, so only one cut-in camera is
            // stacked.
            appCameraOperator.instance.PopCamera(false);
        }

		// カットイン演出用カメラを挿入.
		appCameraOperator.instance.LockLensShift();
		// Lens shift stays locked until this camera is popped, either in WAIT or in OnEnd.
		m_CameraId = appCameraOperator.instance.PushCamera(false, new appStageCameraCutin("cutin", m_Owner));

        // キャラクター描画深度の変更.
        m_BaseDrawDepth = m_Owner.GetDrawDepth();
        
		// Set last, after the camera and the depth are ready, because Update acts on START from
		// the next frame.
		m_AngerPhase = AngerPhase.START;
	}
	
    public override void OnEnd()
    {
    	base.OnEnd();
		// Unpauses the animation in case the action ended while it was paused.
		m_Owner.PauseAnim(false);

		// キャラクター描画深度の復帰.
        m_Owner.SetDrawDepth(m_BaseDrawDepth);

        // カットイン演出カメラが残っていたら消去する.
		if(m_CameraId != -1){
			// Only reached when WAIT never popped the camera, for example when the action ended
			// before the cut-in finished.
			appStageCameraCutin cutinCamera = appCameraOperator.instance.GetCamera() as appStageCameraCutin;
			if(cutinCamera != null){
				if(cutinCamera.GetUniqId() == m_CameraId){
					m_CameraId = -1;
					appCameraOperator.instance.PopCamera();
					appCameraOperator.instance.UnlockLensShift();
				}
			}
		}
    }
}
