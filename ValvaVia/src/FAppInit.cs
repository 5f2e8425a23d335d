/*
 * Calls FApp.Init from Unity's Awake when this component loads.
 */
using UnityEngine;

public class FAppInit : MonoBehaviour
{
    private void Awake()
    {
        FApp.Init();
    }
}
