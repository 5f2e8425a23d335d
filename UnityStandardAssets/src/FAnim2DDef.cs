/*
 * Loads a three-level animation definition from XML. FAnim2DDef holds FAnim2DSet objects keyed by
 * animation type ID, and each set holds weighted FAnim2DEntry clips, each with its own facing.
 * Loading runs top-down: each level reads its attributes, optionally swaps its sprite material for
 * a named one (falling back to the manager's default when that lookup returns null), and passes
 * its material to its children as their starting material. Entries take their timing defaults from
 * the set that owns them. After loading, a set picks an entry by weighted random draw or by
 * closest facing, and the def records in a bit array which facings any of its sets use, which the
 * facing-stepping helpers can scan; a def is saved in binary by name only and resolved back
 * through FAnim2DDefManager.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

public class FAnim2DEntry
{
	/// <summary>
	/// The eight compass facings are numbered in order around the circle, so neighbouring values
	/// are neighbouring directions and DownLeft (7) wraps back to Left (0); AbsFacingDistance and
	/// the next/previous helpers rely on this numbering.
	/// </summary>
	[SaveEnum]
		public enum AnimFacing
	{
		/// <summary>
		/// Invalid and None are negative, so GetFacingsUsed never marks them in the facing bit
		/// array.
		/// </summary>
		Invalid = -2,
		None = -1,			// Invalid choice
		Left = 0,
		UpLeft = 1,
		Up = 2,
		UpRight = 3,
		Right = 4,
		DownRight = 5,
		Down = 6,
		DownLeft = 7,
	};
	
	public string Name{ get { return mName; } }
	protected string mName;
	
	/// <summary>
	/// Overwritten by LoadXml from the Facing attribute.
	/// </summary>
	protected AnimFacing mFacing = AnimFacing.Down;
	
	public string SpriteSheet{ get { return mSpriteSheet; } }
	protected string mSpriteSheet;
	
	public string SecondSpriteSheet{ get; protected set; }
	
	public int FPS{ get { return mFPS; } }
	protected int mFPS;
	
	public int Loops{ get { return mLoops; } }
	protected int mLoops;

	public int FrameStart{ get { return mFrameStart; } }
	protected int mFrameStart;
	
	public int FrameEnd{ get { return mFrameEnd; } }
	protected int mFrameEnd;
	
	public bool Reversed{ get { return mReversed; } }
	protected bool mReversed;
	
	public bool RandomStartFrame{ get { return mRandomStartFrame; } }
    protected bool mRandomStartFrame;
	
	public float ImpactFrameLengthExtension{get{ return mImpactFrameLengthExtension;}}
	protected float mImpactFrameLengthExtension;
	
	public int CommitUntilAnimFrame{get{ return mCommitUntilAnimFrame;}}
	protected int mCommitUntilAnimFrame;
	
	public AnimFacing Facing{get{ return mFacing;}}
	
	public int Rotation{ get { return mRotation; } }
	protected int mRotation;

	public bool FlipX{ get { return mFlipX; } }
	protected bool mFlipX;

	public bool FlipY{ get { return mFlipY; } }
	protected bool mFlipY;

	public int Weight{ get { return mWeight; } }
	/// <summary>
	/// Relative share of this entry in FAnim2DSet.Select; an entry with weight 0 is never chosen.
	/// </summary>
	protected int mWeight = 1;
	
	public float LoopInterval{ get { return mLoopInterval; } }
	protected float mLoopInterval;
	
	public FPoint2 ObstructionSize{ get { return mObstructionSize; } }
	/// <summary>
	/// LoadXml reads SizeX into x and SizeY into z.
	/// </summary>
	protected FPoint2 mObstructionSize = new FPoint2(1,1);

	protected List<FAnimTag> mTags = new List<FAnimTag>();
	
	public FAnim2DSet AnimSet{ get; protected set; }

	public Material SpriteMaterial{ get; protected set; }
	
	public Dictionary<int, float> FrameLengthOverrides{ get { return mFrameLengthOverrides; } }
	/// <summary>
	/// Keyed by frame number; LoadXml only stores durations strictly greater than 1.
	/// </summary>
	protected Dictionary<int, float> mFrameLengthOverrides = new Dictionary<int, float>();

	/// <summary>
	/// The material passed in is the owning set's material and is kept unless the XML names
	/// another.
	/// </summary>
	public FAnim2DEntry(Material spriteMaterial)
	{
		SpriteMaterial = spriteMaterial;
	}

	// Old versions stored facings with a different numbering.
	static public FAnim2DEntry.AnimFacing GetFacingFromOldVersion(AnimFacing old)
	{
		// Values outside 0–8 stay None; for example an old value of 5 maps to UpLeft (1).
		AnimFacing result = AnimFacing.None;
		
		switch((int)old)
		{
		case 0:
			result = AnimFacing.None;
			break;
		case 1:
			result = AnimFacing.Left;
			break;
		case 2:
			result = AnimFacing.Up;
			break;
		case 3:
			result = AnimFacing.Right;
			break;
		case 4:
			result = AnimFacing.Down;
			break;
		case 5:
			result = AnimFacing.UpLeft;
			break;
		case 6:
			result = AnimFacing.DownLeft;
			break;
		case 7:
			result = AnimFacing.UpRight;
			break;
		case 8:
			result = AnimFacing.DownRight;
			break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Swaps DownLeft and DownRight and returns every other facing unchanged.
	/// </summary>
	static public FAnim2DEntry.AnimFacing GetFacingFromOldVersion2(AnimFacing old)
	{
		AnimFacing result = AnimFacing.None;
		
		if(old == AnimFacing.DownLeft)
		{
			result = AnimFacing.DownRight;
		}
		else if (old == AnimFacing.DownRight)
		{
			result = AnimFacing.DownLeft;
		}
		else
		{
			return old;
		}
		
		return result;
	}

	/// <summary>
	/// Returns false only when the SpriteSheet attribute is absent, and AnimSet is assigned before
	/// that check; the set's own attributes must already be loaded, because they supply the
	/// defaults for the timing attributes below.
	/// </summary>
	public bool LoadXml(FAnim2DSet set, XmlElement root)
	{
		AnimSet = set;

		mSpriteSheet = root.GetAttrib("SpriteSheet");

		if (mSpriteSheet == null)        
		{                
			return false;        
		}

		SecondSpriteSheet = root.GetAttrib("SecondSpriteSheet");

 		string spriteMaterialName = root.GetAttrib("SpriteMaterial");

		// A named material that cannot be found falls back to the manager's default, not to the
		// material given to the constructor.
		if(string.IsNullOrEmpty(spriteMaterialName) == false)
		{
			SpriteMaterial = FAssetBundleManager.Get<Material>(spriteMaterialName);

			if(SpriteMaterial == null)
			{
				SpriteMaterial = FAnim2DDefManager.DefaultSpriteMaterial;
			}
		}

        mWeight = root.GetAttrib("Weight", 1);

		string facingString = root.GetAttrib("Facing");

        // A missing or unparseable facing yields None, which is reported through root.Fail.
        mFacing = FEnum.Parse<AnimFacing>(facingString, AnimFacing.None);
        if (mFacing == AnimFacing.None)
        {
            root.Fail("Missing or incorrect facing: " + facingString);
        }

        // AnimType is the numeric type ID, so type 3 facing Up gives the name "3_Up".
        mName = set.AnimType + "_" + mFacing.ToString();

        mFlipX = root.GetAttrib("FlipX", false);
        mFlipY = root.GetAttrib("FlipY", false);

        // Each timing value falls back to the owning set's value when the attribute is absent.
        mFrameStart = root.GetAttrib("FrameStart", set.FrameStart);
        mFrameEnd = root.GetAttrib("FrameEnd", set.FrameEnd);
        mFPS = root.GetAttrib("FPS", set.FPS);
        mLoops = root.GetAttrib("Loops", set.Loops);
        mLoopInterval = root.GetAttrib("LoopInterval", set.LoopInterval);
        mReversed = root.GetAttrib("Reversed", set.Reversed);
		mRotation = root.GetAttrib("Rotation", set.Rotation);
        mRandomStartFrame = root.GetAttrib("RandomStartFrame", set.RandomStartFrame);
        mImpactFrameLengthExtension = root.GetAttrib("ImpactFrameLengthExtension", set.ImpactFrameLengthExtension);
        mCommitUntilAnimFrame = root.GetAttrib("CommitUntilAnimFrame", set.CommitUntilAnimFrame);

        mObstructionSize.x = root.GetAttrib("SizeX", mObstructionSize.x);
        mObstructionSize.z = root.GetAttrib("SizeY", mObstructionSize.z);

        // now read sub-nodes (events/tags)
		foreach (System.Xml.XmlNode xmlEventTag in root.ChildNodes)
		{
			if (xmlEventTag.NodeType != XmlNodeType.Element)
				continue;
			
			if (xmlEventTag.Name == "Tag")
			{
				FAnimTag tag = FAnimTag.CreateFromXml(xmlEventTag as XmlElement);
				
				if (tag != null)
					mTags.Add(tag);
			}
			else if (xmlEventTag.Name == "FrameLengthOverride")
			{
				XmlElement xmlOverride = xmlEventTag as XmlElement;

				// The defaults of -1 and 1.0 make an override that lacks Frame or Duration fail
				// the check below; a second override for the same frame makes Dictionary.Add
				// throw.
				int frame = xmlOverride.GetAttrib("Frame", -1);
				float duration = xmlOverride.GetAttrib("Duration", 1.0f);

				if (frame >= 0 && duration > 1.0f)
				{
					mFrameLengthOverrides.Add(frame, duration);
				}
			}
		}

		// OrderBy is a stable sort, so tags on the same frame keep their XML order.
		mTags = mTags.OrderBy(tag => tag.Frame).ToList();

		return true;
	}

	/// <summary>
	/// Fires every tag whose frame equals currentFrame; a tag without PlayOnLoops fires only when
	/// firstRun is true.
	/// </summary>
	public void EvaluateTags(FAnimation animation, int currentFrame, int totalFrames, int actionID, IAnim2DTagResponder TagResponder, bool firstRun)
	{
		for (int i=0; i<mTags.Count; i++)
		{
			if (mTags[i].Frame == currentFrame)
			{
				if (mTags[i].PlayOnLoops || firstRun)
				{
					TagResponder.FireTag(animation, mTags[i], actionID);
				}
			}
		}
	}

	public int GetTagCount(AnimTagTypes tagType, bool primary)
	{
		int result = 0;

		for (int i=0; i<mTags.Count; i++)
		{
			if (mTags[i].TagType == tagType && mTags[i].Primary == primary)
			{
				result++;
			}
		}

		return result;
	}

	/// <summary>
	/// Tags are clamped in place and not re-sorted afterwards.
	/// </summary>
	public void ClampTagFrames(int low, int high)
	{
		for (int i=0; i<mTags.Count; i++)
		{
			mTags[i].ClampFrame(low, high);
		}
	}

	public override string ToString()
	{
		return string.Format ("[FAnim2DEntry: Name={0}, Facing={1}, Weight={2}, FlipX={3}, FlipY={4}, SpriteSheet={5}, FrameStart={6}, FrameEnd={7}, FPS={8}, Loops={9}, Reversed={10}, Rotation={11}]", Name, Facing, Weight, FlipX, FlipY, mSpriteSheet, mFrameStart, mFrameEnd, mFPS, mLoops, mReversed, mRotation);
	}

	/// <summary>
	/// Shortest step count around the eight-facing circle, from 0 to 4; for example Left (0) and
	/// DownLeft (7) differ by 7, which becomes 8 - 7 = 1.
	/// </summary>
	static public int AbsFacingDistance(AnimFacing a, AnimFacing b)
	{
		int diff = Mathf.Abs((int)a - (int)b);

		if (diff > 4)
		{
			// Faster going the other way.
			diff = 8 - diff;
		}
		
		return diff;
	}

	/// <summary>
	/// Steps forward and wraps from DownLeft to Left, skipping facings whose bit is clear; a null
	/// array treats every facing as valid. Example: from Up with only Left and Right marked,
	/// UpRight is skipped and Right is returned. For a compass facing with no other facing marked,
	/// the scan comes back around and returns currentFacing.
	/// </summary>
	static public AnimFacing GetNextFacing(AnimFacing currentFacing, BitArray facingsUsed)
	{
		AnimFacing next = currentFacing;

		do
		{
			if (next < AnimFacing.DownLeft)
			{
				next++;
			}
			else
			{
				next = AnimFacing.Left;
			}

			if (facingsUsed == null || facingsUsed.Get((int)next))
			{
				// We are given a list of valid states. Going left may require scanning past
				// invalid states. Loop with caps around.
				break;
			}
		} 
		while (next != currentFacing);

		return next;
	}

	/// <summary>
	/// Mirror of GetNextFacing: steps backward and wraps from Left to DownLeft.
	/// </summary>
	static public AnimFacing GetPreviousFacing(AnimFacing currentFacing, BitArray facingsUsed)
	{
		AnimFacing next = currentFacing;

		do
		{
			if (next > AnimFacing.Left)
			{
				next--;
			}
			else
			{
				next = AnimFacing.DownLeft;
			}

			if (facingsUsed == null || facingsUsed.Get((int)next))
			{
				// We are given a list of valid states. Going left may require scanning past
				// invalid states. Loop with caps around.
				break;
			}
		} 
		while (next != currentFacing);

		return next;
	}
};

public class FAnim2DSet
{
	/// <summary>
	/// Stays -1 until LoadXml succeeds; the other set-level values act as defaults for the entries.
	/// </summary>
	protected int mAnimType = -1;
	protected int mFPS;
	protected int mLoops;
	protected float mLoopInterval;
	protected int mFrameStart;
	protected int mFrameEnd;
	protected bool mReversed;
	protected bool mRandomStartFrame;
    protected bool mDisableProjectileBlocking;
	protected float mImpactFrameLengthExtension;
	protected int mCommitUntilAnimFrame;
	protected int mRotation;
	/// <summary>
	/// Sum of the weights of the entries that loaded successfully.
	/// </summary>
	protected int mTotalWeight;

	protected List<FAnim2DEntry> mAnimEntries = new List<FAnim2DEntry>();

	public int AnimType{get{return mAnimType;}}
	public int FPS{get{return mFPS;}}
	public int Loops{get{return mLoops;}}
	public float LoopInterval{get{return mLoopInterval;}}
	public int FrameStart{get{return mFrameStart;}}
	public int FrameEnd{get{return mFrameEnd;}}
	public bool Reversed{get{return mReversed;}}
	public bool RandomStartFrame{get{return mRandomStartFrame;}}
    public bool DisableProjectileBlocking{get{return mDisableProjectileBlocking;}}
	public float ImpactFrameLengthExtension{ get { return mImpactFrameLengthExtension; } }
	public int CommitUntilAnimFrame{ get { return mCommitUntilAnimFrame; } }
	public int Rotation{ get { return mRotation; } }
	
	public List<FAnim2DEntry> AnimEntries{ get { return mAnimEntries; } }

	public Material SpriteMaterial{ get; protected set; }

	public FAnim2DSet(Material spriteMaterial)
	{
		SpriteMaterial = spriteMaterial;
	}
	
	/// <summary>
	/// Fails only when the Type attribute is missing or empty, since GetOrCreateAnimTypeID returns
	/// -1 for those; an unknown type name is given a new ID instead of being rejected.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		mAnimType = FAnim2DDefManager.GetOrCreateAnimTypeID(root.GetAttribute("Type"));

		if (mAnimType < 0)
		{
			return false;
		}

		// Defaults when absent: frames -1, 15 FPS, one loop, no interval, not reversed, no
		// rotation.
		mFrameStart = root.GetAttrib("FrameStart", -1);
		mFrameEnd = root.GetAttrib("FrameEnd", -1);
		mFPS = root.GetAttrib("FPS", 15);
		mLoops = root.GetAttrib("Loops", 1);
		mLoopInterval = root.GetAttrib("LoopInterval", 0.0f);
		mReversed = root.GetAttrib("Reversed", false);
		mRotation = root.GetAttrib("Rotation", 0);
		mRandomStartFrame = root.GetAttrib("RandomStartFrame", false);
        mDisableProjectileBlocking = root.GetAttrib("DisableProjectileBlocking", false);
		mImpactFrameLengthExtension = root.GetAttrib("ImpactFrameLengthExtension", 0.0f);
		mCommitUntilAnimFrame = root.GetAttrib("CommitUntilAnimFrame", 0);

		string spriteMaterialName = root.GetAttrib("SpriteMaterial");

        if(string.IsNullOrEmpty(spriteMaterialName) == false)
        {
            SpriteMaterial = FAssetBundleManager.Get<Material>(spriteMaterialName);

            if(SpriteMaterial == null)
            {
                SpriteMaterial = FAnim2DDefManager.DefaultSpriteMaterial;
            }
        }
		
		// Now read the sub nodes
		foreach (System.Xml.XmlNode xmlClip in root.ChildNodes)
		{
			// Only Anim elements become entries, and an entry whose LoadXml fails is dropped
			// without adding to the total weight.
			if(xmlClip.NodeType != XmlNodeType.Element || xmlClip.Name != "Anim")
			{
				continue;
			}
			
			FAnim2DEntry clip = new FAnim2DEntry(SpriteMaterial);
			
			if (clip.LoadXml(this, xmlClip as XmlElement))
			{
				mAnimEntries.Add(clip);

				mTotalWeight += clip.Weight;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Walks the running total of weights and returns the first entry whose total exceeds the draw.
	/// With weights 1 and 3 the totals are 1 and 4, so a draw of 0 picks the first entry and draws
	/// 1–3 pick the second. Returns null when no total exceeds the draw.
	/// </summary>
	public FAnim2DEntry Select(FRandom random)
	{
		int selection = random.RangeInt(0, mTotalWeight - 1);

		int offset = 0;

		foreach (FAnim2DEntry entry in mAnimEntries)
		{
			offset += entry.Weight;

			if (selection < offset)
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
	
	//====================================================================
	public FAnim2DEntry GetAnimEntryByIndex(int index)
	{
		if(mAnimEntries != null)
		{
			if(index >= 0 && index < mAnimEntries.Count)
			{
				return mAnimEntries[index];
			}
		}
		
		return null;
	}

	//====================================================================
	public FAnim2DEntry GetAnimEntryByFacing(FAnim2DEntry.AnimFacing facing, bool findNearest = false)
	{
		if(mAnimEntries == null)
		{
			return null;
		}
		
		// find the best match
		FAnim2DEntry animToUse = null;
		int bestMatchFacing = int.MaxValue; // just a number bigger than the max facing value
		
		for(int animIndex = 0; animIndex < mAnimEntries.Count; ++animIndex)
		{
			FAnim2DEntry currentAnim = mAnimEntries[animIndex];

			int animFacingDiff = FAnim2DEntry.AbsFacingDistance(facing, currentAnim.Facing);
			
			if (animFacingDiff < bestMatchFacing)
			{
				if (animFacingDiff == 0)
				{
					// This is the one we want.
					return currentAnim;
				}

				// This is the best match.
				animToUse = currentAnim;
				bestMatchFacing = animFacingDiff;
			}
		}
		
		if (!findNearest)
		{
			if (bestMatchFacing > 0)
			{
				// If we found no exact matches, return null.
				return null;
			}
		}
		
		return animToUse;
	}

	/// <summary>
	/// Compares by reference, so only the same instance is found.
	/// </summary>
	public int GetIndexForAnimEntry(FAnim2DEntry entry)
	{
		if(mAnimEntries == null)
		{
			return -1;
		}
		
		for(int animEntryIndex = 0; animEntryIndex < mAnimEntries.Count; ++animEntryIndex)
		{
			if(mAnimEntries[animEntryIndex] == entry)
			{
				return animEntryIndex;
			}
		}
		
		return -1;
	}
	
	public override string ToString()
	{
		return string.Format("[FAnim2DSet: AnimType={0}]", AnimType);
	}

	/// <summary>
	/// Only sets bits and never clears them, so calling it for several sets builds their union;
	/// negative facings are skipped.
	/// </summary>
	public void GetFacingsUsed(BitArray facingsUsed)
	{
		if(mAnimEntries == null)
		{
			return;
		}

		for (int i=0; i<mAnimEntries.Count; i++)
		{
			int facingID = (int)mAnimEntries[i].Facing;
			
			if (facingID >= 0 && facingID < facingsUsed.Length)
			{
				facingsUsed.Set(facingID, true);
			}
		}
	}
};

public class FAnim2DDef
{
	public string Name{ get { return mName; } }
	protected string mName;

	public bool LogicDriven{ get { return mLogicDriven; } }
	protected bool mLogicDriven;
	
	public Dictionary<int, FAnim2DSet> AnimSets{ get { return mAnimSets; } }
	protected Dictionary<int, FAnim2DSet> mAnimSets = new Dictionary<int, FAnim2DSet>();

	public Material SpriteMaterial{ get; protected set; }

	public BitArray FacingsUsed { get { return mFacingsUsed; } }
	/// <summary>
	/// Eight bits, one per compass facing from Left (0) to DownLeft (7).
	/// </summary>
	protected BitArray mFacingsUsed = new BitArray((int)FAnim2DEntry.AnimFacing.DownLeft + 1);

	public FAnim2DDef(Material spriteMaterial)
	{
		SpriteMaterial = spriteMaterial;
	}
	
	/// <summary>
	/// Returns false only when the Name attribute is missing. Each child element becomes a set, and
	/// two sets with the same type make Dictionary.Add throw. The facing bits are filled in after
	/// all sets load.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");

		if (mName == null)
		{
			return false;
		}

		mLogicDriven = root.GetAttrib("LogicDriven", false);

		string spriteMaterialName = root.GetAttrib("SpriteMaterial");

		if(string.IsNullOrEmpty(spriteMaterialName) == false)
		{
			SpriteMaterial = FAssetBundleManager.Get<Material>(spriteMaterialName);

			if(SpriteMaterial == null)
			{
				SpriteMaterial = FAnim2DDefManager.DefaultSpriteMaterial;
			}
		}

		foreach (System.Xml.XmlNode xmlAnimSet in root.ChildNodes)
		{
			if(xmlAnimSet.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			FAnim2DSet animSet = new FAnim2DSet(SpriteMaterial);

			if(animSet.LoadXml(xmlAnimSet as XmlElement))
			{
				mAnimSets.Add(animSet.AnimType, animSet);
			}
		}

		foreach (var animSet in mAnimSets.Values)
		{
			animSet.GetFacingsUsed(mFacingsUsed);
		}

		return true;
	}

	public FAnim2DSet GetAnimSet(int animType)
	{
		FAnim2DSet animSet;

		if (!mAnimSets.TryGetValue(animType, out animSet))
		{
			return null;
		}

		return animSet;
	}

	public FAnim2DEntry SelectForType(int animType, FRandom random)
	{
		FAnim2DSet animSet = GetAnimSet(animType);

		if (animSet == null)
		{
			return null;
		}

		return animSet.Select(random);
	}

	public bool HasAnim(int animType)
	{
		FAnim2DSet animSet = GetAnimSet(animType);

		if (animSet == null)
		{
			return false;
		}

		return animSet.HasEntries();
	}

	/// <summary>
	/// Writes a presence flag followed by the name; a null def or an empty name writes only false.
	/// </summary>
	public static void SaveRef(FBinWriter writer, FAnim2DDef animDef)
	{
		if (animDef == null || string.IsNullOrEmpty(animDef.Name))
		{
			writer.Write(false);
			return;
		}

		writer.Write(true);
		writer.Write(animDef.Name);
	}

	/// <summary>
	/// Reads the same layout as SaveRef and resolves the name through the manager, so the result is
	/// null when no def of that name is currently loaded.
	/// </summary>
	public static FAnim2DDef LoadRef(FBinReader reader)
	{
		bool valid = reader.ReadBool();

		if (!valid)
		{
			return null;
		}

		return FAnim2DDefManager.GetAnimDef(reader.ReadString());
	}

	public override string ToString()
	{
		return string.Format("[FAnim2DDef: Name={0}]", Name);
	}

};
