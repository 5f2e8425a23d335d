// Stand-in for the LZ4 stream library's LZ4.LZ4Stream: the LZ4 frames are written and read by
// K4os.Compression.LZ4.Streams.
using System.IO;
using K4os.Compression.LZ4.Streams;

namespace LZ4
{
	public class LZ4Stream
	{
		Stream mStream;

		public LZ4Stream(Stream innerStream, LZ4StreamMode mode, LZ4StreamFlags flags, int blockSize)
		{
			bool leaveOpen = (flags & LZ4StreamFlags.IsolateInnerStream) != 0;
			if (mode == LZ4StreamMode.Compress)
				mStream = K4os.Compression.LZ4.Streams.LZ4Stream.Encode(innerStream, new LZ4EncoderSettings { BlockSize = blockSize }, leaveOpen);
			else
				mStream = K4os.Compression.LZ4.Streams.LZ4Stream.Decode(innerStream, new LZ4DecoderSettings(), leaveOpen, false);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			return mStream.Read(buffer, offset, count);
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			mStream.Write(buffer, offset, count);
		}

		/// <summary>
		/// Finishes the frame when compressing; closes the inner stream unless IsolateInnerStream.
		/// </summary>
		public void Close()
		{
			mStream.Dispose();
		}
	}
}
