using System;

using UnityEngine;

public class FTextSpan
{
    public static readonly Color32 Clear = UnityEngine.Color.clear;

    /// <summary>
    /// The font color of the span is this value tinted by its FFont color value (and probably the document FTextStyle).
    /// If this value is Color.white, it will inherit the color from its enclosing document; otherwise, it will "tint" the inherited value witht his value.
    /// </summary>
    public Color32 Color = UnityEngine.Color.white;

    /// <summary>
    /// The base span has a length of 0, so it takes up no index positions in FTextSpanListHelper.
    /// </summary>
    public virtual int Length { get { return 0; } }

    public virtual string WrapString { get { return ""; } }

    /// <summary>
    /// Consider whether the given index is whitespace for the purpose of wrapping.
    /// By default, we consider each index whitespace. FTextSpanString overrides this behavior
    /// to actually use whitespace characters as word wrap candidates.
    /// FTextSpanImage takes no affect on wrapping because it works on the " " string, which is always whitespace.
    /// </summary>
    public virtual bool IsWhiteSpaceAtIndex(int index)
    {
        // Returns false here, so for a plain span no index is a wrap candidate.
        return false;
    }

    public virtual FAtlas Atlas { get { return null; } }

}

public class FTextSpanString : FTextSpan
{
    /// <summary>
    /// The text in this span with markup removed, but no other changes.
    /// This is the input text used for text layouting.
    /// </summary>
    public string Text;

    /// <summary>
    /// The font for this span.
    /// It may be that either the FFont or PointSize is set (not both). If they're both set, PointSize "wins".
    /// </summary>
    public FFont Font;

    /// <summary>
    /// The point size of this span.
    /// It may be that either the FFont or PointSize is set (not both). If they're both set, PointSize "wins".
    /// </summary>
    public float PointSize;

    public override int Length { get { return Text == null ? 0 : Text.Length; } }

    public override string WrapString { get { return Text; } }

    /// <summary>
    /// Get the atlas for this span if the font is set.
    /// </summary>
    public override FAtlas Atlas
    {
        get
        {
            if(Font == null || Font.element == null)
                return null;
            return Font.element.Atlas;
        }
    }

    /// <summary>
    /// Indices outside the string count as whitespace so a wrap may occur at span boundaries. Text
    /// must not be null here, although Length allows null.
    /// </summary>
    public override bool IsWhiteSpaceAtIndex(int index)
    {
        // Treat the start and end of the string as whitespace.
        return index < 0 || index >= Text.Length || Char.IsWhiteSpace(Text[index]);
    }
}

public class FTextSpanImage : FTextSpan
{
    /// <summary>
    /// The element being inlined.
    /// </summary>
    public FAtlasElement AtlasElement;

    /// <summary>
    /// An inline image takes up one index, and its wrap string is a single space to match.
    /// </summary>
    public override int Length { get { return 1; } }

    public override string WrapString { get { return " "; } }

    /// <summary>
    /// Get the atlas for this element, if an element is assigned.
    /// </summary>
    public override FAtlas Atlas { get { return AtlasElement == null ? null : AtlasElement.Atlas; } }

    public void SetElementByName(string elementName)
    {
        // The lookup is made with false as its second argument. What it does when no element has
        // that name depends on the atlas manager.
        AtlasElement = Futile.AtlasManager.GetElementWithName(elementName, false);
    }
}
