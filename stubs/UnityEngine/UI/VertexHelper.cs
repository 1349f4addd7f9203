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

    public VertexHelper(Mesh m)
    {
      positions.AddRange(m.vertices);
      colors.AddRange(m.colors32);
      uv0s.AddRange(m.uv);
      normals.AddRange(m.normals);
      tangents.AddRange(m.tangents);
      indices.AddRange(m.triangles);
      while (colors.Count < positions.Count) colors.Add(new Color32(255, 255, 255, 255));
      while (uv0s.Count < positions.Count) uv0s.Add(Vector2.zero);
      while (uv1s.Count < positions.Count) uv1s.Add(Vector2.zero);
      while (normals.Count < positions.Count) normals.Add(Vector3.back);
      while (tangents.Count < positions.Count) tangents.Add(new Vector4(1f, 0f, 0f, -1f));
    }

    public int currentVertCount => positions.Count;

    public int currentIndexCount => indices.Count;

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

    public void AddVert(UIVertex v) => AddVert(v.position, v.color, v.uv0, v.uv1, v.normal, v.tangent);

    public void AddTriangle(int idx0, int idx1, int idx2)
    {
      indices.Add(idx0);
      indices.Add(idx1);
      indices.Add(idx2);
    }

    public void AddUIVertexQuad(UIVertex[] verts)
    {
      var start = currentVertCount;
      for (var i = 0; i < 4; i++) AddVert(verts[i]);
      AddTriangle(start, start + 1, start + 2);
      AddTriangle(start + 2, start + 3, start);
    }

    public void AddUIVertexStream(List<UIVertex> verts, List<int> idx)
    {
      var start = currentVertCount;
      foreach (var v in verts) AddVert(v);
      if (idx != null) foreach (var i in idx) indices.Add(i + start);
    }

    public void AddUIVertexTriangleStream(List<UIVertex> verts)
    {
      var start = currentVertCount;
      foreach (var v in verts) AddVert(v);
      for (var i = 0; i < verts.Count; i++) indices.Add(start + i);
    }

    public void PopulateUIVertex(ref UIVertex vertex, int i)
    {
      vertex.position = positions[i];
      vertex.color = colors[i];
      vertex.uv0 = uv0s[i];
      vertex.uv1 = uv1s[i];
      vertex.normal = normals[i];
      vertex.tangent = tangents[i];
    }

    public void SetUIVertex(UIVertex vertex, int i)
    {
      positions[i] = vertex.position;
      colors[i] = vertex.color;
      uv0s[i] = vertex.uv0;
      uv1s[i] = vertex.uv1;
      normals[i] = vertex.normal;
      tangents[i] = vertex.tangent;
    }

    /// <summary>One vertex per triangle corner, in triangle order.</summary>
    public void GetUIVertexStream(List<UIVertex> stream)
    {
      stream.Clear();
      foreach (var i in indices)
      {
        var v = new UIVertex();
        PopulateUIVertex(ref v, i);
        stream.Add(v);
      }
    }

    public void FillMesh(Mesh mesh)
    {
      mesh.Clear();
      if (positions.Count >= 65000) throw new ArgumentException("Mesh can not have more than 65000 vertices");
      mesh.SetVertices(positions);
      mesh.SetColors(colors);
      mesh.SetUVs(0, uv0s);
      mesh.SetNormals(normals);
      mesh.SetTangents(tangents);
      mesh.SetTriangles(indices, 0);
    }
  }
}
