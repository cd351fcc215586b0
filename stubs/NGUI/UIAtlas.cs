// Stands in for the NGUI UI kit: UIAtlas, a material and the list of sprites cut from its texture.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
	[SerializeField] float mPixelSize = 1f;

	public Material spriteMaterial
	{
		get { return material; }
		set { material = value; }
	}

	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
		set { mSprites = value; }
	}

	public Texture texture { get { return material != null ? material.mainTexture : null; } }

	public float pixelSize
	{
		get { return mPixelSize; }
		set { mPixelSize = Mathf.Clamp(value, 0.25f, 4f); }
	}

	// The sprite of that name, or null.
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name) || mSprites == null) return null;
		for (int i = 0; i < mSprites.Count; ++i)
		{
			UISpriteData s = mSprites[i];
			if (s != null && s.name == name) return s;
		}
		return null;
	}

	public void SortAlphabetically()
	{
		if (mSprites != null) mSprites.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
	}

	// Names of the sprites containing the text (all when empty).
	public List<string> GetListOfSprites(string match)
	{
		List<string> names = new List<string>();
		if (mSprites == null) return names;
		for (int i = 0; i < mSprites.Count; ++i)
		{
			UISpriteData s = mSprites[i];
			if (s == null || string.IsNullOrEmpty(s.name)) continue;
			if (string.IsNullOrEmpty(match) || s.name.Contains(match)) names.Add(s.name);
		}
		return names;
	}

	public List<string> GetListOfSprites() { return GetListOfSprites(null); }
}
