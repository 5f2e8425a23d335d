/*
 * Describes one piece of floating text: what to show, where it starts and ends, its scale, delay,
 * anchor and target. Instances are recycled through a static pool. Callers take one with Get, fill
 * in its properties, and return it with Free. Free resets only the label, sequence, positions,
 * target and sort depth, so text, color, font and the other values carry over from the last use
 * unless they are set again.
 */
using System;
using UnityEngine;

public class FFlyoffString
{
    public enum AnchorTypes
    {
        World,
        Screen
    }

    public string Font { get; set; }

    public int FontSize { get; set; }

    public string Text { get; set; }

    public Color Color { get; set; }

    public Vector3 StartPosition { get; set; }

    public Vector3 EndPosition { get; set; }

    /// <summary>
    /// Returns the start position as a 2D vector, dropping z; the setter ignores assignment.
    /// </summary>
    public Vector2 Position
    {
        get
        {
            return this.StartPosition;
        }
        protected set
        {
        }
    }

    public float EndScale { get; set; }

    public float Delay { get; set; }

    public FlyoffTypes Type { get; set; }

    public int Value { get; set; }

    public FEntityActionSequence Sequence { get; set; }

    public FLabel Label { get; set; }

    public FFlyoffString.AnchorTypes AnchorType { get; set; } = FFlyoffString.AnchorTypes.Screen;

    public int TargetID { get; set; } = -1;

    public float SortZ { get; set; } = -10f;

    /// <summary>
    /// Static field initializers run before this body, so the pool already exists when it is filled
    /// with 10 instances.
    /// </summary>
    static FFlyoffString()
    {
        FFlyoffString.sPool.Fill(10);
    }

    public static FFlyoffString Get()
    {
        return FFlyoffString.sPool.Get();
    }

    /// <summary>
    /// After this call the object is back in the pool and may be handed out by the next Get, so the
    /// caller must not keep using it.
    /// </summary>
    public void Free()
    {
        this.Label = null;
        this.Sequence = null;
        this.StartPosition = Vector3.zero;
        this.EndPosition = Vector3.zero;
        this.TargetID = -1;
        this.SortZ = -10f;
        FFlyoffString.sPool.Free(this);
    }

    public override string ToString()
    {
        return base.ToString() + ": Type=" + this.Type + ", Text=" + this.Text;
    }

    /// <summary>
    /// Returns false for every instance.
    /// </summary>
    public bool Deoverlaps()
    {
        return false;
    }

    protected static readonly FMemoryPoolSimple<FFlyoffString> sPool = new FMemoryPoolSimple<FFlyoffString>();
}
