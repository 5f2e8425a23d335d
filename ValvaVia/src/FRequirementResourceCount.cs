/*
 * Sums a named resource over every control unit in the world and hands the total to the two-value
 * operator base for comparison with Value1 and Value2.
 */
using System;
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;
using UnityEngine;

#region ResourceCount

public class FRequirementResourceCount : FRequirementTwoValueIntOperator
{
	public string ResourceName { get; protected set; }

	public override void Init()
	{
		base.Init();
		ResourceName = string.Empty;
	}


	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		FRequirementResourceCount other = otherRequirement as FRequirementResourceCount;
		if (other == null)
			return false;
		if (!base.DeepCopy(otherRequirement)) return false;
		ResourceName = other.ResourceName;
		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementResourceCount();
		other.DeepCopy(this);
		return other;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		
		// A missing attribute keeps the current name, which is empty after Init.
		ResourceName = root.GetAttrib("ResourceName", ResourceName);
		return true;
	}

	public override EvaluateReturnCode EvaluateQuantity(FContext data, out int quantity)
	{
		quantity = 0;

		if (data == null || data.World == null) return EvaluateReturnCode.Failure;

		try
		{
			for (int i = 0; i < data.World.ControlUnits.Count; i++)
			{
				// Each unit's value is rounded before it is added, so units holding 1.4 and 2.4
				// give 1 + 2 = 3, not 4 from rounding the 3.8 sum.
				quantity += Mathf.RoundToInt(data.World.ControlUnits[i].GetResource(ResourceName));
			}
		}
		catch (Exception e)
		{
			// Any exception during the sum gives Failure, and quantity keeps whatever partial
			// total had been reached by then.
			return EvaluateReturnCode.Failure;
		}
		return EvaluateReturnCode.Success;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(ResourceName);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		ResourceName = reader.ReadString();
	}

	public override string ToString()
	{
		return ToString("Resource="+ResourceName, Value1, Value2);
	}

}

#endregion
