using UnityEngine;
using System.Xml;

/// <summary>
/// Displays a "quip" in the world (usually used for loot that's in
/// a null location - ie. in the void).  The quip text message is 
/// determined by the conversation, which must include a quip for
/// each rarity (IE Conversation 'f1' has quips '1' thru '5').
/// </summary>
public class FEffectVoidQuip : FEffect<FContext>
{
    /// <summary>
    /// Which conversation to pull quotes from
    /// If null or empty, no quote will be shown
    /// </summary>
    public string Conversation { get; protected set; }

    /// <summary>
    /// Used to find conversation in localized string xml documents.
    /// If Valid(Conversation), this will be ignored.
    /// </summary>
    public string StringID { get; protected set; }

    /// <summary>
    /// Direction in which to show quip (from chunk's view center)
    /// </summary>
    public CardinalDirection Direction { get; protected set; }

    /// <summary>
    /// Raw vector in which to show quip (from chunk's view center), ignored unless CardinalDirection.None is passed.
    /// </summary>
    public Vector2 Vector { get; protected set; }

    /// <summary>
    /// Horizontal margin to avoid, ignored unless CardinalDirection.None is passed.
    /// </summary>
    public float MarginX { get; protected set; }

    /// <summary>
    /// Vertical margin to avoid, ignored unless CardinalDirection.None is passed.
    /// </summary>
    public float MarginY { get; protected set; }



    /// <summary>
    /// Both strings start empty so the Valid checks in Apply fail unless data supplies one of them.
    /// </summary>
    public FEffectVoidQuip() : base()
    {
        Conversation = "";
        StringID = "";
        Direction = CardinalDirection.None;
        Vector = Vector2.zero;
        // Default margins of 0.05 on each axis apply when the data gives none.
        MarginX = 0.05f;
        MarginY = 0.05f;
    }



    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root)) return false;
        // Parsed into a local first so Direction keeps None when the attribute is absent.
        CardinalDirection newDirection = CardinalDirection.None;
        Conversation = root.GetAttrib("Conversation", Conversation);
        StringID = root.GetAttrib("StringID", StringID);
        root.GetAttribEnum("Direction", ref newDirection);
        // Each attribute falls back to the current value, so defaults set in the constructor
        // survive missing attributes.
        Vector = root.GetAttrib("Vector", Vector);
        MarginX = root.GetAttrib("MarginX", MarginX);
        MarginY = root.GetAttrib("MarginY", MarginY);
        Direction = newDirection;
        return true;
    }



    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectVoidQuip targetClassEffect = (FEffectVoidQuip)effect;
        targetClassEffect.Conversation = Conversation;
        targetClassEffect.StringID = StringID;
        targetClassEffect.Direction = Direction;
        targetClassEffect.Vector = Vector;
        targetClassEffect.MarginX = MarginX;
        targetClassEffect.MarginY = MarginY;
    }



    /// <summary>
    /// Fails with no target, or when neither a conversation nor a string ID is given, so no empty
    /// quip is shown.
    /// </summary>
    public override bool Apply(FContext context)
    {
        if (context == null || context.Target == null)
            return false;
        if (!FCoreUtil.Valid(Conversation) && !FCoreUtil.Valid(StringID))
            return false;

        // A named direction overrides Vector; only None uses the raw vector from data.
        Vector2 vector = (Direction == CardinalDirection.None) ? Vector : DirectionToVector(Direction);
        return context.Target.World.PageVisWorld.ShowVoidQuip(context.Target, vector, new Vector2(MarginX, MarginY), Conversation, StringID);
    }

    /// <summary>
    /// Diagonals are not normalized: NE gives (1, 1), length about 1.41, not 1. None or any
    /// unlisted value gives (0, 0).
    /// </summary>
    protected static Vector2 DirectionToVector(CardinalDirection direction)
    {
        switch (direction)
        {
            case CardinalDirection.N:
                return new Vector2(0, 1);
            case CardinalDirection.NE:
                return new Vector2(1, 1);
            case CardinalDirection.E:
                return new Vector2(1, 0);
            case CardinalDirection.SE:
                return new Vector2(1, -1);
            case CardinalDirection.S:
                return new Vector2(0, -1);
            case CardinalDirection.SW:
                return new Vector2(-1, -1);
            case CardinalDirection.W:
                return new Vector2(-1, 0);
            case CardinalDirection.NW:
                return new Vector2(-1, 1);
            default:
                return Vector2.zero;
        }
    }

    /// <summary>
    /// None must stay first so it is the default value and the fallback in Apply.
    /// </summary>
    public enum CardinalDirection
    {
        None,
        N,
        NE,
        E,
        SE,
        S,
        SW,
        W,
        NW
    }
}
