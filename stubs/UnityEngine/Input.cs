// Stand-in for UnityEngine.Input and Touch: mouse, touches and keys fed by the runner through EngineHost, read by the game each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
		Menu = 319,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public sealed class Input
	{
		static Vector3 s_MousePosition;
		static readonly bool[] s_Mouse = new bool[3];
		static readonly bool[] s_MousePrev = new bool[3];
		static readonly bool[] s_MouseFrame = new bool[3];
		static readonly bool[] s_MouseFramePrev = new bool[3];
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysFrame = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysPrev = new HashSet<KeyCode>();
		static readonly List<Touch> s_Pending = new List<Touch>();
		static readonly Dictionary<int, Vector2> s_LastTouchPos = new Dictionary<int, Vector2>();
		static Touch[] s_Touches = new Touch[0];

		// ---- fed by EngineHost ----

		internal static void SetMouse(float x, float y, bool pressed)
		{
			s_MousePosition = new Vector3(x, y, 0f);
			s_Mouse[0] = pressed;
		}

		internal static void SetMouseButton(int button, bool pressed) { s_Mouse[button] = pressed; }
		internal static void SetKey(KeyCode key, bool pressed) { if( pressed ) s_Keys.Add(key); else s_Keys.Remove(key); }

		internal static void AddTouch(int fingerId, float x, float y, TouchPhase phase)
		{
			Vector2 pos = new Vector2(x, y);
			Vector2 last;
			Touch t = new Touch();
			t.fingerId = fingerId;
			t.position = pos;
			t.rawPosition = pos;
			t.deltaPosition = s_LastTouchPos.TryGetValue(fingerId, out last) && phase != TouchPhase.Began ? pos - last : Vector2.zero;
			t.deltaTime = Time.unscaledDeltaTime;
			// Every touch reports one tap here, unlike Unity, which counts repeated taps.
			t.tapCount = 1;
			t.phase = phase;
			if( phase == TouchPhase.Ended || phase == TouchPhase.Canceled ) s_LastTouchPos.Remove(fingerId);
			else s_LastTouchPos[fingerId] = pos;
			s_Pending.Add(t);
		}

		internal static void BeginFrame()
		{
			for( int i = 0; i < 3; i++ )
			{
				s_MouseFramePrev[i] = s_MouseFrame[i];
				s_MouseFrame[i] = s_Mouse[i];
			}
			s_KeysPrev.Clear();
			s_KeysPrev.UnionWith(s_KeysFrame);
			s_KeysFrame.Clear();
			s_KeysFrame.UnionWith(s_Keys);
			s_Touches = s_Pending.ToArray();
			s_Pending.Clear();
		}

		internal static void EndFrame() { }

		// ---- read by the game ----

		public static Vector3 mousePosition { get { return s_MousePosition; } }
		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		/// <summary>
		/// Always zero here, unlike Unity, which reads the device's accelerometer.
		/// </summary>
		public static Vector3 acceleration { get { return Vector3.zero; } }

		public static bool GetMouseButton(int button) { return s_MouseFrame[button]; }
		public static bool GetMouseButtonDown(int button) { return s_MouseFrame[button] && !s_MouseFramePrev[button]; }
		public static bool GetMouseButtonUp(int button) { return !s_MouseFrame[button] && s_MouseFramePrev[button]; }

		public static bool GetKey(KeyCode key) { return s_KeysFrame.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_KeysFrame.Contains(key) && !s_KeysPrev.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_KeysFrame.Contains(key) && s_KeysPrev.Contains(key); }
		/// <summary>
		/// These string overloads match names against KeyCode members, and an unknown name gives
		/// false, unlike Unity, which uses its own key names and throws ArgumentException for an
		/// unknown one.
		/// </summary>
		public static bool GetKey(string name) { KeyCode k; return System.Enum.TryParse(name, true, out k) && GetKey(k); }
		public static bool GetKeyDown(string name) { KeyCode k; return System.Enum.TryParse(name, true, out k) && GetKeyDown(k); }
		public static bool GetKeyUp(string name) { KeyCode k; return System.Enum.TryParse(name, true, out k) && GetKeyUp(k); }
		/// <summary>
		/// Always 0 here, unlike Unity, which reads the axis set up in the Input Manager.
		/// </summary>
		public static float GetAxis(string axisName) { return 0f; }
		/// <summary>
		/// Always false here, unlike Unity, which reads the virtual button set up in the Input
		/// Manager.
		/// </summary>
		public static bool GetButton(string buttonName) { return false; }
	}
}
