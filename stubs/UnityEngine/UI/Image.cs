// Stand-in for UnityEngine.UI.Image and RawImage: a quad over the rectangle showing a sprite (Image, with preserveAspect and a
// fillAmount kept in 0..1) or a whole texture (RawImage).
using System;
using UnityEngine.Sprites;

namespace UnityEngine.UI
{
  public class Image : MaskableGraphic, ILayoutElement
  {
    [SerializeField] private Sprite m_Sprite;
    [SerializeField] private bool m_PreserveAspect;
    [Range(0f, 1f)] [SerializeField] private float m_FillAmount = 1f;

    protected Image()
    {
      useLegacyMeshGeneration = false;
    }

    public Sprite sprite
    {
      get => m_Sprite;
      set
      {
        if (m_Sprite == value) return;
        m_Sprite = value;
        SetAllDirty();
      }
    }

    public bool preserveAspect
    {
      get => m_PreserveAspect;
      set
      {
        if (m_PreserveAspect == value) return;
        m_PreserveAspect = value;
        SetVerticesDirty();
      }
    }

    /// <summary>
    /// fillAmount is kept but never shapes the mesh; Unity too uses it only for the Filled image
    /// type, which this stub does not have.
    /// </summary>
    public float fillAmount
    {
      get => m_FillAmount;
      set
      {
        value = Mathf.Clamp01(value);
        if (m_FillAmount == value) return;
        m_FillAmount = value;
        SetVerticesDirty();
      }
    }

    public override Texture mainTexture
    {
      get
      {
        if (m_Sprite != null && m_Sprite.texture != null) return m_Sprite.texture;
        return m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : s_WhiteTexture;
      }
    }

    /// <summary>Sprite pixels per UI unit (sprite's pixels per unit over the canvas's reference).</summary>
    public float pixelsPerUnit
    {
      get
      {
        var reference = 100f;
        var c = canvas;
        if (c != null) reference = c.referencePixelsPerUnit;
        return m_Sprite != null ? m_Sprite.pixelsPerUnit / reference : 1f;
      }
    }

    /// <summary>One quad: the rect (shrunk to the sprite's aspect when preserveAspect is set) with the sprite's texture coordinates.</summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
      // The mesh is always the Simple quad and ignores the sprite's padding, unlike Unity, which
      // can also build sliced, tiled and filled meshes and insets a Simple quad by that padding.
      vh.Clear();
      var r = GetPixelAdjustedRect();
      if (m_PreserveAspect && m_Sprite != null && m_Sprite.rect.height > 0f && r.height > 0f)
      {
        var spriteRatio = m_Sprite.rect.width / m_Sprite.rect.height;
        var rectRatio = r.width / r.height;
        var pivot = rectTransform.pivot;
        if (spriteRatio > rectRatio)
        {
          var oldHeight = r.height;
          r.height = r.width / spriteRatio;
          r.y += (oldHeight - r.height) * pivot.y;
        }
        else
        {
          var oldWidth = r.width;
          r.width = r.height * spriteRatio;
          r.x += (oldWidth - r.width) * pivot.x;
        }
      }
      var uv = m_Sprite != null ? DataUtility.GetOuterUV(m_Sprite) : new Vector4(0f, 0f, 1f, 1f);
      var c = (Color32)color;
      vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(uv.x, uv.y));
      vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uv.x, uv.w));
      vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(uv.z, uv.w));
      vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uv.z, uv.y));
      vh.AddTriangle(0, 1, 2);
      vh.AddTriangle(2, 3, 0);
    }

    // ---- ILayoutElement: the sprite's size ----

    public virtual void CalculateLayoutInputHorizontal() { }
    public virtual void CalculateLayoutInputVertical() { }
    public virtual float minWidth => 0f;
    public virtual float preferredWidth => m_Sprite == null ? 0f : m_Sprite.rect.width / pixelsPerUnit;
    public virtual float flexibleWidth => -1f;
    public virtual float minHeight => 0f;
    public virtual float preferredHeight => m_Sprite == null ? 0f : m_Sprite.rect.height / pixelsPerUnit;
    public virtual float flexibleHeight => -1f;
    public virtual int layoutPriority => 0;
  }

  /// <summary>
  /// Texture coordinates always span the whole texture here, unlike Unity's RawImage, whose uvRect
  /// can pick a part of it.
  /// </summary>
  public class RawImage : MaskableGraphic
  {
    [SerializeField] private Texture m_Texture;

    protected RawImage()
    {
      useLegacyMeshGeneration = false;
    }

    public Texture texture
    {
      get => m_Texture;
      set
      {
        if (m_Texture == value) return;
        m_Texture = value;
        SetVerticesDirty();
        SetMaterialDirty();
      }
    }

    public override Texture mainTexture
    {
      get
      {
        if (m_Texture != null) return m_Texture;
        return m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : s_WhiteTexture;
      }
    }
  }
}
