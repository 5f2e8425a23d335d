/*
 * Swaps a hierarchy's renderers to semi-transparent material copies while BlockingCollider sits
 * between the rendering camera and any object supplied through ImportantObjectEnumerators. Awake
 * builds both material sets per renderer and attaches a helper to each rendered descendant, so
 * rendering any part triggers the check here. The check runs at most once per frame, and
 * SetBlocking touches materials only when the blocking state flips.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FMakeViewBlockerTransparent : MonoBehaviour
{
    /// <summary>
    /// Each subscriber yields objects whose view must stay clear, and each subscriber is invoked
    /// separately during the check.
    /// </summary>
    public delegate IEnumerable<GameObject> GameObjectEnumerator();
    public static event GameObjectEnumerator ImportantObjectEnumerators;

    /// <summary>
    /// Both maps are keyed by the renderers found in Awake, and their arrays match that renderer's
    /// shared-material slots index for index.
    /// </summary>
    protected Dictionary<Renderer, Material[]> mOriginalMaterialsByRenderer = new Dictionary<Renderer, Material[]>();
    protected Dictionary<Renderer, Material[]> mAlphaMaterialsByRenderer = new Dictionary<Renderer, Material[]>();

    public Collider BlockingCollider;

    public bool IsBlocking { get; protected set; }

    /// <summary>
    /// Frame of the last visibility check. The value -1 means no check has run yet.
    /// </summary>
    protected int mRenderOnFrameNumber = -1;

    private void Awake()
    {
        gameObject.ApplyFunctionRecursive( (go) =>
        {
            var aRenderer = go.GetComponent<Renderer>();

            if (aRenderer == null)
            {
                return;
            }

            // The helper points back to this root, so OnWillRenderObject on any rendered child
            // runs the single check here.
            FUtil.GetOrCreateComponent<FMakeViewBlockerTransparentHelper>(go).Root = this;

            var aOrigMats = aRenderer.sharedMaterials;
            mOriginalMaterialsByRenderer[aRenderer] = aOrigMats;

            var aAlphaMats = new Material[aRenderer.sharedMaterials.Length];

            for (int i = 0; i < aOrigMats.Length; ++i)
            {
                var aMat = aOrigMats[i];

                if (aMat == null)
                {
                    continue;
                }

                var aAlphaReplacementShader = aMat.CreateAlphaReplacement();

                if (aAlphaReplacementShader.HasProperty("_Color"))
                {
                    // If CreateAlphaReplacement handed back the same material, it is copied first
                    // so the tint does not change the shared original.
                    if (aAlphaReplacementShader == aMat)
                    {
                        aAlphaReplacementShader = new Material(aMat);
                    }

                    var aXparColor = aAlphaReplacementShader.color;
                    // Sets 40% opacity on materials exposing _Color. Other materials are used as
                    // returned, and null slots stay null.
                    aXparColor.a = 0.4f;
                    aAlphaReplacementShader.color = aXparColor;
                }

                aAlphaMats[i] = aAlphaReplacementShader;
            }

            mAlphaMaterialsByRenderer[aRenderer] = aAlphaMats;
        });

        IsBlocking = false;
    }

    protected void SetBlocking(bool blocking)
    {
        // Returning early avoids reassigning material arrays every frame while the state is
        // unchanged.
        if (blocking == IsBlocking)
        {
            return;
        }

        IsBlocking = blocking;

        if (blocking)
        {
            gameObject.ApplyFunctionRecursive((go) =>
            {
                var aRenderer = go.GetComponent<Renderer>();

                if (aRenderer == null)
                {
                    return;
                }

                var aMaterials = mAlphaMaterialsByRenderer.Get(aRenderer);

                if (aMaterials == null)
                {
                    return;
                }

                aRenderer.materials = aMaterials;
            });
        }
        else
        {
            gameObject.ApplyFunctionRecursive((go) =>
            {
                var aRenderer = go.GetComponent<Renderer>();

                if (aRenderer == null)
                {
                    return;
                }

                var aMaterials = mOriginalMaterialsByRenderer.Get(aRenderer);

                if (aMaterials == null)
                {
                    return;
                }

                aRenderer.materials = aMaterials;
            });
        }
    }

    public void OnWillRenderObject()
    {
        // With outlines enabled, no check runs, and the renderers keep whichever set was last
        // applied.
        if (FConfig.UseOutline)
        {
            return;
        }

        if (mRenderOnFrameNumber == Time.frameCount)
        {
            // Already run for this frame, there are multiple cameras
            return;
        }
        mRenderOnFrameNumber = Time.frameCount;

        if (ImportantObjectEnumerators == null)
        {
            return;
        }

        if (BlockingCollider == null)
        {
            return;
        }

        // Walking the invocation list reaches every subscriber's sequence. Invoking the event
        // directly would return only the last subscriber's result.
        foreach (GameObjectEnumerator aEnumerator in ImportantObjectEnumerators.GetInvocationList())
        {
            foreach (GameObject aGameObject in aEnumerator())
            {
                // The ray is normalized by hand so the raycast can be capped at the exact
                // distance. For example, a target 5 units away gives a unit ray tested over 5
                // units, so colliders behind the target are ignored.
                var aRay = aGameObject.transform.position - Camera.current.transform.position;
                var aDist = aRay.magnitude;

                // Targets within 0.01 of the camera are skipped to avoid dividing by a near-zero
                // length.
                if (aDist < 0.01f)
                {
                    continue;
                }
                aRay /= aDist;
                var aCameraRay = new Ray(Camera.current.transform.position, aRay);

                RaycastHit aCameraRayHitInfo;
                if (BlockingCollider.Raycast(aCameraRay, out aCameraRayHitInfo, aDist))
                {
                    // A single hidden target is enough, and the rest are not tested.
                    SetBlocking(true);
                    return;
                }
            }
        }

        // Reached only when no target is hidden by the collider, or when there are no targets, so
        // the original materials come back.
        SetBlocking(false);
    }
}

/// <summary>
/// The empty menu path keeps the helper out of the Add Component menu. Awake above attaches it.
/// </summary>
[AddComponentMenu("")]
public class FMakeViewBlockerTransparentHelper : MonoBehaviour
{
    public FMakeViewBlockerTransparent Root;

    public void OnWillRenderObject()
    {
        if (Root == null)
        {
            return;
        }

        // Forwards the render callback from a child renderer to the root.
        Root.OnWillRenderObject();
    }
}
