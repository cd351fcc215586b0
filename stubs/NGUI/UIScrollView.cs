// Stands in for the NGUI UI kit: UIScrollView, moving a clipped panel's content by drag, momentum, springs and
// drag amounts, kept within its bounds.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public enum ShowCondition
	{
		Always,
		OnlyIfNeeded,
		WhenDragging,
	}

	public delegate void OnDragNotification();

	// Every enabled scroll view.
	public static BetterList<UIScrollView> list = new BetterList<UIScrollView>();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public bool disableDragIfFits = false;
	public bool smoothDragStart = true;
	public bool iOSDragEmulation = true;
	public float scrollWheelFactor = 0.25f;
	public float momentumAmount = 35f;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onMomentumMove;
	public OnDragNotification onStoppedMoving;

	[System.NonSerialized] public UICenterOnChild centerOnChild = null;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected UIPanel mPanel;
	[System.NonSerialized] protected bool mPressed = false;
	[System.NonSerialized] protected Vector3 mMomentum = Vector3.zero;
	[System.NonSerialized] protected float mScroll = 0f;
	[System.NonSerialized] protected Bounds mBounds;
	[System.NonSerialized] protected bool mCalculatedBounds = false;
	[System.NonSerialized] protected bool mShouldMove = false;
	[System.NonSerialized] protected bool mIgnoreCallbacks = false;
	[System.NonSerialized] protected int mDragID = -10;
	/// <summary>
	/// This offset is recorded but never read in this stub; NGUI's UIScrollView shifts the touch
	/// position by it, so with smoothDragStart the content does not jump by the distance the
	/// pointer moved before the drag began.
	/// </summary>
	[System.NonSerialized] protected Vector2 mDragStartOffset = Vector2.zero;
	[System.NonSerialized] protected bool mDragStarted = false;
	[System.NonSerialized] bool mStarted = false;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool isDragging { get { return mPressed && mDragStarted; } }

	// Bounds of the content's widgets in the scroll view's local space.
	public virtual Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				if (mTrans == null) mTrans = transform;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
			}
			return mBounds;
		}
	}

	public bool canMoveHorizontally
	{
		get
		{
			return movement == Movement.Horizontal || movement == Movement.Unrestricted ||
				(movement == Movement.Custom && customMovement.x != 0f);
		}
	}

	public bool canMoveVertically
	{
		get
		{
			return movement == Movement.Vertical || movement == Movement.Unrestricted ||
				(movement == Movement.Custom && customMovement.y != 0f);
		}
	}

	// The content is wider than the view.
	public virtual bool shouldMoveHorizontally
	{
		get
		{
			float size = bounds.size.x;
			if (panel.clipping == UIDrawCall.Clipping.SoftClip) size += mPanel.clipSoftness.x * 2f;
			return Mathf.RoundToInt(size - mPanel.width) > 0;
		}
	}

	public virtual bool shouldMoveVertically
	{
		get
		{
			float size = bounds.size.y;
			if (panel.clipping == UIDrawCall.Clipping.SoftClip) size += mPanel.clipSoftness.y * 2f;
			return Mathf.RoundToInt(size - mPanel.height) > 0;
		}
	}

	// Whether the content may move: always, unless dragging is disabled when it fits.
	protected virtual bool shouldMove
	{
		get
		{
			if (!disableDragIfFits) return true;
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			Vector4 clip = mPanel.finalClipRegion;
			Bounds b = bounds;
			float hx = (clip.z == 0f) ? Screen.width : clip.z * 0.5f;
			float hy = (clip.w == 0f) ? Screen.height : clip.w * 0.5f;
			if (canMoveHorizontally && (b.min.x < clip.x - hx || b.max.x > clip.x + hx)) return true;
			if (canMoveVertically && (b.min.y < clip.y - hy || b.max.y > clip.y + hy)) return true;
			return false;
		}
	}

	public Vector3 currentMomentum
	{
		get { return mMomentum; }
		set { mMomentum = value; mShouldMove = true; }
	}

	protected virtual void Awake()
	{
		mTrans = transform;
		mPanel = GetComponent<UIPanel>();
		if (mPanel != null && mPanel.clipping == UIDrawCall.Clipping.None) mPanel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
	}

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
		if (mStarted) UpdateScrollbars(true);
	}

	protected virtual void Start()
	{
		mStarted = true;
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
		UpdateScrollbars(true);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }

	// Brings the content back inside the view: at once, or by a spring with MomentumAndSpring.
	public virtual bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		if (panel == null) return false;
		if (mTrans == null) mTrans = transform;
		Bounds b = bounds;
		Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);
		if (!horizontal) constraint.x = 0f;
		if (!vertical) constraint.y = 0f;

		if (constraint.sqrMagnitude > 0.1f)
		{
			if (!instant && dragEffect == DragEffect.MomentumAndSpring)
			{
				Vector3 pos = mTrans.localPosition + constraint;
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
				SpringPanel.Begin(mPanel.gameObject, pos, 13f).strength = 8f;
			}
			else
			{
				MoveRelative(constraint);
				if (Mathf.Abs(constraint.x) > 0.01f) mMomentum.x = 0f;
				if (Mathf.Abs(constraint.y) > 0.01f) mMomentum.y = 0f;
				if (Mathf.Abs(constraint.z) > 0.01f) mMomentum.z = 0f;
				mScroll = 0f;
			}
			return true;
		}
		return false;
	}

	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	public void UpdateScrollbars() { UpdateScrollbars(true); }

	// Sets the scroll bars from how far the content overhangs the view.
	public virtual void UpdateScrollbars(bool recalculateBounds)
	{
		if (panel == null) return;
		if (horizontalScrollBar != null || verticalScrollBar != null)
		{
			if (recalculateBounds)
			{
				mCalculatedBounds = false;
				mShouldMove = shouldMove;
			}

			Bounds b = bounds;
			Vector2 bmin = b.min;
			Vector2 bmax = b.max;
			Vector4 clip = mPanel.finalClipRegion;

			if (horizontalScrollBar != null && bmax.x > bmin.x)
			{
				float half = HalfViewSize(clip.z, mPanel.clipSoftness.x);
				float contentSize = bmax.x - bmin.x;
				float below = (clip.x - half) - bmin.x;
				float above = bmax.x - (clip.x + half);
				UpdateScrollbars(horizontalScrollBar, below, above, contentSize, half * 2f, false);
			}

			if (verticalScrollBar != null && bmax.y > bmin.y)
			{
				float half = HalfViewSize(clip.w, mPanel.clipSoftness.y);
				float contentSize = bmax.y - bmin.y;
				float below = (clip.y - half) - bmin.y;
				float above = bmax.y - (clip.y + half);
				UpdateScrollbars(verticalScrollBar, below, above, contentSize, half * 2f, true);
			}
		}
		else if (recalculateBounds)
		{
			mCalculatedBounds = false;
		}
	}

	float HalfViewSize(float size, float softness)
	{
		int even = Mathf.RoundToInt(size);
		if ((even & 1) != 0) even -= 1;
		float half = Mathf.Round(even * 0.5f);
		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) half -= softness;
		return half;
	}

	// contentMin/contentMax: how far the content passes the view on each side.
	protected void UpdateScrollbars(UIProgressBar slider, float contentMin, float contentMax, float contentSize, float viewSize, bool inverted)
	{
		if (slider == null) return;
		mIgnoreCallbacks = true;

		float lo, hi;
		if (viewSize < contentSize)
		{
			lo = Mathf.Clamp01(contentMin / contentSize);
			hi = Mathf.Clamp01(contentMax / contentSize);
		}
		else
		{
			lo = Mathf.Clamp01(-contentMin / contentSize);
			hi = Mathf.Clamp01(-contentMax / contentSize);
		}
		float padding = lo + hi;
		float v;
		if (inverted) v = padding > 0.001f ? 1f - lo / padding : 0f;
		else v = padding > 0.001f ? lo / padding : 1f;
		slider.value = v;

		UIScrollBar sb = slider as UIScrollBar;
		if (sb != null)
		{
			if (viewSize >= contentSize && contentSize > 0f)
			{
				lo = Mathf.Clamp01(lo / contentSize);
				hi = Mathf.Clamp01(hi / contentSize);
				padding = lo + hi;
			}
			sb.barSize = 1f - padding;
		}
		mIgnoreCallbacks = false;
	}

	// x: 0 left .. 1 right, y: 0 top .. 1 bottom.
	public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (mPanel == null) mPanel = GetComponent<UIPanel>();
		if (mTrans == null) mTrans = transform;
		DisableSpring();

		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 clip = mPanel.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;

		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= mPanel.clipSoftness.x;
			right += mPanel.clipSoftness.x;
			bottom -= mPanel.clipSoftness.y;
			top += mPanel.clipSoftness.y;
		}

		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);

		if (!updateScrollbars)
		{
			Vector3 pos = mTrans.localPosition;
			if (canMoveHorizontally) pos.x += clip.x - ox;
			if (canMoveVertically) pos.y += clip.y - oy;
			mTrans.localPosition = pos;
		}

		if (canMoveHorizontally) clip.x = ox;
		if (canMoveVertically) clip.y = oy;

		Vector4 cr = mPanel.baseClipRegion;
		mPanel.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);

		if (updateScrollbars) UpdateScrollbars(mDragID == -10);
	}

	// Puts the content back at its start (the content pivot's corner).
	public void ResetPosition()
	{
		if (!gameObject.activeInHierarchy || !enabled) return;
		mCalculatedBounds = false;
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y, false);
		SetDragAmount(pv.x, 1f - pv.y, true);
	}

	public void OnScrollBar()
	{
		if (mIgnoreCallbacks) return;
		mIgnoreCallbacks = true;
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
		mIgnoreCallbacks = false;
	}

	// Moves the content by relative (in the parent's space); the clip offset follows.
	public virtual void MoveRelative(Vector3 relative)
	{
		if (mTrans == null) mTrans = transform;
		mTrans.localPosition += relative;
		Vector2 co = panel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		mPanel.clipOffset = co;
		UpdateScrollbars(false);
	}

	// Pointer pressed (true) or released (false) on the content.
	public void Press(bool pressed)
	{
		if (smoothDragStart && pressed)
		{
			mDragStarted = false;
			mDragStartOffset = Vector2.zero;
		}

		if (!enabled || !gameObject.activeInHierarchy) return;
		if (mTrans == null) mTrans = transform;
		if (!pressed && mDragID == UICamera.currentTouchID) mDragID = -10;

		mCalculatedBounds = false;
		mShouldMove = shouldMove;
		if (!mShouldMove) return;
		mPressed = pressed;

		if (pressed)
		{
			mMomentum = Vector3.zero;
			mScroll = 0f;
			DisableSpring();

			Vector2 co = panel.clipOffset;
			co.x = Mathf.Round(co.x);
			co.y = Mathf.Round(co.y);
			mPanel.clipOffset = co;

			Vector3 v = mTrans.localPosition;
			v.x = Mathf.Round(v.x);
			v.y = Mathf.Round(v.y);
			mTrans.localPosition = v;

			if (!smoothDragStart)
			{
				mDragStarted = true;
				mDragStartOffset = Vector2.zero;
				if (onDragStarted != null) onDragStarted();
			}
		}
		else
		{
			if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None)
				RestrictWithinBounds(dragEffect == DragEffect.None, canMoveHorizontally, canMoveVertically);
			if (mDragStarted && onDragFinished != null) onDragFinished();
			if (!mShouldMove && onStoppedMoving != null) onStoppedMoving();
		}
	}

	// Moves the content by the current touch's delta (screen pixels turned into the parent's space).
	public void Drag()
	{
		if (!enabled || !gameObject.activeInHierarchy || !mShouldMove) return;
		UICamera.MouseOrTouch touch = UICamera.currentTouch;
		if (touch == null) return;
		if (mTrans == null) mTrans = transform;
		if (mDragID == -10) mDragID = UICamera.currentTouchID;
		touch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

		if (smoothDragStart && !mDragStarted)
		{
			mDragStarted = true;
			mDragStartOffset = touch.totalDelta;
			if (onDragStarted != null) onDragStarted();
		}

		// The delta is scaled by the root's pixel-size adjustment and carried from root space into
		// the parent's space; NGUI's UIScrollView instead casts the touch ray onto a plane set at
		// press time, so camera perspective and the view's rotation shape the offset there but not
		// here.
		Vector3 offset = ScreenDeltaToParent(touch.delta);
		if (movement == Movement.Horizontal) offset = new Vector3(offset.x, 0f, 0f);
		else if (movement == Movement.Vertical) offset = new Vector3(0f, offset.y, 0f);
		else if (movement == Movement.Custom) offset = new Vector3(offset.x * customMovement.x, offset.y * customMovement.y, 0f);
		else offset.z = 0f;

		// Past the edge, the content follows the finger at half speed.
		if (iOSDragEmulation && dragEffect == DragEffect.MomentumAndSpring && restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None)
		{
			Bounds b = bounds;
			if (mPanel.CalculateConstrainOffset(b.min, b.max).magnitude > 1f) offset *= 0.5f;
		}

		mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
		MoveRelative(offset);

		if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None && dragEffect != DragEffect.MomentumAndSpring)
			RestrictWithinBounds(true, canMoveHorizontally, canMoveVertically);
	}

	// A screen-pixel delta in the scroll view's parent space.
	Vector3 ScreenDeltaToParent(Vector2 delta)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(mTrans);
		float adj = root != null ? root.GetPixelSizeAdjustment(Screen.height) : 1f;
		Vector3 d = new Vector3(delta.x * adj, delta.y * adj, 0f);
		Transform p = mTrans.parent;
		if (root == null || p == null) return d;
		Transform r = root.transform;
		Vector3 a = p.InverseTransformPoint(r.TransformPoint(d));
		Vector3 o = p.InverseTransformPoint(r.TransformPoint(Vector3.zero));
		return a - o;
	}

	public void Scroll(float delta)
	{
		if (!enabled || !gameObject.activeInHierarchy || scrollWheelFactor == 0f) return;
		DisableSpring();
		mShouldMove |= shouldMove;
		if ((mScroll < 0f) != (delta < 0f)) mScroll = 0f;
		mScroll += delta * scrollWheelFactor;
	}

	protected virtual void LateUpdate()
	{
		// Scaled Time.deltaTime drives momentum and wheel scrolling here, so a time scale of zero
		// freezes them; NGUI's UIScrollView uses unscaled real time instead.
		float delta = Time.deltaTime;
		if (mTrans == null) mTrans = transform;

		if (mShouldMove && !mPressed)
		{
			if (movement == Movement.Horizontal) mMomentum.x -= mScroll * 0.05f;
			else if (movement == Movement.Vertical) mMomentum.y -= mScroll * 0.05f;
			else if (movement == Movement.Unrestricted) { mMomentum.x -= mScroll * 0.05f; mMomentum.y -= mScroll * 0.05f; }
			else { mMomentum.x -= mScroll * 0.05f * customMovement.x; mMomentum.y -= mScroll * 0.05f * customMovement.y; }
			mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);

			if (mMomentum.magnitude > 0.0001f)
			{
				Vector3 offset = NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
				MoveRelative(offset);

				if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None)
				{
					if (centerOnChild == null || !centerOnChild.enabled)
						RestrictWithinBounds(false, canMoveHorizontally, canMoveVertically);
				}
				if (onMomentumMove != null) onMomentumMove();
			}
			else
			{
				mScroll = 0f;
				mMomentum = Vector3.zero;
				SpringPanel sp = GetComponent<SpringPanel>();
				if (sp != null && sp.enabled) return;
				mShouldMove = false;
				if (onStoppedMoving != null) onStoppedMoving();
			}
		}
		else
		{
			mScroll = 0f;
			NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
		}
	}
}
