/// <summary>
/// Thrown when a savegame's file version is below the lowest one the reader accepts.
/// </summary>
public class FSavegameLoadVersionUnsupportedException : FSavegameLoadException
{
	public FSavegameLoadVersionUnsupportedException(string message) : base(message)
	{
	}
}
