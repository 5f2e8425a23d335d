/*
 * Serializable beam control point holding position, color and width, with width defaulting to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class FBeamPoint
{
    public Vector3 Position;
    public Color Color;
    public float Width = 1;

    public FBeamPoint()
    {
    }

    public FBeamPoint(Vector3 position, Color color, float width)
    {
        Position = position;
        Color = color;
        Width = width;
    }
}
