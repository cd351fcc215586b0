// Stands in for the NGUI UI kit: SpringPanel, moving a scroll view's panel toward a target with time (the clip
// offset follows).
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	// The spring whose onFinished is running.
	public static SpringPanel current;

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	[System.NonSerialized] UIPanel mPanel;
	[System.NonSerialized] UIScrollView mDrag;

	protected virtual void Start()
	{
		mPanel = GetComponent<UIPanel>();
		mDrag = GetComponent<UIScrollView>();
	}

	protected virtual void Update()
	{
		AdvanceTowardsPosition();
	}

	protected virtual void AdvanceTowardsPosition()
	{
		if (mPanel == null) mPanel = GetComponent<UIPanel>();
		if (mDrag == null) mDrag = GetComponent<UIScrollView>();

		float delta = Time.deltaTime;
		bool done = false;
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, delta);

		if ((after - target).sqrMagnitude < 0.01f)
		{
			after = target;
			enabled = false;
			done = true;
		}
		t.localPosition = after;

		// The content moved by the offset, so the visible area moves the other way.
		Vector3 offset = after - before;
		if (mPanel != null)
		{
			Vector2 co = mPanel.clipOffset;
			co.x -= offset.x;
			co.y -= offset.y;
			mPanel.clipOffset = co;
		}
		if (mDrag != null) mDrag.UpdateScrollbars(false);

		if (done && onFinished != null)
		{
			SpringPanel before2 = current;
			current = this;
			onFinished();
			current = before2;
		}
	}

	// Gets or adds the spring on the panel's object and starts it toward pos.
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
