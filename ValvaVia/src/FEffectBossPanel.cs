/*
 * Shows or hides the boss panel on the world page. LoadXml reads the On flag and the music name,
 * DeepCopyData copies both, and Apply passes them with the target's ID.
 */
using System.Xml;

public class FEffectBossPanel : FEffect<FContext>
{
    public bool On { get; protected set; }
    public string BossMusic { get; protected set; }

    public FEffectBossPanel()
    {
        // Defaults are hidden with "BossFightGeneric" music, kept when the XML omits the
        // attributes.
        On = false;
        BossMusic = "BossFightGeneric";
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        On = root.GetAttrib("On", On);
        BossMusic = root.GetAttrib("BossMusic", BossMusic);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectBossPanel rhs = (FEffectBossPanel)effect;
        rhs.On = On;
        rhs.BossMusic = BossMusic;
    }

    public override bool Apply(FContext context)
    {
        if (context == null)
        {
            return false;
        }

        // -1 stands in as the boss ID when the context has no target.
        int bossID = -1;
        if (context.Target != null)
        {
            bossID = context.Target.ID;
        }

        FApp.PageWorld.ShowBossPanel(On, bossID, BossMusic);
        return true;
    }
}
