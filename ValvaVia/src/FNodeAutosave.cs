/*
 * Transient "Autosaved" notice: a floppy icon above a localized label. Each time the node is added
 * to the stage, it starts at alpha 0 and runs a sequence. The sequence fades in over 0.25 s, holds
 * for 2 s, fades out over 0.5 s, then unparents the node, about 2.75 s in all. The constructor
 * does not position the children, so Layout has to be called separately.
 */
using UnityEngine;

public class FNodeAutosave : FNode
{
    //====================================================================
    //	Variables
    //====================================================================
    protected FSprite mIcon;
    protected FLabel mLabel;

    protected Vector2 mSize = Vector2.zero;

    protected string mText = "";

    protected FEntityActionSequence mFadeSequence;

    //====================================================================
    //	Initialize
    //====================================================================

    public FNodeAutosave(string name) : base(name)
    {
        mIcon = new FSprite(name + ".Icon", "IconFloppy.32.png");
        mIcon.SetParent(this);

        mLabel = new FLabel(name + "Label", "DefaultStyle", "", 24f, false, true);
        mLabel.JustificationY = Sides.Top;
        mLabel.JustificationX = Sides.Bottom;
        mLabel.Text = FLoc.GetString("Autosaved");
        mLabel.SetParent(this);
    }

    //====================================================================
    //	Public
    //====================================================================

    public Vector2 Size { get { return new Vector2(128, 96); } }

    /// <summary>
    /// The 64x64 icon at the top and the 128x32 label at the bottom stack to 96 high, filling the
    /// 128x96 Size.
    /// </summary>
    public void Layout()
    {
        Vector2 iconSize = new Vector2(64.0f, 64.0f);
        Vector2 labelSize = new Vector2(128.0f, 32.0f);

        mIcon.DockInside(this, InnerDock.MiddleTop, iconSize, 0.0f, 0.0f);
        mLabel.DockInside(this, InnerDock.MiddleBottom, labelSize, 0.0f, -8.0f);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Stopping any earlier sequence means re-adding the node restarts the fade rather than
        // running two sequences that both tween Alpha.
        if (mFadeSequence != null)
        {
            mFadeSequence.Stop();
        }

        // Alpha is zeroed before the sequence starts so the fade-in begins from invisible.
        this.Alpha = 0.0f;
        mFadeSequence = new FEntityActionSequence();

        FEntityActionTweenPropertyToFloat fadeIn = new FEntityActionTweenPropertyToFloat(0.25f, "Alpha", 1.0f, GoEaseType.Linear);
        FEntityActionDelay delay = new FEntityActionDelay(2.0f);
        FEntityActionTweenPropertyToFloat fadeOut = new FEntityActionTweenPropertyToFloat(0.5f, "Alpha", 0.0f, GoEaseType.Linear);
        FEntityActionCallMethod remove = new FEntityActionCallMethod(()=>
        {
            Unparent();
        }, true);

        mFadeSequence.AddAction(fadeIn);
        mFadeSequence.AddAction(delay);
        mFadeSequence.AddAction(fadeOut);
        mFadeSequence.AddAction(remove);

        AddAction(mFadeSequence);
    }
}
