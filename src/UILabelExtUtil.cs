/// <summary>
/// UILabelExt の補助
/// </summary>
public static class UILabelExtUtil
{
	/// <summary>
	/// タグ付き文字列の設定 ("\n" の文字列は改行になる)
	/// </summary>
	public static void SetTagText(UILabelExt label, string text)
	{
		SetTagText(label, text, true);
	}

	/// <summary>
	/// タグ付き文字列の設定
	/// </summary>
	/// <param name="label">ラベル</param>
	/// <param name="text">文字列</param>
	/// <param name="resetBlink">点滅設定を残さない</param>
	public static void SetTagText(UILabelExt label, string text, bool resetBlink)
	{
		if (label == null) return;
		if (text == null) text = string.Empty;
		label.text = text.Replace("\\n", "\n");
	}
}
