/*
 * Debug renderer component that lives on its own persistent game object under a parent. It keeps
 * per-unit volume objects in a map keyed by unit ID. Create builds the renderer and hides it.
 * Destroy releases each unit's volume object and then the renderer's own object. Spheres come from
 * the shared prefab pool and are tinted on their own material.
 */
using System.Collections.Generic;
using UnityEngine;

public class FDebugCollisionVolumeItem
{
  public int mUnitID = -1;
  public GameObject mUnitVolumeGO;
  public bool mUpdated;
}

public class FDebugCollisionVolumeRenderer : MonoBehaviour
{
  protected Dictionary<int, FDebugCollisionVolumeItem> mItems;
  protected GameObject mGO;

  private const float cSphereAlpha = 0.5f;

  public static FDebugCollisionVolumeRenderer Create( GameObject parent, string name )
  {
    GameObject go = new GameObject(name, typeof(FDebugCollisionVolumeRenderer));
    // Survives scene loads, so it stays until Destroy is called.
    Object.DontDestroyOnLoad(go);
    go.transform.parent = parent.transform;

    var rend = go.GetComponent<FDebugCollisionVolumeRenderer>();
    if (rend != null)
    {
      rend.mGO = go;
      rend.mItems = new Dictionary<int, FDebugCollisionVolumeItem>();
    }

    // Starts hidden; Enable(true) shows it.
    rend.Enable(false);

    return rend;
  }

  public void Destroy()
  {
    foreach (var entry in mItems)
    {
      if (entry.Value.mUnitVolumeGO != null)
      {
        Object.Destroy(entry.Value.mUnitVolumeGO);
        entry.Value.mUnitVolumeGO = null;
      }
    }

    mItems.Clear();
    mItems = null;

    if (mGO != null)
    {
      Object.Destroy(mGO);
    }

    mGO = null;
  }

  public bool IsEnabled()
  {
    return mGO != null && mGO.activeSelf;
  }

  public void Enable( bool enable )
  {
    if (mGO != null)
    {
      mGO.SetActive(enable);
    }
  }

  public void Update()
  {

  }

  protected GameObject MakeSphereGameObject( Color color )
  {
    var go = FApp.PrefabPool.GetObject("DebugCollisionVolumeSphere");

    var meshRend = go.GetComponent<MeshRenderer>();
    if (meshRend != null && meshRend.material != null)
    {
      // Reading Renderer.material gives this renderer its own material instance, so the tint does
      // not spread to other pooled spheres.
      meshRend.material.color = color;
    }

    return go;
  }
}
