/*
 * Static writers that append vertices and triangles to a Unity VertexHelper. Inputs use a Y-down
 * space, and every vertex is written with Y negated. Each shape maps the sprite's full outer UV
 * rect from DataUtility. DrawLine and DrawSprite end in DrawQuad, DrawText runs DrawSprite per
 * glyph, and DrawBezier builds a triangle strip from sampled curve points.
 */
using System;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace Component_Vector
{
  public static class VectorRenderer
  {
    /// <summary>
    /// The segment count uses the straight distance between the endpoints, not the arc length, with
    /// a floor of 16. A 400-unit span gives 20 segments and a 100-unit span gives 16. Each of the
    /// segments+1 samples holds a point and a normal scaled by half the thickness times the
    /// modifier at t.
    /// </summary>
    public static void DrawBezier(VertexHelper vh, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float thickness, Func<float,float> thicknessModifier, Color32 color, Sprite sprite)
    {
      var dist = Vector2.Distance(p0, p3);
      var segments = Mathf.Max(16, (int)(dist / 20.0f));

      var points = new Vector2[segments + 1];
      var normals = new Vector2[segments + 1];

      for (var i = 0; i < segments + 1; i++)
      {
        var t = (float)i / (float)segments;
        points[i] = BezierHelper.Position(p0, p1, p2, p3, t);

        var thicknessMod = thicknessModifier != null ? thickness * thicknessModifier(t) : thickness;

        normals[i] = BezierHelper.Normal(p0, p1, p2, p3, t) * thicknessMod * 0.5f;
      }

      // Indices are offset from the vertices already in the shared helper, since other items may
      // have written first.
      var vi = vh.currentVertCount;

      // Create vertices and triangles for single mesh

      for (var j = 0; j < points.Length; j++)
      {
        // The two sides of the ribbon take opposite V values, while U stays at uv.x for every
        // vertex, so only one column of the sprite is sampled along the curve.
        var vert0 = points[j] + normals[j];
        var vert1 = points[j] - normals[j];
        var uv = DataUtility.GetOuterUV(sprite);

        vh.AddVert(new Vector3(vert0.x, -vert0.y, 0.0f), color, new Vector2(uv.x, uv.w));
        vh.AddVert(new Vector3(vert1.x, -vert1.y, 0.0f), color, new Vector2(uv.x, uv.y));
      }

      // Each step joins one pair of samples to the next with two triangles, using vertex indices
      // vi to vi+3.
      for (var i = 0; i < points.Length - 1; i++)
      {
        vh.AddTriangle(vi + 0, vi + 1, vi + 2);
        vh.AddTriangle(vi + 1, vi + 3, vi + 2);

        vi += 2;
      }
    }

    public static void DrawLine(VertexHelper v, Vector2 start, Vector2 end, Vector2 extrude, Color32 color, Sprite sprite)
    {
      DrawQuad(v, start - extrude, end - extrude, end + extrude, start + extrude, color, sprite);
    }

    /// <summary>
    /// Skips the shape entirely when alpha is 0. The box starts at position minus anchor×size, so
    /// size (20,10) with anchor (0.5,0.5) at (100,100) spans (90,95) to (110,105). Rotation turns
    /// every corner about position.
    /// </summary>
    public static void DrawSprite(VertexHelper v, Sprite sprite, Vector2 position, Vector2 size, Vector2 anchor, float? rotation, Color32 color)
    {
      if (color.a == 0) return;

      var anchorX = -anchor.x * size.x;
      var anchorY = -anchor.y * size.y;
      var anchorPosi = position + new Vector2(anchorX, anchorY);

      var bottomLeft = anchorPosi;
      var topLeft = anchorPosi + new Vector2(size.x, 0.0f);
      var topRight = anchorPosi + size;
      var bottomRight = anchorPosi + new Vector2(0.0f, size.y);

      if (rotation != null)
      {
        bottomLeft = VectorHelper.Rotate(bottomLeft, position, rotation.Value);
        topLeft = VectorHelper.Rotate(topLeft, position, rotation.Value);
        topRight = VectorHelper.Rotate(topRight, position, rotation.Value);
        bottomRight = VectorHelper.Rotate(bottomRight, position, rotation.Value);
      }

      DrawQuad(v, bottomLeft, topLeft, topRight, bottomRight, color, sprite);
    }

    /// <summary>
    /// Advances a pen along x from position, and each glyph is drawn with its own pivot as anchor,
    /// so all pivots share position.y. The stepping mirrors VectorFont.MeasureText, and characters
    /// with no sprite neither draw nor advance.
    /// </summary>
    public static void DrawText(VertexHelper v, VectorFont font, string text, Vector2 position, float scale, Color32 color)
    {
      if (text == null) return;

      var x = 0.0f;

      for (var i = 0; i < text.Length; i++)
      {
        var current = text[i];
        var sprite = font.GetSprite(current);

        if (sprite == null) continue;

        var spriteSize = sprite.GetSize() * scale;

        if (current == ' ' || current == '\t')
        {
          x += font.GetAdvance(current) * spriteSize.x;
        }
        else
        {
          var charPos = position + new Vector2(x, 0.0f);
          var spriteAnchor = sprite.GetAnchor();

          DrawSprite(v, sprite, charPos, spriteSize, spriteAnchor, null, color);

          x += font.GetAdvance(current) * spriteSize.x;

          if (i < text.Length - 1)
          {
            x += font.GetKerning(current, text[i + 1]) * spriteSize.x;
          }
        }
      }
    }

    /// <summary>
    /// GetOuterUV gives the minimum in x,y and the maximum in z,w. The first vertex, the smallest-Y
    /// corner in item space, therefore takes maximum V, so the sprite shows upright after Y is
    /// negated. The two triangles 0-1-2 and 2-3-0 share the diagonal.
    /// </summary>
    private static void DrawQuad(VertexHelper v, Vector2 bl, Vector2 tl, Vector2 tr, Vector2 br, Color32 color, Sprite sprite)
    {
      var vi = v.currentVertCount;
      var uv = DataUtility.GetOuterUV(sprite);

      v.AddVert(new Vector3(bl.x, -bl.y, 0.0f), color, new Vector2(uv.x, uv.w));
      v.AddVert(new Vector3(tl.x, -tl.y, 0.0f), color, new Vector2(uv.z, uv.w));
      v.AddVert(new Vector3(tr.x, -tr.y, 0.0f), color, new Vector2(uv.z, uv.y));
      v.AddVert(new Vector3(br.x, -br.y, 0.0f), color, new Vector2(uv.x, uv.y));

      v.AddTriangle(vi + 0, vi + 1, vi + 2);
      v.AddTriangle(vi + 2, vi + 3, vi + 0);
    }

    /// <summary>
    /// Rounds the corner x values and the bl and br y values, then rebuilds the opposite corners
    /// from a rounded width and height. With tl.x 10.4 and tr.x 30.7, the width is 20, tl.x becomes
    /// 10 and tr.x becomes 30.
    /// </summary>
    private static void MakePixelPerfect(ref Vector2 bl, ref Vector2 tl, ref Vector2 tr, ref Vector2 br)
    {
      var w = Mathf.Round(tr.x - tl.x);
      var h = Mathf.Round(bl.y - tl.y);

      tl.x = Mathf.Round(tl.x);
      bl.x = Mathf.Round(bl.x);

      tr.x = tl.x + w;
      br.x = bl.x + w;

      bl.y = Mathf.Round(bl.y);
      br.y = Mathf.Round(br.y);

      tl.y = bl.y - h;
      tr.y = br.y - h;
    }
  }
}
