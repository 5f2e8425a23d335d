/*
 * Makes the quest identified by QuestDBID the player's active quest. Both constructors defer to
 * FEffectQuest, and LoadXml adds nothing beyond the base load.
 */
using System.Xml;

public class FEffectMakeActiveQuest : FEffectQuest
{
    public FEffectMakeActiveQuest() : base() { }

    public FEffectMakeActiveQuest(int questDBID, bool applyTriggerEffects) : base(questDBID, applyTriggerEffects) { }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        return true;
    }

    public override bool Apply(FContext context)
    {
        // The effect fails if there is no player meta data or no quest manager.
        FPlayerQuestManager questManager = FApp.PlayerMeta?.PlayerQuestManager;
        if (questManager != null)
        {
            questManager.SetActiveQuestDBID(QuestDBID);
            return true;
        }

        return false;
    }
}
