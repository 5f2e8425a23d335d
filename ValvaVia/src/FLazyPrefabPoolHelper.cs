/*
 * Notifies FApp.PrefabPool through ObjectDestroyed when this GameObject dies.
 */
using TorneVik;

using UnityEngine;

public class FLazyPrefabPoolHelper : MonoBehaviour
{
    public void OnDestroy()
    {
        FApp.PrefabPool.ObjectDestroyed(gameObject);
    }
}
