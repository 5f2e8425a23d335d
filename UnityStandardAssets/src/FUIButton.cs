/*
 * Builds a pressable UI button from a child content node that holds an optional background,
 * foreground, focus sprite and label, plus a child FUICollider sized from the button. The
 * collider's press, move, release and cancel signals are routed into the HandleTouch methods.
 * Those methods tween the content node's scale between ScalePressed and ScaleNormal, then invoke
 * the tap, move, release or cancel handlers registered through the Add and Remove methods.
 * mEnabled gates touch and gamepad handling. Each visual is created on the first Set call that
 * gives it a non-empty name; later calls only restyle it.
 */
using System;
using UnityEngine;

public class FUIButton : FDimNode
{
    /// <summary>
    /// Default additive tint used by the parameterless Flash overload.
    /// </summary>
    public static readonly Color HintTint = new Color(0.5f, 0.7f, 0.5f, 0f);

    /// <summary>
    /// Tint that FlashNewlyActive pulses towards when useColor is true.
    /// </summary>
    public static readonly Color NewlyActiveTint = new Color(0.7f, 0.9f, 0.7f, 0f);

    /// <summary>
    /// Distance from the collider rectangle, in the collider's local units, within which ending a
    /// touch still counts as a release rather than a cancel; FUICollider.AddSignalRelease also
    /// applies this value.
    /// </summary>
    public const float cDefaultReleaseActivationDistance = 150f;

    /// <summary>
    /// Parent of every visual child; press tweens scale this node rather than the button, so the
    /// collider, which is parented to the button itself, keeps its size while pressed.
    /// </summary>
    protected FNode mScalableContents;

    protected FSlicedSprite mBackground;

    protected FSlicedSprite mForeground;

    protected FSlicedSprite mFocusSprite;

    protected FLabel mLabel;

    protected FUICollider mCollider;

    /// <summary>
    /// Multiplier applied to the button extents when SelfResizeExtents sizes the collider.
    /// </summary>
    protected Vector2 mColliderScale = Vector2.one;

    protected bool mEnabled;

    protected FGameObjectNode mHighlightFX;

    protected FGameObjectNode mPressFX;

    /// <summary>
    /// Handler lists; the Add methods remove a delegate before adding it, so adding the same
    /// delegate twice still invokes it once per event.
    /// </summary>
    protected event Action<FUIButton, Vector2> mHandleTap;

    protected event Action<FUIButton, Vector2> mHandleMove;

    protected event Action<FUIButton> mHandleRelease;

    protected event Action<FUIButton> mHandleCancel;

    public Color BackgroundColorNormal { get; set; }

    public Color BackgroundColorPressed { get; set; }

    public Color ForegroundColorNormal { get; set; }

    public Color ForegroundColorPressed { get; set; }

    public Color LabelColorNormal { get; set; }

    public Color LabelColorPressed { get; set; }

    public Vector2 ScaleNormal { get; set; }

    public Vector2 ScalePressed { get; set; }

    public float TweenTime { get; set; }

    public int Data { get; set; }

    public FLabel Label
    {
        get
        {
            return mLabel;
        }
    }

    public string Text
    {
        get
        {
            if (mLabel == null)
                return string.Empty;
            return mLabel.Text;
        }
    }

    public bool Enabled
    {
        get
        {
            return mEnabled;
        }
    }

    public Vector2 ColliderScale
    {
        get
        {
            return mColliderScale;
        }
        set
        {
            SetColliderScale(value);
        }
    }

    public FUICollider Collider
    {
        get
        {
            return mCollider;
        }
    }

    public float HighlightFXScale { get; set; }

    /// <summary>
    /// Name gets the "Button" prefix only for a non-empty argument; the child node names below are
    /// built from Name, so they follow whatever Name holds at this point.
    /// </summary>
    public FUIButton(string name)
    {
        if (string.IsNullOrEmpty(name) == false)
        {
            Name = "Button" + name;
        }

        BackgroundColorNormal = Color.white;
        BackgroundColorPressed = new Color(0.8f, 0.8f, 0.8f);
        ForegroundColorNormal = Color.white;
        ForegroundColorPressed = Color.grey;
        LabelColorNormal = Color.white;
        LabelColorPressed = Color.grey;
        ScaleNormal = Vector2.one;
        ScalePressed = Vector2.one * 0.95f;
        TweenTime = 0.05f;
        HighlightFXScale = 1f;

        // The content node must exist before any Set method runs, because every visual is parented
        // to it and sized against it.
        mScalableContents = new FNode(Name + ".ScalableContents");
        mScalableContents.SetParent(this);
        mScalableContents.ExpandToFill(this);

        mCollider = new FUICollider(Name);
        mCollider.AddSignalPress(HandleTouchBegin);
        mCollider.AddSignalMove(HandleTouchMove);
        mCollider.AddSignalRelease(HandleTouchRelease);
        mCollider.AddSignalCancel(HandleTouchCancel);
        // AddSignalRelease above already resets the collider's distance, so this assignment must
        // come after it to stick.
        mCollider.ReleaseActivationDistance = FUIButton.cDefaultReleaseActivationDistance;
        mCollider.SetParent(this);
        mCollider.ExpandToFill(this);

        // Base button starts enabled
        Data = -1;
        mEnabled = true;
    }

    public static FUIButton.GetTopHudPageDelegate TopHudPage = null;

    public static Vector2 DefaultSize = new Vector2(300, 72);

    public delegate FNode GetTopHudPageDelegate();

    /// <summary>
    /// A null or empty name does nothing; the first call creates a sprite filling the content node,
    /// later calls only swap the sprite, and both reset the colour to BackgroundColorNormal.
    /// </summary>
    public virtual void SetBackground(string background)
    {
        if (string.IsNullOrEmpty(background) == false)
        {
            if (mBackground == null)
            {
                mBackground = new FSlicedSprite(Name + ".Background", background);
                mBackground.SetParent(mScalableContents);
                mBackground.ExpandToFill(mScalableContents);
            }
            else
            {
                mBackground.SetSprite(background);
            }

            mBackground.Color = BackgroundColorNormal;
        }
    }

    /// <summary>
    /// Running tweens on the background are stopped first so they cannot overwrite the new colour;
    /// normal and pressed colours are both set, and they are stored even without a background so a
    /// later SetBackground uses them.
    /// </summary>
    public void SetBackgroundColor(Color backgroundColor)
    {
        if (mBackground != null)
        {
            Go.killAllTweensWithTarget(mBackground);
            mBackground.Color = backgroundColor;
        }

        BackgroundColorNormal = backgroundColor;
        BackgroundColorPressed = backgroundColor;
    }

    /// <summary>
    /// Does nothing when no background exists, and the alpha is not stored for a background created
    /// later.
    /// </summary>
    public void SetBackgroundAlpha(float alpha)
    {
        if (mBackground != null)
        {
            Go.killAllTweensWithTarget(mBackground);
            mBackground.Alpha = alpha;
        }
    }

    /// <summary>
    /// The margin is applied on every side against the button's current size: a margin of 10 on a
    /// 300x72 button docks a centered 280x52 foreground.
    /// </summary>
    public void SetForegroundMargins(float margin)
    {
        if (mForeground != null)
        {
            float fgWidth = margin * 2;
            mForeground.DockInside(mScalableContents, InnerDock.Center, this.Width - fgWidth, this.Height - fgWidth, 0, 0);
        }
    }

    public void SetForegroundMargins(InnerDock dock, Vector2 size, Vector2 offset)
    {
        if (mForeground != null)
        {
            mForeground.DockInside(mScalableContents, dock, size, offset);
        }
    }

    /// <summary>
    /// expandToFill only matters on the call that creates the sprite; when false, this method
    /// leaves it unsized and SetForegroundMargins can dock it.
    /// </summary>
    public void SetForeground(string foreground, bool expandToFill = true)
    {
        if (string.IsNullOrEmpty(foreground) == false)
        {
            if (mForeground == null)
            {
                mForeground = new FSlicedSprite(Name + ".Foreground", foreground);
                mForeground.SetParent(mScalableContents);

                if (expandToFill)
                {
                    mForeground.ExpandToFill(mScalableContents);
                }
            }
            else
            {
                mForeground.SetSprite(foreground);
            }

            mForeground.Color = ForegroundColorNormal;
        }
    }

    public void SetForegroundColor(Color foregroundColor)
    {
        if (mForeground != null)
        {
            Go.killAllTweensWithTarget(mForeground);
            mForeground.Color = foregroundColor;
        }

        ForegroundColorNormal = foregroundColor;
        ForegroundColorPressed = foregroundColor;
    }

    public void SetLabelColor(Color c)
    {
        if (mLabel != null)
        {
            Go.killAllTweensWithTarget(mLabel);
            mLabel.Color = c;
        }

        LabelColorNormal = c;
        LabelColorPressed = c;
    }

    /// <summary>
    /// Each call re-docks the focus sprite centered at size; it is parented at once, OnLoseFocus
    /// detaches it and OnGetFocus re-attaches it.
    /// </summary>
    public void SetFocusSprite(string spriteName, Vector2 size)
    {
        if (string.IsNullOrEmpty(spriteName) == false)
        {
            if (mFocusSprite == null)
            {
                mFocusSprite = new FSlicedSprite(Name + ".FocusSprite", spriteName);
                mFocusSprite.SetParent(mScalableContents);
                mFocusSprite.DockInside(mScalableContents, InnerDock.Center, size, 0, 0);
            }
            else
            {
                mFocusSprite.SetSprite(spriteName);
                mFocusSprite.DockInside(mScalableContents, InnerDock.Center, size, 0, 0);
            }
        }
    }

    public void SetFocusSpriteExtent(Vector2 size, Vector2 offset)
    {
        if (mFocusSprite != null)
        {
            mFocusSprite.DockInside(mScalableContents, InnerDock.Center, size, offset);
        }
    }

    /// <summary>
    /// The stored scale only takes effect in SelfResizeExtents, so the node tree is marked dirty to
    /// have its layout recomputed.
    /// </summary>
    public void SetColliderScale(Vector2 scale)
    {
        mColliderScale = scale;
        MarkDirtyRecursive();
    }

    /// <summary>
    /// The collider is centered on the button at extents times ColliderScale: 300x72 extents with a
    /// scale of (1.2, 1.5) give a 360x108 touch area larger than the visuals.
    /// </summary>
    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents();
        mCollider.DockInside(this, InnerDock.Center, Extents.width * mColliderScale.x, Extents.height * mColliderScale.y, 0, 0);
    }

    public void JustifyText(Sides jx, Sides jy = Sides.CenterY)
    {
        if (mLabel != null)
            mLabel.Justify(jx, jy);
    }

    /// <summary>
    /// The label is built only on the first call, inset by border; later calls ignore font,
    /// pointSize and border and only update the text and reset the colour to LabelColorNormal.
    /// </summary>
    public void SetText(string text, string font, float pointSize, float border = 8)
    {
        if (mLabel == null)
        {
            mLabel = new FLabel(Name + ".Label", font, text, pointSize, true, true);
            mLabel.SetParent(mScalableContents);
            mLabel.ExpandToFill(mScalableContents, -border, -border);
        }

        mLabel.Color = LabelColorNormal;
        mLabel.Text = text;
    }

    public void SetTextPointSize(float pointSize, bool force = false)
    {
        if (mLabel != null)
        {
            mLabel.SetPointSize(pointSize, force);
        }
    }

    public void SetTextExtents(Vector2 size, Vector2 offset)
    {
        if (mLabel != null)
        {
            mLabel.DockInside(mScalableContents, InnerDock.Center, size, offset);
        }
    }

    public void SetTextWrap(bool v)
    {
        if (mLabel != null)
            mLabel.Wrap = v;
    }

    public void SetFont(string newFontName, float pointSize)
    {
        if (mLabel != null)
        {
            mLabel.SetFont(newFontName, pointSize, true);
        }
    }

    /// <summary>
    /// Unlike the four-argument overload, this does nothing when no label exists yet.
    /// </summary>
    public void SetText(string text)
    {
        if (mLabel != null)
            mLabel.Text = text;
    }

    public void SetTextShrinkToFitContainer(bool v)
    {
        if (mLabel != null)
        {
            mLabel.ShrinkToFitContainer(v);
        }
    }

    /// <summary>
    /// The touch position is converted to button-local coordinates only when some handler is
    /// registered.
    /// </summary>
    public void CheckHandleTap(FTouch touch)
    {
        if (mHandleTap != null)
        {
            Vector2 localPos = GlobalToLocal(touch.Position);
            mHandleTap(this, localPos);
        }
    }

    public void CheckHandleRelease()
    {
        if (mHandleRelease != null)
        {
            mHandleRelease(this);
        }
    }

    public void CheckHandleCancel()
    {
        if (mHandleCancel != null)
        {
            mHandleCancel(this);
        }
    }

    /// <summary>
    /// A disabled button ignores the press entirely; otherwise any running scale tween is stopped
    /// so only one drives the content node, the content shrinks to ScalePressed (0.95 over 0.05 s
    /// by default), and tap handlers get the local touch position.
    /// </summary>
    public virtual void HandleTouchBegin(FUICollider button, FTouch touch)
    {
        if (mEnabled == false) return;

        mScalableContents.StopTweenActionsOfProperty("ScaleVector");
        FEntityAction scaleAction = new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScalePressed, GoEaseType.Linear);
        mScalableContents.AddAction(scaleAction);

        CheckHandleTap(touch);

    }
    /// <summary>
    /// Plays the press and return scale tweens back to back, two TweenTime segments in all (0.1 s
    /// by default), without invoking any handler.
    /// </summary>
    public void FakePress()
    {
        mScalableContents.StopTweenActionsOfProperty("ScaleVector");
        FEntityAction scaleAction = new FEntityActionSequence(
            new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScalePressed, GoEaseType.Linear),
            new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScaleNormal, GoEaseType.Linear)
            );
        mScalableContents.AddAction(scaleAction);
    }

    public virtual void HandleTouchMove(FUICollider button, FTouch touch)
    {
        if (mEnabled == false) return;

        if (mHandleMove != null)
        {
            Vector2 localPos = GlobalToLocal(touch.Position);
            mHandleMove(this, localPos);
        }
    }

    /// <summary>
    /// Release and cancel both restore the scale first and differ only in which handler list fires;
    /// the collider picks between them by release distance.
    /// </summary>
    public virtual void HandleTouchRelease(FUICollider button, FTouch touch)
    {
        if (mEnabled == false) return;

        TweenToNormal();

        CheckHandleRelease();
    }

    public virtual void HandleTouchCancel(FUICollider button, FTouch touch)
    {
        if (mEnabled == false) return;

        TweenToNormal();

        CheckHandleCancel();
    }

    /// <summary>
    /// Returns early when the state already matches unless force is true; Enable(false) greys the
    /// button just as Disable does.
    /// </summary>
    public virtual void Enable(bool v = true, bool force = false)
    {
        if ((!force) && mEnabled == v)
        {
            return;
        }

        mEnabled = v;
        this.Color = mEnabled ? Color.white : Color.grey;
    }

    /// <summary>
    /// With changeColor false the current colour is kept; force reapplies the disabled state even
    /// when already disabled.
    /// </summary>
    public virtual void Disable(bool changeColor = true, bool force = false)
    {
        if (!force && !mEnabled)
        {
            return;
        }

        mEnabled = false;
        if (changeColor)
        {
            Color = Color.grey;
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // A press effect node still parented to this button when it is staged is detached from it.
        if ((mPressFX != null) && (mPressFX.Parent == this))
        {
            mPressFX.Unparent();
        }
    }


    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }
    /// <summary>
    /// immediate true snaps the content scale to ScaleNormal; false animates back over TweenTime as
    /// a release does.
    /// </summary>
    public void ReturnToNormal(bool immediate)
    {
        if (immediate)
        {
            mScalableContents.ScaleVector = ScaleNormal;
        }
        else
        {
            TweenToNormal();
        }
    }

    protected virtual void TweenToNormal()
    {
        mScalableContents.StopTweenActionsOfProperty("ScaleVector");
        FEntityAction scaleAction = new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScaleNormal, GoEaseType.Linear);
        mScalableContents.AddAction(scaleAction);
    }

    /// <summary>
    /// With a label, the result is true only when both the base and the label calculations return
    /// true.
    /// </summary>
    public override bool CalculateExtents()
    {
        bool result = base.CalculateExtents();

        if (mLabel != null)
        {
            result &= mLabel.CalculateExtents();
        }

        return result;
    }

    /// <summary>
    /// With count 1 and 0.2 s the tween runs two ping-pong iterations: the tint rises to HintTint
    /// over 0.2 s and falls back over 0.2 s, 0.4 s in all; each extra count adds another such
    /// pulse.
    /// </summary>
    public void Flash(int count = 1, float segmentDuration = 0.2f)
    {
        Flash(HintTint, count, segmentDuration);
    }

    // flash *only* as new, with color and/or scale
    public void FlashNewlyActive(bool useColor, bool useScale)
    {
        // Every tween on the button, including a running Flash, is killed first; the colour pulse
        // takes 0.2 s in all, and the scale goes to 1.1 and back over 0.3 s.
        Go.killAllTweensWithTarget(this);

        // Do color bump in x2
        if (useColor)
        {
            AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
            Go.addTween(new GoTween(this, 0.1f, new GoTweenConfig().colorProp("AdditiveTintColor", NewlyActiveTint, false).setIterations(2, GoLoopType.PingPong)));
        }

        // Do scale bump in x2
        if (useScale)
        {
            Go.addTween(new GoTween(this, 0.15f, new GoTweenConfig().floatProp("Scale", 1.1f, false).setIterations(2, GoLoopType.PingPong)));
        }
    }
    public void Flash(Color additiveColor, int count, float segmentDuration)
    {
        Go.killAllTweensWithTarget(this);

        // The tint is zeroed before tweening so each flash starts from no tint, whatever an
        // interrupted flash left behind.
        AdditiveTintColor = new Color(0f, 0f, 0f, 0f);

        Go.addTween(new GoTween(this, segmentDuration, new GoTweenConfig().colorProp("AdditiveTintColor", additiveColor, false).setIterations(count * 2, GoLoopType.PingPong)));
    }

    public void ClearFlash()
    {
        AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
    }

    public void AddHandleTap(Action<FUIButton, Vector2> d)
    {
        mHandleTap -= d;
        mHandleTap += d;
    }

    public void RemoveHandleTap(Action<FUIButton, Vector2> d)
    {
        mHandleTap -= d;
    }

    public void AddHandleMove(Action<FUIButton, Vector2> d)
    {
        mHandleMove -= d;
        mHandleMove += d;
    }

    public void RemoveHandleMove(Action<FUIButton, Vector2> d)
    {
        mHandleMove -= d;
    }

    /// <summary>
    /// Drops every release handler at once, including those added by other callers.
    /// </summary>
    public void ClearHandleRelease()
    {
        mHandleRelease = null;
    }

    public void AddHandleRelease(Action<FUIButton> d)
    {
        mHandleRelease -= d;
        mHandleRelease += d;
    }

    public void RemoveHandleRelease(Action<FUIButton> d)
    {
        mHandleRelease -= d;
    }

    public void AddHandleCancel(Action<FUIButton> d)
    {
        mHandleCancel -= d;
        mHandleCancel += d;
    }

    public void RemoveHandleCancel(Action<FUIButton> d)
    {
        mHandleCancel -= d;
    }

    // Overload who don't want to HAVE to provide in mouse
    public bool IsMouseOver()
    {
        return IsMouseOver(Futile.GetMousePosition());
    }

    public bool IsMouseOver(Vector2 mousePoint)
    {
        // A disabled collider never reports the mouse as over the button; otherwise the collider's
        // own hit test decides.
        if (mCollider.Enabled == false)
        {
            return false;
        }

        return mCollider.ContainsPoint(mousePoint);
    }
    public override void OnGetFocus()
    {
        // The background is swapped only when one exists and FocusBackgroundSprite is set;
        // SetBackground also resets its colour to BackgroundColorNormal.
        base.OnGetFocus();

        if (mBackground != null && !String.IsNullOrEmpty(FocusBackgroundSprite))
        {
            SetBackground(FocusBackgroundSprite);
        }

        if (mFocusSprite != null)
        {
            mFocusSprite.SetParent(mScalableContents);
        }
    }

    public override void OnLoseFocus()
    {
        // The focus visuals are reversed before the base handler runs.
        if (mBackground != null && !String.IsNullOrEmpty(NonFocusBackgroundSprite))
        {
            SetBackground(NonFocusBackgroundSprite);
        }

        if (mFocusSprite != null)
        {
            mFocusSprite.Unparent();
        }

        base.OnLoseFocus();
    }

    public string FocusBackgroundSprite { get; set; }

    public string NonFocusBackgroundSprite { get; set; }

    public void HackBackGround()
    {
        if (mBackground != null)
        {
            // Only affects an existing background.
            mBackground.SetShouldSortByZ(true);
        }
    }

    public void SetBackgroundFlipX(bool flip)
    {
        if (mBackground != null)
        {
            // Passing false writes 1, replacing any other X scale the sprite had.
            mBackground.ScaleX = flip ? -1f : 1f;
        }
    }

    public void SetForegroundFlipX(bool flip)
    {
        if (mForeground != null)
        {
            mForeground.ScaleX = flip ? -1f : 1f;
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        // Only a focused, enabled button reacts; a matching gamepad event fires release handlers
        // directly, with no press tween and no tap handlers.
        if (IsFocused == false)
        {
            return;
        }

        if (mEnabled == false)
        {
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, 12, true, true))
        {
            CheckHandleRelease();
        }
    }
}
