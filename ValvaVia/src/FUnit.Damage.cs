/*
 * Handles a unit's side of combat: taking and dealing damage, healing, dying, New Game Plus
 * character loss, and keeping its tile footprint, facing and animation in sync. In the damage
 * path, the attacker's DealDamage picks crit values, CalculateDamageModifications scales each
 * FDamageInfo in place, and the target's TakeDamageRaw applies armor, resistance and minimums
 * before subtracting hitpoints and calling DoDeath at zero. TakeDamage wraps a single amount into
 * the same path, with or without an attacker. DoDeath ends in one of three ways: a gib removal, a
 * hand-off to a queued knockback, or a queued death action. Tile occupancy is tracked in
 * mTilesOccupying and the footprint bounds, so RemoveFromTile has to run before AddToTile whenever
 * the position or size changes.
 */
using TorneVik;
using ValvaVia;
using System.Collections.Generic;
using UnityEngine;
using System;
using Rewired;

public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity, ISimTagContainer, ISaveRef
{
    /// <summary>
    /// Refuses units that are not IsAliveAndWell. Otherwise it clears current actions with
    /// DoStop(true) so the animation action starts alone, then returns what AddAction reports.
    /// </summary>
    public bool DoPlayAnimation(string animName, bool loop = true)
    {
        if (!IsAliveAndWell)
        {
            return false;
        }
        DoStop(true);
        FUnitActionPlayAnimation action = new FUnitActionPlayAnimation(this, -1, animName, loop);
        return AddAction(action);
    }

    /// <summary>
    /// The roles are reversed here: unitInstance runs DoLootItem with this unit passed as
    /// droppedBy. A GO is created first when it is missing. Only a null instance returns false.
    /// </summary>
    public bool DoLootUnitInstance(FUnit unitInstance, Vector3 unitPosition)
    {
        if (unitInstance == null)
        {
            return false;
        }
        if (unitInstance.GO == null)
        {
            unitInstance.CreateGO();
        }
        unitInstance.DoLootItem(this, unitPosition);
        return true;
    }

    /// <summary>
    /// Clears current actions and queues a loot action carrying the dropper and the sim position.
    /// The action is returned whether or not AddAction accepted it, because its result is not
    /// checked.
    /// </summary>
    public FUnitActionLootItem DoLootItem(FUnit droppedBy, Vector3 simPosition)
    {
        DoStop(true);
        FUnitActionLootItem action = new FUnitActionLootItem(this, -1, null, droppedBy, simPosition);
        AddAction(action);
        return action;
    }

    public FUnitActionDeath DoDeath(FUnit killingUnit, FAttackInfo attackInfo, FDeathParams deathParams)
    {
        bool diedFromGib = false;
        // Gib deaths are checked only when the proto uses death-params FX. Every buff with a
        // non-empty GibDeath spawns its effect and queues removal, and the loop keeps going after
        // the first match.
        if (mProtoUnit.UseDeathParamsFX)
        {
            foreach (var buff in mBuffInstances)
            {
                if (!String.IsNullOrEmpty(buff.Buff.GibDeath))
                {
                    diedFromGib = true;
                    DoStop(true);
                    SpawnImpactEffect(buff.Buff.GibDeath);
                    QueueForRemoval();
                }
            }
        }
        if (!diedFromGib)
        {
            // A knockback in the action list takes over. The death is passed to
            // DoDeathAfterKnockBack and null is returned, so IsDying, the death handlers, loot and
            // the death action are all skipped on this call.
            foreach (FUnitAction unitAction in mActionList)
            {
                FUnitActionKnockBack knockBack = unitAction as FUnitActionKnockBack;
                if (knockBack != null)
                {
                    knockBack.DoDeathAfterKnockBack(killingUnit, attackInfo, deathParams);
                    return null;
                }
            }
            DoStop(true);
        }
        // Only units that are not their player's ControlUnit are marked dying and reported through
        // Player.UnitDied.
        if (!IsAPlayerControlUnit())
        {
            IsDying = true;
            Player.UnitDied(this);
        }
        // Handlers run on both the gib path and the normal path, before any loot or death action.
        if (mOnDeathHandlers != null)
        {
            foreach (Action<FUnit> handler in mOnDeathHandlers)
            {
                handler(this);
            }
        }
        // Gibs queue no death action, and loot is rolled here only when deathParams allows it. A
        // gib with null deathParams falls through and still queues an FUnitActionDeath.
        if (diedFromGib && deathParams != null)
        {
            if (deathParams.AllowsLoot)
            {
                string deathLootTable = FLootHelper.GetDeathLootTable(this);
                List<FProtoUnit> lootResult = FLootHelper.RollLootTable(CreateContextAsSource(), deathLootTable);
                FLootHelper.ApplyLootTableResultsFromUnit(this, World, lootResult, killingUnit);
            }
            return null;
        }
        FUnitActionDeath action = new FUnitActionDeath(this, -1, killingUnit, attackInfo, deathParams);
        // Remaining hitpoints are rounded up into FlyoffDamage, e.g. 3.2 left gives 4.
        // TakeDamageRaw sets Hitpoints to 0 before calling, so this applies only to other callers.
        if (IsAlive && Hitpoints > 0)
        {
            action.FlyoffDamage = Mathf.CeilToInt(Hitpoints);
        }
        AddAction(action);
        return action;
    }

    /// <summary>
    /// Does nothing without a world GameObject or with a null list. Each call creates a new
    /// "PatrolPath" object under the world and replaces PatrolPath with its FTriggerPath. Waypoints
    /// are added in list order, so an empty list leaves a path with no waypoints.
    /// </summary>
    public void AddPatrolPoints(List<Vector3> patrolPoints)
    {
        if (World == null || World.gameObject == null)
        {
            return;
        }
        if (patrolPoints == null)
        {
            return;
        }
        GameObject newPath = new GameObject("PatrolPath");
        newPath.transform.parent = World.transform;
        PatrolPath = FUtil.GetOrCreateComponent<FTriggerPath>(newPath);
        PatrolPath.ClearWaypoints();
        for (int i = 0; i < patrolPoints.Count; i++)
        {
            PatrolPath.AddSimWaypoint(patrolPoints[i]);
        }
    }

    /// <summary>
    /// True exactly when DoExplode would get past its first check.
    /// </summary>
    public bool CanExplode()
    {
        return (ProtoUnit.ExplosionSpell != null);
    }

    public void DoExplode()
    {
        if (ProtoUnit.ExplosionSpell == null)
        {
            return;
        }
        // Targets are found through a tag query: units within ExplosionRadius, searched from this
        // unit's sim ID and player. If the query fails, neither the FX nor the spell happens.
        FContext context = CreateContextAsSource();
        FTargetTags targetTags = new FTargetTags();
        targetTags.ManualAddKeywordTag(FTargetTags.KeyWords.Units);
        targetTags.ManualAddKeywordTag(FTargetTags.KeyWords.Radius);
        targetTags.ManualAddTag(FTargetTag.TagTypes.Float, (float)ProtoUnit.ExplosionRadius);
        List<FSimID> targets = new List<FSimID>();
        if (!World.GetLogicalSimIDs(context, FRandom.Generic, SimID, Player, this, null, targetTags, targets))
        {
            return;
        }
        // The FX is spawned before the spell is applied. The camera ID is this unit's player.
        if (!String.IsNullOrEmpty(ProtoUnit.ExplosionFX))
        {
            SpawnImpactEffect(ProtoUnit.ExplosionFX);
        }
        FSpellTargetData spellTargetData = new FSpellTargetData();
        spellTargetData.SourceID = SimID;
        spellTargetData.AddTargets(targets);
        spellTargetData.CameraID = PlayerID;
        ProtoUnit.ExplosionSpell.Apply(World, spellTargetData, true);
    }

    /// <summary>
    /// A flyoff is shown only when this unit is not its player's ControlUnit, the attacker is not a
    /// buddy, and this unit has the ShowDamageFlyoff tag. A null attacker passes the buddy check.
    /// </summary>
    protected bool ShouldShowFlyoffDamage(FUnit attackingUnit)
    {
        if (IsAPlayerControlUnit())
        {
            return false;
        }
        if (attackingUnit != null)
        {
            if (attackingUnit.IsBuddy())
            {
                return false;
            }
        }
        if (IsTag(FSimTagManager.ShowDamageFlyoffTagID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same tag test as for damage, but without the control-unit and buddy filters.
    /// </summary>
    protected bool ShouldShowFlyoffHealth()
    {
        if (IsTag(FSimTagManager.ShowDamageFlyoffTagID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A unit at or above maximum returns at once, with no DOT removal and no flyoff. Otherwise the
    /// heal is clamped so amount holds only what was applied, e.g. 90/100 healed by 25 ends at 100
    /// with amount 10.
    /// </summary>
    public void TakeHeal(float amount, bool doFlyoff = true)
    {
        if (Hitpoints >= MaximumHitpoints.Value)
        {
            return;
        }

        float prevHitpoints = Hitpoints;

        Hitpoints += amount;
        if (Hitpoints > MaximumHitpoints.Value)
        {
            Hitpoints = MaximumHitpoints.Value;
            amount = MaximumHitpoints.Value - prevHitpoints;
        }
        // Every heal that gets past the full-health check clears all DOTs, including a zero heal.
        mLastTimeHealed = World.GameTime;
        RemoveAllDOTs();
        if (doFlyoff)
        {
            FlyoffHeal((int)Mathf.CeilToInt(amount));
        }
        // The total, the action callbacks and OnHealthChangeAction update only when hitpoints
        // really changed, so a zero amount still shows a flyoff but fires no listeners.
        if (prevHitpoints != Hitpoints)
        {
            TotalHealingTaken += amount;
            for (int i = 0; i < mActionList.Count; i++)
            {
                mActionList[i].OnHitpointsChange(prevHitpoints, Hitpoints);
            }
            if (OnHealthChangeAction != null)
            {
                OnHealthChangeAction(ID, true);
            }
        }
    }

    /// <summary>
    /// Runs only in New Game Plus. With two or fewer unlocked characters the run ends through
    /// NewGamePlusReallyOver.
    /// </summary>
    public void DoNewGamePlusDeath(FAttackInfo attackInfo)
    {
        if (!FApp.PlayerMeta.IsNewGamePlus)
        {
            return;
        }

        // two or fewer unlocked characters
        // one is selected, so the HUD doesn't show who will be locked
        if (FApp.PlayerMeta.UnlockedPlayerCharacters.Count <= 2)
        {
            NewGamePlusReallyOver();
            return;
        }

        // Otherwise the game-over page is wired to the continue and quit handlers below and shown
        // with the attack's death type, defaulting to Died when attackInfo is null.
        FApp.HUD.PageGameOver.SetContinueFunc(NewGamePlusDeathContinue);
        FApp.HUD.PageGameOver.SetQuitFunc(NewGamePlusDeathQuit);

        FAttackInfo.DeathTypes deathType = FAttackInfo.DeathTypes.Died;
        if (attackInfo != null)
        {
            deathType = attackInfo.DeathType;
        }
        FApp.HUD.PageGameOver.SetData(deathType, false);

        FApp.HUD.PushPage(FApp.HUD.PageGameOver, true, false);
    }

    public void NewGamePlusReallyOver()
    {
        // Replaces the continue callback with the quit handler and shows the no-more-characters
        // text. The page is pushed before New Game Plus is turned off and the current save is
        // reset.
        FApp.HUD.PageGameOver.SetContinueFunc(NewGamePlusDeathContinueReallyOver);
        FApp.HUD.PageGameOver.SetData(FLoc.GetString("GameOver.NewGamePlus.NoMoreCharacters"), FLoc.GetString("GameOver.NewGamePlus.NoMoreCharacters.Details"));
        FApp.HUD.PushPage(FApp.HUD.PageGameOver, true, false);
        FApp.PlayerMeta.SetNewGamePlus(false);
        FFateSaveGameManager.ResetCurrentGame(true);
    }

    protected bool NewGamePlusDeathContinue()
    {
        // Without a current save it returns false and nothing happens. Otherwise it loads the save
        // and restarts, with this unit's proto name recorded in NewGamePlusUnitsDestroyed.
        if (FFateSaveGameManager.HaveCurrentGame)
        {
            
            FPlayerStartParams playerStartParams = new FPlayerStartParams();
            playerStartParams.RestartFromNewGamePlusDeath = true;
            playerStartParams.NewGamePlusUnitsDestroyed.Add(ProtoUnitName);
            FFateSaveGameManager.LoadCurrentGame(-1, true);
            FApp.RestartCurrentGame(playerStartParams);
            return true;
        }
        return false;
    }

    public bool NewGamePlusDeathQuit()
    {
        // Returns false unless a current save, meta and world all exist. If the world cannot save,
        // it returns true without locking or saving anything.
        if (FFateSaveGameManager.HaveCurrentGame && FApp.PlayerMeta != null && FApp.World != null)
        {
            if (FApp.World.CanSaveGame(false))
            {
                List<string> unlocksToIgnore = new List<string>();
                unlocksToIgnore.Add(ProtoUnitName);
                // When this is the solo or coop unit, it is first healed to full with no flyoff,
                // then switched to another character, skipping its own proto. A failed switch
                // returns false before any lock or save.
                if (FApp.World.SoloUnit == this || FApp.World.CoopUnit == this)
                {
                    TakeHeal(MaximumHitpoints.Value, false);
                    if (FApp.PageWorld.HandleCharacterSwitch(this, true, unlocksToIgnore) != FPageWorld.CharacterSwitchReturnCodes.Success)
                    {
                        return false;
                    }
                }
                // Locking happens before saving, so the save records this character as locked.
                FApp.PlayerMeta.LockPlayerCharacter(ProtoUnitName);
                FFateSaveGameManager.SaveCurrentGame(-1);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Continue handler used once no characters remain: quits the application.
    /// </summary>
    protected bool NewGamePlusDeathContinueReallyOver()
    {
        FApp.QuitGame();
        return true;
    }

    public void DoRevive()
    {
        // Heals half of maximum rounded up, e.g. 75 max gives 38, with no flyoff. Through TakeHeal
        // this also clears DOTs, but a unit already at maximum gets no heal.
        TakeHeal(Mathf.Ceil(0.5f * MaximumHitpoints.Value), false);
        mReviveGameTime = World.GameTime;
        if (GO != null)
        {
            GO.SetAlphaRecursive(1.0f);
        }
        DoIdle();
    }

    /// <summary>
    /// This figures out stuff about crits and what damage is done,
    /// and which death params the damage should use.
    /// </summary>
    protected void CalculateDamageModifications(FUnit targetUnit, FAttackInfo attackInfo, List<FDamageInfo> damageInfos, float baseCritChance, float baseCritDamageModifier, out bool crit, out FDeathParams deathParams)
    {
        // Starts false and becomes true if any single entry crits. The value is shared across all
        // entries.
        crit = false;

        // Stab from the back
        if (targetUnit.ProtoUnit.CanBeBackstabbed
            && !Mathf.Approximately(mProtoUnit.AdditionalCritChanceIfBehindTarget, 0.0f))
        {
            // Counts as behind when the target's Forward and the negated GetDirectionToUnit result
            // point apart (dot below 0). The bonus then raises the base crit chance for every
            // entry in this hit.
            Vector3 directionFromTargetToSourceUnit = -GetDirectionToUnit(targetUnit);
            Vector3 targetFacing = targetUnit.Forward;
            float dotProduct = Vector3.Dot(directionFromTargetToSourceUnit, targetFacing);

            if (dotProduct < 0.0f)
            {
                baseCritChance += mProtoUnit.AdditionalCritChanceIfBehindTarget;
            }
        }

        // Difficulty damage reduction
        float difficultyDamageReduction = 1.0f;
        // Difficulty scaling applies only to targets tagged as player characters. A meta value of
        // 75 gives a multiplier of 0.75, and a missing variable leaves it at 1.
        if (targetUnit.IsTag(FSimTagManager.PlayerCharacterTagID))
        {
            // We read the multiplier from meta -- a whole number between 0-100.
            var globalDifficultyMultiplierVariable = FApp.PlayerMeta.GetVariable(FWorld.cDifficultyLevelDamageMultiplier);
            if (globalDifficultyMultiplierVariable != null)
            {
                difficultyDamageReduction = globalDifficultyMultiplierVariable.Value / 100.0f;
            }
        }

        for (int i = 0; i < damageInfos.Count; i++)
        {
            // Entries at or below epsilon are skipped completely. Entries whose damage type is not
            // found keep their amount with no bonus, crit, multiplier or difficulty.
            if (damageInfos[i].Amount <= FUtil.Epsilon)
            {
                continue;
            }
            
            FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(damageInfos[i].DamageTypeID);
            if (damageType != null)
            {
                // Each bonus whose tag the target has multiplies the amount, so several matching
                // bonuses compound.
                for (int j = 0; j < damageType.DamageBonuses.Count; j++)
                {
                    if (targetUnit.IsTag(damageType.DamageBonuses[j].TagID))
                    {
                        damageInfos[i].Amount *= damageType.DamageBonuses[j].Modifier;
                    }
                }

                // Crit
                float critChance = baseCritChance + damageType.CriticalChance;
                // Crit is rolled separately for each entry, using the base chance plus the type's
                // chance. On a crit, the higher of the two modifiers is used, e.g. 1.5 from the
                // attacker and 2.0 from the type gives 2.0.
                if (critChance > 0.0f && FRandom.Generic.RangeFloat(0.0f, 1.0f) < critChance)
                {
                    // Use the higher of the two crit damage modifier values
                    float critDamageModifier = baseCritDamageModifier;
                    if (damageType.CriticalModifier > critDamageModifier)
                    {
                        critDamageModifier = damageType.CriticalModifier;
                    }

                    crit = true;
                    damageInfos[i].Amount *= critDamageModifier;
                }

                // Damage multipliers
                if (ValvaVia.FMeta.GameVariables != null)
                {
                    damageInfos[i].Amount *= ValvaVia.FMeta.GameVariables.GlobalDamageMultiplier;

                    FUnit ownerUnit = GetOwnerIfProjectile(this);
                    if ((ownerUnit != null && ownerUnit.IsBuddy()) || IsBuddy())
                    {
                        if (attackInfo == null || !attackInfo.IgnoreBuddyDamageMultiplier)
                        {
                            damageInfos[i].Amount *= ValvaVia.FMeta.GameVariables.BuddyDamageMultiplier;
                        }
                    }
                }

                // DOT
                if (damageType.HasDOT())
                {
                    // The DOT is extra damage and does not reduce the immediate amount. Ticks are
                    // floor(duration/period), each at least 1: amount 40, percentage 0.5, duration
                    // 3 and period 1 give 3 ticks of about 6.67. It is computed before difficulty
                    // scaling.
                    int numTicks = (int)Mathf.FloorToInt(damageType.DOTDuration / damageType.DOTPeriod);
                    float dotAmt = (damageInfos[i].Amount * damageType.DOTPercentage) / numTicks;
                    if (dotAmt < 1)
                    {
                        dotAmt = 1;
                    }
                    targetUnit.StartDOT(ID, damageType.ID, dotAmt, damageType.DOTPeriod, numTicks);
                }

                // Difficulty
                damageInfos[i].Amount *= difficultyDamageReduction;
            }
        }

        // Death params: the attack's own, otherwise those of the strongest damage type that has some
        deathParams = null;
        if (attackInfo != null && !String.IsNullOrEmpty(attackInfo.DeathParams))
        {
            deathParams = FDeathParamsManager.Get(attackInfo.DeathParams);
        }
        if (deathParams == null)
        {
            // highestAmount rises only when a type yields death params. So with 10 (type with
            // params A) and 30 (type with no DeathParams string), the result is A.
            float highestAmount = -1.0f;
            for (int i = 0; i < damageInfos.Count; i++)
            {
                if (damageInfos[i].Amount <= highestAmount)
                {
                    continue;
                }

                FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(damageInfos[i].DamageTypeID);
                if (damageType != null && !String.IsNullOrEmpty(damageType.DeathParams))
                {
                    deathParams = FDeathParamsManager.Get(damageType.DeathParams);
                    if (deathParams != null)
                    {
                        highestAmount = damageInfos[i].Amount;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes attack, calls CalculateDamageModifications to figure out the actual
    /// DamageInfo data to pass in.  Then calls TakeDamageRaw which handles the rest
    /// of damage logic.
    /// </summary>
    public bool DealDamage(FUnit targetUnit, List<FDamageInfo> damageInfos, FAttackInfo attackInfo)
    {
        // A null target or a null or empty list returns false with no side effects.
        if (targetUnit == null)
        {
            return false;
        }
        if (damageInfos == null)
        {
            return false;
        }
        if (damageInfos.Count == 0)
        {
            return false;
        }

        // Pierce
        bool pierce = false;
        // Any positive Pierce makes TakeDamageRaw skip armor for every entry.
        if (Pierce.Value > 0.0f)
        {
            pierce = true;
        }

        // Crit
        float critChance = CriticalChance.Value;
        float critDamageModifier = CriticalDamageModifier.Value;
        // Overrides can only raise the unit's values. A chance of 0.1 with override 0.25 becomes
        // 0.25, an override of 0.05 leaves 0.1, and a negative override means none.
        if (attackInfo != null)
        {
            if (attackInfo.CriticalChanceOverride >= 0.0f && critChance < attackInfo.CriticalChanceOverride)
            {
                critChance = attackInfo.CriticalChanceOverride;
            }
            if (attackInfo.CriticalDamageModifierOverride >= 0.0f && critDamageModifier < attackInfo.CriticalDamageModifierOverride)
            {
                critDamageModifier = attackInfo.CriticalDamageModifierOverride;
            }
        }

        // Damage Modifiers: this applies bonuses and crits to the damageInfo that gets passed
        // to the next function call, which uses this damage value to determine how much
        // damage the attack deals, not accounting for armor/etc
        bool crit = false;
        FDeathParams deathParams = null;
        // damageInfos is changed in place, so after this call the caller's list holds the modified
        // amounts, and after TakeDamageRaw it holds the amounts actually taken.
        CalculateDamageModifications(targetUnit, attackInfo, damageInfos, critChance, critDamageModifier, out crit, out deathParams);

        bool damageDealt = targetUnit.TakeDamageRaw(this, damageInfos, true, true, pierce, crit, attackInfo, deathParams);
        // The damage link runs only when the target reports that damage was dealt.
        if (damageDealt)
        {
            ApplyDamageLinkFromTarget(targetUnit, damageInfos, pierce, crit, attackInfo, deathParams);
        }
        return damageDealt;
    }

    public bool TakeDamage(FUnit damagingUnit, int damageTypeID, float amount)
    {
        // A null from CreateDamageInfo returns false. The single entry then goes through the
        // attacker's DealDamage when there is one, which brings in its crit stats and multipliers.
        FDamageInfo damageInfo = FDamageInfo.CreateDamageInfo(damageTypeID, amount);
        if (damageInfo == null)
        {
            return false;
        }
        List<FDamageInfo> damageInfos = new List<FDamageInfo>();
        damageInfos.Add(damageInfo);

        if (damagingUnit != null)
        {
            return damagingUnit.DealDamage(this, damageInfos, null);
        }
        else
        {
            // With no attacker, this unit stands as both source and target, with zero base crit
            // chance and a 1.0 modifier. The damage type's own crit chance can still crit, and the
            // damage link is applied from this unit to itself.
            bool crit = false;
            FDeathParams deathParams = null;
            CalculateDamageModifications(this, null, damageInfos, 0.0f, 1.0f, out crit, out deathParams);
            bool damageDealt = TakeDamageRaw(null, damageInfos, true, true, false, crit, null, deathParams);
            if (damageDealt)
            {
                ApplyDamageLinkFromTarget(this, damageInfos, false, crit, null, deathParams);
            }
            return damageDealt;
        }        
    }

    public bool TakeDamageRaw(FUnit damagingUnit, List<FDamageInfo> damageInfos, bool doDeath, bool doDamageAnim, bool pierce, bool crit, FAttackInfo attackInfo, FDeathParams deathParams)
    {
        // Any tracked effect is faded and dropped on every call, even when the unit turns out to
        // be dead or invulnerable.
        if (mTrackedEffect != null)
        {
            mTrackedEffect.BeginFadeLifespan(0.0f, 0.2f);
            mTrackedEffect = null;
        }

        // Whether we allow a controller to be rumbled from this damage event
        bool allowRumble = true;
        if (attackInfo != null)
        {
            allowRumble = attackInfo.AllowRumble;
        }

        float totalAmount = 0.0f;
        for (int i = 0; i < damageInfos.Count; i++)
        {
            totalAmount += damageInfos[i].Amount;
        }

        // Breakable/explodables
        bool broke = false;
        // The break check uses the raw incoming total, before armor or resistance, against current
        // hitpoints, and only for units with AI. A breakable counts as broken only if TryBreak
        // succeeds and a "Broken" animation exists. An explodable counts as broken every time.
        if (AI != null && totalAmount >= Hitpoints)
        {
            FLogicChunkBreakable chunk = AI.GetOneLogicChunk<FLogicChunkBreakable>();
            if (chunk != null)
            {
                broke = chunk.TryBreak();
                if (broke && HasAnimation("Broken"))
                {
                    if (mProtoUnit != null && FCoreUtil.Valid(mProtoUnit.BreakSound))
                    {
                        PlaySoundSet(mProtoUnit.BreakSound);
                    }

                    if (allowRumble)
                    {
                        // Always rumble to drive home the fact this broke.
                        damagingUnit?.Player?.PlayerController?.HackRumbleTest();
                    }
                    
                }
                else
                {
                    broke = false;
                }
            }

            else if (IsTag(FSimTagManager.ExplodableTagID))
            {
                // Explodables: just explode
                if (mProtoUnit != null && FCoreUtil.Valid(mProtoUnit.BreakSound))
                {
                    PlaySoundSet(mProtoUnit.BreakSound);
                }
                broke = true;
            }
        }

        // React animation
        string reactAnimation = "Hit";
        // The react animation is chosen in a fixed order: "Hit", then the attack's own, then any
        // AI override, and "Broken" wins over all of them.
        if (attackInfo != null)
        {
            reactAnimation = attackInfo.ReactAnimation;

            // Spawn any impact effects defined in attackInfo
            if (!String.IsNullOrEmpty(attackInfo.ImpactFX))
            {
                FImpactEffect effect = FImpactEffectManager.GetImpactEffect(attackInfo.ImpactFX);
                if (effect != null)
                {
                    effect.SpawnOnTarget(damagingUnit, this);
                }
            }
        }
        if (AI != null)
        {
            AI.OverrideReactAnim(damagingUnit, ref reactAnimation);
        }
        if (broke)
        {
            reactAnimation = "Broken";
        }

        // Dead units return false here, after the tracked effect, break sound and impact FX above
        // have already run.
        if (!IsAlive)
        {
            return false;
        }

        // Handle block stuff
        FUnitActionBlock blockAction = GetFirstControlAction() as FUnitActionBlock;
        if (blockAction != null)
        {
            blockAction.TakeDamage(damagingUnit);
        }

        // invulnerable?
        FUnit projUnit = GetOwnerIfProjectile(damagingUnit);
        // For a projectile attacker, projUnit is its owner. Invulnerable mob-tagged units show the
        // invulnerable flyoff credited to the owner when there is one.
        if (IsInvulnerable)
        {
            // Invulnerable, don't take damage
            if (IsTag(FSimTagManager.MobTagID))
            {
                DoInvulnerableFlyOff(projUnit == null ? damagingUnit : projUnit);
            }
            return false; 
        }

        FGameUtil.ExecuteAtEndOfFrame(ResetDamageInvulnerableTimer);

        float prevHitpoints = Hitpoints;

        // This is the sum before armor, used only for the FFXOnDamage broadcast at the end.
        float totalDamage = 0.0f;
        for (int i = 0; i < damageInfos.Count; i++)
        {
            totalDamage += damageInfos[i].Amount;
        }

        // The attacker's controller rumbles only when the attacker is its world control unit and
        // nothing broke. The break path above handles its own rumble.
        if (damagingUnit != null)
        {
            AddAttackingUnit(damagingUnit);

            mLastTimeInCombat = World.GameTime;
            mInCombat = true;
            if (allowRumble)
            {
                if (damagingUnit.IsAWorldControlUnit() && damagingUnit.Player.PlayerController != null && !broke)
                {
                    damagingUnit.Player.PlayerController.HackRumbleTest();
                }
            }
        }

        if (mAI != null)
        {
            if (damagingUnit != null)
            {
                mAI.DoTakeDamage(damagingUnit.ID);
            }
            else
            {
                mAI.DoTakeDamage(-1);
            }
        }

        if (mProtoUnit != null && !broke)
        {
            PlaySoundSet(mProtoUnit.DamageTakenSoundSet);
        }

        // any units that can control can be rumbled.
        if (IsAWorldControlUnit() && Player.PlayerController != null)
        {
            Player.PlayerController.HackRumbleTest(HackRumbleType.LOW_FREQUENCY);
        }

        bool isPlayerInstantiatedCharacter = this == FApp.World?.SoloUnit || this == FApp.World?.CoopUnit;

        // Cinematic (can't be damaged during cinematics)
        if (FApp.CinematicManager != null && FApp.CinematicManager.InCinematicMode && isPlayerInstantiatedCharacter)
        {
            return false;
        }

        float totalDamageTaken = 0.0f;
        int validDamageTypeCount = 0;
        bool hasArmorNegatedOneAmount = false;

        for (int i = 0; i < damageInfos.Count; i++)
        {
            float damageAmount = damageInfos[i].Amount;

            if (damageAmount <= 0) continue;

            // Apply armor
            if (damageAmount > 0.0f && Armor.Value > 0.0f && pierce == false)
            {
                // Armor is subtracted flat from each entry unless the hit pierces, e.g. 5 damage
                // against 8 armor is stored as -3. Negated entries skip the rest of the loop and
                // are not counted as valid.
                damageAmount -= Armor.Value;
                if (damageAmount <= 0.0f)
                {
                    hasArmorNegatedOneAmount = true;
                    damageInfos[i].Amount = damageAmount;
                    continue;
                }
            }

            validDamageTypeCount++;

            damageAmount *= DamageTakenBonus.Value;

            // Outside co-op, the coop unit takes 20% with a minimum of 1 and no resistance, e.g.
            // 12 becomes 2.4. Every other unit has resistance applied, e.g. 0.25 turns 20 into 15,
            // then a minimum of 1.
            if (!FApp.IsCoOp && this == World.CoopUnit)
            {
                // Cap Coop Unit damage taken to 20%, with a min of 1
                damageAmount *= 0.2f;
                if (damageAmount < 1.0f)
                {
                    damageAmount = 1.0f;
                }
            }
            else
            {
                float damageResistance = GetDamageResistance(damageInfos[i].DamageTypeID);

                if (damageResistance > 0.0f)
                {
                    damageAmount *= (1.0f - damageResistance);
                }

                // Always take a minimum of 1
                if (damageAmount < 1.0f)
                {
                    damageAmount = 1.0f;
                }
            }

            totalDamageTaken += damageAmount;

            // Update the damageInfo to be the actual damage taken
            damageInfos[i].Amount = damageAmount;
        }

        // When armor negated every entry that mattered, mob-tagged units show the invulnerable
        // flyoff, unless the owner or attacker is a buddy.
        if (totalDamageTaken <= 0 && hasArmorNegatedOneAmount)
        {
            FUnit ownerUnit = projUnit == null ? damagingUnit : projUnit;
            if (ownerUnit != null && IsTag(FSimTagManager.MobTagID) && !ownerUnit.IsBuddy())
            {
                DoInvulnerableFlyOff(ownerUnit);
            }            
        }

        // Don't let the player be hurt if the invuln flag is set
        if (World.PlayerInvulnerable && IsAWorldControlUnit())
        {
            totalDamageTaken = Mathf.Min(totalDamageTaken, Hitpoints - 1);
        }

        Hitpoints -= totalDamageTaken;

        // Hitpoints are clamped to 0 before DoDeath. The rest of this method, including stats,
        // flyoffs and listeners, still runs after the death is queued.
        if (Hitpoints <= 0.0f)
        {
            Hitpoints = 0.0f;
            if (mProtoUnit != null && doDeath)
            {
                DoDeath(damagingUnit, attackInfo, deathParams);
            }
        }

        // Credit goes to the direct attacker, which may be a projectile, not its owner.
        if (damagingUnit != null)
        {
            damagingUnit.TotalDamageDealt += totalDamageTaken;
        }
        TotalDamageTaken += totalDamageTaken;
        mLastTimeDamaged = World.GameTime;

        // Every entry counted as valid holds at least 1, so one flyoff is shown per valid entry,
        // 60 apart and centered. With two entries, the offset -60 puts them at -30 and +30.
        float spacing = 60.0f;
        int numActiveFlyoffs = 0;
        for (int i = 0; i < damageInfos.Count; i++)
        {
            int intDamageAmount = (int)damageInfos[i].Amount;

            if (intDamageAmount > 0)
            {
                // Horizontal position around the unit (center on other flyoffs)
                float flyoffOffsetX = -validDamageTypeCount * spacing / 2;
                float horizontalPosition = numActiveFlyoffs * spacing + spacing / 2;
                horizontalPosition += flyoffOffsetX;         

                // Decides who sees the flyoff: an explicit flyoff unit ID on the attack comes
                // first, then a projectile's owner, otherwise the direct attacker.
                FUnit camUnit = damagingUnit;                // What player sees the flyoff?
                if (attackInfo != null 
                    && attackInfo.FlyoffAttackingUnitID >= 0)
                {
                    camUnit = World.GetUnit(attackInfo.FlyoffAttackingUnitID);
                }
                else if (projUnit != null)                   // Projectiles pass in their owner (for team control)
                {
                    camUnit = projUnit;
                }
                FlyoffDamage(intDamageAmount, damageInfos[i].DamageTypeID, crit, false, 1.0f, camUnit, horizontalPosition, 0.0f);
                numActiveFlyoffs++;
            }
        }

        // Spawn any hit effects defined on this unit
        if (ProtoUnit != null && FCoreUtil.Valid(ProtoUnit.HitFX))
        {
            FImpactEffect effect = FImpactEffectManager.GetImpactEffect(ProtoUnit.HitFX);
            if (effect != null)
            {
                effect.SpawnOnTarget(damagingUnit, this);
            }
        }

        // OnDamageTaken is called only when hitpoints changed, so fully negated hits do not reach
        // the actions' react handling.
        if (prevHitpoints != Hitpoints)
        {
            for (int i = 0; i < mActionList.Count; i++)
            {
                mActionList[i].OnDamageTaken(doDamageAnim, reactAnimation);
                mActionList[i].OnHitpointsChange(prevHitpoints, Hitpoints);
            }
            if (OnHealthChangeAction != null)
            {
                OnHealthChangeAction(ID, true);
            }
        }

        // The broadcast uses the pre-armor total rounded up, not the damage actually taken.
        FFXOnDamage.BroadcastDamage(this, Mathf.CeilToInt(totalDamage));

        World.PageVisWorld?.OnDamageTaken(ID);

        // Returns true even when armor negated everything, as long as the unit was alive, not
        // invulnerable and not protected by a cinematic.
        return true;
    }

    protected void DoInvulnerableFlyOff(FUnit camUnit)
    {
        // Shows the localized invulnerable text at a fixed pixel offset, seen by camUnit.
        Vector2 overrideOffsetPx = new Vector2(90, 40);
        FlyoffText(FlyoffTypes.None, FLoc.GetString("UnitDetail.Invulnerable"), -1, camUnit, overrideOffsetPx);
    }

    protected FUnit GetOwnerIfProjectile(FUnit unit)
    {
        // Returns an owner only for projectile-tagged units whose first control action is a
        // projectile with an owner ID of 0 or more. In every other case it returns null.
        if (unit == null || !unit.IsTag(FSimTagManager.ProjectileTagID))
        {
            return null;
        }

        FUnitActionProjectile projAction = unit.GetFirstControlAction() as FUnitActionProjectile;
        if (projAction != null && projAction.OwnerUnitID >= 0)
        {
            return World.GetUnit(projAction.OwnerUnitID);
        }

        return null;
    }

    /// <summary>
    /// Resets the "damage invulnerable" timer. This should be called by any damage dealer
    /// to make sure the target isn't immediately damaged again... but this reset is
    /// delayed until the end of the frame, giving any multi-damage attacks a chance
    /// to damage properly before the next damage has a chance to invulnerable us.
    /// </summary>
    protected void ResetDamageInvulnerableTimer()
    {
        this.mDamageInvulnerableTimer = mProtoUnit.DamageInvulnerableTime;
    }

    public void DoDodge()
    {
        // Shows the dodge flyoff and lets each queued action react through OnDodge.
        FlyoffText(FlyoffTypes.Dodge, FLoc.GetString("UnitState.Flyoff.Dodge"));
        for (int i = 0; i < mActionList.Count; i++)
        {
            mActionList[i].OnDodge();
        }
    }

    public bool IsOwnedByAControlPlayer()
    {
        return Player.IsControlPlayer;
    }

    public bool IsAWorldControlUnit()
    {
        // Needs both a controlling player and this unit as its ControlUnit. IsAPlayerControlUnit
        // below drops the first requirement.
        if (!Player.IsControlPlayer)
        {
            return false;
        }
        if (Player.ControlUnit == this)
        {
            return true;
        }
        return false;
    }

    public bool IsAPlayerControlUnit()
    {
        if (Player.ControlUnit == this)
        {
            return true;
        }
        return false;
    }

    public bool ShouldTryToDeoverlap
    {
        get
        {
            // A missing proto gives false, and the world control unit never deoverlaps. Any other
            // unit follows its proto's TryToDeoverlap.
            if (ProtoUnit == null)
            {
                return false;
            }
            if (IsAWorldControlUnit())
            {
                return false;
            }
            return ProtoUnit.TryToDeoverlap;
        }
    }

    public void SetRoom(FRoom newRoom)
    {
        // A null room is ignored, and so is a room with the same ID as the current one.
        if (newRoom == null)
        {
            return;
        }

        if (Room != null && newRoom.ID == Room.ID)
        {
            return;
        }

        // Leaving comes first: the unit is removed from the old room, and the player-left event
        // fires if this is the control unit. Then World is taken from the new room, the GO is
        // reparented, and the unit joins the new room.
        if (Room != null)
        {
            Room.RemoveUnit(this);
            if (IsAPlayerControlUnit())
            {
                Room.PlayerLeftRoom(ID);
            }
        }

        Room = newRoom;
        World = newRoom.World;

        if (GO != null)
        {
            GO.transform.parent = newRoom.transform;
        }

        if (Room != null)
        {
            Room.AddUnit(this);
            if (IsAPlayerControlUnit())
            {
                Room.PlayerEnteredRoom(ID);
            }
        }
    }

    protected void SetTilePosition(FPoint2 newPosition, bool force = false)
    {
        // Unchanged positions are skipped unless forced. RemoveFromTile runs before the position
        // changes because it copies mTilePosition into LastTilePosition.
        if (newPosition == mTilePosition && !force)
        {
            return;
        }
        RemoveFromTile();
        mPreviousTilePosition = mTilePosition;
        mTilePosition = newPosition;
        AddToTile();

        // Only axes that changed update their last move direction, e.g. (3,5) to (4,5) sets x to 1
        // and leaves z as it was.
        if (mTilePosition.x != mPreviousTilePosition.x)
        {
            mLastMoveDirectionOnAxis.x = mTilePosition.x > mPreviousTilePosition.x ? 1 : -1;
        }

        if (mTilePosition.z != mPreviousTilePosition.z)
        {
            mLastMoveDirectionOnAxis.z = mTilePosition.z > mPreviousTilePosition.z ? 1 : -1;
        }
    }

    public void RemoveFromTile()
    {
        // Frees every occupied tile and resets the footprint bounds to null, so the next AddToTile
        // builds fresh bounds.
        LastTilePosition = mTilePosition;

        for (int i = 0; i < mTilesOccupying.Count; i++)
        {
            FTile tile = mTilesOccupying[i];
            if (tile != null)
            {
                tile.RemoveUnit(this);
            }
        }

        mTilesOccupying.Clear();
        TileFootprintMin = null;
        TileFootprintMax = null;
        TileFootprintAABB = null;
    }

    /// <summary>
    /// Min and max tile positions - useful for footprint bounding box, or centroid
    /// </summary>
    public FPoint2? TileFootprintMin { get; protected set; } = null;
    public FPoint2? TileFootprintMax { get; protected set; } = null;
    public Rect? TileFootprintAABB { get; protected set; } = null;

    public void AddToTile(FPoint2 position = default(FPoint2))
    {
        // A default argument, including an explicitly passed default value, means the current tile
        // position.
        if (position == default(FPoint2))
        {
            position = mTilePosition;
        }

        // Obstruction size
        int obstructionSizeXNumTiles = Math.Abs(mObstructionSize.x);
        int obstructionSizeXPolarity = mObstructionSize.x < 0 ? -1 : 1;
        int obstructionSizeZNumTiles = Math.Abs(mObstructionSize.z);
        int obstructionSizeZPolarity = mObstructionSize.z < 0 ? -1 : 1;

        // The footprint is |x| by |z| tiles from the position, growing toward lower x and higher z
        // for positive sizes, and the other way for negative ones. Size (2,2) at (10,5) covers
        // (10,5), (10,6), (9,5) and (9,6). A zero size on either axis occupies nothing.
        for (int i = 0; i < obstructionSizeXNumTiles; i++)
        {
            for (int j = 0; j < obstructionSizeZNumTiles; j++)
            {
                FPoint2 tileAdd = new FPoint2(position.x - i * obstructionSizeXPolarity, position.z + j * obstructionSizeZPolarity);
                FTile tile = World.GetTile(tileAdd);
                if (tile != null)
                {
                    tile.AddUnit(this);
                    // Bounds merge with the existing ones and only cover tiles that exist. For the
                    // example above they become Rect(9,5,2,2). Calling this without RemoveFromTile
                    // first only widens them.
                    int minX = TileFootprintMin?.x ?? int.MaxValue;
                    int minZ = TileFootprintMin?.z ?? int.MaxValue;
                    int new_minX = Math.Min(minX, tileAdd.x);
                    int new_minZ = Math.Min(minZ, tileAdd.z);
                    int maxX = TileFootprintMax?.x ?? int.MinValue;
                    int maxZ = TileFootprintMax?.z ?? int.MinValue;
                    int new_maxX = Math.Max(maxX, tileAdd.x);
                    int new_maxZ = Math.Max(maxZ, tileAdd.z);
                    TileFootprintMin = new FPoint2(new_minX, new_minZ);
                    TileFootprintMax = new FPoint2(new_maxX, new_maxZ);
                    TileFootprintAABB = new Rect(new_minX, new_minZ, 1 + (new_maxX - new_minX), 1 + (new_maxZ - new_minZ));
                    if (!mTilesOccupying.Contains(tile))
                    {
                        mTilesOccupying.Add(tile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts the sim position to a visual position
    /// </summary>
    public Vector3 GetAdjustedVisualPosition()
    {
        return FWorld.SimToVis(SimPosition);
    }

    public void SetFacing(FAnim2DEntry.AnimFacing facing, bool force = false)
    {
        // Unchanged facing is skipped unless forced. The main controller and the shadow and
        // search-area animators get the force flag, while extra layers are always set unforced.
        if (mFacing == facing && !force)
        {
            return;
        }
        mFacing = facing;
        if (mAnimController != null)
        {
            mAnimController.SetFacing(mFacing, force);
            SyncTintColor();
        }

        if (mAnimLayers != null)
        {
            foreach (FAnimationController acLayer in mAnimLayers.Values)
            {
                acLayer.SetFacing(mFacing, false);
            }
        }

        if (mShadowAnimator != null)
        {
            mShadowAnimator.SetFacing(mFacing, force);
        }

        if (mSearchAreaAnimator != null)
        {
            mSearchAreaAnimator.SetFacing(mFacing, force);
        }
    }

    public void SetObstructionSize(int x, int z)
    {
        // A zero on an axis keeps the current size. Tiles are re-registered only when an axis
        // really changed, with removal first so the footprint bounds reset.
        bool newLength = false;
        if (x != 0 && x != mObstructionSize.x)
        {
            mObstructionSize.x = x;
            newLength = true;
        }

        if (z != 0 && z != mObstructionSize.z)
        {
            mObstructionSize.z = z;
            newLength = true;
        }

        if (newLength)
        {
            RemoveFromTile();
            AddToTile();
        }
    }

    public void FacePosition(Vector3 position)
    {
        // The direction is measured from SimPosition, with the current Facing also passed to
        // GetFacingFromDir.
        FAnim2DEntry.AnimFacing newDir = GetFacingFromDir(position - SimPosition, Facing);
        SetFacing(newDir);
    }

    public void FacePosition(FPoint2 tile)
    {
        // Tile coordinates are used directly as world x and z at height 0.
        FacePosition(new Vector3(tile.x, 0, tile.z));
    }

    /// <summary>
    /// Orients the unit to face the given direction.
    /// </summary>
    /// <param name="worldDir3D">A vector, in WORLD units (as opposed to VISUAL units).</param>
    public void FaceDirectionNew(Vector3 worldDir3D)
    {
        FAnim2DEntry.AnimFacing facing = GetFacingFromDir(worldDir3D, Facing);
        SetFacing(facing);
    }

    public bool PlayAnim(string animType, int actionID = -1, bool loop = true, int? startFrame = null, bool fireTags = true)
    {
        // The AI may remap the name before lookup, and names with no anim type ID return false.
        if (mAI != null)
        {
            animType = mAI.GetAnimName(animType);
        }
        int animTypeID = FAnim2DDefManager.GetAnimTypeID(animType);
        if (animTypeID < 0)
        {
            return false;
        }
        return PlayAnim(animTypeID, actionID, loop, startFrame, fireTags);
    }

    public bool PlayAnim(int type, int actionID, bool loop = true, int? startFrame = null, bool fireTags = true)
    {
        // Without a controller it returns false. After a play attempt, the screen collider and
        // tint are refreshed whether or not the play succeeded.
        if (mAnimController == null)
        {
            return false;
        }

        bool success = mAnimController.PlayAnim(type, actionID, loop, startFrame, false, fireTags);
        RefreshScreenCollider();
        SyncTintColor();

        return success;
    }

    public bool IsPlayingAnim(string animType)
    {
        // Returns false when there is no controller, no animators, or nothing animating. Only the
        // first animator's current type is compared, using the AI-remapped name.
        if (mAnimController == null || mAnimController.Animators == null || mAnimController.Animators.Length == 0 || !mAnimController.IsAnimating())
        {
            return false;
        }
        if (AI != null)
        {
            animType = AI.GetAnimName(animType);
        }
        int animTypeID = FAnim2DDefManager.GetAnimTypeID(animType);
        if (animTypeID < 0)
        {
            return false;
        }
        return mAnimController.Animators[0].CurrentAnimTypeID == animTypeID;
    }
}
