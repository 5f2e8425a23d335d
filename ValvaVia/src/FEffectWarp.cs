/// <summary>
/// Effect that queues a warp action carrying the source unit from the targeted vent to the vent
/// named as that vent's warp destination. Every failed check returns false before any action is
/// queued.
/// </summary>
public class FEffectWarp : FEffect<FContext>
{
  public override bool Apply(FContext context)
  {
    if (context == null)
      return false;

    FWorld world = context.World;
    if (world == null)
      return false;

    FUnit sourceUnit = context.Source;
    if (sourceUnit == null)
      return false;

    // Outside new game plus, the source needs the warp tag; in new game plus any source may warp.
    if (!FApp.PlayerMeta.IsNewGamePlus)
    {
      // source has to have warp ability
      if (!sourceUnit.IsTag(FSimTagManager.CanWarpTagID))
        return false;
    }

    FUnit vent1Unit = context.Target;
    if (vent1Unit == null)
      return false;

    if (!vent1Unit.IsTag(FSimTagManager.VentTagID))
      return false;

    FLogicChunkWarp vent1Warp = vent1Unit?.AI?.GetOneLogicChunk<FLogicChunkWarp>();
    if (vent1Warp == null)
      return false;

    // The destination is found by unique name and must itself be a vent with a warp chunk.
    FUnit vent2Unit = world.GetUnitByUniqueName(vent1Warp.DestinationWarpName);
    if (vent2Unit == null)
      return false;

    if (!vent2Unit.IsTag(FSimTagManager.VentTagID))
      return false;

    var vent2Warp = vent2Unit?.AI?.GetOneLogicChunk<FLogicChunkWarp>();
    if (vent2Warp == null)
      return false;

    // Each warp action takes a fresh command ID from the world.
    int commandID = world.GetAndIncrementNextCommandID();
    FUnitActionWarp warpAction = new FUnitActionWarp(sourceUnit, commandID, vent1Unit, vent2Unit);

    if (!sourceUnit.AddAction(warpAction))
    {
      return false;
    }

    return true;
  }
}
