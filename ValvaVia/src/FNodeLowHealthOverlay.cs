/*
 * Overlay whose alpha follows missing health. Setting HealthPercentage starts a one-second fade
 * from the current alpha toward 1 minus health, clamped to 0..1, and Update advances that fade
 * each frame. Layout must run to attach the overlay sprite.
 */
using UnityEngine;


public class FNodeLowHealthOverlay : FNode
{
	protected FSlicedSprite mOverlayTexture;
	protected float mHealthPercentage;
	protected int mBorderWidth;
	protected Vector2 mSize;

	public float HealthPercentage { get { return mHealthPercentage; } set { SetHealthPercentage( value ); } }
	public Vector2 Size { get { return mSize; } }

	// Animation
	protected float mTime;
	protected float mDuration = 1f;
	protected float mStartAlpha;
	protected float mTargetAlpha;

	public FNodeLowHealthOverlay( string name, Vector2 size, int borderWidth = 32 ) : base( name )
	{
		mOverlayTexture = new FSlicedSprite( "DamageOverlay.png" );

		mBorderWidth = borderWidth;
		mSize = size;

		Alpha = 0f;

		// Alpha starts at 0 and the full-health target is also 0, so nothing shows at first.
		HealthPercentage = 1f;
	}

	public void Layout()
	{
		mOverlayTexture.SetParent( this );
		mOverlayTexture.ExpandToFill( this );
	}

	public void Update( float deltaTime )
	{
		if ( mTime < mDuration )
			mTime += deltaTime;
		else
			mTime = mDuration;

		Alpha = Mathf.Lerp( mStartAlpha, mTargetAlpha, mTime / mDuration );	
	}

	protected void SetHealthPercentage( float percentage )
	{
		mHealthPercentage = percentage;
		mStartAlpha = Alpha;
		// For example, 0.25 health gives a target alpha of 0.75.
		mTargetAlpha = Mathf.Clamp( 1f - percentage, 0f, 1f );
		mTime = 0;
	}
}
