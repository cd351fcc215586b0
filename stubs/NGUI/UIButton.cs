// Stands in for the NGUI UI kit: UIButton, running its onClick list when clicked while enabled, and
// swapping the sprite by state.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	// The button whose onClick list is running.
	public static UIButton current;

	public bool dragHighlight = false;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	public bool pixelSnap = false;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] string mNormalSprite;

	[System.NonSerialized] UISprite mSprite;

	// Enabled when the component is and its collider (if it has one) is enabled. Setting it switches the
	// collider and shows the disabled or normal state.
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider2D c = GetComponent<Collider2D>();
			if (c != null) return c.enabled;
			return true;
		}
		set
		{
			if (isEnabled == value) return;
			Collider2D c = GetComponent<Collider2D>();
			if (c != null)
			{
				c.enabled = value;
				SetState(value ? State.Normal : State.Disabled, false);
			}
			else
			{
				enabled = value;
				SetState(value ? State.Normal : State.Disabled, false);
			}
		}
	}

	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();
			if (mSprite != null && !string.IsNullOrEmpty(mNormalSprite) && mNormalSprite == mSprite.spriteName)
			{
				mNormalSprite = value;
				SetSprite(value);
			}
			else
			{
				mNormalSprite = value;
				if (mState == State.Normal) SetSprite(value);
			}
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		mSprite = mWidget as UISprite;
		if (mSprite != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = mSprite.spriteName;
	}

	protected override void OnEnable()
	{
		if (isEnabled)
		{
			if (mInitDone) OnHover(UICamera.IsHighlighted(gameObject));
		}
		else SetState(State.Disabled, true);
	}

	protected override void OnDragOver()
	{
		if (isEnabled && (dragHighlight || (UICamera.currentTouch != null && UICamera.currentTouch.pressed == gameObject)))
			base.OnDragOver();
	}

	protected override void OnDragOut()
	{
		if (isEnabled && (dragHighlight || (UICamera.currentTouch != null && UICamera.currentTouch.pressed == gameObject)))
			base.OnDragOut();
	}

	// Runs the onClick list (UIButton.current is this button meanwhile).
	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onClick);
			}
			finally
			{
				current = null;
			}
		}
	}

	public override void SetState(State state, bool immediate)
	{
		base.SetState(state, immediate);
		if (mSprite == null) return;
		switch (state)
		{
			case State.Normal: SetSprite(mNormalSprite); break;
			case State.Hover: SetSprite(string.IsNullOrEmpty(hoverSprite) ? mNormalSprite : hoverSprite); break;
			case State.Pressed: SetSprite(string.IsNullOrEmpty(pressedSprite) ? mNormalSprite : pressedSprite); break;
			case State.Disabled: SetSprite(string.IsNullOrEmpty(disabledSprite) ? mNormalSprite : disabledSprite); break;
		}
	}

	protected void SetSprite(string sp)
	{
		if (mSprite != null && !string.IsNullOrEmpty(sp) && mSprite.spriteName != sp)
		{
			mSprite.spriteName = sp;
			if (pixelSnap) mSprite.MakePixelPerfect();
		}
	}
}
