/*
 * Makes a random pale colour: each channel is averaged with white, so it lands between 0.5 and 1.
 */
using UnityEngine;

namespace Component_Vector
{
  public static class ColorHelper
  {
    public static Color Random(float a = 1.0f)
    {
      var r = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, a);
      var w = new Color(1.0f, 1.0f, 1.0f, a);

      return Color.Lerp(r, w, 0.5f);
    }
  }
}
