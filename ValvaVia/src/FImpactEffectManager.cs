/*
 * Keeps a static, name-keyed registry of impact effects loaded from XML asset files, shared by all
 * callers; each element child of a root becomes one effect. Lookups return null for a null or
 * missing name.
 */
using System.Collections.Generic;
using System.Xml;

public class FImpactEffectManager
{
	protected static Dictionary<string, FImpactEffect> mImpactEffects = new Dictionary<string, FImpactEffect>();

	public static bool AddImpactEffects(string filename)
	{
		XmlElement xmlElement = FUtil.LoadXmlAsset(filename);
		if (xmlElement == null)
		{
			return false;
		}
		return LoadXml(xmlElement);
	}

	public static bool LoadXml(XmlElement root)
	{
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType == XmlNodeType.Element)
			{
				FImpactEffect fImpactEffect = new FImpactEffect();
				if (fImpactEffect.LoadXml(childNode as XmlElement))
				{
					// Dictionary.Add throws on a duplicate name, so an effect name repeated within
					// or across loaded files stops the load at that point.
					mImpactEffects.Add(fImpactEffect.Name, fImpactEffect);
				}
			}
		}
		return true;
	}

	public static FImpactEffect GetImpactEffect(string name)
	{
		if (name == null)
		{
			return null;
		}
		if (!mImpactEffects.TryGetValue(name, out var value))
		{
			return null;
		}
		return value;
	}
}
