/*
 * Shows a dungeon map marker by setting the visibility flag on the world unit found by unique
 * name. The name comes from XML or from the constructor, and ToString appends it to the base
 * description.
 */
using System.Xml;

public class FEffectMapMarkerShow : FEffect<FContext>
{
    public string Name { get; protected set; }

    public FEffectMapMarkerShow() : base() { }

    public FEffectMapMarkerShow(string name) : this()
    {
        this.Name = name;
    }

    public override string ToString()
    {
        return base.ToString() + string.Format("(Name={0})", Name);
    }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        Name = root.GetAttrib("Name", Name);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectMapMarkerShow rhs = (FEffectMapMarkerShow)effect;
        rhs.Name = this.Name;
    }

    public override bool Apply(FContext context)
    {
        if (context == null || context.World == null)
        {
            return false;
        }

        // The unit is looked up by unique name in the context's world. If nothing matches, the
        // effect fails and changes nothing.
        FUnit mapMarker = context.World.GetUnitByUniqueName(Name);

        if (mapMarker == null)
        {
            return false;
        }

        // Setting the flag is the whole effect, and it returns true even if the marker was already
        // visible.
        mapMarker.DungeonMapMarkerVisible = true;

        return true;
    }
}
