using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maps attachment slot names to candidate bone names (in priority order) and to mesh names.
/// </summary>
public class FSlotBoneNames : MonoBehaviour
{
	/// <summary>
	/// Adds a mapping from a particular slot to a set of boneNames
	/// </summary>
	/// <param name='slotName'>
	/// Slot name to map
	/// </param>
	/// <param name='boneNames'>
	/// Bone names which (in priority) to use to try and find a parent for a slot
	/// </param>
	public void AddSlotInfo(string slotName, string[] boneNames)
	{
		// Re-adding a slot replaces its bone list but never changes FirstSlotName.
		SlotBoneNames[slotName] = new List<string>(boneNames);
		
		// Only the first slot ever added is remembered, because FirstSlotName stays non-empty
		// afterwards.
		if (FirstSlotName == "") {
			FirstSlotName = slotName;
		}	
	}
	
	/// <summary>
	/// Gets the bone names for slot.
	/// </summary>
	/// <returns>
	/// The bone names for slot.
	/// </returns>
	/// <param name='slotName'>
	/// Slot name.
	/// </param>
	public List<string> GetBoneNamesForSlot(string slotName)
	{
		// Returns null, not an empty list, for an unknown slot.
		List<string> boneNames = null;
				
		SlotBoneNames.TryGetValue(slotName, out boneNames);
		
		return boneNames;
	}
	
	/// <summary>
	/// Gets the first slot bone (there should only be one listed)
	/// </summary>
	/// <returns>
	/// The first slot bone.
	/// </returns>
	public string GetFirstSlotBone()
	{
		List<string> boneNames = null;
		
		// Before any slot is added FirstSlotName is empty, which is not a key, so this falls
		// through to the empty result.
		if (SlotBoneNames.TryGetValue(FirstSlotName, out boneNames) && boneNames != null && boneNames.Count > 0) {
			return boneNames[0];
		}
		
		// An empty string, not null, means no bone is available.
		return "";
	}
	
	/// <summary>
	/// Adds a slot mesh name.
	/// </summary>
	/// <param name='slotName'>
	/// Slot name.
	/// </param>
	/// <param name='meshname'>
	/// Meshname.
	/// </param>
	public void AddSlotMeshName(string slotName, string meshname)
	{
		SlotBoneMesheNames[slotName] = meshname;
	}
	
	/// <summary>
	/// Gets the name of the slot mesh.
	/// </summary>
	/// <returns>
	/// The slot mesh name.
	/// </returns>
	/// <param name='slotName'>
	/// Slot name.
	/// </param>
	public string GetSlotMeshName(string slotName)
	{
		// Null when no mesh name was added for the slot.
		string meshname = null;
		
		SlotBoneMesheNames.TryGetValue(slotName, out meshname);
		
		return meshname;
	}
	
	// map slot -> list of potential corresponding bones
	protected Dictionary<string, List<string>> SlotBoneNames = new Dictionary<string, List<string>>();
	
	// map slot name -> mesh name
	protected Dictionary<string, string> SlotBoneMesheNames = new Dictionary<string, string>();
	
	// remember first slot added for error pruposes
	private string FirstSlotName =  "";
}
