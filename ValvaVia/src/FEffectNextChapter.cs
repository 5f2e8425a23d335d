/*
 * Advances the player's meta progress through NextChapter, using the Chapter number read from
 * data, which defaults to 0. The effect fails only when there is no player meta data.
 */
using System.Xml;
using UnityEngine;

public class FEffectNextChapter : FEffect<FContext>
{
    public int Chapter { get; protected set; }

    public FEffectNextChapter() : base()
    {
        Chapter = 0;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        Chapter = root.GetAttrib("Chapter", Chapter);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectNextChapter rhs = (FEffectNextChapter)effect;
        rhs.Chapter = this.Chapter;
    }

    public override bool Apply(FContext context)
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        // The context is not used, so the chapter change applies to the global player meta no
        // matter which units triggered it.
        FApp.PlayerMeta.NextChapter(Chapter);
        return true;
    }
}
