/*
 * One child mesh of the debug line renderer. It keeps vertex positions, colors and line indices in
 * lists and marks itself dirty on any change. Update rebuilds the Unity mesh from the lists only
 * when dirty, so many edits between updates cost one upload. Index pairs join vertices into
 * segments drawn with a vertex-color shader and no shadows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class FDebugLineRendererMeshObject
{
  protected List<Vector3> mPoints;
  protected List<Color> mColors;
  protected List<int> mIndices;

  protected bool mDirty;
  protected UnityEngine.GameObject mGO;

  public int NumVerts
  {
    get { return mPoints.Count; }
  }

  public FDebugLineRendererMeshObject(GameObject parent)
  {
    GameObject go = new GameObject("DebugLineMesh", new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) });
    go.transform.parent = parent.transform;
    mGO = go;

    Mesh mesh = new Mesh();

    MeshFilter filter = go.GetComponent<MeshFilter>();
    if (filter != null)
    {
      filter.sharedMesh = mesh;
    }

    MeshRenderer renderer = go.GetComponent<MeshRenderer>();
    Material material = new Material(Shader.Find("VertexColorOnly"));
    if (renderer != null)
    {
      renderer.sharedMaterial = material;
      renderer.shadowCastingMode = ShadowCastingMode.Off;
      renderer.receiveShadows = false;
    }

    mPoints = new List<Vector3>();
    mColors = new List<Color>();
    mIndices = new List<int>();

    mDirty = false;
  }

  public void Destroy()
  {
    if (mGO != null)
    {
      MeshFilter filter = mGO.GetComponent<MeshFilter>();
      if (filter != null && filter.sharedMesh != null)
      {
        Object.Destroy(filter.sharedMesh);
        filter.sharedMesh = null;
      }

      Object.Destroy(mGO);
      mGO = null;
    }
  }

  public void AddLine ( Vector3 start, Vector3 end, Color startColor, Color endColor )
  {
    // The new segment joins vertex index and index + 1, which are the two points appended below.
    int index = mPoints.Count;

    mPoints.Add(start);
    mPoints.Add(end);
    mColors.Add(startColor);
    mColors.Add(endColor);
    mIndices.Add(index);
    mIndices.Add(index + 1);

    mDirty = true;
  }

  public void AddLineStrip ( Vector3[] points, Color color )
  {
    // Fewer than two points make no segment, so nothing is added.
    if (points.Length < 2)
      return;

    int index = mPoints.Count;

    for (int i = 0; i < points.Length; ++i)
    {
      mPoints.Add(points[i]);
      mColors.Add(color);

      // Each point after the first closes a segment with the one before; three points starting at
      // count 10 give the pairs (10, 11) and (11, 12).
      if (i > 0)
      {
        mIndices.Add(index);
        mIndices.Add(index + 1);
        ++index;
      }
    }

    mDirty = true;
  }

  public void ChangePos ( int vertIndex, Vector3 pos )
  {
    if (vertIndex >= mPoints.Count)
      return;

    mPoints[vertIndex] = pos;
    mDirty = true;
  }

  public void ChangeColorsAtRange ( int startVertIndex, int numVerts, Color color )
  {
    if (startVertIndex >= mColors.Count)
      return;

    // The range is clamped to the stored colors; with 5 colors, start 3 and count 4, only 3 and 4
    // change.
    int end = Mathf.Min(startVertIndex + numVerts, mColors.Count);
    for ( int i = startVertIndex; i < end; ++i )
    {
      mColors[i] = color;
    }

    mDirty = true;
  }

  public void Clear()
  {
    mPoints.Clear();
    mColors.Clear();
    mIndices.Clear();

    mDirty = true;
  }

  public void Update()
  {
    if (mDirty == false)
      return;

    if (mGO == null)
      return;

    MeshFilter filter = mGO.GetComponent<MeshFilter>();
    if (filter == null)
      return;

    var mesh = filter.sharedMesh;
    if (mesh == null)
      return;

    // Cleared first so the old index buffer never refers to vertices beyond the new, possibly
    // shorter, vertex array during reassignment.
    mesh.Clear();

    mesh.vertices = mPoints.ToArray();
    mesh.colors = mColors.ToArray();
    // Passing true recomputes the bounds, so culling follows the new lines.
    mesh.SetIndices(mIndices.ToArray(), MeshTopology.Lines, 0, true);

    mDirty = false;
  }
}
