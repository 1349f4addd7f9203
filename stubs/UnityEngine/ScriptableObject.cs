// Stand-in for UnityEngine.ScriptableObject (data assets made in code) and ISerializationCallbackReceiver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class ScriptableObject : Object
  {
    /// <summary>Instances alive, for FindObjectOfType.</summary>
    internal static readonly List<ScriptableObject> live = new List<ScriptableObject>();

    public ScriptableObject()
    {
      lock (live) live.Add(this);
    }

    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

    /// <summary>Makes the object and sends Awake and OnEnable, as Unity does.</summary>
    public static ScriptableObject CreateInstance(Type type)
    {
      if (type == null || type.IsAbstract) return null;
      var so = (ScriptableObject)Activator.CreateInstance(type, true);
      so.name = "";
      Runtime.Engine.SendMessageTo(so, "Awake");
      Runtime.Engine.SendMessageTo(so, "OnEnable");
      return so;
    }

    internal override void DestroyNow()
    {
      if (destroyed) return;
      Runtime.Engine.SendMessageTo(this, "OnDisable");
      Runtime.Engine.SendMessageTo(this, "OnDestroy");
      lock (live) live.Remove(this);
      base.DestroyNow();
    }
  }

  public interface ISerializationCallbackReceiver
  {
    void OnBeforeSerialize();
    void OnAfterDeserialize();
  }
}
