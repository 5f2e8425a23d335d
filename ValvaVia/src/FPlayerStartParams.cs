using System.Collections.Generic;

/// <summary>
/// How a world is entered: where the player spawns (zone, entry point or tile) and how the start
/// came about. Kept by the world and saved with it.
/// </summary>
[SaveVersion(0)]
public class FPlayerStartParams : ISaveRef
{
    public LevelStartOrigin Origin { get; set; }

    /// <summary>
    /// Start a new game instead of loading the current save.
    /// </summary>
    public bool ForceNew { get; set; }

    public bool NewGamePlus { get; set; }

    public bool FromContinue { get; set; }

    public bool RestartFromNewGamePlusDeath { get; set; }

    /// <summary>
    /// Proto unit names of the characters lost in a New Game+ death.
    /// </summary>
    public List<string> NewGamePlusUnitsDestroyed { get; set; }

    public string SpawnZone { get; set; }

    public string EntryPoint { get; set; }

    public FPoint2 OverrideSpawnPoint { get; set; }

    public FPlayerStartParams()
    {
        this.Origin = LevelStartOrigin.None;
        this.NewGamePlusUnitsDestroyed = new List<string>();
        this.SpawnZone = "";
        this.EntryPoint = "";
        this.OverrideSpawnPoint = FPoint2.invalid;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteEnum(this.Origin);
        writer.Write(this.ForceNew);
        writer.Write(this.NewGamePlus);
        writer.Write(this.FromContinue);
        writer.Write(this.RestartFromNewGamePlusDeath);
        writer.Write(this.NewGamePlusUnitsDestroyed);
        writer.WriteNullableString(this.SpawnZone);
        writer.WriteNullableString(this.EntryPoint);
        writer.Write(this.OverrideSpawnPoint);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        this.Origin = reader.ReadEnum(LevelStartOrigin.None);
        this.ForceNew = reader.ReadBool();
        this.NewGamePlus = reader.ReadBool();
        this.FromContinue = reader.ReadBool();
        this.RestartFromNewGamePlusDeath = reader.ReadBool();
        this.NewGamePlusUnitsDestroyed = reader.ReadStringList(false);
        this.SpawnZone = reader.ReadNullableString();
        this.EntryPoint = reader.ReadNullableString();
        this.OverrideSpawnPoint = reader.ReadFPoint2();
    }
}
