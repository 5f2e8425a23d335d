/*
 * Destructs every FDestructible that GetComponentsInChildren finds on an object, with all of them
 * adding to the same optional rigidbody list. Returns true if any of them has a ReplacementPrefab
 * set.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FDestructibleHelpers {

    public static bool DestructDestructibles(this GameObject obj, List<Rigidbody> rigidbodyResults = null) {
        FDestructible[] destructibles = obj.GetComponentsInChildren<FDestructible>();
        if (destructibles == null) return false;
        bool retval = false;
        for (int i = 0; i < destructibles.Length; ++i) {
            if (destructibles[i].ReplacementPrefab != null) {
                retval = true;
            }
            destructibles[i].Destruct(rigidbodyResults);
        }

        return retval;
    }

}
