/*
 * Runs a goo pile that roots player characters and merges with piles of its own kind. A pile
 * holding a root counts down, then explodes and destroys itself, and keeps its Attack animation
 * playing until then. A free pile first follows an ongoing merge, then roots the first unrooted
 * player character on its tile, and otherwise pairs with a neighbouring pile. Paired piles store
 * each other's ID in mMergingUnitID, and once both share a tile they are replaced by one
 * GoreSpider or GoreSpider2.
 */
using UnityEngine;

[SaveVersion(1)]
public class FUnitAIGooPile : FUnitAI
{
	protected float mRootTimer	= -1;
	protected int mMergingUnitID	= -1;

	public FUnitAIGooPile()
	{
	}

	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);

		if (mUnit.ProtoUnit == null || !mUnit.IsAliveAndWell)
		{
			return;
		}

		FTile tile = mUnit.World.GetTile(mUnit.SimPosition);
		if (tile == null)
		{
			return;
		}

		if (Unit.RootingUnitID >= 0)
		{
			// Example: with mRootTimer at 0.05 and a deltaTime of 0.1, it drops to -0.05, below
			// Epsilon, so the pile explodes that frame. The timer is reset to 0 so the countdown
			// cannot fire again.
			if (mRootTimer > 0)
			{
				mRootTimer -= deltaTime;
				if (mRootTimer < FUtil.Epsilon)
				{
					mRootTimer = 0;

					mUnit.DoExplode();
					mUnit.Destroy();
				}
			}

			if (mUnit.GetCurrentAnimName() != "Attack")
			{
				mUnit.PlayAnim("Attack", -1, true, null, true);
			}

			return;
		}

		if (mMergingUnitID >= 0)
		{
			// The pile that chose a lower-ID partner is the one moving toward it, and it returns
			// here. The stationary lower-ID pile does the checks and the merge.
			if (mMergingUnitID < mUnit.ID)
			{
				return;
			}

			FUnit mergingUnit = mUnit.World.GetUnit(mMergingUnitID);
			// The pair breaks up once the moving partner is gone, dead or has stopped. Both sides
			// are cleared so either pile can pair again.
			if (mergingUnit == null || !mergingUnit.IsAliveAndWell || !mergingUnit.IsMoving)
			{
				mMergingUnitID = -1;

				if (mergingUnit != null)
				{
					FUnitAIGooPile mergingAI = mergingUnit.AI as FUnitAIGooPile;
					if (mergingAI != null)
					{
						mergingAI.mMergingUnitID = -1;
					}
				}
			}
			else
			{
				if (tile.Units.Contains(mergingUnit))
				{
					mUnit.Destroy();
					mergingUnit.Destroy();

					FProtoUnit protoUnit = null;
					// A pile whose prototype is named GooPile becomes a GoreSpider; a pile with
					// any other prototype becomes a GoreSpider2.
					if (Unit.ProtoUnit.Name == "GooPile")
					{
						protoUnit = FProtoUnitManager.GetProtoUnit("GoreSpider");
					}
					else
					{
						protoUnit = FProtoUnitManager.GetProtoUnit("GoreSpider2");
					}

					mUnit.World.CreateUnit(protoUnit, mUnit.Player.Name, mUnit.SimPosition, FAnim2DEntry.AnimFacing.DownLeft);
				}

				return;
			}
		}

		for (int i = 0; i < tile.Units.Count; i++)
		{
			FUnit unit = tile.Units[i];
			if (!unit.IsTag(FSimTagManager.PlayerCharacterTagID))
			{
				continue;
			}

			if (unit.IsRooted)
			{
				continue;
			}

			if (!unit.Root(mUnit.ID))
			{
				continue;
			}

			// The caught unit is snapped to the pile's position and stopped, and a busy pile stops
			// as well, before the three-second root timer starts.
			unit.SetSimPosition(mUnit.SimPosition);
			unit.DoStop();

			if (!mUnit.GetIsIdle())
			{
				mUnit.DoStop();
			}

			Unit.RootingUnitID = unit.ID;
			mRootTimer = 3.0f;
			mUnit.PlayAnim("Attack", -1, true, null, true);

			return;
		}

		FUnit mergingCandidate = FindUnitToMergeWith();
		if (mergingCandidate != null)
		{
			FUnitAIGooPile mergingAI = mergingCandidate.AI as FUnitAIGooPile;
			if (mergingAI != null)
			{
				mMergingUnitID = mergingCandidate.ID;
				mergingAI.mMergingUnitID = mUnit.ID;

				mUnit.DoMove(-1, null, mergingCandidate.SimPosition, 0);
				return;
			}
		}
	}

	protected FUnit FindUnitToMergeWith()
	{
		FTile tile = mUnit.World.GetTile(mUnit.SimPosition);
		if (tile == null)
		{
			return null;
		}

		// Checks the four edge neighbours in the order x-1, z-1, x+1, z+1 and returns the first
		// match.
		for (int i = 0; i < 4; i++)
		{
			FPoint2 subtilePosition = tile.Position;

			switch (i)
			{
				case 0:
				{
					subtilePosition.x -= 1;
					break;
				}

				case 1:
				{
					subtilePosition.z -= 1;
					break;
				}

				case 2:
				{
					subtilePosition.x += 1;
					break;
				}

				case 3:
				{
					subtilePosition.z += 1;
					break;
				}
			}

			FTile neighborTile = mUnit.World.GetTile(subtilePosition);
			if (neighborTile == null)
			{
				continue;
			}

			FUnit foundUnit = FindUnitToMergeWith(neighborTile);
			if (foundUnit != null)
			{
				return foundUnit;
			}
		}

		return null;
	}

	protected FUnit FindUnitToMergeWith(FTile tile)
	{
		for (int i = 0; i < tile.Units.Count; i++)
		{
			FUnit unit = tile.Units[i];
			if (unit == mUnit)
			{
				continue;
			}

			// Only lower IDs qualify, so in a pair only the higher-ID pile selects its partner and
			// moves.
			if (unit.ID > mUnit.ID)
			{
				continue;
			}
			
			if (unit.Player != mUnit.Player)
			{
				continue;
			}

			if (unit.ProtoUnit != mUnit.ProtoUnit)
			{
				continue;
			}
			
			return unit;
		}

		return null;
	}

	protected override void CheckThink()
	{
		mNeedThink = false;

		if (Unit.RootingUnitID >= 0)
		{
			return;
		}

		if (DoPatrol())
		{
			return;
		}

		if (mUnit.ProtoUnit.Wanders)
		{
			DoWander();
			return;
		}
	}

	public override void HandleQueueForRemoval()
	{
		if (Unit.RootingUnitID >= 0)
		{
			FUnit rootedUnit = mUnit.World.GetUnit(Unit.RootingUnitID);
			if (rootedUnit != null)
			{
				rootedUnit.Unroot(mUnit.ID);
			}
		}
	}

	/// <summary>
	/// Moves the root to a replacement unit. This happens only when this pile still holds the old
	/// ID and the new unit accepts the root.
	/// </summary>
	public void SyncRootedUnit(int oldRootedUnitID, FUnit newRootedUnit)
	{
		// old and new unit the same?
		if (newRootedUnit == null || newRootedUnit.ID == oldRootedUnitID)
		{
			return;
		}

		// do we have a valid rooted unit?
		if (Unit.RootingUnitID != oldRootedUnitID)
		{
			return;
		}

		// attempt to root new unit
		if (!newRootedUnit.Root(mUnit.ID))
		{
			return;
		}

		Unit.RootingUnitID = newRootedUnit.ID;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(mRootTimer);
		writer.Write(mMergingUnitID);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		// Saves before version 1 hold neither the root timer nor the merge partner.
		if (reader.GetVersion(typeof(FUnitAIGooPile)) >= 1)
		{
			mRootTimer = reader.ReadFloat();
			mMergingUnitID = reader.ReadInt();
		}
	}
}
