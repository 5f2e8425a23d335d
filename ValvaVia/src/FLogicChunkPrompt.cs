
/*
 * Runs an FPromptBool built from the proto in Init and turns its result into pins. A Start signal
 * goes to TryStart, which takes the initiator from the unit's interactable chunk and asks the
 * prompt whether it can begin. It then either starts the prompt with OnResult as its callback or
 * shows the refusal message. OnResult moves to Complete on success and back to None on failure or
 * cancel, sends Succeeded or Failed (nothing on cancel) and clears the initiator. Update forwards
 * power loss from a sibling powerable chunk to the prompt and ticks it, and only State is saved.
 */
using UnityEngine;
using System.Text;


#region FLogicChunkPrompt.cs

[SaveVersion(0)]
public class FLogicChunkPrompt : FLogicChunk
{
    [SaveEnum]
    public enum eState
    {
        None,
        Prompting,
        Complete,
    }

    /// <summary>
    /// Default state of this chunk.
    /// </summary>
    public const eState cDefaultState = eState.None;

    /// <summary>
    /// Current state of the chunk
    /// </summary>
    public eState State { get; protected set; }

    /// <summary>
    /// Reference to the prompt
    /// </summary>
    public FPromptBool Prompt { get; protected set; }

    /// <summary>
    /// Last seen state of the unit's powerable chunk, which Update compares against to detect a
    /// change.
    /// </summary>
    protected FLogicChunkPowerable.eState mPreviousPower = FLogicChunkPowerable.eState.PoweredOff;
    protected bool mPowerStateChange = false;

    public FLogicChunkPrompt() { }

    public override void AppendDumpString(StringBuilder sb)
    {
        base.AppendDumpString(sb);
        if (sb == null) { return; }
        sb.AppendFormat(", State={0}", State);
    }

    public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
    {
        if (!base.Init(pts, unitAI)) { return false; }

        FProtoLogicChunkPrompt chunk = pts as FProtoLogicChunkPrompt;
        if(chunk != null)
        {
            // The prompt type named in the proto is created through the factory. Any result that
            // is not an FPromptBool, including null, makes Init fail.
            FPrompt prompt = FDerivedTypeFactory<FPrompt>.Create(chunk.Prompt.PromptType, false);
            if(!(prompt is FPromptBool))
            {
                return false;
            }

            Prompt = prompt as FPromptBool;
            Prompt.SetProto(chunk.Prompt);
            Prompt.SetUnit(UnitAI.Unit);
        }
        // Seeding from the current power state keeps Update from treating the first frame as a
        // change. With no prompt or no powerable, the default PoweredOff stays.
        FLogicChunkPowerable powerable = UnitAI.GetOneLogicChunk<FLogicChunkPowerable>();
        if(Prompt != null && powerable != null)
        {
            mPreviousPower = powerable.State;
        }

        return true;
    }

    /// <summary>
    /// Called on init or load and when params have changed.
    /// </summary>
    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);
        if (placement == null) { return; }

        // Placement resets the state to None without notifying the AI or sending signals.
        State = eState.None;
    }

    protected void TryStart()
    {
        // Runs only from None, so a Start while Prompting or Complete is ignored until Reset or a
        // failed or cancelled result.
        if (State == eState.None)
        {
            FLogicChunkInteractable logicInteractable = UnitAI.GetOneLogicChunk<FLogicChunkInteractable>();
            if (logicInteractable != null)
            {
                Prompt.SetInitiator(logicInteractable.Initiator);
            }

            // Check if the prompt can be run before setting the state to Prompting.
            string verbMessage = null;
            if(Prompt.CanStart(out verbMessage))
            {
                State = eState.Prompting;
                Prompt.Start(OnResult);

            }
            else
            {
                // When the prompt cannot start, its message is shown to the initiator, and the
                // initiator is cleared so the next Start sets it afresh.
                FLogicChunk.PresentMessageToUser(Prompt.Initiator, UnitAI.Unit, verbMessage);
                Prompt.SetInitiator(null);
            }
        }
    }

    protected void OnResult(ePromptBoolResult result)
    {
        if(result == ePromptBoolResult.Success)
        {
            State = eState.Complete;
            SendOutgoingSignalsAndNotifyAI(FPin.Succeeded);
        }
        else if(result == ePromptBoolResult.Failure)
        {
            State = eState.None;
            SendOutgoingSignalsAndNotifyAI(FPin.Failed);
        }
        else if(result == ePromptBoolResult.Cancelled)
        {
            // Cancel returns to None without sending any signal.
            State = eState.None;
        }

        Prompt.SetInitiator(null);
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

        if (message.ToAddress.Pin == FPin.Start)
        {
            TryStart();
        }
        // Reset drops to None at once, even while Prompting, without signals and without calling
        // the prompt.
        if (message.ToAddress.Pin == FPin.Reset)
        {
            State = eState.None;
        }
    }

    public override void Update(float deltaTime)
    {
        if(Prompt == null) { return; }

        FLogicChunkPowerable powerable = UnitAI.GetOneLogicChunk<FLogicChunkPowerable>();
        // Example: PoweredOn last frame and PoweredOff now calls OnPowerFailure once. The later
        // return to PoweredOn only updates mPreviousPower.
        if(powerable != null && powerable.State != mPreviousPower)
        {
            mPreviousPower = powerable.State;
            if(powerable.State == FLogicChunkPowerable.eState.PoweredOff)
            {
                Prompt.OnPowerFailure();
            }
        }
        Prompt.Update(deltaTime);
    }

    /// <summary>
    /// Empty override, so animation end tags have no effect on this chunk.
    /// </summary>
    public override void FireEndTag(FAnimation animation, int actionID)
    {
    }

    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkPrompt chunk = base.DeepCopy(unitAIForCopy) as FLogicChunkPrompt;
        if (chunk == null) { return null; }
        return chunk;
    }

    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkPrompt savedChunk = baseChunk as FLogicChunkPrompt;
        if (savedChunk == null) { return; }
        State = savedChunk.State;
    }

    /// Function shared by FUnitAI.Init and RestoreStateFromSaveGame after state is restored
    /// NOTE: It is being called after RestoreStateFromSave is done, not during it.
    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        // Nothing beyond the base is done here, so the AI gets no notification of the restored
        // state.
        base.PostRestoreStateFromSave(savedChunk);
    }



    #region Save version-controlled serialization

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteEnum(State);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        State = reader.ReadEnum<eState>(cDefaultState);
    }

    #endregion
}
#endregion FLogicChunkPrompt.cs
