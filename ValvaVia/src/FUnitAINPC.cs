/*
 * Extends mob behaviour so wandering NPCs prefer walking to units tagged BaseNanoBuilding over a
 * plain wander. The NPC acts only once its idle timer reaches the wander timeout and it is not the
 * target of the open conversation panel. It then gathers its player's other BaseVillager units and
 * drops any building that lies within 4 of another villager's move target. It walks to a random
 * remaining building, or falls back to the base wander when none remain.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[SaveVersion(0)]
public class FUnitAINPC : FUnitAIMob
{
	public FUnitAINPC()
	{
	}

	protected override bool DoWander()
	{
		if (!mUnit.ProtoUnit.Wanders)
		{
			return false;
		}

		if (FApp.PageWorld != null && FApp.PageWorld.GetConversationPanelTargetUnit() == mUnit)
		{
			return false;
		}

 		if (mIdleTimer < mWanderTimeout)
 		{
 			return false;
 		}
 
 		ResetWanderTimeout();

		//Village NPCs wandering into buildings and shrines
		FTargetTags wanderBuildingTargetTags = new FTargetTags();

		List<FUnit> filteredVillagerList = new List<FUnit>();
 		wanderBuildingTargetTags.ManualAddTag(FTargetTag.TagTypes.String, "BaseVillager");

		mUnit.Player.GetUnitsByTag(mUnit.Player, mUnit, wanderBuildingTargetTags, filteredVillagerList, (FUnit unit) =>
		{
			return (unit != mUnit);
		});

		wanderBuildingTargetTags.Clear();
 		wanderBuildingTargetTags.ManualAddTag(FTargetTag.TagTypes.String, "BaseNanoBuilding");

		List<FUnit> filteredBuildingList = new List<FUnit>();
 		mUnit.Player.GetUnitsByTag(mUnit.Player, mUnit, wanderBuildingTargetTags, filteredBuildingList, (FUnit unit) =>
		{
			return ValidateWanderBuilding(unit, filteredVillagerList);
		});

		if (filteredBuildingList.Count <= 0)
 		{
 			return base.DoWander();
 		}

		mUnit.DoStop();
		
		// The exclusive upper bound yields an index from 0 to Count-1; with three buildings it
		// picks 0, 1 or 2.
		int randomResult = FRandom.Generic.RangeIntExclusive(0, filteredBuildingList.Count);

		FMoveParameters moveParameters = new FMoveParameters();
 		moveParameters.Wander = true;
		moveParameters.CanRun = false;
		moveParameters.SubtileEndpoint = false;
 
		if (mUnit.DoMove(-1, null, filteredBuildingList[randomResult].SimPosition, 2f, moveParameters) == null)
 		{
 			return false;
 		}
 
 		return true;
	}

	//Don't wander if a villager is heading towards this building 
	protected bool ValidateWanderBuilding(FUnit building, List<FUnit> villagerList)
	{
		for (int i = 0; i < villagerList.Count; ++i)
		{
			FUnit vUnit = villagerList[i];
			Vector3 movePosition = vUnit.SimPosition;
			// movePosition starts at the villager's own position and is passed by ref, so
			// GetMoveTargetPosition can replace it with the villager's move target.
			vUnit.GetMoveTargetPosition(ref movePosition);
			if (Vector3.Distance(movePosition, building.SimPosition) < 4f)
				return false;
		}

		return true;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
	}
}
