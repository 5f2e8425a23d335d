/*
 * Loads animation definitions from XML and picks clips from them. A manager holds named
 * definitions, each definition maps an animation type ID to a set, and each set holds weighted
 * entries whose tags are sorted by clip fraction. Type names become dense integer IDs through
 * shared static tables, which are seeded with the AnimTypes enum names. Loading runs top-down from
 * manager to definition to set to entry to tag, and a child element that fails to load is skipped
 * rather than failing its parent. FAnimation separately turns an FPS and per-frame overrides into
 * a duration for each frame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class FAnimation
{
	public string Name { get; set; }
	public Sprite[] Frames { get; set; }
	public float[] FrameDurations { get; set; }
	public FAnim2DEntry AnimEntry { get; set; }

	public FAnimation(string name, Sprite[] frameList, FAnim2DEntry entry)
	{
		Name = name;
		// With no entry, only Name is set; Frames, FrameDurations and AnimEntry stay null, so
		// callers must check them before indexing.
		if(entry == null) { return; }

		Frames = frameList;
		FrameDurations = new float[Frames.Length];

		for(int I = 0; I < Frames.Length; ++I)
		{
			// Overrides are keyed by frame index and divided by FPS like the default, so an
			// override counts frame lengths; a frame without one lasts 1/FPS, e.g. 1/12 at 12 FPS.
			if(entry.FrameLengthOverrides.ContainsKey(I))
			{
				FrameDurations[I] = entry.FrameLengthOverrides[I] / entry.FPS;
			}
			else
			{
				FrameDurations[I] = 1f / entry.FPS;
			}
		}

		AnimEntry = entry;
	}

	public int GetAnimType()
	{
		// Returns -1 when there is no entry, or the entry has no set; -1 is the same value used
		// elsewhere for an unknown type ID.
		if (AnimEntry == null)
		{
			return -1;
		}
		
		if (AnimEntry.AnimSet == null)
		{
			return -1;
		}
		
		return AnimEntry.AnimSet.AnimType;
	}

}

public abstract class FAnimState
{
	public abstract float Duration { get; }
	public abstract float CurrentTime { get; }
	public abstract float Speed { get; }
	public abstract bool Enabled { get; }
}

public class FAnimEntry
{
	protected string mName;
	protected int mWeight = 1;
	protected float mCrossfadeTime = 0.3f;
	protected List<FAnimTag> mTags = new List<FAnimTag>();

	/// <summary>
	/// Animator.StringToHash of Name. It is compared with AnimatorStateInfo.shortNameHash so the
	/// Animator path can tell whether the current state is this clip.
	/// </summary>
	public int	NameHash;
	public string Name { get { return mName; } }
	public int Weight { get { return mWeight; } }
	public float CrossfadeTime {get { return mCrossfadeTime; } }

	public bool LoadXml(XmlElement root)
	{
		// A missing Name fails the entry, so FAnimSet leaves it out of both the set and the total
		// weight.
		mName = root.GetAttrib("Name");
		if(mName == null) { return false; }
		NameHash = Animator.StringToHash(mName);

		mWeight = root.GetAttrib("Weight", 1);
		// Weight defaults to 1, and CrossfadeTime keeps 0.3 when the attribute is absent.
		mCrossfadeTime = root.GetAttrib("CrossfadeTime", mCrossfadeTime);

		foreach (XmlNode child in root.ChildNodes)
		{
			if(child.NodeType != XmlNodeType.Element) { continue; }

			// A child with an unknown type, or one that fails its own LoadXml, comes back null and
			// is dropped.
			FAnimTag tag = FAnimTag.CreateFromXml(child as XmlElement);
			if(tag != null) { mTags.Add(tag); }
		}

		// Sorting by Percentage makes tags fire in clip order within one window. OrderBy is
		// stable, so tags with equal percentages keep their document order.
		mTags = mTags.OrderBy(tag => tag.Percentage).ToList();

		return true;
	}

	public void EvaluateTags(float startTime, float endTime, float animDuration, int actionID, IAnimTagResponder TagResponder)
	{
		// An empty window fires nothing, so repeated calls at an unchanged time cannot fire a tag
		// twice.
		if(startTime == endTime) { return; }

		for (int I=0; I < mTags.Count; ++I)
		{
			// Percentage is a fraction of the clip, e.g. 0.5 on a 2 s clip gives 1.0. The window
			// (startTime, endTime] excludes its start, so 0.8 to 1.0 fires the tag and the next
			// window, 1.0 to 1.4, does not. A tag at 0 fires only for a window that starts at 0.
			float tagTime = mTags[I].Percentage * animDuration;
			if ((tagTime == 0f && startTime == 0f) || (tagTime > startTime && tagTime <= endTime))
			{
				TagResponder.FireTag(mTags[I], actionID);
			} 
		}
	}

	public int GetTagCount(AnimTagTypes tagType, bool primary)
	{
		int count = 0;
		for (int I = 0; I < mTags.Count; ++I)
		{
			if(mTags[I].TagType == tagType && mTags[I].Primary == primary)
			{
				count += 1;
			}
		}
		return count;
	}

	/// <summary>
	/// Clears per-play tag state, such as a sound tag's HasPlayed, so the next play can fire the
	/// tag again.
	/// </summary>
	public void ResetTags()
	{
		for (int I=0; I < mTags.Count; ++I)
		{
			mTags[I].Reset();
		}
	}

	public override string ToString ()
	{
		return string.Format ("[FAnimEntry: Name={0}, Weight={1}]", Name, Weight);
	}

	/// <summary>
	/// Returns the list itself, so changes made through it alter what EvaluateTags fires.
	/// </summary>
	public List<FAnimTag> GetAllTags()
	{
		return mTags;
	}
}

public class FAnimSet
{
	protected int mAnimType = -1;
	protected int mTotalWeight;
	protected List<FAnimEntry> mAnimEntries = new List<FAnimEntry>();

	public int AnimType { get { return mAnimType; } }

	public bool LoadXml(XmlElement root)
	{
		// XmlElement.GetAttribute returns an empty string for a missing Type, which maps to -1 and
		// fails the set. Any other name gets an ID, either new or existing.
		mAnimType = FAnimDefManager.GetOrCreateAnimTypeID(root.GetAttribute("Type"));
		if(mAnimType < 0) { return false;}

		foreach (XmlNode child in root.ChildNodes)
		{
			if(child.NodeType != XmlNodeType.Element) { continue; }

			// Only Anim elements become entries; any other element is ignored.
			if(child.Name == "Anim")
			{
				FAnimEntry entry = new FAnimEntry();
				if(entry.LoadXml(child as XmlElement))
				{
					mAnimEntries.Add(entry);
					mTotalWeight += entry.Weight;
				}
			}
		}

		return true;
	}

	public FAnimEntry Select(FRandom random)
	{
		// Walks the entries, adding each weight, until the draw falls below the running sum. With
		// weights 2 and 3, draws 0 and 1 pick the first entry and draws 2 to 4 pick the second.
		// With no entries the loop ends and the method returns null.
		int rand = random.RangeInt(0, mTotalWeight - 1);
		int accumulated = 0;
		
		foreach (FAnimEntry entry in mAnimEntries)
		{
			accumulated += entry.Weight;
			if(rand < accumulated)
			{
				return entry;
			}
		}

		return null;
	}

	public bool HasEntries()
	{
		return (mAnimEntries.Count > 0);
	}

	/// <summary>
	/// Returns null for any index outside the list instead of throwing.
	/// </summary>
	public FAnimEntry GetAnimEntryByIndex(int index)
	{
		if (mAnimEntries == null) { return null; }
		if(index < 0){ return null; }
		if(index >= mAnimEntries.Count){ return null; }
		return mAnimEntries[index];
	}

	/// <summary>
	/// Matches by reference, so only an instance held in this set is found; anything else gives -1.
	/// </summary>
	public int GetIndexForAnimEntry(FAnimEntry entry)
	{
		if(mAnimEntries == null) { return -1; }
		for(int I=0; I < mAnimEntries.Count; ++I)
		{
			if(mAnimEntries[I] == entry)
			{
				return I;
			}
		}
		return -1;
	}

	public override string ToString ()
	{
		return string.Format ("[FAnimSet: AnimType={0}]", AnimType);
	}

	public List<FAnimEntry> GetAllEntries()
	{
		return mAnimEntries;
	}
}

public class FAnimDef
{
	protected string mName;
	protected Dictionary<int, FAnimSet> mAnimSets = new Dictionary<int, FAnimSet>();

	public string Name { get { return mName; } }

	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");
		if(mName == null) { return false; }

		foreach (XmlNode child in root.ChildNodes)
		{
			if(child.NodeType != XmlNodeType.Element) { continue; }

			// Each child element is read as a set, keyed by its Type attribute rather than by the
			// element name.
			FAnimSet animSet = new FAnimSet();
			if(animSet.LoadXml(child as XmlElement))
			{
				// Dictionary.Add throws ArgumentException when two sets in one definition share a
				// Type.
				mAnimSets.Add(animSet.AnimType, animSet);
			}
		}

		return true;
	}

	public FAnimSet GetAnimSet(int animType)
	{
		FAnimSet animSet;
		if(!mAnimSets.TryGetValue(animType, out animSet)) { return null; }
		return animSet;
	}

	/// <summary>
	/// Returns null when the type has no set, or when the set's Select finds no entry.
	/// </summary>
	public FAnimEntry SelectForType(int animType, FRandom random)
	{
		FAnimSet animSet = GetAnimSet(animType);
		if(animSet == null) { return null; }

		return animSet.Select(random);
	}

	public bool HasAnim(int animType)
	{
		FAnimSet set = GetAnimSet(animType);
		if(set == null) { return false; }
		return set.HasEntries();
	}

	/// <summary>
	/// Stores the definition by name behind a presence flag. LoadRef must read in the same order:
	/// the bool, then the string.
	/// </summary>
	public static void SaveRef(FBinWriter writer, FAnimDef animDef)
	{
		if(animDef == null || string.IsNullOrEmpty(animDef.Name))
		{
			writer.Write(false);
			return;
		}
		
		writer.Write(true);
		writer.Write(animDef.Name);
	}
	
	public static FAnimDef LoadRef(FBinReader reader)
	{
		if(!reader.ReadBool()) { return null; }
		// Resolves the name through FAnimDefManager, so definitions must be loaded before refs are
		// read; an unknown name gives null.
		return FAnimDefManager.GetAnimDef(reader.ReadString());
	}

	public override string ToString ()
	{
		return string.Format ("[FAnimDef: Name={0}]", Name);
	}

	public List<FAnimSet> GetAllAnimSets()
	{
		// Returns a copy, so callers cannot change the map through it.
		return new List<FAnimSet>(mAnimSets.Values);
	}
}

public class FAnimDefManager
{
	protected static Dictionary<string, int> mAnimTypeIDs = new Dictionary<string, int>();
	protected static Dictionary<int, string> mAnimReverseTypeIDs = new Dictionary<int, string>();
	protected static Dictionary<string, FAnimDef> mAnimDefs = new Dictionary<string, FAnimDef>();
	protected static List<string> mAnimDefFilenames = new List<string>();
	public static List<string> AnimDefFilenames { get { return mAnimDefFilenames; } }

	/// <summary>
	/// Seeds the type tables with the AnimTypes enum names, in Enum.GetNames order, the first time
	/// the class is used.
	/// </summary>
	static FAnimDefManager()
	{
		foreach(string name in System.Enum.GetNames(typeof(AnimTypes)))
		{
			GetOrCreateAnimTypeID(name);
		}
	}

	/// <summary>
	/// This clears the type IDs as well, then registers the AnimTypes enum names again so they keep
	/// the IDs 0, 1, 2 and so on; other names get IDs in the order they are next seen.
	/// </summary>
	protected static void Clear()
	{
		mAnimTypeIDs.Clear();
		mAnimReverseTypeIDs.Clear();
		mAnimDefs.Clear();
		foreach(string name in System.Enum.GetNames(typeof(AnimTypes)))
		{
			GetOrCreateAnimTypeID(name);
		}
	}

	/// <summary>
	/// Only queues a path for LoadAnimDefs. Clear does not remove queued paths, so adding the same
	/// path twice loads that file twice.
	/// </summary>
	public static void AddAnimDefs(string name)
	{
		mAnimDefFilenames.Add(name);
	}

	public static bool LoadAnimDefs()
	{
		// Drops everything loaded before, so each call rebuilds the definitions and type IDs from
		// the queued files.
		Clear();

		foreach(string path in mAnimDefFilenames)
		{
			XmlElement root = FUtil.LoadXmlAsset(path);
			// A missing or failing file stops the loop with false and leaves the files already
			// read loaded.
			if(root == null) { return false; }
			if(!LoadXml(root))
			{
				return false;
			}
		}
		
		return true;
	}


	public static bool LoadXml(XmlElement root)
	{
		foreach (XmlNode child in root.ChildNodes)
		{
			if(child.NodeType != XmlNodeType.Element) { continue; }

			FAnimDef animDef = new FAnimDef();
			if(animDef.LoadXml(child as XmlElement))
			{
				// Definition names must be unique across all files, otherwise Dictionary.Add
				// throws ArgumentException.
				mAnimDefs.Add(animDef.Name, animDef);
			}
		}
		
		return true;
	}

	public static FAnimDef GetAnimDef(string name)
	{
		if(name == null) { return null; }

		FAnimDef animDef;
		if(!mAnimDefs.TryGetValue(name, out animDef)) { return null; }

		return animDef;
	}

	/// <summary>
	/// Lookup only. Unlike GetOrCreateAnimTypeID, it never adds a name, and it returns -1 for a
	/// null, empty or unknown name.
	/// </summary>
	public static int GetAnimTypeID(string name)
	{
		if (name == null) { return -1; }
		if(name.Length == 0) { return -1; }
		
		int id = -1;
		if(mAnimTypeIDs.TryGetValue(name, out id)) { return id; }
		
		return -1;
	}


	public static int GetOrCreateAnimTypeID(string name)
	{
		if(name == null) { return -1; }
		if(name.Length == 0) { return -1;}

		int id = -1;
		if(mAnimTypeIDs.TryGetValue(name, out id)) { return id; }
		
		// The next ID is the current count, so IDs stay dense; e.g. with five names registered, a
		// new name gets 5. The reverse table maps each ID back to its name.
		int testID = mAnimTypeIDs.Count;
		mAnimTypeIDs.Add(name, testID);
		mAnimReverseTypeIDs.Add(testID, name);
		return testID;
	}	



	/// <summary>
	/// Returns an empty string for an unknown ID, including -1.
	/// </summary>
	public static string GetAnimTypeByID(int typeID)
	{
		string name = "";
		if(mAnimReverseTypeIDs.TryGetValue(typeID, out name)) { return name; }
		
		return "";
	}

	/// <summary>
	/// For example, an unregistered ID 7 gives "&lt;unknown&gt;(7)".
	/// </summary>
	public static string AnimTypeToStringByID(int typeID)
	{
		string name = GetAnimTypeByID(typeID); 
		if (string.IsNullOrEmpty(name)){ name = "<unknown>"; }
		
		return name + "("  + typeID + ")";
	}	
}
