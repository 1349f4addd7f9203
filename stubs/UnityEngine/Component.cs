// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: components live on a GameObject; the runtime (Runtime/Engine.cs) sends their messages.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Component : Object
  {
    [NonSerialized] internal GameObject owner;

    // Runtime bookkeeping (see Runtime/Engine.cs).
    [NonSerialized] internal bool awoken;
    [NonSerialized] internal bool enableSent;
    [NonSerialized] internal bool started;

    public GameObject gameObject { get { ThrowIfDestroyed(); return owner; } }

    public Transform transform => gameObject.transform;

    internal override string NameCore { get => owner != null ? owner.NameCore : ""; set { if (owner != null) owner.NameCore = value; } }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();

    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);

    internal override void DestroyNow()
    {
      if (destroyed) return;
      // Here destroying a Transform destroys its whole GameObject, whereas Unity refuses to
      // destroy a Transform component and logs an error instead.
      if (owner != null && !owner.destroyed && this is Transform)
      {
        // A Transform goes only with its GameObject.
        owner.DestroyNow();
        return;
      }
      Runtime.Engine.SendDestroyMessages(this);
      owner?.RemoveComponent(this);
      base.DestroyNow();
    }

    public override string ToString() => destroyed ? "null" : (owner != null ? owner.name : "") + " (" + GetType().FullName + ")";
  }

  public class Behaviour : Component
  {
    [SerializeField] private bool m_Enabled = true;

    public bool enabled
    {
      get => m_Enabled;
      set
      {
        if (m_Enabled == value) return;
        m_Enabled = value;
        if (owner != null) Runtime.Engine.RefreshComponent(this);
      }
    }

    public bool isActiveAndEnabled => owner != null && !destroyed && m_Enabled && owner.activeInHierarchy && enableSent;
  }

  public class MonoBehaviour : Behaviour
  {
    [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

    /// <summary>Runs the routine at once up to its first yield, then each frame as its yields say (Runtime/Coroutines.cs).</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
      if (routine == null) throw new NullReferenceException("routine is null");
      if (owner == null || !owner.activeInHierarchy)
      {
        Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner != null ? owner.name : "") + "' is inactive!");
        return null;
      }
      return Runtime.Coroutines.Start(this, routine);
    }

    public void StopAllCoroutines()
    {
      foreach (var c in coroutines.ToArray()) c.Stop();
    }
  }
}
