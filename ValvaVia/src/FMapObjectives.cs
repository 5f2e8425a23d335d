/*
 * Tracks map objectives whose progress is the number of units a selector picks out. FMapObjectives
 * loads a title and one FMapObjectiveState per valid child XML element. SetInitialState must run
 * before Update so that each objective records its starting count. Update then recounts the units
 * and rebuilds the progress text only when the count has changed. Both classes save and load their
 * fields in one fixed order through the savegame writer and reader.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[SaveVersion(0)]
public class FMapObjectives : ISaveRef
{
    public string TitleString
    {
        get; protected set;
    }

    public List<FMapObjectiveState> Objectives
    {
        get; protected set;
    }

    public int Count
    {
        get
        {
            return Objectives.Count;
        }
    }

    public FMapObjectives()
    {
        Objectives = new List<FMapObjectiveState>();
    }

    /// <summary>
    /// Non-element children such as comments are ignored, and objectives that fail to load are
    /// dropped. The method always returns true.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        TitleString = root.GetAttrib("Title", "");

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node is XmlElement == true)
            {
                XmlElement childElement = node as XmlElement;
                FMapObjectiveState objective = new FMapObjectiveState();
                if (objective.LoadXml(childElement) == true)
                {
                    Objectives.Add(objective);
                }
            }
        }

        return true;
    }

    public void SetInitialState(FContext context)
    {
        if (Objectives != null)
        {
            foreach (FMapObjectiveState objective in Objectives)
            {
                objective.SetInitialValue(context);
            }
        }
    }

    public void Update(FContext context, float deltaTime)
    {
        foreach (FMapObjectiveState objective in Objectives)
        {
            objective.Update(context, deltaTime);
        }
    }

    #region Saving

    /// <summary>
    /// The write order here must match the read order in LoadInternal.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(TitleString);

        FSaveRef.WriteRefList<FMapObjectiveState>(writer, Objectives);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        TitleString = reader.ReadNullableString();

        Objectives = FSaveRef.ReadRefList<FMapObjectiveState>(reader, null);
    }

    #endregion
}

[SaveVersion(0)]
public class FMapObjectiveState : ISaveRef
{
    /// <summary>
    /// Chooses whether the "full" figure shown in the progress text is the starting count or
    /// EndValue.
    /// </summary>
    [SaveEnum]
    public enum DisplayTargetSource
    {
        Initial, 
        End,
    }

    protected string mProgressLocString;

    public string Title
    {
        get; protected set;
    }

    public string Progress
    {
        get; protected set;
    }

    public string Icon
    {
        get; protected set;
    }

    public DisplayTargetSource TargetSource
    {
        get; protected set;
    }

    public bool Invert
    {
        get; protected set;
    }

    public FUnitSelector UnitSelector
    {
        get; protected set;
    }

    // The value at the start of the map.
    public int InitialValue
    {
        get; protected set;
    }

    // The value at now.
    public int CurrentValue
    {
        get; protected set;
    }

    // The value at completion.
    public int EndValue
    {
        get; protected set;
    }

    /// <summary>
    /// The Title attribute is a localization key that is resolved right away. Progress is kept as a
    /// format key and formatted on each change. Exactly one unit selector must load, otherwise the
    /// objective is rejected. DisplaySource defaults to End.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        Title = FLoc.GetString(root.GetAttrib("Title", ""));
        Icon = root.GetAttrib("Icon", "WhiteSquare.png");
        EndValue = root.GetAttrib("EndValue", 0);
        Invert = root.GetAttrib("Invert", false);
        TargetSource = root.GetAttribEnum<DisplayTargetSource>("DisplaySource", DisplayTargetSource.End);
        mProgressLocString = root.GetAttrib("Progress", "");

        List<FUnitSelector> unitselector = FUnitSelector.LoadXml(root, 1, this);
        if (unitselector.Count != 1)
        {
            return false;
        }
        UnitSelector = unitselector[0];

        return true;
    }

    public void Update(FContext context, float deltaTime)
    {
        if (UpdateCurrentValue(context))
        {
            UpdateProgressString();
        }
    }

    /// <summary>
    /// CurrentValue is set to -1 because a unit count can never be -1, so the next update always
    /// counts as a change and stores the real count. If there is no selector, InitialValue stays
    /// -1.
    /// </summary>
    public void SetInitialValue(FContext context)
    {
        CurrentValue = -1;
        UpdateCurrentValue(context);
        InitialValue = CurrentValue;

        UpdateProgressString();
    }

    public bool UpdateCurrentValue(FContext context)
    {
        if (UnitSelector != null)
        {
            // The pooled list goes back to the pool in the finally block, even if SelectUnits
            // throws.
            List<FSimID> units = FListPool<FSimID>.Get();

            try
            {
                UnitSelector.SelectUnits(context, units);

                int current = units.Count;
                if (current != CurrentValue)
                {
                    CurrentValue = current;
                    return true;
                }
            }
            finally
            {
                FListPool<FSimID>.Release(units);
            }
        }

        return false;
    }

    /// <summary>
    /// With Invert set, progress counts down from the start and TargetSource is ignored: a start of
    /// 10 and a current count of 4 shows 6 of 10. Without it, the current count is shown against
    /// either the start or EndValue.
    /// </summary>
    protected void UpdateProgressString()
    {
        int current;
        int full;
        if (Invert == true)
        {
            current = InitialValue - CurrentValue;
            full = InitialValue;
        }
        else
        {
            current = CurrentValue;
            full = (TargetSource == DisplayTargetSource.Initial) ? InitialValue : EndValue;
        }

        Progress = FLoc.Format(mProgressLocString, current, full);
    }

    #region Saving

    /// <summary>
    /// Title is saved already localized. Every field must be read back in exactly this order.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(Title);
        writer.WriteNullableString(Progress);
        writer.WriteNullableString(Icon);
        writer.WriteEnum<DisplayTargetSource>(TargetSource);
        writer.Write(Invert);
        FSaveRef.WriteRef<FUnitSelector>(writer, UnitSelector);
        writer.Write(InitialValue);
        writer.Write(CurrentValue);
        writer.Write(EndValue);
        writer.WriteNullableString(mProgressLocString);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        Title = reader.ReadNullableString();
        Progress = reader.ReadNullableString();
        Icon = reader.ReadNullableString();
        TargetSource = reader.ReadEnum<DisplayTargetSource>(DisplayTargetSource.Initial);
        Invert = reader.ReadBool();
        UnitSelector = FSaveRef.ReadRef<FUnitSelector>(reader, null);
        InitialValue = reader.ReadInt();
        CurrentValue = reader.ReadInt();
        EndValue = reader.ReadInt();
        mProgressLocString = reader.ReadNullableString();
    }

    #endregion
}
