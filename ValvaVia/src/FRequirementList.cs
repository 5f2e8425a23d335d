/*
 * Abstract base for requirements made of a list of child requirements, which subclasses combine in
 * EvaluateCore; it deep-copies and loads that list.
 */
using System.Collections.Generic;
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;

public abstract class FRequirementList : FRequirement<FContext>
{
	protected List<FRequirement<FContext>> mRequirements = new List<FRequirement<FContext>>();

	public override bool DeepCopy([NotNull] FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		if (!(otherRequirement is FRequirementList))
			return false;

		mRequirements.Clear();
		foreach (var requirement in ((FRequirementList)otherRequirement).mRequirements)
		{
			var copy = requirement.CreateDeepCopy();
			mRequirements.Add(copy);
		}


		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) return false;
		foreach (var element in root.Elements())
		{
			var req = CreateFromXml(element);
			// Children that CreateFromXml cannot build, or whose LoadXml fails, are dropped
			// without failing the parent; each load appends to the list without clearing it.
			if (req != null && req.LoadXml(element))
				mRequirements.Add(req);
		}

		return true;
	}
}
