// Stand-in for UnityEngine.UI.Slider and Scrollbar: a slider's value is kept between its limits (whole numbers when asked); setting
// it from code fires onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
  public class Slider : Selectable
  {
    [Serializable]
    public class SliderEvent : UnityEvent<float> { }

    [SerializeField] private float m_MinValue;
    [SerializeField] private float m_MaxValue = 1f;
    [SerializeField] private bool m_WholeNumbers;
    [SerializeField] protected float m_Value;
    [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

    protected Slider() { }

    public virtual float value
    {
      get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
      set => Set(value, true);
    }

    public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    private float ClampValue(float input)
    {
      var v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
      return m_WholeNumbers ? Mathf.Round(v) : v;
    }

    protected virtual void Set(float input, bool sendCallback)
    {
      var newValue = ClampValue(input);
      if (m_Value == newValue) return;
      m_Value = newValue;
      if (sendCallback) m_OnValueChanged.Invoke(newValue);
    }
  }

  /// <summary>Only its type is used (a themed object checks whether it is a scrollbar).</summary>
  public class Scrollbar : Selectable
  {
    protected Scrollbar() { }
  }
}
