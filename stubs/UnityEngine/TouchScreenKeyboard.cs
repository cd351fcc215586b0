// Stand-in for UnityEngine.TouchScreenKeyboard: the on-screen keyboard as state only. The runner (or a
// test) types through text and closes it through done / wasCanceled.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7,
		Social = 8,
		Search = 9,
	}

	public class TouchScreenKeyboard
	{
		// The keyboard most recently opened and still up, if any.
		private static TouchScreenKeyboard s_Current;
		private static bool s_HideInput = false;

		public string m_Text;
		public bool m_Active;
		public bool m_Done;
		public bool m_WasCanceled;
		public TouchScreenKeyboardType m_Type;
		public bool m_Autocorrection;
		public bool m_Multiline;
		public bool m_Secure;
		public bool m_Alert;
		public string m_TextPlaceholder;

		public TouchScreenKeyboard(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			m_Text = text ?? "";
			m_Type = keyboardType;
			m_Autocorrection = autocorrection;
			m_Multiline = multiline;
			m_Secure = secure;
			m_Alert = alert;
			m_TextPlaceholder = textPlaceholder ?? "";
			m_Active = true;
		}

		/// <summary>
		/// Always true here, while Unity reports false on platforms without an on-screen keyboard.
		/// </summary>
		public static bool isSupported { get { return true; } }
		public static bool hideInput { get { return s_HideInput; } set { s_HideInput = value; } }

		// Whether a keyboard is up on the screen.
		public static bool visible { get { return s_Current != null && s_Current.m_Active && !s_Current.m_Done; } }

		/// <summary>
		/// A fixed rectangle of full screen width and 40 percent of its height, where Unity reports
		/// the area the platform keyboard really covers.
		/// </summary>
		public static Rect area { get { return visible ? new Rect(0f, 0f, Screen.width, Screen.height * 0.4f) : new Rect(0f, 0f, 0f, 0f); } }

		// The keyboard opened last (for the runner).
		public static TouchScreenKeyboard current { get { return s_Current; } }

		public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default, true, false, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return Open(text, keyboardType, true, false, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection) { return Open(text, keyboardType, autocorrection, false, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline) { return Open(text, keyboardType, autocorrection, multiline, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) { return Open(text, keyboardType, autocorrection, multiline, secure, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert) { return Open(text, keyboardType, autocorrection, multiline, secure, alert, ""); }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			s_Current = new TouchScreenKeyboard(text, keyboardType, autocorrection, multiline, secure, alert, textPlaceholder);
			return s_Current;
		}

		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

		// Setting false closes the keyboard.
		public bool active
		{
			get { return m_Active; }
			set
			{
				m_Active = value;
				if (value) s_Current = this;
			}
		}

		/// <summary>
		/// Settable here, unlike Unity, where done and wasCanceled are read-only. Setting either
		/// one true also clears active, and setting wasCanceled true also sets done.
		/// </summary>
		public bool done { get { return m_Done; } set { m_Done = value; if (value) m_Active = false; } }
		public bool wasCanceled { get { return m_WasCanceled; } set { m_WasCanceled = value; if (value) { m_Done = true; m_Active = false; } } }
	}
}
