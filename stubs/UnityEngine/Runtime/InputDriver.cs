// Stand-in for the mouse and keyboard: lines of standard input name a component type of an active object and one of its public
// methods with its arguments ("FileMenu.ButtonOpen", "MetadataTab.InputFieldNameValueChanged My song"), which is what a button wired
// to that method calls. "Click <object>" clicks an active object named by its name or a path of names ("Dialog/OK"): a left press,
// release and click sent through the EventSystems as a mouse would send them (what a button wired in code, onClick.AddListener, needs).
// "Type <text>" types the text into the input field that has the focus (clicked before), at its caret.
// "Key <KeyCode> ..." presses the keys together for one frame and releases them the next (Input.GetKeyDown, GetKey, GetKeyUp).
// "Drag <object> <object>" presses the left button on the first object, moves the mouse to the second one's centre over a few frames
// and releases it there, with Input's mouse and the drag events following as the EventSystem's input module sends them.
// An object path's step "Name[n]" is the n-th active object of that name among its siblings ("RowPrototype(Clone)[2]/DeleteButton").
// While a file dialog is open (AwaitLine), the next line is its answer instead (an empty line cancels).
//
// Public entry points (namespace UnityEngine.Runtime):
//   InputDriver.Execute(line)        run one line now (tests)
//   InputDriver.Pump(), Settled      the loop's per-frame step and its "last line done" test (tests that drive lines as the loop does)
//   InputDriver.AwaitLine(callback)  the file dialog stand-in asks for the next line; IsAwaitingLine tells whether one is asked for
//   Engine.Run(reader) feeds lines through StartReading/Pump; Engine.Frame calls NextFrame, which runs a Key or Drag line's next frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine.Runtime
{
  public static class InputDriver
  {
    private static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    private static Action<string> awaiting;
    private static volatile bool inputEnded;
    private static Thread reader;
    private static int framesSinceLine;
    private static long coroutinesBeforeLine;
    private static DateTime lineTime;

    /// <summary>What a Key or Drag line does at the start of each of the frames that follow it, one step a frame.</summary>
    private static readonly Queue<Action> frameSteps = new Queue<Action>();

    /// <summary>Frames a Drag line takes to move the mouse from the first object to the second.</summary>
    private const int DragFrames = 5;

    /// <summary>Frames a line's work is given at least before the next line is taken.</summary>
    public static int MinFramesPerLine { get; set; } = 2;

    /// <summary>Longest real time to wait for a line's coroutines to end before taking the next line.</summary>
    public static double MaxSecondsPerLine { get; set; } = 10;

    /// <summary>True once standard input has ended and every line was taken.</summary>
    public static bool InputEnded => inputEnded && lines.IsEmpty;

    /// <summary>True while a file dialog waits for its answer line.</summary>
    public static bool IsAwaitingLine => awaiting != null;

    /// <summary>The file dialog stand-in calls this: the next input line goes to the callback instead of to a component.</summary>
    public static void AwaitLine(Action<string> callback) => awaiting = callback;

    /// <summary>Work of other stand-ins that a line may have started (e.g. web requests under way), which the next line waits for.</summary>
    private static readonly List<Func<bool>> pendingWork = new List<Func<bool>>();

    /// <summary>Registers a check that tells whether a stand-in still has work under way (true: the next line waits).</summary>
    public static void AddPendingWork(Func<bool> pending)
    {
      lock (pendingWork) pendingWork.Add(pending);
    }

    /// <summary>True when the last line's work is done: its coroutines ended (those asleep for longer than a line may take are
    /// background timers and don't count) and no stand-in has work under way, or the time ran out, or a dialog waits for a line.
    /// The program's start counts as a line.</summary>
    public static bool Settled
    {
      get
      {
        if (awaiting != null) return true;
        if (framesSinceLine < MinFramesPerLine || frameSteps.Count > 0) return false;
        if ((DateTime.UtcNow - lineTime).TotalSeconds > MaxSecondsPerLine) return true;
        lock (pendingWork) if (pendingWork.Any(p => p())) return false;
        return !Coroutines.Running.Any(c => c.Serial > coroutinesBeforeLine && !c.SleepsLongerThan((float)MaxSecondsPerLine));
      }
    }

    internal static void StartReading(TextReader input)
    {
      inputEnded = false;
      reader = new Thread(() =>
      {
        try
        {
          string line;
          while ((line = input.ReadLine()) != null) lines.Enqueue(line);
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
        inputEnded = true;
      }) { IsBackground = true, Name = "stdin" };
      reader.Start();
      framesSinceLine = 0;
      lineTime = DateTime.UtcNow;
      coroutinesBeforeLine = Coroutines.StartedCount;
    }

    /// <summary>Called once per frame by Engine.Run (and by tests that drive lines the same way): takes the next line when the previous one
    /// has settled. True if a line was taken.</summary>
    public static bool Pump()
    {
      framesSinceLine++;
      if (!Settled) return false;
      if (!lines.TryDequeue(out var line)) return false;
      Execute(line);
      return true;
    }

    /// <summary>Called by Engine.Frame as a frame begins: Input's keys that went down or came up are only held or idle now, and the next
    /// step of a Key or Drag line runs (as Unity reads the devices before the frame's Update).</summary>
    internal static void NextFrame()
    {
      Input.BeginFrame();
      if (frameSteps.Count == 0) return;
      try
      {
        frameSteps.Dequeue()();
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }

    /// <summary>Runs one input line: the answer of a waiting dialog, or a call of a public method of an active component.</summary>
    public static void Execute(string line)
    {
      framesSinceLine = 0;
      lineTime = DateTime.UtcNow;
      coroutinesBeforeLine = Coroutines.StartedCount;
      line = line ?? "";
      if (awaiting != null)
      {
        var callback = awaiting;
        awaiting = null;
        callback(line.Trim());
        return;
      }
      line = line.Trim();
      if (line.Length == 0) return;
      try
      {
        Call(line);
      }
      catch (TargetInvocationException e)
      {
        Debug.LogException(e.InnerException ?? e);
      }
      catch (Exception e)
      {
        Debug.LogError("Input: " + e.Message);
      }
    }

    /// <summary>The lines that stand for the mouse and keyboard, by their first word; any other line calls a component's method.</summary>
    private static readonly Dictionary<string, Action<string>> deviceLines = new Dictionary<string, Action<string>>
    {
      ["Click"] = Click, ["Type"] = Type, ["Key"] = Key, ["Drag"] = Drag,
    };

    private static void Call(string line)
    {
      var space = line.IndexOf(' ');
      var head = space < 0 ? line : line.Substring(0, space);
      var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
      if (deviceLines.TryGetValue(head, out var device))
      {
        device(rest);
        return;
      }
      var dot = head.LastIndexOf('.');
      if (dot <= 0) throw new ArgumentException("expected TypeName.Method, got '" + head + "'");
      var typeName = head.Substring(0, dot);
      var methodName = head.Substring(dot + 1);

      var target = FindTarget(typeName);
      if (target == null) throw new ArgumentException("no active component " + typeName);

      var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == methodName).ToList();
      if (methods.Count == 0) throw new ArgumentException(typeName + " has no public method " + methodName);

      foreach (var method in methods.OrderByDescending(m => m.GetParameters().Length))
      {
        var parameters = method.GetParameters();
        if (!TryConvert(rest, parameters, out var args)) continue;
        var result = method.Invoke(target, args);
        if (result is IEnumerator routine) target.StartCoroutine(routine);
        return;
      }
      throw new ArgumentException("arguments '" + rest + "' do not fit " + typeName + "." + methodName);
    }

    /// <summary>A left click at the object's centre: the press (Press) and, in the same frame, the release (Release), which clicks
    /// when the pressed object is the click handler.</summary>
    private static void Click(string path)
    {
      var target = FindObjectByPath(path);
      if (target == null) throw new ArgumentException("no active object " + path);
      var data = new EventSystems.PointerEventData(EventSystems.EventSystem.current) { button = EventSystems.PointerEventData.InputButton.Left };
      Press(target, Centre(target), data);
      var pressed = data.pointerPress;
      Release(target, data);
      if (pressed == null) throw new ArgumentException(path + " takes no clicks");
    }

    /// <summary>Keys typed into the input field that has the focus (a Click on it gives it).</summary>
    private static void Type(string keys)
    {
      var selected = EventSystems.EventSystem.current?.currentSelectedGameObject;
      var field = selected == null ? null : selected.GetComponent<UI.InputField>();
      if (field == null || !field.isFocused) throw new ArgumentException("no input field has the focus");
      field.TypeKeys(keys);
    }

    /// <summary>The keys pressed together ("LeftShift Tab"): down for the next frame, held through it, up the frame after.</summary>
    private static void Key(string names)
    {
      var keys = names.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(name =>
        Enum.TryParse<KeyCode>(name, true, out var key) ? key : throw new ArgumentException("no key " + name)).ToList();
      if (keys.Count == 0) throw new ArgumentException("Key needs a key name");
      frameSteps.Enqueue(() => keys.ForEach(Input.Press));
      frameSteps.Enqueue(() => keys.ForEach(Input.Release));
    }

    /// <summary>"Drag A B": the left button goes down on A's centre, the mouse moves to B's centre over DragFrames frames and the button
    /// comes up there, one step a frame. The events go as the input module sends them: pointer down and initializePotentialDrag on the
    /// press; beginDrag once the mouse has moved past the drag threshold, then drag each frame it moves (a pressed object that is not
    /// the dragged one gets its pointer up then); on release pointer up, drop on B, endDrag.</summary>
    private static void Drag(string paths)
    {
      // Object names hold spaces, so the line is split at the first space that leaves two objects.
      GameObject from = null, to = null;
      for (var space = paths.IndexOf(' '); space > 0 && to == null; space = paths.IndexOf(' ', space + 1))
      {
        from = FindObjectByPath(paths.Substring(0, space));
        to = from == null ? null : FindObjectByPath(paths.Substring(space + 1).Trim());
      }
      if (to == null) throw new ArgumentException("Drag needs two active objects, got '" + paths + "'");
      var es = EventSystems.EventSystem.current;
      var start = Centre(from);
      var end = Centre(to);
      var data = new EventSystems.PointerEventData(es) { button = EventSystems.PointerEventData.InputButton.Left };
      frameSteps.Enqueue(() => Press(from, start, data));
      for (var frame = 1; frame <= DragFrames; frame++)
      {
        var point = Vector2.Lerp(start, end, frame / (float)DragFrames);
        frameSteps.Enqueue(() => Move(point, data, es == null ? 10 : es.pixelDragThreshold));
      }
      frameSteps.Enqueue(() => Release(to, data));
    }

    /// <summary>The object's centre on the screen (a world point is a screen pixel on the overlay canvases here).</summary>
    private static Vector2 Centre(GameObject go) => go.transform is RectTransform rt ? (Vector2)rt.TransformPoint(rt.rect.center) : Vector2.zero;

    private static void Press(GameObject target, Vector2 point, EventSystems.PointerEventData data)
    {
      Input.mousePosition = point;
      Input.Press(KeyCode.Mouse0);
      data.position = point;
      data.pressPosition = point;
      data.delta = Vector2.zero;
      data.eligibleForClick = true;
      data.clickCount = 1;
      var es = EventSystems.EventSystem.current;
      if (es != null && EventSystems.ExecuteEvents.GetEventHandler<EventSystems.ISelectHandler>(target) != es.currentSelectedGameObject)
        es.SetSelectedGameObject(null, data);
      data.pointerPress = EventSystems.ExecuteEvents.ExecuteHierarchy(target, data, EventSystems.ExecuteEvents.pointerDownHandler)
        ?? EventSystems.ExecuteEvents.GetEventHandler<EventSystems.IPointerClickHandler>(target);
      data.rawPointerPress = target;
      data.pointerDrag = EventSystems.ExecuteEvents.GetEventHandler<EventSystems.IDragHandler>(target);
      if (data.pointerDrag != null) EventSystems.ExecuteEvents.Execute(data.pointerDrag, data, EventSystems.ExecuteEvents.initializePotentialDrag);
    }

    private static void Move(Vector2 point, EventSystems.PointerEventData data, int dragThreshold)
    {
      Input.mousePosition = point;
      data.delta = point - data.position;
      data.position = point;
      if (data.pointerDrag == null) return;
      if (!data.dragging && (point - data.pressPosition).sqrMagnitude >= dragThreshold * dragThreshold)
      {
        EventSystems.ExecuteEvents.Execute(data.pointerDrag, data, EventSystems.ExecuteEvents.beginDragHandler);
        data.dragging = true;
      }
      if (!data.dragging) return;
      if (data.pointerPress != data.pointerDrag)
      {
        EventSystems.ExecuteEvents.Execute(data.pointerPress, data, EventSystems.ExecuteEvents.pointerUpHandler);
        data.eligibleForClick = false;
        data.pointerPress = null;
        data.rawPointerPress = null;
      }
      EventSystems.ExecuteEvents.Execute(data.pointerDrag, data, EventSystems.ExecuteEvents.dragHandler);
    }

    private static void Release(GameObject over, EventSystems.PointerEventData data)
    {
      Input.Release(KeyCode.Mouse0);
      EventSystems.ExecuteEvents.Execute(data.pointerPress, data, EventSystems.ExecuteEvents.pointerUpHandler);
      var clickHandler = EventSystems.ExecuteEvents.GetEventHandler<EventSystems.IPointerClickHandler>(over);
      if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
        EventSystems.ExecuteEvents.Execute(data.pointerPress, data, EventSystems.ExecuteEvents.pointerClickHandler);
      else if (data.pointerDrag != null && data.dragging)
        EventSystems.ExecuteEvents.ExecuteHierarchy(over, data, EventSystems.ExecuteEvents.dropHandler);
      data.eligibleForClick = false;
      data.pointerPress = null;
      data.rawPointerPress = null;
      if (data.pointerDrag != null && data.dragging) EventSystems.ExecuteEvents.Execute(data.pointerDrag, data, EventSystems.ExecuteEvents.endDragHandler);
      data.pointerDrag = null;
      data.dragging = false;
    }

    /// <summary>The first active object whose name, and its parents' names, end the path ("Name" or "Parent/Name"); a step "Name[n]" is
    /// the n-th active object of that name among its siblings.</summary>
    private static GameObject FindObjectByPath(string path)
    {
      var steps = path.Split('/').Select(step =>
      {
        var m = System.Text.RegularExpressions.Regex.Match(step, @"^(.*)\[(\d+)\]$");
        return m.Success ? (name: m.Groups[1].Value, nth: int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)) : (name: step, nth: 0);
      }).ToArray();
      foreach (var go in Engine.AllGameObjects())
      {
        if (!go.activeInHierarchy) continue;
        var t = go.transform;
        var i = steps.Length - 1;
        for (; i >= 0 && t != null; i--, t = t.parent)
          if (t.gameObject.name != steps[i].name || steps[i].nth > 0 && NthOfName(t) != steps[i].nth) break;
        if (i < 0) return go;
      }
      return null;
    }

    /// <summary>The place (1-based) of the object among its active siblings of the same name (the active root objects for a root).</summary>
    private static int NthOfName(Transform t)
    {
      var siblings = t.parent != null ? t.parent.Cast<Transform>() : Engine.AllGameObjects().Where(g => g.transform.parent == null).Select(g => g.transform);
      return siblings.Where(s => s.gameObject.activeInHierarchy && s.gameObject.name == t.gameObject.name).ToList().IndexOf(t) + 1;
    }

    private static MonoBehaviour FindTarget(string typeName)
    {
      foreach (var go in Engine.AllGameObjects())
      {
        if (!go.activeInHierarchy) continue;
        foreach (var c in go.components)
        {
          if (!(c is MonoBehaviour mb) || c.destroyed) continue;
          for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            if (t.Name == typeName || t.FullName == typeName) return mb;
        }
      }
      return null;
    }

    /// <summary>Splits the argument text into as many parts as there are parameters (the last one takes the rest of the line) and converts each.</summary>
    private static bool TryConvert(string rest, ParameterInfo[] parameters, out object[] args)
    {
      args = new object[parameters.Length];
      if (parameters.Length == 0) return rest.Length == 0;
      var parts = rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ' }, parameters.Length, StringSplitOptions.RemoveEmptyEntries);
      if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string)) parts = new[] { rest };
      if (parts.Length != parameters.Length) return false;
      for (var i = 0; i < parameters.Length; i++)
      {
        if (!TryConvertOne(parts[i], parameters[i].ParameterType, out args[i])) return false;
      }
      return true;
    }

    private static bool TryConvertOne(string text, Type type, out object value)
    {
      value = null;
      var inv = CultureInfo.InvariantCulture;
      if (type == typeof(string)) { value = text; return true; }
      if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, inv, out var i)) { value = i; return true; }
      if (type == typeof(long) && long.TryParse(text, NumberStyles.Integer, inv, out var l)) { value = l; return true; }
      if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, inv, out var f)) { value = f; return true; }
      if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, inv, out var d)) { value = d; return true; }
      if (type == typeof(bool) && bool.TryParse(text, out var b)) { value = b; return true; }
      if (type.IsEnum)
      {
        try { value = Enum.Parse(type, text, true); return true; }
        catch (ArgumentException) { return false; }
      }
      return false;
    }

    internal static void Reset()
    {
      while (lines.TryDequeue(out _)) { }
      awaiting = null;
      inputEnded = false;
      framesSinceLine = 0;
      frameSteps.Clear();
      Input.Reset();
    }
  }
}
