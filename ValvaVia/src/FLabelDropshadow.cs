/*
 * Draws text with a shadow behind it by stacking two FLabel children built from the same font,
 * text, size and fitting options. The shadow label is created, coloured gray and parented first,
 * then the main label is parented after it. Each public setter forwards to both labels so their
 * text, wrapping, justification and shrink mode stay matched. SelfResizeExtents re-docks both
 * labels over the node's extents, with the shadow moved by (2, -2) from the main label.
 */
using UnityEngine;

public class FLabelDropshadow : FNode
{
    //====================================================================
    //	Variables
    //====================================================================
    protected FLabel mLabel;
    protected FLabel mDropShadow;

    //====================================================================
    //	Initialize
    //====================================================================
    public FLabelDropshadow(string name, string fontStyleName, string text, float pointSize, bool shrinkToFitContainer = true, bool usesMarkup = true, bool convertToEllipses = false) : base(name)
    {
        mDropShadow = new FLabel(Name + ".DropShadow", fontStyleName, text, pointSize, shrinkToFitContainer, usesMarkup, convertToEllipses);
        mDropShadow.Color = Color.gray;
        mDropShadow.SetParent(this);

        mLabel = new FLabel(Name + ".DropShadow", fontStyleName, text, pointSize, shrinkToFitContainer, usesMarkup, convertToEllipses);
        mLabel.SetParent(this);
    }

    //====================================================================
    //	Public
    //====================================================================
    public string Text
    {
        get { return mLabel.Text; }

        // Both labels get the new text so the shadow never shows different words from the label
        // above it.
        set
        {
            mLabel.Text = value;
            mDropShadow.Text = value;
        }
    }

    /// <summary>
    /// Replaces the gray set in the constructor for the shadow.
    /// </summary>
    public void SetTextColor(Color color, Color dropShadowColor)
    {
        mLabel.Color = color;
        mDropShadow.Color = dropShadowColor;
    }

    public void Wrap(bool wrap)
    {
        mLabel.Wrap = wrap;
        mDropShadow.Wrap = wrap;
    }

    public void Justify(Sides jx, Sides jy = Sides.Middle)
    {
        mDropShadow.Justify(jx, jy);
        mLabel.Justify(jx, jy);
    }

    /// <summary>
    /// Layout runs after the base resize so docking uses the updated Extents.size.
    /// </summary>
    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents();

        Layout();
    }

    //====================================================================
    //	Layout
    //====================================================================
    protected void Layout()
    {
        mDropShadow.DockInside(this, InnerDock.Center, Extents.size, 2.0f, -2.0f);
        mLabel.DockInside(this, InnerDock.Center, Extents.size, 0.0f, 0.0f);
    }

    /// <summary>
    /// Shrinking both alike keeps the shadow the same size as the label.
    /// </summary>
    public void ShrinkToFitContainer(bool which)
    {
        mDropShadow.ShrinkToFitContainer(which);
        mLabel.ShrinkToFitContainer(which);
    }
}
