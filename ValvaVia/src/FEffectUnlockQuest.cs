/// <summary>
/// Unlocks a quest for the player. This will add the quest to the 
/// player's QuestManager as well as apply any triggers that the quest
/// has (if applyTriggerEffects is true).
/// </summary>
public class FEffectUnlockQuest : FEffectQuest
{
  public FEffectUnlockQuest() : base() { }

  public FEffectUnlockQuest(int questDbid, bool applyTriggerEffects) : base(questDbid, applyTriggerEffects)
  {
  }


  /// <summary>
  /// Returns false when either the player meta or its quest manager is missing.
  /// </summary>
  public override bool Apply(FContext context)
  {
    if (FApp.PlayerMeta == null || FApp.PlayerMeta.PlayerQuestManager == null)
      return false;

    // With trigger effects on, the quest's triggers run as it unlocks; otherwise it is only marked
    // unlocked.
    if (ApplyTriggerEffects)
      FApp.PlayerMeta.PlayerQuestManager.UnlockManually(context, QuestDBID);
    else
      FApp.PlayerMeta.PlayerQuestManager.MarkQuestUnlocked(context, QuestDBID);

    return true;
  }
}
