using UnityEngine;

/// <summary>
/// A node whose descendants are drawn through its own camera. The camera is rendered explicitly on
/// each redraw, not by Unity's per-frame camera pass.
/// </summary>
public class FNodeCustomCamera : FNode
{
	/// <summary>
	/// A reference to a custom <see cref="UnityEngine.Camera">Camera</see> used to render this <see cref="FNodeCustomCamera">node's</see> descendants.
	/// </summary>
	protected Camera mCustomCamera;
	/// <summary>
	/// Gets the custom camera that is used to render this <see cref="FNodeCustomCamera">node's</see> descendants.
	/// </summary>
	/// <value>The custom camera.</value>
	public override Camera CustomCamera
	{
		get { return mCustomCamera; }
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="FNodeCustomCamera">FNodeCustomCamera</see> class.
	/// </summary>
	public FNodeCustomCamera() : base()
	{
		ClipToExtents = true;
	}

	/// <summary>
	/// Sets the custom camera.
	/// </summary>
	/// <param name="camera">
	/// A reference to the custom <see cref="UnityEngine.Camera">Camera</see>.
	/// <para> - </para>
	/// <para>Reference to the custom <see cref="UnityEngine.Camera">Camera</see>.</para>
	/// </param>
	public void SetCustomCamera(Camera camera)
	{
		mCustomCamera = camera;
		
		// A null camera is still stored, so RedrawInternal then draws nothing.
		if(camera == null)
		{
			return;
		}
		
		// Deactivating the camera's object stops Unity from rendering it on its own each frame. It
		// is drawn only by the explicit Render call in RedrawInternal.
		mCustomCamera.gameObject.SetActive(false);
	}

	/// <summary>
	/// Redraws this object and any potentially affected by the redrawing of this object.
	/// </summary>
	/// <param name="shouldForceDirty">
	/// This parameter indicates whether or not to force redrawing <see cref="FNode">nodes</see> that are
	/// both simple and not scene holders and thus might not be ready to be drawn.
	/// </param>
	/// <param name="shouldUpdateDepth">
	/// This parameter indicates whether or not <see cref="FScene">scenes</see> should compute and update the
	/// depth of each <see cref="FNode">node</see> in the rendering stack.
	/// </param>
	/// <param name="wasMatrixDirty">
	/// This parameter indicates whether or not this <see cref="FNode">node's</see> matrix has changed since the
	/// last time it was rendered.
	/// </param>
	/// <param name="wasAlphaDirty">
	/// This parameter indicates whether or not this <see cref="FNode">node's</see> alpha value has changed.
	/// </param>
	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		if(mCustomCamera != null)
		{
			// The base redraw is not called here, so rendering this camera is the only drawing
			// this override does.
			mCustomCamera.Render();
		}
	}
}
