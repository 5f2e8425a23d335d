/*
 * Models one data-driven rule: a named trigger with a state, a list of requirements that must all
 * evaluate true, and an effect list that is applied when the trigger fires. Init resets the
 * defaults, and LoadXml then fills the trigger from an XML element. SaveInternal and LoadInternal
 * persist it in one fixed field order. Invoke applies the effects only when CanInvoke passes, and
 * CanInvoke first asks the owning manager for any pending state, then checks the invoke period and
 * the requirements. Activate, Deactivate and Complete refuse to leave Complete unless ResetInvoke
 * has set the one-shot reset flag.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[SaveVersion(0)]
public class FTrigger : ISaveRef {
	/// <summary>
	/// None means the trigger has no state. The manager uses it to drop a trigger from every state
	/// set, and LoadInternal passes it as the enum default.
	/// </summary>
	[SaveEnum]
	public enum States {
		None = 0,
		Inactive = 1,
		Active = 2,
		Complete = 3
	};

	/// <summary>
	/// Set by Init or SetManager. The copy constructor leaves it null, so each copy must be given
	/// its manager through SetManager.
	/// </summary>
	protected FTriggerManager mTriggerManager = null;

	public FTriggerManager TriggerManager { get { return mTriggerManager; } }
	public int ID { get; protected set; }
	public string Name { get; protected set; }
	public States State { get; protected set; }
	public bool IsInactive { get { return State == States.Inactive; } }
	public bool IsActive { get { return State == States.Active; } }
	public bool IsComplete { get { return State == States.Complete; } }
	/// <summary>
	/// Read from the Replaceable attribute. When true, a later trigger loaded under the same name
	/// replaces this one instead of being rejected.
	/// </summary>
	public bool IsReplaceable { get; protected set; }

	/// <summary>
	/// Set by the manager when it parses the trigger. Dump can leave global triggers out of its
	/// listing.
	/// </summary>
	public bool IsGlobal { get; protected set; }

	protected List<FRequirement<FContext>> mRequirements = new List<FRequirement<FContext>>();
	public List<FRequirement<FContext>> Requirements { get { return mRequirements; } }

	protected FEffectList mEffects = new FEffectList();
	public FEffectList Effects { get { return mEffects; } }

	public int InvokeCount { get; protected set; }
	/// <summary>
	/// A negative limit turns off completion in the manager's PostInvoke. Init sets 1, so a trigger
	/// completes after its first invoke unless the XML says otherwise.
	/// </summary>
	public int InvokeLimit { get; protected set; }
	public bool InvokeOnce { get; protected set; }
	/// <summary>
	/// Minimum game time between invokes. A value of zero or less disables the wait.
	/// </summary>
	public float InvokePeriod { get; protected set; }
	public float LastInvokeTime { get; protected set; }
	/// <summary>
	/// One-shot flag set by ResetInvoke. The next ChangeState to Active clears it.
	/// </summary>
	protected bool IsReset { get; set; }

	/// <summary>
	/// Tag IDs come from FSimTagManager and are tested by IsTag for group activation.
	/// </summary>
	protected HashSet<int> mTags = new HashSet<int>();

	public FTrigger() { }

	/// <summary>
	/// Copies every field except the manager and IsReset. The requirement list is a new list that
	/// holds the same requirement objects, while the effects get a new FEffectList passed through
	/// DeepCopyInto with the source effects.
	/// </summary>
	public FTrigger(FTrigger other) {
		ID = other.ID;
		Name = other.Name;
		IsReplaceable = other.IsReplaceable;
		State = other.State;
		IsGlobal = other.IsGlobal;
		mRequirements = new List<FRequirement<FContext>>(other.mRequirements);
		mEffects = new FEffectList();
		mEffects.DeepCopyInto(other.mEffects);
		InvokeCount = other.InvokeCount;
		InvokeLimit = other.InvokeLimit;
		InvokeOnce = other.InvokeOnce;
		InvokePeriod = other.InvokePeriod;
		LastInvokeTime = other.LastInvokeTime;
		mTags = new HashSet<int>(other.mTags);
	}

	public override string ToString() {
		return Name + "(TriggerID:" + ID + ":State:" + State.ToString() + ")";
	}

	/// <summary>
	/// Must run before LoadXml, because LoadXml uses the current Name, IsReplaceable and invoke
	/// values as attribute defaults.
	/// </summary>
	public void Init(FTriggerManager tm) {
		mTriggerManager = tm;
		ID = -1;
		Name = "";
		State = States.Active;
		mRequirements.Clear();
		mEffects.Clear();
		InvokeCount = 0;
		InvokeLimit = 1;
		InvokeOnce = false;
		InvokePeriod = 0.0f;
		LastInvokeTime = 0.0f;
	}

	public void SetIsGlobal(bool isGlobal) {
		IsGlobal = isGlobal;
	}

	/// <summary>
	/// Without a manager there are no pending changes, so the trigger's own State is the answer.
	/// </summary>
	public States GetPotentialState() {
		if (mTriggerManager != null) {
			return mTriggerManager.GetPotentialTriggerState(this);
		}

		return State;
	}

	/// <summary>
	/// Restores only the state and the invoke counters. The manager updates its state sets
	/// separately.
	/// </summary>
	public void UpdateFromSave(FFateSaveGameTrigger saveTrigger) {
		State = saveTrigger.State;
		InvokeCount = saveTrigger.InvokeCount;
		LastInvokeTime = saveTrigger.LastInvokeTime;
	}

	public void SetManager(FTriggerManager manager) {
		mTriggerManager = manager;
	}

	public void SetName(string name) {
		Name = name;
	}

	public string DebugInfo(FContext context) {
		string r = string.Format("{0}, State {1}", Name, State);

		for (int i = 0; i < mRequirements.Count; ++i) {
			FRequirement<FContext> req = mRequirements[i];

			if (req != null) {
				r += string.Format("\n  Req{0}: {1}", i, req.Evaluate(context));
			}
		}

		return r;
	}

	public bool LoadXml(XmlElement root, int newID = -1) {
		bool valid = true;

		// The ID is assigned before the name fallback. For example, newID 3 with no Name attribute
		// gives the name "Trigger3".
		ID = newID;

		Name = root.GetAttrib("Name", Name);
		IsReplaceable = root.GetAttrib("Replaceable", IsReplaceable);

		if (string.IsNullOrEmpty(Name)) {
			Name = "Trigger" + ID;
		}

		string initialState = root.GetAttrib("State", "Active");
		States newState = States.None;
		// An invalid state aborts at once, before any requirements, tags or effects are read.
		if (!FEnum.TryParse(initialState, ref newState)) {
			FCoreUtil.Error("FSimTrigger::LoadXml: Error, invalid state '" + initialState + "'.");
			return false;
		}

		State = newState;

		InvokeLimit = root.GetAttrib("InvokeLimit", InvokeLimit);
		InvokeOnce = root.GetAttrib("InvokeOnce", InvokeOnce);
		InvokePeriod = root.GetAttrib("InvokePeriod", InvokePeriod);

		// A requirement that fails to be created or loaded marks the trigger invalid, but parsing
		// continues so later children are still read.
		foreach (XmlNode node in root.ChildNodes) {
			if (node.NodeType == XmlNodeType.Element) {
				XmlElement child = node as XmlElement;
				if (child == null) {
					continue;
				}
				if (node.Name == "Require") {
					FRequirement<FContext> req = FRequirement<FContext>.CreateFromXml(child);
					if (req == null) {
						valid = false;
						continue;
					}

					req.Init();

					if (!req.LoadXml(child)) {
						valid = false;
						continue;
					}
					mRequirements.Add(req);
				}
				else if (child.Name == "Tag") {
					string tagName = child.GetAttrib("Name", "");
					if (!string.IsNullOrEmpty(tagName)) {
						// A tag ID is created the first time its name is seen.
						int tag = FSimTagManager.GetOrCreateTagID(tagName);
						mTags.Add(tag);
					}
				}
			}
		}

		// Effects are read from the same root element as the requirements.
		mEffects.LoadXml(root);

		return valid;
	}

	public FTrigger DeepCopy() {
		return new FTrigger(this);
	}

	/// <summary>
	/// The trace for a complete trigger after ResetInvoke is as follows. Activate sets success to
	/// false and clears IsReset, then skips the Complete check, sets State to Active and returns
	/// true. Any other change on a complete trigger returns false. An Inactive request leaves
	/// IsReset set.
	/// </summary>
	protected bool ChangeState(States newState) {
		bool success = true;

		// Handle reset. A reset trigger may become active again even if it is complete.
		if (IsReset && newState == States.Active) {
			success = false;
			IsReset = false;
		}

		if (success && IsComplete) {
			return false;
		}

		State = newState;

		return true;
	}

	public bool Activate() {
		return ChangeState(States.Active);
	}

	public bool Deactivate() {
		return ChangeState(States.Inactive);
	}

	public bool Complete() {
		return ChangeState(States.Complete);
	}

	/// <summary>
	/// InvokeLimit is not checked here. The manager's PostInvoke queues completion once InvokeCount
	/// reaches the limit. LastInvokeTime advances only when a world is present.
	/// </summary>
	public bool Invoke(FContext context) {
		if (!CanInvoke(context)) {
			return false;
		}

		mEffects.Apply(context);

		++InvokeCount;
		if (context.World != null) {
			LastInvokeTime = context.World.GameTime;
		}

		return true;
	}

	public bool CanInvoke(FContext context) {
		if (GetPotentialState() != States.Active) {
			return false;
		}

		// Example: with LastInvokeTime 10 and InvokePeriod 5, a GameTime of 12 blocks the invoke,
		// while 15 allows it.
		if (InvokePeriod > 0.0f && context.World != null) {
			float lastPlusPeriod = LastInvokeTime + InvokePeriod;

			if (context.World.GameTime < lastPlusPeriod) {
				return false;
			}
		}

		if (!CheckRequirements(context)) {
			return false;
		}

		return true;
	}

	public FRequirement<FContext> GetRequirementByIndex(int index) {
		if (index < 0 || index >= mRequirements.Count) {
			return null;
		}

		return mRequirements[index];
	}

	// This checks if we meet all the requirements we need to
	// invoke the Trigger's effects.  If not, we will do nothing.
	public bool CheckRequirements(FContext context) {
		int totalReqs = mRequirements.Count;

		// A trigger with no requirements always passes.
		if (totalReqs <= 0) {
			return true;
		}

		for (int i = 0; i < totalReqs; i++) {
			if (!mRequirements[i].Evaluate(context)) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Values above 1 count as 1, and negative values are left out of the average. For example,
	/// 0.5, 2.0 and -1 give (0.5 + 1) / 2 = 0.75. An empty list gives 0, even though
	/// CheckRequirements passes it.
	/// </summary>
	public float CalculateRequirementProgress(FContext context) {
		int totalReqs = mRequirements.Count;

		if (totalReqs <= 0) {
			return 0.0f;
		}

		float progress = 0.0f;

		float contribution = 0.0f;
		for (int i = 0; i < totalReqs; i++) {
			float reqProgress = mRequirements[i].CalculateProgress(context);
			if (reqProgress > 1.0f) {
				++progress;
				++contribution;
			} else if (reqProgress >= 0.0f) {
				progress += reqProgress;
				++contribution;
			}
		}

		if (contribution <= FUtil.Epsilon) {
			return 0.0f;
		}

		return progress / contribution;
	}

	public string GetRequirementDetails(FContext context, string detailStringPrefix) {
		int totalReqs = mRequirements.Count;
		if (totalReqs <= 0) {
			return "";
		}

		string details = "";
		for (int i = 0; i < totalReqs; i++) {
			// The localization key is the prefix, a dot and the requirement's DetailString.
			// Requirements with no localized text are skipped, and the rest are joined with
			// newlines.
			string det = FLoc.GetString(detailStringPrefix + "." + mRequirements[i].DetailString);

			if (!string.IsNullOrEmpty(det)) {
				string fullDet = mRequirements[i].ReplaceStringTokens(context, det);

				if (details.Length > 0) {
					details += "\n";
				}

				details += fullDet;
			}
		}

		return details;
	}

	public bool IsTag(int tagID) {
		return mTags.Contains(tagID);
	}

	/// <summary>
	/// Clears the invoke count and arms IsReset, so that the next Activate can lift a Complete
	/// state.
	/// </summary>
	public void ResetInvoke() {
		InvokeCount = 0;
		IsReset = true;
	}

	/// <summary>
	/// LoadInternal reads these fields back in this exact order, so the two methods must change
	/// together.
	/// </summary>
	public void SaveInternal(FSavegameWriter writer) {
		FSaveRef.WriteRef(writer, mTriggerManager);
		writer.Write(ID);
		writer.Write(Name);
		writer.WriteEnum(State);
		FSaveRef.WriteRefList(writer, mRequirements);
		FSaveRef.WriteRef(writer, mEffects);
		writer.Write(InvokeCount);
		writer.Write(InvokeLimit);
		writer.Write(InvokePeriod);
		writer.Write(LastInvokeTime);
		writer.Write(IsReplaceable);
		writer.Write(mTags);
		writer.Write(IsGlobal);
	}

	public void LoadInternal(FSavegameReader reader) {
		mTriggerManager = FSaveRef.ReadRef<FTriggerManager>(reader);
		ID = reader.ReadInt();
		Name = reader.ReadString();
		State = reader.ReadEnum(States.None);
		mRequirements = FSaveRef.ReadRefList<FRequirement<FContext>>(reader);
		mEffects = FSaveRef.ReadRef<FEffectList>(reader);
		InvokeCount = reader.ReadInt();
		InvokeLimit = reader.ReadInt();
		InvokePeriod = reader.ReadFloat();
		LastInvokeTime = reader.ReadFloat();
		IsReplaceable = reader.ReadBool();
		mTags = reader.ReadIntHashSet();
		IsGlobal = reader.ReadBool();
	}
}
