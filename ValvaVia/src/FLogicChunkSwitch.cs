/*
 * A wall switch with four states. SetPlacement reads the unit's Switch params to start it On or
 * Off and tells only the AI. An Activate or Deactivate signal moves it into TransOn or TransOff
 * and sends Activating or Deactivating. Update then waits for the TurnOn or TurnOff animation to
 * stop playing before it settles and sends Activated or Deactivated. The camera target for each
 * outgoing signal is the player who started the interaction, or -1 when there is none. Save, copy
 * and restore carry State and both interactable flags, and PostRestoreStateFromSave replays the
 * pin that matches the restored State.
 */
using System;
using System.Text;
using UnityEngine;

// Handles logic for switches 
[SaveVersion(1)]
public class FLogicChunkSwitch : FLogicChunk
{
    /// <summary>
    /// On is 0 and the others follow in declared order; the two Trans states mean an animation is
    /// still playing and Update will complete the change.
    /// </summary>
    [SaveEnum]
    public enum eState
    {
        On = 0,
        Off,
        TransOn, // Busy playing Anim Turning On
        TransOff // Busy playing Anim Turning Off
    };

    public const eState cDefaultState = eState.Off;

    /// <summary>
    /// Starts Off, which is also the fallback ReadEnum uses when loading, so a switch with no
    /// params or an unreadable saved value is Off.
    /// </summary>
    public eState State { get; protected set; } = eState.Off;
    
    /// <summary>
    /// Both flags come from the placement params and are only stored, copied, saved and restored by
    /// this chunk.
    /// </summary>
    public bool TurnOnDisablesInteractable { get; protected set; }
    public bool TurnOffDisablesInteractable { get; protected set; }
    
    /////////////////////////////////////////////////////////////////
    // Public Interface

    // Constructors

    public FLogicChunkSwitch() : base()
    {
    }

    /// <summary>
    /// Each early return leaves State at Off and both flags false, with no AI notification.
    /// </summary>
    public override void SetPlacement(FUnitPlacement placement)
    {
        // Base
        base.SetPlacement(placement);
        if (placement == null)
        {
            return;
        }

        // The params component type is looked up by the name "Switch"; with no registered type the
        // unit simply keeps the defaults.
        Type type = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("Switch");
        if (type == null)
        {
            return;
        }

        // Are there logic chunk parameters available to this unit?
        Component comp = placement.GetComponent(type);
        // The cast yields null both when the component is absent and when it is of another type,
        // and both cases keep the defaults.
        FLogicChunkParamsSwitch paramsSwitch = comp as FLogicChunkParamsSwitch;
        if (paramsSwitch == null)
        {
            return;
        }

        // Grab interactable params from the component on the unit
        TurnOnDisablesInteractable = paramsSwitch.TurnOnDisablesInteractable;
        TurnOffDisablesInteractable = paramsSwitch.TurnOffDisablesInteractable;

        // Derived
        if (paramsSwitch.InitOn)
        {
            // The initial state goes straight to On with no transition, and only the AI is
            // notified, so no outgoing signals fire during setup.
            State = eState.On;
            NotifyAIDuringInitOrLoad(FPin.Activated);
        }
        else
        {
            State = eState.Off;
            NotifyAIDuringInitOrLoad(FPin.Deactivated);
        }
    }

    // Dump to a string for debugging.
    public override void AppendDumpString(StringBuilder sb)
    {
        // Base
        base.AppendDumpString(sb);

        // Derived
        if (sb != null)
        {
            sb.AppendFormat(", State={0}", State);
        }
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

    /// <summary>
    /// The guard makes repeated Activate signals harmless: while On or already TransOn nothing is
    /// resent. From TransOff it reverses direction immediately.
    /// </summary>
    void TryOn()
    {
        if (State != eState.On && State != eState.TransOn)
        {
            State = eState.TransOn;

            // -1 stands for no camera target and is kept when the unit has no interactable chunk
            // or nobody has initiated it.
            int cameraTargetPlayerID = -1;
            FUnitAI unitAI = UnitAI;

            FLogicChunkInteractable chunkInteractable = unitAI.GetOneLogicChunk<FLogicChunkInteractable>();
            if (chunkInteractable != null && chunkInteractable.Initiator != null)
            {
                cameraTargetPlayerID = chunkInteractable.Initiator.PlayerID;
            }

            SendOutgoingSignalsAndNotifyAI(FPin.Activating, cameraTargetPlayerID);
        }
    }

    /// <summary>
    /// Mirror of TryOn: ignored while Off or TransOff, so only the first Deactivate in a run sends
    /// Deactivating.
    /// </summary>
    void TryOff()
    { 
        if (State != eState.Off && State != eState.TransOff)
        {
            State = eState.TransOff;

            int cameraTargetPlayerID = -1;
            FUnitAI unitAI = UnitAI;

            FLogicChunkInteractable chunkInteractable = unitAI.GetOneLogicChunk<FLogicChunkInteractable>();
            if (chunkInteractable != null && chunkInteractable.Initiator != null)
            {
                cameraTargetPlayerID = chunkInteractable.Initiator.PlayerID;
            }

            SendOutgoingSignalsAndNotifyAI(FPin.Deactivating, cameraTargetPlayerID);
        }
    }

    // Called by the owning unit when a message has been received for one of my pins.
    public override void OnSignal(FSignal message)
    {
        // Base
        base.OnSignal(message);

        // Null messages and messages whose target pin is not one of this chunk's input pins are
        // dropped; pins other than Activate and Deactivate fall through with no effect.
        if (message == null)
        {
            return;
        }

        // Destination checks
        if (!message.IsToAddressValid())
        {
            return;
        }

        if (message.ToAddress.Pin == FPin.Activate)
        {
            TryOn();
        }
        else if (message.ToAddress.Pin == FPin.Deactivate)
        {
            TryOff();
        }
    }
 
    // Update
    public override void Update(float deltaTime)
    {
        // Completion is detected only by the animation no longer playing, so if TurnOn is not
        // playing at the next Update the switch becomes On on that very frame.
        if (State == eState.TransOn)
        {
            // Check if the TurnOn anim is done, and let switch know
            if (!UnitAI.Unit.IsPlayingAnim("TurnOn"))
            {
                State = eState.On;

                int cameraTargetPlayerID = -1;
                {
                    FUnitAI unitAI = UnitAI;

                    FLogicChunkInteractable chunkInteractable = unitAI.GetOneLogicChunk<FLogicChunkInteractable>();
                    if (chunkInteractable != null && chunkInteractable.Initiator != null)
                    {
                        if (chunkInteractable != null && chunkInteractable.Initiator != null)
                        { 
                            cameraTargetPlayerID = chunkInteractable.Initiator.PlayerID;
                        }
                    }
                }

                SendOutgoingSignalsAndNotifyAI(FPin.Activated, cameraTargetPlayerID);
            }
        }
        else if (State == eState.TransOff)
        {
            // Check if the TurnOff anim is done, and let switch know
            if (!UnitAI.Unit.IsPlayingAnim("TurnOff"))
            {
                State = eState.Off;

                int cameraTargetPlayerID = -1;
                {
                    FUnitAI unitAI = UnitAI;

                    FLogicChunkInteractable chunkInteractable = unitAI.GetOneLogicChunk<FLogicChunkInteractable>();
                    if (chunkInteractable != null && chunkInteractable.Initiator != null)
                    {
                        cameraTargetPlayerID = chunkInteractable.Initiator.PlayerID;
                    }
                }

                SendOutgoingSignalsAndNotifyAI(FPin.Deactivated, cameraTargetPlayerID);
            }
        }
    }

    /// <summary>
    /// The base copy decides the runtime type; if it is not a switch the copy fails with null
    /// rather than a half-filled chunk.
    /// </summary>
    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkSwitch chunk = base.DeepCopy(unitAIForCopy) as FLogicChunkSwitch;
        if (chunk == null)
        {
            return null;
        }

        chunk.State = State;
        chunk.TurnOnDisablesInteractable = TurnOnDisablesInteractable;
        chunk.TurnOffDisablesInteractable = TurnOffDisablesInteractable;
        return chunk;
    }

    // Used when restoring save state
    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);

        // A saved chunk of another type leaves this switch's fields untouched after the base
        // restore.
        FLogicChunkSwitch chunk = baseChunk as FLogicChunkSwitch;
        if (chunk == null)
        {
            return;
        }

        State = chunk.State;
        TurnOnDisablesInteractable = chunk.TurnOnDisablesInteractable;
        TurnOffDisablesInteractable = chunk.TurnOffDisablesInteractable;
    }

    /// <summary>
    /// Only the AI is told the restored state, so no signals are resent; a restored TransOn or
    /// TransOff is finished later by Update once its animation stops.
    /// </summary>
    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);

        if (savedChunk == null)
        {
            return;
        }

        if (State == eState.TransOn)
        {
            NotifyAIDuringInitOrLoad(FPin.Activating);
        }
        else if (State == eState.On)
        {
            NotifyAIDuringInitOrLoad(FPin.Activated);
        }
        else if (State == eState.TransOff)
        {
            NotifyAIDuringInitOrLoad(FPin.Deactivating);
        }
        else if (State == eState.Off)
        {
            NotifyAIDuringInitOrLoad(FPin.Deactivated);
        }
    }

    // Saving & Loading
    public override void SaveInternal(FSavegameWriter writer)
    {
        // Base
        base.SaveInternal(writer);

        // State
        writer.WriteEnum<eState>(State);
        // These two bools must stay after the enum, matching the read order in LoadInternal.
        writer.Write(TurnOnDisablesInteractable);
        writer.Write(TurnOffDisablesInteractable);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        // The version is read before the base load so older saves can be told apart.
        int version = reader.GetVersion(typeof(FLogicChunkSwitch));

        // Base
        base.LoadInternal(reader);

        // State
        State = reader.ReadEnum<eState>(eState.Off);

        // Version 0 saves hold no interactable flags, so for them both stay false.
        if (version >= 1)
        {
            TurnOnDisablesInteractable = reader.ReadBool();
            TurnOffDisablesInteractable = reader.ReadBool();
        }
    }
}
