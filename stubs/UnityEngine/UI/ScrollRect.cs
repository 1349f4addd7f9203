// Stand-in for UnityEngine.UI.ScrollRect: the content moved inside the viewport. Normalized positions are read from and written to
// the content's placement against the viewport (0 = bottom/left end, 1 = top/right end); onValueChanged fires in LateUpdate when the
// content moved. No pointer drags reach it, so its velocity stays zero.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  [DisallowMultipleComponent]
  [RequireComponent(typeof(RectTransform))]
  public class ScrollRect : UIBehaviour
  {
    [Serializable]
    public class ScrollRectEvent : UnityEvent<Vector2> { }

    [SerializeField] private RectTransform m_Content;
    [SerializeField] private RectTransform m_Viewport;
    [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

    [NonSerialized] private Vector2 m_Velocity;
    [NonSerialized] private Vector2 m_PrevPosition;
    [NonSerialized] private Rect m_PrevContentBounds;
    [NonSerialized] private Rect m_PrevViewBounds;

    protected ScrollRect() { }

    public RectTransform content { get => m_Content; set => m_Content = value; }
    public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

    public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

    protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

    public Vector2 normalizedPosition
    {
      get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
      set
      {
        SetNormalizedPosition(value.x, 0);
        SetNormalizedPosition(value.y, 1);
      }
    }

    public float horizontalNormalizedPosition
    {
      get => GetNormalizedPosition(0);
      set => SetNormalizedPosition(value, 0);
    }

    public float verticalNormalizedPosition
    {
      get => GetNormalizedPosition(1);
      set => SetNormalizedPosition(value, 1);
    }

    /// <summary>The view's rectangle in its own space.</summary>
    private Rect ViewBounds() => viewRect.rect;

    /// <summary>The content's rectangle in the view's space, widened to the view's size (about its pivot) where it is smaller.</summary>
    private Rect ContentBounds(Rect view)
    {
      if (m_Content == null) return new Rect();
      var corners = new Vector3[4];
      m_Content.GetWorldCorners(corners);
      var min = new Vector2(float.MaxValue, float.MaxValue);
      var max = new Vector2(float.MinValue, float.MinValue);
      foreach (var c in corners)
      {
        var p = (Vector2)viewRect.InverseTransformPoint(c);
        min = Vector2.Min(min, p);
        max = Vector2.Max(max, p);
      }
      var size = max - min;
      var center = (min + max) * 0.5f;
      var pivot = m_Content.pivot;
      for (var axis = 0; axis < 2; axis++)
      {
        var excess = view.size[axis] - size[axis];
        if (excess <= 0f) continue;
        center[axis] -= excess * (pivot[axis] - 0.5f);
        size[axis] = view.size[axis];
      }
      return new Rect(center - size * 0.5f, size);
    }

    private float GetNormalizedPosition(int axis)
    {
      if (m_Content == null) return 0f;
      var view = ViewBounds();
      var content = ContentBounds(view);
      if (content.size[axis] <= view.size[axis] + 0.0001f) return view.min[axis] > content.min[axis] + 0.0001f ? 1f : 0f;
      return (view.min[axis] - content.min[axis]) / (content.size[axis] - view.size[axis]);
    }

    /// <summary>Moves the content so that the given fraction of its hidden length lies below/left of the view.</summary>
    protected virtual void SetNormalizedPosition(float value, int axis)
    {
      if (m_Content == null) return;
      // This stub forces a canvas update on every call, while Unity skips it once its layout has
      // been rebuilt or while a layout rebuild is under way.
      Canvas.ForceUpdateCanvases();
      var view = ViewBounds();
      var content = ContentBounds(view);
      var hiddenLength = content.size[axis] - view.size[axis];
      var contentMin = view.min[axis] - value * hiddenLength;
      var local = m_Content.localPosition;
      var current = axis == 0 ? local.x : local.y;
      var target = current + contentMin - content.min[axis];
      if (Mathf.Abs(current - target) <= 0.01f) return;
      if (axis == 0) local.x = target;
      else local.y = target;
      m_Content.localPosition = local;
      var v = m_Velocity;
      v[axis] = 0f;
      m_Velocity = v;
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      UpdatePrevData();
    }

    /// <summary>
    /// Unlike Unity, nothing here clamps the content or springs it back inside the view, so a
    /// position set outside 0 to 1 stays where it was put; only the change check and onValueChanged
    /// are kept.
    /// </summary>
    protected virtual void LateUpdate()
    {
      if (m_Content == null) return;
      var view = ViewBounds();
      var content = ContentBounds(view);
      if (view != m_PrevViewBounds || content != m_PrevContentBounds || m_Content.anchoredPosition != m_PrevPosition)
      {
        UpdatePrevData();
        m_OnValueChanged.Invoke(normalizedPosition);
      }
    }

    private void UpdatePrevData()
    {
      if (m_Content == null) return;
      m_PrevPosition = m_Content.anchoredPosition;
      m_PrevViewBounds = ViewBounds();
      m_PrevContentBounds = ContentBounds(m_PrevViewBounds);
    }
  }
}
