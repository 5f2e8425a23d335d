/*
 * Holds every loaded quest prototype in a dictionary keyed by name, and answers lookups by name,
 * by DBID, by chain and by what the current player can start or unlock. LoadXml fills the
 * dictionary in two passes: first it records DBID/name pairs in temporary parse maps, then it
 * builds each FProtoQuest. The name and DBID lookups fall back to those parse maps, which are
 * non-null before and during loading and null after LoadXml returns. The startable and unlockable
 * queries read player progress through the global FApp.PlayerMeta.
 */
using System.Collections.Generic;
using System.Xml;

public class FProtoQuestManager
{
	protected Dictionary<string, FProtoQuest> mProtoQuests = new Dictionary<string, FProtoQuest>();

	public Dictionary<string, FProtoQuest> ProtoQuests => mProtoQuests;

	protected string mFilename;

	/// <summary>
	/// DBID-to-name and name-to-DBID maps for ProtoQuest elements; these are the fallbacks used by
	/// GetProtoQuestNameByDBID and GetProtoQuestDBIDByName.
	/// </summary>
	protected Dictionary<int, string> mDBIDToNameParseMap = new Dictionary<int, string>();

	protected Dictionary<string, int> mNameToDBIDParseMap = new Dictionary<string, int>();

	public bool LoadXml(XmlElement root)
	{
		mDBIDToNameParseMap = new Dictionary<int, string>();
		mNameToDBIDParseMap = new Dictionary<string, int>();
		List<string> list = new List<string>();
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType == XmlNodeType.Element && ((XmlElement)((childNode is XmlElement) ? childNode : null)).Name == "ProtoQuest")
			{
				int num = FProtoQuest.ParseDBID((XmlElement)((childNode is XmlElement) ? childNode : null), -1);
				string text = FProtoQuest.ParseName((XmlElement)((childNode is XmlElement) ? childNode : null), "");
				// The first element wins. A later element that repeats either its DBID or its name
				// is left out of both maps, so the two maps always mirror each other.
				if (!mDBIDToNameParseMap.ContainsKey(num) && !mNameToDBIDParseMap.ContainsKey(text))
				{
					mDBIDToNameParseMap.Add(num, text);
					mNameToDBIDParseMap.Add(text, num);
				}
			}
		}
		bool result = true;
		// Second pass: a quest that fails to load makes the result false, but the remaining
		// elements are still loaded.
		foreach (XmlNode childNode2 in root.ChildNodes)
		{
			if (childNode2.NodeType != XmlNodeType.Element || ((XmlElement)((childNode2 is XmlElement) ? childNode2 : null)).Name != "ProtoQuest")
			{
				continue;
			}
			FProtoQuest fProtoQuest = new FProtoQuest();
			if (!fProtoQuest.LoadXml((XmlElement)((childNode2 is XmlElement) ? childNode2 : null)))
			{
				result = false;
			}
			else
			{
				// mProtoQuests is never cleared, so a quest with the same name, whether from this
				// file or an earlier LoadXml call, is replaced by the newest one.
				if (mProtoQuests.ContainsKey(fProtoQuest.Name))
				{
					mProtoQuests.Remove(fProtoQuest.Name);
				}
				mProtoQuests.Add(fProtoQuest.Name, fProtoQuest);
				list.Add(fProtoQuest.Name);
			}
		}
		// Once loading ends, the name and DBID lookups can no longer fall back to the parse maps.
		mDBIDToNameParseMap = null;
		mNameToDBIDParseMap = null;
		return result;
	}

	public FProtoQuest GetProtoQuest(string name, bool caseSensitive = false)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		if (caseSensitive)
		{
			if (!mProtoQuests.ContainsKey(name))
			{
				return null;
			}
			return mProtoQuests[name];
		}
		// The case-insensitive path scans every key, so it costs O(n). If keys differ only by
		// case, which match comes back depends on dictionary enumeration order. For example,
		// "intro" finds the key "Intro".
		foreach (string key in mProtoQuests.Keys)
		{
			if (string.Equals(name, key, System.StringComparison.OrdinalIgnoreCase))
			{
				return mProtoQuests[key];
			}
		}
		return null;
	}

	public bool TryGetProtoQuest(int dbid, string name, out FProtoQuest protoQuest)
	{
		protoQuest = null;
		// Exact-case name lookup comes first. The DBID is tried only when the name is empty or not
		// found, and only if the DBID is not negative.
		if (!string.IsNullOrEmpty(name))
		{
			protoQuest = GetProtoQuest(name, caseSensitive: true);
		}
		if (protoQuest == null && dbid >= 0)
		{
			protoQuest = GetProtoQuestByDBID(dbid);
		}
		return protoQuest != null;
	}

	public FProtoQuest GetProtoQuestByDBID(int dbid)
	{
		if (dbid < 0)
		{
			return null;
		}
		// Linear scan that returns the first quest with a matching DBID, in enumeration order.
		foreach (FProtoQuest value in mProtoQuests.Values)
		{
			if (value.DBID == dbid)
			{
				return value;
			}
		}
		return null;
	}

	public string GetProtoQuestNameByDBID(int dbid)
	{
		if (dbid < 0)
		{
			return null;
		}
		string result = null;
		FProtoQuest protoQuestByDBID = GetProtoQuestByDBID(dbid);
		if (protoQuestByDBID != null)
		{
			result = protoQuestByDBID.Name;
		}
		if (result == null && mDBIDToNameParseMap != null)
		{
			mDBIDToNameParseMap.TryGetValue(dbid, out result);
		}
		return result;
	}

	public int GetProtoQuestDBIDByName(string name)
	{
		int result = -1;
		if (string.IsNullOrEmpty(name))
		{
			return result;
		}
		FProtoQuest protoQuest = GetProtoQuest(name, caseSensitive: true);
		if (protoQuest != null)
		{
			result = protoQuest.DBID;
		}
		// -1 is the "not found" sentinel. A loaded quest whose DBID is itself -1 therefore also
		// falls through to the parse map.
		if (result == -1 && mNameToDBIDParseMap != null)
		{
			if (!mNameToDBIDParseMap.TryGetValue(name, out result))
			{
				result = -1;
			}
		}
		return result;
	}

	public List<FProtoQuest> GetStartableProtoQuests(FContext context)
	{
		if (FApp.PlayerMeta == null || FApp.PlayerMeta.PlayerQuestManager == null)
		{
			return new List<FProtoQuest>();
		}
		List<FProtoQuest> list = new List<FProtoQuest>();
		foreach (KeyValuePair<string, FProtoQuest> mProtoQuest in mProtoQuests)
		{
			FProtoQuest value = mProtoQuest.Value;
			// A quest is listed only if all of these hold: it is not auto-started, the player has
			// unlocked it, it is either repeatable or not yet completed, and its own start
			// requirements pass for this context.
			if (!value.AutoStart && FApp.PlayerMeta.PlayerQuestManager.HasUnlockedQuest(value) && (value.Repeatable || !FApp.PlayerMeta.PlayerQuestManager.HasCompletedQuest(value)) && value.CheckStartRequirements(context))
			{
				list.Add(value);
			}
		}
		return list;
	}

	public List<FProtoQuest> GetUnlockableProtoQuests(FContext context)
	{
		if (FApp.PlayerMeta == null || FApp.PlayerMeta.PlayerQuestManager == null)
		{
			return new List<FProtoQuest>();
		}
		List<FProtoQuest> list = new List<FProtoQuest>();
		foreach (KeyValuePair<string, FProtoQuest> mProtoQuest in mProtoQuests)
		{
			FProtoQuest value = mProtoQuest.Value;
			// A quest is listed only if all of these hold: it is not auto-unlocked, it is still
			// locked for the player, and its unlock requirements pass.
			if (!value.AutoUnlock && !FApp.PlayerMeta.PlayerQuestManager.HasUnlockedQuest(value) && value.CheckUnlockRequirements(context))
			{
				list.Add(value);
			}
		}
		return list;
	}

	public List<FProtoQuest> GetQuestsInChain(string chainName)
	{
		List<FProtoQuest> list = new List<FProtoQuest>();
		foreach (KeyValuePair<string, FProtoQuest> mProtoQuest in mProtoQuests)
		{
			if (mProtoQuest.Value.QuestChain == chainName)
			{
				list.Add(mProtoQuest.Value);
			}
		}
		return list;
	}

	public bool HasCompletedQuestsInChain(string chainName, FPlayerQuestManager playerQuestManager)
	{
		if (playerQuestManager == null)
		{
			return false;
		}
		// Records whether any quest belongs to the chain, so an empty or unknown chain returns
		// false instead of true.
		bool flag = false;
		foreach (KeyValuePair<string, FProtoQuest> mProtoQuest in mProtoQuests)
		{
			if (mProtoQuest.Value.QuestChain == chainName)
			{
				flag = true;
				if (!playerQuestManager.HasCompletedQuest(mProtoQuest.Value))
				{
					return false;
				}
			}
		}
		if (!flag)
		{
			return false;
		}
		return true;
	}
}
