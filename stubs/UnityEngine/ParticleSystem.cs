// Stand-in for UnityEngine.ParticleSystem: keeps its settings and a playing flag; emits nothing. A system
// that does not loop stops once its duration plus start lifetime has passed (from Time.time).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
		public Color m_StartColor = Color.white;
		public float m_StartSize = 1f;
		public float m_StartSpeed = 5f;
		public float m_StartLifetime = 5f;
		public float m_StartDelay = 0f;
		public float m_StartRotation = 0f;
		public float m_Duration = 5f;
		public bool m_Loop = true;
		public bool m_PlayOnAwake = true;
		public float m_EmissionRate = 10f;
		public float m_PlaybackSpeed = 1f;
		public float m_GravityModifier = 0f;
		public int m_MaxParticles = 1000;

		public bool m_Playing = false;
		public bool m_Paused = false;
		public float m_Time = 0f;
		public float m_Stamp = 0f;

		public ParticleSystemSimulationSpace simulationSpace { get { return m_SimulationSpace; } set { m_SimulationSpace = value; } }
		public float startDelay { get { return m_StartDelay; } set { m_StartDelay = value; } }
		public float duration { get { return m_Duration; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

		private void Refresh()
		{
			if (!m_Playing || m_Paused) return;
			float now = Time.time;
			m_Time += (now - m_Stamp) * m_PlaybackSpeed;
			m_Stamp = now;
			if (!m_Loop && m_Time >= m_StartDelay + m_Duration + m_StartLifetime)
			{
				m_Playing = false;
				m_Time = 0f;
			}
		}

		public float time
		{
			get { Refresh(); return m_Time; }
			set { Refresh(); m_Time = value; }
		}

		public bool isPlaying { get { Refresh(); return m_Playing && !m_Paused; } }
		public bool isPaused { get { return m_Paused; } }
		public bool IsAlive() { return isPlaying; }
		public bool IsAlive(bool withChildren) { return isPlaying; }

		private ParticleSystem[] Systems(bool withChildren)
		{
			if (!withChildren) return new ParticleSystem[] { this };
			return GetComponentsInChildren<ParticleSystem>(true);
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				p.Refresh();
				if (p.m_Playing && !p.m_Paused) continue;
				if (!p.m_Playing) p.m_Time = 0f;
				p.m_Playing = true;
				p.m_Paused = false;
				p.m_Stamp = Time.time;
			}
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				p.m_Playing = false;
				p.m_Paused = false;
				p.m_Time = 0f;
			}
		}

		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				p.Refresh();
				if (p.m_Playing) p.m_Paused = true;
			}
		}

		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Simulate(float t) { Simulate(t, true, true); }
		public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				if (restart) p.m_Time = 0f;
				p.m_Time += t;
				p.m_Playing = true;
				p.m_Paused = true;
			}
		}
	}
}
