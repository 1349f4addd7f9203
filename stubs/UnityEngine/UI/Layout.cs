// Stand-in for the UI layout system: ILayoutElement/ILayoutController/ILayoutGroup/ILayoutSelfController, LayoutElement, the
// horizontal and vertical layout groups (children placed along the axis from their min/preferred/flexible sizes, padding, spacing,
// alignment), LayoutRebuilder (the layout root of a marked rect rebuilt in the canvas update, or at once), and RectOffset and the
// driven-properties tracker of UnityEngine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
  /// <summary>
  /// There is no right property, unlike Unity's RectOffset, so m_Right can be given only through
  /// the constructor.
  /// </summary>
  [Serializable]
  public class RectOffset
  {
    [SerializeField] private int m_Left;
    [SerializeField] private int m_Right;
    [SerializeField] private int m_Top;
    [SerializeField] private int m_Bottom;

    public RectOffset() { }

    public RectOffset(int left, int right, int top, int bottom)
    {
      m_Left = left;
      m_Right = right;
      m_Top = top;
      m_Bottom = bottom;
    }

    public int left { get => m_Left; set => m_Left = value; }
    public int top { get => m_Top; set => m_Top = value; }
    public int bottom { get => m_Bottom; set => m_Bottom = value; }
    public int horizontal => m_Left + m_Right;
    public int vertical => m_Top + m_Bottom;

    public override string ToString() => $"RectOffset (l:{m_Left} r:{m_Right} t:{m_Top} b:{m_Bottom})";
  }

  [Flags]
  public enum DrivenTransformProperties
  {
    None = 0,
    SizeDeltaX = 4096,
    SizeDeltaY = 8192,
  }

  /// <summary>Marks properties as driven by a component; only the Inspector cares (it greys them out), so nothing is kept.</summary>
  public struct DrivenRectTransformTracker
  {
    public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }

    public void Clear() { }
  }
}

namespace UnityEngine.UI
{
  public interface ILayoutElement
  {
    void CalculateLayoutInputHorizontal();
    void CalculateLayoutInputVertical();
    float minWidth { get; }
    float preferredWidth { get; }
    float flexibleWidth { get; }
    float minHeight { get; }
    float preferredHeight { get; }
    float flexibleHeight { get; }
    int layoutPriority { get; }
  }

  public interface ILayoutController
  {
    void SetLayoutHorizontal();
    void SetLayoutVertical();
  }

  public interface ILayoutGroup : ILayoutController { }

  public interface ILayoutSelfController : ILayoutController { }

  public interface ILayoutIgnorer
  {
    bool ignoreLayout { get; }
  }

  /// <summary>Sizes a rect asks for: per size kind, the value of its highest-priority enabled layout element that gives one.</summary>
  internal static class LayoutSizes
  {
    public static float Min(RectTransform rect, int axis) =>
      axis == 0 ? Property(rect, e => e.minWidth, 0f) : Property(rect, e => e.minHeight, 0f);

    public static float Preferred(RectTransform rect, int axis) => axis == 0
      ? Mathf.Max(Property(rect, e => e.minWidth, 0f), Property(rect, e => e.preferredWidth, 0f))
      : Mathf.Max(Property(rect, e => e.minHeight, 0f), Property(rect, e => e.preferredHeight, 0f));

    public static float Flexible(RectTransform rect, int axis) =>
      axis == 0 ? Property(rect, e => e.flexibleWidth, 0f) : Property(rect, e => e.flexibleHeight, 0f);

    private static float Property(RectTransform rect, Func<ILayoutElement, float> get, float defaultValue)
    {
      if (rect == null) return 0f;
      var value = defaultValue;
      var priority = int.MinValue;
      foreach (var e in rect.GetComponents<ILayoutElement>())
      {
        if (e is Behaviour b && !b.isActiveAndEnabled) continue;
        var p = e.layoutPriority;
        if (p < priority) continue;
        var v = get(e);
        if (v < 0f) continue;
        if (p > priority)
        {
          priority = p;
          value = v;
        }
        else if (v > value)
        {
          value = v;
        }
      }
      return value;
    }
  }

  [RequireComponent(typeof(RectTransform))]
  [ExecuteInEditMode]
  public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
  {
    [SerializeField] private bool m_IgnoreLayout;
    [SerializeField] private float m_MinWidth = -1f;
    [SerializeField] private float m_MinHeight = -1f;
    [SerializeField] private float m_PreferredWidth = -1f;
    [SerializeField] private float m_PreferredHeight = -1f;
    [SerializeField] private float m_FlexibleWidth = -1f;
    [SerializeField] private float m_FlexibleHeight = -1f;
    [SerializeField] private int m_LayoutPriority = 1;

    protected LayoutElement() { }

    public virtual bool ignoreLayout { get => m_IgnoreLayout; set => Set(ref m_IgnoreLayout, value); }
    public virtual float minWidth { get => m_MinWidth; set => Set(ref m_MinWidth, value); }
    public virtual float minHeight { get => m_MinHeight; set => Set(ref m_MinHeight, value); }
    public virtual float preferredWidth { get => m_PreferredWidth; set => Set(ref m_PreferredWidth, value); }
    public virtual float preferredHeight { get => m_PreferredHeight; set => Set(ref m_PreferredHeight, value); }
    public virtual float flexibleWidth { get => m_FlexibleWidth; set => Set(ref m_FlexibleWidth, value); }
    public virtual float flexibleHeight { get => m_FlexibleHeight; set => Set(ref m_FlexibleHeight, value); }
    public virtual int layoutPriority { get => m_LayoutPriority; set => Set(ref m_LayoutPriority, value); }

    public virtual void CalculateLayoutInputHorizontal() { }
    public virtual void CalculateLayoutInputVertical() { }

    private void Set<T>(ref T field, T value)
    {
      if (EqualityComparer<T>.Default.Equals(field, value)) return;
      field = value;
      SetDirty();
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      SetDirty();
    }

    protected override void OnTransformParentChanged() => SetDirty();

    protected override void OnDisable()
    {
      SetDirty();
      base.OnDisable();
    }

    protected void SetDirty()
    {
      if (owner == null || !IsActive()) return;
      LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }
  }

  /// <summary>
  /// Adding or removing children does not mark the layout dirty here, unlike Unity's LayoutGroup,
  /// which does so in OnTransformChildrenChanged.
  /// </summary>
  [DisallowMultipleComponent]
  [ExecuteInEditMode]
  [RequireComponent(typeof(RectTransform))]
  public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
  {
    [SerializeField] protected RectOffset m_Padding = new RectOffset();
    [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

    [NonSerialized] private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
    private Vector2 m_TotalMinSize;
    private Vector2 m_TotalPreferredSize;
    private Vector2 m_TotalFlexibleSize;

    protected LayoutGroup() { }

    public TextAnchor childAlignment
    {
      get => m_ChildAlignment;
      set
      {
        if (m_ChildAlignment == value) return;
        m_ChildAlignment = value;
        SetDirty();
      }
    }

    protected RectTransform rectTransform => transform as RectTransform;

    /// <summary>The active children that take part in the layout.</summary>
    protected List<RectTransform> rectChildren => m_RectChildren;

    public virtual void CalculateLayoutInputHorizontal()
    {
      m_RectChildren.Clear();
      foreach (Transform child in transform)
      {
        if (!(child is RectTransform rect) || !rect.gameObject.activeInHierarchy) continue;
        var ignored = rect.GetComponents<ILayoutIgnorer>().Any(i => (!(i is Behaviour b) || b.isActiveAndEnabled) && i.ignoreLayout);
        if (!ignored) m_RectChildren.Add(rect);
      }
    }

    public abstract void CalculateLayoutInputVertical();
    public abstract void SetLayoutHorizontal();
    public abstract void SetLayoutVertical();

    public virtual float minWidth => GetTotalMinSize(0);
    public virtual float preferredWidth => GetTotalPreferredSize(0);
    public virtual float flexibleWidth => GetTotalFlexibleSize(0);
    public virtual float minHeight => GetTotalMinSize(1);
    public virtual float preferredHeight => GetTotalPreferredSize(1);
    public virtual float flexibleHeight => GetTotalFlexibleSize(1);
    public virtual int layoutPriority => 0;

    protected float GetTotalMinSize(int axis) => m_TotalMinSize[axis];
    protected float GetTotalPreferredSize(int axis) => m_TotalPreferredSize[axis];
    protected float GetTotalFlexibleSize(int axis) => m_TotalFlexibleSize[axis];

    protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
    {
      m_TotalMinSize[axis] = totalMin;
      m_TotalPreferredSize[axis] = totalPreferred;
      m_TotalFlexibleSize[axis] = totalFlexible;
    }

    /// <summary>Fraction of the free space that goes before the children on the axis (0 start, 0.5 middle, 1 end).</summary>
    protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;

    protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
    {
      var requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
      var surplus = rectTransform.rect.size[axis] - requiredSpace;
      return (axis == 0 ? m_Padding.left : m_Padding.top) + surplus * GetAlignmentOnAxis(axis);
    }

    /// <summary>Places the child at pos from the left (axis 0) or top (axis 1) edge, with the given size.</summary>
    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
    {
      if (rect == null) return;
      rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
    }

    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
    {
      if (rect == null) return;
      rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, rect.sizeDelta[axis]);
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      SetDirty();
    }

    protected override void OnDisable()
    {
      LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
      base.OnDisable();
    }

    protected override void OnRectTransformDimensionsChange()
    {
      // SetDirty runs for every group here, unlike Unity, which marks only a group that is the
      // root of its layout chain when its rect changes size.
      base.OnRectTransformDimensionsChange();
      SetDirty();
    }

    protected void SetDirty()
    {
      if (owner == null || !IsActive()) return;
      LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    }
  }

  public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
  {
    [SerializeField] protected float m_Spacing;
    [SerializeField] protected bool m_ChildForceExpandWidth = true;
    [SerializeField] protected bool m_ChildForceExpandHeight = true;
    [SerializeField] protected bool m_ChildControlWidth = true;
    [SerializeField] protected bool m_ChildControlHeight = true;

    private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool forceExpand, out float min, out float preferred, out float flexible)
    {
      if (!controlSize)
      {
        min = child.sizeDelta[axis];
        preferred = min;
        flexible = 0f;
      }
      else
      {
        min = LayoutSizes.Min(child, axis);
        preferred = LayoutSizes.Preferred(child, axis);
        flexible = LayoutSizes.Flexible(child, axis);
      }
      if (forceExpand) flexible = Mathf.Max(flexible, 1f);
    }

    /// <summary>Totals of the children's sizes on the axis: summed along the group's direction, the largest across it.</summary>
    protected void CalcAlongAxis(int axis, bool isVertical)
    {
      float combinedPadding = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
      var controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
      var forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
      var totalMin = combinedPadding;
      var totalPreferred = combinedPadding;
      var totalFlexible = 0f;
      var alongOtherAxis = isVertical ^ (axis == 1);
      foreach (var child in rectChildren)
      {
        GetChildSizes(child, axis, controlSize, forceExpand, out var min, out var preferred, out var flexible);
        if (alongOtherAxis)
        {
          totalMin = Mathf.Max(min + combinedPadding, totalMin);
          totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
          totalFlexible = Mathf.Max(flexible, totalFlexible);
        }
        else
        {
          totalMin += min + m_Spacing;
          totalPreferred += preferred + m_Spacing;
          totalFlexible += flexible;
        }
      }
      if (!alongOtherAxis && rectChildren.Count > 0)
      {
        totalMin -= m_Spacing;
        totalPreferred -= m_Spacing;
      }
      totalPreferred = Mathf.Max(totalMin, totalPreferred);
      SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
    }

    /// <summary>Places the children on the axis: one after another along the group's direction (sizes between min and preferred,
    /// surplus to the flexible ones), each filling or aligned in the space across it.</summary>
    protected void SetChildrenAlongAxis(int axis, bool isVertical)
    {
      var size = rectTransform.rect.size[axis];
      var controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
      var forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
      var alignmentOnAxis = GetAlignmentOnAxis(axis);
      var alongOtherAxis = isVertical ^ (axis == 1);
      if (alongOtherAxis)
      {
        var innerSize = size - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
        foreach (var child in rectChildren)
        {
          GetChildSizes(child, axis, controlSize, forceExpand, out var min, out var preferred, out var flexible);
          var requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
          var startOffset = GetStartOffset(axis, requiredSpace);
          if (controlSize) SetChildAlongAxis(child, axis, startOffset, requiredSpace);
          else SetChildAlongAxis(child, axis, startOffset + (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis);
        }
        return;
      }

      float pos = axis == 0 ? m_Padding.left : m_Padding.top;
      var itemFlexibleMultiplier = 0f;
      var surplusSpace = size - GetTotalPreferredSize(axis);
      if (surplusSpace > 0f)
      {
        if (GetTotalFlexibleSize(axis) == 0f)
          pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical));
        else if (GetTotalFlexibleSize(axis) > 0f)
          itemFlexibleMultiplier = surplusSpace / GetTotalFlexibleSize(axis);
      }
      var minMaxLerp = 0f;
      if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
        minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
      foreach (var child in rectChildren)
      {
        GetChildSizes(child, axis, controlSize, forceExpand, out var min, out var preferred, out var flexible);
        var childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
        if (controlSize) SetChildAlongAxis(child, axis, pos, childSize);
        else SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignmentOnAxis);
        pos += childSize + m_Spacing;
      }
    }
  }

  public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
  {
    protected HorizontalLayoutGroup() { }

    public override void CalculateLayoutInputHorizontal()
    {
      base.CalculateLayoutInputHorizontal();
      CalcAlongAxis(0, false);
    }

    public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
    public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
    public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
  }

  public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
  {
    protected VerticalLayoutGroup() { }

    public override void CalculateLayoutInputHorizontal()
    {
      base.CalculateLayoutInputHorizontal();
      CalcAlongAxis(0, true);
    }

    public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
    public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
    public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
  }

  /// <summary>Rebuilds the layout of a rect subtree: sizes are computed bottom-up, then controllers place top-down, width before height.</summary>
  public class LayoutRebuilder : ICanvasElement
  {
    private readonly RectTransform m_ToRebuild;

    private LayoutRebuilder(RectTransform controller) { m_ToRebuild = controller; }

    public Transform transform => m_ToRebuild;

    public bool IsDestroyed() => m_ToRebuild == null;

    /// <summary>Queues the layout root of the rect (the highest parent in an unbroken chain of layout groups) for the next canvas update.</summary>
    public static void MarkLayoutForRebuild(RectTransform rect)
    {
      if (rect == null || rect.gameObject == null) return;
      var layoutRoot = rect;
      while (layoutRoot.parent is RectTransform parent && HasEnabled<ILayoutGroup>(parent)) layoutRoot = parent;
      if (layoutRoot == rect && !HasEnabled<ILayoutController>(layoutRoot)) return;
      CanvasUpdateRegistry.TryRegisterCanvasElementForLayoutRebuild(new LayoutRebuilder(layoutRoot));
    }

    /// <summary>Rebuilds the layout of this subtree now.</summary>
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
    {
      if (layoutRoot == null) return;
      new LayoutRebuilder(layoutRoot).Rebuild(CanvasUpdate.Layout);
    }

    public void Rebuild(CanvasUpdate executing)
    {
      if (executing != CanvasUpdate.Layout || m_ToRebuild == null) return;
      PerformLayoutCalculation(m_ToRebuild, e => e.CalculateLayoutInputHorizontal());
      PerformLayoutControl(m_ToRebuild, c => c.SetLayoutHorizontal());
      PerformLayoutCalculation(m_ToRebuild, e => e.CalculateLayoutInputVertical());
      PerformLayoutControl(m_ToRebuild, c => c.SetLayoutVertical());
    }

    public void LayoutComplete() { }

    public void GraphicUpdateComplete() { }

    private static bool HasEnabled<T>(RectTransform rect) => Enabled<T>(rect).Any();

    private static List<T> Enabled<T>(RectTransform rect) =>
      rect.GetComponents<T>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToList();

    /// <summary>Children first, so a group sees its children's sizes.</summary>
    private static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
    {
      if (rect == null || !rect.gameObject.activeInHierarchy) return;
      var elements = Enabled<ILayoutElement>(rect);
      if (elements.Count == 0) return;
      if (elements.Any(e => e is ILayoutGroup))
        for (var i = 0; i < rect.childCount; i++) PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
      foreach (var e in elements) action(e);
    }

    /// <summary>Self controllers (fitters) first, then groups; then the children.</summary>
    private static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
    {
      if (rect == null || !rect.gameObject.activeInHierarchy) return;
      var controllers = Enabled<ILayoutController>(rect);
      if (controllers.Count == 0) return;
      foreach (var c in controllers.Where(c => c is ILayoutSelfController)) action(c);
      foreach (var c in controllers.Where(c => !(c is ILayoutSelfController))) action(c);
      for (var i = 0; i < rect.childCount; i++) PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
    }

    public override bool Equals(object obj) => obj is LayoutRebuilder other && ReferenceEquals(other.m_ToRebuild, m_ToRebuild);

    public override int GetHashCode() => m_ToRebuild != null ? m_ToRebuild.GetHashCode() : 0;

    public override string ToString() => "(Layout Rebuilder for) " + m_ToRebuild;
  }
}
