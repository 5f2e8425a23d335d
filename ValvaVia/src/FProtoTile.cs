/*
 * Holds one tile prototype: its sprite and material, sorting and painting layer, passability, wall
 * and slice flags, collider polyline, lighting name, integer tags and name aliases. A prototype is
 * filled from a tile XML element by LoadXml or CreateFromXml, from a Tiled property dictionary by
 * LoadProperties, or as a generated wall piece by LoadAsAutoSlice. DeepCopy lets a child tile
 * start from a parent's values before its own XML overrides them. Slices list the sprite names of
 * companion pieces, each with an optional direction test. Tags are matched against a bitmask by
 * MatchesTagMask, and MatchesSearchString filters by sprite name.
 */
using System.Collections.Generic;
using System.Xml;
using TiledSharp;
using UnityEngine;

public class FProtoTile
{
	/// <summary>
	/// One slice entry: the name of a companion tile plus an optional direction test.
	/// </summary>
	public class SliceData
	{
		/// <summary>
		/// Parsed from the Test attribute; None stands for a missing or unrecognised value.
		/// </summary>
		public enum TestDirection
		{
			None,
			XMinus,
			XPlus,
			ZMinus,
			ZPlus,
		}
		public string Tile { get; set; } = "";
		public TestDirection Test { get; set; } 

		public SliceData() { }
		public SliceData(string tileName) { Tile = tileName; }
		public SliceData DeepCopy()
		{
			SliceData copy = new SliceData();
			copy.Tile = Tile;
			copy.Test = Test;
			return copy;
		}

		/// <summary>
		/// Keeps the current Tile when the Sprite attribute is absent. Only the exact strings "+X",
		/// "-X", "+Z" and "-Z" set a direction, so "x+" or a missing attribute gives None. Returns
		/// false when the tile name ends up empty, and LoadXml then drops the slice.
		/// </summary>
		public bool LoadXML(XmlElement root)
		{
			Tile = root.GetAttrib("Sprite", Tile);

			string TestString = root.GetAttrib("Test", "");
			switch(TestString)
			{
				case "+X":
					Test = TestDirection.XPlus;
					break;
				case "-X":
					Test = TestDirection.XMinus;
					break;
				case "+Z":
					Test = TestDirection.ZPlus;
					break;
				case "-Z":
					Test = TestDirection.ZMinus;
					break;
				default:
					Test = TestDirection.None;
					break;
			}
			return !string.IsNullOrEmpty(Tile);
		}
	}
	/// <summary>
	/// In the shown code this is set true only on sEmpty, and DeepCopy carries it over.
	/// </summary>
	protected bool mEmpty;
	public int ID { get; protected set; }
	public string TileType { get; protected set; }
	public string SortingLayer { get; protected set; }
	public FPaintingLayer PaintingLayer { get; protected set; }
	public bool Passable { get; protected set; }
	public bool PassableToProjectiles { get; set; }
	public bool Slice { get; protected set; }
	public float SortOffsetY { get; protected set; }
	public Vector2[] ColliderPoints { get; protected set; }
	public bool Visible { get; protected set; }
	public bool Wall { get; protected set; }
	public bool AddWallTops { get; protected set; }
	public bool AutoSlice { get; protected set; }

	public List<SliceData> Slices { get; protected set; } = new List<SliceData>();

	public string Lighting { get; protected set; } = string.Empty;
	/// <summary>
	/// LoadXml can override this through the WallTopOffset attribute.
	/// </summary>
	public int WallTopOffset { get; protected set; } = 60;

	/// <summary>
	/// Tag IDs come from FProtoTileManager. LoadXml replaces this set rather than adding to it.
	/// </summary>
	protected HashSet<int> mTags = new HashSet<int>();
	public HashSet<string> Aliases { get; protected set; } = new HashSet<string>();

	public string SpriteName { get; protected set; }
	public Material SpriteMaterial { get; protected set; }
	/// <summary>
	/// Loaded once during static initialisation and used as the fallback whenever a named material
	/// cannot be found.
	/// </summary>
	public static Material DefaultSpriteMaterial = FAssetBundleManager.Get<Material>("Materials/SpriteTileMat");
	public Sprite Sprite { get; protected set; }

	/// <summary>
	/// A shared placeholder prototype; IsEmpty reports true only for it and for copies of it.
	/// </summary>
	public static FProtoTile sEmpty = new FProtoTile() { mEmpty = true };
	public bool IsEmpty { get { return mEmpty; } }

	

	public FProtoTile()
	{
		TileType = "Tile";
		Passable = false;
		PassableToProjectiles = false;
		Slice = false;
		SortOffsetY = 0.0f;
		Visible = true;
		Wall = false;
		SortingLayer = "Default";
		PaintingLayer = FPaintingLayerManager.Default;
		SpriteMaterial = DefaultSpriteMaterial;
		AddWallTops = false;
		AutoSlice = false;
	}

	public FProtoTile(int id) : this()
	{
		ID = id;
	}

	/// <summary>
	/// A name that does not resolve to a material leaves the default material in place instead of
	/// null.
	/// </summary>
	protected void SetSpriteMaterial(string spriteMaterialName)
	{
		SpriteMaterial = FAssetBundleManager.Get<Material>(spriteMaterialName);
		if(SpriteMaterial == null)
			SpriteMaterial = DefaultSpriteMaterial;
	}

	/// <summary>
	/// Unlike LoadXml, the flags here do not fall back to the current values: a missing property
	/// resets each flag to the literal default given, for example Visible to true. Returns false
	/// only when the dictionary is null.
	/// </summary>
	public bool LoadProperties(PropertyDict properties)
	{
		if(properties == null)
			return false;

		string spriteMaterialName = properties.Get("SpriteMaterial", (string)null);
		if(!string.IsNullOrEmpty(spriteMaterialName))
		{
			SetSpriteMaterial(spriteMaterialName);
		}

		Passable = FParse.ParseBool(properties.Get("Passable", (string)null), false);
		PassableToProjectiles = FParse.ParseBool(properties.Get("PassableToProjectiles", (string)null), false);
		Slice = FParse.ParseBool(properties.Get("Slice", (string)null), false);
		SortOffsetY = FParse.ParseFloat(properties.Get("SortOffsetY", (string)null), 0);
		Visible = FParse.ParseBool(properties.Get("Visible", (string)null), true);
		Wall = FParse.ParseBool(properties.Get("Wall", (string)null), false);
		AddWallTops = FParse.ParseBool(properties.Get("AddWallTops", (string)null), false);

		string slices = properties.Get("Slices", (string)null);
		if(!string.IsNullOrEmpty(slices))
		{
			// Entries are appended to any existing Slices and are not trimmed. "A,,B" adds A and
			// B, while "A, B" adds "A" and " B".
			string[] sliceList = slices.Split(',');
			for(int i = 0; i < sliceList.Length; i++)
			{
				if(string.IsNullOrEmpty(sliceList[i]))
					continue;

				Slices.Add(new SliceData(sliceList[i]));
			}
		}

		Lighting = properties.Get("Lighting", (string)null);

		// An empty TileType is stored as null, so callers must expect null here after this method.
		TileType = properties.Get("TileType", (string)null);
		if(string.IsNullOrEmpty(TileType))
			TileType = null;

		return true;
	}

	/// <summary>
	/// Loads every group even after one fails, then returns false if any group failed or if the
	/// list is null.
	/// </summary>
	protected bool LoadCollisionObjects(TmxList<TmxObjectGroup> objectGroups)
	{
		if(objectGroups == null)
			return false;

		bool success = true;
		foreach(TmxObjectGroup group in objectGroups)
		{
			if(!LoadCollisionObjects(group))
				success = false;
		}
		return success;
	}

	/// <summary>
	/// Only polyline objects that have points count. Each one overwrites ColliderPoints, so the
	/// last such object wins. Points are offset by the object's position: point (2,3) on an object
	/// at (10,20) becomes (12,23). Returns true even when no polyline is found.
	/// </summary>
	protected bool LoadCollisionObjects(TmxObjectGroup objects)
	{
		if(objects == null)
			return false;

		foreach(TmxObject child in objects.Objects)
		{
			if(child.ObjectType == TmxObjectType.Polyline && child.Points.Count > 0)
			{
				ColliderPoints = new Vector2[child.Points.Count];
				for(int i = 0; i < child.Points.Count; i++)
				{
					ColliderPoints[i] = new Vector2((float)(child.Points[i].X + child.X), (float)(child.Points[i].Y + child.Y));
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Returns null on failure. ID stays 0 because the parameterless constructor is used.
	/// </summary>
	public static FProtoTile CreateFromXml(XmlElement root, HashSet<int> tags)
	{
		FProtoTile tile = new FProtoTile();
		if(!tile.LoadXml(root, tags))
		{
			return null;
		}
		return tile;
	}

	public void AddAlias(string alias)
	{
		if (string.IsNullOrEmpty(alias))
			return;

		Aliases.Add(alias);
	}
	
	/// <summary>
	/// The sprite must resolve before anything else is read. Scalar attributes use the current
	/// values as their defaults, so values copied from a parent survive unless the element
	/// overrides them. Slice and Alias child elements are appended.
	/// </summary>
	public bool LoadXml(XmlElement root, HashSet<int> tags)
	{
		SpriteName = root.GetAttrib("SpriteName");
		if(string.IsNullOrEmpty(SpriteName))
		{
			root.Error("Missing sprite name");
			return false;
		}

		Sprite = FAssetBundleManager.Get<Sprite>(FProtoTileManager.DATA_PATH + SpriteName);
		if(Sprite == null)
		{
			root.Error("Could not find sprite: " + SpriteName);
			return false;
		}

		string tagsString = root.GetAttrib("Tags");
		// The set is rebuilt from the element's own tags, the enclosing group tags passed in, and
		// All. Tags copied from a parent are therefore discarded.
		mTags = FProtoTileManager.GetTagsForString(tagsString);
		mTags.UnionWith(tags);
		// Every tile carries All, so a mask with the All bit set matches every prototype.
		mTags.Add(FProtoTileManager.AllTagID);

		string spriteMaterialName = root.GetAttrib("SpriteMaterial");
		if(!string.IsNullOrEmpty(spriteMaterialName))
		{
			SetSpriteMaterial(spriteMaterialName);
		}

		string paintingLayerName = root.GetAttrib("PaintingLayer", "");
		if (paintingLayerName == "")
		{
			PaintingLayer = FPaintingLayerManager.Default;
		}
		else
		{
			PaintingLayer = FPaintingLayerManager.GetPaintingLayer(paintingLayerName);
		}

		// An unknown layer name leaves PaintingLayer null, logs a warning and falls back to the
		// "Default" sorting layer.
		if (PaintingLayer != null)
		{
			SortingLayer = PaintingLayer.SortingLayer;
		}
		else
		{
			FCoreUtil.Warning("FProtoTile.LoadXml -- tile with SpriteName='" + SpriteName + "' references unknown PaintingLayer='" + paintingLayerName + "'");
			SortingLayer = "Default";
		}

		// An explicit SortingLayer attribute takes precedence over the painting layer's own
		// sorting layer.
		SortingLayer = root.GetAttrib("SortingLayer", SortingLayer);

		Passable = root.GetAttrib("Passable", Passable);
		PassableToProjectiles = root.GetAttrib("PassableToProjectiles", PassableToProjectiles);
		Slice = root.GetAttrib("Slice", Slice);
		Visible = root.GetAttrib("Visible", Visible);
		Wall = root.GetAttrib("Wall", Wall);
		SortOffsetY = root.GetAttrib("SortOffsetY", SortOffsetY);
		Lighting = root.GetAttrib("Lighting", Lighting);
		AddWallTops = root.GetAttrib("AddWallTops", AddWallTops);
		AutoSlice = root.GetAttrib("AutoSlice", AutoSlice);
		WallTopOffset = root.GetAttrib("WallTopOffset", WallTopOffset);
		AddAlias(root.GetAttrib("Alias"));

		foreach(XmlNode child in root.ChildNodes)
		{
			if(child.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = child as XmlElement;

			if(element.Name == "Slice")
			{
				SliceData slice = new SliceData();
				if (slice.LoadXML(element))
				{
					Slices.Add(slice);
				}
			}
			else if(element.Name == "Alias")
			{
				AddAlias(element.GetAttrib("Name"));
			}
		}

		// Once the sprite is found the load counts as successful; slices that fail to load are
		// simply skipped.
		return true;
	}

	/// <summary>
	/// Used for generated wall pieces. If the parent is null, the name is empty or the sprite is
	/// missing, it returns early with Slice left false. Only SortOffsetY is taken from the parent.
	/// </summary>
	public void LoadAsAutoSlice(string spriteName, string lightingName, FProtoTile parentProto)
	{
		if (parentProto == null)
			return;

		SpriteName = spriteName;
		if(string.IsNullOrEmpty(SpriteName))
			return;
		
		Sprite = FAssetBundleManager.Get<Sprite>(FProtoTileManager.DATA_PATH + SpriteName);
		if(Sprite == null)
			return;

		Slice = true;
		Lighting = lightingName;
		SortOffsetY = parentProto.SortOffsetY;
	}

	public FProtoTile DeepCopy(int newID)
	{
		// Copies everything except WallTopOffset, AutoSlice, PaintingLayer and Aliases, which keep
		// the constructor defaults. Slices and collider points get new containers, while Sprite
		// and SpriteMaterial references are shared.
		FProtoTile copy = new FProtoTile(newID);

		copy.TileType = TileType;
		copy.SortingLayer = SortingLayer;
		copy.Passable = Passable;
		copy.PassableToProjectiles = PassableToProjectiles;
		copy.Slice = Slice;
		copy.SortOffsetY = SortOffsetY;
		copy.ColliderPoints = ColliderPoints != null ? (Vector2[])ColliderPoints.Clone() : null;
		copy.Visible = Visible;
		copy.Wall = Wall;
		copy.SpriteName = SpriteName;
		copy.Sprite = Sprite;
		copy.SpriteMaterial = SpriteMaterial;
		copy.mEmpty = mEmpty;
		copy.Lighting = Lighting;
		copy.mTags.UnionWith(mTags);
		copy.AddWallTops = AddWallTops;

		foreach (SliceData data in Slices)
		{
			copy.Slices.Add(data.DeepCopy());
		}
			
		return copy;
	}

	/// <summary>
	/// Matches a case-insensitive substring of SpriteName, so "wall" matches "Stone/WallA". A null
	/// or empty query matches every tile.
	/// </summary>
	public bool MatchesSearchString(string searchString)
	{
		if(string.IsNullOrEmpty(searchString))
			return true;

		searchString = searchString.ToLower();

		if(SpriteName.ToLower().Contains(searchString))
			return true;

		return false;
	}

	/// <summary>
	/// Each tag ID is used as a bit position, so tag 3 tests bit 8 (1 &lt;&lt; 3). C# masks an int
	/// shift count to five bits, so tag 33 would test the same bit as tag 1.
	/// </summary>
	public bool MatchesTagMask(int tagsMask)
	{
		foreach(int tag in mTags)
		{
			if((1 << tag & tagsMask) != 0)
				return true;
		}

		return false;
	}

	/// <summary>
	/// The manager relies on this to put the sprite name into its error messages.
	/// </summary>
	public override string ToString()
	{
		return SpriteName;
	}

	

}
