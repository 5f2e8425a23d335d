/// <summary>
/// Holds a unit name and a 2D position, starting as an empty name at FPoint2.zero, with a copy
/// constructor and a binary save/load pair that writes the name and then the position and reads
/// them back in that same order.
/// </summary>
[SaveVersion(0)]
public class FAdditiveUnitStartData : ISaveRef
{
    public string UnitName
    {
        get;
        set;
    }

    public FPoint2 Position
    {
        get;
        set;
    }

    public FAdditiveUnitStartData()
    {
        UnitName = "";
        Position = FPoint2.zero;
    }

    public FAdditiveUnitStartData(FAdditiveUnitStartData other)
    {
        UnitName = other.UnitName;
        Position = other.Position;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(UnitName);
        ((FBinWriter)writer).Write(Position);
    }

    /// <summary>
    /// The reads must follow the order SaveInternal writes in; a new field has to go at the same
    /// spot in both methods.
    /// </summary>
    public void LoadInternal(FSavegameReader reader)
    {
        UnitName = ((FBinReader)reader).ReadNullableString();
        Position = ((FBinReader)reader).ReadFPoint2();
    }
}
