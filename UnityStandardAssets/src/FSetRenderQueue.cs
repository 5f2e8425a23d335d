using UnityEngine;

// Provides simple new render queue capabilities on mobile.
[ExecuteInEditMode]
public class FSetRenderQueue : MonoBehaviour
{
	/// <summary>
	/// The default of 4000 puts the object in Unity's overlay range, after the transparent range.
	/// </summary>
	public int RenderQueue = 4000;
	
	// Update every frame.
	public void Update()
	{
		// This runs every frame, and in edit mode too, so manual changes to the render queue are
		// overwritten.
		gameObject.SetMaterialRenderQueueRecursive(RenderQueue);
	}	
}
