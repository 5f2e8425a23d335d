/*
 * Plays an entry chosen from AnimDef on a legacy Animation or an Animator found on this object or
 * its children. Each frame it then tracks clip time and, through TagResponder, fires the entry's
 * tags, a loop tag on each wrap and one end tag. PlayAnim must be called first: it resets the
 * per-play state that Update and RunFinalTags later advance. Both update paths pass time windows
 * in seconds to FAnimEntry.EvaluateTags.
 */
using UnityEngine;

public class FAnimRunner : MonoBehaviour
{
	public FAnimDef AnimDef;
	public IAnimTagResponder TagResponder;

	public FAnimEntry AnimEntry;
	
	/// <summary>
	/// Clip time in seconds reached by the last update; it becomes the start of the next tag
	/// window.
	/// </summary>
	protected float mLastUpdateAnimTime = 0f;
	protected AnimationState mAnimationState;
	/// <summary>
	/// Set on the first update that reads a time. Completion is acted on only after that, so a
	/// fresh play is not ended before any time has been read.
	/// </summary>
	protected bool mPlayed = false;
	/// <summary>
	/// Once true, updates do nothing until PlayAnim clears it.
	/// </summary>
	protected bool mFiredEndTag = false;
	
	public int CurrentAnimTypeID  { get { return GetCurrentAnimTypeID(); } }
	
	public int GetCurrentAnimTypeID()
	{
		// With an Animator on this object, the stored type is returned as is. The legacy path
		// reports -1 when nothing is playing, or once the clip is complete and its end tag has
		// fired.
		if(gameObject.GetComponent<Animator>() != null)
		{
			return mCurrentAnimTypeID;
		}
		
		if(mAnimationState == null || (AnimComplete() && mFiredEndTag))
		{
			return -1;
		}
		
		if (AnimEntry == null) {
			return -1;
		}
		return mCurrentAnimTypeID;
	}

	public bool AnimComplete()
	{
		// On the Animator path a looping state never completes; any other state completes only
		// after the end tag has fired.
		Animator animator = gameObject.GetComponentInChildren<Animator>();
		if (animator != null) {
			var state = animator.GetCurrentAnimatorStateInfo(0);
			if(state.loop) {
				return false;
			}
			return mFiredEndTag;
		}
		if(mAnimationState == null) { return true; }
		
		// These legacy modes repeat, so they never count as complete.
		if(mAnimationState.wrapMode == WrapMode.Default ||
		   mAnimationState.wrapMode == WrapMode.Loop ||
		   mAnimationState.wrapMode == WrapMode.PingPong)
		{
			return false;
		}
		
		if(mAnimationState.wrapMode == WrapMode.Once && mFiredEndTag)
		{
			return true;
		}
		
		// Other modes, such as ClampForever, complete once time reaches the clip length.
		return mAnimationState.time >= mAnimationState.length;
	}
	
	public float GetAnimationTimeNormalized()
	{
		if(mAnimationState != null)
		{
			return mAnimationState.normalizedTime;
		}
		
		return mLastUpdateAnimTime;
	}
	
	public int GetCurrentAnimActionID()
	{
		return mCurrentAnimActionID;
	}
	
	public void SetCurrentAnimActionID(int actionID)
	{
		mCurrentAnimActionID = actionID;
	}
	
	public FAnimState PlayAnim(int animType, int optionalAnimEntryIndex, float animSpeed, int actionID, bool crossFade=true, float startAnimTimeNormalized = -1)
	{
		// Clearing the IDs and flags first means any early null return leaves the runner reporting
		// that nothing is playing.
		mNodeAnimState.AnimState = null;
		mCurrentAnimTypeID = -1;
		mCurrentAnimActionID = -1;
		
		mPlayed = false;
		mFiredEndTag = false;
		
		// The previous entry's tags are reset before it is replaced, so one-shot state such as
		// HasPlayed does not carry into the next play.
		if(AnimEntry != null) { AnimEntry.ResetTags(); }
		
		if(AnimDef == null) { return null; }
		
		AnimEntry = null;
		
		// An index of -1 asks for a weighted random pick. An index the set does not have also
		// falls back to that pick.
		if (optionalAnimEntryIndex != -1)
		{
			FAnimSet animSet = AnimDef.GetAnimSet(animType);
			if (animSet != null)
			{
				AnimEntry = animSet.GetAnimEntryByIndex(optionalAnimEntryIndex);
			}
		}
		
		if (AnimEntry == null)
		{
			AnimEntry = AnimDef.SelectForType(animType, FRandom.Generic);
		}
		
		if(AnimEntry == null) { return null; }
		
		Animator animator = gameObject.GetComponentInChildren<Animator>();
		Animation animation = gameObject.GetComponentInChildren<Animation>();
		
		if(animation == null && animator == null) { return null; }
		
		if(animation != null)
		{
			FGameObjectExtensions.PlayAnim(animation.gameObject, AnimEntry.Name, 1f, 
				crossFade, startAnimTimeNormalized, AnimEntry.CrossfadeTime);
			FGameObjectExtensions.SetAnimSpeed(animation.gameObject, animSpeed);
			// AlwaysAnimate keeps the clip advancing while offscreen, so its tags still fire.
			animation.cullingType = AnimationCullingType.AlwaysAnimate;
			mAnimationState = animation[AnimEntry.Name];
			// If the clip name is missing from the Animation, the play fails and the IDs stay at
			// -1.
			if(mAnimationState == null) { return null; }
		}
		else if (animator != null) {
			// The Animator crossfade uses a fixed 0.2 s instead of the entry's CrossfadeTime.
			animator.CrossFadeInFixedTime(AnimEntry.NameHash, 0.2f);
			FGameObjectExtensions.SetAnimSpeed(animator.gameObject, animSpeed);
		}

		mLastUpdateAnimTime = 0f;
		
		mCurrentAnimTypeID = animType;
		mCurrentAnimActionID = actionID;
		
		// PlayAnim returns the same wrapper on every play, so a caller holding it sees AnimState
		// change on the next PlayAnim.
		mNodeAnimState.AnimState = mAnimationState;
		return mNodeAnimState;
	}
	
	public void Update()
	{
		// Only an Animator on this object selects the Animator path; otherwise UpdateAnimation
		// runs, and it needs a legacy state.
		Animator animator = this.GetComponent<Animator> ();
		if (animator != null) {
			UpdateAnimator(animator);
		} else {
			UpdateAnimation();
		}		
	}

	public void UpdateAnimator(Animator animator)
	{
		if(TagResponder == null) { return; }
		if(AnimEntry == null) { return; }
		if(mFiredEndTag) { return; }
		
		// Completion is handled once, after time has advanced: the end tag fires, the tags are
		// reset, and later updates return at the mFiredEndTag check.
		if(AnimComplete() && mPlayed)
		{
			if(mPlayed)
			{
				if(!mFiredEndTag)
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag(mCurrentAnimActionID);
				}
				AnimEntry.ResetTags();
			}
			return;
		}
		AnimatorStateInfo state;
		// During a transition the incoming state is read, so tags follow the clip being crossfaded
		// to.
		if (animator.IsInTransition(0)){
			state = animator.GetNextAnimatorStateInfo(0);
		} else {
			state = animator.GetCurrentAnimatorStateInfo(0);
		}

		float currentValue;
		// A state other than this entry's reads as time 0. If the clip had already progressed,
		// that drop looks like a wrap below.
		if(state.shortNameHash != AnimEntry.NameHash)
		{
			currentValue = 0f;
		} else {
			// Keeps only the seconds within the current loop, e.g. normalizedTime 2.25 on a 4 s
			// clip gives 1.0.
			currentValue = (state.normalizedTime % 1) * state.length;
		}

		// An unchanged nonzero time means no progress, so the frame is skipped. A time of 0 still
		// passes, so the first update marks the clip played.
		if (currentValue == mLastUpdateAnimTime && mLastUpdateAnimTime != 0f) {
			return;
		}
		
		mPlayed = true;
		
		float animLength = state.length;

		// Time went backwards, so the clip wrapped. For example, on a 2 s loop that goes from 1.8
		// to 0.3, tags in (1.8, 2] fire, then the loop tag, then tags in [0, 0.3] below, because
		// the window restarts at 0.
		if(currentValue < mLastUpdateAnimTime)
		{
			// This animation looped, evaluate the tags for the previous loop
			AnimEntry.EvaluateTags(mLastUpdateAnimTime, animLength, animLength, mCurrentAnimActionID, TagResponder);
			// A non-looping state that wraps is treated as finished: the end tag fires, the tags
			// are reset, and nothing more is evaluated.
			if(state.loop)
			{
				TagResponder.FireLoopTag(mCurrentAnimActionID);
				mLastUpdateAnimTime = 0f;
			}
			else
			{
				if(!mFiredEndTag)
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag(mCurrentAnimActionID);
				}
				AnimEntry.ResetTags();
				return;
			}
			
			// If the entry is null still but we reset the tags, we want to bail out here
			if(AnimEntry == null || state.shortNameHash != AnimEntry.NameHash) { return; }
		}
		
		AnimEntry.EvaluateTags(mLastUpdateAnimTime, currentValue, animLength, mCurrentAnimActionID, TagResponder);
		mLastUpdateAnimTime = currentValue;
	}

	public void UpdateAnimation()
	{
		if(TagResponder == null) { return; }
		if(mAnimationState == null) { return; }
		if(AnimEntry == null) { return; }
		if(mFiredEndTag) { return; }
		
		if(AnimComplete() && mPlayed)
		{
			if(mPlayed)
			{
				if(!mFiredEndTag)
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag(mCurrentAnimActionID);
				}
				AnimEntry.ResetTags();
			}
			return;
		}
		
		// Wraps legacy time to one loop, e.g. time 5.5 on a 2 s clip gives 1.5.
		float currentValue = mAnimationState.time % mAnimationState.length;
		if (currentValue == mLastUpdateAnimTime && mLastUpdateAnimTime != 0f) {
			return;
		}
		
		mPlayed = true;
		
		// Held so the check below can tell whether mAnimationState was replaced during the
		// responder calls.
		AnimationState state = mAnimationState;
		if(currentValue < mLastUpdateAnimTime)
		{
			// This animation looped, evaluate the tags for the previous loop
			AnimEntry.EvaluateTags(mLastUpdateAnimTime, mAnimationState.length, mAnimationState.length, mCurrentAnimActionID, TagResponder);
			// The same repeating modes as in AnimComplete; any other mode ends the play on a wrap.
			if(mAnimationState.wrapMode == WrapMode.Loop || mAnimationState.wrapMode == WrapMode.Default ||
			   mAnimationState.wrapMode == WrapMode.PingPong)
			{
				TagResponder.FireLoopTag(mCurrentAnimActionID);
				mLastUpdateAnimTime = 0f;
			}
			else
			{
				if(!mFiredEndTag)
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag(mCurrentAnimActionID);
				}
				AnimEntry.ResetTags();
				return;
			}
			
			// If the entry is null still but we reset the tags, we want to bail out here
			if(state != mAnimationState || AnimEntry == null)
			{
				return;
			}
		}
		
		AnimEntry.EvaluateTags(mLastUpdateAnimTime, currentValue, mAnimationState.length, mCurrentAnimActionID, TagResponder);
		mLastUpdateAnimTime = currentValue;
	}

	/// <summary>
	/// Fires whatever tags are left up to the end of the clip and then the end tag once. The clip
	/// length comes from mAnimationState, or from the Animator state on the Animator path.
	/// </summary>
	public void RunFinalTags()
	{
		// Ensure we've run out the tags
		if(!mFiredEndTag || mLastUpdateAnimTime == 0f)
		{
			if(AnimEntry != null)
			{
				// Starts at mLastUpdateAnimTime, so when no clip length is found the window is
				// empty and EvaluateTags fires nothing.
				float animLength = mLastUpdateAnimTime;
				if(mAnimationState != null) { animLength = mAnimationState.length; }
				else
				{
					Animator animator = gameObject.GetComponentInChildren<Animator>();
					if(animator != null)
					{
						AnimatorStateInfo info = animator.IsInTransition(0) ? animator.GetNextAnimatorStateInfo(0) : animator.GetCurrentAnimatorStateInfo(0);
						if(info.shortNameHash == AnimEntry.NameHash) { animLength = info.length; }
					}
				}
				AnimEntry.EvaluateTags(mLastUpdateAnimTime, animLength, animLength, mCurrentAnimActionID, TagResponder);
				// Storing the length means that, once the end tag has fired, a later call skips
				// this block unless the time is 0.
				mLastUpdateAnimTime = animLength;
				
				if(!mFiredEndTag)
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag(mCurrentAnimActionID);
				}
			}
		}
	}

	public string GetCurrentAnimNamePrintable()
	{
		// For example, before any play this gives "<unknown>(-1)"; "(completed)" is appended once
		// the clip is complete and its end tag has fired.
		string name = FAnimDefManager.AnimTypeToStringByID(mCurrentAnimTypeID);
		if(AnimComplete() && mFiredEndTag)
		{
			name += "(completed)";
		}
		return name;
	}

	protected FAnimStateAnimRunner mNodeAnimState = new FAnimStateAnimRunner();
	
	/// <summary>
	/// -1 means nothing is playing. PlayAnim sets both IDs only after a play succeeds.
	/// </summary>
	protected int mCurrentAnimTypeID = -1;
	protected int mCurrentAnimActionID = -1;
}
