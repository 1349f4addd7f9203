// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: a UI element that rebuilds its mesh (OnPopulateMesh) when dirty,
// through CanvasUpdateRegistry at the end of the frame or on Canvas.ForceUpdateCanvases, and hands it to its CanvasRenderer.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public enum CanvasUpdate
  {
    Prelayout = 0,
    Layout = 1,
    PostLayout = 2,
    PreRender = 3,
    LatePreRender = 4,
    MaxUpdateValue = 5,
  }

  public interface ICanvasElement
  {
    Transform transform { get; }
    void Rebuild(CanvasUpdate executing);
    void LayoutComplete();
    void GraphicUpdateComplete();
    bool IsDestroyed();
  }

  public interface IMeshModifier
  {
    void ModifyMesh(VertexHelper verts);
  }

  [DisallowMultipleComponent]
  [RequireComponent(typeof(RectTransform))]
  [RequireComponent(typeof(CanvasRenderer))]
  public abstract class Graphic : UIBehaviour, ICanvasElement
  {
    protected static Material s_DefaultUI;
    protected static Texture2D s_WhiteTexture;
    protected static Mesh s_Mesh;
    private static readonly VertexHelper s_VertexHelper = new VertexHelper();

    [SerializeField] protected Material m_Material;
    [SerializeField] private Color m_Color = Color.white;
    [SerializeField] private bool m_RaycastTarget = true;

    [NonSerialized] private bool vertsDirty;
    [NonSerialized] private bool materialDirty;
    [NonSerialized] private CanvasRenderer canvasRendererValue;

    static Graphic()
    {
      s_WhiteTexture = Texture2D.whiteTexture;
    }

    protected Graphic()
    {
      useLegacyMeshGeneration = true;
    }

    public static Material defaultGraphicMaterial => s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" });

    /// <summary>Kept for the scripts that set it; both mesh paths call OnPopulateMesh(VertexHelper) here.</summary>
    protected bool useLegacyMeshGeneration { get; set; }

    public virtual Color color
    {
      get => m_Color;
      set
      {
        if (m_Color == value) return;
        m_Color = value;
        SetVerticesDirty();
      }
    }

    public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

    public RectTransform rectTransform => transform as RectTransform;

    public Canvas canvas => gameObject.GetComponentInParent<Canvas>();

    public CanvasRenderer canvasRenderer => canvasRendererValue != null ? canvasRendererValue : (canvasRendererValue = GetComponent<CanvasRenderer>());

    public virtual Material defaultMaterial => defaultGraphicMaterial;

    public virtual Material material
    {
      get => m_Material != null ? m_Material : defaultMaterial;
      set
      {
        if (m_Material == value) return;
        m_Material = value;
        SetMaterialDirty();
      }
    }

    /// <summary>
    /// No IMaterialModifier components are applied here, unlike Unity, which passes the material
    /// through each enabled one, as a Mask does.
    /// </summary>
    public virtual Material materialForRendering => material;

    public virtual Texture mainTexture => s_WhiteTexture;

    public virtual void SetAllDirty()
    {
      SetLayoutDirty();
      SetVerticesDirty();
      SetMaterialDirty();
    }

    public virtual void SetLayoutDirty()
    {
      if (!IsActive()) return;
      CanvasUpdateRegistry.MarkLayoutDirty(rectTransform);
    }

    public virtual void SetVerticesDirty()
    {
      if (!IsActive()) return;
      vertsDirty = true;
      CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
    }

    public virtual void SetMaterialDirty()
    {
      if (!IsActive()) return;
      materialDirty = true;
      CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
    }

    protected override void OnRectTransformDimensionsChange()
    {
      if (gameObject.activeInHierarchy)
      {
        SetLayoutDirty();
        SetVerticesDirty();
      }
    }

    protected override void OnTransformParentChanged()
    {
      SetAllDirty();
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      SetAllDirty();
    }

    protected override void OnDisable()
    {
      CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
      if (canvasRenderer != null) canvasRenderer.Clear();
      base.OnDisable();
    }

    /// <summary>Called by the registry: rebuilds the mesh and material when marked dirty.</summary>
    public virtual void Rebuild(CanvasUpdate update)
    {
      if (canvasRenderer == null || canvasRenderer.cull) return;
      if (update != CanvasUpdate.PreRender) return;
      if (vertsDirty)
      {
        UpdateGeometry();
        vertsDirty = false;
      }
      if (materialDirty)
      {
        UpdateMaterial();
        materialDirty = false;
      }
    }

    public virtual void LayoutComplete() { }

    public virtual void GraphicUpdateComplete() { }

    protected virtual void UpdateMaterial()
    {
      if (!IsActive()) return;
      canvasRenderer.materialCount = 1;
      canvasRenderer.SetMaterial(materialForRendering, 0);
      canvasRenderer.SetTexture(mainTexture);
    }

    protected virtual void UpdateGeometry()
    {
      var r = rectTransform;
      if (r != null && r.rect.width >= 0f && r.rect.height >= 0f) OnPopulateMesh(s_VertexHelper);
      else s_VertexHelper.Clear();

      foreach (var modifier in GetComponents<IMeshModifier>()) modifier.ModifyMesh(s_VertexHelper);

      var mesh = workerMesh;
      s_VertexHelper.FillMesh(mesh);
      canvasRenderer.SetMesh(mesh);
    }

    protected static Mesh workerMesh => s_Mesh ?? (s_Mesh = new Mesh { name = "Shared UI Mesh" });

    /// <summary>Default mesh: one quad over the rectangle in the graphic's colour.</summary>
    protected virtual void OnPopulateMesh(VertexHelper vh)
    {
      var r = GetPixelAdjustedRect();
      var c = (Color32)color;
      vh.Clear();
      vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
      vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
      vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
      vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
      vh.AddTriangle(0, 1, 2);
      vh.AddTriangle(2, 3, 0);
    }

    /// <summary>The rectangle of the RectTransform (no pixel snapping: the stand-in's canvases are not pixel perfect).</summary>
    public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : Rect.zero;

    public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

    /// <summary>
    /// The colour is set at once, ignoring duration and ignoreTimeScale, unlike Unity, which tweens
    /// the canvas renderer's colour over duration.
    /// </summary>
    public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
    {
      if (canvasRenderer == null) return;
      var current = canvasRenderer.GetColor();
      var c = new Color(useRGB ? targetColor.r : current.r, useRGB ? targetColor.g : current.g, useRGB ? targetColor.b : current.b, useAlpha ? targetColor.a : current.a);
      canvasRenderer.SetColor(c);
    }

    /// <summary>
    /// The alpha is set at once, and duration and ignoreTimeScale are ignored, unlike Unity, which
    /// fades it over duration.
    /// </summary>
    public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
    {
      if (canvasRenderer != null) canvasRenderer.SetAlpha(alpha);
    }
  }

  /// <summary>
  /// Empty here, so nothing is masked or clipped, unlike Unity's MaskableGraphic, which takes part
  /// in Mask stencilling and RectMask2D clipping.
  /// </summary>
  public abstract class MaskableGraphic : Graphic
  {
  }
}
