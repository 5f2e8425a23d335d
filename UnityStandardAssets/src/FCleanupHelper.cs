/*
 * Destroys every registered Unity object when this component is destroyed; objects removed
 * beforehand are spared, and the set stores each object once.
 */
using System.Collections.Generic;
using UnityEngine;


public class FCleanupHelper : MonoBehaviour
{
    protected HashSet<Object> mCleanupObjects = new HashSet<Object>();

    public void AddCleanupObject(Object obj)
    {
        mCleanupObjects.Add(obj);
    }
    public void RemoveCleanupObject(Object obj)
    {
        mCleanupObjects.Remove(obj);
    }

    public void OnDestroy()
    {
        foreach(Object obj in mCleanupObjects)
        {
            Destroy(obj);
        }
        mCleanupObjects.Clear();
    }
}
