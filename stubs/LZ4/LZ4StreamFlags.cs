// Stand-in for the LZ4 stream library's LZ4.LZ4StreamFlags.
using System;

namespace LZ4
{
	[Flags]
	public enum LZ4StreamFlags
	{
		// The inner stream stays open when the LZ4 stream is closed
		IsolateInnerStream = 4,
	}
}
