/*
 * Base class for full-screen UI pages. It builds optional black letterbox bars, tweens a dialog
 * node in and out in a chosen transition style, and shows floating text labels (flyoffs) such as
 * damage numbers. Adding the page to the stage subscribes HandleUpdate to the frame signal and
 * marks it On; removing it unsubscribes. Each update re-projects world-anchored flyoffs.
 * Subclasses pass their dialog to the protected TransitionIn and TransitionOut overloads, and
 * finishing an out-transition removes the page from the HUD. Flyoffs either wait in a queue
 * drained by one coroutine or are shown at once, and each returns its pooled record when its
 * action sequence ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FUIPage : FNode
{
    /// <summary>
    /// Picks how a dialog moves in TransitionIn and TransitionOut. Left, Right, Top and Bottom
    /// slide from just beyond the dialog's own extents, and the Position variants use
    /// TransitionInPosition and TransitionOutPosition. None matches no case in either switch, so it
    /// starts no tween.
    /// </summary>
    public enum TransitionStyles
    {
        None,
        Fade,
        Left,
        Right,
        Top,
        Bottom,
        Position,
        FadePosition,
        Scale,
        ScalePosition
    }

    /// <summary>
    /// Default duration in seconds for AnimateLetterboxBars when its animTime argument is negative.
    /// </summary>
    public const float cLetterboxAnimTime = 0.35f;
    /// <summary>
    /// Label font size used by AllocateButton.
    /// </summary>
    public const float cTextSize = 36f;

    protected bool mHandlingResize;

    /// <summary>
    /// Each letterbox bar is a node holding a collider and a black sprite, both stretched to the
    /// bar in LayoutPage. The bars stay unparented until AddLetterboxBars or AnimateLetterboxBars
    /// attaches them.
    /// </summary>
    protected FNode mLetterboxTopBar;
    protected FUICollider mLetterboxTopBarCollider;
    protected FSprite mLetterBoxTopBarBackground;

    protected FNode mLetterboxBottomBar;
    protected FUICollider mLetterboxBottomBarCollider;
    protected FSprite mLetterboxBottomBarBackground;

    /// <summary>
    /// Backs DoTransition. When false, the next TransitionIn skips its tween, completes at once and
    /// sets this back to true.
    /// </summary>
    protected bool mDoTransition;
    
    protected int mPageDepth;

    protected bool mHackDepth;

    /// <summary>
    /// Handle of the running ProcessFlyoffQueue coroutine, or null when none runs;
    /// QueueFlyoffStringNew starts one only when this is null.
    /// </summary>
    protected Coroutine mFlyoffRoutine;

    protected bool mDarkened = false;

    /// <summary>
    /// Flyoffs whose labels are on screen. SyncFlyoffPositions walks this list each update, and the
    /// cleanup action removes each entry before its record is freed.
    /// </summary>
    protected List<FFlyoffString> mActiveFlyoffs = new List<FFlyoffString>();
    /// <summary>
    /// Flyoffs waiting for ProcessFlyoffQueue, shown in the order they were queued.
    /// </summary>
    protected Queue<FFlyoffString> mFlyoffQueue = new Queue<FFlyoffString>();

    /// <summary>
    /// Starts off, with the fade defaults, and builds both letterbox bars, but neither bar is
    /// parented to the page here.
    /// </summary>
    public FUIPage(string n) 
    {
        Name = n;
        On = false;

        SetDefaultTransitionInFade();
        mDarkened = false;
        DarkenLower = false;
        TransitionInInProgress = false;
        TransitionOutInProgress = false;

        mLetterboxTopBar = new FNode();
        mLetterboxTopBarCollider = new FUICollider("", false);
        mLetterboxTopBarCollider.SetParent(mLetterboxTopBar);
        mLetterBoxTopBarBackground = new FSprite("WhiteSquare.png");
        mLetterBoxTopBarBackground.SetParent(mLetterboxTopBar);
        mLetterBoxTopBarBackground.Color = UnityEngine.Color.black;

        mLetterboxBottomBar = new FNode();
        mLetterboxBottomBarCollider = new FUICollider("", false);
        mLetterboxBottomBarCollider.SetParent(mLetterboxBottomBar);
        mLetterboxBottomBarBackground = new FSprite("WhiteSquare.png");
        mLetterboxBottomBarBackground.SetParent(mLetterboxBottomBar);
        mLetterboxBottomBarBackground.Color = UnityEngine.Color.black;
    }

    public FUIPage.TransitionStyles TransitionStyle { get; set; }

    public bool DoTransition { 
		get
		{
		    return mDoTransition;
		}
		set
		{
		    mDoTransition = value;
		}
	}

    public UnityEngine.Vector2 TransitionInPosition { get; set; }

    public GoEaseType TransitionDialogInEaseType { get; set; }

    public float TransitionDialogInTime { get; set; }

    public float TransitionFadeInTime { get; set; }

	public UnityEngine.Vector2 TransitionOutPosition { get; set; }

    public GoEaseType TransitionDialogOutEaseType { get; set; }

    public float TransitionDialogOutTime { get; set; }

    public float TransitionFadeOutTime { get; set; }

    /// <summary>
    /// True while either direction is running; HandleAddedToStage clears both flags.
    /// </summary>
    public bool IsTransitioning => TransitionInInProgress || TransitionOutInProgress;

    public bool TransitionInInProgress { get; set; }

    public bool TransitionOutInProgress { get; set; }

    public bool On { get; set; }

    /// <summary>
    /// Compares by reference against the HUD's current top page.
    /// </summary>
    public bool IsTopPage => FApp.HUD.TopPage == this;

    public bool Darkened => mDarkened;

    public bool DarkenLower { get; set; }

    /// <summary>
    /// Docks each 150-unit bar to the top or bottom edge at full screen width and fits its collider
    /// and sprite to it. It then sets the extents to a screen-sized rectangle centered on the
    /// origin; for example, 1920x1080 gives x -960, y -540, width 1920, height 1080.
    /// </summary>
    public virtual void LayoutPage() {
        mLetterboxTopBar.DockInside(this, InnerDock.top, Futile.Screen.Width, 150f);
        mLetterboxTopBarCollider.ExpandToFill(mLetterboxTopBar);
        mLetterBoxTopBarBackground.ExpandToFill(mLetterboxTopBar);
        mLetterboxBottomBar.DockInside(this, InnerDock.bottom, Futile.Screen.Width, 150f);
        mLetterboxBottomBarCollider.ExpandToFill(mLetterboxBottomBar);
        mLetterboxBottomBarBackground.ExpandToFill(mLetterboxBottomBar);
        MarkDirtyRecursive();
        _mExtentsDoNotCallDirectly.Set(Futile.Screen.Width * -0.5f, Futile.Screen.Height * -0.5f, Futile.Screen.Width, Futile.Screen.Height);
    }

    /// <summary>
    /// Fade style with zero in and out positions, a back-out ease in and a back-in ease out, 0.25 s
    /// dialog tweens and shorter fade times; the constructor applies these.
    /// </summary>
    protected void SetDefaultTransitionInFade() {
        TransitionStyle = FUIPage.TransitionStyles.Fade;
        TransitionInPosition = UnityEngine.Vector2.zero;
        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionOutPosition = UnityEngine.Vector2.zero;
        TransitionDialogOutEaseType = GoEaseType.BackIn;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionFadeInTime = 0.15f;
        TransitionFadeOutTime = 0.1f;
    }

    /// <summary>
    /// Switches to sliding from the right. Unlike the fade defaults, it leaves TransitionInPosition
    /// and TransitionOutPosition as they were.
    /// </summary>
    protected void SetDefaultTransitionInRight()
    {
        TransitionStyle = FUIPage.TransitionStyles.Right;
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;
    }

    protected override bool HasConstraintError()
    {
        return false;
    }

    /// <summary>
    /// Both transition flags are reset before the update handler is attached. Removing HandleUpdate
    /// first keeps a page that is added twice from receiving two callbacks per frame.
    /// </summary>
    public override void HandleAddedToStage()
    {
        TransitionInInProgress = false;
        TransitionOutInProgress = false;
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
        base.HandleAddedToStage();
        On = true;
        Color = UnityEngine.Color.white;
        
        // Reports the page name as a screen view each time the page is added.
        FApp.TrackScreenView(Name);
    }

    public override void SelfResizeExtents()
    {
        // The rectangle starts at minus half the screen size, so its center, and therefore the
        // page Position, is the origin.
        _mExtentsDoNotCallDirectly.Set(Futile.Screen.Width * -0.5f, Futile.Screen.Height * -0.5f, Futile.Screen.Width, Futile.Screen.Height);

        Position = _mExtentsDoNotCallDirectly.center;
    }

	public override void HandleRemovedFromStage()
	{
        // Detaching the update handler stops flyoff syncing while the page is off stage.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		base.HandleRemovedFromStage();
        On = false;
	}

	protected override void HandleUpdate()
	{
        base.HandleUpdate();
        // Runs after the base update so world-anchored flyoff labels follow their world points
        // every frame.
        SyncFlyoffPositions();
	}

    /// <summary>
    /// Returns where a dialog rests once it has transitioned in: the configured
    /// TransitionInPosition for the three Position styles and the origin for all others.
    /// </summary>
    protected UnityEngine.Vector2 GetTransitionInPosition(FNode node, FUIPage.TransitionStyles transitionStyle) {
        switch (transitionStyle)
        {
            case FUIPage.TransitionStyles.Fade:
                return UnityEngine.Vector2.zero;
            case FUIPage.TransitionStyles.Position:
            case FUIPage.TransitionStyles.FadePosition:
            case FUIPage.TransitionStyles.ScalePosition:
                return TransitionInPosition;
            case FUIPage.TransitionStyles.Left:
            case FUIPage.TransitionStyles.Right:
            case FUIPage.TransitionStyles.Top:
            case FUIPage.TransitionStyles.Bottom:
                return UnityEngine.Vector2.zero;
            case FUIPage.TransitionStyles.Scale:
                return UnityEngine.Vector2.zero;
        }
        return UnityEngine.Vector2.zero;
    }

    /// <summary>
    /// Returns the off-screen or end point of a transition. Edge styles push the node one unit past
    /// its own width or height; for example, a dialog 800 wide gives x 801 with Right and x -801
    /// with Left. With a null node, and for Fade and Scale, it returns the origin.
    /// </summary>
    protected UnityEngine.Vector2 GetTransitionOutPosition(FNode node, FUIPage.TransitionStyles transitionStyle) {
        switch (transitionStyle)
        {
            case FUIPage.TransitionStyles.Fade:
                return UnityEngine.Vector2.zero;
            case FUIPage.TransitionStyles.Position:
            case FUIPage.TransitionStyles.FadePosition:
            case FUIPage.TransitionStyles.ScalePosition:
                return TransitionOutPosition;
            case FUIPage.TransitionStyles.Left:
            case FUIPage.TransitionStyles.Right:
            case FUIPage.TransitionStyles.Top:
            case FUIPage.TransitionStyles.Bottom:
                if (node != null) {
                    var position = UnityEngine.Vector2.zero;
                    if (transitionStyle == FUIPage.TransitionStyles.Left) {
                        position.x = -node.Extents.width - 1f;
                    } else if (transitionStyle == FUIPage.TransitionStyles.Right) {
                        position.x = node.Extents.width + 1f;
                    } else if (transitionStyle == FUIPage.TransitionStyles.Top) {
                        position.y = node.Extents.height + 1f;
                    } else if (transitionStyle == FUIPage.TransitionStyles.Bottom) {
                        position.y = -node.Extents.height - 1f;
                    }
                    return position;
                } else {
                    return UnityEngine.Vector2.zero;
                }
            case FUIPage.TransitionStyles.Scale:
                return UnityEngine.Vector2.zero;
        }
        return UnityEngine.Vector2.zero;
    }

	public virtual void TransitionIn()
	{
	}

    protected virtual void TransitionIn(FNode dialog)
    {
        TransitionIn(dialog, this.TransitionDialogInTime, this.TransitionFadeInTime, this.TransitionStyle);
    }

	/// <summary>
	/// Animates a dialog to its rest position and calls OnCompleteTransitionIn when the tween ends,
	/// which clears TransitionInInProgress.
	/// </summary>
	protected virtual void TransitionIn(FNode dialog, float dialogTime, float fadeTime, FUIPage.TransitionStyles transitionStyle)
	{
        // A false DoTransition makes this call a one-off skip: the flag is set back to true, and
        // ForceTransitionComplete clears the in-progress flag without animating.
        if (DoTransition == false) {
            if (On == false) {
                Debug.Log("TransitionIn not performed because On is false");
            }
            DoTransition = true;
            ForceTransitionComplete();
            return;
        }
        TransitionInInProgress = true;

        // Both end points are computed up front because the slide and ScalePosition cases start
        // from the out point and end at the in point.
        UnityEngine.Vector2 transitionInPosition = GetTransitionInPosition(dialog, transitionStyle);
        UnityEngine.Vector2 transitionOutPosition = GetTransitionOutPosition(dialog, transitionStyle); 

        if (dialog == null) return;

        switch (transitionStyle) {
            case FUIPage.TransitionStyles.Fade:
            case FUIPage.TransitionStyles.FadePosition:
                if (dialog != null) {
                    dialog.Position = transitionInPosition;
                    dialog.Alpha = 0f;
                    // Fade and FadePosition place the dialog at its rest point and tween only
                    // Alpha from 0 to 1 over dialogTime, with no ease type set.
                    Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Alpha", 1f).onComplete(new System.Action<AbstractGoTween>(OnCompleteTransitionIn)));
                }
                break;

            case FUIPage.TransitionStyles.Left:
            case FUIPage.TransitionStyles.Right:
            case FUIPage.TransitionStyles.Top:
            case FUIPage.TransitionStyles.Bottom:
            case FUIPage.TransitionStyles.Position:
                if (dialog != null) {
                    dialog.Position = transitionOutPosition;
                    Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", transitionInPosition).setEaseType(TransitionDialogInEaseType).onComplete(new System.Action<AbstractGoTween>(OnCompleteTransitionIn)));
                }
                break;

            case FUIPage.TransitionStyles.Scale:
                if (dialog != null) {
                    dialog.Position = transitionInPosition;
                    // Scale grows the dialog from zero at its rest point.
                    dialog.Scale = 0f;
                    Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Scale", 1f).setEaseType(TransitionDialogInEaseType).onComplete(new System.Action<AbstractGoTween>(OnCompleteTransitionIn)));
                }
                break;

            case FUIPage.TransitionStyles.ScalePosition:
                if (dialog != null) {
                    dialog.Position = transitionOutPosition;
                    // Starts at 0.01 rather than 0 while also travelling from the out point to the
                    // rest point.
                    dialog.Scale = 0.01f;
                    Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", transitionInPosition).floatProp("Scale", 1f).setEaseType(TransitionDialogInEaseType).onComplete(new System.Action<AbstractGoTween>(OnCompleteTransitionIn)));
                }
                break;

        }
	}
    
	public virtual void TransitionOut() 
    {
	}

    protected virtual void TransitionOut(FNode dialog)
    {
        TransitionOut(dialog, this.TransitionDialogOutTime, this.TransitionFadeOutTime, this.TransitionStyle);
    }

    /// <summary>
    /// Reverses TransitionIn. Each style tweens the dialog from wherever it is now toward its out
    /// point, zero alpha or zero scale, and OnCompleteTransitionOut then removes the page from the
    /// HUD.
    /// </summary>
    protected virtual void TransitionOut(FNode dialog, float dialogTime, float fadeTime, FUIPage.TransitionStyles transitionStyle)
	{
        // Repeat calls are ignored while an out-transition runs, so this path removes the page
        // only once.
        if (TransitionOutInProgress) return;
        TransitionOutInProgress = true;

        UnityEngine.Vector2 position = GetTransitionOutPosition(dialog, transitionStyle);
        switch (transitionStyle) {
            case FUIPage.TransitionStyles.Fade:
            case FUIPage.TransitionStyles.FadePosition:
                if (dialog != null) {
                    Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Alpha", 0f).onComplete(new System.Action<AbstractGoTween>(OnCompleteTransitionOut)));
                }
                break;

            case FUIPage.TransitionStyles.Left:
            case FUIPage.TransitionStyles.Right:
            case FUIPage.TransitionStyles.Top:
            case FUIPage.TransitionStyles.Bottom:
            case FUIPage.TransitionStyles.Position:
                if (dialog != null) {
                    Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", position).setEaseType(TransitionDialogOutEaseType).onComplete(new System.Action<AbstractGoTween>(OnCompleteTransitionOut)));
                }
                break;

            case FUIPage.TransitionStyles.Scale:
                if (dialog != null) {
                    Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Scale", 0f).setEaseType(TransitionDialogOutEaseType).onComplete(new System.Action<AbstractGoTween>(OnCompleteTransitionOut)));
                }
                break;

            case FUIPage.TransitionStyles.ScalePosition:
                if (dialog != null) {
                    Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", position).floatProp("Scale", 0f).setEaseType(TransitionDialogOutEaseType).onComplete(new System.Action<AbstractGoTween>(OnCompleteTransitionOut)));
                }
                break;
        }
    }

    public virtual void StopAllTransitions()
	{
	}

    /// <summary>
    /// Clears TransitionInInProgress by running the in-completion handler with no tween.
    /// </summary>
    public virtual void ForceTransitionComplete()
    {
        OnCompleteTransitionIn(null);
    }

    protected virtual void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		TransitionInInProgress = false;
	}

    /// <summary>
    /// Completion callback for out-tweens; the parameterless overload below does the same for
    /// callers that have no tween.
    /// </summary>
    protected virtual void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        TransitionOutInProgress = false;
        FApp.HUD.RemovePage(this);
    }

    protected virtual void OnCompleteTransitionOut()
    {
        TransitionOutInProgress = false;
        FApp.HUD.RemovePage(this);
    }

    public virtual void TweenColor(Color color, float duration)
    {
        // Kills running tweens first so that no older tween competes with the new linear color
        // tween.
        KillTweens(false);
        var action = new FEntityActionTweenPropertyToColor(duration, "Color", color, GoEaseType.Linear);
        AddAction(action);
    }

    /// <summary>
    /// Takes a flyoff record from the pool, fills it as screen-anchored with the default style at
    /// size 48, equal start and end positions and no delay, then queues it. A coroutine is started
    /// only when none is running; a running one picks up the new entry in its loop.
    /// </summary>
    public void QueueFlyoffStringNew(FlyoffTypes type, string text, Color color, UnityEngine.Vector3 startPosition, int value, int targetID)
    {
        var f = FFlyoffString.Get();
        f.Type = type;
        f.Font = "DefaultStyle";
        f.FontSize = 48;
        f.Text = text;
        f.Color = color;
        f.StartPosition = startPosition;
        f.EndPosition = startPosition;
        f.EndScale = 1f;
        f.Delay = 0f;
        f.AnchorType = FFlyoffString.AnchorTypes.Screen;
        f.Value = value;
        f.TargetID = targetID;

        mFlyoffQueue.Enqueue(f);
        if (mFlyoffRoutine == null)
        {
            mFlyoffRoutine = FGameUtil.StartCoroutine(ProcessFlyoffQueue());
        }
    }
    /// <summary>
    /// Projects targetUnit's visible position to the screen, adds offset, and clamps the result, in
    /// UI coordinates, inside the camera's pixel rectangle shrunk by margin on each side before
    /// queueing. Returns without queueing when either unit is null.
    /// </summary>
    public void QueueFlyoffStringNew(FlyoffTypes type, string text, int value, FUnit camUnit, FUnit targetUnit, Color color, UnityEngine.Vector3 offset, UnityEngine.Vector2 margin)
    {
        if (camUnit == null || targetUnit == null) return;

        UnityEngine.Camera cam;
        // Uses the camera for camUnit when it is a player control unit, otherwise the target's own
        // camera.
        if (camUnit.IsAPlayerControlUnit()) cam = camUnit.World.GetCameraForControlUnit(camUnit);
        else cam = targetUnit.World.GetCameraForControlUnit(targetUnit);

        var unitPosition = camUnit.World.GetScreenPosition(cam, targetUnit.VisPosition);
        unitPosition = unitPosition + offset;
        // Example: a pixel rectangle from 0 to 1920 by 0 to 1080 with margin (50, 40) limits x to
        // 50..1870 and y to 40..1040 before conversion.
        var camMinX = cam.pixelRect.xMin + margin.x;
        var camMaxX = cam.pixelRect.xMax - margin.x;
        var camMinY = cam.pixelRect.yMin + margin.y;
        var camMaxY = cam.pixelRect.yMax - margin.y;
        // min is built from the left and top pixel edges and max from the right and bottom ones;
        // to match, the y clamp below takes max.y as its lower bound and min.y as its upper bound.
        var min = camUnit.World.GetUIPosition(new UnityEngine.Vector2(camMinX, camMaxY));
        var max = camUnit.World.GetUIPosition(new UnityEngine.Vector2(camMaxX, camMinY));
        var adjustedPosition = new UnityEngine.Vector3(UnityEngine.Mathf.Clamp(unitPosition.x, min.x, max.x), UnityEngine.Mathf.Clamp(unitPosition.y, max.y, min.y), unitPosition.z);

        QueueFlyoffStringNew(type, text, color, adjustedPosition, value, targetUnit.ID);
    }

    /// <summary>
    /// Shows queued flyoffs one at a time with a 0.01 s wait between them, so entries queued
    /// together appear in turn rather than all at once.
    /// </summary>
    IEnumerator ProcessFlyoffQueue()
    {
        while (mFlyoffQueue.Count > 0)
        {
            var f = mFlyoffQueue.Dequeue();
            FlyoffString(f);
            yield return new WaitForSeconds(0.01f);
        }
        // Once the queue is empty, the handle is cleared so the next QueueFlyoffStringNew call
        // starts a fresh coroutine.
        FGameUtil.StopCoroutine(mFlyoffRoutine);
        mFlyoffRoutine = null;
    }

    /// <summary>
    /// Creates and animates the label for one flyoff record and keeps the record in mActiveFlyoffs
    /// until its cleanup action runs.
    /// </summary>
    public void FlyoffString(FFlyoffString flyoffString)
    {
        float globalTimeScale = 1f;
        if (FApp.World != null)
        {
            // Durations are divided by game speed: at speed 2 the factor is 0.5, so a 0.8 s rise
            // takes 0.4 s.
            globalTimeScale = 1f / FApp.World.GameSpeed;
        }
        // The record's Text is used as a format string, with Value as argument {0}.
        var text = new FLabel(flyoffString.Font, string.Format(flyoffString.Text, flyoffString.Value), flyoffString.FontSize, true, true);
        text.sortZ = flyoffString.SortZ;
        text.Position = flyoffString.StartPosition;
        // World-anchored labels go on the world render stage at the projected point, and
        // screen-anchored ones go on the HUD UI stage. With no world loaded, the label is parented
        // to this page whatever its anchor.
        if (FApp.World != null)
        {
            if (flyoffString.AnchorType == FFlyoffString.AnchorTypes.World)
            {
                if (FApp.World.RenderStage != null)
                {
                    text.SetParent(FApp.World.RenderStage);
                    text.Position = FApp.World.GetScreenPosition(flyoffString.StartPosition);
                }
            }
            else if (flyoffString.AnchorType == FFlyoffString.AnchorTypes.Screen)
            {
                text.SetParent(FApp.HUD.UIStage);
            }
        }
        else
        {
            text.SetParent(this);
        }
        // Docks the label at its current Position within its parent, sized to the text, so the
        // parent has to be set first.
        text.DockInside(text.Parent, InnerDock.middle, text.TextWidth, text.TextHeight, text.Position);
        text.SelfResizeExtents();
        flyoffString.Label = text;
        FEntityActionSequence sequence = null;
        // Errors are tinted with the named Error color and rise 128 units over 0.8 s; after 0.5 s,
        // alpha fades over 0.3 s, so both finish together.
        if (flyoffString.Type == FlyoffTypes.Error)
        {
            text.Color = FColorNames.Get("Error");
            var pos = flyoffString.StartPosition;
            pos.y += 128f;
            sequence = new FEntityActionSequence(new FEntityAction[]
            {
                new FEntityActionSpawn(new FEntityAction[]
                {
                    new FEntityActionTweenPropertyToVector2(0.8f * globalTimeScale, "Position", pos, GoEaseType.Linear),
                    new FEntityActionSequence(new FEntityAction[]
                        {
                            new FEntityActionDelay(0.5f * globalTimeScale),
                            new FEntityActionTweenPropertyToFloat(0.3f * globalTimeScale, "Alpha", 0f, GoEaseType.QuadIn),
                        }),
                }),
            });
            // Every branch appends the cleanup action last, so it runs only after the whole
            // animation.
            sequence.AddAction(CreateFlyoffCleanupAction(flyoffString, text));
        }
        else if (flyoffString.Type == FlyoffTypes.Damage || flyoffString.Type == FlyoffTypes.Critical || flyoffString.Type == FlyoffTypes.Health)
        {
            if (flyoffString.Type == FlyoffTypes.Damage || flyoffString.Type == FlyoffTypes.Critical)
            {
                text.Color = flyoffString.Color;
            }
            else
            {
                text.Color = FColorNames.Get("Heal");
            }
            var pos = flyoffString.StartPosition;
            pos.y += 64f;
            sequence = new FEntityActionSequence(new FEntityAction[]
            {
                new FEntityActionSpawn(new FEntityAction[]
                {
                    new FEntityActionTweenPropertyToVector2(0.2f * globalTimeScale, "Position", pos, GoEaseType.Linear),
                    new FEntityActionSequence(new FEntityAction[]
                        {
                            new FEntityActionDelay(0.4f * globalTimeScale),
                            new FEntityActionTweenPropertyToFloat(0.2f * globalTimeScale, "Alpha", 0f, GoEaseType.QuadIn),
                        }),
                }),
            });
            sequence.AddAction(CreateFlyoffCleanupAction(flyoffString, text));
        }
        else
        {
            // Other types start at 0.9 alpha and shrink to 80% of EndScale, then grow back to
            // EndScale while rising 64 units, then fade out over 0.8 s.
            text.Alpha = 0.9f;
            text.Color = flyoffString.Color;
            var pos = flyoffString.StartPosition;
            pos.y += 64f;
            sequence = new FEntityActionSequence(new FEntityAction[]
            {
                new FEntityActionSpawn(new FEntityAction[]
                {
                    new FEntityActionTweenPropertyToFloat(0.2f * globalTimeScale, "Scale", flyoffString.EndScale * 0.8f, GoEaseType.QuintIn),
                }),
                new FEntityActionSpawn(new FEntityAction[]
                {
                    new FEntityActionTweenPropertyToFloat(0.2f * globalTimeScale, "Scale", flyoffString.EndScale, GoEaseType.QuintIn),
                    new FEntityActionTweenPropertyToVector2(0.2f * globalTimeScale, "Position", pos, GoEaseType.Linear),
                }),
                new FEntityActionSpawn(new FEntityAction[]
                {
                    new FEntityActionTweenPropertyToFloat(0.8f * globalTimeScale, "Alpha", 0f, GoEaseType.QuadIn),
                }),
            });
            sequence.AddAction(CreateFlyoffCleanupAction(flyoffString, text));
        }
        flyoffString.Sequence = sequence;
        text.AddAction(sequence);
        mActiveFlyoffs.Add(flyoffString);
    }

    /// <summary>
    /// Builds the final step of a flyoff sequence: detach the label, drop the record from
    /// mActiveFlyoffs and return it to the pool. Removing it from the list before Free keeps
    /// SyncFlyoffPositions from reaching a returned record.
    /// </summary>
    protected FEntityAction CreateFlyoffCleanupAction(FFlyoffString flyoffString, FLabel st)
    {
        return new FEntityActionCallMethod
        (() => 
        {
            st.Unparent();
            mActiveFlyoffs.Remove(flyoffString);
            flyoffString.Free();
        }, true);
    }

    /// <summary>
    /// Shows a fully specified flyoff at once, bypassing the queue and its 0.01 s spacing.
    /// </summary>
    public void FlyoffString(FlyoffTypes type, string font, int fontSize, string text, UnityEngine.Color color, UnityEngine.Vector3 startPosition, UnityEngine.Vector3 endPosition, float endScale, float delay, FFlyoffString.AnchorTypes anchorType = FFlyoffString.AnchorTypes.Screen, int value = -1, int targetID = -1, float sortZ = -10f)
    {
        var f = FFlyoffString.Get();
        f.Type = type;
        f.Font = font;
        f.FontSize = fontSize;
        f.Text = text;
        f.Color = color;
        f.StartPosition = startPosition;
        f.EndPosition = endPosition;
        f.EndScale = endScale;
        f.Delay = delay;
        f.AnchorType = anchorType;
        f.Value = value;
        f.TargetID = targetID;
        f.SortZ = sortZ;
        FlyoffString(f);
    }

    /// <summary>
    /// Each update re-projects world-anchored labels from their StartPosition so they stay over
    /// their world point as the camera moves. Screen-anchored labels are left to their tweens.
    /// </summary>
    protected void SyncFlyoffPositions()
    {
        foreach (var flyoff in mActiveFlyoffs)
        {
            var label = flyoff.Label;
            if (flyoff.AnchorType == FFlyoffString.AnchorTypes.World && FApp.World != null)
            {
                label.Position = FApp.World.GetScreenPosition(flyoff.StartPosition);
            }
        }
    }

    /// <summary>
    /// Creates a selection button whose text is the localized string for stringId. It falls back to
    /// stringId itself when the id is empty or the lookup returns nothing. The release handler is
    /// attached before the text is set.
    /// </summary>
    public FUIButtonSelection AllocateButton(string stringId, System.Action<FUIButton> handler)
    {
        var b = new FUIButtonSelection("Button_" + stringId, 12);
        b.SetBackground("Button001.png");
        b.SetForegroundColor(FColorNames.Get("UI.ButtonBase"));
        b.SetLabelColor(FColorNames.Get("UI.ButtonBase"));
        b.AddHandleRelease(handler);
        var buttonText = "";
        if (!string.IsNullOrEmpty(stringId)) {
            buttonText = FLoc.GetString(stringId, false);
        }
        var text = string.IsNullOrEmpty(buttonText) ? stringId : buttonText;
        b.SetText(text, "DefaultStyle", cTextSize, 8f);
        // Shifts the prompt glyph left by its own width.
        b.PromptGlyphOffset = new UnityEngine.Vector2(-b.PromptGlyphSize.x, 0f);
        return b;
    }

    /// <summary>
    /// Attaches both letterbox bars at once with no animation and moves them to the bottom of the
    /// child order.
    /// </summary>
    protected void AddLetterboxBars()
    {
        mLetterboxTopBar.SetParent(this);
        mLetterboxBottomBar.SetParent(this);
        mLetterboxTopBar.MoveToBottom();
        mLetterboxBottomBar.MoveToBottom();
    }

    /// <summary>
    /// Slides the letterbox bars in or out, and a negative animTime selects cLetterboxAnimTime.
    /// Animating in happens only when the top bar is not already on stage, so repeat calls while
    /// the bars are shown do nothing.
    /// </summary>
    protected virtual void AnimateLetterboxBars(bool animIn, bool moveToBottom = true, float animTime = -1f)
    {
        var animationTime = cLetterboxAnimTime;
        if (animTime >= 0f) animationTime = animTime;
        var overShoot = 5f;
        if (animIn && mLetterboxTopBar.OnStage == false) {
            mLetterboxTopBar.SetParent(this);
            mLetterboxBottomBar.SetParent(this);
            if (moveToBottom) {
                mLetterboxTopBar.MoveToBottom();
                mLetterboxBottomBar.MoveToBottom();
            }
            var height = Extents.height;

            // Each bar is 150 tall, so its center sits 75 beyond the page edge when fully hidden.
            // With height 1080 the top bar moves from 620 to 470 and the bottom bar from -615 to
            // -465; the top bar's positions carry an extra 5-unit overshoot.
            var topPos = (height * 0.5f) + (75f) + overShoot;
            mLetterboxTopBar.y = topPos;
            mLetterboxTopBar.StopAllActions();
            mLetterboxTopBar.AddAction(new FEntityActionTweenPropertyToFloat(animationTime, "y", topPos, topPos - 150f, GoEaseType.QuadOut));
            
            var bottomPos = (height * -0.5f) + (-75f);
            mLetterboxBottomBar.y = bottomPos;
            mLetterboxBottomBar.StopAllActions();
            // Only the bottom bar's sequence calls LetterboxBarsTransitionedIn, once its slide
            // ends.
            var bottomSeq = new FEntityActionSequence( new FEntityAction[] 
                        { 
                            new FEntityActionTweenPropertyToFloat( animationTime, "y", bottomPos, bottomPos + 150f, GoEaseType.QuadOut),
                            new FEntityActionCallMethod(() => LetterboxBarsTransitionedIn(), true),
                        });
            mLetterboxBottomBar.AddAction(bottomSeq);
        } else if (animIn == false) {
            // Animating out reverses the in-path: for height 1080 the top bar goes from 470 to 620
            // and the bottom bar from -465 to -615, and the top bar's sequence calls
            // RemoveLetterboxBars at the end.
            var height = Extents.height;

            var topPos = (height * 0.5f) + (-75f) + overShoot;
            mLetterboxTopBar.StopAllActions();
            var bottomPos = (height * -0.5f) + (75f);
            mLetterboxBottomBar.StopAllActions();
            if (mLetterboxTopBar.OnStage)
            {
                mLetterboxTopBar.y = topPos;
                var topSeq = new FEntityActionSequence(new FEntityAction[]
                        {
                            new FEntityActionTweenPropertyToFloat( animationTime, "y", topPos, topPos + 150f, GoEaseType.QuadIn),
                            new FEntityActionCallMethod(() => RemoveLetterboxBars(), true),
                        });
                mLetterboxTopBar.AddAction(topSeq);

                mLetterboxBottomBar.y = bottomPos;
                mLetterboxBottomBar.AddAction( new FEntityActionTweenPropertyToFloat( animationTime, "y", bottomPos, bottomPos - 150f, GoEaseType.QuadIn));
            }
            else
            {
                // Bars that are not on stage are snapped to their hidden positions and unparented
                // at once.
                mLetterboxTopBar.y = topPos + 150f;
                mLetterboxBottomBar.y = bottomPos - 150f;
                RemoveLetterboxBars();
            }
        }
    }

    protected virtual void RemoveLetterboxBars()
    {
        mLetterboxTopBar.Unparent();
        mLetterboxBottomBar.Unparent();
    }

    /// <summary>
    /// Hook that runs once the bars' in-animation finishes; it does nothing here.
    /// </summary>
    public virtual void LetterboxBarsTransitionedIn()
    {
    }

    /// <summary>
    /// Returns whether the page consumed the back key; the base page never does.
    /// </summary>
    public virtual bool HandleBackKey()
    {
        return false;
    }

    /// <summary>
    /// Tints the page to half grey. The flag makes repeat calls no-ops, and UnDarken restores white
    /// only while the flag is set.
    /// </summary>
    public virtual void Darken()
    {
        if (mDarkened == true) return;
        mDarkened = true;
        this.Color = new UnityEngine.Color(0.5f, 0.5f, 0.5f);
    }

    public virtual void UnDarken()
    {
        if (mDarkened == false) return;
        mDarkened = false;
        this.Color = Color.white;
    }

    public override int RequiredInputMapCategoryID => 2;

    /// <summary>
    /// Stores depth, or 999 whenever mHackDepth is set.
    /// </summary>
    public virtual void SetPageDepth(int depth)
    {
        mPageDepth = mHackDepth ? 999 : depth;
    }
}
