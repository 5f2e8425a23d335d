/*
 * A HUD clock node with a background sprite and time label that also announces extra time added to
 * the game. StartGame records the world's GameDuration as a baseline, and each frame while on
 * stage HandleUpdate sets a flag once the duration has grown past it. ShowExtraTime, given a
 * parent node, acts only on that flag: it shows a "+m:ss" popup that pops in, waits and flies off,
 * then ExtraTimeComplete raises the baseline to the current duration and punch-scales the clock.
 */
using UnityEngine;

public class FVisClock : FNode {
    public Vector2 Size { get; protected set; }

    protected FUICollider mCollider;
    protected FSprite mBackground;
    protected FLabel mTimeLabel;
    protected bool mStartedGame;
    protected float mCurrDuration;

    protected FLabel mExtraTimeLabel;
    protected bool mShowingExtraTime;
    protected bool mNeedsToShowExtraTime;
    protected bool mFlashing;

    public FVisClock(string name) : base(name) {
        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.ReleaseActivationDistance = float.MaxValue;
        mCollider.SetParent(this);
        mCollider.ExpandToFill(this);

        mBackground = new FSprite("clockBG.png");
        mBackground.SetParent(this);
        mBackground.ExpandToFill(this);

        mTimeLabel = new FLabel(Name + ".TimeLabel", "DefaultStyle", "0:00", 72.0f, true, true);
        mTimeLabel.Alpha = 0.7f;
        mTimeLabel.SetParent(this);

        // Created without a parent; ShowExtraTime attaches it to the caller's node and
        // ExtraTimeComplete detaches it again.
        mExtraTimeLabel = new FLabel(Name + ".ExtraTimeLabel", "DefaultStyle", "", 64.0f, true, true);

        DisableRenderLayerSharingRecursive();
    }

    public void Layout(Vector2 size) {
        Size = size;
        mBackground.DockInside(this, InnerDock.TopLeft, Size, 0, 0);

        // The time label is docked on the right in an area 128 units narrower than the clock, so a
        // 400x100 clock gives a 272x100 area.
        size.x -= 128.0f;

        mTimeLabel.DockInside(this, InnerDock.Right, size, 16, 0);
    }

    public void Init() {
        mStartedGame = false;
    }

    public void StartGame() {
        // Repeat calls are ignored so the baseline from the first start is not reset.
        if (mStartedGame) {
            return;
        }

        mStartedGame = true;

        mCurrDuration = FApp.World.GameDuration;
    }

    public void Show(bool show) {
        Visible = show;

        if (null != mCollider) {
            mCollider.Enabled = show;
        }
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);

        mTimeLabel.RemoveAllActions();
        mTimeLabel.Color = Color.white;
        mTimeLabel.Alpha = 0.7f;
        mFlashing = false;
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();

        if (FApp.World == null) {
            return;
        }

        if (FApp.World.GameDuration <= 0) {
            return;
        }

        // With a baseline of 120 and a duration of 150 the 30-second gain raises the flag; no new
        // flag is raised while a popup is still animating.
        if (FApp.World.GameDuration - mCurrDuration > 0 && !mShowingExtraTime) {
            mNeedsToShowExtraTime = true;
        }
    }

    public void ShowExtraTime(FNode parent) {
        if (!mNeedsToShowExtraTime) {
            return;
        }

        mNeedsToShowExtraTime = false;
        mShowingExtraTime = true;

        float secs = FApp.World.GameDuration - mCurrDuration;
        int minutes = Mathf.FloorToInt(secs / 60);
        // A gain of 75.4 seconds gives 1 and 15, shown as "+1:15"; a gain of 5 seconds shows as
        // "+0:05".
        int seconds = Mathf.FloorToInt(secs % 60);

        mExtraTimeLabel.Text = "+" + minutes + ":" + seconds.ToString("D2");

        mExtraTimeLabel.SetParent(parent);
        mExtraTimeLabel.DockInside(parent, InnerDock.TopRight, 256, 64, 0, -32);
        mExtraTimeLabel.Scale = 0;

        FEntityActionSequence sequence = new FEntityActionSequence();
        sequence.AddAction(new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1, GoEaseType.BackOut));
        sequence.AddAction(new FEntityActionDelay(2));
        // The three tweens in the spawn run together, moving the label by half the screen width
        // less 128 on x and by 32 on y while shrinking it to half size, about 3 seconds after the
        // sequence began.
        sequence.AddAction(new FEntityActionSpawn(
                               new FEntityActionTweenPropertyByFloat(0.5f, "x", Futile.Screen.Width / 2 - 128, GoEaseType.BackIn),
                               new FEntityActionTweenPropertyByFloat(0.5f, "y", 32, GoEaseType.QuadIn),
                               new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 0.5f, GoEaseType.BackIn)
                           ));
        sequence.AddAction(new FEntityActionCallMethod(ExtraTimeComplete, false));

        mExtraTimeLabel.AddAction(sequence);
    }

    protected void ExtraTimeComplete() {
        mShowingExtraTime = false;

        mExtraTimeLabel.ClearPosition();
        mExtraTimeLabel.Unparent();

        // Raising the baseline means the same gain is announced only once.
        mCurrDuration = FApp.World.GameDuration;

        FApp.HUD.CreateAndAddPunchScaleAction(this, 0.25f, 0.5f, 1);
    }
}
