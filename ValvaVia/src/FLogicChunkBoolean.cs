/*
 * Tracks a fixed-size list of boolean flags that incoming signals set or clear by index, and emits
 * outputs only when the all-set or any-set condition changes. InitFromSignalBoolean sizes the list
 * and copies the ordering rule. OnSignal snapshots both conditions, applies the change, optionally
 * enforces ordering, then compares before and after. DeepCopy, RestoreStateFromSave and the save
 * methods carry the flags and the ordering rule across copies and saves.
 */
using System.Collections.Generic;
using System.Text;

[SaveVersion(0)]
public class FLogicChunkBoolean : FLogicChunk
{
    /// <summary>
    /// One entry per flag index; its length is fixed by InitFromSignalBoolean and bounds the
    /// FlagIndex that OnSignal accepts.
    /// </summary>
    public List<bool> Flags { get; protected set; } = new List<bool>();

    public bool ForceOrder { get; protected set; }


    public FLogicChunkBoolean()
    {
    }


    public override void AppendDumpString(StringBuilder sb)
    {
        base.AppendDumpString(sb);
        if (sb != null)
        {
            if (Flags == null)
            {
                sb.AppendFormat(", NULL Flags list!");
                return;
            }
            for (int i = 0; i < Flags.Count; i++)
            {
                sb.AppendFormat(", Flag{0}={1}", i, Flags[i]);
            }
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
    /// Replaces any existing flags with NumFlags entries, all false, so a reinitialised chunk
    /// starts with none set; on null it returns false and leaves the state untouched.
    /// </summary>
    public bool InitFromSignalBoolean(FSignalBoolean sb)
    {
        if (sb == null)
        {
            return false;
        }
        Flags.Clear();
        for (int i = 0; i < sb.NumFlags; i++)
        {
            Flags.Add(false);
        }
        ForceOrder = sb.ForceOrder;
        return true;
    }


    /// <summary>
    /// Folds with AND, so an empty list counts as all set.
    /// </summary>
    protected bool AllFlagsSet()
    {
        bool a = true;
        for (int i = 0; i < Flags.Count; i++)
        {
            a &= Flags[i];
        }
        return a;
    }


    /// <summary>
    /// Folds with OR, so an empty list counts as none set.
    /// </summary>
    protected bool AnyFlagsSet()
    {
        bool a = false;
        for (int i = 0; i < Flags.Count; i++)
        {
            a |= Flags[i];
        }
        return a;
    }


    /// <summary>
    /// True when the set flags form an unbroken run from index 0. Scanning from the end, the first
    /// true arms b, and any false at a lower index then fails: [T,T,F] passes, [T,F,T] fails at
    /// index 1.
    /// </summary>
    protected bool IsInOrder()
    {
        bool b = false;
        for (int i = Flags.Count - 1; i >= 0; i--)
        {
            if (Flags[i])
            {
                b = true;
            }
            else if (b)
            {
                return false;
            }
        }
        return true;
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
        // Out-of-range indices, including any index while the list is empty, are dropped before
        // the snapshot, so no output pin fires.
        if (message.FlagIndex < 0 || message.FlagIndex >= Flags.Count)
        {
            return;
        }
        // Aggregates taken before the change and compared with b3 and b4 below, so outputs fire
        // only on transitions; setting a flag that is already set sends nothing.
        bool b = AllFlagsSet();
        bool b2 = AnyFlagsSet();

        switch (message.ToAddress.Pin)
        {
            case FPin.SetFlag:
                Flags[message.FlagIndex] = true;
                break;
            case FPin.ClearFlag:
                Flags[message.FlagIndex] = false;
                break;
        }

        // An out-of-order set wipes every flag and reports Cleared before the transition checks.
        // With [T,F,F], setting index 2 gives [T,F,T], which is cleared; NotAny then fires because
        // a flag had been set.
        if (ForceOrder && !IsInOrder())
        {
            for (int i = 0; i < Flags.Count; i++)
            {
                Flags[i] = false;
            }
            SendOutgoingSignalsAndNotifyAI(FPin.Cleared, -1);
        }

        bool b3 = AllFlagsSet();
        bool b4 = AnyFlagsSet();

        if (!b && b3)
        {
            SendOutgoingSignalsAndNotifyAI(FPin.All, -1);
        }
        else if (b && !b3)
        {
            SendOutgoingSignalsAndNotifyAI(FPin.NotAll, -1);
        }

        if (!b2 && b4)
        {
            SendOutgoingSignalsAndNotifyAI(FPin.Any, -1);
        }
        else if (b2 && !b4)
        {
            SendOutgoingSignalsAndNotifyAI(FPin.NotAny, -1);
        }
    }


    public override void Update(float deltaTime)
    {
    }


    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkBoolean chk = base.DeepCopy(unitAIForCopy) as FLogicChunkBoolean;
        chk.Flags = new List<bool>(Flags);
        chk.ForceOrder = ForceOrder;
        return chk;
    }


    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkBoolean chkBoolean = baseChunk as FLogicChunkBoolean;
        if (chkBoolean == null)
        {
            return;
        }
        Flags = new List<bool>(chkBoolean.Flags);
        ForceOrder = chkBoolean.ForceOrder;
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        // Field order must match LoadInternal: the flag list first, then ForceOrder.
        writer.WriteNonRefList(Flags, (FSavegameWriter w, bool b) => { w.Write(b); });
        writer.Write(ForceOrder);
    }


    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        Flags = reader.ReadNonRefList((FSavegameReader r) => { return r.ReadBool(); } );
        ForceOrder = reader.ReadBool();
    }
}
