using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// Note: this class is now only used to draw outlines for animals. The rest is
// rendered with full-scene postprocessing.

[ExecuteInEditMode]
public class FOutlineRenderer : MonoBehaviour 
{
	/// <summary>
	/// Shared across all renderers; helpers add and remove themselves here.
	/// </summary>
	public static HashSet<FOutlineHelper> OutlineHelpers = new HashSet<FOutlineHelper>();

	// Shared meshes to render to outline RT
	public Mesh mCubeMesh = null;

	// drawing materials
	public Material OutlineMaterial = null;
	public Material Outline2Material = null;
	public Material BlurMaterial = null;
	
	protected Dictionary<Camera, CommandBuffer> mCameras = new Dictionary<Camera, CommandBuffer>();

	const CameraEvent cCameraEvent = CameraEvent.AfterImageEffects; // Render at this stage of default pipeline

	public void OnEnable()
	{
	}
	    
	public void OnDisable()
	{
		// clean up
		if(mCameras == null)
			return;
        
		foreach(var kvp in mCameras)
        {
            // Cameras destroyed since registration test false and are skipped.
            if(kvp.Key)
				kvp.Key.RemoveCommandBuffer(cCameraEvent, kvp.Value);
        }

		mCameras.Clear();
	}

	public void OnEditorUpdate()
	{ OnPreRender(); }

	public void OnPreRender()
	{
		Camera cam = Camera.current;
		if(!cam)
			return;

		SetupCommandBuffers(cam);
	}

	public static void AddHelper(FOutlineHelper helper)
	{
		OutlineHelpers.Add(helper);
	}

	public static void RemoveHelper(FOutlineHelper helper)
	{
		OutlineHelpers.Remove(helper);
	}

	protected static List<FOutlineHelper> mHelpersToRemove = new List<FOutlineHelper>();

	public void SetupCommandBuffers(Camera cam)
	{
		// When inactive, buffers are removed from all cameras instead of being rebuilt.
		if(!gameObject.activeInHierarchy || !enabled)
		{
			OnDisable();
			return;
		}

		if(cam == null)
            return;

		CommandBuffer buf = null;		
		if (mCameras.ContainsKey(cam))
		{
			buf = mCameras[cam];
			// Existing buffers are cleared and refilled each frame so commands do not pile up.
			buf.Clear();
		}
		else
		{
			buf = new CommandBuffer();
			buf.name = "outlines";
			mCameras[cam] = buf;

			cam.AddCommandBuffer(cCameraEvent, buf);
		}

		int OutlineRT = Shader.PropertyToID("_OutlineRT");
		int OutlineRT2 = Shader.PropertyToID("_OutlineRT2");
		int OutlineColor = Shader.PropertyToID("_BXPOutlineColor");
		int Blur = Shader.PropertyToID("_BlurOffset");

		// Clear 
		buf.GetTemporaryRT(OutlineRT, -1, -1);
		buf.SetRenderTarget(OutlineRT);
		buf.ClearRenderTarget(false, true, new Color(0,0,0,0));

		// Draw outlines
		foreach(FOutlineHelper oh in OutlineHelpers)
		{
			// if it's completely gone, or completely transparent, remove it
			if(oh == null)
			{
				mHelpersToRemove.Add(oh);
				continue;
			}
			else if(oh.gameObject == null)
			{
                mHelpersToRemove.Add(oh);
                continue;
			}

			// draw renderers
			var renderers = new List<Renderer>();
			oh.gameObject.GetComponentsInChildren(renderers);
			for(int i=0; i<renderers.Count; ++i)
			{
				var r = renderers[i];

				// don't render particles to outline, too special handling to make work
				if(((1 << r.gameObject.layer) & cam.cullingMask) == 0)
                    continue;
				if(r.GetType() == typeof(ParticleSystemRenderer))
					continue;
				if(r.GetType() == typeof(TrailRenderer))
					continue;

				// Set the property for the helper on the postprocess pass
				buf.SetGlobalColor(OutlineColor, oh.OutlineColor);

				// Draw each material
				int count = r.sharedMaterials.Length;
				// One draw per submesh index so every material slot is outlined.
				for(int m=0; m<count; ++m)
				{
					// draw to outline buffer (doesn't need transform)
					buf.DrawRenderer(r, Outline2Material, m, 0);
				}
			}
		}

		// Draw to AA pass. 
		buf.GetTemporaryRT(OutlineRT2, -1, -1);
		buf.Blit(OutlineRT, OutlineRT2, Outline2Material, 1); // AA pass

		// Blur X
		buf.SetGlobalVector(Blur, new Vector2(0,1));
		// The two blur passes ping-pong between the two targets; the final pass writes onto the
		// camera target.
		buf.Blit(OutlineRT2, OutlineRT, BlurMaterial, 0); // Blur X pass

		// Blur Y
		buf.SetGlobalVector(Blur, new Vector2(1,0));
		buf.Blit(OutlineRT, BuiltinRenderTextureType.CameraTarget, BlurMaterial, 1); // Blur Y pass

		// Release RTs
		buf.ReleaseTemporaryRT(OutlineRT);
		buf.ReleaseTemporaryRT(OutlineRT2);

		// Remove all the helpers we decided to remove earlier
		foreach(var r in mHelpersToRemove)
			OutlineHelpers.Remove(r);
		mHelpersToRemove.Clear();
	}
}
