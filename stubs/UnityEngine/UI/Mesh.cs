// Stand-in for UnityEngine.Mesh and UnityEngine.UIVertex: vertex data as the UI writes it (positions, colours, UVs, triangles).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public sealed class Mesh : Object
  {
    private Vector3[] verticesValue = Array.Empty<Vector3>();
    private Color32[] colorsValue = Array.Empty<Color32>();
    private Vector2[] uvValue = Array.Empty<Vector2>();
    private Vector3[] normalsValue = Array.Empty<Vector3>();
    private Vector4[] tangentsValue = Array.Empty<Vector4>();
    private int[] trianglesValue = Array.Empty<int>();

    public Vector3[] vertices { get => (Vector3[])verticesValue.Clone(); set => verticesValue = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
    public Color32[] colors32 { get => (Color32[])colorsValue.Clone(); set => colorsValue = (Color32[])(value ?? Array.Empty<Color32>()).Clone(); }
    public Vector2[] uv { get => (Vector2[])uvValue.Clone(); set => uvValue = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone(); }
    public Vector3[] normals { get => (Vector3[])normalsValue.Clone(); set => normalsValue = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
    public Vector4[] tangents { get => (Vector4[])tangentsValue.Clone(); set => tangentsValue = (Vector4[])(value ?? Array.Empty<Vector4>()).Clone(); }
    public int[] triangles { get => (int[])trianglesValue.Clone(); set => trianglesValue = (int[])(value ?? Array.Empty<int>()).Clone(); }
    public int vertexCount => verticesValue.Length;

    public void Clear()
    {
      verticesValue = Array.Empty<Vector3>();
      colorsValue = Array.Empty<Color32>();
      uvValue = Array.Empty<Vector2>();
      normalsValue = Array.Empty<Vector3>();
      tangentsValue = Array.Empty<Vector4>();
      trianglesValue = Array.Empty<int>();
    }

    public void SetVertices(List<Vector3> inVertices) => verticesValue = inVertices.ToArray();
    public void SetColors(List<Color32> inColors) => colorsValue = inColors.ToArray();
    /// <summary>
    /// Channels other than 0 are dropped in this stub, while Unity stores them as the mesh's
    /// further UV sets.
    /// </summary>
    public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uvValue = uvs.ToArray(); }
    public void SetNormals(List<Vector3> inNormals) => normalsValue = inNormals.ToArray();
    public void SetTangents(List<Vector4> inTangents) => tangentsValue = inTangents.ToArray();
    /// <summary>
    /// The submesh index is ignored here and the list replaces all triangles, whereas Unity writes
    /// only that submesh.
    /// </summary>
    public void SetTriangles(List<int> inTriangles, int submesh) => trianglesValue = inTriangles.ToArray();
  }
}
