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

    /// <summary>
    /// Any int is stored here, whereas Unity accepts only layers 0 to 31 and logs an error
    /// otherwise.
    /// </summary>
    public int layer { get; set; }

    /// <summary>
    /// Any string is stored here, with null giving Untagged, whereas Unity raises an error for a
    /// tag that is not defined in the project.
    /// </summary>
    public string tag { get => tagValue; set => tagValue = value ?? "Untagged"; }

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

    public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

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

    /// <summary>As Unity, the object itself is searched active or not; inactive children only with includeInactive.</summary>
    public T GetComponentInChildren<T>(bool includeInactive)
    {
      var own = destroyed ? default : GetComponent<T>();
      if (own != null) return own;
      foreach (var go in SelfAndDescendants(includeInactive).Skip(1))
      {
        var c = go.GetComponent<T>();
        if (c != null) return c;
      }
      return default;
    }

    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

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

    internal override void DestroyNow()
    {
      if (destroyed) return;
      Runtime.Engine.DestroyGameObject(this);
    }
  }
}
