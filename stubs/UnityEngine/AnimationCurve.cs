// Stand-in for UnityEngine.AnimationCurve and Keyframe: keyed curves evaluated as cubic Hermite segments.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		private float m_Time;
		private float m_Value;
		private float m_InTangent;
		private float m_OutTangent;

		public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		private List<Keyframe> m_Keys = new List<Keyframe>();
		private WrapMode m_PreWrapMode = WrapMode.ClampForever;
		private WrapMode m_PostWrapMode = WrapMode.ClampForever;

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// A copy of the keys; setting replaces them (sorted by time).
		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Keys.Count; } }
		public Keyframe this[int index] { get { return m_Keys[index]; } }

		/// <summary>
		/// Only the post-wrap mode can be set here, so the pre-wrap mode that Evaluate uses for
		/// times before the first key stays ClampForever; Unity also exposes a settable
		/// preWrapMode.
		/// </summary>
		public WrapMode postWrapMode { get { return m_PostWrapMode; } set { m_PostWrapMode = value; } }

		// Inserts the key in time order; -1 when a key already sits at that time.
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
			if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
			m_Keys.Insert(i, key);
			return i;
		}

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0) return 0f;
			if (n == 1) return m_Keys[0].value;
			float start = m_Keys[0].time, end = m_Keys[n - 1].time;
			float len = end - start;
			if (time < start) time = Wrap(time, start, len, m_PreWrapMode);
			else if (time > end) time = Wrap(time, start, len, m_PostWrapMode);
			if (time <= start) return m_Keys[0].value;
			if (time >= end) return m_Keys[n - 1].value;
			int k = 0;
			while (k < n - 2 && m_Keys[k + 1].time <= time) k++;
			return Hermite(m_Keys[k], m_Keys[k + 1], time);
		}

		private static float Wrap(float time, float start, float len, WrapMode mode)
		{
			if (len <= 0f) return start;
			switch (mode)
			{
			case WrapMode.Loop:
				return start + Mathf.Repeat(time - start, len);
			case WrapMode.PingPong:
				return start + Mathf.PingPong(time - start, len);
			default:
				return Mathf.Clamp(time, start, start + len);
			}
		}

		private static float Hermite(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k0.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * m0 + h01 * k1.value + h11 * m1;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
		}
	}
}
