// Stands in for the NGUI UI kit: UICamera, routing the clicks, presses, drags and hovers the runner delivers
// to an object, sending OnPress/OnClick/OnDrag/OnHover to its components by SendMessage as the kit does.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public enum EventType
	{
		World_3D,
		UI_3D,
		World_2D,
		UI_2D,
	}

	// One pointer: where it is, what it pressed and dragged.
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime = 0f;
		public float clickTime = 0f;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;

		public float deltaTime { get { return touchBegan ? 0f : Time.realtimeSinceStartup - pressTime; } }
	}

	// Every enabled event camera.
	public static BetterList<UICamera> list = new BetterList<UICamera>();

	public static UICamera current = null;
	public static Camera currentCamera = null;
	public static ControlScheme currentScheme = ControlScheme.Touch;
	public static int currentTouchID = -100;
	public static MouseOrTouch currentTouch = null;
	public static Vector2 lastTouchPosition = Vector2.zero;
	public static Vector3 lastWorldPosition = Vector3.zero;
	public static bool inputHasFocus = false;
	public static bool isDragging = false;
	public static GameObject genericEventHandler;

	static GameObject mHover;
	static GameObject mSelected;
	static readonly MouseOrTouch mTouch = new MouseOrTouch();

	public EventType eventType = EventType.UI_2D;
	public bool allowMultiTouch = true;
	public float mouseClickThreshold = 10f;
	public float touchClickThreshold = 40f;

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	// The object the pointer is over.
	public static GameObject hoveredObject
	{
		get { return mHover; }
		set
		{
			if (mHover == value) return;
			GameObject old = mHover;
			mHover = value;
			if (old != null) Notify(old, "OnHover", false);
			if (mHover != null) Notify(mHover, "OnHover", true);
		}
	}

	// The object that has the focus (inputs, toggles...); it gets OnSelect.
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			inputHasFocus = mSelected != null && mSelected.GetComponent<UIInput>() != null;
			if (old != null) Notify(old, "OnSelect", false);
			if (mSelected != null) Notify(mSelected, "OnSelect", true);
		}
	}

	// Whether the object is under the pointer (hovered, or pressed with the pointer still on it).
	public static bool IsHighlighted(GameObject go)
	{
		if (go == null) return false;
		if (mHover == go) return true;
		return mTouch.pressed == go && mTouch.current == go;
	}

	public static bool IsPressed(GameObject go)
	{
		return go != null && mTouch.pressed == go;
	}

	// The event camera that sees the given layer (the first one otherwise).
	public static UICamera FindCameraForLayer(int layer)
	{
		UICamera first = null;
		for (int i = 0; i < list.size; ++i)
		{
			UICamera cam = list[i];
			if (cam == null) continue;
			if (first == null) first = cam;
			Camera c = cam.cachedCamera;
			if (c != null && (c.cullingMask & (1 << (layer & 31))) != 0) return cam;
		}
		return first;
	}

	// Sends the message to every component of the object (no receiver needed), and to the generic handler.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		NGUITools.Notify(go, funcName, obj);
		if (genericEventHandler != null && genericEventHandler != go)
			NGUITools.Notify(genericEventHandler, funcName, obj);
	}

	protected virtual void Awake() { }

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	// ---- Runner API: the input the runner delivers to an object. ----

	// Screen position of an object: its position under the UI root, in screen pixels.
	public static Vector2 GetScreenPosition(GameObject go)
	{
		if (go == null) return lastTouchPosition;
		UIRoot root = NGUITools.FindInParents<UIRoot>(go.transform);
		Vector3 p = root != null ? root.transform.InverseTransformPoint(go.transform.position) : go.transform.position;
		float adj = root != null ? root.GetPixelSizeAdjustment(Screen.height) : 1f;
		if (adj == 0f) adj = 1f;
		return new Vector2(p.x / adj + Screen.width * 0.5f, p.y / adj + Screen.height * 0.5f);
	}

	// Sets the current camera, touch and position for an event on the object.
	static void Begin(GameObject go, Vector2 pos)
	{
		current = FindCameraForLayer(go != null ? go.layer : 0);
		currentCamera = current != null ? current.cachedCamera : null;
		currentTouchID = currentScheme == ControlScheme.Mouse ? -1 : 0;
		currentTouch = mTouch;
		mTouch.lastPos = mTouch.pos;
		mTouch.pos = pos;
		mTouch.delta = mTouch.pos - mTouch.lastPos;
		mTouch.last = mTouch.current;
		mTouch.current = go;
		lastTouchPosition = pos;
		if (go != null) lastWorldPosition = go.transform.position;
	}

	static void End()
	{
		currentTouch = null;
		currentTouchID = -100;
		current = null;
	}

	// Presses (true) or releases (false) the pointer on the object; the release sends OnClick when the
	// object was the one pressed and the pointer did not move too far. Returns false when the object
	// can take no input (inactive, or its colliders disabled).
	public static bool Press(GameObject go, bool pressed)
	{
		return Press(go, pressed, GetScreenPosition(go));
	}

	public static bool Press(GameObject go, bool pressed, Vector2 screenPos)
	{
		if (pressed)
		{
			if (!NGUITools.IsTouchable(go)) return false;
			Begin(go, screenPos);
			mTouch.delta = Vector2.zero;
			mTouch.totalDelta = Vector2.zero;
			mTouch.pressStarted = true;
			mTouch.dragStarted = false;
			mTouch.touchBegan = true;
			mTouch.pressed = go;
			mTouch.dragged = go;
			mTouch.pressedCam = currentCamera;
			mTouch.clickNotification = ClickNotification.Always;
			mTouch.pressTime = Time.realtimeSinceStartup;

			Notify(go, "OnPress", true);
			mTouch.touchBegan = false;

			// The pressed object takes the focus.
			if (mSelected != go) selectedObject = go;
			End();
			return true;
		}

		GameObject pressedGo = mTouch.pressed;
		if (pressedGo == null) return false;
		Begin(go != null ? go : pressedGo, screenPos);
		mTouch.delta = Vector2.zero;

		if (mTouch.dragStarted)
		{
			if (mTouch.current != mTouch.dragged && mTouch.current != null) Notify(mTouch.current, "OnDragOut", mTouch.dragged);
			Notify(mTouch.dragged, "OnDragEnd", null);
		}

		Notify(pressedGo, "OnPress", false);

		if (go == pressedGo && mTouch.clickNotification != ClickNotification.None && NGUITools.GetActive(pressedGo))
		{
			float time = Time.realtimeSinceStartup;
			Notify(pressedGo, "OnClick", null);
			if (mTouch.clickTime + 0.35f > time) Notify(pressedGo, "OnDoubleClick", null);
			mTouch.clickTime = time;
		}
		else if (mTouch.dragStarted && go != null && go != pressedGo)
		{
			Notify(go, "OnDrop", mTouch.dragged);
		}

		mTouch.dragStarted = false;
		mTouch.pressStarted = false;
		mTouch.pressed = null;
		mTouch.dragged = null;
		isDragging = false;
		End();
		return true;
	}

	// Press and release on the object: OnPress(true), OnPress(false), OnClick.
	public static bool Click(GameObject go)
	{
		if (!Press(go, true)) return false;
		return Press(go, false);
	}

	// Moves the pressed pointer by delta (screen pixels) over the object: the first move sends OnDragStart,
	// each move OnDrag(delta). Without a press, the object is pressed first. Moving farther than the
	// click threshold cancels the click of the release.
	public static bool Drag(GameObject go, Vector2 delta)
	{
		if (mTouch.pressed == null && !Press(go, true)) return false;
		GameObject dragged = mTouch.dragged != null ? mTouch.dragged : mTouch.pressed;
		Begin(go != null ? go : dragged, mTouch.pos + delta);
		mTouch.delta = delta;
		mTouch.totalDelta += delta;

		isDragging = true;
		if (!mTouch.dragStarted)
		{
			mTouch.dragStarted = true;
			Notify(dragged, "OnDragStart", null);
		}
		else if (mTouch.last != mTouch.current)
		{
			if (mTouch.last != null) Notify(mTouch.last, "OnDragOut", dragged);
			if (mTouch.current != null) Notify(mTouch.current, "OnDragOver", dragged);
		}
		Notify(dragged, "OnDrag", delta);
		isDragging = false;

		float threshold = currentScheme == ControlScheme.Mouse ? 10f : 40f;
		if (current != null) threshold = currentScheme == ControlScheme.Mouse ? current.mouseClickThreshold : current.touchClickThreshold;
		if (mTouch.totalDelta.sqrMagnitude > threshold * threshold) mTouch.clickNotification = ClickNotification.None;
		End();
		return true;
	}

	// Press on the object, drag by delta in the given number of steps, release on it.
	public static bool Swipe(GameObject go, Vector2 delta, int steps)
	{
		if (!Press(go, true)) return false;
		if (steps < 1) steps = 1;
		Vector2 step = delta * (1f / steps);
		for (int i = 0; i < steps; ++i) Drag(go, step);
		return Press(go, false);
	}

	// Pointer enters (true) or leaves (false) the object: OnHover.
	public static bool Hover(GameObject go, bool over)
	{
		if (over)
		{
			if (!NGUITools.GetActive(go)) return false;
			Begin(go, GetScreenPosition(go));
			hoveredObject = go;
		}
		else
		{
			if (mHover != go) return false;
			Begin(go, mTouch.pos);
			hoveredObject = null;
		}
		End();
		return true;
	}

	// Gives the object the focus: OnSelect.
	public static void Select(GameObject go)
	{
		selectedObject = go;
	}
}
