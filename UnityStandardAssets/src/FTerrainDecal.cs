using UnityEngine;


/// <summary>
/// Creates a decal mesh that fits on the surface of the terrain
/// </summary>
[ExecuteInEditMode]
public class FTerrainDecal : MonoBehaviour, ISerializationCallbackReceiver
{
	public float Width = 1;
	public float Height = 1;

	public const float cYOffset = .1f;
	
	protected Mesh mMesh;
	protected MeshFilter mMeshFilter;
	protected MeshRenderer mMeshRenderer;
	private bool mNeedsReferenceRefresh;
	
	/// <summary>
	/// The script runs in edit mode too, so Awake builds the mesh in the editor as well.
	/// </summary>
	public void Awake ()
	{
		Init();
	}
	
	public void Update ()
	{
		if (mNeedsReferenceRefresh) {
			mNeedsReferenceRefresh = false;
			RefreshMeshReferences();
		}
		// In the editor the mesh is rebuilt every frame, so terrain edits show up without moving
		// the decal.
		if (transform.hasChanged || !Application.isPlaying)
		{
			var s = transform.localScale;
			// Y scale is pinned to 1 because the decal height comes from the terrain, not from the
			// transform.
			s.y = 1;
			transform.localScale = s;
			UpdateMesh();
			transform.hasChanged = false;
		}
	}
	
	public void Init ()
	{
		mMeshFilter = gameObject.GetOrCreateComponent<MeshFilter>();
		mMeshRenderer = gameObject.GetOrCreateComponent<MeshRenderer>();
		// The decal lies on the ground, so it only receives shadows and casts none.
		mMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		mMeshRenderer.receiveShadows = true;
		mMesh = new Mesh();
		mMeshFilter.sharedMesh = mMesh;
		// Marked dynamic because it may be rebuilt every frame.
		mMesh.MarkDynamic();
		UpdateMesh();
	}
	
	public void UpdateMesh ()
	{
		var terrain = Terrain.activeTerrain;
		if (terrain == null)
			return;
		var data = terrain.terrainData;
		if (data == null)
			return;
		
		// Only yaw is used; pitch and roll of the transform do not rotate the UVs.
		var r = transform.rotation.eulerAngles.y * Mathf.Deg2Rad;
		var cos = Mathf.Cos(r);
		var sin = Mathf.Sin(r);
		
		// calculate the four corners of this decal when it's facing down the +z axis.
		var corners = new Vector3[4] {
			new Vector3(-0.5f * Width, 0, -0.5f * Height),
			new Vector3(-0.5f * Width, 0, 0.5f * Height),
			new Vector3(0.5f * Width, 0, 0.5f * Height),
			new Vector3(0.5f * Width, 0, -0.5f * Height)
		};
		
		// maximums and minimums of the local bounds of this decal that coorespond with the terrain
		float localTerrainMinX = float.MaxValue;
		// Starting from the opposite extremes lets the first corner set both bounds.
		float localTerrainMaxX = float.MinValue;
		float localTerrainMinZ = float.MaxValue;
		float localTerrainMaxZ = float.MinValue;
		for (int i = 0; i < corners.Length; i++) {
			// convert this corner to the terrain's local space
			var localTerrainSpace = terrain.transform.InverseTransformPoint(transform.TransformPoint(corners[i]));
			localTerrainMinX = Mathf.Min(localTerrainMinX, localTerrainSpace.x);
			localTerrainMaxX = Mathf.Max(localTerrainMaxX, localTerrainSpace.x);
			localTerrainMinZ = Mathf.Min(localTerrainMinZ, localTerrainSpace.z);
			localTerrainMaxZ = Mathf.Max(localTerrainMaxZ, localTerrainSpace.z);
		} 
		
		// the position of this transform in the terrain's local spaces
		var localTerrainPos = terrain.transform.InverseTransformPoint(transform.TransformPoint(Vector3.zero));
		
		// scalars for moving between heightmap and terrain space
		float heightmapToTerrainX = 1.0f / data.heightmapScale.x;
		float heightmapToTerrainZ = 1.0f / data.heightmapScale.z;
		
		// convert our maximums and minimums into heightmap spaces
		int mminx = Mathf.FloorToInt(localTerrainMinX * heightmapToTerrainX);
		// Floor on the minimums and ceil on the maximums widen the region to whole heightmap
		// cells, e.g. 2.3..4.1 becomes samples 2..5.
		int mmaxx = Mathf.CeilToInt(localTerrainMaxX * heightmapToTerrainX);
		int mminz = Mathf.FloorToInt(localTerrainMinZ * heightmapToTerrainZ);
		int mmaxz = Mathf.CeilToInt(localTerrainMaxZ * heightmapToTerrainZ);
		
		// do some bounds checking so we can break out of this if the decal's not even near the terrain
		if (mminx >= data.heightmapWidth) return;
		if (mminz >= data.heightmapHeight) return;
		if (mmaxx < 0) return;
		if (mmaxz < 0) return;
		
		if (mminx < 0) mminx = 0;
		if (mmaxx >= data.heightmapWidth) mmaxx = data.heightmapWidth - 1;
		if (mminz < 0) mminz = 0;
		if (mmaxz >= data.heightmapHeight) mmaxz = data.heightmapHeight - 1;
		
		// size of our heightmap region
		int x_res = mmaxx - mminx;
		int y_res = mmaxz - mminz;
		
		// resolution of vertices (one more than the quad resolution in the heightmap)
		int x_res1 = x_res + 1;
		int y_res1 = y_res + 1;
		
		int numVerts = x_res1 * y_res1;
		// Two triangles of three indices per cell; a 3x2 cell region gives 12 vertices and 36
		// indices.
		int numIndices = x_res * y_res * 2 * 3;
		
		// With a collapsed region along an axis there are at most 2 vertices, so a flat quad from
		// the corners is used instead.
		if (numVerts < 3) {
			// if all the terrain to be rendered is out of view, we might as well just do a fast fill quad
			mMesh.Clear();
			mMesh.vertices = corners;
			mMesh.normals = new Vector3[4] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
			Vector4 tangent = new Vector4(-1,0,0,-1);
			mMesh.tangents = new Vector4[4] { tangent, tangent, tangent, tangent };
			mMesh.uv = new Vector2[4] {
				new Vector2(0,0), // mirror the image
				new Vector2(0,1),
				new Vector2(1,1),
				new Vector2(1,0)
			};
			mMesh.SetTriangles(new int[6] {0, 1, 2, 0, 2, 3}, 0);
			return;
		}
		
		var verts = new Vector3[numVerts];
		var normals = new Vector3[numVerts];
		var tangents = new Vector4[numVerts];
		var uvs = new Vector2[numVerts];
		
		// used for uvs
		float width = Width * transform.lossyScale.x;
		float height = Height * transform.lossyScale.z;
		
		// values for computing the tangents
		Vector3 d1 = Vector3.left;
		
		int index = 0;
		
		// construct vertex, normal, and uv lists
		for (int z = mminz; z <= mmaxz; z++) {
			for (int x = mminx; x <= mmaxx; x++) {
				// Heightmap sample x,z is placed at its terrain-local position; GetHeight takes
				// sample indices.
				var pt = new Vector3(x * data.heightmapScale.x, data.GetHeight(x,z), z * data.heightmapScale.z);
				verts[index] = transform.InverseTransformPoint(terrain.transform.TransformPoint(pt));
				// Lifted slightly above the ground so the decal does not z-fight the terrain.
				verts[index].y += cYOffset;
				// GetInterpolatedNormal takes coordinates normalised to 0..1 across the terrain
				// size.
				normals[index] = transform.InverseTransformDirection(data.GetInterpolatedNormal(pt.x / data.size.x, pt.z / data.size.z));
			
				Vector3 t1 = d1;
				// Makes the left vector perpendicular to the normal to give a tangent lying on the
				// surface.
				Vector3.OrthoNormalize(ref normals[index], ref t1);
				tangents[index] = new Vector4(t1.x, t1.y, t1.z, -1);
				
				// compute undistorted uvs
				Vector2 uv = new Vector2((localTerrainPos.x - pt.x) / width + .5f, (localTerrainPos.z - pt.z) / height + .5f);
				// rotate them to account for the rotation of this transform
				uvs[index].x = cos * (uv.x - .5f) - sin * (uv.y - .5f) + .5f;
				uvs[index].y = sin * (uv.x - .5f) + cos * (uv.y - .5f) + .5f;
				
				index++;
			}
		}
		
		var indices = new int[numIndices];
		index = 0;
		
		// construct triangle indices
		for (int y = 0; y < y_res; y++) {
			for (int x = 0; x < x_res; x++) {
				// Vertices are row-major with x_res1 per row; each cell uses its four corners as
				// two triangles.
				indices[index++] = (y * x_res1) + x;
				indices[index++] = ((y + 1) * x_res1) + x;
				indices[index++] = ((y + 1) * x_res1) + x + 1;
				indices[index++] = (y * x_res1) + x;
				indices[index++] = ((y + 1) * x_res1) + x + 1;
				indices[index++] = (y * x_res1) + x + 1;
			}
		}
		
		// update mesh object with our wonderful computations
		mMesh.Clear();
		mMesh.vertices = verts;
		mMesh.normals = normals;
		mMesh.tangents = tangents;
		mMesh.uv = uvs;
		mMesh.SetTriangles(indices, 0);
	}
	
	public void OnBeforeSerialize() { }
	
	/// <summary>
	/// Deserialization can run off the main thread, so existing components are fetched later in Update
	/// instead of calling Init.
	/// </summary>
	public void OnAfterDeserialize()
	{
		mNeedsReferenceRefresh = true;
	}
	
	private void RefreshMeshReferences()
	{
		mMeshFilter = gameObject.GetComponent<MeshFilter>();
		mMeshRenderer = gameObject.GetComponent<MeshRenderer>();
		if (mMeshFilter != null) {
			mMesh = mMeshFilter.sharedMesh;
			return;
		}
		mMesh = null;
	}
}
