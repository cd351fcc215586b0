/*
 * Models a charged energy ball for one team. Add raises a charge count that DAMAGE_LV_TBL maps to
 * a level from 0 to 5, and the level picks one of five effects, the damage, the hit size and the
 * buff set. Fire or FireMulti creates a damaging projectile and moves the ball along the move
 * curve to a destination. Then an erase, wait and explode sequence runs, and it ends when the
 * explosion effect projectile dies. The constructor and then Initialize must run first, Update
 * must be called every frame, and Release tears everything down.
 */
using UnityEngine;
using System;

/// <summary>
/// 呼吸玉.
/// </summary>
[AddComponentMenu("Scripts/Application/EnergyBomb/appEnergyBomb")]
public class appEnergyBomb
{
	// 溜まり数1につき1あがるダメレベルのあがり方.
	private int[] DAMAGE_LV_TBL = new int[]
	{
		1,   30,  110,  330,  650
	};

	// ダメージ値(抽選前).
	private float[] DAMAGE_VALUE_TBL = new float[]
	{
		2000.0f,  6000.0f, 18000.0f, 36000.0f, 72000.0f
	};

	// ダメージパース.
	private long[] DAMAGE_PROJECTILE_TBL = new long[]
	{
		39123462,
		39123462,
		39123462,
		39123463,
		39123463
	};

	// ダメージ範囲.
	private float[] SIZE_TBL = new float[]
	{
		0.17f,
		0.35f,
		1.0f,
		0.85f,
		1.85f,
	};

	// 揺れゆれ威力
	private readonly float[] SHAKE_POW_TBL = new float[]
	{
		0.05f,
		0.05f,
		0.05f,
		0.1f,
		0.2f
	};

	// ベース位置からの移動オフセット.
	private Vector3 m_Offset = Vector3.zero; 

	/// <summary>
	/// 現在の位置.
	/// </summary>
	public Vector3 basePos { get{ return m_WorldBasePos; } }
	/// <summary>
	/// 移動後の位置.
	/// </summary>
	public Vector3 finalPos { get{ return m_WorldBasePos + m_Offset; } }


	// 発射、破壊に向かう方向.
	private Vector3 m_Dirc = new Vector3(1f, -0.7f, 0.0f).normalized;

	// 発射演出の時間.
	private float m_FireMoveTime = 1.5f;		
	// 衝突ごとに移動中攻撃力を減衰させる率.
	private float m_CrashDmgDelayRate = 0.9f;
	// ヒットストップ時間の減衰率.
	private float m_HitStopDelayRate = 0.9f;
	// ヒットストップが発生する最大時間.
	private float m_HitStopTime = 0.2f;

	// ダメージ演出攻撃力.
	private float m_DamagePow = 1.0f;
	// 移動中攻撃力.
	private float m_MoveDamagePow = 1.0f;
	// ダメージ倍率.
	private float m_DamageRate = 1.0f;

	// ワールド座標ベース位置
	private Vector3 m_WorldBasePos = Vector3.zero;

	// ワールド座標中心位置
	private Vector3 m_WorldCenterPos = Vector3.zero;

	/// <summary>
	/// チャージ数.
	/// </summary>
	public int chargeCount { get{ return m_ChargeCount; } }
	/// <summary>
	/// チャージ数.
	/// </summary>
	public int chargeCountReg { get{ return m_ChargeCountReg; } }
	/// <summary>
	/// ダメージレベル.
	/// </summary>
	public int damageLevel { get{ return m_DamageLevel; } }
	/// <summary>
	/// 発射するかどうか.
	/// </summary>
	public bool isFire { get{ return m_Phase == Phase.FIRE; } }
	/// <summary>
	/// 発射する準備が整っているかどうか.
	/// </summary>
	public bool enableFire {
		// True only in CHARGE, with at least one charge and no level-up presentation running; for
		// example, a count of 5 in CHARGE returns true, but not during the 0.3 s step
		// presentation.
		get
		{
			// 演出時間中は発射不可
			if( m_IsAddInterval ) return false;
			
			// FIRE, FIRE_MULTI, the bomb waits and END all fall through to false, so firing is
			// only offered while charging.
			if( m_Phase == Phase.CHARGE )
			{
				return chargeCount > 0;
			}
			return false;
		}
	}

	/// <summary>
	/// 終了したかどうか.
	/// </summary>
	public bool isEnd { get{ return m_Phase == Phase.END; } }
	/// <summary>
	/// 複数発射フェーズかどうか.
	/// </summary>
	public bool isPhaseMulti { get{ return m_Phase == Phase.BOMB_WAIT_MULTI || m_Phase == Phase.FIRE_MULTI; } }

	//------------------------------./

	/// <summary>
	/// 再チャージと再通信用の実体.
	/// </summary>
	public class ConditionList
	{
		public appCondition.Type type;
		public float time;
		public float interval;
		public float value;
		public int actionId;

		/// <summary>
		/// Copies the five arguments into the public fields in the same order.
		/// </summary>
		public ConditionList(
				appCondition.Type _type, 
				float _time, 
				float _interval, 
				float _value,
				int _actionId
				)
		{
			this.type = _type;
			this.time = _time;
			this.interval = _interval;
			this.value = _value;
			this.actionId = _actionId;
		}
	}

	//------------------------------./

	private enum Phase
	{
		NONE = 0,

		/// <summary>
		/// Add changes the count and Touch shakes the ball only in this phase.
		/// </summary>
		CHARGE,			// ためてるとき.
		FIRE,			// 発射時.
		BOMB_WAIT,		// 壊すまでとか.

		END,			// 終了.

		/// <summary>
		/// Update skips UpdateWorldBasePos in both MULTI phases, so the ball stays where FireMulti
		/// placed it; they also skip hit stop and the floor camera shake.
		/// </summary>
		FIRE_MULTI,		// 複数制御の発射.
		BOMB_WAIT_MULTI,// 複数制御の壊すまでとか.
	}

	/// <summary>
	/// Sub-state stepped by UpdateBomb: ERASE and BOMB last one call each, ERASE_WAIT waits
	/// m_BombEraseWait, and END waits for the effect projectile to die.
	/// </summary>
	private enum BombPhase
	{
		ERASE,			// エネルギー弾が消えるとき.
		ERASE_WAIT,		// エネルギー弾終了待ち.
		BOMB,			// 爆発.
		END,			// 終了.
	}

	// エネルギーの表示用エフェクトprefab.
	private const string EFFECT_PREFIX = "eff_genki_";

	// エネルギー爆発時の青い光線エフェクトprefabルート.
	private const string EFFECT_BLUR_PREFIX = "eff_genki_<attr>blur";

	// エネルギーエフェクト数.
	private const int EFFECT_NUM = 5;

	/// <summary>
	/// Created in Initialize; effects are attached to it, and RequestBomber hides it when the
	/// explosion starts.
	/// </summary>
	private GameObject m_CoreObject = null;
	private Transform m_CoreTrans = null;
	/// <summary>
	/// One effect per level: index i is shown for damage level i+1.
	/// </summary>
	private sysEffect[] m_Effects = null;
	/// <summary>
	/// Parallel to m_Effects. The particles use local space while charging so they move with the
	/// ball, and world space from firing on.
	/// </summary>
	private ParticleSystem[] m_BlurParticles = null;

	//!< ステータス.
	private appObjectLayer		m_ObjectLayer = null;
	/// <summary>
	/// Buff conditions per level, read by UpdateBuffer; stays null if the leader element is
	/// missing.
	/// </summary>
	private appBombEffectParam.Data	m_BufData = null;

	private appEnergyBombController m_Controller = null;
	private appEnergyBombMoveCurve	m_BombMoveCurve = null;

	private bool	m_IsLocal = false;  // バトル内にいるローカルプレイヤーかどうかのフラグ. 相手プレイヤーのオブジェクトの場合はフラグが立たないように.
	/// <summary>
	/// Filled from the leader's bomb param in Initialize and passed to CreateProjectileNoOwner; -1
	/// until then.
	/// </summary>
	private long	m_ProjectileId = -1;
	/// <summary>
	/// The damaging projectile from CreateProjectile; m_EffProjectile is the explosion effect from
	/// CreateEffProjectile.
	/// </summary>
	private appProjectile	m_Projectile = null;
	private appProjectile	m_EffProjectile = null;
	/// <summary>
	/// Refreshed every UpdateTransform from m_EffProjectile.IsDead(); the bomb END sub-phase waits
	/// for it before moving to Phase.END.
	/// </summary>
	private bool	m_IsDeadEffProjectile = false;

	private float	m_HitStopElapse = 0f;	//!< ヒットストップ経過時間.

	private Phase	m_Phase = Phase.CHARGE;
	/// <summary>
	/// Reset by ChangePhase and increased every Update; it drives the move curve.
	/// </summary>
	private float	m_PhaseElapse = 0f;
	private BombPhase	m_BombPhase = BombPhase.ERASE;
	private float	m_BombPhaseElapse = 0f;
	/// <summary>
	/// Raw charge with no upper clamp; counts beyond the last threshold keep the highest level.
	/// </summary>
	private int		m_ChargeCount = 0;

	// ダメージレベル.
	protected int m_DamageLevel = 0;
	// 揺れ.
	private sysShaker m_Shaker = null;

	// カメラキャッシュ.
	private Camera m_CacheCam = null;

	// カメラを追跡している appGameCameraFollow.
	private appGameCameraFollow		m_CacheCamFollow = null;

	// 現在のエフェクトの角度.
	private float m_NowRot = 0f;
	// 回転させるスピード.
	private float m_RotSpd = 40f;

	// UI要素上の位置.
	private Vector2 m_TmpOffset = Vector2.zero;
	/// <summary>
	/// Set by RegistCameraPos and added to the follow position to get the world center.
	/// </summary>
	private Vector2 m_TmpCenterOffset = Vector2.zero;
	/// <summary>
	/// From the team in Initialize and added to every world x and y that the ball computes.
	/// </summary>
	private Vector2 m_ObjectLayerOffset = Vector2.zero;

	#region //▼時限要素系.~~~~~~~~~~~~~

	// ダメージのレベルが一つ上がったときの演出に使う時間.
	private float m_AddIntervalTime = 0.3f;
	// ダメージのレベルが一つ上がったときの演出中かどうか.
	private bool m_IsAddInterval = false;
	// ダメージのレベルが一つ上がったときの演出に使う時間のカウント.
	private float m_AddIntervalElapse = 0.0f;

	// エネルギー弾が消えてから爆発するまでの待ち時間.
	private float m_BombEraseWait = 0.5f;

	#endregion

	#region //▼パラメータ系.~~~~~~~~~~~~~
	// エネルギー企画での表示の向き.
	private Vector2 m_RelativeScrPos = Vector2.zero;

	// エネルギーの発射位置.
	private Vector3 m_FireStartPos = Vector3.zero;

	// 発射位置.
	private Vector3 m_FireDistPos = Vector3.zero;

	#endregion

	#region //▼エフェクト系.~~~~~~~~~~~~~
	
	/// <summary>
	/// Indexed by (int)m_LeaderAttr for the explosion flash color.
	/// </summary>
	private readonly Color[] ATTRIBUTE_COLOR = new Color[]
	{
		Color.white,
		Color.red,
		Color.blue,
		Color.green,
		Color.yellow,
		Color.magenta
	};

	// 殴り続けてなおかつダメージレベルが上がるペースより少し掻い間隔で殴ったかどうか測る定数.
	private float m_TouchReleaseInterval = 0.52f;

	// 殴り続けてなおかつダメージレベルが上がるペースより少し掻い間隔で殴ったら++されていく.
	private int m_TouchCount = 0;

	// 最後に殴ってからの経過時間.
	private float m_TouchReleaseElapse = 0f;
	// 属性の頭文字小文字.
	private string m_AttrSurfix = string.Empty;
	#endregion

	/// <summary>
	/// Raised by AddReg and overwritten by SetChargeCount; it never feeds the damage level.
	/// </summary>
	private int m_ChargeCountReg = 0;

	//------------------------------./

	/// <summary>
	/// Initializes a new instance of the <see cref="appEnergyBomb"/> class.
	/// </summary>
	public appEnergyBomb( appEnergyBombController controller, appEnergyBombController.ConstParam constParam, appEnergyBombMoveCurve moveCurve, Vector2 relativeScrPos )
	{
		m_Controller = controller;
		// m_Phase already starts at CHARGE, so this call changes nothing and the phase time stays
		// 0.
		ChangePhase( Phase.CHARGE );

		m_BombMoveCurve = moveCurve;
		// With a param, the direction and both level and damage tables are replaced, and the fire
		// time comes from the curve; without one, the built-in tables and 1.5 s remain.
		if( constParam!=null )
		{
			m_Dirc = constParam.dirc;
			// Arrays are reference types, so this instance reads the very arrays the param holds.
			DAMAGE_LV_TBL = constParam.damageLvTbl;
			DAMAGE_VALUE_TBL = constParam.damageBaseTbl;

			if(m_BombMoveCurve!=null)
			{
				m_FireMoveTime = m_BombMoveCurve.fireMoveTime;
			}
		}else{
			appDebugMenu.LogError("BB ConstParam Null");
		}

		m_RelativeScrPos = relativeScrPos;

		// Touch returns at once when no shaker exists, and hit shakes are skipped.
		m_Shaker = new sysShaker();

		m_ChargeCountReg = 0;
	}

	/// <summary>
	/// Initialize the specified team and controller.
	/// </summary>
	/// <param name="team">Team.</param>
	/// <param name="followCam"> カメラを追跡している appGameCameraFollow</param>
	public void Initialize( appTeam team, appGameCameraFollow followCam )
	{
		// A null team returns before the core object and effects exist, leaving them null.
		if( team == null )
		{
			appDebugMenu.LogError( "appEnergyBomb::Initialize() >>  team is null" );
			return;
		}
		
		// Decides in UpdateDamageLevel whether level jumps are shown one step at a time.
		m_IsLocal = team.isLocal;
		
		// オブジェクト生成.
		m_CoreObject = new GameObject( "energyBomb" );
		m_CoreTrans = m_CoreObject.transform;

		// The object layer supplies depth, projectile creation and floor hit checks.
		m_ObjectLayer = team.GetObjectLayer();
		m_ObjectLayerOffset = team.GetObjectLayerOffset();

		m_CacheCamFollow = followCam;

		// 演出エフェクト.
		string dispEffect = string.Empty;

		// リーダーキャラ
		appCharaElement leaderElement = appTeamManager.localPlayer.GetLeaderMember().GetElement();
		// チームのプレイヤーがいればそのリーダーキャラを使う.
		if( team.GetPlayerNum()>0 )
		{
			// The team's first player's leader replaces the local player's leader when the team
			// has players.
			appTeamPlayer player = team.GetPlayers()[0];
			if( player!=null ) leaderElement = player.GetLeaderMember().GetElement();
		}
		// With no leader element, buff data stays null, the projectile id stays -1, the display
		// effect name stays empty and the attribute stays FIRE.
		if( leaderElement != null )
		{
			// キャラリソースの設定からデータを取り出す.
			appCharaParam.Data.BombParam param = leaderElement.data.GetBombParam();
			if( param != null )
			{
				m_BufData = appBombEffectParam.GetData( param.GetBufId() );
				m_ProjectileId = param.GetProjId();
				dispEffect = param.GetDispEffect();
				m_DamageRate = param.GetDamageRate();
			}else{
				// ないので味方デフォルト.
				m_BufData = appBombEffectParam.GetData( 37000100 );
				// Fallback values used when the leader has no bomb param.
				m_ProjectileId = 39123460;
				dispEffect = "eff_genki_dark";
				m_DamageRate = 1.0f;
			}
			// The attribute sets the attack attribute, the flash color, the effect projectile id,
			// and, lowercased, the suffix in effect names.
			m_LeaderAttr = leaderElement.GetAttrType();
			m_AttrSurfix = m_LeaderAttr.ToString().ToLower();
		}
		
		// エフェクトを生成する.
		m_Effects = new sysEffect[EFFECT_NUM];
		
		m_BlurParticles = new ParticleSystem[EFFECT_NUM];
		
		// Example: attribute FIRE gives suffix "fire", so the first blur child searched is
		// "eff_genki_fireblur001".
		string blurEffName = EFFECT_BLUR_PREFIX.Replace( "<attr>", m_AttrSurfix );
		for( int i = 0; i < EFFECT_NUM; i++ )
		{
			// Effect names are the display name plus a three digit index from "001" to "005".
			m_Effects[i] = appEffectFactory.Create( dispEffect+ (i+1).ToString("000"), Vector3.zero );
			if( m_Effects[i] != null )
			{
				m_BlurParticles[i] = GameObjectUtil.FindChildComponentAll<ParticleSystem>( m_Effects[i].gameObject, blurEffName+(i+1).ToString("000"), true );
				if( m_BlurParticles[i] != null )
				{
					m_BlurParticles[i].simulationSpace = ParticleSystemSimulationSpace.Local;
				}
			}
		}
		
		// Places the ball, then with level 0 UpdateBombDisp gets index -1, which hides every
		// effect and plays no explosion or sound.
		UpdateTransform();
		UpdateBombDisp();
	}

	/// <summary>
	/// Releases this instance.
	/// </summary>
	public void Release()
	{
		if( m_Projectile != null )
		{
			// Projectiles are force-killed before the core object is destroyed, because the effect
			// projectile uses the core transform.
			m_Projectile.ForceDead();
			m_Projectile = null;
		}
		if( m_EffProjectile != null )
		{
			m_EffProjectile.ForceDead();
			m_EffProjectile = null;
		}

		if( m_CoreObject != null )
		{
			GameObject.Destroy( m_CoreObject );
			m_CoreObject = null;
		}

		if( m_Effects != null )
		{
			foreach( var obj in m_Effects )
			{
				if( obj == null ) continue;

				// UpdateEffectDraw leaves all effects but one inactive, so each is reactivated
				// here before being disabled, refreshed and stopped.
				obj.gameObject.SetActive(true);
				obj.DrawDisable();
				obj.UpdateDisp();

				obj.Stop();
			}
			
			m_Effects = null;
		}

		if( m_Shaker!=null )
		{
			m_Shaker.Reset();
			m_Shaker = null;
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public void Update()
	{
		// While the display flag is false, nothing advances, including the phase timers.
		if( m_DispFlag == false ) return;

		// デルタタイム.
		float delta = sysTimerManager.DeltaTime;

		// フェーズ経過時間.
		m_PhaseElapse += delta;

		// 演出時間中は再計算してレベルを求める.
		if( m_IsAddInterval )
		{
			// When the 0.3 s step ends, the level is recomputed and may rise one more step.
			// Example with the default table for a local player: a count going from 0 to 120 shows
			// levels 1, 2 and 3, 0.3 s apart.
			m_AddIntervalElapse += delta;
			if( m_AddIntervalElapse >= m_AddIntervalTime )
			{
				m_IsAddInterval = false;
				if( UpdateDamageLevel() )
				{
					UpdateBombDisp();
				}
			}
		}

		switch( m_Phase )
		{
		// Charging follows the camera, keeps hit stop cleared so the first frame after firing
		// moves, and plays touch shakes.
		case Phase.CHARGE:
			UpdateWorldBasePos();
			ResetHitStop();
			// 殴られたときのランダムな揺れを再生するために必要.
			if( m_Shaker != null ) m_Shaker.Update();

			m_TouchReleaseElapse += delta;
			// With no touch for 0.52 s, the touch streak resets.
			if( m_TouchReleaseElapse >= m_TouchReleaseInterval ) m_TouchCount = 0;
			break;
		// A single fire keeps moving the base with the camera; the curve offset is recomputed
		// against it each frame.
		case Phase.FIRE:
			UpdateWorldBasePos();
			UpdateFire();
			break;
		case Phase.FIRE_MULTI:
			UpdateFire();
			break;
		case Phase.BOMB_WAIT:
			UpdateWorldBasePos();
			UpdateBomb(delta);
			break;
		case Phase.BOMB_WAIT_MULTI:
			UpdateBomb(delta);
			break;
		case Phase.END:
			break;
		}

		// 移動したりタッチランダム揺れされたりすると動く.
		UpdateTransform();
	}

	/// <summary>
	/// Updates the fire.
	/// </summary>
	public void UpdateFire()
	{
		// During hit stop only the hit stop timer advances, but Update still grows m_PhaseElapse,
		// so the curve resumes at the later time; only the drawn position pauses.
		if( !IsHitStop() )
		{
			UpdateFireMove();
			
			// 発射演出の時間を過ぎたら.
			if( m_PhaseElapse >= m_FireMoveTime )
			{
				// Setting the start to the destination keeps UpdateFireMove, whose time restarts
				// at 0 in the bomb wait, holding the ball at the destination.
				m_FireStartPos = m_FireDistPos;

				if( m_Phase == Phase.FIRE_MULTI )
				{
					ChangePhase( Phase.BOMB_WAIT_MULTI );
				}
				else
				{
					// Camera floor shakes play only for a single fire.
					ShakeOnHitFloor();
					ChangePhase( Phase.BOMB_WAIT );
				}
				// Returning skips the projectile update on the frame the phase changes.
				return;
			}
		}
		else
		{ // ヒットストップ処理.
			UpdateHitStop();
		}
		UpdateProjectileOnFire();
	}

	/// <summary>
	/// Updates the fire.
	/// </summary>
	private void UpdateProjectileOnFire()
	{
		// The projectile follows the moving ball, and is pinned to the world center once the bomb
		// sub-phase reaches BOMB or END.
		if( m_Projectile != null )
		{
			 // アニメーションが終了していたらセンターポジションに.
			if( m_BombPhase == BombPhase.BOMB || m_BombPhase == BombPhase.END )
			{
				m_Projectile.SetPos( m_WorldCenterPos );
			}
			else
			{
				m_Projectile.SetPos( finalPos );
			}

			// 当たり判定があったら.
			if( m_Projectile.isHitAttack )
			{
				// Each hit scales move damage by 0.9; at level 1 with the default table: 1000,
				// then 900, then 810.
				m_MoveDamagePow *= m_CrashDmgDelayRate;

				// 攻撃力を減衰させる.
				m_Projectile.SetDamageMarginPow( m_MoveDamagePow, m_MoveDamagePow );
				
				// ヒットストップする.
				if( m_Phase != Phase.FIRE_MULTI )
				{
					// The stop time is reduced right after the timer restarts, so this hit already
					// uses the shorter time: 0.2 becomes 0.18 for the first hit and 0.162 for the
					// second.
					StartHitStop();
					m_HitStopTime *= m_HitStopDelayRate;
					{
						if( m_Shaker != null )
						{
							// 揺れかた.
							float time = 0.4f;
							// Indexed by level minus one, so level 5 shakes with 0.2.
							float pow = SHAKE_POW_TBL[m_DamageLevel-1];
							
							m_Shaker.Shake( sysShaker.Type.RANDOM, UnityEngine.Random.Range( -65535, 65535 ), time, new Vector3( pow, pow, 0 ), Vector3.zero, m_Dirc, 0.995f );
							m_Shaker.Shake( sysShaker.Type.SPRING, UnityEngine.Random.Range( -65535, 65535 ), time, new Vector3( pow, pow, 0 ), Vector3.zero, m_Dirc, 0.99f );
							
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Shakes the on hit floor.
	/// </summary>
	private void ShakeOnHitFloor()
	{
		// Triggers each enabled camera shake configured on the move curve.
		if( m_BombMoveCurve!=null )
		{
			appEnergyBombMoveCurve.Shake[] shakes = m_BombMoveCurve.shakeParams;
			if (shakes != null && shakes.Length > 0)
			{
				for( int i = 0, max = shakes.Length; i < max; i++ )
				{
					if( shakes[i].IsEnable() )
					{
						shakes[i].CameraShake();
					}
				}
			}
		}
	}

	/// <summary>
	/// Updates the bomb.
	/// </summary>
	/// <param name="elapse">Elapse.</param>
	public void UpdateBomb( float elapse )
	{
		// Called every bomb-wait frame to keep the ball at the destination and keep the inner
		// effects turning.
		UpdateFireMove();
		
		// フェーズ経過時間.
		m_BombPhaseElapse += elapse;
		
		// フェーズ経過に合わせて変更.
		switch( m_BombPhase )
		{
		// -1 matches no index, so every level effect is hidden before the attribute move effect is
		// attached to the core.
		case BombPhase.ERASE:
			// エフェクトをすべて非表示にする.
			UpdateEffectDraw( -1 );
			
			// エフェクト表示.
			appEffectFactory.Create( "Eff_BB_move_"+m_AttrSurfix, m_CoreTrans, true, false );
			
			ChangeBombPhase( BombPhase.ERASE_WAIT );
			break;
		case BombPhase.ERASE_WAIT:
			// Strictly more than 0.5 s must pass before the explosion.
			if( m_BombPhaseElapse > m_BombEraseWait )
			{
				ChangeBombPhase( BombPhase.BOMB );
			}
			break;
		case BombPhase.BOMB:
			// Explodes once, then waits in END.
			RequestBomber();
			ChangeBombPhase( BombPhase.END );
			break;
		case BombPhase.END:
			// 演出用プロジェクタイルが消えたら終了.
			if( m_IsDeadEffProjectile )
			{
				ChangePhase( Phase.END );
			}
			break;
		}
	}

	/// <summary>
	/// Updates the fire move.
	/// </summary>
	public void UpdateFireMove()
	{
		// アニメーションカーブ評価値.
		float evalPow = m_BombMoveCurve.animationCurve.Evaluate( Mathf.Clamp01(m_PhaseElapse/m_FireMoveTime) );
		// finalPos is the base plus this offset, so it equals the lerped point even while the base
		// moves with the camera.
		m_Offset = Vector3.Lerp( m_FireStartPos, m_FireDistPos, evalPow ) - m_WorldBasePos;

		// 中身があるのなら回す.
		if( 1 < m_DamageLevel && m_DamageLevel < 4 )
		{
			m_NowRot = (m_NowRot+m_RotSpd*sysTimerManager.DeltaTime);
			for( int i = 1, max = 4; i < max; ++i )
			{
				var e = m_Effects[i];
				if( e != null )
				{
					e.SetRotZ( m_NowRot );
				}
			}
		}
	}

	/// <summary>
	/// Updates the world base position.
	/// </summary>
	public void UpdateWorldBasePos()
	{
		// 中央位置を求めるためにカメラの距離を計りたい.
		if(m_CacheCam==null) m_CacheCam = Camera.main;

		// 追いかけている位置を求めるためにappGameCameraFollowがいる.
		if( m_CacheCamFollow == null )
		{
			// Without a follow camera, neither position nor depth is updated.
			appDebugMenu.LogError("energybomb follow cam none");
			return;
		}
		
		// MoveMode.None writes this saved x back, so in that mode the base keeps its previous x
		// and y.
		var worldCenterPosX = m_WorldBasePos.x;
		
		// カメラから中心までの距離
		float z = m_CacheCam.transform.position.z;
		// ベース位置更新
		Vector3 tmpFollowPos = m_CacheCamFollow.GetPos();
		{
			m_WorldCenterPos = m_CacheCam.ScreenToWorldPoint( new Vector3( Screen.width * 0.5f, Screen.height * 0.5f, -z ) );
			if( m_Controller!=null)
			{
				switch( m_Controller.moveMode )
				{
				case appEnergyBombController.MoveMode.Moving:
					// カメラ追跡中は位置更新する.
					m_WorldBasePos.x = m_TmpOffset.x + tmpFollowPos.x + m_ObjectLayerOffset.x;
					m_WorldBasePos.y = m_TmpOffset.y + tmpFollowPos.y + m_ObjectLayerOffset.y;
					break;
				case appEnergyBombController.MoveMode.None:
					// XPosのみ更新する.
					m_WorldBasePos.x = worldCenterPosX;
					break;
				}
			}

			// The center uses the same sum with the center offset instead.
			m_WorldCenterPos.x = m_TmpCenterOffset.x + tmpFollowPos.x + m_ObjectLayerOffset.x;
			m_WorldCenterPos.y = m_TmpCenterOffset.y + tmpFollowPos.y + m_ObjectLayerOffset.y;
		}

		// Zのみ更新する.
		var depth = appCommonParam.GetDepth( appCommonParam.RenderDepth.ENERGY_BOMB );
		var objDepth = m_ObjectLayer.GetDepth();
		
		// Both positions share one z: the energy bomb render depth plus the object layer depth.
		m_WorldBasePos.z = m_WorldCenterPos.z = depth + objDepth.z;
	}

	/// <summary>
	/// Updates the transform.
	/// </summary>
	public void UpdateTransform()
	{
		// Shake adds on top of the curve position.
		Vector3 pos = finalPos;

		// Shakeする.
		if( m_Shaker != null ) pos += m_Shaker.offset;

		if( m_CoreTrans != null ) m_CoreTrans.position = pos;

		// エフェクトはCore位置から出る.
		if( m_Effects != null )
		{
			for( int i = 0, max = m_Effects.Length; i < max; i++ )
			{
				if( m_Effects[i] == null ) continue;

				var obj = m_Effects[i];
				// Only active effects are moved and updated, which after UpdateEffectDraw means at
				// most the shown level.
				if( obj.gameObject.activeSelf ) 
				{
					obj.SetPos( pos );
					obj.Update();
				}
			}
		}

		if(!isPhaseMulti) UpdateDestPos();
		
		if( m_EffProjectile != null )
		{
			// Once the explosion exists, the core moves to the world center, and the effect
			// projectile, which uses the core transform, is driven from here.
			if( m_CoreTrans != null ) m_CoreTrans.position = m_WorldCenterPos;
			m_EffProjectile.UpdateFromOuter();
			m_IsDeadEffProjectile = m_EffProjectile.IsDead();
		}
	}

	/// <summary>
	/// Updates the destination position.
	/// </summary>
	public void UpdateDestPos()
	{
	}

	/// <summary>
	/// Updates the bomb disp.
	/// </summary>
	public void UpdateBombDisp()
	{
		if( m_Effects == null || m_Effects.Length <= 0 ) return;

		// ダメージレベルと同じレベルのエフェクトを表示にする.
		int drawIdx = m_DamageLevel-1;

		// 配列長さ以上なら
		if( drawIdx >= m_Effects.Length )
		{
			drawIdx = m_Effects.Length-1;
		}

		UpdateEffectDraw( drawIdx );

		if( drawIdx >= 0 )
		{
			// エフェクト表示.
			if(drawIdx==0) drawIdx = 1;
			appEffectFactory.Create( "Eff_genki_explosion"+drawIdx.ToString("00"), m_CoreTrans, true, false );

			// Sound plays only when some level effect is shown.
			appSoundManager.instance.PlaySE( "genkiSet" );
		}
	}

	/// <summary>
	/// Updates the effect draw.
	/// </summary>
	/// <param name="drawIdx">Draw index.</param>
	private void UpdateEffectDraw( int drawIdx )
	{
		for( int i = 0; i < EFFECT_NUM; i++ )
		{
			if( m_Effects[i] == null ) continue;

			// ダメージレベルと同じレベルのエフェクトを表示にする.
			if( drawIdx == i )
			{
				// Shown effects are activated before refresh and enable; hidden ones are disabled
				// and refreshed before deactivation.
				m_Effects[i].gameObject.SetActive( true );
				m_Effects[i].UpdateDisp();
				m_Effects[i].DrawEnable();
			}
			else
			{
				m_Effects[i].DrawDisable();
				m_Effects[i].UpdateDisp();
				m_Effects[i].gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Updates the damage level.
	/// </summary>
	/// <returns><c>true</c>, if damage level was updated, <c>false</c> otherwise.</returns>
	public bool UpdateDamageLevel()
	{
		// The non-immediate path may show level jumps one step at a time.
		return UpdateDamageLevel( false );
	}
	
	/// <summary>
	/// Updates the damage level.
	/// </summary>
	/// <returns><c>true</c>, if damage level was updated, <c>false</c> otherwise.</returns>
	public bool UpdateDamageLevel( bool isImmediate )
	{
		// 演出時間中はレベルを再計算しないで返す.
		if( m_IsAddInterval )
		{
			// During a step presentation the level is left as it is; Update recomputes it when the
			// interval ends.
			return false;
		}

		int old = m_DamageLevel;
		
		m_DamageLevel = 0;
		
		int tblLen = DAMAGE_LV_TBL.Length;
		// Scans from the highest threshold down. With the default table, a count of 120 stops at
		// 110 and gives level 3, and 0 gives level 0.
		for( int i = tblLen - 1; i >= 0; i-- )
		{
			if( m_ChargeCount >= DAMAGE_LV_TBL[i] )
			{
				m_DamageLevel = i+1;
				break;
			}
		}

		if( isImmediate )
		{
			// Immediate updates jump straight to the computed level with no presentation.
			return old != m_DamageLevel;
		}

		m_IsAddInterval = false;
		// 更新した時はフラグを立てて返す.
		if( old != m_DamageLevel )
		{
			// Only a local ball rising by more than one level steps up by one and starts the 0.3 s
			// interval; a remote ball jumps at once.
			if( m_IsLocal && m_DamageLevel - old > 1 )
			{
				m_IsAddInterval = true;
				m_AddIntervalElapse = 0f;
				m_DamageLevel = old + 1;
			}
			// Returns true even when only one step of a larger rise was applied.
			return true;
		}

		// 何も更新しなかったら返す.
		return false;
	}

	/// <summary>
	/// Updates the buffer.
	/// </summary>
	public void UpdateBuffer()
	{
		if( m_BufData == null ) return;

		// The same fixed action id is used for removal and adding, so each call replaces the
		// previous buffs.
		int actionId = appObjectUtil.ConvIndex( 1, 0, appObject.Side.NONE, appObject.Type.NONE, 0 );

		// 以前のバフを消す.
		appTeamManager.localTeam.RemoveBuffer( actionId );

		// 5つ設定に合わせる注入する.
		appConditionProcessor.ParamInfo[] infoes = m_BufData.GetCondition( m_DamageLevel-1 );
		// Adds one team buff for each condition of the current level.
		for( int i = 0, max = infoes.Length; i < max; i++ )
		{
			appTeamManager.localTeam.Buffer( actionId, infoes[i] );
		}
	}

	/// <summary>
	/// Starts the hit stop.
	/// </summary>
	private void StartHitStop()
	{
		// IsHitStop stays true until elapse reaches m_HitStopTime.
		m_HitStopElapse = 0.0f;
	}

	/// <summary>
	/// Resets the hit stop.
	/// </summary>
	private void ResetHitStop()
	{
		// Placing elapse a full second past the stop time makes IsHitStop false.
		m_HitStopElapse = m_HitStopTime + 1.0f;
	}

	/// <summary>
	/// Determines whether this instance is hit stop.
	/// </summary>
	/// <returns><c>true</c> if this instance is hit stop; otherwise, <c>false</c>.</returns>
	private bool IsHitStop()
	{
		return m_HitStopElapse < m_HitStopTime;
	}

	/// <summary>
	/// Updates the hit stop.
	/// </summary>
	private void UpdateHitStop()
	{
		m_HitStopElapse += sysTimerManager.DeltaTime;
	}
	

	/// <summary>
	/// ため値を加算する.
	/// </summary>
	/// <param name="val">Value.</param>
	public void Add( int val )
	{
		// Uses the world origin as the source, so the pickup effect's offset is finalPos itself.
		Add( val, Vector3.zero );
	}

	/// <summary>
	/// ため値を加算する（位置指定）.
	/// </summary>
	/// <param name="val">Value.</param>
	public void Add( int val, Vector3 pos )
	{
		// Charge added outside CHARGE is ignored.
		if( m_Phase!=Phase.CHARGE ) return;
		
		m_ChargeCount += val;
		
		// The pickup effect is attached to the core at an offset of finalPos minus the source
		// position.
		Vector3 diff = finalPos - pos;
		sysEffect obj = appEffectFactory.Create( "eff_anger_get", finalPos );
		if( obj != null )
		{
			obj.Attach( m_CoreTrans, true, false );
			obj.SetOffset( diff );
		}

		appSoundManager.instance.PlaySE("tapThanks_b", 1.0f, 1.5f);

		// 更新した時はディスプレイも更新する.
		if( UpdateDamageLevel() )
		{
			UpdateBombDisp();
		}
	}

	/// <summary>
	/// Adds the reg.
	/// </summary>
	/// <param name="pt">Pt.</param>
	public void AddReg( int pt )
	{
		// Changes neither the charge count nor the level.
		m_ChargeCountReg += pt;
	}

	/// <summary>
	/// Touch this instance.
	/// </summary>
	public void Touch()
	{
		if( m_Shaker == null ) return;
		
		// ためてるとき.
		if( m_Phase==Phase.CHARGE )
		{
			// シェイカーが止まっているときだけ揺らす.
			if( m_Shaker!=null && !m_Shaker.isShaking )
			{
				float time = 0.5f;
				float pow = m_BombMoveCurve.touchShakePow;
				m_Shaker.Shake( sysShaker.Type.RANDOM,  UnityEngine.Random.Range( -65535, 65535 ), time, new Vector3( pow, pow, 0 ), Vector3.zero, m_Dirc, 0.995f );
				m_Shaker.Shake( sysShaker.Type.SPRING,  UnityEngine.Random.Range( -65535, 65535 ), time, new Vector3( pow, pow, 0 ), Vector3.zero, m_Dirc, 0.99f );
				
				sysMonoSingleton<sysSoundManager>.instance.PlaySE( "gachaOrbSet", 1.0f, 1.5f );
				++m_TouchCount;
				m_TouchReleaseElapse = 0f;
			}
		}
	}

	/// <summary>
	/// Gets the fire dist position.
	/// </summary>
	/// <returns>The fire dist position.</returns>
	private Vector3 GetFireDistPos()
	{
		// Casts straight down from the center x at the ball's height to y = -50 and returns the
		// first floor hit, or the start point when nothing is hit.
		Vector3 centerPos = finalPos;
		centerPos.x = m_WorldCenterPos.x;
		Vector3 prevPos = centerPos;
		Vector3 pos = prevPos;
		pos.y = -50.0f;

		// 目的地は下から衝突してくる地面になる。
		Vector3 last = GetHitFloorPos( prevPos, pos );
		
		return last;
	}
	
	/// <summary>
	/// Fire this instance.
	/// </summary>
	public void Fire()
	{
		// Only FIRE itself is rejected here; enableFire is what requires CHARGE, a positive count
		// and no step presentation.
		if( m_Phase == Phase.FIRE ) return;
		
		sysMonoSingleton<sysSecurityLog>.instance.AddEnergyBomb();
		
		// A single fire travels from the ball, with z 0, to the world center.
		m_FireDistPos = m_WorldCenterPos;
		m_FireStartPos = finalPos;
		m_FireStartPos.z = 0f;

		// ChangePhase restarts the phase time, so the curve starts at 0.
		ChangePhase( Phase.FIRE );

		// プロジェクタイルしてみる.
		CreateProjectile();

		// ブラーを開始
		for( int i = 0; i < EFFECT_NUM; i++ )
		{
			// Blurs switch to world space so their trail stays behind, then play.
			if( m_BlurParticles[i] != null )
			{
				m_BlurParticles[i].simulationSpace = ParticleSystemSimulationSpace.World;
				m_BlurParticles[i].Play( true );
			}
		}

		// エフェクトを生成
		var tempEff = appEffectFactory.Create( "Eff_genki_shoot", finalPos );

		sysFlash.RequestFlash( "bbFire", Color.white, 1.0f, 1.0f, 0.5f );
		
		// バフを更新
		UpdateBuffer();

		appSoundManager.instance.PlaySE( "genkiFall" );
		appSoundManager.instance.PlaySE( "lightMgcAtkL" );		

		//通信(ローカル以外)
		appBattleEvent.instance.EnergyBombFire( appBattleEvent.ReceiverGroup.OTHERS, appTeamManager.localTeam.GetIndex(), m_WorldBasePos, m_FireDistPos, m_DamageLevel );
	}

	/// <summary>
	/// 複数発射.
	/// </summary>
	/// <param name="basePos">Base position.</param>
	/// <param name="distPos">Destination position.</param>
	public void FireMulti( Vector2 basePos, Vector2 distPos )
	{
		if( m_Phase == Phase.FIRE_MULTI ) return;

		// 最終位置の計算.
		var tempZ = finalPos.z;
		Vector3 targetPos = (Vector3)distPos;
		targetPos.z = tempZ;

		// Refreshes the depth first; x and y are then replaced by the given base plus the layer
		// offset, and z is kept.
		UpdateWorldBasePos();
		float tempZ2 = m_WorldBasePos.z;
		m_WorldBasePos.x = basePos.x + m_ObjectLayerOffset.x;
		m_WorldBasePos.y = basePos.y + m_ObjectLayerOffset.y;
		m_WorldBasePos.z = tempZ2;

		m_FireStartPos = m_WorldBasePos;

		m_FireDistPos.x = distPos.x + m_ObjectLayerOffset.x;
		m_FireDistPos.y = distPos.y + m_ObjectLayerOffset.y;
		m_FireDistPos.z = tempZ2;

		// The start is the base itself, so no offset is needed and finalPos starts at the base.
		m_Offset = Vector2.zero;		// BasePos基軸なのでここはOffset０でいい.
	
		ChangePhase( Phase.FIRE_MULTI );
		
		// プロジェクタイルしてみる.
		CreateProjectile();

		// ブラーの空間をワールドにする
		for( int i = 0; i < EFFECT_NUM; i++ )
		{
			// Unlike Fire, the blurs only change space here and are not played.
			if( m_BlurParticles[i] != null )
			{
				m_BlurParticles[i].simulationSpace = ParticleSystemSimulationSpace.World;
			}
		}

		// エフェクトを生成
		var tempEff = appEffectFactory.Create( "Eff_genki_shoot", finalPos );
		if( tempEff != null ) tempEff.SetRenderDepthMode( false );
		
		appSoundManager.instance.PlaySE( "genkiFall" );
		appSoundManager.instance.PlaySE( "lightMgcAtkL" );		
	}

	/// <summary>
	/// Requests the bomber.
	/// </summary>
	protected void RequestBomber()
	{
		if( m_Projectile != null )
		{
			// At the explosion, damage becomes the full level value rather than the decayed move
			// damage; level 1 goes from at most 1000 back to 2000.
			m_Projectile.RequestOuter();
			m_Projectile.SetPos( m_WorldCenterPos ); 
			m_Projectile.SetDamageMarginPow( m_DamagePow, m_DamagePow );
		}

		// エネルギー玉本体を非表示にする.
		m_CoreObject.SetActive( false );

		// The attribute enum value indexes the color table.
		sysFlash.RequestFlash( "BBdisp", ATTRIBUTE_COLOR[(int)m_LeaderAttr], 0.5f, 0.5f, 0.5f );
		
		// エネルギー弾が爆発するエフェクトを作る.
		CreateEffProjectile();
	}

	/// <summary>
	/// Creates the projectile.
	/// </summary>
	private void CreateProjectile()
	{
		// The projectile is created at the ball's x and y with z 0.
		Vector3 finalPos = this.finalPos;
		finalPos.z = 0.0f;

		// Uses the local player's leader element, not the team's first player.
		m_Projectile = appProjectileManager.instance.CreateProjectileNoOwner( m_ObjectLayer, appTeamManager.localPlayer.GetLeaderMember().GetElement(), finalPos, finalPos, m_ProjectileId );
		if( m_Projectile != null )
		{
			// With the default table, level 3 gives 18000, and moving damage starts at half, 9000.
			m_DamagePow = DAMAGE_VALUE_TBL[m_DamageLevel-1];
			m_MoveDamagePow = m_DamagePow * 0.5f;

			m_Projectile.SetDamageMarginPow( m_MoveDamagePow, m_MoveDamagePow );
			m_Projectile.SetDamageMarginRate( m_DamageRate );
			// Each object can be hit as many times as the damage level.
			m_Projectile.SetHitCountPerObject( m_DamageLevel, 0.5f );
			
			m_Projectile.SetAttackAttribute( m_LeaderAttr );

			// Diameter is twice the radius; level 3 gives 2.0.
			m_Projectile.SetSphereHitSize( GetRadius()*2.0f );

			// ダメージレベルに合わせて.
			m_Projectile.OverwriteGeneratorParam( DAMAGE_PROJECTILE_TBL[m_DamageLevel-1], -1, 0 );
		}
	}

	/// <summary>
	/// Creates the effect projectile.
	/// </summary>
	private void CreateEffProjectile()
	{
		if( m_BombMoveCurve == null ) return;

		// The attribute picks the explosion projectile id from the curve asset.
		long id = m_BombMoveCurve.attrParam[(int)m_LeaderAttr];

		Vector3 finalPos = m_WorldCenterPos;
		finalPos.z = 0.0f;

		m_EffProjectile = appProjectileManager.instance.CreateProjectile( m_ObjectLayer, appTeamManager.localPlayer.GetLeaderMember().GetObject(), finalPos, finalPos, id );
		if( m_EffProjectile != null )
		{
			m_EffProjectile.SetAttackAttribute( m_LeaderAttr );

			// The core transform drives the explosion, and UpdateTransform updates it from
			// outside.
			m_EffProjectile.SetTransform( m_CoreTrans );
			m_EffProjectile.SetUpdateOuter();

			// ダメージレベルに合わせて生成数を変える.
			appEnergyBombMoveCurve.ElementNum generator = m_BombMoveCurve.generateElementNum[ m_DamageLevel-1 ];
			// With large elements, only the counts change (id -1) on slots 1 and 0. Otherwise the
			// slot ids swap: slot 1 gets the small id and small count, and slot 0 the large id and
			// large count.
			if( generator.largeNum > 0 )
			{
				m_EffProjectile.OverwriteGeneratorParam( -1, generator.largeNum, 1 );
				m_EffProjectile.OverwriteGeneratorParam( -1, generator.smallNum, 0 );
			}
			else
			{
				long largeId = m_EffProjectile.GetGeneratorProjectileId( 1 );
				long smallId = m_EffProjectile.GetGeneratorProjectileId( 0 );
				m_EffProjectile.OverwriteGeneratorParam( smallId, generator.smallNum, 1 );
				m_EffProjectile.OverwriteGeneratorParam( largeId, generator.largeNum, 0 );
			}
		}
	}

	/// <summary>
	/// Gets the radius.
	/// </summary>
	/// <returns>The radius.</returns>
	public float GetRadius()
	{
		// Clamped so level 0 reads 0.17 and level 5 reads 1.85.
		int idx = Mathf.Clamp( m_DamageLevel-1, 0, SIZE_TBL.Length-1 );

		return SIZE_TBL[ idx ];
	}

	/// <summary>
	/// Changes the phase.
	/// </summary>
	/// <param name="phase">Phase.</param>
	private void ChangePhase( Phase phase )
	{
		// Setting the same phase again is a no-op and does not restart the phase time.
		if( m_Phase!=phase )
		{
			m_Phase = phase;
			m_PhaseElapse = 0f;

			// 爆発待ちになったら爆発フェーズを初期化.
			if( m_Phase == Phase.BOMB_WAIT || m_Phase == Phase.BOMB_WAIT_MULTI )
			{
				// Each entry into a bomb wait restarts the sub-phase at ERASE.
				ChangeBombPhase(BombPhase.ERASE);
			}
		}
	}

	/// <summary>
	/// Changes the bomb phase.
	/// </summary>
	/// <param name="phase">Phase.</param>
	private void ChangeBombPhase( BombPhase phase )
	{
		if( m_BombPhase!=phase )
		{
			m_BombPhase = phase;
			m_BombPhaseElapse = 0f;
		}
	}

	/// <summary>
	/// Determines whether this instance is hit floor.
	/// </summary>
	protected bool IsHitFloor( Vector3 prevPos, Vector3 pos )
	{
		return finalPos.y <= m_FireDistPos.y;
	}

	protected Vector3 GetHitFloorPos( Vector3 prevPos, Vector3 pos )
	{
		// Without a layer or hit controller, the start point is returned unchanged.
		if( m_ObjectLayer != null && m_ObjectLayer.hitController != null )
		{
			Vector2 pos0 = prevPos;
			Vector2 pos1 = pos;
			
			sysHitObject[] hitObjects = new sysHitObject[2];
			// Checks up to two floor hits between the points; the first one's intersection is
			// used.
			int hitNum = m_ObjectLayer.hitController.GeoHitCheckFloors( sysHitObject.Category.PROJECTILE, sysHitObject.Category.STAGE, pos0, pos1, ref hitObjects );
			if( hitNum > 0 )
			{
				// 床.
				return hitObjects[0].result.intersection;
			}
			
		}
		
		return prevPos;
	}

	/// <summary>
	/// Sets the charge count.
	/// </summary>
	/// <param name="count">Count.</param>
	/// <param name="isImmediate">If set to <c>true</c> is immediate.</param>
	public void SetChargeCount( int count, bool isImmediate )
	{
		m_ChargeCount = count;
		// Both counts are set to the same value.
		m_ChargeCountReg = count;
		if( UpdateDamageLevel( isImmediate ) )
		{
			UpdateBombDisp();
		}
	}

	/// <summary>
	/// Sets the level.
	/// </summary>
	/// <param name="level">Level.</param>
	/// <param name="isImmediate">If set to <c>true</c> is immediate.</param>
	public void SetLevel( int level, bool isImmediate )
	{
		// Levels are 1-based: SetLevel(3) sets the count to the third threshold, 110 with the
		// default table.
		SetChargeCount( DAMAGE_LV_TBL[level - 1], isImmediate );
	}

	/// <summary>
	/// Sets the level max.
	/// </summary>
	public void SetLevelMax()
	{
		// Uses the last threshold with the non-immediate path, so a local ball steps up to the top
		// level.
		SetChargeCount( DAMAGE_LV_TBL[DAMAGE_LV_TBL.Length - 1], false );
	}

	/// <summary>
	/// カメラ位置指定.
	/// </summary>
	public void RegistCameraPos( Vector2 tmpOffset, Vector2 centerOffset )
	{
		// Read by UpdateWorldBasePos for the base and center positions.
		m_TmpOffset = tmpOffset;
		m_TmpCenterOffset = centerOffset;
	}

	//!< 表示
	bool		m_DispFlag = true;

	//!< リーダー属性
	appCommonParam.AttrType	m_LeaderAttr = appCommonParam.AttrType.FIRE;
}
