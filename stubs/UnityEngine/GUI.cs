// Stand-in for UnityEngine.GUI (immediate-mode GUI): draws nothing; buttons are never pressed, the other
// controls hand back the value they were given.
namespace UnityEngine
{
	public class GUI
	{
		private static Color s_Color = Color.white;
		private static Color s_BackgroundColor = Color.white;
		private static bool s_Enabled = true;
		private static int s_Depth = 0;
		private static GUISkin s_Skin;
		private static Matrix4x4 s_Matrix = Matrix4x4.identity;

		public static Color color { get { return s_Color; } set { s_Color = value; } }
		public static Color backgroundColor { get { return s_BackgroundColor; } set { s_BackgroundColor = value; } }
		public static bool enabled { get { return s_Enabled; } set { s_Enabled = value; } }
		public static int depth { get { return s_Depth; } set { s_Depth = value; } }
		public static Matrix4x4 matrix { get { return s_Matrix; } set { s_Matrix = value; } }
		/// <summary>
		/// Always false, and a set is dropped; in Unity it tells whether a control's input changed
		/// the GUI and can be assigned.
		/// </summary>
		public static bool changed { get { return false; } set { } }

		public static GUISkin skin
		{
			get
			{
				if (s_Skin == null) s_Skin = new GUISkin();
				return s_Skin;
			}
			set { s_Skin = value; }
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, Texture image) { }
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static bool Button(Rect position, string text) { return false; }
		public static bool Button(Rect position, string text, GUIStyle style) { return false; }
		public static bool Button(Rect position, Texture image) { return false; }
		public static bool RepeatButton(Rect position, string text) { return false; }
		public static bool RepeatButton(Rect position, string text, GUIStyle style) { return false; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return value; }
		public static int Toolbar(Rect position, int selected, string[] texts) { return selected; }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
		public static string TextField(Rect position, string text) { return text; }
		public static string TextField(Rect position, string text, int maxLength) { return text; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public class GUIStyleState
	{
		public Color m_TextColor = Color.black;
		public Texture2D m_Background;

		public Color textColor { get { return m_TextColor; } set { m_TextColor = value; } }
		public Texture2D background { get { return m_Background; } set { m_Background = value; } }
	}

	public class GUIStyle
	{
		public string m_Name = "";
		public GUIStyleState m_Normal = new GUIStyleState();
		public GUIStyleState m_Hover = new GUIStyleState();
		public GUIStyleState m_Active = new GUIStyleState();
		public TextAnchor m_Alignment = TextAnchor.UpperLeft;
		public int m_FontSize = 0;
		public FontStyle m_FontStyle = FontStyle.Normal;
		public bool m_WordWrap = false;
		public bool m_RichText = true;
		public float m_FixedWidth = 0f;
		public float m_FixedHeight = 0f;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			m_Name = other.m_Name;
			m_Normal = Copy(other.m_Normal);
			m_Hover = Copy(other.m_Hover);
			m_Active = Copy(other.m_Active);
			m_Alignment = other.m_Alignment;
			m_FontSize = other.m_FontSize;
			m_FontStyle = other.m_FontStyle;
			m_WordWrap = other.m_WordWrap;
			m_RichText = other.m_RichText;
			m_FixedWidth = other.m_FixedWidth;
			m_FixedHeight = other.m_FixedHeight;
		}

		private static GUIStyleState Copy(GUIStyleState s)
		{
			GUIStyleState c = new GUIStyleState();
			if (s != null)
			{
				c.m_TextColor = s.m_TextColor;
				c.m_Background = s.m_Background;
			}
			return c;
		}

		/// <summary>
		/// A new style on each read, where Unity hands back one shared style.
		/// </summary>
		public static GUIStyle none { get { return new GUIStyle(); } }

		public string name { get { return m_Name; } set { m_Name = value; } }
		public GUIStyleState normal { get { return m_Normal; } set { m_Normal = value; } }
		public GUIStyleState hover { get { return m_Hover; } set { m_Hover = value; } }
		public GUIStyleState active { get { return m_Active; } set { m_Active = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

		// Height of one line of text: the font size, or Unity's default font's 13 pixels.
		public float lineHeight { get { return m_FontSize > 0 ? m_FontSize : 13f; } }
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle m_Label = Named("label");
		public GUIStyle m_Button = Named("button");
		public GUIStyle m_Box = Named("box");
		public GUIStyle m_Toggle = Named("toggle");
		public GUIStyle m_TextField = Named("textfield");
		public GUIStyle m_TextArea = Named("textarea");
		public GUIStyle m_Window = Named("window");
		public GUIStyle[] m_CustomStyles = new GUIStyle[0];

		private static GUIStyle Named(string name)
		{
			GUIStyle s = new GUIStyle();
			s.name = name;
			return s;
		}

		public GUIStyle label { get { return m_Label; } set { m_Label = value; } }
		public GUIStyle button { get { return m_Button; } set { m_Button = value; } }
		public GUIStyle box { get { return m_Box; } set { m_Box = value; } }
		public GUIStyle toggle { get { return m_Toggle; } set { m_Toggle = value; } }
		public GUIStyle window { get { return m_Window; } set { m_Window = value; } }

		// The style of that name (case ignored); Unity's error style, a plain one, when there is none.
		public GUIStyle GetStyle(string styleName)
		{
			// Unity also logs a warning when the name is missing; nothing is reported here.
			GUIStyle s = FindStyle(styleName);
			return s ?? new GUIStyle();
		}

		public GUIStyle FindStyle(string styleName)
		{
			if (styleName == null) return null;
			// The skin holds only seven built-in styles, so names of Unity's other built-in
			// styles, such as horizontalslider, are found only when put in m_CustomStyles.
			foreach (GUIStyle s in new GUIStyle[] { m_Label, m_Button, m_Box, m_Toggle, m_TextField, m_TextArea, m_Window })
				if (s != null && string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
			foreach (GUIStyle s in m_CustomStyles)
				if (s != null && string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}
	}
}
