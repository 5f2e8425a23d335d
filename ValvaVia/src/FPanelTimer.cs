/*
 * Shows one named world timer, either as a progress bar or as clock text. SetData stores the timer
 * name and title and refreshes once. While the panel is on stage, the per-frame update polls
 * FApp.World for that timer, so Layout(size) must have been called for the positions to be right.
 * A timer whose CountDown is set is shown as a bar; any other timer is shown as whole-second text.
 * Whenever the mode flips, the panel lays itself out again with the stored Size. StartPulsing and
 * StopPulsing loop the bar foreground's additive tint between a base colour and a flash colour.
 */
using System;
using UnityEngine;

public class FPanelTimer : FNode
{
    public Vector2 Size { get; protected set; } = Vector2.zero;

    public string TimerName
    {
        get
        {
            return mTimerName;
        }
    }

    protected FUIProgressBar mBar;
    protected FLabel mTimerText;
    protected FLabel mTitleText;
    protected string mTimerName = "";
    /// <summary>
    /// Starts true to match the constructor, which parents the bar. UpdateData compares it with the
    /// timer's CountDown and calls Layout only when they differ.
    /// </summary>
    protected bool mShowBar = true;
    protected Color mFlashBase = new Color(0.0f, 0.0f, 0.0f);
    protected FEntityActionRepeat mPulsing;

    public FPanelTimer(string name) : base(name)
    {
        mBar = new FUIProgressBar(Name + ".ProgressBar", "ProgressBarBackground1.png", "PlayerPanelHealthForeground.png", false, false, true);
        mBar.SetInternalMargins(16, 16, 16, 16);
        mBar.SetParent(this);

        mTimerText = new FLabel(Name + ".TimerText", "DefaultStyle", "", 64, true, true, false);
        mTimerText.Color = FColorNames.Get("White");
        mTimerText.SetParent(this);

        mTitleText = new FLabel(Name + ".TitleText", "DefaultStyle", "", 36, true, true, false);
        mTitleText.Color = FColorNames.Get("UI.Title");
        mTitleText.SetParent(this);
    }

    public void SetData(string timerName, string locTitleString)
    {
        mTimerName = timerName;

        // A null or empty key shows no title instead of looking up a localized string.
        if (String.IsNullOrEmpty(locTitleString))
        {
            mTitleText.Text = "";
        }
        else
        {
            mTitleText.Text = FLoc.GetString(locTitleString);
        }

        UpdateData();
    }

    public void Layout(Vector2 size)
    {
        Size = size;

        const float titlesize = 48;
        Vector2 titlesizevec = new Vector2(size.x, titlesize);
        // The title strip is 48 high and the bar or text takes the rest. For example, a size of
        // 300x148 gives a 300x100 bar.
        Vector2 barsize = new Vector2(size.x, size.y - titlesize);

        // In bar mode the timer text shares the bar's area, but UpdateData unparents it. In text
        // mode the title moves to the top and the text to the bottom.
        if (mShowBar)
        {
            mBar.DockInside(this, InnerDock.TopCenter, barsize, 0, 0);
            mTimerText.DockInside(this, InnerDock.TopCenter, barsize, 0, 0);
            mTitleText.DockInside(this, InnerDock.BottomCenter, titlesizevec, 0, 0);
        }
        else
        {
            mTitleText.DockInside(this, InnerDock.TopCenter, titlesizevec, 0, 0);
            mTimerText.DockInside(this, InnerDock.BottomCenter, barsize, 0, 0);
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The update signal is registered only while the panel is on stage, and it is removed on
        // the way off stage, so polling stops with the panel.
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        UpdateData();
    }

    protected void UpdateData()
    {
        // With no world or no matching timer, the panel keeps whatever it showed last.
        if (FApp.World == null)
        {
            return;
        }

        FWorldTimer timer = FApp.World.GetTimer(mTimerName);

        if (timer == null)
        {
            return;
        }

        bool showbar = timer.CountDown;

        if (showbar)
        {
            if (!mBar.OnStage)
            {
                mBar.SetParent(this);
            }
            mBar.SetPercentage(timer.GetPercentage());
            mTimerText.Unparent();
            mTitleText.Color = FColorNames.Get("White");
        }
        else
        {
            mBar.Unparent();
            if (!mTimerText.OnStage)
            {
                mTimerText.SetParent(this);
            }

            // Truncates to whole seconds. For example, 3725.6 becomes 3725 and shows "1:02:05",
            // while 125 shows "02:05".
            int total = (int)Mathf.Floor(timer.Timer);

            if (total >= 3600)
            {
                //hours
                mTimerText.Text = TimeSpan.FromSeconds(total).ToString(@"h\:mm\:ss");
            }
            else
            {
                mTimerText.Text = TimeSpan.FromSeconds(total).ToString(@"mm\:ss");
            }
            mTitleText.Color = FColorNames.Get("UI.Title");
        }

        if (showbar != mShowBar)
        {
            mShowBar = showbar;
            // Uses the Size saved by the last Layout call; before any call it is zero.
            Layout(Size);
        }
    }

    /// <summary>
    /// Start this bar pulsing.
    /// </summary>
    /// <param name="cycleDuration">Total cycle time (e.g. full pulse) in seconds. First half fades IN to the color. Second half fades OUT.</param>
    /// <param name="flashColor">Additive color to flash to</param>
    public void StartPulsing(float cycleDuration, Color flashColor)
    {
        // The guard keeps repeated calls from stacking several pulse loops on the same sprite.
        if (mPulsing == null)
        {
            // Set additive tint to 0
            mBar.Foreground.AdditiveTintColor = mFlashBase;

            FEntityActionSequence seq = new FEntityActionSequence();
            {
                // Each half of the cycle takes half the duration, so a 2-second cycle fades in
                // over 1 second and out over 1 second.
                FEntityActionTweenPropertyToColor fadein = new FEntityActionTweenPropertyToColor(cycleDuration / 2.0f, "AdditiveTintColor", flashColor);
                FEntityActionTweenPropertyToColor fadeout = new FEntityActionTweenPropertyToColor(cycleDuration / 2.0f, "AdditiveTintColor", mFlashBase);
                seq.AddAction(fadein);
                seq.AddAction(fadeout);
            }

            mPulsing = new FEntityActionRepeat(-1, seq);

            mBar.Foreground.AddAction(mPulsing);
        }
    }

    public void StopPulsing()
    {
        if (mPulsing != null)
        {
            mPulsing.MarkForStoppage();
        }
        // Clearing the reference lets a later StartPulsing build a fresh loop.
        mPulsing = null;
    }
}
