using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One texture and the named elements (sprites) packed in it. An atlas loaded by path reads its
/// elements from the text asset at that path, in TexturePacker's JSON (hash) form:
///   {"frames": {"Name.png": {"frame": {"x","y","w","h"}, "rotated": bool, "trimmed": bool,
///                            "spriteSourceSize": {"x","y","w","h"}, "sourceSize": {"w","h"},
///                            "border": [left, top, right, bottom], "borderStretch": [l, t, r, b],
///                            "showInterior": bool}, ...},
///    "meta": {"size": {"w","h"}}}
/// "frame" is the element's rect in the texture in pixels from the top left ("w"/"h" unrotated);
/// a rotated element is stored turned 90 degrees clockwise. "border", "borderStretch" and
/// "showInterior" are optional (sliced sprite margins). The picture is the texture at the same
/// path; "meta.size" gives the picture size the frames are measured in (the texture's own size
/// when missing). Atlases whose strategy allows it drop their texture while no node uses them and
/// load it again when one does.
/// </summary>
public class FAtlas
{
	public enum eUnloadStrategy
	{
		// dropped while unused, when atlas unloading is on
		Unload,
		// as Unload
		UnloadAnytime,
		// kept while the atlas is loaded
		NoUnload,
		// kept for the whole run
		NeverUnload,
		// kept until an atlas of the same name replaces it
		WhenReplaced,
	}

	protected string mName;
	protected int mIndex;
	protected string mImagePath;
	protected Texture mTexture;
	protected Vector2 mTextureSize;
	protected FilterMode mFilterMode;
	protected List<FAtlasElement> mElements = new List<FAtlasElement>();
	protected int mUseCount;
	protected int mUseCount3D;

	public eUnloadStrategy UnloadStrategy { get; set; }

	public string Name { get { return mName; } }

	public Texture Texture { get { return mTexture; } }

	public Vector2 TextureSize { get { return mTextureSize; } }

	public List<FAtlasElement> Elements { get { return mElements; } }

	/// <summary>
	/// An atlas whose texture can be loaded again from imagePath after it was dropped.
	/// </summary>
	public FAtlas(string name, int index, string imagePath, Texture texture, FilterMode filterMode, eUnloadStrategy unloadStrategy)
	{
		mName = name;
		mIndex = index;
		mImagePath = imagePath;
		mFilterMode = filterMode;
		UnloadStrategy = unloadStrategy;
		SetTexture(texture);
	}

	protected void SetTexture(Texture texture)
	{
		mTexture = texture;
		if (mTexture != null)
		{
			mTexture.filterMode = mFilterMode;
			if (mTextureSize == Vector2.zero)
			{
				mTextureSize = new Vector2(mTexture.width, mTexture.height);
			}
		}
	}

	/// <summary>
	/// Reads the elements from TexturePacker JSON text (see the class summary). False when the text
	/// is not such data.
	/// </summary>
	public bool LoadAtlasData(string text)
	{
		Dictionary<string, object> dict = text.dictionaryFromJson();
		if (dict == null)
		{
			return false;
		}
		Dictionary<string, object> frames = dict.Get("frames", null) as Dictionary<string, object>;
		if (frames == null)
		{
			return false;
		}

		Dictionary<string, object> meta = dict.Get("meta", null) as Dictionary<string, object>;
		Dictionary<string, object> metaSize = meta != null ? meta.Get("size", null) as Dictionary<string, object> : null;
		if (metaSize != null)
		{
			mTextureSize = new Vector2(GetFloat(metaSize, "w"), GetFloat(metaSize, "h"));
		}
		if (mTextureSize.x <= 0 || mTextureSize.y <= 0)
		{
			return false;
		}

		float scaleInverse = Futile.ResourceScaleInverse;
		foreach (KeyValuePair<string, object> item in frames)
		{
			Dictionary<string, object> itemDict = item.Value as Dictionary<string, object>;
			if (itemDict == null)
			{
				continue;
			}
			FAtlasElement element = new FAtlasElement();
			element.Name = item.Key;
			element.AtlasData = itemDict;
			element.IsTrimmed = GetBool(itemDict, "trimmed", false);
			element.IsRotated = GetBool(itemDict, "rotated", false);

			Dictionary<string, object> frame = itemDict.Get("frame", null) as Dictionary<string, object>;
			float frameX = GetFloat(frame, "x");
			float frameY = GetFloat(frame, "y");
			float frameW = GetFloat(frame, "w");
			float frameH = GetFloat(frame, "h");
			// A rotated element covers h x w pixels in the texture.
			float texW = element.IsRotated ? frameH : frameW;
			float texH = element.IsRotated ? frameW : frameH;
			SetUVs(element, new Rect(frameX / mTextureSize.x, (mTextureSize.y - frameY - texH) / mTextureSize.y, texW / mTextureSize.x, texH / mTextureSize.y));

			Dictionary<string, object> sourceRect = itemDict.Get("spriteSourceSize", null) as Dictionary<string, object>;
			Dictionary<string, object> sourceSize = itemDict.Get("sourceSize", null) as Dictionary<string, object>;
			if (sourceRect != null)
			{
				element.SourceRect = new Rect(GetFloat(sourceRect, "x") * scaleInverse, GetFloat(sourceRect, "y") * scaleInverse, GetFloat(sourceRect, "w") * scaleInverse, GetFloat(sourceRect, "h") * scaleInverse);
			}
			else
			{
				element.SourceRect = new Rect(0, 0, frameW * scaleInverse, frameH * scaleInverse);
			}
			if (sourceSize != null)
			{
				element.SourceSize = new Vector2(GetFloat(sourceSize, "w") * scaleInverse, GetFloat(sourceSize, "h") * scaleInverse);
			}
			else
			{
				element.SourceSize = new Vector2(frameW * scaleInverse, frameH * scaleInverse);
			}

			element.BorderSize = GetVector4(itemDict, "border") * scaleInverse;
			element.BorderStretch = GetVector4(itemDict, "borderStretch");
			element.ShowSlicedInterior = GetBool(itemDict, "showInterior", true);

			AddElement(element);
		}
		return true;
	}

	/// <summary>
	/// Adds one element covering the whole texture, named name.
	/// </summary>
	public FAtlasElement AddWholeTextureElement(string name)
	{
		FAtlasElement element = new FAtlasElement();
		element.Name = name;
		SetUVs(element, new Rect(0, 0, 1, 1));
		element.SourceRect = new Rect(0, 0, mTextureSize.x * Futile.ResourceScaleInverse, mTextureSize.y * Futile.ResourceScaleInverse);
		element.SourceSize = new Vector2(element.SourceRect.width, element.SourceRect.height);
		AddElement(element);
		return element;
	}

	protected void AddElement(FAtlasElement element)
	{
		element.Atlas = this;
		element.AtlasIndex = mIndex;
		element.IndexInAtlas = mElements.Count;
		element.Calculate();
		mElements.Add(element);
	}

	protected static void SetUVs(FAtlasElement element, Rect uvRect)
	{
		element.uvRect = uvRect;
		if (element.IsRotated)
		{
			// turned 90 degrees clockwise: the sprite's top edge runs down the right side
			element.uvTopLeft.Set(uvRect.xMax, uvRect.yMax);
			element.uvTopRight.Set(uvRect.xMax, uvRect.yMin);
			element.uvBottomRight.Set(uvRect.xMin, uvRect.yMin);
			element.uvBottomLeft.Set(uvRect.xMin, uvRect.yMax);
		}
		else
		{
			element.uvTopLeft.Set(uvRect.xMin, uvRect.yMax);
			element.uvTopRight.Set(uvRect.xMax, uvRect.yMax);
			element.uvBottomRight.Set(uvRect.xMax, uvRect.yMin);
			element.uvBottomLeft.Set(uvRect.xMin, uvRect.yMin);
		}
	}

	/// <summary>
	/// Swaps in a new texture for an atlas made from a texture. Its whole-texture elements take the
	/// new size, and their Age moves on so the nodes showing them rebuild.
	/// </summary>
	public void ReplaceTexture(Texture texture)
	{
		mTextureSize = Vector2.zero;
		SetTexture(texture);
		RefreshWholeTextureElements();
	}

	/// <summary>
	/// Follows a texture that changed size since it was read (a dynamic font texture grows as
	/// glyphs are added). True when the size changed.
	/// </summary>
	public bool RefreshTextureSize()
	{
		if (mTexture == null)
		{
			return false;
		}
		Vector2 size = new Vector2(mTexture.width, mTexture.height);
		if (size == mTextureSize)
		{
			return false;
		}
		mTextureSize = size;
		RefreshWholeTextureElements();
		return true;
	}

	protected void RefreshWholeTextureElements()
	{
		for (int i = 0; i < mElements.Count; i++)
		{
			FAtlasElement element = mElements[i];
			if (element.AtlasData != null)
			{
				continue;
			}
			element.SourceRect = new Rect(0, 0, mTextureSize.x * Futile.ResourceScaleInverse, mTextureSize.y * Futile.ResourceScaleInverse);
			element.SourceSize = new Vector2(element.SourceRect.width, element.SourceRect.height);
			element.Calculate();
			element.Age++;
		}
	}

	/// <summary>
	/// Called before an element of this atlas is drawn. A texture that was dropped is loaded again;
	/// true then, since what was drawn from the old texture must be rebuilt.
	/// </summary>
	public bool Redraw(FAtlasElement element)
	{
		if (mTexture != null || mImagePath == null)
		{
			return false;
		}
		SetTexture(Resources.Load<Texture2D>(mImagePath));
		return mTexture != null;
	}

	/// <summary>
	/// True when this is the first user.
	/// </summary>
	public bool IncrementUseCount(bool is3D)
	{
		if (is3D)
		{
			mUseCount3D++;
		}
		else
		{
			mUseCount++;
		}
		return mUseCount + mUseCount3D == 1;
	}

	/// <summary>
	/// True when the last user went away. Counts do not go below zero.
	/// </summary>
	public bool DecrementUseCount(bool is3D)
	{
		if (is3D)
		{
			mUseCount3D = Math.Max(0, mUseCount3D - 1);
		}
		else
		{
			mUseCount = Math.Max(0, mUseCount - 1);
		}
		return mUseCount + mUseCount3D == 0;
	}

	public void ClearUseCount3D()
	{
		mUseCount3D = 0;
	}

	/// <summary>
	/// Drops the texture of an unused atlas whose strategy allows it and that can load it again.
	/// True when it was dropped.
	/// </summary>
	public bool UnloadIfUnused()
	{
		if (mTexture == null || mImagePath == null || mUseCount > 0 || mUseCount3D > 0)
		{
			return false;
		}
		if (UnloadStrategy != eUnloadStrategy.Unload && UnloadStrategy != eUnloadStrategy.UnloadAnytime)
		{
			return false;
		}
		Resources.UnloadAsset(mTexture);
		mTexture = null;
		return true;
	}

	public void Unload()
	{
		if (mTexture != null && mImagePath != null)
		{
			Resources.UnloadAsset(mTexture);
		}
		mTexture = null;
	}

	private static float GetFloat(Dictionary<string, object> dict, string key)
	{
		if (dict == null)
		{
			return 0;
		}
		object value = dict.Get(key, null);
		if (value == null)
		{
			return 0;
		}
		return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	private static bool GetBool(Dictionary<string, object> dict, string key, bool defaultValue)
	{
		object value = dict.Get(key, null);
		if (value is bool)
		{
			return (bool)value;
		}
		return defaultValue;
	}

	private static Vector4 GetVector4(Dictionary<string, object> dict, string key)
	{
		List<object> list = dict.Get(key, null) as List<object>;
		Vector4 result = Vector4.zero;
		if (list == null)
		{
			return result;
		}
		for (int i = 0; i < 4 && i < list.Count; i++)
		{
			result[i] = Convert.ToSingle(list[i], System.Globalization.CultureInfo.InvariantCulture);
		}
		return result;
	}
}
