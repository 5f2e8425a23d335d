/*
 * Describes events placed at a fraction of a clip; they are read from XML and fired by
 * FAnimEntry.EvaluateTags. CreateFromXml parses the Type attribute into AnimTagTypes, builds the
 * class named by that enum value's CreatesAttribute, and lets its LoadXml read the shared
 * attributes before the subclass fields. Sound tags also keep a per-play HasPlayed flag, which
 * Reset clears.
 */
using UnityEngine;
using System.Xml;

public class FAnimTag
{
	protected AnimTagTypes mTagType = AnimTagTypes.Unknown;
	protected float mPercentage;
	protected int mFrame;
	public string mWaitEvent;
	private bool mOneWaitPerEvent;
	public bool PlayOnLoops = true;
	
	public FAnimTag(AnimTagTypes tagType)
	{
		mTagType = tagType;
	}
	
	public AnimTagTypes TagType { get { return mTagType; } }
	/// <summary>
	/// A fraction of the clip length, which EvaluateTags multiplies by the duration.
	/// </summary>
	public float Percentage { get { return mPercentage; } }
	public int Frame { get { return mFrame; } }
	public string WaitEvent { get { return mWaitEvent; } }
	public bool OneWaitPerEvent { get { return mOneWaitPerEvent; } }
	/// <summary>
	/// Base tags count as primary. Subclasses may override this, and GetTagCount filters on it.
	/// </summary>
	public virtual bool Primary { get { return true; } }

	public override string ToString ()
	{
		return string.Format ("AnimTag {0} {1}  {2}", mTagType, Percentage, Time.time);
	}
	
	public virtual bool LoadXml(XmlElement root)
	{
		// Missing attributes leave Frame and Percentage at 0, which places such a tag at the clip
		// start.
		mFrame = root.GetAttrib("Frame", 0);
		mPercentage = root.GetAttrib("Percentage", 0f);
		PlayOnLoops = root.GetAttrib("PlayOnLoops", PlayOnLoops);
		mWaitEvent = root.GetAttrib("WaitEvent");
		mOneWaitPerEvent = root.GetAttrib("OneWaitPerEvent", mOneWaitPerEvent);
		
		return true;
	}

	/// <summary>
	/// For example, Frame 12 clamped to 0..9 becomes 9.
	/// </summary>
	public void ClampFrame(int low, int high)
	{
		mFrame = Mathf.Clamp(Frame, low, high);
	}

	public static FAnimTag AllocateForType(AnimTagTypes tagType)
	{
		var createsTypeAttrib = FEnum.GetEnumAttrib<CreatesAttribute>(tagType);
		if(createsTypeAttrib.CreatesType == null) { return null; }
		// The attribute's type must derive from FAnimTag. Activator.CreateInstance also needs a
		// public parameterless constructor, which both subclasses here have.
		if(!typeof(FAnimTag).IsAssignableFrom(createsTypeAttrib.CreatesType)) { return null; }
		return System.Activator.CreateInstance(createsTypeAttrib.CreatesType) as FAnimTag;
	}

	public static FAnimTag CreateFromXml(XmlElement root)
	{
		AnimTagTypes tagType = AnimTagTypes.Unknown;
		if(!FEnum.TryParse(root.GetAttrib("Type"), ref tagType)) { return null; }
		
		FAnimTag tag = FAnimTag.AllocateForType(tagType);
		if(tag == null || !tag.LoadXml(root)) { return null; }

		return tag;
	}

	public virtual void Reset()
	{
	}
}

public class FAnimTagSound : FAnimTag
{
	public FAnimTagSound() : base(AnimTagTypes.Sound)
	{
		// -1 is kept when the XML has no AnimationFadeOut.
		AnimationFadeOut = -1f;
	}
	
	protected string mSoundSetName;
	public string SoundSetName { get { return mSoundSetName; } }
	
	protected string mSoundSetNameVO;
	public string SoundSetNameVO { get { return mSoundSetNameVO; } }

	
	protected bool mOneshot;
	public bool Oneshot { get { return mOneshot; } }

	public float AnimationFadeOut { get; protected set; }
	
	protected bool mHasPlayed = false;
	public bool HasPlayed
	{
		get { return mHasPlayed; }
		set { mHasPlayed = value; }
	}
	
	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root)) { return false; }
		
		mSoundSetName = root.GetAttrib("Name");
		mSoundSetNameVO = root.GetAttrib("VOName");
		mOneshot = root.GetAttrib("Oneshot", mOneshot);
		AnimationFadeOut = root.GetAttrib("AnimationFadeOut", AnimationFadeOut);

		// A sound tag needs a Name or a VOName; with neither it fails and is dropped.
		if(string.IsNullOrEmpty(mSoundSetName) && string.IsNullOrEmpty(mSoundSetNameVO)) { return false; }
		
		return true;
	}
	
	public override void Reset()
	{
		HasPlayed = false;
	}
}

public class FAnimTagData : FAnimTag
{
	public FAnimTagData() : base(AnimTagTypes.Data)
	{
	}
	
	protected string mDataName;
	public string DataName { get { return mDataName; } }
	
	protected float mDataFloat;
	public float DataFloat { get { return mDataFloat; } }
	
	protected int mDataInt;
	public int DataInt { get { return mDataInt; } }
	
	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root)) { return false; }
		
		mDataName = root.GetAttrib("Name");
		if(!FCoreUtil.Valid(mDataName)) { return false; }
		// DataFloat and DataInt read as -1 when the attribute is absent.
		mDataFloat = root.GetAttrib("DataFloat", -1f);
		mDataInt = root.GetAttrib("DataInt", -1);
		return true;
	}
}
