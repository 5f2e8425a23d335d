/*
 * Removes a tag, given by name, from the context target. The name defaults to empty and is read
 * from the `Tag` attribute. `Apply` succeeds whenever a target exists.
 */
using System.Xml;

public class FEffectRemoveTag : FEffect<FContext>
{
    public string TagName
    {
        get;
        protected set;
    }

    public FEffectRemoveTag()
    {
        TagName = "";
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        TagName = root.GetAttrib( "Tag", TagName );
        
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectRemoveTag casted = (FEffectRemoveTag)effect;
        casted.TagName = this.TagName;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.Target == null)) { return false; }

        // The outcome of the removal does not affect the returned result.
        context.Target.RemoveTag( TagName );

        return true;
    }
}
