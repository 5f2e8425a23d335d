/*
 * Holds one crafting ingredient, an inventory tag and a count, read from an XML element. LoadXml
 * logs an error and returns false when the tag fails Valid() or the count is zero or less.
 */
using System.Xml;

namespace ValvaVia {

	public class FIngredient {

		//
		// PROPERTIES
		//

		public string Tag {
			get; protected set;
		} = string.Empty;
		public int Count {
			get; protected set;
		}

		public bool LoadXml(System.Xml.XmlElement root) 
		{
			// Grab attributes ...
			this.Tag = root.GetAttrib ("Tag", string.Empty);
			if (!this.Tag.Valid ()) {
				FCoreUtil.Error ("Ingredient has an invalid Tag");
				return false;
			}

			this.Count = root.GetAttrib ("Count", this.Count);
			if (this.Count <= 0)
			{
				FCoreUtil.Error ("Ingredient with Tag '" + Tag + "' needs to have a count > 0");
				return false;
			}

			return true;
		}
	}
}
