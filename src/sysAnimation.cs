/*
 * Plays clips of a Unity legacy Animation while keeping the time itself. SetAnimImpl picks a
 * state, starts it with Play or CrossFade, sets the state speed to 0 and writes the start time.
 * Update(rate) moves m_Time by sysTimerManager.DeltaTime times m_Speed, m_SpeedRate and rate, then
 * writes it back to state.time. Forward play fires the frame events of the current
 * sysAnimationEvent.Param that were passed, plus its end list; reverse play fires none. An event
 * may start another clip, so after each callback the code compares m_Name with the name it started
 * with and stops if they differ.
 */
using UnityEngine;

/// <summary>
/// Plays the clips of a legacy Animation with its own clock: Update advances the time by the
/// game's delta (times a rate, so hit stops and slow motion hold it), fires the animation events
/// passed, and tracks the end of one-shot clips and the loops of looping ones.
/// </summary>
public class sysAnimation
{
	private Animation m_Anim = null;
	private AnimationState m_State = null;
	private string m_Name = string.Empty;
	private sysAnimationEvent m_Event = null;
	/// <summary>
	/// Event data for m_Name, looked up again by SetAnimEvent and by each SetAnimImpl.
	/// </summary>
	private sysAnimationEvent.Param m_EventParam = null;

	private float m_Time = 0f;
	private float m_Speed = 1f;
	/// <summary>
	/// Reset to 1 by each new clip; SetSpeedRate changes it for the clip that is playing.
	/// </summary>
	private float m_SpeedRate = 1f;
	/// <summary>
	/// Seconds of cross-fade; SetAnimFade falls back to a plain Play when this is zero or less.
	/// </summary>
	private float m_FadeTime = 0.3f;
	private WrapMode m_WrapMode = WrapMode.Once;
	private bool m_Play = false;
	private bool m_Reverse = false;
	/// <summary>
	/// Once set, Update does nothing until a new clip starts or Reset is called.
	/// </summary>
	private bool m_End = false;
	/// <summary>
	/// True only after the Update call in which a looping clip wrapped; the next Update clears it.
	/// </summary>
	private bool m_LoopEnd = false;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public sysAnimation()
	{
	}

	public sysAnimation(Animation anim)
	{
		Initialize(anim);
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(Animation anim)
	{
		m_Anim = anim;
		m_State = null;
		m_Name = string.Empty;
		m_Time = 0f;
		m_Play = false;
		m_End = false;
		// Speed, fade time, event data and reverse flag are kept.
		m_LoopEnd = false;
	}

	/// <summary>
	/// 再生できるアニメーションがあるか
	/// </summary>
	public bool isValid
	{
		// Counts as valid with no state as long as a default clip exists, which Play falls back
		// to.
		get { return m_Anim != null && (m_State != null || m_Anim.clip != null); }
	}

	public Animation animation { get { return m_Anim; } }

	/// <summary>
	/// アニメーションイベントを設定
	/// </summary>
	public void SetAnimEvent(sysAnimationEvent animEvent)
	{
		m_Event = animEvent;
		m_EventParam = (m_Event != null) ? m_Event.GetParam(m_Name) : null;
	}

	/// <summary>
	/// 名前からステート取得
	/// </summary>
	public AnimationState GetStateFromName(string name)
	{
		if(m_Anim == null || string.IsNullOrEmpty(name))
		{
			return null;
		}
		return m_Anim[name];
	}

	public bool HasAnim(string name)
	{
		return GetStateFromName(name) != null;
	}

	public float GetAnimLength(string name)
	{
		AnimationState state = GetStateFromName(name);
		return (state != null) ? state.length : 0f;
	}

	/// <summary>
	/// 再生中のステート
	/// </summary>
	public AnimationState GetState()
	{
		return m_State;
	}

	/// <summary>
	/// 再生中のアニメーション名
	/// </summary>
	public string GetAnim()
	{
		return m_Name;
	}

	/// <summary>
	/// 再生開始
	/// </summary>
	public void SetAnim(string name)
	{
		SetAnimImpl(name, false, false);
	}

	/// <summary>
	/// フェードして再生開始
	/// </summary>
	public void SetAnimFade(string name)
	{
		SetAnimImpl(name, false, true);
	}

	/// <summary>
	/// 逆再生開始
	/// </summary>
	public void SetAnimReverse(string name)
	{
		SetAnimImpl(name, true, false);
	}

	private void SetAnimImpl(string name, bool reverse, bool fade)
	{
		AnimationState state = GetStateFromName(name);
		if(state == null)
		{
			// An unknown name leaves the current clip and all state unchanged.
			return;
		}

		m_Name = name;
		m_State = state;
		m_Reverse = reverse;
		m_SpeedRate = 1f;
		m_End = false;
		m_LoopEnd = false;
		m_Play = true;
		m_WrapMode = state.wrapMode;
		if(m_WrapMode == WrapMode.Default)
		{
			// Wrap mode comes from the state, else from the Animation, else Once.
			m_WrapMode = (m_Anim.wrapMode == WrapMode.Default) ? WrapMode.Once : m_Anim.wrapMode;
		}
		// Reverse play starts at the end: a 2 s clip starts at 2.0.
		m_Time = reverse ? state.length : 0f;

		if(fade && m_FadeTime > 0f)
		{
			m_Anim.CrossFade(name, m_FadeTime);
		}
		else
		{
			m_Anim.Play(name);
		}
		// 時間はこちらで進める
		state.speed = 0f;
		state.time = m_Time;

		m_EventParam = (m_Event != null) ? m_Event.GetParam(name) : null;
		// Begin events fire after the clip has started, and one of them may start another clip.
		FireList(m_EventParam != null ? m_EventParam.actions_begin : null);
	}

	/// <summary>
	/// ループ設定
	/// </summary>
	public void SetWrapMode(WrapMode mode)
	{
		m_WrapMode = mode;
		if(m_State != null)
		{
			// The new mode is used by IsLoopMode at the next wrap.
			m_State.wrapMode = mode;
		}
	}

	public void SetFadeTime(float time)
	{
		m_FadeTime = time;
	}

	public void SetSpeed(float speed)
	{
		m_Speed = speed;
	}

	public float GetSpeed()
	{
		return m_Speed;
	}

	/// <summary>
	/// 再生中のアニメーションが maxTime 秒で終わる速度倍率にする
	/// </summary>
	public void SetSpeedRate(float maxTime)
	{
		if(m_State != null && maxTime > 0f && m_State.length > 0f)
		{
			// A 2 s clip with maxTime 0.5 gives a rate of 4. SetAnimImpl resets the rate, so this
			// must be called after the clip is set.
			m_SpeedRate = m_State.length / maxTime;
		}
		else
		{
			m_SpeedRate = 1f;
		}
	}

	/// <summary>
	/// 停止(時間を止める)
	/// </summary>
	public void Stop()
	{
		// state.time is kept, so the pose holds; Play resumes from the same time.
		m_Play = false;
	}

	/// <summary>
	/// 再開(未設定ならデフォルトのクリップを再生)
	/// </summary>
	public void Play()
	{
		if(m_State == null && m_Anim != null && m_Anim.clip != null)
		{
			SetAnim(m_Anim.clip.name);
			return;
		}
		// With no state and no default clip, playback stays stopped.
		m_Play = (m_State != null);
	}

	/// <summary>
	/// 先頭に戻す
	/// </summary>
	public void Reset()
	{
		if(m_State == null)
		{
			return;
		}
		// Neither m_Play nor the begin events are touched.
		m_Time = m_Reverse ? m_State.length : 0f;
		m_State.time = m_Time;
		m_End = false;
		m_LoopEnd = false;
	}

	/// <summary>
	/// 終了したか(ループは終わらない)
	/// </summary>
	public bool IsEnd()
	{
		if(m_State == null)
		{
			// With no clip this reports ended, so code waiting for the end does not hang.
			return true;
		}
		return m_End;
	}

	/// <summary>
	/// ループの切れ目を通過したか(ループでない時は終了)
	/// </summary>
	public bool IsLoopEnd()
	{
		if(m_State == null)
		{
			return true;
		}
		// m_End is set only outside loop mode, so IsEnd never becomes true for a looping clip;
		// IsLoopEnd reports the wrap instead.
		if(IsLoopMode())
		{
			return m_LoopEnd;
		}
		return m_End;
	}

	private bool IsLoopMode()
	{
		return m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong;
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		Update(1f);
	}

	public void Update(float rate)
	{
		// Cleared on every call, even when stopped, so a wrap is reported for one Update only.
		m_LoopEnd = false;
		if(!m_Play || m_State == null || m_End)
		{
			return;
		}

		AnimationState state = m_State;
		string name = m_Name;
		float length = state.length;
		// DeltaTime 0.016 with speed 1, speed rate 2 and rate 1 gives dt 0.032; a rate of 0, as in
		// hit stop, holds the clip.
		float dt = sysTimerManager.DeltaTime * m_Speed * m_SpeedRate * rate;
		// Zero or negative dt returns here, so a negative speed does not play backwards.
		if(dt <= 0f)
		{
			return;
		}

		if(!m_Reverse)
		{
			float prev = m_Time;
			float next = m_Time + dt;
			// A clip of zero length never reaches its end; its time just grows.
			if(length <= 0f || next < length)
			{
				m_Time = next;
				state.time = m_Time;
				FireRange(prev, next, name);
				return;
			}
			// 最後まで到達
			FireRange(prev, length + 0.0001f, name);
			if(m_Name != name) { return; }
			if(IsLoopMode())
			{
				m_LoopEnd = true;
				FireList(m_EventParam != null ? m_EventParam.actions_end : null);
				if(m_Name != name) { return; }
				// With length 1.0, time 0.95 and dt 0.1, next is 1.05 and the new time is 0.05.
				// Firing from just below 0 repeats frame-0 events. A dt spanning several lengths
				// fires each event once.
				m_Time = (next - length) % length;
				state.time = m_Time;
				FireRange(-0.0001f, m_Time, name);
			}
			else
			{
				// Clamped to the last pose; m_End stops further updates.
				m_Time = length;
				state.time = m_Time;
				m_End = true;
				FireList(m_EventParam != null ? m_EventParam.actions_end : null);
			}
		}
		else
		{
			// Reverse play fires no frame events, no begin list and no end list.
			float next = m_Time - dt;
			if(next > 0f)
			{
				m_Time = next;
				state.time = m_Time;
				return;
			}
			if(IsLoopMode() && length > 0f)
			{
				m_LoopEnd = true;
				// C# remainder keeps the sign of the dividend: length 1 and next -0.2 give -0.2,
				// so the time becomes 0.8.
				m_Time = length + (next % length);
			}
			else
			{
				m_Time = 0f;
				m_End = true;
			}
			state.time = m_Time;
		}
	}

	// (from, to] の間のイベントを発生
	private void FireRange(float from, float to, string name)
	{
		if(m_EventParam == null || m_Event == null)
		{
			return;
		}
		// Seconds per frame, despite the variable name.
		float fps = GetFrameTime();
		var list = m_EventParam.actions;
		for(int i = 0; i < list.Count; i++)
		{
			float t = list[i].GetTime(fps);
			// Fires events in (from, to], plus an event at time 0 when from is exactly 0, so
			// frame-0 events fire on the first Update from the start.
			if((from < t || (from == 0f && t == 0f)) && t <= to)
			{
				m_Event.Invoke(list[i]);
				// イベント中に別のアニメーションへ切り替わった
				if(m_Name != name)
				{
					return;
				}
			}
		}
	}

	private void FireList(System.Collections.Generic.List<sysAnimationEvent.Action> list)
	{
		if(list == null || m_Event == null)
		{
			return;
		}
		string name = m_Name;
		for(int i = 0; i < list.Count; i++)
		{
			m_Event.Invoke(list[i]);
			if(m_Name != name)
			{
				return;
			}
		}
	}

	// 1フレームの秒数
	private float GetFrameTime()
	{
		if(m_State != null && m_State.clip != null && m_State.clip.frameRate > 0f)
		{
			return 1f / m_State.clip.frameRate;
		}
		// Falls back to 30 frames per second when the clip gives no rate.
		return 1f / 30f;
	}
}
