// Stand-in for UnityEngine.Rect: real geometry.
using System;
using System.Globalization;

namespace UnityEngine
{
  [Serializable]
  public struct Rect : IEquatable<Rect>
  {
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

    public static Rect zero => new Rect(0f, 0f, 0f, 0f);
    public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
    public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
    public Vector2 min => new Vector2(xMin, yMin);
    /// <summary>
    /// With a negative width these getters give the lower and the upper edge. In Unity, xMin is
    /// always x and xMax is x plus width. The y pair, min and Contains inherit this difference.
    /// </summary>
    public float xMin { get => Math.Min(x, x + width); set { var old = xMax; x = value; width = old - x; } }
    public float yMin { get => Math.Min(y, y + height); set { var old = yMax; y = value; height = old - y; } }
    public float xMax { get => Math.Max(x, x + width); set => width = value - x; }
    public float yMax { get => Math.Max(y, y + height); set => height = value - y; }

    /// <summary>The point as fractions of the rectangle (0..1 on each axis, clamped).</summary>
    public static Vector2 PointToNormalized(Rect rectangle, Vector2 point) =>
      new Vector2(Mathf.InverseLerp(rectangle.x, rectangle.xMax, point.x), Mathf.InverseLerp(rectangle.y, rectangle.yMax, point.y));

    public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

    public static bool operator ==(Rect a, Rect b) => a.Equals(b);
    public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
    public bool Equals(Rect other) => x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
    public override bool Equals(object obj) => obj is Rect r && Equals(r);
    public override int GetHashCode() => HashCode.Combine(x, y, width, height);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
  }
}
