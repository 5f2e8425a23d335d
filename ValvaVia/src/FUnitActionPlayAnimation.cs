/*
 * Plays one named animation on the unit and succeeds when it ends. It fails when there is no unit,
 * no name, or PlayAnim refuses to play. The animation starts on the first update. While it is
 * Playing, the action ends either by polling FAnimRunner.AnimComplete or through the end and loop
 * tag callbacks. A looping animation is never ended by a tag. Taking damage can restart the action
 * with a one-shot react animation.
 */
using System;

[SaveVersion( 1 )]
public class FUnitActionPlayAnimation : FUnitAction
{
	[SaveEnum]
	public enum States
	{
		None,
		Playing,
		Success,
		Fail
	}
	protected States mState = States.None;

	protected string mAnimationName = null;
	protected bool mLoop = false;

	public bool IgnoreReactAnims
	{
		get;
		set;
	}

	public override bool IsSuccess
	{
		get { return mState == States.Success; }
	}

	public override bool IsFail
	{
		get { return mState == States.Fail; }
	}

	public override bool IsComplete
	{
		get { return IsFail || IsSuccess; }
	}

	public FUnitActionPlayAnimation()
	{ }

	public FUnitActionPlayAnimation( FUnit unit, int commandID, string animName, bool loop ) : base( unit, commandID )
	{
		mAnimationName = animName;
		mLoop = loop;
	}

	public override bool GetRequiresUnitControl()
	{
		return true;
	}

	public override bool GetIsInterruptible()
	{
		return false;
	}

	public override void OnUpdate( float deltaTime )
	{
		if( IsQueuedForRemoval )
		{
			return;
		}

		if( IsFirstUpdate )
		{
			IsFirstUpdate = false;

			// Fail without playing when there is no unit or no animation name.
			if( Unit == null )
				SetState( States.Fail );

			else if( String.IsNullOrEmpty( mAnimationName ) )
				SetState( States.Fail );

			else if( Unit.PlayAnim( mAnimationName, ID, mLoop ) )
				SetState( States.Playing );
			else
				SetState( States.Fail );
		}

		if( mState == States.Playing )
		{
			// This poll runs every frame while the animation is playing. Without an FAnimRunner,
			// only the tag handlers can end it.
			FAnimRunner anim = Unit.GO.GetComponent<FAnimRunner>();
			if( anim != null && anim.AnimComplete() )
			{
				SetState( States.Success );
			}
		}
	}

	/// <summary>
	/// For a looping animation the tag is consumed without ending the action.
	/// </summary>
	public override bool HandleLoopTag()
	{
		if( mLoop )
			return true;

		return HandleAnimationEnd();
	}

	public override bool HandleEndTag()
	{
		if( mLoop )
			return true;

		return HandleAnimationEnd();
	}

	protected bool HandleAnimationEnd()
	{
		// A tag arriving in any state other than Playing is accepted but changes nothing.
		if( mState == States.Playing )
			SetState( States.Success );

		return true;
	}

	protected void SetState( States newState )
	{
		mState = newState;
	}

	public override void OnDamageTaken( bool doDamageAnim, string reactAnimation )
	{
		base.OnDamageTaken( doDamageAnim, reactAnimation );

		// Setting IsFirstUpdate makes the next OnUpdate replay from scratch with the react
		// animation, non-looping. An empty reactAnimation fails the action on that update.
		if( doDamageAnim && !IgnoreReactAnims )
		{
			IsFirstUpdate = true;
			mLoop = false;
			mAnimationName = reactAnimation;
		}
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		// Fields are written in the same order that LoadInternal reads them.
		writer.WriteEnum<States>(mState);
		writer.WriteNullableString(mAnimationName);
		writer.Write(mLoop);
		writer.Write(IgnoreReactAnims);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		mState = reader.ReadEnum<States>(States.None);
		mAnimationName = reader.ReadNullableString();
		// Saves from version 0 hold neither flag, so both stay false.
		if( reader.GetVersion(typeof(FUnitActionPlayAnimation)) >= 1 )
		{
			mLoop = reader.ReadBool();
			IgnoreReactAnims = reader.ReadBool();
		}
	}
}
