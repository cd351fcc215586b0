// Stands in for the NGUI UI kit: UIButtonColor, colouring the target widget by state (normal, hover, pressed, disabled).
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[System.NonSerialized] protected Color mStartingColor;
	[System.NonSerialized] protected Color mDefaultColor;
	[System.NonSerialized] protected bool mInitDone = false;
	[System.NonSerialized] protected UIWidget mWidget;
	[System.NonSerialized] protected State mState = State.Normal;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	// Colour of the normal state (the target widget's colour when the button started).
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			State st = mState;
			mState = State.Disabled;
			SetState(st, false);
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void Start()
	{
		if (!mInitDone) OnInit();
		if (!isEnabled) SetState(State.Disabled, true);
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
		if (mWidget != null)
		{
			mDefaultColor = mWidget.color;
			mStartingColor = mDefaultColor;
		}
		else
		{
			// A target without a widget gets white here, while NGUI first tries a renderer's
			// material colour or a light's colour before giving up on the target.
			mDefaultColor = Color.white;
			mStartingColor = mDefaultColor;
		}
	}

	protected virtual void OnEnable()
	{
		if (mInitDone) OnHover(UICamera.IsHighlighted(gameObject));
		if (UICamera.currentTouch != null && UICamera.currentTouch.pressed == gameObject) OnPress(true);
	}

	protected virtual void OnDisable()
	{
		if (mInitDone && tweenTarget != null)
		{
			SetState(State.Normal, true);
			TweenColor tc = tweenTarget.GetComponent<TweenColor>();
			if (tc != null)
			{
				tc.value = mDefaultColor;
				tc.enabled = false;
			}
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		if (tweenTarget != null) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled || UICamera.currentTouch == null) return;
		if (!mInitDone) OnInit();
		if (tweenTarget == null) return;
		if (isPressed) SetState(State.Pressed, false);
		else if (UICamera.currentTouch.current == gameObject && UICamera.hoveredObject == gameObject) SetState(State.Hover, false);
		else SetState(State.Normal, false);
	}

	protected virtual void OnDragOver()
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		if (tweenTarget != null) SetState(State.Pressed, false);
	}

	protected virtual void OnDragOut()
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		if (tweenTarget != null) SetState(State.Normal, false);
	}

	protected virtual void OnSelect(bool isSelected)
	{
		if (isEnabled && tweenTarget != null && UICamera.currentScheme == UICamera.ControlScheme.Controller) OnHover(isSelected);
	}

	// Changes the state and fades (or sets at once) the target's colour.
	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone)
		{
			mInitDone = true;
			OnInit();
		}
		if (mState != state)
		{
			mState = state;
			UpdateColor(instant);
		}
	}

	public void UpdateColor(bool instant)
	{
		if (tweenTarget == null) return;
		Color c;
		switch (mState)
		{
			case State.Hover: c = hover; break;
			case State.Pressed: c = pressed; break;
			case State.Disabled: c = disabledColor; break;
			default: c = mDefaultColor; break;
		}

		TweenColor tc = TweenColor.Begin(tweenTarget, instant ? 0f : duration, c);
		if (tc != null && instant)
		{
			tc.value = tc.to;
			tc.enabled = false;
		}
	}
}
