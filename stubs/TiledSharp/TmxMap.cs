// Stand-in for TiledSharp's TmxMap: reads a Tiled map (TMX XML) - its size, tile
// layers, object groups, layer groups and embedded tilesets, as direct children of <map>.
using System.Globalization;
using System.Xml.Linq;

namespace TiledSharp
{
	public class TmxMap
	{
		public int Width { get; }
		public int Height { get; }
		public TmxList<TmxLayer> Layers { get; } = new TmxList<TmxLayer>();
		public TmxList<TmxObjectGroup> ObjectGroups { get; } = new TmxList<TmxObjectGroup>();
		public TmxList<TmxGroup> Groups { get; } = new TmxList<TmxGroup>();
		public TmxList<TmxTileset> Tilesets { get; } = new TmxList<TmxTileset>();

		/// <summary>
		/// Only the map's width and height and its direct children are read; TiledSharp's TmxMap
		/// also reads tile size, orientation and image layers, and loads external tilesets from
		/// their source files.
		/// </summary>
		public TmxMap(XDocument doc)
		{
			XElement xMap = doc.Element("map");
			Width = TmxParse.Int(xMap, "width", 0);
			Height = TmxParse.Int(xMap, "height", 0);

			foreach (XElement e in xMap.Elements("layer"))
				Layers.Add(new TmxLayer(e, Width, Height));
			foreach (XElement e in xMap.Elements("objectgroup"))
				ObjectGroups.Add(new TmxObjectGroup(e));
			foreach (XElement e in xMap.Elements("group"))
				Groups.Add(new TmxGroup(e, Width, Height));
			foreach (XElement e in xMap.Elements("tileset"))
				Tilesets.Add(new TmxTileset(e));
		}
	}

	internal static class TmxParse
	{
		public static int Int(XElement e, string name, int fallback)
		{
			XAttribute a = e.Attribute(name);
			return a != null ? int.Parse(a.Value, CultureInfo.InvariantCulture) : fallback;
		}

		public static double Double(XElement e, string name, double fallback)
		{
			XAttribute a = e.Attribute(name);
			return a != null ? double.Parse(a.Value, CultureInfo.InvariantCulture) : fallback;
		}

		public static string String(XElement e, string name)
		{
			XAttribute a = e.Attribute(name);
			return a != null ? a.Value : null;
		}
	}
}
