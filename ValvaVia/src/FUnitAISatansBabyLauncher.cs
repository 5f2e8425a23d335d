/*
 * Lets a player fire a launcher at the first unit tagged "ShadowMonster", which is found on the
 * launcher's first Update. On a normal launcher, an interaction turns it to face the target, or,
 * once it already faces the target, casts LaunchSingleBaby if the launcher is off cooldown and the
 * initiator can pay the energy cost. A launcher tagged "LaunchAllBabies" instead fires an alpha
 * strike through every launcher tagged "SatansBabyLauncher". This needs the AlphaStrikeReady game
 * state variable to be nonzero and all those launchers to face the target, and its button
 * animation switches between "Idle" and "Ready" as that condition changes.
 */
using System.Collections.Generic;
using UnityEngine;
[SaveVersion(0)]
public class FUnitAISatansBabyLauncher : FUnitAIMob
{
    /// <summary>
    /// Spell names looked up on the weapon gear in Init; the alpha-strike name is also the work
    /// name passed to each launcher's DoWork.
    /// </summary>
    public static string cLaunchBabySpellName { get; } = "LaunchSingleBaby";
    public static string cAlphaStrikeSpellName { get; } = "AlphaStrike";
    const string cGSVAlphaStrikeReady = "AlphaStrikeReady";
    #region Logic Chunk References
    protected FLogicChunkInteractable mInteractable;
    #endregion

    #region Cached Components
    /// <summary>
    /// Energy taken from the initiator for each shot, read from the unit's CostEnergy tags in Init.
    /// </summary>
    protected int mEnergyCost;
    #endregion

    public FUnit WeaponGear { get; protected set; }
    public FSpell LaunchBabySpell { get; protected set; }
    protected List<FUnit> mLauncherUnits = new List<FUnit>();
    protected bool mDoesAlphaStrike;
    public FSpell AlphaStrikeSpell { get; protected set; }
    protected FUnit mBossTargetUnit;
    /// <summary>
    /// Starts true and is not saved, so the target and launcher lookups run on the first Update of
    /// each instance.
    /// </summary>
    protected bool mFirstUpdate = true;
    /// <summary>
    /// The button state last shown, so PlayAnim runs only when readiness actually changes.
    /// </summary>
    protected bool mAlphaStrikeButtonReady;

    const string cAnimNameAlphaStrikeOff = "Idle";
    const string cAnimNameAlphaStrikeReady = "Ready";
    public FUnitAISatansBabyLauncher()
    {

    }

    public override void Init(FUnit unit)
    {
        base.Init(unit);

        mInteractable = GetOneLogicChunk<FLogicChunkInteractable>();
        mEnergyCost = GetPrototypeEnergyCost(Unit);
        WeaponGear = unit.EquippedItems[FGearSlot.Slots.Weapon];
        LaunchBabySpell = unit.GetSpell(WeaponGear, cLaunchBabySpellName);
        AlphaStrikeSpell = unit.GetSpell(WeaponGear, cAlphaStrikeSpellName);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if (mFirstUpdate)
        {
            mFirstUpdate = false;
            List<FUnit> results = new List<FUnit>();
            // Takes the first match only. If the world is missing or no unit has the tag, the list
            // stays empty, a warning is logged and the target stays null, which makes every
            // interaction do nothing.
            FApp.World?.GetUnitsByTags(null, null, new FTargetTags("ShadowMonster"), null, false, results, null);
            if (results.Count > 0)
            {
                mBossTargetUnit = results[0];
            }
            else
            {
                Debug.LogWarningFormat("didn't find boss");
            }
            int tagID = FSimTagManager.GetOrCreateTagID("LaunchAllBabies");
            mDoesAlphaStrike = Unit.IsTag(tagID);
            if (mDoesAlphaStrike)
            {
                FApp.World.GetUnitsByTags(null, Unit, new FTargetTags("SatansBabyLauncher"), null, false, mLauncherUnits);
                // set button to the off visual state.
                mAlphaStrikeButtonReady = false;
                Unit.PlayAnim(cAnimNameAlphaStrikeOff, -1, true);
            }
        }

        if (mDoesAlphaStrike)
        {
            // For example, with the variable set to 1 but one launcher turned away, this is false
            // and the button stays on "Idle".
            bool areAlphaStrikeButtonReady = IsAlphaStrikeReady() && AreAllLaunchersFacingTarget(mBossTargetUnit);
            if (areAlphaStrikeButtonReady != mAlphaStrikeButtonReady)
            {
                mAlphaStrikeButtonReady = areAlphaStrikeButtonReady;
                string animName = mAlphaStrikeButtonReady ? cAnimNameAlphaStrikeReady : cAnimNameAlphaStrikeOff;
                Unit.PlayAnim(animName, -1, true);
            }
        }

    }

    public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad)
    {
        if (state == null || !LogicChunks.Contains(state) || !state.HasOutputPin(pin))
        {
            return;
        }

        if (pin == FPin.Interacted)
        {
            #region if `Interacted` pin

            if (!FLogicChunk.IsValidAndEnabled(mInteractable))
            {
                return;
            }
            if (mInteractable.PlayerState != FLogicChunkInteractable.ePlayerState.PlayerInteractable)
            {
                return;
            }

            if (mDoesAlphaStrike)
            {
                LaunchAllBabies(mBossTargetUnit);
            }
            else
            {
                FireAtTarget(mBossTargetUnit);
            }
            #endregion
        }
    }

    /// <summary>
    /// For unit-length vectors, a dot product above 0.8 means the target lies within roughly 37
    /// degrees of the launcher's forward direction. A missing launcher or target counts as not
    /// facing.
    /// </summary>
    static bool IsLauncherFacingTarget(FUnit launcherUnit, FUnit targetUnit)
    {
        if (launcherUnit == null || targetUnit == null)
        {
            return false;
        }
        Vector3 dir = launcherUnit.GetDirectionToUnit(targetUnit);
        Vector3 forward = launcherUnit.Forward;
        const float fourtyFiveDegreeErrorInCosine = 0.8f;
        return Vector3.Dot(dir, forward) > fourtyFiveDegreeErrorInCosine;
    }

    void FireAtTarget(FUnit targetUnit)
    {
        if (targetUnit == null)
        {
            return;
        }

        // check if facing dir
        if (!IsLauncherFacingTarget(Unit, targetUnit))
        {
            Unit.FaceUnit(targetUnit);
            return;
        }
        
        // A launcher on cooldown shows an overheat message and does not charge any energy.
        if (Unit.IsOnCooldown(WeaponGear, LaunchBabySpell))
        {
            Unit.PlaySoundSet("OverheatAfterLaunchingBaby");
            Unit.FlyoffError(FLoc.GetString("Mortar.Overheated"));
            return;
        }

        if (!SpendCost())
        {
            return;
        }

        Unit.DoWork(-1, null, targetUnit, false, true, Unit.EquippedItems[FGearSlot.Slots.Weapon], "LaunchSingleBaby", null);
    }

    /// <summary>
    /// Returns the highest i from 5 down to 0 for which a CostEnergy{i} tag exists and is on the
    /// unit. For example, a unit with CostEnergy2 and CostEnergy4 costs 4, and a unit with neither
    /// costs 0.
    /// </summary>
    int GetPrototypeEnergyCost(FUnit unit)
    {
        for (int i = 5; i >= 0; i--)
        {
            int tagID = FSimTagManager.GetTagID($"CostEnergy{i}");
            if (tagID >= 0 && Unit.IsTag(tagID))
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Charges the interacting unit. For example, with a cost of 3, an initiator with 2 energy gets
    /// an error flyoff showing 3 and nothing is spent, while one with 5 is left with 2. A missing
    /// initiator fails without a message.
    /// </summary>
    bool SpendCost()
    {
        if (mInteractable.Initiator == null)
        {
            return false;
        }
        if (mInteractable.Initiator.Energy < mEnergyCost)
        {
            mInteractable.Initiator.FlyoffError(FLoc.Format("NoPowerUse.Quip.Cost", new object[] { mEnergyCost }));
            return false;
        }

        mInteractable.Initiator.SetEnergy(mInteractable.Initiator.Energy - mEnergyCost);
        return true;
    }

    /// <summary>
    /// A missing variable or a value of 0 both count as not ready.
    /// </summary>
    bool IsAlphaStrikeReady()
    {
        FGameStateVariable gsv = FApp.PlayerMeta.GameStateVariables.ContainsKey(cGSVAlphaStrikeReady) ? FApp.PlayerMeta.GameStateVariables[cGSVAlphaStrikeReady] : null;
        if (gsv == null || gsv.Value == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// An empty launcher list counts as all facing, as long as the target exists.
    /// </summary>
    bool AreAllLaunchersFacingTarget(FUnit targetUnit)
    {
        if (targetUnit == null)
        {
            return false;
        }
        foreach (FUnit launcherUnit in mLauncherUnits)
        {
            if (!IsLauncherFacingTarget(launcherUnit, targetUnit))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks run in this order: readiness, facing, then cost. The game state variable is cleared
    /// only after payment succeeds, so a refused strike keeps it armed.
    /// </summary>
    void LaunchAllBabies(FUnit targetUnit)
    {
        if (!IsAlphaStrikeReady())
        {
            return;
        }

        // check if all dirs are in place
        if (!AreAllLaunchersFacingTarget(targetUnit))
        {
            mInteractable.Initiator?.FlyoffError(FLoc.GetString("Quip.SpiderBattlePhase2.AimMortars"));
            return;
        }

        if (!SpendCost())
        {
            return;
        }

        // reset GSV
        if (FApp.PlayerMeta.GameStateVariables.TryGetValue(cGSVAlphaStrikeReady, out FGameStateVariable gsv))
        {
            gsv.SetValue(0);
        }
        
        foreach (FUnit launcherUnit in mLauncherUnits)
        {
            // Launchers whose AI is of another type are skipped and do not fire.
            FUnitAISatansBabyLauncher launcherAI = launcherUnit.AI as FUnitAISatansBabyLauncher;
            if (launcherAI != null)
            {
                // the launchers might have to wait on cooldown to launch
                // we need to make sure it the cooldown is cleared
                FUnit launcherWeapon = launcherAI.WeaponGear;
                FSpell launcherAlphaStrikeSpell = launcherAI.AlphaStrikeSpell;
                launcherUnit.ClearCooldown(launcherWeapon, launcherAlphaStrikeSpell);
                launcherUnit.DoWork(-1, null, targetUnit, false, true, launcherWeapon, cAlphaStrikeSpellName, null);
            }
        }
    }


    #region save/load
    /// <summary>
    /// Only the interactable reference is saved; the other fields are rebuilt in Init or on the
    /// first Update.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteRef(mInteractable);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        int version = reader.GetVersion(typeof(FUnitAISatansBabyLauncher));

        mInteractable = reader.ReadRef<FLogicChunkInteractable>();
    }
    #endregion
}
