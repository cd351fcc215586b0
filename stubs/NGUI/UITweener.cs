// Stands in for the NGUI UI kit: UITweener, the base of the tweens, driven by Update with Time.deltaTime.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	// The tweener whose onFinished list is running.
	public static UITweener current;

	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		BounceOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	/// <summary>
	/// This stub ignores the flag and always advances on scaled Time.deltaTime; in NGUI a true
	/// value makes the tween use unscaled real time, so it keeps playing with the time scale at
	/// zero.
	/// </summary>
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public bool steeperCurves = false;
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	[System.NonSerialized] bool mStarted = false;
	[System.NonSerialized] float mElapsed = 0f;
	[System.NonSerialized] float mDuration = 0f;
	[System.NonSerialized] float mAmountPerDelta = 1000f;
	[System.NonSerialized] float mFactor = 0f;
	[System.NonSerialized] List<EventDelegate> mTemp = null;

	// Factor change per second (negative when playing in reverse).
	public float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				float sign = mAmountPerDelta < 0f ? -1f : 1f;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * sign;
			}
			return mAmountPerDelta;
		}
	}

	// Position in the tween, 0..1.
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	protected virtual void Reset()
	{
		if (!mStarted)
		{
			SetStartToCurrentValue();
			SetEndToCurrentValue();
		}
	}

	protected virtual void Start() { Update(); }

	protected virtual void Update()
	{
		float delta = Time.deltaTime;

		if (!mStarted)
		{
			mStarted = true;
			mElapsed = 0f;
			delta = 0f;
		}
		else
		{
			mElapsed += delta;
		}

		// Waiting for the delay: only the part of this frame past the delay counts.
		if (mElapsed < delay) return;
		float past = mElapsed - delay;
		if (past < delta) delta = past;

		mFactor += amountPerDelta * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;

			if (current != this)
			{
				UITweener before = current;
				current = this;

				if (onFinished != null)
				{
					// The list is swapped out while it runs, so callbacks may add to it; one-shot entries are dropped.
					mTemp = onFinished;
					onFinished = new List<EventDelegate>();
					EventDelegate.Execute(mTemp);
					for (int i = 0; i < mTemp.Count; ++i)
					{
						EventDelegate ed = mTemp[i];
						if (ed != null && !ed.oneShot) EventDelegate.Add(onFinished, ed, ed.oneShot);
					}
					mTemp = null;
				}

				if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
					eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);

				current = before;
			}
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
	public void SetOnFinished(EventDelegate del) { EventDelegate.Set(onFinished, del); }
	public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }
	public void AddOnFinished(EventDelegate del) { EventDelegate.Add(onFinished, del); }

	protected virtual void OnDisable() { mStarted = false; }

	// Applies the tween at this factor, shaped by the method and the curve.
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);

		if (method == Method.EaseIn)
		{
			val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
			if (steeperCurves) val *= val;
		}
		else if (method == Method.EaseOut)
		{
			val = Mathf.Sin(0.5f * Mathf.PI * val);
			if (steeperCurves)
			{
				val = 1f - val;
				val = 1f - val * val;
			}
		}
		else if (method == Method.EaseInOut)
		{
			const float pi2 = Mathf.PI * 2f;
			val = val - Mathf.Sin(val * pi2) / pi2;
			if (steeperCurves)
			{
				val = val * 2f - 1f;
				float sign = val < 0f ? -1f : 1f;
				val = 1f - Mathf.Abs(val);
				val = 1f - val * val;
				val = sign * val * 0.5f + 0.5f;
			}
		}
		else if (method == Method.BounceIn)
		{
			val = BounceLogic(val);
		}
		else if (method == Method.BounceOut)
		{
			val = 1f - BounceLogic(1f - val);
		}

		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	// Piecewise parabolas of a bouncing ball.
	static float BounceLogic(float val)
	{
		if (val < 0.363636f) val = 7.5685f * val * val;
		else if (val < 0.727272f) { val -= 0.545454f; val = 7.5625f * val * val + 0.75f; }
		else if (val < 0.909090f) { val -= 0.818181f; val = 7.5625f * val * val + 0.9375f; }
		else { val -= 0.9545454f; val = 7.5625f * val * val + 0.984375f; }
		return val;
	}

	public void Play() { Play(true); }
	public void PlayForward() { Play(true); }

	public void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		enabled = true;
		Update();
	}

	// Back to the start of the current direction, applied at once.
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void Toggle()
	{
		if (mFactor > 0f) mAmountPerDelta = -amountPerDelta;
		else mAmountPerDelta = Mathf.Abs(amountPerDelta);
		enabled = true;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	// Gets or adds a tweener of this type on the object, set to play once over the duration.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp != null && comp.tweenGroup != 0)
		{
			comp = null;
			T[] comps = go.GetComponents<T>();
			for (int i = 0; i < comps.Length; ++i)
			{
				if (comps[i] != null && comps[i].tweenGroup == 0)
				{
					comp = comps[i];
					break;
				}
			}
		}
		if (comp == null) comp = go.AddComponent<T>();

		comp.mStarted = false;
		comp.mElapsed = 0f;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		// Entries already in onFinished are kept here, so they run again when the reused tween
		// ends; NGUI's Begin clears that list.
		comp.enabled = true;
		return comp;
	}

	public virtual void SetStartToCurrentValue() { }
	public virtual void SetEndToCurrentValue() { }
}
