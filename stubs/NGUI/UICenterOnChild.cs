// Stands in for the NGUI UI kit: UICenterOnChild, springing the scroll view so the child nearest the view's centre
// (or a chosen one) sits in the centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	[System.NonSerialized] UIScrollView mScrollView;
	[System.NonSerialized] GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	// Finds the scroll view (for the drag end); centring waits until the view asks for it or a drag ends.
	protected virtual void Start() { FindScrollView(); }

	protected virtual void OnEnable()
	{
		if (mScrollView != null)
		{
			mScrollView.centerOnChild = this;
			Recenter();
		}
	}

	protected virtual void OnDisable()
	{
		if (mScrollView != null && mScrollView.centerOnChild == this) mScrollView.centerOnChild = null;
	}

	void OnDragFinished()
	{
		if (enabled) Recenter();
	}

	bool FindScrollView()
	{
		if (mScrollView != null) return true;
		mScrollView = NGUITools.FindInParents<UIScrollView>(transform);
		if (mScrollView == null) return false;
		mScrollView.centerOnChild = this;
		mScrollView.onDragFinished += OnDragFinished;
		return true;
	}

	Vector3 PanelCenter()
	{
		Vector3[] corners = mScrollView.panel.worldCorners;
		return (corners[2] + corners[0]) * 0.5f;
	}

	// Centres the child closest to the view's centre (momentum taken into account).
	public void Recenter()
	{
		if (!FindScrollView() || mScrollView.panel == null) return;
		Transform trans = transform;
		if (trans.childCount == 0) return;

		Vector3 panelCenter = PanelCenter();
		Vector3 picking = panelCenter - mScrollView.currentMomentum * (mScrollView.momentumAmount * 0.1f);
		mScrollView.currentMomentum = Vector3.zero;

		float best = float.MaxValue;
		Transform closest = null;
		for (int i = 0; i < trans.childCount; ++i)
		{
			Transform t = trans.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float d = (t.position - picking).sqrMagnitude;
			if (d < best)
			{
				best = d;
				closest = t;
			}
		}
		CenterOn(closest, panelCenter);
	}

	void CenterOn(Transform target, Vector3 panelCenter)
	{
		if (target != null && mScrollView != null && mScrollView.panel != null)
		{
			Transform panelTrans = mScrollView.panel.cachedTransform;
			mCenteredObject = target.gameObject;

			Vector3 localOffset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint(panelCenter);
			if (!mScrollView.canMoveHorizontally) localOffset.x = 0f;
			if (!mScrollView.canMoveVertically) localOffset.y = 0f;
			localOffset.z = 0f;

			SpringPanel.Begin(mScrollView.panel.cachedGameObject, panelTrans.localPosition - localOffset, springStrength).onFinished = onFinished;
		}
		else mCenteredObject = null;

		if (onCenter != null) onCenter(mCenteredObject);
	}

	// Centres on the given child.
	public void CenterOn(Transform target)
	{
		if (!FindScrollView() || mScrollView.panel == null) return;
		CenterOn(target, PanelCenter());
	}
}
