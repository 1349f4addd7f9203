// Stand-in for UnityEngine.Events' UnityEvent family: listeners added in code (runtime, not copied by Instantiate, as in Unity)
// and listeners set up by a scene builder in the Inspector's place (persistent: a target object and a method name, copied by
// Instantiate with the target pointing at the copy). Invoke calls the persistent listeners, then the runtime ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
  public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

  public enum PersistentListenerMode { EventDefined = 0, Void = 1, Object = 2, Int = 3, Float = 4, String = 5, Bool = 6 }

  /// <summary>A listener set up as the Inspector would: a method of a target object, with the event's arguments or a fixed one.</summary>
  [Serializable]
  public class PersistentCall
  {
    public Object target;
    public string methodName;
    public PersistentListenerMode mode;
    public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
    public Object objectArgument;
    public int intArgument;
    public float floatArgument;
    public string stringArgument;
    public bool boolArgument;
  }

  [Serializable]
  public abstract class UnityEventBase
  {
    [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

    [NonSerialized] private readonly List<Delegate> runtimeCalls = new List<Delegate>();

    /// <summary>Removes the listeners added in code (persistent ones stay, as in Unity).</summary>
    public void RemoveAllListeners()
    {
      lock (runtimeCalls) runtimeCalls.Clear();
    }

    /// <summary>The stand-in's way for a scene builder to wire what the Inspector wires: calls target.methodName with the event's arguments.</summary>
    public void AddPersistentListener(Object target, string methodName) =>
      m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.EventDefined });

    /// <summary>Same, with a fixed argument (int, float, string, bool or engine object) instead of the event's arguments.</summary>
    public void AddPersistentListener(Object target, string methodName, object argument)
    {
      var call = new PersistentCall { target = target, methodName = methodName };
      switch (argument)
      {
        case null: call.mode = PersistentListenerMode.Void; break;
        case int i: call.mode = PersistentListenerMode.Int; call.intArgument = i; break;
        case float f: call.mode = PersistentListenerMode.Float; call.floatArgument = f; break;
        case string s: call.mode = PersistentListenerMode.String; call.stringArgument = s; break;
        case bool b: call.mode = PersistentListenerMode.Bool; call.boolArgument = b; break;
        case Object o: call.mode = PersistentListenerMode.Object; call.objectArgument = o; break;
        default: throw new ArgumentException("unsupported persistent argument " + argument.GetType());
      }
      m_PersistentCalls.Add(call);
    }

    protected void AddCall(Delegate call)
    {
      if (call == null) return;
      lock (runtimeCalls) runtimeCalls.Add(call);
    }

    protected void RemoveCall(Delegate call)
    {
      if (call == null) return;
      lock (runtimeCalls)
      {
        // Unity removes every registration of the same target and method.
        runtimeCalls.RemoveAll(d => d.Method == call.Method && Equals(d.Target, call.Target));
      }
    }

    /// <summary>Calls every listener with these arguments: persistent ones first, then those added in code (as they were when Invoke began).</summary>
    protected void InvokeAll(object[] args)
    {
      foreach (var call in m_PersistentCalls.ToArray())
      {
        if (call.callState == UnityEventCallState.Off || call.target == null || string.IsNullOrEmpty(call.methodName)) continue;
        InvokePersistent(call, args);
      }
      Delegate[] snapshot;
      lock (runtimeCalls) snapshot = runtimeCalls.ToArray();
      foreach (var d in snapshot)
      {
        try
        {
          d.DynamicInvoke(args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
          System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
      }
    }

    private static void InvokePersistent(PersistentCall call, object[] args)
    {
      object[] callArgs;
      switch (call.mode)
      {
        case PersistentListenerMode.Void: callArgs = new object[0]; break;
        case PersistentListenerMode.Int: callArgs = new object[] { call.intArgument }; break;
        case PersistentListenerMode.Float: callArgs = new object[] { call.floatArgument }; break;
        case PersistentListenerMode.String: callArgs = new object[] { call.stringArgument }; break;
        case PersistentListenerMode.Bool: callArgs = new object[] { call.boolArgument }; break;
        case PersistentListenerMode.Object: callArgs = new object[] { call.objectArgument }; break;
        default: callArgs = args; break;
      }
      var types = callArgs.Select(a => a?.GetType() ?? typeof(object)).ToArray();
      var method = call.target.GetType()
        .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .FirstOrDefault(m => m.Name == call.methodName && Fits(m.GetParameters(), callArgs));
      if (method == null)
      {
        Debug.LogError("Invalid persistent listener: " + call.target.GetType().Name + "." + call.methodName);
        return;
      }
      try
      {
        method.Invoke(call.target, callArgs);
      }
      catch (TargetInvocationException e) when (e.InnerException != null)
      {
        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
      }
    }

    private static bool Fits(ParameterInfo[] parameters, object[] args)
    {
      if (parameters.Length != args.Length) return false;
      for (var i = 0; i < args.Length; i++)
      {
        var t = parameters[i].ParameterType;
        if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) return false;
      }
      return true;
    }

    public override string ToString() => base.ToString() + " " + GetType().FullName;
  }

  [Serializable]
  public class UnityEvent : UnityEventBase
  {
    public void AddListener(UnityAction call) => AddCall(call);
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
