/*
 * Holds a squad's sim ID and owning player index, along with a statistics system. FStat.Init
 * registers each public FStatItem field by reflection under its field name, so mItems holds these
 * built-in counters plus any created by name through GetOrCreateStat or during load. A counter's
 * Add updates its current, session and lifetime values and fires ChangeEvent, which FStat passes
 * on as StatChangeEvent. LevelStart and SessionStart roll over the per-level and per-session
 * values. SaveXml writes one Stat child per item, and LoadXml matches by name, so Init must run
 * before LoadXml for saved values to reach the built-in fields.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Reflection;

public class FSquad : FVisObject {

	private FSimID mFSimID = FSimID.Invalid;
	public FSimID SimID { get { return mFSimID; } protected set { mFSimID = value; } }

	public int ID { get { return SimID.ID; } }
	public int PlayerID { get; protected set; }

	/// <summary>
	/// The player is looked up in World by PlayerID on every access, not cached.
	/// </summary>
	public FPlayer VisPlayer {
		get { return World.GetPlayer(PlayerID); }
	}

	public FSquad(FWorld visWorld, FPlayer visPlayer, int id) : base(visWorld) {
	}
}

#region Stat items
public abstract class FStatItem {
	public string Name { get; set; }
	public event Action ChangeEvent;

	/// <summary>
	/// The null check avoids an exception when nothing has subscribed.
	/// </summary>
	protected void FireChangeEvent() {
		if (ChangeEvent != null) {
			ChangeEvent();
		}
	}

	public abstract void LevelStart();
	public abstract void SessionStart();
	public abstract void SaveXml(System.Xml.XmlElement root);
	public abstract void LoadXml(System.Xml.XmlElement root);
	public abstract void Log();
}

/// <summary>
/// Keeps values at three scopes: the current level (Current), the session and the lifetime, plus
/// counts of the levels and sessions started.
/// </summary>
public abstract class FStatItemCounter<T> : FStatItem {

	protected T mLifetimeTotal;
	[Newtonsoft.Json.JsonProperty]
	public T LifetimeTotal { get { return mLifetimeTotal; } protected set { mLifetimeTotal = value; } }

	protected T mLifetimeLevelMax;
	[Newtonsoft.Json.JsonProperty]
	public T LifetimeLevelMax { get { return mLifetimeLevelMax; } protected set { mLifetimeLevelMax = value; } }

	protected T mLifetimeSessionMax;
	[Newtonsoft.Json.JsonProperty]
	public T LifetimeSessionMax { get { return mLifetimeSessionMax; } protected set { mLifetimeSessionMax = value; } }
	//
	protected T mSessionTotal;
	[Newtonsoft.Json.JsonProperty]
	public T SessionTotal { get { return mSessionTotal; } protected set { mSessionTotal = value; } }

	protected T mSessionLevelMax;
	[Newtonsoft.Json.JsonProperty]
	public T SessionLevelMax { get { return mSessionLevelMax; } protected set { mSessionLevelMax = value; } }
	//
	protected T mCurrent;
	[Newtonsoft.Json.JsonProperty]
	public T Current { get { return mCurrent; } protected set { mCurrent = value; } }
	//

	protected int mLifetimeLevelCount;
	[Newtonsoft.Json.JsonProperty]
	public int LifetimeLevelCount { get { return mLifetimeLevelCount; } protected set { mLifetimeLevelCount = value; } }

	protected int mLifetimeSessionCount;
	[Newtonsoft.Json.JsonProperty]
	public int LifetimeSessionCount { get { return mLifetimeSessionCount; } protected set { mLifetimeSessionCount = value; } }

	protected int mSessionLevelCount;
	[Newtonsoft.Json.JsonProperty]
	public int SessionLevelCount { get { return mSessionLevelCount; } protected set { mSessionLevelCount = value; } }

	public abstract void Add(T amount);
	public abstract void Clear();
	/// <summary>
	/// Both level counts are incremented before the subclass resets its per-level value.
	/// </summary>
	public override void LevelStart() {
		mLifetimeLevelCount++;
		mSessionLevelCount++;
		InternalLevelStart();
	}
	public abstract void InternalLevelStart();

	/// <summary>
	/// Only the lifetime session count is incremented here. The session-scoped values are reset by
	/// the subclass.
	/// </summary>
	public override void SessionStart() {
		mLifetimeSessionCount++;
		InternalSessionStart();
	}
	public abstract void InternalSessionStart();

}
//
public class FStatItemCounterInt : FStatItemCounter<int> {

	/// <summary>
	/// Example: Current 3, SessionTotal 10, LifetimeSessionMax 8. After Add(2), Current is 5 and
	/// raises LifetimeLevelMax if it was lower, SessionTotal is 12 and LifetimeSessionMax becomes
	/// 12, and LifetimeTotal grows by 2. A negative amount lowers the totals but never the maxima.
	/// </summary>
	public override void Add(int amount) {
		mCurrent += amount;
		if (mCurrent > mLifetimeLevelMax) {
			mLifetimeLevelMax = mCurrent;
		}
		mSessionTotal += amount;
		if (mSessionTotal > mLifetimeSessionMax) {
			mLifetimeSessionMax = mSessionTotal;
		}
		mLifetimeTotal += amount;
		FireChangeEvent();
	}

	/// <summary>
	/// Only Current is reset, so LifetimeLevelMax keeps the best level seen.
	/// </summary>
	public override void InternalLevelStart() {
		mCurrent = 0;
	}

	public override void InternalSessionStart() {
		mSessionTotal = 0;
		mSessionLevelMax = 0;
		mSessionLevelCount = 0;
	}

	/// <summary>
	/// Zeroes every value without firing ChangeEvent.
	/// </summary>
	public override void Clear() {
		mCurrent = 0;
		mSessionTotal = 0;
		mSessionLevelMax = 0;
		mSessionLevelCount = 0;
		mLifetimeTotal = 0;
		mLifetimeLevelMax = 0;
		mLifetimeSessionMax = 0;
		mLifetimeLevelCount = 0;
		mLifetimeSessionCount = 0;
	}

	public override void SaveXml(System.Xml.XmlElement root) {
		root.AddAttribute("Current", Current);
		root.AddAttribute("SessionTotal", SessionTotal);
		root.AddAttribute("SessionLevelMax", SessionLevelMax);
		root.AddAttribute("SessionLevelCount", SessionLevelCount);
		root.AddAttribute("LifetimeTotal", LifetimeTotal);
		root.AddAttribute("LifetimeLevelMax", LifetimeLevelMax);
		root.AddAttribute("LifetimeSessionMax", LifetimeSessionMax);
		root.AddAttribute("LifetimeLevelCount", LifetimeLevelCount);
		root.AddAttribute("LifetimeSessionCount", LifetimeSessionCount);
	}

	public override void LoadXml(System.Xml.XmlElement root) {
		mCurrent = root.GetAttrib("Current", Current);
		mSessionTotal = root.GetAttrib("SessionTotal", SessionTotal);
		mSessionLevelMax = root.GetAttrib("SessionLevelMax", SessionLevelMax);
		mSessionLevelCount = root.GetAttrib("SessionLevelCount", mSessionLevelCount);
		mLifetimeTotal = root.GetAttrib("LifetimeTotal", LifetimeTotal);
		mLifetimeLevelMax = root.GetAttrib("LifetimeLevelMax", LifetimeLevelMax);
		mLifetimeSessionMax = root.GetAttrib("LifetimeSessionMax", LifetimeSessionMax);
		mLifetimeLevelCount = root.GetAttrib("LifetimeLevelCount", mLifetimeLevelCount);
		mLifetimeSessionCount = root.GetAttrib("LifetimeSessionCount", mLifetimeSessionCount);
	}

	public override void Log() {
	}
}
#endregion

public class FStat {
	public FStatItemCounterInt ServerRequests = new FStatItemCounterInt();
	public FStatItemCounterInt WinGame = new FStatItemCounterInt();
	public FStatItemCounterInt WinCoOp = new FStatItemCounterInt();
	public FStatItemCounterInt WinPvP = new FStatItemCounterInt();
	public FStatItemCounterInt RabbitSummons = new FStatItemCounterInt();
	public FStatItemCounterInt PirateSummons = new FStatItemCounterInt();
	public FStatItemCounterInt PeasantKills = new FStatItemCounterInt();
	public FStatItemCounterInt HeroKills = new FStatItemCounterInt();
	public FStatItemCounterInt TotemKills = new FStatItemCounterInt();
	public FStatItemCounterInt CardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt CheapCardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt ExpensiveCardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt SpellsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt StepsWalked = new FStatItemCounterInt();
	public FStatItemCounterInt DamageDone = new FStatItemCounterInt();
	public FStatItemCounterInt DamageReceived = new FStatItemCounterInt();

	/// <summary>
	/// These setters fire OnStatChange, but PreInit and LoadXml write the backing fields directly,
	/// so those writes raise no event.
	/// </summary>
	protected int mSessionCount;
	[Newtonsoft.Json.JsonProperty]
	public int SessionCount { get { return mSessionCount; } protected set { mSessionCount = value; OnStatChange(); } }

	protected int mLifetimeSessionTime;
	[Newtonsoft.Json.JsonProperty]
	public int LifetimeSessionTime { get { return mLifetimeSessionTime; } protected set { mLifetimeSessionTime=value; OnStatChange(); } }

	protected Dictionary<string, FStatItem> mItems = new Dictionary<string, FStatItem>();

	public event Action StatChangeEvent;

	/// <summary>
	/// Empties the registry and the two counts, then re-registers the fields. The field counters
	/// keep their own values.
	/// </summary>
	public void PreInit() {
		mItems.Clear();
		mSessionCount = 0;
		mLifetimeSessionTime = 0;
		Init();
	}

	/// <summary>
	/// Registers every public instance field whose type derives from FStatItem, keyed by its field
	/// name. Removing the handler before adding it keeps exactly one subscription per item even
	/// when Init runs more than once.
	/// </summary>
	public void Init() {
		foreach (FieldInfo f in typeof(FStat).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)) {
			if (typeof(FStatItem).IsAssignableFrom(f.FieldType)) {
				FStatItem sItem = f.GetValue(this) as FStatItem;
				mItems[f.Name] = sItem;
				sItem.Name = f.Name;
				sItem.ChangeEvent -= OnStatChange;
				sItem.ChangeEvent += OnStatChange;
			}
		}
	}

	/// <summary>
	/// Returns an existing item of any type under that name, so
	/// GetOrCreateStat&lt;FStatItemCounterInt&gt;("WinGame") returns the field. A newly created
	/// item is not subscribed to OnStatChange.
	/// </summary>
	public FStatItem GetOrCreateStat<T>(string name) where T : FStatItem, new() {
		FStatItem sItem = GetStat(name);
		if (sItem != null) {
			return sItem;
		}

		sItem = new T();
		mItems[name] = sItem;
		sItem.Name = name;
		return sItem;
	}

	public FStatItem GetStat(string name) {
		FStatItem sItem = null;
		mItems.TryGetValue(name, out sItem);
		return sItem;
	}

	public void LevelStart() {
		foreach (KeyValuePair<string, FStatItem> item in mItems) {
			item.Value.LevelStart();
		}
	}

	public void Log() {
		foreach (KeyValuePair<string, FStatItem> item in mItems) {
			item.Value.Log();
		}
	}

	/// <summary>
	/// Writes a Stats element with SessionCount and LifetimeSessionTime, then one Stat child per
	/// item holding its Name and its runtime Type name.
	/// </summary>
	public void SaveXml(System.Xml.XmlElement root) {
		root = root.AddChild("Stats");
		root.AddAttribute("SessionCount",mSessionCount);
		root.AddAttribute("LifetimeSessionTime", mLifetimeSessionTime);
		foreach (KeyValuePair<string, FStatItem> item in mItems) {
			System.Xml.XmlElement itemNode = root.AddChild("Stat", null, "Name", item.Key);
			itemNode.AddAttribute("Type", item.Value.GetType().ToString());
			item.Value.SaveXml(itemNode);
		}
	}

	/// <summary>
	/// Only FStatItemCounterInt is recognised, so items saved with any other type are skipped on
	/// load.
	/// </summary>
	public System.Type GetTypeFromName(string typeName) {
		if (typeName == "FStatItemCounterInt") {
			return typeof(FStatItemCounterInt);
		}
		return null;
	}

	/// <summary>
	/// Without a Stats child nothing changes. A Stat node is skipped when it lacks a Name or Type
	/// attribute or names an unknown type. An unknown name creates a new item.
	/// </summary>
	public void LoadXml(System.Xml.XmlElement root) {
		root = root.GetChild("Stats");
		if (root == null) {
			return;
		}
		mSessionCount = root.GetAttrib("SessionCount", mSessionCount);
		mLifetimeSessionTime = root.GetAttrib("LifetimeSessionTime", mLifetimeSessionTime);
		foreach (System.Xml.XmlNode node in root.ChildNodes) {
			if (node.NodeType == System.Xml.XmlNodeType.Element) {
				System.Xml.XmlElement itemNode = node as System.Xml.XmlElement;
				string statName = itemNode.GetAttrib("Name");
				if (statName != null) {
					string typeString = itemNode.GetAttrib("Type");
					if (typeString != null) {
						System.Type statType = GetTypeFromName(typeString);
						if (statType != null) {
							FStatItem stat = GetStat(statName);
							if (stat == null) {
								stat = (FStatItem)System.Activator.CreateInstance(statType);
								mItems[statName] = stat;
								stat.Name = statName;
							} else if (statType != stat.GetType()) {
								continue;
							}
							stat.LoadXml(itemNode);
						}
					}
				}
			}
		}
	}

	protected void OnStatChange() {
		if (StatChangeEvent != null) {
			StatChangeEvent();
		}
	}

	public void TrackStepsWalked(int count) {
		StepsWalked.Add(count);
	}

	public void TrackDamageDone(int count) {
		DamageDone.Add(count);
	}
	public void TrackDamageReceived(int count) {
		DamageReceived.Add(count);
	}
}

public static class FStatCollectionUtil {
	/// <summary>
	/// Keeps the larger value for each key. Merging {a:5} with {a:3, b:2} gives {a:5, b:2}. A null
	/// newDictionary leaves the dictionary unchanged.
	/// </summary>
	public static void ConsolidateStats<TKey>(this Dictionary<TKey, ulong> dictionary, Dictionary<TKey, ulong> newDictionary) {
		//ensure the dictionary is valid
		if (dictionary == null) {
			dictionary = new Dictionary<TKey, ulong>();
		}
		//ensure the newDictionary is valid
		if (newDictionary == null) {
			return;
		}
		foreach (KeyValuePair<TKey, ulong> pair in newDictionary) {
			if (dictionary.ContainsKey(pair.Key)) {
				if (pair.Value > dictionary[pair.Key]) {
					dictionary[pair.Key] = pair.Value;
				}
			} else {
				dictionary.Add(pair.Key, pair.Value);
			}
		}
	}

	/// <summary>
	/// Appends each entry of newList that is not already present, preserving order. A value
	/// repeated within newList is added only once, and Contains makes the merge linear in list
	/// length for each entry.
	/// </summary>
	public static void ConsolidateStats<TKey>(this List<TKey> list, List<TKey> newList) {
		if (list == null) {
			list = new List<TKey>();
		}
		if (newList == null) {
			return;
		}
		for (int i = 0; i < newList.Count; ++i) {
			if (list.Contains(newList[i]) == false) {
				list.Add(newList[i]);
			}
		}
	}
}
