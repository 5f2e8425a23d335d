using System;
using System.Collections.Generic;

/// <summary>
/// A float stat computed from a default value plus an ordered list of tagged
/// Set/Add/Multiply/Divide entries, clamped by optional bounds.
/// </summary>
[SaveVersion(1)]
public class FDeltaFloat : IDeltaVariable<float>, ISaveRef{
	
	/**
	 * The base value used to calculate the modified value.
	 */
	protected float mDefaultValue;
	/**
	 * The current Value after modifications have been applied.
	 */
	protected float mValue;
	/**
	 * The list of Deltas that affect the Value. Usually easier to manipulate through indirect means.
	 */
	protected List<FDeltaFloatEntry> mEntries = new List<FDeltaFloatEntry>();
	/**
	 * An Upper irreversible bound.
	 */
	protected float? mUpperBound;
	/**
	 * A Lower irreversible bound.
	 */
	protected float? mLowerBound;
	
	public float DefaultValue{
		get{
			return mDefaultValue;
		}
	}
	public float Value{
		get{
			return mValue;
		}
	}
	public bool HasMods{
		get{
			return mEntries.Count > 0;
		}
	}
	public bool IsBuff{
		get{
			return mValue > mDefaultValue;
		}
	}
	public bool IsNormal{
		get{
			// Exact float comparison, so a value that only nearly returns to the default after a
			// multiply and divide counts as a buff or debuff.
			return mValue == mDefaultValue;
		}
	}
	public bool IsDebuff{
		get{
			return mValue < mDefaultValue;
		}
	}
	public bool AddsFirst{ get; set; } // This dictates order, apply first or second of this nature
	protected event Action<float,float> mOnValueChanged;
	
	public FDeltaFloat(){
		
	}
	
	public FDeltaFloat(float defaultValue, Action<float,float> onValueChanged = null, float? lowerbound = null, float? upperbound = null){
		Init(defaultValue);
		mValue = defaultValue;
		mLowerBound = lowerbound;
		mUpperBound = upperbound;
		AddOnValueChanged(onValueChanged);
	}
	
	/**
	 * Resets the default value to 0.0f, the value to the default value, and clears the entries.
	 */
	public void Init(){
		Init(0.0f);
	}
	
	/**
	 * Resets the default value to the given one, the value to the default value, and clears the entries.
	 */
	public void Init(float defaultValue){
		// Does not recalculate or notify listeners, and leaves the bounds as they are.
		mDefaultValue = defaultValue;
		mValue = mDefaultValue;
		mEntries.Clear();
	}
	
	/**
	 * Clears the Entries and calculates the modified value.
	 */
	public void Clear(){
		mEntries.Clear();
		CalculateValue();
	}
	
	/**
	 * Sets the internal value and updates the calculated result.
	 */ 
	public void SetDefaultValue(float defaultValue){
		mDefaultValue = defaultValue;
		CalculateValue();
	}
	
	/**
	 * Adds a new "set" delta and calculates the modified value.
	 */ 
	public float AddSet(float value, int uniqueID = -1){
		FDeltaFloatEntry entry = new FDeltaFloatEntry(DeltaOps.Set, value, uniqueID);
		mEntries.Add(entry);
		return CalculateValue();
	}
	
	/**
	 * Adds a new "add" delta and calculates the modified value.
	 */
	public float AddAdd(float value, int uniqueID){
		FDeltaFloatEntry entry = new FDeltaFloatEntry(DeltaOps.Add, value, uniqueID);
		// Adds are inserted at index 0, so the newest Add runs before every existing entry,
		// including Sets and Multiplies. With default 2 and Multiply 3 already present, Add 1
		// gives (2+1)*3 = 9 here, but 2*3+1 = 7 when appended.
		if(AddsFirst){ // This dictates order, apply first or second of this nature
			mEntries.Insert(0, entry);
		}else{
			mEntries.Add(entry);
		}
		return CalculateValue();
	}
	
	/**
	 * Adds a new "multiply" delta and calculates the modified value.
	 */
	public float AddMultiply(float value, int uniqueID){
		FDeltaFloatEntry entry = new FDeltaFloatEntry(DeltaOps.Multiply, value, uniqueID);
		mEntries.Add(entry);
		return CalculateValue();
	}
	
	/**
	 * Adds a new "divide" delta and calculates the modified value.
	 */
	public float AddDivide(float value, int uniqueID){
		FDeltaFloatEntry entry = new FDeltaFloatEntry(DeltaOps.Divide, value, uniqueID);
		mEntries.Add(entry);
		return CalculateValue();
	}
	
	/**
	 * Removes all Deltas that were added with the given ID and recalculates the modified value.
	 */
	public void RemoveEntriesForID(int uniqueID){
		bool removedEntries = false;
		// Iterates backwards so RemoveAt does not shift unvisited entries and skip them.
		for (int i = mEntries.Count - 1; i >= 0; --i){
			if (mEntries[i].UniqueID == uniqueID){
				mEntries.RemoveAt(i);
				removedEntries = true;
			}
		}
		// Recalculates, and may notify listeners, only when something was removed.
		if(removedEntries){
			CalculateValue();
		}
	}
	
	/**
	 * Calculates the Value by taking the Default value and applying all Deltas.
	 */
	protected float CalculateValue(){
		// Bounds are applied after every entry, not once at the end, so entry order changes the
		// result. With default 5, upper bound 10, Add 10 then Add -5 gives 10 → 5, not 10. With no
		// entries the loop never runs, so the default is returned unclamped.
		float previousValue = mValue;
		mValue = mDefaultValue;
		for(int i = 0; i < mEntries.Count; ++i){
			// A Set discards everything applied before it in the list, but entries after it still
			// act on the set value.
			if(mEntries[i].Mode == DeltaOps.Set){
				mValue = mEntries[i].Value;
			}
			else if(mEntries[i].Mode == DeltaOps.Add){
				mValue += mEntries[i].Value;
			}
			else if(mEntries[i].Mode == DeltaOps.Multiply){
				mValue *= mEntries[i].Value;
			}
			else if(mEntries[i].Mode == DeltaOps.Divide){
				// A zero divisor yields 0 instead of infinity or NaN.
				if(mEntries[i].Value == 0){
					mValue = 0.0f;
				}
				else{
					mValue /= mEntries[i].Value;
				}
			}
			if(mUpperBound.HasValue){
				mValue = mValue > mUpperBound.Value ? mUpperBound.Value : mValue;
			}
			if(mLowerBound.HasValue){
				mValue = mValue < mLowerBound.Value ? mLowerBound.Value : mValue;
			}
		}
		// Listeners get (previous, new) and hear only about real changes.
		if(mValue != previousValue && mOnValueChanged != null){
			mOnValueChanged(previousValue, mValue);
		}
		return mValue;
	}
	
	public override string ToString(){
		return Value.ToString();
	}

	public string ToString(string format){
		return Value.ToString(format);
	}
	
	public string ToString(string format, IFormatProvider provider){
		return Value.ToString(format, provider);
	}

	/// <summary>
	/// Field order must match LoadInternal. Bounds and listeners are not written.
	/// </summary>
	public void SaveInternal(FSavegameWriter writer){
		writer.Write(mDefaultValue);
		writer.Write(mValue);
		FSaveRef.WriteRefList<FDeltaFloatEntry>(writer, mEntries);
		writer.Write(AddsFirst);
	}

	public void LoadInternal(FSavegameReader reader){
		int version = reader.GetVersion(typeof(FDeltaFloat));
		mDefaultValue = reader.ReadFloat();
		// The saved value is restored as-is, without recalculating or notifying listeners.
		mValue = reader.ReadFloat();
		mEntries = FSaveRef.ReadRefList<FDeltaFloatEntry>(reader);
		// Version 0 saves have no AddsFirst flag, so it defaults to false.
		if(version >= 1){
			AddsFirst = reader.ReadBool();
		}else{
			AddsFirst = false;
		}
	}
	
	public void AddOnValueChanged(Action<float,float> onValueChanged){
		// Removing first keeps the same delegate from being registered twice. A null delegate
		// leaves the event unchanged.
		mOnValueChanged -= onValueChanged;
		mOnValueChanged += onValueChanged;
	}
	
	public void RemoveOnValueChanged(Action<float,float> onValueChanged){
		mOnValueChanged -= onValueChanged;
	}
}

/// <summary>
/// Integer counterpart of FDeltaFloat. It has no AddsFirst option, so entries always apply in the
/// order they were added.
/// </summary>
[SaveVersion(0)]
public class FDeltaInt : IDeltaVariable<int>, ISaveRef{
	/**
	 * The base value used to calculate the modified value.
	 */
	protected int mDefaultValue;
	/**
	 * The current Value after modifications have been applied.
	 */
	protected int mValue;
	/**
	 * The list of Deltas that affect the Value. Usually easier to manipulate through indirect means.
	 */
	protected List<FDeltaIntEntry> mEntries = new List<FDeltaIntEntry>();
	/**
	 * An Upper irreversible bound.
	 */
	protected int? mUpperBound;
	/**
	 * A Lower irreversible bound.
	 */
	protected int? mLowerBound;
	
	public int DefaultValue{
		get{
			return mDefaultValue;
		}
	}
	public int Value{
		get{
			return mValue;
		}
	}
	public bool HasMods{
		get{
			return mEntries.Count > 0;
		}
	}
	public bool IsGreaterThanDefault{
		get{
			return mValue > mDefaultValue;
		}
	}
	public bool IsDefault{
		get{
			return mValue == mDefaultValue;
		}
	}
	public bool IsLessThanDefault{
		get{
			return mValue < mDefaultValue;
		}
	}
	protected event Action<int,int> mOnValueChanged;

	public FDeltaInt(){
		
	}
	
	public FDeltaInt(int defaultValue, Action<int,int> onValueChanged = null, int? lowerbound = null, int? upperbound = null){
		Init(defaultValue);
		mValue = defaultValue;
		mLowerBound = lowerbound;
		mUpperBound = upperbound;
		AddOnValueChanged(onValueChanged);
	}
	
	/**
	 * Resets the default value to 0, the value to the default value, and clears the entries.
	 */
	public void Init(){
		Init(0);
	}
	
	/**
	 * Resets the default value to the given one, the value to the default value, and clears the entries.
	 */
	public void Init(int defaultValue){
		mDefaultValue = defaultValue;
		mValue = mDefaultValue;
		mEntries.Clear();
	}
	
	/**
	 * Clears the Entries and calculates the modified value.
	 */
	public void Clear(){
		mEntries.Clear();
		CalculateValue();
	}
	
	/**
	 * Sets the internal value and updates the calculated result.
	 */ 
	public void SetDefaultValue(int defaultValue){
		mDefaultValue = defaultValue;
		CalculateValue();
	}
	
	/**
	 * Adds a new "set" delta and calculates the modified value.
	 */ 
	public int AddSet(int value, int uniqueID){
		FDeltaIntEntry entry = new FDeltaIntEntry(DeltaOps.Set, value, uniqueID);
		mEntries.Add(entry);
		return CalculateValue();
	}
	
	/**
	 * Adds a new "add" delta and calculates the modified value.
	 */
	public int AddAdd(int value, int uniqueID){
		FDeltaIntEntry entry = new FDeltaIntEntry(DeltaOps.Add, value, uniqueID);
		mEntries.Add(entry);
		return CalculateValue();
	}
	
	/**
	 * Adds a new "multiply" delta and calculates the modified value.
	 */
	public int AddMultiply(int value, int uniqueID){
		FDeltaIntEntry entry = new FDeltaIntEntry(DeltaOps.Multiply, value, uniqueID);
		mEntries.Add(entry);
		return CalculateValue();
	}
	
	/**
	 * Adds a new "divide" delta and calculates the modified value.
	 */
	public int AddDivide(int value, int uniqueID){
		FDeltaIntEntry entry = new FDeltaIntEntry(DeltaOps.Divide, value, uniqueID);
		mEntries.Add(entry);
		return CalculateValue();
	}
	
	/**
	 * Removes all Deltas that were added with the given ID and recalculates the modified value.
	 */
	public void RemoveEntriesForID(int uniqueID){
		bool removedEntries = false;
		for (int i = mEntries.Count - 1; i >= 0; --i){
			if (mEntries[i].UniqueID == uniqueID){
				mEntries.RemoveAt(i);
				removedEntries = true;
			}
		}
		if(removedEntries){
			CalculateValue();
		}
	}
	
	/**
	 * Calculates the Value by taking the Default value and applying all Deltas.
	 */
	protected int CalculateValue(){
		int previousValue = mValue;
		mValue = mDefaultValue;
		for(int i = 0; i < mEntries.Count; ++i){
			if(mEntries[i].Mode == DeltaOps.Set){
				mValue = mEntries[i].Value;
			}
			else if(mEntries[i].Mode == DeltaOps.Add){
				mValue += mEntries[i].Value;
			}
			else if(mEntries[i].Mode == DeltaOps.Multiply){
				// In C#'s default unchecked context, products outside the int range wrap around.
				mValue *= mEntries[i].Value;
			}
			else if(mEntries[i].Mode == DeltaOps.Divide){
				// A zero divisor yields 0 instead of throwing DivideByZeroException. Other
				// divisions truncate toward zero, e.g. 7 / 2 = 3 and -7 / 2 = -3.
				if(mEntries[i].Value == 0){
					mValue = 0;
				}
				else{
					mValue /= mEntries[i].Value;
				}
			}
			if(mUpperBound.HasValue){
				mValue = mValue > mUpperBound.Value ? mUpperBound.Value : mValue;
			}
			if(mLowerBound.HasValue){
				mValue = mValue < mLowerBound.Value ? mLowerBound.Value : mValue;
			}
		}
		if(mValue != previousValue && mOnValueChanged != null){
			mOnValueChanged(previousValue, mValue);
		}
		return mValue;
	}
	
	public override string ToString(){
		return Value.ToString();
	}

	public string ToString(string format){
		return Value.ToString(format);
	}
	
	public string ToString(string format, IFormatProvider provider){
		return Value.ToString(format, provider);
	}
	
	/// <summary>
	/// Field order must match LoadInternal. This class has no version gate.
	/// </summary>
	public void SaveInternal(FSavegameWriter writer){
		writer.Write(mDefaultValue);
		writer.Write(mValue);
		FSaveRef.WriteRefList<FDeltaIntEntry>(writer, mEntries);
	}
	
	public void LoadInternal(FSavegameReader reader){
		mDefaultValue = reader.ReadInt();
		mValue = reader.ReadInt();
		mEntries = FSaveRef.ReadRefList<FDeltaIntEntry>(reader);
	}
	
	public void AddOnValueChanged(Action<int,int> onValueChanged){
		mOnValueChanged -= onValueChanged;
		mOnValueChanged += onValueChanged;
	}
	
	public void RemoveOnValueChanged(Action<int,int> onValueChanged){
		mOnValueChanged -= onValueChanged;
	}
}
