/*
 * Animation tag of the InterruptOverride type holding an on/off flag, defaulting to true and read
 * from XML.
 */
using UnityEngine;
using System.Xml;

public class FAnimTagInterruptOverride : FAnimTag
{
	public bool On = true;

	public FAnimTagInterruptOverride() : base(AnimTagTypes.InterruptOverride)
	{
		On = true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root))
		{
			return false;
		}

		On = root.GetAttrib("On", On);

		return true;
	}
}
