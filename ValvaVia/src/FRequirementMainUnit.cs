/*
 * Tests whether any main unit of the world carries a given tag, and separately whether the app
 * runs on mobile. Tag is the stored and saved value. TagID is derived from it through
 * FSimTagManager whenever the constructor, XML or a save sets Tag, and evaluation matches on TagID
 * only.
 */
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;

public class FRequirementMainUnit : FContextRequirement
{
	//============================================================================================================
	//properties
	//============================================================================================================
	public string Tag    { get; protected set; }
	public int    TagID  { get; protected set; } = -1;

	//============================================================================================================
	//functions
	//============================================================================================================
	public override void Init()
	{
		base.Init();
	}


	public FRequirementMainUnit() {}

	/// <summary>
	/// Init runs first so that its defaults are in place before tag and negate are applied.
	/// </summary>
	public FRequirementMainUnit(string tag, bool negate = false)
	{
		Init();

		Tag       = tag;
		TagID     = FSimTagManager.GetTagID(tag);
		Negate = negate;
	}

	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		FRequirementMainUnit other = otherRequirement as FRequirementMainUnit;
		if (other == null)
			return false;
		Tag      = other.Tag;
		// TagID is copied rather than looked up again, so the copy matches on the same ID as the
		// source.
		TagID    = other.TagID;
		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementMainUnit();
		other.DeepCopy(this);
		return other;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;

		Tag = root.GetAttrib("Tag", null);
		TagID = FSimTagManager.GetTagID(Tag);

		return true;
	}

	public override EvaluateReturnCode EvaluateCore([NotNull] FContext context)
	{
		if (context == null || context.World == null)
			return EvaluateReturnCode.Failure;

		bool result = false;
		// An empty MainUnits list leaves result false; the loop stops at the first matching unit.
		for (int i = 0; i < context.World.MainUnits.Count; i++)
		{
			if (context.World.MainUnits[i].IsTag(TagID))
			{
				result = true;
				break;
			}
		}

		return EvaluateCore(result);
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		// Only Tag is written; LoadInternal rebuilds TagID from it.
		writer.WriteNullableString(Tag);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Tag = reader.ReadNullableString();
		TagID = FSimTagManager.GetTagID(Tag);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format("Tag='{0}', TagID='{1}'", Tag, TagID);
	}


} //end of FRequirementMainUnit

/// <summary>
/// Has no DeepCopy or save overrides; its only input is FApp.OnMobile().
/// </summary>
public class FRequirementOnMobile : FRequirement<FContext>
{
	public override EvaluateReturnCode EvaluateCore(FContext context)
	{
		return EvaluateCore(FApp.OnMobile());
	}
}
