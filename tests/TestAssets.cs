/*
 * Builds shared test fixtures: a zipped instrument bundle and a base class for screen tests. The
 * bundle holds an SFZ text region that points at a looped 16-bit mono WAV. The base class gives
 * each test a freshly reset engine and its own temp folder as the persistent data path. It also
 * offers a wait helper that keeps running frames until the screens reach an expected state.
 * Dispose resets the engine and the scene builders, clears the environment variable, then deletes
 * the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Component_Calrero;
using UnityEngine;
using UnityEngine.Runtime;
using UnityEngine.SceneManagement;
using static Tests.StudioServerFixture;

namespace Tests
{
  public static class TestAssets
  {
    // An SFZ instrument bundle over a looped sine sample.
    public static void Bundle(string path)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
      {
        using (var w = new StreamWriter(zip.CreateEntry("Assets/Sine/sine.txt").Open()))
          w.Write("<region> sample=Samples/sine.wav lokey=0 hikey=127 pitch_keycenter=69 loop_mode=loop_continuous\n");
        // Each sine value is scaled by 16000 and cast to short, then flattened into its two bytes
        // in machine byte order, so pcm.Length is twice the sample count.
        var pcm = SineLoader.Sine().SelectMany(x => BitConverter.GetBytes((short)(x * 16000))).ToArray();
        using (var s = zip.CreateEntry("Assets/Sine/Samples/sine.wav").Open())
          WaveHelper.Write(s, pcm, pcm.Length, 1, 22000);
      }
    }
  }

  /// <summary>001's screens against the studio server stand-in, with persistent data in a temp folder.</summary>
  public abstract class ScreenTests : IDisposable
  {
    protected const string Password = "secret1";
    protected readonly string dir;

    protected ScreenTests(string name)
    {
      // Store is read once here, before Engine.Reset, so any setup its getter does happens before
      // the screens start.
      var _ = Store;
      Engine.Reset();
      // The GUID suffix gives every test instance its own folder, so two tests with the same name
      // never share persistent files.
      dir = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
    }

    public virtual void Dispose()
    {
      Engine.Reset();
      SceneBuilders.Clear();
      Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
      // The recursive delete also removes anything the screens wrote under the persistent data
      // path.
      Directory.Delete(dir, true);
    }

    /// <summary>Runs frames (letting the server's answers in) until the condition holds.</summary>
    protected static void Until(Func<bool> condition, double seconds = 60)
    {
      var watch = Stopwatch.StartNew();
      // The condition is checked before the first frame, so a condition that already holds returns
      // at once without running a frame; otherwise each pass runs one frame and sleeps 1 ms until
      // the time limit throws.
      while (!condition())
      {
        if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException("The screens did not get there");
        Engine.Frame();
        Thread.Sleep(1);
      }
    }

    /// <summary>The component of that type in the loaded scenes, shown or not.</summary>
    protected static T In<T>() where T : Component =>
      Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt)
        .SelectMany(s => s.GetRootGameObjects()).Select(g => g.GetComponentInChildren<T>(true)).FirstOrDefault(c => c != null);

    /// <summary>
    /// Returns false both when no component of that type exists in any loaded scene and when one
    /// exists but is inactive in the hierarchy.
    /// </summary>
    protected static bool Shown<T>() where T : Component => In<T>() is T c && c.gameObject.activeInHierarchy;
  }
}
