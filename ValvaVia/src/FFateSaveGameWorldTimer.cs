/*
 * Holds a saveable snapshot of one world timer. PopulateFrom copies the eight fields from a live
 * FWorldTimer, and ToWorldTimer builds a new FWorldTimer from them. SaveInternal and LoadInternal
 * write and read the same eight values in the same order. Stopped is the only property with a
 * public setter, so other code can change it on a snapshot directly.
 */
using System.Text;
using UnityEngine;

[SaveVersion(0)]
public class FFateSaveGameWorldTimer : FFateSaveGameSection, ISaveRef
{
    public string Name
    {
        get;
        protected set;
    } = "";
    public float StartTime
    {
        get;
        protected set;
    }
    public float StartValue
    {
        get;
        protected set;
    }
    public float Timer
    {
        get;
        protected set;
    }
    public bool CountDown
    {
        get;
        protected set;
    }
    public bool Stopped
    {
        get;
        set;
    }
    public bool ShowPanel
    {
        get;
        protected set;
    }
    public string PanelTitle
    {
        get;
        protected set;
    }

    public FFateSaveGameWorldTimer()
    {
    }

    public void PopulateFrom(FWorldTimer worldTimer)
    {
        // A null timer leaves every property at its current value.
        if (worldTimer == null)
        {
            return;
        }

        Name = worldTimer.Name;
        StartTime = worldTimer.StartTime;
        StartValue = worldTimer.StartValue;
        Timer = worldTimer.Timer;
        CountDown = worldTimer.CountDown;
        Stopped = worldTimer.Stopped;
        ShowPanel = worldTimer.ShowPanel;
        PanelTitle = worldTimer.PanelTitle;
    }

    public FWorldTimer ToWorldTimer()
    {
        // The constructor's argument order differs from the property order: Timer and Stopped are
        // passed last, after PanelTitle.
        return new FWorldTimer(Name, StartTime, StartValue, CountDown, ShowPanel, PanelTitle, Timer, Stopped);
    }

    public FFateSaveGameWorldTimer DeepCopy()
    {
        // Every property is a string, float or bool, so copying each value is enough to make the
        // copy independent.
        return new FFateSaveGameWorldTimer()
        {
            Name = this.Name,
            StartTime = this.StartTime,
            StartValue = this.StartValue,
            Timer = this.Timer,
            CountDown = this.CountDown,
            Stopped = this.Stopped,
            ShowPanel = this.ShowPanel,
            PanelTitle = this.PanelTitle
        };
    }

    #region Save/Load

    /// <summary>
    /// The stream has no field tags, so this sequence of name, three floats, three bools and title
    /// must stay identical to the one LoadInternal reads. The type is at save version 0.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(Name);
        writer.Write(StartTime);
        writer.Write(StartValue);
        writer.Write(Timer);
        writer.Write(CountDown);
        writer.Write(Stopped);
        writer.Write(ShowPanel);
        writer.WriteNullableString(PanelTitle);
    }

    /// <summary>
    /// No version is checked here, so every stored timer is read with the single layout
    /// SaveInternal writes.
    /// </summary>
    public void LoadInternal(FSavegameReader reader)
    {
        Name = reader.ReadNullableString();
        StartTime = reader.ReadFloat();
        StartValue = reader.ReadFloat();
        Timer = reader.ReadFloat();
        CountDown = reader.ReadBool();
        Stopped = reader.ReadBool();
        ShowPanel = reader.ReadBool();
        PanelTitle = reader.ReadNullableString();
    }

    #endregion Save/Load

    // Debugging methods
    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
    }
}
