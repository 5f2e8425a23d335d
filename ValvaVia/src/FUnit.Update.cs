/*
 * Drives a unit's per-frame simulation and builds its visual game object. Update runs in a fixed
 * order: timers and animation first, then the unit's actions and AI, then buffs, regeneration,
 * cooldowns and damage over time. Combat, heal, room-lighting and lifespan checks follow, then
 * facing, flying, flash and markers. Damage-over-time entries, spell cooldowns and the attacker
 * and worker ID lists are plain lists that later passes prune by index. CreateGO releases any old
 * object, builds a new tree, wires the reused animation controller and adds the shadow and
 * search-area children. RefreshScreenCollider then applies collider overrides from the prototype.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Diagnostics;

public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity, ISimTagContainer, ISaveRef
{
    /// <summary>
    /// Reads up to two keyword/float pairs, Length and Width, in either order. A keyword that is
    /// absent leaves its value at 0. The second block checks both keywords again, so "Width 2
    /// Length 5" gives width 2 and length 5. A repeated keyword overwrites the first value. Returns
    /// false when a keyword is not followed by a float, and the keyword has already been consumed
    /// by then.
    /// </summary>
    protected bool TryGetRectWidthLength(FTargetTags targetTags, out float width, out float length)
    {
        width = 0f;
        length = 0f;
        if (targetTags.Peek().GetData<FTargetTags.KeyWords>() == FTargetTags.KeyWords.Length)
        {
            targetTags.Take();
            if (targetTags.PeekType() != FTargetTag.TagTypes.Float)
                return false;
            length = targetTags.Take().GetData<float>();
        }
        else if (targetTags.Peek().GetData<FTargetTags.KeyWords>() == FTargetTags.KeyWords.Width)
        {
            targetTags.Take();
            if (targetTags.PeekType() != FTargetTag.TagTypes.Float)
                return false;
            width = targetTags.Take().GetData<float>();
        }
        if (targetTags.Peek().GetData<FTargetTags.KeyWords>() == FTargetTags.KeyWords.Length)
        {
            targetTags.Take();
            if (targetTags.PeekType() != FTargetTag.TagTypes.Float)
                return false;
            length = targetTags.Take().GetData<float>();
        }
        else if (targetTags.Peek().GetData<FTargetTags.KeyWords>() == FTargetTags.KeyWords.Width)
        {
            targetTags.Take();
            if (targetTags.PeekType() != FTargetTag.TagTypes.Float)
                return false;
            width = targetTags.Take().GetData<float>();
        }
        return true;
    }
    /// <summary>
    /// Strips every occurrence of propertyName, then one operator token, and parses what is left as
    /// an int. For example, tag "LevelLTE5" with propertyName "Level" becomes "LTE5", then "5",
    /// giving LessThanEqual and 5. The two-letter tokens are tested after LTE and GTE because "LT"
    /// and "GT" are substrings of them. Checking "LT" first would leave "E5", which does not parse.
    /// </summary>
    public static bool ParseTagMath(string tag, string propertyName, out TagMathOperators propertyOperator, out int propertyValue)
    {
        propertyOperator = TagMathOperators.None;
        propertyValue = 0;
        if (tag.Contains(propertyName) == false)
            return false;
        string tagCheck = tag.Replace(propertyName, "");
        if (tagCheck.Contains("LTE"))
        {
            propertyOperator = TagMathOperators.LessThanEqual;
            tagCheck = tagCheck.Replace("LTE", "");
            return Int32.TryParse(tagCheck, out propertyValue);
        }
        if (tagCheck.Contains("GTE"))
        {
            propertyOperator = TagMathOperators.GreaterThanEqual;
            tagCheck = tagCheck.Replace("GTE", "");
            return Int32.TryParse(tagCheck, out propertyValue);
        }
        if (tagCheck.Contains("EQ"))
        {
            propertyOperator = TagMathOperators.Equal;
            tagCheck = tagCheck.Replace("EQ", "");
            return Int32.TryParse(tagCheck, out propertyValue);
        }
        if (tagCheck.Contains("LT"))
        {
            propertyOperator = TagMathOperators.LessThan;
            tagCheck = tagCheck.Replace("LT", "");
            return Int32.TryParse(tagCheck, out propertyValue);
        }
        if (tagCheck.Contains("GT"))
        {
            propertyOperator = TagMathOperators.GreaterThan;
            tagCheck = tagCheck.Replace("GT", "");
            return Int32.TryParse(tagCheck, out propertyValue);
        }
        return false;
    }
    public void PostLoad()
    {
        // A second call returns without doing anything, so the flag is only set once.
        if (mPostLoaded)
        {
            return;
        }
        mPostLoaded = true;
    }
    public void Update(float deltaTime, bool updateActions=true)
    {
        if (mPostLoaded == false)
        {
            string s = LogName;
        }

        // The rate-of-fire timer counts down and is clamped at zero, so it never goes negative
        // across long frames.
        mROFTimer -= deltaTime;
        if (mROFTimer < 0f)
        {
            mROFTimer = 0f;
        }

        if (mAnimController != null)
        {
            mAnimController.Update((float)deltaTime);
        }

        // turn off beam fx
        if (mTrackedEffect != null && IsDoingBeam == false)
        {
            mTrackedEffect.BeginFadeLifespan(0f, 0.2f);
            mTrackedEffect = null;
        }

        if (mDamageInvulnerableTimer > 0)
        {
            mDamageInvulnerableTimer -= (float)deltaTime;
        }

        mEntityActionList.UpdateActions(deltaTime);

        // Actions still run when updateActions is false if the unit is not alive and well.
        if (updateActions || IsAliveAndWell == false)    // all actions for players need to run for collecting items etc
        {
            if (mActionList.Count > 0)
            {
                mActionsToRemove.Clear();
                // Iterates over a pooled copy because an action's Update may add to or remove from
                // mActionList. Completed actions are collected and removed only after the loop, so
                // the live list is never changed while it is enumerated. The copy goes back to the
                // pool before the removals.
                List<FUnitAction> actionListCopy = FListPool<FUnitAction>.Get();

                actionListCopy.AddRange(mActionList);
                foreach (FUnitAction action in actionListCopy)
                {
                    action.Update(deltaTime);

                    if (action.IsComplete)
                    {
                        action.QueueForRemoval();
                        mActionsToRemove.Add(action);
                    }
                }
                FListPool<FUnitAction>.Release(actionListCopy);

                foreach (FUnitAction action in mActionsToRemove)
                {
                    mActionList.Remove(action);
                }
                mActionsToRemove.Clear();
            }
        }

        if (mAI != null)
        {
            mAI.Update(deltaTime);
        }

        if (Triggers != null)
        {
            Triggers.Update((float)deltaTime);
        }

        // Buff instances
        UpdateBuffInstances(deltaTime);

        // Heal Over Time
        UpdateHealOverTime(deltaTime);

        // Stam Over Time
        UpdateStaminaOverTime(deltaTime);

        UpdateCooldowns(deltaTime);

        UpdateDOTs(deltaTime);

        UpdatePickupDisplay(deltaTime);

        // Combat state, heal state, room tinting and lifespan are only advanced while the unit is
        // not in an inventory.
        if (IsInInventory == false)
        {
            UpdateInCombat();

            UpdateRecentlyHealed();

            UpdateRoomColoring();

            UpdateLifespan(deltaTime);
        }

        UpdateFacing((float)deltaTime);
        UpdateFlying((float)deltaTime);

        bool isFlashing = IsFlashing;
        UpdateDamageFlash(deltaTime);
        SyncTintColor(force: false);

        UpdateOutlineFlash(deltaTime);

        UpdateOffScreenMarkers(deltaTime);

        UpdateBossCameras();
    }

    /// <summary>
    /// Only a world control unit orders its pickups. Each pending loot unit's loot actions get the
    /// unit's index in PendingReceiveLoot, so the first pickup gets order 0, the next 1, and so on.
    /// Null slots are skipped but still use up their index.
    /// </summary>
    protected void UpdatePickupDisplay(float deltaTime)
    {
        if (IsAWorldControlUnit() == false)
            return;

        for(int i = 0; i < PendingReceiveLoot.Count; i++)
        {
            FUnit pickup = PendingReceiveLoot[i];
            if (pickup == null)
                continue;
            foreach(FUnitAction uA in pickup.ActionList)
            {
                FUnitActionLootItem pickupAction = uA as FUnitActionLootItem;
                if (pickupAction != null)
                {
                    pickupAction.UpdateDisplayOrder(i);
                }
            }
        }
    }

    /// <summary>
    /// Heals a fraction of maximum hitpoints per second, and only out of combat. For example, 200
    /// max HP with HealOverTime 0.05 and a 0.1 s frame heals 200 × 0.05 × 0.1 = 1 HP, which is 10
    /// HP per second.
    /// </summary>
    protected void UpdateHealOverTime(float deltaTime)
    {
        if (HealOverTime > 0 && InCombat == false)
        {
            TakeHeal(MaximumHitpoints.Value * HealOverTime * deltaTime);
        }
    }

    protected void UpdateStaminaOverTime(float deltaTime)
    {
        if (ProtoUnit.StaminaOverTime > 0)
        {
            // Adds StaminaOverTime per second to the current stamina, for example 5/s over 0.2 s
            // adds 1. Any limit on the result is left to SetStamina.
            float adjustedStam = mStamina + ProtoUnit.StaminaOverTime * deltaTime;
            this.SetStamina(adjustedStam);
        }
    }

    /// <summary>
    /// Only units with a positive Lifespan and a running timer count down. When the timer falls
    /// below FUtil.Epsilon it is set to exactly 0 before DoDeath runs, which makes the timer guard
    /// fail on later frames so death is triggered once.
    /// </summary>
    protected void UpdateLifespan(float deltaTime)
    {
        // turret expiring
        if (Lifespan > 0 && mLifespanTimer > 0)
        {
            mLifespanTimer -= deltaTime;
            if (mLifespanTimer < FUtil.Epsilon)
            {
                mLifespanTimer = 0;
                DoDeath(null, null, null);
            }
        }
    }

    /// <summary>
    /// Refuses to start when the prototype is invulnerable. The entry records the initiating unit
    /// and a separate owning unit. A projectile's damage is credited to its owner, and a dealer
    /// whose AI has a self-destruct chunk is credited to its player's control unit. The
    /// self-destruct rule is checked second, so it wins when both apply.
    /// </summary>
    public bool StartDOT(int initiatingUnitID, int damageTypeID, float amount, float period, int count)
    {
        if (ProtoUnit.Invulnerable == true)
            return false;

        int owningUnitID = initiatingUnitID;
        FUnit damageDealingUnit = World.GetUnit(initiatingUnitID);
        if (damageDealingUnit != null && damageDealingUnit.IsTag(FSimTagManager.ProjectileTagID))
        {
            FUnit ownerUnit = GetOwnerIfProjectile(damageDealingUnit);
            if (ownerUnit != null)
                owningUnitID = ownerUnit.ID;
        }

        //KLUDGE FOR SELF DESTRUCTING STUFF
        if (damageDealingUnit?.AI?.GetOneLogicChunk<FLogicChunkSelfDestruct>() != null)
        {
            if (damageDealingUnit?.Player?.ControlUnit != null)
                owningUnitID = damageDealingUnit.Player.ControlUnit.ID;
        }

        FDamageOverTimeEntry entry = new FDamageOverTimeEntry();
        entry.SetData(initiatingUnitID, owningUnitID, damageTypeID, amount, period, count);
        mDOTs.Add(entry);

        return true;
    }

    public void RemoveAllDOTs()
    {
        mDOTs.Clear();
        StopChemDOT();
    }

    /// <summary>
    /// I don't like random units holding onto damage over time entries
    /// So I made this for things that are swapping between units
    /// such as the player swapping into town
    /// </summary>
    public void TransferAllDOTs(FUnit targetUnit)
    {
        // Null slots are skipped. The same entry objects move to the target unit, and this unit's
        // list is then emptied.
        for (int i = 0; i < mDOTs.Count; i++)
        {
            if (mDOTs[i] == null)
                continue;
            targetUnit.AddDOT(mDOTs[i]);
        }
        mDOTs.Clear();
    }

    /// <summary>
    /// Rejects only null. The same entry can be added more than once.
    /// </summary>
    public bool AddDOT(FDamageOverTimeEntry newDOT)
    {
        if (newDOT == null)
            return false;

        mDOTs.Add(newDOT);
        return true;
    }

    protected void UpdateDOTs(float deltaTime)
    {
        // Each entry ticks against this unit. Finished ones are removed in place and i is stepped
        // back, so the entry that shifts into slot i is not skipped.
        for (int i = 0; i < mDOTs.Count; i++)
        {
            mDOTs[i].Update(deltaTime, this);
            if (mDOTs[i].IsComplete)
            {
                mDOTs.RemoveAt(i);
                i--;
            }
        }

        // The chemical damage effect is switched on or off every frame to match whether any entry
        // remains.
        if (mDOTs.Count <= 0)
            StopChemDOT();
        else
            StartChemDOT();
    }

    /// <summary>
    /// At most one entry exists for each pair of gear unit ID and cooldown name. Starting a
    /// cooldown that is already tracked restarts it at the full spell.Cooldown instead of adding a
    /// second entry. The impact effect is spawned only for new entries. A spell whose cooldown is
    /// zero or less creates no entry and returns false.
    /// </summary>
    public bool StartCooldown(FUnit gearUnit, FSpell spell)
    {
        if (gearUnit == null)
            return false;

        if (spell == null)
            return false;

        if (spell.Cooldown <= 0f)
            return false;

        for (int i = 0; i < mSpellCooldowns.Count; i++)
        {
            if (mSpellCooldowns[i].GearUnitID == gearUnit.ID &&
                mSpellCooldowns[i].SpellName == spell.GetCooldownName())
            {
                // Because we were in a cooldown when going into town, and left off in that cooldown
                // we want to effectively reset the cooldown on that item to start over again
                mSpellCooldowns[i].SetCooldown(spell.Cooldown);
                return true;
            }
        }

        FVisObject impactEffectOnSelf = null;
        if (string.IsNullOrEmpty(spell.CooldownImpactEffect) == false)
        {
            impactEffectOnSelf = SpawnImpactEffect(spell.CooldownImpactEffect);
        }

        FGearSpellCooldown newCD = new FGearSpellCooldown(gearUnit.ID, spell.GetCooldownName(), spell.Cooldown, impactEffectOnSelf);
        mSpellCooldowns.Add(newCD);
        return true;
    }

    /// <summary>
    /// Each cooldown's effects are cleared before the whole list is emptied, which ends every
    /// cooldown at once.
    /// </summary>
    public void FinishAllCooldowns()
    {
        for (int i = 0; i < mSpellCooldowns.Count; i++)
        {
            OnCooldownCompleted(mSpellCooldowns[i]);
        }
        mSpellCooldowns.Clear();
    }

    /// <summary>
    /// Matches the same gear ID and cooldown-name pair that StartCooldown stores. An entry that is
    /// complete but not yet removed by UpdateCooldowns counts as not on cooldown, with
    /// timeRemaining 0. Otherwise timeRemaining is the entry's Cooldown value.
    /// </summary>
    public bool IsOnCooldown(FUnit gearUnit, FSpell spell, out float timeRemaining)
    {
        timeRemaining = 0f;
        if (gearUnit == null)
            return false;

        if (spell == null)
            return false;

        for (int i = 0; i < mSpellCooldowns.Count; i++)
        {
            if (mSpellCooldowns[i].GearUnitID == gearUnit.ID &&
                mSpellCooldowns[i].SpellName == spell.GetCooldownName())
            {
                if (mSpellCooldowns[i].IsComplete == true)
                    return false;
                timeRemaining = mSpellCooldowns[i].Cooldown;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the matching entry's effects and removes it. Only the first match is removed, which
    /// is all StartCooldown ever creates.
    /// </summary>
    public void ClearCooldown(FUnit gearUnit, FSpell spell)
    {
        if (gearUnit == null)
            return;

        if (spell == null)
            return;

        for (int i = 0; i < mSpellCooldowns.Count; i++)
        {
            if (mSpellCooldowns[i].GearUnitID == gearUnit.ID &&
                mSpellCooldowns[i].SpellName == spell.GetCooldownName())
            {
                OnCooldownCompleted(mSpellCooldowns[i]);
                mSpellCooldowns.RemoveAt(i);
                return;
            }
        }
    }

    public bool IsOnCooldown(FUnit gearUnit, FSpell spell)
    {
        float timeRemaining = 0f;
        return IsOnCooldown(gearUnit, spell, out timeRemaining);
    }

    protected void UpdateCooldowns(float deltaTime)
    {
        // Completed cooldowns have their effects cleared and are removed in place. Stepping i back
        // keeps the next entry from being skipped.
        for (int i = 0; i < mSpellCooldowns.Count; i++)
        {
            mSpellCooldowns[i].Update(deltaTime);
            if (mSpellCooldowns[i].IsComplete)
            {
                OnCooldownCompleted(mSpellCooldowns[i]);
                mSpellCooldowns.RemoveAt(i);
                i--;
            }
        }
    }

    protected void OnCooldownCompleted(FGearSpellCooldown cd)
    {
        if (cd == null)
            return;

        cd.ClearEffects();
    }

    /// <summary>
    /// A projectile is recorded under its owner's ID, so the owner counts as the worker. A
    /// projectile whose owner cannot be found is not recorded. The duplicate check uses the given
    /// unit's own ID.
    /// </summary>
    public void AddWorkingUnit(FUnit unit)
    {
        if (unit == null)
            return;

        if (mWorkingUnitIDs.Contains(unit.ID) == true)
            return;

        if (unit.IsTag(FSimTagManager.ProjectileTagID))
        {
            FUnit ownerUnit = GetOwnerIfProjectile(unit);
            if (ownerUnit != null)
                mWorkingUnitIDs.Add(ownerUnit.ID);
        }
        else
            mWorkingUnitIDs.Add(unit.ID);
    }

    /// <summary>
    /// Removes by the given unit's own ID, and List.Remove drops only the first occurrence.
    /// </summary>
    public void RemoveWorkingUnit(FUnit unit)
    {
        if (unit == null)
            return;

        mWorkingUnitIDs.Remove(unit.ID);
    }

    /// <summary>
    /// Uses the same owner substitution as AddWorkingUnit. A projectile whose owner cannot be found
    /// is not recorded.
    /// </summary>
    public void AddAttackingUnit(FUnit unit)
    {
        if (unit == null)
            return;

        if (mAttackingUnitIDs.Contains(unit.ID) == true)
            return;

        if (unit.IsTag(FSimTagManager.ProjectileTagID))
        {
            FUnit ownerUnit = GetOwnerIfProjectile(unit);
            if (ownerUnit != null)
                mAttackingUnitIDs.Add(ownerUnit.ID);
        }
        else
            mAttackingUnitIDs.Add(unit.ID);
    }

    public void RemoveAttackingUnit(FUnit unit)
    {
        if (unit == null)
            return;

        mAttackingUnitIDs.Remove(unit.ID);
    }

    protected void UpdateInCombat()
    {
        // An attacker is dropped once it no longer exists, is no longer alive and well, or has
        // switched its target away from this unit. The index is stepped back after each removal.
        for (int i = 0; i < mAttackingUnitIDs.Count; i++)
        {
            FUnit attackingUnit = World.GetUnit(mAttackingUnitIDs[i]);
            if (attackingUnit == null || attackingUnit.IsAliveAndWell == false ||
                attackingUnit.CurrentTargetUnit != this)
            {
                mAttackingUnitIDs.RemoveAt(i);
                i--;
            }
        }

        // Working units are pruned by the same rules but do not decide combat state.
        for (int i = 0; i < mWorkingUnitIDs.Count; i++)
        {
            FUnit workingUnit = World.GetUnit(mWorkingUnitIDs[i]);
            if (workingUnit == null || workingUnit.IsAliveAndWell == false ||
                workingUnit.CurrentTargetUnit != this)
            {
                mWorkingUnitIDs.RemoveAt(i);
                i--;
            }
        }

        // Any remaining attacker puts the unit in combat and stamps the time.
        if (mAttackingUnitIDs.Count > 0)
        {
            mLastTimeInCombat = World.GameTime;
            mInCombat = true;
        }
        else
        {
            // A negative mLastTimeDamaged means the unit has never been damaged. Damage within
            // cCombatDamageCooldown seconds keeps the unit in combat and refreshes the timestamp.
            // Because of that refresh, the exit check below cannot pass on the same frame.
            if (mLastTimeDamaged >= 0f && mLastTimeDamaged + cCombatDamageCooldown >= World.GameTime)
            {
                mLastTimeInCombat = World.GameTime;
                mInCombat = true;
            }

            // Targeting an enemy player's unit also counts as combat.
            FUnit targetUnit = CurrentTargetUnit;
            if (targetUnit != null && Player.IsEnemy(targetUnit.Player))
            {
                mLastTimeInCombat = World.GameTime;
                mInCombat = true;
            }
            else
            {
                // Combat ends only after cCombatCooldown seconds pass with no attackers, recent
                // damage or enemy target.
                if (mInCombat && mLastTimeInCombat + cCombatCooldown < World.GameTime)
                {
                    mInCombat = false;
                }
            }
        }
    }

    protected void UpdateRecentlyHealed()
    {
        // A negative mLastTimeHealed means the unit has never been healed. The flag stays true for
        // cHealCooldown seconds after a heal.
        if (mLastTimeHealed >= 0f && mLastTimeHealed + cHealCooldown > World.GameTime)
        {
            mRecentlyHealed = true;
        }
        else
        {
            mRecentlyHealed = false;
        }
    }

    public void UpdateRoomColoring(bool force = false)
    {

        // Skips objects that are inactive or missing, in-world quest markers, tiles that cannot be
        // found, and units whose visible flag is off.
        if (mGO == null || mGO.activeInHierarchy == false)
            return;

        if (ProtoUnit != null
            && ProtoUnit.IsTag(FSimTagManager.QuestInWorldMarkerID))
            return;
        
        FTile tile = World.GetTile(TilePosition);
        if (tile == null)
            return;

        if (mHackyVisibleFlagOn == false)
            return;

        bool isNotVisible = false;
        Color newColor;
        if (tile.LightingState(out newColor) == FRoom.LightingState.Hidden)
            isNotVisible = true;
        // Renderers are only touched when the lit color changes, unless force is set. The color is
        // checked after the hidden state is read but before anything is written.
        if (force == false)
        {
            if (mRoomColor == newColor)
                return;
        }
        mRoomColor = newColor;

        // The true argument also collects renderers on inactive children, so they get the tint
        // when they turn on later.
        SpriteRenderer[] renderers = mGO.GetComponentsInChildren<SpriteRenderer>(true);
        if (renderers == null)
            return;

        // gross, but prompts are SpriteRenderers and I don't want them tinted, so we filter them out by 
        // name node text object
        GameObject p1PromptGO = GetPromptGOForPlayerID(1);
        SpriteRenderer p1Renderer = null;
        if (p1PromptGO != null)
        {
            p1Renderer = p1PromptGO.GetComponent<SpriteRenderer>();
        }

        // gross, but prompts are SpriteRenderers and I don't want them tinted, so we filter them out by 
        // name node text object
        GameObject p2PromptGO = GetPromptGOForPlayerID(3);
        SpriteRenderer p2Renderer = null;
        if (p2PromptGO != null)
        {
            p2Renderer = p2PromptGO.GetComponent<SpriteRenderer>();
        }

        // Units tagged to ignore lighting stay white. A base control unit is tinted halfway toward
        // the room color, so a room color of (0.2, 0.2, 0.2) gives (0.6, 0.6, 0.6). Other units
        // take the room color as it is.
        Color col = Color.white;
        if (ProtoUnit.IsTag(FSimTagManager.DisableLightingTagID)
            || IsTag(FSimTagManager.DisableLightingTagID))
        {
            col = Color.white;
        }
        else
        {
            if (ProtoUnit.IsTag(FSimTagManager.BaseControlUnitTagID))
            {
                col = Color.Lerp(Color.white, mRoomColor, .5f);
            }
            else
            {
                col = mRoomColor;
            }
        }


        // Every renderer except the two player prompts gets the tint. All of them are hidden while
        // the tile's lighting state is Hidden.
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] == p1Renderer)
                continue;
            if (renderers[i] == p2Renderer)
                continue;

            renderers[i].color = col;
            renderers[i].enabled = !isNotVisible;

        }
    }

    protected GameObject GetPowerFX()
    {
        if (GO == null)
            return null;
        // Without a '/' in the name, Transform.Find only searches direct children of the root.
        Transform powerFxTransform = GO.transform.Find("PowerFX");
        if (powerFxTransform == null)
            return null;
        return powerFxTransform.gameObject;
    }

    protected void UpdateFlying(float deltaTime)
    {
        if (mProtoUnit == null)
            return;

        // Moves the current height a deltaTime fraction of the remaining gap each frame. For
        // example, a target of 2 from 0 with a 0.1 s frame gives 0.2, then 0.38. The height
        // approaches the target smoothly instead of snapping.
        float delta = mProtoUnit.FlyingHeight - mFlyingHeight;
        mFlyingHeight += delta * deltaTime;
    }

    protected void CreateGO(string goTreeName, int id)
    {
        // Any earlier object is released first. If the tree fails to build, the unit is left with
        // no new object.
        ReleaseGO();

        FGOTreeInstance tree = FGOTreeManager.Build(goTreeName, this, FRandom.Generic, Vector3.zero, 0, 0f);
        if (tree == null)
            return;

        GO = tree.Base;
        AnimDef = tree.Anim2DDef;

        // put its origin off screen at first so it doesn't flash
        GO.transform.position = -Vector3.one;

        // The FUnitInfo component ties the game object back to this unit's ID.
        FUnitInfo ui = FUtil.GetOrCreateComponent<FUnitInfo>(GO);
        ui.ID = id;
        mFVisUnitInfo = ui;
        mFVisUnitInfo.SetUnitForDebug(this);

        // Anim2D
        Transform visRoot = GO.transform.Find("Vis");
        // Without a "Vis" child the method returns early. Animation wiring, parenting under the
        // world, blinking, the shadow and the search area are then all skipped.
        if (visRoot == null)
            return;

        string unitName = goTreeName;

        // The controller is created once and reused on later rebuilds, so its tag responder and
        // obstruction-size handler are only wired up once.
        if (mAnimController == null)
        {
            mAnimController = new FAnimationController(unitName, AnimDef, visRoot.gameObject);
            mAnimController.TagResponder = this;
            mAnimController.OnObstructionSizeChange += SetObstructionSize;
        }
        else
        {
            mAnimController.GO = visRoot.gameObject;
            mAnimController.UnitName = unitName;
            mAnimController.AnimDef = AnimDef;
        }

        mAnimController.Facing = Facing;

        GO.transform.parent = World.transform;

        if (mProtoUnit != null && this.Lifespan > 0 && mProtoUnit.IsTag(FSimTagManager.BlinkOutPowerUpTagID))
        {
            // Might need an official method for this at some point if we need to modify the blink times depending on the powerup...
            float blinkTime = 0.075f;

            // Splits Lifespan into three phases: no blinking, up to 1.5 s of power-up blinking,
            // and a lone-color phase. For example, a lifespan of 5 gives lone 0, power-up 1.5 and
            // no-blink 3.5. A lifespan of 1 gives a power-up phase of 1 and no-blink 0.
            float loneColorTime = Math.Max(0, Math.Min(0, this.Lifespan));
            float powerUpTime = Math.Max(0, Math.Min(1.5f, this.Lifespan - loneColorTime));
            float noBlinkTime = Math.Max(0, this.Lifespan - loneColorTime - powerUpTime);

            GO.BlinkPowerup(noBlinkTime, powerUpTime, blinkTime, loneColorTime);
        }

        // The shadow gets its own animator, which shares the unit's facing and starts on Idle. It
        // is only created when the attached object and its tree both exist.
        if (mProtoUnit != null && string.IsNullOrEmpty(mProtoUnit.ShadowName) == false)
        {
            FGOTreeInstance treeInst;
            GameObject shadowGO = AttachGameObject(null, mProtoUnit.ShadowName, null, false, out treeInst);
            if (shadowGO != null && treeInst != null)
            {
                mShadowAnimator = new FAnimationController(mProtoUnit.ShadowName, treeInst.Anim2DDef, shadowGO);
                mShadowAnimator.Facing = Facing;
                mShadowAnimator.PlayAnim("Idle", -1);
            }
        }

        // A search-area visual is attached only for alarm-raising units with a positive search
        // distance and a configured search-area object.
        if (mProtoUnit != null && mProtoUnit.SetsOffAlarm
            && mProtoUnit.SearchDistance > 0f && mProtoUnit.SearchAreaGO != null)
        {
            FGOTreeInstance treeInst;
            SearchAreaGO = AttachGameObject(null, mProtoUnit.SearchAreaGO, null, false, out treeInst);
            if (SearchAreaGO != null && treeInst != null)
            {
                mSearchAreaAnimator = new FAnimationController(mProtoUnit.SearchAreaGO, treeInst.Anim2DDef, SearchAreaGO);
                mSearchAreaAnimator.Facing = Facing;
                mSearchAreaAnimator.PlayAnim("Idle", -1);
            }
        }
    }

    public string GetGOTreeName()
    {
        // A unit with no prototype gets an empty name.
        if (mProtoUnit == null)
            return "";

        return mProtoUnit.GetActualGOTreeName();
    }

    public void CreateGO()
    {
        if (mProtoUnit == null)
            return;

        // The prompt node and map marker are made after the object exists, and the collider is
        // adjusted last.
        CreateGO(GetGOTreeName(), ID);

        CreatePromptNode();
        CreateDungeonMapMarker();

        // Hacky workaround, darthvader units had their origin and colliders at their feet instead of being at neck height as all other enemies
        RefreshScreenCollider();
    }

    protected void RefreshScreenCollider()
    {
        if (mProtoUnit == null)
            return;

        if (GO == null)
            return;

        bool hasSizeOverride = mProtoUnit.HasColliderSizeOverride;
        bool hasOffsetOverride = mProtoUnit.HasColliderOffsetOverride;
        Vector2[] polyPoints = mProtoUnit.PolygonColliderPoints;
        bool hasPolyPointsOverride = ((polyPoints != null) && polyPoints.Length > 0);

        // Colliders are only changed when the prototype overrides size, offset or polygon points.
        if (!hasSizeOverride && !hasOffsetOverride && !hasPolyPointsOverride)
            return;

        CapsuleCollider2D capcol2d = GO.GetComponent<CapsuleCollider2D>();
        BoxCollider2D boxcol2d = GO.GetComponent<BoxCollider2D>();
        CircleCollider2D circol2d = GO.GetComponent<CircleCollider2D>();
        PolygonCollider2D polycol2d = GO.GetComponent<PolygonCollider2D>();

        // When the first sprite is flipped on X, offsetSide becomes -1 and mirrors horizontal
        // offsets and polygon points.
        float offsetSide = 1f;

        if(mAnimController.Animators != null && mAnimController.Animators.Length > 0)
        {
            if (mAnimController?.Animators[0].SpriteRenderer != null &&
            mAnimController.Animators[0].SpriteRenderer.flipX)
            {
                offsetSide = -1f;
            }
        }

        // Only the first collider type found is changed, checked in the order capsule, box,
        // circle, polygon.
        if (capcol2d != null)
        {
            if (hasSizeOverride)
            {
                // A size wider than it is tall, for example (2, 1), switches the capsule to
                // horizontal. This branch never sets it back to vertical.
                if (mProtoUnit.ColliderSizeOverride.y < mProtoUnit.ColliderSizeOverride.x)
                {
                    capcol2d.direction = CapsuleDirection2D.Horizontal;
                }
                capcol2d.size = new Vector2(mProtoUnit.ColliderSizeOverride.x, mProtoUnit.ColliderSizeOverride.y);
            }
            if (hasOffsetOverride)
                capcol2d.offset = new Vector2(mProtoUnit.ColliderOffsetOverride.x * offsetSide, mProtoUnit.ColliderOffsetOverride.y);
        }
        else if (boxcol2d != null)
        {
            if (hasSizeOverride)
                boxcol2d.size = new Vector2(mProtoUnit.ColliderSizeOverride.x, mProtoUnit.ColliderSizeOverride.y);
            if (hasOffsetOverride)
                boxcol2d.offset = new Vector2(mProtoUnit.ColliderOffsetOverride.x * offsetSide, mProtoUnit.ColliderOffsetOverride.y);
        }
        else if (circol2d != null)
        {
            if (hasSizeOverride)
                circol2d.radius = mProtoUnit.ColliderSizeOverride.x;
            if (hasOffsetOverride)
                circol2d.offset = new Vector2(mProtoUnit.ColliderOffsetOverride.x * offsetSide, mProtoUnit.ColliderOffsetOverride.y);
        }
        else if (polycol2d != null)
        {
            int polyPointCountOverride = mProtoUnit.PolygonColliderPoints.Length;

            Vector2[] polyPoints2 = null;
            
            // The existing point array is reused when the counts match, and otherwise a new array
            // of the override's length is made.
            if (polycol2d.points.Length != polyPointCountOverride)
            {
                polyPoints2 = new Vector2[polyPointCountOverride];
                
            }
            else
            {
                polyPoints2 = polycol2d.points;
                
            }
            
            for (int i = 0; i < polyPoints2.Length; ++i)
            {
                polyPoints2[i].x = mProtoUnit.PolygonColliderPoints[i].x * offsetSide;
                polyPoints2[i].y = mProtoUnit.PolygonColliderPoints[i].y;

                
            }
            // Assigning the array back to points is what applies the new shape to the collider.
            polycol2d.points = polyPoints2;
        }
    }

    public void ReleaseGO()
    {
        
        // Gear is detached and markers and the chemical effect are stopped before the object is
        // destroyed.
        foreach(FUnit gear in mEquippedItems.Values)
        {
            UnattachGear(gear);
        }
        ClearAllOffScreenMarkers();
        StopChemDOT();
        if (GO != null)
        {
            
            // If the object has a blink lifespan component, the unit is turned off and destruction
            // waits until the blink finishes. The lambda captures the old object in a local, so a
            // newer GO assigned later is not destroyed by it.
            FBlinkLifespan blinkLife = GO.GetComponentInChildren<FBlinkLifespan>();
            AnimDef = null;
            if (blinkLife != null)
            {
                TurnOff();
                GameObject oldGO = GO;
                blinkLife.CompletionAction += (obj) =>
                {
                    UnityEngine.Object.Destroy(oldGO);
                };
            }
            else
            {
                UnityEngine.Object.Destroy(GO);
                
            }
        }
        // A boss-camera unit clears itself from the solo camera when its visuals go away.
        if(IsTag(FSimTagManager.BossCameraTagID) == true)
        {
            if (FApp.World?.SoloCamera != null)
                FApp.World.SoloCamera.ClearBossUnit();
        }
    }

    public void SetSortingOrder(int order)
    {
        if (mAnimController == null)
            return;

        mAnimController.SetSortOrder(order);
    }

    public void UpdateSortingOrder()
    {
        if (GO == null)
            return;

        // Lower positions on screen get higher sort values. For example, y = 3 with SortOffsetY
        // 0.5 gives -3 - 0.1 + 0.5 = -2.6. The extra -0.1 ranks a unit against the tiles in the
        // same row.
        float sortOrder = -SimPosition.y;
        sortOrder -= .1f;	// unit render priority over tiles
        sortOrder += SortOffsetY;

        // Loot-highlighted units are shifted by 100000, which puts them outside the range of
        // normal positions.
        if (ShouldBeLootHighlighted() == true)
            sortOrder -= 100000f;

        mAnimController?.UpdateSortOrder(sortOrder, ProtoUnit?.SortOffsetY);
        mShadowAnimator?.UpdateSortOrder(sortOrder);
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method are removed at compile time
    /// unless a "FALSE" symbol is defined.
    /// </summary>
    [Conditional("FALSE")]
    protected void DebugMeConditional()
    {
        if (mDebugMe == true)
        {
            FDebugMeHelpers.DebugMeBreakpoint();
        }
    }

    public override void SetSimPosition(Vector3 p)
    {
        // The short overload never moves the leash position.
        SetSimPosition(p, false);
    }

    public void SetSimPosition(Vector3 p, bool setLeashPosition, bool force=false)
    {
        // The old tile is saved first so room and zone membership are only recomputed when the
        // tile changes or force is set.
        FPoint2 oldTilePos = TilePosition;

        base.SetSimPosition(p);

        mSimID.SimPosition = p;

        SetTilePosition(FWorld.SimToTile(p), force);

        if (setLeashPosition == true)
        {
            mLeashPosition = p;
        }

        if (force == true || TilePosition != oldTilePos)
        {
            FRoom newRoom = World.GetRoomForTile(mTilePosition.x, mTilePosition.z);
            if (newRoom != Room)
            {
                SetRoom(newRoom);
            }

            // The unit is added to every zone on its new tile and removed from any old zone that
            // no longer overlaps. The new list then replaces Zones.
            List<FZone> overlappingZones = new List<FZone>();
            World.GetZonesForTile(TilePosition, overlappingZones);

            for (int i = 0; i < overlappingZones.Count; i++)
            {
                overlappingZones[i].AddUnit(this);
            }

            for (int i = 0; i < Zones.Count; i++)
            {
                if (overlappingZones.Contains(Zones[i]) == false)
                    Zones[i].RemoveUnit(this);
            }
            Zones = overlappingZones;
        }

        //sorting is too expisive to be run every update, needs setup
        if (FConfig.TestTileSort == true)
            UpdateSortingOrder();
    }

    public void SetLeashPosition(Vector3 p)
    {
        mLeashPosition = p;
    }

    public override Vector3 GetAttackImpactPosition()
    {
        Vector3 vec = Vector3.zero;
        // A nonzero prototype offset is scaled by the sprite bounds' half-height and by the
        // collider override's height. For example, an offset of 0.5 with extents.y 2 and a
        // collider height of 1.5 gives 1.5 up. The result is added to the base impact point.
        if (Mathf.Approximately(ProtoUnit.AttackImpactVerticalOffset, 0f) == false)
        {
            vec = Vector3.up * ProtoUnit.AttackImpactVerticalOffset;
            if (mAnimController.HasValidSpriteRenderers())
                vec *= mAnimController.CalculateBounds().extents.y;
            if (ProtoUnit.HasColliderSizeOverride)
                vec *= ProtoUnit.ColliderSizeOverride.y;
        }
        return vec + base.GetAttackImpactPosition();
    }

    public float GetWalkSpeed()
    {
        float speed = WalkSpeed.Value;
        return speed;
    }

    public float GetRunSpeed()
    {
        float speed = RunSpeed.Value;
        return speed;
    }

    public float GetRunAnimSpeed()
    {
        // Falls back to normal speed 1 when there is no prototype.
        if (mProtoUnit != null)
        {
            return mProtoUnit.RunAnimSpeed;
        }
        return 1f;
    }

    public Quaternion GetAnimatedRootRotation()
    {
        if (GO == null)
            return Quaternion.identity;

        Transform tXform = null;
        // Prefers the animated "Bone_Facing" bone and falls back to the root transform when that
        // bone is absent.
        tXform = FindBoneRecursive("Bone_Facing");

        if (tXform == null)
            tXform = GO.transform;

        return tXform.rotation;
    }

    public FVisObject SpawnImpactEffect(string effectName)
    {
        FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(effectName);
        // An unknown effect name returns null, and nothing is spawned.
        if (impactEffect == null)
        {
            return null;
        }
        return impactEffect.SpawnOnTarget(null, this);
    }

    public Vector3 GetFaceRandomDirection()
    {
        // Rotating +X about the up axis by a random angle between 0 and 360 degrees gives a
        // unit-length direction in the horizontal XZ plane.
        Quaternion rndAxis = Quaternion.AngleAxis(FRandom.Generic.RangeFloat(0f, 360f), Vector3.up);
        return rndAxis * Vector3.right;
    }

    public void FaceDefaultDirection(SpawnRotationMode rotationMode)
    {
        // The first matching rule wins: a fixed rotation with a nonzero x or z, then random, then
        // forward when NoRotation is set. If none match, the facing is left as it is. A unit with
        // no prototype faces left.
        if (mProtoUnit != null)
        {
            if (Mathf.Abs(mProtoUnit.FixedRotation.x) > float.Epsilon ||
                Mathf.Abs(mProtoUnit.FixedRotation.z) > float.Epsilon)
            {
                FaceDirectionNew(mProtoUnit.FixedRotation);
            }
            else if (mProtoUnit.RandomRotation || rotationMode == SpawnRotationMode.ForceRandom)
            {
                FaceDirectionNew(GetFaceRandomDirection());
            }
            else if (mProtoUnit.NoRotation)
            {
                FaceDirectionNew(Vector3.forward);  // prevents snap to last unit facing
            }
        }
        else
        {
            FaceDirectionNew(Vector3.left);
        }
    }

    public void FaceUnit(FUnit unit)
    {
        // The current Facing is passed along with the direction to the other unit.
        FAnim2DEntry.AnimFacing facing = GetFacingFromDir(unit.SimPosition - SimPosition, Facing);
        SetFacing(facing);
    }

    void UpdateFacing(float deltaTime)
    {
        if (mAnimatingRotation == false)
            return;

        if (GO == null)
            return;

        // Rotation interpolates from start to goal with t = elapsed / mRotateTime. For example,
        // mRotateTime 0.5 and 0.25 s elapsed gives t = 0.5, and Quaternion.Lerp clamps t to at
        // most 1. Once elapsed reaches 1 second, the rotation snaps to the goal and animation
        // stops.
        mRotateCurrentTime += deltaTime;
        if (mRotateCurrentTime < 1f)
        {
            float t = mRotateCurrentTime / mRotateTime;

            Quaternion q = Quaternion.Lerp(mStartingRotation, mGoalRotation, t);
            Rotation = q;
        }
        else
        {
            if (mAnimatingRotation)
            {
                Rotation = mGoalRotation;
                mAnimatingRotation = false;
            }
        }
    }

    public bool HasAnimation(string animationName)
    {
        if (AnimDef == null)
            return false;

        // The name is mapped to an animation type ID, and the current AnimDef is asked whether it
        // has that ID.
        int animID = FAnim2DDefManager.GetAnimTypeID(animationName);
        return AnimDef.HasAnim(animID);
    }
}
