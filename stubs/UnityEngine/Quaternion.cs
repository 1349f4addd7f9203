// Stand-in for UnityEngine.Quaternion: real rotation math (Euler angles in degrees, Unity's ZXY order).
using System;
using System.Globalization;

namespace UnityEngine
{
  [Serializable]
  public struct Quaternion : IEquatable<Quaternion>
  {
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    /// <summary>Rotation of z degrees about z, then x about x, then y about y (Unity's order).</summary>
    public static Quaternion Euler(float x, float y, float z)
    {
      var qx = AngleAxis(x, Vector3.right);
      var qy = AngleAxis(y, Vector3.up);
      var qz = AngleAxis(z, Vector3.forward);
      return qy * qx * qz;
    }

    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
      axis = axis.normalized;
      var half = angle * Mathf.Deg2Rad * 0.5f;
      var s = (float)Math.Sin(half);
      return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
    }

    public static Quaternion Inverse(Quaternion q)
    {
      var n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
      if (n == 0f) return identity;
      return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    public Quaternion normalized
    {
      get
      {
        var m = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
        // Magnitudes under 1e-6 give identity here, a wider cut-off than Unity's, which returns
        // identity only below Mathf.Epsilon.
        return m < 1e-6f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
      }
    }

    /// <summary>Euler angles in degrees (0..360), inverse of Euler.</summary>
    public Vector3 eulerAngles
    {
      get
      {
        var q = normalized;
        // Rotation matrix elements for the ZXY order.
        var sinX = 2f * (q.w * q.x - q.y * q.z);
        sinX = Mathf.Clamp(sinX, -1f, 1f);
        float ex, ey, ez;
        ex = (float)Math.Asin(sinX);
        if (Math.Abs(sinX) < 0.9999f)
        {
          ey = (float)Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
          ez = (float)Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
        }
        else
        {
          ey = (float)Math.Atan2(-2f * (q.x * q.z - q.w * q.y), 1f - 2f * (q.y * q.y + q.z * q.z));
          ez = 0f;
        }
        return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
      }
      set => this = Euler(value);
    }

    private static float Wrap(float a)
    {
      a %= 360f;
      if (a < 0f) a += 360f;
      return a;
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
      a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
      a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
      a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      // v' = v + 2w(u x v) + 2u x (u x v)
      var u = new Vector3(q.x, q.y, q.z);
      var t = Vector3.Cross(u, v) * 2f;
      return v + t * q.w + Vector3.Cross(u, t);
    }

    public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

    public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
    public override bool Equals(object obj) => obj is Quaternion q && Equals(q);
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
  }
}
