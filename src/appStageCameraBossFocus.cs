/*
 * Boss focus camera that starts from the previous camera's position, waits, eases toward a point
 * offset from the boss, holds there, and then calls SelfPop. Update runs the phases WAIT, MOVE,
 * FOCUS and END, each timed by m_ProcTime, which resets at every phase change. Timing and offsets
 * come from the boss parameter, with fixed defaults when the parameter is null. Subclasses change
 * only the call made in SelfPop.
 */
using UnityEngine;

/// <summary>
/// カメラ演出のボス注目状態
/// </summary>
public class appStageCameraBossFocus : sysCameraBase
{
	/// <summary>
	/// 更新タイプ
	/// </summary>
	public enum UpdateType
	{
		WAIT	= 0,
		MOVE,
		FOCUS,
		END,
		NUM,
	} 

	// パラメータ
	protected appObject							m_Target			= null;
	protected bool								m_AutoOffset		= false;
	protected float								m_ProcTime			= 0f;
	protected UpdateType						m_UpdateType		= UpdateType.WAIT;

	protected appBossElement.StageCameraBossParam	m_StageCameraBossParam	= null;

	protected Vector3							m_Pos				= Vector3.zero;
	protected Vector3							m_InitPos			= Vector3.zero;
	
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appStageCameraBossFocus( string name, appObject target, appBossElement.StageCameraBossParam param ) : base( name )
	{
		m_Target			= target;
		m_StageCameraBossParam	= param;
		
	}

	public virtual Vector3	TargetOffset	{	get
	{ 
		if( m_StageCameraBossParam != null )
		{
			return m_StageCameraBossParam.TargetOffset; 
		}
			return Vector3.zero;
	} }
	
	public virtual bool		IsAbsolute		{	get
	{
		if( m_StageCameraBossParam != null )
		{
			return m_StageCameraBossParam.IsAbsolute;
		}
			return false;
	} }
	
	public virtual float	Distance		{	get
	{
		if( m_StageCameraBossParam != null )
		{
			// The parameter's distance is lengthened by UIScreenSizeAdjust.cutVerticalHalf; with
			// no parameter the distance is a flat 200.
			float cutSize = UIScreenSizeAdjust.cutVerticalHalf;
			return (m_StageCameraBossParam.Distance + cutSize);
		}
		return 200f;
	} }
	
	public virtual float	WaitTime		{	get
	{ 
		if( m_StageCameraBossParam != null )
		{
			return m_StageCameraBossParam.WaitTime; 
		}
			return 0f;
	} }
	
	public virtual float	MoveTime		{	get
	{ 
		if( m_StageCameraBossParam != null )
		{
			return m_StageCameraBossParam.MoveTime; 
		}
			return 1f;
	} }
	
	public virtual float	FocusTime		{	get
	{
		if( m_StageCameraBossParam != null )
		{
			return m_StageCameraBossParam.FocusTime; 
		}
			return 0f;
	} }

	public UpdateType GetUpdateType()	{	return m_UpdateType;	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		isValidPause = false;
	}

	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
		base.Release();
	}
	
	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		// 一番最初に処理されるときはカメラ情報を保存しておくようにする
		if( m_UpdateType == UpdateType.WAIT && m_ProcTime == 0f )
		{
			// Runs only on the first update and records the start position handed over in
			// OnEnabled as the point the easing starts from.
			m_InitPos	= m_Pos;
		}

		// 時間加算
		m_ProcTime += sysTimerManager.DeltaTime;

		switch( m_UpdateType )
		{
		case UpdateType.WAIT:
			// With a WaitTime of 0, the camera leaves WAIT after the first update.
			if( m_ProcTime >= WaitTime )
			{
				m_ProcTime	= 0f;
				m_UpdateType = UpdateType.MOVE;
			}
			break;

		case UpdateType.MOVE:
			{
				// 移動処理
				Vector3	p	= m_Target.GetPos();	// 目標座標を取得
				
				// The goal is recomputed on every update, so the camera tracks a moving boss, and
				// m_Target must not be null. Absolute mode anchors to the start of the current
				// area; if no area is found, it falls back to the boss position without the
				// offset.
				if( !IsAbsolute )
				{
					p += TargetOffset;
				}
				else
				{
					// ステージ設定から、現在いるエリアを取得
					appStageSetting.AreaInfo area = appTeamManager.localTeam.stageSetting.GetCurrentArea();
					
					// 取得できていればそれに合わせる
					if( area != null )
					{
						Vector3 startPos = area.offset + area.start;
						p = startPos + TargetOffset;
					}
				}
				
				// 距離分引く
				p.z	-= Distance;
				
				// オートオフセット計算
				float	autoOffset	= appGameCameraFollow.CalcOffsetY( m_AutoOffset, p.z );
				// Reuses the follow camera's aspect correction, with the inherited auto offset
				// flag and the goal z as the zoom.
				p.y	+= autoOffset;
				
				// ボスキャラのキャストを得られたら角度に合わせて寄せる
				appCharaBoss boss = m_Target as appCharaBoss;
				if (null != boss)
				{
					// ボステーブルに合わせた角度がある場合は寄せていく
					if (boss.BattleModeAngleOffset > 225.0f)
					{
						// Angle bands: above 225 lowers the goal by one body height, above 135 by
						// two, above 45 by one, and 45 or less not at all.
						p.y -= boss.GetBodyHeight();
					}
					else if (boss.BattleModeAngleOffset > 135.0f)
					{
						p.y -= boss.GetBodyHeight() * 2.0f;
					}
					else if (boss.BattleModeAngleOffset > 45.0f)
					{
						p.y -= boss.GetBodyHeight() * 1.0f;
					}
				}

				// 次あたりから移動完了になりそうな所にきたら、ボス画面を表示する
				if ( m_ProcTime >= ( MoveTime * 0.9f ) )
				{
					// From 90% of MoveTime until arrival, this check repeats on every update while
					// the view reports a scheduled boss flash.
					appGameMainView viewGameMain = sysSceneManager.instance.current.viewController.GetView( "gameMain" ) as appGameMainView;

					if( null != viewGameMain )
					{
						if( true == viewGameMain.GetScheduleFlagBossFlash() )
						{	//! 一瞬真っ白になる処理の有効フラグＯＮ ＋ＦＬＡＳＨ予約済み、なら、
							viewGameMain.SetBossFlashEnable( true );	//! 現在のカメラ位置で、FLASH生成して強制再生
						}
					}
				}


				// 移動完了
				if( m_ProcTime >= MoveTime )
				{
					m_ProcTime	= 0f;
					// On arrival the camera snaps to the goal and stays at that point through
					// FOCUS and END.
					m_Pos			= p;
					m_UpdateType = UpdateType.FOCUS;
				}
				else
				{
					// カメラ移動のイージング（物がすごく飛んでいくときのイージングを使うことで、すぐに対象の位置に注目出来るようになります）
					float Time	= MoveTime * Application.targetFrameRate;
					float Value	= m_ProcTime * Application.targetFrameRate;
					// With t = m_ProcTime / MoveTime (the frame rate cancels out), the weight is
					// 2t / (t² + 1). For example, t = 0.5 gives 0.8 and t = 1 gives 1, so most of
					// the distance is covered early.
					float Clamp = (Value / Time) / ( ( ( Value / Time) * (Value / Time) ) + 1f);
					
					Clamp *= 2f;
					
					m_Pos	= Vector3.Lerp( m_InitPos, p, Clamp );
				}
			}
			break;

		case UpdateType.FOCUS:
			// 0 は無限
			if( FocusTime <= 0	) break;
			
			// カメラ終了処理
			if( m_ProcTime >= FocusTime )
			{
				m_ProcTime	= 0.0f;
				m_UpdateType = UpdateType.END;
				// Called once, because END does nothing further.
				SelfPop();
			}
			break;

		case UpdateType.END:
			break;
		}
	}

	/// <summary>
	/// 自分を解除
	/// </summary>
	protected virtual void SelfPop()
	{
		appCharaBoss boss	= m_Target as appCharaBoss;
		if( boss != null )
		{
			boss.CameraPopFocus();
		}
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
	/// カメラが有効になったとき
	/// </summary>
	public override void OnEnabled( sysCameraBase prevCamera )
	{
		// prevCamera must not be null; the auto offset flag is taken over only when the previous
		// camera is a follow camera.
		m_Pos			= prevCamera.GetPos();
		m_AutoOffset	= false;
		if( prevCamera is appGameCameraFollow )
		{
			appGameCameraFollow followCam	= prevCamera as appGameCameraFollow;
			m_AutoOffset	= followCam.GetAutoOffsetY();
		}
	}
	
	/// <summary>
	/// カメラが無効になったとき
	/// </summary>
	public override void OnDisabled()
	{
		
	}
	
	/// <summary>
	/// ロックされたとき
	/// </summary>
	public override void OnLock()
	{
		
	}
};
