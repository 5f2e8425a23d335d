/*
 * Tracks the animation currently shown on an object: its type ID, its action ID and whether its
 * end tag has fired. Completion is judged from an Animator on the object or its children when one
 * exists. Without one, the stored legacy AnimationState's wrap mode and time decide it.
 */
using UnityEngine;

public class FAnim2DRunner : MonoBehaviour
{
	public FAnim2DDef AnimDef;
	public IAnim2DTagResponder TagResponder;

	public FAnimEntry AnimEntry;

	public int GetCurrentAnimTypeID()
	{
		// Reports no animation (-1) when there is no state, when the state was disabled after its
		// end tag fired, or when no AnimEntry is set.
		if(mAnimationState == null || (!mAnimationState.enabled && mFiredEndTag))
		{
			return -1;
		}
		
		if (AnimEntry == null)
		{
            return -1;
		}
		
		return mCurrentAnimTypeID;
	}

	public string GetCurrentAnimNamePrintable()
	{
		string currentName = FAnimDefManager.AnimTypeToStringByID(mCurrentAnimTypeID);

		if (AnimComplete() && mFiredEndTag)
		{
			currentName += "(completed)";
		}

		return currentName;
	}

	public float GetAnimationTimeNormalized()
	{
		if(mAnimationState == null)
		{
			return 0.0f;
		}

		return mAnimationState.normalizedTime;
	}
	
	public int GetCurrentAnimActionID()
	{
		return mCurrentAnimActionID;
	}

	public int CurrentAnimTypeID{ get { return mCurrentAnimTypeID; } }

	public void SetCurrentAnimActionID(int actionID)
	{
		mCurrentAnimActionID = actionID;
	}

	public FAnimState PlayAnim(int animType, int optionalAnimEntryIndex, float animSpeed, int actionID, 
	                                   bool crossFade = true, float startAnimTimeNormalized = -1)
	{
		return null;
	}

	/// <summary>
	/// With an Animator, a looping layer-0 state never completes and any other state completes once
	/// the end tag has fired. Without an Animator, a missing state counts as complete, looping wrap
	/// modes never complete, Once completes after the end tag, and any other mode completes when
	/// time reaches length (for example 1.2 of 1.2 seconds).
	/// </summary>
	public bool AnimComplete()
	{
		Animator animator = gameObject.GetComponentInChildren<Animator>();

		if(animator != null)
		{
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

			if (stateInfo.loop)
			{
				// Looping animations never complete.
				return false;
			}

			return mFiredEndTag;
		}
		else
		{
			if(mAnimationState == null)
			{
				return true;
			}

			//wrapMode = The behaviour of an animation when it is outside of the start and end frames.
			if(mAnimationState.wrapMode == WrapMode.Default
			   || mAnimationState.wrapMode == WrapMode.Loop
			   || mAnimationState.wrapMode == WrapMode.PingPong)
			{
				return false;
			}

			if (mAnimationState.wrapMode == WrapMode.Once && mFiredEndTag)
			{
				// Once we hit the end, the animation is done.
				return true;
			}

			return (mAnimationState.time >= mAnimationState.length);
		}

	}
	
	protected FAnimStateAnimRunner mNodeAnimState = new FAnimStateAnimRunner();
	protected float mLastUpdateAnimTime = 0;
	
	protected UnityEngine.AnimationState mAnimationState;

	protected AnimatorStateInfo mAnimatorStateInfo;
	
	protected int mCurrentAnimTypeID = -1;
	protected int mCurrentAnimActionID = -1;

	protected bool mPlayed;

	protected bool mFiredEndTag;

	public void Update()
	{
	}

	public void RunFinalTags()
	{
	}
};
