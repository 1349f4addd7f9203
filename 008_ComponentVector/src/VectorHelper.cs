/*
 * Rotates a point about an anchor by an angle in degrees, using a Z-axis quaternion on the point's
 * offset from the anchor.
 */
using UnityEngine;

namespace Component_Vector
{
  public static class VectorHelper
  {
    public static Vector2 Rotate(Vector2 point, Vector2 anchor, float angle)
    {
      return anchor + Rotate(point - anchor, angle);
    }

    private static Vector2 Rotate(Vector2 point, float angle)
    {
      return ((Vector2)(Quaternion.Euler(0.0f, 0.0f, angle) * (Vector3)point));
    }
  }
}
