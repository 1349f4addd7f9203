// Stand-in for UnityEngine.UI.Selectable, Navigation and ColorBlock: the base of the widgets (interactable, also as CanvasGroups
// allow; selection through the EventSystem; up/down navigation, explicit or by position; colour tint of the target graphic).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  [Serializable]
  public struct Navigation : IEquatable<Navigation>
  {
    [Flags]
    public enum Mode
    {
      None = 0,
      Horizontal = 1,
      Vertical = 2,
      Automatic = 3,
      Explicit = 4,
    }

    /// <summary>
    /// Unity's Navigation also holds left and right targets and a wrap-around flag; this stub has
    /// only up and down, so there is no left or right lookup.
    /// </summary>
    [SerializeField] private Mode m_Mode;
    [SerializeField] private Selectable m_SelectOnUp;
    [SerializeField] private Selectable m_SelectOnDown;

    public Mode mode { get => m_Mode; set => m_Mode = value; }
    public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
    public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }

    public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };

    public bool Equals(Navigation other) =>
      mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown;
  }

  [Serializable]
  public struct ColorBlock : IEquatable<ColorBlock>
  {
    /// <summary>
    /// Unity's ColorBlock also carries highlighted and pressed colours, which this stub has no
    /// state to use.
    /// </summary>
    [SerializeField] private Color m_NormalColor;
    [SerializeField] private Color m_SelectedColor;
    [SerializeField] private Color m_DisabledColor;
    [SerializeField] private float m_ColorMultiplier;
    [SerializeField] private float m_FadeDuration;

    public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
    public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
    public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
    public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
    public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

    public static ColorBlock defaultColorBlock => new ColorBlock
    {
      m_NormalColor = new Color32(255, 255, 255, 255),
      m_SelectedColor = new Color32(245, 245, 245, 255),
      m_DisabledColor = new Color32(200, 200, 200, 128),
      m_ColorMultiplier = 1f,
      m_FadeDuration = 0.1f,
    };

    public bool Equals(ColorBlock other) =>
      normalColor == other.normalColor && selectedColor == other.selectedColor && disabledColor == other.disabledColor &&
      colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
  }

  [DisallowMultipleComponent]
  public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
  {
    /// <summary>
    /// Unity also has Highlighted and Pressed states; this stub tracks neither hover nor press, so
    /// a widget is only ever Normal, Selected or Disabled.
    /// </summary>
    protected enum SelectionState { Normal = 0, Selected = 3, Disabled = 4 }

    private static readonly List<Selectable> s_Selectables = new List<Selectable>();

    [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
    [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
    [SerializeField] private bool m_Interactable = true;
    [SerializeField] private Graphic m_TargetGraphic;

    [NonSerialized] private bool hasSelection;

    public Navigation navigation { get => m_Navigation; set { m_Navigation = value; } }

    public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }

    public Image image { get => m_TargetGraphic as Image; set { m_TargetGraphic = value; OnSetProperty(); } }

    public bool interactable
    {
      get => m_Interactable;
      set
      {
        if (m_Interactable == value) return;
        m_Interactable = value;
        if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
          EventSystem.current.SetSelectedGameObject(null);
        OnSetProperty();
      }
    }

    /// <summary>Interactable, and no CanvasGroup above it (up to one that ignores its parents) forbids interaction.</summary>
    public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction();

    private bool GroupsAllowInteraction()
    {
      for (var t = transform; t != null; t = t.parent)
      {
        foreach (var group in t.GetComponents<CanvasGroup>())
        {
          if (!group.enabled) continue;
          if (!group.interactable) return false;
          if (group.ignoreParentGroups) return true;
        }
      }
      return true;
    }

    protected SelectionState currentSelectionState
    {
      get
      {
        if (!IsInteractable()) return SelectionState.Disabled;
        return hasSelection ? SelectionState.Selected : SelectionState.Normal;
      }
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
      if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
      DoStateTransition(currentSelectionState, true);
    }

    protected override void OnDisable()
    {
      s_Selectables.Remove(this);
      hasSelection = false;
      base.OnDisable();
    }

    protected override void OnCanvasGroupChanged() => OnSetProperty();

    private void OnSetProperty()
    {
      if (owner != null && isActiveAndEnabled) DoStateTransition(currentSelectionState, false);
    }

    /// <summary>Colour tint: the target graphic takes the colour of the state.</summary>
    protected virtual void DoStateTransition(SelectionState state, bool instant)
    {
      // Unity chooses between colour tint, sprite swap and animation by a transition setting; here
      // tint is the only transition.
      if (m_TargetGraphic == null) return;
      Color tint;
      switch (state)
      {
        case SelectionState.Selected: tint = m_Colors.selectedColor; break;
        case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
        default: tint = m_Colors.normalColor; break;
      }
      m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
    }

    /// <summary>Makes this the EventSystem's selected object (which sends OnSelect).</summary>
    public virtual void Select()
    {
      var es = EventSystem.current;
      if (es == null || es.alreadySelecting) return;
      es.SetSelectedGameObject(gameObject);
    }

    /// <summary>A left press selects it (when it can be navigated to).</summary>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
        EventSystem.current.SetSelectedGameObject(gameObject, eventData);
    }

    public virtual void OnSelect(BaseEventData eventData)
    {
      hasSelection = true;
      DoStateTransition(currentSelectionState, false);
    }

    public virtual void OnDeselect(BaseEventData eventData)
    {
      hasSelection = false;
      DoStateTransition(currentSelectionState, false);
    }

    // ---- navigation ----

    public virtual Selectable FindSelectableOnUp() => FindOn(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);

    public virtual Selectable FindSelectableOnDown() => FindOn(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

    private Selectable FindOn(Selectable explicitTarget, Navigation.Mode axis, Vector3 localDirection)
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
      if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * localDirection);
      return null;
    }

    /// <summary>The nearest active, interactable selectable in that direction (closer and straighter ahead scores higher).</summary>
    public Selectable FindSelectable(Vector3 dir)
    {
      dir = dir.normalized;
      // This stub measures from this object's pivot to each candidate's pivot, while Unity
      // measures from the point on this rect's edge in that direction to the centre of each
      // candidate's rect.
      var origin = transform.position;
      Selectable best = null;
      var bestScore = float.NegativeInfinity;
      foreach (var sel in s_Selectables)
      {
        if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
        var v = sel.transform.position - origin;
        var dot = Vector3.Dot(dir, v);
        if (dot <= 0f) continue;
        var score = dot / v.sqrMagnitude;
        if (score > bestScore)
        {
          bestScore = score;
          best = sel;
        }
      }
      return best;
    }
  }
}
