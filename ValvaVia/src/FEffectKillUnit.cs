/*
 * Kills the context's target outright: hitpoints are zeroed first, then the death routine runs
 * with optional named death parameters and an optional death type. Both settings are strings from
 * data, and each falls back quietly when it does not resolve.
 */
using System.Xml;
using UnityEngine;

public class FEffectKillUnit : FEffect<FContext>
{
    public string DeathParams { get; protected set; } = "";
    public string DeathInfo { get; protected set; } = "";

    public FEffectKillUnit() : base() { } // needed for deserialization

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        DeathParams = root.GetAttrib("DeathParams", DeathParams);
        DeathInfo = root.GetAttrib("DeathInfo", DeathInfo);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectKillUnit rhs = (FEffectKillUnit)effect;
        rhs.DeathParams = this.DeathParams;
        rhs.DeathInfo = this.DeathInfo;
    }

    public override bool Apply(FContext context)
    {
        if (context == null || context.Target == null)
        {
            return false;
        }

        context.Target.SetHitpoints(0.0f);
        // An unknown or empty name yields null from the lookup, which is then replaced by the
        // default parameters.
        FDeathParams deathParams = FDeathParamsManager.Get(DeathParams);

        if (deathParams == null)
        {
            deathParams = FDeathParamsManager.DefaultParams;
        }

        FAttackInfo attackInfo = null;
        // DeathInfo must parse as a DeathTypes name. An unparseable value leaves attackInfo null,
        // the same result as leaving DeathInfo empty.
        if (string.IsNullOrEmpty(DeathInfo) == false)
        {
            FAttackInfo.DeathTypes deathType = FAttackInfo.DeathTypes.None;
            if (FEnum.TryParse(DeathInfo, ref deathType))
            {
                attackInfo = new FAttackInfo();
                attackInfo.DeathType = deathType;
            }
        }

        // No killer unit is passed, only the optional attack info and the chosen death parameters.
        context.Target.DoDeath(null, attackInfo, deathParams);

        return true;
    }
}
