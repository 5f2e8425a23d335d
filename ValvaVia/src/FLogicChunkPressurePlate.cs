/*
 * Models a floor plate that reacts to units with mass standing on its tile. Each Update it scans
 * the unit's tile, presses when mass is present and releases when it is gone, unless OneWay keeps
 * it pressed. In co-op it tags the press with the player whose unit was found. Press, Release and
 * Close signals drive the same private Try methods, but only when the matching pin is in
 * InputPins, and Update also presses or releases only when those pins are listed. Closed stops
 * both paths: Update returns at once and TryPress and TryRelease ignore it, so only placement or
 * loading set another state.
 */
using System;


using UnityEngine;
using System.Text;
using System.Linq;

#region FLogicChunkPressurePlate

#region FLogicChunk.cs

/// <summary>
/// Handles "pressed"/"released" state changes and sends "pressed", "released", and "close" response signals.
/// </summary>
[SaveVersion(0)]
public class FLogicChunkPressurePlate : FLogicChunk
{
    [SaveEnum]
    public enum eState
    {
        Pressed,
        Released,
        Closed
    }

    /// <summary>
    /// Default state of this chunk.
    /// </summary>
    public const eState cDefaultState = eState.Released;

    /// <summary>
    /// Current state of the chunk
    /// </summary>
    public eState State { get; protected set; } = cDefaultState;

    /// <summary>
    /// If true, it won't go to the released state when there's no unit on it anymore.
    /// </summary>
    public bool OneWay { get; protected set; }

    public FLogicChunkPressurePlate() { }

    /// <summary>
    /// Called on init or load and when params have changed.
    /// </summary>
    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);
        if (placement == null) { return; }

        // Get the params.
        System.Type paramsType = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("PressurePlate", false);
        if (paramsType == null) { return; }
        FLogicChunkParamsPressurePlate parameters = placement.GetComponent(paramsType) as FLogicChunkParamsPressurePlate;
        if (parameters == null) { return; }

		OneWay = parameters.OneWay;

        // Placement always resets the plate to Released, whatever state it held before, and only
        // notifies the AI, sending no outgoing signals.
        State = eState.Released;
        NotifyAIDuringInitOrLoad(FPin.Released);
    }

    public override void AppendDumpString(StringBuilder sb)
    {
        base.AppendDumpString(sb);
        if (sb == null) { return; }
        sb.AppendFormat(", State={0}", State);
    }

    public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
    {
        if (!base.Init(pts, unitAI)) { return false; }
        return true;
    }

    /// <summary>
    /// causedByPlayerID defaults to -1 and is passed with the Pressed signal. Only Update supplies
    /// a player.
    /// </summary>
    private void TryPress(int causedByPlayerID = -1)
    {
        if (State == eState.Released)
        {
            State = eState.Pressed;
            SendOutgoingSignalsAndNotifyAI(FPin.Pressed, causedByPlayerID);
        }
    }

    private void TryRelease(int causedByPlayerID = -1)
    {
        if (State == eState.Pressed)
        {
            State = eState.Released;
            SendOutgoingSignalsAndNotifyAI(FPin.Released, causedByPlayerID);
        }
    }

    /// <summary>
    /// Unlike press and release, closing works from either Pressed or Released. A second Close
    /// sends nothing.
    /// </summary>
    private void TryClose(int causedByPlayerID = -1)
    {
        if (State != eState.Closed)
        {
            State = eState.Closed;
            SendOutgoingSignalsAndNotifyAI(FPin.Closed, causedByPlayerID);
        }
    }

    /// <summary>
    /// Place custom logic for corresponding receiving inputPins
    /// </summary>
    public override void OnSignal(FSignal message)
    {
        base.OnSignal(message);

        // Verify message.
        if (message == null) { return; }
        if (!message.IsToAddressValid()) { return; }

        // A signal to a pin the chunk does not list is ignored, so a plate can accept only some of
        // these inputs.
        if ((message.ToAddress.Pin == FPin.Press) && InputPins.Contains(FPin.Press))
        {
            TryPress();
        }
        else if ((message.ToAddress.Pin == FPin.Release) && InputPins.Contains(FPin.Release))
        {
            TryRelease();
        }
        else if ((message.ToAddress.Pin == FPin.Close) && InputPins.Contains(FPin.Close))
        {
            TryClose();
        }
    }

    public override void Update(float deltaTime)
    {
        // A closed plate stops watching its tile.
        if (State == FLogicChunkPressurePlate.eState.Closed) { return; }
        FUnit unit = UnitAI.Unit;
        if (unit == null) { return; }
        FWorld world = unit.World;
        if (world == null) { return; }
        FTile tile = world.GetTile(unit.TilePosition);
        if (tile == null) { return; }

        bool p1Touching = false;
        bool p2Touching = false;
        bool massTouching = false;
        // Units without a proto or without mass are skipped, and the loop stops at the first unit
        // with mass, so the player flags describe only that unit.
        for (int i = 0; i < tile.Units.Count; i++)
        {
            FUnit testUnit = tile.Units[i];
            if (testUnit == null || testUnit.ProtoUnit == null) continue;
            if (!testUnit.ProtoUnit.HasMass) { continue; }
            massTouching = true;
            // Only PlayerID 1 and 3 set a touching flag. A unit owned by any other ID counts as
            // mass but credits no player.
            if (testUnit.PlayerID == 1)
            {
                p1Touching = true;
            }
            if (testUnit.PlayerID == 3)
            {
                p2Touching = true;
            }
            break;
        }
        
        if(massTouching)
        {
            if (InputPins.Contains(FPin.Press))
            {
                if (State != eState.Pressed)
                {
                    // Example: in co-op, when the found unit is owned by player 3, p2Touching is
                    // true and p1Touching is false, so the press is credited to 3. Outside co-op
                    // the value stays -1.
                    int causedByPlayerID = -1;
                    if ((FApp.IsCoOp == true) && (p1Touching == true) && (p2Touching == false))
                    {
                        causedByPlayerID = 1;
                    }
                    else if ((FApp.IsCoOp == true) && (p1Touching == false) && (p2Touching == true))
                    {
                        causedByPlayerID = 3;
                    }
                    TryPress(causedByPlayerID);
                }
            }
        }
        else
        {
            // With OneWay set, the plate stays Pressed after nothing with mass remains on it.
            if (!OneWay)
            {
                if (InputPins.Contains(FPin.Release))
                {
                    // TryRelease also refuses any state but Pressed, so a plate that is Closed or
                    // already Released sends nothing.
                    if (State != eState.Released)
                    {
                        int causedByPlayerID = -1;
                        TryRelease(causedByPlayerID);
                    }
                }
            }            
        }
    }

    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        // Only State is carried onto the copy made by the base class.
        FLogicChunkPressurePlate chunk = base.DeepCopy(unitAIForCopy) as FLogicChunkPressurePlate;
        if (chunk == null) { return null; }
        chunk.State = State;
        return chunk;
    }

    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkPressurePlate savedChunk = baseChunk as FLogicChunkPressurePlate;
        if (savedChunk == null) { return; }
        State = savedChunk.State;
    }

    /// Function shared by FUnitAI.Init and RestoreStateFromSaveGame after state is restored
    /// NOTE: It is being called after RestoreStateFromSave is done, not during it.
    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);
        // Each restored state maps to its own pin, so the AI learns the state without any outgoing
        // signal.
        if (savedChunk == null) { return; }

        // Notify the AI of the state the object was in before saving the game
        switch (State)
        {
            case FLogicChunkPressurePlate.eState.Pressed:
                NotifyAIDuringInitOrLoad(FPin.Pressed);
                break;
            case FLogicChunkPressurePlate.eState.Released:
                NotifyAIDuringInitOrLoad(FPin.Released);
                break;
            case FLogicChunkPressurePlate.eState.Closed:
                NotifyAIDuringInitOrLoad(FPin.Closed);
                break;
        }
    }



    #region Save version-controlled serialization

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        // OneWay is not written here, because it comes from the placement params.
        writer.WriteEnum(State);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        State = reader.ReadEnum<eState>(cDefaultState);
    }

    #endregion
}
#endregion FLogicChunk.cs

#endregion FLogicChunkPressurePlate
