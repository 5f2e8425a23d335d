/// <summary>
/// Saves and loads an object's state through a savegame writer and reader.
/// </summary>
public interface ISaveNonRef
{
	void Save(FSavegameWriter writer);
	void Load (FSavegameReader reader);
}
