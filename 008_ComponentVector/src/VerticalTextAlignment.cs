/*
 * Vertical placement choices read by VectorText; Center is an alias that shares Middle's value.
 */
namespace Component_Vector
{
  public enum VerticalTextAlignment
  {
    Top,
    Middle,
    Center = Middle,
    Bottom,
  }
}
