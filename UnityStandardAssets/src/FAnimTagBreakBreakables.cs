/*
 * Animation tag of the BreakBreakables type holding one radius, read from XML once the base tag
 * loads.
 */
using UnityEngine;
using System.Xml;

public class FAnimTagBreakBreakables : FAnimTag
{
	public float Radius;

	public FAnimTagBreakBreakables() : base(AnimTagTypes.BreakBreakables)
	{
		Radius = 0;
	}

	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root))
		{
			return false;
		}

		Radius = root.GetAttrib("Radius", Radius);

		return true;
	}
}
