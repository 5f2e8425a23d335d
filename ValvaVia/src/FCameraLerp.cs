/*
 * Moves the camera from its pose at StartLerp to a target position over a duration, shaped by an
 * ease function. The rotation either turns to face a look-at point or blends to a fixed target
 * rotation, depending on which StartLerp overload ran. Update does nothing once the time has run
 * out.
 */
using System;
using UnityEngine;

public class FCameraLerp : MonoBehaviour
{
    protected float mDuration = 1.0f;
    protected Camera mCamera;
    protected Func<float, float, float, float, float> mEaseFunction = GoEaseLinear.EaseNone;

    protected Vector3 mTargetPosition;
    protected Vector3 mLookAtPosition;

    protected Quaternion mTargetRotation;

    protected bool mUseLookAt;

    protected float mTimeRemaining = 0.0f;

    protected bool mInterpolating = false;
    public bool IsInterpolating
    {
        get { return mInterpolating; }
    }

    protected Vector3 mStartPosition;
    protected Quaternion mStartRotation;


    public void Awake()
    {
        mCamera = this.GetComponent<Camera>();
    }

    public void Update()
    {
        if (!mInterpolating)
        {
            return;
        }

        mTimeRemaining -= Time.deltaTime;

        // On overshoot the time is clamped to zero, so this last frame lands on the end pose
        // before interpolation stops.
        if(mTimeRemaining < 0.0f)
        {
            mTimeRemaining = 0.0f;
            mInterpolating = false;
        }

        // The ease maps the remaining time to a 0-to-1 value, so one minus it is progress; with
        // linear easing, 0.25 s left of 1 s gives 0.75.
        float curPct = 1.0f - mEaseFunction(mTimeRemaining, 0.0f, 1.0f, mDuration);


        mCamera.transform.position = Vector3.Lerp(mStartPosition, mTargetPosition, curPct);

        if (mUseLookAt)
        {
            Vector3 dir = mLookAtPosition - mCamera.transform.position;
            dir.Normalize();

            Quaternion lookAtRot = Quaternion.LookRotation(dir);
            // This slerps from the current rotation, not the start one, so the turn converges
            // faster than the position and follows the moving camera.
            mCamera.transform.rotation = Quaternion.Slerp(mCamera.transform.rotation, lookAtRot, curPct);
        }
        else
        {
            mCamera.transform.rotation = Quaternion.Slerp(mStartRotation, mTargetRotation, curPct);
        }
    }

    public void StartLerp(Vector3 targetPos, Vector3 lookAtPos, float duration, GoEaseType easeType = GoEaseType.QuadInOut)
    {
        mStartPosition = mCamera.transform.position;
        mStartRotation = mCamera.transform.rotation;

        mTargetPosition = targetPos;
        mLookAtPosition = lookAtPos;
        mDuration = duration;

        mTimeRemaining = duration;

        mInterpolating = true;
        mUseLookAt = true;

        mEaseFunction = GoTweenUtils.easeFunctionForType(easeType);
    }


    // for an actual 'from config to another config' transition
    public void StartLerp(Vector3 targetPos, Quaternion targetRotation, float duration, GoEaseType easeType = GoEaseType.QuadInOut)
    {
        mStartPosition = mCamera.transform.position;
        mStartRotation = mCamera.transform.rotation;

        mTargetPosition = targetPos;
        mTargetRotation = targetRotation;
        mDuration = duration;

        mTimeRemaining = duration;

        mInterpolating = true;
        mUseLookAt = false;

        mEaseFunction = GoTweenUtils.easeFunctionForType(easeType);
    }
}
