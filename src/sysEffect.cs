/*
 * One effect instance, driven by the sysEffectController that created it. Setup fixes the lifetime
 * from the inspector value, the first child animation clip, or one second. Each LateUpdate
 * advances time by sysTimerManager.DeltaTime, runs the update callback and handles a lost follow
 * target. It then kills the effect after its stop delay or lifetime and either releases it or
 * refreshes the transform. The transform is rebuilt from scratch each time as position plus
 * rotated offset, with rotation and scale, so setters write fields and then call UpdateDraw.
 */
using System;
using UnityEngine;

/// <summary>
/// One effect instance. It lives for its time (or until stopped when it loops), can follow a
/// transform, and holds its own offset, rotation, scale and colour. The controller that created
/// it destroys it when it is dead.
/// </summary>
[AddComponentMenu("Scripts/System/Effect/sysEffect")]
public class sysEffect : MonoBehaviour
{
	// 寿命(秒)：0以下ならアニメーションの長さ、それも無ければ1秒
	[SerializeField] public float m_LifeTime = 0f;
	// ループするエフェクトか(Stop されるまで消えない)
	[SerializeField] public bool m_Loop = false;
	// 停止してから消えるまでの時間
	[SerializeField] public float m_StopTime = 0.3f;

	private sysEffectController m_Controller = null;
	private Transform m_Attach = null;
	private bool m_SyncPos = false;
	private bool m_SyncRot = false;
	private Vector3 m_Pos = Vector3.zero;
	private Vector3 m_Offset = Vector3.zero;
	private Vector3 m_Rot = Vector3.zero;
	private Vector3 m_Scl = Vector3.one;
	private Color m_Color = Color.white;
	private float m_Time = 0f;
	private float m_StopTimer = 0f;
	private bool m_Stop = false;
	private bool m_Dead = false;
	private bool m_Draw = true;
	private bool m_Play = true;
	private bool m_ShaderScl = false;
	private bool m_LocalLayer = false;
	private bool m_RenderDepthMode = true;
	private Action<sysEffect> m_EventUpdate = null;
	private bool m_Released = false;

	/// <summary>
	/// 生きているか
	/// </summary>
	public bool isValid { get { return !m_Dead; } }

	public sysEffectController controller { get { return m_Controller; } }

	/// <summary>
	/// 生成時の設定(コントローラーから)
	/// </summary>
	public void Setup(sysEffectController controller)
	{
		m_Controller = controller;
		m_Time = 0f;
		m_Stop = false;
		m_Dead = false;
		m_Play = true;
		// Only a non-positive inspector value is replaced. The written value stays, so a second
		// Setup keeps the lifetime found the first time.
		if(m_LifeTime <= 0f)
		{
			m_LifeTime = 1f;
			Animation anim = GetComponentInChildren<Animation>();
			if(anim != null && anim.clip != null && anim.clip.length > 0f)
			{
				m_LifeTime = anim.clip.length;
			}
		}
		m_Pos = transform.position;
		m_Scl = transform.localScale;
	}

	///////////////////////////////////////////////////////////////////////////
	// 状態
	///////////////////////////////////////////////////////////////////////////
	public bool IsDead()
	{
		return m_Dead;
	}

	public bool IsStop()
	{
		return m_Stop;
	}

	public bool IsLoop()
	{
		return m_Loop;
	}

	public bool IsLoopFlag()
	{
		return m_Loop;
	}

	/// <summary>
	/// 生成からの経過時間
	/// </summary>
	public float GetTime()
	{
		return m_Time;
	}

	public void Play()
	{
		m_Play = true;
		m_Stop = false;
	}

	/// <summary>
	/// 停止(少し後に消える)
	/// </summary>
	public void Stop()
	{
		Stop(false);
	}

	/// <summary>
	/// 停止(immediate ならすぐ消える)
	/// </summary>
	public void Stop(bool immediate)
	{
		// A second Stop does not restart the fade timer. An immediate stop only marks the effect
		// dead; it is released at the next LateUpdate.
		if(!m_Stop)
		{
			m_Stop = true;
			m_StopTimer = 0f;
		}
		if(immediate)
		{
			m_Dead = true;
		}
	}

	/// <summary>
	/// 解放：コントローラーから外して破棄
	/// </summary>
	public void Release()
	{
		if(m_Released)
		{
			return;
		}
		// The flag is set before any other work, so a second Release, for example from the
		// controller's Release loop, returns at once.
		m_Released = true;
		m_Dead = true;
		m_EventUpdate = null;
		if(m_Controller != null)
		{
			// The field is cleared before calling Remove, so the effect no longer refers to the
			// controller by the time it is taken off the controller's list.
			sysEffectController c = m_Controller;
			m_Controller = null;
			c.Remove(this);
		}
		UnityEngine.Object.Destroy(gameObject);
	}

	public void SetEventUpdate(Action<sysEffect> callback)
	{
		m_EventUpdate = callback;
	}

	///////////////////////////////////////////////////////////////////////////
	// 配置
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 追従する Transform(位置・回転の追従指定)
	/// </summary>
	public void Attach(Transform target, bool syncPos, bool syncRot)
	{
		m_Attach = target;
		m_SyncPos = syncPos;
		m_SyncRot = syncRot;
		if(target != null)
		{
			m_Pos = target.position;
			// Without rotation sync, the target's current rotation is copied once as a fixed
			// rotation. With sync, m_Rot stays a relative rotation that UpdateDraw multiplies onto
			// the target's rotation.
			if(!syncRot)
			{
				m_Rot = target.rotation.eulerAngles;
			}
		}
		UpdateImpl();
		UpdateDraw();
	}

	public void SetPos(Vector3 pos)
	{
		m_Pos = pos;
		UpdateDraw();
	}

	public void SetOffset(Vector3 ofs)
	{
		m_Offset = ofs;
		UpdateDraw();
	}

	public void SetOffset(float x, float y, float z)
	{
		SetOffset(new Vector3(x, y, z));
	}

	public void SetRot(Vector3 rot)
	{
		m_Rot = rot;
		UpdateDraw();
	}

	public void SetRot(float z)
	{
		SetRotZ(z);
	}

	public void SetRotZ(float z)
	{
		m_Rot = new Vector3(m_Rot.x, m_Rot.y, z);
		UpdateDraw();
	}

	public Vector3 GetRot()
	{
		return m_Rot;
	}

	public void SetScl(Vector3 scl)
	{
		m_Scl = scl;
		UpdateDraw();
	}

	public void SetScl(float scl)
	{
		SetScl(new Vector3(scl, scl, scl));
	}

	public void MulSclX(float rate)
	{
		m_Scl.x *= rate;
		UpdateDraw();
	}

	public void SetColor(Color color)
	{
		m_Color = color;
	}

	public Color GetColor()
	{
		return m_Color;
	}

	public void SetShaderScl(bool sw)
	{
		m_ShaderScl = sw;
	}

	public void SetLocalLayer(bool sw)
	{
		m_LocalLayer = sw;
	}

	public void SetRenderDepthMode(bool sw)
	{
		m_RenderDepthMode = sw;
	}

	///////////////////////////////////////////////////////////////////////////
	// 表示
	///////////////////////////////////////////////////////////////////////////
	public void DrawEnable()
	{
		m_Draw = true;
		UpdateDisp();
	}

	public void DrawDisable()
	{
		m_Draw = false;
		UpdateDisp();
	}

	/// <summary>
	/// 表示状態を描画物へ反映
	/// </summary>
	public void UpdateDisp()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		for(int i = 0; i < renderers.Length; i++)
		{
			renderers[i].enabled = m_Draw;
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// 更新
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 位置の更新(何度呼んでも同じ)
	/// </summary>
	public void Update()
	{
		UpdateImpl();
		UpdateDraw();
	}

	/// <summary>
	/// 追従先から位置を取る
	/// </summary>
	public void UpdateImpl()
	{
		if(m_Attach != null)
		{
			if(m_SyncPos)
			{
				m_Pos = m_Attach.position;
			}
		}
	}

	/// <summary>
	/// Transform へ反映
	/// </summary>
	public void UpdateDraw()
	{
		Quaternion rot = Quaternion.Euler(m_Rot);
		if(m_Attach != null && m_SyncRot)
		{
			// The target's rotation is applied first and the effect's own rotation second. The
			// offset is turned by the combined rotation: for example, a 90° Z rotation with offset
			// (1, 0, 0) places the effect at m_Pos + (0, 1, 0).
			rot = m_Attach.rotation * rot;
		}
		transform.position = m_Pos + rot * m_Offset;
		transform.rotation = rot;
		transform.localScale = m_Scl;
	}

	/// <summary>
	/// 時間を進める(1フレームに1回)
	/// </summary>
	protected virtual void LateUpdate()
	{
		// Catches an effect marked dead outside this method, such as by Stop(true), before its
		// time advances again.
		if(m_Dead)
		{
			Release();
			return;
		}
		if(!m_Play)
		{
			return;
		}

		float dt = sysTimerManager.DeltaTime;
		m_Time += dt;

		if(m_EventUpdate != null)
		{
			m_EventUpdate(this);
		}

		// 追従先が消えた
		if(m_Attach == null && (m_SyncPos || m_SyncRot))
		{
			m_SyncPos = m_SyncRot = false;
			if(m_Loop)
			{
				Stop();
			}
		}

		// While stopping, only the stop timer counts, so a stopped effect dies after m_StopTime
		// even with lifetime left. Example: 0.3 seconds is about 18 frames at 60 fps.
		if(m_Stop)
		{
			m_StopTimer += dt;
			if(m_StopTimer >= m_StopTime)
			{
				m_Dead = true;
			}
		}
		else if(!m_Loop && m_Time >= m_LifeTime)
		{
			m_Dead = true;
		}

		if(m_Dead)
		{
			Release();
		}
		else
		{
			Update();
		}
	}
}
