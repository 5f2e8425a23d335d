/*
 * KnockAwayUnits animation tag whose radius, strength, distance multiplier, velocity and target
 * tags are read from XML after the base tag loads.
 */
using UnityEngine;
using System.Xml;

public class FAnimTagKnockAwayUnits : FAnimTag
{
	public float Radius;
	public float Strength;
	public float DistanceMultiplier;
	public float Velocity;
	public string TargetTags;

	public FAnimTagKnockAwayUnits() : base(AnimTagTypes.KnockAwayUnits)
	{
		Radius = 0.0f;
		Strength = 1.0f;
		DistanceMultiplier = 1.0f;
		Velocity = 10.0f;
		TargetTags = "";
	}

	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root))
		{
			return false;
		}

		Radius = root.GetAttrib("Radius", Radius);
		Strength = root.GetAttrib("Strength", Strength);
		DistanceMultiplier = root.GetAttrib("DistanceMultiplier", DistanceMultiplier);
		Velocity = root.GetAttrib("Velocity", Velocity);
		// Unlike the other fields, the fallback here is a literal empty string rather than the
		// current value.
		TargetTags = root.GetAttrib("TargetTags", "");

		return true;
	}
}
