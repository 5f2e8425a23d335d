/*
 * Loads a named font style from an XML element and chooses among its fonts by point size. LoadXML
 * registers each Font child through the atlas manager, then passes each DynamicFont child to
 * LoadDynamicFontFromData. That method gathers the child's attributes and PointSizeData children
 * and hands them to FFont.LoadDynamicFont. After loading, the font entries are sorted largest
 * point size first, and GetFontBySize, GetNextLargerPointSize and GetNextSmallerPointSize rely on
 * that descending order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class FFontStyle
{
	public string Name { get; set; }

	public float SmallestPointSize
	{
		get { return mSmallestPointSize; }
	}

	/// <summary>
	/// One loaded font, holding the point size the style asked for and the ratio of that size to
	/// the font's own point size.
	/// </summary>
	public class FFontEntry
	{
		public string Name;
		public int PointSize;
		public float FontResourceScaleInverse;

		public FFontEntry (string name, int pointSize, float fontResourceScaleInverse)
		{
			Name = name;
			PointSize = pointSize;
			FontResourceScaleInverse = fontResourceScaleInverse;
		}
	}

	/// <summary>
	/// Stays float.MaxValue before LoadXML runs and whenever no Font entry loaded.
	/// </summary>
	protected float mSmallestPointSize = float.MaxValue;

	protected List<FFontEntry> mFontEntries = new List<FFontEntry> ();

	public bool LoadXML (XmlElement root)
	{
		if (root == null)
		{
			return false;
		}

		Name = root.GetAttrib ("Name");

		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType == XmlNodeType.Element)
			{
				XmlElement childElement = childNode as XmlElement;

				if (childElement.Name == "Font")
				{
					string fontName = childElement.GetAttrib ("SpriteData");
					// A missing PointSize gives -1, and that value is still passed to the atlas
					// manager.
					int fontPointSize = childElement.GetAttrib ("PointSize", -1);
					FFont font = Futile.AtlasManager.GetOrLoadFontWithNameSize (fontName, fontPointSize);

					// Fonts that fail to load are left out, so there can be fewer entries than
					// Font elements.
					if (font != null)
					{
						// For example, a style size of 24 on a font built at 48 gives 0.5.
						float fontResourceScaleInverse = ((float)fontPointSize) / font.PointSize;

						FFontEntry fontEntry = new FFontEntry (fontName, fontPointSize, fontResourceScaleInverse);
						mFontEntries.Add (fontEntry);
					}
				}
			}
		}

		// Dynamic fonts are read in a second pass, after every Font entry is added; they go to
		// FFont and never enter mFontEntries.
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType == XmlNodeType.Element)
			{
				XmlElement childElement = childNode as XmlElement;

				if (childElement.Name == "DynamicFont")
				{
					LoadDynamicFontFromData (childElement);
				}
			}
		}

		// Descending order, so 12, 24, 18 becomes 24, 18, 12; List.Sort does not keep equal sizes
		// in their original order.
		mFontEntries.Sort (delegate (FFontEntry a, FFontEntry b) // Sort the Font Entries in order by point size
		{
			if (a.PointSize > b.PointSize)
				return -1;
			else if (a.PointSize == b.PointSize)
				return 0;
			else
				return 1;
		});

		mSmallestPointSize = GetSmallestPointSize ();

		return true;
	}

	void LoadDynamicFontFromData(XmlElement childElement)
    {
        Vector4 defaultShadowColor = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);

        string fontFile = childElement.GetAttrib("FontFile");

		// A DynamicFont element without a FontFile attribute is skipped without a message.
		if (fontFile == null) 
		{
			return;
		}

		FShader fontShader = FShader.ParseFontShader(childElement.GetAttrib("Shader", "Plain"));

        float lineHeightOffset = childElement.GetAttrib("LineHeightOffset", 0.0f);
        Vector4 offsetAdjustment = childElement.GetAttrib("OffsetAdjustment", new Vector4(0.0f, 0.0f, 1.0f, 1.0f));
        
		float defaultSpacingScale = 1.0f;
		float spacingScale = childElement.GetAttrib("SpacingScale", defaultSpacingScale);
		
		Vector4 shadowColor = childElement.GetAttrib("ShadowColor", defaultShadowColor);
        
		Vector4 defaultOutlineColor = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
		Vector4 outlineColor = childElement.GetAttrib("OutlineColor", defaultOutlineColor);


		float defaultOutlineScale = 1.0f;
		float outlineScale = childElement.GetAttrib("OutlineScale", defaultOutlineScale);

		float scaleHack = childElement.GetAttrib("ScaleHack", 1.0f);
		float scaleHack2 = childElement.GetAttrib("ScaleHack2", 1.0f);



		// ValidSizes is split on commas and unparsable parts are dropped, so "12,x,20" yields 12
		// and 20, and an absent attribute yields no sizes.
		string[] sizeStrings = childElement.GetAttrib("ValidSizes", "").Split(',');
		List<int> validSizesList = new List<int>();

		for (int i = 0; i < sizeStrings.Length; ++i) 
		{
			int tmpValidSize;
			if(Int32.TryParse(sizeStrings[i], out tmpValidSize))
			{
				validSizesList.Add(tmpValidSize);
			}
		}

		validSizesList.Sort();

		List<FFont.PointSizeData> pointSizeDatas =
			new List<FFont.PointSizeData>();

		foreach (XmlNode pointSizeNode in childElement.ChildNodes)
		{
			if (pointSizeNode.NodeType == XmlNodeType.Element)
			{
				XmlElement pointSizeElement = pointSizeNode as XmlElement;

				if (pointSizeElement.Name == "PointSizeData")
				{
					int pointSize = pointSizeElement.GetAttrib("PointSize", -1);

					// A PointSizeData entry without a positive PointSize is logged and skipped.
					if(pointSize <= 0) 
					{
						UnityEngine.Debug.LogError("PointSizeData entry in Fonts.xml must have a point size specified: " + Name);
						continue;
					}

					FFont.PointSizeData pointSizeData = new FFont.PointSizeData();
					pointSizeData.PointSize = pointSize;

					float manualLineHeight = pointSizeElement.GetAttrib("ManualLineHeight", 0);
					pointSizeData.ManualLineHeight = manualLineHeight;
			
					Vector4 visualOffset = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
					// The Has flags record whether the attribute was present, because the default
					// (0,0,1,1) looks the same as an explicit value.
					pointSizeData.HasVisualOffset = pointSizeElement.HasAttribute("VisualOffset");

					if(pointSizeData.HasVisualOffset) 
					{
						visualOffset = pointSizeElement.GetAttrib("VisualOffset", visualOffset);
					}

					pointSizeData.VisualOffset = visualOffset;

					Vector3 typesettingOffset = new Vector3(0.0f, 0.0f, 0.0f);
					pointSizeData.HasTypesettingOffset = pointSizeElement.HasAttribute("TypesettingOffset");
			
					if(pointSizeData.HasTypesettingOffset) 
					{
						typesettingOffset = pointSizeElement.GetAttrib("TypesettingOffset", typesettingOffset);
					}
			
					pointSizeData.TypesettingOffset = typesettingOffset;
			
					pointSizeDatas.Add(pointSizeData);

					// Each PointSizeData size joins the valid sizes if it is absent, and the sort
					// that follows restores ascending order after these additions.
					if (!validSizesList.Contains(pointSize))
					{
						validSizesList.Add (pointSize);
					}
				}
			}
		}
		validSizesList.Sort();



		// Ascending, unlike mFontEntries; subtraction cannot overflow because every size kept here
		// is positive.
		pointSizeDatas.Sort(delegate(FFont.PointSizeData a, FFont.PointSizeData b) 
		{
        	return a.PointSize - b.PointSize;
    	});


        // The font is registered under the style name prefixed with Dynamic_.
        FFont.LoadDynamicFont("Dynamic_" + Name, fontShader, fontFile, lineHeightOffset, offsetAdjustment, spacingScale, shadowColor, outlineColor, outlineScale, scaleHack, scaleHack2,  pointSizeDatas, validSizesList.ToArray());
    }

	/// <summary>
	/// Walks the entries from the largest and takes the first whose size is at or below the
	/// request, falling back to the smallest entry. With 24, 18, 12, a request of 20 gets 18 and a
	/// request of 8 gets 12. With no entries it returns null and a scale of 1.
	/// </summary>
	public FFont GetFontBySize (int pointSize, out float fontResourceScaleInverse)
	{
		fontResourceScaleInverse = 1.0f;

		bool isLastEntry = false;

		for (int i = 0 ; i < mFontEntries.Count ; i ++)
		{
			if (i == (mFontEntries.Count - 1))
			{
				isLastEntry = true;
			}

			if (isLastEntry || mFontEntries[i].PointSize <= pointSize)
			{
				fontResourceScaleInverse = mFontEntries[i].FontResourceScaleInverse;
				return Futile.AtlasManager.GetFontWithName (mFontEntries[i].Name);
			}
		}

		return null;
	}

	/// <summary>
	/// Returns float.MaxValue when there are no entries.
	/// </summary>
	protected float GetSmallestPointSize ()
	{
		float smallestPointSize = float.MaxValue;

		for (int i = 0 ; i < mFontEntries.Count ; i ++)
		{
			if (mFontEntries[i].PointSize < smallestPointSize)
			{
				smallestPointSize = mFontEntries[i].PointSize;
			}
		}
		return smallestPointSize;
	}

	/// <summary>
	/// Finds the first entry at or below the start and returns the one before it. With 24, 18, 12,
	/// a start of 12 gives 18, and starts of 18, 24 or 30 give 24. A start below the smallest, such
	/// as 10, also gives 24, and an empty list gives -1.
	/// </summary>
	public int GetNextLargerPointSize(int startPointSize)
	{
		if(mFontEntries.Count <= 0)
		{
			return -1;
		}
		for (int i = 1 ; i < mFontEntries.Count ; i ++)
		{
			if (mFontEntries[i].PointSize <= startPointSize)
			{
				return mFontEntries[i-1].PointSize;
			}
		}

		return mFontEntries[0].PointSize;
	}

	/// <summary>
	/// Scans from the second-smallest entry upward for one at or above the start and returns the
	/// entry after it. With 24, 18, 12, a start of 24 gives 18, and 18 or 12 give 12. A start above
	/// the largest, such as 30, also gives 12. A single entry is returned as is, and an empty list
	/// gives -1.
	/// </summary>
	public int GetNextSmallerPointSize(int startPointSize)
	{
		if(mFontEntries.Count <= 0)
		{
			return -1;
		}
		for (int i = mFontEntries.Count - 2; i >= 0 ; i--)
		{
			if (mFontEntries[i].PointSize >= startPointSize)
			{
				return mFontEntries[i+1].PointSize;
			}
		}
		
		return mFontEntries[mFontEntries.Count-1].PointSize;
	}

	/// <summary>
	/// Sizes come back in the stored descending order, in a new list, so changing it leaves the
	/// style's entries unchanged.
	/// </summary>
	public List<int> GetAvailableSizes()
	{
		List<int> availableSizes = new List<int>();

		for(int fontEntryIndex = 0; fontEntryIndex < mFontEntries.Count; fontEntryIndex++)
		{
			availableSizes.Add(mFontEntries[fontEntryIndex].PointSize);
		}
		return availableSizes;
	}
}
