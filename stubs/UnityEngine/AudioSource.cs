// Stand-in for UnityEngine.AudioSource: keeps its settings and plays silently; a sound that does not
// loop stops once its clip's length has passed (worked out lazily from Time.time).
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		public AudioClip m_Clip;
		public float m_Volume = 1f;
		public float m_Pitch = 1f;
		public bool m_Loop = false;
		public bool m_Mute = false;
		public bool m_PlayOnAwake = true;
		public int m_Priority = 128;
		public float m_SpatialBlend = 0f;
		public bool m_IgnoreListenerPause = false;

		// Playback: whether it plays, the clip time when started or last changed, and Time.time then.
		public bool m_Playing = false;
		public bool m_Paused = false;
		public float m_PlayTime = 0f;
		public float m_PlayStamp = 0f;
		// The end of the last one-shot sound (Time.time).
		public float m_OneShotEnd = -1f;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { Refresh(); m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { Refresh(); m_Loop = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		public int priority { get { return m_Priority; } set { m_Priority = value; } }

		private float ClipLength { get { return m_Clip != null ? m_Clip.length : 0f; } }

		// Advances the clip time to now and stops a finished sound.
		private void Refresh()
		{
			if (!m_Playing || m_Paused) return;
			float now = Time.time;
			float t = m_PlayTime + (now - m_PlayStamp) * Mathf.Abs(m_Pitch);
			m_PlayStamp = now;
			float len = ClipLength;
			if (m_Loop)
			{
				m_PlayTime = len > 0f ? Mathf.Repeat(t, len) : 0f;
				return;
			}
			if (t >= len)
			{
				m_Playing = false;
				m_PlayTime = 0f;
				return;
			}
			m_PlayTime = t;
		}

		public bool isPlaying
		{
			get
			{
				Refresh();
				return (m_Playing && !m_Paused) || Time.time < m_OneShotEnd;
			}
		}

		public float time
		{
			get { Refresh(); return m_PlayTime; }
			set { Refresh(); m_PlayTime = value; m_PlayStamp = Time.time; }
		}

		public void Play()
		{
			m_Playing = m_Clip != null;
			m_Paused = false;
			m_PlayTime = 0f;
			m_PlayStamp = Time.time;
		}

		public void Play(ulong delay) { Play(); }

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_PlayTime = 0f;
			m_OneShotEnd = -1f;
		}

		public void Pause()
		{
			Refresh();
			m_Paused = true;
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			float p = Mathf.Abs(m_Pitch);
			float end = Time.time + (p > 0f ? clip.length / p : 0f);
			if (end > m_OneShotEnd) m_OneShotEnd = end;
		}
	}
}
