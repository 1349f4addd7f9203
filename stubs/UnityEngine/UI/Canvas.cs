// Stand-in for UnityEngine.Canvas and CanvasRenderer: a root canvas takes the screen's size; a CanvasRenderer keeps the last mesh,
// colour, material and texture its Graphic gave it (GetMesh shows what would be drawn).
using System;
using System.Linq;

namespace UnityEngine
{
  [RequireComponent(typeof(RectTransform))]
  [DisallowMultipleComponent]
  public sealed class Canvas : Behaviour
  {
    public delegate void WillRenderCanvases();

    public static event WillRenderCanvases willRenderCanvases;

    [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
    [SerializeField] private float m_ScaleFactor = 1f;
    [SerializeField] private float m_ReferencePixelsPerUnit = 100f;

    public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
    public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = value <= 0f ? 1f : value; FitToScreen(); } }
    public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }

    public bool isRootCanvas
    {
      get
      {
        for (var t = transform.parent; t != null; t = t.parent)
          if (t.GetComponent<Canvas>() is Canvas c && c.enabled) return false;
        return true;
      }
    }

    /// <summary>Runs the pending layout and graphic rebuilds now.</summary>
    public static void ForceUpdateCanvases() => UI.CanvasUpdateRegistry.PerformUpdate();

    internal static void SendWillRenderCanvases() => willRenderCanvases?.Invoke();

    /// <summary>A root screen-space canvas covers the screen: its RectTransform is sized to the screen divided by the scale factor.</summary>
    internal void FitToScreen()
    {
      if (owner == null || destroyed || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
      if (!(transform is RectTransform rt)) return;
      var size = new Vector2(Screen.width / m_ScaleFactor, Screen.height / m_ScaleFactor);
      if (rt.anchorMin != Vector2.zero) rt.anchorMin = Vector2.zero;
      if (rt.anchorMax != Vector2.zero) rt.anchorMax = Vector2.zero;
      if (rt.sizeDelta != size) rt.sizeDelta = size;
      var position = Vector2.Scale(rt.pivot, new Vector2(Screen.width, Screen.height));
      if (rt.anchoredPosition != position) rt.anchoredPosition = position;
      if (rt.localScale != new Vector3(m_ScaleFactor, m_ScaleFactor, 1f)) rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, 1f);
    }

    internal static void UpdateRootCanvases()
    {
      foreach (var c in Runtime.Engine.FindObjects(typeof(Canvas), false).Cast<Canvas>().ToList())
        if (c.isActiveAndEnabled) c.FitToScreen();
    }
  }

  [DisallowMultipleComponent]
  public sealed class CanvasRenderer : Component
  {
    private Mesh mesh;
    private Color colorValue = Color.white;
    private Material[] materials = new Material[1];
    private Texture textureValue;

    public bool cull { get; set; }
    public int materialCount { get => materials.Length; set => Array.Resize(ref materials, Math.Max(0, value)); }

    /// <summary>Keeps a copy of the mesh to draw.</summary>
    public void SetMesh(Mesh m)
    {
      if (m == null) { mesh = null; return; }
      mesh = new Mesh { vertices = m.vertices, colors32 = m.colors32, uv = m.uv, normals = m.normals, tangents = m.tangents, triangles = m.triangles };
    }

    /// <summary>The mesh last given (an empty one before any).</summary>
    public Mesh GetMesh() => mesh ?? new Mesh();

    public void Clear() => mesh = null;

    public void SetColor(Color color) => colorValue = color;
    public Color GetColor() => colorValue;
    public void SetAlpha(float alpha) => colorValue.a = alpha;

    public void SetMaterial(Material material, int index)
    {
      if (index >= materials.Length) materialCount = index + 1;
      materials[index] = material;
    }
    public void SetTexture(Texture texture) => textureValue = texture;
  }
}
