// Stands in for the NGUI UI kit: UIBasicSprite, the shared state of sprites and textures (type, fill, flip).
using UnityEngine;

/// <summary>
/// Unlike NGUI, which scales the border by the sprite's pixel size and rounds an odd sum up to
/// even, this stub adds the raw border and only keeps the result at least 2.
/// </summary>
public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	public enum FillDirection
	{
		Horizontal,
		Vertical,
		Radial90,
		Radial180,
		Radial360,
	}

	public enum AdvancedType
	{
		Invisible,
		Sliced,
		Tiled,
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
	[SerializeField] protected float mFillAmount = 1f;
	[SerializeField] protected bool mInvert = false;
	[SerializeField] protected Flip mFlip = Flip.Nothing;

	public virtual Type type
	{
		get { return mType; }
		set { if (mType != value) { mType = value; MarkAsChanged(); } }
	}

	public Flip flip
	{
		get { return mFlip; }
		set { if (mFlip != value) { mFlip = value; MarkAsChanged(); } }
	}

	public FillDirection fillDirection
	{
		get { return mFillDirection; }
		set { if (mFillDirection != value) { mFillDirection = value; mChanged = true; } }
	}

	// Filled part, 0..1.
	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mFillAmount != val)
			{
				mFillAmount = val;
				mChanged = true;
			}
		}
	}

	public bool invert
	{
		get { return mInvert; }
		set { if (mInvert != value) { mInvert = value; mChanged = true; } }
	}

	// Border of the content in pixels (x left, y bottom, z right, w top).
	public virtual Vector4 border { get { return Vector4.zero; } set { } }

	public override int minWidth
	{
		get
		{
			if (mType == Type.Sliced || mType == Type.Advanced)
			{
				Vector4 b = border;
				int w = Mathf.RoundToInt(b.x + b.z);
				return Mathf.Max(w, 2);
			}
			return base.minWidth;
		}
	}

	public override int minHeight
	{
		get
		{
			if (mType == Type.Sliced || mType == Type.Advanced)
			{
				Vector4 b = border;
				int h = Mathf.RoundToInt(b.y + b.w);
				return Mathf.Max(h, 2);
			}
			return base.minHeight;
		}
	}
}
