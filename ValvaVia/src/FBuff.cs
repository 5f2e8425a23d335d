/*
 * Defines a buff read from XML: a name, a duration, an effect name, a gib death name and an effect
 * list. ApplyUnit spawns the buff's effect from the source unit, builds a world context tying
 * source, target and buff instance together, and runs the effect list on the target. UnapplyUnit
 * runs the list's Unapply for one unit. CreateAndApply wraps the buff in an FBuffInstance and
 * applies it.
 */
using System.Xml;

public class FBuff
{
    public string Name { get; protected set; }
    /// <summary>
    /// Starts at -1.
    /// </summary>
    public float Duration { get; protected set; } = -1.0f;
    public FEffectList EffectList { get; protected set; } = new FEffectList();
    public string FXName { get; protected set; }
    public string GibDeath { get; protected set; }

    public static FBuff CreateFromXml(XmlElement root)
    {
        FBuff ret = new FBuff();
        // Within this method, LoadXml fails only for a null root.
        if(!ret.LoadXml(root))
        {
            return null;
        }

        return ret;
    }

    public bool LoadXml(XmlElement root)
    {
        if(root == null)
        {
            return false;
        }

        Name = root.GetAttrib("Name", Name);
        Duration = root.GetAttrib("Duration", Duration);

        FXName = root.GetAttrib("FXName", FXName);
        GibDeath = root.GetAttrib("GibDeath", GibDeath);

        // The effect list reads its entries from the same element.
        EffectList.LoadXml(root);

        return true;
    }

    public bool ApplyUnit(FUnit sourceUnit, FUnit targetUnit, FUnitBuffInstance buffInstance)
    {
        if(sourceUnit == null || targetUnit == null)
        {
            return false;
        }

        if(!string.IsNullOrEmpty(FXName))
        {
            FVisObject impactFX = sourceUnit.SpawnImpactEffect(FXName);
            if(impactFX != null && impactFX.GO != null)
            {
                // The spawned effect object is registered on the instance, so it stays linked to
                // that buff instance. buffInstance must be non-null here.
                buffInstance.AddSpawnedFX(impactFX.GO);
            }
        }

        FContext context = FApp.World.CreateContext();
        context.Source = sourceUnit;
        context.Target = targetUnit;
        context.BuffInstanceID = buffInstance.ID;

        FSpellTargetData targetData = new FSpellTargetData();
        targetData.SourceID = sourceUnit.SimID;
        // Target data holds the source and exactly one target.
        targetData.Targets.Add(targetUnit.SimID);

        EffectList.Apply(context, targetData, new System.Collections.Generic.List<FSimID>(), null);

        return true;
    }

    public bool UnapplyUnit(FUnit unit, FUnitBuffInstance buffInstance)
    {
        FContext context = FApp.World.CreateContext();
        // The context has only a target and the buff instance ID, with no source unit.
        context.Target = unit;
        context.BuffInstanceID = buffInstance.ID;

        EffectList.Unapply(context, new System.Collections.Generic.List<FSimID> { unit.SimID });
        return true;
    }

    public FBuffInstance CreateAndApply(FSimID owner)
    {
        FBuffInstance buffInstance = FBuffInstance.Create(this, owner);
        if(buffInstance == null)
        {
            return null;
        }

        // Apply runs only on an instance that Create returned successfully.
        buffInstance.Apply();
        return buffInstance;
    }
}
