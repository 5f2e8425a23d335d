/*
 * Runs a one-shot alert reaction toward a target unit held by ID. On the first update it fails at
 * once if the target is missing or not alive and well; otherwise it plays the unit's "Alert"
 * animation and faces the target, and the animation's end tag marks success. Entering Success or
 * Fail calls DoWork(-1, target) while the target is still alive and well. The action cannot be
 * interrupted, and its state and target ID are saved after the base fields.
 */
using System;
using UnityEngine;

#pragma warning disable 1591

[SaveVersion(0)]
public class FUnitActionAlert : FUnitAction
{
    [SaveEnum]
    public enum States
    {
        None,
        Alert,
        Success,
        Fail,
    }

    /// <summary>
    /// Stays None until the first update picks Alert or Fail; IsSuccess and IsFail read it, so the
    /// base Update finishes the action once it reaches Success or Fail.
    /// </summary>
    protected States mState = States.None;

    public States State { get { return this.mState; } }

    public override bool IsSuccess { get { return this.mState == States.Success; } }
    public override bool IsFail { get { return this.mState == States.Fail; } }

    /// <summary>
    /// Remains -1 when the constructor gets a null target; the target is looked up by this ID each
    /// time rather than held directly.
    /// </summary>
    protected int mTargetID = -1;

    public FUnitActionAlert() { }
    public FUnitActionAlert(int commandID, FUnit unit, FUnit targetUnit)
        : base(unit, commandID)
    {
        if (targetUnit != null) {
            this.mTargetID = targetUnit.ID;
        }
    }

    public override void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "Alert: ID=" + this.ID + ", TargetID=" + this.mTargetID);
    }

    public override FUnit GetTargetUnit()
    {
        return this.Unit.World.GetUnit(this.mTargetID);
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
    /// Returns false when Alert cannot start; by then it has already recursed into Fail and returns
    /// before the assignment at the end, so the state stays Fail.
    /// </summary>
    protected bool SetState(States newState)
    {
        switch (newState) {
            case States.Alert: {
                    if (this.Unit.HasAnimation("Alert")) {
                        if (this.Unit.PlayAnim("Alert", this.ID, false) == false) {
                            this.SetState(States.Fail);
                            return false;
                        }
                    } else {
                        this.SetState(States.Fail);
                        return false;
                    }

                    FUnit targetUnit = this.Unit.World.GetUnit(this.mTargetID);
                    this.Unit.FaceUnit(targetUnit);
                }
                break;

            case States.Success:
            case States.Fail: {
                    FUnit targetUnit = this.Unit.World.GetUnit(this.mTargetID);
                    if (targetUnit != null && targetUnit.IsAliveAndWell) {
                        // hack to make sure the command finishes
                        this.Unit.DoWork(-1, targetUnit);
                    }
                }
                break;
        }

        this.mState = newState;
        return true;
    }

    public override void OnUpdate(float deltaTime)
    {
        if (this.IsFirstUpdate) {
            this.IsFirstUpdate = false;
            FUnit targetUnit = this.Unit.World.GetUnit(this.mTargetID);
            if (targetUnit == null || !targetUnit.IsAliveAndWell) {
                this.SetState(States.Fail);
                return;
            }
            this.SetState(States.Alert);
        }
    }

    /// <summary>
    /// Marks success whenever the end tag arrives, whatever the current state; the base Update then
    /// reports completion on its next call.
    /// </summary>
    public override bool HandleEndTag()
    {
        this.SetState(States.Success);
        return true;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(this.mState);
        writer.Write(this.mTargetID);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        this.mState = reader.ReadEnum(States.None);
        this.mTargetID = reader.ReadInt();
    }
}

#pragma warning restore 1591
