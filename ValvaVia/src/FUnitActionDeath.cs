/*
 * Drives a unit through its death sequence as a state machine advanced by OnUpdate: the first
 * update applies any flyoff damage and the death spell and enters Death, which plays a death
 * animation or breaks up destructibles, then a fade delay and a fade-out timed by mTimer lead to
 * FinishDeath. SetState runs each state's entry effects (events, FX, loot, removal) and may
 * redirect the target state, while OnUpdate counts timers down and picks the next state. Units
 * that are neither player-controlled nor escort units are queued for removal at FinishDeath; the
 * others may go on to a timed Revive. Save and load keep the state and timers in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionDeath : FUnitAction
{
    /// <summary>
    /// The usual path is Death, FadeDelay, FadeOut, FinishDeath, then Revive and FinishRevive for
    /// player-controlled or escort units.
    /// </summary>
    [SaveEnum]
    public enum States
    {
        None,
        Death,
        FadeDelay,
        FadeOut,
        FinishDeath,
        Revive,
        FinishRevive,
    };

    /// <summary>
    /// Both end states count as success, so an ordinary death succeeds at FinishDeath and a revived
    /// unit at FinishRevive; IsFail is always false.
    /// </summary>
    public override bool IsSuccess
    {
        get { return mState == States.FinishDeath || mState == States.FinishRevive; }
    }
    public override bool IsFail
    {
        get { return false; }
    }

    public FDeathParams DeathParams { get { return mDeathParams; } }
    /// <summary>
    /// The first update reads this, and a value above zero makes it call Unit.FlyoffDamage once.
    /// </summary>
    public int FlyoffDamage { get; set; }
    public FAttackInfo AttackInfo { get { return mAttackInfo; } }

    protected States mState = States.None;
    protected FDeathParams mDeathParams = null;
    /// <summary>
    /// This is -1 when no killing unit was given. The unit is looked up again through World.GetUnit
    /// each time it is needed, and the result is either null-checked or passed on as is.
    /// </summary>
    protected int mKillingUnitID = -1;
    /// <summary>
    /// One countdown is shared by FadeDelay, FadeOut and Revive: entry code in SetState loads it,
    /// and OnUpdate subtracts deltaTime.
    /// </summary>
    protected float mTimer = 0;
    protected FAttackInfo mAttackInfo = null;
    protected Vector3 mDeathPosition;

    /// <summary>
    /// Seconds allowed while in Death. OnUpdate decrements it only in that state, and from the
    /// second update on it forces FinishDeath once it drops below zero.
    /// </summary>
    public float WatchDog = 4;

    public FUnitActionDeath() : base()
    {
    }

    public FUnitActionDeath(FUnit unit, int commandID, FUnit killingUnit, FAttackInfo attackInfo, FDeathParams deathParams) : base(unit, commandID)
    {
        // Falls back to the shared default parameters because OnUpdate reads DeathAnim from this
        // field without checking for null.
        mDeathParams = deathParams;
        if (mDeathParams == null)
        {
            mDeathParams = FDeathParamsManager.DefaultParams;
        }
        FlyoffDamage = 0;
        if (killingUnit != null)
        {
            mKillingUnitID = killingUnit.ID;
        }

        mAttackInfo = attackInfo;
        // Position at the moment of death, kept and saved with the action.
        mDeathPosition = unit.SimPosition;
    }

    public override void Dump(string indention, string indent, Action<String> log)
    {
        log(indention + "Death: ID=" + ID + ", State=" + mState);
    }

    public override bool GetIsInterruptible()
    {
        return false;
    }


    /// <summary>
    /// Runs the entry effects of newState, then stores it. Entry code may change newState
    /// (FinishDeath to Revive) or recurse and return early, so mState is written only at the end.
    /// </summary>
    protected void SetState(States newState)
    {
        switch (newState)
        {
            case States.Death:
                Unit.HideUIElements = true;
                Unit.StopFlashing();
                break;

            case States.FadeDelay:
                Unit.World.NotifyEvent(Unit.SimID, "Event.DeathStartFadeDelay", false, false);
                Unit.World.NotifyEvent(Unit.SimID, "Event.DeathOrKO", false, false);

                // Example: with DeathFadeDelay 1.5 and a DeathFadeDelayOverride of 0.5 under
                // death-params FX, the delay is 0.5; a negative override keeps 1.5.
                mTimer = Unit.ProtoUnit.DeathFadeDelay;

                if (Unit.ShouldUseDeathParamsFX() && DeathParams != null)
                {
                    if (DeathParams.DeathFadeDelayOverride >= 0)
                    {
                        mTimer = DeathParams.DeathFadeDelayOverride;
                    }
                    string impactFX = DeathParams.DeathFadeDelayFX;
                    if (!String.IsNullOrEmpty(impactFX))
                    {
                        FImpactEffect effect = FImpactEffectManager.GetImpactEffect(impactFX);
                        if (effect != null)
                        {
                            effect.SpawnOnTarget(null, Unit);
                        }
                    }
                }

                // A zero delay skips FadeDelay entirely. The return stops this outer call from
                // overwriting mState, which is already FadeOut, with FadeDelay.
                if (mTimer < float.Epsilon)
                {
                    SetState(States.FadeOut);
                    return;
                }

                break;

            case States.FadeOut:
                // The countdown and the blink both use DeathFadeTime, so OnUpdate's timer and the
                // visual fade run over the same span; DoDeathFX is handed to BlinkLifespan as its
                // GameObject callback.
                mTimer = Unit.ProtoUnit.DeathFadeTime;
                if (Unit.GO != null)
                {
                    Unit.GO.StopParticleSystemsAndTrailsRecursive(mTimer);
                    Unit.GO.BlinkLifespan(
                        0,
                        Unit.ProtoUnit.DeathFadeTime,
                        0,
                        0.05f, false, null,
                        new Action<GameObject>(this.DoDeathFX));
                }
                break;

            case States.FinishDeath:
                // Loot is rolled before the player check, so every unit that reaches FinishDeath
                // gets a DropLoot attempt; DropLoot guards against repeats.
                DropLoot();
                // Player-controlled and escort units are not removed. New game plus hands the
                // death to the unit, a non-human owner revives after 2 seconds, an active saved
                // game shows the game-over page, and with no saved game the unit also revives
                // after 2 seconds.
                if (Unit.IsAPlayerControlUnit() || Unit.IsTag(FSimTagManager.EscortUnitTagID))
                {
                    bool isNewGamePlus = false;
                    if (FApp.PlayerMeta != null)
                    {
                        isNewGamePlus = FApp.PlayerMeta.IsNewGamePlus;
                    }
                    bool isClone = !Unit.Player.IsHuman;
                    if (isNewGamePlus)
                    {
                        Unit.DoNewGamePlusDeath(mAttackInfo);
                    }
                    else if (isClone)
                    {
                        // Reassigning newState makes the final assignment store Revive instead of
                        // FinishDeath, without running the empty Revive entry code.
                        newState = States.Revive;
                        mTimer = 2.0f;
                    }
                    else if (FFateSaveGameManager.HaveCurrentGame)
                    {
                        bool isFull = false;
                        // The game-over page gets the attack's death type when there is one.
                        // Otherwise escort units pass true as the second argument, and other units
                        // pass isFull, which is false here.
                        if (mAttackInfo != null && mAttackInfo.DeathType != FAttackInfo.DeathTypes.None)
                        {
                            FApp.HUD.PageGameOver.SetData(mAttackInfo.DeathType, isFull);
                        }
                        else if (Unit.IsTag(FSimTagManager.EscortUnitTagID))
                        {
                            FApp.HUD.PageGameOver.SetData(FAttackInfo.DeathTypes.None, true);
                        }
                        else
                        {
                            FApp.HUD.PageGameOver.SetData(FAttackInfo.DeathTypes.None, isFull);
                        }
                        FApp.HUD.PushPage(FApp.HUD.PageGameOver);
                     }
                    else
                    {
                        newState = States.Revive;
                        mTimer = 2.0f;
                    }
                }
                else
                {
                    // Units that are neither player-controlled nor escort units end here, and
                    // IsSuccess turns true at FinishDeath.
                    Unit.QueueForRemoval();
                }
                break;

            case States.Revive:
                break;

            case States.FinishRevive:
                // Only player-controlled or escort units are revived; for any other unit,
                // FinishRevive only records the state.
                if (Unit.IsAPlayerControlUnit() || Unit.IsTag(FSimTagManager.EscortUnitTagID))
                {
                    Unit.DoRevive();
                }
                break;
        }

        mState = newState;
    }


    /// <summary>
    /// Called from the Death branch of OnUpdate after the death animation starts, and does nothing
    /// unless the unit uses death-params FX. A tint of exactly white counts as no tint; any other
    /// tint is added channel by channel through AddSet.
    /// </summary>
    protected void DoDeathStartFX(GameObject obj)
    {
        if (!Unit.ShouldUseDeathParamsFX() || DeathParams == null)
        {
            return;
        }

        if (DeathParams.DeathTintColor != Color.white)
        {
            Unit.TintColorRed.AddSet(DeathParams.DeathTintColor.r);
            Unit.TintColorGreen.AddSet(DeathParams.DeathTintColor.g);
            Unit.TintColorBlue.AddSet(DeathParams.DeathTintColor.b);
        }

        string impactFX = DeathParams.DeathStartFX;
        if (!String.IsNullOrEmpty(impactFX))
        {
            FImpactEffect effect = FImpactEffectManager.GetImpactEffect(impactFX);
            if (effect != null)
            {
                effect.SpawnOnTarget(null, Unit);
            }
        }
    }

    /// <summary>
    /// Picks the final death effect: the params' OverrideDeathFX wins when death-params FX are in
    /// use and it is non-empty, otherwise the prototype's DeathFX is used. An empty name or an
    /// unknown effect spawns nothing.
    /// </summary>
    protected void DoDeathFX(GameObject obj)
    {
        string impactFX;
        if (Unit.ShouldUseDeathParamsFX() && DeathParams != null && !String.IsNullOrEmpty(DeathParams.OverrideDeathFX))
        {
            impactFX = DeathParams.OverrideDeathFX;
        }
        else
        {
            impactFX = Unit.ProtoUnit.DeathFX;
        }
        if (!String.IsNullOrEmpty(impactFX))
        {
            FImpactEffect effect = FImpactEffectManager.GetImpactEffect(impactFX);
            if (effect != null)
            {
                effect.SpawnOnTarget(null, Unit);
            }
        }
    }


    public override void OnUpdate(float deltaTime)
    {
        // Captured before the first-update block clears IsFirstUpdate, so the Death branch below
        // can tell whether this is the same call that entered Death.
        bool wasFirstUpdate = IsFirstUpdate;
        if (IsFirstUpdate)
        {
            if (FlyoffDamage > 0)
            {
                FUnit killerUnit = Unit.World.GetUnit(mKillingUnitID);
                if (killerUnit != null)
                {
                    FUnit deathEffectSource = null;
                    // When the killer is a projectile, the flyoff is credited to the projectile's
                    // owner if its control action is a projectile action with a non-negative owner
                    // ID. Otherwise, or when the owner lookup finds nothing, it is credited to the
                    // killer itself.
                    if (killerUnit.IsTag(FSimTagManager.ProjectileTagID))
                    {
                        FUnitActionProjectile projectile = killerUnit.GetFirstControlAction() as FUnitActionProjectile;
                        if (projectile != null && projectile.OwnerUnitID >= 0)
                        {
                            deathEffectSource = Unit.World.GetUnit(projectile.OwnerUnitID);
                        }
                    }
                    Unit.FlyoffDamage(FlyoffDamage, -1, false, false, 1f, deathEffectSource == null ? killerUnit : deathEffectSource);
                }
            }
            SetState(States.Death);

            // The death spell targets the killer when that unit still exists; it is applied even
            // with no target, with the dying unit as source.
            if (Unit.ProtoUnit.DeathSpell != null)
            {
                FSpellTargetData deathTargetData = new FSpellTargetData();
                deathTargetData.SourceID = Unit.SimID;
                FUnit killingUnit = Unit.World.GetUnit(mKillingUnitID);
                if (killingUnit != null)
                {
                    deathTargetData.AddTarget(killingUnit.SimID, Unit.World);
                }
                deathTargetData.CameraID = Unit.PlayerID;
                Unit.ProtoUnit.DeathSpell.Apply(Unit.World, deathTargetData);
            }

            IsFirstUpdate = false;
        }
        switch (mState)
        {
            case States.Death:
                {
                    WatchDog -= deltaTime;
                    // This runs before the destruction and animation steps, and those steps can
                    // still move the state on in this same call.
                    if (!wasFirstUpdate && WatchDog < 0)
                    {
                        SetState(States.FinishDeath);
                    }

                    List<Rigidbody> bodies = new List<Rigidbody>();
                    bool didDestruction = false;
                    if (Unit.GO != null)
                    {
                        // A unit whose GameObject breaks into destructible pieces skips the
                        // animation and fades and goes straight to FinishDeath.
                        didDestruction = FDestructibleHelpers.DestructDestructibles(Unit.GO, bodies);
                    }
                    if (didDestruction)
                    {
                        SetState(States.FinishDeath);
                        break;
                    }

                    // Fallback order is the params' DeathAnim, then Death, then DeathThrow. If
                    // none is found, no animation plays but the state still advances.
                    string deathAnim = mDeathParams.DeathAnim;
                    if (!Unit.HasAnimation(deathAnim))
                    {
                        if (Unit.HasAnimation("Death"))
                        {
                            deathAnim = "Death";
                        }
                        else if (Unit.HasAnimation("DeathThrow"))
                        {
                            deathAnim = "DeathThrow";
                        }
                        else
                        {
                            deathAnim = "";
                        }
                    }
                    if (!string.IsNullOrEmpty(deathAnim))
                    {
                        Unit.PlayAnim(deathAnim, ID);
                    }

                    DoDeathStartFX(Unit.GO);

                    // Without destruction, Death ends within this one call. FadeDelay may in turn
                    // jump straight to FadeOut when the delay is zero.
                    SetState(States.FadeDelay);
                }
                break;

            case States.FadeDelay:
                mTimer -= deltaTime;
                if (mTimer <= 0)
                {
                    SetState(States.FadeOut);
                }
                break;

            case States.FadeOut:
                mTimer -= deltaTime;
                if (mTimer <= 0)
                {
                    SetState(States.FinishDeath);
                }
                break;

            // Player-controlled or escort units still at FinishDeath (the new game plus or
            // game-over branches) move to Revive here. Revive has no entry code, so its countdown
            // uses whatever mTimer holds.
            case States.FinishDeath:
                if (Unit.IsAPlayerControlUnit() || Unit.IsTag(FSimTagManager.EscortUnitTagID))
                {
                    SetState(States.Revive);
                }
                break;

            case States.Revive:
                mTimer -= deltaTime;
                if (mTimer <= 0)
                {
                    SetState(States.FinishRevive);
                }
                break;
        }
    }

    public override bool HandleLoopTag()
    {
        return HandleEndTag();
    }

    /// <summary>
    /// End and loop tags matter only while still in Death, where they push the state to FadeDelay;
    /// the tag is always reported as handled.
    /// </summary>
    public override bool HandleEndTag()
    {
        if (mState == States.Death)
        {
            SetState(States.FadeDelay);
        }
        return true;
    }


    /// <summary>
    /// LoadInternal must read these fields in the same order and with the same types.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteEnum(mState);
        FSaveRef.WriteRef(writer, mDeathParams);
        writer.Write(mTimer);
        writer.Write(mKillingUnitID);
        writer.Write(FlyoffDamage);
        writer.Write(WatchDog);
        FSaveRef.WriteRef(writer, mAttackInfo);
        writer.Write(mDeathPosition);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        mState = reader.ReadEnum<States>(States.None);
        mDeathParams = FSaveRef.ReadRef<FDeathParams>(reader, null);
        mTimer = reader.ReadFloat();
        mKillingUnitID = reader.ReadInt();
        FlyoffDamage = reader.ReadInt();
        WatchDog = reader.ReadFloat();
        mAttackInfo = FSaveRef.ReadRef<FAttackInfo>(reader, null);
        mDeathPosition = reader.ReadVector3();
    }

    /// <summary>
    /// Skips when the params forbid loot or the unit was already looted. Otherwise it rolls the
    /// unit's death loot table with the unit as context and applies the results, crediting the
    /// killing unit found by ID; setting Looted makes later calls return early.
    /// </summary>
    public void DropLoot()
    {
        if (mDeathParams == null || !mDeathParams.AllowsLoot)
        {
            return;
        }

        if (Unit.Looted)
        {
            return;
        }

        string lootTable = FLootHelper.GetDeathLootTable(Unit);
        FUnit killingUnit = Unit.World.GetUnit(mKillingUnitID);
        List<FProtoUnit> lootResults = FLootHelper.RollLootTable(Unit.CreateContextAsSource(), lootTable);
        FLootHelper.ApplyLootTableResultsFromUnit(Unit, Unit.World, lootResults, killingUnit);
        Unit.Looted = true;
    }
}
