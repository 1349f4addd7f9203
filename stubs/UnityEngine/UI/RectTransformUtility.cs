// Stand-in for UnityEngine.RectTransformUtility and LayerMask: screen points map to canvas space as on a screen-space overlay canvas
// (a world point is a screen pixel; cameras are not modelled, so the camera argument is not used).
using System;

namespace UnityEngine
{
  public sealed class RectTransformUtility
  {
    private RectTransformUtility() { }

    /// <summary>The screen point in the rect's local space; true when the point lies in the rect's plane (always, with no camera).</summary>
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
      localPoint = Vector2.zero;
      if (rect == null) return false;
      localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
      return true;
    }

    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
      ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out var local) && rect.rect.Contains(local);
  }

  [Serializable]
  public struct LayerMask
  {
  }
}
