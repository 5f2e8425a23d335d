// Stand-in for the 7-Zip LZMA SDK's SevenZip.Compression.LZMA.Encoder: the data is encoded by
// SharpCompress's LzmaStream with its default properties.
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
	public class Encoder
	{
		/// <summary>
		/// The 5 property bytes a Decoder needs before the data.
		/// </summary>
		public void WriteCoderProperties(Stream outStream)
		{
			byte[] properties;
			using (LzmaStream lzma = new LzmaStream(LzmaEncoderProperties.Default, false, new MemoryStream()))
			{
				properties = lzma.Properties;
			}
			outStream.Write(properties, 0, properties.Length);
		}

		/// <summary>
		/// Encodes inStream from its position to its end; sizes and progress are not used.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			using (LzmaStream lzma = new LzmaStream(LzmaEncoderProperties.Default, false, outStream))
			{
				inStream.CopyTo(lzma);
			}
		}
	}
}
