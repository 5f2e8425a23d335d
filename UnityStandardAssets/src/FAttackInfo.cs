/*
 * Holds per-attack hit settings (effects, reaction animation, death parameters, critical
 * overrides, scatter, rumble and death cause) and moves them between XML attributes, a binary
 * savegame stream and in-memory copies. LoadXml and ToXml use the same attribute names.
 * SaveInternal and LoadInternal must write and read the same fields in the same order, and the
 * class's SaveVersion decides whether the trailing DeathType value is present. DeepCopy is the
 * only path that carries every field, including FlyoffAttackingUnitID.
 */
using UnityEngine;
using System.Xml;

[SaveVersion(1)]
public class FAttackInfo : ISaveRef
{
	public enum DeathTypes
	{
		None,
		Died,
		BuddyDied,
		OutOfTime,
		AlarmTimer,
		ChaseFail,
	}
	
    public string DeathRagdollImpactFX;

	public bool RagdollUseAnimatedFacing;

    public string ImpactFX;
    public string ReactAnimation;

    public string DeathParams;

    public float CriticalChanceOverride = -1;
    public float CriticalDamageModifierOverride = -1;

    public float ProjectileScatter;

    public bool IgnoreBuddyDamageMultiplier;

    public DeathTypes DeathType;

	public bool AllowRumble = true;

    /// <summary>
    /// Nothing in the XML or savegame methods reads or writes this value; only DeepCopy carries it
    /// over.
    /// </summary>
    public int FlyoffAttackingUnitID = -1;

    public static FAttackInfo CreateFromXml(XmlElement root)
    {
        FAttackInfo result = new FAttackInfo();
        result.LoadXml(root);
        return result;
    }

    /// <summary>
    /// Each GetAttrib call passes the field's current value along with the attribute name.
    /// CreateFromXml calls this on a fresh instance, so those current values are the field
    /// initializers, such as the -1 overrides and AllowRumble true.
    /// </summary>
    public void LoadXml(XmlElement root)
    {
        DeathRagdollImpactFX = root.GetAttrib("DeathRagdollImpactFX", DeathRagdollImpactFX);
        RagdollUseAnimatedFacing = root.GetAttrib("RagdollUseAnimatedFacing", RagdollUseAnimatedFacing);
        ImpactFX = root.GetAttrib("ImpactFX", ImpactFX);
        ReactAnimation = root.GetAttrib("ReactAnimation", ReactAnimation);
        DeathParams = root.GetAttrib("DeathParams", DeathParams);
        CriticalChanceOverride = root.GetAttrib("CriticalChanceOverride", CriticalChanceOverride);
        CriticalDamageModifierOverride = root.GetAttrib("CriticalDamageModifierOverride", CriticalDamageModifierOverride);
        AllowRumble = root.GetAttrib("AllowRumble", AllowRumble);
        ProjectileScatter = root.GetAttrib("ProjectileScatter", ProjectileScatter);
        IgnoreBuddyDamageMultiplier = root.GetAttrib("IgnoreBuddyDamageMultiplier", IgnoreBuddyDamageMultiplier);
        string deathTypeString = root.GetAttrib("DeathType", "");
        DeathTypes deathType = DeathTypes.None;
        // DeathType changes only when the attribute text parses as a DeathTypes value; otherwise
        // it keeps its current value, which is None on a fresh instance.
        if (FEnum.TryParse(deathTypeString, ref deathType))
        {
            DeathType = deathType;
        }
    }

    public void ToXml(XmlElement root)
    {
        root.AddAttribute("DeathRagdollImpactFX", DeathRagdollImpactFX);
        root.AddAttribute("RagdollUseAnimatedFacing", RagdollUseAnimatedFacing);
        root.AddAttribute("ImpactFX", ImpactFX);
        root.AddAttribute("ReactAnimation", ReactAnimation);
        root.AddAttribute("DeathParams", DeathParams);
        root.AddAttribute("CriticalChanceOverride", CriticalChanceOverride);
        root.AddAttribute("CriticalDamageModifierOverride", CriticalDamageModifierOverride);
        root.AddAttribute("AllowRumble", AllowRumble);
        root.AddAttribute("ProjectileScatter", ProjectileScatter);
        root.AddAttribute("IgnoreBuddyDamageMultiplier", IgnoreBuddyDamageMultiplier);
        // The enum is written as its name, the form LoadXml later hands to FEnum.TryParse.
        root.AddAttribute("DeathType", DeathType.ToString());
    }
	
    /// <summary>
    /// Strings are reference copies, which is enough because C# strings are immutable; all twelve
    /// fields are copied.
    /// </summary>
    public FAttackInfo DeepCopy()
    {
        FAttackInfo result = new FAttackInfo()
        {
            DeathRagdollImpactFX = DeathRagdollImpactFX,
			RagdollUseAnimatedFacing = RagdollUseAnimatedFacing,
            ImpactFX = ImpactFX,
            ReactAnimation = ReactAnimation,
            DeathParams = DeathParams,
            CriticalChanceOverride = CriticalChanceOverride,
            CriticalDamageModifierOverride = CriticalDamageModifierOverride,
            AllowRumble = AllowRumble,
            ProjectileScatter = ProjectileScatter,
            IgnoreBuddyDamageMultiplier = IgnoreBuddyDamageMultiplier,
            DeathType = DeathType,
            FlyoffAttackingUnitID = FlyoffAttackingUnitID,
        }; 
        return result;
    }

    /// <summary>
    /// Writes only these eight values, in the exact order LoadInternal reads them. AllowRumble,
    /// ProjectileScatter, IgnoreBuddyDamageMultiplier and FlyoffAttackingUnitID are not saved. Any
    /// value appended here must be read in LoadInternal behind a version check, as DeathType is.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(DeathRagdollImpactFX);
        writer.Write(RagdollUseAnimatedFacing);
        writer.WriteNullableString(ImpactFX);
        writer.WriteNullableString(ReactAnimation);
        writer.WriteNullableString(DeathParams);
        writer.Write(CriticalChanceOverride);
        writer.Write(CriticalDamageModifierOverride);
        writer.WriteEnum(DeathType);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // This is the version recorded in the stream for FAttackInfo. Version 0 streams end before
        // DeathType, so for them the field keeps its current value.
        int version = reader.GetVersion(typeof(FAttackInfo));

        DeathRagdollImpactFX = reader.ReadNullableString();
        RagdollUseAnimatedFacing = reader.ReadBool();
        ImpactFX = reader.ReadNullableString();
        ReactAnimation = reader.ReadNullableString();
        DeathParams = reader.ReadNullableString();
        CriticalChanceOverride = reader.ReadFloat();
        CriticalDamageModifierOverride = reader.ReadFloat();

        if (version >= 1)
        {
            DeathType = reader.ReadEnum(FAttackInfo.DeathTypes.None);
        }
    }
}
