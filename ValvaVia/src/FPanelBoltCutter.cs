/*
 * Runs a timed bolt-cutting minigame panel for a target unit: each phase, a time indicator sweeps
 * across a bar, and the player must press while it is inside a highlighted window, lighting one
 * phase light per hit. SetDataAndLayout must run first; it stores the unit IDs, tuning values and
 * result handler, builds the lights and places the first window. Each frame, HandleUpdate
 * positions the panel relative to the target's "Prompt" child and advances the timer. Mouse
 * presses on the screen collider and gamepad confirm presses both go through AddInput. Success,
 * Fail and Cancel all end in CallResultHandler, which reports to the handler and, after failure or
 * cancel, turns the target's prompt and outline back on.
 */
using System.Collections.Generic;                                               // List<T>
using TorneVik;                                                              // FCoreUtil
using UnityEngine;                                                              // Color, EventModifiers, GameObject, Mathf, Rect, Vector2, Vector3

public class FPanelBoltCutter : FNode
{
    /// <summary>
    /// Action IDs passed to ConsumeMatchingGamepadEvent for confirm and cancel; cConfirmAction also
    /// picks the glyph shown under the window.
    /// </summary>
    protected const int cConfirmAction = 8;
    protected const int cCancelAction = 6;

    public Vector2 CenterOffset { get; protected set; }
    /// <summary>
    /// Outcome of one run; None means still in progress, and FailBoltCutting and CancelBoltCutting
    /// only act while it is None.
    /// </summary>
    public enum Results
    {
        None,
        Success,
        Fail,
        Cancel,
    }
    public Vector2 Size { get; protected set; } = new Vector2(512, 96);

    protected float mMargin = 8;

    protected FUICollider mWholeScreenCollider;
    protected System.Action<ePromptBoolResult> mResultHandler;

    protected FSlicedSprite mBackground;
    protected FSlicedSprite mWindow;
    protected FSlicedSprite mTimeIndicator;

    protected FNodeStack mPhaseLightStack;
    protected FSprite mInputGlyph;

    public Results Result { get; protected set; }

    public int InitiatingUnitID { get; protected set; } = -1;
    public int InitiatingPlayerID { get; protected set; } = -1;
    public int TargetUnitID { get; protected set; } = -1;
    protected Vector3 mLastTargetUnitPosition = Vector3.negativeInfinity;

    /// <summary>
    /// Index of the phase being timed, from 0 to mNumberPhases - 1; CalculateNextPhase never moves
    /// it past the last phase.
    /// </summary>
    protected int mCurrentPhase;
    /// <summary>
    /// Count of successful presses, which is also the index of the next phase light to switch on.
    /// </summary>
    protected int mInputCount;
    /// <summary>
    /// Seconds elapsed in the current phase, summed from Time.deltaTime and reset to 0 by
    /// CalculateNextPhase.
    /// </summary>
    protected float mTimer;

    /// <summary>
    /// Grows on demand and is reused across SetDataAndLayout calls; only the first mNumberPhases
    /// entries are stacked and shown.
    /// </summary>
    protected List<FSprite> mPhaseLights = new List<FSprite>();

    /// <summary>
    /// Seconds per phase; each new phase multiplies it by mTimeLimitDecay and a random factor.
    /// </summary>
    protected float mTimeLimit = 1;
    protected float mTimeLimitDecay = 1;

    protected int mNumberPhases = 3;

    /// <summary>
    /// Window width as a fraction of the bar, capped at 1; it shrinks in place every phase, so
    /// SetDataAndLayout sets it again from its argument.
    /// </summary>
    protected float mWindowSize = 0.5f;
    protected float mWindowDecay = 0.8f;

    /// <summary>
    /// Window bounds as fractions; they serve both as bar positions and as fractions of the phase
    /// time, since AddInput compares them with mTimer / mTimeLimit.
    /// </summary>
    protected float mMinWindow;
    protected float mMaxWindow = 1;

    public FPanelBoltCutter()
        : base("BoltCutterMinigame")
    {
        // Created but not parented here; SetWholeScreenCollider attaches it to the HUD only
        // outside gamepad mode.
        mWholeScreenCollider = new FUICollider(Name + ".ScreenCollider", false);

        mPhaseLightStack = new FNodeStack(Name + ".PhaseLightStack", FNodeStack.Modes.Horizontal, mMargin);
        mPhaseLightStack.SetParent(this);

        mBackground = new FSlicedSprite(Name + ".BarBackground", "Dialog001.png");
        mBackground.SetParent(this);

        mWindow = new FSlicedSprite(Name + ".Window", "WhiteSquare.png");
        mWindow.Color = FColorNames.Get("UI.Emphasis");
        mWindow.Alpha = 0.8f;
        mWindow.SetParent(this);

        mTimeIndicator = new FSlicedSprite(Name + ".TimeIndicator", "WhiteSquare.png");
        mTimeIndicator.SetParent(this);

        mInputGlyph = new FSprite(Name + ".InputGlyph", "BlackSquare.png");
        mInputGlyph.SetParent(this);
    }

    public bool SetDataAndLayout(FUnit initiatingUnit, FUnit targetUnit,
                                 float timeLimit, float timeLimitDecay,
                                 int numberPhases,
                                 float windowSize, float windowDecay,
                                 System.Action<ePromptBoolResult> resultHandler)
    {
        // With either unit missing, nothing is stored or laid out and false is returned.
        if (initiatingUnit == null || targetUnit == null)
        {
            return false;
        }

        // Hides the target's prompt and outline for the initiating player while the minigame runs;
        // CallResultHandler turns them back on after failure or cancel.
        targetUnit.SetPromptNodeVisible(initiatingUnit.Player, false);
        targetUnit.TurnOffOutline(initiatingUnit.Player);

        SetOwnerPlayerID(initiatingUnit.PlayerID);

        InitiatingUnitID = initiatingUnit.ID;
        InitiatingPlayerID = initiatingUnit.PlayerID;
        TargetUnitID = targetUnit.ID;
        mResultHandler = resultHandler;

        mTimeLimit = timeLimit;
        mTimeLimitDecay = timeLimitDecay;

        mNumberPhases = numberPhases;

        mWindowSize = windowSize;
        mWindowDecay = windowDecay;

        mCurrentPhase = 0;
        mInputCount = 0;

        mTimer = 0;

        // Lights are only ever added, so a later run with fewer phases reuses the first entries
        // and leaves the rest unstacked.
        if (mPhaseLights.Count < mNumberPhases)
        {
            for (int i = mPhaseLights.Count; i < mNumberPhases; i++)
            {
                FSprite light = new FSprite(Name + ".PhaseLight" + i, "ButtonOff.png");
                mPhaseLights.Add(light);
            }
        }

        Vector2 panelSize = Size;

        Vector2 barSize = new Vector2(Size.x, 80);
        Vector2 buttonSize = new Vector2(barSize.y, barSize.y);

        // Sized at twice the screen so that, centered on any point on screen, it still covers the
        // whole screen.
        mWholeScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size * 2);

        mBackground.DockInside(this, InnerDock.Center, panelSize);

        // Clearing first keeps lights stacked by an earlier run from piling up before the current
        // set is added.
        mPhaseLightStack.ClearStack();

        mPhaseLightStack.DockOutside(mBackground, OuterDock.Top, barSize, 0, mMargin);
        for (int i = 0; i < mNumberPhases; i++)
        {
            // Every stacked light is reset to the off sprite, since AddInput may have switched it
            // on in an earlier run.
            mPhaseLights[i].SetSprite("BoltCutterButtonOff.png");
            mPhaseLightStack.StackChild(mPhaseLights[i], buttonSize);
        }

        // Runs with mCurrentPhase at 0, so the window keeps the windowSize passed in and is only
        // placed, not shrunk.
        CalculateWindow();

        SetTimeIndicator(0);

        // Reset to negative infinity so the distance in UpdatePanelPosition's check is infinite
        // and the panel is positioned straight away.
        mLastTargetUnitPosition = Vector3.negativeInfinity;
        UpdatePanelPosition();

        initiatingUnit.PlaySoundSet("PromptBoltCuttersStart", 1, 1, false, true);

        if (initiatingUnit.HasAnimation("BoltCutter"))
        {
            initiatingUnit.DoPlayAnimation("BoltCutter", true);
        }

        // In gamepad mode no screen collider is hooked up, so presses arrive only through the
        // gamepad confirm action.
        if (!FInputManager.GamepadMode)
        {
            SetWholeScreenCollider(true);
        }

        return true;
    }

    public void UpdatePanelPosition()
    {
        if (FApp.World == null)
        {
            return;
        }

        FUnit controlUnit = FApp.World.GetUnit(InitiatingUnitID);
        FUnit targetUnit = FApp.World.GetUnit(TargetUnitID);

        if (controlUnit == null || targetUnit == null || targetUnit.GO == null)
        {
            return;
        }

        // Skips repositioning when the target lies within FUtil.Epsilon of mLastTargetUnitPosition
        // on the XZ plane.
        if (FUtil.sqrMagnitudeXZ(targetUnit.SimPosition - mLastTargetUnitPosition) < FUtil.Epsilon)
        {
            return;
        }

        // The "Prompt" child is projected through the camera of the initiating unit, and the panel
        // is centered on that screen point, shifted 96 on y.
        GameObject target = targetUnit.GO.FindFirstChild("Prompt");
        if (target != null)
        {
            Camera cam = FApp.World.GetCameraForControlUnit(controlUnit);
            Vector2 screenPos = FApp.World.GetScreenPosition(cam, target.transform.position);
            DockInside(FApp.World.RenderStage, InnerDock.Center, Size, screenPos.x, screenPos.y + 96);
        }
    }

    protected void SetTimeIndicator(float percentage)
    {
        // The indicator is 8 wide and spans the inner height; its left edge is floor(p * 488) + 8
        // on the default 512-wide panel, so p = 0 puts it at 8 and p = 1 puts its right edge at
        // 504, one margin from the end.
        Vector2 indicatorSize = new Vector2(8, Size.y - mMargin * 2);
        float left = Mathf.Floor(percentage * (Size.x - mMargin * 2 - indicatorSize.x));
        left += mMargin;

        mTimeIndicator.DockInside(this, InnerDock.Left, indicatorSize, left);
    }

    protected void SetWindow(float minPercentage, float maxPercentage)
    {
        // Bounds are scaled over the 496-wide inner bar and offset by the margin; 0.4 to 0.6 gives
        // left 198 and right 297, a 99-wide window docked at 206.
        float left = Mathf.Floor(minPercentage * (Size.x - mMargin * 2));
        float right = Mathf.Floor(maxPercentage * (Size.x - mMargin * 2));

        Vector2 windowSize = new Vector2(Mathf.Floor(right - left), (Size.y - mMargin * 2));

        mWindow.DockInside(this, InnerDock.Left, windowSize, left + mMargin);

        // Dock input glyph
        Vector2 glyphSize = new Vector2(48, 48);
        // The glyph hangs 16 units below the window and moves with it each time the window is
        // placed.
        mInputGlyph.DockOutside(mWindow, OuterDock.BottomCenter, glyphSize, 0, mMargin + 8);
    }

    protected void CallResultHandler()
    {
        // Without a handler the result is only logged; no prompt, outline or sound is restored.
        if (mResultHandler == null)
        {
            FCoreUtil.Warning("FPanelMinigameBoltcutter.CallResultHandler called with mResultHandler=null");
            return;
        }

        FUnit initiatingUnit = FApp.World.GetUnit(InitiatingUnitID);

        // With Result still None no branch runs, so the handler is not called.
        if (Result == Results.Success)
        {
            mResultHandler.Invoke(ePromptBoolResult.Success);
        }
        else if (Result == Results.Fail)
        {
            // Failure and cancel hand control back the same way: the handler is told first, then
            // the target's prompt and outline reappear for the initiating player and the fail
            // sound plays; null-conditional calls tolerate either unit being gone from the world.
            mResultHandler.Invoke(ePromptBoolResult.Failure);

            FUnit targetUnit = FApp.World.GetUnit(TargetUnitID);
            targetUnit?.SetPromptNodeVisible(initiatingUnit?.Player, true);
            targetUnit?.TurnOnOutline(initiatingUnit?.Player);
            initiatingUnit?.PlaySoundSet("PromptBoltCuttersFail", 1, 1, false, true);
        }
        else if (Result == Results.Cancel)
        {
            mResultHandler.Invoke(ePromptBoolResult.Cancelled);

            FUnit targetUnit = FApp.World.GetUnit(TargetUnitID);
            targetUnit?.SetPromptNodeVisible(initiatingUnit?.Player, true);
            targetUnit?.TurnOnOutline(initiatingUnit?.Player);
            initiatingUnit?.PlaySoundSet("PromptBoltCuttersFail", 1, 1, false, true);
        }
    }

    public void FailBoltCutting()
    {
        // The None guard keeps a second call to this or CancelBoltCutting from reporting again.
        if (Result == Results.None)
        {
            Result = Results.Fail;
            CallResultHandler();
        }
    }

    public void CancelBoltCutting()
    {
        if (Result == Results.None)
        {
            Result = Results.Cancel;
            CallResultHandler();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.Instance.AddSignalUpdate(HandleUpdate);
        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

        // Result is cleared on every stage entry; OnInputModeChanged then sets the glyph for the
        // current input mode.
        Result = Results.None;

        OnInputModeChanged(FInputManager.GamepadMode);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Runs whatever the input mode, so the world collider is re-enabled on every removal.
        SetWholeScreenCollider(false);
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Positioning happens before the pause check, so the panel follows the target even while
        // the timer is frozen.
        UpdatePanelPosition();

        if (FApp.World == null || FApp.World.Paused)
        { return; }

        float dt = Time.deltaTime;

        mTimer += dt;
        // On timeout the run fails if mInputCount is still at or below mCurrentPhase, or if this
        // is the last phase; e.g. in phase 0 with no hits, 0 <= 0 fails. CalculateNextPhase then
        // advances unless already on the last phase.
        if (mTimer > mTimeLimit)
        {
            if (mInputCount <= mCurrentPhase || mCurrentPhase >= mNumberPhases - 1)
            {
                Result = Results.Fail;
                CallResultHandler();
            }

            CalculateNextPhase();
        }

        // Fraction of the phase elapsed; it drives the indicator here and the window test in
        // AddInput.
        float percentage = mTimer / mTimeLimit;

        SetTimeIndicator(percentage);
    }

    protected void CalculateNextPhase()
    {
        // On the last phase nothing changes, so mTimer keeps growing past mTimeLimit.
        if (mCurrentPhase >= (mNumberPhases - 1))
        { return; }

        ++mCurrentPhase;
        CalculateWindow();

        mTimer = 0;
        // Example: a 1 s limit with decay 0.8 and a random factor of 1.05 gives 0.84 s for the
        // next phase; the change compounds phase after phase.
        mTimeLimit *= mTimeLimitDecay * FRandom.Generic.RangeFloat(0.9f, 1.1f);
    }

    protected void CalculateWindow()
    {
        if (mCurrentPhase > 0)
        {
            // The first phase uses the given size; later ones multiply it by mWindowDecay and 0.9
            // to 1.1, so 0.5 with decay 0.8 becomes about 0.36 to 0.44.
            mWindowSize *= mWindowDecay * FRandom.Generic.RangeFloat(0.9f, 1.1f);
        }

        if (mWindowSize > 1)
        {
            mWindowSize = 1;
        }

        // Keeps the window out of the first 30% of the bar, reduced for wide windows so the lower
        // bound never exceeds 1 - size: size 0.5 gives a start in 0.3 to 0.5, while size 0.8
        // forces a start of exactly 0.2 and a window from 0.2 to 1.0.
        float placementMargin = 0.3f;

        if (placementMargin + mWindowSize > 1)
        {
            placementMargin = (1 - mWindowSize);
        }

        mMinWindow = FRandom.Generic.RangeFloat(placementMargin, 1 - mWindowSize);

        mMaxWindow = mMinWindow + mWindowSize;

        SetWindow(mMinWindow, mMaxWindow);
    }

    protected void AddInput()
    {
        if (FApp.World == null)
        {
            return;
        }

        // A press counts when the elapsed fraction lies within the window, bounds included; 0.5 s
        // into a 1 s phase gives 0.5, a hit for a 0.4 to 0.6 window.
        float percentage = mTimer / mTimeLimit;

        if (mMinWindow <= percentage && percentage <= mMaxWindow)
        {
            // Presses inside the window only count while mInputCount equals mCurrentPhase;
            // otherwise they are ignored rather than failing.
            if (mInputCount == mCurrentPhase)
            {
                mPhaseLights[mInputCount].SetSprite("BoltCutterButtonOn.png");
                FUnit initiatingUnit = FApp.World.GetUnit(InitiatingUnitID);
                initiatingUnit?.PlaySoundSet("PromptBoltCuttersCut", 1, 1, false, true);

                ++mInputCount;

                // Reaching mNumberPhases hits succeeds; otherwise the next phase starts at once
                // with a new, shrunken window and a fresh timer.
                if (mInputCount >= mNumberPhases)
                {
                    Result = Results.Success;
                    CallResultHandler();
                }
                else
                {
                    CalculateNextPhase();
                }
            }
        }
        else
        {
            // Any press outside the window fails the run immediately.
            Result = Results.Fail;
            CallResultHandler();
        }
    }

    public virtual void HandleColliderPress(FUICollider collider, FTouch touch)
    {
        // Any press on the screen collider is treated as a cut attempt, wherever it lands.
        AddInput();
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }

        if (FApp.Keymapper == null)
        {
            return;
        }

        // The mapped "Cancel" key reports Fail rather than Cancel, so the handler receives
        // Failure.
        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("Cancel"), EventModifiers.None, true, true))
        {
            Result = Results.Fail;
            CallResultHandler();
            return;
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        FWorld world = FApp.World;
        if (world == null || world.Paused)
        { return; }

        if (e == null || e.RewiredPlayer == null)
        {
            return;
        }

        FPlayer player = world.GetPlayer(OwnerPlayerID);
        // Only events from the owning player's Rewired player are handled, so other controllers
        // can't drive this panel.
        if (player == null || player.RewiredPlayer != e.RewiredPlayer)
        {
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, cConfirmAction, true, true))
        {
            AddInput();
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, cCancelAction, true, true))
        {
            // As with the keyboard, the cancel action reports Fail rather than Cancel.
            Result = Results.Fail;
            CallResultHandler();
            return;
        }
    }

    protected void OnPromptArtChanged()
    {
        // Outside gamepad mode the glyph is the mouse button; in gamepad mode it shows the confirm
        // action's glyph for the owner's Rewired player, and a missing world, player or Rewired
        // player leaves the glyph unchanged.
        if (!FInputManager.GamepadMode)
        {
            mInputGlyph.SetSprite("MouseButton0.png");
            return;
        }

        FWorld world = FApp.World;
        if (world == null)
        { return; }

        FPlayer player = world.GetPlayer(OwnerPlayerID);
        if (player == null)
        {
            return;
        }

        Rewired.Player rewiredPlayer = player.RewiredPlayer;
        if (rewiredPlayer == null)
        {
            return;
        }

        string smallGlyph = FInputManager.Instance.GetSmallGlyph(cConfirmAction, rewiredPlayer);
        mInputGlyph.SetSprite(smallGlyph);
    }

    protected void OnInputModeChanged(bool gamepad)
    {
        if (gamepad)
        {
            OnPromptArtChanged();
        }
        else
        {
            mInputGlyph.SetSprite("MouseButton0.png");
        }
    }

    /// <summary>
    /// Activating disables the world collider and moves this collider under the HUD, to the bottom
    /// of it. Deactivating re-enables it; when the world is already gone (quitting to the main menu
    /// mid-cut takes the panel down with the page after the world), there is no page to re-enable.
    /// </summary>
    protected void SetWholeScreenCollider(bool active)
    {
        if (active)
        {
            mWholeScreenCollider.AddSignalPress(HandleColliderPress);

            if (FApp.PageWorld != null && FApp.PageWorld.HUDContainer != null)
            {
                mWholeScreenCollider.SetParent(FApp.PageWorld.HUDContainer);
                mWholeScreenCollider.MoveToBottom();
                FApp.PageWorld.EnableWorldCollider(false);
            }
        }
        else
        {
            FApp.PageWorld?.EnableWorldCollider(true);
            mWholeScreenCollider.Unparent();
            mWholeScreenCollider.RemoveSignalPress(HandleColliderPress);
        }
    }
}
