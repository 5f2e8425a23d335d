/*
 * Sets a named colour on chosen renderers only while the camera carrying this component renders.
 * OnPreCull writes each mapped renderer's override colour, and OnPostRender writes its stored
 * default back, so later cameras see the default. The static extension methods put the component
 * on a camera's GameObject and register or unregister a GameObject's renderers there. After either
 * pass, entries whose renderer was destroyed are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class FRenderSpecificMaterialColor : MonoBehaviour
{
    /// <summary>
    /// If no default is given, DefaultColor is read from the renderer's material when it is added.
    /// </summary>
    protected struct MaterialColor
    {
        public Color DefaultColor;
        public Color Color;
        public string ColorName;
    };

    /// <summary>
    /// The value is a struct, so each renderer's settings are stored by value; replacing one means
    /// writing the whole entry again.
    /// </summary>
    protected Dictionary<Renderer, MaterialColor> mColorMapping = new Dictionary<Renderer, MaterialColor>();

    private FRenderSpecificMaterialColor()
    { }

    /// <summary>
    /// Runs for the camera this component sits on, before culling, so the override is in place for
    /// the whole render.
    /// </summary>
    public void OnPreCull()
    {
        bool hasNull = false;

        foreach (var rendPair in mColorMapping)
        {
            // Reading Renderer.material gives the renderer its own material instance, so the
            // change does not reach the shared material asset.
            if (rendPair.Key != null && rendPair.Key.material != null)
            {
                rendPair.Key.material.SetColor(rendPair.Value.ColorName, rendPair.Value.Color);
            }
            else
            {
                // Entries cannot be removed during the foreach, so pruning waits until the loop
                // ends.
                hasNull = true;
            }
        }

        if (hasNull)
        {
            RebuildDictonary();
        }
    }

    public void OnPostRender()
    {
        bool hasNull = false;

        foreach (var rendPair in mColorMapping)
        {
            if (rendPair.Key != null && rendPair.Key.material != null)
            {
                rendPair.Key.material.SetColor(rendPair.Value.ColorName, rendPair.Value.DefaultColor);
            }
            else
            {
                hasNull = true;
            }
        }

        if (hasNull)
        {
            RebuildDictonary();
        }
    }

    protected void RebuildDictonary()
    {
        // Only entries whose renderer is gone are dropped; a live renderer with no material is
        // kept.
        var newDict = new Dictionary<Renderer, MaterialColor>();

        foreach (var rendPair in mColorMapping)
        {
            if (rendPair.Key != null)
            {
                newDict[rendPair.Key] = rendPair.Value;
            }
        }

        mColorMapping = newDict;
    }

    public void AddGameObject(GameObject gameObject, string colorName, Color color, Color? defaultColor = null)
    {
        // Removing first makes a repeated add replace the object's old entries.
        RemoveGameObject(gameObject);

        // Only renderers on this object itself are taken, not those on its children.
        var rends = gameObject.GetComponents<Renderer>();
        foreach (var rend in rends)
        {
            MaterialColor matColor = new MaterialColor();

            matColor.ColorName = colorName;
            matColor.Color = color;
            // A given default wins. Otherwise the material's current colour is read. With neither,
            // DefaultColor stays all zero, transparent black.
            if (defaultColor.HasValue)
            {
                matColor.DefaultColor = defaultColor.Value;
            }
            else if (rend.material != null)
            {
                matColor.DefaultColor = rend.material.GetColor(colorName);
            }

            mColorMapping[rend] = matColor;
        }
    }

    public void RemoveGameObject(GameObject gameObject)
    {
        var rends = gameObject.GetComponents<Renderer>();
        foreach (var rend in rends)
        {
            mColorMapping.Remove(rend);
        }
    }
};

public static class FRenderSpecificMaterialColorStatic
{
    public static void RenderSpecificMaterialColor(this GameObject go, Camera camera, string ColorName, Color color, Color? defaultColor = null)
    {
        FUtil.GetOrCreateComponent<FRenderSpecificMaterialColor>(camera.gameObject)
            .AddGameObject(go, ColorName, color, defaultColor);
    }

    public static void RemoveSpecificMaterialColor(this GameObject go, Camera camera)
    {
        FUtil.GetOrCreateComponent<FRenderSpecificMaterialColor>(camera.gameObject)
            .RemoveGameObject(go);
    }
}
