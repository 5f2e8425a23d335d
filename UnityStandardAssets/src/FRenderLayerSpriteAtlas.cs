using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A layer of textured quads from one atlas drawn with one shader, as one mesh. Nodes append four
/// vertices per quad (top left, top right, bottom right, bottom left) to the vertex lists and then
/// call AddSimpleQuadList to add their triangles; the mesh is rebuilt from the lists when the layer
/// is drawn after a change. colors2 (additive tint) goes to the mesh tangents, uv2 and uv3 to the
/// second and third uv channels and uv4 to the fourth.
///
/// All layers with the same atlas and shader draw with one shared material (so they batch); a
/// layer that needs its own settings (a baked 3D copy) takes a unique copy with GetUniqueMaterial.
/// </summary>
public class FRenderLayerSpriteAtlas : FRenderLayer
{
	protected static Dictionary<FTuple<FAtlas, FShader>, Material> sSharedMaterials = new Dictionary<FTuple<FAtlas, FShader>, Material>();

	public List<Vector3> vertices = new List<Vector3>();
	public List<Vector2> uvs = new List<Vector2>();
	public List<Color> colors = new List<Color>();
	public List<Vector4> colors2 = new List<Vector4>();
	public List<Vector2> uv2 = new List<Vector2>();
	public List<Vector2> uv3 = new List<Vector2>();
	public List<Vector4> uv4 = new List<Vector4>();
	protected List<int> mTriangles = new List<int>();

	protected FAtlas mAtlas;
	protected FShader mShader;
	protected bool mSecondUVs;
	protected Mesh mMesh;
	protected MeshRenderer mMeshRenderer;
	protected Material mUniqueMaterial;
	protected Dictionary<string, Vector4> mLoggedMaterialValues = new Dictionary<string, Vector4>();
	protected bool mMeshDirty;

	// Whether nodes other than the first may add to it; root-motion layers follow one root.
	public bool AllowSharing;
	public bool UsesRootMotion;

	public FRenderLayerSpriteAtlas(FAtlas atlas, FShader shader, bool secondUVs, Transform parent)
	{
		mAtlas = atlas;
		mShader = shader;
		mSecondUVs = secondUVs;

		mGameObject = new GameObject("FRenderLayer (" + (atlas != null ? atlas.Name : "no atlas") + ", " + (shader != null ? shader.Name : "no shader") + ")");
		if (parent != null)
		{
			mGameObject.transform.parent = parent;
		}
		mGameObject.layer = mCameraLayer;
		mMesh = new Mesh();
		mMesh.MarkDynamic();
		mGameObject.AddComponent<MeshFilter>().mesh = mMesh;
		mMeshRenderer = mGameObject.AddComponent<MeshRenderer>();
		mMeshRenderer.sharedMaterial = GetSharedMaterial();
		mGameObject.SetActive(false);
	}

	public FAtlas Atlas { get { return mAtlas; } }

	// Number of triangle indices so far (three per triangle).
	public int indexCount { get { return mTriangles.Count; } }

	public bool Matches(FAtlas atlas, FShader shader, bool secondUVs)
	{
		return mAtlas == atlas && mShader == shader && mSecondUVs == secondUVs;
	}

	protected override void ApplyDepth()
	{
		if (mMeshRenderer != null)
		{
			mMeshRenderer.sortingOrder = mDepth;
		}
	}

	/// <summary>
	/// Adds two triangles for every four vertices from startVertex to the end of the list.
	/// </summary>
	public void AddSimpleQuadList(int startVertex)
	{
		for (int v = startVertex; v + 3 < vertices.Count; v += VERTS_PER_QUAD)
		{
			mTriangles.Add(v);
			mTriangles.Add(v + 1);
			mTriangles.Add(v + 2);
			mTriangles.Add(v);
			mTriangles.Add(v + 2);
			mTriangles.Add(v + 3);
		}
		mMeshDirty = true;
	}

	public void SetLayerMeshDirty()
	{
		mMeshDirty = true;
	}

	/// <summary>
	/// Takes out the vertices and triangles a tracking record points at, and moves the records of
	/// the geometry after it down to match.
	/// </summary>
	public void RemoveByTracking(FNode.RLTracking tracking)
	{
		if (!mRenderLayerTracking.Remove(tracking) || tracking.mLayerGeneration != mGeneration)
		{
			return;
		}

		int vertStart = tracking.mStartingVert;
		int vertCount = Mathf.Max(0, Mathf.Min(tracking.mNumVerts, vertices.Count - vertStart));
		int indexStart = tracking.mStartingIndex;
		int indexCount = Mathf.Max(0, Mathf.Min(tracking.mNumTris * 3, mTriangles.Count - indexStart));
		if (vertStart < 0 || indexStart < 0)
		{
			return;
		}

		RemoveRange(vertices, vertStart, vertCount);
		RemoveRange(uvs, vertStart, vertCount);
		RemoveRange(colors, vertStart, vertCount);
		RemoveRange(colors2, vertStart, vertCount);
		RemoveRange(uv2, vertStart, vertCount);
		RemoveRange(uv3, vertStart, vertCount);
		RemoveRange(uv4, vertStart, vertCount);
		RemoveRange(mTriangles, indexStart, indexCount);

		for (int i = 0; i < mTriangles.Count; i++)
		{
			if (mTriangles[i] >= vertStart + vertCount)
			{
				mTriangles[i] -= vertCount;
			}
		}
		for (int i = 0; i < mRenderLayerTracking.Count; i++)
		{
			FNode.RLTracking other = mRenderLayerTracking[i];
			if (other.mStartingVert > vertStart)
			{
				other.mStartingVert -= vertCount;
			}
			if (other.mStartingIndex > indexStart)
			{
				other.mStartingIndex -= indexCount;
			}
		}
		mMeshDirty = true;
	}

	private static void RemoveRange<T>(List<T> list, int start, int count)
	{
		if (start >= list.Count)
		{
			return;
		}
		list.RemoveRange(start, Mathf.Min(count, list.Count - start));
	}

	public override void Clear()
	{
		base.Clear();
		vertices.Clear();
		uvs.Clear();
		colors.Clear();
		colors2.Clear();
		uv2.Clear();
		uv3.Clear();
		uv4.Clear();
		mTriangles.Clear();
		mMeshDirty = true;
	}

	/// <summary>
	/// Makes this layer draw from another atlas or with another shader (a pooled layer reused).
	/// </summary>
	public void Reconfigure(FAtlas atlas, FShader shader, bool secondUVs)
	{
		mAtlas = atlas;
		mShader = shader;
		mSecondUVs = secondUVs;
		if (mUniqueMaterial != null)
		{
			Object.Destroy(mUniqueMaterial);
			mUniqueMaterial = null;
		}
		mLoggedMaterialValues.Clear();
		if (mMeshRenderer != null)
		{
			mMeshRenderer.sharedMaterial = GetSharedMaterial();
		}
		if (mGameObject != null)
		{
			mGameObject.name = "FRenderLayer (" + (atlas != null ? atlas.Name : "no atlas") + ", " + (shader != null ? shader.Name : "no shader") + ")";
		}
	}

	public override void UpdateLayerMeshIfNeeded()
	{
		if (mMeshDirty)
		{
			UpdateMesh();
		}
	}

	/// <summary>
	/// Builds the mesh now, for a baked 3D copy.
	/// </summary>
	public void BakeMesh3D()
	{
		UpdateMesh();
	}

	protected void UpdateMesh()
	{
		mMeshDirty = false;
		int count = vertices.Count;
		mMesh.Clear();
		mMesh.vertices = vertices.ToArray();
		mMesh.uv = Padded(uvs, count).ToArray();
		mMesh.colors = Padded(colors, count).ToArray();
		mMesh.tangents = Padded(colors2, count).ToArray();
		if (uv2.Count > 0)
		{
			mMesh.uv2 = Padded(uv2, count).ToArray();
		}
		if (uv3.Count > 0)
		{
			mMesh.SetUVs(2, Padded(uv3, count));
		}
		if (uv4.Count > 0)
		{
			mMesh.SetUVs(3, Padded(uv4, count));
		}
		mMesh.triangles = mTriangles.ToArray();
	}

	// The list, or a copy cut or filled with default values to count entries when a node wrote
	// fewer or more than the vertices.
	private static List<T> Padded<T>(List<T> list, int count)
	{
		if (list.Count == count)
		{
			return list;
		}
		List<T> result = new List<T>(count);
		for (int i = 0; i < count; i++)
		{
			result.Add(i < list.Count ? list[i] : default(T));
		}
		return result;
	}

	public Mesh GetMesh()
	{
		return mMesh;
	}

	public GameObject GetRenderGO()
	{
		return mGameObject;
	}

	public Material GetSharedMaterial()
	{
		FTuple<FAtlas, FShader> key = new FTuple<FAtlas, FShader>(mAtlas, mShader);
		Material material;
		if (!sSharedMaterials.TryGetValue(key, out material) || material == null)
		{
			material = CreateMaterial();
			sSharedMaterials[key] = material;
		}
		return material;
	}

	/// <summary>
	/// A material of this layer's own, made once from the shared one with the values logged so far.
	/// </summary>
	public Material GetUniqueMaterial()
	{
		if (mUniqueMaterial == null)
		{
			mUniqueMaterial = new Material(GetSharedMaterial());
			foreach (KeyValuePair<string, Vector4> value in mLoggedMaterialValues)
			{
				mUniqueMaterial.SetVector(value.Key, value.Value);
			}
			if (mMeshRenderer != null)
			{
				mMeshRenderer.sharedMaterial = mUniqueMaterial;
			}
		}
		return mUniqueMaterial;
	}

	protected Material CreateMaterial()
	{
		Material material;
		if (mShader != null && mShader.CustomMaterial != null)
		{
			material = new Material(mShader.CustomMaterial);
		}
		else
		{
			material = new Material(mShader != null ? mShader.Shader : null);
		}
		if (mAtlas != null)
		{
			material.mainTexture = mAtlas.Texture;
		}
		return material;
	}

	/// <summary>
	/// Records a material value this layer's nodes want, for the unique material.
	/// </summary>
	public void LogMaterialValue(string name, Vector4 value)
	{
		mLoggedMaterialValues[name] = value;
		if (mUniqueMaterial != null)
		{
			mUniqueMaterial.SetVector(name, value);
		}
	}

	/// <summary>
	/// Points the shared material at the atlas's current texture.
	/// </summary>
	public void HackSharedTexture()
	{
		Material material = GetSharedMaterial();
		if (mAtlas != null && material.mainTexture != mAtlas.Texture)
		{
			material.mainTexture = mAtlas.Texture;
		}
	}

	public override void UpdateTextureIfNeeded()
	{
		HackSharedTexture();
		if (mUniqueMaterial != null && mAtlas != null && mUniqueMaterial.mainTexture != mAtlas.Texture)
		{
			mUniqueMaterial.mainTexture = mAtlas.Texture;
		}
	}

	/// <summary>
	/// Lets go of the texture of an atlas that was unloaded.
	/// </summary>
	public void UnlinkAtlas()
	{
		Material material = GetSharedMaterial();
		material.mainTexture = null;
		if (mUniqueMaterial != null)
		{
			mUniqueMaterial.mainTexture = null;
		}
	}

	public override string ToString()
	{
		return base.ToString() + " vertices:" + vertices.Count + " indices:" + mTriangles.Count;
	}

	public override void Destroy()
	{
		if (mUniqueMaterial != null)
		{
			Object.Destroy(mUniqueMaterial);
			mUniqueMaterial = null;
		}
		if (mMesh != null)
		{
			Object.Destroy(mMesh);
			mMesh = null;
		}
		base.Destroy();
	}
}
