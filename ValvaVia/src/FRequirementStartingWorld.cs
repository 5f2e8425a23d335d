/*
 * A requirement whose EvaluateCore passes the world's StartingMap to the base overload. It also
 * carries a DBID, which is read from XML, saved, copied and shown by ToString.
 */
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;
using UnityEngine;

public class FRequirementStartingWorld : FRequirement<FContext>
{
	public int DBID { get; protected set; }

	public override void Init()
	{
		base.Init();
		// -1 is the default DBID, and LoadXml keeps it when the DBID attribute is absent.
		DBID = -1;
	}


	public FRequirementStartingWorld(){}

	public FRequirementStartingWorld(int dbid, bool negate = false)
	{
		// Init runs first so that its -1 default is set before dbid and negate are applied.
		Init();

		DBID       = dbid;
		Negate = negate;
	}

	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		FRequirementStartingWorld other = otherRequirement as FRequirementStartingWorld;
		if (other == null)
			return false;
		DBID = other.DBID;
		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementStartingWorld();
		other.DeepCopy(this);
		return other;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;

		DBID = root.GetAttrib("DBID", DBID);

		return true;
	}

	public override EvaluateReturnCode EvaluateCore([NotNull] FContext context)
	{
		// A missing context or world gives Failure rather than a false result.
		if (context == null || context.World == null)
			return EvaluateReturnCode.Failure;

		return EvaluateCore(context.World.StartingMap);
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(DBID);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		DBID = reader.ReadInt();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format("({0})", DBID);
	}
}
