/*
 * Restores a unit's saved state and provides the unit's runtime helpers for map markers, rooting,
 * loiter zones, damage stats and tint color. LoadInternal reads every field in the exact order the
 * save stream holds them, and uses the FUnit version number to skip or take fields that older
 * saves stored differently. PostDeserialize must run after loading so that units not held in an
 * inventory get their game object resynced. The damage getters and setters work on the BaseDamage
 * and DamageResistance maps that LoadInternal rebuilds. GetTintColor and SyncTintColor turn the
 * flash list, the DOT list and the tint values into the material color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;

public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity , ISimTagContainer, ISaveRef {

   #region tags
   /// <summary>
   /// None is 0, and the comparisons run from less-than (1) to greater-than (5) in ascending order.
   /// </summary>
   public enum TagMathOperators {
      None = 0,
      LessThan = 1,
      LessThanEqual = 2,
      Equal = 3, 
      GreaterThanEqual = 4, 
      GreaterThan = 5
   }
   #endregion

   #region Save/load
   /// <summary>
   /// Every read must match the writer's order and type exactly. Adding, removing or reordering a
   /// read shifts every later field, so any change needs a new version number and a matching branch
   /// here.
   /// </summary>
   public override void
   LoadInternal(FSavegameReader reader) {
      // The version is fetched before the base class reads its data, and is only compared by the
      // branches further down.
      int version = reader.GetVersion(typeof(FUnit));
      // Base-class data comes first in the stream, ahead of this class's fields.
      base.LoadInternal(reader);
      mSimID = FSaveNonRef.Read<FSimID>(reader);
      TriggerNames = reader.ReadStringList();
      TriggerUnits = FSaveRef.ReadRefList<FUnit>(reader, null);
      int protoUnitID = reader.ReadInt();
      // The proto unit is saved as an ID and resolved through the manager, not saved as a
      // reference.
      mProtoUnit = FProtoUnitManager.GetProtoUnit(protoUnitID);
      mAnimController = FSaveRef.ReadRef<FAnimationController>(reader, null);
      mAnimLayers = FSaveRef.ReadStringRefDict<FAnimationController>(reader);
      mAnimLayersToRemove = FSaveRef.ReadRefList<FAnimationController>(reader, null);
      mPlayer = FSaveRef.ReadRef<FPlayer>(reader, null);
      mBaseSortingOrder = reader.ReadInt();
      mPostLoaded = reader.ReadBool();
      mNextActionID = reader.ReadInt();
      mActionList = FSaveRef.ReadRefList<FUnitAction>(reader, null);
      mFutureActionList = FSaveRef.ReadRefList<FUnitAction>(reader, null);
      mActionsToRemove = FSaveRef.ReadRefList<FUnitAction>(reader, null);
      mAI = FSaveRef.ReadRef<FUnitAI>(reader, null);
      mEntityActionList = FSaveRef.ReadRef<FEntityActionList>(reader, null);
      mLeashPosition = reader.ReadVector3();
      mInventory = FSaveRef.ReadRef<FUnitInventory>(reader, null);
      mInInventoryOfUnitID = reader.ReadInt();
      PendingReceiveLoot = FSaveRef.ReadRefList<FUnit>(reader, null);
      mReviveGameTime = reader.ReadFloat();
      SortOffsetY = reader.ReadFloat();
      // The -1 cast is the fallback the reader is given for the facing enum.
      mFacing = reader.ReadEnum<FAnim2DEntry.AnimFacing>((FAnim2DEntry.AnimFacing)(-1));
      Selected = reader.ReadBool();
      HideUIElements = reader.ReadBool();
      MaximumHitpoints = FSaveRef.ReadRef<FDeltaFloat>(reader);
      mHitpoints = reader.ReadFloat();
      mMaximumStamina = reader.ReadFloat();
      mStamina = reader.ReadFloat();
      mMaximumEnergy = reader.ReadInt();
      mEnergy = reader.ReadInt();
      TotalDamageTaken = reader.ReadFloat();
      TotalHealingTaken = reader.ReadFloat();
      IsDying = reader.ReadBool();
      // Saves before version 3 held armor as a plain float. That float is read and thrown away so
      // the stream stays aligned, and Armor keeps whatever value it had before loading.
      if(version >= 3) {
         Armor = FSaveRef.ReadRef<FDeltaFloat>(reader);
      }
      else {
         reader.ReadFloat();
      }
      // Damage maps are saved keyed by string and converted by ConvertDictionary into the map that
      // the rest of this file indexes by damage type ID.
      Dictionary<string, FDeltaFloat> baseDamageMap
      = reader.ReadDict<string, FDeltaFloat>((FSavegameReader r) => {
         return r.ReadNullableString();
      }, (FSavegameReader r) => {
         return FSaveRef.ReadRef<FDeltaFloat>(r);
      });
      BaseDamage = ConvertDictionary(baseDamageMap);
      Dictionary<string, FDeltaFloat> damageResistanceMap
      = reader.ReadDict<string, FDeltaFloat>((FSavegameReader r) => {
         return r.ReadNullableString();
      }, (FSavegameReader r) => {
         return FSaveRef.ReadRef<FDeltaFloat>(r);
      });
      DamageResistance = ConvertDictionary(damageResistanceMap);
      mHealOverTime = reader.ReadFloat();
      MinimumRange = reader.ReadFloat();
      MaximumRange = reader.ReadFloat();
      mDodge = reader.ReadFloat();
      // Version 2 brought Pierce in as a delta value. For a version 1 save the old float is
      // consumed and Pierce is left untouched.
      if(version >= 2) {
      Pierce = FSaveRef.ReadRef<FDeltaFloat>(reader);
      }
      else {
         reader.ReadFloat();
      }
      // Version 0 saves have no projectile or chain count data at all, so nothing is read and both
      // properties keep their current values.
      if(version >= 1) {
         AbilityProjectileCount = FSaveRef.ReadRef<FDeltaInt>(reader);
         AbilityChainCount = FSaveRef.ReadRef<FDeltaInt>(reader);
      }
      
      CriticalChance = FSaveRef.ReadRef<FDeltaFloat>(reader);
      CriticalDamageModifier = FSaveRef.ReadRef<FDeltaFloat>(reader);
      mCurrentPatrolPointIndex = reader.ReadInt();
      mTrackedEffect = FSaveRef.ReadRef<FVisObject>(reader);
      mStartingRotation = reader.ReadQuaternion();
      mGoalRotation = reader.ReadQuaternion();
      mRotateTime = reader.ReadFloat();
      mRotateCurrentTime = reader.ReadFloat();
      mAnimatingRotation = reader.ReadBool();
      mDebugMe = reader.ReadBool();
      mLastPromptNodeUnitPosition = reader.ReadVector3();
      mLastHintIconPosition = reader.ReadVector3();
      mBlocksProjectiles = reader.ReadBool();
      mTags = reader.ReadIntHashSet();
      mEntityActionList = FSaveRef.ReadRef<FEntityActionList>(reader);
      mDamageInvulnerableTimer = reader.ReadFloat();
      mLastTimeInCombat = reader.ReadFloat();
      mInCombat = reader.ReadBool();
      mLastTimeDamaged = reader.ReadFloat();
      mAttackingUnitIDs = reader.ReadIntList();
      mWorkingUnitIDs = reader.ReadIntList();
      mLastTimeHealed = reader.ReadFloat();
      mRecentlyHealed = reader.ReadBool();
      Quantity = reader.ReadInt();
      AppliedLootEffect = reader.ReadBool();
      // Equipped items are keyed by gear slot. An unreadable slot falls back to None.
      mEquippedItems = reader.ReadDict<FGearSlot.Slots, FUnit>((FSavegameReader r) => {
         return r.ReadEnum<FGearSlot.Slots>(FGearSlot.Slots.None);
      }, (FSavegameReader r2) => {
         return FSaveRef.ReadRef<FUnit>(r2);
      });
      Triggers = FSaveRef.ReadRef<FTriggerManager>(reader);
      mROFTimer = reader.ReadFloat();
      // FRoom.Allocate is passed as the factory, unlike most reference reads here, which pass null
      // or nothing.
      Room = FSaveRef.ReadRef<FRoom>(reader, FRoom.Allocate);
      mTilePosition = reader.ReadFPoint2();
      mPreviousTilePosition = reader.ReadFPoint2();
      LastTilePosition = reader.ReadFPoint2();
      mObstructionSize = reader.ReadFPoint2();
      mLastMoveDirectionOnAxis = reader.ReadFPoint2();
      SpawnPosition = reader.ReadVector3();
      mSpellCooldowns = FSaveRef.ReadRefList<FGearSpellCooldown>(reader, null);
      mAttackReservationTargetID = reader.ReadInt();
      mAttackReservations = FSaveRef.ReadIntRefDict<FAttackReservation>(reader);
      mFlyingHeight = reader.ReadFloat();
      Velocity = reader.ReadVector3();
      mShadowAnimator = FSaveRef.ReadRef<FAnimationController>(reader);
      mSearchAreaAnimator = FSaveRef.ReadRef<FAnimationController>(reader);
      mRoomColor = reader.ReadColor();
      WantsToRun = reader.ReadBool();
   }
   /// <summary>
   /// -1 means the unit is not inside another unit's inventory. Only such units get their game
   /// object synced, and units held as inventory items are skipped.
   /// </summary>
   public void PostDeserialize() {
      if(mInInventoryOfUnitID == -1) {
         SyncGO();
      }
   }
   #endregion
   /// <summary>
   /// A unique tag spawns at most one attachment per animation controller. The check happens before
   /// spawning and the record after, so a tag whose spawn returns null is not recorded and can try
   /// again later. Without a controller the tag is treated as not unique.
   /// </summary>
   public override void ProcessSpawnTag(FAnimTagSpawn spawnTag, FVisObject source, FVisObject target = null) {
      bool uniqueTag = spawnTag.Unique && mAnimController != null;
      if (uniqueTag) {
         if (mAnimController.HasSpawnedAttachmentForTag(spawnTag)) {
            return;
         }
      }
      FVisObject visObject = FImpactEffect.ProcessSpawnTagOnSource(spawnTag, source, target, Vector3.zero, Quaternion.identity);
      if (visObject == null) {
         return;
      }
      if (uniqueTag) {
         mAnimController.AddAnimSpawnedAttachment(spawnTag, visObject.GO);
      }
   }
   /// <summary>
   /// The flag mirrors the on/off state so other code can read it without asking the base class.
   /// </summary>
   public override void TurnOn() {
      base.TurnOn();
      mHackyVisibleFlagOn = true;
   }
   public override void TurnOff() {
      base.TurnOff();
      mHackyVisibleFlagOn = false;
   }
   /// <summary>
   /// For quest in-world marker units, removing the map marker also turns the unit off, undoing the
   /// TurnOn done in CreateDungeonMapMarker.
   /// </summary>
   protected void RemoveDungeonMapMarker() {
      if (DungeonMapMarker != null) {
         World.RemoveDungeonMapMarker(DungeonMapMarker);
         DungeonMapMarker = null;
         if (this.GO != null && ProtoUnit != null && ProtoUnit.IsTag(FSimTagManager.QuestInWorldMarkerTagID)) {
            TurnOff();
         }
      }
   }
   /// <summary>
   /// The sprite is parented to the HUD stage, docked at its center as a cOffScreenMarkerSize
   /// square, and moved to the bottom of the stage's child order.
   /// </summary>
   protected FSprite CreateOffScreenMarker() {
      FSprite spr = new FSprite("OffScreenMarker", "OffScreenMarker.png");
      spr.SetParent(FApp.HUD.UIStage);
      spr.DockInside(FApp.HUD.UIStage, FNode.InnerDock.Center, cOffScreenMarkerSize, cOffScreenMarkerSize, 0, 0);
      spr.MoveToBottom();
      return spr;
   }
   /// <summary>
   /// Does nothing unless the marker is meant to be visible, is not already created and has an icon
   /// name. This makes repeated calls harmless.
   /// </summary>
   protected void CreateDungeonMapMarker() {
      if (!DungeonMapMarkerVisible) {
         return;
      }
      if (DungeonMapMarker != null) {
         return;
      }
      if (string.IsNullOrEmpty(DungeonMapIcon)) {
         return;
      }
      // Quest marker units are turned on. If an attach-to name is set and that unit has a game
      // object, this unit is reparented to it and placed one unit above its origin.
      if (this.GO != null && ProtoUnit != null && ProtoUnit.IsTag(FSimTagManager.QuestInWorldMarkerTagID)) {
         TurnOn();
         if (!string.IsNullOrEmpty(mDungeonMapMarkerAttachToUnitName)) {
            FUnit attachTo = World.GetUnitByUniqueName(mDungeonMapMarkerAttachToUnitName);
            if (attachTo != null && attachTo.GO != null) {
               GO.transform.parent = attachTo.GO.transform;
               GO.transform.localPosition = new Vector3(0.0f, 1.0f, 0.0f);
            }
         }
      }
      // The marker is registered with the world here, and RemoveDungeonMapMarker later unregisters
      // it and clears the field.
      DungeonMapMarker = new FDungeonMapMarker();
      DungeonMapMarker.Unit = this;
      DungeonMapMarker.SpriteName = DungeonMapIcon;
      World.AddDungeonMapMarker(DungeonMapMarker);
   }
   public bool ShouldShowOnDungeonMap() {
      if (ProtoUnit == null) {
         return false;
      }
      return ProtoUnit.ShowOnDungeonMap;
   }
   public void AddOverHeadAttachment(string prefabName) {
      FGOTreeInstance treeInstance;
      AttachGameObject("OverHead", null, prefabName, false, out treeInstance);
   }
   public void RemoveOverHeadAttachment() {
      // Removes the attachment stored under the same "OverHead" key that AddOverHeadAttachment
      // uses, and fades it out.
      RemoveAttachedGameObject("OverHead").FadeLifespan(0f, 0.1f);
   }
   /// <summary>
   /// Only one rooter is held at a time, and -1 means not rooted. For example, Root(5) returns
   /// true, after which Root(7) returns false. Only Unroot(5) then clears it, and Unroot(7) returns
   /// false.
   /// </summary>
   public bool Root(int rootingUnitID) {
      if (mRootedByUnitID >= 0) {
         return false;
      }
      mRootedByUnitID = rootingUnitID;
      return true;
   }
   public bool Unroot(int rootingUnitID) {
      if (mRootedByUnitID != rootingUnitID) {
         return false;
      }
      mRootedByUnitID = -1;
      return true;
   }
   /// <summary>
   /// Only a goo-pile AI takes part in root syncing. Any other AI, or no AI, ignores the call.
   /// </summary>
   public void SyncRootedUnit(int oldRootedUnitID, FUnit newRootedUnit) {
      FUnitAIGooPile pileAI = mAI as FUnitAIGooPile;
      if (pileAI == null) {
         return;
      }
      pileAI.SyncRootedUnit(oldRootedUnitID, newRootedUnit);
   }

   public void SetInvulnerable(bool v) {
      mInvulnerable = v;
   }

   /// <summary>
   /// Keeps the same fraction of health when the maximum changes. For example, 50 of 100 becomes
   /// 100 after the maximum goes to 200. An old maximum of zero or below sets hitpoints to 0
   /// instead of dividing by it.
   /// </summary>
   protected void OnMaximumHitpointsChanged(float oldValue, float newValue) {
      if (oldValue > 0.0f) {
         float frac = Hitpoints / oldValue;
         Hitpoints = frac * newValue;
      } else {
         Hitpoints = 0;
      }
   }
   /// <summary>
   /// An existing inventory is kept as is. A new one is linked to the player meta's shared
   /// inventory when the proto unit asks for that.
   /// </summary>
   public void CreateInventory() {
      if (mInventory != null) {
         return;
      }
      mInventory = new FUnitInventory(this);
      if (ProtoUnit != null && ProtoUnit.UseSharedInventory) {
         Inventory.SetSharedInventory(FApp.PlayerMeta.SharedInventory);
      }
   }

   /// <summary>
   /// Running is judged only by the first control action. It counts as running when that action is
   /// a move whose parameters allow running.
   /// </summary>
   public bool GetIsRunning() {
      FUnitActionMove unitActionMove = GetFirstControlAction() as FUnitActionMove;
      if (unitActionMove == null ||  unitActionMove.Parameters == null)
         return false;
      return unitActionMove.Parameters.CanRun;
   }
   #region Loiter Zones
   /// <summary>
   /// Each zone has at most one entry, so adding a zone that is already present only updates its
   /// follow distance.
   /// </summary>
   public void AddLoiterZone(FZone zone, float followDistance) {
      if (zone == null) {
         return;
      }
      for (int i = 0; i < mLoiterZones.Count; i++) {
         if (mLoiterZones[i].Zone == zone) {
            mLoiterZones[i].FollowDistance = followDistance;
            return;
         }
      }
      FLoiterZoneEntry entry = new FLoiterZoneEntry();
      entry.Zone = zone;
      entry.FollowDistance = followDistance;
      mLoiterZones.Add(entry);
   }
   public void RemoveLoiterZone(FZone zone) {
      if (zone == null) {
         return;
      }
      for (int i = 0; i < mLoiterZones.Count; i++) {
         if (mLoiterZones[i].Zone == zone) {
            mLoiterZones.RemoveAt(i);
            return;
         }
      }
   }
   /// <summary>
   /// Returns this unit's entry for the first zone that both units share, searching in this unit's
   /// order. The entry returned carries this unit's follow distance, not the other unit's.
   /// </summary>
   public FLoiterZoneEntry GetSharedLoiterZoneEntry(FUnit unit) {
      if (unit == null) {
         return null;
      }
      for (int i = 0; i < mLoiterZones.Count; i++) {
         for (int j = 0; j < unit.LoiterZones.Count; j++) {
            if (mLoiterZones[i].Zone == unit.LoiterZones[j].Zone) {
               return mLoiterZones[i];
            }
         }
      }
      return null;
   }
   /// <summary>
   /// The zone list holds no duplicates, and null zones are ignored.
   /// </summary>
   public void AddPreventAutoSaveZone(FZone zone) {
      if (zone == null) {
         return;
      }
      if (!mPreventAutoSaveZones.Contains(zone)) {
         mPreventAutoSaveZones.Add(zone);
      }
   }
   public void RemovePreventAutoSaveZone(FZone zone) {
      if (zone == null) {
         return;
      }
      if (mPreventAutoSaveZones.Contains(zone)) {
         mPreventAutoSaveZones.Remove(zone);
      }
   }
   /// <summary>
   /// Returns true when any unit on the same tile has pressure-plate logic in its AI, and this unit
   /// itself counts. A missing tile gives false.
   /// </summary>
   public bool IsOnAPressurePlate() {
      FTile tile = World.GetTile(this.TilePosition);
      if (tile == null) {
         return false;
      }
      for (int i = 0; i < tile.Units.Count; i++) {
         FUnit unit = tile.Units[i];
         if (unit.AI != null && unit.AI.GetOneLogicChunk<FLogicChunkPressurePlate>() != null) {
            return true;
         }
      }
      return false;
   }
   #endregion
   #region Damage
   /// <summary>
   /// Constructing with a color makes the flash show that color. The duration-only constructor sets
   /// UseTintColor, so during that flash GetTintColor returns the normal tint.
   /// </summary>
   public class FFlashParameters {
      public float Duration;
      public bool UseTintColor;
      public Color Color = Color.white;

      public FFlashParameters(float duration, Color color) {
         Duration = duration;
         Color = color;
         UseTintColor = false;
      }
      public FFlashParameters(float duration) {
         Duration = duration;
         UseTintColor = true;
      }
   }
   /// <summary>
   /// Returns 0 when the damage type is unknown or the unit has no entry for it.
   /// </summary>
   public float GetBaseDamage(int damageTypeID) {
      FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(damageTypeID);
      if (damageType != null) {
         FDeltaFloat damage = BaseDamage.Get(damageType.ID);
         if (damage != null) {
            return damage.Value;
         }
      }
      return 0;
   }
   /// <summary>
   /// Negative values become 0. Only an existing entry is updated, and a missing damage type entry
   /// is never created.
   /// </summary>
   public void SetBaseDamage(int damageTypeID, float value) {
      FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(damageTypeID);
      if (damageType == null) {
         return;
      }
      value = Math.Max(0, value);
      FDeltaFloat deltaFloat = null;
      if (BaseDamage.TryGetValue(damageType.ID, out deltaFloat)) {
         if (deltaFloat != null) {
            deltaFloat.SetDefaultValue(value);
         }
      }
   }
   public float GetDamageResistance(int damageTypeID) {
      FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(damageTypeID);
      if (damageType != null) {
         FDeltaFloat damageResistance = DamageResistance.Get(damageType.ID);
         if (damageResistance != null) {
            return damageResistance.Value;
         }
      }
      return 0;
   }
   public void SetDamageResistance(int damageTypeID, float value) {
      FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(damageTypeID);
      if (damageType == null) {
         return;
      }
      // Resistance is held in 0..1, so 1.5 becomes 1 and -0.2 becomes 0. As with base damage, only
      // existing entries change.
      value = Mathf.Clamp01(value);
      FDeltaFloat deltaFloat = null;
      if (DamageResistance.TryGetValue(damageType.ID, out deltaFloat)) {
         if (deltaFloat != null) {
            deltaFloat.SetDefaultValue(value);
         }
      }
   }
   /// <summary>
   /// BaseDamage is cleared first, so damage types the other unit lacks disappear. Each entry gets
   /// a fresh FDeltaFloat built from the other unit's current value, so the two units never share
   /// one object. The remaining stats copy current values into defaults.
   /// </summary>
   public void CopyDamageData(FUnit otherUnit) {
      BaseDamage.Clear();
      foreach (KeyValuePair<int, FDeltaFloat> kvp in otherUnit.BaseDamage) {
         BaseDamage[kvp.Key] = new FDeltaFloat(kvp.Value.Value);
      }
      Dodge = otherUnit.Dodge;
      Pierce.SetDefaultValue(otherUnit.Pierce.Value);
      CriticalChance.SetDefaultValue(otherUnit.CriticalChance.Value);
      CriticalDamageModifier.SetDefaultValue(otherUnit.CriticalDamageModifier.Value);
      SlowdownBuffIndex.SetDefaultValue(otherUnit.SlowdownBuffIndex.Value);
   }
   /// <summary>
   /// Both the conversation and the quip feed the hint check, so each setter recomputes it.
   /// </summary>
   public void SetConversation(string v) { 
      mConversation = v;
      CalculateHasHintConversation();
   }
   public void SetQuip(string v) {
      mQuip = v;
      CalculateHasHintConversation();
   }
   /// <summary>
   /// The order of priority is: the plain tint when onlyDefault is set, then the first damage
   /// flash, then the first DOT's damage type tint, then the plain tint. Each channel is clamped to
   /// 0..1, so a red value of 1.4 is used as 1.
   /// </summary>
   public Color GetTintColor(bool onlyDefault) {
      float r = Mathf.Clamp(TintColorRed.Value, 0.0f, 1.0f);
      float g = Mathf.Clamp(TintColorGreen.Value, 0.0f, 1.0f);
      float b = Mathf.Clamp(TintColorBlue.Value, 0.0f, 1.0f);
      Color tintColor = new Color(r, g, b);
      if (onlyDefault) {
         return tintColor;
      }
      // See if a flash is happening
      if (mDamageFlashes.Count > 0) {
         if (mDamageFlashes[0].UseTintColor) {
            return tintColor;
         }
         else {
            return mDamageFlashes[0].Color;
         }
      } else if (mDOTs.Count > 0) {
         // See if there's a DOT on me
         FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(mDOTs[0].DamageTypeID);
         if (damageType != null) {
            return damageType.TintColor;
         }
      }
      return tintColor;
   }
   /// <summary>
   /// The material is only written when the color changed or force is set, which avoids a material
   /// update every call.
   /// </summary>
   public void SyncTintColor(bool force = false) {
      Color color = GetTintColor(false);
      if (force || mLastTintColor != color) {
         SetMaterialColor("_Color", color);
         mLastTintColor = color;
      }
   }
   /// <summary>
   /// At most one chem DOT effect exists at a time. StopChemDOT fades it and clears the field so it
   /// can start again.
   /// </summary>
   protected void StartChemDOT() {
      if (mChemDOT != null) {
         return;
      }
      mChemDOT = SpawnImpactEffect("ChemDOT");
   }
   protected void StopChemDOT() {
      if (mChemDOT != null) {
         mChemDOT.BeginFadeLifespan(0.0f, 0.1f);
         mChemDOT = null;
      }
   }
   #endregion
   public bool IsBuddy() {
      if (mAI == null) {
         return false;
      }
      return mAI as FUnitAIBuddy != null;
   }
   /// <summary>
   /// The caller's list is cleared and refilled with one entry per damage type whose ID is not
   /// negative and whose base damage is above zero.
   /// </summary>
   public void FillInDamageInfo(List<FDamageInfo> damageInfos) {
      damageInfos.Clear();
      for (int i = 0; i < FDamageTypeManager.DamageTypes.Count; i++) {
         FDamageType damageType = FDamageTypeManager.DamageTypes[i];
         if (damageType.ID >= 0) {
            float damage = GetBaseDamage(damageType.ID);
            if (damage > 0) {
               FDamageInfo info = FDamageInfo.CreateDamageInfoFast(damageType.ID, damage);
               damageInfos.Add(info);
            }
         }
      }
   }
   public void TauntedBy(FUnit unit) {
      if (mAI != null) {
         mAI.TauntedBy(unit);
      }
   }
   /// <summary>
   /// Finds every unit matching the target's damage link tag, leaving out the target itself, and
   /// deals each one the same damage with this unit as the source. It returns early when there is
   /// no link tag. targetUnit.ProtoUnit must not be null, since it is dereferenced.
   /// </summary>
   public void ApplyDamageLinkFromTarget(FUnit targetUnit, List<FDamageInfo> damageInfos, bool pierce, bool crit, FAttackInfo attackInfo, FDeathParams deathParams) {
      if (targetUnit == null) {
         return;
      }
      if (string.IsNullOrEmpty(targetUnit.ProtoUnit.DamageLinkTag)) {
         return;
      }
      List<FUnit> links = new List<FUnit>();
      World.GetUnitsByTags(targetUnit.Player, targetUnit, new FTargetTags(targetUnit.ProtoUnit.DamageLinkTag), null, false, links, (FUnit u) => {
         return u != targetUnit;
      });
      for (int i = 0; i < links.Count; i++) {
         links[i].TakeDamageRaw(this, damageInfos, true, true, pierce, crit, attackInfo, deathParams);
      }
   }
   /// <summary>
   /// Returns null when the unit has no player.
   /// </summary>
   public FRewiredPlayer GetFRewiredPlayer() {
      if (Player == null) {
         return null;
      }
      return Player.GetFRewiredPlayer();
   }
   public bool ShouldUseDeathParamsFX() {
      if (ProtoUnit == null) {
         return false;
      }
      return ProtoUnit.UseDeathParamsFX;
   }
}
