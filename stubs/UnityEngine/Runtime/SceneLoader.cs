// Stand-in for Unity's scene loader: runs a scene builder with the objects' wake-up held back, then, as the deserializer would leave
// them, fills every null serialized field of what it made (engine-object types: an object of that type already in the scene, else a
// new child object holding that component, but none in an asset (a ScriptableObject), whose null references stay null; UnityEvents and
// [Serializable] classes: new instances; arrays and lists: empty ones),
// and calls OnAfterDeserialize on the ISerializationCallbackReceivers reached.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Runtime
{
  public static class SceneLoader
  {
    private static readonly Assembly engineAssembly = typeof(Object).Assembly;

    internal static void Build(SceneData scene, Action build)
    {
      var previous = Engine.loadingScene;
      Engine.loadingScene = scene;
      Engine.deferActivation++;
      var before = new HashSet<GameObject>(Engine.AllGameObjectsIncludingAssets());
      try
      {
        try
        {
          build();
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
        var made = Engine.AllGameObjectsIncludingAssets().Where(g => !before.Contains(g)).ToList();
        FillAndDeserialize(made);
      }
      finally
      {
        Engine.deferActivation--;
        Engine.loadingScene = previous;
      }
    }

    /// <summary>Fills the null serialized fields of the components on these objects (and of the objects that filling makes),
    /// then calls OnAfterDeserialize on every receiver reached.</summary>
    public static void FillAndDeserialize(IEnumerable<GameObject> objects)
    {
      var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
      var receivers = new List<ISerializationCallbackReceiver>();
      var queue = new Queue<GameObject>(objects);
      var seen = new HashSet<GameObject>(queue);
      while (queue.Count > 0)
      {
        var go = queue.Dequeue();
        if (go.destroyed) continue;
        foreach (var c in go.components.ToArray())
        {
          if (c.destroyed || c is Transform) continue;
          FillObject(c, c, 0, visited, receivers, made =>
          {
            if (seen.Add(made)) queue.Enqueue(made);
          });
        }
      }
      foreach (var r in receivers)
      {
        try { r.OnAfterDeserialize(); }
        catch (Exception e) { Debug.LogException(e); }
      }
    }

    private static void FillObject(object target, Component context, int depth, HashSet<object> visited, List<ISerializationCallbackReceiver> receivers, Action<GameObject> made)
    {
      if (target == null || depth > 10 || !visited.Add(target)) return;
      if (target is ISerializationCallbackReceiver r) receivers.Add(r);
      foreach (var f in Serialization.SerializedFields(target.GetType()))
      {
        if (f.DeclaringType.Assembly == engineAssembly) continue;
        var value = f.GetValue(target);
        var type = f.FieldType;
        if (value == null)
        {
          value = MakeValue(type, context, made, f.Name);
          if (value == null) continue;
          f.SetValue(target, value);
        }
        Descend(value, type, context, depth, visited, receivers, made);
      }
    }

    private static void Descend(object value, Type type, Component context, int depth, HashSet<object> visited, List<ISerializationCallbackReceiver> receivers, Action<GameObject> made)
    {
      // An asset's null object references stay null, as Unity leaves them: filled with no context.
      if (value is ScriptableObject so) { FillObject(so, null, depth + 1, visited, receivers, made); return; }
      if (value is Object || value is string || type.IsPrimitive || type.IsEnum) return;
      if (value is IList list && (type.IsArray || Serialization.IsList(type)))
      {
        var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        if (!Serialization.IsSerializableClass(element) && !typeof(ScriptableObject).IsAssignableFrom(element)) return;
        for (var i = 0; i < list.Count; i++)
        {
          var item = list[i];
          if (item == null && Serialization.IsSerializableClass(element))
          {
            item = Serialization.CreateInstance(element);
            list[i] = item;
          }
          if (item != null) Descend(item, element, context, depth + 1, visited, receivers, made);
        }
        return;
      }
      if (Serialization.IsSerializableClass(value.GetType())) FillObject(value, context, depth + 1, visited, receivers, made);
    }

    private static object MakeValue(Type type, Component context, Action<GameObject> made, string fieldName)
    {
      if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
      if (Serialization.IsList(type)) return Activator.CreateInstance(type);
      if (typeof(Object).IsAssignableFrom(type)) return context == null ? null : MakeEngineObject(type, context, made, fieldName);
      if (Serialization.IsSerializableClass(type)) return Serialization.CreateInstance(type);
      return null;
    }

    private static object MakeEngineObject(Type type, Component context, Action<GameObject> made, string fieldName)
    {
      var go = context.owner;
      if (typeof(ScriptableObject).IsAssignableFrom(type))
        return type.IsAbstract ? null : ScriptableObject.CreateInstance(type);

      var isTransform = typeof(Transform).IsAssignableFrom(type);
      if (type == typeof(GameObject) || isTransform)
      {
        var child = NewChild(go, fieldName, type == typeof(RectTransform) || go.transform is RectTransform);
        made(child);
        return type == typeof(GameObject) ? (object)child : child.transform;
      }
      if (!typeof(Component).IsAssignableFrom(type)) return null;

      // An object of that type already there: on the object itself, else in its scene (for prefabs: in the prefab).
      var existing = go.GetComponent(type);
      if (existing == null)
      {
        IEnumerable<GameObject> pool = go.sceneData.isAsset
          ? go.transform.root.gameObject.SelfAndDescendants(true)
          : Engine.GameObjectsOf(go.sceneData);
        existing = pool.Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
      }
      if (existing != null) return existing;
      if (type.IsAbstract) return null;
      var holder = NewChild(go, fieldName, go.transform is RectTransform || RequiresRect(type));
      made(holder);
      return holder.AddComponent(type);
    }

    private static bool RequiresRect(Type type) =>
      type.GetCustomAttributes<RequireComponent>(true).Any(r => r.Types.Contains(typeof(RectTransform)));

    /// <summary>A new child object named after the field it fills.</summary>
    private static GameObject NewChild(GameObject parent, string name, bool rect)
    {
      var child = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
      if (child.sceneData != parent.sceneData)
      {
        child.sceneData.roots.Remove(child);
        child.sceneData = parent.sceneData;
      }
      child.transform.SetParent(parent.transform, false);
      return child;
    }
  }
}
