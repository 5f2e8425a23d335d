using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Makes random player names. The data file holds parts in order, each a list of pieces:
/// &lt;Part&gt;&lt;Entry&gt;Brave&lt;/Entry&gt;...&lt;/Part&gt;&lt;Part&gt;...&lt;/Part&gt;; a name is one random piece of each
/// part, joined together.
/// </summary>
public class FNameGenerator
{
	protected List<List<string>> mParts = new List<List<string>>();

	public static FNameGenerator CreateFromXmlFile(string filename)
	{
		FNameGenerator generator = new FNameGenerator();
		generator.LoadXml(filename);
		return generator;
	}

	public bool LoadXml(string filename)
	{
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null)
		{
			return false;
		}

		return LoadXml(root);
	}

	public bool LoadXml(XmlElement root)
	{
		mParts.Clear();
		foreach (XmlNode partNode in root.ChildNodes)
		{
			XmlElement partElement = partNode as XmlElement;
			if (partElement == null || partElement.Name != "Part")
			{
				continue;
			}

			List<string> pieces = new List<string>();
			foreach (XmlNode entryNode in partElement.ChildNodes)
			{
				XmlElement entryElement = entryNode as XmlElement;
				if (entryElement != null && entryElement.Name == "Entry" && !string.IsNullOrEmpty(entryElement.InnerText))
				{
					pieces.Add(entryElement.InnerText.Trim());
				}
			}

			if (pieces.Count > 0)
			{
				mParts.Add(pieces);
			}
		}
		return true;
	}

	/// <summary>
	/// Empty when no data was loaded.
	/// </summary>
	public string GetName()
	{
		string name = "";
		foreach (List<string> pieces in mParts)
		{
			name += pieces[UnityEngine.Random.Range(0, pieces.Count)];
		}
		return name;
	}
}
