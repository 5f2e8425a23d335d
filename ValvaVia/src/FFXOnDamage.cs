/*
 * Damage-driven effect components add themselves to a shared static set in Start and remove
 * themselves in OnDestroy. BroadcastDamage hands each damage event to every registered instance.
 * Each instance filters the event by a minimum amount and by matching its tags against the damaged
 * unit, and only then calls the overridable DoDamageEffect. Tag names are turned into IDs once in
 * Start, so changing Tags afterward has no effect until Start runs again.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public class FFXOnDamage : MonoBehaviour
{
    public enum TagModes
    {
        Any,
        All
    }

    public TagModes TagMode;
    public List<string> Tags;
    public List<int> TagIDs;
    public int DamageThreshold;

    public virtual void Start()
    {
        sInstances.Add(this);

        // TagIDs is rebuilt from Tags on each Start, and a null Tags leaves it as an empty list
        // rather than null.
        TagIDs = new List<int>();
        if (Tags != null)
        {
            for (int i = 0; i < Tags.Count; i++)
            {
                TagIDs.Add(FSimTagManager.GetTagID(Tags[i]));
            }
        }
    }

    public virtual void OnDestroy()
    {
        sInstances.Remove(this);
    }

    public virtual void ProcessDamage(FUnit visUnit, int damageAmount)
    {
        // A value equal to the threshold passes; with DamageThreshold 10, a hit of 10 triggers the
        // effect and a hit of 9 does not.
        if (damageAmount < DamageThreshold)
        {
            return;
        }

        if (TagMode == TagModes.Any && !visUnit.HasAnyTag(TagIDs))
        {
            return;
        }

        if (TagMode == TagModes.All && !visUnit.HasAllTags(TagIDs))
        {
            return;
        }

        DoDamageEffect();
    }

    public virtual void DoDamageEffect()
    {
    }

    public static void BroadcastDamage(FUnit visUnit, int damageAmount)
    {
        foreach (FFXOnDamage fx in sInstances)
        {
            fx.ProcessDamage(visUnit, damageAmount);
        }
    }


    protected static HashSet<FFXOnDamage> sInstances = new HashSet<FFXOnDamage>();
}
