/*
 * Moves one orb from its spawn point into the controller's charging bomb and hands over its points
 * when it arrives. The controller creates the orb, calls Initialize, then calls Update every frame
 * until isEnd is true, and releases it afterwards. Update steers the orb with UpdateMove, keeps
 * the effect at the orb's position and checks for arrival.
 */
using UnityEngine;

/*---------------------------------------------------------------------------------------------*/
/*--

  // 珠セグメントクラス

 -*/
/*---------------------------------------------------------------------------------------------*/
[AddComponentMenu("Scripts/Application/EnergyBomb/appEnergyBombSegment")]
public class appEnergyBombSegment
{
	private appEnergyBombController m_Ctrler = null;

	protected appEnergyBomb m_Target = null;		// 発射後目標クラス
	protected sysEffect m_Effect = null;			// エフェクト

	protected bool 		m_IsEnd = false;			// 終了フラグ
	protected float 	m_Elapse = 0.0f;			// 経過時間

	// 加算値 / 再生エフェクト名	
	protected int m_AddValue = 1;						// 加算数				
	protected string 	m_EffectName = string.Empty;	// チャージエフェクト名

	protected Vector3 m_Pos = Vector3.zero;
	protected Vector3 m_Dirc = Vector3.right;

	protected float 	m_Speed = 5.0f;					// 速度
	protected float 	m_Accel = 10.0f;				// 加速度
	protected float		MAX_SPEED = 75.0f;				// 最大
	protected float 	m_TimeMax = 1.2f;				// 最大稼働時間

	//---------------------
	public appEnergyBombSegment(appUICheerController.ParamInfo param, appEnergyBombController ctrler)
	{
		m_AddValue = param.point;
		m_EffectName = param.effectName;

		m_Ctrler = ctrler;
		if( m_Ctrler != null ) 
		{
			// The target may be null here; Update then looks it up again every frame and does
			// nothing until the controller has a charging bomb.
			m_Target = m_Ctrler.energyBomb;
		}

		tmp = param.ballSprite;
	}

	public bool isEnd
	{
		get { return m_IsEnd; }
	}

	/*---------------------------------------------------------------------------------*/
	public int value
	{
		get { return m_AddValue; }
	}

	/*---------------------------------------------------------------------------------*/
	public void Initialize( Vector3 initPos )
	{
		InitializeMoveParam(initPos);

		// The position is set first, so the effect appears at the start point.
		m_Effect = appEffectFactory.Create(m_EffectName, m_Pos);
	}

	/*---------------------------------------------------------------------------------*/
	private void InitializeMoveParam(Vector3 initPos)
	{
		m_Pos = initPos;

		//---
		m_Dirc.x = 1.0f;
		// y falls between -1 and 0 with x fixed at 1, so the orb starts heading right, anywhere
		// from level to 45 degrees downward.
		m_Dirc.y = Random.Range(-0.5f, 0.5f) + -0.5f;
		m_Dirc.Normalize();
	}

	/*---------------------------------------------------------------------------------*/
	private string tmp = string.Empty;

	/*---------------------------------------------------------------------------------*/
	public void Release()
	{
		if( m_Effect != null )
		{
			m_Effect.Stop(true);
			m_Effect = null;
		}
	}

	/*---------------------------------------------------------------------------------*/
	public void Update()
	{
		if( isEnd == true ) 
		{
			return;
		}

		if( m_Target == null )
		{
			m_Target = m_Ctrler.energyBomb;

			if( m_Target == null ) 
			{
				return;
			}
		}

		m_Elapse += sysTimerManager.DeltaTime;

		//---
		UpdateMove();

		if( m_Effect != null ) 
		{
			m_Effect.SetPos( m_Pos );
		}

		// 距離
		Vector3 vDist = m_Target.finalPos - m_Pos;
		
		float rad = m_Target.GetRadius();
		if( rad < 1.0f )
		{
			// Raising the radius to at least 1 keeps the arrival circle from shrinking to nothing.
			rad = 1.0f;
		}

		// 一定時間後(最大時間)に終了
		if( m_Elapse >= m_TimeMax )
		{
			// Arrival is only checked after m_TimeMax (1.2 s); the orb then ends if the target is
			// still to its right or inside the radius.
			if( vDist.x > 0 || vDist.sqrMagnitude < rad * rad )
			{
				// 終了
				float dd = Random.Range(0.3f, 0.8f) * rad;
				float yawRad = Random.Range(0, 360) * Mathf.Deg2Rad;

				float dx = dd * Mathf.Cos( yawRad );
				float dy = Mathf.Abs( dd * Mathf.Sin( yawRad ) );

				m_IsEnd = true;

				if( m_Target != null ) 
				{
					m_Target.Add(m_AddValue, new Vector3(m_Pos.x + dx, m_Pos.y + dy, m_Pos.z));
				}
			}
		}
	}

	/*---------------------------------------------------------------------------------*/
	public void UpdateMove()
	{
		float dt = sysTimerManager.DeltaTime;

		// Speed starts at 5, grows by 10 per second and is capped at 75; at 1.2 s it is about 17.
		m_Speed += m_Accel * dt;
		if( m_Speed > MAX_SPEED )
		{
			m_Speed = MAX_SPEED;
		}

		//--
		Vector3 nDist = m_Target.finalPos - m_Pos;
		nDist.Normalize();

		// The turn ratio starts at 0.1 and reaches 1 at about 1.08 s, after which the orb heads
		// straight at the target.
		float _ratio = 0.1f + m_Elapse / m_TimeMax;
		if( _ratio > 1.0f )
		{
			_ratio = 1.0f;
		}

		m_Dirc = Vector3.Lerp(m_Dirc, nDist, _ratio).normalized;

		Vector3 move = m_Dirc * m_Speed * dt;

		//---
		m_Pos += move;
	}
}
