// Stand-in for UnityEngine.Events' UnityEvent family -- TEMPORARY placeholder of the ui branch, replaced by the engine branch's
// Events/UnityEvent.cs when that lands (delete this file then).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
  [Serializable]
  public abstract class UnityEventBase
  {
    [NonSerialized] private readonly List<Delegate> calls = new List<Delegate>();

    public void RemoveAllListeners() => calls.Clear();

    protected void AddCall(Delegate call) { if (call != null) calls.Add(call); }

    protected void RemoveCall(Delegate call) => calls.RemoveAll(d => d.Method == call.Method && Equals(d.Target, call.Target));

    protected void InvokeAll(object[] args)
    {
      foreach (var d in calls.ToArray()) d.DynamicInvoke(args);
    }
  }

  [Serializable]
  public class UnityEvent : UnityEventBase
  {
    public void AddListener(UnityAction call) => AddCall(call);
    public void RemoveListener(UnityAction call) => RemoveCall(call);
    public void Invoke() => InvokeAll(new object[0]);
  }

  [Serializable]
  public abstract class UnityEvent<T0> : UnityEventBase
  {
    public void AddListener(UnityAction<T0> call) => AddCall(call);
    public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
    public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
  }
}
