/// <summary>
/// Names a point and stores its position, which starts as FPoint2.invalid rather than zero, and
/// writes and reads the name and then the position so that save and load stay in step.
/// </summary>
[SaveVersion(0)]
public class FPointData : ISaveRef
{
    public string Name
    {
        get;
        set;
    }

    public FPoint2 Position
    {
        get;
        set;
    }

    public FPointData()
    {
        Name = "";
        Position = FPoint2.invalid;
    }

    public FPointData(FPointData other)
    {
        Name = other.Name;
        Position = other.Position;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(Name);
        ((FBinWriter)writer).Write(Position);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        Name = ((FBinReader)reader).ReadNullableString();
        Position = ((FBinReader)reader).ReadFPoint2();
    }
}
