// Stand-in for Unity's coroutine scheduler: runs IEnumerator routines of MonoBehaviours frame by frame as their yields say
// (null, WaitForSeconds, WaitForEndOfFrame, WaitUntil and other
// CustomYieldInstructions, AsyncOperation, Coroutine, nested IEnumerator).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Runtime
{
  public static class Coroutines
  {
    private static readonly List<Coroutine> running = new List<Coroutine>();

    /// <summary>True while any coroutine is alive.</summary>
    public static bool AnyRunning { get { lock (running) return running.Count > 0; } }

    /// <summary>Counts every coroutine ever started (the input driver uses it to see which ones a line started).</summary>
    internal static long StartedCount;

    internal static IEnumerable<Coroutine> Running { get { lock (running) return running.ToArray(); } }

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
      var c = new Coroutine(owner, routine) { Serial = ++StartedCount };
      lock (running) running.Add(c);
      owner.coroutines.Add(c);
      c.Step();
      return c;
    }

    internal static void Remove(Coroutine c)
    {
      lock (running) running.Remove(c);
      c.Owner?.coroutines.Remove(c);
    }

    internal static void StopAll(MonoBehaviour owner)
    {
      foreach (var c in owner.coroutines.ToArray()) c.Stop();
    }

    internal static void RunFrame()
    {
      foreach (var c in Running)
        if (!c.Done && !c.WaitsForEndOfFrame && c.CanResume()) c.Step();
    }

    internal static void RunEndOfFrame()
    {
      foreach (var c in Running)
        if (!c.Done && c.WaitsForEndOfFrame) { c.WaitsForEndOfFrame = false; c.Step(); }
    }

    internal static void Reset()
    {
      lock (running) running.Clear();
    }
  }
}

namespace UnityEngine
{
  public class YieldInstruction { }

  /// <summary>A running coroutine; yield it to wait until it finishes.</summary>
  public sealed class Coroutine : YieldInstruction
  {
    internal readonly MonoBehaviour Owner;
    internal readonly IEnumerator Routine;
    internal long Serial;
    private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    private object waitingFor;
    private int resumeFrame;
    private float resumeTime;
    internal bool WaitsForEndOfFrame;
    internal bool Done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
      Owner = owner;
      Routine = routine;
      stack.Push(routine);
    }

    internal void Stop()
    {
      if (Done) return;
      Done = true;
      Runtime.Coroutines.Remove(this);
    }

    internal bool CanResume()
    {
      switch (waitingFor)
      {
        case WaitForSeconds w: return Time.time >= resumeTime;
        case CustomYieldInstruction y: return !y.keepWaiting;
        case AsyncOperation op: return op.isDone;
        case Coroutine other: return other.Done;
        default: return Time.frameCount >= resumeFrame;
      }
    }

    /// <summary>True while it waits for a WaitForSeconds that ends more than that many seconds from now.</summary>
    internal bool SleepsLongerThan(float seconds) => waitingFor is WaitForSeconds && resumeTime - Time.time > seconds;

    /// <summary>Runs the routine on to its next yield and records what it waits for.</summary>
    internal void Step()
    {
      while (!Done)
      {
        if (Owner == null || Owner.destroyed || !Runtime.Engine.IsLive(Owner.owner)) { Stop(); return; }
        var top = stack.Peek();
        bool more;
        try
        {
          more = top.MoveNext();
        }
        catch (Exception e)
        {
          Debug.LogException(e);
          Stop();
          return;
        }
        if (Done) return;
        if (!more)
        {
          stack.Pop();
          if (stack.Count == 0) { Stop(); return; }
          continue;
        }
        var current = top.Current;
        waitingFor = current;
        switch (current)
        {
          case WaitForSeconds w: resumeTime = Time.time + w.seconds; return;
          case WaitForEndOfFrame _: WaitsForEndOfFrame = true; return;
          case CustomYieldInstruction y: if (y.keepWaiting) return; continue;
          case AsyncOperation op: if (op.isDone) { resumeFrame = Time.frameCount + 1; waitingFor = null; } return;
          case Coroutine other: if (other.Done) continue; return;
          case IEnumerator nested: stack.Push(nested); waitingFor = null; continue;
          default: resumeFrame = Time.frameCount + 1; return;
        }
      }
    }
  }

  public sealed class WaitForSeconds : YieldInstruction
  {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public sealed class WaitForEndOfFrame : YieldInstruction { }

  public abstract class CustomYieldInstruction : IEnumerator
  {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
  }

  public sealed class WaitUntil : CustomYieldInstruction
  {
    private readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => !predicate();
  }

  /// <summary>An operation that finishes in a later frame; isDone turns true when it has.
  /// Stand-ins that make one (scene loads, asset loads, authorization) call Finish.</summary>
  public class AsyncOperation : YieldInstruction
  {
    private bool done;

    public bool isDone => done;

    /// <summary>When false, a scene load waits and does not finish until it is set true again.</summary>
    public bool allowSceneActivation { get; set; } = true;

    /// <summary>Marks the operation finished.</summary>
    public void Finish()
    {
      if (done) return;
      done = true;
    }
  }
}
