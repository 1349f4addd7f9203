// Stand-in for Unity's player loop: the world of GameObjects, the messages Unity sends (Awake, OnEnable, Start, Update, LateUpdate,
// OnDisable, OnDestroy, OnApplicationQuit), deferred Destroy, and the frame loop that tests and the start program drive.
//
// Public entry points (namespace UnityEngine.Runtime):
//   Engine.Frame() / Frame(deltaTime)       run one frame: input (a Key or Drag line's step), scene loads, Start, Update, coroutines, LateUpdate, canvas rebuild, end of frame, destroys
//   Engine.RunFrames(n), Engine.RunUntil(condition, maxFrames)
//   Engine.Run(TextReader input)           the start program's loop: frames paced in real time, one input line at a time (InputDriver), until
//                                          the input ends or Engine.RequestQuit() (Application.Quit calls it)
//   Engine.RequestQuit(), Engine.Quitting (event)
//   Engine.Reset()                          empties the world between tests
//   Engine.NewPrefab(name, types)           objects kept out of the scene (prefab assets) for builders to hand to Instantiate
//   Engine.SendMessage(component, name, args) / FindMessage(type, name)   call a Unity message method found by name
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine.Runtime
{
  /// <summary>A scene's bookkeeping; SceneManagement.Scene is the handle code sees.</summary>
  internal sealed class SceneData
  {
    private static int nextHandle = 1;

    public readonly int handle = nextHandle++;
    public string name;
    public string path;
    public int buildIndex = -1;
    public bool isLoaded;
    public bool isAsset;
    public readonly List<GameObject> roots = new List<GameObject>();
  }

  public static class Engine
  {
    private static readonly object sync = new object();
    private static readonly List<GameObject> gameObjects = new List<GameObject>();
    private static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
    private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

    internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
    internal static SceneData activeScene;
    internal static SceneData loadingScene;
    internal static SceneData dontDestroyScene;
    internal static readonly SceneData assetStore = new SceneData { name = "(prefabs)", isAsset = true, isLoaded = true };

    /// <summary>While above zero, objects made are not yet awake (a scene being built, a tree being copied).</summary>
    internal static int deferActivation;

    private static bool quitRequested;

    /// <summary>Seconds per frame of Frame() when no delta is given.</summary>
    public static float DefaultDeltaTime { get; set; } = 1f / 60f;

    /// <summary>Frames per second the start program's loop aims at.</summary>
    public static int TargetFrameRate { get; set; } = 60;

    /// <summary>Raised once when the loop ends on a quit request, after OnApplicationQuit was sent.</summary>
    public static event Action Quitting;

    /// <summary>Raised at the start of each frame, before scene loads and Start (other stand-ins hook their per-frame work here).</summary>
    public static event Action BeforeFrame;

    /// <summary>Raised after LateUpdate, before the canvases rebuild.</summary>
    public static event Action AfterLateUpdate;

    /// <summary>Raised by Reset, so other stand-ins can forget their state too.</summary>
    public static event Action WorldReset;

    static Engine()
    {
      Application.quitting += RequestQuit;
    }

    /// <summary>Asks the loop to end (Application.Quit calls this through Application.quitting).</summary>
    public static void RequestQuit() => quitRequested = true;

    // ---------------------------------------------------------------- world

    internal static void Register(GameObject go)
    {
      lock (sync) gameObjects.Add(go);
      var scene = CurrentSceneForNew;
      go.sceneData = scene;
      scene.roots.Add(go);
    }

    /// <summary>The scene new root objects go to: the one being built, else the active one (made on demand).</summary>
    internal static SceneData CurrentSceneForNew
    {
      get
      {
        if (prefabDepth > 0) return assetStore;
        if (loadingScene != null) return loadingScene;
        if (activeScene == null)
        {
          activeScene = new SceneData { name = "SampleScene", path = "Assets/Scenes/SampleScene.unity", isLoaded = true, buildIndex = 0 };
          loadedScenes.Add(activeScene);
        }
        return activeScene;
      }
    }

    internal static IEnumerable<GameObject> AllGameObjects()
    {
      GameObject[] copy;
      lock (sync) copy = gameObjects.ToArray();
      return copy.Where(g => !g.destroyed && !g.sceneData.isAsset);
    }

    internal static IEnumerable<GameObject> AllGameObjectsIncludingAssets()
    {
      lock (sync) return gameObjects.Where(g => !g.destroyed).ToArray();
    }

    /// <summary>Moves a root object to the scene that outlives scene loads.</summary>
    internal static void MoveToDontDestroy(GameObject go)
    {
      if (go.sceneData.isAsset) return;
      if (dontDestroyScene == null)
      {
        dontDestroyScene = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
        loadedScenes.Add(dontDestroyScene);
      }
      go.sceneData.roots.Remove(go);
      foreach (var g in go.SelfAndDescendants(true)) g.sceneData = dontDestroyScene;
      dontDestroyScene.roots.Add(go);
    }

    internal static IEnumerable<GameObject> GameObjectsOf(SceneData scene)
    {
      GameObject[] copy;
      lock (sync) copy = gameObjects.ToArray();
      return copy.Where(g => !g.destroyed && g.sceneData == scene);
    }

    /// <summary>Components of the given type on active objects of loaded scenes (plus inactive ones when asked).</summary>
    internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
    {
      foreach (var go in AllGameObjects())
      {
        if (!includeInactive && !go.activeInHierarchy) continue;
        if (type.IsInstanceOfType(go)) yield return go;
        foreach (var c in go.components.ToArray())
          if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
      }
      foreach (var so in ScriptableObjectsSnapshot())
        if (!so.destroyed && type.IsInstanceOfType(so)) yield return so;
    }

    private static ScriptableObject[] ScriptableObjectsSnapshot()
    {
      lock (ScriptableObject.live) return ScriptableObject.live.ToArray();
    }

    internal static bool IsLive(GameObject go) => go != null && !go.destroyed && !go.sceneData.isAsset && go.activeInHierarchy;

    internal static void OnParentChanged(GameObject go, Transform oldParent)
    {
      var parent = go.transform.parentRef;
      if (parent == null)
      {
        // Becomes a root of the scene it was in.
        if (!go.sceneData.roots.Contains(go)) go.sceneData.roots.Add(go);
        return;
      }
      go.sceneData.roots.Remove(go);
      var scene = parent.owner.sceneData;
      foreach (var g in go.SelfAndDescendants(true)) g.sceneData = scene;
    }

    internal static int RootIndex(GameObject go) => go.sceneData.roots.IndexOf(go);

    internal static void SetRootIndex(GameObject go, int index)
    {
      var roots = go.sceneData.roots;
      roots.Remove(go);
      roots.Insert(Mathf.Clamp(index, 0, roots.Count), go);
    }

    // ---------------------------------------------------------------- prefabs

    private static int prefabDepth;

    /// <summary>Makes an object kept out of the scene, like a prefab asset: it gets no messages; Instantiate copies it into the scene.
    /// Children and components added to it later stay out of the scene too.</summary>
    public static GameObject NewPrefab(string name, params Type[] components)
    {
      prefabDepth++;
      try { return new GameObject(name, components); }
      finally { prefabDepth--; }
    }

    // ---------------------------------------------------------------- messages

    /// <summary>Finds a Unity message method (any access) by name on the type or its bases; null when absent.</summary>
    public static MethodInfo FindMessage(Type type, string name, params Type[] parameters)
    {
      var key = (type, parameters.Length == 0 ? name : name + "(" + string.Join(",", parameters.Select(p => p.FullName)) + ")");
      lock (messageCache)
      {
        if (messageCache.TryGetValue(key, out var cached)) return cached;
        MethodInfo found = null;
        for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
        {
          found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
          if (found != null) break;
        }
        messageCache[key] = found;
        return found;
      }
    }

    /// <summary>Calls a message method by name if the component has one; exceptions are logged as Unity does. Returns the method's result.</summary>
    public static object SendMessage(Component component, string name, params object[] args)
    {
      var types = args.Select(a => a?.GetType() ?? typeof(object)).ToArray();
      var method = FindMessage(component.GetType(), name, types);
      if (method == null) return null;
      return Call(component, method, args);
    }

    /// <summary>Calls a parameterless message on any object (ScriptableObjects too).</summary>
    internal static void SendMessageTo(object target, string name)
    {
      var method = FindMessage(target.GetType(), name);
      if (method != null) Call(target, method, Array.Empty<object>());
    }

    internal static object Call(object target, MethodInfo method, object[] args)
    {
      try
      {
        return method.Invoke(target, args);
      }
      catch (TargetInvocationException e)
      {
        Debug.LogException(e.InnerException ?? e);
        return null;
      }
    }

    private static void Message(Component c, string name)
    {
      var method = FindMessage(c.GetType(), name);
      if (method == null) return;
      var result = Call(c, method, Array.Empty<object>());
      if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb && !mb.destroyed && IsLive(mb.owner))
        mb.StartCoroutine(routine);
    }

    /// <summary>Brings one component in line with its object's state: Awake once live, OnEnable/OnDisable as it goes on and off.</summary>
    internal static void RefreshComponent(Component c)
    {
      if (deferActivation > 0 || c.destroyed) return;
      var go = c.owner;
      var live = IsLive(go);
      if (live && !c.awoken)
      {
        c.awoken = true;
        if (c is MonoBehaviour) Message(c, "Awake");
        if (c.destroyed || go.destroyed) return;
        live = IsLive(go);
      }
      if (c is Behaviour b)
      {
        var shouldBeOn = live && b.enabled && c.awoken;
        if (shouldBeOn && !c.enableSent)
        {
          c.enableSent = true;
          if (c is MonoBehaviour) Message(c, "OnEnable");
        }
        else if (!shouldBeOn && c.enableSent)
        {
          c.enableSent = false;
          if (c is MonoBehaviour) Message(c, "OnDisable");
        }
      }
      if (!live && c is MonoBehaviour mb) Coroutines.StopAll(mb);
    }

    /// <summary>Refreshes every component of the object and of its children (after SetActive, SetParent, a scene build).</summary>
    internal static void RefreshHierarchy(GameObject go)
    {
      if (deferActivation > 0 || go.destroyed) return;
      foreach (var c in go.components.ToArray())
      {
        if (go.destroyed) return;
        if (c.owner == go) RefreshComponent(c);
      }
      foreach (var child in go.transform.children.ToArray())
        if (child.owner != null && child.parentRef == go.transform) RefreshHierarchy(child.owner);
    }

    // ---------------------------------------------------------------- destruction

    internal static void ScheduleDestroy(Object obj, float delay)
    {
      if (obj.destroyPending && delay <= 0f) { }
      obj.destroyPending = true;
      lock (destroyQueue) destroyQueue.Add((obj, Time.time + delay));
    }

    private static void ProcessDestroyQueue()
    {
      List<Object> due;
      lock (destroyQueue)
      {
        due = destroyQueue.Where(d => d.time <= Time.time).Select(d => d.obj).ToList();
        destroyQueue.RemoveAll(d => d.time <= Time.time);
      }
      foreach (var obj in due) if (!obj.destroyed) obj.DestroyNow();
    }

    internal static void SendDestroyMessages(Component c)
    {
      if (c.enableSent)
      {
        c.enableSent = false;
        if (c is MonoBehaviour) Message(c, "OnDisable");
      }
      if (c is MonoBehaviour mb)
      {
        Coroutines.StopAll(mb);
        if (c.awoken) Message(c, "OnDestroy");
      }
    }

    internal static void DestroyGameObject(GameObject go)
    {
      var all = go.SelfAndDescendants(true).ToList();
      foreach (var g in all)
        foreach (var c in g.components.ToArray())
          if (!c.destroyed) SendDestroyMessages(c);
      var t = go.transform;
      if (t.parentRef != null) t.parentRef.children.Remove(t);
      else go.sceneData.roots.Remove(go);
      t.parentRef = null;
      foreach (var g in all)
      {
        foreach (var c in g.components) c.destroyed = true;
        g.destroyed = true;
      }
      lock (sync) gameObjects.RemoveAll(g => g.destroyed);
    }

    // ---------------------------------------------------------------- rect change notification

    internal static Dictionary<RectTransform, Rect> SnapshotRects(RectTransform root)
    {
      var d = new Dictionary<RectTransform, Rect>();
      if (root.owner == null || !IsLive(root.owner)) return d;
      foreach (var go in root.owner.SelfAndDescendants(false))
        if (go.transform is RectTransform rt) d[rt] = rt.rect;
      return d;
    }

    internal static void NotifyDimensionsChanged(RectTransform root, Dictionary<RectTransform, Rect> before)
    {
      if (root.owner == null || !IsLive(root.owner) || deferActivation > 0) return;
      foreach (var go in root.owner.SelfAndDescendants(false).ToList())
      {
        if (!(go.transform is RectTransform rt)) continue;
        if (before != null && (!before.TryGetValue(rt, out var old) || old == rt.rect)) continue;
        if (before == null && rt != root) continue;
        foreach (var c in go.components.ToArray())
          if (c is MonoBehaviour && c.enableSent && !c.destroyed) Message(c, "OnRectTransformDimensionsChange");
      }
    }

    // ---------------------------------------------------------------- the frame

    private static List<MonoBehaviour> LiveBehaviours()
    {
      var list = new List<MonoBehaviour>();
      foreach (var go in AllGameObjects())
      {
        if (!go.activeInHierarchy) continue;
        foreach (var c in go.components)
          if (c is MonoBehaviour mb && mb.enableSent && !mb.destroyed) list.Add(mb);
      }
      return list;
    }

    private static void RunStarts()
    {
      for (var pass = 0; pass < 100; pass++)
      {
        var pending = LiveBehaviours().Where(b => !b.started).ToList();
        if (pending.Count == 0) return;
        foreach (var b in pending)
        {
          if (b.started || b.destroyed || !b.enableSent) continue;
          b.started = true;
          Message(b, "Start");
        }
      }
    }

    private static void RunMessage(string name)
    {
      foreach (var b in LiveBehaviours())
      {
        if (b.destroyed || !b.enableSent || !b.started) continue;
        Message(b, name);
      }
    }

    /// <summary>Runs one frame with the default delta time.</summary>
    public static void Frame() => Frame(DefaultDeltaTime);

    /// <summary>Runs one frame: scene loads, Start, Update, coroutines, LateUpdate, canvas rebuild, end-of-frame coroutines, destroys.</summary>
    public static void Frame(float deltaTime)
    {
      Time.Advance(deltaTime);
      InputDriver.NextFrame();
      BeforeFrame?.Invoke();
      SceneManagement.SceneManager.ProcessPendingLoads();
      RunStarts();
      RunMessage("Update");
      Coroutines.RunFrame();
      RunStarts();
      RunMessage("LateUpdate");
      AfterLateUpdate?.Invoke();
      ProcessDestroyQueue();
      UI.CanvasUpdateRegistry.PerformUpdate();
      Coroutines.RunEndOfFrame();
      ProcessDestroyQueue();
    }

    public static void RunFrames(int count)
    {
      for (var i = 0; i < count; i++) Frame();
    }

    /// <summary>Runs frames until the condition holds (checked before each frame); false if maxFrames ran out first.</summary>
    public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
    {
      for (var i = 0; i < maxFrames; i++)
      {
        if (condition()) return true;
        Frame();
      }
      return condition();
    }

    /// <summary>Frames after the input ended that the loop still runs for work under way (coroutines) to finish.</summary>
    public static int FramesAfterInputEnds { get; set; } = 600;

    /// <summary>The start program's loop: frames paced to TargetFrameRate in real time, input lines handed to InputDriver one at a time
    /// once the previous one has settled; ends when the input ends (and the work it started is done) or on RequestQuit.</summary>
    public static void Run(TextReader input)
    {
      InputDriver.StartReading(input);
      var clock = System.Diagnostics.Stopwatch.StartNew();
      var last = clock.Elapsed.TotalSeconds;
      var framesAfterEnd = 0;
      while (!quitRequested)
      {
        var now = clock.Elapsed.TotalSeconds;
        var dt = (float)Math.Max(now - last, 1e-4);
        last = now;
        Frame(Math.Min(dt, 0.333f));
        if (quitRequested) break;
        if (InputDriver.Pump()) framesAfterEnd = 0;
        else if (InputDriver.InputEnded && InputDriver.Settled)
        {
          if (!Coroutines.AnyRunning || ++framesAfterEnd > FramesAfterInputEnds) break;
        }
        var frameTime = 1.0 / Math.Max(1, TargetFrameRate);
        var spare = frameTime - (clock.Elapsed.TotalSeconds - now);
        if (spare > 0.0005) Thread.Sleep(TimeSpan.FromSeconds(spare));
      }
      SendApplicationQuit();
    }

    private static void SendApplicationQuit()
    {
      foreach (var b in LiveBehaviours()) Message(b, "OnApplicationQuit");
      // Unity saves the PlayerPrefs when the application quits.
      PlayerPrefs.Save();
      Quitting?.Invoke();
    }

    /// <summary>Empties the world: objects, scenes, coroutines, time, input (for tests).</summary>
    public static void Reset()
    {
      lock (sync)
      {
        foreach (var g in gameObjects)
        {
          foreach (var c in g.components) c.destroyed = true;
          g.destroyed = true;
        }
        gameObjects.Clear();
      }
      lock (destroyQueue) destroyQueue.Clear();
      ScriptableObject.live.Clear();
      loadedScenes.Clear();
      activeScene = null;
      loadingScene = null;
      dontDestroyScene = null;
      assetStore.roots.Clear();
      deferActivation = 0;
      prefabDepth = 0;
      quitRequested = false;
      Coroutines.Reset();
      Time.Reset();
      InputDriver.Reset();
      SceneManagement.SceneManager.Reset();
      UI.CanvasUpdateRegistry.Reset();
      EventSystems.EventSystem.ResetAll();
      WorldReset?.Invoke();
    }
  }
}
