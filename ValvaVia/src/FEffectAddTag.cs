/*
 * Adds a tag to the context's target. LoadXml reads the tag name from the "Tag" attribute and a
 * Unique flag. DeepCopyData copies both. Apply forwards them to the target's AddTag.
 */
using System.Xml;

public class FEffectAddTag : FEffect<FContext>
{
    public string TagName { get; protected set; }
    public bool Unique { get; protected set; }

    public FEffectAddTag()
    {
        // An empty name and false are the defaults, and LoadXml keeps them for any missing
        // attribute.
        TagName = "";
        Unique = false;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        TagName = root.GetAttrib("Tag", TagName);
        Unique = root.GetAttrib("Unique", Unique);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectAddTag rhs = (FEffectAddTag)effect;
        rhs.TagName = TagName;
        rhs.Unique = Unique;
    }

    public override bool Apply(FContext context)
    {
        if (context == null || context.Target == null)
        {
            return false;
        }

        // The effect succeeds only if the target's AddTag reports success.
        return context.Target.AddTag(TagName, Unique);
    }
}
