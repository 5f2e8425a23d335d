/*
 * Builds two command buffers for each camera that renders, both run after forward transparent
 * geometry. The capture buffer copies the screen, blurs a half-resolution copy and publishes both
 * images as global textures. The render buffer then redraws every renderer under each registered
 * helper. Helpers go into a static set shared by all instances. OnPreRender, or OnEditorUpdate,
 * clears and refills the buffers for the current camera on every call. Disabling detaches the
 * buffers from every known camera and forgets them, so the next rebuild creates and attaches them
 * again.
 */
using UnityEngine;
using UnityEngine.Rendering;

using System.Collections.Generic;

[ExecuteInEditMode]
public class FRefractionRenderer : MonoBehaviour
{
    /// <summary>
    /// Static, so any helper added here is drawn by every enabled renderer for every camera it sets
    /// up.
    /// </summary>
    public static HashSet<FRefractHelper> RefractHelpers = new HashSet<FRefractHelper>();
    protected static List<FRefractHelper> mHelpersToRemove = new List<FRefractHelper>();

    /// <summary>
    /// One entry per camera keeps its pair of buffers, so a rebuild can refill them instead of
    /// attaching duplicates.
    /// </summary>
    protected Dictionary<Camera, FRefractCameraEntry> mCameras = new Dictionary<Camera, FRefractCameraEntry>();

    private Shader mBlurShader;
    private Material mMaterial;

    /// <summary>
    /// Both buffers hang on this one event; the order of attachment decides which runs first.
    /// </summary>
    const CameraEvent cCameraEvent = CameraEvent.AfterForwardAlpha;

    public void OnEnable()
    {
        if (mBlurShader == null)
        {
            // Looked up once; the material built from it is created on first use in
            // SetupCommandBuffers.
            mBlurShader = Shader.Find("Hidden/SeparableGlassBlur");
        }
    }

    public void OnDisable()
    {
        foreach (var kvp in mCameras)
        {
            // Unity's null test skips cameras that were destroyed; their entries are still dropped
            // by the Clear below.
            if (kvp.Key)
            {
                kvp.Key.RemoveCommandBuffer(cCameraEvent, kvp.Value.Capture);
                kvp.Key.RemoveCommandBuffer(cCameraEvent, kvp.Value.Render);
            }
        }
        mCameras.Clear();
    }

    public void OnEditorUpdate()
    {
        OnPreRender();
    }

    public void OnPreRender()
    {
        Camera curCam = Camera.current;
        if (!curCam)
        {
            return;
        }

        SetupCommandBuffers(curCam);
    }

    public static void AddHelper(FRefractHelper helper)
    {
        RefractHelpers.Add(helper);
    }

    public static void RemoveHelper(FRefractHelper helper)
    {
        RefractHelpers.Remove(helper);
    }

    public void SetupCommandBuffers(Camera cam)
    {
        // When the component or its object is inactive, every buffer is detached instead of being
        // filled.
        if (!gameObject.activeInHierarchy || !enabled)
        {
            OnDisable();
            return;
        }

        if (cam == null)
        {
            return;
        }

        FRefractCameraEntry entry = mCameras.Get(cam);

        // An existing entry stays attached to its camera and is only emptied, then refilled below.
        if (entry != null)
        {
            entry.Capture.Clear();
            entry.Render.Clear();
        }
        else
        {
            entry = new FRefractCameraEntry();
            mCameras[cam] = entry;
            entry.Capture = new CommandBuffer();
            entry.Capture.name = "BlurRefractionCapture";
            entry.Render = new CommandBuffer();
            entry.Render.name = "BlurRefractionRender";

            // Capture is attached before Render at the same event, so the copy and blur exist
            // before the helpers are redrawn.
            cam.AddCommandBuffer(cCameraEvent, entry.Capture);
            cam.AddCommandBuffer(cCameraEvent, entry.Render);
        }

        if (!mMaterial)
        {
            mMaterial = new Material(mBlurShader);
            mMaterial.hideFlags = HideFlags.HideAndDontSave;
        }

        int screenCopyID = Shader.PropertyToID("_ScreenCopyTexture");
        // Width and height of -1 request the camera's full pixel size; -2 below requests half.
        entry.Capture.GetTemporaryRT(screenCopyID, -1, -1, 0, FilterMode.Bilinear);
        entry.Capture.Blit(BuiltinRenderTextureType.CurrentActive, screenCopyID);

        var temp1 = Shader.PropertyToID("_Temp1");
        var temp2 = Shader.PropertyToID("_Temp2");

        entry.Capture.GetTemporaryRT(temp1, -2, -2, 0, FilterMode.Bilinear);
        entry.Capture.GetTemporaryRT(temp2, -2, -2, 0, FilterMode.Bilinear);
        entry.Capture.Blit(screenCopyID, temp1);

        // Four blur passes run with the material: horizontal and then vertical at a 2-pixel step,
        // then again at a 4-pixel step. They alternate between temp1 and temp2 so the last pass
        // lands in temp1. At 1920 pixels wide the first step is 2/1920, about 0.00104 in UV units.
        entry.Capture.SetGlobalVector("offsets", new Vector4(2.0f / Screen.width, 0, 0, 0));
        entry.Capture.Blit(temp1, temp2, mMaterial);

        entry.Capture.SetGlobalVector("offsets", new Vector4(0, 2.0f / Screen.height, 0, 0));
        entry.Capture.Blit(temp2, temp1, mMaterial);

        entry.Capture.SetGlobalVector("offsets", new Vector4(4.0f / Screen.width, 0, 0, 0));
        entry.Capture.Blit(temp1, temp2, mMaterial);

        entry.Capture.SetGlobalVector("offsets", new Vector4(0, 4.0f / Screen.height, 0, 0));
        entry.Capture.Blit(temp2, temp1, mMaterial);

        // temp1 holds the result of the last pass; the sharp full-size copy is published next to
        // it.
        entry.Capture.SetGlobalTexture("_GrabBlurTexture", temp1);
        entry.Capture.SetGlobalTexture("_GrabUnblurredTexture", screenCopyID);

        foreach (var helper in RefractHelpers)
        {
            if (helper == null)
            {
                mHelpersToRemove.Add(helper);
                continue;
            }

            GameObject refractionObject = helper.gameObject;

            if (refractionObject == null)
            {
                mHelpersToRemove.Add(helper);
                continue;
            }

            // Walks the helper's whole hierarchy, so child renderers are redrawn too.
            refractionObject.ApplyFunctionRecursive((GameObject obj) =>
            {
                Renderer rend = obj.GetComponent<Renderer>();
                if (rend == null)
                {
                    return;
                }

                int count = rend.sharedMaterials.Length;
                for (int i = 0; i < count; ++i)
                {
                    // Material slot i is drawn with submesh i, matching how Unity pairs shared
                    // materials with submeshes.
                    entry.Render.DrawRenderer(rend, rend.sharedMaterials[i], i);
                }
            });
        }
    }
}
