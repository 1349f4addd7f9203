// Stand-in for UnityEngine.Object: names, instance ids, Unity's "destroyed object equals null" comparison, Destroy and Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

  public class Object
  {
    private static int nextInstanceId = 1;

    [NonSerialized] private int instanceId;
    [NonSerialized] private string objectName = "";
    [NonSerialized] internal bool destroyed;
    [NonSerialized] internal bool destroyPending;

    public Object()
    {
      lock (typeof(Object)) instanceId = nextInstanceId++;
    }

    public string name
    {
      get { ThrowIfDestroyed(); return NameCore; }
      set { ThrowIfDestroyed(); NameCore = value ?? ""; }
    }

    /// <summary>A component's name is its GameObject's name.</summary>
    internal virtual string NameCore { get => objectName; set => objectName = value; }

    internal void ThrowIfDestroyed()
    {
      if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
    }

    public override string ToString() => destroyed ? "null" : NameCore + " (" + GetType().FullName + ")";
    public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
    public override int GetHashCode() => instanceId;

    private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

    public static bool operator ==(Object x, Object y)
    {
      var xNull = IsNull(x);
      var yNull = IsNull(y);
      if (xNull || yNull) return xNull && yNull;
      return ReferenceEquals(x, y);
    }

    public static bool operator !=(Object x, Object y) => !(x == y);

    public static implicit operator bool(Object exists) => !IsNull(exists);

    // ---- destruction ----

    /// <summary>Destroys the object at the end of the current frame (GameObjects with their children and components).</summary>
    public static void Destroy(Object obj) => Destroy(obj, 0f);

    public static void Destroy(Object obj, float t)
    {
      if (IsNull(obj)) return;
      Runtime.Engine.ScheduleDestroy(obj, t);
    }

    public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

    /// <summary>
    /// allowDestroyingAssets is ignored here, so any object is destroyed at once. Unity refuses to
    /// destroy an asset unless it is true.
    /// </summary>
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
    {
      if (IsNull(obj)) return;
      obj.DestroyNow();
    }

    /// <summary>
    /// If given a child GameObject or a component on one, this stub keeps that object's whole root
    /// hierarchy. Unity only accepts root GameObjects and warns for others.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
      GameObject go = target as GameObject ?? (target as Component)?.gameObject;
      if (go == null) return;
      Runtime.Engine.MoveToDontDestroy(go.transform.root.gameObject);
    }

    /// <summary>A field-by-field copy with its own instance id (Instantiate of engine assets).</summary>
    internal Object ShallowCopy()
    {
      var copy = (Object)MemberwiseClone();
      lock (typeof(Object)) copy.instanceId = nextInstanceId++;
      copy.destroyed = false;
      copy.destroyPending = false;
      return copy;
    }

    /// <summary>Does the real destruction; overridden by GameObject and Component.</summary>
    internal virtual void DestroyNow()
    {
      destroyed = true;
    }

    // ---- finding ----

    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

    public static Object FindObjectOfType(Type type) => Runtime.Engine.FindObjects(type, false).FirstOrDefault();

    public static T[] FindObjectsOfType<T>() where T : Object => Runtime.Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();

    // ---- instantiation ----

    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);

    public static Object Instantiate(Object original) => Runtime.Cloner.Instantiate(original, null, false, null, null);

    public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Runtime.Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
  }

  public class UnityException : Exception
  {
    public UnityException() { }
    public UnityException(string message) : base(message) { }
  }

  public class MissingReferenceException : Exception
  {
    public MissingReferenceException() { }
    public MissingReferenceException(string message) : base(message) { }
  }
}
