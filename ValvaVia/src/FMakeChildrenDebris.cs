/*
 * Waits until FDebrisTracker.Instance exists, then unparents each child and registers it with
 * FDebrisTracker. Afterwards it destroys its GameObject or only this component.
 */
using UnityEngine;

public class FMakeChildrenDebris : MonoBehaviour
{
    public bool DestroySelf = true;

    public void Start()
    {
    }

    public void Update()
    {
        if (FDebrisTracker.Instance == null)
        {
            return;
        }

        // Counting down keeps the remaining indices valid while unparented children leave the
        // list.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            child.gameObject.transform.parent = null;
            FDebrisTracker.AddItem(child.gameObject);
        }

        if (DestroySelf)
        {
            Destroy(gameObject);
        }
        else
        {
            Destroy(this);
        }
    }
}
