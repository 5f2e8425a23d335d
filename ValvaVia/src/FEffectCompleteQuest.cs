/*
 * Quest effect that completes the quest given by QuestDBID, passing its persisted Force flag to
 * the player's quest manager.
 */
using System.Xml;

public class FEffectCompleteQuest : FEffectQuest
{
    // Persisted
    public bool Force { get; protected set; }

    public FEffectCompleteQuest()
    {
    }

    public FEffectCompleteQuest(int questDbid, bool applyTriggerEffects) :
        base(questDbid, applyTriggerEffects)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;

        Force = root.GetAttrib("Force", Force);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectCompleteQuest)effect).Force = Force;
    }

    /// <summary>
    /// Fails without player meta or a quest manager; ApplyTriggerEffects selects CompleteManually,
    /// otherwise MarkQuestCompleted runs with its out value discarded.
    /// </summary>
    public override bool Apply(FContext context)
    {
        if (FApp.PlayerMeta == null || FApp.PlayerMeta.PlayerQuestManager == null)
            return false;

        if (ApplyTriggerEffects)
            FApp.PlayerMeta.PlayerQuestManager.CompleteManually(context, QuestDBID, Force);
        else
            FApp.PlayerMeta.PlayerQuestManager.MarkQuestCompleted(context, QuestDBID, out _, Force);

        return true;
    }
}
