using System.Xml;

// effect for when we want to spawn floating text over a player's head
// Useful for things like showing a lock destroyed badge over the heads of nearby players
public class FEffectFlyoff : FEffect<FContext>
{
    /// <summary>
    /// Raw localization key. It is resolved through FLoc at apply time, not at load, so every
    /// control unit shows the string for the current language.
    /// </summary>
    public string Text { get; protected set; }
    public FlyoffTypes FlyoffType { get; protected set; }

    public FEffectFlyoff() : base() { }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        Text = root.GetAttrib("Text", "");
        FlyoffType = root.GetAttribEnum("FlyoffType", FlyoffTypes.None);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectFlyoff rhs = (FEffectFlyoff)effect;
        rhs.Text = this.Text;
        rhs.FlyoffType = this.FlyoffType;
    }

    public override bool Apply(FContext context)
    {
        if (context == null || context.World == null)
        {
            return false;
        }

        // Every control unit gets the flyoff, not just the source or target. Source and Target are
        // never read, so a context with only World set is enough.
        for (int i = 0; i < context.World.ControlUnits.Count; i++)
        {
            FUnit controlUnit = context.World.ControlUnits[i];
            controlUnit.FlyoffText(FlyoffType, FLoc.GetString(Text), -1, -1, false, 0.0f);
        }

        return true;
    }
}
