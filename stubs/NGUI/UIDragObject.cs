// Stands in for the NGUI UI kit: UIDragObject, moving a target transform by the drags its object gets.
// OnPress and OnDrag are overridable (UIDragObjectExt overrides them).
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public Transform target;
	/// <summary>
	/// Never read in this stub, so the target is not kept inside its panel as it is in NGUI.
	/// </summary>
	public bool restrictWithinPanel = false;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public float momentumAmount = 35f;

	[SerializeField] protected Vector3 scale = new Vector3(1f, 1f, 0f);

	[System.NonSerialized] protected Vector3 mMomentum = Vector3.zero;
	[System.NonSerialized] protected bool mPressed = false;
	[System.NonSerialized] protected int mTouchID = 0;
	[System.NonSerialized] protected bool mStarted = false;

	// Axes the target follows (1 moves, 0 stays).
	public Vector3 dragMovement
	{
		get { return scale; }
		set { scale = value; }
	}

	protected virtual void OnEnable()
	{
		mMomentum = Vector3.zero;
	}

	protected virtual void OnDisable()
	{
		mPressed = false;
	}

	protected virtual void OnPress(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy || target == null) return;
		if (pressed)
		{
			if (!mPressed)
			{
				mTouchID = UICamera.currentTouchID;
				mPressed = true;
				mStarted = false;
				mMomentum = Vector3.zero;
				SpringPosition sp = target.GetComponent<SpringPosition>();
				if (sp != null) sp.enabled = false;
			}
		}
		else if (mPressed && mTouchID == UICamera.currentTouchID)
		{
			mPressed = false;
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!mPressed || mTouchID != UICamera.currentTouchID || !enabled || !gameObject.activeInHierarchy || target == null) return;
		if (UICamera.currentTouch != null) UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

		Vector3 offset = ScreenDeltaToTargetParent(delta);
		offset.x *= scale.x;
		offset.y *= scale.y;
		offset.z *= scale.z;
		if (!mStarted) mStarted = true;

		if (dragEffect != DragEffect.None)
			mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
		Move(offset);
	}

	// Moves the target by offset (in its parent's space).
	protected virtual void Move(Vector3 offset)
	{
		target.localPosition += offset;
	}

	/// <summary>
	/// NGUI casts the pointer ray onto a plane through the target to find the move, while this stub
	/// only scales the pixel delta by the root's pixel-size adjustment.
	/// </summary>
	Vector3 ScreenDeltaToTargetParent(Vector2 delta)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(target);
		float adj = root != null ? root.GetPixelSizeAdjustment(Screen.height) : 1f;
		Vector3 d = new Vector3(delta.x * adj, delta.y * adj, 0f);
		Transform p = target.parent;
		if (root == null || p == null) return d;
		Transform r = root.transform;
		return p.InverseTransformPoint(r.TransformPoint(d)) - p.InverseTransformPoint(r.TransformPoint(Vector3.zero));
	}

	// Momentum keeps the target moving a little after release.
	protected virtual void LateUpdate()
	{
		if (target == null) return;
		float delta = Time.deltaTime;
		if (mPressed || dragEffect == DragEffect.None)
		{
			NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
			return;
		}
		if (mMomentum.magnitude > 0.0001f)
		{
			Vector3 offset = NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
			Move(offset);
		}
		else
		{
			mMomentum = Vector3.zero;
		}
	}
}
