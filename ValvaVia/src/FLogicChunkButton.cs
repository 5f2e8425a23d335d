/*
 * Models a two-state button that Press and Release signals toggle, with an optional timer that
 * releases it after a delay. SetPlacement seeds the initial state and the auto-reset settings from
 * the placement's button parameters component. Update advances the timer while pressed, and
 * OnSignal tags each output with the player ID of whoever last used the unit's interactable chunk.
 * Loading reads the auto-reset fields only when the stored class version is high enough.
 */
using UnityEngine;
using System.Text;

[SaveVersion(1)]
public class FLogicChunkButton : FLogicChunk
{
    /// <summary>
    /// Saves at or above this version carry AutoReset, AutoResetDelay and CurrentAutoResetDelay; it
    /// equals the class SaveVersion.
    /// </summary>
    protected const int cVersionAddedAutoReset = 1;

    [SaveEnum]
    public enum eState
    {
        Pressed,
        Released,
    }

    public const eState cDefaultState = eState.Released;

    public eState State { get; protected set; } = eState.Released;

    public bool AutoReset { get; protected set; }

    protected const float cDefaultAutoResetDelay = 1f;

    public float AutoResetDelay { get; protected set; } = cDefaultAutoResetDelay;

    /// <summary>
    /// Seconds accumulated while pressed; reset to zero on every release.
    /// </summary>
    public float CurrentAutoResetDelay { get; protected set; }



    public FLogicChunkButton()
    {
    }


    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);

        if (placement == null)
        {
            return;
        }

        // The parameters type is looked up through the factory under the name Button. If nothing
        // is registered, or the placement lacks that component, state and settings keep their
        // current values.
        System.Type logicParamsButton = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("Button");
        if (logicParamsButton == null)
        {
            return;
        }

        FLogicChunkParamsButton params_button = placement.GetComponent(logicParamsButton) as FLogicChunkParamsButton;
        if (params_button == null)
        {
            return;
        }

        // Notifies the AI of the initial state without sending outgoing signals.
        if (params_button.InitPressed)
        {
            State = eState.Pressed;
            NotifyAIDuringInitOrLoad(FPin.Pressed);
        }
        else
        {
            State = eState.Released;
            NotifyAIDuringInitOrLoad(FPin.Released);
        }
        AutoReset = params_button.AutoReset;
        AutoResetDelay = params_button.AutoResetDelay;
    }


    public override void AppendDumpString(StringBuilder sb)
    {
        base.AppendDumpString(sb);
        if (sb != null)
        {
            sb.AppendFormat(", State={0}", State);
        }
    }


    public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
    {
        if (!base.Init(pts, unitAI))
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Example: with AutoResetDelay 1 and frames of 0.4 seconds, the timer reads 0.4, 0.8, then
    /// 1.2, so the button releases on the third frame. The timer goes back to 0 and the 0.2 excess
    /// is dropped.
    /// </summary>
    public override void Update(float deltaTime)
    {
        if (AutoReset)
        {
            if (State == eState.Pressed)
            {
                CurrentAutoResetDelay += deltaTime;
                if (CurrentAutoResetDelay >= AutoResetDelay)
                {
                    CurrentAutoResetDelay = 0f;
                    State = eState.Released;
                    SendOutgoingSignalsAndNotifyAI(FPin.Released);
                }
            }
        }
    }


    public override void OnSignal(FSignal message)
    {
        base.OnSignal(message);
        if (message == null)
        {
            return;
        }
        if (!message.IsToAddressValid())
        {
            return;
        }
        // Press acts only when the button is released, so repeated presses send nothing. Release
        // below has no such check and sends Released even when the button is already released.
        if (message.ToAddress.Pin == FPin.Press && State == eState.Released)
        {
            // -1 means no known player. It is used when the unit has no interactable chunk or
            // nobody has interacted with it yet.
            int playerID = -1;
            FLogicChunkInteractable interact_chunk = UnitAI.GetOneLogicChunk<FLogicChunkInteractable>();
            if (interact_chunk != null && interact_chunk.Initiator != null)
            {
                playerID = interact_chunk.Initiator.PlayerID;
            }
            State = eState.Pressed;
            SendOutgoingSignalsAndNotifyAI(FPin.Pressed, playerID);
        }
        else if (message.ToAddress.Pin == FPin.Release)
        {
            int playerID = -1;
            FLogicChunkInteractable interact_chunk = UnitAI.GetOneLogicChunk<FLogicChunkInteractable>();
            if (interact_chunk != null && interact_chunk.Initiator != null)
            {
                playerID = interact_chunk.Initiator.PlayerID;
            }
            // Clears the timer so a later press starts a fresh auto-reset countdown.
            CurrentAutoResetDelay = 0f;
            State = eState.Released;
            SendOutgoingSignalsAndNotifyAI(FPin.Released, playerID);
        }
    }


    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkButton chk = base.DeepCopy(unitAIForCopy) as FLogicChunkButton;
        if (chk == null)
        {
            return null;
        }
        chk.State = State;
        return chk;
    }


    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkButton chkButton = baseChunk as FLogicChunkButton;
        if (chkButton == null)
        {
            return;
        }
        State = chkButton.State;
    }


    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);
        if (State == eState.Pressed)
        {
            NotifyAIDuringInitOrLoad(FPin.Pressed);
        }
        else if (State == eState.Released)
        {
            NotifyAIDuringInitOrLoad(FPin.Released);
        }
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(State);
        writer.Write(AutoReset);
        writer.Write(AutoResetDelay);
        writer.Write(CurrentAutoResetDelay);
    }


    public override void LoadInternal(FSavegameReader reader)
    {
        // Version recorded for this class in the save. Saves below 1 have no auto-reset fields, so
        // these keep their initialised values: off, a 1 second delay and zero elapsed.
        int readerVersion = reader.GetVersion(typeof(FLogicChunkButton));

        base.LoadInternal(reader);
        State = reader.ReadEnum(eState.Released);

        if (readerVersion >= cVersionAddedAutoReset)
        {
            AutoReset = reader.ReadBool();
            AutoResetDelay = reader.ReadFloat();
            CurrentAutoResetDelay = reader.ReadFloat();
        }
    }
}
