/*
 * Surrounds each render of this camera with the world's dungeon-map begin and end calls.
 */
using UnityEngine;

public class FDungeonMapCameraHelper : MonoBehaviour {
    public void OnPreCull() {
        if (FApp.World != null) FApp.World.BeginDungeonMapCamera();
    }

    public void OnPostRender() {
        if (FApp.World != null) FApp.World.EndDungeonMapCamera();
    }
}
