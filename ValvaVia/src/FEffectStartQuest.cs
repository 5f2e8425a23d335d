
/// <summary>
/// Effect that starts the quest given by the inherited QuestDBID through the player's quest
/// manager. StartManually is used when ApplyTriggerEffects is set; otherwise the quest is only
/// marked started through MarkQuestStarted.
/// </summary>
public class FEffectStartQuest : FEffectQuest
{
    public FEffectStartQuest() { }    

    public FEffectStartQuest(int questDbid, bool applyTriggerEffects) : base(questDbid, applyTriggerEffects) { }
    
    public override bool Apply(FContext context)
    {
        #region Sanity
        if (FApp.PlayerMeta == null || FApp.PlayerMeta.PlayerQuestManager == null) { return false; }
        #endregion

        if (ApplyTriggerEffects)
        {
            FApp.PlayerMeta.PlayerQuestManager.StartManually(context, QuestDBID);
        }
        else
        {
            FApp.PlayerMeta.PlayerQuestManager.MarkQuestStarted(context, QuestDBID);
        }
        return true;            
    }
}
