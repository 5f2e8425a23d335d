/*
 * Owns every loaded trigger by name and keeps each one in at most one of three current-state sets,
 * plus at most one of three pending-state sets. ActivateTrigger, the group methods and PostInvoke
 * only queue a pending state. Update invokes the current active triggers, then applies the queued
 * changes through each trigger's own state check and clears the queues. Triggers come from XML
 * through ParseTrigger, which assigns sequential IDs and handles name clashes, or from copies made
 * by DeepCopy and ImportTriggers. The manager also holds named trigger variables and saves and
 * loads everything in a fixed order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System;

[SaveVersion(0)]
public class FTriggerManager : ISaveRef {
	private const int cAutoHintVersion = 1;

	/// <summary>
	/// Set by LoadXml(filename) and copied by ImportTriggers.
	/// </summary>
	protected string mFilename;
	protected FContext mContext;
	/// <summary>
	/// ID given to the next parsed trigger. It advances only when a trigger parses successfully.
	/// </summary>
	protected int mNextTriggerID;
	/// <summary>
	/// Set from the root OnLoad attribute, but only when a trigger of that name is already loaded.
	/// UpdateFromSave skips this trigger.
	/// </summary>
	protected string mOnLoadTriggerName;

	public FContext Context { get { return mContext; } }

	protected Dictionary<string, FTrigger> mTriggers = new Dictionary<string, FTrigger>();
	public Dictionary<string, FTrigger> AllTriggers { get { return mTriggers; } }

	/// <summary>
	/// These sets mirror each trigger's current state and are kept mutually exclusive by
	/// SetTriggerCurrentState.
	/// </summary>
	protected HashSet<FTrigger> mActiveTriggers = new HashSet<FTrigger>();
	protected HashSet<FTrigger> mInactiveTriggers = new HashSet<FTrigger>();
	protected HashSet<FTrigger> mCompleteTriggers = new HashSet<FTrigger>();

	/// <summary>
	/// Pending changes. GetPotentialTriggerState reads them, and Update applies and then clears
	/// them.
	/// </summary>
	protected HashSet<FTrigger> mTriggersToActivate = new HashSet<FTrigger>();
	protected HashSet<FTrigger> mTriggersToDeactivate = new HashSet<FTrigger>();
	protected HashSet<FTrigger> mTriggersToComplete = new HashSet<FTrigger>();

	protected Dictionary<string, FTriggerVariable> mTriggerVariables = new Dictionary<string, FTriggerVariable>();

	public FTriggerManager() { }

	/// <summary>
	/// Copies each trigger with the FTrigger copy constructor and points it at this manager. It
	/// then rebuilds set membership by looking up the names found in the other manager's sets.
	/// </summary>
	public void ImportTriggers(FTriggerManager other) {
		mFilename = other.mFilename;
		mNextTriggerID = other.mNextTriggerID;

		foreach (KeyValuePair<string, FTrigger> kvp in other.mTriggers) {
			FTrigger newTrigger = new FTrigger(kvp.Value);
			newTrigger.SetManager(this);

			// Dictionary.Add throws on a duplicate key, so this manager must not already hold a
			// trigger with one of the imported names.
			mTriggers.Add(kvp.Key, newTrigger);
		}

		foreach (FTrigger ot in other.mActiveTriggers) {
			FTrigger trigger = mTriggers.Get(ot.Name);
			if (trigger != null) {
				// Setting membership from the other manager's sets leaves each copied trigger's
				// own State as the copy constructor set it.
				SetTriggerCurrentState(trigger, FTrigger.States.Active);
			}
		}

		foreach (FTrigger ot in other.mInactiveTriggers) {
			FTrigger trigger = mTriggers.Get(ot.Name);
			if (trigger != null) {
				SetTriggerCurrentState(trigger, FTrigger.States.Inactive);
			}
		}

		foreach (FTrigger ot in other.mCompleteTriggers) {
			FTrigger trigger = mTriggers.Get(ot.Name);
			if (trigger != null) {
				SetTriggerCurrentState(trigger, FTrigger.States.Complete);
			}
		}

		foreach (FTrigger ot in other.mTriggersToActivate) {
			FTrigger trigger = mTriggers.Get(ot.Name);
			if (trigger != null) {
				SetTriggerFutureState(trigger, FTrigger.States.Active);
			}
		}

		foreach (FTrigger ot in other.mTriggersToDeactivate) {
			FTrigger trigger = mTriggers.Get(ot.Name);
			if (trigger != null) {
				SetTriggerFutureState(trigger, FTrigger.States.Inactive);
			}
		}

		foreach (FTrigger ot in other.mTriggersToComplete) {
			FTrigger trigger = mTriggers.Get(ot.Name);
			if (trigger != null) {
				SetTriggerFutureState(trigger, FTrigger.States.Complete);
			}
		}

		// Replaces any existing variables with copies made by the FTriggerVariable copy
		// constructor.
		mTriggerVariables = new Dictionary<string, FTriggerVariable>();
		foreach (KeyValuePair<string, FTriggerVariable> kvp in other.mTriggerVariables) {
			mTriggerVariables.Add(kvp.Key, new FTriggerVariable(kvp.Value));
		}
	}

	/// <summary>
	/// The stored context is passed to Invoke by Update and CheckTrigger. A null context is
	/// rejected, and the previous context is kept.
	/// </summary>
	public bool Initialize(FContext context) {
		if (context == null) {
			return false;
		}

		mContext = context;

		return true;
	}

	/// <summary>
	/// Applies saved states and counters by name. Names that are not loaded are ignored, and a null
	/// dictionary does nothing.
	/// </summary>
	public void UpdateFromSave(Dictionary<string, FFateSaveGameTrigger> saveTriggers) {
		if (saveTriggers == null) {
			return;
		}

		foreach (KeyValuePair<string, FFateSaveGameTrigger> saveTriggerKVP in saveTriggers) {
			string triggerName = saveTriggerKVP.Key;

			// Ignore the OnLoad trigger we handle when we load, as well as the 
			// initialize triggers because we don't want the initial anything
			if(triggerName == mOnLoadTriggerName ||
				triggerName == "InitializeGlobalTriggers") {
				continue;
			}

			FFateSaveGameTrigger saveTrigger = saveTriggerKVP.Value;

			FTrigger trigger;
			if (mTriggers.TryGetValue(triggerName, out trigger)) {
				if (trigger != null) {
					// Set membership is updated first. The trigger then copies its state, invoke
					// count and last invoke time from the save.
					SetTriggerCurrentState(trigger, saveTrigger.State);
					trigger.UpdateFromSave(saveTrigger);
				}
			}
		}
	}

	/// <summary>
	/// Writes the three current-state sets, then every variable, through the supplied log callback.
	/// </summary>
	public void Dump(bool detailed, bool includeGlobal, string indention, string indent, Action<string> log) {
		DumpTriggers(mActiveTriggers, detailed, includeGlobal, "Active", indention, indent, log);
		DumpTriggers(mInactiveTriggers, detailed, includeGlobal, "Inactive", indention, indent, log);
		DumpTriggers(mCompleteTriggers, detailed, includeGlobal, "Complete", indention, indent, log);

		log(indention + mTriggerVariables.Count + " Variables:");
		foreach (KeyValuePair<string, FTriggerVariable> kvp in mTriggerVariables) {
			log(indention + indent + kvp.Value.Name + ": " + kvp.Value.Value);
		}
	}

	protected void DumpTriggers(HashSet<FTrigger> list, bool detailed, bool includeGlobal, string label, string indention, string indent, Action<string> log) {
		// The header count includes global triggers even when includeGlobal skips them.
		log(indention + list.Count + " " + label + " Triggers:");
		int count = 0;
		string line = "";
		foreach (FTrigger ft in list) {
			if (!ft.IsGlobal || includeGlobal) {
				// The detailed mode writes each trigger's invoke counters, requirements and
				// effects. Otherwise names are packed onto shared lines.
				if (detailed) {
					string c = "Invoke: Count=" + ft.InvokeCount + ", Limit=" + ft.InvokeLimit;
					if (ft.InvokePeriod > 0.0f) {
						c += ", Period=" + ft.InvokePeriod + ", LastTime=" + ft.LastInvokeTime;
					}

					log(indention + indent + ft.Name + ", " + c);

					string indYAY = indent + indent;

					log(indention + indYAY + "Requirements:");

					foreach (FRequirement<FContext> reqieq in ft.Requirements) {
						log(indention + indYAY + indent + reqieq.ToString());
					}

					log(indention + indYAY + "Effects:");

					ft.Effects.Dump(indention + indYAY, indent, log);
				} else {
					if (count == 0) {
						line = ft.Name;
					} else {
						line += ", " + ft.Name;
					}

					++count;

					// A line is flushed after six names. For example, eight triggers give one line
					// of six names and one line of two.
					if (count > 5) {
						log(indention + indent + line);
						line = "";
						count = 0;
					}
				}
			}
		}

		// Writes the names left over from the last partial line.
		if (!string.IsNullOrEmpty(line)) {
			log(indention + indent + line);
		}
	}
	
	/// <summary>
	/// The loader callback turns the filename into the XML root element. A null result fails the
	/// load.
	/// </summary>
	public bool LoadXml(string filename, Func<string, XmlElement> xmlLoader, bool global) {
		mFilename = filename;

		XmlElement root = xmlLoader(filename);
		if (root == null) {
			FCoreUtil.Log("Failed to parse Resources file.");
			return false;
		}

		return LoadXml(root, global);
	}

	/// <summary>
	/// Accepts Trigger elements nested under a Triggers child, or placed directly under the root.
	/// Each one can carry a Replace attribute.
	/// </summary>
	public bool LoadXml(XmlElement triggersRoot, bool global = false) {
		if (triggersRoot == null) {
			return false;
		}

		// Find Triggers
		foreach (XmlNode node in triggersRoot.ChildNodes) {
			if (node.NodeType != XmlNodeType.Element) {
				continue;
			}

			XmlElement rootElement = node as XmlElement;
			if (node.Name == "Triggers") {
				foreach (XmlNode child in rootElement.ChildNodes) {
					if (child.NodeType != XmlNodeType.Element) {
						continue;
					}

					XmlElement element = child as XmlElement;
					if (child.Name == "Trigger") {
						bool replace = element.GetAttrib("Replace", false);

						ParseTrigger(element, replace, global);
					}
				}
			} else if (rootElement.Name == "Trigger") {
				bool replace = rootElement.GetAttrib("Replace", false);

				ParseTrigger(rootElement, replace, global);
			}
		}

		// Resolved after all triggers are parsed, so OnLoad can name any trigger in this file or
		// in earlier loads.
		string onLoadString = triggersRoot.GetAttrib("OnLoad");
		if (!string.IsNullOrEmpty(onLoadString)) {
			if (mTriggers.ContainsKey(onLoadString)) {
				mOnLoadTriggerName = onLoadString;
			} else {
				FCoreUtil.Warning("OnLoad trigger '" + onLoadString + "' does not exist");
			}
		}

		// Returns true even when single triggers fail. ParseTrigger logs those failures itself.
		return true;
	}

	protected bool ParseTrigger(XmlElement triggerRoot, bool replace, bool isGlobal) {
		FTrigger newTrigger = new FTrigger();
		if (newTrigger == null) {
			return false;
		}

		// Init resets the defaults before LoadXml reads the attributes that override them.
		newTrigger.Init(this);
		newTrigger.SetIsGlobal(isGlobal);

		// A failed load does not advance mNextTriggerID, so the next trigger reuses the same ID.
		if (!newTrigger.LoadXml(triggerRoot, mNextTriggerID)) {
			string error = "Failed to load trigger with ID={0} Name='{1}'.";
			FCoreUtil.Error(string.Format(error, mNextTriggerID, newTrigger.Name));
			return false;
		}

		// Example: if a replaceable "A" exists and a new "A" arrives without Replace, a warning is
		// logged and the new trigger still replaces the old one. If the existing "A" is not
		// replaceable, an error is logged and false is returned.
		if (mTriggers.ContainsKey(newTrigger.Name)) {
			if (mTriggers[newTrigger.Name].IsReplaceable) {
				if (!replace) {
					FCoreUtil.Warning("Trigger {0} is being replaced, but isn't marked with Replace. Is this intentional?", newTrigger.Name);
				}
				ReplaceTrigger(newTrigger);
			} else {
				FCoreUtil.Error(string.Format("Error: Trigger Manager already contains trigger with name '{0}'.", newTrigger.Name));
				return false;
			}
		} else {
			AddTrigger(newTrigger);
		}

		++mNextTriggerID;
		return true;
	}

	/// <summary>
	/// Copies only the triggers and the OnLoad name. AddTrigger rebuilds set membership from each
	/// copy's State. The context, variables, pending sets, filename and ID counter start empty.
	/// </summary>
	public FTriggerManager DeepCopy() {
		FTriggerManager n = new FTriggerManager();

		foreach (KeyValuePair<string, FTrigger> kvp in mTriggers) {
			FTrigger newTrigger = kvp.Value.DeepCopy();
			newTrigger.SetManager(n);

			n.AddTrigger(newTrigger);
		}

		n.mOnLoadTriggerName = mOnLoadTriggerName;

		return n;
	}

	/// <summary>
	/// Places the trigger in the set that matches its State and takes ownership of it.
	/// </summary>
	public void AddTrigger(FTrigger trigger) {
		if (mTriggers == null || mTriggersToActivate == null || mInactiveTriggers == null || trigger == null) {
			return;
		}

		// A trigger with a duplicate name is ignored without any message.
		if (mTriggers.ContainsKey(trigger.Name)) {
			return;
		}

		mTriggers.Add(trigger.Name, trigger);
		SetTriggerCurrentState(trigger, trigger.State);
		trigger.SetManager(this);
	}

	/// <summary>
	/// Removes the old trigger from every current set before it is overwritten, then files the new
	/// one by its State.
	/// </summary>
	protected void ReplaceTrigger(FTrigger trigger) {
		SetTriggerCurrentState(mTriggers[trigger.Name], FTrigger.States.None);
		mTriggers[trigger.Name] = trigger;
		SetTriggerCurrentState(trigger, trigger.State);
	}

	public bool TryGetTrigger(string triggerName, out FTrigger trigger) {
		return mTriggers.TryGetValue(triggerName, out trigger);
	}

	public FTrigger GetTrigger(string triggerName) {
		return mTriggers.Get(triggerName);
	}

	protected void SetTriggerCurrentState(FTrigger t, FTrigger.States state) {
		if (t == null) {
			return;
		}

		// Moves the trigger into the set for the state and out of the other two. None removes it
		// from all three.
		switch (state) {
			case FTrigger.States.Active:
			mActiveTriggers.Add(t);
			mInactiveTriggers.Remove(t);
			mCompleteTriggers.Remove(t);
			break;

			case FTrigger.States.Inactive:
			mActiveTriggers.Remove(t);
			mInactiveTriggers.Add(t);
			mCompleteTriggers.Remove(t);
			break;

			case FTrigger.States.Complete:
			mActiveTriggers.Remove(t);
			mInactiveTriggers.Remove(t);
			mCompleteTriggers.Add(t);
			break;

			case FTrigger.States.None:
			mActiveTriggers.Remove(t);
			mInactiveTriggers.Remove(t);
			mCompleteTriggers.Remove(t);
			break;
		}
	}

	protected void SetTriggerFutureState(FTrigger t, FTrigger.States state) {
		if (t == null) {
			return;
		}

		// Keeps each trigger in at most one pending set, so the last request before Update wins.
		switch (state) {
			case FTrigger.States.Active:
			mTriggersToActivate.Add(t);
			mTriggersToDeactivate.Remove(t);
			mTriggersToComplete.Remove(t);
			break;

			case FTrigger.States.Inactive:
			mTriggersToActivate.Remove(t);
			mTriggersToDeactivate.Add(t);
			mTriggersToComplete.Remove(t);
			break;

			case FTrigger.States.Complete:
			mTriggersToActivate.Remove(t);
			mTriggersToDeactivate.Remove(t);
			mTriggersToComplete.Add(t);
			break;

			case FTrigger.States.None:
			mTriggersToActivate.Remove(t);
			mTriggersToDeactivate.Remove(t);
			mTriggersToComplete.Remove(t);
			break;
		}
	}

	/// <summary>
	/// Pending states take priority over the trigger's own State. Since the pending sets are
	/// exclusive, at most one of them matches. A null trigger gives None.
	/// </summary>
	public FTrigger.States GetPotentialTriggerState(FTrigger trigger) {
		if (mTriggersToActivate.Contains(trigger)) {
			return FTrigger.States.Active;
		}

		if (mTriggersToComplete.Contains(trigger)) {
			return FTrigger.States.Complete;
		}

		if (mTriggersToDeactivate.Contains(trigger)) {
			return FTrigger.States.Inactive;
		}

		if (trigger != null) {
			return trigger.State;
		}

		return FTrigger.States.None;
	}

	// This checks a trigger to see if it can fire.  If so it invokes it.
	public void CheckTrigger(FTrigger trigger) {
		if (trigger == null) {
			return;
		}

		// Only current active triggers are tried. Unlike Update, this does not skip a trigger that
		// is pending deactivation.
		if (!mActiveTriggers.Contains(trigger)) {
			return;
		}

		if (!trigger.Invoke(mContext)) {
			return;
		}
		PostInvoke(trigger);
	}

	// This checks all active triggers to see if they can fire and invokes each one
	// that can, then applies the pending state changes.
	public void Update(float deltaTime) {
		// Invokes can only queue pending changes through PostInvoke, so the active set is not
		// altered while it is being enumerated.
		foreach (FTrigger cursor in mActiveTriggers) {
			if (!mTriggersToDeactivate.Contains(cursor)) {
				if (cursor.Invoke(mContext)) {
					PostInvoke(cursor);
				}
			}
		}

		// A trigger whose own state change is refused, such as a complete one without a reset,
		// stays in its current set.
		foreach (FTrigger cursor in mTriggersToActivate) {
			if (cursor.Activate()) {
				SetTriggerCurrentState(cursor, FTrigger.States.Active);
			}
		}

		foreach (FTrigger cursor in mTriggersToDeactivate) {
			if (cursor.Deactivate()) {
				SetTriggerCurrentState(cursor, FTrigger.States.Inactive);
			}
		}

		foreach (FTrigger cursor in mTriggersToComplete) {
			if (cursor.Complete()) {
				SetTriggerCurrentState(cursor, FTrigger.States.Complete);
			}
		}

		// Pending requests that were refused are dropped, not retried.
		mTriggersToActivate.Clear();
		mTriggersToDeactivate.Clear();
		mTriggersToComplete.Clear();
	}

	/// <summary>
	/// With InvokeLimit 2, the second invoke queues Complete. With a negative limit and InvokeOnce
	/// set, each invoke queues Inactive instead.
	/// </summary>
	protected void PostInvoke(FTrigger trigger) {
		if (trigger.InvokeLimit >= 0 && trigger.InvokeCount >= trigger.InvokeLimit) {
			SetTriggerFutureState(trigger, FTrigger.States.Complete);
		} else if (trigger.InvokeOnce) {
			SetTriggerFutureState(trigger, FTrigger.States.Inactive);
		}
	}

	/// <summary>
	/// The activation is only queued, but Invoke still works because CanInvoke uses
	/// GetPotentialState, which reports a queued trigger as Active. The caller's context is used
	/// here, not the stored one.
	/// </summary>
	public bool ActivateAndInvokeTrigger(string triggerName, FContext context) {
		if (!ActivateTrigger(triggerName, false)) {
			return false;
		}

		FTrigger trigger;

		if (!mTriggers.TryGetValue(triggerName, out trigger)) {
			return false;
		}

		if (!trigger.Invoke(context)) {
			return false;
		}

		PostInvoke(trigger);

		return true;
	}

	public bool ActivateTrigger(string triggerName, bool resetInvoke) {
		FTrigger trigger = GetTrigger(triggerName);
		if (trigger == null) {
			FCoreUtil.Error(string.Format("Invalid triggerName '{0}' in call to ChangeTriggerActivation.", triggerName));
			return false;
		}

		// A complete trigger can be queued only with resetInvoke. That call arms the trigger's
		// one-shot reset so that Activate can lift Complete.
		if (trigger.IsComplete && !resetInvoke) {
			return false;
		}

		SetTriggerFutureState(trigger, FTrigger.States.Active);

		if (resetInvoke) {
			trigger.ResetInvoke();
		}

		return true;
	}

	public bool DeactivateTrigger(string triggerName, bool resetInvoke) {
		FTrigger trigger = GetTrigger(triggerName);
		if (trigger == null) {
			FCoreUtil.Error(string.Format("Invalid triggerName '{0}' in call to ChangeTriggerActivation.", triggerName));
			return false;
		}

		// A reset does not help Deactivate leave Complete, because FTrigger only honours the reset
		// flag for Activate.
		if (trigger.IsComplete && !resetInvoke) {
			return false;
		}

		SetTriggerFutureState(trigger, FTrigger.States.Inactive);

		if (resetInvoke) {
			trigger.ResetInvoke();
		}

		return true;
	}

	public int ActivateTriggerGroup(string tagName, bool silentOnFail = true, bool resetInvoke = false) {
		return ChangeTriggerGroupActivation(tagName, FTrigger.States.Active, silentOnFail, resetInvoke);
	}

	public int DeactivateTriggerGroup(string tagName, bool silentOnFail, bool resetInvoke) {
		return ChangeTriggerGroupActivation(tagName, FTrigger.States.Inactive, silentOnFail, resetInvoke);
	}

	/// <summary>
	/// Queues the state for every trigger that carries the tag and returns how many were queued.
	/// Complete triggers are skipped unless resetInvoke is set.
	/// </summary>
	public int ChangeTriggerGroupActivation(string tagName, FTrigger.States state, bool silentOnFail, bool resetInvoke) {
		int tagID = FSimTagManager.GetTagID(tagName);

		// GetTagID returns -1 for an unknown tag. The method then returns 0 and logs an error only
		// when silentOnFail is false.
		if (tagID == -1) {
			if (!silentOnFail) {
				FCoreUtil.Error(string.Format("Invalid tag '{0}' in call to ChangeTriggerGroupActivation.", tagName));
			}

			return 0;
		}

		int count = 0;

		foreach (FTrigger trigger in mTriggers.Values) {
			if (trigger.IsTag(tagID)) {
				if (!trigger.IsComplete || resetInvoke) {
					SetTriggerFutureState(trigger, state);

					if (resetInvoke) {
						trigger.ResetInvoke();
					}

					++count;
				}
			}
		}

		return count;
	}

	/// <summary>
	/// Returns null for an empty name or an unknown name.
	/// </summary>
	public FTriggerVariable GetVariable(string name) {
		if (string.IsNullOrEmpty(name)) {
			return null;
		}

		FTriggerVariable v;
		if (!mTriggerVariables.TryGetValue(name, out v)) {
			return null;
		}

		return v;
	}

	/// <summary>
	/// Creates a missing variable with value 0 and stores it under its name. Later calls return the
	/// same instance.
	/// </summary>
	public FTriggerVariable GetOrCreateVariable(string name) {
		if (string.IsNullOrEmpty(name)) {
			return null;
		}

		FTriggerVariable v;
		if (!mTriggerVariables.TryGetValue(name, out v)) {
			v = new FTriggerVariable();
			v.Init();
			v.SetData(name, 0.0f);
			mTriggerVariables.Add(v.Name, v);
		}

		return v;
	}

	/// <summary>
	/// LoadInternal reads these fields back in the same order.
	/// </summary>
	public void SaveInternal(FSavegameWriter writer) {
		writer.Write(mNextTriggerID);
		FSaveRef.WriteStringRefDict(writer, mTriggers);
		FSaveRef.WriteRefHashSet(writer, mActiveTriggers);
		FSaveRef.WriteRefHashSet(writer, mInactiveTriggers);
		FSaveRef.WriteRefHashSet(writer, mCompleteTriggers);
		FSaveRef.WriteRefHashSet(writer, mTriggersToActivate);
		FSaveRef.WriteRefHashSet(writer, mTriggersToDeactivate);
		FSaveRef.WriteRefHashSet(writer, mTriggersToComplete);
		FSaveRef.WriteStringRefDict(writer, mTriggerVariables);
		FSaveRef.WriteRef(writer, mContext);
	}

	public void LoadInternal(FSavegameReader reader) {
		// Reads the stored version before any field data.
		reader.GetVersion(typeof(FTriggerManager));
		mNextTriggerID = reader.ReadInt();
		mTriggers = FSaveRef.ReadStringRefDict<FTrigger>(reader);
		mActiveTriggers = FSaveRef.ReadRefHashSet<FTrigger>(reader);
		mInactiveTriggers = FSaveRef.ReadRefHashSet<FTrigger>(reader);
		mCompleteTriggers = FSaveRef.ReadRefHashSet<FTrigger>(reader);
		mTriggersToActivate = FSaveRef.ReadRefHashSet<FTrigger>(reader);
		mTriggersToDeactivate = FSaveRef.ReadRefHashSet<FTrigger>(reader);
		mTriggersToComplete = FSaveRef.ReadRefHashSet<FTrigger>(reader);
		mTriggerVariables = FSaveRef.ReadStringRefDict<FTriggerVariable>(reader);
		mContext = FSaveRef.ReadRef<FContext>(reader);
	}
}
