using System.Text;
using UnityEngine;

// Handles logic for objects in Red, Green & Beyond that self-destruct after an amount of time.
[SaveVersion(0)]
public class FLogicChunkSelfDestruct : FLogicChunk
{    
    /// <summary>
    /// Seconds left before the unit applies its self-destruct spell and is destroyed; it goes
    /// negative by at most one frame's delta before that happens.
    /// </summary>
    public float Countdown { get; protected set; }
    public FUnit Gear { get; protected set; }
    public FSpell Spell { get; protected set; }

    /// <summary>
    /// Set once a target is found, so the move order is issued only once and is not reissued every
    /// frame.
    /// </summary>
    protected bool mFoundMoveTarget = false;

    /////////////////////////////////////////////////////////////////
    // Public Interface

    // Constructors
    public FLogicChunkSelfDestruct()
        : base()
    {
    }

    public override void SetPlacement(FUnitPlacement placement)
    {
        // Base
        base.SetPlacement(placement);
        if (placement == null)
        {
            return;
        }
    }

    // Dump to a string for debugging.
    public override void AppendDumpString(StringBuilder sb)
    {
        // Base
        base.AppendDumpString(sb);
    }    

    // Initialize the chunk
    public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
    {
        // Base
        if (!base.Init(pts, unitAI))
        {
            return false;
        }

        // Get Params
        Countdown = pts.SelfDestructCountdown;

        // get Spell
        Gear = UnitAI.Unit.EquippedItems.GetSlow(FGearSlot.Slots.Weapon);
        // Gear or Spell may come back null; then the countdown still destroys the unit, just
        // without applying the spell.
        Spell = UnitAI.Unit.GetSpell(Gear, "SelfDestruct");

        // if the unit is null, that's a bug.
        if (unitAI != null && unitAI.Unit != null)
        {
            unitAI.Unit.StartSelfDestructFlash(Countdown);
        }

        // Success
        return true;
    }

    // Called by the owning unit when a message has been received for one of my pins.
    public override void OnSignal(FSignal message)
    {
        // Base
        base.OnSignal(message);
    }

    // Update
    public override void Update(float deltaTime)
    {
        // Decremented before the zero check, so a countdown of 0 from data fires on the first
        // update.
        Countdown -= deltaTime;
        
        // Restarts a damage flash whenever none is playing, so the unit keeps flashing for the
        // whole countdown.
        if (!UnitAI.Unit.IsFlashing)
        {
            UnitAI.Unit.StartDamageFlash();
        }  

        // Search for a target to move toward.
        if (!mFoundMoveTarget && UnitAI != null && UnitAI.Unit != null)
        {
            FUnit possibleMoveTarget = UnitAI.FindTargetToAttack(null, null);
            if (possibleMoveTarget != null)
            {
                mFoundMoveTarget = true;

                // Moves toward the target's position at the moment it was found; the target is not
                // tracked afterwards.
                UnitAI.Unit.DoMove(-1, possibleMoveTarget, possibleMoveTarget.SimPosition, 0.0f);
            }
        }
        
        if (Countdown <= 0.0f)
        {
            if (Gear != null && Spell != null)
            {
                FSpellTargetData targetData = new FSpellTargetData();
                targetData.SourceID = UnitAI.Unit.SimID;
                // The spell targets the exploding unit itself, so its effect is centred on the
                // unit's own position.
                targetData.AddTarget(UnitAI.Unit.SimID, UnitAI.Unit.World);
                targetData.CameraID = UnitAI.Unit.PlayerID;

                Spell.Apply(UnitAI.Unit.World, targetData, false);
            }
            
            // Destroy runs whether or not the spell was applied, so a unit without the spell still
            // disappears at zero.
            UnitAI.Unit.Destroy();
        }
    }

    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkSelfDestruct chunk = base.DeepCopy(unitAIForCopy) as FLogicChunkSelfDestruct;
        if (chunk == null)
        {
            return null;
        }       

        // Only the remaining countdown is copied; Gear and Spell come from Init, and the
        // move-target flag starts cleared on the copy.
        chunk.Countdown = Countdown;

        return chunk;
    }


    // Used when restoring save state
    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);

        FLogicChunkSelfDestruct chunk = baseChunk as FLogicChunkSelfDestruct;
        if (chunk == null)
        {
            return;
        }

        Countdown = chunk.Countdown;
    }

    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);

        if (savedChunk == null)
        {
            return;
        }

        // The flash is visual state that is not saved, so it is restarted with the restored
        // remaining time.
        UnitAI.Unit.StartSelfDestructFlash(Countdown);
    }

    // Saving & Loading
    public override void SaveInternal(FSavegameWriter writer)
    {
        // Base
        base.SaveInternal(writer);

        // Countdown
        writer.Write(Countdown);
    }

    /// <summary>
    /// Must read exactly what SaveInternal writes, in the same order: the base data, then one
    /// float.
    /// </summary>
    public override void LoadInternal(FSavegameReader reader)
    {
        // Base
        base.LoadInternal(reader);

        // Countdown
        Countdown = reader.ReadFloat();
    }
}
