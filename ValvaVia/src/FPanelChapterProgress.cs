/*
 * Panel that fades in a dialog showing a chapter's title and subtitle above a row stack. Callers
 * set the chapter with SetDataAndLayout and size it with Layout. Adding the panel to the stage
 * plays a sound, registers the update signal and fades the dialog in. Close, or Escape, fades it
 * out, and DoClose cleans up the node only when that tween finishes.
 */
using UnityEngine;

public class FPanelChapterProgress : FNode
{
    // Supporting data.
    protected FNode mDialogNode;
    protected FLabel mTitle;
    protected FLabel mHintText;
    protected FNodeStack mCollectableStack;

    // Cached data.
    protected int mChapter;
    protected Vector2 mSize = Vector2.zero;

    // Fancy math or sizing constants.
    protected float mMargin = 32.0f;
    /// <summary>
    /// Seconds used by both the fade-in and the fade-out alpha tweens.
    /// </summary>
    protected float mTransitingDuration = 0.2f;
    
    /// <summary>
    /// The base name is the prefix for the child node names built below.
    /// </summary>
    public FPanelChapterProgress() : base("PanelCollectableProgress")
    {
        // Initialize the dialog.
        mDialogNode = new FNode(Name + ".Dialog");
        mDialogNode.SetParent(this);

        // Initialize the lists.
        mCollectableStack = new FNodeStack(Name + ".CollectableStack", FNodeStack.Modes.Row, mMargin);
        mCollectableStack.SetParent(mDialogNode);

        // Labels.
        mTitle = new FLabel("DefaultStyle", "", 64.0f);
        mTitle.SetParent(mDialogNode);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        FApp.SoundManager.PlaySoundSet("UIButton");

        // Add the update signal.
        Futile.Instance.AddSignalUpdate(HandleUpdate);

        // Transition in.
        TransitionIn(mDialogNode);
    }

    public override void HandleRemovedFromStage()
    {
        // Remove the update signal.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

    protected void TransitionIn(FNode node)
    {
        node.Alpha = 0.0f;
        // Alpha is forced to zero first, so the fade always starts from invisible.
        Go.to(node, mTransitingDuration, new GoTweenConfig().floatProp("Alpha", 1.0f));
    }

    protected void TransitionOut(FNode node)
    {
        // The node stays on stage during the fade; cleanup waits for onComplete.
        Go.to(node, mTransitingDuration, new GoTweenConfig().floatProp("Alpha", 0.0f).onComplete(DoClose));
    }

    public bool SetDataAndLayout(int chapter)
    {
        mChapter = chapter;
        // Builds keys "Chapter.<n>.Title" and "Chapter.<n>.SubTitle", for example
        // "Chapter.3.Title", and joins the two strings with ": ". Always returns true.
        mTitle.Text = FLoc.GetString("Chapter." + chapter + ".Title") + ": " + FLoc.GetString("Chapter." + chapter + ".SubTitle");
        return true;
    }

    public void Layout(Vector2 size)
    {
        mSize = size;

        // Example: a width of 1280 gives a 1216x72 title and a 972.8x80 collectable row.
        var sizeTitle = new Vector2(size.x - (mMargin * 2.0f), 72.0f);
        var sizeCollectable = new Vector2(sizeTitle.x * 0.8f, 80.0f);

        // The dialog takes the full screen size, not the size passed in.
        mDialogNode.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
        // The title sits 128 up from the dialog's bottom edge, and the stack is docked below it.
        mTitle.DockInside(mDialogNode, InnerDock.Bottom, sizeTitle, 0.0f, 128.0f);

        // Layout the collectable stack.
        mCollectableStack.ClearStack();
        // The stack is emptied on every layout, and nothing in this method adds items back.
        mCollectableStack.BetweenItemDefaultMargin = mMargin;
        mCollectableStack.DockOutside(mTitle, OuterDock.Bottom, sizeCollectable, 0.0f, 0.0f);
    }

    /// <summary>
    /// Plays the close sound, then runs the same fade-out as Close.
    /// </summary>
    protected virtual void HandleWholeScreenCollider(FUICollider collider, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        Close();
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }

        // Escape closes without the close sound that the collider handler plays.
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true, true))
        {
            Close();
            return;
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {

    }

    public void Close()
    {
        TransitionOut(mDialogNode);
    }

    protected void DoClose(AbstractGoTween tween)
    {
        // Runs from the fade-out tween's completion, after the dialog has reached zero alpha.
        FNode.Cleanup(this);
    }
}
