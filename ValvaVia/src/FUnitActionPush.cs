/*
 * Slides a unit in a direction at a fixed speed, either for a set distance or, when the tile count
 * is negative, until something blocks it. On the first update it starts a looping push sound and
 * measures the horizontal target distance. Each Push update advances, trims the last step and
 * tests the next tile once the unit reaches a tile centre, then checks pathing. A block after
 * moving snaps the unit to the tile centre and succeeds. A block before any movement enters Reset,
 * which plays a break effect and then waits until the unit can path to its leash position, where
 * it is placed and the push succeeds.
 */
using System;
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionPush : FUnitAction
{
    public enum States
    {
        None,
        Push,
        Reset,
        Fail,
        Success
    };

    protected States mState = States.None;
    protected Vector3 mDirection;
    protected float mDuration = 0.0f;
    protected float mSpeed = 1.0f;
    protected float mTiles = 1.0f;
    protected bool mHasMoved = false;
    protected FAudioHelper mPushSound;
    /// <summary>
    /// Running total of requested step lengths, compared against mTargetDistance.
    /// </summary>
    protected float mDistanceMoved;
    protected float mTargetDistance;
    protected bool mRequiresUnitControl = true;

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

    public States State
    {
        get
        {
            return mState;
        }
    }

    /// <summary>
    /// Negative mTiles means push until blocked, and mTargetDistance is then ignored.
    /// </summary>
    public bool MoveTilHitSomething
    {
        get { return mTiles < 0; }
    }

    public FUnitActionPush()
    {
    }

    public FUnitActionPush(FUnit unit, int commandID, Vector3 direction, float speed, float tiles) : base(unit, commandID)
    {
        mDirection = direction;
        mTiles = tiles;
        mSpeed = speed;
        mRequiresUnitControl = true;
    }

    public override void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "Push: ID=" + ID);
    }

    public void SetRequiresUnitControl(bool v)
    {
        mRequiresUnitControl = v;
    }

    public override bool GetRequiresUnitControl()
    {
        return mRequiresUnitControl;
    }

    public override bool GetIsInterruptible()
    {
        return false;
    }

    /// <summary>
    /// Every state that ends pushing fades the loop sound; Reset also spawns the death effect and
    /// plays the break sound only when that effect exists.
    /// </summary>
    protected bool SetState(States newState)
    {
        switch (newState)
        {
            case States.Push:
                StartPushSound();
                break;
            case States.Reset:
                FImpactEffect effect = FImpactEffectManager.GetImpactEffect(Unit.ProtoUnit.DeathFX);
                StopPushSound();
                if (effect != null)
                {
                    if (Unit != null && FCoreUtil.Valid(Unit.ProtoUnit.BreakSound))
                    {
                        Unit.PlaySoundSet(Unit.ProtoUnit.BreakSound);
                    }
                    effect.SpawnAtPosition(FWorld.SimToVis(Unit.SimPosition));
                }
                break;
            case States.Fail:
            case States.Success:
                StopPushSound();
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
            SetState(States.Push);
            mDistanceMoved = 0;
            // Horizontal length of direction times tiles; for example, direction (1,0,0) and tiles
            // 3 gives 3.
            Vector3 dist = (Unit.SimPosition + (mDirection * mTiles)) - Unit.SimPosition;
            dist.y = 0;
            mTargetDistance = dist.magnitude;
        }
        if (mState == States.Reset)
        {
            //Check if push source is still nearby, and reset to find path to target
            float ignored = 0;
            // Reset retries every update until the unit can move and can path to its leash
            // position.
            bool pathSuccessful = Unit.World.CanPathToPosition(Unit, Unit.LeashPosition, 0, out ignored);
            if (Unit.CanMove && pathSuccessful)
            {
                Unit.SetSimPosition(Unit.LeashPosition, false);
                SetState(States.Success);
            }
        }
        else if (mState == States.Push)
        {
            // Units whose proto lacks the pushable tag fail at once; Fail also stops the sound
            // started on the first update.
            if (this.Unit != null && this.Unit.ProtoUnit != null && !this.Unit.ProtoUnit.IsTag(FSimTagManager.PushableTagID))
            {
                SetState(States.Fail);
                return;
            }
            float moveDistance = deltaTime * mSpeed;
            mDistanceMoved += moveDistance;
            // Trims the final step so the unit stops on the target distance. For example, target
            // 3, moved 2.9, step 0.2: the total becomes 3.1, diff 0.1 and the step 0.1.
            if (MoveTilHitSomething == false && mDistanceMoved > mTargetDistance)
            {
                float diff = mDistanceMoved - mTargetDistance;
                moveDistance -= diff;
            }
            bool nextTileInCurrentDirectionPassable = true;
            if (ShouldCheckForNextTile(moveDistance))
            {
                nextTileInCurrentDirectionPassable = IsNextTileInCurrentDirectionPassable();
            }
            Vector3 newPos = Unit.SimPosition + moveDistance * mDirection;
            float timeSpentPathing = 0.0f;
            bool pathSuccessful = Unit.World.CanPathToPosition(Unit, newPos, 0.0f, out timeSpentPathing);
            if (Unit.CanMove && pathSuccessful)
            {
              
                if (nextTileInCurrentDirectionPassable)
                {
                    Unit.SetSimPosition(newPos, false);
                }
                else
                {
                    // A blocked next tile snaps the unit to the centre of its current tile.
                    Vector3 newGridAlignedPos = FWorld.TileCenterToSim(Unit.TilePosition.x, Unit.TilePosition.z);
                    Unit.SetSimPosition(newGridAlignedPos, false);
                    if (!mHasMoved)
                    {
                        SetState(States.Reset);
                        return;
                    }
                    SetState(States.Success);
                }
                mHasMoved = true;
            }
            else
            {
                if (!mHasMoved)
                {
                    //NOTE: reset if we haven't moved; something must have unexpectedly happened
                    SetState(States.Reset);
                    return;
                }
                SetState(States.Success);
            }

            if(MoveTilHitSomething == false && mDistanceMoved >= mTargetDistance)
            {
                SetState(States.Success);
            }
        }
    }

    /// <summary>
    /// True when this step would reach or pass the centre of the current tile, compared by squared
    /// distances.
    /// </summary>
    protected bool ShouldCheckForNextTile(float moveDistance)
    {
        float moveDistanceSqr = moveDistance * moveDistance;
        Vector3 worldPos = FWorld.TileCenterToSim(Unit.TilePosition.x, Unit.TilePosition.z);
        float distanceToTileSqr = (Unit.SimPosition - worldPos).sqrMagnitude;
        //NOTE: the sim position has moved past or is at the center of the tile, so we have to check for the next tile
        if (moveDistanceSqr < distanceToTileSqr)
        {
            return false;
        }
        return true;
    }

    protected bool IsNextTileInCurrentDirectionPassable()
    {
        if (mDirection == Vector3.zero || Unit == null)
        {
            return false;
        }
        // Samples one unit ahead along the horizontal direction; a zero direction, a missing unit
        // or an off-map tile counts as blocked.
        Vector3 pos = Unit.SimPosition + new Vector3(mDirection.x, 0, mDirection.z);
        FPoint2 nextTile = FWorld.SimToTile(pos);
        FTile tile = Unit.World.GetTile(nextTile);
        if (tile == null)
        {
            return false;
        }
        return tile.GetPassable();
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
    }

    /// <summary>
    /// Keeps at most one looping sound, attached to the GameObject when there is one, otherwise at
    /// the visual position.
    /// </summary>
    protected void StartPushSound()
    {
        if (mPushSound == null)
        {
            if (this.Unit == null || !FCoreUtil.Valid(this.Unit.ProtoUnit.PushSound))
            {
                return;
            }
            if (this.Unit.GO != null)
            {
                mPushSound = FApp.SoundManager.PlaySoundSetAtGameObject(this.Unit.ProtoUnit.PushSound, Unit.GO, 1.0f, 1.0f, true);
            }
            else
            {
                mPushSound = FApp.SoundManager.PlaySoundSetAtPoint(this.Unit.ProtoUnit.PushSound, this.Unit.VisPosition, 1.0f, 1.0f, true);
            }
        }
    }

    protected void StopPushSound()
    {
        if (mPushSound != null)
        {
            // Fades over 0.25 s and drops the reference so a later Push can start a fresh loop.
            mPushSound.FadeOut(0.25f, true, true);
            mPushSound = null;
        }
    }
}
