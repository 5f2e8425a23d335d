/// <summary>
/// Plays broken and idle animations for a breakable unit in response to its breakable logic chunk.
/// When it breaks during play, rather than on init or load, an invulnerable prototype also rolls
/// and applies its death loot. Only the breakable chunk reference is saved and loaded.
/// </summary>
[SaveVersion(0)]
public class FUnitAIBreakable2 : FUnitAI {
  protected bool mIsBroken;
  protected FLogicChunkBreakable mBreakable;

  // Empty constructor is ONLY allowed for loading from savegame file
  public FUnitAIBreakable2() {
  }

  public override void Init(FUnit unit) {
    base.Init(unit);

    mBreakable = this.GetOneLogicChunk<FLogicChunkBreakable>();
    // Set false here and true in OnBroken; it is not saved.
    mIsBroken = false;
  }

  public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad) {
    if (state == null || LogicChunks.Contains(state) == false || !state.HasOutputPin(pin)) {
      return;
    }

    // Both pins are acted on only while the breakable chunk is valid and enabled.
    if (pin == FPin.Broken && FLogicChunk.IsValidAndEnabled(mBreakable)) {
      OnBroken(isInitOrLoad);
    } else if (pin == FPin.Unbroken && FLogicChunk.IsValidAndEnabled(mBreakable)) {
      OnUnbroken(isInitOrLoad);
    }
  }

  protected void OnBroken(bool isInitOrLoad) {
    mIsBroken = true;
    Unit.RemoveTag("Attackable");
    if (Unit != null) {
      bool loopBrokenAnimation =
        Unit.ProtoUnit?.LoopBrokenAnimation ?? false;
      // Restoring from init or load passes int.MaxValue and skips loot, so reloading a broken unit
      // grants nothing again.
      if (isInitOrLoad) {
        Unit.PlayAnim("Broken", -1, loopBrokenAnimation, int.MaxValue);
      } else {
        Unit.PlayAnim("Broken", -1, loopBrokenAnimation);
        if (Unit.ProtoUnit.Invulnerable) {
          //check for targeted unit before looking for loot
          FUnit targetingUnit = null;
          // The first control unit, if any, is passed as the target; with none, null is passed.
          if (Unit.World.ControlUnits.Count > 0) {
            targetingUnit = Unit.World.ControlUnits[0];
          }
          string lootTable = FLootHelper.GetDeathLootTable(Unit);
          var loot = FLootHelper.RollLootTable(Unit.CreateContextAsSource(), lootTable);
          FLootHelper.ApplyLootTableResultsFromUnit(
              Unit, Unit.World, loot, targetingUnit
            );
        } 
      }
    }
  }

  protected void OnUnbroken(bool isInitOrLoad) {
    if (Unit != null) {
      Unit.PlayAnim("Idle", -1, true);
    }
  }

  public override void SaveInternal(FSavegameWriter writer) {
    base.SaveInternal(writer);
    FSaveRef.WriteRef(writer, mBreakable);
  }

  public override void LoadInternal(FSavegameReader reader) {
    base.LoadInternal(reader);
    mBreakable = FSaveRef.ReadRef<FLogicChunkBreakable>(reader);
  }

}
