/*
 * Caches label geometry separately for each atlas and shader pair. Each entry holds parallel lists
 * of vertex attributes, and GetOrCreateEntry adds one entry the first time a pair is requested.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Just encapsulates the geometry of a Label.
/// </summary>
public class FLabelGeomCacheEntry
{
    /// <summary>
    /// The count comes from Vertices alone; the other lists are not checked against it.
    /// </summary>
    public int VertexCount { get { return Vertices.Count; }}

    public List<Vector3> Vertices = new List<Vector3>();
    public List<Color> Colors = new List<Color>();
    public List<Vector4> Colors2 = new List<Vector4>();
    public List<Vector2> UVs = new List<Vector2>();

    public List<Vector2> UV2 = new List<Vector2>();
    public List<Vector2> UV3 = new List<Vector2>();
    public List<Vector4> UV4 = new List<Vector4>();
}

/// <summary>
/// Just a dictionary to hold a bunch of FLabelGeomCacheEntry's
/// </summary>
public class FLabelGeomCache
{
    public void Clear()
    {
        Entries.Clear();
    }

    public Dictionary<FTuple<FAtlas, FShader>, FLabelGeomCacheEntry> Entries = new Dictionary<FTuple<FAtlas, FShader>, FLabelGeomCacheEntry>();
    /// <summary>
    /// Starts true; nothing in this class changes it, and Clear leaves it as it is.
    /// </summary>
    public bool IsDirty = true;

    public FLabelGeomCacheEntry GetOrCreateEntry(FAtlas atlas, FShader shader)
    {
        FTuple<FAtlas, FShader> key = new FTuple<FAtlas, FShader>(atlas, shader);
        FLabelGeomCacheEntry entry = Entries.Get(key, null);

        // When no entry comes back, a new one is stored under the key, so later calls with an
        // equal pair get the same lists.
        if (entry == null)
        {
            entry = new FLabelGeomCacheEntry();
            Entries[key] = entry;
        }

        return entry;
    }
}
