// Stand-in for UnityEngine.Application: paths and names are settings (environment variables with defaults); Quit raises `quitting`.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
  public enum UserAuthorization
  {
    WebCam = 1,
    Microphone = 2
  }

  public static class Application
  {
    // UNITY_PRODUCT_NAME, else the name of the program that runs.
    public static string productName =>
      Setting("UNITY_PRODUCT_NAME", Assembly.GetEntryAssembly()?.GetName().Name ?? "Unity");

    public static string version => Setting("UNITY_APP_VERSION", "1.0");

    // UNITY_PERSISTENT_DATA_PATH, else ~/.local/share/<productName>.
    // The folder is made when asked for, as Unity makes it for the application.
    public static string persistentDataPath =>
      Directory.CreateDirectory(Setting("UNITY_PERSISTENT_DATA_PATH",
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", productName))).FullName;

    // UNITY_STREAMING_ASSETS_PATH, else ./StreamingAssets.
    public static string streamingAssetsPath =>
      Setting("UNITY_STREAMING_ASSETS_PATH", Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets"));

    /// <summary>Raised by Quit; the frame loop subscribes to it and stops.</summary>
    public static event Action quitting;

    public static void Quit()
    {
      var handler = quitting;
      if (handler != null) handler();
    }

    public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);

    // A desktop player holds every authorization (the microphone records silence); the request completes at once.
    public static bool HasUserAuthorization(UserAuthorization mode) => true;

    public static object RequestUserAuthorization(UserAuthorization mode) => null;

    private static string Setting(string name, string fallback)
    {
      var value = Environment.GetEnvironmentVariable(name);
      return string.IsNullOrEmpty(value) ? fallback : value;
    }
  }
}
