/*
 * Shows a wrapped instruction string on a black backdrop at 0.9 alpha; Layout sizes it, and it is
 * visible only while it has text or after Show turns it on.
 */
using UnityEngine;
using Rewired;

public class FPanelInstruction : FNode
{
	//----------------------------------------------------------------
	// Background
	//----------------------------------------------------------------
    protected FSlicedSprite mBackground;
    protected FLabel mInstructionText;

	//----------------------------------------------------------------
    public Vector2 Size { get; protected set; }
    public string Text
    {
        // Returns an empty string when the label is missing.
        get { return mInstructionText != null ? mInstructionText.Text : ""; }
    }

	//----------------------------------------------------------------
	public FPanelInstruction() : base( "PanelInstruction" )
	{
        mBackground = new FSlicedSprite( "BlackSquare.png" );
        mBackground.Alpha = 0.9f;
        mBackground.SetParent( this );

        mInstructionText = new FLabel( "DefaultStyle", "", 32f );
        mInstructionText.SetParent( this );
        mInstructionText.ClipAndWrap( true );
    }

	//----------------------------------------------------------------
    public void Layout( Vector2 size )
    {
        // The text is inset 8 units on every side of the backdrop, so a 400 by 100 panel gets a
        // 384 by 84 text area.
        int margin = 8;

        Size = size;

        Vector2 marginSize = new Vector2( size.x - ( margin * 2 ), size.y - ( margin * 2 ) );

        mBackground.DockInside( this, FNode.InnerDock.Middle, Size,     0f,     0f );

        mInstructionText.DockInside( this, FNode.InnerDock.Middle, marginSize, 0f, 0f );
    }

    public void SetInstructionText( string text )
    {
        mInstructionText.Text = text;
        // Empty or null text hides the panel; any non-empty text shows it.
        Visible               = !string.IsNullOrEmpty( text );
    }

	//----------------------------------------------------------------
	public void Show( bool show )
	{
        Visible = show;
    }
}
