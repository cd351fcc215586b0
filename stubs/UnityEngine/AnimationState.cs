// Stand-in for UnityEngine.AnimationState: one clip's playback in an Animation. Its time is worked out
// lazily from Time.time; a state that does not loop stops (and rewinds) once its clip's length is reached.
namespace UnityEngine
{
	public sealed class AnimationState
	{
		internal Animation m_Owner;
		internal string m_Name;
		internal AnimationClip m_Clip;
		internal bool m_Enabled;
		internal float m_Time;
		internal float m_Stamp;
		internal float m_Speed = 1f;
		internal float m_Weight = 1f;
		internal int m_Layer;
		internal WrapMode m_WrapMode = WrapMode.Default;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_Owner = owner;
			m_Clip = clip;
			m_Name = name;
		}

		private static float Now { get { return Time.time; } }

		// The wrap mode in effect: the state's own, else the clip's, else the Animation's.
		internal WrapMode EffectiveWrapMode
		{
			get
			{
				if (m_WrapMode != WrapMode.Default) return m_WrapMode;
				if (m_Clip != null && m_Clip.wrapMode != WrapMode.Default) return m_Clip.wrapMode;
				if (m_Owner != null) return m_Owner.m_WrapMode;
				return WrapMode.Default;
			}
		}

		internal bool Loops
		{
			get
			{
				WrapMode w = EffectiveWrapMode;
				return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever;
			}
		}

		// Brings the state up to now: advances the time and ends a finished non-looping state.
		internal void Refresh()
		{
			if (!m_Enabled) return;
			float now = Now;
			float t = m_Time + (now - m_Stamp) * m_Speed;
			m_Time = t;
			m_Stamp = now;
			float len = length;
			if (EffectiveWrapMode == WrapMode.ClampForever)
			{
				m_Time = Mathf.Clamp(m_Time, 0f, len);
				return;
			}
			if (Loops || m_Speed == 0f) return;
			if ((m_Speed >= 0f && t >= len) || (m_Speed < 0f && t <= 0f))
			{
				m_Enabled = false;
				m_Time = 0f;
			}
		}

		internal void Start()
		{
			Refresh();
			if (!m_Enabled)
			{
				m_Enabled = true;
				m_Stamp = Now;
			}
		}

		internal void StopAndRewind()
		{
			m_Enabled = false;
			m_Time = 0f;
		}

		public string name { get { return m_Name; } set { m_Name = value; } }
		public AnimationClip clip { get { return m_Clip; } }
		public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }

		public bool enabled
		{
			get { Refresh(); return m_Enabled; }
			set
			{
				Refresh();
				if (value && !m_Enabled) m_Stamp = Now;
				m_Enabled = value;
			}
		}

		public float time
		{
			get { Refresh(); return m_Time; }
			set { Refresh(); m_Time = value; m_Stamp = Now; }
		}

		public float normalizedTime
		{
			get { float len = length; return len > 0f ? time / len : 0f; }
			set { time = value * length; }
		}

		public float speed
		{
			get { return m_Speed; }
			set { Refresh(); m_Speed = value; }
		}

		public float normalizedSpeed
		{
			get { float len = length; return len > 0f ? m_Speed / len : 0f; }
			set { speed = value * length; }
		}

		public WrapMode wrapMode
		{
			get { return EffectiveWrapMode; }
			set { Refresh(); m_WrapMode = value; }
		}

		public float weight { get { return m_Weight; } set { m_Weight = value; } }
		public int layer { get { return m_Layer; } set { m_Layer = value; } }
	}
}
