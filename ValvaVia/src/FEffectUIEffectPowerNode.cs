/*
 * Effect that attaches a UI effect to one power node of the powers panel. LoadXml resolves both
 * names up front, the UI effect through FUIEffectManager and the node through enum parsing, and
 * rejects the element if either fails. Apply then works only from these cached results and acts
 * only for units owned by the solo or co-op player.
 */
using System.Xml;
using UnityEngine;

public class FEffectUIEffectPowerNode : FEffect<FContext>    
{
    /// <summary>
    /// mEffect and mIndex are filled in by LoadXml and copied to clones, so Apply never looks the
    /// names up again.
    /// </summary>
    protected FUIEffect mEffect;
    protected FPanelPowers.PowerIndex mIndex;

    #region Instance Properties
    public string UIEffect { get; protected set; }
    public string PowerNode { get; protected set; }
    #endregion

    public FEffectUIEffectPowerNode()
    {
        UIEffect = "";
        PowerNode = "";
    }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }

        UIEffect = root.GetAttrib("UIEffect", UIEffect);
        // An empty or invalid UIEffect or PowerNode name rejects the element before any lookup.
        if (!UIEffect.Valid()) { return false; }

        PowerNode = root.GetAttrib("PowerNode", PowerNode);
        if (!PowerNode.Valid()) { return false; }
        #endregion

        mEffect = FUIEffectManager.GetUIEffect(UIEffect);
        #region Sanity
        if (mEffect == null) { return false; }
        #endregion

        // Find the indice matching the name provided.
        if (!FEnum.TryParse(PowerNode, ref mIndex)) { return false; }

        return true;        
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectUIEffectPowerNode castEffect = (FEffectUIEffectPowerNode)effect;
        castEffect.UIEffect = this.UIEffect;
        castEffect.PowerNode = this.PowerNode;
        castEffect.mEffect = this.mEffect;
        castEffect.mIndex = this.mIndex;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.Target == null) { return false; }
        #endregion

        // Only attach the UI Effect for the solo or online player.
        if (context.Target.PlayerID == FApp.World.SoloPlayerID || context.Target.PlayerID == FApp.World.CoopPlayerID)
        {
            context.World.PageVisWorld.AttachPowerUIEffect(context.Target.PlayerID, mIndex, mEffect);
        }
        
        // Apply returns true whether or not the target's player matched.
        return true;            
    }
}
