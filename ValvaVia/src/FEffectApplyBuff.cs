/*
 * Applies a named buff from the source to the target. LoadXml reads the buff name and DeepCopyData
 * copies it. Apply may append a per-source index to the name, then fetches the buff from
 * FBuffManager and asks the target to apply it.
 */
using System.Xml;

public class FEffectApplyBuff : FEffect<FContext>
{
    public string Buff { get; protected set; }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Buff = root.GetAttrib("Buff", Buff);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectApplyBuff _this = (FEffectApplyBuff)effect;
        _this.Buff = Buff;
    }

    public override bool Apply(FContext context)
    {
        // Both ends are required because the source is both the buff's origin and the source of
        // any index suffix.
        if (context == null || context.Source == null || context.Target == null)
        {
            return false;
        }

        // Two names take a per-source suffix. For example, "IceCreamSlowdown" with
        // SlowdownBuffIndex 2 becomes "IceCreamSlowdown2". Any other name is used unchanged.
        string buffName = Buff;
        if (buffName == "IceCreamSlowdown")
        {
            buffName += context.Source.SlowdownBuffIndex.ToString();
        }
        else if (buffName == "BlockCounter")
        {
            buffName += context.Source.BlockCounterBuffIndex.ToString();
        }

        // A name with no registered buff, including a suffixed one, makes the effect fail.
        FBuff buff = FBuffManager.GetBuff(buffName);
        if (buff == null)
        {
            return false;
        }

        return context.Target.ApplyBuff(context.Source, buff);
    }
}
