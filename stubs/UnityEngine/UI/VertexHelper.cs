// Stand-in for UnityEngine.UI.VertexHelper: the vertex and triangle lists a Graphic fills in OnPopulateMesh.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
  public class VertexHelper : IDisposable
  {
    private readonly List<Vector3> positions = new List<Vector3>();
    private readonly List<Color32> colors = new List<Color32>();
    private readonly List<Vector2> uv0s = new List<Vector2>();
    private readonly List<Vector2> uv1s = new List<Vector2>();
    private readonly List<Vector3> normals = new List<Vector3>();
    private readonly List<Vector4> tangents = new List<Vector4>();
    private readonly List<int> indices = new List<int>();

    public VertexHelper() { }

    public int currentVertCount => positions.Count;

    public void Clear()
    {
      positions.Clear();
      colors.Clear();
      uv0s.Clear();
      uv1s.Clear();
      normals.Clear();
      tangents.Clear();
      indices.Clear();
    }

    public void Dispose() => Clear();

    public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
    {
      positions.Add(position);
      colors.Add(color);
      uv0s.Add(uv0);
      uv1s.Add(uv1);
      normals.Add(normal);
      tangents.Add(tangent);
    }

    public void AddVert(Vector3 position, Color32 color, Vector2 uv0) =>
      AddVert(position, color, uv0, Vector2.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));

    public void AddTriangle(int idx0, int idx1, int idx2)
    {
      indices.Add(idx0);
      indices.Add(idx1);
      indices.Add(idx2);
    }

    public void FillMesh(Mesh mesh)
    {
      mesh.Clear();
      if (positions.Count >= 65000) throw new ArgumentException("Mesh can not have more than 65000 vertices");
      mesh.SetVertices(positions);
      mesh.SetColors(colors);
      // Only UV channel 0 reaches the mesh; uv1s are stored but never written. Unity's FillMesh
      // also sets the further UV channels and recalculates the mesh bounds.
      mesh.SetUVs(0, uv0s);
      mesh.SetNormals(normals);
      mesh.SetTangents(tangents);
      mesh.SetTriangles(indices, 0);
    }
  }
}
