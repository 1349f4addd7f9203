// Stand-in for UnityEngine.UI.InputField: holds its text (setting it from code fires onValueChanged when it changes) and shows it in
// its textComponent (masked for passwords); ActivateInputField focuses it on the next LateUpdate (selecting it in the EventSystem),
// and losing the focus (deselect, DeactivateInputField, disable) fires onEndEdit with the text. The keyboard is the input driver's "Type" line
// (TypeKeys): keys go in at the caret of the focused field; and its "Key" line: in the selected field's OnUpdateSelected, Return ends the
// edit of a single-line field and Escape ends it with the text the field had when it took the focus.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
  {
    public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }

    public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }

    [Serializable]
    public class SubmitEvent : UnityEvent<string> { }

    [Serializable]
    public class OnChangeEvent : UnityEvent<string> { }

    [SerializeField] protected Text m_TextComponent;
    [SerializeField] private InputType m_InputType = InputType.Standard;
    [SerializeField] private LineType m_LineType = LineType.SingleLine;
    [SerializeField] private int m_CharacterLimit;
    [SerializeField] private char m_AsteriskChar = '*';
    [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
    [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
    [SerializeField] protected string m_Text = "";

    [NonSerialized] private bool m_AllowInput;
    [NonSerialized] private bool m_ShouldActivateNextUpdate;
    [NonSerialized] private string m_OriginalText = "";
    [NonSerialized] private int m_CaretPosition;
    [NonSerialized] private int m_CaretSelectPosition;

    protected InputField() { }

    public string text
    {
      get => m_Text;
      set => SetText(value, true);
    }

    private void SetText(string value, bool sendCallback)
    {
      if (text == value) return;
      value = value ?? "";
      if (m_LineType == LineType.SingleLine) value = value.Replace("\0", "").Replace("\n", "").Replace("\r", "");
      if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
      if (m_Text == value) return;
      m_Text = value;
      ClampPositions();
      if (sendCallback) m_OnValueChanged.Invoke(m_Text);
      UpdateLabel();
    }

    /// <summary>Keystrokes (the input driver's "Type" line): each character goes in at the caret, replacing the selected text, and
    /// fires onValueChanged as a key press does.</summary>
    internal void TypeKeys(string keys)
    {
      foreach (var key in keys)
      {
        var start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
        var end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
        SetText(m_Text.Substring(0, start) + key + m_Text.Substring(end), true);
        m_CaretPosition = m_CaretSelectPosition = Math.Min(start + 1, m_Text.Length);
      }
    }

    public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }

    public InputType inputType { get => m_InputType; set { m_InputType = value; UpdateLabel(); } }

    public LineType lineType { get => m_LineType; set => m_LineType = value; }

    public bool multiLine => m_LineType != LineType.SingleLine;

    public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

    public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    /// <summary>True from the LateUpdate after ActivateInputField (or a select) until the field is deactivated.</summary>
    public bool isFocused => m_AllowInput;

    // ---- caret and selection (indices into text) ----

    public int caretPosition
    {
      get => m_CaretSelectPosition;
      set { m_CaretPosition = m_CaretSelectPosition = value; ClampPositions(); }
    }

    public int selectionAnchorPosition
    {
      get => m_CaretPosition;
      set { m_CaretPosition = value; ClampPositions(); }
    }

    public int selectionFocusPosition
    {
      get => m_CaretSelectPosition;
      set { m_CaretSelectPosition = value; ClampPositions(); }
    }

    private void ClampPositions()
    {
      m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
      m_CaretSelectPosition = Mathf.Clamp(m_CaretSelectPosition, 0, m_Text.Length);
    }

    protected void SelectAll()
    {
      m_CaretPosition = m_Text.Length;
      m_CaretSelectPosition = 0;
    }

    /// <summary>Shows the text in the text component (one asterisk per character for passwords).</summary>
    protected void UpdateLabel()
    {
      if (m_TextComponent == null) return;
      m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
    }

    // ---- focus ----

    /// <summary>Asks for the focus; it is taken on the next LateUpdate.</summary>
    public void ActivateInputField()
    {
      if (!IsActive() || !IsInteractable()) return;
      if (isFocused) return;
      m_ShouldActivateNextUpdate = true;
    }

    private void ActivateInputFieldInternal()
    {
      var es = EventSystem.current;
      if (es == null) return;
      if (es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
      m_AllowInput = true;
      m_OriginalText = m_Text;
      // Focusing selects the whole text (Unity's onFocusSelectAll), so keys typed next replace it.
      SelectAll();
      UpdateLabel();
    }

    /// <summary>Drops the focus and reports the text through onEndEdit.</summary>
    public void DeactivateInputField()
    {
      if (!m_AllowInput) return;
      m_AllowInput = false;
      m_ShouldActivateNextUpdate = false;
      m_OnEndEdit.Invoke(m_Text);
      UpdateLabel();
    }

    protected virtual void LateUpdate()
    {
      if (!m_ShouldActivateNextUpdate) return;
      m_ShouldActivateNextUpdate = false;
      if (!isFocused) ActivateInputFieldInternal();
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      if (m_Text == null) m_Text = "";
      UpdateLabel();
    }

    protected override void OnDisable()
    {
      DeactivateInputField();
      m_ShouldActivateNextUpdate = false;
      base.OnDisable();
    }

    public override void OnSelect(BaseEventData eventData)
    {
      base.OnSelect(eventData);
      ActivateInputField();
    }

    public override void OnDeselect(BaseEventData eventData)
    {
      DeactivateInputField();
      base.OnDeselect(eventData);
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      ActivateInputField();
    }

    /// <summary>Sent each frame to the selected field: a focused field reads Return (the end of a single-line edit) and Escape (the edit
    /// undone and ended), and takes the event.</summary>
    public virtual void OnUpdateSelected(BaseEventData eventData)
    {
      if (!isFocused) return;
      if (Input.GetKeyDown(KeyCode.Escape))
      {
        text = m_OriginalText;
        DeactivateInputField();
      }
      else if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && m_LineType != LineType.MultiLineNewline)
      {
        DeactivateInputField();
      }
      eventData.Use();
    }

    public virtual void OnSubmit(BaseEventData eventData)
    {
      if (!IsActive() || !IsInteractable()) return;
      if (!isFocused) m_ShouldActivateNextUpdate = true;
    }
  }
}
