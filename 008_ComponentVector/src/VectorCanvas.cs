/*
 * A Unity UI Graphic that renders a list of VectorItem objects into one mesh. Callers add items
 * and call Invalidate. On rebuild, OnPopulateMesh stores and clears the VertexHelper, then renders
 * every item from the rect's top-left corner. Each item calls back into the internal Render
 * methods, which forward to VectorRenderer with the stored helper and with the canvas colour and
 * white sprite as defaults. Those methods write into whichever helper the latest rebuild stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Vector
{
  public class VectorCanvas : Graphic
  {
    /// <summary>
    /// Default colour, used whenever an item's Color is null.
    /// </summary>
    public Color32 Color { get; set; }

    public List<VectorItem> Items
    {
      get
      {
        return items;
      }
    }

    /// <summary>
    /// Supplies the white sprite's texture so the UVs taken from that sprite match the bound
    /// texture. Before Initialize runs, Unity's built-in white texture is used.
    /// </summary>
    public override Texture mainTexture
    {
      get
      {
        if (white != null)
        {
          return white.texture;
        }

        return Graphic.s_WhiteTexture;
      }
    }

    public Vector2 Size
    {
      get
      {
        return GetPixelAdjustedRect().size;
      }
    }

    private readonly List<VectorItem> items = new List<VectorItem>();

    private Rect rect;

    /// <summary>
    /// Assigned at the start of each OnPopulateMesh and read by every Render method.
    /// </summary>
    private VertexHelper vertexHelper;

    private Sprite white;

    public void Add(VectorItem item)
    {
      items.Add(item);
    }

    public void Clear()
    {
      items.Clear();
    }

    /// <summary>
    /// The white sprite becomes the fallback for lines, Béziers and rectangles. raycastTarget is
    /// switched off so the canvas takes no pointer hits. The material is replaced only when one is
    /// given.
    /// </summary>
    public void Initialize(Sprite white, Color32 color, Material canvasMaterial = null)
    {
      this.white = white;

      Color = color;

      raycastTarget = false;

      if (canvasMaterial != null)
      {
        material = canvasMaterial;
      }
    }

    public void Insert(int index, VectorItem item)
    {
      items.Insert(index, item);
    }

    /// <summary>
    /// Marks layout, vertices and material dirty. Changes to items or their fields appear only
    /// after Unity's next rebuild calls OnPopulateMesh.
    /// </summary>
    public void Invalidate()
    {
      SetAllDirty();
    }

    public void Remove(VectorItem item)
    {
      items.Remove(item);
    }

    /// <summary>
    /// Passing colorOverride as null, which is how an item with no Color calls this, falls back to
    /// the canvas Color. A null sprite falls back to white.
    /// </summary>
    internal void RenderBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float thickness, Func<float,float> thicknessModifier = null, Sprite spriteOverride = null, Color32? colorOverride = null)
    {
      VectorRenderer.DrawBezier(vertexHelper, p0, p1, p2, p3, thickness, thicknessModifier, colorOverride ?? Color, spriteOverride ?? white);
    }

    internal void RenderLine(Vector2 start, Vector2 end, Vector2 extrude, Sprite spriteOverride = null, Color32? colorOverride = null)
    {
      VectorRenderer.DrawLine(vertexHelper, start, end, extrude, colorOverride ?? Color, spriteOverride ?? white);
    }

    internal void RenderRectangle(Vector2 position, Vector2 size, Vector2 anchor, float? rotation = null, Color32? colorOverride = null)
    {
      // Uses the Color property, like the other Render methods.
      VectorRenderer.DrawSprite(vertexHelper, white, position, size, anchor, rotation, colorOverride ?? Color);
    }

    internal void RenderSprite(Sprite sprite, Vector2 position, Vector2 size, Vector2 anchor, float? rotation = null, Color32? colorOverride = null)
    {
      VectorRenderer.DrawSprite(vertexHelper, sprite, position, size, anchor, rotation, colorOverride ?? Color);
    }

    internal void RenderText(VectorFont font, string text, Vector2 position, float scale, Color32? colorOverride = null)
    {
      VectorRenderer.DrawText(vertexHelper, font, text, position, scale, colorOverride ?? Color);
    }

    /// <summary>
    /// Clearing first discards last frame's geometry. Items then append in list order, so later
    /// items draw over earlier ones.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper v)
    {
      vertexHelper = v;
      vertexHelper.Clear();

      rect = GetPixelAdjustedRect();

      // The origin is the top-left corner. Items use a Y axis that points down, and the renderer
      // negates Y when it writes vertices, so the top edge is given negated.
      var origin = new Vector2(rect.xMin, -rect.yMax);

      foreach (var item in items)
      {
        item.Render(this, origin);
      }
    }

    protected override void Start()
    {
      base.Start();

      useLegacyMeshGeneration = false;
    }
  }
}
