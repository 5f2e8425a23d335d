/*
 * Unity component that, once Setup is called, measures elapsed frame time against a total and
 * exposes the fraction complete to subclasses. On completion it runs a callback and can destroy
 * its GameObject. Subclasses extend Init, DoUpdate and SetColor.
 */
using UnityEngine;

public class FTelegraphTimer : MonoBehaviour
{
    protected float mTotalTime = 0.0f;
    protected float mTimer = 0.0f;
    protected float mPercentComplete = 0.0f;
    protected System.Action mCompleteAction = null;
    protected bool mDestroyOnFinish = true;

    protected bool mStarted = false;
    public bool Started
    {
        get { return mStarted; }
    }

    protected bool mInitialized = false;

    protected void Start()
    {
        // Init may already have run if a subclass called it earlier, as
        // FTelegraphTimerCircle.SetColor does.
        if (!mInitialized)
        {
            Init();
        }
    }

    protected virtual void Init()
    {
        mInitialized = true;
    }

    public void Setup(float time, bool destroyOnFinish, System.Action completeAction)
    {
        mStarted = true;

        mTotalTime = time;
        mTimer = 0.0f;
        mPercentComplete = 0.0f;
        mCompleteAction = completeAction;
        mDestroyOnFinish = destroyOnFinish;
    }

    public virtual void SetColor(Color color)
    {

    }

    protected void Update()
    {
        DoUpdate();
    }

    protected virtual void DoUpdate()
    {
        // With a zero total the timer never finishes, so the callback never fires.
        if(!mStarted || mTotalTime == 0.0f)
		{
            return;
		}

        // The fraction is taken before this frame's time is added, so it lags one frame. With a
        // total of 1 and frames of 0.25 s it reads 0, 0.25, 0.5, 0.75 and then 1, finishing on the
        // fifth frame.
        mPercentComplete = mTimer / mTotalTime;
        mTimer += Time.deltaTime;

        if(mPercentComplete >= 1.0f)
		{
            Finish();
		}
    }

    protected virtual void Finish()
    {
        // Cleared before the callback, so a callback that calls Setup restarts the timer; the
        // destroy check then uses the value that Setup passed.
        mStarted = false;

        if (mCompleteAction != null)
        {
            mCompleteAction();
        }

        if (mDestroyOnFinish)
        {
            Destroy(this.gameObject);
        }
    }

}
