/*
 * Drives one team's charge-and-fire gauge ball. It keeps three things: a charging appEnergyBomb, a
 * fired bomb still in flight, and a list of appEnergyBombSegment orbs that fly into the charging
 * bomb. Update must run every frame: it caches the main and follow cameras, recomputes
 * camera-relative offsets when the camera changed, advances or creates the charging bomb once a
 * move mode is set, and retires finished fired bombs and orbs. Fire moves the charging bomb into
 * the fired slot and makes a fresh one, while FireMulti builds the fired bomb directly at a
 * requested level. A charge count set before any charging bomb exists is held and applied when
 * that bomb is first created.
 */
using UnityEngine;
using System.Collections.Generic;

/*---------------------------------------------------------------------------------------------*/
/*--

  // 演出操作クラス

 -*/
/*---------------------------------------------------------------------------------------------*/
[AddComponentMenu("Scripts/Application/EnergyBomb/appEnergyBombController")]
public class appEnergyBombController
{
	private const int CHEER_FRIEND_MAX = 10;

	private appEnergyBomb   m_EnergyBomb = null;		// 累積中パラメータ
	/// <summary>
	/// The charging bomb takes orbs, touches and charge counts; after Fire the same object is held
	/// here and updated until its isEnd becomes true, then released.
	/// </summary>
	private appEnergyBomb   m_FiredEnergyBomb = null;	// 発射済みパラメータ
	private appTeam 	    m_Team = null;				// チームクラス
	private ConstParam		m_ConstParam = null;		// 定数
	private Camera			m_CacheCam = null;			// カメラ
	private appGameCameraFollow	m_FollowCam = null;		// 追跡カメラ

	private MoveMode		m_MoveMode = MoveMode.None;		// 移動モード
	private appEnergyBombMoveCurve		m_EBMoveParam = null;	// 移動演出設定

	//------------------------------
	private List<appEnergyBombSegment> m_Segments = new List<appEnergyBombSegment>();

	//------------------------------
	private int			m_MaxLevel = 1;							// 最大レベル数

	// 画面上位置
	private Vector2 	m_RelativeScrPos = Vector2.zero;			// バーストゲージ描画地点

	// 発射方向モード用
	private Vector2		m_TmpOffsetPos = Vector2.zero;			// 発射方向時に利用するカメラ位置補間
	/// <summary>
	/// Both offsets are world positions relative to the follow camera's position, recomputed by
	/// UpdateWorldBasePos and passed to bombs through RegistCameraPos.
	/// </summary>
	private Vector2		m_TmpCenterOffsetPos = Vector2.zero;	// 発射方向時に利用する画面中央位置

	/// <summary>
	/// -1 means nothing is pending; CreateEnergyBomb(true) applies a value and resets it to -1, and
	/// GetChargeCount returns it as is while no charging bomb exists.
	/// </summary>
	private int			m_SetChargeReg = -1;					// 累積数登録用
	private int			m_AddPointReg = -1;						// ポイント加算予約

	// 最初の一回はこの処理が必要
	private bool		m_IsFirst = true;						// 初回実行フラグ

	/// <summary> 定数テーブルクラス </summary>
	public class ConstParam
	{
		// ダメージ表示
		private int[]			m_DmgLvTbl;			// ダメージ用累積しきい値
		private float[]			m_DmgBaseTbl;		// ダメージ倍率
		// おおざっぱに画面上で表示する場所
		private Vector3			m_BaseScrPos = Vector3.zero;	// 画面での基準位置 (スクリーンサイズ指定)
		/// <summary>
		/// This default is replaced in the constructor by the configured bb_dircX and bb_dircY,
		/// normalized to unit length.
		/// </summary>
		private Vector3			m_Dirc = new Vector3( 1.0f, -0.7f, 0.0f).normalized;

		public ConstParam()
		{
		    m_BaseScrPos.x = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_posX");
		    m_BaseScrPos.y = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_posY");

		    float x = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_dircX");
		    float y = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_dircY");
			
			m_Dirc = new Vector3(x, y, 0.0f);
			m_Dirc.Normalize();

			// GameParameter.xlsxより
			m_DmgLvTbl = new int[] {
				appCommonParam.GetConstInt(appCommonParam.Category.GAME, "bb_lv1"),
				appCommonParam.GetConstInt(appCommonParam.Category.GAME, "bb_lv2"),
				appCommonParam.GetConstInt(appCommonParam.Category.GAME, "bb_lv3"),
				appCommonParam.GetConstInt(appCommonParam.Category.GAME, "bb_lv4"),
				appCommonParam.GetConstInt(appCommonParam.Category.GAME, "bb_lv5"),
			};
			// The threshold table has five entries, so the controller's maximum level is 5;
			// GetBBInfo reads entry [level] as the charge goal below the maximum, and SetLevelMax
			// uses the last entry to fill the gauge.
			m_DmgBaseTbl = new float[] {
				appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_dmg1"),
				appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_dmg2"),
				appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_dmg3"),
				appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_dmg4"),
				appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "bb_dmg5"),
			};
		}

		// 画面上で表示する基準位置(float前提なので*Screen.width / *Baseして加工)
		public Vector3 baseScrPos
		{
			get{ return m_BaseScrPos; }
		}

		// 方向
		public Vector3 dirc
		{
			get{ return m_Dirc; }
		}

		// ダメージ表示用累積しきい値
		public int[] damageLvTbl
		{
			get{ return m_DmgLvTbl; }
		}

		// ダメージ倍率
		public float[] damageBaseTbl
		{
			get{ return m_DmgBaseTbl; }
		}
	}

	public enum MoveMode
	{
		None = 0,	// 通常移動
		Moving,		// 方向決定中は丸をトレースしない
		MoveMulti,	// マルチモード移動は追従しない
	}

	public appEnergyBombController(appTeam team)
	{
	    m_ConstParam = new ConstParam();
	    m_MaxLevel = m_ConstParam.damageLvTbl.Length;
	    //---
	    m_RelativeScrPos = Vector2.zero;
		Vector2 baseSize = UIScreenSizeAdjust.baseScreenSize;
	    // Scales the configured position from the UI base resolution to the real screen; for
	    // example a base x of 100 on a 640-wide base becomes 200 on a 1280-pixel screen, and y is
	    // then lowered by cutVerticalHalf.
	    m_RelativeScrPos.x = m_ConstParam.baseScrPos.x * Screen.width / baseSize.x;
	    m_RelativeScrPos.y = m_ConstParam.baseScrPos.y * Screen.height / baseSize.y - UIScreenSizeAdjust.cutVerticalHalf;

		m_Team = team;
	}

	public bool enableFire 
	{
		get
		{
			if( m_EnergyBomb != null )
			{
				// False until a charging bomb exists, which first happens in Update once the move
				// mode is no longer None.
				return m_EnergyBomb.enableFire;
			}

			return false;
		}
	}
	public MoveMode moveMode 
	{
		get{ return m_MoveMode; }
	}

	//---
	public appEnergyBomb energyBomb 
	{
		get{ return m_EnergyBomb; } 
	}

	//---
	public int segmentCnt 
	{
		get{ return m_Segments.Count; } 
	}

	/*---------------------------------------------------------------------------------*/
	public void Initialize()
	{
		// If the prefab is missing or has no appEnergyBombMoveCurve, m_EBMoveParam stays null and
		// every bomb is built with null settings; call this before the first Update so bombs get
		// the settings.
		Object effObj = Resources.Load("Prefabs/BB/BBParam");

		if( effObj != null && effObj is GameObject )
		{
			m_EBMoveParam = (effObj as GameObject).GetComponent<appEnergyBombMoveCurve>();
		}

		return;
	}

	/*---------------------------------------------------------------------------------*/
	public void Release()
	{
		if( m_EnergyBomb != null )
		{
			// 停止計算前にクラスを破棄したときの期待はappEnergyBombで行う
			m_EnergyBomb.Release();
			m_EnergyBomb = null;
		}

		//----
		if( m_FiredEnergyBomb != null )
		{
			m_FiredEnergyBomb.Release();
			m_FiredEnergyBomb = null;
		}

		//----
		for( int i = 0, num = m_Segments.Count; i < num; ++i ) 
		{
			if( m_Segments[i] != null ) 
			{
				m_Segments[i].Release();
			}
		}

		// Afterwards the constant table is dropped too, so GetBBInfo then reports a chargeMax of
		// 0.
		m_Segments.Clear();

		//----
		m_ConstParam = null;

		return;
	}

	/*---------------------------------------------------------------------------------*/
	public void Update()
	{
		if( m_CacheCam == null )
		{
			m_CacheCam = Camera.main;
		}

		//----
		if( m_FollowCam == null )
		{
			// The 'as' cast leaves the follow camera null while another camera type is active, so
			// it is fetched again on later frames.
			m_FollowCam = appCameraOperator.instance.GetCamera() as appGameCameraFollow;
		}

		//----
		if( IsIgnoreFollow() == false )
		{
			// 初回以降は変化時のみ行う
			if( IsUpdateWorldPos() == true )
			{
				// ワールド座標の更新はカメラPosが変化したときのみ行う
				UpdateWorldBasePos();

				if( m_EnergyBomb != null )
				{
					m_EnergyBomb.RegistCameraPos(m_TmpOffsetPos, m_TmpCenterOffsetPos);
				}
			}

			//---
			if( m_EnergyBomb != null )
			{
				// On the frame a bomb is created, CreateEnergyBomb updates it instead, after
				// applying pending values.
				m_EnergyBomb.Update();
			}
			else
			{
				// なければ作る
				m_EnergyBomb = CreateEnergyBomb(true);
			}
		}

		//---
		if( m_FiredEnergyBomb != null )
		{
			// 終了まで更新する
			m_FiredEnergyBomb.Update();

			// A finished multiplayer shot also sets the mode back to None, which stops charging
			// until a mode is set again; a normal Fire leaves the mode as it was.
			if( m_FiredEnergyBomb.isEnd == true )
			{
				// 終了時は解放する
				m_FiredEnergyBomb.Release();

				if( m_MoveMode == MoveMode.MoveMulti )
				{
					m_FiredEnergyBomb = null;
					m_MoveMode = MoveMode.None;
				}

				m_FiredEnergyBomb = null;
			}
		}

		//---
		if( m_Segments.Count > 0 )
		{
			_UpdateSegments();
		}
	}

	/*---------------------------------------------------------------------------------------------*/
	private void _UpdateSegments()
	{
		// Finished orbs are collected first and removed after the loop, because removing inside
		// the indexed loop with a cached count would shift later items and run past the end.
		List<appEnergyBombSegment> endSegs = new List<appEnergyBombSegment>();

		for( int i = 0, num = m_Segments.Count; i < num; ++i ) 
		{
			if( m_Segments[i] != null ) 
			{
				m_Segments[i].Update();
				if( m_Segments[i].isEnd == true )
				{
					endSegs.Add(m_Segments[i]);
				}
			}
		}

		//---
		if( endSegs.Count > 0 ) 
		{
			for( int i = 0, num = endSegs.Count; i < num; ++i ) 
			{
				if( endSegs[i] != null ) 
				{
					endSegs[i].Release();
					m_Segments.Remove(endSegs[i]);
				}
			}
		}
	}

	/*---------------------------------------------------------------------------------*/
	// 独立したオブジェクトの為、チームの管理は行わない
	// Controllerから何があっても破棄する様にすればよい
	private appEnergyBomb CreateEnergyBomb(bool isFirst)
	{
	    appEnergyBomb bomb = new appEnergyBomb(this, m_ConstParam, m_EBMoveParam, m_RelativeScrPos);
		bomb.Initialize(m_Team, m_FollowCam);
		// Every new bomb gets the current offsets; only the first charging bomb also takes the
		// pending count and points and is updated once at once, while bombs from Fire and
		// FireMulti skip that.
		bomb.RegistCameraPos(m_TmpOffsetPos, m_TmpCenterOffsetPos);
			
		if( isFirst == true )
		{
			if( m_SetChargeReg != -1 ) 
			{
				// The stored count is set before the pending points are added, so those points are
				// applied on top of it.
				bomb.SetChargeCount(m_SetChargeReg, false);
				m_SetChargeReg = -1;
			}

			if( m_AddPointReg != -1 )
			{
				bomb.Add(m_AddPointReg);
				m_AddPointReg = -1;
			}

			bomb.Update();
		}

		return bomb;
	}

	/*---------------------------------------------------------------------------------*/
	public void Add(appUICheerController.ParamInfo param, Vector3 wldPos)
	{
		if(m_Team == null)
		{
			return;
		}

		// Each orb targets the charging bomb that exists now; if there is none, the orb keeps
		// looking on its own Update.
		appEnergyBombSegment seg = new appEnergyBombSegment(param, this);
		seg.Initialize(wldPos);

		m_Segments.Add(seg);
	}

	/*---------------------------------------------------------------------------------*/
	public void AddDirect(int pt)
	{
		Vector3 initPos;
		// The start point is 100 pixels past the right screen edge at mid height, at a depth equal
		// to minus the main camera's z, so the orb enters from off screen.
		initPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width + 100, Screen.height * 0.5f, -Camera.main.transform.position.z));

		Add( new appUICheerController.ParamInfo(pt, "eff_genkiball", "UI_fairy_touch", "getItem", "fairy_2", "fairyball_n"), initPos );
	}

	/*---------------------------------------------------------------------------------*/
	public void AddChargeSum(int pt)
	{
		if( m_EnergyBomb != null )
		{
			// With no charging bomb these points are dropped, unlike SetChargeCount, which stores
			// its value.
			m_EnergyBomb.AddReg(pt);
		}
	}

	/*---------------------------------------------------------------------------------*/
	// touch
	public void Touch()
	{
		if( m_Team == null )
		{
			return;
		}

		// Touch and Fire do nothing in MoveMode.None, the same mode in which the charging bomb is
		// not updated.
		if( m_MoveMode == MoveMode.None )
		{
			return;
		}

		if( m_EnergyBomb != null ) 
		{
			m_EnergyBomb.Touch();
		}
	}

	/*---------------------------------------------------------------------------------*/
	// fire(default move)
	public void Fire()
	{
		if( m_Team == null )
		{
			return;
		}

		if( m_MoveMode == MoveMode.None )
		{
			return;
		}

		// The isFire check stops a second Fire on a bomb already fired; the fired bomb stays alive
		// in m_FiredEnergyBomb while a fresh charging bomb, without pending values, takes its
		// place.
		if( m_EnergyBomb != null && m_EnergyBomb.isFire == false )
		{
			m_EnergyBomb.Fire();

			m_FiredEnergyBomb = m_EnergyBomb;

			m_EnergyBomb = CreateEnergyBomb(false);
		}
	}

	/*---------------------------------------------------------------------------------*/
	// fire(MultiPlay mode)
	public void FireMulti(Vector2 basePos, Vector2 distPos, int level)
	{
		if( m_Team == null )
		{
			appDebugMenu.LogError("appEnergyBomb::Controller() >>  team is null");
			return;
		}

		// A late repeat request during a multiplayer flight ends the previous shot and fires the next one.
		if( m_MoveMode == MoveMode.MoveMulti )
		{
			// 遅延するケースが存在する為
			// 前回発射していてもマルチ移動していれば次を放つ為の処理
			if( m_FiredEnergyBomb != null )
			{
				m_FiredEnergyBomb.Release();
				m_FiredEnergyBomb = null;
			}
		}

		if( m_FiredEnergyBomb != null )
		{
			// 発射済みパラメータがあれば発射待ち状態での発射命令であり
			// 無視する処理が必要
			return;
		}

		// A new bomb is built instead of firing the charging one, so the local charge is
		// untouched; its level comes from the request and is set before it is launched with the
		// two positions.
		m_FiredEnergyBomb = CreateEnergyBomb(false);
		if( m_FiredEnergyBomb != null )
		{
			m_MoveMode = MoveMode.MoveMulti;
			m_FiredEnergyBomb.SetLevel(level, true);
			m_FiredEnergyBomb.FireMulti(basePos, distPos);
		}
	}

	/*---------------------------------------------------------------------------------*/
	public void SetChargeCount(int chgCnt) 
	{
		if( m_EnergyBomb != null ) 
		{
			m_EnergyBomb.SetChargeCount(chgCnt, false);
		}
		else 
		{
			// Held until CreateEnergyBomb(true) applies it to the first charging bomb.
			m_SetChargeReg = chgCnt;
		}	
	}

	/*---------------------------------------------------------------------------------*/
	// 累積数取得
	// 対戦の回復アイテム入手のシステム流用用
	public int GetChargeCount() 
	{
		if( m_EnergyBomb != null ) 
		{
			return m_EnergyBomb.chargeCountReg;
		}
		else 
		{
			// The pending value, or -1 if none was set.
			return m_SetChargeReg;
		}
	}

	/*---------------------------------------------------------------------------------*/
	public void SetLevelMax()
	{
		// 最大レベル用累積量を入れてをゲージを最大に染めておく
		SetChargeCount(m_ConstParam.damageLvTbl[m_ConstParam.damageLvTbl.Length - 1] );
	}
	
	/*---------------------------------------------------------------------------------*/
	// BB情報取得 レベル / チャージ /チャージ最大
	public bool GetBBInfo(ref int level, ref int chargeNum, ref int chargeMax) 
	{
		// With no charging bomb the result is level 0, charge 0 and the first threshold; at level
		// 2 chargeMax is damageLvTbl[2], and at level 5, equal to m_MaxLevel, chargeMax stays
		// damageLvTbl[0] and the method returns true.
		level = 0;
		chargeNum = 0;
		chargeMax = (m_ConstParam != null) ? m_ConstParam.damageLvTbl[0] : 0;

		if( m_EnergyBomb != null ) 
		{
			level = m_EnergyBomb.damageLevel;
			chargeNum = m_EnergyBomb.chargeCount;

			if( level != m_MaxLevel ) 
			{
				chargeMax = (m_ConstParam != null) ? m_ConstParam.damageLvTbl[level] : 0;
			}
		}

		return (level == m_MaxLevel);
	}

	/*---------------------------------------------------------------------------------*/
	public void StartDirectionMode()
	{
		// Leaving None lets Update start creating and updating the charging bomb.
		m_MoveMode = MoveMode.Moving;
	}

	/*---------------------------------------------------------------------------------*/
	// カメラ位置記録
	public void RegistCameraPos()
	{
		m_MoveMode = MoveMode.Moving;

		// Only the first call captures offsets at once; later calls just set the mode and leave
		// the refresh to Update's camera checks. This needs both cameras already cached by Update.
		if( m_IsFirst == true )
		{
			// その座標時の位置を記録
			// ImageEffectの関係で座標がずれている為
			UpdateWorldBasePos();

			if( m_EnergyBomb != null )
			{
				m_EnergyBomb.RegistCameraPos(m_TmpOffsetPos, m_TmpCenterOffsetPos);
			}

			m_IsFirst = false;
		}
	}

	// private
	/*---------------------------------------------------------------------------------*/
	// カメラ位置が変化した場合のみ行う
	// 座標補間計算
	private void UpdateWorldBasePos()
	{
		//--.
		Vector3 tScrPos;
		// A screen depth of minus the camera's z turns the gauge's screen point into a world point
		// that far in front of the camera.
		tScrPos = new Vector3(m_RelativeScrPos.x, m_RelativeScrPos.y, -m_CacheCam.transform.position.z);
		
		Vector3 camMgrPos;
		camMgrPos = m_CacheCam.ScreenToWorldPoint(tScrPos);

		//--.
		Vector3 cScrPos;
		cScrPos = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, -m_CacheCam.transform.position.z);
		Vector3 cCamMgrPos;
		// Both points are kept relative to the follow camera's position rather than as absolute
		// world points.
		cCamMgrPos = m_CacheCam.ScreenToWorldPoint(cScrPos);


		//---
		m_TmpOffsetPos  = (Vector2)(camMgrPos  - m_FollowCam.GetPos() );

		// リザルトの背景をよける為
		m_TmpCenterOffsetPos  = (Vector2)(cCamMgrPos  - m_FollowCam.GetPos() );
	}

	/*---------------------------------------------------------------------------------*/
	// 追従無視
	// 発射中 / カメラに追従しない時
	private bool IsIgnoreFollow()
	{
		// Order matters: a charging bomb that has fired keeps being updated even under another
		// camera, because the isFire check comes before the camera type check.
		if( m_MoveMode == MoveMode.None )
		{
			return true;
		}

		// 演出中にカメラに追従しない処理を行わない様にしておく
		if( m_EnergyBomb != null && m_EnergyBomb.isFire == true )
		{
			return false;
		}

		// ゲームカメラ状態以外では追従しない
		if( m_CacheCam != null && m_FollowCam != null && appCameraOperator.instance != null )
		{
			sysCameraBase now = appCameraOperator.instance.GetCamera();
			if( now != null ) 
			{
				if( now is appGameCameraFollow == false ) 
				{
					return true;
				}
			}
		}

		return false;
	}

	/*---------------------------------------------------------------------------------*/
	// 基準座標更新のタイミングをここで判定する
	// カメラの設定に依存する為
	private bool IsUpdateWorldPos()
	{
		// Refused during camera interpolation or under a non-follow camera; otherwise it runs
		// whenever lens shift is unlocked, and with lens shift locked or no camera operator only
		// when the camera's z differs from the follow camera's zoom.
		if( m_CacheCam != null && m_FollowCam != null ) 
		{
			if( appCameraOperator.instance != null ) 
			{
				// カメラ操作中は行わない
				if( appCameraOperator.instance.isInterp == true) 
				{
					return false;
				}

				// ゲームカメラ状態以外では行わない
				sysCameraBase now = appCameraOperator.instance.GetCamera();
				if( now != null ) 
				{
					if( now is appGameCameraFollow == false ) 
					{
						return false;
					}
				}

				if( appCameraOperator.instance.isLensShiftLocked == false ) 
				{
					return true;
				}
			}

			// カメラのPos[Z]が移動しなければ行わない
			if( m_CacheCam.transform.position.z != m_FollowCam.GetZoom() ) 
			{
				return true;
			}
		}

		return false;
	}
}
