/// <summary>
/// The trigger of a timeline anim clip: plays the clip's animation on the unit it names.
/// </summary>
public partial class FTriggerAnimPlayableBehaviour
{
    /// <summary>
    /// Plays AnimName once on the unit with the unique name TriggerUnitName. A missing world, name
    /// or unit plays nothing; the behaviour still counts as triggered until the clip plays again.
    /// </summary>
    protected void DoTrigger()
    {
        mHasTriggered = true;

        if (FApp.World == null || string.IsNullOrEmpty(AnimName) || string.IsNullOrEmpty(TriggerUnitName))
        {
            return;
        }

        FUnit unit = FApp.World.GetUnitByUniqueName(TriggerUnitName);
        if (unit == null)
        {
            return;
        }

        unit.PlayAnim(AnimName, -1, false);
    }
}
