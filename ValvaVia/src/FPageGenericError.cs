/*
 * Shows a short text strip near the bottom of the screen and hides it again after a countdown.
 * TurnOnMessage and TurnOnError push this page onto the HUD if it is not already showing, then set
 * the text, the colour and the timer. HandleUpdate counts the timer down each frame and calls
 * TurnOffError when it runs out, which removes the page from the HUD. Calling either TurnOn method
 * again while the strip is showing restarts the countdown.
 */
using UnityEngine;

public class FPageGenericError : FUIPage
{
    protected FNode mDialog;
    protected FNode mErrorNode;
    protected FSlicedSprite mErrorBackground;
    protected FLabel mErrorLabel;
    /// <summary>
    /// Seconds left before the strip hides itself; HandleUpdate only counts down while this is
    /// above zero, so zero means no pending hide.
    /// </summary>
    protected float mErrorTimer;

    public FPageGenericError() : base("GenericError")
    {
        mDialog = new FNode("GenericErrorDialog");
        mDialog.SetParent(this);

        mErrorNode = new FNode("GenericErrorNode");
        mErrorNode.SetParent(mDialog);

        mErrorBackground = new FSlicedSprite(Name + ".Error.Background", "BlackSquare.png");
        mErrorBackground.Alpha = 0.7f;
        mErrorBackground.SetParent(mErrorNode);
        mErrorBackground.ExpandToFill(mErrorNode);

        mErrorLabel = new FLabel(Name + ".Error.Label", "DefaultStyle", string.Empty, 36);
        mErrorLabel.Color = FColorNames.Get("Error");
        mErrorLabel.Wrap = true;
        mErrorLabel.SetParent(mErrorNode);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        var screenSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);

        if (mDialog != null)
        {
            mDialog.DockInside(this, InnerDock.Center, screenSize);
        }

        // Half the screen width, rounded down, by 96 high; on a 1920-wide screen this gives a 960
        // by 96 strip, docked at the dialog's bottom with offsets 0 and 96.
        var errorNodeSize = new Vector2(Mathf.Floor(Futile.Screen.Width * 0.5f), 96.0f);
        mErrorNode.DockInside(mDialog, InnerDock.Bottom, errorNodeSize, 0.0f, 96.0f);
        // The label is inset 4 units in each dimension, and ClipWidth gets the same inset width
        // (956 in the 1920 example) so wrapped text stays inside the background.
        mErrorLabel.DockInside(mErrorNode, InnerDock.Center, new Vector2(errorNodeSize.x - 4.0f, errorNodeSize.y - 4.0f), Vector2.zero);
        mErrorLabel.ClipWidth = errorNodeSize.x - 4.0f;

        MarkDirtyRecursive();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();

        TransitionIn(mDialog);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mErrorTimer > 0.0f)
        {
            mErrorTimer -= Time.deltaTime;
            // Comparing against Epsilon rather than zero lets a leftover fraction of a frame still
            // trigger the hide.
            if (mErrorTimer <= Mathf.Epsilon)
            {
                TurnOffError(false);
            }
        }
    }

    public void TurnOnMessage(string text, bool immediate, float timer = 2.0f)
    {
        if (mErrorNode == null || mErrorLabel == null)
            return;

        if (!OnStage)
        {
            FApp.HUD.PushPage(this, true, false);
        }

        // The sound and text assignment happen only when the text changes, so repeating the same
        // message refreshes colour and timer without replaying the sound.
        if (mErrorLabel.Text != text)
        {
            FApp.SoundManager.PlaySoundSet("UISuccess");
            mErrorLabel.Text = text;
        }
        mErrorLabel.Color = FColorNames.Get("UI.Emphasis");
        mErrorTimer = timer;
    }

    public void TurnOnError(string text, bool immediate, float timer = 2.0f)
    {
        if (mErrorNode == null || mErrorLabel == null)
            return;

        if (!OnStage)
        {
            FApp.HUD.PushPage(this, true, false);
        }

        if (mErrorLabel.Text != text)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            mErrorLabel.Text = text;
        }
        // The colour is set on every call because message and error share one label and each
        // switches it to its own colour.
        mErrorLabel.Color = FColorNames.Get("Error");
        mErrorTimer = timer;
    }

    public void TurnOffError(bool immediate)
    {
        // Removal is skipped when the strip node is already hidden; otherwise the page leaves the
        // HUD and the timer is zeroed so HandleUpdate stops counting.
        if (mErrorNode == null || !mErrorNode.Visible)
            return;

        FApp.HUD.RemovePage(this);
        mErrorTimer = 0.0f;
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }
}
