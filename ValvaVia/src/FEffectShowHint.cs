/*
 * Effect that presents the target unit's hint to the source unit and plays a hint sound. It has no
 * data of its own, so LoadXml and DeepCopyData only defer to the base class.
 */
using System.Xml;

public class FEffectShowHint : FEffect<FContext>  
{
    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion
        
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        // Context, source and target must all be set before Apply does anything.
        if (context == null) { return false; }
        if (context.Source == null) { return false; }
        if (context.Target == null) { return false; }
        #endregion

        string iconName = context.Target.GetHintString();
        // An empty hint string shows nothing, plays nothing and makes Apply return false.
        if (!string.IsNullOrEmpty(iconName))  
        {
            FLogicChunk.PresentMessageToUser(context.Source, context.Target, iconName);
            // The prototype's own HintSound is preferred; when it is not valid, the UIDefaultHint
            // sound set plays instead.
            if (context.Target.ProtoUnit.HintSound.Valid())
            {
                context.Target.PlaySoundSet(context.Target.ProtoUnit.HintSound);
            }
            else
            {
                context.Target.PlaySoundSet("UIDefaultHint");
            }

            return true;
        }

        return false;        
    }
}
