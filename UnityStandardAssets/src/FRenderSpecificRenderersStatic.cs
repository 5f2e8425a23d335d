using UnityEngine;

public static class FRenderSpecificRenderersStatic
{
    /// <summary>
    /// Restricts a GameObject's renderers to one camera through the manager component
    /// GetOrCreateComponent returns on that camera.
    /// </summary>
    public static void RenderSpecificCamera(this GameObject go, Camera camera)
    {
        FRenderSpecificRenderers renderManager = camera.gameObject.GetOrCreateComponent<FRenderSpecificRenderers>();
        renderManager.AddGameObject(go);
    }

}
