// Stands in for the NGUI UI kit: UILabel, a widget holding text; its printed size is estimated from the text (nothing is drawn).
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Crispness
	{
		Never,
		OnDesktop,
		Always,
	}

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Vector2 mEffectDistance = Vector2.one;
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;
	[SerializeField] bool mUseFloatSpacing = false;
	[SerializeField] bool mApplyGradient = false;
	[SerializeField] Color mGradientTop = Color.white;
	[SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);

	[System.NonSerialized] Vector2 mPrintedSize = Vector2.zero;
	[System.NonSerialized] string mProcessedText;

	public string text
	{
		get { return mText; }
		set
		{
			if (mText == value) return;
			mText = value ?? "";
			ProcessText();
		}
	}

	// The dynamic font the label prints with; kept, nothing is drawn.
	public Font trueTypeFont;

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			value = Mathf.Clamp(value, 0, 256);
			if (mFontSize != value)
			{
				mFontSize = value;
				ProcessText();
			}
		}
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow != value)
			{
				mOverflow = value;
				ProcessText();
			}
		}
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set { if (mAlignment != value) { mAlignment = value; mChanged = true; } }
	}

	// Whether [rrggbb] and the other inline symbols are read as markup.
	public bool supportEncoding
	{
		get { return mEncoding; }
		set { if (mEncoding != value) { mEncoding = value; ProcessText(); } }
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { if (mMaxLineCount != value) { mMaxLineCount = Mathf.Max(value, 0); ProcessText(); } }
	}

	public bool multiLine
	{
		get { return mMaxLineCount != 1; }
		set { maxLineCount = value ? 0 : 1; }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { if (mEffectStyle != value) { mEffectStyle = value; mChanged = true; } }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { if (mEffectColor != value) { mEffectColor = value; mChanged = true; } }
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set { mEffectDistance = value; mChanged = true; }
	}

	public int spacingX
	{
		get { return mSpacingX; }
		set { if (mSpacingX != value) { mSpacingX = value; ProcessText(); } }
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set { if (mSpacingY != value) { mSpacingY = value; ProcessText(); } }
	}

	public bool useFloatSpacing
	{
		get { return mUseFloatSpacing; }
		set { mUseFloatSpacing = value; }
	}

	public bool applyGradient
	{
		get { return mApplyGradient; }
		set { mApplyGradient = value; mChanged = true; }
	}

	public Color gradientTop
	{
		get { return mGradientTop; }
		set { mGradientTop = value; mChanged = true; }
	}

	public Color gradientBottom
	{
		get { return mGradientBottom; }
		set { mGradientBottom = value; mChanged = true; }
	}

	// The text as it would be printed: markup removed when encoding is on, lines limited by maxLineCount.
	public string processedText
	{
		get
		{
			if (mProcessedText == null) ProcessText();
			return mProcessedText;
		}
	}

	// Estimated size of the printed text in pixels.
	public Vector2 printedSize
	{
		get
		{
			if (mProcessedText == null) ProcessText();
			return mPrintedSize;
		}
	}

	public override Vector2 localSize
	{
		get
		{
			if (mProcessedText == null) ProcessText();
			return base.localSize;
		}
	}

	// Recomputes the printed text and size; labels that resize follow the text.
	public void ProcessText()
	{
		mChanged = true;
		string t = mEncoding ? NGUIText.StripSymbols(mText) : mText;
		if (t == null) t = "";

		int wrapWidth = (mOverflow == Overflow.ResizeFreely) ? 0 : mWidth;
		Vector2 size = NGUIText.EstimateSize(t, mFontSize, mSpacingX, mSpacingY, wrapWidth);

		// This stub only caps the estimated height and never lowers mFontSize. NGUI's label, for
		// ShrinkContent, lowers the printed font size until the text fits its rectangle, and it
		// leaves the lines past maxLineCount out of processedText.
		if (mMaxLineCount > 0 && mFontSize > 0)
		{
			float maxH = mMaxLineCount * mFontSize + (mMaxLineCount - 1) * mSpacingY;
			if (size.y > maxH) size.y = maxH;
		}

		mProcessedText = t;
		mPrintedSize = size;

		if (mOverflow == Overflow.ResizeFreely)
		{
			int w = Mathf.Max(Mathf.CeilToInt(size.x), minWidth);
			int h = Mathf.Max(Mathf.CeilToInt(size.y), minHeight);
			if ((w & 1) == 1) ++w;
			if ((h & 1) == 1) ++h;
			if (w != mWidth || h != mHeight)
			{
				mWidth = w;
				mHeight = h;
			}
		}
		else if (mOverflow == Overflow.ResizeHeight)
		{
			int h = Mathf.Max(Mathf.CeilToInt(size.y), minHeight);
			if ((h & 1) == 1) ++h;
			if (h != mHeight) mHeight = h;
		}
	}

	protected override void OnDimensionsChanged()
	{
		if (mOverflow != Overflow.ResizeFreely) ProcessText();
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		ProcessText();
		if (mOverflow == Overflow.ShrinkContent || mOverflow == Overflow.ClampContent)
		{
			int w = Mathf.Max(Mathf.CeilToInt(mPrintedSize.x), minWidth);
			int h = Mathf.Max(Mathf.CeilToInt(mPrintedSize.y), minHeight);
			if ((w & 1) == 1) ++w;
			if ((h & 1) == 1) ++h;
			mWidth = w;
			mHeight = h;
		}
	}

	public override void MarkAsChanged()
	{
		ProcessText();
		base.MarkAsChanged();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (mProcessedText == null) ProcessText();
	}
}
