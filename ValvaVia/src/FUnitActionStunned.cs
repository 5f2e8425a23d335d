/*
 * Holds a unit in a non-interruptible stun for a timed duration. The first update plays an
 * animation and an optional effect and loads the timer. Each update counts the timer down, and at
 * zero or below the action succeeds. Other code can extend a running stun, and ActionFinished
 * fades the effect.
 */
using System;
using UnityEngine;

public class FUnitActionStunned : FUnitAction
{
    public enum States
    {
        None,
        Stunned,
        Fail,
        Success
    };

    public States State
    {
        get
        {
            return mState;
        }
    }
    public override bool IsSuccess
    {
        get
        {
            return mState == States.Success;
        }
    }
    public override bool IsFail
    {
        get
        {
            return mState == States.Fail;
        }
    }
    public int InitiatingUnitID {
        get {
            return mInitiatingUnitID;
        }
    }

    protected States mState = States.None;
    protected int mInitiatingUnitID = -1;
    protected float mTimer;
    protected float mStunnedTime;
    protected Vector3 mDirection;
    protected string mAnimationName;
    protected string mFXName;
    protected bool mHold;
    protected FVisObject mFX;

    public FUnitActionStunned()
    {
    }

    public FUnitActionStunned(FUnit unit, int commandID, int initiatingUnitID, float stunnedTime, string animationName, string fxName, bool hold) : base(unit, commandID)
    {
        mInitiatingUnitID = initiatingUnitID;
        mStunnedTime = stunnedTime;
        mAnimationName = animationName;
        mFXName = fxName;
        mHold = hold;
    }

    public override void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "Stunned: ID=" + ID + ", InitiatingUnitID=" + mInitiatingUnitID + ", StunnedTime=" + mStunnedTime.ToString("F2") + ", Timer=" + mTimer.ToString("F2"));
    }
    
    public override bool GetRequiresUnitControl()
    {
        return true;
    }

    public override bool GetIsInterruptible()
    {
        return false;
    }

    /// <summary>
    /// Only raises the remaining time; for example, timer 1.5 with duration 2 becomes 2, and with
    /// duration 1 stays 1.5. Calls before the first update are overwritten when that update loads
    /// mStunnedTime.
    /// </summary>
    public void ResetDurationIfLonger(float duration)
    {
        if (duration > mTimer)
        {
            mTimer = duration;
        }
    }

    public void AddDuration(float duration)
    {
        mTimer += duration;
    }

    protected bool SetState(States newState)
    {
        switch (newState)
        {
            case States.Stunned:
                // Prefers the given animation, then a looping "Stun", then a one-shot "Hit"; if
                // none exists, no animation plays.
                if (!string.IsNullOrEmpty(mAnimationName) && Unit.HasAnimation(mAnimationName))
                {
                    Unit.PlayAnim(mAnimationName, ID, true);
                }
                else if (Unit.HasAnimation("Stun"))
                {
                    Unit.PlayAnim("Stun", ID, true);
                }
                else if (Unit.HasAnimation("Hit"))
                {
                    Unit.PlayAnim("Hit", ID, false);
                }
                if (!string.IsNullOrEmpty(mFXName))
                {
                    mFX = Unit.SpawnImpactEffect(mFXName);
                }
                break;
            case States.Fail:
                break;
            case States.Success:
                break;
        }
        mState = newState;
        return true;
    }

    public override void OnUpdate(float deltaTime)
    {
        if (IsFirstUpdate)
        {
            IsFirstUpdate = false;
            SetState(States.Stunned);
            mTimer = mStunnedTime;
            if (mHold)
            {
                // Hold cancels this update's decrement; for example, stun 2 with deltaTime 0.1
                // loads 2.1, which leaves exactly 2 after this frame.
                mTimer += deltaTime;
            }
        }
        mTimer -= deltaTime;
        if (mTimer <= 0.0f)
        {
            SetState(States.Success);
            deltaTime += mTimer;
        }
    }

    public override bool HandleEndTag()
    {
        return base.HandleEndTag();
    }

    public override void ActionFinished()
    {
        base.ActionFinished();
        if (mFX != null)
        {
            // The stun effect is faded out rather than removed at once.
            mFX.BeginFadeLifespan(0.0f, 0.2f, 0.2f);
        }
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(mState);
        writer.Write(mInitiatingUnitID);
        writer.Write(mTimer);
        writer.Write(mStunnedTime);
        writer.Write(mDirection);
        writer.Write(mAnimationName);
        writer.Write(mFXName);
        writer.Write(mHold);
        writer.WriteRef(mFX);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        // Reads must stay in exactly the order SaveInternal writes.
        base.LoadInternal(reader);
        mState = reader.ReadEnum<States>();
        mInitiatingUnitID = reader.ReadInt();
        mTimer = reader.ReadFloat();
        mStunnedTime = reader.ReadFloat();
        mDirection = reader.ReadVector3();
        mAnimationName = reader.ReadString();
        mFXName = reader.ReadString();
        mHold = reader.ReadBool();
        mFX = reader.ReadRef<FVisObject>();
    }
}
