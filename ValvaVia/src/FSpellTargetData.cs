/*
 * Carries the state a spell effect passes down its chain: a source and secondary source ID,
 * candidate target IDs, named results keyed by sim ID, the spell key, an optional attack info and
 * a camera ID. Instances come from a shared pool through Get and go back through Release, and the
 * pool's callback runs Init, the same reset the constructor uses. SaveInternal and LoadInternal
 * must keep one field order, with CameraID read only from version 1 saves. The GetReference
 * methods turn SourceID into a player, unit or proto unit.
 */
using System;
using System.Collections.Generic;

[SaveVersion(1)]
public class FSpellTargetData : ISaveRef {
	/// <summary>
	/// The second callback calls Init, so a pooled instance has its lists emptied and its IDs and
	/// key set back to their defaults.
	/// </summary>
	protected static FObjectPool<FSpellTargetData> mPool = new FObjectPool<FSpellTargetData>(
		null,
		(targetData) => {
			//reset to defaults
			targetData.Init();
		}
		);

	/// <summary>
	/// An initializer on a ThreadStatic field would run on only one thread, so these scratch lists
	/// start null and GetSimpleLogicalSimID creates them on first use in each thread.
	/// </summary>
	[ThreadStatic]
	protected static List<string> mRecipientTags = null;

	[ThreadStatic]
	protected static List<FSimID> mRecipientSimIDs = null;

	protected List<FSpellEffectResult> mResults = new List<FSpellEffectResult>();
	public List<FSpellEffectResult> Results {
		get { return mResults; }
	}

	protected List<FSimID> mTargets = new List<FSimID>();			//simids of potential targets to pass down the effect chain
	public List<FSimID> Targets {
		get { return mTargets; }
	}

	public FSimID SourceID { get; set; }							//simid of the source
	public FSimID SecondarySourceID { get; set; }					//simid of the secondary source
	public string SpellKey { get; set; }
	public FAttackInfo AttackInfo { get; set; }						//info about the attack this is a response to
	public int CameraID { get; set; }


	public FSpellTargetData() {
		Init();
	}

	/// <summary>
	/// Defaults: both source IDs Invalid, empty lists, an empty SpellKey, no AttackInfo and
	/// CameraID -1. The lists are cleared rather than replaced, so the same list objects stay in
	/// use.
	/// </summary>
	public void Init() {
		SourceID = FSimID.Invalid;
		SecondarySourceID = FSimID.Invalid;
		mTargets.Clear();
		mResults.Clear();
		SpellKey = "";
		AttackInfo = null;
		CameraID = -1;
	}

	public static FSpellTargetData Get() {
		return mPool.Get();
	}

	public static void Release(FSpellTargetData targetData) {
		mPool.Release(targetData);
	}

	public void Release() {
		Release(this);
	}

	/// <summary>
	/// Builds the copy with the constructor rather than the pool. Results and AttackInfo are copied
	/// through their own DeepCopy, so editing the copy's results does not change this instance.
	/// </summary>
	public FSpellTargetData DeepCopy() {
		FSpellTargetData targetData = new FSpellTargetData();

		targetData.SourceID = SourceID;
		targetData.SecondarySourceID = SecondarySourceID;
		for (int i = 0; i < mTargets.Count; ++i) {
			targetData.mTargets.Add(mTargets[i]);
		}
		for (int i = 0; i < mResults.Count; ++i) {
			targetData.mResults.Add(mResults[i].DeepCopy());
		}
		targetData.SpellKey = SpellKey;
		if (AttackInfo != null) {
			targetData.AttackInfo = AttackInfo.DeepCopy();
		} else {
			targetData.AttackInfo = null;
		}
		targetData.CameraID = CameraID;

		return targetData;
	}

	public override string ToString() {
		// The output looks like "Src=a:SecSrc=b:Tgt[0]=c:Tgt[1]=d:SpellKey=k". Results, AttackInfo
		// and CameraID are left out.
		string targetStr = "Src=" + SourceID.ToString() + ":SecSrc=" + SecondarySourceID.ToString();
		for (int i = 0; i < mTargets.Count; ++i) {
			targetStr += ":Tgt[" + i + "]=" + mTargets[i].ToString();
		}
		targetStr += ":SpellKey=" + SpellKey;
		return targetStr;
	}

	public bool AddTarget(FSimID v, FWorld world) {
		mTargets.Add(v);
		return true;
	}

	public void AddTargets(List<FSimID> targets) {
		for (int i = 0; i < targets.Count; ++i) {
			mTargets.Add(targets[i]);
		}
	}

	public FSimID GetSimpleLogicalSimID(FWorld world, FRandom random, string recipientTag) {
		if (mRecipientTags == null) {
			mRecipientTags = new List<string>();
		}
		if (mRecipientSimIDs == null) {
			mRecipientSimIDs = new List<FSimID>();
		}

		mRecipientTags.Clear();
		if (string.IsNullOrEmpty(recipientTag) == false) {
			// A dotted tag is split into parts, so "a.b" fills the thread-local tag list with "a"
			// and "b". A null or empty tag leaves that list empty.
			string[] tags = recipientTag.Split('.');
			for (int i = 0; i < tags.Length; ++i) {
				mRecipientTags.Add(tags[i]);
			}
		}

		mRecipientSimIDs.Clear();

		if (mRecipientSimIDs.Count > 0) {
			FSimID retVal = mRecipientSimIDs[0];
			mRecipientSimIDs.Clear();
			return retVal;
		}
		return FSimID.Invalid;
	}

	/// <summary>
	/// Returns null for an index outside mTargets or for a target ID that is not of Unit type.
	/// Otherwise it returns whatever world.GetUnit gives for that ID.
	/// </summary>
	public FUnit GetTargetAsUnit(int index, FWorld world) {
		if (index < 0 || index >= mTargets.Count) {
			return null;
		}
		if (mTargets[index].IDType != FSimID.IDTypes.Unit) {
			return null;
		}
		return world.GetUnit(mTargets[index].ID);
	}

	/// <summary>
	/// A result is keyed by its name together with its sim ID. Adding ("hit", X, "2") after ("hit",
	/// X, "1") replaces the earlier entry in place. Adding ("hit", Y, "2") appends a second entry.
	/// The method returns true in both cases.
	/// </summary>
	public bool AddResult(string name, FSimID referenceSimID, string result) {
		for (int i = 0; i < mResults.Count; ++i) {
			if (mResults[i].Name == name && mResults[i].SimID == referenceSimID) {
				mResults[i] = new FSpellEffectResult(name, result, referenceSimID);
				return true;
			}
		}
		mResults.Add(new FSpellEffectResult(name, result, referenceSimID));
		return true;
	}

	/// <summary>
	/// Player IDs fail because players have no slot or position. Unit IDs succeed only when
	/// world.GetUnit finds the unit, and then resultSimID is that unit's SimID. Any other ID type
	/// returns false.
	/// </summary>
	private bool TryGetPropertyFromSimID(FWorld world, FSimID simID, string property, out string result, out FSimID resultSimID) {
		result = "";
		resultSimID = FSimID.Invalid;
		switch (simID.IDType) {
		case FSimID.IDTypes.Player: {
			//this is not supported because they don't have a slot or pos
				return false;
			}
		case FSimID.IDTypes.Unit: {
				FUnit unit = world.GetUnit(simID.ID);
				if (unit == null) {
					return false;
				}
				resultSimID = unit.SimID;
				return true;
			}
		}
		return false;
	}

	#region Saves

	/// <summary>
	/// LoadInternal reads these values in this same order, so a field added here must be read at
	/// the same point there.
	/// </summary>
	public void SaveInternal(FSavegameWriter writer) {
		//save the results
		FSaveNonRef.WriteList(writer, mResults);
		FSaveNonRef.WriteList(writer, mTargets);

		FSaveNonRef.Write(writer, SourceID);
		FSaveNonRef.Write(writer, SecondarySourceID);
		writer.Write(SpellKey);

		//save the attack info
		if (AttackInfo == null) {
			writer.Write(false);
		} else {
			writer.Write(true);
			FSaveRef.WriteRef(writer, AttackInfo);
		}
		
		//v1
		writer.Write(CameraID);
	}

	public void LoadInternal(FSavegameReader reader) {
		int version = reader.GetVersion(typeof(FSpellTargetData));

		//load the results
		mResults = FSaveNonRef.ReadList<FSpellEffectResult>(reader);
		mTargets = FSaveNonRef.ReadList<FSimID>(reader);

		SourceID = FSaveNonRef.Read<FSimID>(reader);
		SecondarySourceID = FSaveNonRef.Read<FSimID>(reader);
		SpellKey = reader.ReadString();

		//load the attack info
		if (reader.ReadBool()) {
			AttackInfo = FSaveRef.ReadRef<FAttackInfo>(reader, null);
		}

		// Saves older than version 1 carry no CameraID, so the instance keeps the value it already
		// held: -1 after the constructor's Init.
		if (version >= 1) {
			CameraID = reader.ReadInt();
		}
	}
	#endregion

	/// <summary>
	/// A Unit source gives the owning player of that unit, and a Player source is looked up
	/// directly. A ProtoUnit source has no player of its own, so the method falls back to
	/// SecondarySourceID, which may be a Unit or a Player. Any other case returns null.
	/// </summary>
	public FPlayer GetReferencePlayer(FWorld world) {
		if (SourceID.IDType == FSimID.IDTypes.Unit) {
			FUnit u = world.GetUnit(SourceID.ID);
			if (u != null) {
				return u.Player;
			}
			return null;
		}
		else if (SourceID.IDType == FSimID.IDTypes.Player) {
			return world.GetPlayer(SourceID.ID);
		}
		else if (SourceID.IDType == FSimID.IDTypes.ProtoUnit) {
			if (SecondarySourceID.IDType == FSimID.IDTypes.Unit) {
				FUnit u = world.GetUnit(SecondarySourceID.ID);
				if (u != null) {
					return u.Player;
				}
				return null;
			}
			else if (SecondarySourceID.IDType == FSimID.IDTypes.Player) {
				return world.GetPlayer(SecondarySourceID.ID);
			}
		}
		return null;
	}

	public FUnit GetReferenceUnit(FWorld world) {
		if (SourceID.IDType == FSimID.IDTypes.Unit) {
			return world.GetUnit(SourceID.ID);
		}
		return null;
	}
	/// <summary>
	/// Proto units are looked up through the static FProtoUnitManager, not through the world.
	/// </summary>
	public FProtoUnit GetReferenceProtoUnit(FWorld world) {
		if (SourceID.IDType == FSimID.IDTypes.ProtoUnit) {
			return FProtoUnitManager.GetProtoUnit(SourceID.ID);
		}
		return null;
	}
}
