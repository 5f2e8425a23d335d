/*
 * Sets up and queries a game unit's runtime state. Init resets the unit's own fields to zero or
 * empty defaults, and SetProtoUnit then fills stats, inventory, equipped gear, triggers and
 * conversation data from a prototype. Dump writes a multi-line snapshot through a caller-supplied
 * logger. Tags are read from the prototype until the first write, when CopyTagsBeforeWrite gives
 * the unit its own set. IsTags reads an FTargetTags stream token by token and hands keywords to
 * IsKeyword, which may take more tokens (alliance, radius, zone) from the same stream; most
 * keyword helpers read one logic chunk on the unit's AI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using JetBrains.Annotations;
using TorneVik;

  // NOTE: BaseDamage and DamageResistance are stored in two separate data structures.
  public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity, ISimTagContainer, ISaveRef
  {
    public override void Init()
    {
      // The base class resets its own state first; everything below only touches fields of this
      // unit.
      base.Init();

      mProtoUnit = null;
      mSimID = FSimID.Invalid;
      mPlayer = null;
      mPostLoaded = false;

      // The action list is rebuilt bound to this unit and action IDs restart at 0, so IDs handed
      // out after reuse begin again from the first value.
      mEntityActionList = new FEntityActionList(this);
      mNextActionID = 0;
      mActionList.Clear();  // For safety; it should already be clear.
      mFutureActionList.Clear();  // For safety; it should already be clear.
      mActionsToRemove.Clear();
      mInventory = null;

      ReleaseGO();

      Selected = false;
      HideUIElements = false;

      // Stats are zeroed here; SetProtoUnit later overwrites them with prototype values, so a unit
      // that never gets a prototype keeps these zeros.
      MaximumHitpoints.SetDefaultValue(0f);
      Hitpoints = 0;
      MaximumEnergy = 0;
      Energy = 0;
      MaximumStamina = 0;
      Stamina = 0;
      IsDying = false;

      // Both dictionaries are refilled with one zero entry per registered damage type, so lookups
      // by any known type ID succeed even before a prototype is applied. Only BaseDamage entries
      // set AddsFirst.
      BaseDamage.Clear();
      DamageResistance.Clear();
      foreach (FDamageType dmgType in FDamageTypeManager.DamageTypes)
      {
        BaseDamage[dmgType.ID] = new FDeltaFloat(0.0f, null) { AddsFirst = true };
        DamageResistance[dmgType.ID] = new FDeltaFloat(0.0f, null);
      }

      MinimumRange = 0;
      MaximumRange = 0;

      Dodge = 0.0f;
      Pierce.Clear();
      Armor.Clear();  // FDeltaFloat

      mHealOverTime = 0;
      mEquippedItems.Clear();
      // Negative infinity serves as a position that no real spawn point can equal.
      SpawnPosition = Vector3.negativeInfinity;
      mDOTs.Clear();
      mSpellCooldowns.Clear();
      mAttackReservations.Clear();
      // -1 means no unit is currently targeted by the attack reservations.
      mAttackReservationTargetID = -1;
      Velocity = Vector3.zero;

      // float.MinValue puts the revive time as far in the past as a float allows.
      mReviveGameTime = float.MinValue;

      // Subscribe AFTER we've initted everything to avoid spammy startup time wasted.
      MaximumHitpoints.AddOnValueChanged(OnMaximumHitpointsChanged);
    }

    /// <summary>
    /// Linear search over the prototype's starting items using an exact, case-sensitive name match;
    /// returns the first match, or null when there is no prototype or no item of that name.
    /// </summary>
    public FStartingItemInfo GetStartingInventoryItem(string name)
    {
      if (mProtoUnit == null)
      {
        return null;
      }

      for (int i = 0; i < mProtoUnit.StartingInventoryItems.Count; ++i)
      {
        if (mProtoUnit.StartingInventoryItems[i].Item == name)
        {
          return mProtoUnit.StartingInventoryItems[i];
        }
      }

      return null;
    }

    /// <summary>
    /// protoUnit must not be null, since its fields are read without checks below. mProtoUnit is
    /// assigned first because every later step reads the prototype through it.
    /// </summary>
    public void SetProtoUnit(FProtoUnit protoUnit, bool doPostLoad)
    {
      // NOTE: Stats are setup here instead of in the PostInit, to avoid lots of work being done in PostInit (which is called for all units at once).
      mProtoUnit = protoUnit;

      // Only an inventory that already exists at this point is linked to the player meta's shared
      // inventory, and only when the prototype asks for sharing.
      if (Inventory != null && null != ProtoUnit && ProtoUnit.UseSharedInventory)
      {
        Inventory.SetSharedInventory(FApp.PlayerMeta.SharedInventory);
      }

      MaximumHitpoints.SetDefaultValue(mProtoUnit.MaximumHitpoints);
      // Hitpoints is read back from MaximumHitpoints.Value after the default is set, so a
      // prototype maximum of 50 starts the unit at 50. Stamina also starts full, while Energy uses
      // the prototype's separate starting value.
      Hitpoints = MaximumHitpoints.Value;
      MaximumEnergy = mProtoUnit.MaximumEnergy;
      Energy = mProtoUnit.StartingEnergy;
      MaximumStamina = mProtoUnit.MaximumStamina;
      Stamina = MaximumStamina;

      // Unlike Init, the damage tables are rebuilt only from the prototype's entries, so a damage
      // type the prototype does not list has no entry afterward.
      BaseDamage.Clear();
      foreach (KeyValuePair<int, float> kvp in mProtoUnit.BaseDamage)
      {
        BaseDamage[kvp.Key] = new FDeltaFloat(kvp.Value, null) { AddsFirst = true };
      }

      DamageResistance.Clear();
      foreach (KeyValuePair<int, float> kvp in mProtoUnit.DamageResistance)
      {
        DamageResistance[kvp.Key] = new FDeltaFloat(kvp.Value, null);
      }

      MinimumRange = mProtoUnit.MinimumRange;
      MaximumRange = mProtoUnit.MaximumRange;
      // Pierce always starts at 0 regardless of the prototype; Armor and the other modifiable
      // stats take the prototype value as their default.
      Pierce.SetDefaultValue(0.0f);
      Armor.SetDefaultValue(mProtoUnit.Armor);  // FDeltaFloat
      AbilityProjectileCount.SetDefaultValue(mProtoUnit.AbilityProjectileCount);
      AbilityChainCount.SetDefaultValue(mProtoUnit.AbilityChainCount);
      CriticalChance.SetDefaultValue(mProtoUnit.CriticalChance);
      CriticalDamageModifier.SetDefaultValue(mProtoUnit.CriticalDamageModifier);
      StunnedDamageModifier.SetDefaultValue(mProtoUnit.StunnedDamageModifier);
      BlockDuration.SetDefaultValue(mProtoUnit.BlockDuration);

      mHealOverTime = mProtoUnit.HealOverTime;

      mFlyingHeight = mProtoUnit.FlyingHeight;

      mObstructs = mProtoUnit.Obstructs;

      mBlocksProjectiles = mProtoUnit.BlocksProjectiles;

      Quantity = mProtoUnit.DefaultQuantity;

      // An inventory is created when there are starting items or the prototype uses a shared
      // inventory.
      if (mProtoUnit.StartingInventoryItems.Count > 0 || mProtoUnit.UseSharedInventory)
      {
        CreateInventory();

        // NOTE: Be wary of items that also spawn things in a World List Set - mass duplication is not very fun.
        for (int i = 0; i < mProtoUnit.StartingInventoryItems.Count; ++i)
        {
          // Each list entry adds one item looked up by name, so a name listed twice yields two
          // items; doPostLoad is passed through to the created item.
          mInventory.AddAndCreateItem(FProtoUnitManager.GetProtoUnit(mProtoUnit.StartingInventoryItems[i].Item), 1, doPostLoad);
        }
      }

      // Use the Starting Gear List if this unit doesn't also define it's own Gear list - which means that it is a piece of Gear itself.
      // By doing it this way, we ensure that we don't have Loot Tables spawning other things that spawn their own gear.
      // Would help in off cases like Gearbox (which is both a piece of Gear *and* requires subgear itself).
      if (mProtoUnit.Gear == null)
      {
        // Each gear name is looked up and unknown names are skipped. The first existing inventory
        // instance of that prototype is reused; otherwise a new unit is created for this unit's
        // player, added with a count of 1, and then equipped.
        foreach (string gearStr in mProtoUnit.StartingGearNames.Values)
        {
          var gearProtoUnit = FProtoUnitManager.GetProtoUnit(gearStr);

          if (gearProtoUnit != null)
          {
            CreateInventory();

            // Look for an existing instance of this type of gear in the start inventory.
            // If one doesn't exist, make one.
            var existingUnitList = mInventory.GetUnitsOfType(gearProtoUnit);
            FUnit gear = null;
            if (null != existingUnitList && existingUnitList.Count > 0)
            {
              // When several instances of the gear already exist, only the first is equipped.
              gear = existingUnitList[0];
            }
            else
            {
              // Unit is not in the inventory, add it.
              gear = World.CreateUnitForInventory(gearProtoUnit, Player, doPostLoad);
              mInventory.AddItem(gear, gear.ProtoUnit, 1, true, false);
            }
            
            if (gear != null)
            {
              EquipUnit(gear, false);
            }
          }
        }
      }

      if (mProtoUnit.Triggers != null)
      {
        // The prototype's triggers are deep-copied, so runtime changes to this unit's triggers do
        // not reach the prototype or other units. They are initialized with this unit as the
        // source context.
        Triggers = mProtoUnit.Triggers.DeepCopy();
        Triggers.Initialize(CreateContextAsSource());
      }

      DungeonMapIcon = protoUnit.DungeonMapIcon;

      mConversation = protoUnit.Conversation;

      Quip = protoUnit.Quip;
      QuipProximity = protoUnit.QuipProximity;

      // Must run after Quip and mConversation are assigned above, because both flags are derived
      // from them.
      CalculateHasHintConversation();

      KnockbackResistance.SetDefaultValue(protoUnit.KnockbackResistance);

      WalkSpeed.SetDefaultValue(protoUnit.WalkSpeed);
      RunSpeed.SetDefaultValue(protoUnit.RunSpeed);

      StunResistance.SetDefaultValue(protoUnit.StunResistance);

      Lifespan = protoUnit.Lifespan;
      // The lifespan timer starts at the full lifespan.
      mLifespanTimer = Lifespan;

      mInvulnerable = ProtoUnit.Invulnerable;
    }

    /// <summary>
    /// Same find-or-create-then-equip steps as the gear loop in SetProtoUnit, but for a single gear
    /// name and with post-load always requested. An unknown name does nothing.
    /// </summary>
    public void EquipGearByProtoUnit(string protoUnitName)
    {
      var protoUnit = FProtoUnitManager.GetProtoUnit(protoUnitName);

      if (protoUnit != null)
      {
        CreateInventory();

        // Look for an existing instance of this type of gear in the start inventory.
        // If one doesn't exist, make one.
        var existingUnitList = mInventory.GetUnitsOfType(protoUnit);
        FUnit gear = null;
        if (null != existingUnitList && existingUnitList.Count > 0)
        {
          gear = existingUnitList[0];
        }
        else
        {
          // Unit is not in the inventory, add it.
          gear = World.CreateUnitForInventory(protoUnit, Player, true);
          mInventory.AddItem(gear, gear.ProtoUnit, 1, true, false);
        }

        if (gear != null)
        {
          EquipUnit(gear, false);
        }
      }
    }

    protected void CalculateHasHintConversation()
    {
      // HasHint is true when GetHintString yields a non-empty string, either from the localized
      // Quip or from the per-prototype hint key.
      string hint = GetHintString();
      HasHint = !string.IsNullOrEmpty(hint);
      // This only records that the named conversation exists; whether it has lines to show right
      // now is checked by HasHintConversationLines.
      HasConversation = FApp.ConversationManager.GetConversation(mConversation) != null;
    }

    /// <summary>
    /// Builds a context with the world's solo unit as source and this unit as target, then asks the
    /// conversation for its next lines. Returns true only if at least one line is produced.
    /// </summary>
    protected bool HasHintConversationLines()
    {
      if (HasConversation == false)
      {
        return false;
      }

      FConversation conversation = null;
      List<FConversationLine> lines = null;
      FContext context = null;

      try
      {
        conversation = FApp.ConversationManager.GetConversation(mConversation);
        if (conversation == null)
        {
          return false;
        }

        FUnit source = World.SoloUnit;
        FUnit target = this;
        context = World.CreateContext(source, target, source);

        // The pooled list and the context are returned in the finally block, so every exit path,
        // including the early returns, releases them exactly once.
        lines = FListPool<FConversationLine>.Get();
        conversation.GetNextLines(context, lines);

        if (lines.Count <= 0)
        {
          return false;
        }

        return true;
      }
      finally
      {
        if (lines != null)
        {
          FListPool<FConversationLine>.Release(lines);
          lines = null;
        }

        if (context != null)
        {
          FContext.Release(context);
          context = null;
        }
      }
    }

    public bool CreateUnitAI(string typeName)
    {
      // An empty name or "none" in any letter case clears the AI and counts as success.
      if (string.IsNullOrEmpty(typeName) || typeName.ToLowerInvariant() == "none")
      {
        mAI = null;
        return true;
      }

      mAI = FUnitAI.GetInstance(typeName, this);
      if (mAI == null)
      {
        // An unknown AI type is logged as a level error and leaves mAI null while returning false.
        FDebug.LevelError("Unit " + ID + " has unknown UnitAI \"" + typeName + "\"");
        return false;
      }

      return true;
    }


    /** Removes the old logic chunks from the old UnitAI and replaces it with the logic chunks in the new UnitAI.  Make sure
      * to initialize the unit AFTER the switch has occurred to finalize the state of the unit.  This is used for yellow/blue
      * tnt interactibles. */
    public bool SwitchUnitAI(string typeName)
    {
      // Same "none" handling as CreateUnitAI. A failed lookup also leaves mAI null, but here it
      // logs nothing.
      if (string.IsNullOrEmpty(typeName) || typeName.ToLowerInvariant() == "none")
      {
        mAI = null;
        return true;
      }

      mAI = FUnitAI.GetInstance(typeName, this);
      if (mAI == null)
      {
        return false;
      }

      // The new AI's HandleSwitch runs before DoStop(false), so the switch is handled before the
      // unit is stopped.
      mAI.HandleSwitch();

      DoStop(false);

      return true;
    }

    public void SetPlayer(FPlayer newPlayer, bool addToPlayerUnits = true)
    {
      // The current player is passed as the old owner so ConvertPlayer can move the unit from it
      // to newPlayer.
      ConvertPlayer(mPlayer, newPlayer, addToPlayerUnits);
    }

    public override string ToString()
    {
      return "Unit " + ProtoUnitName + " ID:" + ID;
    }

    /// <summary>
    /// Every line goes through log, prefixed with indention; continuation lines and nested entries
    /// add indent. Player and ProtoUnit are dereferenced without checks, so both must be set before
    /// calling.
    /// </summary>
    public void Dump(string indention, string indent, Action<string> log)
    {
      var tilePos = FWorld.SimToTile(SimPosition);
      string visPosStr = FWorld.SimToVis(SimPosition).ToString("F4");
      string simPosStr = SimPosition.ToString("F4");
      string lshPosStr = LeashPosition.ToString("F4");
      log(indention + LogName + ": UnqName='" + UniqueName + "', Ply=" + Player.Name + " (ID=" + Player.ID + "), SimPos=" + simPosStr + ", TilePos=" + tilePos + ", VisPos=" + visPosStr + ", LshPos=" + lshPosStr);

      // The header shows whether the unit still reads the prototype's tags (mTags null) or has its
      // own copy.
      int count = Tags.Count;
      string tagStr = "";
      if (mTags == null)
      {
        tagStr = "TAGS: " + count + " (from PROTO): ";
      }
      else
      {
        tagStr = "TAGS: " + count + " (COPIED): ";
      }
      tagStr += "HasHint=" + HasHint + ", HasConvo=" + HasConversation + ": ";
      int tagIndex = 0;
      int lineIndex = 0;
      foreach (int tagID in Tags)
      {
        string tag;
        bool unique;
        // Tag IDs the manager cannot name are skipped but still counted in count.
        if (FSimTagManager.TryGetTagNameAndUniqueness(tagID, out tag, out unique))
        {
          // A separator is written only between names, never before the first name of the dump.
          if ((tagStr.Length > 0) && (tagIndex > 0))
          {
            tagStr += ", ";
          }
          tagStr += tag;
          if (unique)
          {
            tagStr += " (UNIQUE)";
          }
          tagIndex += 1;
        }
        // Lines wrap once the text exceeds 128 characters. For example, if a tag pushes the length
        // to 130 while tagIndex is 5 and count is 9, a trailing comma marks the continuation, the
        // line is logged and the buffer restarts empty.
        if (tagStr.Length > 128)
        {
          if (tagIndex < count)
          {
            tagStr += ",";
          }
          // Only the first tag line lacks the extra indent; later wrapped lines are indented
          // beneath it.
          if (lineIndex == 0)
          {
            log(indention + tagStr);
          }
          else
          {
            log(indention + indent + tagStr);
          }
          tagStr = "";
          lineIndex += 1;
        }
      }
      // Flushes whatever remains after the last wrap, using the same first-line and continuation
      // indent rule.
      if (tagStr.Length > 0)
      {
        if (lineIndex == 0)
        {
          log(indention + tagStr);
        }
        else
        {
          log(indention + indent + tagStr);
        }
      }

      if (Lifespan > 0)
      {
        log(indention + "Lifespan: " + Lifespan + ", Timer=" + mLifespanTimer);
      }

      if (IsRooted)
      {
        log(indention + "ROOTED: RootedByUnitID=" + mRootedByUnitID);
      }

      string info;
      if (Room != null)
      {
        info = indention + "Room: " + Room.Name;
      }
      else
      {
        info = indention + "No Room";
      }

      // Loiter zones are appended to the room line together with their follow distances.
      if (mLoiterZones.Count > 0)
      {
        info += ", LoiterZones: ";
        for (int i = 0; i < mLoiterZones.Count; ++i)
        {
          info += mLoiterZones[i].Zone.Name + " (FD=" + mLoiterZones[i].FollowDistance + ")";
          if (i < mLoiterZones.Count - 1)
          {
            info += ", ";
          }
        }
      }

      log(info);

      if (mEquippedItems.Count == 0)
      {
        log(indention + "NO EquippedUnits.");
      }
      else
      {
        string gearStr = "EquippedUnits: ";
        foreach (KeyValuePair<FGearSlot.Slots, FUnit> kvp in mEquippedItems)
        {
          // Comparing against the bare prefix detects the first entry, so a separator is added
          // only before later entries.
          if (gearStr != "EquippedUnits: ")
          {
            gearStr += ", ";
          }

          if (kvp.Value == null)
          {
            gearStr += kvp.Key + ": NULL";
          }
          else
          {
            gearStr += kvp.Key + ": " + kvp.Value.LogName;
          }
        }
        gearStr += ".";

        log(indention + gearStr);
      }

      // Entries are concatenated as Name(value)Name(value) with no separator; IDs without a
      // registered damage type are skipped.
      string baseDmgStr = "";
      foreach (KeyValuePair<int, FDeltaFloat> kvp in BaseDamage)
      {
        var dmgType = FDamageTypeManager.GetDamageTypeByID(kvp.Key);
        if (dmgType != null)
        {
          baseDmgStr += string.Format("{0}({1})", dmgType.Name, kvp.Value);
        }
      }
      string dmgResistStr = "";
      foreach (KeyValuePair<int, FDeltaFloat> kvp in DamageResistance)
      {
        var dmgType = FDamageTypeManager.GetDamageTypeByID(kvp.Key);
        if (dmgType != null)
        {
          dmgResistStr += string.Format("{0}({1})", dmgType.Name, kvp.Value);
        }
      }

      // The "Def" values come from the prototype so they can be compared with the current,
      // possibly modified, values.
      log(indention + "Resists: KB=" + KnockbackResistance + " (Def=" + ProtoUnit.KnockbackResistance + ")," +
        "Stun=" + StunResistance.Value + " (Def=" + ProtoUnit.StunResistance + "), DMG=" + dmgResistStr);

      log(indention + "HP=" + Hitpoints + "/" + MaximumHitpoints + ", BaseDamage=" + baseDmgStr +
        ", Energy=" + Energy + "/" + MaximumEnergy);
      log(indention + "MoveSpeed=" + GetWalkSpeed() + " (Def=" + ProtoUnit.WalkSpeed + ")");
      log(indention + "Anim='" + GetCurrentAnimName() + "', AnimSpeed=" + GetAnimationSpeed() + ", Facing=" + mFacing + ".");
      if (mInventory != null)
      {
        mInventory.Dump(indention, indent, log);
      }

      if (mAI != null)
      {
        mAI.Dump(indention, indent, log);
      }

      if (mDOTs.Count > 0)
      {
        log(indention + "DOTs:");
        for (int index = 0; index < mDOTs.Count; ++index)
        {
          FDamageType dmgType = FDamageTypeManager.GetDamageTypeByID(mDOTs[index].DamageTypeID);
          if (dmgType != null)
          {
            log(indention + indent + "Type: " + dmgType.Name + ", Amount=" + mDOTs[index].Amount +
              ", Count=" + mDOTs[index].Count + ", Period=" + mDOTs[index].Period + ", Timer=" + mDOTs[index].Timer);
          }
        }
      }

      if (mSpellCooldowns.Count > 0)
      {
        log(indention + "Spell Cooldowns:");
        for (int index = 0; index < mSpellCooldowns.Count; ++index)
        {
          // Cooldown entries refer to gear by unit ID; an ID that no longer resolves is reported
          // by its index instead of being skipped.
          FUnit gearUnit = World.GetUnit(mSpellCooldowns[index].GearUnitID);
          if (gearUnit == null)
          {
            log(indention + indent + "Invalid Gear Unit at index " + index);
          }
          else
          {
            log(indention + indent + "Gear: " + gearUnit.LogName + ", Spell=" + mSpellCooldowns[index].SpellName +
              ", Cooldown=" + mSpellCooldowns[index].Cooldown.ToString("F2"));
          }
        }
      }

      if (AttackingUnitIDs.Count > 0)
      {
        string idStr = indention + "AttackingUnitIDs (" + AttackingUnitIDs.Count + "): ";
        for (int index = 0; index < AttackingUnitIDs.Count; ++index)
        {
          if (index > 0)
          {
            idStr += ", ";
          }

          idStr += AttackingUnitIDs[index].ToString();
        }

        log(idStr);
      }

      if (WorkingUnitIDs.Count > 0)
      {
        string idStr = indention + "WorkingUnitIDs (" + WorkingUnitIDs.Count + "): ";
        for (int index = 0; index < WorkingUnitIDs.Count; ++index)
        {
          if (index > 0)
          {
            idStr += ", ";
          }

          idStr += WorkingUnitIDs[index].ToString();
        }

        log(idStr);
      }

      string curTargetUnitStr = "NONE";
      FUnit curTargetUnit = CurrentTargetUnit;
      if (curTargetUnit != null)
      {
        curTargetUnitStr = curTargetUnit.LogName;
      }

      // The current target is printed whether or not there are actions. Future actions are listed
      // only when at least one current or future action exists.
      if (mActionList.Count > 0 || mFutureActionList.Count > 0)
      {
        log(indention + mActionList.Count + " Action(s), CurrentTarget='" + curTargetUnitStr + "':");
        for (int index = 0; index < mActionList.Count; ++index)
        {
          mActionList[index].Dump(indention + indent, indent, log);
        }

        if (mFutureActionList.Count > 0)
        {
          log(indention + mFutureActionList.Count + " Future Action(s):");
          for (int index = 0; index < mFutureActionList.Count; ++index)
          {
            mFutureActionList[index].Dump(indention + indent, indent, log);
          }
        }
      }
      else
      {
        log(indention + "No actions: CurrentTarget='" + curTargetUnitStr + "'.");
      }

      if (Triggers != null)
      {
        log(indention + "Triggers:");
        Triggers.Dump(true, true, indention + indent, indent, log);
      }

      if (mBuffInstances.Count > 0)
      {
        log(indention + mBuffInstances.Count + " Buffs:");
        foreach (var value in mBuffInstances)
        {
          log(indention + indent + value.Buff.Name + ", TimeRemaining=" + value.TimeRemaining);
        }
      }
    }

    public void Log(string text)
    {
    }

    /** Public API that can be used to check if a unit has a tag applied.  Can be an
    inherent tag on the protounit or a tag that gets added at runtime. */
    public bool IsTag(int id)
    {
      // Checks this unit as a tag container, covering both the prototype's tags and any runtime
      // copy.
      return FSimTagManager.ContainerIsTag(this, id);
    }

    public bool HasAllTags(IEnumerable<int> tagIDs)
    {
      return FSimTagManager.ContainerHasAllTags(this, tagIDs);
    }
    
    public bool HasAnyTag(IEnumerable<int> tagIDs)
    {
      return FSimTagManager.ContainerHasAnyTag(this, tagIDs);
    }

    // NOTE: Keywords are essentially the same thing as simtags, except they are not created on demand, so tags have to be known in advance.
    // Keywords are also case-INSENSITIVE!
    public bool IsTags(FPlayer referencePlayer, FUnit referenceUnit, FTargetTags targetTags, List<FSimID> targetIDs = null)
    {
      // Every token must pass, so the check is an AND across the whole stream, and Inverse flips
      // the result of a single token. Tokens are taken as they are read, so a false result leaves
      // the rest of the stream untaken.
      while (targetTags.HasNextTag())
      {
        FTargetTag targetTag = targetTags.Take();
        var tagType = targetTag.TagType;
        switch (tagType)
        {
          case FTargetTag.TagTypes.String:
            string strValue = targetTag.GetData<string>();
            int id = FSimTagManager.GetTagID(strValue);
            // Example: with Inverse false, the token passes only if the name resolves to an ID and
            // the unit has that tag. With Inverse true, it passes when the unit lacks the tag, or
            // when the name resolves to -1 and so is unknown.
            if (((id != -1 && IsTag(id)) != targetTag.Inverse) == false)
            {
              return false;
            }
            break;

          case FTargetTag.TagTypes.KeyWord:
            FTargetTags.KeyWords keyword = targetTag.GetData<FTargetTags.KeyWords>();
            // IsKeyword may take the keyword's argument tokens from the same stream, so this loop
            // never sees those arguments.
            if (IsKeyword(referencePlayer, referenceUnit, keyword, targetTags, targetIDs) == targetTag.Inverse)
            {
              return false;
            }
            break;

          case FTargetTag.TagTypes.Alliance:
            // Alliance tokens need a reference player; without one, the check logs an error and
            // fails.
            if (referencePlayer == null)
            {
              FDebug.LevelError("Reference Player is null - Skill validation invalid - Check Ability Data?");
              return false;
            }
            if (referencePlayer.IsValidAlliance(this.Player, targetTag.GetData<FPlayer.Alliances>()) == targetTag.Inverse)
            {
              return false;
            }
            break;

          case FTargetTag.TagTypes.Float:
          case FTargetTag.TagTypes.Int:
          // Standalone Float or Int tokens fail, because such values are only expected as
          // arguments taken by a keyword.
          default:
            // Should never get here because these should have been gobbled up by the keywords.
            FDebug.Log("FUnit.IsTags() ERROR: Unknown tag encountered.");
            return false;
        }
      }
      return true;
    }

    public bool AddTag(string tag, bool unique = false)
    {
      // The tag ID is created if needed, using the given uniqueness flag, and the ID stays
      // registered even if adding it to this unit is refused.
      int id = FSimTagManager.GetOrCreateTagID(tag, unique);
      return AddTag(id);
    }

    public bool AddTag(int tagId)
    {
      // A tag the unit already has returns true without forcing a private copy of the tag set.
      if (IsTag(tagId))
      {
        // It already is a tag.
        return true;
      }

      if (FSimTagManager.TagIsUnique(tagId))
      {
        // A unique tag is refused while any unit in the world holds it. Since this unit was shown
        // not to have the tag, the holder is another unit.
        if (World.HaveAnyUnitsWithTag(tagId))
        {
          string tagStr = FSimTagManager.GetTagName(tagId);
          FLog.Warning("Unable to add UNIQUE tag '" + tagStr + "' to " + LogName + ", because another unit has this unique tag already.");
          return false;
        }
      }

      // Copy-on-write: the unit gets its own set before the first change so the prototype's shared
      // set is never modified.
      CopyTagsBeforeWrite();
      mTags.Add(tagId);

      return true;
    }

    public void RemoveTag(string tag)
    {
      // The name is only looked up here, never created.
      int id = FSimTagManager.GetTagID(tag);
      RemoveTag(id);
    }

    public void RemoveTag(int tagId)
    {
      // A private copy is made even when the tag is absent, so a remove always detaches the unit
      // from the prototype's set.
      CopyTagsBeforeWrite();
      mTags.Remove(tagId);
    }

    /// <summary>
    /// This will copy the Tags from the Prototype to the Unit instance, if they don't already exist.
    /// This can happen when a unit is created from scratch (script), and also because a LOT of units will never have tags, so we will save memory that way.
    /// </summary>
    protected void CopyTagsBeforeWrite()
    {
      // The copy is taken once; after that, changes to the prototype's tag set no longer reach
      // this unit.
      if (mTags == null)
      {
        if (ProtoUnit != null)
        {
          mTags = new HashSet<int>(ProtoUnit.Tags);
        }
        else
        {
          mTags = new HashSet<int>();
        }
      }
    }

    // Return true/false if this Unit contains the specified keyword.
    public bool IsKeyword(FPlayer referencePlayer, FUnit referenceUnit, FTargetTags.KeyWords keyword, FTargetTags targetTags, List<FSimID> targetIDs)
    {
      // Returns whether this unit matches the keyword. Alliance, Radius and Zone may take argument
      // tokens from targetTags; their failing paths break out and reach the final false.
      switch (keyword)
      {
        case FTargetTags.KeyWords.Units:
        case FTargetTags.KeyWords.Unit:
        case FTargetTags.KeyWords.All:
          return true;

        case FTargetTags.KeyWords.Damaged:
          // Damaged means strictly below the current maximum, so a unit at full health never
          // matches.
          return Hitpoints < MaximumHitpoints.Value;

        case FTargetTags.KeyWords.Alive:
          return Hitpoints > 0;

        case FTargetTags.KeyWords.AliveOrDying:
          // A dying unit at 0 hitpoints still matches AliveOrDying but not Alive.
          return Hitpoints > 0 || IsDying;

        case FTargetTags.KeyWords.Stunned:
          return IsStunned;

        case FTargetTags.KeyWords.Rooted:
          return IsRooted;

        case FTargetTags.KeyWords.Armored:
          // Armored requires the current armor value to be strictly positive.
          return Armor.Value > 0;

        case FTargetTags.KeyWords.Selectable:
          return Selectable;

        case FTargetTags.KeyWords.UnitAI:
          return AI != null;

        case FTargetTags.KeyWords.PlayerInteractable:
          return IsKeywordPlayerInteractable();
        
        case FTargetTags.KeyWords.MobInteractable:
          return IsKeywordMobInteractable();

        case FTargetTags.KeyWords.PoweredOn:
          return IsKeywordPoweredOn();

        case FTargetTags.KeyWords.PoweredOff:
          return IsKeywordPoweredOff();

        case FTargetTags.KeyWords.Open:
          return IsKeywordOpen();

        case FTargetTags.KeyWords.Closed:
          return IsKeywordClosed();

        case FTargetTags.KeyWords.On:
          return IsKeywordOn();

        case FTargetTags.KeyWords.Off:
          return IsKeywordOff();

        case FTargetTags.KeyWords.Pressed:
          return IsKeywordPressed();

        case FTargetTags.KeyWords.Released:
          return IsKeywordReleased();

        case FTargetTags.KeyWords.HasHint:
          return HasHint;

        case FTargetTags.KeyWords.Alliance:
          // The alliance argument is taken only when the next token is of Alliance type; otherwise
          // nothing is taken and the keyword fails.
          if ((referencePlayer != null) &&
            targetTags != null && targetTags.HasNextTag() && targetTags.PeekType() == FTargetTag.TagTypes.Alliance)
          {
            FPlayer.Alliances alliance = targetTags.Take().GetData<FPlayer.Alliances>();
            if (referencePlayer.IsValidAlliance(Player, alliance) == true)
            {
              return true;
            }
          }
          break;

        case FTargetTags.KeyWords.Radius:
          // Needs a reference unit and a following Float token as the radius. The boundary is
          // inclusive: with radius 3, the caster at (0,0,0) and this unit at (2,0,2), the distance
          // is about 2.83, so it matches.
          if (referenceUnit != null && targetTags != null && targetTags.HasNextTag() && targetTags.PeekType() == FTargetTag.TagTypes.Float)
          {
            float radius = targetTags.Take().GetData<float>();

            // SKILLS ONLY: The radius is relative to the Source by default.
            Vector3 refPos = referenceUnit.SimPosition;
            
            // But if "Target" is indicated, then we will look at the first target, instead of the source (aka caster).
            if (targetTags.HasNextTag() && targetTags.PeekType() == FTargetTag.TagTypes.KeyWord)
            {
              // The optional position keyword is peeked and taken only when it is Target or
              // Source, so any other keyword stays in the stream for the caller.
              FTargetTags.KeyWords position = targetTags.Peek().GetData<FTargetTags.KeyWords>();
              if (position == FTargetTags.KeyWords.Target)
              {
                targetTags.Take();
                // With Target but no target IDs, the distance is still measured from the caster.
                if (targetIDs != null && targetIDs.Count > 0)
                {
                  refPos = targetIDs[0].SimPosition;
                }
              }
              else if (position == FTargetTags.KeyWords.Source)
              {
                targetTags.Take();
                refPos = referenceUnit.SimPosition;  // Also use the caster (referenceUnit), if Source is explicitly indicated.
              }
            }

            if (Vector3.Distance(refPos, SimPosition) <= radius)
            {
              return true;
            }
          }
          break;

        case FTargetTags.KeyWords.Rect:
          // NOTE: Not supported at the moment - could be useful though.
          return true;

        case FTargetTags.KeyWords.Zone:
          // Expects two String tokens, a mode and then a zone name. The mode token is taken even
          // if the zone name is missing.
          if ((World != null) && targetTags != null && targetTags.HasNextTag() && targetTags.PeekType() == FTargetTag.TagTypes.String)
          {
            string mode = targetTags.Take().GetData<string>();

            if (targetTags.HasNextTag() && targetTags.PeekType() == FTargetTag.TagTypes.String)
            {
              string zoneName = targetTags.Take().GetData<string>();

              FZone zone = World.GetZone(zoneName);
              bool isInZone = zone.ContainsUnit(this);

              // The mode is compared case-insensitively against "in" and "out"; any other mode
              // makes the keyword fail.
              string modeLower = mode.ToLower();
              if (modeLower == "in")
              {
                return isInZone;
              }
              else if (modeLower == "out")
              {
                return !isInZone;
              }
            }
          }
          break;

        case FTargetTags.KeyWords.HasConversation:
          // Unlike the HasConversation flag, this checks whether the conversation has lines
          // available right now.
          return HasHintConversationLines();

        case FTargetTags.KeyWords.SoloUnit:
          return this == World.SoloUnit;

        case FTargetTags.KeyWords.CoopUnit:
          return this == World.CoopUnit;

        case FTargetTags.KeyWords.Broken:
          return IsKeywordBroken();

        case FTargetTags.KeyWords.Unbroken:
          return IsKeywordUnbroken();

        case FTargetTags.KeyWords.ItemReqIncomplete:
          return IsKeywordItemReqIncomplete();

        case FTargetTags.KeyWords.ItemReqPassed:
          return IsKeywordItemReqPassed();
      }

      return false;
    }

    public string GetHintString()
    {
      // A non-empty Quip takes priority over the per-prototype hint key, which is built as "Hint."
      // followed by the prototype name.
      if (!string.IsNullOrEmpty(Quip))
      {
        return FLoc.GetString(Quip);
      }

      return FLoc.GetString("Hint." + ProtoUnitName, true);
    }

    /// <summary>
    /// The keyword helpers below share one pattern: no AI, or a missing or disabled logic chunk of
    /// the needed type, gives false. A unit without that chunk therefore matches neither keyword of
    /// a pair such as On and Off, or Open and Closed.
    /// </summary>
    private bool IsKeywordPlayerInteractable()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkInteractable logic = AI.GetOneLogicChunk<FLogicChunkInteractable>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.PlayerState == FLogicChunkInteractable.ePlayerState.PlayerInteractable;
    }

    private bool IsKeywordMobInteractable()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkInteractable logic = AI.GetOneLogicChunk<FLogicChunkInteractable>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.MobState == FLogicChunkInteractable.eMobState.MobInteractable;
    }

    private bool IsKeywordPoweredOn()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkPowerable logic = AI.GetOneLogicChunk<FLogicChunkPowerable>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkPowerable.eState.PoweredOn;
    }

    private bool IsKeywordPoweredOff()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkPowerable logic = AI.GetOneLogicChunk<FLogicChunkPowerable>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkPowerable.eState.PoweredOff;
    }

    private bool IsKeywordBroken()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkBreakable logic = AI.GetOneLogicChunk<FLogicChunkBreakable>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkBreakable.eState.Broken;
    }

    private bool IsKeywordUnbroken()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkBreakable logic = AI.GetOneLogicChunk<FLogicChunkBreakable>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkBreakable.eState.Unbroken;
    }

    private bool IsKeywordItemReqIncomplete()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkItemRequirement logic = AI.GetOneLogicChunk<FLogicChunkItemRequirement>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkItemRequirement.eState.Incomplete;
    }

    private bool IsKeywordItemReqPassed()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkItemRequirement logic = AI.GetOneLogicChunk<FLogicChunkItemRequirement>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkItemRequirement.eState.ReqPassed;
    }

    private bool IsKeywordOpen()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkOpenable logic = AI.GetOneLogicChunk<FLogicChunkOpenable>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkOpenable.eState.Open;
    }

    private bool IsKeywordClosed()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkOpenable logic = AI.GetOneLogicChunk<FLogicChunkOpenable>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkOpenable.eState.Closed;
    }

    private bool IsKeywordOn()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkSwitch logic = AI.GetOneLogicChunk<FLogicChunkSwitch>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkSwitch.eState.On;
    }

    private bool IsKeywordOff()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkSwitch logic = AI.GetOneLogicChunk<FLogicChunkSwitch>();
      if (FLogicChunk.IsValidAndEnabled(logic) == false)
      {
        return false;
      }
      return logic.State == FLogicChunkSwitch.eState.Off;
    }

    private bool IsKeywordPressed()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkButton button = AI.GetOneLogicChunk<FLogicChunkButton>();
      // A valid, enabled button decides the result by itself; the pressure plate is checked only
      // when no such button is found.
      if (FLogicChunk.IsValidAndEnabled(button))
      {
        return button.State == FLogicChunkButton.eState.Pressed;
      }

      FLogicChunkPressurePlate plate = AI.GetOneLogicChunk<FLogicChunkPressurePlate>();
      if (FLogicChunk.IsValidAndEnabled(plate))
      {
        return plate.State == FLogicChunkPressurePlate.eState.Pressed;
      }

      return false;
    }

    private bool IsKeywordReleased()
    {
      if (AI == null)
      {
        return false;
      }

      FLogicChunkButton button = AI.GetOneLogicChunk<FLogicChunkButton>();
      // Same order as IsKeywordPressed: the button's state takes priority over the pressure
      // plate's.
      if (FLogicChunk.IsValidAndEnabled(button))
      {
        return button.State == FLogicChunkButton.eState.Released;
      }

      FLogicChunkPressurePlate plate = AI.GetOneLogicChunk<FLogicChunkPressurePlate>();
      if (FLogicChunk.IsValidAndEnabled(plate))
      {
        return plate.State == FLogicChunkPressurePlate.eState.Released;
      }

      return false;
    }
  }
