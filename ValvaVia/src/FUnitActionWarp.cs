/*
 * Moves a unit through a pair of openable warp objects. It opens the entrance, plays the climb-in,
 * relocates the unit to the tile beside the exit while the camera pans, opens the exit and makes
 * the unit visible again. SetState does each phase's entry work and may chain straight into a
 * later phase. OnUpdate polls openable states and animations to advance the phases that wait, and
 * apart from failure, only the camera pan callback leaves Crawl.
 */
using System;
using UnityEngine;

[SaveVersion(1)]
public class FUnitActionWarp : FUnitAction
{
    public enum States
	{
		None,
        OpenEntrance,
        Enter,
        CloseEntrance,
        Crawl,
        OpenExit,
        Exit,
        CloseExit,
        TrailerMagic,
        Fail,
		Success
	}

    public States State { get { return mState; } }

    protected States mState;
    protected FUnit mEntrance;
    protected FUnit mExit;
    /// <summary>
    /// Openable logic chunks of the entrance and exit objects, looked up once in the constructor.
    /// </summary>
    protected FLogicChunkOpenable mEntranceOpenable;
    protected FLogicChunkOpenable mExitOpenable;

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

	//--------------------------------------------------------------------------

	public FUnitActionWarp() {}

    public FUnitActionWarp( FUnit unit, int commandID, FUnit entrance, FUnit exit ) :
        base( unit, commandID )
    {
        mEntrance = entrance;
        mExit = exit;
        // Each reference is null-checked before the lookup, so a missing object or AI leaves the
        // field null.
        mEntranceOpenable = mEntrance != null && mEntrance.AI != null ? mEntrance.AI.GetOneLogicChunk<FLogicChunkOpenable>() : null;
        mExitOpenable = mExit != null && mExit.AI != null ? mExit.AI.GetOneLogicChunk<FLogicChunkOpenable>() : null;
        FLogicChunkWarp entranceWarp = mEntrance != null && mEntrance.AI != null ? mEntrance.AI.GetOneLogicChunk<FLogicChunkWarp>() : null;
        FLogicChunkWarp exitWarp = mExit != null && mExit.AI != null ? mExit.AI.GetOneLogicChunk<FLogicChunkWarp>() : null;

        // Any missing piece marks the action failed at construction, so OnUpdate never starts
        // OpenEntrance because the state is no longer None.
        if(mEntrance == null || mExit == null ||
            mEntranceOpenable == null || mExitOpenable == null ||
            entranceWarp == null || exitWarp == null )
        {
            SetState( States.Fail );
        }
    }

	public override void Dump(string indention, string indent, Action< string > log)
	{
        log(string.Format("{0}Warp: ID={1}, CommandID={2}, State={3}, Entrance={4}, Exit={5}.",
                            indention, ID, CommandID, mState, mEntrance?.VisibleName, mExit?.VisibleName));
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
    /// Recursive calls return early so the assignment at the end does not overwrite the deeper
    /// state. For example, OpenEntrance with an already open entrance ends as Enter, not
    /// OpenEntrance.
    /// </summary>
    protected bool SetState(States newState)
	{
		switch ( newState ) 
		{
			case States.OpenEntrance:
			{
                // An open entrance skips straight to Enter. Closing or Closed triggers TryOpen and
                // the unit's OpenVent animation. Any other openable state is left to finish on its
                // own while OnUpdateOpenEntrance watches it.
                if (mEntranceOpenable.State == FLogicChunkOpenable.eState.Open )
                {
                    SetState( States.Enter );
                    return true;
				}
				else if(mEntranceOpenable.State == FLogicChunkOpenable.eState.Closing || 
                        mEntranceOpenable.State == FLogicChunkOpenable.eState.Closed)
				{
					mEntranceOpenable.TryOpen();
                    Unit.PlayAnim("OpenVent", ID);
				}
				break;
            }
            case States.Enter:
            {
                FPoint2 exitTilePos = mExit.TilePosition;
                FTile exitTile = null;
                // The exit tile is one step beside the exit: x+1 when it faces Right and z-1 when
                // it faces Down. Any other facing yields no tile and the warp fails.
                if(mExit.Facing == FAnim2DEntry.AnimFacing.Right )
                {
                    exitTile = Unit.World.GetTile( exitTilePos + new FPoint2( 1, 0 ) );
                }
                else if(mExit.Facing == FAnim2DEntry.AnimFacing.Down )
                {
                    exitTile = Unit.World.GetTile(exitTilePos + new FPoint2(0, -1));
                }
                if(exitTile == null)
                {
                    SetState( States.Fail );
                    return true;
                }

                // The unit is hidden while the entrance plays the climb-in, and OnUpdateEnter
                // waits for that clip to end.
                Unit.TurnOffVis();
                mEntrance.PlayAnim("EricaClimbIn");
                break;
            }
            case States.Crawl:
            {
                mEntrance.PlayAnim("IdleOpen");
                // The exit tile is computed again here. Failing at this point also shows the
                // localized blocking message to the user.
                FPoint2 exitTilePos = mExit.TilePosition;
                FTile exitTile = null;
                if (mExit.Facing == FAnim2DEntry.AnimFacing.Right)
                {
                    exitTile = Unit.World.GetTile(exitTilePos + new FPoint2(1, 0));
                }
                else if (mExit.Facing == FAnim2DEntry.AnimFacing.Down)
                {
                    exitTile = Unit.World.GetTile(exitTilePos + new FPoint2(0, -1));
                }
                if (exitTile == null)
                {
                    SetState(States.Fail);
                    string message = FLoc.GetString("LogicChunk.Warp.Blocking");
                    FLogicChunk.PresentMessageToUser(Unit, Unit, message);
                    return true;
                }
                Vector3 exitSimPos = FWorld.TileCenterToSim( exitTile.Position.x, exitTile.Position.z);
                // The unit is placed at the exit tile's center before the camera pan, and the
                // pan's completion callback advances to OpenExit.
                Unit.SetSimPosition( exitSimPos, true, false );
                Unit.World.PanCameraToUnit( Unit, Unit.PlayerID, 0, 0, 0, 0.5f,
                    () =>
                    {
                        SetState(States.OpenExit);
                    });
                break;
            }
            case States.OpenExit:
            {
                // Works like OpenEntrance but for the exit, with no animation on the unit.
                // OnUpdateOpenExit polls until the exit reports Open.
                if(mExitOpenable.State == FLogicChunkOpenable.eState.Open )
                {
                    SetState( States.Exit );
                    return true;
                }
                else if (mExitOpenable.State == FLogicChunkOpenable.eState.Closing ||
                        mExitOpenable.State == FLogicChunkOpenable.eState.Closed)
                {
                    mExitOpenable.TryOpen();
                }
                break;
            }
            case States.Exit:
            {
                // Visibility is restored before Success, and the early return keeps Success as the
                // final state.
                Unit.TurnOnVis();
                SetState(States.Success);
                return true;
            }
            case States.TrailerMagic:
            {
                // TrailerMagic leaves the entrance in its open idle pose, and OnUpdate ends it
                // once cinematic mode is off.
                mEntrance.PlayAnim("IdleOpen");
                break;
            }
            case States.Fail:
			{
				break;
			}
			case States.Success:
			{
				break;
			}
		} 
		mState = newState;

        return true;
    }
	
    public override void OnUpdate( float deltaTime )
	{
        // The None check makes this start only once, since IsFirstUpdate is not cleared here.
        if (IsFirstUpdate && State == States.None)
        {
            SetState(States.OpenEntrance);
        }
        // A unit that is no longer alive and well fails the warp in any phase; this is checked
        // before the phase dispatch.
        if (!Unit.IsAliveAndWell)
        {
            SetState(States.Fail);
            return;
        }
        switch ( State )
		{
            case States.OpenEntrance:
                OnUpdateOpenEntrance();
                break;
            case States.Enter:
                OnUpdateEnter();
                break;
            case States.Crawl:
                OnUpdateCrawl();
                break;
            case States.OpenExit:
                OnUpdateOpenExit();
                break;
            case States.TrailerMagic:
            {
                if (FApp.CinematicManager.InCinematicMode == false)
                {
                    SetState(States.Success);
                }
            }
                break;
		} 
	}

    private void OnUpdateOpenEntrance()
    {
        // Waits for OpenVent to finish, keeps Idle looping meanwhile, and enters once the entrance
        // reports Open.
        if(!Unit.IsPlayingAnim("OpenVent"))
        {
            if(!Unit.IsPlayingAnim("Idle"))
            {
                Unit.PlayAnim("Idle", ID, true);
            }
            if (mEntranceOpenable.State == FLogicChunkOpenable.eState.Open)
            {
                SetState(States.Enter);
            }
        }
    }

    private void OnUpdateEnter()
    {
        if(!mEntrance.IsPlayingAnim("EricaClimbIn"))
        {
            SetState(States.Crawl);
        }
    }

    /// <summary>
    /// Nothing to poll here: Crawl is left through the camera pan callback set up in SetState.
    /// </summary>
    private void OnUpdateCrawl()
    {

    }

    private void OnUpdateOpenExit()
    {
        if (mExitOpenable.State == FLogicChunkOpenable.eState.Open)
        {
            SetState(States.Exit);
        }
    }

    public override bool HandleEndTag()
	{	
        return base.HandleEndTag();
    }

    public override void ActionFinished()
    {
        base.ActionFinished();
    }

	/// <summary>
	/// The state and then the four references are written, and LoadInternal reads them in this
	/// order.
	/// </summary>
	public override void SaveInternal( FSavegameWriter writer )
	{
        base.SaveInternal(writer);
		
		writer.WriteEnum( mState );
		FSaveRef.WriteRef(writer, mEntrance);
		FSaveRef.WriteRef(writer, mExit);
		FSaveRef.WriteRef(writer, mEntranceOpenable);
		FSaveRef.WriteRef(writer, mExitOpenable);
	}
	
	public override void LoadInternal( FSavegameReader reader )
	{
        base.LoadInternal(reader);

        mState = reader.ReadEnum(States.None);
		// Saves before version 1 hold only the state.
		if (reader.GetVersion(typeof(FUnitActionWarp)) >= 1)
		{
			// Older saves skip these reads, so the four references stay unset after loading.
			mEntrance = FSaveRef.ReadRef<FUnit>(reader);
			mExit = FSaveRef.ReadRef<FUnit>(reader);
			mEntranceOpenable = FSaveRef.ReadRef<FLogicChunkOpenable>(reader);
			mExitOpenable = FSaveRef.ReadRef<FLogicChunkOpenable>(reader);
		}
	} 
}
