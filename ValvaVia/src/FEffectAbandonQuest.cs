/*
 * Abandons a quest for the current player. LoadXml reads the base quest data first and then the
 * optional All flag, which defaults to false. DeepCopyData carries All into a copy. Apply passes
 * the quest id and the flag to the player's quest manager.
 */
using System.Xml;

public class FEffectAbandonQuest : FEffectQuest
{
    public bool All { get; protected set; }

    public FEffectAbandonQuest()
    {
    }

    public FEffectAbandonQuest(int questDbid, bool applyTriggerEffects)
        : base(questDbid, applyTriggerEffects)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        All = root.GetAttrib("All", false);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectAbandonQuest)effect).All = All;
    }

    public override bool Apply(FContext context)
    {
        // When there is no player meta or quest manager, nothing is abandoned and the effect
        // reports failure.
        if (FApp.PlayerMeta == null || FApp.PlayerMeta.PlayerQuestManager == null)
        {
            return false;
        }

        FApp.PlayerMeta.PlayerQuestManager.AbandonQuest(QuestDBID, All);
        return true;
    }
}
