// Stand-in for UnityEngine.Animation (legacy): named states over its clips; playing, cross-fading and
// stopping change the states' flags and times. Nothing moves.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class Animation : Behaviour, IEnumerable
	{
		// The default clip and the clips this component holds (serialized).
		public AnimationClip m_Animation;
		public AnimationClip[] m_Animations = new AnimationClip[0];
		public bool m_PlayAutomatically = true;
		public WrapMode m_WrapMode = WrapMode.Default;
		public bool m_AnimatePhysics = false;

		// States per component, built from the clips on first use; kept outside the instance fields so a
		// copy made by Instantiate builds its own.
		private static readonly ConditionalWeakTable<Animation, List<AnimationState>> s_States = new ConditionalWeakTable<Animation, List<AnimationState>>();
		private List<AnimationState> m_States;

		private List<AnimationState> States
		{
			get
			{
				List<AnimationState> list;
				if (s_States.TryGetValue(this, out list))
				{
					m_States = list;
				}
				else
				{
					m_States = new List<AnimationState>();
					s_States.Add(this, m_States);
					if (m_Animations != null)
					{
						foreach (AnimationClip c in m_Animations)
							if (c != null && Find(c.name) == null) m_States.Add(new AnimationState(this, c, c.name));
					}
					if (m_Animation != null && Find(m_Animation.name) == null)
						m_States.Add(new AnimationState(this, m_Animation, m_Animation.name));
				}
				return m_States;
			}
		}

		private AnimationState Find(string name)
		{
			foreach (AnimationState s in m_States)
				if (s.m_Name == name) return s;
			return null;
		}

		public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
		public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }

		// Setting it also sets every state's wrap mode.
		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				m_WrapMode = value;
				foreach (AnimationState s in States) s.wrapMode = value;
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				List<AnimationState> states = States;
				foreach (AnimationState s in states)
					if (s.m_Name == name) return s;
				return null;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States)
					if (s.enabled) return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.enabled;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) return;
			List<AnimationState> states = States;
			AnimationState old = Find(newName);
			if (old != null) states.Remove(old);
			states.Add(new AnimationState(this, clip, newName));
			List<AnimationClip> clips = new List<AnimationClip>(m_Animations ?? new AnimationClip[0]);
			if (!clips.Contains(clip)) clips.Add(clip);
			m_Animations = clips.ToArray();
		}

		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }

		// Plays the state; the others (of its layer, or all) stop. A state already playing keeps its time.
		private bool PlayState(AnimationState target, PlayMode mode)
		{
			if (target == null) return false;
			foreach (AnimationState s in States)
			{
				if (s == target) continue;
				if (mode == PlayMode.StopAll || s.m_Layer == target.m_Layer) s.StopAndRewind();
			}
			target.Start();
			return true;
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }

		public bool Play(PlayMode mode)
		{
			if (m_Animation == null) return false;
			return PlayState(this[m_Animation.name], mode);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode) { return PlayState(this[animation], mode); }

		// No blending here: the target plays at once and the others stop.
		public void CrossFade(string animation) { PlayState(this[animation], PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength) { PlayState(this[animation], PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { PlayState(this[animation], mode); }

		public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
		public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = this[animation];
			if (s == null) return;
			s.weight = targetWeight;
			s.Start();
		}

		public void Stop()
		{
			foreach (AnimationState s in States) s.StopAndRewind();
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null) s.StopAndRewind();
		}

		// Nothing to pose.
		public void Sample() { }

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(States).GetEnumerator();
		}
	}
}
