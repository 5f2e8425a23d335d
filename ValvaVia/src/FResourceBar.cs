/*
 * Combines a progress bar and a text label into one node that shows a resource level. SetAmount is
 * the main entry point: it starts or stops a looping tint flash, stores the shown current and
 * maximum values, passes the fill fraction to the bar, and clears the label when text is turned
 * off. Layout must be called with a size before the bar is placed, while the label always fills
 * the whole node. The flash is a ping-pong tween on AdditiveTintColor, and it is cancelled by
 * killing every tween that targets this node.
 */
using UnityEngine;


// A label with a floating bar behind it, showing that value as a percentage.
// Could be moved to framework.
public class FResourceBar : FNode
{
    protected FUIProgressBar mResourceBar;

    protected FLabel mResourceLabel;

    protected int mCurrMax;
    
    protected int mCurrAmount;

    protected int mTotalAmount;

    protected Vector2 mSize = Vector2.zero;

    public Vector2 Size
    {
        get { return mSize; }
    }
    
    protected bool mShowText = true;

    public bool FlashWhenFull;

    public FResourceBar(string name, Color color) : base(name)
    {
        mResourceBar = new FUIProgressBar(Name + ".ResourceBar", "ResourceBarBackground.png", "ResourceBarFill.png", false, false, false);
        // The arguments are in the order left, right, top, bottom, so the fill is inset 4 units
        // from each edge of the bar.
        mResourceBar.SetInternalMargins(4, 4, 4, 4);
        mResourceBar.AddForegroundPoint(1f, FColorNames.Get("Red"));   // Filling the bar should tint it red at the end.
        mResourceBar.SetParent(this);
        
        mResourceLabel = new FLabel(Name + ".Label", "DefaultStyle", "", 28f);
        mResourceLabel.SetParent(this);
        // The label covers the whole node, so its text sits over the bar.
        mResourceLabel.ExpandToFill(this);
    }

    public void SetAmount(float percent, int currentToShow, int maxToShow, bool setText = true)
    {
        if (FlashWhenFull)
        {
            // The check compares against the values stored by the previous call, so Flash runs
            // only on the change to full. A call at full after a stored 7/10 starts it, and a
            // second call at full after a stored 10/10 does not restart the tween.
            if ((percent >= 1 && mCurrAmount != mCurrMax))
            {
                Flash();
            }
            else if (percent < 1 && mCurrAmount == mCurrMax)
            {
                // Stops only when the bar drops below full after a call that stored current equal
                // to maximum.
                StopFlash();
            }
        }

        mCurrAmount = currentToShow;

        mCurrMax = maxToShow;

        mResourceBar.SetPercentage(percent);

        mShowText = setText;

        UpdateText();
    }

    /// <summary>
    /// The label is only ever cleared here, never filled with numbers, so callers who want text
    /// shown must call SetText themselves.
    /// </summary>
    protected void UpdateText()
    {
        if (!mShowText)
        {
            SetText("");
        }
    }

    public void SetText(string text)
    {
        if (mResourceLabel == null)
        {
            return;
        }

        // Empty text unparents the label instead of assigning an empty string, and later text
        // attaches it again.
        if (text.Valid())
        {
            if (!mResourceLabel.HasParent)
            {
                mResourceLabel.SetParent(this);
            }

            mResourceLabel.Text = text;
        }
        else
        {
            if (mResourceLabel.HasParent)
            {
                mResourceLabel.Unparent();
            }
        }
    }

    protected void SetMaximum(int max)
    {
        mCurrMax = max;
    }

    // Puts us into the place we need to be. Should lay out the bar with the text over it.
    public void Layout(Vector2 size)
    {
        mSize = size;

        // Fill most of the width and height.
        int barWidth = Mathf.RoundToInt(0.96f * mSize.x);
        int barHeight = Mathf.RoundToInt(0.70f * mSize.y);

        // For a 200x40 size the bar is 192x28 and the offset is 2.
        int dy = Mathf.RoundToInt(0.05f * mSize.y);

        mResourceBar.DockInside(this, InnerDock.MiddleCenter, new Vector2(barWidth, barHeight), 0, dy);
    }

    public void SetBackgroundColor(Color color)
    {
        if (mResourceBar == null)
        {
            return;
        }

        mResourceBar.SetBackgroundColor(color);
    }

    public void SetForegroundColor(Color color)
    {
        if (mResourceBar == null)
        {
            return;
        }

        mResourceBar.SetForegroundColor(color);
    }

    public void Flash()
    {
        // Existing tweens are killed first so repeated calls do not stack. The tint is then reset
        // so each cycle starts from no added color.
        Go.killAllTweensWithTarget(this);

        AdditiveTintColor = new Color(0, 0, 0, 0);

        // Each 0.2 second leg swings between no tint and HintTint, and the -1 iteration count
        // keeps it looping until StopFlash.
        Go.addTween(new GoTween(this, 0.2f, new GoTweenConfig().colorProp("AdditiveTintColor", FUIButton.HintTint, false).setIterations(-1, GoLoopType.PingPong)));
    }

    public void StopFlash()
    {
        // This kills every tween on the node, not just the flash.
        Go.killAllTweensWithTarget(this);

        AdditiveTintColor = new Color(0, 0, 0, 0);
    }
}
