// Stand-in for the 7-Zip LZMA SDK's SevenZip.Compression.LZMA.Decoder: the data is decoded by
// SharpCompress's LZMA Decoder.
using System.IO;

namespace SevenZip.Compression.LZMA
{
	public class Decoder
	{
		SharpCompress.Compressors.LZMA.Decoder mDecoder = new SharpCompress.Compressors.LZMA.Decoder();

		public void SetDecoderProperties(byte[] properties)
		{
			mDecoder.SetDecoderProperties(properties);
		}

		/// <summary>
		/// Decodes outSize bytes from inStream into outStream; progress is not used.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			mDecoder.Code(inStream, outStream, inSize, outSize, null);
		}
	}
}
