/*
 * Stores one game-state variable as a name and an integer value copied from an FGameStateVariable.
 * Records sort by name, and they are serialized as a nullable name followed by the value.
 */
using System;
using System.Text;

[SaveVersion(0)]
public class FFateSaveGameGameStateVariable : FFateSaveGameSection, ISaveRef, IComparable<FFateSaveGameGameStateVariable>
{
    // Saving Game State Variable Values (not used for global game state vars, which are in the user meta)

    public string VariableName {  get; protected set; }
    public int VariableValue { get; protected set; }

    public FFateSaveGameGameStateVariable() { }

    // IComparable

    public int CompareTo(FFateSaveGameGameStateVariable other)
    {
        // Ordering is by name only, using string.CompareTo, so two records with equal names
        // compare as equal whatever their values.
        return VariableName.CompareTo(other.VariableName);
    }

    // Collation/Population
    public void PopulateFrom(FGameStateVariable gsv)
    {
        // A null source yields a null name and a value of 0 rather than leaving older data in
        // place.
        if(gsv != null )
        {
            VariableName = gsv.Name;
            VariableValue = gsv.Value;
        }
        else
        {
            VariableName = null;
            VariableValue = 0;
        }
    }

    public FFateSaveGameGameStateVariable DeepCopy()
    {
        FFateSaveGameGameStateVariable result = new FFateSaveGameGameStateVariable();

        result.VariableName = VariableName;
        result.VariableValue = VariableValue;

        return result;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        // Written as a nullable string, so a record populated from null round-trips with a null
        // name.
        writer.WriteNullableString(VariableName);
        writer.Write(VariableValue);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FFateSaveGameGameStateVariable));

        VariableName = reader.ReadNullableString();
        VariableValue = reader.ReadInt();
    }

    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
    }
}
