/*
 * SetBone animation tag naming a bone and optionally a position and active state, read from XML; a
 * missing or empty bone name fails the load.
 */
using UnityEngine;
using System.Xml;

public class FAnimTagSetBone : FAnimTag
{
	public string BoneName;
	public Vector3? Position;
	public bool? Active;

	public FAnimTagSetBone() : base(AnimTagTypes.SetBone)
	{
		BoneName = "";
		Position = null;
		Active = null;
	}

	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root))
		{
			return false;
		}

		BoneName = root.GetAttrib("Bone", BoneName);

		if(string.IsNullOrEmpty(BoneName))
		{
			return false;
		}

		// Position and Active stay null when their attributes are absent, telling set values apart
		// from defaults.
		if(root.HasAttribute("Position"))
		{
			Position = root.GetAttrib("Position", Vector3.zero);
		}

		if(root.HasAttribute("Active"))
		{
			Active = root.GetAttrib("Active", true);
		}

		return true;
	}
}
