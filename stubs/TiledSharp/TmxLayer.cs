// Stand-in for TiledSharp's TmxLayer and TmxLayerTile: a tile layer with one tile per cell, row
// by row from the top left. The cell data is read in Tiled's encodings: csv, base64 (raw, zlib or
// gzip compressed, little-endian 32-bit ids) or plain <tile gid=".."/> elements, whole or in
// <chunk>s. The top three bits of an id are the flip flags; the rest is the global tile id.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace TiledSharp
{
	public class TmxLayerTile
	{
		const uint cFlippedHorizontally = 0x80000000;
		const uint cFlippedVertically = 0x40000000;
		const uint cFlippedDiagonally = 0x20000000;

		public int Gid { get; }
		public int X { get; }
		public int Y { get; }

		public TmxLayerTile(uint id, int x, int y)
		{
			X = x;
			Y = y;
			Gid = (int)(id & ~(cFlippedHorizontally | cFlippedVertically | cFlippedDiagonally));
		}
	}

	public class TmxLayer : ITmxElement
	{
		public string Name { get; }
		public PropertyDict Properties { get; }
		public Collection<TmxLayerTile> Tiles { get; } = new Collection<TmxLayerTile>();

		public TmxLayer(XElement xLayer, int width, int height)
		{
			Name = TmxParse.String(xLayer, "name");
			Properties = new PropertyDict(xLayer.Element("properties"));

			XElement xData = xLayer.Element("data");
			if (xData == null)
				return;

			string encoding = TmxParse.String(xData, "encoding");
			string compression = TmxParse.String(xData, "compression");
			bool hasChunks = false;
			foreach (XElement xChunk in xData.Elements("chunk"))
			{
				hasChunks = true;
				ReadCells(xChunk, encoding, compression, TmxParse.Int(xChunk, "x", 0), TmxParse.Int(xChunk, "y", 0), TmxParse.Int(xChunk, "width", 0));
			}
			if (!hasChunks)
				ReadCells(xData, encoding, compression, 0, 0, width);
		}

		void ReadCells(XElement xData, string encoding, string compression, int originX, int originY, int width)
		{
			int k = 0;
			if (encoding == "base64")
			{
				byte[] bytes = Convert.FromBase64String(xData.Value.Trim());
				Stream stream = new MemoryStream(bytes, false);
				if (compression == "gzip")
					stream = new GZipStream(stream, CompressionMode.Decompress);
				else if (compression == "zlib")
					stream = new ZLibStream(stream, CompressionMode.Decompress);
				else if (compression != null)
					throw new NotSupportedException("TMX compression '" + compression + "' is not supported.");

				using (BinaryReader reader = new BinaryReader(stream))
				{
					byte[] cell;
					while ((cell = reader.ReadBytes(4)).Length == 4)
					{
						AddTile((uint)(cell[0] | cell[1] << 8 | cell[2] << 16 | cell[3] << 24), k, originX, originY, width);
						k++;
					}
				}
			}
			else if (encoding == "csv")
			{
				foreach (string s in xData.Value.Split(new[] { ',', '\n', '\r', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				{
					AddTile(uint.Parse(s), k, originX, originY, width);
					k++;
				}
			}
			else if (encoding == null)
			{
				foreach (XElement e in xData.Elements("tile"))
				{
					XAttribute gid = e.Attribute("gid");
					AddTile(gid != null ? uint.Parse(gid.Value) : 0u, k, originX, originY, width);
					k++;
				}
			}
			else
			{
				throw new NotSupportedException("TMX encoding '" + encoding + "' is not supported.");
			}
		}

		void AddTile(uint id, int index, int originX, int originY, int width)
		{
			int x = width > 0 ? index % width : index;
			int y = width > 0 ? index / width : 0;
			Tiles.Add(new TmxLayerTile(id, originX + x, originY + y));
		}
	}
}
