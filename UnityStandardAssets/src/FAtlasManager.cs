using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Keeps the loaded atlases, every element by name across them, the fonts and the font styles.
///
/// Atlases: LoadAtlas("Atlases/X") reads the element data from the text asset "Atlases/X"
/// (TexturePacker JSON, see FAtlas) and the picture from the texture "Atlases/X". LoadImage(path)
/// makes a one-element atlas from the texture at path, the element named path.
/// LoadAtlasFromTexture makes a one-element atlas from a texture the caller already has.
///
/// Fonts: LoadFonts() first loads the extra atlases the language names (FLoc.AdditionalAtlases),
/// then reads the font styles from the XML text asset FLoc.FontXml, or "Data/Fonts" when the
/// language names none:
///   &lt;Fonts&gt;
///     &lt;FontStyle Name="DefaultStyle"&gt;
///       &lt;Font SpriteData="DefaultStyle48" PointSize="48"/&gt;
///       &lt;DynamicFont FontFile="Fonts/..." .../&gt;   (optional, see FFontStyle)
///     &lt;/FontStyle&gt;
///   &lt;/Fonts&gt;
/// A sprite font named N (SpriteData) is drawn from the element "N.png" of a loaded atlas and its
/// glyphs are read from the BMFont text config "&lt;that atlas's folder&gt;/N" (for an atlas
/// "Atlases/UIAtlas": "Atlases/N"). The first PointSize a font is named with is its own size.
/// </summary>
public class FAtlasManager
{
	// Whether atlases whose strategy allows it drop their textures while unused.
	public static bool AtlasUnloadingEnabled = false;

	// Whether atlas textures may be kept in a compressed format; the pictures are loaded as they are
	// stored, so this only records the choice.
	public static bool CompressedAtlasesEnabled = false;

	public const string cDefaultFontXml = "Data/Fonts";

	protected List<FAtlas> mAtlases = new List<FAtlas>();
	protected Dictionary<string, FAtlas> mAtlasesByName = new Dictionary<string, FAtlas>();
	protected List<FAtlasElement> mAllElements = new List<FAtlasElement>();
	protected Dictionary<string, FAtlasElement> mAllElementsByName = new Dictionary<string, FAtlasElement>();
	protected Dictionary<string, FFont> mFontsByName = new Dictionary<string, FFont>();
	protected Dictionary<string, FFontStyle> mFontStylesByName = new Dictionary<string, FFontStyle>();
	protected int mNextAtlasIndex;

	#region Atlases

	public bool DoesContainAtlas(string name)
	{
		return mAtlasesByName.ContainsKey(name);
	}

	protected FAtlas GetAtlasWithName(string name)
	{
		FAtlas atlas;
		mAtlasesByName.TryGetValue(name, out atlas);
		return atlas;
	}

	/// <summary>
	/// Loads the atlas at atlasPath (data and picture, see the class summary). An atlas already
	/// loaded under that path is returned as it is. Throws when the data or the picture is missing
	/// or the data cannot be read.
	/// </summary>
	public FAtlas LoadAtlas(string atlasPath, FAtlas.eUnloadStrategy unloadStrategy = FAtlas.eUnloadStrategy.NoUnload, FilterMode filterMode = FilterMode.Bilinear)
	{
		FAtlas existing = GetAtlasWithName(atlasPath);
		if (existing != null)
		{
			return existing;
		}

		TextAsset data = Resources.Load<TextAsset>(atlasPath);
		if (data == null)
		{
			throw new InvalidOperationException("FAtlasManager: no atlas data at " + atlasPath);
		}
		Texture2D texture = Resources.Load<Texture2D>(atlasPath);
		if (texture == null)
		{
			throw new InvalidOperationException("FAtlasManager: no atlas texture at " + atlasPath);
		}

		FAtlas atlas = new FAtlas(atlasPath, mNextAtlasIndex++, atlasPath, texture, filterMode, unloadStrategy);
		if (!atlas.LoadAtlasData(data.text))
		{
			throw new InvalidOperationException("FAtlasManager: bad atlas data at " + atlasPath);
		}
		AddAtlas(atlas);
		return atlas;
	}

	/// <summary>
	/// Loads the texture at imagePath as an atlas with one element named imagePath. An image
	/// already loaded is returned as it is; a missing texture throws.
	/// </summary>
	public FAtlas LoadImage(string imagePath, FilterMode filterMode = FilterMode.Bilinear)
	{
		FAtlas existing = GetAtlasWithName(imagePath);
		if (existing != null)
		{
			return existing;
		}

		Texture2D texture = Resources.Load<Texture2D>(imagePath);
		if (texture == null)
		{
			throw new InvalidOperationException("FAtlasManager: no image at " + imagePath);
		}
		FAtlas atlas = new FAtlas(imagePath, mNextAtlasIndex++, imagePath, texture, filterMode, FAtlas.eUnloadStrategy.Unload);
		atlas.AddWholeTextureElement(imagePath);
		AddAtlas(atlas);
		return atlas;
	}

	/// <summary>
	/// An atlas with one element, named name, covering the given texture. When an atlas of that
	/// name exists it takes the new texture, so the nodes showing its element follow.
	/// </summary>
	public FAtlas LoadAtlasFromTexture(string name, Texture texture, FAtlas.eUnloadStrategy unloadStrategy)
	{
		FAtlas existing = GetAtlasWithName(name);
		if (existing != null)
		{
			existing.UnloadStrategy = unloadStrategy;
			existing.ReplaceTexture(texture);
			return existing;
		}

		FAtlas atlas = new FAtlas(name, mNextAtlasIndex++, null, texture, texture != null ? texture.filterMode : FilterMode.Bilinear, unloadStrategy);
		atlas.AddWholeTextureElement(name);
		AddAtlas(atlas);
		return atlas;
	}

	protected void AddAtlas(FAtlas atlas)
	{
		mAtlases.Add(atlas);
		mAtlasesByName[atlas.Name] = atlas;

		List<FAtlasElement> elements = atlas.Elements;
		for (int i = 0; i < elements.Count; i++)
		{
			FAtlasElement element = elements[i];
			// The first atlas loaded with a name keeps it.
			if (mAllElementsByName.ContainsKey(element.Name))
			{
				Debug.LogWarning("FAtlasManager: element " + element.Name + " of " + atlas.Name + " is already loaded from another atlas");
				continue;
			}
			element.IndexInManager = mAllElements.Count;
			mAllElements.Add(element);
			mAllElementsByName[element.Name] = element;
		}
	}

	/// <summary>
	/// The loaded element with that name. A name no loaded atlas holds gives null when
	/// nullIfMissing is set, and throws otherwise.
	/// </summary>
	public FAtlasElement GetElementWithName(string elementName, bool nullIfMissing = true)
	{
		FAtlasElement element = null;
		if (elementName != null)
		{
			mAllElementsByName.TryGetValue(elementName, out element);
		}
		if (element == null && !nullIfMissing)
		{
			throw new KeyNotFoundException("FAtlasManager: no atlas element named " + elementName);
		}
		return element;
	}

	/// <summary>
	/// Drops the textures of unused atlases that may be unloaded (while atlas unloading is on).
	/// Returns the atlases dropped, or null for none.
	/// </summary>
	public List<FAtlas> UnloadUnusedAtlases()
	{
		if (!AtlasUnloadingEnabled)
		{
			return null;
		}
		List<FAtlas> unloaded = null;
		for (int i = 0; i < mAtlases.Count; i++)
		{
			if (mAtlases[i].UnloadIfUnused())
			{
				if (unloaded == null)
				{
					unloaded = new List<FAtlas>();
				}
				unloaded.Add(mAtlases[i]);
			}
		}
		return unloaded;
	}

	/// <summary>
	/// Called before each camera pass: atlases made from textures that grew since they were read
	/// (dynamic font textures) take the new size.
	/// </summary>
	public void Flush()
	{
		for (int i = 0; i < mAtlases.Count; i++)
		{
			mAtlases[i].RefreshTextureSize();
		}
	}

	public void OnDestroy()
	{
		for (int i = 0; i < mAtlases.Count; i++)
		{
			mAtlases[i].Unload();
		}
		mAtlases.Clear();
		mAtlasesByName.Clear();
		mAllElements.Clear();
		mAllElementsByName.Clear();
		mFontsByName.Clear();
		mFontStylesByName.Clear();
	}

	#endregion

	#region Fonts

	/// <summary>
	/// Loads the language's extra atlases and the font styles (see the class summary).
	/// </summary>
	public void LoadFonts()
	{
		List<string> additionalAtlases = FLoc.AdditionalAtlases;
		for (int i = 0; i < additionalAtlases.Count; i++)
		{
			LoadAtlas(additionalAtlases[i]);
		}

		string fontXml = string.IsNullOrEmpty(FLoc.FontXml) ? cDefaultFontXml : FLoc.FontXml;
		XmlElement root = FUtil.LoadXmlAsset(fontXml);
		if (root == null)
		{
			return;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element != null && element.Name == "FontStyle")
			{
				FFontStyle style = new FFontStyle();
				if (style.LoadXML(element) && !string.IsNullOrEmpty(style.Name))
				{
					mFontStylesByName[style.Name] = style;
				}
			}
		}
	}

	public FFont GetFontWithName(string fontName)
	{
		FFont font = null;
		if (fontName != null)
		{
			mFontsByName.TryGetValue(fontName, out font);
		}
		return font;
	}

	/// <summary>
	/// The sprite font named fontName, loaded now (at pointSize) if it is not yet. Null, logged,
	/// when its picture element is not loaded, unless sprite fonts are off (then only its line
	/// height and size are read).
	/// </summary>
	public FFont GetOrLoadFontWithNameSize(string fontName, int pointSize)
	{
		FFont font = GetFontWithName(fontName);
		if (font != null)
		{
			return font;
		}

		FAtlasElement element = GetElementWithName(fontName + ".png");
		if (element == null && !FFont.SpriteFontsDisabled)
		{
			Debug.LogError("FAtlasManager: no atlas element for the font " + fontName);
			return null;
		}

		string folder = element != null ? System.IO.Path.GetDirectoryName(element.Atlas.Name) : null;
		string configPath = string.IsNullOrEmpty(folder) ? fontName : folder.Replace('\\', '/') + "/" + fontName;

		FTextParams textParams = new FTextParams();
		textParams.PointSize = pointSize;
		font = new FFont(fontName, element, configPath, textParams, Futile.ResourceScale);
		mFontsByName[fontName] = font;
		return font;
	}

	public FFontStyle GetFontStyle(string styleName)
	{
		FFontStyle style = null;
		if (styleName != null)
		{
			mFontStylesByName.TryGetValue(styleName, out style);
		}
		return style;
	}

	/// <summary>
	/// The style's font for pointSize (see FFontStyle.GetFontBySize), with fontScale the requested
	/// size over that font's size. Null (scale 1) for an unknown style.
	/// </summary>
	public FFont GetBaseFontWithStyleAndSize(string styleName, int pointSize, out float fontScale)
	{
		fontScale = 1.0f;
		FFontStyle style = GetFontStyle(styleName);
		if (style == null)
		{
			return null;
		}
		return style.GetFontBySize(pointSize, out fontScale);
	}

	public FFont GetFontWithStyleAndSize(string styleName, int pointSize)
	{
		float fontScale;
		return GetBaseFontWithStyleAndSize(styleName, pointSize, out fontScale);
	}

	/// <summary>
	/// -1 for an unknown style.
	/// </summary>
	public int GetNextLargerPointSize(string styleName, int pointSize)
	{
		FFontStyle style = GetFontStyle(styleName);
		if (style == null)
		{
			return -1;
		}
		return style.GetNextLargerPointSize(pointSize);
	}

	public int GetNextSmallerPointSize(string styleName, int pointSize)
	{
		FFontStyle style = GetFontStyle(styleName);
		if (style == null)
		{
			return -1;
		}
		return style.GetNextSmallerPointSize(pointSize);
	}

	#endregion
}
