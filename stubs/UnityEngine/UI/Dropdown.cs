// Stand-in for UnityEngine.UI.Dropdown: a list of options and the chosen index; setting value from code clamps it to the options,
// shows the option in captionText and fires onValueChanged when it changes; Start shows the chosen option again. Show opens the list of options (a click on an item chooses
// it), Hide closes it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
  {
    [Serializable]
    public class OptionData
    {
      [SerializeField] private string m_Text;

      public OptionData() { }
      public OptionData(string text) { this.text = text; }

      public string text { get => m_Text; set => m_Text = value; }
    }

    [Serializable]
    public class OptionDataList
    {
      [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

      public List<OptionData> options { get => m_Options; set => m_Options = value; }
    }

    [Serializable]
    public class DropdownEvent : UnityEvent<int> { }

    [SerializeField] private Text m_CaptionText;
    [SerializeField] private int m_Value;
    [SerializeField] private OptionDataList m_Options = new OptionDataList();
    [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

    [NonSerialized] private bool expanded;
    [NonSerialized] private GameObject list;

    protected Dropdown() { }

    public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }

    public List<OptionData> options
    {
      get => m_Options.options;
      set { m_Options.options = value; RefreshShownValue(); }
    }

    public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    /// <summary>The chosen index. Setting it is ignored when unchanged or when there are no options; else it is clamped.</summary>
    public int value
    {
      get => m_Value;
      set => Set(value, true);
    }

    private void Set(int input, bool sendCallback)
    {
      if (input == m_Value || options.Count == 0) return;
      m_Value = Mathf.Clamp(input, 0, options.Count - 1);
      RefreshShownValue();
      if (sendCallback) m_OnValueChanged.Invoke(m_Value);
    }

    protected override void Awake()
    {
      base.Awake();
      RefreshShownValue();
    }

    protected override void Start()
    {
      base.Start();
      RefreshShownValue();
    }

    /// <summary>Shows the chosen option in the caption ("" when there are no options).</summary>
    public void RefreshShownValue()
    {
      var data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
      if (m_CaptionText != null) m_CaptionText.text = data != null && data.text != null ? data.text : "";
    }

    public void AddOptions(List<string> options)
    {
      foreach (var s in options) this.options.Add(new OptionData(s));
      RefreshShownValue();
    }

    public void ClearOptions()
    {
      options.Clear();
      m_Value = 0;
      RefreshShownValue();
    }

    /// <summary>Opens the list as Unity's dropdown does: a "Dropdown List" child holding one toggle per option, named "Item 0: text",
    /// "Item 1: text" ..., whose click chooses that option and closes the list.</summary>
    public void Show()
    {
      if (!IsActive() || !IsInteractable() || expanded) return;
      expanded = true;
      list = new GameObject("Dropdown List", typeof(RectTransform));
      list.transform.SetParent(transform, false);
      for (var i = 0; i < options.Count; i++)
      {
        var item = new GameObject("Item " + i + (options[i].text != null ? ": " + options[i].text : ""), typeof(RectTransform));
        item.transform.SetParent(list.transform, false);
        var toggle = item.AddComponent<Toggle>();
        toggle.isOn = i == m_Value;
        var index = i;
        toggle.onValueChanged.AddListener(_ => OnSelectItem(index));
      }
    }

    private void OnSelectItem(int index)
    {
      value = index;
      Hide();
    }

    public void Hide()
    {
      expanded = false;
      if (list != null) Destroy(list);
      list = null;
    }

    public virtual void OnPointerClick(PointerEventData eventData) => Show();

    public virtual void OnSubmit(BaseEventData eventData) => Show();

    public virtual void OnCancel(BaseEventData eventData) => Hide();

    protected override void OnDisable()
    {
      Hide();
      base.OnDisable();
    }
  }
}
