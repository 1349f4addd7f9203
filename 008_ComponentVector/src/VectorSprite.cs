using UnityEngine;

namespace Component_Vector
{
  /// <summary>
  /// A sprite item whose Offset is the anchor fraction times Size, so its edges match the box
  /// DrawSprite draws. The shorter constructors take the size from the sprite rect, optionally
  /// scaled, and the anchor from its pivot. A null sprite gives zero size there and is skipped by
  /// Render. Rotation turns the quad about Position, but the edge properties still describe the
  /// unrotated box.
  /// </summary>
  public class VectorSprite : VectorItem
  {
    public readonly Sprite Sprite;
    public float? Rotation;

    private readonly Vector2 anchor;

    public VectorSprite(Sprite sprite, Vector2 position, Vector2 size, Vector2 anchor)
    {
      Sprite = sprite;
      this.anchor = anchor;

      Position = position;
      Size = size;
      // Anchor (0.5, 1) with size (32, 16) gives Offset (16, 16), which puts Position at the
      // bottom centre.
      Offset = new Vector2(anchor.x * size.x, anchor.y * size.y);
    }

    public VectorSprite(Sprite sprite, Vector2 position)
      : this(sprite, position, sprite.GetSize(), sprite.GetAnchor())
    {
    }

    public VectorSprite(Sprite sprite)
      : this(sprite, Vector2.zero)
    {
    }

    public VectorSprite(Sprite sprite, Vector2 position, float scale)
      : this(sprite, position, sprite.GetSize() * scale, sprite.GetAnchor())
    {
    }

    public VectorSprite(Sprite sprite, Vector2 position, float scale, Vector2 anchor)
      : this(sprite, position, sprite.GetSize() * scale, anchor)
    {
    }

    public VectorSprite(Sprite sprite, Vector2 position, Vector2 scale)
      : this(sprite, position, Vector2.Scale(sprite.GetSize(), scale), sprite.GetAnchor())
    {
    }

    public override void Render(VectorCanvas canvas, Vector2 parentPosition)
    {
      base.Render(canvas, parentPosition);

      if (Sprite == null || Visible == false) return;

      canvas.RenderSprite(Sprite, Position + parentPosition, Size, anchor, Rotation, Color);
    }
  }
}
