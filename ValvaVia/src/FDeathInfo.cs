/*
 * Holds gib settings on a game object, draws their spawn gizmo in the editor, and spawns the gibs
 * forward when fired.
 */
using UnityEngine;

public class FDeathInfo : MonoBehaviour
{
  public FGibInfo GibInfo;

  void OnDrawGizmos()
  {
    if (GibInfo != null && GibInfo.HasGibs)
    {
      GibInfo.DrawSpawnGizmo(gameObject);
    }
  }

  public void Fire( FPlayer player, Color? xform1, Color? xform2 )
  {
    GibInfo.SpawnGibs(gameObject, player, Vector3.forward, xform1, xform2);
  }

}
