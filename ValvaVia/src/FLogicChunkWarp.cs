using System;
using System.Text;
using UnityEngine;

// Handles logic for objects in Red, Green & Beyond that end the game and take you to their warp destination
[SaveVersion(0)]
public class FLogicChunkWarp : FLogicChunk
{
    /// <summary>
    /// Empty until placement params supply a name; it may become null after loading a null string
    /// from a save.
    /// </summary>
    public string DestinationWarpName { get; protected set; } = string.Empty;

    /////////////////////////////////////////////////////////////////
    // Public Interface

    // Constructors
    public FLogicChunkWarp() : base()
    {
    }

    // Initialize the Component
    public override void SetPlacement(FUnitPlacement placement)
    {
        // Base
        base.SetPlacement(placement);
        if (placement == null)
        {
            return;
        }
                
        // If "Warp" is not registered or the placement has no Warp params, the destination stays
        // empty.
        Type type = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("Warp");
        if (type == null)
        {
            return;
        }

        // Are there logic chunk parameters of this type available to this unit?
        Component comp = placement.GetComponent(type);
        FLogicChunkParamsWarp paramsWarp = comp as FLogicChunkParamsWarp;
        if (paramsWarp == null)
        {
            return;
        }

        DestinationWarpName = paramsWarp.DestinationWarpName;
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

        return true;
    }

    // Called by the owning unit when a message has been received for one of my pins.
    public override void OnSignal(FSignal message)
    {
        // Base
        base.OnSignal(message);

        // The address checks lead to no action here; any signal handling comes from the base.
        if (message == null)
        {
            return;
        }

        // Destination checks
        if (!message.IsToAddressValid())
        {
            return;
        }
    }

    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkWarp chunk = base.DeepCopy(unitAIForCopy) as FLogicChunkWarp;
        if (chunk == null)
        {
            return null;
        }

        chunk.DestinationWarpName = DestinationWarpName;
        return chunk;
    }

    // Used when restoring save state
    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        // The destination is not restored from the saved chunk; the live value comes from
        // placement or LoadInternal.
        base.RestoreStateFromSave(baseChunk);
    }

    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);
    }

    // Saving & Loading
    public override void SaveInternal(FSavegameWriter writer)
    {
        // Base
        base.SaveInternal(writer);

        // Name
        writer.WriteNullableString(DestinationWarpName);
    }

    /// <summary>
    /// The version is read but not used yet; version 0 is the only layout written by SaveInternal.
    /// </summary>
    public override void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FLogicChunkWarp));
        
        // Base
        base.LoadInternal(reader);

        // Name
        DestinationWarpName = reader.ReadNullableString();
    }
}
