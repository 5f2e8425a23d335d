// allows an enhance idol zone to prevent auto save when any team unit is within its range
public class FZoneActionPreventAutoSave : FZoneAction
{
    protected override void OnUnitEnter(FUnit unit)
    {
        // Each zone is tracked per unit, so leaving one zone does not clear another's block.
        unit.AddPreventAutoSaveZone(mZone);
    }

    protected override void OnUnitExit(FUnit unit)
    {
        unit.RemovePreventAutoSaveZone(mZone);
    }
}
