/*
 * When a collider that resolves to a unit enters the trigger, spawns the named impact effect at
 * this object's position and then destroys either the parent or this object. If no unit or no
 * effect is found, nothing is destroyed.
 */
using UnityEngine;

public class FDestroyAndSpawnEffectOnTriggerCollide : MonoBehaviour {

    public string ImpactFXName;
    public bool DestroyParent = true;

    public void Start() {
    }

    void OnTriggerEnter(Collider collider) {
        FUnit u = FUnitInfoHelper.GetUnit(collider.gameObject);
        if (u == null) return;

        FImpactEffect impactFx = FImpactEffectManager.GetImpactEffect(ImpactFXName);
        if (impactFx == null) return;

        impactFx.SpawnAtPosition(this.transform.position);

        if (DestroyParent) {
            Destroy(this.gameObject.GetParentGameObject());
        } else {
            Destroy(this.gameObject);
        }
    }

}
