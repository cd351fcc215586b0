// Stands in for the NGUI UI kit: UITexture, a widget showing a whole texture (nothing is drawn).
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;
	[SerializeField] Shader mShader;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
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

	public Shader shader
	{
		// With no material and no shader set this gives null; NGUI's UITexture instead looks up
		// its default transparent colored shader by name.
		get { return mMat != null ? mMat.shader : mShader; }
		set { mShader = value; }
	}

	public Rect uvRect
	{
		get { return mRect; }
		set { mRect = value; mChanged = true; }
	}

	public override Vector4 border
	{
		get { return mBorder; }
		set { mBorder = value; mChanged = true; }
	}

	// Size becomes the texture's size.
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mType == Type.Tiled) return;
		Texture tex = mainTexture;
		if (tex == null) return;
		if (mType == Type.Simple || mType == Type.Filled || (mBorder.x == 0f && mBorder.y == 0f && mBorder.z == 0f && mBorder.w == 0f))
		{
			int x = Mathf.RoundToInt(tex.width * mRect.width);
			int y = Mathf.RoundToInt(tex.height * mRect.height);
			if ((x & 1) == 1) ++x;
			if ((y & 1) == 1) ++y;
			width = x;
			height = y;
		}
	}
}
