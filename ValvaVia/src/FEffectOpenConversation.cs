using System.Xml;

// used when we want to open a  conversation with a specific dude.
//
// Each unit can have multiple conversations assigned to it, and here we can 
// sort of "turn on" a specific conversation for this unit.
public class FEffectOpenConversation : FEffect<FContext>
{
    public string Conversation { get; protected set; } = string.Empty;


    public FEffectOpenConversation() : base() { }


    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        Conversation = root.GetAttrib("Conversation", Conversation);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectOpenConversation rhs = (FEffectOpenConversation)effect;
        rhs.Conversation = this.Conversation;
    }

    public override bool Apply(FContext context)
    {
        if (context == null || context.World == null)
        {
            return false;
        }

        if (FApp.PageWorld == null)
        {
            return false;
        }

        // The source is the unit the conversation looks at. Without one, the solo player unit is
        // used.
        FUnit unitToLookAt = context.Source;
        if (unitToLookAt == null)
        {
            unitToLookAt = context.World.SoloUnit;
        }

        // Conversations started for a player unit are refused while any player is not alive and
        // well. Other units skip this check.
        if (unitToLookAt == context.World.SoloUnit || unitToLookAt == context.World.CoopUnit)
        {
            if (context.World.ArePlayersAliveAndWell() == false)
            {
                return false;
            }
        }
        

        // set our conversation
        if (FApp.PageWorld.TurnOnConversationPanel(unitToLookAt, context.Target, Conversation, "", true) == false)
        {
            return false;
        }

        return true;
    }
}
