// Stand-in for UnityEngine.ColorUtility: colours to and from HTML hex strings.
using System.Globalization;

namespace UnityEngine
{
	public class ColorUtility
	{
		public static string ToHtmlStringRGB(Color color)
		{
			Color32 c = color;
			return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
		}

		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}

		// Reads "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" (the '#' may be left out).
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString)) return false;
			string s = htmlString.StartsWith("#") ? htmlString.Substring(1) : htmlString;
			if (s.Length == 3 || s.Length == 4)
			{
				string e = "";
				foreach (char ch in s) e += new string(ch, 2);
				s = e;
			}
			if (s.Length != 6 && s.Length != 8) return false;
			uint v;
			if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return false;
			if (s.Length == 6) v = (v << 8) | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
