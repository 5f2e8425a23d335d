// Stand-in for TiledSharp's TmxObjectGroup, TmxObject and TmxGroup: object layers with their
// objects (position and size in pixels, name, type, properties, and the shape: rectangle, point,
// ellipse, tile, polygon, polyline or text), and layer groups that nest layers, object groups and
// further groups.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;

namespace TiledSharp
{
	public enum TmxObjectType
	{
		Basic,
		Point,
		Tile,
		Ellipse,
		Polygon,
		Polyline,
		Text,
	}

	public class TmxObjectPoint
	{
		public double X { get; }
		public double Y { get; }

		public TmxObjectPoint(double x, double y)
		{
			X = x;
			Y = y;
		}
	}

	public class TmxObject : ITmxElement
	{
		public string Name { get; }
		/// <summary>The object's type (Tiled 1.9 and later write it as "class").</summary>
		public string Type { get; }
		public TmxObjectType ObjectType { get; }
		public double X { get; }
		public double Y { get; }
		public double Width { get; }
		public double Height { get; }
		public Collection<TmxObjectPoint> Points { get; }
		public PropertyDict Properties { get; }

		/// <summary>
		/// Rotation, visibility, id and text content are not read, though TiledSharp's TmxObject
		/// gives them.
		/// </summary>
		public TmxObject(XElement xObject)
		{
			Name = TmxParse.String(xObject, "name") ?? "";
			Type = TmxParse.String(xObject, "type") ?? TmxParse.String(xObject, "class") ?? "";
			X = TmxParse.Double(xObject, "x", 0.0);
			Y = TmxParse.Double(xObject, "y", 0.0);
			Width = TmxParse.Double(xObject, "width", 0.0);
			Height = TmxParse.Double(xObject, "height", 0.0);
			Properties = new PropertyDict(xObject.Element("properties"));

			// The gid only marks a tile object here; TiledSharp also keeps it, flip flags
			// included, as the object's Tile.
			XAttribute gid = xObject.Attribute("gid");
			if (gid != null)
				ObjectType = TmxObjectType.Tile;
			else if (xObject.Element("ellipse") != null)
				ObjectType = TmxObjectType.Ellipse;
			else if (xObject.Element("point") != null)
				ObjectType = TmxObjectType.Point;
			else if (xObject.Element("polygon") != null)
			{
				ObjectType = TmxObjectType.Polygon;
				Points = ParsePoints(xObject.Element("polygon"));
			}
			else if (xObject.Element("polyline") != null)
			{
				ObjectType = TmxObjectType.Polyline;
				Points = ParsePoints(xObject.Element("polyline"));
			}
			else if (xObject.Element("text") != null)
				ObjectType = TmxObjectType.Text;
			else
				ObjectType = TmxObjectType.Basic;

			if (Points == null)
				Points = new Collection<TmxObjectPoint>();
		}

		/// <summary>"x1,y1 x2,y2 ..." relative to the object.</summary>
		static Collection<TmxObjectPoint> ParsePoints(XElement xPoints)
		{
			Collection<TmxObjectPoint> points = new Collection<TmxObjectPoint>();
			foreach (string pair in xPoints.Attribute("points").Value.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				string[] xy = pair.Split(',');
				points.Add(new TmxObjectPoint(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture)));
			}
			return points;
		}
	}

	public class TmxObjectGroup : ITmxElement
	{
		public string Name { get; }
		public TmxList<TmxObject> Objects { get; } = new TmxList<TmxObject>();

		/// <summary>
		/// Only the name and the objects are read; TiledSharp's object group also gives properties,
		/// color, opacity, visibility and offsets.
		/// </summary>
		public TmxObjectGroup(XElement xObjectGroup)
		{
			Name = TmxParse.String(xObjectGroup, "name") ?? "";

			foreach (XElement e in xObjectGroup.Elements("object"))
				Objects.Add(new TmxObject(e));
		}
	}

	public class TmxGroup : ITmxElement
	{
		public string Name { get; }
		public TmxList<TmxLayer> Layers { get; } = new TmxList<TmxLayer>();
		public TmxList<TmxObjectGroup> ObjectGroups { get; } = new TmxList<TmxObjectGroup>();
		public TmxList<TmxGroup> Groups { get; } = new TmxList<TmxGroup>();

		public TmxGroup(XElement xGroup, int width, int height)
		{
			Name = TmxParse.String(xGroup, "name") ?? "";

			foreach (XElement e in xGroup.Elements("layer"))
				Layers.Add(new TmxLayer(e, width, height));
			foreach (XElement e in xGroup.Elements("objectgroup"))
				ObjectGroups.Add(new TmxObjectGroup(e));
			foreach (XElement e in xGroup.Elements("group"))
				Groups.Add(new TmxGroup(e, width, height));
		}
	}
}
