// Stand-in for UnityEngine.Screen, Resolution, FullScreenMode and Camera: a fixed-size screen (settings UNITY_SCREEN_WIDTH/HEIGHT, default 1920x1080).
using System;

namespace UnityEngine
{
  public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

  public struct Resolution
  {
    public int width { get; set; }
    public int height { get; set; }
    public int refreshRate { get; set; }
    public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
  }

  public static class Screen
  {
    private static int widthValue = Setting("UNITY_SCREEN_WIDTH", 1920);
    private static int heightValue = Setting("UNITY_SCREEN_HEIGHT", 1080);

    private static int Setting(string name, int fallback) =>
      int.TryParse(Environment.GetEnvironmentVariable(name), out var v) && v > 0 ? v : fallback;

    public static int width => widthValue;
    public static int height => heightValue;
    /// <summary>
    /// Setting fullScreen or fullScreenMode only stores the value, and width and height stay fixed.
    /// In Unity the window mode actually changes.
    /// </summary>
    public static bool fullScreen { get; set; }
    public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
    /// <summary>
    /// The refresh rate is always 60 here, while Unity reports the display's own rate.
    /// </summary>
    public static Resolution currentResolution => new Resolution { width = widthValue, height = heightValue, refreshRate = 60 };
  }

  public sealed class Camera : Behaviour
  {
    public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
  }
}
