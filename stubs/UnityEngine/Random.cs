// Stand-in for UnityEngine.Random: a seeded generator with Unity's ranges (int Range excludes the maximum, float Range includes it).
namespace UnityEngine
{
  public static class Random
  {
    private static System.Random generator = new System.Random();

    /// <summary>0..1 inclusive.</summary>
    public static float value { get { lock (generator) return (float)(generator.Next(0, 16777217) / 16777216.0); } }

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    public static int Range(int minInclusive, int maxExclusive)
    {
      if (maxExclusive <= minInclusive) return minInclusive;
      lock (generator) return generator.Next(minInclusive, maxExclusive);
    }
  }
}
