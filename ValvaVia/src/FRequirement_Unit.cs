/*
 * Holds four unit requirements. FRequirementUnit checks whether a unit found by name in the
 * context matches a set of target tags. The other three derive from the two-value operator base
 * and only supply a quantity for it: how many units a selector picks, the current animation frame
 * of a named unit, and how many units in a named room match a tag set. Tag matching in the first
 * and last passes the context's source unit and its player, or null for both when there is no
 * source.
 */
using System.Collections.Generic;
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;



#region Unit

public class FRequirementUnit : FContextRequirement
{
	//============================================================================================================
	//properties
	//============================================================================================================
	public string Name { get; protected set; }
	public FTargetTags Tags { get; protected set; }


	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		FRequirementUnit other = otherRequirement as FRequirementUnit;
		if (other == null)
			return false;
		// other.Tags must be non-null; the copy gets its own tag set from FTargetTags.DeepCopy.
		Tags     = other.Tags.DeepCopy();
		Name     = other.Name;
		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementUnit();
		other.DeepCopy(this);
		return other;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;

		string tags = root.GetAttrib("Tags", "");
		// A tag set is created even when the attribute is missing, so Tags is non-null after
		// LoadXml gets this far.
		Tags = new FTargetTags();
		Tags.ParseTags(tags);
		Name = root.GetAttrib("Name", "");

		return true;
	}

	public override EvaluateReturnCode EvaluateCore([NotNull] FContext context)
	{
		if (context == null) return EvaluateReturnCode.Failure;
		if (context.World == null) return EvaluateReturnCode.Failure;
		// An empty tag set gives Failure, whereas a missing target or an unresolved name gives
		// Fail.
		if (Tags.Count == 0) return EvaluateReturnCode.Failure;
		if (context.Target == null) return EvaluateReturnCode.Fail;

		FPlayer player = null;
		FUnit source = null;
		// Without a source, both player and source stay null for IsTags.
		if (context.Source != null)
		{
			source = context.Source;
			player = source.Player;
		}

		// Tags keeps a current-tag index between calls; resetting it here makes each evaluation
		// start from the same position.
		Tags.ResetCurrentTagIndex();
		//Scope checks
		FUnit unit;
		// Name chooses which unit of the context is tested; the Target check above only requires
		// that a target exists.
		if (context.TryGetNamedUnit(Name, out unit))
			return EvaluateCore(unit.IsTags(player, source, Tags));
		return EvaluateReturnCode.Fail;
	}


	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Name);
		// Tags goes through FSaveRef, so it is written as a reference and read back with ReadRef.
		FSaveRef.WriteRef(writer, Tags);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Name = reader.ReadString();
		Tags = FSaveRef.ReadRef<FTargetTags>(reader);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format("Unit[{0}]", Tags.ToString());
	}

} //end of FRequirementUnit


//================================================================================================================
// UnitCount
//================================================================================================================
public class FRequirementUnitCount : FRequirementTwoValueIntOperator
{
	/// <summary>
	/// Set only by LoadXml, DeepCopy or LoadInternal; DeepCopy requires the source's selector to be
	/// non-null.
	/// </summary>
	public FUnitSelector UnitSelector { get; protected set; }

	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		FRequirementUnitCount other = otherRequirement as FRequirementUnitCount;
		if (other == null)
			return false;

		UnitSelector = other.UnitSelector.DeepCopy();
		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementUnitCount();
		other.DeepCopy(this);
		return other;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;

		// Exactly one selector must load; any other count rejects the element.
		var sels = FUnitSelector.LoadXml(root, 1, this);
		if (sels.Count != 1) return false;
		UnitSelector = sels[0];

		return true;
	}

	public override EvaluateReturnCode EvaluateQuantity(FContext data, out int quantity)
	{
		quantity = 0;
		if (data == null)
			return EvaluateReturnCode.Failure;
		if (data.World == null)
			return EvaluateReturnCode.Failure;
		if (UnitSelector == null)
			return EvaluateReturnCode.Failure;


		var sources = FListPool<FSimID>.Get();
		UnitSelector.SelectUnits(data, sources);
		// The number of selected IDs is the quantity the base compares with Value1 and Value2;
		// selecting no units gives 0 and still returns Success.
		quantity = sources.Count;
		FListPool<FSimID>.Release(sources);
		return EvaluateReturnCode.Success;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		FSaveRef.WriteRef(writer, UnitSelector);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		UnitSelector = FSaveRef.ReadRef<FUnitSelector>(reader);
	}

	public override string ToString()
	{
		return ToString(string.Format("Unit[{0}]", UnitSelector.ToString()), Value1, Value2);
	}
}
#endregion




//================================================================================================================
// UnitAnimation
//================================================================================================================
#region Current Animation

public class FRequirementUnitAnimation : FRequirementTwoValueIntOperator
{
	//============================================================================================================
	//properties
	//============================================================================================================
	public string Name { get; protected set; }
	/// <summary>
	/// Matches only while the named unit's current animation name equals this string exactly.
	/// </summary>
	public string Animation { get; protected set; }

	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		FRequirementUnitAnimation other = otherRequirement as FRequirementUnitAnimation;
		if (other == null)
			return false;
		Name     = other.Name;
		Animation = other.Animation;
		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementUnitAnimation();
		other.DeepCopy(this);
		return other;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;

		Name = root.GetAttrib("Name", Name);
		Animation = root.GetAttrib("Animation", Animation);
		
		return true;
	}

	public override EvaluateReturnCode EvaluateQuantity(FContext context, out int quantity)
	{
		quantity = 0;
		if (context == null) return EvaluateReturnCode.Failure;

		FUnit unit;
		// An unknown name, a null unit or a different animation each give Fail rather than
		// Failure, so the comparison is skipped.
		if (context.TryGetNamedUnit(Name, out unit) == false)
			return EvaluateReturnCode.Fail;

		if (unit == null) return EvaluateReturnCode.Fail;

		if (unit.GetCurrentAnimName() != Animation)
			return EvaluateReturnCode.Fail;

		// The current frame becomes the quantity: at frame 12 of the named animation, 12 is what
		// the base compares with Value1 and Value2.
		quantity = unit.GetCurrentAnimFrame();
		return EvaluateReturnCode.Success;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Name);
		writer.Write(Animation);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		// Reads Name and then Animation, the same order in which SaveInternal writes them.
		Name = reader.ReadString();
		Animation = reader.ReadString();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format("Unit[{0}]", Animation);
	}


}
#endregion



#region Unit in Room

public class FRequirementUnitCountInRoom : FRequirementTwoValueIntOperator
{
	//============================================================================================================
	//properties
	//============================================================================================================
	public FTargetTags Tags { get; protected set; }
	/// <summary>
	/// Looked up by name in the world on each evaluation.
	/// </summary>
	public string Room { get; protected set; }


	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		FRequirementUnitCountInRoom other = otherRequirement as FRequirementUnitCountInRoom;
		if (other == null)
			return false;
		// other.Tags must be non-null; the copy gets its own tag set.
		Tags = other.Tags.DeepCopy();
		Room     = other.Room;
		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementUnitCountInRoom();
		other.DeepCopy(this);
		return other;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;

		Room = root.GetAttrib("Room", Room);

		string tags = root.GetAttrib("Tags", "");
		Tags = new FTargetTags();
		Tags.ParseTags(tags);


		return true;
	}

	public override EvaluateReturnCode EvaluateQuantity(FContext context, out int quantity)
	{
		quantity = 0;
		if (context == null) return EvaluateReturnCode.Failure;
		FWorld world = context.World;
		if (world == null) return EvaluateReturnCode.Failure;

		// Tags stays null until LoadXml or LoadInternal sets it, and evaluating before then gives
		// Failure.
		if (Tags == null) return EvaluateReturnCode.Failure;

		FPlayer player = null;
		FUnit source = null;
		List<FSimID> units = new List<FSimID>();
		if (context.Source != null)
		{
			source = context.Source;
			player = source.Player;
		}

		var room = world.GetRoomByName(Room);
		// An unknown room name gives Fail, unlike the null checks above, which give Failure.
		if (room == null) return EvaluateReturnCode.Fail;

		// The room does the tag matching with the same player and source that FRequirementUnit
		// uses, and its count becomes the quantity.
		quantity = room.CountUnitsMatchingTags(player, source, Tags, units);
		return EvaluateReturnCode.Success;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		FSaveRef.WriteRef(writer, Tags);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Tags = FSaveRef.ReadRef<FTargetTags>(reader);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format("Tags[{0}], Room={1}", Tags.ToString(), Room);
	}
}
#endregion
