/*
 * Abstract base for quest effects: it stores a quest's database ID and whether trigger effects
 * should be applied. `LoadXml` turns the XML quest name into that ID through the quest manager and
 * fails when no manager exists. Subclasses supply `Apply` and read these two values.
 */
using System.Xml;
using UnityEngine;
using ValvaVia;

public abstract class FEffectQuest : FEffect<FContext>
{
    public int QuestDBID
    {
        get;
        set;
    }

    public bool ApplyTriggerEffects
    {
        get;
        // True unless set otherwise by the constructor or a subclass; `LoadXml` does not read it.
        set;
    } = true;

    public FEffectQuest()
    {
    }

    /// <summary>
    /// Lets code build a quest effect directly from an ID, skipping the name lookup in `LoadXml`.
    /// </summary>
    public FEffectQuest( int questDbid, bool applyTriggerEffects ) : this()
    {
        QuestDBID = questDbid;
        ApplyTriggerEffects = applyTriggerEffects;
    }

    public override bool LoadXml( XmlElement root )
    {
        if ( !base.LoadXml( root ) )
        {
            return false;
        }

        if ( FMeta.QuestManager == null )
        {
            return false;
        }

        // A missing attribute passes an empty name; the ID returned for it comes from the quest
        // manager.
        string questName = root.GetAttrib( "QuestName", "" );
        QuestDBID = FMeta.QuestManager.GetProtoQuestDBIDByName( questName );

        return true;
    }

    public override string ToString()
    {
        return base.ToString() + string.Format( "({0})", QuestDBID );
    }

    protected override void DeepCopyData( FEffect<FContext> effect )
    {
        base.DeepCopyData( effect );

        FEffectQuest casted = (FEffectQuest)effect;
        casted.QuestDBID = QuestDBID;
        casted.ApplyTriggerEffects = ApplyTriggerEffects;
    }
}
