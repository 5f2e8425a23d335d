/*
 * Shows a speech quip over the context target, using a conversation and string ID read from XML.
 * `Apply` fails without a target or a world page. Both identifiers are passed to `ShowQuip`
 * unchecked, so they stay null unless the XML sets them.
 */
using System.Xml;
using UnityEngine;

public class FEffectQuip : FEffect<FContext>
{
    public FEffectQuip()
    {
    }

    public override bool LoadXml( XmlElement root )
    {
        if (!base.LoadXml( root ))
        {
            return false;
        }

        // Absent attributes keep the current values, null on a fresh instance.
        Conversation = root.GetAttrib( "Conversation", Conversation );
        StringID = root.GetAttrib( "StringID", StringID );

        return true;
    }

    protected override void DeepCopyData( FEffect<FContext> effect )
    {
        base.DeepCopyData( effect );
        FEffectQuip casted = (FEffectQuip)effect;
        casted.Conversation = Conversation;
        casted.StringID = StringID;
    }

    public override bool Apply( FContext context )
    {
        if((context == null) || (context.Target==null))
        {
            return false;
        }
        if (FApp.PageWorld == null)
        {
            return false;
        }

        FApp.PageWorld.ShowQuip( context.Target, Conversation, StringID );

        return true;
    }

    /// <summary>
    /// Public fields rather than properties, so other code may set them directly.
    /// </summary>
    public string Conversation;
    public string StringID;
}
