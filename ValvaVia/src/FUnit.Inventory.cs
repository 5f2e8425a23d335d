/*
 * Handles a unit's inventory side: pickups, consumables, equipped gear, and choosing which gear
 * and spell to use against a target. Equipped gear lives in mEquippedItems, one entry per gear
 * slot, and the equip and unequip methods keep that map, the attached visuals and the action
 * list's gear-change notices in step. Attack reservations pair two units: the attacker remembers
 * its target's ID, and the target keeps a map from attacker ID to reservation, which is used to
 * place attackers around it on a ring. The file also builds inspector strings, handles loot
 * highlighting, and writes the unit's save data in a fixed field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorneVik;
using ValvaVia;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity, ISimTagContainer, ISaveRef
{
	/// <summary>
	/// When the game variable CollectCombatResourcesAtMax is off, health and energy pickups are
	/// refused once every main unit is already full. An empty MainUnits list counts as all full, so
	/// such pickups are refused too. A proto flagged SkipActualPickup is accepted without checking
	/// inventory space.
	/// </summary>
	public bool CanPickup(FUnit unit, FProtoUnit protoUnit, int quantity)
	{
		if (mInventory == null)
		{
			return false;
		}
		if (!FMeta.GameVariables.CollectCombatResourcesAtMax && protoUnit.IsTag(FSimTagManager.BaseHealthPickupTagID))
		{
			bool flag = true;
			for (int i = 0; i < World.MainUnits.Count; i++)
			{
				if (!World.MainUnits[i].IsFullHealth)
				{
					flag = false;
					break;
				}
			}
			if (flag)
			{
				return false;
			}
		}
		if (!FMeta.GameVariables.CollectCombatResourcesAtMax && protoUnit.IsTag(FSimTagManager.EnergyPickupTagID))
		{
			bool flag2 = true;
			for (int j = 0; j < World.MainUnits.Count; j++)
			{
				if (World.MainUnits[j].Energy < World.MainUnits[j].MaximumEnergy)
				{
					flag2 = false;
					break;
				}
			}
			if (flag2)
			{
				return false;
			}
		}
		if (protoUnit.SkipActualPickup)
		{
			return true;
		}
		return mInventory.CanAddItem(null, protoUnit, quantity);
	}

	/// <summary>
	/// Plays this unit's own proto pickup sound, not the picked-up proto's, before adding to the
	/// inventory. The sound plays even if AddItem then fails.
	/// </summary>
	public bool Pickup(FUnit unit, FProtoUnit protoUnit, int quantity)
	{
		if (mInventory == null)
		{
			return false;
		}
		if (mProtoUnit.PickupSound.Valid())
		{
			PlaySoundSet(mProtoUnit.PickupSound);
		}
		return mInventory.AddItem(unit, protoUnit, quantity);
	}

	/// <summary>
	/// Checks run in a fixed order: alive, consumable proto, inventory present, at least one held,
	/// then the heal rule. For a healing item held by a main unit, it is blocked only when every
	/// main unit is at full health. Any other unit is blocked only when it is itself full.
	/// </summary>
	public bool CanConsumeNow(FProtoUnit protoUnit)
	{
		if (!IsAliveAndWell)
		{
			return false;
		}
		if (protoUnit == null || !protoUnit.CanBeConsumed())
		{
			return false;
		}
		if (mInventory == null)
		{
			return false;
		}
		if (mInventory.GetQuantity(protoUnit) <= 0)
		{
			return false;
		}
		if (protoUnit.IsTag(FSimTagManager.HealUnitTagID))
		{
			if (World.MainUnits.Contains(this))
			{
				bool flag = true;
				for (int i = 0; i < World.MainUnits.Count; i++)
				{
					if (!World.MainUnits[i].IsFullHealth)
					{
						flag = false;
						break;
					}
				}
				if (flag)
				{
					return false;
				}
			}
			else if (IsFullHealth)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The item is removed before the consume spell runs, so a false return from DoSpellOn comes
	/// after one item has already been taken from the inventory.
	/// </summary>
	public bool Consume(FProtoUnit protoUnit, int inventoryItemID)
	{
		if (!CanConsumeNow(protoUnit))
		{
			return false;
		}
		if (mInventory == null)
		{
			return false;
		}
		if (!mInventory.RemoveItem(null, protoUnit, 1, inventoryItemID))
		{
			return false;
		}
		if (!DoSpellOn(protoUnit.ConsumeSpell, this))
		{
			return false;
		}
		if (protoUnit.ConsumeSound.Valid())
		{
			PlaySoundSet(protoUnit.ConsumeSound);
		}
		return true;
	}

	/// <summary>
	/// Sets the owning unit's ID directly. HandleRemovedFromInventory uses -1 to mean the unit is
	/// in no inventory.
	/// </summary>
	public void SetInInventoryOfID(int id)
	{
		mInInventoryOfUnitID = id;
	}

	/// <summary>
	/// A null owner leaves the stored owner ID unchanged.
	/// </summary>
	public void HandleAddedToInventory(FUnit owner)
	{
		if (!(owner == null))
		{
			mInInventoryOfUnitID = owner.ID;
		}
	}

	public void HandleRemovedFromInventory()
	{
		mInInventoryOfUnitID = -1;
	}

	/// <summary>
	/// Collects spells from gear that is equipped, or equippable now when swapping is allowed. It
	/// keeps only the top-priority entries, prefers equipped gear among them, and then returns the
	/// first entry or a random one. Both outputs stay null when there is no target, no inventory or
	/// no candidate.
	/// </summary>
	public void FindBestGearAndSpell(string inputName, FUnit targetUnit, bool allowGearSwap, bool randomize, out FUnit gearToUse, out FSpell spellToUse)
	{
		gearToUse = null;
		spellToUse = null;
		if (targetUnit == null || mInventory == null)
		{
			return;
		}
		List<FGearSpellPriority> list = FListPool<FGearSpellPriority>.Get();
		List<FGearSpellPriority> list2 = FListPool<FGearSpellPriority>.Get();
		FSpellTargetData fSpellTargetData = FSpellTargetData.Get();
		try
		{
			fSpellTargetData.SourceID = SimID;
			fSpellTargetData.AddTarget(targetUnit.SimID, World);
			fSpellTargetData.CameraID = PlayerID;
			// Passed by ref into every GetValidSpells call, so its value after the loop is
			// whatever those calls leave. The filter below starts from that value.
			int priority = int.MinValue;
			foreach (FInventoryItem item in mInventory.Items)
			{
				FUnit unitInstance = item.UnitInstance;
				FProtoUnitGear fProtoUnitGear = unitInstance?.ProtoUnit?.Gear;
				if (unitInstance != null && fProtoUnitGear != null && (IsEquipped(unitInstance) || (allowGearSwap && CanEquipNow(unitInstance))))
				{
					fProtoUnitGear.UseSpell.GetValidSpells(World, ref priority, fSpellTargetData, this, unitInstance, inputName, list);
				}
			}
			if (list.Count <= 0)
			{
				return;
			}
			// Keeps only entries tied at the running maximum. Starting from int.MinValue with
			// priorities 3, 7, 7, 5: the 3 is added, the first 7 clears the list and is added, the
			// second 7 is added, and the 5 is skipped. Two entries remain.
			for (int i = 0; i < list.Count; i++)
			{
				FGearSpellPriority fGearSpellPriority = list[i];
				if (fGearSpellPriority.Priority > priority)
				{
					list2.Clear();
					priority = fGearSpellPriority.Priority;
				}
				if (fGearSpellPriority.Priority >= priority)
				{
					list2.Add(fGearSpellPriority);
				}
			}
			// When any candidate gear is already equipped, unequipped candidates are dropped from
			// the top-priority list. The pick below reads from that list, so equipped gear is
			// preferred.
			if (allowGearSwap)
			{
				bool flag = false;
				for (int j = 0; j < list2.Count; j++)
				{
					if (IsEquipped(list2[j].GearUnit))
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					for (int k = 0; k < list2.Count; k++)
					{
						if (!IsEquipped(list2[k].GearUnit))
						{
							list2.RemoveAt(k);
							k--;
						}
					}
				}
			}
			if (list2.Count <= 0)
			{
				return;
			}
			// Without randomize, the first top-priority entry wins, which follows the inventory's
			// item order.
			int index = 0;
			if (randomize)
			{
				index = FRandom.Generic.RangeIntExclusive(0, list2.Count);
			}
			gearToUse = list2[index].GearUnit;
			spellToUse = list2[index].Spell;
		}
		finally
		{
			// list2 holds only a subset of list's entries, so each entry is released once through
			// list. The pooled lists are returned even on the early returns above.
			for (int l = 0; l < list.Count; l++)
			{
				list[l].Release();
			}
			FListPool<FGearSpellPriority>.Release(list);
			FListPool<FGearSpellPriority>.Release(list2);
			fSpellTargetData.Release();
		}
	}

	/// <summary>
	/// Slots are scanned in enum order from Weapon through Common. The first equipped gear that
	/// maps the state to an animation this unit actually has wins. After that the raw state name is
	/// used if the unit has it, then the AI's mapping. Without an AI, the state name is returned
	/// even if the unit lacks it.
	/// </summary>
	public string GetEquippedItemAnimation(string stateName)
	{
		for (FGearSlot.Slots slots = FGearSlot.Slots.Weapon; slots <= FGearSlot.Slots.Common; slots++)
		{
			if (mEquippedItems.ContainsKey(slots))
			{
				FUnit fUnit = mEquippedItems[slots];
				if (fUnit != null && fUnit.ProtoUnit != null && fUnit.ProtoUnit.Gear != null)
				{
					string animation = fUnit.ProtoUnit.Gear.GetAnimation(stateName);
					if (!string.IsNullOrEmpty(animation) && HasAnimation(animation))
					{
						return animation;
					}
				}
			}
		}
		if (HasAnimation(stateName))
		{
			return stateName;
		}
		if (mAI == null)
		{
			return stateName;
		}
		return mAI.GetAnimName(stateName);
	}

	/// <summary>
	/// Searches the map's values, so this is linear in the number of occupied slots.
	/// </summary>
	public bool IsEquipped(FUnit unit)
	{
		if (unit == null)
		{
			return false;
		}
		return mEquippedItems.ContainsValue(unit);
	}

	/// <summary>
	/// The unit must be alive, and the item must be equippable, held in this inventory, and have
	/// gear data. The gear's EquippableByTagID must also be among this unit's tags.
	/// </summary>
	public bool CanEquipNow(FUnit unit)
	{
		if (!IsAliveAndWell)
		{
			return false;
		}
		if (unit == null)
		{
			return false;
		}
		if (!unit.ProtoUnit.CanBeEquipped())
		{
			return false;
		}
		if (mInventory == null)
		{
			return false;
		}
		if (!mInventory.HasUnit(unit))
		{
			return false;
		}
		if (unit.ProtoUnit.Gear == null)
		{
			return false;
		}
		int equippableByTagID = unit.ProtoUnit.Gear.EquippableByTagID;
		if (!IsTag(equippableByTagID))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns false for gear with no slot, for a missing inventory, and for anything CanEquipNow
	/// rejects.
	/// </summary>
	public bool EquipUnit(FUnit unit, bool doVisual)
	{
		if (unit == null || unit.ProtoUnit == null || unit.ProtoUnit.Gear == null)
		{
			return false;
		}
		FGearSlot.Slots gearSlot = unit.ProtoUnit.Gear.GearSlot;
		if (gearSlot == FGearSlot.Slots.None)
		{
			return false;
		}
		if (mInventory == null)
		{
			return false;
		}
		if (!CanEquipNow(unit))
		{
			return false;
		}
		// Whatever fills the slot is unequipped first, without restoring default gear, which
		// removes the key so the Add below does not meet an existing one.
		if (mEquippedItems.ContainsKey(gearSlot))
		{
			FUnit fUnit = mEquippedItems[gearSlot];
			if (fUnit != null)
			{
				UnequipUnit(fUnit, doVisual, equipDefaultGear: false);
			}
		}
		mEquippedItems.Add(gearSlot, unit);
		// Visual work is optional. With doVisual false, only the slot map changes, and actions get
		// no OnGearChange.
		if (doVisual)
		{
			AttachGear(unit);
			for (int i = 0; i < mActionList.Count; i++)
			{
				mActionList[i].OnGearChange();
			}
		}
		return true;
	}

	/// <summary>
	/// Besides detaching and removing the slot entry, it can re-equip the unit's starting gear for
	/// that slot. That happens when equipDefaultGear is set and the removed item is not already
	/// that starting gear.
	/// </summary>
	public bool UnequipUnit(FUnit unit, bool doVisual, bool equipDefaultGear)
	{
		if (unit == null || unit.ProtoUnit == null || unit.ProtoUnit.Gear == null)
		{
			return false;
		}
		FGearSlot.Slots gearSlot = unit.ProtoUnit.Gear.GearSlot;
		if (gearSlot == FGearSlot.Slots.None)
		{
			return false;
		}
		if (mInventory == null)
		{
			return false;
		}
		if (!IsEquipped(unit))
		{
			return false;
		}
		if (doVisual)
		{
			UnattachGear(unit);
		}
		mEquippedItems.Remove(gearSlot);
		// The name check stops the starting gear from re-equipping itself after it is removed. The
		// first inventory unit of that type is used, and EquipUnit never restores defaults, so
		// this cannot recurse further.
		if (equipDefaultGear && mProtoUnit.StartingGearNames.ContainsKey(gearSlot) && unit.ProtoUnit.Name != mProtoUnit.StartingGearNames[gearSlot])
		{
			List<FUnit> unitsOfType = mInventory.GetUnitsOfType(mProtoUnit.StartingGearNames[gearSlot]);
			if (unitsOfType != null && unitsOfType.Count > 0)
			{
				EquipUnit(unitsOfType[0], doVisual);
			}
		}
		if (doVisual)
		{
			for (int i = 0; i < mActionList.Count; i++)
			{
				mActionList[i].OnGearChange();
			}
		}
		return true;
	}

	/// <summary>
	/// An unparsable slot name leaves the result at None and returns false. The visual unequip here
	/// never restores starting gear.
	/// </summary>
	public bool UnequipUnit(string gearSlotName)
	{
		FGearSlot.Slots result = FGearSlot.Slots.None;
		FEnum.TryParse<FGearSlot.Slots>(gearSlotName, ref result);
		if (result == FGearSlot.Slots.None)
		{
			return false;
		}
		if (mEquippedItems.ContainsKey(result))
		{
			FUnit fUnit = mEquippedItems[result];
			if (fUnit != null)
			{
				return UnequipUnit(fUnit, doVisual: true, equipDefaultGear: false);
			}
		}
		return false;
	}

	/// <summary>
	/// A one-shot effect: AppliedLootEffect is set even when the proto has no CollectSpell, so a
	/// later call does nothing. The recipient casts with this loot unit as source, itself as
	/// target, and with the apply check skipped.
	/// </summary>
	public void ApplyLootEffect(FUnit recipientUnit, FProtoUnit collectSpellProtoUnit)
	{
		if (!AppliedLootEffect && recipientUnit != null && collectSpellProtoUnit != null)
		{
			if (collectSpellProtoUnit.CollectSpell != null)
			{
				recipientUnit.DoSpellOn(collectSpellProtoUnit.CollectSpell, this, recipientUnit, checkCanApply: false);
			}
			AppliedLootEffect = true;
		}
	}

	/// <summary>
	/// The source unit becomes the primary source, and the unit this is called on becomes the
	/// secondary source. AttackInfo is cleared and the camera is this unit's player.
	/// </summary>
	public bool DoSpellOn(FSpell spell, FUnit source, FUnit target, bool checkCanApply = true)
	{
		if (target == null)
		{
			return false;
		}
		FSpellTargetData fSpellTargetData = new FSpellTargetData();
		fSpellTargetData.SourceID = source.SimID;
		fSpellTargetData.SecondarySourceID = SimID;
		fSpellTargetData.AddTarget(target.SimID, World);
		fSpellTargetData.AttackInfo = null;
		fSpellTargetData.CameraID = PlayerID;
		return spell.Apply(World, fSpellTargetData, checkCanApply);
	}

	/// <summary>
	/// The caster is the source. The apply check is always performed here.
	/// </summary>
	public bool DoSpellOn(FSpell spell, FUnit target)
	{
		if (target == null || spell == null)
		{
			return false;
		}
		FSpellTargetData fSpellTargetData = new FSpellTargetData();
		fSpellTargetData.SourceID = SimID;
		fSpellTargetData.AddTarget(target.SimID, World);
		fSpellTargetData.AttackInfo = null;
		fSpellTargetData.CameraID = PlayerID;
		return spell.Apply(World, fSpellTargetData, checkCanApply: true);
	}

	/// <summary>
	/// Unknown resource names return 0, so they can't be told apart from a real zero value.
	/// </summary>
	public float GetResource(string resourceName)
	{
		return resourceName switch
		{
			"Hitpoints" => mHitpoints,
			"Stamina" => mStamina,
			"Armor" => Armor.Value,
			"HealthLost" => TotalDamageTaken,
			"HealthGained" => TotalHealingTaken,
			_ => 0f,
		};
	}

	public void SetROFTimer(float v)
	{
		mROFTimer = v;
	}

	/// <summary>
	/// The camera ID comes from Player, so this needs a non-null player.
	/// </summary>
	public FContext CreateContextAsSource()
	{
		return new FContext
		{
			Source = this,
			Player = Player,
			World = World,
			CameraID = Player.ID
		};
	}

	/// <summary>
	/// Builds a comma-separated tag list for inspection. Unique tags are wrapped in bold rich-text
	/// markers with a "(UNIQUE)" suffix.
	/// </summary>
	public string TagsInspectorString()
	{
		if (Tags == null)
		{
			return "";
		}
		int num = 0;
		int count = Tags.Count;
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		foreach (int tagID in Tags)
		{
			if (FSimTagManager.TryGetTagNameAndUniqueness(tagID, out var tagName, out var isUnique))
			{
				if (isUnique)
				{
					stringBuilder.Append("<b>");
				}
				stringBuilder.Append(tagName);
				if (isUnique)
				{
					stringBuilder.Append("(UNIQUE)</b>");
				}
			}
			// The separator depends only on position, not on whether the tag name resolved, so no
			// trailing comma follows the last tag.
			if (num != count - 1)
			{
				stringBuilder.Append(", ");
			}
			num++;
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Each action dumps itself through the callback, and a newline separates actions but does not
	/// follow the last one.
	/// </summary>
	public string ActionsInspectorString()
	{
		if (mActionList.Count <= 0)
		{
			return "No actions";
		}
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		int num = 0;
		foreach (FUnitAction mAction in mActionList)
		{
			mAction.Dump("", "", delegate(string s)
			{
				sb.Append(s);
			});
			if (num < mActionList.Count - 1)
			{
				sb.Append("\n");
			}
			num++;
		}
		return sb.ToString();
	}

	/// <summary>
	/// Only the first control action is checked. A move action without parameters, or any other
	/// action type, counts as not wandering.
	/// </summary>
	public bool IsWandering()
	{
		if (GetFirstControlAction() is FUnitActionMove fUnitActionMove && fUnitActionMove.Parameters != null)
		{
			return fUnitActionMove.Parameters.Wander;
		}
		return false;
	}

	public void DoWanderSoon()
	{
		if (mAI != null)
		{
			mAI.DoWanderSoon();
		}
	}

	/// <summary>
	/// An attacker holds at most one reservation, so any earlier one is released before asking the
	/// new target. The target's ID is stored only if the target accepts.
	/// </summary>
	public bool MakeAttackReservation(FUnit target, int actionID, Vector3 position)
	{
		if (mAttackReservationTargetID >= 0)
		{
			RemoveAttackReservation();
		}
		if (!target.AddAttackReservationOnTarget(this, actionID, position))
		{
			return false;
		}
		mAttackReservationTargetID = target.ID;
		return true;
	}

	/// <summary>
	/// Refused when the proto disallows reservations or when this attacker already holds one here.
	/// The map is keyed by attacker ID.
	/// </summary>
	protected bool AddAttackReservationOnTarget(FUnit attacker, int actionID, Vector3 position)
	{
		if (attacker == null)
		{
			return false;
		}
		if (!ProtoUnit.AllowAttackReservations)
		{
			return false;
		}
		if (mAttackReservations.Keys.Contains(attacker.ID))
		{
			return false;
		}
		FAttackReservation fAttackReservation = new FAttackReservation(attacker, actionID, this, position);
		mAttackReservations.Add(attacker.ID, fAttackReservation);
		return true;
	}

	protected void RemoveAttackReservationFromAttacker(FUnit attacker)
	{
		if (attacker == null)
		{
			return;
		}
		if (!mAttackReservations.ContainsKey(attacker.ID))
		{
			return;
		}
		mAttackReservations.Remove(attacker.ID);
	}

	/// <summary>
	/// The stored target ID is reset to -1 only when that target unit can still be found in the
	/// world.
	/// </summary>
	public void RemoveAttackReservation()
	{
		FUnit unit = World.GetUnit(mAttackReservationTargetID);
		if (!(unit == null))
		{
			unit.RemoveAttackReservationFromAttacker(this);
			mAttackReservationTargetID = -1;
		}
	}

	/// <summary>
	/// Candidate spots lie on a ring around this unit, with a radius equal to both obstruction
	/// radii plus range. The free spot nearest referencePosition in XZ is returned. Example: radii
	/// 1 and 0.5 with range 1 give a ring radius of 2.5. The circumference of about 15.71, divided
	/// by a spacing of 1.2 (attacker diameter plus 0.2), floors to 13 spots about 0.483 radians
	/// apart.
	/// </summary>
	public bool FindOpenAttackPosition(FUnit attacker, Vector3 referencePosition, float range, out Vector3 result)
	{
		result = Vector3.zero;
		if (!ProtoUnit.AllowAttackReservations)
		{
			return false;
		}
		float obstructionRadius = attacker.GetObstructionRadius();
		float num = 0.2f;
		float num2 = (float)GetObstructionRadius() + obstructionRadius + range;
		// If the ring is too small for one spot, this floors to 0, the loop never runs, and the
		// method returns false.
		int num3 = Mathf.FloorToInt(Mathf.PI * 2f * num2 / (obstructionRadius * 2f + num));
		float num4 = Mathf.PI * 2f / (float)num3;
		bool flag = false;
		float num5 = float.MaxValue;
		for (int i = 0; i < num3; i++)
		{
			float f = num4 * (float)i;
			Vector3 zero = Vector3.zero;
			// Sin drives x and cos drives z, so angle 0 points along +z.
			zero.x = Mathf.Sin(f);
			zero.z = Mathf.Cos(f);
			Vector3 current = zero * num2;
			Vector3 position = SimPosition + current;
			if (OverlapsAttackReservation(position, obstructionRadius))
			{
				continue;
			}
			float num6 = FUtil.magnitudeXZ(referencePosition - position);
			if (num6 < num5)
			{
				result = position;
				num5 = num6;
				flag = true;
			}
		}
		return flag;
	}

	/// <summary>
	/// Touching counts as overlap because the test uses a distance of zero or less after
	/// subtracting both radii.
	/// </summary>
	public bool OverlapsAttackReservation(Vector3 position, float radius)
	{
		foreach (FAttackReservation value in mAttackReservations.Values)
		{
			if (FUtil.magnitudeXZ(value.Position - position) - radius - value.Attacker.GetObstructionRadius() <= 0f)
			{
				return true;
			}
		}
		return false;
	}

	public override void RandomizerChanged()
	{
		SyncGO();
	}

	/// <summary>
	/// Position and rotation are captured before CreateGO rebuilds the game object. With no
	/// existing object, the rebuilt one is placed at the origin with identity rotation.
	/// </summary>
	public void SyncGO()
	{
		Vector3 zero = Vector3.zero;
		Quaternion identity = Quaternion.identity;
		if (GO != null)
		{
			zero = SimPosition;
			identity = Rotation;
		}
		CreateGO();
		SetSimPosition(zero);
		Rotation = identity;
		UpdateRoomColoring(force: true);
	}

	/// <summary>
	/// The checks run in a fixed order: no proto gives -100, a manual pickup gives 50, and a unit
	/// any control unit can attack gives 100. A manual pickup that is also attackable therefore
	/// gets 50.
	/// </summary>
	public int GetSelectionPriority()
	{
		if (ProtoUnit == null)
		{
			return -100;
		}
		if (IsTag(FSimTagManager.PickupTagID) && !IsTag(FSimTagManager.AutoPickupTagID))
		{
			return 50;
		}
		for (int i = 0; i < World.ControlUnits.Count; i++)
		{
			if (World.ControlUnits[i].CanAttack(this))
			{
				return 100;
			}
		}
		return 0;
	}

	/// <summary>
	/// The write order is the save format, so any added or reordered field must match the loading
	/// side exactly. Several fields go through FSaveRef so shared objects are written as
	/// references.
	/// </summary>
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		FSaveNonRef.Write(writer, mSimID);
		writer.Write(TriggerNames);
		FSaveRef.WriteRefList(writer, TriggerUnits);
		writer.Write(ProtoUnit.ID);
		FSaveRef.WriteRef(writer, mAnimController);
		FSaveRef.WriteStringRefDict(writer, mAnimLayers);
		FSaveRef.WriteRefList(writer, mAnimLayersToRemove);
		FSaveRef.WriteRef(writer, mPlayer);
		writer.Write(mBaseSortingOrder);
		writer.Write(mPostLoaded);
		writer.Write(mNextActionID);
		FSaveRef.WriteRefList(writer, mActionList);
		FSaveRef.WriteRefList(writer, mFutureActionList);
		FSaveRef.WriteRefList(writer, mActionsToRemove);
		FSaveRef.WriteRef(writer, mAI);
		FSaveRef.WriteRef(writer, mEntityActionList);
		writer.Write(mLeashPosition);
		FSaveRef.WriteRef(writer, mInventory);
		writer.Write(mInInventoryOfUnitID);
		FSaveRef.WriteRefList(writer, PendingReceiveLoot);
		writer.Write(mReviveGameTime);
		writer.Write(SortOffsetY);
		writer.WriteEnum(mFacing);
		writer.Write(Selected);
		writer.Write(HideUIElements);
		FSaveRef.WriteRef(writer, MaximumHitpoints);
		writer.Write(mHitpoints);
		writer.Write(mMaximumStamina);
		writer.Write(mStamina);
		writer.Write(mMaximumEnergy);
		writer.Write(mEnergy);
		writer.Write(TotalDamageTaken);
		writer.Write(TotalHealingTaken);
		writer.Write(IsDying);
		FSaveRef.WriteRef(writer, Armor);
		// Damage dictionaries keyed by damage-type ID are saved keyed by type name instead. IDs
		// with no name are dropped, and a null dictionary converts to null.
		Dictionary<string, FDeltaFloat> value = ConvertDictionary(BaseDamage);
		writer.WriteDict(value, delegate(FSavegameWriter w, string k)
		{
			w.WriteNullableString(k);
		}, delegate(FSavegameWriter w, FDeltaFloat v)
		{
			FSaveRef.WriteRef(w, v);
		});
		Dictionary<string, FDeltaFloat> dict = ConvertDictionary(DamageResistance);
		writer.WriteDict(dict, delegate(FSavegameWriter w, string k)
		{
			w.WriteNullableString(k);
		}, delegate(FSavegameWriter w, FDeltaFloat v)
		{
			FSaveRef.WriteRef(w, v);
		});
		writer.Write(mHealOverTime);
		writer.Write(MinimumRange);
		writer.Write(MaximumRange);
		writer.Write(mDodge);
		FSaveRef.WriteRef(writer, Pierce);
		FSaveRef.WriteRef(writer, AbilityProjectileCount);
		FSaveRef.WriteRef(writer, AbilityChainCount);
		FSaveRef.WriteRef(writer, CriticalChance);
		FSaveRef.WriteRef(writer, CriticalDamageModifier);
		writer.Write(mCurrentPatrolPointIndex);
		FSaveRef.WriteRef(writer, mTrackedEffect);
		writer.Write(mStartingRotation);
		writer.Write(mGoalRotation);
		writer.Write(mRotateTime);
		writer.Write(mRotateCurrentTime);
		writer.Write(mAnimatingRotation);
		writer.Write(mDebugMe);
		writer.Write(mLastPromptNodeUnitPosition);
		writer.Write(mLastHintIconPosition);
		writer.Write(mBlocksProjectiles);
		writer.Write(mTags);
		FSaveRef.WriteRef(writer, mEntityActionList);
		writer.Write(mDamageInvulnerableTimer);
		writer.Write(mLastTimeInCombat);
		writer.Write(mInCombat);
		writer.Write(mLastTimeDamaged);
		writer.Write(mAttackingUnitIDs);
		writer.Write(mWorkingUnitIDs);
		writer.Write(mLastTimeHealed);
		writer.Write(mRecentlyHealed);
		writer.Write(Quantity);
		writer.Write(AppliedLootEffect);
		// Equipped gear is saved as slot enum to unit reference, so it must resolve to the same
		// units written in the inventory.
		writer.WriteDict(mEquippedItems, delegate(FSavegameWriter w, FGearSlot.Slots k)
		{
			w.WriteEnum(k);
		}, delegate(FSavegameWriter w, FUnit v)
		{
			FSaveRef.WriteRef(w, v);
		});
		FSaveRef.WriteRef(writer, Triggers);
		writer.Write(mROFTimer);
		FSaveRef.WriteRef(writer, Room);
		writer.Write(mTilePosition);
		writer.Write(mPreviousTilePosition);
		writer.Write(LastTilePosition);
		writer.Write(mObstructionSize);
		writer.Write(mLastMoveDirectionOnAxis);
		writer.Write(SpawnPosition);
		FSaveRef.WriteRefList(writer, mSpellCooldowns);
		writer.Write(mAttackReservationTargetID);
		FSaveRef.WriteIntRefDict(writer, mAttackReservations);
		writer.Write(mFlyingHeight);
		writer.Write(Velocity);
		FSaveRef.WriteRef(writer, mShadowAnimator);
		FSaveRef.WriteRef(writer, mSearchAreaAnimator);
		writer.Write(mRoomColor);
		writer.Write(WantsToRun);
	}

	/// <summary>
	/// Turns the outline on while the world highlights loot. It turns the outline off only for
	/// units other than the hovered one, so the hover outline is kept.
	/// </summary>
	public void SyncLootHighlight()
	{
		UpdateSortingOrder();
		if (World.IsHighlightingLoot)
		{
			TurnOnOutline(World.GetPlayer(World.SoloPlayerID));
		}
		else if (ID != World.PageVisWorld.HoverUnitID)
		{
			TurnOffOutline(World.GetPlayer(World.SoloPlayerID));
		}
	}

	public bool DoesLootHighlight()
	{
		return IsTag(FSimTagManager.LootHighlightTagID);
	}

	/// <summary>
	/// Requires both the world's highlight mode and this unit's loot-highlight tag.
	/// </summary>
	public bool ShouldBeLootHighlighted()
	{
		if (!World.IsHighlightingLoot)
		{
			return false;
		}
		if (!DoesLootHighlight())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Null input gives null. Keys whose name lookup is empty are skipped, and if two IDs map to
	/// the same name, the later one in iteration order wins.
	/// </summary>
	public static Dictionary<string, FDeltaFloat> ConvertDictionary(Dictionary<int, FDeltaFloat> src)
	{
		Dictionary<string, FDeltaFloat> dictionary = null;
		if (src != null)
		{
			dictionary = new Dictionary<string, FDeltaFloat>();
			{
				foreach (KeyValuePair<int, FDeltaFloat> item in src)
				{
					string damageTypeNameFromID = FDamageTypeManager.GetDamageTypeNameFromID(item.Key);
					if (!string.IsNullOrEmpty(damageTypeNameFromID))
					{
						dictionary[damageTypeNameFromID] = item.Value;
					}
				}
				return dictionary;
			}
		}
		return dictionary;
	}

	/// <summary>
	/// The reverse mapping: names that resolve to a negative ID are skipped, and null input gives
	/// null.
	/// </summary>
	public static Dictionary<int, FDeltaFloat> ConvertDictionary(Dictionary<string, FDeltaFloat> src)
	{
		Dictionary<int, FDeltaFloat> dictionary = null;
		if (src != null)
		{
			dictionary = new Dictionary<int, FDeltaFloat>();
			{
				foreach (KeyValuePair<string, FDeltaFloat> item in src)
				{
					int damageTypeIDFromName = FDamageTypeManager.GetDamageTypeIDFromName(item.Key);
					if (damageTypeIDFromName >= 0)
					{
						dictionary[damageTypeIDFromName] = item.Value;
					}
				}
				return dictionary;
			}
		}
		return dictionary;
	}
}
