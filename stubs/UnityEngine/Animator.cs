// Stand-in for UnityEngine.Animator, RuntimeAnimatorController, AnimationClip and AnimationEvent: Play and CrossFade record the state
// played; when the controller has a clip of that name, the state's time runs each frame and the clip's events call their methods on
// the object's scripts, as Unity's animation events do (a scene builder gives the clips, lengths and events the controller asset holds).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public sealed class AnimationEvent
  {
    public float time { get; set; }
    public string functionName { get; set; } = "";
  }

  public sealed class AnimationClip : Object
  {
    private readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

    /// <summary>Seconds the clip lasts (the stand-in's clips have no curves to take it from).</summary>
    public float length { get; set; } = 1f;

    public AnimationEvent[] events
    {
      get => eventList.ToArray();
      set { eventList.Clear(); if (value != null) eventList.AddRange(value); }
    }

    public void AddEvent(AnimationEvent evt)
    {
      if (evt != null) eventList.Add(evt);
    }
  }

  /// <summary>The states an Animator can play, one clip each, found by the clip's name.</summary>
  public class RuntimeAnimatorController : Object
  {
    private readonly AnimationClip[] clips;

    public RuntimeAnimatorController(params AnimationClip[] clips)
    {
      this.clips = clips ?? new AnimationClip[0];
    }

    internal AnimationClip Find(string stateName) => clips.FirstOrDefault(c => c != null && c.name == stateName);
  }

  public class Animator : Behaviour
  {
    private static readonly HashSet<Animator> playing = new HashSet<Animator>();

    [SerializeField] private RuntimeAnimatorController m_Controller;

    [NonSerialized] private string stateName;
    [NonSerialized] private AnimationClip clip;
    [NonSerialized] private float stateTime;
    [NonSerialized] private bool fresh;

    static Animator()
    {
      Runtime.Engine.AfterLateUpdate += UpdateAll;
      Runtime.Engine.WorldReset += () => playing.Clear();
    }

    public RuntimeAnimatorController runtimeAnimatorController
    {
      get => m_Controller;
      set
      {
        if (m_Controller == value) return;
        m_Controller = value;
        stateName = null;
        clip = null;
      }
    }

    /// <summary>Starts the state from its beginning.</summary>
    public void Play(string stateName) => Enter(stateName);

    /// <summary>Moves to the state; the blend time changes nothing the stand-in shows, so the state starts as with Play.</summary>
    public void CrossFade(string stateName, float normalizedTransitionDuration) => Enter(stateName);

    private void Enter(string name)
    {
      stateName = name;
      clip = m_Controller != null ? m_Controller.Find(name) : null;
      stateTime = 0f;
      fresh = true;
      if (clip != null) lock (playing) playing.Add(this);
    }

    private static void UpdateAll()
    {
      Animator[] list;
      lock (playing) list = playing.ToArray();
      foreach (var a in list)
      {
        if (a.destroyed || a.clip == null)
        {
          lock (playing) playing.Remove(a);
          continue;
        }
        if (a.isActiveAndEnabled) a.Advance(Time.deltaTime);
      }
    }

    /// <summary>Runs the state's time on (up to the clip's end) and fires the clip events passed (those at 0 on the first step).</summary>
    private void Advance(float dt)
    {
      var current = clip;
      var from = stateTime;
      var to = Math.Min(stateTime + dt, current.length);
      var first = fresh;
      fresh = false;
      stateTime = to;
      foreach (var e in current.events.OrderBy(e => e.time))
      {
        var t = e.time;
        if (!((first ? t >= from : t > from) && t <= to)) continue;
        Fire(e);
        if (clip != current || destroyed || !isActiveAndEnabled) return;
      }
      if (stateTime >= current.length) lock (playing) playing.Remove(this);
    }

    /// <summary>Calls the event's method (no parameters) on every script of the object that has one.</summary>
    private void Fire(AnimationEvent e)
    {
      var received = false;
      foreach (var c in gameObject.GetComponents<MonoBehaviour>())
      {
        if (c.destroyed) continue;
        var method = Runtime.Engine.FindMessage(c.GetType(), e.functionName);
        if (method == null) continue;
        received = true;
        Runtime.Engine.Call(c, method, new object[0]);
      }
      if (!received) Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + clip?.name + "' has no receiver!");
    }
  }

  [Serializable]
  public struct Keyframe
  {
    [SerializeField] private float m_Time;
    [SerializeField] private float m_Value;
    [SerializeField] private float m_InTangent;
    [SerializeField] private float m_OutTangent;

    public Keyframe(float time, float value, float inTangent, float outTangent)
    {
      m_Time = time;
      m_Value = value;
      m_InTangent = inTangent;
      m_OutTangent = outTangent;
    }

    public float time { get => m_Time; set => m_Time = value; }
    public float value { get => m_Value; set => m_Value = value; }
    public float inTangent { get => m_InTangent; set => m_InTangent = value; }
    public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
  }

  /// <summary>A curve through keys (time, value, tangents): cubic Hermite between keys, held at the end values outside them.</summary>
  [Serializable]
  public class AnimationCurve
  {
    [SerializeField] private Keyframe[] m_Keys;

    public AnimationCurve() : this(new Keyframe[0]) { }

    public AnimationCurve(params Keyframe[] keys)
    {
      m_Keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
    }

    public float Evaluate(float time)
    {
      var keys = m_Keys;
      if (keys.Length == 0) return 0f;
      if (time <= keys[0].time) return keys[0].value;
      if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
      var i = 0;
      while (time > keys[i + 1].time) i++;
      var k0 = keys[i];
      var k1 = keys[i + 1];
      var dt = k1.time - k0.time;
      if (dt <= 0f) return k1.value;
      if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
      var s = (time - k0.time) / dt;
      var s2 = s * s;
      var s3 = s2 * s;
      var h00 = 2f * s3 - 3f * s2 + 1f;
      var h10 = s3 - 2f * s2 + s;
      var h01 = -2f * s3 + 3f * s2;
      var h11 = s3 - s2;
      return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
    }
  }
}
