// Stand-in for UnityEngine.Time: frame time kept by the runtime's frame loop (Runtime/Engine.cs).

namespace UnityEngine
{
  public static class Time
  {
    private static float unscaled;
    private static float scaled;
    private static float levelLoadTime;

    public static float time => scaled;
    public static float deltaTime { get; private set; }
    public static float unscaledTime => unscaled;
    public static float unscaledDeltaTime { get; private set; }
    public static float timeScale { get; set; } = 1f;
    public static int frameCount { get; private set; }

    internal static void Advance(float dt)
    {
      frameCount++;
      unscaledDeltaTime = dt;
      unscaled += dt;
      // deltaTime is dt scaled by timeScale with no upper limit, unlike Unity, which caps it at
      // Time.maximumDeltaTime.
      deltaTime = dt * timeScale;
      scaled += deltaTime;
    }

    internal static void MarkLevelLoad() => levelLoadTime = scaled;

    internal static void Reset()
    {
      unscaled = scaled = levelLoadTime = 0f;
      deltaTime = unscaledDeltaTime = 0f;
      frameCount = 0;
      timeScale = 1f;
    }
  }
}
