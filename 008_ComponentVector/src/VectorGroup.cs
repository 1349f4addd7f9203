/*
 * A container item that renders its children relative to its own Position and can fit its box
 * around them. SizeToFit recurses into nested groups and refits lines before reading each child's
 * edges, so Offset and Size cover the union of the children in group-local space. AlignLeft then
 * uses that Offset to shift the children.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Component_Vector
{
  public class VectorGroup : VectorItem
  {
    public readonly List<VectorItem> Items = new List<VectorItem>();

    /// <summary>
    /// After SizeToFit, Offset.x is minus the smallest child Left, so adding it moves the leftmost
    /// edge to x 0. Children with lefts at 5 and 12 end at 0 and 7. Lines move through their
    /// endpoints, because SizeToFit rebuilds a line's Position from them. Size is kept, and both
    /// Offset components are zeroed.
    /// </summary>
    public void AlignLeft()
    {
      foreach (var item in Items)
      {
        var line = item as VectorLine;

        if (line != null)
        {
          line.Start.x += Offset.x;
          line.End.x += Offset.x;
        }
        else
        {
          item.Position.x += Offset.x;
        }
      }

      Offset = Vector2.zero;
    }

    public override void Render(VectorCanvas canvas, Vector2 parentPosition)
    {
      base.Render(canvas, parentPosition);

      if (Visible == false) return;

      foreach (var item in Items)
      {
        item.Render(canvas, Position + parentPosition);
      }
    }

    /// <summary>
    /// The Y pair collects the smallest Top and the largest Bottom. Setting Offset to the negated
    /// minimum makes Left equal Position.x plus the smallest child Left. An empty group gets a zero
    /// box.
    /// </summary>
    public void SizeToFit()
    {
      if (Items.Count == 0)
      {
        Size = Vector2.zero;
        Offset = Vector2.zero;

        return;
      }

      var bottomLeftX = float.PositiveInfinity;
      var bottomLeftY = float.PositiveInfinity;

      var topRightX = float.NegativeInfinity;
      var topRightY = float.NegativeInfinity;

      foreach (var item in Items)
      {
        var group = item as VectorGroup;

        if (group != null)
        {
          group.SizeToFit();
        }

        var line = item as VectorLine;

        if (line != null)
        {
          line.SizeToFit();
        }

        var bl0 = item.Left;
        var tr0 = item.Right;
        var bl1 = item.Top;
        var tr1 = item.Bottom;

        if (bl0 < bottomLeftX) bottomLeftX = bl0;
        if (tr0 > topRightX) topRightX = tr0;

        if (bl1 < bottomLeftY) bottomLeftY = bl1;
        if (tr1 > topRightY) topRightY = tr1;
      }

      Offset = new Vector2(-bottomLeftX, -bottomLeftY);
      Size = new Vector2(topRightX - bottomLeftX, topRightY - bottomLeftY);
    }
  }
}
