using UnityEngine;

namespace Component_Vector
{
  /// <summary>
  /// A text item measured once at construction, so Size and Offset describe the box for the font
  /// data at that moment. Horizontal alignment slides the anchor across the width. alignmentOffset
  /// moves the pen back to the box's left edge, so drawing starts at Left.
  /// </summary>
  public class VectorText : VectorItem
  {
    private readonly Vector2 alignmentOffset;
    private readonly VectorFont font;
    private readonly float scale;
    private readonly string text;

    public VectorText(VectorFont font, string text, float scale = 1.0f, TextAlignment alignment = TextAlignment.Left, VerticalTextAlignment verticalAlignment = VerticalTextAlignment.Top)
    {
      this.font = font;
      this.text = text;
      this.scale = scale;

      var width = default(float);
      var height = default(float);
      var offsetY = default(float);

      font.MeasureText(text, scale, out width, out height, out offsetY);

      Size.x = width;
      Size.y = height;

      Offset.x = 0.0f;
      Offset.y = offsetY;

      // Width 40 with Center gives Offset.x 20 and a pen start 20 left of Position.
      if (alignment == TextAlignment.Center)
      {
        Offset.x = Size.x * 0.5f;
      }
      else if (alignment == TextAlignment.Right)
      {
        Offset.x = Size.x;
      }

      // With Top, Position is the baseline and the box top sits offsetY above it. Middle and
      // Bottom raise the whole box, including the drawn baseline, by half or all of its height.
      // For height 20 and offsetY 15, Middle spans Position.y-25 to Position.y-5.
      var verticalOffset = 0.0f;

      if (verticalAlignment == VerticalTextAlignment.Middle)
      {
        verticalOffset = Size.y * 0.5f;
      }
      else if (verticalAlignment == VerticalTextAlignment.Bottom)
      {
        verticalOffset = Size.y;
      }

      Offset.y += verticalOffset;

      alignmentOffset = new Vector2(-Offset.x, -verticalOffset);
    }

    public override void Render(VectorCanvas canvas, Vector2 parentPosition)
    {
      base.Render(canvas, parentPosition);

      if (Visible == false) return;

      canvas.RenderText(font, text, Position + parentPosition + alignmentOffset, scale, Color);
    }
  }
}
