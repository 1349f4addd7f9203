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
    public static float dpi => 96f;
    public static bool fullScreen { get; set; }
    public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
    public static Resolution currentResolution => new Resolution { width = widthValue, height = heightValue, refreshRate = 60 };
    public static Resolution[] resolutions => new[] { currentResolution };

    public static void SetResolution(int width, int height, bool fullscreen)
    {
      widthValue = width;
      heightValue = height;
      fullScreen = fullscreen;
    }

    public static void SetResolution(int width, int height, FullScreenMode mode)
    {
      widthValue = width;
      heightValue = height;
      fullScreenMode = mode;
    }
  }

  public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

  public sealed class Camera : Behaviour
  {
    public static Camera main => Object.FindObjectOfType<Camera>();
    public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
    public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public int pixelWidth => Screen.width;
    public int pixelHeight => Screen.height;
  }
}
