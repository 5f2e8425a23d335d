/*
 * Models one named conversation as an ordered list of lines plus effects applied when it begins.
 * LoadXml builds it from child elements, progress is reset or saved line by line, and GetNextLines
 * picks which lines may play next under a context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class FConversation
{
	public string Name { get; protected set; }

	protected List<FConversationLine> mLines = new List<FConversationLine>();
	public List<FConversationLine> Lines {  get { return mLines; } }

	public FEffectList BeginEffectList { get; protected set; } = new FEffectList();

	public FConversation(string name)
	{
		Name = name;
	}

	/// <summary>
	/// Stops at the first line that fails to parse and returns false; lines added before it stay in
	/// the list. Elements other than Line and Begin are ignored.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				XmlElement element = node as XmlElement;
				if (element.Name == "Line")
				{
					FConversationLine line = new FConversationLine();
					if (!line.LoadXml(Name, element))
					{
						return false;
					}
					mLines.Add(line);
				}
				else if (element.Name == "Begin")
				{
					BeginEffectList.LoadXml(element);
				}
			}
		}

		return true;
	}

	public bool ApplyBeignEffects(FContext context)
	{
		return BeginEffectList.Apply(context);
	}

	public void ResetProgress()
	{
		foreach (FConversationLine line in mLines)
		{
			line.ResetProgress();
		}
	}

	public void SaveProgress(HashSet<string> saveSet)
	{
		foreach (FConversationLine line in mLines)
		{
			line.SaveProgress(Name, saveSet);
		}
	}

	/// <summary>
	/// Each line is asked in order, and the first one reporting a match ends the search.
	/// </summary>
	public FConversationLine GetLineByName(string name)
	{
		FConversationLine outLine = null;
		for (int i = 0; i < mLines.Count; i++)
		{
			if (mLines[i].TryGetLineByName(name, out outLine))
			{
				break;
			}
		}

		return outLine;
	}

	/// <summary>
	/// Adds every non-fallback line whose requirements pass. A fallback is picked only if results
	/// is still empty, so entries the caller put in results suppress it. Example: with no match and
	/// three fallbacks, pickIndex 1 selects the second fallback in list order.
	/// </summary>
	public void GetNextLines(FContext context, List<FConversationLine> results)
	{
		int fallbackCount = 0;

		for (int i = 0; i < mLines.Count; i++)
		{
			FConversationLine line = mLines[i];

			if (line.Fallback)
			{
				fallbackCount++;
				continue;
			}

			if (line.CheckRequirements(context))
			{
				results.Add(line);
			}
		}

		if (results.Count <= 0 && fallbackCount > 0)
		{
			int pickIndex = FRandom.Generic.RangeIntExclusive(0, fallbackCount);
			int fallbackIndex = 0;

			for (int i = 0; i < mLines.Count; i++)
			{
				FConversationLine line = mLines[i];

				if (line.Fallback)
				{
					if (fallbackIndex == pickIndex)
					{
						results.Add(line);
						break;
					}

					fallbackIndex++;
				}
			}
		}
	}
}
