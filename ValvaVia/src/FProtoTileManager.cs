/*
 * Loads tile prototypes and named lighting sets from XML into static registries, indexed by ID and
 * by name, and maintains a table mapping tag strings to integer IDs. The FDataFileList is
 * constructed with LoadXml as its loader. LoadXml walks elements recursively: each TagGroup pushes
 * its tags onto a stack, so nested Tile elements receive the union of all enclosing groups' tags
 * through mCurrentTags. A tile may copy an earlier Parent, must have a sprite name and aliases not
 * used by any other tile, and an AutoSlice wall creates four extra slice prototypes. IDs are list
 * positions, so load order decides them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A named lighting set made of a reference tile offset, an invert flag and masks, each with a
/// sprite and sample tile offsets. Sets come from Lighting elements and are fetched by name through
/// GetLightingData.
/// </summary>
public class FProtoTileLightingData
{
	public class Mask
	{
		public string SpriteName { get; protected set; }
		public Sprite Sprite { get; protected set; }
		public List<FPoint2> Samples { get; protected set; } = new List<FPoint2>();
		

		/// <summary>
		/// Fails on a missing sprite, on any Sample whose TileOffset is missing or invalid, or when
		/// there are no samples at all. Children other than Sample are ignored.
		/// </summary>
		public bool LoadXml(XmlElement root)
		{
			SpriteName = root.GetAttrib("SpriteName");

			if (string.IsNullOrEmpty(SpriteName))
			{
				root.Error("Missing sprite name");
				return false;
			}

			Sprite = FAssetBundleManager.Get<Sprite>(FProtoTileManager.DATA_PATH + SpriteName);

			if (Sprite == null)
			{
				root.Error("Could not find sprite: " + SpriteName);
				return false;
			}

			foreach (XmlNode child in root.ChildNodes)
			{
				if (child.NodeType != XmlNodeType.Element)
					continue;

				XmlElement element = child as XmlElement;

				if(element.Name != "Sample")
					continue;

				FPoint2 tileOffset = element.GetAttrib("TileOffset", FPoint2.invalid);
				if(tileOffset.IsInvalid)
				{
					element.Error("Invalid or missing TileOffset");
					return false;
				}

				Samples.Add(tileOffset);
			}

			if(Samples.Count == 0)
			{
				root.Error("A lighting mask should have at least one sample");
				return false;
			}

			return true;
		}
	}

	public string Name { get; protected set; }
	public FPoint2 ReferenceOffset { get; protected set; } = FPoint2.zero;

	public bool Invert { get; protected set; }

	public List<Mask> Masks { get; protected set; } = new List<Mask>();

	

	/// <summary>
	/// Name is required. ReferenceTileOffset defaults to zero but fails when invalid. The first
	/// mask that fails aborts the whole set.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		if(root == null)
			return false;

		Name = root.GetAttrib("Name", Name);
		if(string.IsNullOrEmpty(Name))
		{
			root.Error("Trying to load Tile Lighting Data, but a set has no name!");
			return false;
		}

		Invert = root.GetAttrib("Invert", Invert);

		ReferenceOffset = root.GetAttrib("ReferenceTileOffset", ReferenceOffset);
		if(ReferenceOffset.IsInvalid)
		{
			root.Error("Invalid reference offset");
			return false;
		}

		foreach (XmlNode child in root.ChildNodes)
		{
			if (child.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = child as XmlElement;

			if(element.Name == "Mask")
			{
				Mask mask = new Mask();
				if (!mask.LoadXml(element))
					return false;

				Masks.Add(mask);
			}
		}

		return true;
	}
}

public static class FProtoTileManager
{
	public const string DATA_PATH = "Art/Tiles/";

	/// <summary>
	/// The list index is the tag ID; together with mTagsByName it maps tags in both directions.
	/// </summary>
	public static List<string> TagsByID { get; private set; } = new List<string>();
	
	private static Dictionary<string, FProtoTile> mProtoTilesByName = new Dictionary<string, FProtoTile>();
	private static List<FProtoTile> mProtoTilesByID = new List<FProtoTile>();
	/// <summary>
	/// Holds one tag set for each TagGroup element currently being loaded.
	/// </summary>
	public static Stack<HashSet<int>> mTagLoadStack;
	/// <summary>
	/// The union of every set on the stack, rebuilt by SyncCurrentTags and passed into each tile's
	/// LoadXml.
	/// </summary>
	public static HashSet<int> mCurrentTags;

	private static Dictionary<string, FProtoTileLightingData> mLightingDataByName = new Dictionary<string, FProtoTileLightingData>();

	private static FDataFileList mDataFiles = new FDataFileList("FProtoTileManager", LoadXml);
	private static Dictionary<string, int> mTagsByName = new Dictionary<string, int>();

	private static int NumberProtoTiles
	{
		get
		{
			return mProtoTilesByID.Count;
		}
	}

	/// <summary>
	/// "All" is the first tag created, so this is 0. Clear recreates it first as well, so it gets 0
	/// again.
	/// </summary>
	public static int AllTagID;

	static FProtoTileManager()
	{
		mTagLoadStack = new Stack<HashSet<int>>();
		mCurrentTags = new HashSet<int>();
		AllTagID = GetOrCreateTag("All");
	}

	/// <summary>
	/// With only "All" registered, "Stone" gets ID 1, and every later call with "Stone" returns 1.
	/// Lookup is case-sensitive.
	/// </summary>
	public static int GetOrCreateTag(string tagName)
	{
		int id = mTagsByName.Get(tagName, -1);
		if(id < 0)
		{
			id = TagsByID.Count;
			TagsByID.Add(tagName);
			mTagsByName.Add(tagName, id);
		}
		return id;
	}

	public static bool AddProtoTiles(string filename)
	{
		int oldCount = mProtoTilesByID.Count;
				
		mDataFiles.AddCanonicalFile(filename);
		
		FSim.LogFile("FProtoTileManager::AddProtoTiles: Complete, loaded " + (mProtoTilesByID.Count - oldCount) + " ProtoTiles from '" + filename + "'.");

		return true;
	}

	/// <summary>
	/// Each comma-separated name is trimmed, so "Stone, Cave" yields two IDs. An empty segment, as
	/// in "A,,B", registers a tag with an empty name.
	/// </summary>
	public static HashSet<int> GetTagsForString(string tagsString)
	{
		HashSet<int> tags = new HashSet<int>();
		if (string.IsNullOrEmpty(tagsString))
			return tags;

		string[] tagsArray = tagsString.Split(',');
		foreach (string tagString in tagsArray)
		{
			int tag = GetOrCreateTag(tagString.Trim());
			tags.Add(tag);
		}

		return tags;
	}

	/// <summary>
	/// A tile's ID is the current list count. A tile that fails is skipped with continue and does
	/// not use up an ID.
	/// </summary>
	public static bool LoadXml(XmlElement root)
	{
		foreach (XmlElement child in root.Elements())
		{
			if (child.Name == "TagGroup")
			{
				HashSet<int> newTags = GetTagsForString(child.GetAttrib("Tags"));
				// Push and sync before recursing, then pop and sync after. This way nested tiles
				// see the group's tags and later siblings do not.
				mTagLoadStack.Push(newTags);
				SyncCurrentTags();
				LoadXml(child);
				mTagLoadStack.Pop();
				SyncCurrentTags();
			}
			else if(child.Name == "Tile")
			{
				FProtoTile protoTile = null;
				int id = mProtoTilesByID.Count;
				string parentTileName = child.GetAttrib("Parent", "");

				if (!string.IsNullOrEmpty(parentTileName))
				{
					// The parent must already be registered, by sprite name or alias, earlier in
					// load order.
					FProtoTile parentProto = GetProtoTile(parentTileName);
					if (parentProto == null)
					{
						FSim.Error("FProtoTileManager::LoadXml: Error, '" + child.GetAttrib("Name") + "' specified non-existent parent '" + parentTileName + "'.");
						continue;
					}
					// The copy takes the new ID, and this child's XML then overrides the inherited
					// values.
					protoTile = parentProto.DeepCopy(id);
				}
				
				if (protoTile == null)
				{
					protoTile = new FProtoTile(id);
				}
				

				if (!protoTile.LoadXml(child, mCurrentTags))
				{
					child.Error("FProtoTileManager::LoadXml: Error, LoadXml failed on PUID=" + id + ".");
					continue;
				}

				// A duplicate sprite name fails the element, and the tile is added to neither
				// registry.
				FProtoTile existingTile = mProtoTilesByName.Get(protoTile.SpriteName, null);
				if (existingTile != null)
				{
					child.Fail(string.Format("'{0}' is trying to use the sprite name '{1}' that is already used by '{2}'",
						protoTile,
						protoTile.SpriteName,
						existingTile));
					continue;
				}

				mProtoTilesByID.Add(protoTile);
				mProtoTilesByName.Add(protoTile.SpriteName, protoTile);

				// A clashing alias is skipped on its own; the tile and its other aliases stay
				// registered.
				foreach (string alias in protoTile.Aliases)
				{
					existingTile = mProtoTilesByName.Get(alias, null);
					if (existingTile != null)
					{
						child.Fail(string.Format("'{0}' is trying to declare alias '{1}' that is already used by '{2}'",
							protoTile,
							alias,
							existingTile));
						continue;
					}
					mProtoTilesByName.Add(alias, protoTile);
				}

				// Each generated slice takes the next ID after the wall, in the order BackRight,
				// BackLeft, FrontRight, FrontLeft.
				if(protoTile.AutoSlice && protoTile.Wall)
				{
					GenerateAutoSlice(child, protoTile, "BackRight", FProtoTile.SliceData.TestDirection.ZPlus);
					GenerateAutoSlice(child, protoTile, "BackLeft", FProtoTile.SliceData.TestDirection.XMinus);
					GenerateAutoSlice(child, protoTile, "FrontRight", FProtoTile.SliceData.TestDirection.XPlus);
					GenerateAutoSlice(child, protoTile, "FrontLeft", FProtoTile.SliceData.TestDirection.ZMinus);
				}
			}
			else if (child.Name == "Lighting")
			{
				FProtoTileLightingData data = new FProtoTileLightingData();
				if(!data.LoadXml(child))
				{
					child.Error("FProtoTileManager::LoadXml: Error, LoadXml failed to load lighting data");
					continue;
				}

				// Dictionary.Add throws if a set with the same name was already loaded.
				mLightingDataByName.Add(data.Name, data);
			}

		}

		return true;
	}

	/// <summary>
	/// The slice entry is added to the wall's Slices before the duplicate check, so it remains
	/// there even when registration fails. Its lighting name is "Wall" plus the suffix, for example
	/// "WallBackRight".
	/// </summary>
	private static bool GenerateAutoSlice(XmlElement child, FProtoTile newProtoTile, string sliceName, FProtoTile.SliceData.TestDirection direction)
	{
		string newName = MakeSliceNameFromBaseName(newProtoTile.SpriteName, sliceName);
		FProtoTile.SliceData newSliceData = new FProtoTile.SliceData(newName);
		newSliceData.Test = direction;
		newProtoTile.Slices.Add(newSliceData);

		FProtoTile sliceTile = new FProtoTile(mProtoTilesByID.Count);
		sliceTile.LoadAsAutoSlice(newName, "Wall" + sliceName, newProtoTile);

		if (mProtoTilesByName.Get(sliceTile.SpriteName, null) != null)
		{
			child.Fail(string.Format("Failed to autoslice '{0}' because slice '{1}' already exists", 
				newProtoTile, 
				newName));
			return false;
		}

		mProtoTilesByID.Add(sliceTile);
		mProtoTilesByName.Add(sliceTile.SpriteName, sliceTile);

		return true; 
	}

	/// <summary>
	/// "Walls/Stone/Brick" with "BackRight" becomes "WallsSlices/Stone/BrickBackRight", while a
	/// name without '/' such as "Brick" becomes "BrickBackRight".
	/// </summary>
	private static string MakeSliceNameFromBaseName(string baseName, string appendage)
	{
		string[] pathComponents = baseName.Split('/');
		if (pathComponents.Length < 2)
			return baseName + appendage;

		string result = pathComponents[0] + "Slices";
		for (int i = 1; i < pathComponents.Length; i++)
			result += "/" + pathComponents[i];

		result += appendage;

		return result;
	}

	/// <summary>
	/// The name may be either a sprite name or an alias.
	/// </summary>
	public static FProtoTile GetProtoTile(string name)
	{
		if(string.IsNullOrEmpty(name))
			return null;

		FProtoTile protoTile;
		if (!mProtoTilesByName.TryGetValue(name, out protoTile))
			return null;

		return protoTile;
	}

	/// <summary>
	/// Returns null for any ID outside the loaded range.
	/// </summary>
	public static FProtoTile GetProtoTile(int id)
	{
		if(id < 0 || id >= mProtoTilesByID.Count)
			return null;

		return mProtoTilesByID[id];
	}

	public static FProtoTileLightingData GetLightingData(string name)
	{
		if(string.IsNullOrEmpty(name))
			return null;

		FProtoTileLightingData lData;
		if (!mLightingDataByName.TryGetValue(name, out lData))
			return null;

		return lData;
	}

	/// <summary>
	/// Leaves the tag stack and the data file list untouched. Recreating "All" gives it ID 0 again,
	/// matching AllTagID.
	/// </summary>
	public static void Clear()
	{
		mProtoTilesByName.Clear();
		mProtoTilesByID.Clear();
		mLightingDataByName.Clear();
		mTagsByName.Clear();
		TagsByID.Clear();
		GetOrCreateTag("All");
	}

	public static FDataFileList GetDataFiles()
	{
		return mDataFiles;
	}

	public static int Count
	{
		get
		{
			return mProtoTilesByID.Count;
		}
	}

	/// <summary>
	/// Rebuilds the set from scratch, so tags from a popped group disappear.
	/// </summary>
	public static void SyncCurrentTags()
	{
		mCurrentTags.Clear();
		foreach(HashSet<int> tags in mTagLoadStack)
		{
			mCurrentTags.UnionWith(tags);
		}
	}
}
