// Stand-in for UnityEngine.UI.CanvasUpdateRegistry: the queues of layout and graphic rebuilds run once per frame (and by Canvas.ForceUpdateCanvases).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
  public class CanvasUpdateRegistry
  {
    private static readonly List<ICanvasElement> layoutQueue = new List<ICanvasElement>();
    private static readonly List<ICanvasElement> graphicQueue = new List<ICanvasElement>();
    private static bool performing;

    /// <summary>What Graphic.SetLayoutDirty calls: LayoutRebuilder.MarkLayoutForRebuild.</summary>
    public static Action<RectTransform> layoutDirtyHandler = LayoutRebuilder.MarkLayoutForRebuild;

    internal static void MarkLayoutDirty(RectTransform rect)
    {
      if (rect != null) layoutDirtyHandler?.Invoke(rect);
    }

    public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element)
    {
      if (element == null || layoutQueue.Contains(element)) return false;
      layoutQueue.Add(element);
      return true;
    }

    public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element) => TryRegisterCanvasElementForGraphicRebuild(element);

    public static bool TryRegisterCanvasElementForGraphicRebuild(ICanvasElement element)
    {
      if (element == null || graphicQueue.Contains(element)) return false;
      graphicQueue.Add(element);
      return true;
    }

    public static void UnRegisterCanvasElementForRebuild(ICanvasElement element)
    {
      // During an update the call does nothing and logs nothing, unlike Unity, which logs an error
      // and leaves the element queued.
      if (performing) return;
      layoutQueue.Remove(element);
      graphicQueue.Remove(element);
    }

    private static bool Valid(ICanvasElement e) => e != null && !e.IsDestroyed() && (!(e is Object o) || o);

    /// <summary>Root canvases take the screen's size, then layouts (depth first, parents before children) and graphics rebuild.</summary>
    internal static void PerformUpdate()
    {
      if (performing) return;
      performing = true;
      try
      {
        Canvas.UpdateRootCanvases();
        var layouts = layoutQueue.Where(Valid).OrderBy(e => Depth(e.transform)).ToList();
        layoutQueue.Clear();
        for (var u = CanvasUpdate.Prelayout; u <= CanvasUpdate.PostLayout; u++)
          foreach (var e in layouts) Rebuild(e, u);
        foreach (var e in layouts) e.LayoutComplete();

        // Rebuilding a graphic may dirty others; run the queue until it stays empty.
        for (var pass = 0; pass < 10 && graphicQueue.Count > 0; pass++)
        {
          // Unity runs the graphic queue once per update and rejects, with an error, registrations
          // made while it runs; this stub accepts them and repeats the pass up to ten times.
          var graphics = graphicQueue.Where(Valid).ToList();
          graphicQueue.Clear();
          foreach (var e in graphics) Rebuild(e, CanvasUpdate.PreRender);
          foreach (var e in graphics) Rebuild(e, CanvasUpdate.LatePreRender);
          foreach (var e in graphics) e.GraphicUpdateComplete();
        }
      }
      finally
      {
        performing = false;
      }
      Canvas.SendWillRenderCanvases();
    }

    private static void Rebuild(ICanvasElement e, CanvasUpdate update)
    {
      try
      {
        if (Valid(e)) e.Rebuild(update);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
    }

    private static int Depth(Transform t)
    {
      var d = 0;
      for (; t != null; t = t.parent) d++;
      return d;
    }

    internal static void Reset()
    {
      layoutQueue.Clear();
      graphicQueue.Clear();
      performing = false;
    }
  }
}
