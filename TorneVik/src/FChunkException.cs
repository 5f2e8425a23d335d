using System;

/// <summary>
/// Thrown when a chunk's tag or size does not match what the reader expects.
/// </summary>
public class FChunkException : Exception
{
	public FChunkException()
	{
	}
}
