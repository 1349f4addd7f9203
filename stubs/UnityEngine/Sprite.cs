// Stand-in for UnityEngine.Sprite, Material, Shader and UnityEngine.Sprites.DataUtility: a sprite is a rectangle of a texture with a pivot.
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

    /// <summary>Pivot in pixels from the lower-left corner of the rect.</summary>
    public Vector2 pivot => pivotPixels;

    public float pixelsPerUnit => pixelsPerUnitValue;
  }

  public sealed class Shader : Object
  {
    public static Shader Find(string name) => new Shader { name = name };
  }

  public class Material : Object
  {
    public Material(Shader shader) { this.shader = shader; }

    public Shader shader { get; set; }
    public Texture mainTexture { get; set; }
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
  }
}
