/*
 * Evaluates cubic Bézier curves and moves line endpoints vertically clear of a set of points.
 * Position and Normal each split the curve into x and y and run them through CubicValue and
 * CubicDerivative; VectorRenderer.DrawBezier samples both to build a ribbon mesh. Collision stands
 * alone and edits its endpoints in place through ref parameters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Component_Vector
{
  public static class BezierHelper
  {
    /// <summary>
    /// Puts the nearer endpoint 16 units past the extreme collision point and keeps the original
    /// vertical span. Direction 1 clears toward smaller Y and any other value toward larger Y. For
    /// example, points at y 100 with start 90 and end 120: minY is 84, both become 84, height 30
    /// moves start to 54, and end stays 84. An empty collisionPoints makes LINQ Min or Max throw
    /// InvalidOperationException.
    /// </summary>
    public static void Collision(ref Vector2 start, ref Vector2 end, IEnumerable<Vector2> collisionPoints, int direction)
    {
      var height = end.y - start.y;

      if (direction == 1)
      {
        var minY = collisionPoints.Select(a => a.y).Min() - 16.0f;

        if (start.y > minY || end.y > minY)
        {
          minY = Mathf.Min(minY, start.y, end.y);

          start.y = minY;
          end.y = minY;

          if (height < 0)
          {
            end.y += height;
          }
          else
          {
            start.y -= height;
          }
        }
      }
      else
      {
        var maxY = collisionPoints.Select(a => a.y).Max() + 16.0f;

        if (start.y < maxY || end.y < maxY)
        {
          maxY = Mathf.Max(maxY, start.y, end.y);

          start.y = maxY;
          end.y = maxY;

          if (height > 0)
          {
            end.y += height;
          }
          else
          {
            start.y -= height;
          }
        }
      }
    }

    /// <summary>
    /// Rotates the unit tangent by 90 degrees as (-y, x). Where the derivative is zero, such as t 0
    /// with p0 equal to p1, Normalize leaves a zero vector, so the ribbon has no width there.
    /// </summary>
    public static Vector2 Normal(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
      var tangentX = CubicDerivative(p0.x, p1.x, p2.x, p3.x, t);
      var tangentY = CubicDerivative(p0.y, p1.y, p2.y, p3.y, t);
      var tangent = new Vector2(tangentX, tangentY);

      tangent.Normalize();

      return new Vector2(-tangent.y, tangent.x);
    }

    public static Vector2 Position(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
      var x = CubicValue(p0.x, p1.x, p2.x, p3.x, t);
      var y = CubicValue(p0.y, p1.y, p2.y, p3.y, t);

      return new Vector2(x, y);
    }

    /// <summary>
    /// Computes 3(1-t)²(p1-p0) + 6(1-t)t(p2-p1) + 3t²(p3-p2). At t 0 this is 3(p1-p0).
    /// </summary>
    private static float CubicDerivative(float p0, float p1, float p2, float p3, float t)
    {
      var t2 = t * t;

      var one = (1.0f - t);
      var one2 = one * one;

      return (3.0f * one2 * (p1 - p0)) + (6.0f * one * t * (p2 - p1)) + (3.0f * t2 * (p3 - p2));
    }

    /// <summary>
    /// Bernstein form: t 0 gives p0 and t 1 gives p3, while t 0.5 gives (p0 + 3p1 + 3p2 + p3) / 8.
    /// </summary>
    private static float CubicValue(float p0, float p1, float p2, float p3, float t)
    {
      var t2 = t * t;
      var t3 = t2 * t;

      var one = (1.0f - t);
      var one2 = one * one;
      var one3 = one2 * one;

      return (one3 * p0) + (3.0f * one2 * t * p1) + (3.0f * one * t2 * p2) + (t3 * p3);
    }
  }
}
