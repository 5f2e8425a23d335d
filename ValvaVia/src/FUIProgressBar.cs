/*
 * Defines a color threshold record and a bar node that draws an optional sliced background and a
 * foreground sprite sized to a fraction of the inner area. SetPercentage clamps the fraction,
 * picks the foreground color from the sorted threshold list, and marks the node dirty.
 * SelfResizeExtents then sizes and docks the clipper node that holds the foreground, or removes it
 * when the fraction is zero. Without clipping the foreground stretches with its clipper. With
 * clipping it keeps the full inner size and is pinned to the edge where the fill starts. The
 * margins, orientation and reversal decide which edge that is.
 */
using UnityEngine;

// A progress bar is a visual representation of a quantity.
// Unlike FPBar, it avoids stretching the foreground bar, instead relying on clipping to end the foreground short,
// and Sprite Placement to position the graphic. It supports recoloring based on fullness, and protecting the corners.
public class FUIProgressBarPoint
{
    /// <summary>
    /// This is the upper bound of the band that uses Color.
    /// </summary>
    public float Percentage;

    public Color Color;

    public FUIProgressBarPoint(float percentage, Color color)
    {
        this.Percentage = percentage;
        this.Color = color;
    }
}

public class FUIProgressBar : FNode
{
    public const float cForegroundAnimationLengthDown = 0.2f;

    public const float cForegroundAnimationLengthUp = 0.4f;

    public const float cMidgroundAnimationDelay = 0.1f;

    public const float cMidgroundAnimationLength = 0.1f;

    protected FSlicedSprite mBackground;

    protected FSlicedSprite mForeground;

    /// <summary>
    /// The value stays within 0 to 1 once it has passed through SetPercentage.
    /// </summary>
    protected float mPercentage;

    /// <summary>
    /// The margins inset the foreground area from each edge of the extents. They are only read
    /// during SelfResizeExtents and the size getters, so a change shows after the next resize.
    /// </summary>
    protected float mInternalMarginTop;

    protected float mInternalMarginBottom;

    protected float mInternalMarginLeft;

    protected float mInternalMarginRight;

    protected bool mVertical;

    protected bool mReversed;

    protected FEntityActionRepeat mPulsing;

    protected FNode mForegroundClipper;

    protected bool mClipForeground;

    public FSlicedSprite Foreground
    {
        get
        {
            return mForeground;
        }
    }

    public FSlicedSprite Background
    {
        get
        {
            return mBackground;
        }
    }

    public float Percentage
    {
        get
        {
            return mPercentage;
        }
        set
        {
            SetPercentage(value);
        }
    }

    /// <summary>
    /// AddForegroundPoint keeps this list sorted by ascending percentage, and GetForegroundColor
    /// relies on that order.
    /// </summary>
    protected System.Collections.Generic.List<FUIProgressBarPoint> mForegroundPoints = new System.Collections.Generic.List<FUIProgressBarPoint>();

    protected Color mDefaultForegroundColor = Color.white;

    public Color DefaultForegroundColor
    {
        get
        {
            return mDefaultForegroundColor;
        }
        set
        {
            mDefaultForegroundColor = value;
        }
    }

    public bool ClipForeground
    {
        get
        {
            return mClipForeground;
        }
    }

    public FUIProgressBar(string name, string background, string foreground, bool vertical, bool reversed, bool clipForeground) : base(name)
    {
        // The background is optional, which is why SetBackgroundColor checks for null.
        if (!string.IsNullOrEmpty(background))
        {
            mBackground = new FSlicedSprite(background, -1f);
            mBackground.SetParent(this);
            mBackground.ExpandToFill(this);
        }

        mForegroundClipper = new FNode(Name + ".ForegroundClipper");
        mClipForeground = clipForeground;
        if (mClipForeground)
        {
            mForegroundClipper.ClipToExtents = true;
        }

        mForeground = new FSlicedSprite(foreground);
        mForeground.Color = DefaultForegroundColor;
        // The clipper is not attached yet. SelfResizeExtents parents it once the percentage is
        // above zero.
        mForeground.SetParent(mForegroundClipper);

        // Clone's corner protecting clip behavior: always stretch around the edges when not using the clipper.
        if (!mClipForeground)
        {
            mForeground.ExpandToFill(mForegroundClipper);
        }

        mVertical = vertical;
        mReversed = reversed;
    }

    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents();
        // At zero the clipper is detached rather than docked with zero size.
        if (mPercentage <= 0f)
        {
            // Skip bar if zero length.
            if (mForegroundClipper.HasParent)
            {
                mForegroundClipper.Unparent();
            }
        }
        else
        {
            if (mForegroundClipper.Parent != this)
            {
                mForegroundClipper.SetParent(this);
            }

            Rect extents = Extents;
            float width = extents.width;
            float height = extents.height;
            if (mVertical)
            {
                // For extents of 40x200, margins of 4 and a fraction of 0.6, the fill is 32 x
                // 115.2.
                Vector2 foregroundSize = new Vector2(width - mInternalMarginLeft - mInternalMarginRight, (height - mInternalMarginTop - mInternalMarginBottom) * mPercentage);
                if (mReversed)
                {
                    // When reversed, the fill hangs from the top margin. Otherwise it rises from
                    // the bottom margin.
                    mForegroundClipper.DockInside(this, InnerDock.TopLeft, foregroundSize, mInternalMarginLeft, -mInternalMarginTop);
                }
                else
                {
                    mForegroundClipper.DockInside(this, InnerDock.BottomLeft, foregroundSize, mInternalMarginLeft, mInternalMarginBottom);
                }

                if (mClipForeground)
                {
                    // With clipping on, the sprite is kept at the full inner size and pinned to the
                    // fill's starting edge rather than stretched to fill it.
                    if (mReversed)
                    {
                        mForeground.DockInside(mForegroundClipper, InnerDock.TopCenter, GetFullForegroundSize());
                    }
                    else
                    {
                        mForeground.DockInside(mForegroundClipper, InnerDock.BottomCenter, GetFullForegroundSize());
                    }
                }
            }
            else
            {
                // For extents of 200x40, margins of 4 and a fraction of 0.5, the fill is 96x32.
                Vector2 foregroundSize = new Vector2((width - mInternalMarginLeft - mInternalMarginRight) * mPercentage, height - mInternalMarginTop - mInternalMarginBottom);
                if (mReversed)
                {
                    // Bottom right.
                    mForegroundClipper.DockInside(this, InnerDock.BottomRight, foregroundSize, -mInternalMarginRight, mInternalMarginBottom);
                }
                else
                {
                    // Bottom left.
                    mForegroundClipper.DockInside(this, InnerDock.BottomLeft, foregroundSize, mInternalMarginLeft, mInternalMarginBottom);
                }

                if (mClipForeground)
                {
                    if (mReversed)
                    {
                        mForeground.DockInside(mForegroundClipper, InnerDock.MiddleRight, GetFullForegroundSize());  // "inside" of the clipper is snapped to its right edge.
                    }
                    else
                    {
                        mForeground.DockInside(mForegroundClipper, InnerDock.MiddleLeft, GetFullForegroundSize());   // "inside" of the clipper is snapped to its left edge.
                    }
                }
            }
        }
    }

    /// <summary>
    /// The argument order is left, right, top, bottom.
    /// </summary>
    public void SetInternalMargins(float left, float right, float top, float bottom)
    {
        mInternalMarginLeft = left;
        mInternalMarginRight = right;
        mInternalMarginTop = top;
        mInternalMarginBottom = bottom;
    }

    public void SetBackgroundColor(Color color)
    {
        if (mBackground != null)
        {
            mBackground.Color = color;
        }
    }

    /// <summary>
    /// A new point goes before the first point with a greater percentage, so equal percentages land
    /// after the existing ones. With points at 0.3 and 1.0, adding 0.5 inserts it at index 1.
    /// </summary>
    public void AddForegroundPoint(float percentage, Color color)
    {
        for (int i = 0; i < mForegroundPoints.Count; i++)
        {
            if (mForegroundPoints[i].Percentage > percentage)
            {
                mForegroundPoints.Insert(i, new FUIProgressBarPoint(percentage, color));
                return;
            }
        }
        mForegroundPoints.Add(new FUIProgressBarPoint(percentage, color));
        return;
    }

    /// <summary>
    /// Returns the color of the first point at or above the value. With points at 0.3 and 1.0, a
    /// value of 0.2 takes the first point, 0.5 takes the second, and 1.2 takes the default.
    /// </summary>
    public Color GetForegroundColor(float percentage)
    {
        for (int i = 0; i < mForegroundPoints.Count; i++)
        {
            if (percentage <= mForegroundPoints[i].Percentage)
            {
                return mForegroundPoints[i].Color;
            }
        }

        return DefaultForegroundColor;
    }

    public void SetForegroundColor(Color color)
    {
        // Setting a color overwrites every threshold's color, so percentage-based color changes
        // disappear until new points are added.
        if (mForeground.Color != color)
        {
            // Recolor every threshold point as well, so later SetPercentage calls keep this color.
            for (int i = 0; i < mForegroundPoints.Count; i++)
            {
                mForegroundPoints[i].Color = color;
            }
            mForeground.Color = color;
        }
    }

    /// <summary>
    /// Only the width is scaled by the percentage, which matches the horizontal layout.
    /// </summary>
    public Vector2 GetForegroundSize()
    {
        float width = this.Extents.width - mInternalMarginLeft - mInternalMarginRight;
        float height = this.Extents.height - mInternalMarginTop - mInternalMarginBottom;
        return new Vector2(width * mPercentage, height);
    }

    public Vector2 GetFullForegroundSize()
    {
        float width = this.Extents.width - mInternalMarginLeft - mInternalMarginRight;
        float height = this.Extents.height - mInternalMarginTop - mInternalMarginBottom;
        return new Vector2(width, height);
    }

    public void SetPercentage(float v, bool force = false, bool skipTween = false)
    {
        // Changes smaller than Epsilon are ignored unless force is set.
        if (force || Mathf.Abs(mPercentage - v) >= FMath.Epsilon)
        {
            // For example, 1.3 is clamped to 1.
            mPercentage = Mathf.Clamp01(v);

            // The color is looked up from v as passed, not from the clamped value.
            Color finalColor = GetForegroundColor(v);
            mForeground.Color = finalColor;

            // This is where our bar resizes.
            MarkDirtyRecursive();
        }
    }
}
