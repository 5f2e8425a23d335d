/// <summary>
/// Describes a world to add at a position, with a spawn-requirement string, and sends all three
/// fields through the savegame writer and reader in one fixed order.
/// </summary>
[SaveVersion(0)]
public class FAdditiveWorldStartData : ISaveRef
{
    public string WorldName
    {
        get;
        set;
    }
    
    public string SpawnRequire
    {
        get;
        set;
    }

    public FPoint2 Position
    {
        get;
        set;
    }

    public FAdditiveWorldStartData()
    {
        WorldName = "";
        SpawnRequire = "";
        Position = FPoint2.zero;
    }

    /// <summary>
    /// Copies the three fields one by one.
    /// </summary>
    public FAdditiveWorldStartData(FAdditiveWorldStartData other)
    {
        WorldName = other.WorldName;
        SpawnRequire = other.SpawnRequire;
        Position = other.Position;
    }
    
    public bool CheckSpawnRequirements()
    {
        if (!FCoreUtil.Valid(SpawnRequire))
        {
            return true;
        }

        return true;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(WorldName);
        writer.WriteNullableString(SpawnRequire);
        ((FBinWriter)writer).Write(Position);
    }

    /// <summary>
    /// Reads WorldName, SpawnRequire and Position in the order SaveInternal writes them. Nothing
    /// here checks the stored version, so adding a field to both methods would make saves written
    /// before the change be read out of step.
    /// </summary>
    public void LoadInternal(FSavegameReader reader)
    {
        WorldName = ((FBinReader)reader).ReadNullableString();
        SpawnRequire = ((FBinReader)reader).ReadNullableString();
        Position = ((FBinReader)reader).ReadFPoint2();
    }
}
