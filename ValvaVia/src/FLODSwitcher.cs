/*
 * Switches between two groups of scene objects that act as detail levels. Start shows every LOD0
 * root and hides every LOD1 root, and SetLOD1 does the reverse, each through SetActiveList.
 */
using UnityEngine;
using System.Collections.Generic;

public class FLODSwitcher : MonoBehaviour
{
    public List<GameObject> LOD0_Roots = new List<GameObject>();
    public List<GameObject> LOD1_Roots = new List<GameObject>();

    // Use this for initialization
    public void Start()
    {
        SetLOD0();
    }

    private void SetLOD0()
    {
        SetActiveList(LOD0_Roots, true);
        SetActiveList(LOD1_Roots, false);
    }

    private void SetLOD1()
    {
        SetActiveList(LOD0_Roots, false);
        SetActiveList(LOD1_Roots, true);
    }

    /// <summary>
    /// Null slots are skipped, so a destroyed or unassigned object does not stop the rest of the
    /// list from being toggled.
    /// </summary>
    private void SetActiveList(List<GameObject> list, bool active)
    {
        for (int i = 0; i < list.Count; i++)
        {
            GameObject go = list[i];
            if (go != null)
            {
                go.SetActive(active);
            }
        }
    }
}
