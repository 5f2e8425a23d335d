/// <summary>
/// Save and load pair, named Internal, working through savegame writer and reader.
/// </summary>
public interface ISaveRef
{
	void SaveInternal(FSavegameWriter writer);
	void LoadInternal(FSavegameReader reader);
}
