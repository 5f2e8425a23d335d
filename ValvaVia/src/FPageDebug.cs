/*
 * A debug overlay page that shows a frame-rate and memory readout at the top center and holds a
 * console panel that is attached only on request. Each update calls UpdateFPS, which accumulates
 * per-frame rates and rewrites the label every half second. ShowFPS and ToggleConsole attach or
 * detach these two parts.
 */
using UnityEngine;
using System;

public class FPageDebug : FUIPage {
    protected static readonly Vector2 cFpsDisplaySize = new Vector2(200.0f, 64.0f);
    protected static readonly Vector2 cFpsDisplayOffset = new Vector2(0.0f, 32.0f);

    /// <summary>
    /// Seconds between readout refreshes; mTimeLeft counts down from it using real time, not game
    /// time.
    /// </summary>
    protected const float cUpdateInterval = 0.5f;
    protected float mAccum = 0.0f;
    protected int mFrames = 0;
    protected float mTimeLeft;
    protected float mLastTime;

    protected FNode mFPSDisplay;
    protected FLabel mFPSText;
    protected FSlicedSprite mFPSBackground;

    protected FPanelConsole mConsole;

    public FPanelConsole Console { get { return mConsole; } }

    public override int RequiredInputMapCategoryID {
        get {
            return -1;
        }
    }

    public FPageDebug(string name) : base(name) {
        mFPSDisplay = new FNode();
        mFPSDisplay.SetParent(this);
        mFPSBackground = new FSlicedSprite("BlackSquare.png");
        mFPSBackground.SetParent(mFPSDisplay);
        mFPSText = new FLabel("FixedWidthStroke", "FPS <>", 32.0f, true);
        mFPSText.SetParent(mFPSDisplay);

        mConsole = new FPanelConsole();
        mConsole.SetParent(this);
        mConsole.DockInside(this, InnerDock.TopLeft, mConsole.Size, 0.0f, 0.0f);
    }

    public override void LayoutPage() {
        base.LayoutPage();

        mFPSDisplay.DockInside(this, InnerDock.TopCenter, cFpsDisplaySize, cFpsDisplayOffset);

        mFPSBackground.Color = new Color(1f, 1f, 1f, 0.5f);
        mFPSBackground.DockInside(mFPSDisplay, InnerDock.Center, cFpsDisplaySize, 0f, 0f);

        mFPSText.Justify(FNode.Sides.Right, FNode.Sides.Middle);
        mFPSText.DockInside(mFPSDisplay, InnerDock.Center, cFpsDisplaySize, 0f, 0f);

        // The console is attached just long enough for MarkDirtyRecursive to reach it, then
        // detached, so after any layout it stays hidden until ToggleConsole.
        FFPSGraph.PageDebugInit(this);

        mConsole.SetParent(this);
        MarkDirtyRecursive();
        mConsole.Unparent();
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        // Restarts the window so that time spent off the stage is not counted as one long frame.
        mTimeLeft = cUpdateInterval;
        mLastTime = Time.realtimeSinceStartup;
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();
        UpdateFPS();
    }

    /// <summary>
    /// Averages the per-frame rate 1/delta rather than dividing frames by elapsed time: frames of
    /// 0.01 s and 0.03 s give (100 + 33.3) / 2 ≈ 66.7, not 2 / 0.04 = 50.
    /// </summary>
    protected void UpdateFPS() {
        float delta = Time.realtimeSinceStartup - mLastTime;
        mLastTime = Time.realtimeSinceStartup;
        mTimeLeft -= delta;
        mAccum += 1.0f / delta;
        ++mFrames;

        if (mTimeLeft <= 0.0) {
            float fps = mAccum / mFrames;
            // Converts bytes to megabytes (1048576 = 1024 × 1024); a value of zero or less drops
            // the memory part from the readout.
            float memUsed = (float)FMemDebug.GetMemUsage() / 1048576.0f;

            string fpsText = "";
            // The first line lists the control player IDs, separated by commas, and is left out
            // when there is no world or no control player.
            if (FApp.World != null && FApp.World.ControlPlayers.Count > 0) {
                string controlPlayers = "";
                for (int i = 0; i < FApp.World.ControlPlayers.Count; ++i) {
                    if (i == 0) {
                        controlPlayers = "ControlPlayers: " + FApp.World.ControlPlayers[i].ID;
                    } else {
                        controlPlayers += ", " + FApp.World.ControlPlayers[i].ID;
                    }
                }

                fpsText += controlPlayers;
            }

            fpsText += memUsed > 0.0f ? string.Format("\n{0:F2} ({1:F1}MB)", fps, memUsed) : string.Format("\n{0:F2}", fps);

            // The counters reset even when the label is off stage, so windows that are not shown
            // are discarded.
            if (mFPSText.OnStage) {
                mFPSText.Text = fpsText;
            }

            mTimeLeft = cUpdateInterval;
            mAccum = 0.0f;
            mFrames = 0;
        }
    }

    public void ToggleConsole() {
        if (mConsole.HasParent) {
            mConsole.Unparent();
        } else {
            mConsole.SetParent(this);
        }
    }

    public void ShowFPS(bool v) {
        if (v) {
            mFPSDisplay.SetParent(this);
            mFPSDisplay.DockInside(this, InnerDock.TopCenter, cFpsDisplaySize, cFpsDisplayOffset);
            mFPSDisplay.MarkDirtyRecursive();
        } else {
            mFPSDisplay.Unparent();
        }
    }

    protected void HandleBugButton(FUIButton button) {
        FPluginRelay.ReportBug();
    }
}
