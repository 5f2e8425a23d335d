using UnityEngine;
using TorneVik;

[ExecuteInEditMode]
public class FRefractHelper : MonoBehaviour
{
	public const int cRefractLayer = 29;

	public void OnEnable()
	{
		// While enabled, the helper registers with FRefractionRenderer and moves the whole
		// hierarchy onto the refraction layer.
		FRefractionRenderer.AddHelper(this);
		// Objects are not moved back to their old layer on disable.
		gameObject.SetLayerRecursive(cRefractLayer);
	}

	public void OnDisable()
	{
		FRefractionRenderer.RemoveHelper(this);
	}
}

// A little helper class meant to make it easier to set up new refraction system cameras
public class FRefractCameraEntry
{
    public UnityEngine.Rendering.CommandBuffer Capture;
    public UnityEngine.Rendering.CommandBuffer Render;
}
