/*
 * Models a one-way switch from unbroken to broken. Placement starts it unbroken, and a Break
 * signal or a direct TryBreak call moves it to broken once. The current state is reported to the
 * AI on placement and again after a restore.
 */
using UnityEngine;
using System.Text;

[SaveVersion(0)]
public class FLogicChunkBreakable : FLogicChunk
{
    [SaveEnum]
    public enum eState
    {
        Unbroken,
        Broken,
    }


    public const eState cDefaultState = eState.Unbroken;

    public eState State { get; protected set; }


    public FLogicChunkBreakable()
    {
    }


    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);

        if (placement == null)
        {
            return;
        }

        // Placement resets the state whatever it was before, and informs the AI without sending
        // outgoing signals.
        State = eState.Unbroken;
        NotifyAIDuringInitOrLoad(FPin.Unbroken);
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
    /// Succeeds only while unbroken. Once broken, later calls return false and send nothing, so
    /// Broken is emitted once per break.
    /// </summary>
    public bool TryBreak()
    {
        if (State == eState.Unbroken)
        {
            State = eState.Broken;
            SendOutgoingSignalsAndNotifyAI(FPin.Broken);
            return true;
        }
        return false;
    }


    public override void OnSignal(FSignal message)
    {
        base.OnSignal(message);
        if (message == null)
        {
            return;
        }
        // All other pins are ignored, and a repeated Break does nothing because TryBreak refuses
        // it.
        if (message.ToAddress.Pin == FPin.Break)
        {
            TryBreak();
        }
    }


    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkBreakable chk = base.DeepCopy(unitAIForCopy) as FLogicChunkBreakable;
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
        FLogicChunkBreakable chkBreakable = baseChunk as FLogicChunkBreakable;
        if (chkBreakable == null)
        {
            return;
        }
        State = chkBreakable.State;
    }


    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);
        if (savedChunk == null)
        {
            return;
        }
        // Re-announces the restored state to the AI so its view matches the loaded chunk, without
        // sending outgoing signals.
        if (State == eState.Unbroken)
        {
            NotifyAIDuringInitOrLoad(FPin.Unbroken);
        }
        else if (State == eState.Broken)
        {
            NotifyAIDuringInitOrLoad(FPin.Broken);
        }
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(State);
    }


    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        // Unbroken is passed to ReadEnum as the default value.
        State = reader.ReadEnum(eState.Unbroken);
    }
}
