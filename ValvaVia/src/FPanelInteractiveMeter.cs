/*
 * Draws a bar meter: a full-size dark background and a coloured foreground inset 4 units, whose
 * length along the chosen orientation follows the current value as a fraction of the maximum.
 */
using UnityEngine;

public class FPanelInteractiveMeter : FNode
{
    // Docked
    protected FSprite mBarBackground;
    protected FSprite mBarForeground;

    //--------------------------------
    protected float mOneOverMaxValue;

    /// <summary>
    /// The stored value is a fraction of the maximum, clamped to 0 through 1 by SetCurrentValue and
    /// read when the extents are resized.
    /// </summary>
    protected float mCurrentValue;
    protected float mPercentage;

    //--------------------------------
    public enum MeterOrientation
    {
        Vertical,
        Horizontal
    }
    protected MeterOrientation mOrientation;

    public MeterOrientation Orientation
    {
        get { return mOrientation; }
    }

	//--------------------------------
	public FPanelInteractiveMeter( float maxValue, MeterOrientation orientation = MeterOrientation.Vertical ) : base( "InteractiveMeter" )
	{
        mOrientation = orientation;

		SetMaxValue( maxValue );

        // Background
        mBarBackground = new FSprite( Name + ".BarBackground", "BlackSquare.png" );
        mBarBackground.SetParent( this );

        // Foreground
        mBarForeground = new FSprite( Name + ".BarForeground", "WhiteSquare.png" );
        mBarForeground.Color = FUtil.FromHex( Color, "e50b0b" );
        mBarForeground.SetParent( this );
	}

    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents();

        Rect extents = Extents;

        float width = extents.width;
        float height = extents.height;

        float margin = 4f;
        float marginSize = margin * 2f;

        // Center
        if ( mOrientation == MeterOrientation.Vertical )
        {
            float barFullWidth = width - marginSize;
            float barFullHeight = height - marginSize;

            // In vertical mode only the height scales: a 100-tall meter has a 92-tall full bar, so
            // a fraction of 0.5 gives 46.
            float barCurrentHeight = Mathf.Clamp( barFullHeight * mPercentage, 0f, barFullHeight );

            mBarBackground.DockInside( this, FNode.InnerDock.Middle, width, height );

            mBarForeground.DockInside( mBarBackground, FNode.InnerDock.Center, barFullWidth, barCurrentHeight, 0f, margin );
        }
        else
        {
            float barFullWidth = width - marginSize;
            float barFullHeight = height - marginSize;
            // Horizontal mode scales the width instead and docks the bar to the left of the
            // background, offset by the margin.
            float barCurrentWidth = Mathf.Clamp( barFullWidth * mPercentage, 0f, barFullWidth );

            mBarBackground.DockInside( this, FNode.InnerDock.Middle, width, height );

            mBarForeground.DockInside( mBarBackground, FNode.InnerDock.Left, barCurrentWidth, barFullHeight, margin, 0f );
        }
    }

    //----------------------------------------------------------------
    public void SetMaxValue( float value )
    {
        // A zero maximum is ignored and the previous reciprocal is kept; if the constructor
        // received zero, the reciprocal stays 0 and every value reads as empty.
        if ( value == 0f )
        {
            return;
        }

        mOneOverMaxValue = 1f / value;

        MarkDirtyRecursive();
    }

    //----------------------------------------------------------------
    public void SetCurrentValue( float currentValue )
    {
        mCurrentValue = currentValue;
        // Multiplying by the stored reciprocal gives the fraction: with a maximum of 50, a value
        // of 20 gives 0.4, and negative or over-maximum values clamp to 0 or 1.
        mPercentage = Mathf.Clamp01( currentValue * mOneOverMaxValue );

        MarkDirtyRecursive();
    }
}
