/*
 * Extension methods that read a sprite's pixel rect and pivot. A null sprite gives zero size, a
 * zero anchor or an aspect of 1.
 */
using UnityEngine;

namespace Component_Vector
{
  public static class SpriteHelper
  {
    /// <summary>
    /// Returns the pivot as a fraction of the rect, with Y flipped so 0 is the top. A pivot of (16,
    /// 48) in a 32×64 rect gives (0.5, 0.25).
    /// </summary>
    public static Vector2 GetAnchor(this Sprite sprite)
    {
      if (sprite == null) return Vector2.zero;

      var size = sprite.GetSize();
      var anchor = sprite.pivot;

      var anchorX = anchor.x / size.x;
      var anchorY = anchor.y / size.y;

      return new Vector2(anchorX, 1.0f - anchorY);
    }

    public static float GetAspectRatio(this Sprite sprite)
    {
      if (sprite == null) return 1.0f;

      var rect = sprite.rect;

      return rect.width / rect.height;
    }

    public static Vector2 GetSize(this Sprite sprite)
    {
      if (sprite == null) return Vector2.zero;

      return sprite.rect.size;
    }

    /// <summary>
    /// Width follows the rect's aspect, so a 32×64 sprite at height 10 gives (5, 10).
    /// </summary>
    public static Vector2 GetSizeWithHeight(this Sprite sprite, float height)
    {
      return new Vector2(height * GetAspectRatio(sprite), height);
    }

    public static Vector2 GetSizeWithWidth(this Sprite sprite, float width)
    {
      return new Vector2(width, width / GetAspectRatio(sprite));
    }
  }
}
