/*
 * A scene item that holds the four control points of a cubic Bézier and draws it as a ribbon of
 * Thickness. Render adds the parent position to every control point. ThicknessModifier scales the
 * thickness along t, and Sprite or Color replace the canvas defaults when they are set.
 */
using System;
using UnityEngine;

namespace Component_Vector
{
  public class VectorBezier : VectorItem
  {
    public Vector2 P0;
    public Vector2 P1;
    public Vector2 P2;
    public Vector2 P3;
    public Sprite Sprite;
    public float Thickness;
    public Func<float, float> ThicknessModifier;

    public VectorBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float thickness)
    {
      P0 = p0;
      P1 = p1;
      P2 = p2;
      P3 = p3;

      Thickness = thickness;
    }

    public override void Render(VectorCanvas canvas, Vector2 parentPosition)
    {
      base.Render(canvas, parentPosition);

      if (Visible == false) return;

      canvas.RenderBezier(P0 + parentPosition, P1 + parentPosition, P2 + parentPosition, P3 + parentPosition, Thickness, ThicknessModifier, Sprite, Color);
    }
  }
}
