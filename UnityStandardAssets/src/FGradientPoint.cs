/*
 * A gradient stop that pairs a location with a color; it only stores them.
 */
using UnityEngine;

public class FGradientPoint
{
	public float Location;

	public Color Color;

	public FGradientPoint(float location, Color color)
	{
		this.Location = location;
		this.Color = color;
	}
}
