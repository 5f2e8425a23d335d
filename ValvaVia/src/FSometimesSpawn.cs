/*
 * On Start, deactivates the GameObject when a random 0–1 roll exceeds ChanceToSpawn.
 */
using UnityEngine;

public class FSometimesSpawn : MonoBehaviour {

    public float ChanceToSpawn = 0;

    protected void Start()
    {
        if(FRandom.Generic.RangeFloat(0f, 1f) > ChanceToSpawn)
        {
            gameObject.SetActive(false);
        }
    }
}
