/*
 * Pairs a starting item name with requirements loaded from XML. CheckRequirements passes only when
 * every requirement evaluates true against the given context.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FStartingItemInfo
{
	public string Item { get; protected set; } = string.Empty;

	public List<FRequirement<FContext>> Requirements { get; protected set; } = new List<FRequirement<FContext>>();

	/// <summary>
	/// Each Require child is created, initialised and loaded in that order; any failure drops it
	/// silently. A missing Name gives "".
	/// </summary>
	public void ParseXml(XmlElement root)
	{
		Item = root.GetAttrib("Name", "");

		foreach (XmlNode child in root.ChildNodes)
		{
			if (child.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = child as XmlElement;

			if (element.Name == "Require")
			{
				FRequirement<FContext> requirement = FRequirement<FContext>.CreateFromXml(element);
				if (requirement != null)
				{
					requirement.Init();
					if (requirement.LoadXml(element))
					{
						Requirements.Add(requirement);
					}
				}

			}
		}

	}

	/// <summary>
	/// Copies each requirement into a plain FRequirement and keeps only those whose DeepCopy
	/// returns true.
	/// </summary>
	public FStartingItemInfo DeepCopy()
	{
		FStartingItemInfo copy = new FStartingItemInfo();

		copy.Item = this.Item;

		foreach (FRequirement<FContext> requirement in this.Requirements)
		{
			FRequirement<FContext> newRequirement = new FRequirement<FContext>();
			if (newRequirement.DeepCopy(requirement))
				copy.Requirements.Add(newRequirement);
		}

		return copy;
	}

	/// <summary>
	/// An empty list passes, and checking stops at the first failing requirement.
	/// </summary>
	public bool CheckRequirements(FContext data)
	{
		if (Requirements != null)
		{
			int count = Requirements.Count;
			for (int i = 0; i < count; i++)
			{
				if (!Requirements[i].Evaluate(data))
				{
					return false;
				}
			}
		}
		return true;
	}
}
