/// <summary>
/// Host that receives logic chunk notifications and looks chunks up by name or by type.
/// </summary>
public interface IFLogicChunkHost
{
	void OnLogicChunkNotification(FLogicChunk chunk, FPin pin, bool isInitOrLoad);

	FLogicChunk GetLogicChunkByName(string name);

	T GetOneLogicChunk<T>() where T : FLogicChunk;
}
