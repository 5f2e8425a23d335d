/*
 * Drives a pair of linked mobs, told apart by the TomFlayed and BruceFlayed tags, that each chase
 * a main unit chosen by a stored index and trade those targets on a repeating timer.
 * FindTargetToAttack reads the index from game state variables kept in player metadata, so every
 * instance of the same side reads the same value. Update counts down the swap timer and holds
 * targeting off for a short pause after each swap, then plays a cue and forces one new think.
 * Update also runs a half-second heal tick through ProcessHealOther, whose strength grows while a
 * damaged partner stays near and decays otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

[SaveVersion(0)]
public class FUnitAITomBruce : FUnitAIMob
{
    const string cGSVNameFixateTargetTom = "FixateTargetTom";
    const string cGSVNameFixateTargetBruce = "FixateTargetBruce";
    const string cGSVNameSwapFixates = "SwapFixates";

    /// <summary>
    /// Shared game state variables that hold a main unit index for each side. Tom defaults to 0 and
    /// Bruce to 1, so the two start on different targets.
    /// </summary>
    FGameStateVariable mGSVFixateTargetTom;
    FGameStateVariable mGSVFixateTargetBruce;

    int mTomTagID;
    int mBruceTagID;

    bool mIsTom;
    bool mIsBruce;

    /// <summary>
    /// mSwapFixates flips as soon as the timer expires, while mLastSwapFixates trails it until the
    /// retarget pause ends. The difference between them triggers the one-off sound and think in
    /// Update.
    /// </summary>
    bool mLastSwapFixates;
    bool mSwapFixates;

    const float cFixateDuration = 15.0f;
    const float cHealTickInterval = 0.5f;
    const float cHealMultiplierPerTick = 1.4f;
    const float cHealAmountDecayMultiplier = 0.9f;
    const float cBaseHealTickFractionOfMaxHealth = 0.005f;
    const float cMaxHealTickFractionOfMaxHealth = 0.05f;
    const float cFixateSwapRetargetTime = 0.8f;

    float mNextFixateSwap = -1.0f;
    float mTimeUntilRetarget = 0.0f;
    /// <summary>
    /// Fraction of the healed unit's maximum hitpoints given per tick. Update and ProcessHealOther
    /// keep it between the base and max constants.
    /// </summary>
    float mCurrentHealTickFractionOfMaxHealth = cBaseHealTickFractionOfMaxHealth;
    float mTimeUntilNextHeal = cHealTickInterval;

    public FUnitAITomBruce () : base()
    {
        mGSVFixateTargetTom = SetupGSV(cGSVNameFixateTargetTom, 0);
        mGSVFixateTargetBruce = SetupGSV(cGSVNameFixateTargetBruce, 1);
        mNextFixateSwap = cFixateDuration;
    }

    /// <summary>
    /// Returns the existing variable when the name is already stored, so the default is written
    /// only the first time and earlier values carry over to later instances.
    /// </summary>
    FGameStateVariable SetupGSV (string name, int defaultValue)
    {
        FGameStateVariable gsv;
        if (!FApp.PlayerMeta.GameStateVariables.ContainsKey(name))
        {
            gsv = new FGameStateVariable();
            gsv.SetValue(defaultValue);
            FApp.PlayerMeta.GameStateVariables[name] = gsv;
        }
        else
        {
            gsv = FApp.PlayerMeta.GameStateVariables[name];
        }
        return gsv;
    }

    public override void Init(FUnit unit)
    {
        base.Init(unit);
        mTomTagID = FSimTagManager.GetTagID("TomFlayed");
        // A unit with neither tag falls into the error branch of FindTargetToAttack and never gets
        // a target.
        mIsTom = Unit.IsTag(mTomTagID);
        mBruceTagID = FSimTagManager.GetTagID("BruceFlayed");
        mIsBruce = Unit.IsTag(mBruceTagID);
    }

    public override FUnit FindTargetToAttack (FUnit avoidUnitsTargetedOnUnit, FUnit forceConsiderUnit)
    {
        // No target is offered during the 0.8 second pause after a swap.
        if (mTimeUntilRetarget > 0)
        {
            return null;
        }

        int fixateTarget;
        if (mIsTom)
        {
            fixateTarget = mGSVFixateTargetTom.Value;
        }
        else if (mIsBruce)
        {
            fixateTarget = mGSVFixateTargetBruce.Value;
        }
        else
        {
            Debug.LogErrorFormat($"somehow got here with Unit {Unit} which is neither Tom nor Bruce");
            return null;
        }

        // The value comes from persistent state, so anything outside 0 and 1 is rejected rather
        // than used as an index.
        if (fixateTarget < 0 || fixateTarget > 1)
        {
            Debug.LogErrorFormat($"fixateTarget was set to {fixateTarget}, GSVs are Tom {mGSVFixateTargetTom} and Bruce {mGSVFixateTargetBruce}");
            return null;
        }

        if (mSwapFixates)
        {
            // Maps 0 to 1 and 1 to 0, so while swapped, Tom's default of 0 points at main unit 1.
            fixateTarget = 1 - fixateTarget;
        }

        if (Unit.World.MainUnits.Count <= fixateTarget)
        {
            Debug.LogErrorFormat($"only {Unit.World.MainUnits.Count} main units while fixateTarget is set to {fixateTarget}?");
            return null;
        }
        return Unit.World.MainUnits[fixateTarget];
    }

    public override void Update(float deltaTime)
    {
        // Counts down only while positive. On expiry it flips the swap flag, rearms for 15
        // seconds, starts the retarget pause and sends the unit to idle.
        if (mNextFixateSwap > 0)
        {
            mNextFixateSwap -= deltaTime;
            if (mNextFixateSwap < 0)
            {
                mSwapFixates = !mSwapFixates;
                mNextFixateSwap = cFixateDuration;
                mTimeUntilRetarget = cFixateSwapRetargetTime;
                Unit.DoIdle();

                Unit.SpawnImpactEffect("TomBruceFixateGleam");
            }
        }

        if (mTimeUntilRetarget > 0)
        {
            mTimeUntilRetarget -= deltaTime;
        }

        // Waits for the pause to end before acting on the swap. Syncing mLastSwapFixates
        // afterwards keeps this from repeating every frame.
        if (mLastSwapFixates != mSwapFixates && mTimeUntilRetarget <= 0)
        {
            Unit.PlaySoundSet("TomBruceFixate", 1.0f, 1.0f, false, true);
            CheckThink();
            mLastSwapFixates = mSwapFixates;
        }

        mTimeUntilNextHeal -= deltaTime;
        if (mTimeUntilNextHeal < 0)
        {
            // Decay comes before the heal. With no damaged partner in range, the fraction sinks by
            // 0.9 per tick toward 0.005. With one, the net change is ×1.26 per tick, e.g. 0.005 →
            // 0.007 → 0.00882, until it is capped at 0.05.
            mCurrentHealTickFractionOfMaxHealth = Mathf.Max(cBaseHealTickFractionOfMaxHealth, mCurrentHealTickFractionOfMaxHealth * cHealAmountDecayMultiplier);
            ProcessHealOther();
            mTimeUntilNextHeal = cHealTickInterval;
        }

        base.Update(deltaTime);
    }

    void ProcessHealOther ()
    {
        // A Tom unit heals Bruce-tagged units, and any other unit, here Bruce, heals Tom-tagged
        // ones.
        int otherTagID = mIsTom ? mBruceTagID : mTomTagID;
        List<FUnit> otherUnitsNearby = FListPool<FUnit>.Get();
        try
        {
            // Only partner-tagged units below full health within radius 3 count. If none are
            // found, the fraction is left as the decay set it.
            Unit.World.GetUnitsInArea(Unit.SimPosition, 3f, otherUnitsNearby, u => u.IsTag(otherTagID) && !u.IsFullHealth, true);
            if (otherUnitsNearby.Count > 0)
            {
                mCurrentHealTickFractionOfMaxHealth = Mathf.Min(cMaxHealTickFractionOfMaxHealth, mCurrentHealTickFractionOfMaxHealth * cHealMultiplierPerTick);

                for (int i = 0; i < otherUnitsNearby.Count; i++)
                {
                    // Each heal is the current fraction times that target's own maximum, e.g.
                    // 0.007 of 1000 hitpoints heals 7.
                    otherUnitsNearby[i].TakeHeal(mCurrentHealTickFractionOfMaxHealth * otherUnitsNearby[i].MaximumHitpoints.Value, true);
                    // Only the Tom side spawns the tether beam and plays its sound.
                    if (mIsTom)
                    {
                        FBeamHelper beam = new FBeamHelper(Unit, otherUnitsNearby, "Prefabs/FX/FX_TomBruceTetherHeal");
                        beam.Lifespan = 0.5f;
                        Unit.World.AddBeamHelper(beam);
                        Unit.PlaySoundSet("TomBruceTetherHeal", 1.0f, 1.0f, false, true);
                    }
                }
            }
        }
        finally
        {
            // Returned to the pool in finally, so an exception in the query or the heals does not
            // keep the list out of the pool.
            FListPool<FUnit>.Release(otherUnitsNearby);
        }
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
