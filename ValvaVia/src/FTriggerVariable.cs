/// <summary>
/// Represents the data in a script's Trigger that can be changed through scripts.
/// </summary>
[SaveVersion(0)]
public class FTriggerVariable : ISaveRef {
    // Properties.
    //--------------------------------------------------------------------
    public string Name { get; protected set; }

    public float Value { get; protected set; }

    // ISaveRef interface.
    //--------------------------------------------------------------------
    public FTriggerVariable() {}

    // Clone constructor.
    public FTriggerVariable(FTriggerVariable other) {
        // Copies both fields, so later SetValue calls on either object do not affect the other.
        Name = other.Name;
        Value = other.Value;
    }

    /// <summary>
    /// Resets to an empty name and zero value, e.g. before reuse or load.
    /// </summary>
    public void Init() {
        Name = "";
        Value = 0;
    }

    public void SetData(string name, float value) {
        Name = name;
        Value = value;
    }

    public void SetValue(float value) {
        Value = value;
    }

    // The specific save function for this Trigger.
    public void SaveInternal(FSavegameWriter writer) {
        // Fields are written in the same order LoadInternal reads them; reordering either side
        // breaks existing saves.
        writer.Write(Name);
        writer.Write(Value);
    }

    // The specific load function for this Trigger.
    public void LoadInternal(FSavegameReader reader) {
        Name = reader.ReadString();
        Value = reader.ReadFloat();
    }
}
