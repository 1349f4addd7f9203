// Stand-in for UnityEngine.Sprite, Bounds, Material, Shader and UnityEngine.Sprites.DataUtility: a sprite is a rectangle of a texture with a pivot.
using System;

namespace UnityEngine
{
  public enum SpriteMeshType { FullRect = 0, Tight = 1 }

  public sealed class Sprite : Object
  {
    private Texture2D textureValue;
    private Rect rectValue;
    private Vector2 pivotPixels;
    private float pixelsPerUnitValue = 100f;
    private Vector4 borderValue;

    private Sprite() { }

    /// <summary>Makes a sprite of a texture area; pivot is given as a fraction of the area (0..1), border in pixels (left, bottom, right, top).</summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
    {
      if (texture == null) return null;
      return new Sprite
      {
        textureValue = texture,
        rectValue = rect,
        pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
        pixelsPerUnitValue = pixelsPerUnit,
        borderValue = border,
      };
    }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

    public Texture2D texture => textureValue;

    public Rect rect => rectValue;

    public Rect textureRect => rectValue;

    public Vector2 textureRectOffset => Vector2.zero;

    /// <summary>Pivot in pixels from the lower-left corner of the rect.</summary>
    public Vector2 pivot => pivotPixels;

    public float pixelsPerUnit => pixelsPerUnitValue;

    public Vector4 border => borderValue;

    public bool packed => false;

    public Bounds bounds
    {
      get
      {
        var size = new Vector3(rectValue.width / pixelsPerUnitValue, rectValue.height / pixelsPerUnitValue, 0f);
        var min = new Vector3(-pivotPixels.x / pixelsPerUnitValue, -pivotPixels.y / pixelsPerUnitValue, 0f);
        return new Bounds(min + size * 0.5f, size);
      }
    }
  }

  [Serializable]
  public struct Bounds
  {
    public Vector3 center;
    public Vector3 extents;

    public Bounds(Vector3 center, Vector3 size)
    {
      this.center = center;
      extents = size * 0.5f;
    }

    public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;

    public bool Contains(Vector3 point) =>
      point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
  }

  public sealed class Shader : Object
  {
    public static Shader Find(string name) => new Shader { name = name };
  }

  public class Material : Object
  {
    public Material(Shader shader) { this.shader = shader; }

    public Material(Material source)
    {
      shader = source.shader;
      color = source.color;
      mainTexture = source.mainTexture;
      name = source.name;
    }

    public Shader shader { get; set; }
    public Color color { get; set; } = Color.white;
    public Texture mainTexture { get; set; }
    public int renderQueue { get; set; } = -1;
  }
}

namespace UnityEngine.Sprites
{
  public sealed class DataUtility
  {
    /// <summary>Texture coordinates of the sprite's rectangle: (xMin, yMin, xMax, yMax) as fractions of the texture (zero for no sprite).</summary>
    public static Vector4 GetOuterUV(Sprite sprite)
    {
      if (sprite == null || sprite.texture == null || sprite.texture.width == 0 || sprite.texture.height == 0) return Vector4.zero;
      var r = sprite.textureRect;
      float w = sprite.texture.width, h = sprite.texture.height;
      return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
    }

    /// <summary>Same as the outer UV: sprites here are not trimmed.</summary>
    public static Vector4 GetInnerUV(Sprite sprite)
    {
      if (sprite == null || sprite.texture == null) return Vector4.zero;
      var b = sprite.border;
      var r = sprite.textureRect;
      float w = sprite.texture.width, h = sprite.texture.height;
      return new Vector4((r.xMin + b.x) / w, (r.yMin + b.y) / h, (r.xMax - b.z) / w, (r.yMax - b.w) / h);
    }

    public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;

    public static Vector2 GetMinSize(Sprite sprite) => sprite == null ? Vector2.zero : new Vector2(sprite.border.x + sprite.border.z, sprite.border.y + sprite.border.w);
  }
}
