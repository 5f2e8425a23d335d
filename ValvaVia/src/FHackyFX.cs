/*
 * Plays a 2D animation effect as a short sequence: an optional intro, then the main set (looping
 * when Loop is set), then an optional outro, and finally destroys the GameObject. Awake builds the
 * animation controller and registers this component as its tag responder, so each end tag drives
 * the next phase through FireEndTag. The mInIntro and mInOutro flags record the current phase.
 * Restart and Stop change that phase from outside.
 */
using UnityEngine;

public class FHackyFX : MonoBehaviour, IAnim2DTagResponder {

    public string AnimDefName;
    public string AnimSetName;
    public string IntroSetName;
    public string OutroSetName;

    public bool Loop;

    protected FAnimationController mAnimController;

    protected bool mInIntro;
    protected bool mInOutro;

	protected void Awake()
    {
        FAnim2DDef def = FAnim2DDefManager.GetAnimDef(AnimDefName);
        mAnimController = new FAnimationController(AnimDefName, def, gameObject);
        mAnimController.SetFacing(FAnim2DEntry.AnimFacing.Down, false);
        mAnimController.TagResponder = this;
    }

    protected void Start()
    {
        if (!string.IsNullOrEmpty(IntroSetName))
        {
            mAnimController.PlayAnim(IntroSetName, -1, false);
            mInIntro = true;
        }
        else
        {
            mAnimController.PlayAnim(AnimSetName, -1, Loop);
        }
    }

    public void Restart()
    {
        // Calls during the intro are ignored, because the intro moves on to the main set by itself
        // when it ends.
        if(mInIntro)
        {
            return;
        }

        if(mInOutro)
        {
            mAnimController.PlayAnim(AnimSetName, -1, Loop);
            mInOutro = false;
        }
    }

    public void Stop()
    {
        if (mInIntro)
        {
            Destroy(gameObject);
        }
        // Outside the intro, this takes the same step as a finished animation: the main set moves
        // to the outro if one is named, and otherwise the object is destroyed.
        FireEndTag(null, -1);
    }

    #region IAnim2DTagResponder
    public void FireTag(FAnimation animation, FAnimTag tag, int actionID)
    {
    }

    public void FireLoopTag(FAnimation animation, int actionID)
    {

    }

    /// <summary>
    /// End of intro → main set; end of main set → outro if one is named; end of outro, or no outro
    /// → destroy.
    /// </summary>
    public void FireEndTag(FAnimation animation, int actionID)
    {
        if(mInIntro)
        {
            mAnimController.PlayAnim(AnimSetName, -1, Loop);
            mInIntro = false;
        }
        else if(!mInOutro && !string.IsNullOrEmpty(OutroSetName))
        {
            mAnimController.PlayAnim(OutroSetName, -1, false);
            mInOutro = true;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion IAnim2DTagResponder


}
