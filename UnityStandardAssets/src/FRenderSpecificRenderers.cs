using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Makes chosen renderers visible only to the camera this component sits on. They stay disabled,
/// are enabled just before this camera culls and are disabled again after it renders. Destroyed
/// renderers are pruned on both callbacks.
/// </summary>
public class FRenderSpecificRenderers : MonoBehaviour
{
    public HashSet<Renderer> RenderersToManage { get; protected set; } = new HashSet<Renderer>();

    public void OnPreCull()
    {
        // Unity's null comparison also matches destroyed renderers.
        RenderersToManage.RemoveWhere(obj => obj == null);

        foreach (Renderer renderer in RenderersToManage)
        {
            renderer.enabled = true;
        }
    }

    public void OnPostRender()
    {
        RenderersToManage.RemoveWhere(obj => obj == null);
        foreach (Renderer renderer in RenderersToManage)
        {
            if (renderer == null)
            {
                RenderersToManage.Remove(renderer);
            }
            else
            {
                renderer.enabled = false;
            }
        }
    }

    public void AddGameObject(GameObject go)
    {
        // Captures only renderers present now, and by default only on active objects; children
        // added later aren't managed.
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; ++i)
        {
            RenderersToManage.Add(renderers[i]);
            renderers[i].enabled = false;
        }
    }
}
