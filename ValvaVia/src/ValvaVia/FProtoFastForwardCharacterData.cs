/*
 * Reads a character's Name attribute from an XML element, and LoadXml always reports success.
 */
using System.Xml;

namespace ValvaVia
{
    public class FProtoFastForwardCharacterData
	{
		// Properties......
		public string Name { get; protected set; } = string.Empty;

		// Method.....
		public bool LoadXml(XmlElement root)
		{
			this.Name = root.GetAttrib("Name", string.Empty);
			return true;
		}

	}
}
