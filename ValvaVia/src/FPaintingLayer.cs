/*
 * Holds one painting layer's database id, order, name, sorting layer and set of name aliases,
 * filled from XML by LoadXml.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;


// Layer for a particular section of TextureMap
public class FPaintingLayer
{
	public int DBID { get; protected set; }
	public int Order { get; protected set; }
	public string Name { get; protected set; }
	public string SortingLayer { get; protected set; }
	public HashSet<string> Aliases { get; protected set; }

	public static FPaintingLayer CreateAuto()
	{
		// Placeholder layer with -1 for id and order; Aliases is still created, because the
		// constructor runs before the initializer.
		return new FPaintingLayer
		{
			DBID = -1,
			Order = -1,
			Name = "Auto",
			SortingLayer = null
		};
	}

	public FPaintingLayer()
	{
		Aliases = new HashSet<string>();
	}

	public FPaintingLayer DeepCopy()
	{
		// The copy gets a fresh empty Aliases set, so aliases are not carried over.
		return new FPaintingLayer()
		{
			DBID = this.DBID,
			Order = this.Order,
			Name = this.Name,
			SortingLayer = this.SortingLayer,
		};
	}

	public bool LoadXml( XmlElement root )
	{
		// Each attribute defaults to the current value, so a missing attribute leaves its field
		// unchanged.
		DBID = root.GetAttrib( "DBID", DBID );
		Order = root.GetAttrib( "Order", Order );
		Name = root.GetAttrib( "Name", Name );
		SortingLayer = root.GetAttrib( "SortingLayer", SortingLayer );

		foreach ( XmlNode node in root )
		{
			if ( node.NodeType == XmlNodeType.Element )
			{
				XmlElement element = node as XmlElement;
				switch ( element.Name )
				{
				case "Alias":
					// Duplicate aliases collapse into one entry in the set.
					Aliases.Add( element.InnerText );
					break;
				default:
					// unknown node name
					continue;
				}
			}
		}

		return true;
	}

	public override string ToString()
	{
		return string.Format( "PaintingLayer(ID={0}, Name={1}, Order={2}, SortingLayer={3})", DBID, Name, Order, SortingLayer );
	}
}
