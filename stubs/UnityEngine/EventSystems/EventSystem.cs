// Stand-in for UnityEngine.EventSystems' EventSystem, BaseInputModule, BaseRaycaster and ExecuteEvents: the current selection
// (with OnSelect/OnDeselect sent to it) and the dispatch of an event to the handlers on an object. No pointer device exists here:
// input comes through Runtime/InputDriver.cs, so no module raycasts or sends pointer events by itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
  [RequireComponent(typeof(EventSystem))]
  public abstract class BaseInputModule : UIBehaviour
  {
    protected EventSystem eventSystem => GetComponent<EventSystem>();

    /// <summary>Called by the event system each frame; sends OnUpdateSelected to the selected object (no device gives more here).</summary>
    public virtual void Process()
    {
      var es = eventSystem;
      if (es == null || es.currentSelectedGameObject == null) return;
      ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.updateSelectedHandler);
    }
  }

  public abstract class PointerInputModule : BaseInputModule { }

  public class StandaloneInputModule : PointerInputModule { }

  public abstract class BaseRaycaster : UIBehaviour
  {
    public abstract Camera eventCamera { get; }
  }

  [DisallowMultipleComponent]
  public class EventSystem : UIBehaviour
  {
    private static readonly List<EventSystem> systems = new List<EventSystem>();

    [SerializeField] private GameObject m_FirstSelected;
    [SerializeField] private int m_DragThreshold = 10;

    private GameObject m_CurrentSelected;
    private bool m_SelectionGuard;
    private BaseEventData m_DummyData;

    /// <summary>The most recently enabled event system.</summary>
    public static EventSystem current
    {
      // Here the last system enabled is current and the setter moves an assigned system to the
      // end, whereas Unity returns the first enabled system and its setter moves the assigned one
      // to the front.
      get => systems.Count > 0 ? systems[systems.Count - 1] : null;
      set
      {
        var index = systems.IndexOf(value);
        if (index < 0) return;
        systems.RemoveAt(index);
        systems.Add(value);
      }
    }
    public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
    public GameObject currentSelectedGameObject => m_CurrentSelected;
    public bool alreadySelecting => m_SelectionGuard;
    public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

    private BaseEventData baseEventDataCache => m_DummyData ?? (m_DummyData = new BaseEventData(this));

    /// <summary>Selects the object: the old selection gets OnDeselect, the new one OnSelect.</summary>
    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
    {
      if (m_SelectionGuard)
      {
        Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
        return;
      }
      m_SelectionGuard = true;
      try
      {
        if (selected == m_CurrentSelected) return;
        ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
        m_CurrentSelected = selected;
        ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
      }
      finally
      {
        m_SelectionGuard = false;
      }
    }

    public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

    protected override void OnEnable()
    {
      base.OnEnable();
      systems.Add(this);
    }

    protected override void OnDisable()
    {
      systems.Remove(this);
      base.OnDisable();
    }

    protected override void Start()
    {
      base.Start();
      if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected);
    }

    /// <summary>Each frame the input module (if the object has one) processes.</summary>
    protected virtual void Update()
    {
      if (current != this) return;
      var module = currentInputModule;
      if (module != null && module.isActiveAndEnabled) module.Process();
    }

    internal static void ResetAll() => systems.Clear();
  }

  public static class ExecuteEvents
  {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static T ValidateEventData<T>(BaseEventData data) where T : class
    {
      if (!(data is T t)) throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
      return t;
    }
    public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
    public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
    public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

    /// <summary>Sends the event to every active handler of that kind on the object; true if there was one. Exceptions are logged.</summary>
    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
    {
      if (target == null) return false;
      var handlers = new List<T>();
      foreach (var c in target.GetComponents<T>())
        if (!(c is Behaviour b) || b.isActiveAndEnabled) handlers.Add(c);
      foreach (var h in handlers)
      {
        try
        {
          functor(h, eventData);
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }
      return handlers.Count > 0;
    }

    /// <summary>The object itself or its nearest ancestor that has an active handler of that kind.</summary>
    public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
    {
      for (var t = root != null ? root.transform : null; t != null; t = t.parent)
        if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
      return null;
    }

    public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
    {
      foreach (var c in go.GetComponents<T>())
        if (!(c is Behaviour b) || b.isActiveAndEnabled) return true;
      return false;
    }

    public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
    {
      for (var t = root != null ? root.transform : null; t != null; t = t.parent)
        if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
      return null;
    }
  }
}
