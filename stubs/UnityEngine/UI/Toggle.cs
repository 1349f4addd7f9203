// Stand-in for UnityEngine.UI.Toggle: isOn set from code or by a click fires onValueChanged when it changes; the check graphic
// shows or hides with it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
  {
    [Serializable]
    public class ToggleEvent : UnityEvent<bool> { }

    public Graphic graphic;

    public ToggleEvent onValueChanged = new ToggleEvent();

    [SerializeField] private bool m_IsOn;

    protected Toggle() { }

    public bool isOn
    {
      get => m_IsOn;
      set => Set(value, true);
    }

    private void Set(bool value, bool sendCallback)
    {
      if (m_IsOn == value) return;
      m_IsOn = value;
      PlayEffect();
      if (sendCallback) onValueChanged.Invoke(m_IsOn);
    }

    /// <summary>The check graphic shows when on.</summary>
    private void PlayEffect()
    {
      if (graphic == null) return;
      graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      PlayEffect();
    }

    private void InternalToggle()
    {
      if (!IsActive() || !IsInteractable()) return;
      isOn = !isOn;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      InternalToggle();
    }

    public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
  }
}
