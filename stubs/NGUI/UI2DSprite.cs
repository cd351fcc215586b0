// Stands in for the NGUI UI kit: UI2DSprite, a widget showing a texture-backed 2D sprite (nothing is drawn).
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;
	[SerializeField] Vector4 mBorder = Vector4.zero;

	public override Texture mainTexture
	{
		get
		{
			if (mTexture != null) return mTexture;
			return mMat != null ? mMat.mainTexture : null;
		}
		set
		{
			if (mTexture != value)
			{
				mTexture = value;
				MarkAsChanged();
			}
		}
	}

	public override Material material
	{
		get { return mMat; }
		set { if (mMat != value) { mMat = value; MarkAsChanged(); } }
	}

	public override Vector4 border
	{
		get { return mBorder; }
		set { mBorder = value; mChanged = true; }
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex == null || mType == Type.Tiled) return;
		// This stub sizes to the whole texture; NGUI's UI2DSprite sizes to the sprite's rect
		// within its texture.
		int x = tex.width, y = tex.height;
		if ((x & 1) == 1) ++x;
		if ((y & 1) == 1) ++y;
		width = x;
		height = y;
	}
}
