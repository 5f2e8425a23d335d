/*
 * Loads animation XML files into a name-keyed dictionary and returns animations by name, or null
 * when the name is absent.
 */
using System.Collections.Generic;
using System.Xml;

public class FSpriteAnimManager
{
	public Dictionary<string, FSpriteAnim> Anims = new Dictionary<string, FSpriteAnim>();

	public bool LoadAnimFile(string animFileName)
	{
		XmlElement xmlElement = FUtil.LoadXmlAsset(animFileName);
		if (xmlElement == null)
		{
			return false;
		}
		return LoadXml(xmlElement);
	}

	public bool LoadXml(XmlElement root)
	{
		bool result = true;
		foreach (XmlNode childNode in root.ChildNodes)
		{
			// Every element child is read as an animation whatever its tag. On a duplicate name
			// the first one loaded is kept, and a failed animation makes the result false without
			// stopping the loop.
			if (childNode.NodeType == XmlNodeType.Element)
			{
				FSpriteAnim fSpriteAnim = new FSpriteAnim();
				if (fSpriteAnim.LoadXml(childNode as XmlElement))
				{
					if (!Anims.ContainsKey(fSpriteAnim.Name))
					{
						Anims.Add(fSpriteAnim.Name, fSpriteAnim);
					}
				}
				else
				{
					result = false;
				}
			}
		}
		return result;
	}

	public FSpriteAnim GetAnim(string name)
	{
		FSpriteAnim value = null;
		if (Anims.TryGetValue(name, out value))
		{
			return value;
		}
		return null;
	}
}
