// Stands in for the NGUI UI kit: SpringPosition, moving the object toward a target position with time.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	// The spring whose onFinished is running.
	public static SpringPosition current;

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;
	public bool ignoreTimeScale = false;
	public bool updateScrollView = false;
	public OnFinished onFinished;
	public GameObject eventReceiver;
	public string callWhenFinished;

	[System.NonSerialized] float mThreshold = 0f;

	protected virtual void Start()
	{
		if (updateScrollView) UpdateScrollView();
	}

	protected virtual void Update()
	{
		// This stub always uses the scaled Time.deltaTime and ignores ignoreTimeScale, unlike
		// NGUI, which then steps with real time.
		float delta = Time.deltaTime;
		Vector3 before = worldSpace ? transform.position : transform.localPosition;
		if (mThreshold == 0f) mThreshold = (target - before).sqrMagnitude * 0.00001f;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, delta);

		bool done = mThreshold >= (target - after).sqrMagnitude;
		if (done) after = target;
		if (worldSpace) transform.position = after;
		else transform.localPosition = after;

		if (updateScrollView) UpdateScrollView();

		if (done)
		{
			enabled = false;
			SpringPosition before2 = current;
			current = this;
			if (onFinished != null) onFinished();
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			current = before2;
		}
	}

	void UpdateScrollView()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(transform);
		if (sv != null && sv.panel != null) sv.UpdateScrollbars(true);
	}

	// Gets or adds the spring on the object and starts it toward pos.
	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.mThreshold = 0f;
		if (!sp.enabled) sp.enabled = true;
		return sp;
	}
}
