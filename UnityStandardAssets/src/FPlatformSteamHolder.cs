/*
 * Pumps Steam callbacks each frame and shuts Steam down when disabled.
 */
using UnityEngine;
using Steamworks;

public class FPlatformSteamHolder : MonoBehaviour
{
    void Update()
    {
        SteamClient.RunCallbacks();
    }

    void OnDisable()
    {
        SteamClient.Shutdown();
    }
}
