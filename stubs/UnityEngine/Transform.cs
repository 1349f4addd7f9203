// Stand-in for UnityEngine.Transform and RectTransform: the object hierarchy with local/world position, rotation, scale, and UI rectangles from anchors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public class Transform : Component, IEnumerable
  {
    [NonSerialized] internal Transform parentRef;
    [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
    [NonSerialized] internal Vector3 localPositionValue;
    [NonSerialized] internal Quaternion localRotationValue = Quaternion.identity;
    [NonSerialized] internal Vector3 localScaleValue = Vector3.one;

    internal Transform() { }

    /// <summary>Takes the place of another transform of the same GameObject (Transform replaced by RectTransform).</summary>
    internal virtual void TakeOverFrom(Transform old)
    {
      parentRef = old.parentRef;
      if (parentRef != null) parentRef.children[parentRef.children.IndexOf(old)] = this;
      children.AddRange(old.children);
      foreach (var c in children) c.parentRef = this;
      old.children.Clear();
      localPositionValue = old.localPositionValue;
      localRotationValue = old.localRotationValue;
      localScaleValue = old.localScaleValue;
    }

    // ---- hierarchy ----

    public Transform parent
    {
      get => parentRef;
      // Setting parent on a RectTransform logs no warning here, unlike Unity, which suggests
      // SetParent with worldPositionStays false instead.
      set => SetParent(value, true);
    }

    public Transform root
    {
      get
      {
        var t = this;
        while (t.parentRef != null) t = t.parentRef;
        return t;
      }
    }

    public int childCount => children.Count;

    public Transform GetChild(int index)
    {
      if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
      return children[index];
    }

    public void SetParent(Transform p) => SetParent(p, true);

    public void SetParent(Transform p, bool worldPositionStays)
    {
      ThrowIfDestroyed();
      if (p == parentRef) return;
      for (var t = p; t != null; t = t.parentRef)
        if (t == this) { Debug.LogError("Cannot make a transform a child of itself"); return; }

      Vector3 worldPos = default, worldScale = default;
      Quaternion worldRot = default;
      if (worldPositionStays) { worldPos = position; worldRot = rotation; worldScale = lossyScale; }

      var oldParent = parentRef;
      oldParent?.children.Remove(this);
      parentRef = p;
      p?.children.Add(this);
      Runtime.Engine.OnParentChanged(owner, oldParent);

      if (worldPositionStays)
      {
        rotation = worldRot;
        position = worldPos;
        var ps = p != null ? p.lossyScale : Vector3.one;
        localScaleValue = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
      }
      OnParentSet();
      Runtime.Engine.RefreshHierarchy(owner);
    }

    private static float Div(float a, float b) => b == 0f ? 0f : a / b;

    internal virtual void OnParentSet() { }

    public int GetSiblingIndex() => parentRef != null ? parentRef.children.IndexOf(this) : Runtime.Engine.RootIndex(owner);

    public void SetSiblingIndex(int index)
    {
      if (parentRef == null) { Runtime.Engine.SetRootIndex(owner, index); return; }
      var list = parentRef.children;
      list.Remove(this);
      index = Mathf.Clamp(index, 0, list.Count);
      list.Insert(index, this);
    }

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    /// <summary>Enumerates the children by index, as Unity does.</summary>
    public IEnumerator GetEnumerator()
    {
      for (var i = 0; i < children.Count; i++) yield return children[i];
    }

    // ---- local and world placement ----

    public virtual Vector3 localPosition
    {
      get => localPositionValue;
      set => localPositionValue = value;
    }

    public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value.normalized; }

    public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

    public Vector3 localEulerAngles { get => localRotationValue.eulerAngles; set => localRotationValue = Quaternion.Euler(value); }

    public Quaternion rotation
    {
      get => parentRef != null ? parentRef.rotation * localRotationValue : localRotationValue;
      set => localRotationValue = parentRef != null ? (Quaternion.Inverse(parentRef.rotation) * value).normalized : value.normalized;
    }

    /// <summary>
    /// Here lossyScale multiplies the local scales component by component and ignores rotation,
    /// unlike Unity, whose value comes from the world matrix and so differs under a rotated parent
    /// with non-uniform scale.
    /// </summary>
    public Vector3 lossyScale
    {
      get
      {
        var s = localScaleValue;
        return parentRef != null ? Vector3.Scale(parentRef.lossyScale, s) : s;
      }
    }

    public Vector3 position
    {
      get => parentRef != null ? parentRef.TransformPoint(localPosition) : localPosition;
      set => localPosition = parentRef != null ? parentRef.InverseTransformPoint(value) : value;
    }

    public Vector3 TransformPoint(Vector3 p)
    {
      var local = localRotationValue * Vector3.Scale(localScaleValue, p) + localPosition;
      return parentRef != null ? parentRef.TransformPoint(local) : local;
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
      var local = parentRef != null ? parentRef.InverseTransformPoint(p) : p;
      var v = Quaternion.Inverse(localRotationValue) * (local - localPosition);
      return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
    }
  }

  public sealed class RectTransform : Transform
  {
    public enum Axis { Horizontal = 0, Vertical = 1 }

    public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
#pragma warning restore 67

    [NonSerialized] internal Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
    [NonSerialized] internal Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
    [NonSerialized] internal Vector2 anchoredPositionValue;
    [NonSerialized] internal Vector2 sizeDeltaValue = new Vector2(100f, 100f);
    [NonSerialized] internal Vector2 pivotValue = new Vector2(0.5f, 0.5f);

    internal RectTransform() { }

    internal override void TakeOverFrom(Transform old)
    {
      base.TakeOverFrom(old);
      anchoredPositionValue = old.localPositionValue;
    }

    private Vector2 ParentSize => parentRef is RectTransform p ? p.rect.size : Vector2.zero;

    private Vector2 ParentMin => parentRef is RectTransform p ? p.rect.min : Vector2.zero;

    /// <summary>Local point of the parent where anchoredPosition is zero.</summary>
    private Vector2 AnchorReference
    {
      get
      {
        var size = ParentSize;
        var min = ParentMin;
        var ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
        var ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
        return new Vector2(min.x + ax * size.x, min.y + ay * size.y);
      }
    }

    public override Vector3 localPosition
    {
      get
      {
        var r = AnchorReference + anchoredPositionValue;
        return new Vector3(r.x, r.y, localPositionValue.z);
      }
      set
      {
        localPositionValue.z = value.z;
        Change(() => anchoredPositionValue = (Vector2)value - AnchorReference, false);
      }
    }

    public Rect rect
    {
      get
      {
        var parentSize = ParentSize;
        var size = new Vector2(
          sizeDeltaValue.x + (anchorMaxValue.x - anchorMinValue.x) * parentSize.x,
          sizeDeltaValue.y + (anchorMaxValue.y - anchorMinValue.y) * parentSize.y);
        return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
      }
    }

    public Vector2 anchorMin { get => anchorMinValue; set => Change(() => anchorMinValue = value, true); }
    public Vector2 anchorMax { get => anchorMaxValue; set => Change(() => anchorMaxValue = value, true); }
    public Vector2 anchoredPosition { get => anchoredPositionValue; set => Change(() => anchoredPositionValue = value, false); }
    public Vector2 sizeDelta { get => sizeDeltaValue; set => Change(() => sizeDeltaValue = value, true); }
    public Vector2 pivot { get => pivotValue; set => Change(() => pivotValue = value, true); }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
      var i = (int)axis;
      var parentSize = ParentSize;
      var d = sizeDeltaValue;
      d[i] = size - parentSize[i] * (anchorMaxValue[i] - anchorMinValue[i]);
      sizeDelta = d;
    }

    public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
    {
      var axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
      var end = edge == Edge.Top || edge == Edge.Right;
      var anchorValue = end ? 1f : 0f;
      Change(() =>
      {
        anchorMinValue[axis] = anchorValue;
        anchorMaxValue[axis] = anchorValue;
        sizeDeltaValue[axis] = size;
        var p = anchoredPositionValue;
        p[axis] = end ? -inset - size * (1f - pivotValue[axis]) : inset + size * pivotValue[axis];
        anchoredPositionValue = p;
      }, true);
    }

    public void GetLocalCorners(Vector3[] fourCornersArray)
    {
      var r = rect;
      fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
      fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
      fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
      fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
    }

    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
      GetLocalCorners(fourCornersArray);
      for (var i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
    }

    internal override void OnParentSet() => Runtime.Engine.NotifyDimensionsChanged(this, null);

    /// <summary>Applies a change; when it can change sizes, sends OnRectTransformDimensionsChange to the objects whose rect changed.</summary>
    private void Change(Action apply, bool sizeMayChange)
    {
      if (!sizeMayChange || owner == null) { apply(); return; }
      var before = Runtime.Engine.SnapshotRects(this);
      apply();
      Runtime.Engine.NotifyDimensionsChanged(this, before);
    }
  }
}
