/*
 * Plays a named sound set on the context target. `LoadXml` requires a valid sound set name, and
 * `Apply` returns whatever the target's `PlaySoundSet` reports. A missing context or target fails
 * the effect.
 */
using System.Xml;
using UnityEngine;

public class FEffectPlaySoundSet : FEffect<FContext>
{
    public string SoundSetName
    {
        get;
        protected set;
    }

    public FEffectPlaySoundSet()
    {
        SoundSetName = "";
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        SoundSetName = root.GetAttrib( "SoundSet", SoundSetName );
        if (!SoundSetName.Valid()) { return false; }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectPlaySoundSet casted = (FEffectPlaySoundSet)effect;
        casted.SoundSetName = this.SoundSetName;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.Target == null)) { return false; }

        // Success depends on the unit, for example on whether the named set can be played.
        return context.Target.PlaySoundSet( SoundSetName );
    }
}
