// Stands in for the NGUI UI kit: NGUIText, text alignment and the plain-text helpers labels use (nothing is printed).
using System.Text;
using UnityEngine;

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}

	// Removes the kit's inline symbols: [rrggbb], [rrggbbaa], [-], [b], [i], [u], [s], [sub], [sup], [url=..], [/..].
	public static string StripSymbols(string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			if (text[i] == '[')
			{
				int end = text.IndexOf(']', i + 1);
				if (end > i && IsSymbol(text.Substring(i + 1, end - i - 1)))
				{
					i = end + 1;
					continue;
				}
			}
			sb.Append(text[i]);
			++i;
		}
		return sb.ToString();
	}

	static bool IsSymbol(string s)
	{
		switch (s)
		{
			case "-": case "b": case "i": case "u": case "s": case "c": case "sub": case "sup":
			case "/b": case "/i": case "/u": case "/s": case "/c": case "/sub": case "/sup": case "/url":
				return true;
		}
		if (s.StartsWith("url=")) return true;
		if (s.Length == 6 || s.Length == 8)
		{
			for (int i = 0; i < s.Length; ++i)
			{
				char c = s[i];
				bool hex = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
				if (!hex) return false;
			}
			return true;
		}
		return false;
	}

	// Estimated size of the printed text: every character is about one font size tall; half as wide for
	// ASCII, full width for others; lines wrap at maxWidth when it is positive.
	public static Vector2 EstimateSize(string text, int fontSize, float spacingX, float spacingY, int maxWidth)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		float widest = 0f, lineWidth = 0f;
		int lines = 1;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (c == '\n')
			{
				if (lineWidth > widest) widest = lineWidth;
				lineWidth = 0f;
				++lines;
				continue;
			}
			float cw = (c < 0x80 ? fontSize * 0.5f : fontSize) + spacingX;
			if (maxWidth > 0 && lineWidth + cw > maxWidth && lineWidth > 0f)
			{
				if (lineWidth > widest) widest = lineWidth;
				lineWidth = 0f;
				++lines;
			}
			lineWidth += cw;
		}
		if (lineWidth > widest) widest = lineWidth;
		return new Vector2(Mathf.Ceil(widest), lines * fontSize + (lines - 1) * spacingY);
	}
}
