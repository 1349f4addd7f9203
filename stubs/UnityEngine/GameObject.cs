// Stand-in for UnityEngine.GameObject: a named node holding a Transform (or RectTransform) and components, active or not.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public sealed class GameObject : Object
  {
    [NonSerialized] internal readonly List<Component> components = new List<Component>();
    [NonSerialized] internal bool activeSelfValue = true;
    [NonSerialized] internal Runtime.SceneData sceneData;
    [NonSerialized] internal bool dontDestroyOnLoad;
    [NonSerialized] private string tagValue = "Untagged";

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) : this(name, Type.EmptyTypes) { }

    public GameObject(string name, params Type[] components)
    {
      this.name = name ?? "";
      var useRect = components != null && components.Any(NeedsRectTransform);
      var t = useRect ? new RectTransform() : new Transform();
      t.owner = this;
      this.components.Add(t);
      Runtime.Engine.Register(this);
      if (components != null) foreach (var type in components) AddComponent(type);
    }

    private static bool NeedsRectTransform(Type type)
    {
      if (type == null) return false;
      if (typeof(RectTransform).IsAssignableFrom(type)) return true;
      return type.GetCustomAttributes<RequireComponent>(true).Any(r => r.Types.Any(NeedsRectTransform));
    }

    public GameObject gameObject => this;

    public Transform transform { get { ThrowIfDestroyed(); return (Transform)components[0]; } }

    public int layer { get; set; }

    public string tag { get => tagValue; set => tagValue = value ?? "Untagged"; }

    public bool CompareTag(string tag) => tagValue == tag;

    public bool activeSelf => activeSelfValue;

    public bool activeInHierarchy
    {
      get
      {
        if (destroyed || !activeSelfValue) return false;
        var parent = ((Transform)components[0]).parentRef;
        return parent == null || parent.owner.activeInHierarchy;
      }
    }

    public SceneManagement.Scene scene => new SceneManagement.Scene(sceneData);

    /// <summary>Activates or deactivates the object; OnEnable/OnDisable and Awake follow at once for the objects below it.</summary>
    public void SetActive(bool value)
    {
      ThrowIfDestroyed();
      if (activeSelfValue == value) return;
      activeSelfValue = value;
      Runtime.Engine.RefreshHierarchy(this);
    }

    // ---- components ----

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
      ThrowIfDestroyed();
      if (componentType == null || !typeof(Component).IsAssignableFrom(componentType))
        throw new ArgumentException("AddComponent: " + componentType + " is not a Component type");
      if (componentType.IsAbstract || componentType.IsInterface)
      {
        Debug.LogError("AddComponent asking for invalid type " + componentType.Name);
        return null;
      }
      if (typeof(Transform).IsAssignableFrom(componentType))
      {
        if (componentType == typeof(RectTransform) && !(transform is RectTransform)) SwapToRectTransform();
        return transform;
      }
      if (componentType.GetCustomAttributes(typeof(DisallowMultipleComponent), true).Length > 0 && GetComponent(componentType) != null)
      {
        Debug.LogWarning("The component " + componentType.Name + " can't be added because " + name + " already contains the same component.");
        return null;
      }
      foreach (var require in componentType.GetCustomAttributes<RequireComponent>(true))
      {
        foreach (var needed in require.Types)
        {
          if (needed == null) continue;
          if (typeof(Transform).IsAssignableFrom(needed)) { AddComponent(needed); continue; }
          if (GetComponent(needed) == null) AddComponent(needed);
        }
      }
      var component = (Component)Activator.CreateInstance(componentType, true);
      component.owner = this;
      components.Add(component);
      Runtime.Engine.RefreshComponent(component);
      return component;
    }

    private void SwapToRectTransform()
    {
      var old = (Transform)components[0];
      var rt = new RectTransform { owner = this };
      rt.TakeOverFrom(old);
      components[0] = rt;
      old.destroyed = true;
    }

    internal void RemoveComponent(Component component) => components.Remove(component);

    internal IEnumerable<Component> LiveComponents => components.Where(c => !c.destroyed);

    public T GetComponent<T>()
    {
      foreach (var c in components) if (c is T t && !c.destroyed) return t;
      return default;
    }

    public Component GetComponent(Type type)
    {
      foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
      return null;
    }

    public Component GetComponent(string type)
    {
      foreach (var c in components) if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
      return null;
    }

    public bool TryGetComponent<T>(out T component)
    {
      component = GetComponent<T>();
      return component != null;
    }

    public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

    public void GetComponents<T>(List<T> results)
    {
      results.Clear();
      results.AddRange(GetComponents<T>());
    }

    public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

    /// <summary>Objects of this subtree in depth-first order (self first).</summary>
    internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
    {
      if (destroyed) yield break;
      if (!includeInactive && !activeInHierarchy) yield break;
      yield return this;
      var t = (Transform)components[0];
      foreach (var child in t.children.ToArray())
        foreach (var go in child.owner.SelfAndDescendants(includeInactive))
          yield return go;
    }

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

    public T GetComponentInChildren<T>(bool includeInactive)
    {
      foreach (var go in SelfAndDescendants(includeInactive))
      {
        var c = go.GetComponent<T>();
        if (c != null) return c;
      }
      return default;
    }

    public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

    public Component GetComponentInChildren(Type type, bool includeInactive) =>
      SelfAndDescendants(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);

    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

    public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
    {
      results.Clear();
      results.AddRange(GetComponentsInChildren<T>(includeInactive));
    }

    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
      SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();

    /// <summary>Self then ancestors; like Unity 2019 only active objects are searched unless includeInactive.</summary>
    internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
    {
      for (var t = (Transform)components[0]; t != null; t = t.parentRef)
        if (includeInactive || t.owner.activeInHierarchy) yield return t.owner;
    }

    public T GetComponentInParent<T>()
    {
      foreach (var go in SelfAndAncestors(false))
      {
        var c = go.GetComponent<T>();
        if (c != null) return c;
      }
      return default;
    }

    public Component GetComponentInParent(Type type) => SelfAndAncestors(false).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);

    public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

    public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

    // ---- finding ----

    public static GameObject Find(string name)
    {
      if (name == null) return null;
      if (name.Contains("/"))
      {
        var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
        foreach (var root in Runtime.Engine.AllGameObjects().Where(g => g.transform.parentRef == null && g.activeInHierarchy && g.name == parts[0]))
        {
          var found = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
          if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
        }
        return null;
      }
      return Runtime.Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    }

    public static GameObject FindWithTag(string tag) => Runtime.Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tagValue == tag);

    public static GameObject[] FindGameObjectsWithTag(string tag) => Runtime.Engine.AllGameObjects().Where(g => g.activeInHierarchy && g.tagValue == tag).ToArray();

    internal override void DestroyNow()
    {
      if (destroyed) return;
      Runtime.Engine.DestroyGameObject(this);
    }
  }
}
