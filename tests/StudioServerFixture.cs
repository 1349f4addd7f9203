using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using BestHTTP;
using Component_Commerce;
using StudioServer;
using UnityEngine;

namespace Tests
{
  /// <summary>
  /// One studio server stand-in for the test run, on a free loopback port; STUDIO_SERVER_URL points
  /// the code's base addresses at it. Callbacks of the HTTP client are pumped here the way the
  /// frame loop delivers them.
  /// </summary>
  public static class StudioServerFixture
  {
    private static readonly object gate = new object();
    private static StudioServerHost host;
    private static int counter;

    public static StudioStore Store
    {
      get
      {
        lock (gate)
        {
          if (host == null)
          {
            host = StudioServerHost.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("STUDIO_SERVER_URL", host.Address);
            var commerce = new GameObject("Commerce").AddComponent<Commerce>();
            typeof(Commerce).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
              .SetValue(null, commerce);
          }

          return host.Store;
        }
      }
    }

    public static string UniqueEmail() => "producer" + Interlocked.Increment(ref counter) + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@studio.example";

    /// <summary>Runs the finished requests' callbacks until the condition holds (60 s at most: a loaded 2-core machine may be slow).</summary>
    public static void Pump(Func<bool> done)
    {
      var watch = Stopwatch.StartNew();
      while (!done())
      {
        if (watch.Elapsed > TimeSpan.FromSeconds(60))
        {
          throw new TimeoutException("No answer from the studio server stand-in");
        }

        HTTPManager.OnUpdate();
        Thread.Sleep(2);
      }
    }

    public static T Call<T>(Action<Action<T>> start)
    {
      var _ = Store;
      T value = default;
      var done = false;
      start(v => { value = v; done = true; });
      Pump(() => done);
      return value;
    }

    public static (T1, T2) Call<T1, T2>(Action<Action<T1, T2>> start)
    {
      var _ = Store;
      (T1, T2) value = default;
      var done = false;
      start((a, b) => { value = (a, b); done = true; });
      Pump(() => done);
      return value;
    }
  }
}
