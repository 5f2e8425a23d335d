/*
 * Snapshots one trigger's state, invoke count and last invoke time, stored in a dictionary keyed
 * by trigger name. UpdateFromManager walks a trigger manager and fills or refreshes such a
 * dictionary for either its global or its non-global triggers. The name is not part of the written
 * data: SaveInternal writes the state and, for triggers that are not Complete, the counters.
 * LoadDictionary restores each name from its dictionary key after reading.
 */
using System.Collections.Generic;

[SaveVersion(0)]
public class FFateSaveGameTrigger : FFateSaveGameSection, ISaveRef
{
    #region Fields

    /// <summary>
    /// Name of the trigger.
    /// </summary>
    protected string mName;

    #endregion // Fields

    #region Properties

    public FTrigger.States State { get; protected set; }
    public int InvokeCount { get; protected set; }
    public float LastInvokeTime { get; protected set; }

    #endregion // Properties

    #region Constructors

    public FFateSaveGameTrigger()
    {
    }

    /// <summary>
    /// Only triggers whose IsGlobal equals global are copied, so global and non-global triggers can
    /// fill separate dictionaries. Existing entries are updated in place and new keys are added.
    /// Entries whose trigger is absent from the manager stay as they were.
    /// </summary>
    public static void UpdateFromManager(FTriggerManager manager, Dictionary<string, FFateSaveGameTrigger> destination, bool global = false)
    {
        if (manager == null || destination == null)
        {
            return;
        }

        foreach (KeyValuePair<string, FTrigger> pair in manager.AllTriggers)
        {
            string key = pair.Key;
            FTrigger fTrigger = pair.Value;

            if (fTrigger.IsGlobal != global)
            {
                continue;
            }

            FFateSaveGameTrigger fFateSaveGameTrigger;
            if (!destination.TryGetValue(key, out fFateSaveGameTrigger))
            {
                fFateSaveGameTrigger = new FFateSaveGameTrigger();
                destination.Add(key, fFateSaveGameTrigger);
            }

            fFateSaveGameTrigger.PopulateFrom(fTrigger);
        }
    }

    #endregion // Constructors

    #region ISaveRef

    public void PopulateFrom(FTrigger worldTrigger)
    {
        if (worldTrigger == null)
        {
            return;
        }

        mName = worldTrigger.Name;
        State = worldTrigger.GetPotentialState();
        InvokeCount = worldTrigger.InvokeCount;
        LastInvokeTime = worldTrigger.LastInvokeTime;
    }

    public void SetNameFromLoad(string name)
    {
        mName = name;
    }

    public FFateSaveGameTrigger DeepCopy()
    {
        FFateSaveGameTrigger copy = new FFateSaveGameTrigger();

        copy.mName = mName;
        copy.State = State;
        copy.InvokeCount = InvokeCount;
        copy.LastInvokeTime = LastInvokeTime;

        return copy;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteEnum(State);

        // Complete triggers store only their state. LoadInternal tests the same condition, so the
        // reader consumes exactly what was written.
        if (State != FTrigger.States.Complete)
        {
            writer.Write(InvokeCount);
            writer.Write(LastInvokeTime);
        }
    }

    public void LoadInternal(FSavegameReader reader)
    {
        State = reader.ReadEnum(FTrigger.States.None);

        // For Complete triggers the counters are not in the stream and keep their prior values.
        if (State != FTrigger.States.Complete)
        {
            InvokeCount = reader.ReadInt();
            LastInvokeTime = reader.ReadFloat();
        }
    }

    #endregion // ISaveRef

    #region Utils

    /// <summary>
    /// After reading, each entry gets its dictionary key as its name, because LoadInternal never
    /// reads a name.
    /// </summary>
    static public Dictionary<string, FFateSaveGameTrigger> LoadDictionary(FSavegameReader reader)
    {
        Dictionary<string, FFateSaveGameTrigger> dict = reader.ReadStringRefDict<FFateSaveGameTrigger>();
        foreach (var pair in dict)
        {
            pair.Value.SetNameFromLoad(pair.Key);
        }

        return dict;
    }

    public override void DebugDump(System.Text.StringBuilder builder, int indentLevel)
    {
        switch (State)
        {
            case FTrigger.States.None:      break;
            case FTrigger.States.Inactive:  break;
            case FTrigger.States.Complete:  break;
        }
    }

    #endregion // Utils

}
