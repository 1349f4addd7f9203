// Stand-in for UnityEngine.EventSystems' event data classes (AbstractEventData, BaseEventData, PointerEventData)
// and the raycast result they carry.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
  public abstract class AbstractEventData
  {
    protected bool m_Used;

    public virtual void Use() => m_Used = true;
  }

  public class BaseEventData : AbstractEventData
  {
    private readonly EventSystem m_EventSystem;

    public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
  }

  public struct RaycastResult
  {
    public BaseRaycaster module;
  }

  public class PointerEventData : BaseEventData
  {
    public enum InputButton { Left = 0, Right = 1, Middle = 2 }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem)
    {
      eligibleForClick = false;
      pointerId = -1;
      position = Vector2.zero;
      delta = Vector2.zero;
      pressPosition = Vector2.zero;
      clickTime = 0f;
      clickCount = 0;
      scrollDelta = Vector2.zero;
      useDragThreshold = true;
      dragging = false;
      button = InputButton.Left;
    }
    public GameObject lastPress { get; private set; }
    public GameObject rawPointerPress { get; set; }
    public GameObject pointerDrag { get; set; }
    public RaycastResult pointerPressRaycast { get; set; }
    public bool eligibleForClick { get; set; }
    public int pointerId { get; set; }
    public Vector2 position { get; set; }
    public Vector2 delta { get; set; }
    public Vector2 pressPosition { get; set; }
    public float clickTime { get; set; }
    public int clickCount { get; set; }
    public Vector2 scrollDelta { get; set; }
    public bool useDragThreshold { get; set; }
    public bool dragging { get; set; }
    public InputButton button { get; set; }
    public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;

    private GameObject m_PointerPress;

    public GameObject pointerPress
    {
      get => m_PointerPress;
      set
      {
        if (m_PointerPress == value) return;
        lastPress = m_PointerPress;
        m_PointerPress = value;
      }
    }

    /// <summary>
    /// Only position, delta and button are written here, whereas Unity's PointerEventData.ToString
    /// also lists the press, drag and raycast fields.
    /// </summary>
    public override string ToString() => "<b>Position</b>: " + position + "\n<b>delta</b>: " + delta + "\n<b>button</b>: " + button;
  }
}
