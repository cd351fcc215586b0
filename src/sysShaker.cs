/*
 * Keeps a list of active shakes and, on each Update, sums their displacements into offset, which
 * is rebuilt from zero on every call. Shake adds a work unless SetLock(true) is on, and Reset
 * drops every work and zeroes offset. Each Update multiplies a work's rate by its hold, so its
 * power fades geometrically. A work ends when its time runs out or its rate falls under MIN_RATE,
 * with time taken from sysTimerManager.DeltaTime.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sums shakes into an offset: each shake has a kind, a power per axis, a direction scale, a
/// duration (0 = until Reset) and a hold rate by which its power is multiplied every frame.
/// </summary>
public class sysShaker
{
	public enum Type
	{
		RANDOM = 0,			// ランダム
		SPRING,				// バネ(減衰振動)
		SHAKE_HERIZONTAL,	// 横揺れ
		SHAKE_VERTICAL,		// 縦揺れ
		SHAKE,				// 縦横の揺れ
	}

	/// <summary>
	/// Per-shake state: rate is the current multiplier, starting at 1, and phase is the seconds fed
	/// to the wave; random is seeded, so the same seed repeats the same RANDOM jitter.
	/// </summary>
	private class Work
	{
		public Type type;
		public System.Random random;
		public float time;
		public float timer;
		public Vector3 pow;
		public Vector3 bias;
		public Vector3 dirc;
		public float hold;
		public float rate;
		public float phase;
	}

	// 振動の周期(秒)
	private const float PERIOD = 0.1f;
	// これ以下の強さになったら終了
	private const float MIN_RATE = 0.001f;

	private List<Work> m_Works = new List<Work>();
	private bool m_Lock = false;

	public Vector3 offset = Vector3.zero;

	public sysShaker()
	{
	}

	public bool isShaking { get { return m_Works.Count > 0; } }

	/// <summary>
	/// ロック中は新しい揺れを受け付けない
	/// </summary>
	public void SetLock(bool sw)
	{
		m_Lock = sw;
	}

	public bool IsLock()
	{
		return m_Lock;
	}

	public void Reset()
	{
		m_Works.Clear();
		offset = Vector3.zero;
	}

	/// <summary>
	/// 揺れを追加
	/// </summary>
	/// <param name="seed">乱数の種</param>
	/// <param name="time">時間(0以下は Reset まで)</param>
	/// <param name="pow">強さ</param>
	/// <param name="bias">中心のずれ</param>
	/// <param name="dirc">方向ごとの倍率</param>
	/// <param name="hold">毎フレームの強さの減衰率</param>
	public void Shake(Type type, int seed, float time, Vector3 pow, Vector3 bias, Vector3 dirc, float hold)
	{
		// Lock only blocks new shakes; works already running keep going.
		if(m_Lock)
		{
			return;
		}
		Work w = new Work();
		w.type = type;
		w.random = new System.Random(seed);
		w.time = time;
		w.timer = 0f;
		w.pow = pow;
		w.bias = bias;
		w.dirc = dirc;
		w.hold = hold;
		w.rate = 1f;
		w.phase = 0f;
		m_Works.Add(w);
	}

	public void Shake(Type type, int seed, float time, Vector3 pow, Vector3 dirc, float hold)
	{
		Shake(type, seed, time, pow, Vector3.zero, dirc, hold);
	}

	public void ShakeX(Type type, int seed, float time, Vector3 pow, float hold)
	{
		Shake(type, seed, time, pow, Vector3.zero, new Vector3(1f, 0f, 0f), hold);
	}

	public void ShakeY(Type type, int seed, float time, Vector3 pow, float hold)
	{
		Shake(type, seed, time, pow, Vector3.zero, new Vector3(0f, 1f, 0f), hold);
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		Vector3 sum = Vector3.zero;
		float dt = sysTimerManager.DeltaTime;
		// Walks backwards so RemoveAt does not skip the next work.
		for(int i = m_Works.Count - 1; i >= 0; i--)
		{
			Work w = m_Works[i];
			w.timer += dt;
			w.phase += dt;
			// Checked before sampling, so an ended work adds nothing that frame. With hold 0.5 the
			// rates used are 1, 0.5 ... 0.5^9, and at the 11th Update the rate is 0.5^10 ≈
			// 0.00098, so the work is dropped. A hold of 1 or more with time 0 lasts until Reset.
			if((w.time > 0f && w.timer >= w.time) || w.rate < MIN_RATE)
			{
				m_Works.RemoveAt(i);
				continue;
			}

			Vector3 v = Vector3.zero;
			float r = w.rate;
			switch(w.type)
			{
			case Type.RANDOM:
				v.x = w.pow.x * r * (float)(w.random.NextDouble() * 2.0 - 1.0);
				v.y = w.pow.y * r * (float)(w.random.NextDouble() * 2.0 - 1.0);
				v.z = w.pow.z * r * (float)(w.random.NextDouble() * 2.0 - 1.0);
				break;
			case Type.SPRING:
				{
					float s = Mathf.Cos(w.phase * Mathf.PI * 2f / PERIOD) * r;
					v = w.pow * s;
				}
				break;
			// SHAKE lands here as a sine on all three axes; with PERIOD 0.1 every wave makes 10
			// cycles a second.
			default:
				{
					float s = Mathf.Sin(w.phase * Mathf.PI * 2f / PERIOD) * r;
					v = w.pow * s;
				}
				break;
			case Type.SHAKE_HERIZONTAL:
				v.x = w.pow.x * Mathf.Sin(w.phase * Mathf.PI * 2f / PERIOD) * r;
				break;
			case Type.SHAKE_VERTICAL:
				v.y = w.pow.y * Mathf.Sin(w.phase * Mathf.PI * 2f / PERIOD) * r;
				break;
			}
			v.x *= w.dirc.x;
			v.y *= w.dirc.y;
			v.z *= w.dirc.z;
			// bias is scaled by rate as well, so the shifted centre fades along with the shake.
			sum += v + w.bias * r;
			w.rate *= w.hold;
		}
		offset = sum;
	}
}
