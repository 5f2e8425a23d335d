// Stand-in for TiledSharp's TmxTileset and TmxTilesetTile: a tileset embedded in the map (its
// name, first global tile id, and the tiles that carry data: their local id, properties and
// collision object groups).
using System.Collections.Generic;
using System.Xml.Linq;

namespace TiledSharp
{
	public class TmxTileset : ITmxElement
	{
		public string Name { get; }
		public int FirstGid { get; }
		public Dictionary<int, TmxTilesetTile> Tiles { get; } = new Dictionary<int, TmxTilesetTile>();

		public TmxTileset(XElement xTileset)
		{
			Name = TmxParse.String(xTileset, "name") ?? "";
			FirstGid = TmxParse.Int(xTileset, "firstgid", 1);

			foreach (XElement e in xTileset.Elements("tile"))
			{
				TmxTilesetTile tile = new TmxTilesetTile(e);
				Tiles[tile.Id] = tile;
			}
		}
	}

	public class TmxTilesetTile
	{
		public int Id { get; }
		public PropertyDict Properties { get; }
		public TmxList<TmxObjectGroup> ObjectGroups { get; } = new TmxList<TmxObjectGroup>();

		public TmxTilesetTile(XElement xTile)
		{
			Id = TmxParse.Int(xTile, "id", 0);
			Properties = new PropertyDict(xTile.Element("properties"));

			foreach (XElement e in xTile.Elements("objectgroup"))
				ObjectGroups.Add(new TmxObjectGroup(e));
		}
	}
}
