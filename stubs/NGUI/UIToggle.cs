// Stands in for the NGUI UI kit: UIToggle, a checkbox or radio button (group) with an onChange list.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	public delegate bool Validate(bool choice);

	// Every enabled toggle.
	public static BetterList<UIToggle> list = new BetterList<UIToggle>();

	// The toggle whose onChange list is running.
	public static UIToggle current;

	// Toggles of the same non-zero group are exclusive.
	public int group = 0;
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool instantTween = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public Validate validator;

	[System.NonSerialized] bool mIsActive = true;
	[System.NonSerialized] bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone || !mStarted) Set(value, true);
		}
	}

	public bool isColliderEnabled
	{
		get
		{
			Collider2D c = GetComponent<Collider2D>();
			return c == null || c.enabled;
		}
	}

	protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }

	protected virtual void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		bool instant = instantTween;
		instantTween = true;
		Set(startsActive, true);
		instantTween = instant;
	}

	protected virtual void OnClick()
	{
		if (enabled && isColliderEnabled && UICamera.currentTouchID != -2) value = !value;
	}

	// Sets the state; switching another toggle of the group off, and running onChange when notify is set.
	public void Set(bool state, bool notify)
	{
		if (validator != null && !validator(state)) return;

		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;

		if (group != 0 && state)
		{
			UIToggle[] all = new UIToggle[list.size];
			for (int i = 0; i < list.size; ++i) all[i] = list[i];
			for (int i = 0; i < all.Length; ++i)
			{
				UIToggle cb = all[i];
				if (cb != this && cb != null && cb.group == group) cb.Set(false, true);
			}
		}

		mIsActive = state;

		if (activeSprite != null)
		{
			if (instantTween || !gameObject.activeInHierarchy) activeSprite.alpha = state ? 1f : 0f;
			else TweenAlpha.Begin(activeSprite.gameObject, 0.15f, state ? 1f : 0f);
		}

		if (notify && current == null)
		{
			UIToggle before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	public void Set(bool state) { Set(state, true); }
}
