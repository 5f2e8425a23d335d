/*
 * Shows the world map in selection state from the HUD. If a solo unit and a co-op unit both exist,
 * it first checks that they are fit to act. `Negate` inverts the flag passed to `ShowWorldMap`.
 */
using System.Xml;
using UnityEngine;

public class FEffectOpenWorldMap : FEffect<FContext>
{
    public bool Negate
    {
        get;
        set;
    }

    public override bool LoadXml(XmlElement root)
    {
        Negate = root.GetAttrib( "Negate", Negate );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectOpenWorldMap casted = (FEffectOpenWorldMap)effect;
        casted.Negate = this.Negate;
    }

    public override bool Apply(FContext context)
    {
        if (FApp.PageWorld == null) { return false; }
        if (FApp.HUD == null) { return false; }

        FUnit solo = FApp.World?.SoloUnit;

        if( solo != null )
        {
            FUnit coop = FApp.World?.CoopUnit;

            // The health checks apply only when both units exist. The co-op unit must be alive and
            // well only when the game is in co-op mode.
            if( coop != null )
            {
                if( !solo.IsAliveAndWell ) { return false; }
                if( FApp.IsCoOp && !coop.IsAliveAndWell ) { return false; }
            }
        }

        // `Negate` false passes true; for example, XML `Negate="true"` passes false.
        FApp.HUD.ShowWorldMap( !Negate, FPageWorldMap.eState.Selection );

        return true;
    }
}
