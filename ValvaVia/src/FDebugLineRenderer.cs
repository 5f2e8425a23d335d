/*
 * Debug line drawer that spreads line vertices over child mesh objects, keeping each one under
 * 64000 vertices. Circles, points, boxes and quads are broken into lines or line strips. Each
 * batch goes to the first mesh object with room, and a new one is added when none has room.
 * ChangePos and ChangeColorsAtRange take global vertex indices, counted across the mesh objects in
 * list order. Update pushes pending changes into each mesh; Temp is a shared, lazily created,
 * already enabled instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class FDebugLineRenderer : MonoBehaviour
{
  protected UnityEngine.GameObject mGO;
  protected List<FDebugLineRendererMeshObject> mMeshGOs = new List<FDebugLineRendererMeshObject> ();

  /// <summary>
  /// Kept under the 65535 vertices a mesh with 16-bit indices can address.
  /// </summary>
  private const int cMaxVerts = 64000;

  protected static FDebugLineRenderer mTemp;

  public static FDebugLineRenderer Temp
  {
    get
    {
      if (mTemp == null)
      {
        // Built with no parent and enabled at once, unlike Create, which leaves renderers hidden.
        mTemp = Create(null, "Temp");
        mTemp.Enable(true);
      }
      return mTemp;
    }
  }

  public static FDebugLineRenderer Create ( GameObject parent, string name )
  {
    GameObject go = new GameObject( name, typeof(FDebugLineRenderer) );
    Object.DontDestroyOnLoad(go);

    if (parent != null)
    {
      go.transform.parent = parent.transform;
    }

    FDebugLineRenderer rend = go.GetComponent<FDebugLineRenderer>();
    if (rend != null)
    {
      rend.mGO = go;
    }

    // At least one mesh object exists from creation onward.
    rend.AddMeshObject();
    rend.Enable(false);

    return rend;
  }

  public void Destroy()
  {
    for (int i = 0; i < mMeshGOs.Count; ++i)
      mMeshGOs[i].Destroy();

    if (mGO != null)
    {
      Object.Destroy(mGO);
      mGO = null;
    }
  }

  protected void AddMeshObject ()
  {
    FDebugLineRendererMeshObject meshObject = new FDebugLineRendererMeshObject(mGO);
    mMeshGOs.Add(meshObject);
  }

  protected FDebugLineRendererMeshObject GetOrCreateMeshObject ( int newNumVerts )
  {
    for (int i = 0; i < mMeshGOs.Count; ++i)
    {
      // Strictly less: a mesh at 63998 vertices gets no 2-vertex line, since 64000 is not below
      // the limit. A small batch can still land in an earlier mesh after a later one exists, which
      // shifts the global indices of every later mesh's vertices.
      if ((mMeshGOs[i].NumVerts + newNumVerts) < cMaxVerts)
        return mMeshGOs[i];
    }

    AddMeshObject();
    return mMeshGOs[mMeshGOs.Count - 1];
  }

  protected FDebugLineRendererMeshObject GetMeshObjectForVertIndex ( int vertIndex, out int localVertIndex )
  {
    localVertIndex = -1;

    int numVertsIter = 0;
    // Walks the meshes summing their counts; with counts [100, 50], vertIndex 120 falls in the
    // second mesh at local index 20. Past the last vertex, null is returned.
    for (int i =0; i< mMeshGOs.Count; ++i)
    {
      int numVerts = mMeshGOs[i].NumVerts;

      if (vertIndex < numVertsIter + numVerts)
      {
        localVertIndex = vertIndex - numVertsIter;
        return mMeshGOs[i];
      }

      numVertsIter += numVerts;
    }

    return null;
  }

  public void AddLine ( Vector3 start, Vector3 end, Color startColor, Color endColor )
  {
    var meshObject = GetOrCreateMeshObject(2);
    meshObject.AddLine(start, end, startColor, endColor);
  }

  public void AddLineStrip ( Vector3[] points, Color color )
  {
    var meshObject = GetOrCreateMeshObject(points.Length);
    meshObject.AddLineStrip(points, color);
  }

  public void AddCircle ( Vector3 center, float radius, int numSegments, Color color, bool clampToTerrain )
  {
    // The circle lies in the XY plane and starts at center plus (radius, 0). With 4 segments the
    // points fall at 90, 180, 270 and 360 degrees, and the last one closes back near the start.
    // clampToTerrain sets each z to 0.
    Vector3 prev = center;
    prev.x += radius;
    if (clampToTerrain)
      prev.z = 0.0f;

    float segmentAngle = Mathf.PI * 2 / numSegments;
    for (int i = 0; i < numSegments; ++i)
    {
      float rad = segmentAngle * (i + 1);
      Vector3 cur = center;
      cur.x += Mathf.Cos(rad) * radius;
      cur.y += Mathf.Sin(rad) * radius;
      if (clampToTerrain)
        cur.z = 0.0f;

      AddLine(prev, cur, color, color);
      prev = cur;
    }
  }

  public void AddPoint ( Vector3 point, float size, Color color, bool clampToTerrain )
  {
    // Draws three axis-aligned segments of length size, crossing at the point: 6 vertices in all.
    float halfsize = size * 0.5f;
    AddLine(point + Vector3.up * halfsize, point - Vector3.up * halfsize, color, color);
    AddLine(point + Vector3.left * halfsize, point - Vector3.left * halfsize, color, color);
    AddLine(point + Vector3.forward * halfsize, point - Vector3.forward * halfsize, color, color);
  }

  public void AddAABB(Bounds bounds, Color color)
  {
    // Draws the 12 box edges: four around the min-y face, four vertical edges, and four around the
    // max-y face, for 24 vertices.
    Vector3 temp = bounds.min;
    Vector3 temp2 = bounds.max;
    Vector3 v000 = new Vector3(temp.x, temp.y, temp.z);
    Vector3 v00Z = new Vector3(temp.x, temp.y, temp2.z);
    Vector3 v0Y0 = new Vector3(temp.x, temp2.y, temp.z);
    Vector3 v0YZ = new Vector3(temp.x, temp2.y, temp2.z);
    Vector3 vX00 = new Vector3(temp2.x, temp.y, temp.z);
    Vector3 vX0Z = new Vector3(temp2.x, temp.y, temp2.z);
    Vector3 vXY0 = new Vector3(temp2.x, temp2.y, temp.z);
    Vector3 vXYZ = new Vector3(temp2.x, temp2.y, temp2.z);
    AddLine(v000, v00Z, color, color);
    AddLine(v00Z, vX0Z, color, color);
    AddLine(vX0Z, vX00, color, color);
    AddLine(vX00, v000, color, color);
    AddLine(v000, v0Y0, color, color);
    AddLine(v00Z, v0YZ, color, color);
    AddLine(vX0Z, vXYZ, color, color);
    AddLine(vX00, vXY0, color, color);
    AddLine(v0Y0, v0YZ, color, color);
    AddLine(v0YZ, vXYZ, color, color);
    AddLine(vXYZ, vXY0, color, color);
    AddLine(vXY0, v0Y0, color, color);
  }

  //primitive to render a quad on the terrain clamping to Y = 0.1f
  public void AddQuadXZ(float startX, float startZ, float endX, float endZ, Color color)
  {
    //vertices to send to DebugLineRenderer
    Vector3[] verts = new Vector3[5];
    // The corners go around the rectangle in order, so the strip draws its outline without
    // crossing diagonals.
    verts[0].Set(startX, 0.0f, startZ);
    verts[1].Set(endX, 0.0f, startZ);
    verts[2].Set(endX, 0.0f, endZ);
    verts[3].Set(startX, 0.0f, endZ);

    for (int i = 0; i < 4; i++)
      verts[i].y = 0.1f; //move, in correct location, off ground so they don't get clipped

    verts[4] = verts[0]; //close the quad

    // Five points give four segments.
    AddLineStrip(verts, color);
  }

  public void ChangePos ( int vertIndex, Vector3 pos )
  {
    int localVertIndex;
    FDebugLineRendererMeshObject meshObject = GetMeshObjectForVertIndex(vertIndex, out localVertIndex);
    if (meshObject == null)
      return;

    meshObject.ChangePos(localVertIndex, pos);
  }

  public void ChangeColorsAtRange ( int startVertIndex, int numVerts, Color color )
  {
    // Each vertex is located separately, so one range can span two mesh objects, and indices past
    // the end are skipped.
    int end = startVertIndex + numVerts;
    for (int i = startVertIndex; i < end; ++i )
    {
      int localVertIndex;
      FDebugLineRendererMeshObject meshObject = GetMeshObjectForVertIndex(i, out localVertIndex);
      if (meshObject == null)
        continue;

      meshObject.ChangeColorsAtRange(localVertIndex, 1, color);
    }
  }

  public void Clear ()
  {
    for (int i = 0; i < mMeshGOs.Count; ++i)
    {
      mMeshGOs[i].Clear();
    }
  }

  public void Update()
  {
   
    // Unity calls Update only while the object is active, so after Enable(false) the meshes stop
    // taking changes until it is enabled again.
    for (int i = 0; i < mMeshGOs.Count; ++i)
    {
      mMeshGOs[i].Update();
    }
  }

  public void Enable ( bool enable )
  {
    if (mGO != null)
    {
      mGO.SetActive(enable);
    }
  }

  public bool IsEnabled()
  {
    return mGO != null && mGO.activeSelf;
  }
}
