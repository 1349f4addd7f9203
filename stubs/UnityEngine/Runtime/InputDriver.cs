// Stand-in for the mouse and keyboard: lines of standard input name a component type of an active object and one of its public
// methods with its arguments ("FileMenu.ButtonOpen", "MetadataTab.InputFieldNameValueChanged My song"), which is what a button wired
// to that method calls. "Click <object>" clicks an active object named by its name or a path of names ("Dialog/OK"): a left press,
// release and click sent through the EventSystems as a mouse would send them (what a button wired in code, onClick.AddListener, needs).
// "Type <text>" types the text into the input field that has the focus (clicked before), at its caret.
// While a file dialog is open (AwaitLine), the next line is its answer instead (an empty line cancels).
//
// Public entry points (namespace UnityEngine.Runtime):
//   InputDriver.Execute(line)        run one line now (tests)
//   InputDriver.Pump(), Settled      the loop's per-frame step and its "last line done" test (tests that drive lines as the loop does)
//   InputDriver.AwaitLine(callback)  the file dialog stand-in asks for the next line; IsAwaitingLine tells whether one is asked for
//   Engine.Run(reader) feeds lines through StartReading/Pump.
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

    /// <summary>Withdraws the request made by AwaitLine.</summary>
    public static void CancelAwait() => awaiting = null;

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
        if (framesSinceLine < MinFramesPerLine) return false;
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

    private static void Call(string line)
    {
      var space = line.IndexOf(' ');
      var head = space < 0 ? line : line.Substring(0, space);
      var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
      if (head == "Click")
      {
        Click(rest);
        return;
      }
      if (head == "Type")
      {
        Type(rest);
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

    /// <summary>A left click at the object's centre: the selection is dropped unless the object (or a parent) holds it, the press goes
    /// to the nearest pointer-down handler up the hierarchy, then release, then the click when the pressed object is the click handler.</summary>
    private static void Click(string path)
    {
      var target = FindObjectByPath(path);
      if (target == null) throw new ArgumentException("no active object " + path);
      var es = EventSystems.EventSystem.current;
      var point = Vector2.zero;
      if (target.transform is RectTransform rt) point = rt.TransformPoint(rt.rect.center);
      var data = new EventSystems.PointerEventData(es)
      {
        button = EventSystems.PointerEventData.InputButton.Left,
        position = point,
        pressPosition = point,
        clickCount = 1,
        eligibleForClick = true,
      };
      if (es != null && EventSystems.ExecuteEvents.GetEventHandler<EventSystems.ISelectHandler>(target) != es.currentSelectedGameObject)
        es.SetSelectedGameObject(null, data);
      var clickHandler = EventSystems.ExecuteEvents.GetEventHandler<EventSystems.IPointerClickHandler>(target);
      var pressed = EventSystems.ExecuteEvents.ExecuteHierarchy(target, data, EventSystems.ExecuteEvents.pointerDownHandler) ?? clickHandler;
      if (pressed == null) throw new ArgumentException(path + " takes no clicks");
      data.pointerPress = pressed;
      // As Unity's input module does on a press: the drag handler (if any) is readied for a drag that may follow.
      data.pointerDrag = EventSystems.ExecuteEvents.GetEventHandler<EventSystems.IDragHandler>(target);
      if (data.pointerDrag != null) EventSystems.ExecuteEvents.Execute(data.pointerDrag, data, EventSystems.ExecuteEvents.initializePotentialDrag);
      EventSystems.ExecuteEvents.Execute(pressed, data, EventSystems.ExecuteEvents.pointerUpHandler);
      if (pressed == clickHandler) EventSystems.ExecuteEvents.Execute(pressed, data, EventSystems.ExecuteEvents.pointerClickHandler);
    }

    /// <summary>Keys typed into the input field that has the focus (a Click on it gives it).</summary>
    private static void Type(string keys)
    {
      var selected = EventSystems.EventSystem.current?.currentSelectedGameObject;
      var field = selected == null ? null : selected.GetComponent<UI.InputField>();
      if (field == null || !field.isFocused) throw new ArgumentException("no input field has the focus");
      field.TypeKeys(keys);
    }

    /// <summary>The first active object whose name, and its parents' names, end the path ("Name" or "Parent/Name").</summary>
    private static GameObject FindObjectByPath(string path)
    {
      var names = path.Split('/');
      foreach (var go in Engine.AllGameObjects())
      {
        if (!go.activeInHierarchy) continue;
        var t = go.transform;
        var i = names.Length - 1;
        for (; i >= 0 && t != null; i--, t = t.parent)
          if (t.gameObject.name != names[i]) break;
        if (i < 0) return go;
      }
      return null;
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
    }
  }
}
