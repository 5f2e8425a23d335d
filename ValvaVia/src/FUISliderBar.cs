/*
 * A horizontal slider that keeps its value in mValue, between MinValue and MaxValue. The value is
 * shown by a button whose x position maps linearly across a bar sprite. Both SetSliderBar and
 * SetSliderButton must be called before the button is positioned or dragged, because the
 * positioning and move handlers return early without either part. Touch drags run through the
 * button's tap, move, release and cancel handlers. Gamepad axis input is stored by
 * HandleGamepadEvent and applied at a throttled rate in HandleUpdate. Listeners hear of changes on
 * every move when ContinuousUpdates is set, otherwise only when the drag ends.
 */
using UnityEngine;
using System;

public class FUISliderBar : FDimNode
{
    public FUISliderBar(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            // A null or empty name leaves the node's name as it was.
            Name = "SliderBar" + name;
        }

        mSliderBarColor = Color.white;
        mSliderButtonColor = Color.white;

        mValue = 0.0f;
    }
    
    // get normalized value
    public float NormalizedValue {
        get
        {
            // Maps mValue onto 0..1 within the range and clamps the result, so 7 in a range of
            // 5..15 gives 0.2.
            float normalValue = (mValue - MinValue) / (MaxValue - MinValue);
                
            if (normalValue < 0f)
            {
                return 0f;
            }
            else if (normalValue > 1f)
            {
                return 1f;
            }
            else
            {
                return normalValue;
            }
        }
        set
        {
            // The input is clamped to 0..1 and interpolated into the range. It is then snapped to
            // a multiple of QuantizeStep when that step is positive: with a range of 0..10 and a
            // step of 0.5, an input of 0.33 gives 3.3, and 3.3 / 0.5 = 6.6 rounds to 7, giving
            // 3.5. The button is then moved to match.
            float newValue;
            if (value < 0f)
            {
                newValue = 0f;
            }
            else if (value > 1f)
            {
                newValue = 1f;
            }
            else
            {
                newValue = value;
            }
            
            mValue = Mathf.Lerp (MinValue, MaxValue, newValue);
            if (QuantizeStep > FMath.Epsilon)
            {
                mValue = Mathf.Round(mValue * 1f / QuantizeStep) * QuantizeStep;
            }
            
            UpdateSliderButtonPos();
        }
    }
    
    /// <summary>
    /// These write nav input directly, as HandleGamepadEvent does; HandleUpdate clears it after
    /// each update.
    /// </summary>
    public void SetNavX(float x) { mNav.x = x; }

    public void SetNavY(float y) { mNav.y = y; }

    public float GetSliderValue()
    {
        return mValue;
    }
    public void SetSliderValue(float value)
    {
        // Unlike the NormalizedValue setter, this clamps in value units and applies no
        // QuantizeStep snapping.
        mValue = Mathf.Clamp(value, MinValue, MaxValue);
        UpdateSliderButtonPos();
    }
    
    public Color SliderBarColor {
        get { return mSliderBarColor; }
        set
        {
            mSliderBarColor = value;
            if (mSliderBarSprite != null)
            {
                mSliderBarSprite.Color = value;
            }
        }
    }

    public Color SliderButtonColor {
        get { return mSliderButtonColor; }
        set
        {
            mSliderButtonColor = value;
            if (mSliderButton != null)
            {
                mSliderButton.Color = value;
            }
        }
    }

    public void SetSliderBar(string barSpriteName)
    {
        if (!string.IsNullOrEmpty(barSpriteName))
        {
            // The bar sprite is created once and stretched to fill the slider; later calls only
            // swap its image.
            if (mSliderBarSprite == null){
                mSliderBarSprite = new FSlicedSprite (barSpriteName);
                mSliderBarSprite.SetParent (this);
                mSliderBarSprite.ExpandToFill (this, 0, 0);
            } else{
                mSliderBarSprite.SetSprite (barSpriteName);
            }
            
            mSliderBarSprite.Color = mSliderBarColor;
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null) return;

        // Input is ignored unless this slider is the current selection item or the focus node.
        if (!IsCurrentSelectionNodeItem && !Futile.IsFocusNode(this)) return;

        // A press stores the axis value and a release zeroes it; only one event is consumed per
        // call.
        if (e.ConsumeMatchingGamepadEvent(this, (int)FLogicalButton.Horiz, true, false))
        {
            mNav.x = e.Val;
        }
        else if (e.ConsumeMatchingGamepadEvent(this, (int)FLogicalButton.Horiz, false, true))
        {
            mNav.x = 0;
        }
        else if (e.ConsumeMatchingGamepadEvent(this, (int)FLogicalButton.Vert, true, false))
        {
            mNav.y = e.Val;
        }
        else if (e.ConsumeMatchingGamepadEvent(this, (int)FLogicalButton.Vert, false, true))
        {
            mNav.y = 0;
        }
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (FInputManager.GamepadMode)
        {
            // Nav input passes through a radial deadzone of 0.25 before it is used.
            Vector2 inputVec = FInputManager.RadialDeadzoneFilter(mNav, 0.25f);
            if (!FUtil.Approximately(inputVec, Vector2.zero))
            {
                DateTime now = DateTime.Now;
                // Steps are throttled to one per cValueChangeInterval. A fully deflected stick
                // adds 0.07 every 0.05 s, about 1.4 value units a second, whatever the Min/Max
                // range is.
                if (now >= mValueChangeCooldown)
                {
                    // Vertical input alone passes the deadzone and restarts the cooldown, but it
                    // never changes the value.
                    if (inputVec.x != 0)
                    {
                        SetSliderValue(GetSliderValue() + cValueChangeSpeed * inputVec.x);
                        if (mHandleSliderValueChanged != null) mHandleSliderValueChanged.Invoke(this, mValue);
                    }
                    mValueChangeCooldown = now.AddSeconds(cValueChangeInterval);
                }
            }
        }
        // mNav is cleared after every update, so the value moves only on updates that follow a
        // matching horizontal event.
        mNav = Vector2.zero;
    }

    public void SetSliderButton(string buttonBackground, float width, float height, Vector2 colliderScale)
    {
        if (!string.IsNullOrEmpty(buttonBackground))
        {
            // The button and its four handlers are created once; later calls only restyle the
            // existing button.
            if (mSliderButton == null){
                mSliderButton = new FUIButton (Name + "Button");
                mSliderButton.AddHandleTap (HandleButtonTap);
                mSliderButton.AddHandleMove (HandleButtonMove);
                mSliderButton.AddHandleRelease (HandleButtonRelease);
                mSliderButton.AddHandleCancel (HandleButtonCancel);
                
                mSliderButton.SetParent (this);
                mSliderButton.DockInside (this, FNode.InnerDock.Center, width, height, 0, 0);
            }

            mSliderButton.SetBackground (buttonBackground);
            mSliderButton.Color = mSliderButtonColor;
            mSliderButton.SetColliderScale (colliderScale);

            mSliderButton.DisableRenderLayerSharingRecursive(true);
        }
    }


    // update bar sizes based on parent sizes
    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents ();
        UpdateSliderButtonPos();
    }

    protected void UpdateSliderButtonPos()
    {
        if (mSliderBarSprite == null) return;
        if (mSliderButton == null) return;

        // The button's centre travels across the slider width minus the button width. A 300-wide
        // slider with a 40-wide button gives -130 to 130, and a normalized value of 0.5 puts the
        // button at 0.
        float sliderLimitWidth = this.Width - mSliderButton.Width;
        float xLeft = sliderLimitWidth * 0.5f * -1f;
        float xRight = sliderLimitWidth * 0.5f;
        
        float newX = Mathf.Lerp(xLeft, xRight, NormalizedValue);
        mSliderButton.Position = new Vector3(newX, 0f);
        mSliderButton.MarkDirty();
    }


    protected void HandleButtonTap(FUIButton button, Vector2 localOffset)
    {
        if (mSliderButton == null) return;
        
        // The touch offset inside the button is kept so that later moves hold the same grab point
        // under the finger.
        mButtonDragOffset = localOffset;
        mDragging = true;
    }
    
    protected void HandleButtonMove(FUIButton button, Vector2 localOffset)
    {
        if (mSliderBarSprite == null) return;
        if (mSliderButton == null) return;
        
        if (mDragging){

            // The touch is converted to slider-local space and the grab offset is subtracted. Then
            // x is clamped to the travel range measured on the bar sprite, and y is pinned to 0.
            Vector2 newPos = this.GlobalToLocal (button.LocalToGlobal (localOffset)) - mButtonDragOffset;
            
            float xRightMax = (mSliderBarSprite.Width - mSliderButton.Width) * 0.5f;
            float xLeftMax = xRightMax * -1f;
            newPos.x = Mathf.Clamp(newPos.x, xLeftMax, xRightMax);
            newPos.y = 0f;
            mSliderButton.Position = newPos;
            
            float distance = Mathf.Abs(xRightMax - xLeftMax);
            // A button as wide as the bar leaves no travel, so the value is left as it is rather
            // than dividing by zero.
            if (distance > FMath.Epsilon)
            {
                // Going through the setter quantizes the value and repositions the button, so with
                // a QuantizeStep the button snaps to each step while dragging.
                NormalizedValue = (newPos.x - xLeftMax) / (xRightMax - xLeftMax);
                
                if (ContinuousUpdates)
                {
                    if (mHandleSliderValueChanged != null) mHandleSliderValueChanged.Invoke(this, mValue);
                }
            }	
        }
    }      

    protected void HandleButtonRelease(FUIButton button)
    {
        mDragging = false;
        
        // Without continuous updates, listeners hear of the value only once, when the drag is
        // released or cancelled.
        if (!ContinuousUpdates)
        {
            if (mHandleSliderValueChanged != null) mHandleSliderValueChanged.Invoke(this, mValue);
        }
    }

    protected void HandleButtonCancel(FUIButton button)
    {
        mDragging = false;
        
        if (!ContinuousUpdates)
        {
            if (mHandleSliderValueChanged != null) mHandleSliderValueChanged.Invoke(this, mValue);
        }
    }


    /// <summary>
    /// Removing before adding keeps a handler from being subscribed twice.
    /// </summary>
    public void AddHandleSliderValueChanged(Action<FUISliderBar, float> d) { mHandleSliderValueChanged -= d; mHandleSliderValueChanged += d; }
    public void RemoveHandleSliderValueChanged(Action<FUISliderBar, float> d) { mHandleSliderValueChanged -= d; }
    protected event Action<FUISliderBar, float> mHandleSliderValueChanged;

    public float MaxValue = 1f;
    public float MinValue = 0f;
    /// <summary>
    /// A step at or below FMath.Epsilon turns quantization off.
    /// </summary>
    public float QuantizeStep = -1f;
    public bool ContinuousUpdates = true;
    
    protected FSlicedSprite mSliderBarSprite;
    protected FUIButton mSliderButton;
    
    protected Color mSliderBarColor;
    protected Color mSliderButtonColor;
    
    protected float mValue;
    protected bool mDragging;
    protected Vector2 mButtonDragOffset = new Vector2(0, 0);

    protected const float cValueChangeInterval = 0.05f;
    protected const float cValueChangeSpeed = 0.07f;
    protected DateTime mValueChangeCooldown = DateTime.MinValue;

    protected Vector2 mNav = Vector2.zero;
}
