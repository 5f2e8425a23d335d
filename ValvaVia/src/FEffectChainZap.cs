/*
 * Effect that zaps the context target and then jumps a chain of hops to nearby enemies, damaging
 * each zapped unit and either stunning it or clearing its stun. LoadXml and DeepCopyData fill and
 * copy the settings, ChainZapTargetValidation filters chain candidates, and Apply builds the
 * zapped list, applies damage and stun, then draws beams or an impact effect. Apply borrows three
 * pooled lists and returns them in a finally block, so none may be kept past the call.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FEffectChainZap : FEffect<FContext>
{
    // Persisted Xml
    public bool Stun { get; protected set; }
    public float Duration { get; protected set; }
    public float Strength { get; protected set; } = 1;
    public bool IsAdditive { get; protected set; } = false;
    public float ChainDist { get; protected set; }
    public string ChainPrefab { get; protected set; }
    public string NoChainImpactEffect { get; protected set; }

    // FullInspector Serialization
    protected FBeamHelper mBeamHelper;
    
    /// <summary>
    /// Attributes missing from the XML keep their current values, so Strength stays 1 and
    /// IsAdditive false unless set; a failed base load fails the whole load.
    /// </summary>
    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;

        Stun = root.GetAttrib("Stun", Stun);
        Duration = root.GetAttrib("Duration", Duration);
        Strength = root.GetAttrib("Strength", Strength);
        IsAdditive = root.GetAttrib("IsAdditive", IsAdditive);
        ChainDist = root.GetAttrib("ChainDist", ChainDist);
        ChainPrefab = root.GetAttrib("ChainPrefab", ChainPrefab);
        NoChainImpactEffect = root.GetAttrib("NoChainImpactEffect", NoChainImpactEffect);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        // The copy target must be an FEffectChainZap, since the cast throws otherwise.
        var e = (FEffectChainZap)effect;
        e.Stun = Stun;
        e.Duration = Duration;
        e.Strength = Strength;
        e.IsAdditive = IsAdditive;
        e.ChainDist = ChainDist;
        e.ChainPrefab = ChainPrefab;
        e.NoChainImpactEffect = NoChainImpactEffect;
    }

    /// <summary>
    /// Chain candidates must be alive and well, selectable, stunnable and attackable, and must not
    /// be attack dummies.
    /// </summary>
    public bool ChainZapTargetValidation(FUnit unit)
    {
        if (unit == null || !unit.IsAliveAndWell || !unit.Selectable)
            return false;

        if (!unit.IsTag(FSimTagManager.StunnableTagID) || 
            unit.IsTag(FSimTagManager.AttackDummyTagID) || 
            !unit.IsTag(FSimTagManager.AttackableTagID))
            return false;

        return true;
    }

    public override bool Apply(FContext context)
    {
        FUnit source = context.Source;
        if (source == null)
            return false;

        if (context.Target == null)
            return false;

        FWorld world = context.World;
        if (world == null)
            return false;

        List<FUnit> zappedUnits = FListPool<FUnit>.Get();
        List<FUnit> units = FListPool<FUnit>.Get();
        List<FDamageInfo> damageInfoList = FListPool<FDamageInfo>.Get();
        try
        {
            Vector3 lastChainPosition = context.Target.SimPosition;

            // The first target is zapped only if not blocked at its own position; either way the
            // chain starts searching from there.
            if(!FTileHelper.IsUnitBlocked(world, lastChainPosition, context.Target))
            {
                zappedUnits.Add(context.Target);
            }

            // Each pass is one hop from the last zapped position, up to the source's chain count;
            // a count of zero zaps only the first target.
            int chainCount = source.AbilityChainCount.Value;
            for (int i = 0; i < chainCount; i++)
            {
                // find all units in range of last zapped unit
                world.GetUnitsByWorldPosition(false, source.Player, FPlayer.Alliances.Enemy, lastChainPosition, ChainDist, ChainZapTargetValidation, zappedUnits, units);
                
                // if do not found any units then finish
                if (units.Count == 0)
                    break;

                // select random target

                bool foundUnit = false;
                // Blocked candidates are dropped and another is drawn; if every candidate is
                // blocked, the hop adds nobody and the next pass searches again from the same
                // position. For example, with three candidates and a blocked first draw, two
                // remain for the next draw.
                while (units.Count > 0 && !foundUnit)
                {
                    int newChainUnitIndex = FRandom.Generic.RangeInt(0, units.Count - 1);

                    FUnit newChainUnit = units[newChainUnitIndex];
                    if (!FTileHelper.IsUnitBlocked(world, lastChainPosition, newChainUnit))
                    {
                        lastChainPosition = newChainUnit.SimPosition;
                        zappedUnits.Add(newChainUnit);
                        foundUnit = true;
                        units.Clear();
                    }
                    else
                    {
                        units.RemoveAt(newChainUnitIndex);
                    }
                }
            }

            // The beam origin is the source unless it is an attack dummy or projectile, in which
            // case the first zapped unit that is neither takes its place.
            FUnit sourceUnit = null;
            if (!context.Source.IsTag(FSimTagManager.AttackDummyTagID) &&
                !context.Source.IsTag(FSimTagManager.ProjectileTagID))
            {
                sourceUnit = context.Source;
            }

            for (int i = 0; i < zappedUnits.Count; i++)
            {
                FUnit target = zappedUnits[i];
                if (sourceUnit == null && !target.IsTag(FSimTagManager.AttackDummyTagID) && !target.IsTag(FSimTagManager.ProjectileTagID))
                {
                    sourceUnit = target;
                }

                // deal damage
                context.Source.FillInDamageInfo(damageInfoList);
                // Damage info is filled from the source for each target into the one pooled list,
                // and no damage is dealt while that list is empty.
                if (damageInfoList.Count > 0)
                {
                    context.Source.DealDamage(target, damageInfoList, null);
                }
                        
                // stun
                if (Stun) 
                {
                    // Stun length adds the source's stun duration bonus to Duration; IsAdditive is
                    // passed through to DoStun.
                    target.DoStun(-1, Strength, Duration + context.Source.StunDurationBonus.Value, "", "", false, IsAdditive);
                }
                else
                {
                    // With Stun off, the zap ends any stun the target already has.
                    target.StopStun();
                }
            }

            // spawn beams            
            if (sourceUnit != null && zappedUnits.Count > 0)
            {
                // Attack dummies are left out of the beam once more than two units were zapped, or
                // when exactly two were and the origin is not among them.
                if (zappedUnits.Count > 2 || (zappedUnits.Count == 2 && !zappedUnits.Contains(sourceUnit)))
                    zappedUnits.RemoveAll(u => u.IsTag(FSimTagManager.AttackDummyTagID));
                FBeamHelper beamHelper = new FBeamHelper(sourceUnit, zappedUnits, ChainPrefab, null);
                if (beamHelper != null)
                {
                    FWorld w = sourceUnit.World;
                    if (w != null)
                    {
                        w.AddBeamHelper(beamHelper);
                    }
                    beamHelper.Lifespan = 0.25f;
                }                
            } 
            else
            {
                // Without a beam origin or any zapped unit, only this impact effect is spawned,
                // and nothing happens if the effect name is not found.
                FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(NoChainImpactEffect);
                impactEffect?.SpawnOnTarget(source, context.Source);
            }
        }
        finally
        {
            FListPool<FUnit>.Release(zappedUnits);
            FListPool<FUnit>.Release(units);
            FListPool<FDamageInfo>.Release(damageInfoList);
        }

        return true;
    }
}
