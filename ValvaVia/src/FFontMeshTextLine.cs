/*
 * Turns one laid-out text line into a Unity mesh on this GameObject. Each non-empty letter group's
 * quads are mapped through the given matrix into vertices with UVs and one flat group colour, and
 * each such group gets its own submesh and its own material built from the group's atlas texture.
 * The Mesh is created once, kept in mMesh, and cleared and refilled on each call. Submesh s lines
 * up with material s because both lists grow only for non-empty groups, in the same order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mesh for one text line; each call replaces the previous content.
/// </summary>
public class FFontMeshTextLine : MonoBehaviour
{
    protected Mesh mMesh;

    protected MeshFilter mMeshFilter;

    protected MeshRenderer mMeshRenderer;

    public void UpdateMesh(FLetterQuadLine line, FMatrix matrix)
    {
        // Looking the components up on every call lets the first call attach them, so no separate
        // setup step is needed.
        this.mMeshFilter = FUtil.GetOrCreateComponent<MeshFilter>(base.gameObject);
        this.mMeshRenderer = FUtil.GetOrCreateComponent<MeshRenderer>(base.gameObject);
        if (this.mMesh == null)
        {
            this.mMesh = new Mesh();
            // Marked dynamic because the mesh is rebuilt whenever the text changes.
            this.mMesh.MarkDynamic();
        }
        this.mMeshFilter.sharedMesh = this.mMesh;
        this.mMesh.Clear();
        // Each non-empty group becomes its own submesh with its own material, so every group stays
        // visible.
        List<Vector3> allVertices = new List<Vector3>();
        List<Vector2> allUvs = new List<Vector2>();
        List<Color> allColors = new List<Color>();
        List<int[]> allTriangles = new List<int[]>();
        List<Material> materials = new List<Material>();
        for (int i = 0; i < line.LetterQuadGroups.Count; i++)
        {
            FLetterQuadGroup fletterQuadGroup = line.LetterQuadGroups[i];
            List<FLetterQuad> quads = fletterQuadGroup.Quads;
            int num = quads.Count;
            // Empty groups are skipped entirely, so they add neither a submesh nor a material.
            if (num > 0)
            {
                Color color = fletterQuadGroup.Color;
                FAtlas atlas = fletterQuadGroup.Atlas;
                // A new material is created on every rebuild.
                Material material = new Material(Shader.Find("DordeLin/BXPUnlitAlphaVertexColor"));
                material.mainTexture = atlas.Texture;
                materials.Add(material);
                // Four vertices per letter quad: 3 letters need 12 vertices.
                int num2 = num * 4;
                Vector3[] array = new Vector3[num2];
                Vector2[] array2 = new Vector2[num2];
                Color[] array3 = new Color[num2];
                // num3 to num6 are the four corner slots of the current quad in this group's
                // arrays and each advances by 4 per quad; for example, the second quad fills slots
                // 4 to 7.
                int num3 = 0;
                int num4 = num3 + 1;
                int num5 = num3 + 2;
                int num6 = num3 + 3;
                for (int j = 0; j < num; j++)
                {
                    FLetterQuad fletterQuad = quads[j];
                    // The matrix carries the caller's scale and centring offset, and z is fixed at
                    // 0, so every letter lies flat in this object's local plane.
                    matrix.ApplyVector3FromLocalVector2(ref array[num3], fletterQuad.topLeft, 0f);
                    matrix.ApplyVector3FromLocalVector2(ref array[num4], fletterQuad.topRight, 0f);
                    matrix.ApplyVector3FromLocalVector2(ref array[num5], fletterQuad.bottomRight, 0f);
                    matrix.ApplyVector3FromLocalVector2(ref array[num6], fletterQuad.bottomLeft, 0f);
                    array2[num3] = fletterQuad.uvTopLeft;
                    array2[num4] = fletterQuad.uvTopRight;
                    array2[num5] = fletterQuad.uvBottomRight;
                    array2[num6] = fletterQuad.uvBottomLeft;
                    array3[num3] = color;
                    array3[num4] = color;
                    array3[num5] = color;
                    array3[num6] = color;
                    num3 += 4;
                    num4 += 4;
                    num5 += 4;
                    num6 += 4;
                }
                List<int> list = new List<int>();
                // This group's indices are offset by the vertices already gathered from earlier
                // groups: if the first group had 3 quads (12 vertices), the second group's first
                // triangle starts at index 12.
                int baseIndex = allVertices.Count;
                // Two triangles per quad, (0,1,2) and (0,2,3), following the corner order written
                // above.
                for (int k = 0; k < num; k++)
                {
                    list.Add(baseIndex + k * 4);
                    list.Add(baseIndex + k * 4 + 1);
                    list.Add(baseIndex + k * 4 + 2);
                    list.Add(baseIndex + k * 4);
                    list.Add(baseIndex + k * 4 + 2);
                    list.Add(baseIndex + k * 4 + 3);
                }
                allVertices.AddRange(array);
                allColors.AddRange(array3);
                allUvs.AddRange(array2);
                allTriangles.Add(list.ToArray());
            }
        }
        // Vertices are assigned before triangles so the indices are in range when set.
        this.mMesh.vertices = allVertices.ToArray();
        this.mMesh.colors = allColors.ToArray();
        this.mMesh.uv = allUvs.ToArray();
        // There is one submesh per non-empty group, which matches the length of the materials
        // array assigned below.
        this.mMesh.subMeshCount = allTriangles.Count;
        for (int s = 0; s < allTriangles.Count; s++)
        {
            this.mMesh.SetTriangles(allTriangles[s], s);
        }
        // If a line has no non-empty groups, the mesh stays empty and the renderer gets an empty
        // materials array.
        this.mMeshRenderer.materials = materials.ToArray();
    }
}
