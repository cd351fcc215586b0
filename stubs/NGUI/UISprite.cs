// Stands in for the NGUI UI kit: UISprite, a widget showing one named sprite of an atlas (nothing is drawn).
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	[System.NonSerialized] UISpriteData mSprite;
	[System.NonSerialized] bool mSpriteSet = false;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas == value) return;
			mAtlas = value;
			mSprite = null;
			mSpriteSet = false;
			// With no sprite chosen, the new atlas's first sprite is taken, as the kit does.
			if (string.IsNullOrEmpty(mSpriteName) && mAtlas != null && mAtlas.spriteList != null && mAtlas.spriteList.Count > 0)
				mSpriteName = mAtlas.spriteList[0].name;
			MarkAsChanged();
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (string.IsNullOrEmpty(value))
			{
				if (string.IsNullOrEmpty(mSpriteName)) return;
				mSpriteName = "";
				mSprite = null;
				mSpriteSet = false;
				mChanged = true;
			}
			else if (mSpriteName != value)
			{
				mSpriteName = value;
				mSprite = null;
				mSpriteSet = false;
				mChanged = true;
			}
		}
	}

	public bool isValid { get { return GetAtlasSprite() != null; } }

	// The sprite's data in the atlas, or null.
	public UISpriteData GetAtlasSprite()
	{
		if (!mSpriteSet) mSprite = null;
		if (mSprite == null && mAtlas != null)
		{
			if (!string.IsNullOrEmpty(mSpriteName)) mSprite = mAtlas.GetSprite(mSpriteName);
			mSpriteSet = mSprite != null;
		}
		return mSprite;
	}

	public override Material material
	{
		get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
		set { }
	}

	public override Texture mainTexture
	{
		get { return mAtlas != null ? mAtlas.texture : null; }
		set { }
	}

	public override Vector4 border
	{
		get
		{
			UISpriteData sp = GetAtlasSprite();
			if (sp == null) return base.border;
			return new Vector4(sp.borderLeft, sp.borderBottom, sp.borderRight, sp.borderTop);
		}
		set { }
	}

	// Size becomes the sprite's full size (its padding included) for simple and filled sprites.
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mType == Type.Tiled) return;
		UISpriteData sp = GetAtlasSprite();
		if (sp == null) return;
		if (mType == Type.Simple || mType == Type.Filled || !sp.hasBorder)
		{
			int x = sp.width + sp.paddingLeft + sp.paddingRight;
			int y = sp.height + sp.paddingTop + sp.paddingBottom;
			if ((x & 1) == 1) ++x;
			if ((y & 1) == 1) ++y;
			width = x;
			height = y;
		}
	}
}
