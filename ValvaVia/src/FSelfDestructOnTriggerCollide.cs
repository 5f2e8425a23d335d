using TorneVik;
using UnityEngine;

public class FSelfDestructOnTriggerCollide : MonoBehaviour
{
    void OnTriggerEnter(Collider collider)
    {
        // Validate the triggering unit
        FUnit triggeringUnit = FUnitInfoHelper.GetUnit(collider.gameObject);
        if (triggeringUnit == null)
        {
            return;
        }

        // Validate this unit
        FUnit unit = FUnitInfoHelper.GetUnit(gameObject);
        if (unit == null)
        {
            return;
        }

        // Skips dying units so DoDeath is not run twice.
        if (!unit.IsAliveAndWell)
        {
            // If this unit is dying, do not do anything
            return;
        }

        // Make sure the collided unit is hostage or an enemy mob
        if (!triggeringUnit.IsTag(FSimTagManager.MobTagID) && triggeringUnit.IsAPlayerControlUnit())
        {
            return;
        }

        // Check the triggering unit is an enemy
        if (unit.IsEnemy(triggeringUnit))
        {
            // If so, self destruct for no reward on them
            unit.DoDeath(triggeringUnit, null, null);
        }
    }
}
