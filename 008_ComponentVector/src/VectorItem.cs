using UnityEngine;

namespace Component_Vector
{
  /// <summary>
  /// Base for drawable items. Position is the anchor point, Offset is the distance from the box's
  /// top-left corner to that point, and Size is the box. The edges derive from these with Y growing
  /// downward, and subclasses override Render to draw relative to parentPosition.
  /// </summary>
  public abstract class VectorItem
  {
    public Color32? Color;

    public Vector2 Offset;

    public Vector2 Position;

    public Vector2 Size;

    public float Bottom
    {
      get
      {
        return Top + Size.y;
      }
    }

    public float BottomHeight
    {
      get
      {
        return Size.y - TopHeight;
      }
    }

    public float TopHeight
    {
      get
      {
        return Offset.y;
      }
    }

    public float Left
    {
      get
      {
        return Position.x - Offset.x;
      }
    }

    public float LeftWidth
    {
      get
      {
        return Offset.x;
      }
    }

    public float Right
    {
      get
      {
        return Left + Size.x;
      }
    }

    public float RightWidth
    {
      get
      {
        return Size.x - LeftWidth;
      }
    }

    public float Top
    {
      get
      {
        return Position.y - Offset.y;
      }
    }

    /// <summary>
    /// Offset as a fraction of Size, so Offset (5, 10) with Size (20, 40) gives (0.25, 0.25).
    /// </summary>
    protected Vector2 Anchor
    {
      get
      {
        return new Vector2(Offset.x / Size.x, Offset.y / Size.y);
      }
    }

    public bool Visible = true;

    /// <summary>
    /// Uses strict comparisons, so boxes that only touch at an edge count as intersecting.
    /// </summary>
    public bool Intersects(VectorItem other)
    {
      if (Right < other.Left) return false;
      if (other.Right < Left) return false;
      if (Bottom < other.Top) return false;
      if (other.Bottom < Top) return false;

      return true;
    }

    public virtual void Render(VectorCanvas canvas, Vector2 parentPosition)
    {
    }
  }
}
