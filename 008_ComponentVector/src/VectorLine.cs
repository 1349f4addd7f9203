/*
 * A segment item drawn as a quad. extrude is half the thickness as a vector, added and subtracted
 * at both ends. The factories choose it: a fixed Y for horizontal, a fixed X for vertical, or
 * perpendicular to the segment for Regular. SizeToFit sets Position to the box's top-left corner
 * with a zero Offset, which VectorGroup relies on.
 */
using UnityEngine;

namespace Component_Vector
{
  public class VectorLine : VectorItem
  {
    /// <summary>
    /// Fixed at construction, so moving Start or End after Regular does not turn the thickness to
    /// follow the new direction.
    /// </summary>
    private readonly Vector2 extrude;

    public Vector2 End;

    public Sprite Sprite;

    public Vector2 Start;

    protected VectorLine(Vector2 start, Vector2 end, Vector2 extrude)
    {
      Start = start;
      End = end;

      this.extrude = extrude;
    }

    public static Vector2 CalculateExtrudeHorizontal(float thickness)
    {
      return new Vector2(0.0f, thickness * 0.5f);
    }

    /// <summary>
    /// Start (0,0) to end (10,0) at thickness 4 gives direction (1,0) and extrude (0,-2). Equal
    /// endpoints normalise to zero and draw with no width.
    /// </summary>
    public static Vector2 CalculateExtrudeRegular(Vector2 start, Vector2 end, float thickness)
    {
      var ab = end - start;
      ab.Normalize();

      return ((new Vector2(ab.y, -ab.x)) * (thickness * 0.5f));
    }

    public static Vector2 CalculateExtrudeVertical(float thickness)
    {
      return new Vector2(thickness * 0.5f, 0.0f);
    }

    public static VectorLine Horizontal(Vector2 start, Vector2 end, float thickness)
    {
      return new VectorLine(start, end, CalculateExtrudeHorizontal(thickness));
    }

    public static VectorLine Regular(Vector2 start, Vector2 end, float thickness)
    {
      return new VectorLine(start, end, CalculateExtrudeRegular(start, end, thickness));
    }

    public static VectorLine Vertical(Vector2 start, Vector2 end, float thickness)
    {
      return new VectorLine(start, end, CalculateExtrudeVertical(thickness));
    }

    public override void Render(VectorCanvas canvas, Vector2 parentPosition)
    {
      base.Render(canvas, parentPosition);

      if (Visible == false) return;

      canvas.RenderLine(Start + parentPosition, End + parentPosition, extrude, Sprite, Color);
    }

    /// <summary>
    /// Fits the box around the four quad corners. A horizontal line from (0,10) to (20,10) at
    /// thickness 4 gives corner y from 8 to 12, so Position is (0,8) and Size is (20,4).
    /// </summary>
    public void SizeToFit()
    {
      var points = new Vector2[] { Start + extrude, Start - extrude, End + extrude, End - extrude };

      var bottomLeftX = float.PositiveInfinity;
      var bottomLeftY = float.PositiveInfinity;

      var topRightX = float.NegativeInfinity;
      var topRightY = float.NegativeInfinity;

      foreach (var point in points)
      {
        var x = point.x;
        var y = point.y;

        if (x < bottomLeftX) bottomLeftX = x;
        if (x > topRightX) topRightX = x;

        if (y < bottomLeftY) bottomLeftY = y;
        if (y > topRightY) topRightY = y;
      }

      Position = new Vector2(bottomLeftX, bottomLeftY);
      Offset = new Vector2(0.0f, 0.0f);
      Size = new Vector2(topRightX - bottomLeftX, topRightY - bottomLeftY);
    }
  }
}
