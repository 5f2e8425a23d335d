/*
 * Builds a quad mesh centered on the object, Width by Height, with UVs from UVMin to UVMax. Init
 * sets up the filter, renderer and mesh; Update rebuilds the vertices on a transform change, or on
 * every update outside play mode.
 */
using UnityEngine;

// Simple flat quad mesh lying in the XZ plane
[ExecuteInEditMode]
public class FQuad : MonoBehaviour
{
	public float Width = 1.0f;
	public float Height = 1.0f;
	public Vector2 UVMin = Vector2.zero;
	public Vector2 UVMax = Vector2.one;

	protected Mesh mMesh;
	protected MeshFilter mMeshFilter;
	protected MeshRenderer mMeshRenderer;

	public void Awake()
	{
		Init();
	}

	public void Update()
	{
		// In play mode, edits to Width, Height or the UVs only show after a transform change.
		if(transform.hasChanged || !Application.isPlaying)
		{
			UpdateMesh();
			transform.hasChanged = false;
		}
	}

	public void Init()
	{
		mMeshFilter = gameObject.GetOrCreateComponent<MeshFilter>();
		mMeshRenderer = gameObject.GetOrCreateComponent<MeshRenderer>();

		mMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		mMeshRenderer.receiveShadows = true;

		mMesh = new Mesh();
		mMeshFilter.sharedMesh = mMesh;

		UpdateMesh();
	}

	public void UpdateMesh()
	{
		Vector3[] verts = new Vector3[]
		{
			new Vector3(-0.5f * Width, 0, -0.5f * Height),	
			new Vector3(-0.5f * Width, 0, 0.5f * Height),	
			new Vector3(0.5f * Width, 0, 0.5f * Height),	
			new Vector3(0.5f * Width, 0, -0.5f * Height),	
		};

		mMesh.Clear();
		mMesh.vertices = verts;
		mMesh.normals = new Vector3[]{ Vector3.up, Vector3.up, Vector3.up, Vector3.up };
		Vector4 tangent = new Vector4(-1,0,0, -1);
		mMesh.tangents = new Vector4[]{ tangent, tangent, tangent, tangent };
		// UVs follow the vertex order, so corner (-x,-z) gets UVMin and (+x,+z) gets UVMax.
		mMesh.uv = new Vector2[]{ UVMin, new Vector2(UVMin.x, UVMax.y), UVMax, new Vector2(UVMax.x, UVMin.y) };
		// Triangles 0-1-2 and 0-2-3 wind clockwise seen from +Y, so they face the up normals.
		mMesh.SetTriangles(new int[]{ 0, 1, 2, 0, 2, 3 }, 0);
	}
}
