// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): a scene is made by a builder registered by name
// (SceneBuilders); after it runs, the null serialized fields of what it made are filled as Unity's loader would leave them
// (Runtime/SceneLoader.cs), then the objects wake up (Awake/OnEnable) and sceneLoaded is raised. Loads happen at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Runtime;

namespace UnityEngine.SceneManagement
{
  public enum LoadSceneMode { Single = 0, Additive = 1 }

  public struct Scene : IEquatable<Scene>
  {
    internal readonly SceneData data;

    internal Scene(SceneData data) { this.data = data; }

    public int handle => data?.handle ?? 0;
    public string name => data?.name;
    public bool isLoaded => data != null && data.isLoaded;

    public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Where(g => !g.destroyed).ToArray();
    public bool Equals(Scene other) => data == other.data;
    public override bool Equals(object obj) => obj is Scene s && Equals(s);
    public override int GetHashCode() => handle;
  }

  /// <summary>The scenes the program can load: each name has a builder that makes the scene's objects (what Unity's scene file holds).
  /// The start program and tests register them.</summary>
  public static class SceneBuilders
  {
    private static readonly Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();
    private static readonly List<string> order = new List<string>();

    public static void Register(string name, Action build) => Register(name, _ => build());

    public static void Register(string name, Action<Scene> build)
    {
      lock (builders)
      {
        if (!builders.ContainsKey(name)) order.Add(name);
        builders[name] = build;
      }
    }

    public static IReadOnlyList<string> Names { get { lock (builders) return order.ToArray(); } }

    public static void Clear() { lock (builders) { builders.Clear(); order.Clear(); } }

    internal static bool TryGet(string name, out Action<Scene> build, out int index)
    {
      lock (builders)
      {
        index = order.IndexOf(name);
        return builders.TryGetValue(name, out build);
      }
    }
  }

  public static class SceneManager
  {
    private sealed class Pending
    {
      public string name;
      public LoadSceneMode mode;
      public AsyncOperation op;
      public SceneData data;
    }

    private static readonly List<Pending> pending = new List<Pending>();

    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    public static event UnityAction<Scene> sceneUnloaded;
    public static event UnityAction<Scene, Scene> activeSceneChanged;

    public static int sceneCount => Engine.loadedScenes.Count;

    public static Scene GetActiveScene()
    {
      if (Engine.activeScene == null) { var _ = Engine.CurrentSceneForNew; }
      return new Scene(Engine.activeScene);
    }

    public static Scene GetSceneAt(int index) => new Scene(Engine.loadedScenes[index]);

    /// <summary>A loaded scene of that name, or one being loaded (isLoaded false), or an invalid scene.</summary>
    public static Scene GetSceneByName(string name)
    {
      var loaded = Engine.loadedScenes.FirstOrDefault(s => s.name == name);
      if (loaded != null) return new Scene(loaded);
      var p = pending.FirstOrDefault(x => x.name == name);
      return p != null ? new Scene(p.data) : default;
    }

    public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

    /// <summary>Loads the scene at the start of the next frame.</summary>
    public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

    private static AsyncOperation Queue(string sceneName, LoadSceneMode mode)
    {
      if (sceneName == null || !SceneBuilders.TryGet(sceneName, out _, out var index))
      {
        Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        return null;
      }
      var p = new Pending
      {
        name = sceneName,
        mode = mode,
        op = new AsyncOperation(),
        data = new SceneData { name = sceneName, path = "Assets/Scenes/" + sceneName + ".unity", buildIndex = index },
      };
      pending.Add(p);
      return p.op;
    }

    private static void Unload(SceneData data)
    {
      foreach (var root in data.roots.ToArray()) if (!root.destroyed) root.DestroyNow();
      data.isLoaded = false;
      Engine.loadedScenes.Remove(data);
      if (Engine.activeScene == data) Engine.activeScene = Engine.loadedScenes.FirstOrDefault(s => s != Engine.dontDestroyScene);
      sceneUnloaded?.Invoke(new Scene(data));
    }

    /// <summary>Runs the loads asked for since the last frame (those whose allowSceneActivation is on).</summary>
    internal static void ProcessPendingLoads()
    {
      while (true)
      {
        var p = pending.FirstOrDefault();
        if (p == null) return;
        if (!p.op.allowSceneActivation) return;
        pending.Remove(p);
        Load(p);
      }
    }

    /// <summary>Loads a scene now (the start program's first scene, tests).</summary>
    public static Scene LoadSceneImmediate(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
      var op = Queue(sceneName, mode);
      if (op == null) return default;
      var p = pending.Last();
      pending.Remove(p);
      Load(p);
      return new Scene(p.data);
    }

    private static void Load(Pending p)
    {
      SceneBuilders.TryGet(p.name, out var build, out _);
      if (p.mode == LoadSceneMode.Single)
        foreach (var s in Engine.loadedScenes.ToArray())
          if (s != Engine.dontDestroyScene) Unload(s);

      var data = p.data;
      Engine.loadedScenes.Add(data);
      SceneLoader.Build(data, () => build(new Scene(data)));
      data.isLoaded = true;
      if (p.mode == LoadSceneMode.Single || Engine.activeScene == null)
      {
        var old = Engine.activeScene;
        Engine.activeScene = data;
        Time.MarkLevelLoad();
        activeSceneChanged?.Invoke(new Scene(old), new Scene(data));
      }
      foreach (var root in data.roots.ToArray()) Engine.RefreshHierarchy(root);
      p.op.Finish();
      sceneLoaded?.Invoke(new Scene(data), p.mode);
    }

    internal static void Reset()
    {
      pending.Clear();
    }
  }
}
