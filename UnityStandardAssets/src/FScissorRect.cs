using UnityEngine;

public class FScissorRect : MonoBehaviour
{
	protected Rect mScissorRect = new Rect(0,0,1,1);
	
	public Rect scissorRect
	{
		get
		{
			return mScissorRect;
		}
		set
		{
			mScissorRect = value;
			SetScissorRect(GetComponent<Camera>(), mScissorRect);
		}
	}
	
	public static void SetScissorRect(Camera cam, Rect r)
	{
		// A rect that starts off-screen is trimmed to its visible part. For example, x=-0.2 with
		// width 0.5 becomes x=0 with width 0.3.
		if (r.x < 0)
		{
			r.width += r.x;
			r.x = 0;
		}
		if (r.y < 0)
		{
			r.height += r.y;
			r.y = 0;
		}
		r.width = Mathf.Min(1 - r.x, r.width);
		r.height = Mathf.Min(1 - r.y, r.height);
		
		// A minimum size keeps the 1/width scale below from blowing up or dividing by zero.
		if (r.width <= 0.0021f)
			r.width = 0.0021f;
		if (r.height <= 0.0021f)
			r.height = 0.0021f;
		
		// This value is >0, so the camera would not render at all unless I modify its rect since
		// I call Reset below to obtain the unclipped projection matrix.
		cam.rect = new Rect(0,0,1,1);
		
		// The actual projection matrix used in both OpenGL and Direct3D providing users don't overwrite it.
		// Note that this might differ from the project matrix that is set on the camera, only the actual
		// projection matrix takes camera rect into account.
		cam.ResetProjectionMatrix();
		Matrix4x4 m = cam.projectionMatrix;
		
		// Change the camera rect to what we really need and then combine the previous projection
		// matrix with the needed clipping.
		cam.rect = r;		
		// Scales the unclipped projection by 1/size and shifts it, so only the scissor region
		// fills the viewport while the view frustum itself is unchanged.
		Matrix4x4 s = Matrix4x4.TRS(new Vector3(1.0f / r.width -1, 1.0f / r.height -1, 0), Quaternion.identity, new Vector3(1.0f / r.width, 1.0f / r.height, 1));
		Matrix4x4 t = Matrix4x4.TRS(new Vector3(-r.x * 2.0f / r.width, -r.y * 2.0f / r.height, 0), Quaternion.identity, Vector3.one);

		// The order of multiplication matters: first the projection, then the scale, then the
		// offset that moves by the rect origin.
		cam.projectionMatrix = t * s * m;
	}
}
