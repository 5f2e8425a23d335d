/*
 * Effect that unlocks a named player character through the player meta, loading the name from XML
 * and carrying it through deep copies.
 */
using System.Xml;

/// <summary>
/// Adds the specified character to the player's unlocked characters.
/// </summary>
public class FEffectUnlockPlayerCharacter : FEffect<FContext>
{

    public string Name { get; set; }


    public FEffectUnlockPlayerCharacter() : base()
    {
    }

    public FEffectUnlockPlayerCharacter(string characterToUnlock)
    {
        Name = characterToUnlock;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;
        // A missing Name attribute leaves an empty string, which Apply still passes on.
        Name = root.GetAttrib("Name", "");
        return true;
    }

    public override string ToString()
    {
        return base.ToString() + string.Format("({0})", Name);
    }

    /// <summary>
    /// The cast requires the copy target to be this effect type.
    /// </summary>
    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectUnlockPlayerCharacter)effect).Name = Name;
    }


    public override bool Apply(FContext context)
    {
        // Without player meta, nothing is unlocked and the effect reports failure.
        if (FApp.PlayerMeta == null)
            return false;

        FApp.PlayerMeta.UnlockPlayerCharacter(Name, context);
        return true;
    }
}
