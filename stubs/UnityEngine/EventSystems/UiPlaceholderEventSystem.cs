// Stand-in for UnityEngine.EventSystems (event data, EventSystem, handler interfaces) -- TEMPORARY placeholder of the ui branch,
// replaced by the engine branch's EventSystems files when they land (delete this file then).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
  public interface IEventSystemHandler { }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
  public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
  public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
  public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
  public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
  public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
  public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
  public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
  public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

  public abstract class AbstractEventData
  {
    protected bool m_Used;
    public virtual bool used => m_Used;
    public virtual void Use() => m_Used = true;
    public virtual void Reset() => m_Used = false;
  }

  public class BaseEventData : AbstractEventData
  {
    public BaseEventData(EventSystem eventSystem) { }
  }

  public class PointerEventData : BaseEventData
  {
    public enum InputButton { Left = 0, Right = 1, Middle = 2 }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

    public InputButton button { get; set; }
    public int clickCount { get; set; }
    public Vector2 position { get; set; }
    public Vector2 pressPosition { get; set; }
    public Vector2 delta { get; set; }
    public Camera pressEventCamera => null;
  }

  public class EventSystem : UIBehaviour
  {
    public static EventSystem current { get; set; }

    private GameObject selected;

    public GameObject currentSelectedGameObject => selected;

    public bool alreadySelecting { get; private set; }

    protected override void OnEnable() { base.OnEnable(); if (current == null) current = this; }

    public void SetSelectedGameObject(GameObject go)
    {
      if (alreadySelecting || go == selected) return;
      alreadySelecting = true;
      var data = new BaseEventData(this);
      if (selected != null) foreach (var h in selected.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
      selected = go;
      if (selected != null) foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
      alreadySelecting = false;
    }
  }
}
