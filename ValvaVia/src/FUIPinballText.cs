/*
 * Shows an integer that counts toward a goal over time instead of jumping to it. SetNumber and
 * AddNumber set the goal and a constant velocity that covers the gap in the given number of
 * seconds. Each frame HandleUpdate advances a float accumulator, rounds it in the direction of
 * travel, and calls Stop once the goal is reached or passed. SyncNumber rewrites Text only when
 * the shown integer changed or the format string was replaced. Finish, and SetNumber with
 * immediate or a near-zero length, snap straight to the goal.
 */
using UnityEngine;

public class FUIPinballText : FLabel
{
    public enum Modes : int
    {
        None = 0,
        Pause = 1,
        Up = 2,
        Down = 3
    }

    public bool TruncateHighValue;

    /// <summary>
    /// A float accumulator. mNumber is its value rounded toward the goal and is what gets
    /// displayed.
    /// </summary>
    protected float mRealNumber;

    protected int mNumber;

    protected int mGoal;

    protected float mVelocity;

    protected float mTimeTaken;

    protected string mFormatString;

    protected bool mFormatStringDirty;
    
    public Modes Mode
    {
        get;
        set;
    }

    public int Number
    {
        get
        {
            return mNumber;
        }
    }

    public int Goal
    {
        get
        {
            return mGoal;
        }
    }

    public bool Done
    {
        get
        {
            return Mode == Modes.None;
        }
    }

    public bool Paused
    {
        get;
        set;
    }

    public string FormatString
    {
        get
        {
            return mFormatString;
        }
        set
        {
            mFormatString = value;
            // The dirty flag forces the next SyncNumber to redraw even if the number has not
            // changed.
            mFormatStringDirty = true;
        }
    }

    public float MinimumVelocityUp = 10f;

    public float MinimumVelocityDown = -10f;

    public FUIPinballText(string name, string fontName, string text, float pointSize) : base(name, fontName, text, pointSize, true, true, false)
    {
        InitPinball();
    }

    public FUIPinballText(string fontName, string text, float pointSize) : base(fontName, text, pointSize, true, true, false)
    {
        InitPinball();
    }

    protected void InitPinball()
    {
        mNumber = 0;
        mGoal = 0;
        mRealNumber = 0f;
        Paused = false;
        Text = "0";
        mFormatString = "{0:0}";
        mFormatStringDirty = false;
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        if (Mode == Modes.None)
        {
            return;
        }
        // Pausing keeps the mode, velocity and accumulator, so resuming continues from the same
        // point.
        if (Paused)
        {
            return;
        }
        mTimeTaken += Time.deltaTime;
        float deltaValue = mVelocity * Time.deltaTime;
        mRealNumber += deltaValue;
        int oldNumber = mNumber;
        if (Mode == Modes.Up)
        {
            // Up uses ceiling and Down uses floor, so the first frame already shows a step. For 0
            // to 10 over 1 s with dt 0.016, the accumulator is 0.16 and 1 is shown. An overshoot
            // such as 10.08 becomes 11, and Stop clamps it back to 10.
            mNumber = Mathf.CeilToInt(mRealNumber);
            if (mNumber >= mGoal)
            {
                Stop();
            }
        }
        else
        {
            mNumber = Mathf.FloorToInt(mRealNumber);
            if (mNumber <= mGoal)
            {
                Stop();
            }
        }
        // oldNumber was captured before the step, so the text is rebuilt only on change.
        SyncNumber(oldNumber);
    }

    protected void SyncNumber(int oldNumber)
    {
        if (mNumber != oldNumber || mFormatStringDirty)
        {
            mFormatStringDirty = false;
            // For example, 1234567 is shown as 1.235M.
            if (TruncateHighValue && mNumber > 1000000)
            {
                Text = string.Format("{0:0.000}", mNumber / 1000000f) + "M";
                return;
            }
            if (!string.IsNullOrEmpty(FormatString))
            {
                Text = FLoc.FormatRaw(FormatString, new object[]
                {
                    mNumber
                });
                return;
            }
            Text = mNumber.ToString();
        }
    }

    protected void Stop()
    {
        Mode = Modes.None;
        mVelocity = 0f;
        // The accumulator is set to the goal as well, so the next animation starts exactly there.
        mNumber = mGoal;
        mRealNumber = mNumber;
    }

    public void AddNumber(int number, float length = 1f, bool immediate = false, string soundSet = "")
    {
        // This adds to the goal, not to the shown value. If 3 is shown while heading to 10,
        // AddNumber(5) targets 15.
        SetNumber(number + mGoal, length, immediate, soundSet);
    }

    public void SetNumber(int n, float length = 1f, bool immediate = false, string soundSet = "")
    {
        // A near-zero length would make the velocity below divide by zero, so it snaps instead. A
        // dirty format with an unchanged number also redraws at once. The old number is saved
        // before Stop overwrites mNumber.
        if (immediate || Mathf.Abs(length) < FMath.Epsilon || (mFormatStringDirty && n == mNumber))
        {
            int num = mNumber;
            mGoal = n;
            Stop();
            SyncNumber(num);
            return;
        }
        Modes mode = Mode;
        mGoal = n;
        if (mGoal > mNumber)
        {
            Mode = Modes.Up;
            if (!string.IsNullOrEmpty(soundSet))
            {
                FApp.SoundManager.PlaySoundSet(soundSet);
            }
        }
        else if (mGoal < mNumber)
        {
            Mode = Modes.Down;
            if (!string.IsNullOrEmpty(soundSet))
            {
                FApp.SoundManager.PlaySoundSet(soundSet);
            }
        }
        else
        {
            Mode = Modes.None;
        }
        Modes mode2 = Mode;
        if (mode2 == Modes.None || mode2 == Modes.Pause)
        {
            mVelocity = 0f;
            return;
        }
        // The timer restarts only when the direction changes.
        if (Mode != mode)
        {
            mTimeTaken = 0f;
        }
        // For example, with a shown 20, a goal of 5 and length 0.5, the velocity is -30 per
        // second.
        mVelocity = (float)(mGoal - mNumber) / length;
    }

    public void Finish()
    {
        int num = mNumber;
        Stop();
        SyncNumber(num);
    }
}
