using System.Xml;

/// <summary>
/// Data loaded from XML by LoadXml2: each attribute goes to SetProperty (after the define
/// resolver, when there is one, has replaced its defines) and each child element to
/// HandleSubElement.
/// </summary>
public class GenericData
{
	/// <summary>
	/// False when the property is unknown; unknown attributes are skipped by LoadXml2.
	/// </summary>
	public virtual bool SetProperty(string propName, string value)
	{
		return false;
	}

	/// <summary>
	/// False when the child could not be used, which fails LoadXml2.
	/// </summary>
	public virtual bool HandleSubElement(XmlElement childElement, IResolveDefines defineResolver)
	{
		return false;
	}

	/// <summary>
	/// Called before the attributes and children of an element are read.
	/// </summary>
	public virtual void OnStartElementParse()
	{
	}

	/// <summary>
	/// A shallow copy; derived classes copy their collections themselves.
	/// </summary>
	public virtual GenericData DeepCopy2()
	{
		return MemberwiseClone() as GenericData;
	}

	public bool LoadXml2(XmlElement root, IResolveDefines defineResolver)
	{
		if (root == null)
		{
			return false;
		}

		OnStartElementParse();

		foreach (XmlAttribute attribute in root.Attributes)
		{
			string value = attribute.Value;
			if (defineResolver != null)
			{
				value = defineResolver.ResolveDefines(value);
			}
			SetProperty(attribute.Name, value);
		}

		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			if (!HandleSubElement(childNode as XmlElement, defineResolver))
			{
				return false;
			}
		}
		return true;
	}
}
