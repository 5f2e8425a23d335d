/*
 * Optionally detaches the object in Start. On the first Update where FDebrisTracker.Instance
 * exists, it hands its GameObject to FDebrisTracker and removes only this component.
 */
using UnityEngine;

public class FBecomeDebris : MonoBehaviour
{
    [TooltipAttribute("Unparent is useful if this is spawning attached to something that will get a lifespan")]
    public bool Unparent = true;

    public void Start()
    {
        if (Unparent)
        {
            gameObject.transform.parent = null;
        }
    }

    public void Update()
    {
        if (FDebrisTracker.Instance == null)
        {
            return;
        }

        FDebrisTracker.AddItem(gameObject);
        Destroy(this);
    }
}
