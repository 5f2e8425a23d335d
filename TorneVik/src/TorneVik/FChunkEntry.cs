/*
 * Pairs a chunk's position with a CRC of its tag, held in public mutable fields.
 */
using LZ4;

namespace TorneVik
{
	public class FChunkEntry
	{
		public long ChunkPosition;
		public uint TagCrc;

		public FChunkEntry(long chunkPosition, uint tagCrc)
		{
			TagCrc = tagCrc;
			ChunkPosition = chunkPosition;
		}
	}
}
