/*
 * Turns a click on this rectangle into a slider value: the press point is converted into the
 * rectangle's local space, and its y is divided by the height and clamped to 0..1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_DorderiaPlayer
{
  public class SliderButtonHack : MonoBehaviour, IPointerClickHandler
  {
    private RectTransform rectTransform;

    [SerializeField]
    private Slider slider;

    public void OnPointerClick(PointerEventData eventData)
    {
      if (rectTransform == null) { rectTransform = GetComponent<RectTransform>(); }
      RectTransformUtility.ScreenPointToLocalPointInRectangle(
          rectTransform,
          eventData.pressPosition,
          eventData.pressEventCamera,
          out var localCursor
      );

      var height = rectTransform.rect.height;
      // For example, a local y of 50 on a rectangle 200 high gives 0.25. Local coordinates are
      // measured from the rectangle's pivot.
      var offset = localCursor.y / height;

      slider.value = Mathf.Clamp01(offset);
    }
  }
}
