/*
 * Holds camera focus state for other code to read. The focus is either a unit or a position, never
 * both, because each setter clears the focus first. A countdown yields a 0-to-1 lerp fraction, and
 * boss-unit settings sit alongside. Update only ticks the countdown, and the helper never moves
 * the camera itself.
 */
using System;
using UnityEngine;

public class FCameraHelper : MonoBehaviour
{
    protected Camera mCamera;
    public Camera Camera
    {
        get { return mCamera; }
    }


    protected FCameraShake mCameraShake;
    public FCameraShake CameraShake
    {
        get { return mCameraShake; }
    }


    protected FUnit mFocusUnit = null;
    public FUnit FocusUnit
    {
        get { return mFocusUnit; }
    }

    protected Vector3? mFocusSimPos = null;
    public Vector3? FocusSimPos
    {
        get { return mFocusSimPos; }
    }


    protected float mFocusLerpTime = -1.0f;
    public float FocusLerpTime
    {
        get { return mFocusLerpTime; }
    }

    /// <summary>
    /// Counts down from the focus lerp time toward zero in Update; GetLerpT turns it into progress.
    /// </summary>
    protected float mCurLerpTime = -1.0f;

    protected Vector3 mFocusLerpStartPos = Vector3.zero;
    public Vector3 FocusLerpStartPos
    {
        get { return mFocusLerpStartPos; }
    }


    private bool mIsFocused = false;
    public bool isFocused
    {
        get { return mIsFocused; }
    }


    protected FUnit mBossUnit = null;
    public FUnit BossUnit
    {
        get { return mBossUnit; }
    }

    protected float mBossUnitLerpT = 0.4f;
    public float BossUnitLerpT
    {
        get { return mBossUnitLerpT; }
    }



    protected bool mBossUnitLimitMaxDistanceFromCharacter = true;
    public bool BossUnitLimitMaxDistanceFromCharacter
    {
        get { return mBossUnitLimitMaxDistanceFromCharacter; }
    }


    public bool MovedLastUpdate { get; set; }

    public int PlayerID { get; set; }

    public float DefaultOrthoSize { get; set; }

    public bool InMapMode { get; set; }

    public Vector2 CamScroll { get; set; } = Vector2.zero;

    public void Awake()
    {
        // The camera is fetched in Awake so it is already set when Start runs on any component.
        mCamera = this.GetComponent<Camera>();
    }

    public void Start()
    {
        mCameraShake = this.GetComponent<FCameraShake>();
        this.MovedLastUpdate = false;
        InMapMode = false;
    }

    public void Update()
    {
        if (mCurLerpTime > 0)
        {
            // It can drop slightly below zero on the last tick; GetLerpT clamps the result.
            mCurLerpTime -= Time.deltaTime;
        }
    }

    public float GetLerpT()
    {
        float t = 1.0f;
        if (mFocusLerpTime > 0)
        {
            // Example: a lerp time of 2 with 0.5 left gives (2 - 0.5) / 2 = 0.75. With a lerp time
            // of zero the fraction is 1 at once.
            t = Mathf.Clamp01((mFocusLerpTime - mCurLerpTime) / mFocusLerpTime);
        }

        return t;
    }

    public void SetFocusUnit(FUnit v, float lerpTime)
    {
        // A null unit only clears the focus.
        ClearFocus();

        if (v != null)
        {
            // Negative lerp times become zero, which makes GetLerpT return 1 straight away.
            float ltime = Math.Max(lerpTime, 0.0f);
            mFocusUnit = v;
            mFocusLerpTime = ltime;
            mCurLerpTime = ltime;
            // Records where the camera stood when focus began, as the start point of the lerp.
            mFocusLerpStartPos = this.transform.position;
            mIsFocused = true;
        }
    }

    public void SetFocusSimPos(Vector3 simPos, float lerpTime)
    {
        ClearFocus();
        float ltime = Math.Max(lerpTime, 0.0f);
        mFocusSimPos = simPos;
        mFocusLerpTime = ltime;
        mCurLerpTime = ltime;
        mFocusLerpStartPos = this.transform.position;
        mIsFocused = true;
    }

    public void ClearFocus()
    {
        mFocusUnit = null;
        mFocusSimPos = null;
        mFocusLerpTime = 0.0f;
        mCurLerpTime = 0.0f;
        mFocusLerpStartPos = Vector3.zero;
        mIsFocused = false;
    }

    public void SetBossUnit(FUnit v)
    {
        ClearBossUnit();
        mBossUnit = v;
    }

    public void ClearBossUnit()
    {
        mBossUnit = null;
    }

    public void SetBossUnitLerpT(float lerpT)
    {
        mBossUnitLerpT = lerpT;
    }

    public void SetBossUnitLimitMaxDistanceFromCharacter(bool limitMaxDistanceFromCharacter)
    {
        mBossUnitLimitMaxDistanceFromCharacter = limitMaxDistanceFromCharacter;
    }
}
