/*
 * Holds glyph metrics for one text font in one of two modes. The first is a bitmap font, parsed
 * from a text config whose lines begin with common, char, kernings, kerning or centering, into
 * per-character FCharInfo with atlas UVs and a kerning table. The second is a dynamic font that
 * wraps a Unity Font; LoadDynamicFont creates these once per name and keeps them in the static
 * DynamicFonts registry. Static helpers map style names between plain, Dynamic_ and DynamicMax_
 * forms and choose a fallback when characters are missing. Dynamic fonts keep weak references to
 * labels and invalidate them whenever Unity rebuilds a font texture, while
 * UnityCharacterFontTracking objects, one per font, size and style, collect every requested
 * character so it can be re-requested from Unity as one string.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

///<summary>
///FFont reads a bitmap font configuration file line by line.
///It stores the result as a dictionary of FCharInfo (per-character details) and a dictionary of kerning infos.
///It also wraps Unity dynamic fonts, which are created through LoadDynamicFont.
///</summary>
public class FFont
{
	/// <summary>
	/// Returns mShader, which starts as FShader.DefaultShader and is replaced only by
	/// LoadDynamicFont for dynamic fonts.
	/// </summary>
	public FShader FontShader {
		get {
			return this.mShader;
		}
	}

    public const char ASCII_NEWLINE = '\n';
	public const char ASCII_SPACE = ' ';
    public const char ASCII_NB_SPACE = '\u00A0'; // Nonbreaking space
	public const char ASCII_HYPHEN_MINUS = '-';
	public const char ASCII_LINEHEIGHT_REFERENCE = 'M';
	
	
	public static readonly bool cConvertBitmapFontsToDynamicFontsWhenPossible = true;
	/// <summary>
	/// When true, LoadAndParseConfigFile assumes a 2048 by 2048 texture, forces the config ratio to
	/// 1 and returns right after the common line, so no glyphs or kerning pairs are parsed.
	/// </summary>
	public static bool SpriteFontsDisabled = false;
	/// <summary>
	/// Registry keyed by font name and filled only by LoadDynamicFont; the name converters,
	/// GetFallBackFont and ClearDFLabelTracking all look fonts up here.
	/// </summary>
	public static Dictionary<string, FFont> DynamicFonts = new Dictionary<string, FFont>();
	/// <summary>
	/// Filled by HybridListAlwaysDynamic; ConvertToDynamicFontHybridList returns the Dynamic_ name
	/// only for styles listed here and the plain name otherwise.
	/// </summary>
	public static Dictionary<string, FFont> DynamicFontsHybridList = new Dictionary<string, FFont>();
	public static string DefaultStyle = "DefaultStyle";
	public static string Plain = "Plain";
	public static string FixedWidthStroke = "FixedWidthStroke";
	public static string CardName = "CardName";
	public static string HUDNumbers = "HUDNumbers";
    ////
	public static string Dynamic_DefaultStyle = "Dynamic_" + DefaultStyle;
	/// <summary>
	/// Each dynamic name is the style name with a Dynamic_ prefix, for example Dynamic_Plain.
	/// </summary>
	public static string Dynamic_Plain = "Dynamic_" + Plain;
	public static string Dynamic_FixedWidthStroke = "Dynamic_" + FixedWidthStroke;
	public static string Dynamic_CardName = "Dynamic_" + CardName;
	public static string Dynamic_HUDNumbers = "Dynamic_" + HUDNumbers;
    ////
	public static string DynamicMax_DefaultStyle = "DynamicMax_" + DefaultStyle;
	public static string DynamicMax_ = "DynamicMax_" + DefaultStyle;
	public static string DynamicMax_Plain = "DynamicMax_" + Plain;
	public static string DynamicMax_FixedWidthStroke = "DynamicMax_" + FixedWidthStroke;
	public static string DynamicMax_CardName = "DynamicMax_" + CardName;
	public static string DynamicMax_HUDNumbers = "DynamicMax_" + HUDNumbers;
	public static string DefaultDynamicMax = "DynamicMax_" + DefaultStyle;

	/// <summary>
	/// Weak references let labels be garbage collected while this font still lists them; dead
	/// entries are pruned by ClearOldLabelRefs and by OnFontRebuilt.
	/// </summary>
	public List<System.WeakReference> mDFontLabels = new List<System.WeakReference>();
	public enum BaseStyle { None, DefaultStyle, Plain, FixedWidthStroke, CardName, HUDNumbers }

	public Font mUnityFont;
	public bool mIsDynamic;
	/// <summary>
	/// Set only when LoadDynamicFont finds a companion TextAsset named after the font resource plus
	/// Kern; otherwise it stays null.
	/// </summary>
	public FKerningPairs mDyanimcKerningPairs;
	private string mUnityFontName;
	/// <summary>
	/// Shared by all instances and keyed by resource path. A null load result is cached as well, so
	/// a later LoadDynamicFont with the same resource returns null without trying the asset bundle
	/// again.
	/// </summary>
	private static Dictionary<string, Font> sUnityFonts = new Dictionary<string, Font>();
	
	public string Name { get { return _name; } }
	public Dictionary<char, FCharInfo> CharInfosByID { get { return _charInfosByID; } }
	public Dictionary<int, float> KerningInfos { get { return _kerningInfos; } }

	public float PointSize { get {
			// For bitmap fonts the common line has already scaled the config point size by
			// ResourceScale over configScale; for dynamic fonts _fontTextParams is a fresh
			// FTextParams.
			return this._fontTextParams.PointSize * mDynamicPointScaleMult2;
	} }
	public float ScaledLineHeightOffset { get { return this._fontTextParams.scaledLineHeightOffset; } }
	public float ScaledKerningOffset { get { return this._fontTextParams.scaledKerningOffset; } }
	public float LineHeight { get {
		// A dynamic font reads lineHeight from Unity once and keeps it in mCalculatedLineHeight,
		// where -1 means not yet read. A bitmap font returns the common line's height multiplied
		// by _configRatio.
		if (mIsDynamic && this.mUnityFont != null) {
			if (mCalculatedLineHeight < 0f) {
				mCalculatedLineHeight = mUnityFont.lineHeight;
			}
            return mCalculatedLineHeight;
		} else {
			return this._lineHeight;
		}
	}}
	private float mCalculatedLineHeight = -1f;
	private float mUnityFontBaseSize = -1f;
	
	public float UnityFontBaseSize { get {
            // Caches mUnityFont.fontSize on first read, so mUnityFont must already be set by then.
            if (mUnityFontBaseSize < 0f) {
                mUnityFontBaseSize = mUnityFont.fontSize;
            }
            return mUnityFontBaseSize;
    } }
	
	public float VerticalCenteringOffset { get { return this.mVerticalCenteringOffset; } }
	public FAtlasElement element { get { return this._element; } }

    /// <summary>
    /// Adds point size data.
    /// </summary>
    /// <param name="data"></param>
    public void AddPointSizeData(PointSizeData data)
    {
		// The table keeps only the last entry for each point size, but the list keeps every entry
		// added, duplicates included.
		PointSizeDataTable[data.PointSize] = data;
		PointSizeDataList.Add(data);
	}
	
	/// <summary>
	/// Cache of converted glyphs: the outer key combines rendered and requested size, and the inner
	/// key is Unity's glyph index.
	/// </summary>
	private Dictionary<int, Dictionary<int, FCharInfo>> DynamicCharacterInfo = new Dictionary<int, Dictionary<int, FCharInfo>>();
	
	private FShader mShader = FShader.DefaultShader;

	public Vector4 mDynamicOffsetAdjustment = Vector4.zero;
	public float mDynamicSpacingMult = 1f;
	public float mDynamicPointScaleMult = 1f;
	public float mDynamicPointScaleMult2 = 1f;
	public float mOutlineMult = 1f;



	public List<UnityCharacterFontTracking> mThisFontsTrackers = new List<UnityCharacterFontTracking>();

	
	/// <summary>
	/// Converts a Unity CharacterInfo into an FCharInfo. With caching off, each call builds a new
	/// object; with caching on, one object per size pair and glyph index is reused and
	/// re-initialised when Unity moves the glyph.
	/// </summary>
	public FCharInfo GetCharInfo(CharacterInfo ci, int dynamicFontSize, int dynamicFontRequestSize)
	{
		FCharInfo resultCharInfo;
		if (!FConfigCore.CacheFCharInfo) {
			resultCharInfo = new FCharInfo();
			resultCharInfo.Init(ci, this, dynamicFontSize, dynamicFontRequestSize);
			return resultCharInfo;
		}
		
		Dictionary<int, FCharInfo> setOfSize;
		// Packs both sizes into one key; for example, size 24 with request size 48 gives 24 +
		// 480000 = 480024. Keys stay distinct only while dynamicFontSize is between 0 and 9999.
		int reqSizeKey = dynamicFontSize + (10000 * dynamicFontRequestSize);
		if (!DynamicCharacterInfo.TryGetValue(reqSizeKey, out setOfSize))
		{
			setOfSize = new Dictionary<int, FCharInfo>();
			DynamicCharacterInfo[reqSizeKey] = setOfSize;
		}
		
		
		if (!setOfSize.TryGetValue(ci.index, out resultCharInfo))
		{
			resultCharInfo = new FCharInfo();
			resultCharInfo.Init(ci, this, dynamicFontSize, dynamicFontRequestSize);
			setOfSize[ci.index] = resultCharInfo;
		}
		else
        {
            // A cache hit is checked against the new UVs. If Unity has moved the glyph within its
            // texture, the same object is re-initialised in place so holders of it see the new
            // position. Only three corners are compared.
            Vector2 uvBottomRight = ci.uvBottomRight;
            Vector2 uvBottomLeft = ci.uvBottomLeft;
            Vector2 uvTopLeft = ci.uvTopLeft;
            if (uvBottomRight.x != resultCharInfo.uvBottomRight.x || uvBottomRight.y != resultCharInfo.uvBottomRight.y || 
                uvBottomLeft.x != resultCharInfo.uvBottomLeft.x || uvBottomLeft.y != resultCharInfo.uvBottomLeft.y ||
                uvTopLeft.x != resultCharInfo.uvTopLeft.x       || uvTopLeft.y != resultCharInfo.uvTopLeft.y) {
                resultCharInfo.Init(ci, this, dynamicFontSize, dynamicFontRequestSize);
            }
        }
		
		return resultCharInfo;
	}
	
	public Dictionary<int, PointSizeData> PointSizeDataTable = new Dictionary<int, PointSizeData>();
	public List<PointSizeData> PointSizeDataList = new List<PointSizeData>();
	
	
	
	/// <summary>
	/// Per point size: the set of characters already requested and a counter that RequestCharacters
	/// raises for each character new to that size.
	/// </summary>
	private Dictionary<int, Dictionary<char, bool>> RequestedCharHistory = new Dictionary<int, Dictionary<char, bool>>();
	private Dictionary<int, int> AtlasVersion = new Dictionary<int, int>();
	
	/// <summary>
	/// Set only when LoadDynamicFont receives a non-empty validSizes array; otherwise it stays
	/// null.
	/// </summary>
	public int[] mAvailablePointSizes;
	public float mLineHeightMult = 0f;

	#region Variables
	private string _name;
	private FAtlasElement _element;
	private string _configPath;
    
    private Dictionary<char, FCharInfo> _charInfosByID = new Dictionary<char, FCharInfo>();
    private Dictionary<int, float> _kerningInfos;
    private float _lineHeight;
    private int _configWidth;
    
	private float mVerticalCenteringOffset;
	private float _configRatio;
    private float _configScale;
    private FTextParams _fontTextParams;
	#endregion

	/// <summary>
	/// Parses no config and leaves _fontTextParams null; LoadDynamicFont uses this constructor and
	/// assigns the params itself afterwards.
	/// </summary>
	protected FFont(string name, FAtlasElement element)
	{
		_name = name;
		_element = element;
	}
	
	/// <summary>
	/// Parses the config at once. fontTextParams must be non-null, because the common line
	/// multiplies its PointSize, and element must be usable, because its atlas size, source rect
	/// and UV rect feed every glyph.
	/// </summary>
	public FFont (string name, FAtlasElement element, string configPath, FTextParams fontTextParams, float configScale)
	{
		_name = name;
		_element = element;
        _configPath = configPath;
        _fontTextParams = fontTextParams;
        _configScale = configScale;
        LoadAndParseConfigFile();
    }
    
    public Vector4 ShadowColor;
	public Vector4 OutlineColor;



	public static string ConvertToDynamicFont(string fontName)
	{
		// Both prefixes are stripped first, so "DynamicMax_Plain" becomes "Plain" and then
		// "Dynamic_Plain"; an unregistered result falls back to Dynamic_DefaultStyle.
		fontName = fontName.Replace("Dynamic_", "");
		fontName = fontName.Replace("DynamicMax_", "");
		string ReturnValue = "Dynamic_" + fontName;
		if (!DynamicFonts.ContainsKey(ReturnValue)) {
			return "Dynamic_" + DefaultStyle;
		}
		return ReturnValue;
	}
	
	public static string ConvertToDynamicFontHybridList(string fontName)
	{
		fontName = fontName.Replace("Dynamic_", "");
		fontName = fontName.Replace("DynamicMax_", "");
		string dynamicFontName = "Dynamic_" + fontName;
		if (!DynamicFontsHybridList.ContainsKey(dynamicFontName)) {
			return fontName;
		}
		return dynamicFontName;
	}
	
	public static string GetMaxFallBackFont(string fontName)
	{
		// With DynamicMaxFonts off, the input comes back unchanged, including any prefix it
		// carries.
		if (!FConfigCore.DynamicMaxFonts) {
			return fontName;
		}
		
		fontName = fontName.Replace("Dynamic_", "");
		fontName = fontName.Replace("DynamicMax_", "");
		string maxFontName = "DynamicMax_" + fontName;
		// The fallback here returns DefaultDynamicMax, which already starts with "DynamicMax_".
		if (!DynamicFonts.ContainsKey(maxFontName)) {
			return DefaultDynamicMax;
		}
		return maxFontName;
	}

	public static string ConvertToDynamicFontToSpriteFont(string fontName)
	{
		// Strips only Dynamic_, so a DynamicMax_ name is returned unchanged.
		return fontName.Replace("Dynamic_", "");
	}

	/// <summary>
	/// A sprite font whose dynamic counterpart is registered and covers failString gets that
	/// Dynamic_ name, with isMaxFallback false. In every other case the max fallback name is
	/// returned with isMaxFallback true: the font is already dynamic, the counterpart lacks
	/// characters, or neither the counterpart nor Dynamic_DefaultStyle is registered.
	/// </summary>
	public static string GetFallBackFont(FFont fontToConsider, string fontStyleName, string failString, out bool isMaxFallback)
	{
		FFont dynamicCheck;
		isMaxFallback = false;
		if (!fontToConsider.mIsDynamic) {
			string dynamicVersion = ConvertToDynamicFont(fontStyleName);
			if (DynamicFonts.TryGetValue(dynamicVersion, out dynamicCheck)) {
				if (!dynamicCheck.HasMissingChars(failString)) {
					return dynamicVersion;
				}
				isMaxFallback = true;
				return GetMaxFallBackFont(fontStyleName);
			}
		}
		
		isMaxFallback = true;
		return GetMaxFallBackFont(fontStyleName);
	}
	
	
	public static void LoadAllDynamicFonts() {
	}
	
	public bool TryGetManualLineHeight(int pointSize, out float manualLineHeight) {
		manualLineHeight = 0f;
		
		PointSizeData testLHData;
		if (PointSizeDataTable.TryGetValue(pointSize, out testLHData))
		{
			// A ManualLineHeight of zero or less counts as no override, so the method returns
			// false even when an entry exists.
			if (testLHData.ManualLineHeight > 0f)
			{
				manualLineHeight = testLHData.ManualLineHeight;
				return true;
			}
		}
		return false;
	}
	
	public bool TryGetVisualAdjustmentsBySize(float pointSize, out Vector4 offset)
	{
		// On a miss the identity adjustment (0,0,1,1) is returned, and the point size is truncated
		// for lookup, so 12.7 finds the entry for 12.
		offset = new Vector4(0f,0f,1f,1f);
		
		PointSizeData testLHData;
		if (PointSizeDataTable.TryGetValue((int)pointSize, out testLHData))
		{
			if (!testLHData.HasVisualOffset) {
				return false;
			}
			offset = testLHData.VisualOffset;
			return true;
			
		}
		return false;
	}
	
	public bool TryGetTypesettingOffsetsBySize(float pointSize, out Vector3 offset)
	{
		// The point size is truncated to an int as in the visual lookup, and on a miss the offset
		// stays at zero.
		offset = new Vector3(0f,0f,0f);
		
		PointSizeData testLHData;
		if (PointSizeDataTable.TryGetValue((int)pointSize, out testLHData))
		{
			if (!testLHData.HasTypesettingOffset) {
				return false;
			}
			offset = testLHData.TypesettingOffset;
			return true;
		}
		return false;
	}
	
	
	
	private static void HybridListAlwaysDynamic(string baseFontStyle) {
		string dynamicFontName = "Dynamic_" + baseFontStyle;
		if (DynamicFonts.ContainsKey(dynamicFontName)) {
			// Dictionary.Add throws if the same dynamic name is already in the hybrid list, so
			// each style may be added only once.
			DynamicFontsHybridList.Add(dynamicFontName, DynamicFonts[dynamicFontName]);
		}
	}
	
	private void UpdateFromSpriteFont(string name) {
		string hereFontName = name.Replace("Dynamic_", "");
		// Copies only the vertical centering offset, taken from the sprite font with the same name
		// minus its Dynamic_ prefix.
		FFont spriteFont = Futile.AtlasManager.GetFontWithName(hereFontName);
		if (spriteFont != null) {
			this.mVerticalCenteringOffset = spriteFont.mVerticalCenteringOffset;
		}
	}
	
	public static FFont LoadDynamicFont(string fontName, FShader shader, string fontResource, float lineHeightOffset, Vector4 offsetAdjustment, float spacingMult, Vector4 shadowColor, Vector4 outlineColor, float outlineMult = 1f, float scaleHack = 1f, float scaleHack2 = 1f, List<PointSizeData> pointSizeDataList = null, int[] validSizes = null)
	{
		FFont df = null;
		// If fontName is already registered, the cached font is returned and every other argument
		// is ignored.
		if (!DynamicFonts.TryGetValue(fontName, out df)) {
			
			Font fontFromResources;
			if (!sUnityFonts.TryGetValue(fontResource, out fontFromResources)) {
				fontFromResources = FAssetBundleManager.Get<Font>(fontResource);
				sUnityFonts[fontResource] = fontFromResources;
			}
			
			// Returns null without registering anything when the Unity font cannot be loaded.
			if (fontFromResources == null) {
				return null;
			}
			
			FAtlas variableAtlas = null;
			// The atlas and its element share the font name. The atlas is created as UnloadAnytime
			// and then switched to NeverUnload, so the font texture is kept.
			variableAtlas = Futile.AtlasManager.LoadAtlasFromTexture(fontName, fontFromResources.material.mainTexture, FAtlas.eUnloadStrategy.UnloadAnytime);
			FAtlasElement variableElement = Futile.AtlasManager.GetElementWithName(fontName, false);
			
			variableAtlas.UnloadStrategy = FAtlas.eUnloadStrategy.NeverUnload;
			
			df = new FFont(fontName, variableElement);
			df.mUnityFont = fontFromResources;
			df.mIsDynamic = true;
			df.mShader = shader;
			
			// The font is registered before its remaining fields are assigned below.
			DynamicFonts.Add(fontName, df);
			
			fontFromResources.material.mainTexture.filterMode = FilterMode.Trilinear;
			
			// Each dynamic font adds its own handler. OnFontRebuilt does not inspect the font it
			// is given, so a rebuild of any Unity font texture invalidates this font's labels.
			Font.textureRebuilt += (Font f) => {
				df.OnFontRebuilt(f);
				return;
			};
			df.mDynamicOffsetAdjustment = offsetAdjustment;
			df.mDynamicSpacingMult = spacingMult;
			df.mOutlineMult = outlineMult;
			df.ShadowColor = shadowColor;
			df.OutlineColor = outlineColor;
			
			TextAsset kernFile = FAssetBundleManager.Get<TextAsset>(fontResource + "Kern");
			if (kernFile != null) {
				Stream kStream = new MemoryStream(kernFile.bytes);
				FKerningPairs kerns = new FKerningPairs();
				kerns.Read(kStream);
				df.mDyanimcKerningPairs = kerns;
			}
			
			df.mDynamicPointScaleMult = scaleHack;
			df.mDynamicPointScaleMult2 = scaleHack2;
			if (pointSizeDataList != null) {
				for (int i = 0; i < pointSizeDataList.Count; i++) {
					df.AddPointSizeData(pointSizeDataList[i]);
				}
			}
			if (validSizes != null && validSizes.Length > 0) {
				df.mAvailablePointSizes = validSizes;
			}
			
			// Removes "Fonts/" from the resource path to form the tracking name passed to
			// GetTracking.
			df.mUnityFontName = fontResource.Replace("Fonts/", "");
			// Only lineHeightOffset is set; PointSize and the scaled offsets keep FTextParams
			// defaults.
			df._fontTextParams = new FTextParams();
			df._fontTextParams.lineHeightOffset = lineHeightOffset;
		}
		return df;
	}
	
	public static int DF_GlobalCounter = 0;
	
	/// <summary>
	/// Prunes dead label references from every registered dynamic font; sprite fonts are never
	/// visited here.
	/// </summary>
	public static void ClearDFLabelTracking() {
		int removed = 0;
		
		var dfFontEnumerator = DynamicFonts.GetEnumerator();
		while (dfFontEnumerator.MoveNext()) {
			var entry = dfFontEnumerator.Current;
			
			removed += entry.Value.ClearOldLabelRefs();
		}
	}
	
	
	private int ClearOldLabelRefs() {
		int removed = 0;
		// Walks backwards so RemoveAt does not shift entries that are still to be visited.
		for (int i = mDFontLabels.Count - 1; i >= 0; i--) {
			if (!mDFontLabels[i].IsAlive) {
				mDFontLabels.RemoveAt(i);
				removed++;
			}
		}
		return removed;
	}
	
	/// <summary>
	/// Linear scan that skips collected references and compares each live target with node.
	/// </summary>
	public bool IsTracking(FLabel node) {
		for (int i = mDFontLabels.Count - 1; i >= 0; i--) {
			System.WeakReference entry = mDFontLabels[i];
			if (!entry.IsAlive) {
				continue;
			}
			if ((entry.Target as FLabel) == node) {
				return true;
			}
		}
		return false;
	}
	
    
	/// <summary>
	/// For each live label: labels inside an FTextEntry have their UVs refreshed, every label is
	/// invalidated and stamped with the current frame as its bad texture frame, and collected
	/// references are removed.
	/// </summary>
	private void OnFontRebuilt(Font font) {
		int counter = 0;
		for (int i = mDFontLabels.Count - 1; i >= 0; i--) {
			// Stops the loop if the list has become shorter than i, which can only happen when a
			// label callback in this loop removed entries.
			if (i < 0 || i >= mDFontLabels.Count) {
				break;
			}
			System.WeakReference entry = mDFontLabels[i];
			
			if (entry.IsAlive) {
				FLabel label = entry.Target as FLabel;
				if (label != null) {
                    if (label.Parent != null && label.Parent is FTextEntry)
                    {
                        label.ForceUpdateUVs();
                    }
					if (label.DebugMe) {
						label.DebugMeConditional();
						counter++;
					}
					label.Invalidate();
					label.mBadTextureFrame = Time.frameCount;
				}
			} else {
				mDFontLabels.RemoveAt(i);
			}
		}
	}


	
	private void LoadAndParseConfigFile()
	{
		// Paths containing useDynamic, and missing assets, return early, leaving the glyph table
		// empty and _kerningInfos null.
		if (_configPath.Contains("useDynamic")) {
			return;
		}
		
        TextAsset fontFile = FAssetBundleManager.Get<TextAsset>(_configPath);
		if (fontFile == null) {
			return;
		}

        // Splits on \n first, then tries \r\n and then \r whenever a split yields at most one
        // line. Files split on \n keep a trailing \r on each line, which is why a lone \r token is
        // skipped in char lines.
        string[] configSplitter = new string[] { "\n" };
        string[] lines = fontFile.text.Split(configSplitter, StringSplitOptions.RemoveEmptyEntries);
		if (lines.Length <= 1) {
			configSplitter[0] = "\r\n";
			lines = fontFile.text.Split(configSplitter, StringSplitOptions.RemoveEmptyEntries);
		}
        if (lines.Length <= 1) {
            configSplitter[0] = "\r";
            lines = fontFile.text.Split(configSplitter, StringSplitOptions.RemoveEmptyEntries);
        }

		int splitCount = 0;
		int splitAmount = 0;
		
		Vector2 configTextureSize = new Vector2(2048, 2048);
		if (!SpriteFontsDisabled) {
			configTextureSize = this._element.Atlas.TextureSize;
		}

		int parseTrack = -1;
		for (int i = 0, iMax = lines.Length; i < iMax; i++)
		{
			string line = lines[i];
			parseTrack++;
            string[] splitLine = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string configType = splitLine[0];
			
			if (configType == "common")
			{
				// Relies on token positions: the fourth token's value is the config width and the
				// second token's value is the line height. _configRatio maps config pixels to
				// element pixels; for example, source width 512 at ResourceScale 2 over width 1024
				// gives 1.0.
				this._configWidth = FParse.ParseInt(splitLine[3].Split(new char[] { '=' })[1]);
				if (SpriteFontsDisabled) {
					this._configRatio = 1f;
				} else {
					this._configRatio = this._element.SourceSize.x * Futile.ResourceScale / this._configWidth;
				}
				
				// Scales the point size by ResourceScale over configScale; for example, 2 over 1
				// doubles it. This runs once for every common line met.
				this._fontTextParams.PointSize *= (Futile.ResourceScale / this._configScale);
				this._lineHeight = FParse.ParseInt(splitLine[1].Split(new char[] { '=' })[1]) * _configRatio;
				
				if (SpriteFontsDisabled) {
					return;
				}
			}
			else if (configType == "chars") // in case we want to parse the char count
			{
				continue;
			}
			
			else if (configType == "char")
			{
				FCharInfo charInfo = new FCharInfo();
				
				splitCount = splitLine.Length;
				//parse all our values for this char
				for (int j = 1; j < splitCount; j++)
				{
					
					string[] splitArrayInner = splitLine[j].Split(new char[] { '=' });
					string typeInner = splitArrayInner[0];
					// letter tokens are skipped because their value is a quoted character, not a
					// number. Lone \r tokens and tokens without an equals sign are skipped too.
					if (typeInner == "letter" || typeInner == "\r" || splitArrayInner.Length < 2) {
						continue;
					}
					int numericInner = FParse.ParseInt(splitArrayInner[1]);
					if (typeInner == "id")
					{
						charInfo.charID = (char)numericInner;
					}
					else if (typeInner == "x")
					{
						// Positions are scaled to element pixels and then shifted by the element's
						// SourceRect origin.
						charInfo.x = (numericInner * _configRatio) - this._element.SourceRect.x;
					}
					else if (typeInner == "y")
					{
						charInfo.y = (numericInner * _configRatio) - this._element.SourceRect.y;
					}
					else if (typeInner == "width")
					{
						charInfo.width = numericInner * _configRatio;
					}
					else if (typeInner == "height")
					{
						charInfo.height = numericInner * _configRatio;
					}
					else if (typeInner == "xoffset")
					{
						charInfo.offsetX = numericInner * _configRatio;
					}
					else if (typeInner == "yoffset")
					{
						charInfo.offsetY = numericInner * _configRatio;
					}
					else if (typeInner == "xadvance")
					{
						charInfo.xadvance = numericInner * _configRatio;
					}
				}
				
				// For a rotated element the glyph's y and height run along texture x and its x and
				// width run along texture y, both measured back from the element's far corner. The
				// corner assignments undo the rotation.
				if (element.IsRotated) {
					Rect elementAtlasRect = this._element.uvRect;
					Rect nonRotatedRect = new Rect(elementAtlasRect.x + elementAtlasRect.width - (charInfo.y+charInfo.height)/configTextureSize.x, elementAtlasRect.y + elementAtlasRect.height - (charInfo.x+charInfo.width)/configTextureSize.y, charInfo.height/configTextureSize.x, charInfo.width/configTextureSize.y);
					charInfo.uvBottomLeft.Set(nonRotatedRect.xMin, nonRotatedRect.yMax);
					charInfo.uvTopLeft.Set(nonRotatedRect.xMax, nonRotatedRect.yMax);
					charInfo.uvTopRight.Set(nonRotatedRect.xMax, nonRotatedRect.yMin);
					charInfo.uvBottomRight.Set(nonRotatedRect.xMin, nonRotatedRect.yMin);
				} else {
					Rect elementAtlasRect = this._element.uvRect;
					// Config y runs top-down but UV v runs bottom-up, so v is flipped and then
					// shifted by the element's top edge. For example, with a 1024 texture, y 0,
					// height 32 and yMax 1, v spans 0.96875 to 1.
					Rect nonRotatedRect = new Rect(elementAtlasRect.x + charInfo.x/configTextureSize.x, ((configTextureSize.y - charInfo.y - charInfo.height)/configTextureSize.y) - (1f - elementAtlasRect.yMax), charInfo.width/configTextureSize.x, charInfo.height/configTextureSize.y);
					charInfo.uvTopLeft.Set(nonRotatedRect.xMin, nonRotatedRect.yMax);
					charInfo.uvTopRight.Set(nonRotatedRect.xMax, nonRotatedRect.yMax);
					charInfo.uvBottomRight.Set(nonRotatedRect.xMax, nonRotatedRect.yMin);
					charInfo.uvBottomLeft.Set(nonRotatedRect.xMin, nonRotatedRect.yMin);
				}
				// A later char line with the same id replaces the earlier one.
				this._charInfosByID[charInfo.charID] = charInfo;
			}
			
			else if (configType == "kernings")
			{
				Int32 count = FParse.ParseInt(splitLine[1].Split(new char[] { '=' })[1]);
				// The kernings line gives the pair count used as the initial dictionary capacity.
				this._kerningInfos = new Dictionary<int, float>(count);
			}
			else if (configType == "kerning")
			{
				int firstNum = -1;
				int secondNum = -1;
				float amount = 0f;
				splitCount = splitLine.Length;
				for (int j = 1; j < splitCount; j++)
				{
					string[] splitArrayInner = splitLine[j].Split(new char[] { '=' });
					if (splitArrayInner.Length < 2) {
						continue;
					}
					string typeInner = splitArrayInner[0];
					int numericInner = FParse.ParseInt(splitArrayInner[1]);
					
					switch (typeInner)
					{
					case "first": firstNum = numericInner; break;
					case "second": secondNum = numericInner; break;
					case "amount": 
						{
							amount = numericInner * _configRatio;
							break;
						}
					}
				}
				
				// ensure data was found
				if (firstNum >= 0 && secondNum >= 0)
				{
					// Packs both character ids into one int; for example, first 65 and second 86
					// give 4259840 | 86 = 4259926. Ids are kept apart only while second is below
					// 65536.
					int key = (firstNum << 16) | secondNum;
					_kerningInfos[key] = amount;
				}
				
				splitAmount++;
			} else if (configType == "centering") {
				
				//centering offsetY=-3.00 offsetX=0.00
				mVerticalCenteringOffset = FParse.ParseFloat(splitLine[1].Split(new char[] { '=' })[1], 0f);
			}
		}


        if (FDictionaryExtensions.Get(_charInfosByID, ASCII_SPACE, null) != null)
        {
            // Space draws with no offset, and the non-breaking space shares the same FCharInfo
            // object, so a change to one applies to both.
            _charInfosByID[ASCII_SPACE].offsetX = 0;
            _charInfosByID[ASCII_SPACE].offsetY = 0;
            _charInfosByID[ASCII_NB_SPACE] = _charInfosByID[ASCII_SPACE];
        }
    }

    /// <summary>
    /// Checks only the parsed glyph table, whatever mIsDynamic says. Carriage return, newline and
    /// tab are never reported, and repeated characters appear once.
    /// </summary>
    public HashSet<char> GetMissingChars(string text)
    {
        HashSet<char> result = new HashSet<char>();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (_charInfosByID.Get(c, null) != null)
            {
                continue;
            }
			if (c == '\r') {
				continue;
			}
			if (c == '\n') {
				continue;
			}
			if (c == '\t') {
				continue;
			}
            result.Add(c);
        }
        return result;
    }
	
	public bool HasMissingChars(string text) {
		// A null text counts as having no missing characters.
		if (text == null) {
			return false;
		}
		
		if (!mIsDynamic )
        {
    		for (int i = 0; i < text.Length; i++)
    		{
    			char c = text[i];
    			if (_charInfosByID.Get(c, null) != null)
    			{
    				continue;
    			}
    			if (c == '\r') {
    				continue;
    			}
    			if (c == '\n') {
    				continue;
    			}
    			if (c == '\t') {
    				continue;
    			}
    			return true;
    		}
        }
        else
        {
            // Dynamic fonts ask Unity about every character, control characters included, and a
            // font with no Unity font always reports missing characters.
            if (mUnityFont != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (!mUnityFont.HasCharacter(c))
                    {
                        return true;
                    }                    
                }
            }
            else
            {
                return true;
            }
        }
		return false;
	}
	
	public bool HasCharacter(char letter)
    {
        // For bitmap fonts, newline and carriage return count as present but tab does not unless
        // it has a glyph entry.
        if (!mIsDynamic)
        {
            if (_charInfosByID.Get(letter, null) != null)
            {
                return true;
            }
            if (letter == '\n')
            {
                return true;
            }
            if (letter == '\r')
            {
                return true;
            }
        }
        else if (mUnityFont != null && mUnityFont.HasCharacter(letter))
        {
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// Returns 0 for sizes that RequestCharacters has never seen.
	/// </summary>
	public int GetAlasVersion(int size)
	{
		int value;
		if (AtlasVersion.TryGetValue(size, out value)) 
		{
			return value;
		}
		return 0;
	}
	
	/// <summary>
	/// Raises the per-size version and CrossSizeAtlasVersion once for each character new to that
	/// size; for example, "aab" at a fresh size ends at version 2. It records the Unity texture's
	/// instance id and hash but requests nothing from Unity, and it returns false on every path.
	/// </summary>
	public bool RequestCharacters(string text, int size)
	{
		Dictionary<char, bool> sizedHistory;
		if (!RequestedCharHistory.TryGetValue(size, out sizedHistory)) 
		{
			sizedHistory = new Dictionary<char, bool>();
			RequestedCharHistory[size] = sizedHistory;
			AtlasVersion[size] = 0;
		}
		int atlasVersion = AtlasVersion[size];
		for (int i = 0; i < text.Length; i++)
		{
			if (!sizedHistory.ContainsKey(text[i]))
			{
				CrossSizeAtlasVersion++;
				atlasVersion++;
				sizedHistory[text[i]] = true;
			}
		}
		AtlasVersion[size] = atlasVersion;
		if (this.mUnityFont != null) {
			int match1 = mUnityFont.material.mainTexture.GetInstanceID();
			int match2 = mUnityFont.material.mainTexture.GetHashCode();
			DFInstanceID = match1;
			DFHashCode = match2;
		}
		return false;
	}
	
	public int DFHashCode = 0;
	public int DFInstanceID = 0;
	public int CrossSizeAtlasVersion = 0;

	/// <summary>
	/// Gives each Unity font a small id, numbered from 1 in the order fonts are first seen.
	/// </summary>
	private static int UnityFontKey(Font f) {
		int result = 0;

		if (!sFontKeys.TryGetValue(f, out result)) {
			result = sFontKeys.Count + 1;
			sFontKeys[f] = result;
		}

		return result;
	}
	
	private static Dictionary<int, UnityCharacterFontTracking> mFontTracking2 = new Dictionary<int, UnityCharacterFontTracking>();
	private static Dictionary<Font, int> sFontKeys = new Dictionary<Font, int>();

	public static UnityCharacterFontTracking GetTracking(Font font, int size, FontStyle unityFontStyle, string trackingName) {
		// For example, font key 1, size 24 and Bold (1) give 1 + 2400 + 10000 = 12401. Keys stay
		// distinct only while the font key and the size are both below 100.
		int fontKey = UnityFontKey(font) + (size * 100) + ((int)unityFontStyle * 10000);
		UnityCharacterFontTracking track2;
		if (!mFontTracking2.TryGetValue(fontKey, out track2)) {
			track2 = new UnityCharacterFontTracking();
			track2.Init(font, size, unityFontStyle, trackingName);
			mFontTracking2[fontKey] = track2;
		}
		return track2;
	}

	public void PerFrameRequestCharacters(UnityCharacterFontTracking tracking) {
		int mFrameCount = Time.frameCount;
		// Re-requests the tracker's accumulated string at most once per frame.
		if (tracking.LastTrackedFrame != mFrameCount) {
			tracking.MakeUnityRequestDirect();
			tracking.LastTrackedFrame = mFrameCount;
		}
	}
	
	/// <summary>
	/// On the first call in a frame, any new characters force a render and invalidate this font's
	/// labels, and then the whole accumulated string is requested directly. Later calls in the same
	/// frame act only when Track added characters, and they return the result of the full
	/// MakeUnityRequest. Each tracker is added to mThisFontsTrackers once.
	/// </summary>
	public bool WrappedRequestCharactersInTexture(string text, int size, FontStyle unityFontStyle) {
		bool returnValue = true;
		
		UnityCharacterFontTracking track2 = GetTracking(mUnityFont, size, unityFontStyle, mUnityFontName);
		int mFrameCount = Time.frameCount;
		
		if (track2.LastTrackedFrame != mFrameCount) {
			if (track2.Track(text)) {
				Futile.ForceRenderActiveNodes();
				OnFontRebuilt(mUnityFont);
			}
			
			track2.MakeUnityRequestDirect();
			track2.LastTrackedFrame = mFrameCount;
		} else {
			if (track2.Track(text)) {
				Futile.ForceRenderActiveNodes();
				OnFontRebuilt(mUnityFont);
				returnValue = track2.MakeUnityRequest(false);
			}
		}
		
		if (!mThisFontsTrackers.Contains(track2)) {
			mThisFontsTrackers.Add(track2);
		}
		return returnValue;
		
	}
	
	public bool WrappedGetCharacterInfo(char letter, out CharacterInfo dynCharInfo, int dynamicFontRequestSize, FontStyle dynamicFontStyle) {
		
		// Passes the request straight to Unity, so mUnityFont must be set.
		if (!mUnityFont.GetCharacterInfo(letter, out dynCharInfo, dynamicFontRequestSize, dynamicFontStyle)) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Trackers registered through RegisterCallbacksFor3DNodes; each non-chained MakeUnityRequest
	/// re-requests every one of them.
	/// </summary>
	private static List<UnityCharacterFontTracking> m3DBoundTrackers = new List<UnityCharacterFontTracking>();
	

	public class PointSizeData
	{
		public float ManualLineHeight;
		public bool HasVisualOffset;
		public bool HasTypesettingOffset;
		/// <summary>
		/// AddPointSizeData keys the table by this value, so an entry whose size was never set is
		/// stored under -1.
		/// </summary>
		public int PointSize = -1;
		public Vector4 VisualOffset = new Vector4(0f, 0f, 1f, 1f);
		public Vector3 TypesettingOffset = new Vector3(0f, 0f, 0f);
	}

	// We have to track the text and font requested, rebuild, etc.
	// strange things happen if we don't
	public class UnityCharacterFontTracking
	{
		public Font UnityFont;
		public int Size;
		public FontStyle Style;
		public int RequestCount;
		public bool UsedBy3DUI;
		public int DirtyEventCallBackCount;
		private bool EventRegistered;
		/// <summary>
		/// Each character is appended to the request string once, after a leading "?", so
		/// Track("abba") on a fresh tracker gives "?ab".
		/// </summary>
		public Dictionary<char, bool> usedCharacters = new Dictionary<char, bool>();
		public string mMinimalRequestString = "";
		public Dictionary<char, CharacterInfo> mUnityCharInfo = new Dictionary<char, CharacterInfo>();
		public int TextureRebuildCount;

		public int LastTrackedFrame;

		public void Init(Font font, int size, FontStyle style, string trackingName) {
			UnityFont = font;
			Size = size;
			Style = style;
			mMinimalRequestString = "?";
		}

		/// <summary>
		/// Returns true when at least one character was new, and then marks the tracker as
		/// expecting a texture rebuild.
		/// </summary>
		public bool Track(string text) {
			if (text == null) {
				return false;
			}
			bool added = false;
			for (int i = 0; i < text.Length; i++) {
				if (!usedCharacters.ContainsKey(text[i])) {
					usedCharacters[text[i]] = true;
					added = true;
					mMinimalRequestString += text[i];
				}
			}
			if (added) {
				mExpectingTextureRebuild = true;
			}

			return added;
		}

		/// <summary>
		/// Clears the collected characters and cached glyph data, resets the request string to "?"
		/// and counts both a request and a rebuild.
		/// </summary>
		public void Reset() {
			RequestCount++;
			TextureRebuildCount++;
			usedCharacters.Clear();
			mMinimalRequestString = "?";
			mUnityCharInfo.Clear();
		}
		
		/// <summary>
		/// Requests the whole accumulated string and then rebuilds mUnityCharInfo, skipping control
		/// characters. The first character Unity cannot supply returns false, leaving the map
		/// partly filled and skipping the 3D step. Chained calls pass true so the 3D trackers are
		/// not re-requested again in turn.
		/// </summary>
		public bool MakeUnityRequest(bool internalChained3DUpdate = false) {
			RequestCount++;
			UnityFont.RequestCharactersInTexture(mMinimalRequestString, Size, Style);
			
			mUnityCharInfo.Clear();
			for (int i = 0; i < mMinimalRequestString.Length; i++) {
				char let = mMinimalRequestString[i];
				if (let == '\r') {
					continue;
				}
				if (let == '\n') {
					continue;
				}
				if (let == '\t') {
					continue;
				}
				CharacterInfo pullInfo;
				if (UnityFont.GetCharacterInfo(let, out pullInfo, Size, Style)) {
					mUnityCharInfo[let] = pullInfo;
				} else {
					return false;
				}
			}
			if (!internalChained3DUpdate) {
				bool succeed = true;
				for (int j = 0; j < FFont.m3DBoundTrackers.Count; j++) {
					var loop = FFont.m3DBoundTrackers[j];
					if (loop != null && loop.UsedBy3DUI) {
						if (!loop.MakeUnityRequest(true)) {
							succeed = false;
						}
					}
				}
				if (!succeed) {
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Requests the string only; mUnityCharInfo is left unchanged.
		/// </summary>
		public void MakeUnityRequestDirect() {
			UnityFont.RequestCharactersInTexture(mMinimalRequestString, Size, Style);
		}
		
		private bool mExpectingTextureRebuild;
		
		public bool HasGlyph(char c) {
			if (mUnityCharInfo.ContainsKey(c)) {
				return true;
			}
			return false;
		}
		
		public bool TryGetCharInfo(char c, out CharacterInfo info) { 
			if (!mUnityCharInfo.TryGetValue(c, out info)) {
				return true;
			}
			return false;
		}
		
	
		/// <summary>
		/// Adds the tracker at most once and subscribes its rebuild handler at most once for the
		/// tracker's lifetime.
		/// </summary>
		public void RegisterCallbacksFor3DNodes() {
			if (!FFont.m3DBoundTrackers.Contains(this)) {
				this.UsedBy3DUI = true;
				FFont.m3DBoundTrackers.Add(this);
				if (!EventRegistered) {
					EventRegistered = true;
					Font.textureRebuilt += OnFontTextureRebuilt;
				}
			}
		}
		
		/// <summary>
		/// Counts a rebuild when the changed font is this tracker's font, when a rebuild is
		/// expected, or when the names match. With TestDisable7330 set, the expectation is cleared
		/// first, so only identity or name decide. The expectation is cleared after each counted
		/// rebuild.
		/// </summary>
		private void OnFontTextureRebuilt(Font changedFont) {
			if (FConfigCore.TestDisable7330) {
				mExpectingTextureRebuild = false;
			}
			if (changedFont != this.UnityFont) {
				if (!mExpectingTextureRebuild) {
					if (changedFont.name != this.UnityFont.name ) {
						return;
					}
				}
			}
			TextureRebuildCount++;
			mExpectingTextureRebuild = false;
		}
	}
}
