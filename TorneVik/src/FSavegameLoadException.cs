using System;

/// <summary>
/// Thrown when a savegame cannot be read back.
/// </summary>
public class FSavegameLoadException : Exception
{
	public FSavegameLoadException()
	{
	}

	public FSavegameLoadException(string message) : base(message)
	{
	}
}
